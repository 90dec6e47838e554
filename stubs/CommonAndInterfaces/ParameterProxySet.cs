// Stand-in for the host's parameter set (Utility.Parameter.User): proxies that are subscribed, polled, accepted and
// terminated together, with one ParameterChanged event for a change of any of them.
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;

    public class ParameterProxySet
    {
        public delegate void ParameterChangeEventHandler(object sender, ParameterChangeEventArgs args);

        public class ParameterChangeEventArgs : EventArgs
        {
        }

        public event ParameterChangeEventHandler ParameterChanged;

        private readonly IParameterServerDN server;
        private readonly List<ParameterProxy> parameters = new List<ParameterProxy>();
        private string dataSource;

        public ParameterProxySet(object server)
        {
            this.server = server as IParameterServerDN;
        }

        public void Add(ParameterProxy parameter)
        {
            parameter.Server = server;
            parameter.ValueChangeEvent += Parameter_ValueChangeEvent;
            parameters.Add(parameter);
        }

        /// <summary>
        /// Follows every parameter under the prefix from now on.
        /// </summary>
        public void Subscribe(string prefix)
        {
            dataSource = prefix;
            foreach (ParameterProxy parameter in parameters.ToArray())
            {
                parameter.DataSource = prefix;
                parameter.Subscribe();
            }
        }

        /// <summary>
        /// Reads every parameter under the prefix once.
        /// </summary>
        public void PollValues(string prefix)
        {
            dataSource = prefix;
            foreach (ParameterProxy parameter in parameters.ToArray())
            {
                parameter.DataSource = prefix;
                parameter.PollValue();
            }
        }

        public void AcceptChanges()
        {
            foreach (ParameterProxy parameter in parameters.ToArray())
            {
                parameter.AcceptChanges();
            }
        }

        /// <summary>
        /// Writes a string to the server at once, under the set's prefix.
        /// </summary>
        public void SetStr(string path, string value)
        {
            int errorCode = 0;
            server.SetParameterNC_r(dataSource + "/" + path, value, ref errorCode);
        }

        /// <summary>
        /// True when every parameter holds a server value.
        /// </summary>
        public bool IsValid()
        {
            return parameters.All(p => p.IsValid());
        }

        public void Terminate()
        {
            foreach (ParameterProxy parameter in parameters)
            {
                parameter.ValueChangeEvent -= Parameter_ValueChangeEvent;
                parameter.Unsubscribe();
            }
            parameters.Clear();
        }

        private void Parameter_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (ParameterChanged != null)
            {
                ParameterChanged(this, new ParameterChangeEventArgs());
            }
        }
    }
}
