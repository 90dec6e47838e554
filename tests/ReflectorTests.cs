using System.Collections.Generic;
using System.ComponentModel.Design;
using Lornevia.CommonAndInterfaces.Interop.Parameter;
using Lornevia.CommonAndInterfaces.Interop.SensorManagement;
using Lornevia.SensorIoManagement.SensorMMI;
using Xunit;

namespace SensorMMI.Tests
{
    /// <summary>
    /// Reflector as the component host runs it, over the stand-in port manager.
    /// </summary>
    public class ReflectorTests
    {
        private readonly HWPortManager ports = new HWPortManager();
        private readonly Reflector reflector = new Reflector();
        private readonly Monitor sent = new Monitor();

        public ReflectorTests()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(IHWPortManager), ports);
            reflector.AcquireServices(services);
            foreach (string port in new[] { "Serial Port 1", "Serial Port 2", "Lan Port 1" })
            {
                Channel(port).SetCallback(sent);
            }
        }

        /// <summary>
        /// GetHWPortProperties fills the channel by ref; the handshake value is ignored.
        /// </summary>
        private CommChannel Channel(string port)
        {
            object channel = null;
            object handshake = null;
            ports.GetHWPortProperties(port, ref channel, ref handshake);
            return (CommChannel)channel;
        }

        [Fact]
        public void DataOnTheInputPortGoesOutOnTheOutputPort()
        {
            reflector.SetParameter("InputPort", "Serial Port 1");
            reflector.SetParameter("OutputPort", "Lan Port 1");
            byte[] data = { 0x24, 0x47, 0x0D, 0x0A };

            // Receiving on the input port should make the reflector send the same bytes out on the
            // output port.
            Channel("Serial Port 1").Receive(data);

            Assert.Equal("Lan Port 1", reflector.GetParameter("OutputPort"));
            // Exactly one TX is expected, and its value is the received array.
            Assert.Contains(("TX", (object)data), sent.Calls);
            Assert.Single(sent.Calls, c => c.Name == "TX");
        }

        [Fact]
        public void NonePortSubscribesAndSendsNothing()
        {
            // With "None" as the input, nothing is subscribed, so bytes on Serial Port 1 produce
            // no TX.
            reflector.SetParameter("InputPort", "None");
            reflector.SetParameter("OutputPort", "Serial Port 2");
            Channel("Serial Port 1").Receive(new byte[] { 1 });
            Assert.DoesNotContain(sent.Calls, c => c.Name == "TX");

            reflector.SetParameter("InputPort", "Serial Port 1");
            // With "None" as the output, data on a subscribed input is still not sent anywhere.
            reflector.SetParameter("OutputPort", "None");
            Channel("Serial Port 1").Receive(new byte[] { 2 });
            Assert.DoesNotContain(sent.Calls, c => c.Name == "TX");
        }

        [Fact]
        public void AnInputPortLeftIsNoLongerReflected()
        {
            reflector.SetParameter("InputPort", "Serial Port 1");
            reflector.SetParameter("OutputPort", "Lan Port 1");
            // Switching InputPort to Serial Port 2 must drop Serial Port 1, so later bytes on it
            // are not reflected.
            reflector.SetParameter("InputPort", "Serial Port 2");
            Channel("Serial Port 1").Receive(new byte[] { 1 });
            Assert.DoesNotContain(sent.Calls, c => c.Name == "TX");
        }

        private class Monitor : IParameterProvider
        {
            /// <summary>
            /// Each SetParameter call is kept as a name and value pair, in call order.
            /// </summary>
            public List<(string Name, object Value)> Calls { get; } = new List<(string Name, object Value)>();

            public object GetParameter(string bstrParameterName)
            {
                // Nothing here reads from the Monitor, so GetParameter just returns null.
                return null;
            }

            public void SetParameter(string bstrParameterName, object vPar)
            {
                Calls.Add((bstrParameterName, vPar));
            }
        }
    }
}
