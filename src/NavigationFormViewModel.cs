/*
 * Backs a navigation sensor settings form. It binds parameter proxies for the position, speed,
 * distance and heading sensor ports, talker IDs and sentence sources, plus own-ship speed,
 * distance and manual speed, and exposes them as bindable properties. Port lists arrive as
 * comma-separated strings and are turned into translated display names. Dictionaries map each
 * display name back to its raw port name, and the port setters use them when writing. Change
 * handlers copy first values into the properties and enable Apply on remote changes. AcceptChanges
 * writes a transceiver distance source and, for the "Hardware" distance source, drops pending
 * distance port and sentence edits before the base accept.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.ScreenManagement.WindowManager.FormBase;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Relies on the base form's ParameterSet, Notify and ApplyIsEnabled members, which every
    /// handler below uses.
    /// </summary>
    public class NavigationFormViewModel : FormBaseViewModel
    {
        /// <summary>
        /// Display names offered in the distance port combo when the distance source is "Hardware":
        /// the non-Lan entries of portDictionary plus the installed transceivers, rebuilt on each
        /// transceiver list change.
        /// </summary>
        readonly ObservableCollection<string> distancePorts = new ObservableCollection<string>();
        /// <summary>
        /// Maps those display names back to raw port or transceiver names; entries are overwritten
        /// but never removed, so names from earlier lists stay resolvable.
        /// </summary>
        Dictionary<string, string> distancePortDictionary = new Dictionary<string, string>();
        /// <summary>
        /// Translated names of all available ports, with the "None" entry first; cleared and
        /// refilled by UpdatePortList.
        /// </summary>
        readonly ObservableCollection<string> portList = new ObservableCollection<string>();
        /// <summary>
        /// Maps each translated port name to its raw name; filled by UpdatePortList and read by the
        /// port setters and the transceiver handler.
        /// </summary>
        Dictionary<string, string> portDictionary = new Dictionary<string, string>();

        /// <summary>
        /// Distance source ValueList with "Hardware" removed; captured by
        /// distanceSourceOwnship_ValueChangeEvent and pushed back as an attribute when distancePort
        /// reports a new value, and null until a ValueList has been seen.
        /// </summary>
        string newValueList;

        readonly DoubleParameterProxy
            distance = new DoubleParameterProxy(),
            speed = new DoubleParameterProxy();

        readonly WpfStringParameter
            distanceSentenceOwnship = new WpfStringParameter(),
            distanceSourceOwnship = new WpfStringParameter(),
            speedSentenceOwnship = new WpfStringParameter(),
            positionSentenceOwnship = new WpfStringParameter(),
            headingSentenceOwnship = new WpfStringParameter();

        readonly StringParameterProxy
            availablePorts = new StringParameterProxy(),
            availableSensors = new StringParameterProxy(),
            distancePort = new StringParameterProxy(),
            distancePortOwnship = new StringParameterProxy(),
            headingPort = new StringParameterProxy(),
            installedTransceivers = new StringParameterProxy(),
            positionPort = new StringParameterProxy(),
            speedPort = new StringParameterProxy();

        readonly IntParameterProxy
            manualSpeed = new IntParameterProxy(),
            operationMode = new IntParameterProxy();

        readonly WpfStringParameter
            positionTalkerID = new WpfStringParameter(),
            speedTalkerID = new WpfStringParameter(),
            distanceTalkerID = new WpfStringParameter(),
            headingTalkerID = new WpfStringParameter();

        /// <summary>
        /// Multiplier between the stored speed parameter and the Speed property: a stored 10 reads
        /// as about 19.44, and a displayed 19.44 is stored as about 10.
        /// </summary>
        double speedScaleFactor = 1.9438444924406046;

        /// <summary>
        /// Last raw AvailablePorts string, kept so UpdatePortList can skip an unchanged list.
        /// </summary>
        string portListString;
        /// <summary>
        /// Starting maximum until a local distance change delivers its "Maximum" attribute.
        /// </summary>
        double distanceMaximum = 100000.0;

        /// <summary>
        /// Located lazily in UpdatePortList; while it is null, TranslateIO returns names unchanged
        /// and transceiver names stay raw.
        /// </summary>
        ILanguageManager languageManager;
        /// <summary>
        /// Overload for derived forms that supply a ScreenOpacity; both constructors set the same
        /// help id.
        /// </summary>
        protected NavigationFormViewModel(ScreenOpacity screenOpacity)
        {
            ScreenOpacity = screenOpacity;
            Initialize();
        }

        public NavigationFormViewModel()
        {
            Initialize();
        }

        void Initialize()
        {
            HelpId = "pi5_navigation.html";
        }

        /// <summary>
        /// Does its extra writes and rejections before calling base.AcceptChanges, so the base
        /// accept sees the distance port and sentence edits already rejected in the "Hardware"
        /// case.
        /// </summary>
        protected override bool AcceptChanges()
        {
            // Update transducer distance port first.
            if (distancePortOwnship.HasChanged() || distanceSourceOwnship.HasChanged())
            {
                // The transceiver-side key gets the port only when the source is "Hardware" and
                // the port starts with neither "Ser" nor "Lan"; every other combination clears it,
                // e.g. source "Hardware" with port "Serial 1" writes an empty string.
                const string transceiverDistanceSensorSource = "TransceiverMgr/TransceiverDistanceSensorSource";
                if (distanceSourceOwnship.GetValue() == "Hardware")
                {
                    if (distancePortOwnship.GetValue().StartsWith("Ser") || distancePortOwnship.GetValue().StartsWith("Lan"))
                        ParameterSet.SetStr(transceiverDistanceSensorSource, "");
                    else
                        ParameterSet.SetStr(transceiverDistanceSensorSource, distancePortOwnship.GetValue());
                }
                else
                    ParameterSet.SetStr(transceiverDistanceSensorSource, "");
            }

            // With the "Hardware" source the chosen port is kept in distancePortOwnship and the
            // transceiver key, but the DistancePort setter also wrote the sensor's own distance
            // port, so that edit and the distance sentence edit are discarded here rather than
            // accepted.
            if (distanceSourceOwnship.GetValue() == "Hardware")
            {
                distancePort.RejectChanges();
                distanceSentenceOwnship.RejectChanges();
            }
            return base.AcceptChanges();
        }

        /// <summary>
        /// Each proxy is bound to its parameter path and added to ParameterSet before events are
        /// hooked and Subscribe is called; sensor paths join sensorsPrefix, the sensor name and the
        /// leaf, e.g. "SensorIOControl/Sensors/GPS/PortNo".
        /// </summary>
        protected override void InitializeParameters()
        {
            const string sensorsPrefix = "SensorIOControl/Sensors/";
            const string distanceSensor = "DistanceLog", speedSensor = "SpeedLog", positionSensor = "GPS", port = "PortNo",
                preferedTalkerID = "PreferedTalkerID";
            const string headingSensor = "Gyro";

            // Observer parameters
            ParameterSet.Add(availablePorts.Initialize("SensorIOControl/HWPortManager/AvailablePorts"));
            ParameterSet.Add(installedTransceivers.Initialize("TransceiverMgr/TransceiverList"));

            ParameterSet.Add(distanceSourceOwnship.Initialize("OwnShip/VesselDistanceSource"));
            ParameterSet.Add(distancePort.Initialize(sensorsPrefix + distanceSensor + "/" + port));
            ParameterSet.Add(positionPort.Initialize(sensorsPrefix + positionSensor + "/" + port));
            ParameterSet.Add(speedPort.Initialize(sensorsPrefix + speedSensor + "/" + port));
            ParameterSet.Add(headingPort.Initialize(sensorsPrefix + headingSensor + "/" + port));
            ParameterSet.Add(positionTalkerID.Initialize(sensorsPrefix + positionSensor + "/" + preferedTalkerID));
            ParameterSet.Add(speedTalkerID.Initialize(sensorsPrefix + speedSensor + "/" + preferedTalkerID));
            ParameterSet.Add(distanceTalkerID.Initialize(sensorsPrefix + distanceSensor + "/" + preferedTalkerID));
            ParameterSet.Add(headingTalkerID.Initialize(sensorsPrefix + headingSensor + "/" + preferedTalkerID));
            ParameterSet.Add(availableSensors.Initialize("SensorIOControl/AvailableSensors"));
            ParameterSet.Add(distancePortOwnship.Initialize("OwnShip/VesselDistancePort"));

            // distance is only bound here; it joins ParameterSet after the Subscribe call below.
            distance.Initialize("OwnShip/VesselDistance");
            ParameterSet.Add(speed.Initialize("OwnShip/Speed"));

            ParameterSet.Add(speedSentenceOwnship.Initialize("OwnShip/SpeedSource"));
            ParameterSet.Add(positionSentenceOwnship.Initialize("OwnShip/PositionSource"));
            ParameterSet.Add(distanceSentenceOwnship.Initialize("OwnShip/VesselDistanceSentence"));
            ParameterSet.Add(manualSpeed.Initialize("OwnShip/ManualSpeed"));
            ParameterSet.Add(headingSentenceOwnship.Initialize("OwnShip/HeadingSource"));
            ParameterSet.Add(operationMode.Initialize("OperationControl/OperationMode"));
            // Mapping parameter events to methods
            availablePorts.ValueChangeEvent += availablePorts_ValueChangeEvent;
            installedTransceivers.ValueChangeEvent += installedTransceivers_ValueChangeEvent;
            distanceSourceOwnship.ValueChangeEvent += distanceSourceOwnship_ValueChangeEvent;
            manualSpeed.ValueChangeEvent += manualSpeed_ValueChangeEvent;

            positionTalkerID.ValueChangeEvent += positionTalkerID_ValueChangeEvent;
            speedTalkerID.ValueChangeEvent += speedTalkerID_ValueChangeEvent;
            distanceTalkerID.ValueChangeEvent += distanceTalkerID_ValueChangeEvent;
            headingTalkerID.ValueChangeEvent += headingTalkerID_ValueChangeEvent;

            positionSentenceOwnship.ValueChangeEvent += parameter_ValueChangeEvent;
            positionPort.ValueChangeEvent += positionPort_ValueChangeEvent;

            speedSentenceOwnship.ValueChangeEvent += parameter_ValueChangeEvent;
            speedPort.ValueChangeEvent += speedPort_ValueChangeEvent;

            distancePort.ValueChangeEvent += distancePort_ValueChangeEvent;
            distanceSentenceOwnship.ValueChangeEvent += parameter_ValueChangeEvent;

            headingSentenceOwnship.ValueChangeEvent += parameter_ValueChangeEvent;
            headingPort.ValueChangeEvent += headingPort_ValueChangeEvent;

            distance.ValueChangeEvent += distance_ValueChangeEvent;
            speed.ValueChangeEvent += speed_ValueChangeEvent;

            // After subscribing, distance is added, given ServerApplicationPrefix as its data
            // source and polled once for its current value.
            ParameterSet.Subscribe(ServerApplicationPrefix);
            ParameterSet.Add(distance);
            distance.DataSource = ServerApplicationPrefix;
            distance.PollValue();
            base.InitializeParameters();
        }

        /// <summary>
        /// Rebuilds the translated port list from the comma-separated value and tells the UI that
        /// AvailablePorts changed.
        /// </summary>
        void availablePorts_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            UpdatePortList(args.parameterValue.ToString());
            Notify("AvailablePorts");
        }

        /// <summary>
        /// Rebuilds distancePorts from the current portDictionary, dropping Lan ports, then appends
        /// each installed transceiver under its translated name. It depends on UpdatePortList
        /// having filled portDictionary. Transceivers containing "ReplayTra", or whose translated
        /// name is already listed, are skipped.
        /// </summary>
        void installedTransceivers_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            distancePorts.Clear();
            foreach (KeyValuePair<string, string> pair in portDictionary)
            {
                // here we have to filter away the ones not connectet to a transducer
                if (!pair.Value.StartsWith("Lan"))
                {
                    distancePortDictionary[pair.Key] = pair.Value;
                    distancePorts.Add(pair.Key);
                }
            }

            // A null transceiver list leaves only the copied ports.
            if (null != args.parameterValue)
            {
                string[] installed = args.parameterValue.ToString().Split(',');
                foreach (string value in installed)
                {
                    if (value.Contains("ReplayTra"))
                        continue;

                    string dp = value;
                    if (null != languageManager)
                        dp = languageManager.GetString("IO", value);

                    if (distancePorts.Contains(dp))
                        continue;

                    distancePortDictionary[dp] = value;
                    distancePorts.Add(dp);
                }
            }
            Notify("DistancePorts");
        }

        /// <summary>
        /// Remote changes enable Apply; local ones do nothing.
        /// </summary>
        void positionTalkerID_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
        }

        /// <summary>
        /// A New value goes through the PositionPort setter, which writes it back and raises
        /// PositionPort for the UI; every other change type enables Apply.
        /// </summary>
        void positionPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.New)
                PositionPort = (string) args.parameterValue;
            else
                ApplyIsEnabled = true;
        }

        /// <summary>
        /// Same handling as the position port, through the SpeedPort setter.
        /// </summary>
        void speedPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.New)
                SpeedPort = (string) args.parameterValue;
            else
                ApplyIsEnabled = true;
        }

        /// <summary>
        /// On a New value, also republishes the distance source's ValueList without "Hardware"
        /// (newValueList) and refreshes DistanceSource; other change types enable Apply.
        /// </summary>
        void distancePort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.New)
            {
                DistancePort = (string) args.parameterValue;
                // API team indicate that this lookup list is "external" to the valueChangeEvent.
                // In other words, the lookup does not need project or id-updates
                distanceSourceOwnship.NotifyAttributeChanged(0, "ValueList", newValueList, null);
                Notify("DistanceSource");
                return;
            }
            ApplyIsEnabled = true;
        }

        /// <summary>
        /// Remote changes enable Apply; otherwise a "ValueList" attribute is filtered into
        /// newValueList, e.g. "SensorInput;Hardware" becomes "SensorInput". DistancePorts and
        /// DistancePortComboEnabled are notified on every call because both depend on the source
        /// value.
        /// </summary>
        void distanceSourceOwnship_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if(args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
            else if (args.Attributes.Contains("ValueList"))
            {
                //remove transducer from list
                string l = args.Attributes["ValueList"].Value.ToString();
                string[] vl = l.Split(';');
                string nl = "";
                foreach (string s in vl)
                {
                    if (s != "Hardware")
                        nl = nl + s + ";";
                }
                // TrimEnd removes the separator appended after the last kept entry.
                newValueList = nl.TrimEnd(';');
            }

            Notify("DistancePorts");
            Notify("DistancePortComboEnabled");
        }

        void speedTalkerID_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if(args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
        }

        void distanceTalkerID_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if(args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
        }

        void headingTalkerID_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
        }

        /// <summary>
        /// Same handling as the position port, through the HeadingPort setter.
        /// </summary>
        void headingPort_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.New)
                HeadingPort = (string) args.parameterValue;
            else
                ApplyIsEnabled = true;
        }

        /// <summary>
        /// Notifies on every change so a bound check box follows the integer value.
        /// </summary>
        void manualSpeed_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
            Notify("ManualSpeed");
        }

        /// <summary>
        /// Shared by the four sentence-source parameters.
        /// </summary>
        void parameter_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.Remote)
                ApplyIsEnabled = true;
        }

        /// <summary>
        /// Local values are copied into Distance, whose setter writes the proxy and notifies, and
        /// the "Maximum" attribute is read as a double into DistanceMaximum.
        /// </summary>
        void distance_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if (args.changeType == ParameterProxy.ChangeType.Remote)
            {
                ApplyIsEnabled = true;
                return; // not generating an error message since it is the same on all viewModels
            }
            Distance = (double) args.parameterValue;
            DistanceMaximum = (double) args.Attributes["Maximum"].Value;
        }

        /// <summary>
        /// Local changes only notify, since Speed reads and scales the proxy on demand.
        /// </summary>
        void speed_ValueChangeEvent(object sender, ParameterProxy.ValueChangeEventArgs args)
        {
            if(args.changeType == ParameterProxy.ChangeType.Remote)
            {
                ApplyIsEnabled = true;
                return; // not generating an error message since it is the same on all viewModels
            }
            Notify("Speed");
        }

        public WpfStringParameter PositionTalkerID
        {
            get { return positionTalkerID; }
        }

        /// <summary>
        /// The getter shows the stored raw port translated; the setter maps a display name back to
        /// its raw name through portDictionary and passes any unknown string through unchanged.
        /// </summary>
        public string PositionPort
        {
            get
            {
                string value = positionPort.GetValue();
                return TranslateIO(value);
            }
            set
            {
                string v = value;
                // Found the corresponding port.
                if (portDictionary.Keys.Contains(value))
                    v = portDictionary[value];

                positionPort.SetValue(v);
                Notify("PositionPort");
            }
        }

        public WpfStringParameter SpeedTalkerID
        {
            get { return speedTalkerID; }
        }

        /// <summary>
        /// Same mapping as PositionPort, for the speed sensor port.
        /// </summary>
        public string SpeedPort
        {
            get
            {
                string value = speedPort.GetValue();                
                return TranslateIO(value);
            }
            set
            {
                string v = value;
                // Found the corresponding port.
                if (portDictionary.Keys.Contains(value))
                    v = portDictionary[value];

                speedPort.SetValue(v);
                Notify("SpeedPort");
            }
        }

        /// <summary>
        /// Unlike the other ports, the setter looks the name up in distancePortDictionary when the
        /// source is "Hardware" and in portDictionary otherwise, then writes the same raw value to
        /// both the own-ship distance port and the distance sensor port.
        /// </summary>
        public string DistancePort
        {
            get
            {
                string value = distancePort.GetValue();
                return TranslateIO(value);
            }
            set
            {
                string v = value;
                // Found the corresponding port, or transceiver with the "Hardware" source.
                Dictionary<string, string> dictionary = DistanceSource.GetValue() == "Hardware" ? distancePortDictionary : portDictionary;
                if (dictionary.Keys.Contains(value))
                    v = dictionary[value];

                distancePortOwnship.SetValue(v);
                distancePort.SetValue(v);
                Notify("DistancePort");
            }
        }

        public WpfStringParameter DistanceTalkerID
        {
            get { return distanceTalkerID; }
        }

        public WpfStringParameter HeadingTalkerID
        {
            get { return headingTalkerID; }
        }

        /// <summary>
        /// Same mapping as PositionPort, for the heading sensor port.
        /// </summary>
        public string HeadingPort
        {
            get
            {
                string value = headingPort.GetValue();
                return TranslateIO(value);
            }
            set
            {
                string v = value;
                // Found the corresponding port.
                if (portDictionary.Keys.Contains(value))
                    v = portDictionary[value];

                headingPort.SetValue(v);
                Notify("HeadingPort");
            }
        }

        /// <summary>
        /// Maps the integer parameter to a flag: only 1 reads as true, and setting writes 1 or 0.
        /// </summary>
        public bool ManualSpeed
        {
            get { return 1 == manualSpeed.GetValue(); }
            set
            {
                if (value)
                    manualSpeed.SetValue(1);
                else
                    manualSpeed.SetValue(0);
            }
        }

        /// <summary>
        /// The combo list depends on the distance source: transceivers and non-Lan ports for
        /// "Hardware", all available ports otherwise.
        /// </summary>
        public ObservableCollection<string> DistancePorts
        {
            get
            {
                if (DistanceSource.GetValue() == "Hardware")
                    return distancePorts;

                return portList;
            }
        }

        public ObservableCollection<string> AvailablePorts
        {
            get { return portList; }
        }

        /// <summary>
        /// Clears and refills portList but only overwrites portDictionary entries, so earlier
        /// mappings persist. The translated "None" entry always comes first. Each comma-separated
        /// port is translated and skipped if its translation is already listed, e.g. "Serial
        /// 1,Serial 1" yields the "None" entry plus one serial entry.
        /// </summary>
        void UpdatePortList(string vl)
        {
            // Don't do anything unless the port list have changed
            if (vl == portListString)
                return;
            portListString = vl;
            // The language manager is looked up here on first use, so translation starts with the
            // first port list.
            if (null == languageManager)
                languageManager = ServiceLocator.LocateService<ILanguageManager>(ParameterServer);
            portList.Clear();
            string nonestr = "None";
            if (null != languageManager)
                nonestr = languageManager.GetString("IO", "None");
            portDictionary[nonestr] = "None";
            portList.Add(nonestr);
            string[] ports = vl.Split(',');
            foreach (var p in ports)
            {
                string translation = TranslateIO(p);
                if (portList.Contains(translation))
                    continue;
                portDictionary[translation] = p;
                portList.Add(translation);
            }
        }

        /// <summary>
        /// Serial and Lan names are split at the last space and only the prefix is translated:
        /// "Serial 3" has its last space at index 6, so it becomes the translated "Serial" plus "
        /// 3". A last space at index 4 or earlier leaves the string as is, e.g. "Lan 2". Any other
        /// name is translated whole, and null or a missing language manager returns the input.
        /// </summary>
        string TranslateIO(string s)
        {
            string retVal = s;
            if (null != languageManager && s!=null)
            {
                if (s.StartsWith("Serial") || s.StartsWith("Lan"))
                {
                    int index = s.LastIndexOf(' ');
                    if (index > 4)
                    {
                        string postfix = s.Substring(index);
                        if (s.StartsWith("Serial"))
                            retVal = languageManager.GetString("IO", "Serial") + postfix;
                        else
                            retVal = languageManager.GetString("IO", "Lan") + postfix;
                    }
                }
                else
                    retVal = languageManager.GetString("IO", s);
            }
            return retVal;
        }

        public WpfStringParameter PositionSentence
        {
            get { return positionSentenceOwnship; }
        }

        public WpfStringParameter SpeedSentence
        {
            get { return speedSentenceOwnship; }
        }

        public WpfStringParameter DistanceSentence
        {
            get { return distanceSentenceOwnship; }
        }

        public WpfStringParameter DistanceSource
        {
            get { return distanceSourceOwnship; }
        }

        public WpfStringParameter HeadingSentence
        {
            get { return headingSentenceOwnship; }
        }

        /// <summary>
        /// Setting writes the proxy and raises Distance.
        /// </summary>
        public double Distance
        {
            get { return distance.GetValue(); }
            set
            {
                distance.SetValue(value);
                Notify("Distance");
            }
        }

        public double DistanceMaximum
        {
            get { return distanceMaximum; }
            set
            {
                distanceMaximum = value;
                Notify("DistanceMaximum");
            }
        }

        /// <summary>
        /// Reads and writes both go through speedScaleFactor, so the bound value is always the
        /// scaled one.
        /// </summary>
        public double Speed
        {
            get { return speedScaleFactor * speed.GetValue(); }
            set
            {
                speed.SetValue(value / speedScaleFactor);
                Notify("Speed");
            }
        }

        /// <summary>
        /// The port combo is active only for the "SensorInput" and "Hardware" distance sources.
        /// </summary>
        public bool DistancePortComboEnabled
        {
            get
            {
                if (DistanceSource.GetValue() == "SensorInput" || DistanceSource.GetValue() == "Hardware")                
                    return true;                
                return false;
            }
        }

        /// <summary>
        /// Opens the setup form for the named page's raw port: "Serial" ports get
        /// SerialPortSetupForm and "Lan" ports get LanPortSetup, each given the raw and translated
        /// names. Unknown pages, a null port, "None" and any other port name open nothing.
        /// </summary>
        internal void SetupClicked(string page)
        {
            string portname = null;
            switch(page)
            {
            case "Position":
                portname = positionPort.GetValue();
                break;
            case "Speed":
                portname = speedPort.GetValue();
                break;
            case "Distance":
                portname = distancePort.GetValue();
                break;
            case "Heading":
                portname = headingPort.GetValue();
                break;
            default:
                return;
            }
            if (portname == null)
                return;
            if (portname == "None")
                return;
            if (portname.StartsWith("Serial"))
            {
                var setup = new SerialPortSetupForm();
                setup.Initialize(ServiceProvider, null, portname, TranslateIO(portname));
                setup.Show();
            }
            else if (portname.StartsWith("Lan"))
            {
                var setup = new LanPortSetup();
                setup.Initialize(ServiceProvider, null, portname, true, true, null, TranslateIO(portname));
                setup.Show();
            }
        }
    }
}
