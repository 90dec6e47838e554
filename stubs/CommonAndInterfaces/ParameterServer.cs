// Stand-in for the host's parameter server (IParameterServerDN): a plain in-memory store that keeps values and
// attributes by "<prefix>/<path>" and tells its subscribers of every change, at once or, like a server in another
// process, later on the host's thread. It also hands out the host's services.
namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    /// <summary>
    /// Tells that the value (attribute null) or an attribute of the parameter at path has changed.
    /// </summary>
    public delegate void ParameterServerChangedHandler(string path, string attribute);

    /// <summary>
    /// The parameter server as its clients see it.
    /// </summary>
    public interface IParameterServerDN
    {
        /// <summary>
        /// Tells the handler of the parameter's current value, then of every change.
        /// </summary>
        void Subscribe(string path, ParameterServerChangedHandler handler);

        void Unsubscribe(string path, ParameterServerChangedHandler handler);

        void SetParameterNC_r(string path, object value, ref int errorCode);

        object GetParameter_r(string path, ref int errorCode);

        IDictionary<string, object> GetAttributes(string path);
    }

    /// <summary>
    /// In-memory parameter server.
    /// </summary>
    public class ParameterServer : IParameterServerDN, IServiceProvider
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly Dictionary<string, Dictionary<string, object>> attributes = new Dictionary<string, Dictionary<string, object>>();
        private readonly Dictionary<string, List<ParameterServerChangedHandler>> subscribers = new Dictionary<string, List<ParameterServerChangedHandler>>();

        /// <summary>
        /// Where the server's answers to subscribers arrive: posted to this context, or at once when it is null.
        /// </summary>
        public SynchronizationContext Context { get; set; }

        /// <summary>
        /// The services that ServiceLocator finds through this server.
        /// </summary>
        public IServiceProvider Services { get; set; }

        /// <summary>
        /// Stores the value and tells every subscriber; errorCode is 0.
        /// </summary>
        public void SetParameterNC_r(string path, object value, ref int errorCode)
        {
            values[path] = value;
            errorCode = 0;
            TellAll(path, null);
        }

        /// <summary>
        /// Returns the value; errorCode is 1 when the server holds none.
        /// </summary>
        public object GetParameter_r(string path, ref int errorCode)
        {
            object value;
            errorCode = values.TryGetValue(path, out value) ? 0 : 1;
            return value;
        }

        public void SetAttribute(string path, string name, object value)
        {
            if (!attributes.ContainsKey(path))
            {
                attributes[path] = new Dictionary<string, object>();
            }
            attributes[path][name] = value;
            TellAll(path, name);
        }

        /// <summary>
        /// Copies the values and attributes of every path that starts with from to the same path under to.
        /// </summary>
        public void Copy(string from, string to)
        {
            int errorCode = 0;
            foreach (string path in values.Keys.Where(p => p.StartsWith(from)).ToList())
            {
                SetParameterNC_r(to + path.Substring(from.Length), values[path], ref errorCode);
            }
            foreach (string path in attributes.Keys.Where(p => p.StartsWith(from)).ToList())
            {
                foreach (KeyValuePair<string, object> pair in attributes[path].ToList())
                {
                    SetAttribute(to + path.Substring(from.Length), pair.Key, pair.Value);
                }
            }
        }

        public IDictionary<string, object> GetAttributes(string path)
        {
            Dictionary<string, object> found;
            return attributes.TryGetValue(path, out found) ? new Dictionary<string, object>(found) : new Dictionary<string, object>();
        }

        public void Subscribe(string path, ParameterServerChangedHandler handler)
        {
            if (!subscribers.ContainsKey(path))
            {
                subscribers[path] = new List<ParameterServerChangedHandler>();
            }
            subscribers[path].Add(handler);
            Tell(handler, path, null);
        }

        public void Unsubscribe(string path, ParameterServerChangedHandler handler)
        {
            if (subscribers.ContainsKey(path))
            {
                subscribers[path].Remove(handler);
            }
        }

        private void TellAll(string path, string attribute)
        {
            List<ParameterServerChangedHandler> found;
            if (subscribers.TryGetValue(path, out found))
            {
                foreach (ParameterServerChangedHandler handler in found.ToArray())
                {
                    Tell(handler, path, attribute);
                }
            }
        }

        private void Tell(ParameterServerChangedHandler handler, string path, string attribute)
        {
            if (Context == null)
            {
                handler(path, attribute);
            }
            else
            {
                Context.Post(state => handler(path, attribute), null);
            }
        }

        public object GetService(Type serviceType)
        {
            return Services == null ? null : Services.GetService(serviceType);
        }
    }
}
