// Stand-in for the host's parameter client (Utility.Parameter.User): typed proxies of the parameters held by the
// parameter server. A proxy follows or polls its server value, keeps a client's SetValue pending until AcceptChanges
// and raises ValueChangeEvent with the change types its handlers read.
namespace Lornevia.CommonAndInterfaces.Utility.Parameter.User
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;

    /// <summary>
    /// One attribute of a parameter, such as ValueList or Maximum.
    /// </summary>
    public class ParameterAttribute
    {
        public object Value { get; set; }
    }

    /// <summary>
    /// The attributes of a parameter by name.
    /// </summary>
    public class ParameterAttributes
    {
        private readonly Dictionary<string, ParameterAttribute> attributes = new Dictionary<string, ParameterAttribute>();

        public ParameterAttributes(IDictionary<string, object> values)
        {
            foreach (KeyValuePair<string, object> pair in values)
            {
                attributes[pair.Key] = new ParameterAttribute { Value = pair.Value };
            }
        }

        public ParameterAttribute this[string name]
        {
            get { return attributes[name]; }
        }

        public bool Contains(string name)
        {
            return attributes.ContainsKey(name);
        }
    }

    /// <summary>
    /// A parameter of the server at DataSource + "/" + path.
    /// </summary>
    public abstract class ParameterProxy
    {
        public delegate void ValueChangeEventHandler(object sender, ValueChangeEventArgs args);

        /// <summary>
        /// New: a value from the server, first or later. Remote, paramClientChanged and EXTERNALCHANGE are one
        /// change under the names its readers use: this client's SetValue. PossibleValuesChanged: an attribute
        /// changed and the value did not.
        /// </summary>
        public enum ChangeType
        {
            New,
            Remote,
            paramClientChanged = Remote,
            EXTERNALCHANGE = Remote,
            PossibleValuesChanged
        }

        public class ValueChangeEventArgs : EventArgs
        {
            public ChangeType changeType;
            public object parameterValue;
            public ParameterAttributes Attributes;
        }

        public event ValueChangeEventHandler ValueChangeEvent;

        private object value;
        private object pending;
        private bool hasPending;
        private bool valid;
        private bool subscribed;
        private IDictionary<string, object> attributes = new Dictionary<string, object>();

        public string Path { get; private set; }

        public string DataSource { get; set; }

        public IParameterServerDN Server { get; set; }

        private string FullPath
        {
            get { return DataSource + "/" + Path; }
        }

        public ParameterProxy Initialize(string path)
        {
            Path = path;
            return this;
        }

        /// <summary>
        /// Follows the server value from now on, starting with the current one.
        /// </summary>
        public void Subscribe()
        {
            if (!subscribed && Server != null)
            {
                subscribed = true;
                Server.Subscribe(FullPath, Server_ParameterChanged);
            }
        }

        internal void Unsubscribe()
        {
            if (subscribed)
            {
                Server.Unsubscribe(FullPath, Server_ParameterChanged);
                subscribed = false;
            }
        }

        /// <summary>
        /// Reads the server value once; nothing happens while the server holds none.
        /// </summary>
        public void PollValue()
        {
            if (Server == null)
            {
                return;
            }
            int errorCode = 0;
            object received = Server.GetParameter_r(FullPath, ref errorCode);
            if (errorCode == 0)
            {
                value = Convert(received);
                valid = true;
                hasPending = false;
                attributes = Server.GetAttributes(FullPath);
                Raise(ChangeType.New, value);
            }
        }

        private void Server_ParameterChanged(string path, string attribute)
        {
            if (!subscribed)
            {
                return;
            }
            if (attribute == null)
            {
                PollValue();
                return;
            }
            attributes = Server.GetAttributes(FullPath);
            Raise(ChangeType.PossibleValuesChanged, GetRawValue());
        }

        /// <summary>
        /// True once the server has given a value.
        /// </summary>
        public bool IsValid()
        {
            return valid;
        }

        public bool HasChanged()
        {
            return hasPending;
        }

        /// <summary>
        /// Writes the pending value to the server.
        /// </summary>
        public void AcceptChanges()
        {
            if (!hasPending)
            {
                return;
            }
            value = pending;
            hasPending = false;
            if (Server != null && DataSource != null)
            {
                int errorCode = 0;
                Server.SetParameterNC_r(FullPath, value, ref errorCode);
            }
        }

        public void RejectChanges()
        {
            hasPending = false;
        }

        /// <summary>
        /// Writes the value to the server at once, with no pending step.
        /// </summary>
        public void Set(object newValue)
        {
            int errorCode = 0;
            Server.SetParameterNC_r(FullPath, newValue, ref errorCode);
        }

        /// <summary>
        /// Changes an attribute on this client only, without a ValueChangeEvent.
        /// </summary>
        public void NotifyAttributeChanged(int id, string name, object attributeValue, object reserved)
        {
            attributes = new Dictionary<string, object>(attributes);
            attributes[name] = attributeValue;
            OnAttributeChanged(name);
        }

        protected object GetAttribute(string name)
        {
            object found;
            return attributes.TryGetValue(name, out found) ? found : null;
        }

        protected virtual void OnAttributeChanged(string name)
        {
        }

        protected virtual void OnValueChanged(ValueChangeEventArgs args)
        {
            if (ValueChangeEvent != null)
            {
                ValueChangeEvent(this, args);
            }
        }

        protected object GetRawValue()
        {
            return hasPending ? pending : value;
        }

        /// <summary>
        /// A client's change: pending until AcceptChanges. Setting the value already held changes nothing.
        /// </summary>
        protected void SetRawValue(object newValue)
        {
            object converted = Convert(newValue);
            if (Equals(converted, GetRawValue()))
            {
                return;
            }
            pending = converted;
            hasPending = true;
            Raise(ChangeType.Remote, converted);
        }

        protected abstract object Convert(object raw);

        private void Raise(ChangeType changeType, object parameterValue)
        {
            OnValueChanged(new ValueChangeEventArgs { changeType = changeType, parameterValue = parameterValue, Attributes = new ParameterAttributes(attributes) });
        }
    }

    /// <summary>
    /// A proxy whose value is of type T; a value of another type is converted.
    /// </summary>
    public abstract class ParameterProxy<T> : ParameterProxy
    {
        public T GetValue()
        {
            object raw = GetRawValue();
            return raw == null ? default(T) : (T)raw;
        }

        public void SetValue(T newValue)
        {
            SetRawValue(newValue);
        }

        protected override object Convert(object raw)
        {
            if (raw == null || raw is T)
            {
                return raw;
            }
            return System.Convert.ChangeType(raw, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    public class StringParameterProxy : ParameterProxy<string>
    {
    }

    public class IntParameterProxy : ParameterProxy<int>
    {
    }

    public class DoubleParameterProxy : ParameterProxy<double>
    {
    }

    /// <summary>
    /// A string parameter for binding: Value, and ValueList from the ';'-separated ValueList attribute.
    /// </summary>
    public class WpfStringParameter : StringParameterProxy, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Value
        {
            get { return GetValue(); }
            set { SetValue(value); }
        }

        public string[] ValueList
        {
            get
            {
                object list = GetAttribute("ValueList");
                return list == null ? new string[0] : list.ToString().Split(';');
            }
        }

        protected override void OnValueChanged(ValueChangeEventArgs args)
        {
            base.OnValueChanged(args);
            Notify("ValueList");
            Notify("Value");
        }

        protected override void OnAttributeChanged(string name)
        {
            Notify(name);
        }

        private void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
