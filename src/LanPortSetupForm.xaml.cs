/*
 * Form that edits one LAN port's parameters directly and serves as its own data context instead of
 * using a separate view model. The constructor takes the port name, the local and remote flags and
 * a second source, then creates the proxies that match the port type and sets the title and help
 * page. AcquireServices looks up the parameter server, builds a proxy set, registers the existing
 * proxies under paths built from the port name, and polls them with the prefix Local. Change
 * handlers copy polled values into the bound properties, AcceptChanges commits the set, and
 * ReleaseServices terminates it.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for LanPortSetupForm.xaml
    /// Form to set up LAN port parameters.
    /// </summary>
    public partial class LanPortSetupForm: FormBase
    {
        private const string LocalPortString = "LOCAL PORT";
        private const string RemotePortString = "REMOTE PORT";
        private const string RemoteIPString = "REMOTE IP ADDRESS";
        private const string LocalIPString = "LOCAL IP ADDRESS";
        private const string CommunicationModeString = "MODE";

        private const string AvailableIPAddressesString = "AvailableIPAddresses";

        private string port;

        private string secondSource;

        /// <summary>
        /// Created in InitializeParameters, then terminated and cleared in ReleaseServices; null
        /// before AcquireServices runs and after release.
        /// </summary>
        private ParameterProxySet parameterSet;
        /// <summary>
        /// Prefix passed to PollValues when the proxies are read.
        /// </summary>
        private string serverApplicationPrefix = "Local";
        private StringParameterProxy localPort;
        private int currentLocalPort;
        private int currentRemotePort;
        private StringParameterProxy remotePort;
        private StringParameterProxy remoteIP;
        private IntParameterProxy communicationMode;        // specific use for optical RS485 card
        private IntParameterProxy reinitializeCommunication;// specific use for optical RS485 card
        private StringParameterProxy secondRemoteIP;// specific use for optical RS485 card
        private int[] ip = new int[4];

        /// <summary>
        /// Constructor
        /// </summary>
        public LanPortSetupForm(string _port, bool bLocal, bool bRemote, string _secondSource)
        {
            port = _port;
            secondSource = _secondSource;
            this.InitializeComponent();
            // Bindings inside formGrid resolve against this form's own properties, such as
            // CurrentLocalPort and Ip1.
            this.formGrid.DataContext = this;

            // Proxies match the port type: local gets the local port; remote gets the remote port
            // and IP; remote without local also gets the mode proxies. Anything not created here
            // stays null and is skipped during registration.
            if (bLocal == true)
            {
                localPort = new StringParameterProxy();
            }

            if (bRemote == true)
            {
                remotePort = new StringParameterProxy();
                remoteIP = new StringParameterProxy();
                if (false == bLocal)
                {
                    communicationMode = new IntParameterProxy();
                    reinitializeCommunication = new IntParameterProxy();
                    secondRemoteIP = new StringParameterProxy();
                }
            }
            // The port name is put before the existing title; for example, LAN1 before Setup gives
            // LAN1 Setup.
            this.Title = port + " " + this.Title;
            helpID = "pi5_lan_port_setup.html";
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="parameters"></param>
        protected override void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
            // The as cast yields null when the provider does not supply IParameterServerDN, and
            // the proxy set is then built with a null server.
            parameterServer = serviceProvider.GetService(typeof(IParameterServerDN)) as IParameterServerDN;

            // Parameters are registered and polled before the base class acquires its services.
            InitializeParameters(parameterServer);

            base.AcquireServices(serviceProvider, parameters);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override bool AcceptChanges()
        {
            // Commits the proxy set's pending values before the base accept logic runs. This needs
            // the set created in AcquireServices.
            parameterSet.AcceptChanges();
            return base.AcceptChanges();
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void ReleaseServices()
        {
            // The null check skips termination when the set was never created or was already
            // released.
            if (parameterSet != null)
            {
                parameterSet.Terminate();
                parameterSet = null;
            }
        }

        private void InitializeParameters(IParameterServerDN parameterServer)
        {
            // A new proxy set is built on each call, and every proxy registered below goes into
            // it.
            parameterSet = new ParameterProxySet(parameterServer);

            string s = "SensorIOControl/HWPortManager/";

            if (availableIPAddresses != null)
            {
                parameterSet.Add(availableIPAddresses.Initialize(s + AvailableIPAddressesString));
                availableIPAddresses.ValueChangeEvent += AvailableIPAddressesChanged;
            }
            
            // Per-port paths start here; for example, port LAN1 gives
            // SensorIOControl/HWPortManager/LAN1/REMOTE PORT. The available-address list above is
            // read before the port is appended.
            s += port + "/";

            // A null or one-character second source falls back to the port path, so the mode is
            // read from the port path followed by MODE. The null test comes first because Length
            // on null throws.
            if (secondSource == null)
            {
                secondSource = s;
            }

            if (secondSource.Length < 2)
            {
                secondSource = s;
            }

            if (remotePort != null)
            {
                parameterSet.Add(remotePort.Initialize(s + RemotePortString));
                remotePort.ValueChangeEvent += remotePort_ValueChangeEvent;
            }
            if (localPort != null)
            {
                parameterSet.Add(localPort.Initialize(s + LocalPortString));
                localPort.ValueChangeEvent += localPort_ValueChangeEvent;
            }
            if (remoteIP != null)
            {
                parameterSet.Add(remoteIP.Initialize(s + RemoteIPString));
                remoteIP.ValueChangeEvent += remoteIP_ValueChangeEvent;
            }
            if (localIP != null)
            {
                parameterSet.Add(localIP.Initialize(s + LocalIPString));
                localIP.ValueChangeEvent += localIP_ValueChangeEvent;
            }

            // Only remote-only ports have a mode proxy. It is read from the second source, and no
            // change handler is attached here.
            if (communicationMode != null)
            {
                parameterSet.Add(communicationMode.Initialize(secondSource + CommunicationModeString));
            }
            
            // Values are polled after every proxy has been added.
            parameterSet.PollValues(serverApplicationPrefix);
        }
        private void localIP_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // The local IP is shown straight from the proxy, so a change only needs a
            // notification.
            Notify("CurrentLocalIP");
        }
        
        private void remotePort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // External changes are ignored here. Other changes are parsed as an integer and copied
            // into CurrentRemotePort, which writes the text back to the proxy and notifies. A
            // non-numeric value throws.
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
            {
                return;
            }
            CurrentRemotePort = System.Convert.ToInt32(args.parameterValue.ToString());
        }

        private void localPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
            {
                return;
            }
            CurrentLocalPort = System.Convert.ToInt32(args.parameterValue.ToString());
        }

        /// <summary>
        /// paramteter: AvailableIPAddresses
        /// </summary>
        /// <param name="args"></param>
        public void AvailableIPAddressesChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // The comma-separated list replaces the alternatives with trimmed entries; an empty
            // value gives one empty entry.
            string[] ips = args.parameterValue.ToString().Split(','); ////192.168.101.1, 192.168.201.1, 127.0.0.1

            localIPAlternatives.Clear();
            foreach (string ip in ips)
            {
                localIPAlternatives.Add(ip.Trim());
            }
        }

        private void remoteIP_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
            {
                return;
            }
            // The address needs at least four dot-separated numeric parts. Each Ip setter writes
            // back the joined address, so the proxy sees three in-between addresses before the
            // final one.
            string[] s = args.parameterValue.ToString().Split('.');
            Ip1 = int.Parse(s[0]);
            Ip2 = int.Parse(s[1]);
            Ip3 = int.Parse(s[2]);
            Ip4 = int.Parse(s[3]);
        }

        /// <summary>
        /// Joins the octets with dots; for example, {10, 0, 0, 5} gives 10.0.0.5.
        /// </summary>
        private string GetAddress()
        {
            string s = "";
            bool bFirst = true;

            foreach (int i in ip)
            {
                if (!bFirst)
                {
                    s = s + '.';
                }
                else
                {
                    bFirst = false;
                }
                s = s + i.ToString();
            }
            return s;
        }
        /// <summary>
        /// Created with the form, so the local IP and available-address proxies are registered for
        /// every port type.
        /// </summary>
        StringParameterProxy availableIPAddresses = new StringParameterProxy();
        StringParameterProxy localIP = new StringParameterProxy();
        ObservableCollection<string> localIPAlternatives = new ObservableCollection<string>();
        /// <summary>
        /// Parameter: RemoteHost
        /// </summary>
        public string CurrentRemoteIP
        {
            // Reads and writes the remote IP proxy directly; that proxy is created only for remote
            // ports.
            get { return remoteIP.GetValue(); }
            set { remoteIP.SetValue(value); }
        }
        /// <summary>
        /// Parameter: CurrentLocalIP
        /// </summary>
        public string CurrentLocalIP
        {
            get { return localIP.GetValue(); }
            set { localIP.SetValue(value); }
        }

        /// <summary>
        /// Parameter: LocalIPAlternatives
        /// </summary>
        public ObservableCollection<string> LocalIPAlternatives
        {
            get { return localIPAlternatives; }
        }

        /// <summary>
        /// Parameter: CurrentLocalPort
        /// </summary>
        public int CurrentLocalPort
        {
            get
            {
                return currentLocalPort;
            }
            set
            {
                // The setter keeps the number, writes its text to the local proxy when there is
                // one, and notifies the binding.
                currentLocalPort = value;
                if (localPort != null)
                {
                    localPort.SetValue(currentLocalPort.ToString());
                }
                Notify("CurrentLocalPort");
            }
        }

        /// <summary>
        /// Parameter: CurrentRemotePort
        /// </summary>
        public int CurrentRemotePort
        {
            get 
            { 
                return currentRemotePort; 
            }
            set
            {
                currentRemotePort = value;
                if (remotePort != null)
                {
                    remotePort.SetValue(currentRemotePort.ToString());
                }
                Notify("CurrentRemotePort");
            }
        }

        /// <summary>
        /// Parameter: _Ip1
        /// </summary>
        public int Ip1
        {
            get
            {
                return ip[0];
            }
            set
            {
                ip[0] = value;
                remoteIP.SetValue(GetAddress());
                Notify("Ip1");
            }
        }

        /// <summary>
        /// Parameter: _Ip2
        /// </summary>
        public int Ip2
        {
            get 
            { 
                return ip[1];
            }
            set
            {
                ip[1] = value;
                remoteIP.SetValue(GetAddress());
                Notify("Ip2");
            }
        }

        /// <summary>
        /// Parameter: _Ip3
        /// </summary>
        public int Ip3
        {
            get 
            { 
                return ip[2];
            }
            set
            {
                ip[2] = value;
                remoteIP.SetValue(GetAddress());
                Notify("Ip3");
            }
        }

        /// <summary>
        /// Parameter: _Ip4
        /// </summary>
        public int Ip4
        {
            get 
            { 
                return ip[3];
            }
            set
            {
                ip[3] = value;
                remoteIP.SetValue(GetAddress());
                Notify("Ip4");
            }
        }
    }
}
