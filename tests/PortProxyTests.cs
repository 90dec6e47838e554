using System.Collections.Generic;
using System.ComponentModel.Design;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.SensorIoManagement.SensorMMI;
using Xunit;

namespace SensorMMI.Tests
{
    /// <summary>
    /// The port list's proxies over the stand-in parameter server, as PortManagement creates them.
    /// </summary>
    public class PortProxyTests
    {
        /// <summary>
        /// Key prefix of the first LAN port's values; a full key reads e.g.
        /// "Local/SensorIOControl/HWPortManager/Lan Port 1/LOCAL PORT".
        /// </summary>
        private const string Lan = "SensorIOControl/HWPortManager/Lan Port 1/";

        private readonly ParameterServer server = new ParameterServer();

        private void Set(string path, object value)
        {
            // The error code is passed by ref and never checked.
            int errorCode = 0;
            server.SetParameterNC_r("Local/" + path, value, ref errorCode);
        }

        private object Get(string path)
        {
            int errorCode = 0;
            return server.GetParameter_r("Local/" + path, ref errorCode);
        }

        /// <summary>
        /// With withProtocol false, Protocol stays unset; the event test needs that gap.
        /// </summary>
        private void SetLanPort(bool withProtocol)
        {
            Set(Lan + "LOCAL IP ADDRESS", "127.0.0.1");
            Set(Lan + "LOCAL PORT", 5000);
            Set(Lan + "REMOTE IP ADDRESS", "127.0.0.2");
            Set(Lan + "REMOTE PORT", 5001);
            if (withProtocol)
            {
                Set(Lan + "Protocol", "NMEA");
            }
        }

        [Fact]
        public void LanPortReadsItsValuesFromItsPaths()
        {
            SetLanPort(true);
            var port = new LanPortProxy(server, "Lan Port 1", "Local");

            Assert.Equal("127.0.0.1", port.LocalIP);
            // The port was stored as the int 5000 but reads back as the string "5000".
            Assert.Equal("5000", port.LocalPort);
            Assert.Equal("127.0.0.2", port.RemoteIP);
            Assert.Equal("5001", port.RemotePort);
            Assert.Equal("NMEA", port.Protocol);
            Assert.True(port.IsLAN);
            Assert.Equal("Lan Port 1", port.TranslatedName);
        }

        [Fact]
        public void ServerChangeIsToldAndParameterChangedOnlyOnceTheSetIsValid()
        {
            SetLanPort(false);
            var port = new LanPortProxy(server, "Lan Port 1", "Local");
            var properties = new List<string>();
            int changes = 0;
            // PropertyChanged names are collected in order, and ParameterChanged is only counted.
            port.PropertyChanged += (s, e) => properties.Add(e.PropertyName);
            port.ParameterChanged += (s, e) => changes++;

            // A single server change reaches the proxy as PropertyChanged for RemotePort.
            // ParameterChanged stays at 0 because Protocol is still missing.
            Set(Lan + "REMOTE PORT", 6000);
            Assert.Equal(new[] { "RemotePort" }, properties);
            Assert.Equal(0, changes);

            // Setting the last missing value raises ParameterChanged once, and the proxy already
            // holds the earlier RemotePort change.
            Set(Lan + "Protocol", "NMEA");
            Assert.Equal(1, changes);
            Assert.Equal("6000", port.RemotePort);

            // After ReleaseServices, server changes no longer reach the proxy, so the count stays
            // at 1.
            port.ReleaseServices();
            Set(Lan + "Protocol", "Other");
            Assert.Equal(1, changes);
        }

        [Fact]
        public void ClientProtocolAndSensorPortAreWrittenToTheServer()
        {
            SetLanPort(true);
            Set("SensorIOControl/Sensors/GPS/PortNo", "None");
            Set("SensorIOControl/Sensors/GPS/Protocol", "NMEA");
            Set("SensorIOControl/Sensors/GPS/AssemblyName", "Bin/Gps.dll");
            Set("SensorIOControl/Sensors/GPS/AssemblyType", "Gps.Form");
            var port = new LanPortProxy(server, "Lan Port 1", "Local");
            var sensor = new SensorProxy(server, "GPS", "Local");
            int sensorChanges = 0;
            sensor.ParameterChanged += (s, e) => sensorChanges++;

            // Setting the port's Protocol and the sensor's PortNo writes both to the server. The
            // sensor's own Protocol keeps "NMEA".
            port.Protocol = "Binary";
            sensor.PortNo = port.PortName;

            Assert.Equal("Binary", Get(Lan + "Protocol"));
            Assert.Equal("Lan Port 1", Get("SensorIOControl/Sensors/GPS/PortNo"));
            Assert.Equal("Lan Port 1", sensor.PortNo);
            Assert.Equal("NMEA", sensor.Protocol);
            // This only checks that the sensor raised at least one ParameterChanged, not how many.
            Assert.True(sensorChanges > 0);
        }

        [Fact]
        public void OutputCopiesItsAssemblyFromTheServerOnlyWhenAsked()
        {
            Set("SensorIOControl/Outputs/Log/PortNo", "Serial Port 1");
            Set("SensorIOControl/Outputs/Log/AssemblyName", "Bin/Log.dll");
            Set("SensorIOControl/Outputs/Log/AssemblyType", "Log.Form");
            var output = new OutputProxy("Log");
            var plain = new OutputProxy("Log");

            // Only the call with true as its fourth argument copies AssemblyName and AssemblyType
            // from the server, and plain keeps null for them.
            output.Subscribe(server, "SensorIOControl/Outputs/Log/PortNo", "Local", true);
            plain.Subscribe(server, "SensorIOControl/Outputs/Log/PortNo", "Local");

            Assert.Equal("Serial Port 1", output.PortNo);
            Assert.Equal("Bin/Log.dll", output.AssemblyName);
            Assert.Equal("Log.Form", output.AssemblyType);
            Assert.Null(plain.AssemblyName);

            // A later server change to AssemblyType still reaches the proxy that subscribed with
            // true.
            Set("SensorIOControl/Outputs/Log/AssemblyType", "Log.Form2");
            Assert.Equal("Log.Form2", output.AssemblyType);
        }

        [Fact]
        public void OutputWithoutDataSourceKeepsItsPortHere()
        {
            var depth = new OutputProxy("Depth");
            // With a null data source, the PortNo set afterwards stays in the proxy and nothing
            // appears under "NMEAFilterPort".
            depth.Subscribe(server, "NMEAFilterPort", null);

            depth.PortNo = "None";

            Assert.Equal("None", depth.PortNo);
            Assert.Null(Get("NMEAFilterPort"));
        }

        [Fact]
        public void OnlyATwoWordPortNameIsTranslated()
        {
            var services = new ServiceContainer();
            services.AddService(typeof(ILanguageManager), new Language());
            // The fake language manager echoes "[section/key]", so the expected texts show which
            // section and key were asked for.
            server.Services = services;

            // The expected texts show the first word looked up in section "IO" and the number kept
            // after it. A name like "COM1" comes back unchanged.
            Assert.Equal("[IO/Serial] 2", new SerialPortProxy(server, "Serial Port 2", "Local").TranslatedName);
            Assert.Equal("[IO/Lan] 3", new LanPortProxy(server, "Lan Port 3", "Local").TranslatedName);
            Assert.Equal("COM1", new SerialPortProxy(server, "COM1", "Local").TranslatedName);
        }

        private class Language : ILanguageManager
        {
            public string GetString(string section, string key)
            {
                return "[" + section + "/" + key + "]";
            }
        }
    }
}
