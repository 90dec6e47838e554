/*
 * View model and form for setting up one LAN port, showing fields according to whether the port is
 * local, remote or both. AcquireServices reads the port name, the local and remote flags, a second
 * parameter source and an optional display name from its parameters. It then creates the matching
 * parameter proxies and sets the row visibilities. InitializeParameters must run afterwards,
 * because it registers only the proxies that exist, under paths built from the port name, and then
 * polls their values. Value-change handlers either copy polled values into the bound properties or
 * enable Apply on external changes, and the bound setters write edits back through the proxies.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for LanPortSetup.xaml
    /// </summary>
    public partial class LanPortSetup : FormBase2
    {
        /// <summary>
        /// 
        /// </summary>
        public LanPortSetup()
        {
            this.InitializeComponent();

            ViewModel = new LanPortSetupViewModel();

            // Injection of viewModel        
            formBottomLine.Content = ViewModel;
        }
   }

    /// <summary>
    /// 
    /// </summary>
    public class LanPortSetupViewModel : FormBaseViewModel
    {
        /// <summary>
        /// Parameter names are appended to the port path; for example, port LAN1 gives
        /// SensorIOControl/HWPortManager/LAN1/LOCAL PORT.
        /// </summary>
        private const string LocalPortString = "LOCAL PORT";
        private const string RemotePortString = "REMOTE PORT";
        private const string RemoteIPString = "REMOTE IP ADDRESS";
        private const string LocalIPString = "LOCAL IP ADDRESS";
        private const string CommunicationModeString = "MODE";

        /// <summary>
        /// This name is read at the manager level instead of under a port, so its path is
        /// SensorIOControl/HWPortManager/AvailableIPAddresses.
        /// </summary>
        private const string AvailableIPAddressesString = "AvailableIPAddresses";
        private Visibility localPortVisibility;
        private Visibility remoteVisibility;
        private string port;
        private string translatedName;
        private string secondSource;

        /// <summary>
        /// These proxies stay null unless AcquireServices creates them for the port type, and a
        /// null proxy is neither registered nor polled.
        /// </summary>
        private StringParameterProxy localPort;
        private int currentLocalPort;
        private int currentRemotePort;
        private StringParameterProxy remotePort;
        private StringParameterProxy remoteIP;
        private IntParameterProxy communicationMode;        // specific use for optical RS485 card
        private IntParameterProxy reinitializeCommunication;// specific use for optical RS485 card
        private StringParameterProxy secondRemoteIP;// specific use for optical RS485 card
        /// <summary>
        /// The four octets of the remote IP, edited one by one through Ip1 to Ip4 and joined by
        /// GetAddress; all start at 0.
        /// </summary>
        private int[] ip = new int[4];
        private Visibility commModeVisibility= Visibility.Hidden;

        /// <summary>
        /// 
        /// </summary>
        public LanPortSetupViewModel()
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <param name="parameters"></param>
        protected override void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
            // At least four parameters are required: port name, local flag, remote flag and second
            // source, in that order. A fifth, if present, is the title name; otherwise the port
            // name is used. A wrong type at any of these positions throws on the cast.
            bool local = false;
            bool remote = false;
            // The two first parameters are from the command line or via wbs
            // The following are from the navigator

            if (parameters != null && parameters.Length > 3)
            {
                port = (string)parameters[0];
                local = (bool)parameters[1];
                remote = (bool)parameters[2];
                secondSource = (string)parameters[3];
                if (parameters.Length > 4)
                {
                    translatedName = (string)parameters[4];
                }
                else
                {
                    translatedName = port;
                }
            }
            else
            {
                // With too few parameters, port and translatedName stay null and both flags stay
                // false, so only the local IP selector remains.
                MsgLog.LogMaintenanceMessage("LanPortSetup missing initialization parameters.");
            }

            // A local port gets a local port proxy and its row. Otherwise the row is hidden but
            // keeps its layout space.
            if (local)
            {
                localPort = new StringParameterProxy();
                LocalPortVisibility = Visibility.Visible;
            }
            else
            {
                LocalPortVisibility = Visibility.Hidden;
            }

            // Remote-only ports (remote without local) get the mode, reinitialize and second
            // remote IP proxies. The mode row is shown only for them, and the remote rows only
            // when the port is remote, so no shown field is without its proxy.
            CommModeVisibility = Visibility.Hidden;
            if (remote)
            {
                remotePort = new StringParameterProxy();
                remoteIP = new StringParameterProxy();
                CommModeVisibility = Visibility.Hidden;
                RemoteVisibility = Visibility.Visible;
                if (!local)
                {
                    communicationMode = new IntParameterProxy();
                    reinitializeCommunication = new IntParameterProxy();
                    secondRemoteIP = new StringParameterProxy();
                    CommModeVisibility = Visibility.Visible;
                }
            }
            else
            {
                RemoteVisibility = Visibility.Hidden;
            }

            // setting Title prefix 
            ILanguageManager language = ServiceLocator.LocateService<ILanguageManager>(serviceProvider);
            // With no language manager, Title keeps its earlier value, which is null on the first
            // call, so only the name and a space remain. With name LAN1 and a localized string
            // Setup, the title becomes LAN1 Setup.
            if (language != null)
            {
                Title = language.GetString("Flap", "Setup");
            }
            Title = translatedName + " " + Title;
            // The proxies are created above this call, and InitializeParameters skips null ones,
            // so it has to run after this method to register them.
            base.AcquireServices(serviceProvider, parameters);
        }

        /// <summary>
        /// 
        /// </summary>
        protected override void InitializeParameters()
        {
            string s = "SensorIOControl/HWPortManager/";

            // availableIPAddresses and localIP are created with the view model, so both are
            // registered for every port type.
            if (availableIPAddresses != null)
            {
                ParameterSet.Add(availableIPAddresses.Initialize(s + AvailableIPAddressesString));
                availableIPAddresses.ValueChangeEvent += AvailableIPAddressesChanged;
            }
            
            // From here on the paths are per port. With a null port, as after too few parameters,
            // concatenation treats it as empty and s becomes SensorIOControl/HWPortManager//.
            s += port + "/";

            // A null or one-character second source falls back to the port path; the null test
            // must come first because Length on null throws. A supplied source is joined to MODE
            // with no separator, so it must end with one itself; for example, X/ gives X/MODE.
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
                ParameterSet.Add(remotePort.Initialize(s + RemotePortString));
                remotePort.ValueChangeEvent += remotePort_ValueChangeEvent;
            }
            if (localPort != null)
            {
                ParameterSet.Add(localPort.Initialize(s + LocalPortString));
                localPort.ValueChangeEvent += localPort_ValueChangeEvent;
            }
            if (remoteIP != null)
            {
                ParameterSet.Add(remoteIP.Initialize(s + RemoteIPString));
                remoteIP.ValueChangeEvent += remoteIP_ValueChangeEvent;
            }
            if (localIP != null)
            {
                ParameterSet.Add(localIP.Initialize(s + LocalIPString));
                localIP.ValueChangeEvent += localIP_ValueChangeEvent;
            }
            // Only remote-only ports have this proxy, and its parameter is read from the second
            // source instead of the port path.
            if (communicationMode != null)
            {
                ParameterSet.Add(communicationMode.Initialize(secondSource + CommunicationModeString));
                communicationMode.ValueChangeEvent += communicationMode_ValueChangeEvent;
            }

            // Values are polled once every proxy has been added, using the server prefix from the
            // base class; base initialization runs last.
            ParameterSet.PollValues(base.ServerApplicationPrefix);
            base.InitializeParameters();
        }

        private void localIP_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // External changes also enable Apply, and the bound CurrentLocalIP is refreshed for
            // every change type.
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
                ApplyIsEnabled = true;
            Notify("CurrentLocalIP");
        }

        private void remotePort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // An external change enables Apply and leaves the displayed value alone. Any other
            // change type is parsed as an integer and copied into CurrentRemotePort, whose setter
            // writes it back to the proxy. A non-numeric value throws in Convert.ToInt32.
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
            {
                ApplyIsEnabled = true;
            }
            else
            {
                CurrentRemotePort = System.Convert.ToInt32(args.parameterValue.ToString());
            }
        }

        private void localPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // Same split as the remote port handler, feeding CurrentLocalPort.
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
            {
                ApplyIsEnabled = true;
            }
            else
            {
                CurrentLocalPort = System.Convert.ToInt32(args.parameterValue.ToString());
            }
        }

        private void communicationMode_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            // Other changes raise a notification, so the binding reads the mode again through the
            // CommunicationMode getter.
            if (args.changeType == ParameterProxy.ChangeType.EXTERNALCHANGE)
            {
                ApplyIsEnabled = true;
            }
            else
            {
                Notify("CommunicationMode");
            }
        }

        /// <summary>
        /// paramteter: AvailableIPAddresses
        /// </summary>
        /// <param name="args"></param>
        public void AvailableIPAddressesChanged(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            string[] ips = args.parameterValue.ToString().Split(','); ////192.168.101.1, 192.168.201.1, 127.0.0.1

            // Clearing first keeps the bound list from collecting entries across changes.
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
                ApplyIsEnabled = true;
            }
            else
            {
                string[] s = args.parameterValue.ToString().Split('.');
                Ip1 = int.Parse(s[0]);
                Ip2 = int.Parse(s[1]);
                Ip3 = int.Parse(s[2]);
                Ip4 = int.Parse(s[3]);
                // Apply is turned off after the four write-backs, so it is off once the polled
                // address is shown.
                ApplyIsEnabled = false;
            }
        }

        /// <summary>
        /// Joins the four octets with dots; for example, {192, 168, 1, 20} gives 192.168.1.20. Each
        /// int is written as it is.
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
        /// Created with the instance, unlike the port-type proxies, so the local IP and its
        /// alternatives exist for every port.
        /// </summary>
        StringParameterProxy availableIPAddresses = new StringParameterProxy();
        StringParameterProxy localIP = new StringParameterProxy();
        ObservableCollection<string> localIPAlternatives = new ObservableCollection<string>();
        /// <summary>
        /// Parameter: RemoteHost
        /// </summary>
        public string CurrentRemoteIP
        {
            // Reads and writes the remote IP proxy directly; the Ip1 to Ip4 setters are the other
            // path by which this value changes.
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
            // The setter keeps the number, writes its text form to the proxy when the port is
            // local, and notifies. Polled values reach it through localPort_ValueChangeEvent.
            set
            {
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
            // Same pattern for the remote port; without a remote proxy the number is kept only in
            // the view model.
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
        /// Parameter: CommunicationMode
        /// </summary>
        public int CommunicationMode
        {
            get
            {
                // Ports without a mode proxy report mode 0.
                if (communicationMode == null)
                {
                    return 0;
                }
                return communicationMode.GetValue();
            }
            set
            {
                communicationMode.SetValue(value);
                Notify("CommunicationMode");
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
        /// <summary>
        /// 
        /// </summary>
        public string Title
        {
            // Set in AcquireServices to the display name followed by the localized setup text.
            get;
            set;
        }

        /// <summary> 
        /// 
        /// </summary>
        public Visibility LocalPortVisibility
        {
            get
            {
                return localPortVisibility;
            }

            // The visibility setters notify, so the bound rows update when AcquireServices changes
            // them.
            set
            {
                localPortVisibility = value;
                Notify("LocalPortVisibility");
            }
        }
             /// <summary> 
        /// 
        /// </summary>
        public Visibility CommModeVisibility
        {
            get
            {
                return commModeVisibility;
            }

            set
            {
                commModeVisibility = value;
                Notify("CommModeVisibility");
            }
        }

        /// <summary> 
        /// 
        /// </summary>
        public Visibility RemoteVisibility
        {
            get
            {
                return remoteVisibility;
            }

            set
            {
                remoteVisibility = value;
                Notify("RemoteVisibility");
            }
        }

    }
}
