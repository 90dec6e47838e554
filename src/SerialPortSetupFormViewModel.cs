/*
 * Backs the serial port setup form with four string parameters: baud rate, data bits, parity and
 * port number. AcquireServices takes the port name from the first call parameter, and
 * InitializeParameters uses that name to build each parameter's path, so the port has to be
 * supplied first. The parameters are registered in the shared ParameterSet and their values are
 * polled with the server application prefix. Client edits to any of them turn on the Apply button.
 * The title joins the second call parameter with localized setup text.
 */
using System;
using System.Text;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    public class SerialPortSetupFormViewModel : FormBaseViewModel
    {
        #region Fields
        
        const string BaudrateString = "Baudrate";
        const string DatabitString = "Databit";
        const string ParityString = "Parity";
        const string PortNoString = "PortNo";

        /// <summary>
        /// The form binds to these four parameter objects through the read-only properties below.
        /// </summary>
        WpfStringParameter baudrate = new WpfStringParameter();
        WpfStringParameter databit = new WpfStringParameter();
        WpfStringParameter parity = new WpfStringParameter();
        WpfStringParameter comPort = new WpfStringParameter();
        string port;
        string title;
        #endregion

        #region Constructors

        public SerialPortSetupFormViewModel()
        {
            HelpId = "pi5_serial_port_setup.html";
        }

        #endregion

        #region Methods

        protected override void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
            if (parameters != null)
            {
                // The parameters array must hold at least two strings: the port name at index 0
                // and the title prefix at index 1.
                this.port = (string)parameters[0];
                ILanguageManager languageManager = ServiceLocator.LocateService<ILanguageManager>(serviceProvider);
                if (languageManager != null)
                {
                    this.Title = languageManager.GetString("Flap", "Setup");
                }
                // With a language manager present, a prefix of "Port A" and localized text of
                // "Setup" give "Port A Setup". Without one, the prefix is joined with whatever
                // title already held.
                this.Title = (string)parameters[1] + " " + this.Title;
            }
            base.AcquireServices(serviceProvider, parameters);
        }

        /// <summary>
        /// Initializes this object's parameter objects and subscribes to their value change events
        /// </summary>
        protected override void InitializeParameters()
        {
            // For a port named "P1", the baud rate path becomes
            // "SensorIOControl/HWPortManager/P1/Baudrate".
            string sensorString = "SensorIOControl/HWPortManager/" + port + "/";

            ParameterSet.Add(baudrate.Initialize(sensorString + BaudrateString));
            ParameterSet.Add(databit.Initialize(sensorString + DatabitString));
            ParameterSet.Add(parity.Initialize(sensorString + ParityString));
            ParameterSet.Add(comPort.Initialize(sensorString + PortNoString));

            // All four parameters share a single handler, because any change just needs to enable
            // Apply.
            comPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(combo_ValueChangeEvent);
            baudrate.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(combo_ValueChangeEvent);
            databit.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(combo_ValueChangeEvent);
            parity.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(combo_ValueChangeEvent);

            // Polling happens after the handlers are attached, so value changes caused by the poll
            // also reach combo_ValueChangeEvent.
            ParameterSet.PollValues(ServerApplicationPrefix);
            base.InitializeParameters();
        }

        void combo_ValueChangeEvent(object sender, Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args)
        {
            // Only paramClientChanged sets ApplyIsEnabled. Other change types leave it unchanged,
            // and nothing here turns it back off.
            if (args.changeType == ParameterProxy.ChangeType.paramClientChanged)
            {
                ApplyIsEnabled = true;

            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Contains the current com port
        /// </summary>
        public WpfStringParameter COMport
        {
            get
            {
                return comPort;
            }
        }

        /// <summary>
        /// Contains the parameter that determines the selected baudrate
        /// </summary>
        public WpfStringParameter RateSelection
        {
            get
            {
                 return baudrate;
            }
        }

        /// <summary>
        /// Contains the parameter that determines the selected number of data bits
        /// </summary>
        public WpfStringParameter BitsSelection
        {
            get
            {
                return databit;
            }
        }

        /// <summary>
        /// Contains the parameter that determines the selected parity setting
        /// </summary>
        public WpfStringParameter ParitySelection
        {
            get
            {
                return parity;
            }
        }

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                title = value;
                // Raising the notification lets bound views show the title built in
                // AcquireServices.
                Notify("Title");
            }
        }

        #endregion
    }
}
