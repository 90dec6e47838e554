/*
 * Wraps the per-item parameters that the port management view model shows: serial ports, LAN
 * ports, sensors and outputs. Each proxy puts its item's parameters, with paths built from the
 * item name, into its own ParameterProxySet. It raises a plain ParameterChanged event for a set
 * change only while the set is valid. The two port proxies also raise property-change
 * notifications for the form's list views, and their Sensors and Outputs text is written from
 * outside by the view model. ReleaseServices ends a proxy's use: it terminates the set and nulls
 * the parameter fields.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    using Lornevia.CommonAndInterfaces.ManagedInterfaces;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Logging;
    using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
    /// <summary>
    /// Provides access to a SerialPortService
    /// </summary>
    //------------------------------------------------------------------------------
    // A class to access the configuation for a Serial Port
    public class SerialPortProxy : IPortProxy, INotifyPropertyChanged
    {
        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">EventArgs</param>
        public delegate void ParameterChangeEventHandler(object sender, EventArgs args);
        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event arguments</param>
        public event ParameterChangeEventHandler ParameterChanged;

        //------------------------------------------
        // Instance variables
        private ParameterProxySet paramSet;
        /// <summary>
        /// Used in every parameter path and as the key the view model matches against PortName.
        /// </summary>
        private string serialPort;                  //The port name
        /// <summary>
        /// The display name: the raw name, unless a language manager is found and the name contains
        /// a space.
        /// </summary>
        private string translatedName;
        private StringParameterProxy portNo = new StringParameterProxy();
        private StringParameterProxy baudRate = new StringParameterProxy();
        private StringParameterProxy dataBits = new StringParameterProxy();
        private WpfStringParameter parity = new WpfStringParameter();
        private StringParameterProxy protocol = new StringParameterProxy();     // Type of plugin protocol to activate at the port
        /// <summary>
        /// Starts as "-", the marker the view model also writes for no sensors.
        /// </summary>
        private string sensors = "-";            //A list of names of sensors at the port as a concatenated string
        private string outputs = "-";            //A list of outputs to the port as a concatenated string
        /// <summary>
        /// Starts true; the view model sets the real state in UpdateSerialPortStatus.
        /// </summary>
        private bool verified = true;

        //------------------------------------------------------------------------
        // Constructor. One for each Serial port
        // Registers called for change of parameters..
        //------------------------------------------------------------------------
        internal SerialPortProxy(object srv, string sPort, string dataSource)
        {
            try
            {
                // A failure anywhere in setup is only logged, and the caller still receives the
                // proxy.
                paramSet = new ParameterProxySet(srv);
                serialPort = sPort;
                translatedName = serialPort;
                ILanguageManager language = ServiceLocator.LocateService<ILanguageManager>(srv);
                if (language != null)
                {
                    // For "A B 3" the name splits into three tokens, giving the localized word
                    // followed by "3". A name without a space keeps its raw form.
                    string[] found = serialPort.Split(' ');
                    if (found.Length > 1)
                    {
                        translatedName =  language.GetString("IO","Serial")+" "+found[found.Length-1];
                    }
                }
                // These are standard names for SerialPortService.
                paramSet.Add(portNo.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/PortNo"));
                paramSet.Add(baudRate.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Baudrate"));
                paramSet.Add(dataBits.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Databit"));
                paramSet.Add(parity.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Parity"));
                paramSet.Add(protocol.Initialize("SensorIOControl/HWPortManager/" + serialPort + "/Protocol"));

                // The set-level change drives ParameterChanged; the per-parameter events below
                // only drive property notifications.
                paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(SerialPortProxyChanged);

                portNo.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(portNo_ValueChangeEvent);
                baudRate.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(baudRate_ValueChangeEvent);
                dataBits.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(dataBits_ValueChangeEvent);
                protocol.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(protocol_ValueChangeEvent);
                // Subscribing comes last, after every handler is attached.
                paramSet.Subscribe(dataSource);
                // Marks the proxy as serial; LanPortProxy sets this to true.
                IsLAN = false;
            }
            catch (Exception exc)
            {
                MsgLog.LogDebugMessage("Exception creating SerialPortProxy " + exc.Message);
            }
        }
        //------------------------------------------------------------------------
        // Releasing services
        //------------------------------------------------------------------------
        internal void ReleaseServices()
        {
            // Unhooks and terminates the set, then nulls the parameter fields and Parent. Getters
            // that read those fields cannot be used afterwards.
            if (paramSet != null)
            {
                // Unregister from events
                paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(SerialPortProxyChanged);
                // unsubscribe from parameters in set
                paramSet.Terminate();
                paramSet = null;
            }
            portNo = null;
            baudRate = null;
            dataBits = null;
            parity = null;
            protocol = null;
            Parent = null;
        }

        private void portNo_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // Resource follows PortNo. An unverified proxy asks the view model again, so a valid
            // COM resource clears the mark without waiting for a COM list change; a verified proxy
            // is not rechecked here.
            Notify("Resource");
            if (!Verified && Parent != null)
            {
                Verified = Parent.Verify(Resource);
            }
        }

        private void baudRate_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("Baudrate");
        }

        private void dataBits_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("Databits");
        }

        private void protocol_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("Protocol");
        }
        //------------------------------------------------------------------------
        //Implementation of existing working member functions
        //Get Port Name
        //------------------------------------------------------------------------
        public string PortName { get { return serialPort; } }
        public string TranslatedName { get { return translatedName; } }
        /// <summary>
        /// The PortNo value, which the view model compares with the available COM port names.
        /// </summary>
        public string Resource { get { return portNo.GetValue(); } }
        public string Baudrate { get { return baudRate.GetValue(); } }
        public string Databits { get { return dataBits.GetValue(); } }

        public WpfStringParameter Parity { get { return parity; } }

        public string Protocol
        {
            get
            {
                return protocol.GetValue();
            }
            set
            {
                // Writing sets the value and immediately accepts it.
                protocol.SetValue(value);
                protocol.AcceptChanges();
            }
        }
        /// <summary>
        /// Sensors and Outputs are plain text owned by the view model; each write notifies the
        /// bound view.
        /// </summary>
        public string Sensors { get { return sensors; } set { sensors = value; Notify("Sensors"); } }

        public string Outputs { get { return outputs; } set { outputs = value; Notify("Outputs"); } }
        public bool IsLAN { get; set; }

        public bool Verified { get { return verified; } set { verified = value; Notify("Verified"); } }

        /// <summary>
        /// Set by the view model for new proxies, used only by the PortNo handler, and cleared on
        /// release.
        /// </summary>
        public PortManagement Parent { get; set; }

        //--------------------------------------------
        //  Handle when a serial port proxy is changed
        //--------------------------------------------
        private void SerialPortProxyChanged(object sender, ParameterProxySet.ParameterChangeEventArgs args)
        {
            // ParameterChanged is held back until the set reports itself valid.
            if (paramSet.IsValid())
            {
                if (ParameterChanged != null)
                {
                    ParameterChanged(this, new EventArgs());
                }
            }
        }

        //---------------------------------
        // Implementing INotifyPropertyChanged interface
        //---------------------------------
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged under the given name, which must match a bound property name such
        /// as Resource or Verified.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
    /// <summary>
    /// LAN counterpart of SerialPortProxy, with the same naming, translation and release pattern
    /// over local and remote address and port parameters. It has no Parent and no verification
    /// step.
    /// </summary>
    public class LanPortProxy : IPortProxy, INotifyPropertyChanged
    {
        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">EventArgs</param>
        public delegate void ParameterChangeEventHandler(object sender, EventArgs args);
        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event arguments</param>
        public event ParameterChangeEventHandler ParameterChanged;
        //------------------------------------------
        // Instance variables
        private ParameterProxySet paramSet;
        private string lanPort;     //The lan name
        private string translatedName;
        private StringParameterProxy localIP = new StringParameterProxy();
        private StringParameterProxy localPort = new StringParameterProxy();
        private StringParameterProxy remotePort = new StringParameterProxy();
        private StringParameterProxy remoteIP = new StringParameterProxy();
        private StringParameterProxy protocol = new StringParameterProxy();     // Type of plugin protocol to activate at the port
        /// <summary>
        /// Unlike the serial proxy this starts null, until UpdateSensorAllocation assigns it.
        /// </summary>
        private string sensors; //A list of names of sensors at the port as a concatenated string
        private string outputs = "-";            //A list of outputs to the port as a concatenated string

        //------------------------------------------------------------------------
        // Constructor. One for each LAN port
        // Registers called for change of parameters..
        //------------------------------------------------------------------------
        internal LanPortProxy(object srv, string lPort, string dataSource)
        {
            paramSet = new ParameterProxySet(srv);
            lanPort = lPort;
            translatedName = lanPort;
            // A name with a space gets the localized LAN word plus its last token, so "Lan Port 2"
            // becomes the localized word followed by "2".
            ILanguageManager language = ServiceLocator.LocateService<ILanguageManager>(srv);
            if (language != null)
            {
                string[] found = lanPort.Split(' ');
                if (found.Length > 1)
                {
                    translatedName = language.GetString("IO","Lan") + " " + found[found.Length - 1];
                }
            }
            // These are standard names for LanPortService.
            paramSet.Add(localIP.Initialize("SensorIOControl/HWPortManager/" + lanPort + "/LOCAL IP ADDRESS"));
            paramSet.Add(localPort.Initialize("SensorIOControl/HWPortManager/" + lanPort + "/LOCAL PORT"));
            paramSet.Add(remoteIP.Initialize("SensorIOControl/HWPortManager/" + lanPort + "/REMOTE IP ADDRESS"));
            paramSet.Add(remotePort.Initialize("SensorIOControl/HWPortManager/" + lanPort + "/REMOTE PORT"));
            paramSet.Add(protocol.Initialize("SensorIOControl/HWPortManager/" + lanPort + "/Protocol"));

            paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(LanPortProxyChanged);
            localIP.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(localIP_ValueChangeEvent);
            localPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(localPort_ValueChangeEvent);
            remoteIP.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(remoteIP_ValueChangeEvent);
            remotePort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(remotePort_ValueChangeEvent);
            protocol.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(protocol_ValueChangeEvent);
            // Subscribing comes last, after every handler is attached.
            paramSet.Subscribe(dataSource);
            IsLAN = true;
        }
        //------------------------------------------------------------------------
        // Releasing services
        //------------------------------------------------------------------------
        internal void ReleaseServices()
        {
            // Same teardown as the serial proxy, without a Parent to clear; the address and port
            // getters cannot be used afterwards.
            if (paramSet != null)
            {
                paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(LanPortProxyChanged);
                paramSet.Terminate();
                paramSet = null;
            }
            localIP = null;
            localPort = null;
            remoteIP = null;
            remotePort = null;
            protocol = null;
        }

        private void localIP_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("LocalIP");
        }

        private void localPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("LocalPort");
        }

        private void remoteIP_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("RemoteIP");
        }

        private void remotePort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("RemotePort");
        }

        private void protocol_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            Notify("Protocol");
        }
        //------------------------------------------------------------------------
        //Implimentation of existing working member functions
        //Get Port Name
        //------------------------------------------------------------------------
        public string PortName { get { return lanPort; } }
        public string TranslatedName { get { return translatedName; } }

        public string LocalIP { get { return localIP.GetValue(); } }
        public string LocalPort { get { return localPort.GetValue(); } }
        public string RemoteIP { get { return remoteIP.GetValue(); } }
        public string RemotePort { get { return remotePort.GetValue(); } }
        public string Protocol
        {
            get
            {
                return protocol.GetValue();
            }
            set
            {
                protocol.SetValue(value);
                protocol.AcceptChanges();
            }
        }
        public string Sensors { get { return sensors; } set { sensors = value; Notify("Sensors"); } }

        public string Outputs { get { return outputs; } set { outputs = value; Notify("Outputs"); } }
        //--------------------------------------------
        // Handle when a lan port proxy is changed
        //--------------------------------------------
        private void LanPortProxyChanged(object sender, ParameterProxySet.ParameterChangeEventArgs args)
        {
            // ParameterChanged is forwarded only while the set is valid.
            if (paramSet.IsValid())
            {
                if (ParameterChanged != null)
                {
                    ParameterChanged(this, new EventArgs());
                }
            }
        }

        //---------------------------------
        // Implementing INotifyPropertyChanged interface
        //---------------------------------
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public bool IsLAN { get; set; }

        /// <summary>
        /// Constant true, so code reading Verified through either port type treats LAN ports as
        /// valid.
        /// </summary>
        public bool Verified { get { return true; } }
    }

    //------------------------------------------------------------------------
    // A class to access the configuation for a Sensor
    public class SensorProxy
    {
        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">EventArgs</param>
        public delegate void ParameterChangeEventHandler(object sender, EventArgs args);

        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event arguments</param>
        public event ParameterChangeEventHandler ParameterChanged;
        //------------------------------------------
        // Instance variables
        private ParameterProxySet paramSet;
        private string sensor;                  //The sensor name
        private StringParameterProxy portNo = new StringParameterProxy();
        private StringParameterProxy protocol = new StringParameterProxy();
        private StringParameterProxy assemblyType = new StringParameterProxy();
        private StringParameterProxy assemblyName = new StringParameterProxy();

        //------------------------------------------------------------------------
        // Constructor. One for each Sensor
        // Registers called for change of parameters..
        //------------------------------------------------------------------------
        internal SensorProxy(object srv, string s, string dataSource)
        {
            // Parameters live under SensorIOControl/Sensors/name. PortNo is the value the view
            // model matches against port names to label ports.
            paramSet = new ParameterProxySet(srv);
            sensor = s;
            paramSet.Add(portNo.Initialize("SensorIOControl/Sensors/" + sensor + "/PortNo"));
            paramSet.Add(protocol.Initialize("SensorIOControl/Sensors/" + sensor + "/Protocol"));
            paramSet.Add(assemblyName.Initialize("SensorIOControl/Sensors/" + sensor + "/AssemblyName"));
            paramSet.Add(assemblyType.Initialize("SensorIOControl/Sensors/" + sensor + "/AssemblyType"));
            // Only the set-level change is handled, and it feeds the view model's
            // SensorProxyChanged.
            paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(SensorProxyChanged);
            paramSet.Subscribe(dataSource);
        }

        //------------------------------------------------------------------------
        // Releasing services
        //------------------------------------------------------------------------
        internal void ReleaseServices()
        {
            // Only portNo is nulled besides the set, so PortNo cannot be read afterwards.
            if (paramSet != null)
            {
                // Unregister from events
                paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(SensorProxyChanged);
                // unsubscribe from parameters in set
                paramSet.Terminate();
                paramSet = null;
            }
            portNo = null;
        }

        //------------------------------------------------------------------------
        //Implementation of existing working member functions
        //Get Sensor Name
        //------------------------------------------------------------------------
        internal string Sensor { get { return sensor; } }

        internal string PortNo
        {
            get
            {
                return portNo.GetValue();
            }
            set
            {
                // Writing sets and immediately accepts the new port.
                portNo.SetValue(value);
                portNo.AcceptChanges();
            }
        }
        internal string Protocol { get { return protocol.GetValue(); } }
        internal string AssemblyName { get { return assemblyName.GetValue(); } }
        internal string AssemblyType { get { return assemblyType.GetValue(); } }
        //--------------------------------------------
        //  Handle when a sensor proxy is changed
        //--------------------------------------------
        private void SensorProxyChanged(object sender, ParameterProxySet.ParameterChangeEventArgs args)
        {
            // The change is forwarded only while the set is valid.
            if (paramSet.IsValid())
            {
                if (ParameterChanged != null)
                {
                    ParameterChanged(this, new EventArgs());
                }
            }
        }
    }
    //------------------------------------------------------------------------
    // A class to access the configuation for an Output
    public class OutputProxy
    {
        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="args">EventArgs</param>
        public delegate void ParameterChangeEventHandler(object sender, EventArgs args);

        /// <summary>
        /// This event notifies clients that a parameter change has occured..
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="args">event arguments</param>
        public event ParameterChangeEventHandler ParameterChanged;
        //------------------------------------------
        // Instance variables
        private ParameterProxySet paramSet;
        /// <summary>
        /// portNo is bound to whatever path Subscribe receives, not only to a parameter named
        /// PortNo.
        /// </summary>
        private StringParameterProxy portNo = new StringParameterProxy();
        private StringParameterProxy assemblyType = new StringParameterProxy();
        private StringParameterProxy assemblyName = new StringParameterProxy();
        //------------------------------------------------------------------------
        // Constructor. One for each Output
        //------------------------------------------------------------------------
        internal OutputProxy(string s)
        {
            // Only records the name; nothing is bound or subscribed until Subscribe is called.
            Output = s;
        }

        internal void Subscribe(object srv, string path, string dataSource, bool assembly = false)
        {
            // Each call builds a fresh set. With assembly true it also binds AssemblyType and
            // AssemblyName under SensorIOControl/Outputs/name and copies their values into the
            // properties.
            paramSet = new ParameterProxySet(srv);
            paramSet.Add(portNo.Initialize(path));
            if (assembly)
            {
                paramSet.Add(assemblyType.Initialize("SensorIOControl/Outputs/" + Output + "/AssemblyType"));
                paramSet.Add(assemblyName.Initialize("SensorIOControl/Outputs/" + Output + "/AssemblyName"));
                assemblyName.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(assemblyName_ValueChangeEvent);
                assemblyType.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(assemblyType_ValueChangeEvent);
            }
            paramSet.ParameterChanged += new ParameterProxySet.ParameterChangeEventHandler(OutputProxyChanged);
            // A null data source leaves the set unsubscribed, as for the Depth placeholder.
            if (dataSource != null)
            {
                paramSet.Subscribe(dataSource);
            }
        }

        private void assemblyType_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // Copies the new value into AssemblyType; the view model sets this property directly
            // for outputs subscribed without assembly parameters.
            AssemblyType = (string)args.parameterValue;
        }

        private void assemblyName_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            AssemblyName = (string)args.parameterValue;
        }

        //------------------------------------------------------------------------
        // Releasing services
        //------------------------------------------------------------------------
        internal void ReleaseServices()
        {
            // Before Subscribe the set is null and nothing happens; portNo is nulled only when a
            // set existed.
            if (paramSet != null)
            {
                // Unregister from events
                paramSet.ParameterChanged -= new ParameterProxySet.ParameterChangeEventHandler(OutputProxyChanged);
                // unsubscribe from parameters in set
                paramSet.Terminate();
                paramSet = null;
                portNo = null;
            }
        }

        //------------------------------------------------------------------------
        //Implementation of existing working member functions
        //Get Output Name
        //------------------------------------------------------------------------
        internal string Output { get; set; }

        internal string PortNo
        {
            get
            {
                return portNo.GetValue();
            }
            set
            {
                // Writing sets and immediately accepts the value, which is how the placeholder
                // gets "None".
                portNo.SetValue(value);
                portNo.AcceptChanges();
            }
        }

        /// <summary>
        /// Plain properties, so fixed outputs can have their form assembly set directly.
        /// </summary>
        internal string AssemblyName { get; set; }

        internal string AssemblyType { get; set; }

        /// <summary>
        /// True when the Use With LAN is True
        /// </summary>
        internal bool UseWithLAN { get; set; }

        //--------------------------------------------
        //  Handle when an output proxy is changed
        //--------------------------------------------
        private void OutputProxyChanged(object sender, ParameterProxySet.ParameterChangeEventArgs args)
        {
            // Forwarded only while the set is valid; the view model then moves the output to its
            // PortNo.
            if (paramSet.IsValid())
            {
                if (ParameterChanged != null)
                {
                    ParameterChanged(this, new EventArgs());
                }
            }
        }
    }
}
