/*
 * Backs the sensor input form. It subscribes to own-ship roll, pitch, heading, depth and
 * sound-velocity parameters, re-announces their displayed text once per second, and accepts edits
 * to depth and sound velocity while their manual modes are on. Three selections map to parameters:
 * the attitude choice to a source value of 1 or 0, the CWCS choice to a LAN port name, and the INS
 * choice to a multicast group. Server-side changes update the selections through value-change
 * handlers, while client-side changes enable Apply. InitializeParameters registers everything,
 * subscribes and starts the timer; ReleaseServices stops it.
 */
using System;
using System.Linq;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.SensorIoManagement.SensorMMI
{
public partial class SensorInputFormViewModel : FormBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Current texts of the three combo choices, set by their properties or by the server-side
        /// branches of the value-change handlers.
        /// </summary>
        string attitudeSelection;
        string kremSelection;
        string nnsiSelection;

        System.Windows.Threading.DispatcherTimer dataTimer = new System.Windows.Threading.DispatcherTimer();

        DoubleParameterProxy currentRoll = new DoubleParameterProxy();
        DoubleParameterProxy currentPitch = new DoubleParameterProxy();
        DoubleParameterProxy currentHeading = new DoubleParameterProxy();
        DoubleParameterProxy soundVelocity = new DoubleParameterProxy();
        DoubleParameterProxy realTimeSoundVelocity = new DoubleParameterProxy();
        StringParameterProxy soundVelocitySource = new StringParameterProxy();
        IntParameterProxy attitudeSource = new IntParameterProxy();
        DoubleParameterProxy vesselDepth = new DoubleParameterProxy();
        DoubleParameterProxy manualVesselDepth = new DoubleParameterProxy();
        /// <summary>
        /// A value of 1 means manual vessel depth; any other value means the measured depth is
        /// used.
        /// </summary>
        IntParameterProxy vesselDepthIsManual = new IntParameterProxy();

        StringParameterProxy cwcsPort = new StringParameterProxy();
        StringParameterProxy nnsiPort = new StringParameterProxy();

        System.Collections.ObjectModel.ObservableCollection<String> attitudeOptions = new System.Collections.ObjectModel.ObservableCollection<String>();
        System.Collections.ObjectModel.ObservableCollection<String> kremOptions = new System.Collections.ObjectModel.ObservableCollection<String>();
        System.Collections.ObjectModel.ObservableCollection<String> nnsiOptions = new System.Collections.ObjectModel.ObservableCollection<String>();
 
        #endregion

        #region Constructors

        /// <summary>
        /// The order of these Add calls fixes the indexes used elsewhere. KremSelection treats
        /// kremOptions[0] ("CWCS 1") as Lan Port 2, and NnsiSelection treats nnsiOptions[1] ("INS
        /// 2") as the second group.
        /// </summary>
        public SensorInputFormViewModel()
        {
            attitudeOptions.Add("NNSI/INS");
            attitudeOptions.Add("RS-422/INS");

            kremOptions.Add("CWCS 1");
            kremOptions.Add("CWCS 2");

            nnsiOptions.Add("INS 1");
            nnsiOptions.Add("INS 2");

        }

        #endregion

        #region Methods

        /// <summary>
        /// If the base class throws, the message is logged at debug level and false is returned
        /// instead of letting the exception escape.
        /// </summary>
        protected override bool AcceptChanges()
        {
            bool isOK = false;
            try
            {
                isOK = base.AcceptChanges();
            }
            catch (Exception exp)
            {
                MsgLog.LogDebugMessage("Exception changing sensor input. " + exp.Message);
            }
            return isOK;
        }

        /// <summary>
        /// The live values stop refreshing when the form closes.
        /// </summary>
        protected override void ReleaseServices()
        {
            dataTimer.Stop();
            // A new delegate for the same method and target compares equal, so this removes the
            // handler added in InitializeParameters.
            dataTimer.Tick -= new EventHandler(dataTimer_Tick);
            base.ReleaseServices();
        }

        /// <summary>
        /// Relative names are built from the two prefixes. For example, ownShip + "Roll" gives
        /// "OwnShip/Roll".
        /// </summary>
        protected override void InitializeParameters()
        {
            string ownShip = "OwnShip/";
            string environmentData = "OwnShip/EnvironmentData/";

            ParameterSet.Add(currentRoll.Initialize(ownShip + "Roll"));
            ParameterSet.Add(currentPitch.Initialize(ownShip + "Pitch"));
            ParameterSet.Add(this.currentHeading.Initialize(ownShip + "MRUHeading"));

            ParameterSet.Add(soundVelocity.Initialize(environmentData + "SoundVelocityTransducer"));
            ParameterSet.Add(realTimeSoundVelocity.Initialize(environmentData + "RealTimeSoundVelocityTransducer"));
            ParameterSet.Add(soundVelocitySource.Initialize(environmentData + "SoundVelocityTransducerSource"));

            ParameterSet.Add(attitudeSource.Initialize(ownShip + "MotionDataSource"));
            ParameterSet.Add(vesselDepth.Initialize(ownShip + "VesselDepth"));
            ParameterSet.Add(manualVesselDepth.Initialize(ownShip + "ManualVesselDepth"));
            ParameterSet.Add(vesselDepthIsManual.Initialize(ownShip + "VesselDepthIsManual"));

            // These two parameters live outside OwnShip, so they use full paths.
            ParameterSet.Add(cwcsPort.Initialize(@"SensorIOControl/Sensors/OwnShip.07/PortNo"));
            ParameterSet.Add(nnsiPort.Initialize(@"SensorIOControl/HWPortManager/Lan Port 4/MULTICAST GROUPS TO JOIN"));

            // All handlers are attached before ParameterSet.Subscribe, so value changes delivered
            // after subscribing reach them.
            attitudeSource.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(attitudeSource_ValueChangeEvent);
            cwcsPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(cwcsPort_ValueChangeEvent);
            manualVesselDepth.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(general_ValueChangeEvent);
            vesselDepthIsManual.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(general_ValueChangeEvent);
            soundVelocity.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(general_ValueChangeEvent);
            soundVelocitySource.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(general_ValueChangeEvent);
            this.nnsiPort.ValueChangeEvent += new ParameterProxy.ValueChangeEventHandler(nnsiPort_ValueChangeEvent);
            
            FindServer();
            ParameterSet.Subscribe(ServerApplicationPrefix);

            base.InitializeParameters();

            // The one-second timer starts last, after the parameters are subscribed.
            dataTimer.Interval = new TimeSpan(0, 0, 1);
            dataTimer.Tick += new EventHandler(dataTimer_Tick);
            dataTimer.Start();
        }

        /// <summary>
        /// Only changes made on this client enable Apply; server-side changes to these parameters
        /// are ignored here.
        /// </summary>
        void general_ValueChangeEvent(object sender, Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.paramClientChanged)
            {
                ApplyIsEnabled = true;
            }
        }

        void cwcsPort_ValueChangeEvent(object sender, Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.paramClientChanged)
            {
                ApplyIsEnabled = true;
            }
            else
            {
                // A port name containing "2" selects "CWCS 1", and any other selects "CWCS 2". For
                // example, "Lan Port 3" gives "CWCS 2", matching what the KremSelection setter
                // writes.
                String portNumber = (String)args.parameterValue;
                if (portNumber.Contains("2"))
                {
                    KremSelection = kremOptions[0];
                }
                else
                {
                    KremSelection = kremOptions[1];
                }
            }
        }

        void nnsiPort_ValueChangeEvent(object sender, Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.paramClientChanged)
            {
                ApplyIsEnabled = true;
            }
            else
            {
                var multicastAddress = (String)args.parameterValue;
                // The group that the NnsiSelection setter writes for "INS 2" maps back to "INS 2";
                // any other value maps to "INS 1".
                if (multicastAddress.StartsWith("225.19.1.2"))
                {
                    NnsiSelection = nnsiOptions[1];
                }
                else
                {
                    NnsiSelection = nnsiOptions[0];
                }
            }
        }

        void attitudeSource_ValueChangeEvent(object sender, Lornevia.CommonAndInterfaces.Utility.Parameter.User.ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.paramClientChanged)
            {
                ApplyIsEnabled = true;
            }
            else
            {
                // Source 1 shows "NNSI/INS"; any other value shows "RS-422/INS", the reverse of
                // the AttitudeSelection setter's mapping.
                if ((int)args.parameterValue == 1)
                {
                    AttitudeSelection = "NNSI/INS";
                }
                else
                {
                    AttitudeSelection = "RS-422/INS";
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raises notices so the bindings re-read the live values.
        /// </summary>
        void dataTimer_Tick(object sender, EventArgs e)
        {
            Notify("Roll");
            Notify("Pitch");
            Notify("Heading");
            // Sound velocity and vessel depth are not refreshed while they are manual, so the
            // shown manual entry is not re-announced each second.
            if (soundVelocitySource.GetValue() != "Manual")
            {
                Notify("SoundVelocity");
            }
            Notify("RealTimeSoundVelocity");
            if (VesselDepthIsNotManual)
            {
                Notify("VesselDepthText");
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Current roll, degrees
        /// </summary>
        public String Roll
        {
            get
            {
                // Formatted with two decimals in the current culture. For example, 1.234 shows as
                // "1.23".
                return currentRoll.GetValue().ToString("F2");
            }
        }

        /// <summary>
        /// Current pitch, degrees
        /// </summary>
        public String Pitch
        {
            get
            {
                return currentPitch.GetValue().ToString("F2");
            }
        }

        /// <summary>
        /// Current heading, degrees
        /// </summary>
        public String Heading
        {
            get
            {
                return currentHeading.GetValue().ToString("F2");
            }
        }

        /// <summary>
        /// Sound velocity, m/s
        /// </summary>
        public String SoundVelocity
        {
            get
            {
                return soundVelocity.GetValue().ToString("F1");
            }
            // Edits are kept only when the source is "Manual" and the text parses. For example,
            // "1500.27" is stored and shows as "1500.3". Unparsable text in manual mode is not
            // stored.
            set
            {
                if (soundVelocitySource.GetValue() == "Manual")
                {
                    double newValue;
                    if (Double.TryParse(value, out newValue))
                    {
                        soundVelocity.SetValue(newValue);
                        Notify("SoundVelocity");
                    }
                }
                else
                {
                    // When the source is not manual, only the notice is raised, so the binding
                    // re-reads the parameter and drops the typed text.
                    Notify("SoundVelocity");
                }
            }
        }

        /// <summary>
        /// Real time sound velocity, m/s
        /// </summary>
        public String RealTimeSoundVelocity
        {
            get
            {
                return realTimeSoundVelocity.GetValue().ToString("F1");
            }
        }

        /// <summary>
        /// Read as true only when the parameter is exactly 1. The setter writes 1 or 0 and notifies
        /// both this property and its negation.
        /// </summary>
        public Boolean VesselDepthIsManual
        {
            get
            {
                return vesselDepthIsManual.GetValue() == 1;
            }
            set
            {
                if (value)
                {
                    vesselDepthIsManual.SetValue(1);
                }
                else
                {
                    vesselDepthIsManual.SetValue(0);
                }
                Notify("VesselDepthIsManual");
                Notify("VesselDepthIsNotManual");
            }
        }

        public Boolean VesselDepthIsNotManual
        {
            get
            {
                return !VesselDepthIsManual;
            }
        }

        /// <summary>
        /// "Manual" means manual sound velocity. Clearing it writes "Probe", and both flags are
        /// re-announced.
        /// </summary>
        public Boolean SoundVelocityIsManual
        {
            get
            {
                return soundVelocitySource.GetValue() == "Manual";
            }
            set
            {
                if (value)
                {
                    soundVelocitySource.SetValue("Manual");
                }
                else
                {
                    soundVelocitySource.SetValue("Probe");
                }
                Notify("SoundVelocityIsManual");
                Notify("SoundVelocityIsNotManual");
            }
        }

        public Boolean SoundVelocityIsNotManual
        {
            get
            {
                return !SoundVelocityIsManual;
            }
        }

        /// <summary>
        /// Shows the manual depth when the flag is 1, otherwise the measured depth, each with one
        /// decimal.
        /// </summary>
        public String VesselDepthText
        {
            get
            {
                if (vesselDepthIsManual.GetValue() == 1)
                {
                    return manualVesselDepth.GetValue().ToString("F1");
                }
                else
                {
                    return vesselDepth.GetValue().ToString("F1");
                }
            }
            // Only manual mode accepts a parsed value. The final notice always runs, so rejected
            // or unparsable text is replaced by the stored value, and a valid edit notifies twice.
            set
            {
                if (vesselDepthIsManual.GetValue() == 1)
                {
                    double newValue;
                    if (Double.TryParse(value, out newValue))
                    {
                        manualVesselDepth.SetValue(newValue);
                        Notify("VesselDepthText");
                    }
                }
                Notify("VesselDepthText");
            }
        }

        public String AttitudeSelection
        {
            get
            {

                return attitudeSelection;
            }
            set
            {
                // Writes only on a real change, so the server-side handler setting the same text
                // writes nothing. "NNSI/INS" writes 1 and any other text writes 0.
                if (value != attitudeSelection)
                {
                    attitudeSelection = value;
                    if (value == "NNSI/INS")
                    {
                        attitudeSource.SetValue(1);
                    }
                    else
                    {
                        attitudeSource.SetValue(0);
                    }
                    Notify("AttitudeSelection");
                }
            }
        }

        public String KremSelection
        {
            get
            {
                return kremSelection;
            }
            set
            {
                // Writes only on change. kremOptions[0] selects Lan Port 2 and any other value
                // selects Lan Port 3, the mapping cwcsPort_ValueChangeEvent reverses.
                if (value != kremSelection)
                {
                    kremSelection = value;
                    if (value == kremOptions[0])
                    {
                        cwcsPort.SetValue("Lan Port 2");
                    }
                    else
                    {
                        cwcsPort.SetValue("Lan Port 3");
                    }
                    Notify("KremSelection");
                }
            }
        }

        public String NnsiSelection
        {
            get
            {
                return nnsiSelection;
            }
            set
            {
                // Writes only on change. nnsiOptions[1] selects its own group and any other value
                // selects the first group, the mapping nnsiPort_ValueChangeEvent reverses.
                if (value != nnsiSelection)
                {
                    nnsiSelection = value;
                    if (value == nnsiOptions[1])
                    {
                        nnsiPort.SetValue("225.19.1.2");
                    }
                    else
                    {
                        nnsiPort.SetValue("225.19.1.1");
                    }
                    Notify("NnsiSelection");
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<String> AttitudeOptions
        {
            get
            {
                return attitudeOptions;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<String> KremOptions
        {
            get
            {
                return kremOptions;
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<String> NnsiOptions
        {
            get
            {
                return nnsiOptions;
            }
        }
        #endregion
    }
}
