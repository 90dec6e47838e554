// Stand-in for the host's hardware port manager (Interop.SensorManagement) and its port channels
// (Interop.Communication, Interop.DebugComponent). One channel is kept per port name. The wire or device behind a
// channel is not there: Receive feeds it data, which goes to its subscribers and to the monitor as "RX"; data sent
// through it goes to the monitor as "TX". Joined to the parameter server, it creates and deletes the ports that the
// forms' commands name.
namespace Lornevia.CommonAndInterfaces.Interop.Communication
{
    /// <summary>
    /// A port's channel that sends data.
    /// </summary>
    public interface ICommProcess
    {
        void Send(byte[] data);
    }

    /// <summary>
    /// Receives the data that a subscribed port's channel receives.
    /// </summary>
    public interface ICommDataReceiver
    {
        void DataReceived(byte[] data);
    }

    /// <summary>
    /// A port's channel that hands its received data to subscribers.
    /// </summary>
    public interface ICommDataSubscription
    {
        void Subscribe(ICommDataReceiver receiver);

        void Unsubscribe(ICommDataReceiver receiver);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.DebugComponent
{
    using Lornevia.CommonAndInterfaces.Interop.Parameter;

    /// <summary>
    /// A component that reports its traffic to a monitor callback.
    /// </summary>
    public interface IDebugComponent3
    {
        void SetCallback(IParameterProvider callback);
    }
}

namespace Lornevia.CommonAndInterfaces.Interop.SensorManagement
{
    using System.Collections.Generic;
    using System.Linq;
    using Lornevia.CommonAndInterfaces.Interop.Communication;
    using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
    using Lornevia.CommonAndInterfaces.Interop.Parameter;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;

    public interface IHWPortManager
    {
        void GetHWPortProperties(string port, ref object channel, ref object handshake);
    }

    /// <summary>
    /// Hands out the channel of a port by name; the handshake is always null here.
    /// </summary>
    public class HWPortManager : IHWPortManager
    {
        private readonly Dictionary<string, CommChannel> channels = new Dictionary<string, CommChannel>();
        private ParameterServer server;
        private string root;

        /// <summary>
        /// Acts from now on the commands written under prefix + "/SensorIOControl/HWPortManager/": Execute_CreateSerialPort
        /// (a COM port), Execute_CreateLanPort (the new port's name), Execute_DeleteSerialPort and Execute_DeleteLanPort
        /// (the port's name).
        /// </summary>
        public void Join(ParameterServer parameterServer, string prefix)
        {
            server = parameterServer;
            root = prefix + "/SensorIOControl/HWPortManager/";
            foreach (string command in new[] { "CreateSerialPort", "CreateLanPort", "DeleteSerialPort", "DeleteLanPort" })
            {
                server.Subscribe(root + "Execute_" + command, Execute);
            }
        }

        /// <summary>
        /// A created serial port is the next free "Serial Port N" on the COM port; a created LAN port has the name it was
        /// sent. A new port starts from the settings of the first port of its kind. The port list of its kind and
        /// AvailablePorts gain or lose the name.
        /// </summary>
        private void Execute(string path, string attribute)
        {
            int errorCode = 0;
            string argument = server.GetParameter_r(path, ref errorCode) as string;
            if (attribute != null || string.IsNullOrEmpty(argument))
            {
                return;
            }
            bool serial = path.EndsWith("SerialPort");
            string list = serial ? "AvailableSerialPorts" : "AvailableLanPorts";
            string name = argument;
            bool create = path.Contains("Execute_Create");
            if (create)
            {
                List<string> ports = Ports(list);
                int number = 1;
                while (serial && ports.Contains("Serial Port " + number))
                {
                    number++;
                }
                name = serial ? "Serial Port " + number : argument;
                if (ports.Count > 0)
                {
                    server.Copy(root + ports[0] + "/", root + name + "/");
                }
                if (serial)
                {
                    server.SetParameterNC_r(root + name + "/PortNo", argument, ref errorCode);
                }
            }
            Change(list, name, create);
            Change("AvailablePorts", name, create);
        }

        private List<string> Ports(string list)
        {
            int errorCode = 0;
            string value = server.GetParameter_r(root + list, ref errorCode) as string;
            return string.IsNullOrEmpty(value) ? new List<string>() : value.Split(',').ToList();
        }

        /// <summary>
        /// Adds the port to the comma-separated list or takes it out; an empty list has no value.
        /// </summary>
        private void Change(string list, string port, bool add)
        {
            int errorCode = 0;
            List<string> ports = Ports(list);
            ports.Remove(port);
            if (add)
            {
                ports.Add(port);
            }
            server.SetParameterNC_r(root + list, ports.Count > 0 ? string.Join(",", ports) : null, ref errorCode);
        }

        public void GetHWPortProperties(string port, ref object channel, ref object handshake)
        {
            lock (channels)
            {
                if (!channels.ContainsKey(port))
                {
                    channels[port] = new CommChannel();
                }
                channel = channels[port];
            }
            handshake = null;
        }
    }

    /// <summary>
    /// The channel of one port.
    /// </summary>
    public class CommChannel : ICommProcess, ICommDataSubscription, IDebugComponent3
    {
        private readonly List<ICommDataReceiver> receivers = new List<ICommDataReceiver>();
        private IParameterProvider monitor;

        public void Subscribe(ICommDataReceiver receiver)
        {
            lock (receivers)
            {
                receivers.Add(receiver);
            }
        }

        public void Unsubscribe(ICommDataReceiver receiver)
        {
            lock (receivers)
            {
                receivers.Remove(receiver);
            }
        }

        public void SetCallback(IParameterProvider callback)
        {
            monitor = callback;
        }

        /// <summary>
        /// Data that arrives on the port.
        /// </summary>
        public void Receive(byte[] data)
        {
            ICommDataReceiver[] current;
            lock (receivers)
            {
                current = receivers.ToArray();
            }
            foreach (ICommDataReceiver receiver in current)
            {
                receiver.DataReceived(data);
            }
            Report("RX", data);
        }

        public void Send(byte[] data)
        {
            Report("TX", data);
        }

        private void Report(string direction, byte[] data)
        {
            IParameterProvider callback = monitor;
            if (callback != null)
            {
                callback.SetParameter(direction, data);
            }
        }
    }
}
