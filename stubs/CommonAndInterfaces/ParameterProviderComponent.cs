// Stand-in for the host's component base (Utility.Parameter and Utility.Parameter.Provider): a component that the
// component host starts with its services and whose named string parameters the host sets through IParameterProvider.
namespace Lornevia.CommonAndInterfaces.Interop.Parameter
{
    /// <summary>
    /// Takes and hands out named parameter values.
    /// </summary>
    public interface IParameterProvider
    {
        object GetParameter(string bstrParameterName);

        void SetParameter(string bstrParameterName, object vPar);
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter
{
    using System;

    public delegate void ParameterChangingEventHandler(object sender, ParameterChangingEventArgs args);

    public delegate void ParameterChangedEventHandler(object sender, ParameterChangedEventArgs args);

    /// <summary>
    /// A value is about to be set: Value is the new one.
    /// </summary>
    public class ParameterChangingEventArgs : EventArgs
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// A value has been set.
    /// </summary>
    public class ParameterChangedEventArgs : EventArgs
    {
        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>
    /// A named string parameter of a component.
    /// </summary>
    public class StringParameter
    {
        public string Name { get; private set; }

        public string Value { get; set; }

        public StringParameter Initialize(string name, string description, string defaultValue)
        {
            Name = name;
            Value = defaultValue;
            return this;
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    using System;
    using System.Collections.Generic;
    using Lornevia.CommonAndInterfaces.Interop.Parameter;

    /// <summary>
    /// The base of a component: the host calls AcquireServices, SetParameter, Stop and ReleaseServices.
    /// </summary>
    public abstract class ParameterProviderComponent : IParameterProvider
    {
        private readonly List<StringParameter> parameters = new List<StringParameter>();
        private IServiceProvider serviceProvider;

        public event ParameterChangingEventHandler ParameterChanging;

        public event ParameterChangedEventHandler ParameterChanged;

        public string ComponentName { get; protected set; }

        public bool AcquireServices(IServiceProvider services)
        {
            serviceProvider = services;
            return OnAcquireServices();
        }

        public bool Stop()
        {
            return OnStop();
        }

        public bool ReleaseServices()
        {
            bool released = OnReleaseServices();
            serviceProvider = null;
            return released;
        }

        public object GetParameter(string bstrParameterName)
        {
            StringParameter parameter = Find(bstrParameterName);
            return parameter == null ? null : parameter.Value;
        }

        /// <summary>
        /// ParameterChanging sees the new value before it applies, ParameterChanged after. An unknown name is ignored.
        /// </summary>
        public void SetParameter(string bstrParameterName, object vPar)
        {
            StringParameter parameter = Find(bstrParameterName);
            if (parameter == null)
            {
                return;
            }
            if (ParameterChanging != null)
            {
                ParameterChanging(this, new ParameterChangingEventArgs { Name = parameter.Name, Value = vPar });
            }
            parameter.Value = Convert.ToString(vPar);
            if (ParameterChanged != null)
            {
                ParameterChanged(this, new ParameterChangedEventArgs { Name = parameter.Name, Value = vPar });
            }
        }

        protected virtual bool OnAcquireServices()
        {
            return true;
        }

        protected virtual bool OnStop()
        {
            return true;
        }

        protected virtual bool OnReleaseServices()
        {
            return true;
        }

        protected T LocateService<T>() where T : class
        {
            return ServiceLocator.LocateService<T>(serviceProvider);
        }

        protected void Add(StringParameter parameter)
        {
            parameters.Add(parameter);
        }

        /// <summary>
        /// Drops the parameters and the handlers of their changes.
        /// </summary>
        protected void CleanupParameters()
        {
            parameters.Clear();
            ParameterChanging = null;
            ParameterChanged = null;
        }

        private StringParameter Find(string name)
        {
            return parameters.Find(p => p.Name == name);
        }
    }
}
