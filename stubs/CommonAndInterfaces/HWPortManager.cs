// Stand-in for the host's hardware port manager (Interop.SensorManagement) and its port channels
// (Interop.Communication, Interop.DebugComponent). One channel is kept per port name. The wire or device behind a
// channel is not there: Receive feeds it data, which goes to its subscribers and to the monitor as "RX"; data sent
// through it goes to the monitor as "TX".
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
    using Lornevia.CommonAndInterfaces.Interop.Communication;
    using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
    using Lornevia.CommonAndInterfaces.Interop.Parameter;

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
