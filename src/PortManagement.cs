/*
 * Keeps the port-management form's serial and LAN port lists in step with comma-separated list
 * parameters on the parameter server, and turns the form's clicks into port create or delete
 * commands. InitializeParameters subscribes the list parameters, and their change handlers rebuild
 * the port proxy collections on the form's dispatcher. Every rebuild then recomputes the sensor
 * and output text of each port from the shared listOfSensors and listOfOutputs. Port proxies are
 * reused by name across rebuilds and released when they drop out, and ReleaseServices tears every
 * proxy down. Add and delete clicks write a port name to an execute parameter; removal also drops
 * the selected proxy from the local list at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.Utility.Logging;
using Lornevia.CommonAndInterfaces.Utility.Parameter.User;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using System.Windows.Threading;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Logic and data behind the PortManagementForm
    /// </summary>
    public class PortManagement : FormBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Replaced as a whole by RefreshSerialPorts through ListOfSerial so the bound list view is
        /// notified; removeSerial_Click removes single items in place.
        /// </summary>
        private ObservableCollection<SerialPortProxy> listOfSerial = new ObservableCollection<SerialPortProxy>();
        /// <summary>
        /// LAN counterpart of listOfSerial, replaced as a whole by RefreshLanPorts through
        /// ListOfLan.
        /// </summary>
        private ObservableCollection<LanPortProxy> listOfLan = new ObservableCollection<LanPortProxy>();
        /// <summary>
        /// Sensor proxies built from the AvailableSensors list; each change of that list releases
        /// them all and creates new ones.
        /// </summary>
        private List<SensorProxy> listOfSensors = new List<SensorProxy>();
        /// <summary>
        /// Output proxies whose port assignment is shown: the listed outputs, the depth line
        /// outputs, the Depth placeholder, and the sync and PI NMEA proxies once they first report
        /// a change. SelectOutputForm receives this list.
        /// </summary>
        private List<OutputProxy> listOfOutputs = new List<OutputProxy>();
        /// <summary>
        /// True only when some available COM port is not yet the Resource of any serial proxy, as
        /// computed by UpdateSerialPortStatus.
        /// </summary>
        private bool addSerialEnabled = false;
        private bool buttonsSerialEnabled = false;
        private bool buttonsLanEnabled = false;

        /// <summary>
        /// Not added to ParameterSet at start; the lazy subscription guarded by
        /// subscribedOnResourceParameters adds it. Readers check IsValid before splitting its
        /// comma-separated value.
        /// </summary>
        private StringParameterProxy availableComPorts = new StringParameterProxy();//the communication ports available
        private StringParameterProxy availableSerialPorts = new StringParameterProxy();//the serial ports available
        /// <summary>
        /// The four execute parameters are command channels: they get a data source and server but
        /// are never subscribed, and only CreatePort and DeletePort write to them.
        /// </summary>
        private StringParameterProxy execute_CreateSerialPort = new StringParameterProxy();
        private StringParameterProxy execute_DeleteSerialPort = new StringParameterProxy();
        private StringParameterProxy availableIpAddresses = new StringParameterProxy();
        private StringParameterProxy availableLanPorts = new StringParameterProxy();
        private StringParameterProxy execute_CreateLanPort = new StringParameterProxy();
        private StringParameterProxy execute_DeleteLanPort = new StringParameterProxy();
        private StringParameterProxy availableSensors = new StringParameterProxy();
        private StringParameterProxy availableOutputs = new StringParameterProxy();
        /// <summary>
        /// Holds depth line output names separated by semicolons, not commas.
        /// </summary>
        private StringParameterProxy depthOutputs = new StringParameterProxy();

        /// <summary>
        /// Supplies the dispatcher, the owner window and the two list views whose SelectedValue the
        /// click handlers act on; cleared on release.
        /// </summary>
        private PortManagementForm parent;
        private IOptionsManager optionsManager = null;
        /// <summary>
        /// Held here only until its first change. It then moves into listOfOutputs and this field
        /// is nulled, so ReleaseServices releases it once, through the list loop.
        /// </summary>
        private OutputProxy syncProxy = null;
        private OutputProxy piNmeaProxy = null;

        /// <summary>
        /// Makes the lazy subscription to the COM port and IP address lists happen once, whichever
        /// of RefreshSerialPorts or SerialPortProxyChanged reaches it first.
        /// </summary>
        private bool subscribedOnResourceParameters = false;

        #endregion

        #region Constructors
        /// <summary>
        /// Create and initialize PortManagement
        /// </summary>
        /// <param name="_parent"></param>
        public PortManagement(PortManagementForm _parent)
        {
            // Only stores the form and sets frame properties; parameter wiring is left to
            // InitializeParameters.
            this.parent = _parent;

            FormWidth = 600;
            SizeToContent = System.Windows.SizeToContent.Height;
            // Apply and OK are hidden and the cancel button is relabelled Close, because this form
            // writes its commands immediately through the execute parameters.
            ApplyButtonVisibility = Visibility.Collapsed;
            OkButtonVisibility = Visibility.Collapsed;
            CancelButtonName = Properties.Resources.CloseButton;
            HelpId = "wes_io_setup.html";
        }

        #endregion 

        #region Base class overrides

        protected override void AcquireServices(IServiceProvider _serviceProvider, object[] parameters)
        {
            // Reads the base ServiceProvider property. A missing options manager leaves the field
            // null, which skips the PI NMEA proxy in InitializeParameters.
            optionsManager = ServiceProvider.GetService(typeof(IOptionsManager)) as IOptionsManager;
        }

        protected override void InitializeParameters()
        {
            // The five list parameters go into ParameterSet so that the single Subscribe call
            // below covers all of them.
            ParameterSet.Add(availableSerialPorts.Initialize("SensorIOControl/HWPortManager/AvailableSerialPorts"));//the serial ports available
            ParameterSet.Add(availableLanPorts.Initialize("SensorIOControl/HWPortManager/AvailableLanPorts"));
            ParameterSet.Add(depthOutputs.Initialize("SounderOutputManager/DepthOutput/LineOutputs"));
            ParameterSet.Add(availableSensors.Initialize("SensorIOControl/AvailableSensors"));
            ParameterSet.Add(availableOutputs.Initialize("SensorIOControl/AvailableOutputs"));

            // Each execute parameter is initialized and bound to the server by hand, without
            // joining ParameterSet, so it is written to but never subscribed.
            execute_CreateSerialPort.Initialize("SensorIOControl/HWPortManager/Execute_CreateSerialPort");
            execute_CreateSerialPort.DataSource = ServerApplicationPrefix;
            execute_CreateSerialPort.Server = ParameterServer;

            execute_DeleteSerialPort.Initialize("SensorIOControl/HWPortManager/Execute_DeleteSerialPort");
            execute_DeleteSerialPort.DataSource = ServerApplicationPrefix;
            execute_DeleteSerialPort.Server = ParameterServer;

            execute_CreateLanPort.Initialize("SensorIOControl/HWPortManager/Execute_CreateLanPort");
            execute_CreateLanPort.DataSource = ServerApplicationPrefix;
            execute_CreateLanPort.Server = ParameterServer;

            execute_DeleteLanPort.Initialize("SensorIOControl/HWPortManager/Execute_DeleteLanPort");
            execute_DeleteLanPort.DataSource = ServerApplicationPrefix;
            execute_DeleteLanPort.Server = ParameterServer;

            // Handlers are attached before the set is subscribed, so any value delivered during
            // subscription already finds its handler.
            availableSerialPorts.ValueChangeEvent +=new StringParameterProxy.ValueChangeEventHandler(AvailableSerialPortsChanged);
            availableLanPorts.ValueChangeEvent += new StringParameterProxy.ValueChangeEventHandler(AvailableLanPortsChanged);
            // availableComPorts has no path yet; this handler only starts firing once the lazy
            // subscription initializes and subscribes it.
            availableComPorts.ValueChangeEvent +=new StringParameterProxy.ValueChangeEventHandler(AvailableComPortsChanged);
            availableOutputs.ValueChangeEvent +=new StringParameterProxy.ValueChangeEventHandler(availableOutputs_ValueChangeEvent);
            availableSensors.ValueChangeEvent +=new StringParameterProxy.ValueChangeEventHandler(AvailableSensorsChanged);
            depthOutputs.ValueChangeEvent +=new StringParameterProxy.ValueChangeEventHandler(depthOutputs_ValueChangeEvent);

            ParameterSet.Subscribe(ServerApplicationPrefix);

            // The sync output subscribes without assembly parameters, so its form assembly name
            // and type are set directly here. UseWithLAN false keeps it off LAN ports whenever
            // allocations are replayed.
            syncProxy = new OutputProxy("Sync");
            syncProxy.Subscribe(ParameterServer, "AcousticDeviceSynchroniser/SyncPort", ServerApplicationPrefix, false);
            syncProxy.AssemblyName = "Bin/CommonWpfForms.dll";
            syncProxy.AssemblyType = "Lornevia.FormsAndControls.CommonWpfForms.SynchronizationForm";
            syncProxy.UseWithLAN = false;
            syncProxy.ParameterChanged +=new OutputProxy.ParameterChangeEventHandler(syncProxy_ParameterChanged);

            // The PI NMEA output exists only for one product group; unlike the sync output it may
            // be assigned to LAN ports.
            if (optionsManager != null && optionsManager.ProductGroupId == "Trawl")
            {
                piNmeaProxy = new OutputProxy("PI_Nmea");
                piNmeaProxy.Subscribe(ParameterServer, "FishingGearManager/NMEAFilterPort", ServerApplicationPrefix, false);
                piNmeaProxy.AssemblyName = "Bin/FishingGearManager.dll";
                piNmeaProxy.AssemblyType = "Lornevia.EquipmentManagement.NmeaOutput";
                piNmeaProxy.UseWithLAN = true;
                piNmeaProxy.ParameterChanged +=new OutputProxy.ParameterChangeEventHandler(piNmeaProxy_ParameterChanged);
            }
        }

        /// <summary>
        /// Releases the outputs first, then the sync and PI NMEA proxies if they never reported a
        /// change, then the serial and LAN port proxies and the sensors. The base class is released
        /// last.
        /// </summary>
        protected override void ReleaseServices()
        {
            // Outputs go first; this loop also releases the sync and PI NMEA proxies if they have
            // already moved into the list.
            if (listOfOutputs != null)
            {
                foreach (OutputProxy p in listOfOutputs)
                {
                    p.ReleaseServices();
                }
                listOfOutputs.Clear();
            }

            if (syncProxy != null)
            {
                syncProxy.ReleaseServices();
                syncProxy = null;
            }
            if (piNmeaProxy != null)
            {
                piNmeaProxy.ReleaseServices();
                piNmeaProxy = null;
            }

            // Serial proxies also lose the SerialPortProxyChanged handler, so their events no
            // longer reach this view model.
            if (ListOfSerial != null)
            {
                foreach (SerialPortProxy proxy in listOfSerial)
                {
                    proxy.ReleaseServices();
                    proxy.ParameterChanged -= new SerialPortProxy.ParameterChangeEventHandler(SerialPortProxyChanged);
                }
                listOfSerial.Clear();
            }

            if (ListOfLan != null)
            {
                foreach (LanPortProxy proxy in listOfLan)
                {
                    proxy.ReleaseServices();
                }
                listOfLan.Clear();
            }

            if (listOfSensors != null)
            {
                foreach (SensorProxy proxy in listOfSensors)
                {
                    proxy.ReleaseServices();
                }
                listOfSensors.Clear();
            }
            // With parent cleared, a late serial list event refreshes inline instead of going
            // through a dispatcher.
            this.optionsManager = null;
            this.parent = null;

            base.ReleaseServices();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The setter raises change notification so the bound list view switches to the new
        /// collection built by RefreshSerialPorts.
        /// </summary>
        public ObservableCollection<SerialPortProxy> ListOfSerial
        {
            get
            {
                return listOfSerial;
            }
            set
            {
                listOfSerial = value;
                Notify("ListOfSerial");
            }
        }
        /// <summary>
        /// Raises change notification so the LAN list view picks up the collection built by
        /// RefreshLanPorts.
        /// </summary>
        public ObservableCollection<LanPortProxy> ListOfLan
        {
            get
            {
                return listOfLan;
            }
            set
            {
                listOfLan = value;
                Notify("ListOfLan");
            }
        }
        /// <summary>
        /// Bound to the add-serial button; written only by UpdateSerialPortStatus.
        /// </summary>
        public bool AddSerialEnabled
        {
            get
            {
                return addSerialEnabled;
            }
            set
            {
                addSerialEnabled = value;
                Notify("AddSerialEnabled");
            }
        }
        /// <summary>
        /// Enables the per-port serial buttons while a row is selected.
        /// </summary>
        public bool ButtonsSerialEnabled
        {
            get
            {
                return buttonsSerialEnabled;
            }
            set
            {
                buttonsSerialEnabled = value;
                Notify("ButtonsSerialEnabled");
            }
        }
        /// <summary>
        /// Enables the per-port LAN buttons while a row is selected.
        /// </summary>
        public bool ButtonsLanEnabled
        {
            get
            {
                return buttonsLanEnabled;
            }
            set
            {
                buttonsLanEnabled = value;
                Notify("ButtonsLanEnabled");
            }
        }
        #endregion

        #region Event Handlers
        public void AvailableSerialPortsChanged(object sender, StringParameterProxy.ValueChangeEventArgs args)
        {
            try
            {
                // A change of possible values is ignored; only a new value triggers a refresh.
                if (args.changeType == StringParameterProxy.ChangeType.PossibleValuesChanged)
                {
                    return;
                }

                string[] ports = null;
                //Get the available ports from the parameter
                if (args.parameterValue != null)
                {
                    // The value is a comma-separated list of port names, so "A,B" gives two
                    // entries. A null value leaves ports null, which RefreshSerialPorts treats as
                    // an empty list.
                    ports = args.parameterValue.ToString().Split(new char[] { ',' });
                }
                if (parent != null)
                {
                    // The rebuild runs on the form's dispatcher at Input priority because it
                    // replaces the collection bound to the form; ports is captured by the closure.
                    parent.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                (DispatcherOperationCallback)delegate(object state)
                {
                    RefreshSerialPorts(ports);
                    return null;
                },
                null);
                }
                else
                {
                    // Without a form the refresh runs on the calling thread.
                    RefreshSerialPorts(ports);
                }

            }
            catch (Exception e)
            {
                // Exceptions are only logged; the current list stays as it was.
                MsgLog.LogDebugMessage("Exception in AvailableSerialPortsChanged: " + e.Message);
            }
        }
        private void RefreshSerialPorts(string[] ports)
        {
            try
            {
                // For a non-empty list, builds a new collection in the parameter's order and
                // reuses existing proxies with the same PortName, so their subscriptions and text
                // survive.
                if (ports != null && ports.Length > 0)
                {
                    ObservableCollection<SerialPortProxy> newList = new ObservableCollection<SerialPortProxy>();
                    //Create proxies for any new port and move them to the new list
                    //Free the old proxy and remove the old port from the old list
                    foreach (string port in ports)
                    {
                        SerialPortProxy spp = null;
                        if (listOfSerial != null)
                        {
                            // A matched proxy is taken out of the old list, so whatever remains
                            // after the loop is exactly the stale set to release. A name listed
                            // twice finds no second match and gets a fresh proxy.
                            foreach (SerialPortProxy tmp in listOfSerial)
                            {
                                if (tmp.PortName == port)
                                {
                                    spp = tmp;
                                    break;
                                }
                            }
                            if (spp != null)
                            {
                                listOfSerial.Remove(spp);
                            }
                        }
                        if (spp == null)
                        {
                            // New proxies get this view model as Parent so they can call Verify
                            // when their resource changes.
                            spp = new SerialPortProxy(ParameterServer, port, ServerApplicationPrefix);
                            spp.Parent = this;
                        }
                        // Removing and then adding leaves exactly one subscription on a reused
                        // proxy; removing a handler that is not attached does nothing.
                        spp.ParameterChanged -= new SerialPortProxy.ParameterChangeEventHandler(SerialPortProxyChanged);
                        spp.ParameterChanged += new SerialPortProxy.ParameterChangeEventHandler(SerialPortProxyChanged);
                        newList.Add(spp);
                    }
                    //Free any proxies left in the old list
                    if (ListOfSerial != null)
                    {
                        // Only names absent from the new list are left here; they are released and
                        // unhooked.
                        foreach (SerialPortProxy proxy in listOfSerial)
                        {
                            proxy.ReleaseServices();
                            proxy.ParameterChanged -= new SerialPortProxy.ParameterChangeEventHandler(SerialPortProxyChanged);
                        }
                        listOfSerial.Clear();
                    }
                    //Set the new list
                    ListOfSerial = newList;
                    // The three updates run against the new collection: verification and the add
                    // button, then the sensor text, then the output text, which new proxies
                    // otherwise show as "-".
                    UpdateSerialPortStatus();
                    UpdateSensorAllocation();
                    UpdateOutputAllocations();
                }
                else
                {  //Free any proxies left in the old list
                    // An empty or null list releases every serial proxy and empties the
                    // collection.
                    if (ListOfSerial != null)
                    {
                        foreach (SerialPortProxy proxy in listOfSerial)
                        {
                            proxy.ReleaseServices();
                        }
                        listOfSerial.Clear();
                    }
                    // An empty serial list is one of the two triggers for subscribing to the COM
                    // port and IP address lists, done once.
                    if (!subscribedOnResourceParameters)
                    {
                        subscribedOnResourceParameters = true;
                        //Resources not found for com ports. Subscribe to them. This is related to HWEM startup order.
                        //Create the parameters with a relative path so that they will work with WES
                        //No callback, we wait for them to have values
                        ParameterSet.Add(availableComPorts.Initialize("SensorIOControl/HWPortManager/AvailableComPorts"));
                        ParameterSet.Add(availableIpAddresses.Initialize("SensorIOControl/HWPortManager/AvailableIPAddresses"));
                        availableComPorts.DataSource = ServerApplicationPrefix;
                        availableIpAddresses.DataSource = ServerApplicationPrefix;
                        availableComPorts.Subscribe();
                        availableIpAddresses.Subscribe();
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Exception in RefreshSerialPorts: " + e.Message);
            }
        }
        public void AvailableLanPortsChanged(object sender, StringParameterProxy.ValueChangeEventArgs args)
        {
            try
            {
                // Same flow as the serial handler, except the refresh always goes through the
                // form's dispatcher.
                if (args.changeType == StringParameterProxy.ChangeType.PossibleValuesChanged)
                {
                    return;
                }

                string[] ports = null;
                //Get the available ports from the parameter
                if (args.parameterValue != null)
                {
                    // The value is a comma-separated list of LAN port names; null leaves ports
                    // null and clears the list.
                    ports = args.parameterValue.ToString().Split(new char[] { ',' });
                }
                parent.Dispatcher.BeginInvoke(
                DispatcherPriority.Input,
                (DispatcherOperationCallback)delegate(object state)
                {
                    RefreshLanPorts(ports);
                    return null;
                },
                null);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Exception in AvailableLanPortsChanged: " + e.Message);
            }
        }
        private void RefreshLanPorts(string[] ports)
        {
            // Mirrors RefreshSerialPorts: reuse by PortName, release leftovers, replace the
            // collection. It has no status update, because LAN proxies report Verified as always
            // true, and no ParameterChanged hookup.
            if (ports != null && ports.Length > 0)
            {
                ObservableCollection<LanPortProxy> newList = new ObservableCollection<LanPortProxy>();
                //Create proxies for any new port and move them to the new list
                //Free the old proxy and remove the old port from the old list
                foreach (string port in ports)
                {
                    LanPortProxy lpp = null;
                    if (listOfLan != null)
                    {
                        foreach (LanPortProxy tmp in listOfLan)
                        {
                            if (tmp.PortName == port)
                            {
                                lpp = tmp;
                                break;
                            }
                        }
                        if (lpp != null)
                        {
                            // Removing the match leaves only stale proxies in the old list for
                            // release below.
                            listOfLan.Remove(lpp);
                        }
                    }
                    if (lpp == null)
                    {
                        lpp = new LanPortProxy(ParameterServer, port, ServerApplicationPrefix);
                    }
                    newList.Add(lpp);
                }
                //Free any proxies left in the old list
                if (ListOfLan != null)
                {
                    foreach (LanPortProxy proxy in listOfLan)
                    {
                        proxy.ReleaseServices();
                    }
                    listOfLan.Clear();
                }
                //Set the new list
                ListOfLan = newList;
                // Sensor and output text is recomputed because new LAN proxies start without it.
                UpdateSensorAllocation();
                UpdateOutputAllocations();
            }
            else
            {  //Free any proxies left in the old list
                // An empty or null list releases every LAN proxy.
                if (ListOfLan != null)
                {
                    foreach (LanPortProxy proxy in listOfLan)
                    {
                        proxy.ReleaseServices();
                    }
                    listOfLan.Clear();
                }
            }
        }
        public void AvailableComPortsChanged(object sender, StringParameterProxy.ValueChangeEventArgs args)
        {
            // Fires once the lazily subscribed COM list has a value; it rechecks every serial port
            // and the add button.
            if (args.changeType == StringParameterProxy.ChangeType.PossibleValuesChanged)
            {
                return;
            }
            UpdateSerialPortStatus();
        }

        public void SensorProxyChanged(object sender, EventArgs args)
        {
            // Any change of a sensor's parameters, such as a new PortNo, relabels all ports.
            UpdateSensorAllocation();
        }
        private void UpdateSensorAllocation()
        {
            // With no ports there is nothing to label.
            if (this.ListOfSerial.Count + this.ListOfLan.Count == 0)
            {
                return;
            }

            //Set the sensor status in each port 
            foreach (SerialPortProxy p in this.ListOfSerial)
            {
                // Joins the names of sensors whose PortNo equals this port's name: sensors A and B
                // on port P give "A,B" for P and "-" for every other port.
                bool inUse = false;
                string port = p.PortName;
                string status = "";
                foreach (SensorProxy s in this.listOfSensors)
                {
                    if (s.PortNo == port)
                    {
                        if (status != null && status.Length > 0)
                            status += ",";
                        status += s.Sensor;
                        inUse = true;
                    }
                }
                if (!inUse)
                {
                    p.Sensors = "-";
                }
                else
                {
                    p.Sensors = status;
                }
            }

            // LAN ports get the same labelling against the same sensor list.
            foreach (LanPortProxy p in this.ListOfLan)
            {
                bool inUse = false;
                string port = p.PortName;
                string status = "";
                foreach (SensorProxy s in this.listOfSensors)
                {
                    if (s.PortNo == port)
                    {
                        if (status != null && status.Length > 0)
                            status += ",";
                        status += s.Sensor;
                        inUse = true;
                    }
                }
                if (!inUse)
                {
                    p.Sensors = "-";
                }
                else
                {
                    p.Sensors = status;
                }
            }
        }

        /// <summary>
        /// Makes two passes over the available COM list. Each serial proxy is Verified when its
        /// Resource appears in it, and the add button is enabled when some available COM port is
        /// the Resource of no proxy. Available COM1,COM2,COM3 with proxies on COM1 and COM4 gives
        /// COM1 verified, COM4 not, two free ports and the button enabled.
        /// </summary>
        private void UpdateSerialPortStatus()
        {
            try
            {
                string[] comPorts = null;
                //Get the available ports from the parameter
                if (availableComPorts.IsValid())
                {
                    // Without a valid COM list every proxy is marked unverified and the add button
                    // is disabled.
                    comPorts = availableComPorts.GetValue().Split(new char[] { ',' });
                }
                foreach (SerialPortProxy port in listOfSerial)
                {
                    bool validPort = false;
                    string portName = port.Resource;
                    if (comPorts != null && comPorts.Length > 0)
                    {
                        foreach (string available in comPorts)
                        {
                            if (portName == available)
                            {
                                validPort = true;
                                break;
                            }
                        }
                    }
                    port.Verified = validPort;
                }

                //Set AddSerialbutton.IsEnabled
                int freeComPorts = 0;
                if (comPorts != null && comPorts.Length > 0)
                {
                    foreach (string avail in comPorts)
                    {
                        bool found = false;
                        foreach (SerialPortProxy port in listOfSerial)
                        {
                            if (port.Resource == avail)
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            freeComPorts++;
                        }
                    }
                }
                AddSerialEnabled = (freeComPorts > 0);
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Exception in UpdateSerialPortStatus. " + e.Message);
            }
        }

        /// <summary>
        /// Exact match against the current comma-separated COM list, and false while that list is
        /// not valid. SerialPortProxy calls it back when an unverified proxy's resource changes.
        /// </summary>
        internal bool Verify(string resource)
        {
            string[] comPorts = null;
            //Get the available ports from the parameter
            if (availableComPorts.IsValid())
            {
                comPorts = availableComPorts.GetValue().Split(new char[] { ',' });
                return comPorts.Contains(resource);
            }

            return false;
        }

        public void AvailableSensorsChanged(object sender, StringParameterProxy.ValueChangeEventArgs args)
        {
            try
            {
                // Sensor proxies are not reused: a new value releases all old ones and creates one
                // per listed name. It runs on the calling thread and does not relabel ports
                // itself; that waits for the new proxies to raise ParameterChanged.
                if (args.changeType == StringParameterProxy.ChangeType.PossibleValuesChanged)
                {
                    return;
                }

                string[] sensors = null;
                //Get the available sensors from the parameter
                if (args.parameterValue != null)
                {
                    sensors = args.parameterValue.ToString().Split(new char[] { ',' });
                }

                if (sensors != null && sensors.Length > 0)
                {
                    if (listOfSensors != null)
                    {
                        foreach (SensorProxy proxy in listOfSensors)
                        {
                            proxy.ReleaseServices();
                        }
                        listOfSensors.Clear();
                    }
                    // A new list replaces the cleared one, so any list handed out earlier keeps
                    // only its cleared contents.
                    listOfSensors = new List<SensorProxy>();
                    foreach (String sensor in sensors)
                    {
                        SensorProxy sp = new SensorProxy(ParameterServer, sensor, ServerApplicationPrefix);
                        sp.ParameterChanged +=new SensorProxy.ParameterChangeEventHandler(SensorProxyChanged);
                        listOfSensors.Add(sp);
                    }
                }
                else
                {  //Free any proxies left in the old list
                    // An empty value releases all sensor proxies.
                    if (listOfSensors != null)
                    {
                        foreach (SensorProxy proxy in listOfSensors)
                        {
                            proxy.ReleaseServices();
                        }
                        listOfSensors.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Exception in AvailableSensorsChanged. " + e.Message);
            }
        }

        private void availableOutputs_ValueChangeEvent(object sender, StringParameterProxy.ValueChangeEventArgs args)
        {
            try
            {
                if (args.changeType == StringParameterProxy.ChangeType.PossibleValuesChanged)
                {
                    return;
                }
                // A value shorter than three characters is treated as no outputs.
                if (args.parameterValue.ToString().Length < 3)
                    return;
                string[] outputs = null;
                //Get the available outputs from the parameter
                if (args.parameterValue != null && args.parameterValue.ToString().Length > 2)
                {
                    outputs = args.parameterValue.ToString().Split(new char[] { ',' });
                }

                if (outputs != null && outputs.Length > 0)
                {
                    // Each listed output gets a proxy appended to listOfOutputs. Entries already
                    // in the list are not removed or matched here.
                    foreach (String output in outputs)
                    {
                        OutputProxy p = new OutputProxy(output);
                        // With assembly parameters on, the proxy watches
                        // SensorIOControl/Outputs/X/PortNo plus that output's AssemblyType and
                        // AssemblyName, for an output named X.
                        p.Subscribe(ParameterServer, "SensorIOControl/Outputs/" + output + "/PortNo", ServerApplicationPrefix, true);
                        p.ParameterChanged +=new OutputProxy.ParameterChangeEventHandler(outputProxy_ParameterChanged);
                        p.UseWithLAN = true;
                        listOfOutputs.Add(p);
                    }
                }
            }
            catch (Exception e)
            {
                MsgLog.LogDebugMessage("Exception in availableOutputs_ValueChangeEvent. " + e.Message);
            }
        }

        private void syncProxy_ParameterChanged(object sender, EventArgs args)
        {
            // On the first change the sync proxy joins listOfOutputs so later rebuilds replay it.
            // The field is cleared so ReleaseServices reaches it only through the list, and
            // includeLAN false keeps it to serial ports.
            OutputProxy p = (OutputProxy)sender;
            if (!listOfOutputs.Contains(p))
            {
                listOfOutputs.Add(p);
            }
            this.syncProxy = null;
            AddRemoveOutput(p.PortNo, p.Output, false);
        }
        private void piNmeaProxy_ParameterChanged(object sender, EventArgs args)
        {
            // Same hand-over as the sync proxy, but this output may be placed on LAN ports.
            OutputProxy p = (OutputProxy)sender;
            if (!listOfOutputs.Contains(p))
            {
                listOfOutputs.Add(p);
            }
            this.piNmeaProxy = null;
            AddRemoveOutput(p.PortNo, p.Output, true);
        }

        private void UpdateOutputAllocations()
        {
            // Replays every known output against the current port collections. This is needed
            // after a rebuild, because fresh port proxies start with Outputs "-".
            if (listOfOutputs.Count == 0)
            {
                return;
            }
            foreach (OutputProxy op in listOfOutputs)
            {
                AddRemoveOutput(op.PortNo, op.Output, op.UseWithLAN);
            }
        }

        //Must be called when the output is not in use anymore, output == ""
        private void AddRemoveOutput(string portName, string output, bool includeLAN)
        {
            // Adds output to the port named portName and removes it from every other port's text,
            // where "-" means empty and otherwise names are comma-separated. A portName matching
            // no port, such as "None", only removes the output everywhere.
            try
            {
                foreach (SerialPortProxy spp in listOfSerial)
                {
                    if (portName == spp.PortName)
                    {
                        // Adding is skipped when output is already a token. "-" is replaced
                        // outright; otherwise the name is appended, so "A" plus B gives "A,B".
                        if (!spp.Outputs.Split(new char[] { ',' }).Contains(output))
                        {
                            if (spp.Outputs == "-")
                            {
                                spp.Outputs = output;
                            }
                            else
                            {
                                spp.Outputs += "," + output;
                            }
                        }
                    }
                    else
                    {
                        // Removal runs only when the text contains output. A whole-string match
                        // goes back to "-"; otherwise tokens equal to output are filtered out, so
                        // "A,B,C" without B gives "A,C".
                        if (spp.Outputs.Contains(output))
                        {
                            //This output is not allocated to this port, remove it
                            if (spp.Outputs == output)
                            {
                                spp.Outputs = "-";
                            }
                            else
                            {
                                string[] op = spp.Outputs.Split(new char[] { ',' });
                                string[] tmp = new string[op.Length];
                                int num = 0;
                                foreach (string str in op)
                                {
                                    if (str != output)
                                    {
                                        tmp[num++] = str;
                                    }
                                }
                                // Joins only the first num entries, since tmp was sized for the
                                // unfiltered list.
                                spp.Outputs = String.Join(",", tmp, 0, num);
                            }
                        }
                    }
                }
                // LAN ports are touched only for outputs usable with LAN; otherwise their text is
                // left alone.
                if (includeLAN)
                {
                    foreach (LanPortProxy lpp in ListOfLan)
                    {
                        if (portName == lpp.PortName)
                        {
                            if (!lpp.Outputs.Split(new char[] { ',' }).Contains(output))
                            {
                                if (lpp.Outputs == "-")
                                {
                                    lpp.Outputs = output;
                                }
                                else
                                {
                                    lpp.Outputs += "," + output;
                                }
                            }
                        }
                        else
                        {
                            if (lpp.Outputs.Contains(output))
                            {
                                //This output is not allocated to this port, remove it
                                if (lpp.Outputs == output)
                                {
                                    lpp.Outputs = "-";
                                }
                                else
                                {
                                    string[] op = lpp.Outputs.Split(new char[] { ',' });
                                    string[] tmp = new string[op.Length];
                                    int num = 0;
                                    foreach (string str in op)
                                    {
                                        if (str != output)
                                        {
                                            tmp[num++] = str;
                                        }
                                    }
                                    lpp.Outputs = String.Join(",", tmp, 0, num);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are logged, and ports already updated keep their new text.
                MsgLog.LogDebugMessage("Exception in AddRemoveOutput. " + e.Message);
            }
        }

        void depthOutputs_ValueChangeEvent(object sender, StringParameterProxy.ValueChangeEventArgs args)
        {
            // Ensures a single placeholder proxy named Depth exists. SingleOrDefault throws if
            // more than one proxy carries that name, and only this method adds it.
            OutputProxy p = listOfOutputs.Where(p2 => p2.Output.Equals("Depth")).SingleOrDefault();
            if (p == null)
            {
                p = new OutputProxy("Depth");
                // A null data source makes Subscribe skip subscribing, so the placeholder is never
                // fed by the server and keeps PortNo "None".
                p.Subscribe(ParameterServer, "NMEAFilterPort", null, false);
                p.AssemblyName = "Bin/SounderOutputMgr.dll";
                p.AssemblyType = "Lornevia.DataOutputManagement.Output.SerialOutputForm3";
                p.UseWithLAN = true;
                p.PortNo = "None";
                listOfOutputs.Add(p);
            }

            if (args.parameterValue == null)
                return;

            // Values shorter than three characters mean no line outputs.
            if (args.parameterValue.ToString().Length < 3)
                return;

            // Lines are separated by semicolons. "a;b" yields proxies Depth0 and Depth1 watching
            // SounderOutputManager/DepthOutput/a/Port and .../b/Port; numbering restarts at 0 on
            // each call.
            string[] depthOutputs = args.parameterValue.ToString().Split(new char[] { ';' });
            int count = 0;
            foreach (String output in depthOutputs)
            {
                p = new OutputProxy("Depth" + count.ToString());
                p.Subscribe(ParameterServer, "SounderOutputManager/DepthOutput/" + output + "/Port", ServerApplicationPrefix, false);
                p.ParameterChanged +=new OutputProxy.ParameterChangeEventHandler(outputProxy_ParameterChanged);
                p.AssemblyName = "Bin/SounderOutputMgr.dll";
                p.AssemblyType = "Lornevia.DataOutputManagement.Output.SerialOutputForm3";
                p.UseWithLAN = true;
                listOfOutputs.Add(p);
                count++;
            }
        }

        private void outputProxy_ParameterChanged(object sender, EventArgs args)
        {
            // Relocates the output to its current PortNo, LAN ports included.
            OutputProxy p = (OutputProxy)sender;
            AddRemoveOutput(p.PortNo, p.Output, true);
        }

        private void SerialPortProxyChanged(object sender, EventArgs args)
        {
            //Subscribe to parameters for available serial/com port.
            if (!subscribedOnResourceParameters)
            {
                subscribedOnResourceParameters = true;
                //Create the parameters with a relative path so that they will work with WES
                //No callback, we wait for them to have values
                ParameterSet.Add(availableComPorts.Initialize("SensorIOControl/HWPortManager/AvailableComPorts"));
                ParameterSet.Add(availableIpAddresses.Initialize("SensorIOControl/HWPortManager/AvailableIPAddresses"));
                availableComPorts.DataSource = ServerApplicationPrefix;
                availableIpAddresses.DataSource = ServerApplicationPrefix;
                availableComPorts.Subscribe();
                availableIpAddresses.Subscribe();
            }
        }
        #endregion Event Handlers


        #region Menu handlers

        internal void addSerial_Click(object sender, RoutedEventArgs e)
        {
            // Only COM ports from the available list that are not already the Resource of a serial
            // proxy are offered. Nothing is shown when the list is invalid or no port is free.
            string[] comPorts = null;
            //Get the available ports from the parameter
            if (availableComPorts.IsValid())
            {
                comPorts = availableComPorts.GetValue().Split(new char[] { ',' });
            }
            ArrayList newPorts = new ArrayList();
            if (comPorts != null && comPorts.Length > 0)
            {
                //Find the unassigned communication ports
                foreach (string port in comPorts)
                {
                    bool add = true;
                    foreach (SerialPortProxy proxy in this.ListOfSerial)
                    {
                        if (proxy.Resource == port)
                        {
                            add = false;
                            break;
                        }
                    }
                    if (add)
                    {
                        newPorts.Add(port);
                    }
                }

                if (newPorts.Count > 0)
                {
                    //Allow the user to select port and description
                    AddSerialPortForm addForm = new AddSerialPortForm(newPorts);
                    addForm.Initialize(this.ServiceProvider, null, null);
                    addForm.Show(Window.GetWindow(parent), false);
                    // DialogResult2 is read right after Show returns. The chosen port goes to
                    // CreatePort, which sends it as a serial create command unless its name begins
                    // with "Lan".
                    if (addForm.DialogResult2)
                    {
                        CreatePort(addForm.Port2Add);
                    }
                }
            }
        }

        internal void removeSerial_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.serialPortList.SelectedValue as SerialPortProxy) != null)
            {
                SerialPortProxy proxy = parent.serialPortList.SelectedValue as SerialPortProxy;
                string str = proxy.PortName;
                if ((str != null) && (str.Length > 0))
                {
                    // The proxy is released and removed from the bound list before the delete
                    // command is written.
                    proxy.ReleaseServices();
                    listOfSerial.Remove(proxy);
                    DeletePort(str);
                }
            }
        }

        /// <summary>
        /// Menu item handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void setupSerial_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.serialPortList.SelectedValue as SerialPortProxy) != null)
            {
                // The setup form receives the internal port name and its display name.
                SerialPortProxy proxy = parent.serialPortList.SelectedValue as SerialPortProxy;
                SerialPortSetupForm setupForm = new SerialPortSetupForm();
                setupForm.Initialize(this.ServiceProvider, null, new object[] { proxy.PortName, proxy.TranslatedName });
                setupForm.Show(Window.GetWindow(parent), false);
            }
        }

        internal void monitorSerial_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.serialPortList.SelectedValue as SerialPortProxy) != null)
            {
                SerialPortProxy proxy = parent.serialPortList.SelectedValue as SerialPortProxy;
                string str = proxy.PortName;
                if ((str != null) && (str.Length > 0))
                {
                    // Builds a comma-separated list of every serial port name, so ports A, B and C
                    // give "A,B,C", and passes it with the selected name.
                    string availablePorts = "";
                    foreach (SerialPortProxy spp in ListOfSerial)
                    {
                        if (availablePorts.Length > 0)
                        {
                            availablePorts += ',';
                        }
                        availablePorts += spp.PortName;
                    }

                    PortMonitorForm monitor = new PortMonitorForm();
                    monitor.Initialize(this.ServiceProvider, null, new object[] { str, availablePorts });
                    monitor.Show();
                    monitor.Owner = parent.Owner;
                }
            }
        }

        internal void sensorSerial_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.serialPortList.SelectedValue as SerialPortProxy) != null)
            {
                SerialPortProxy proxy = parent.serialPortList.SelectedValue as SerialPortProxy;
                // The sensor form receives the selected proxy and listOfSensors.
                SelectSensorForm selectSensor = new SelectSensorForm(proxy, this.listOfSensors);
                selectSensor.Initialize(this.ServiceProvider, null, null);
                selectSensor.Show(true);
            }
        }

        internal void outputSerial_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.serialPortList.SelectedValue as SerialPortProxy) != null)
            {
                SerialPortProxy proxy = parent.serialPortList.SelectedValue as SerialPortProxy;
                // The output form receives the selected proxy and listOfOutputs.
                SelectOutputForm selectOutput = new SelectOutputForm(proxy, listOfOutputs);
                selectOutput.Initialize(this.ServiceProvider, null, null);
                selectOutput.Show(true);
            }
        }

        internal void serialPortList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //button2 == Setup
            //button3 == Monitor
            //button4 == Sensor
            //button5 = Output
            if ((sender as ListView).SelectedIndex >= 0)
            {
                ButtonsSerialEnabled = true;
            }
            else
            {
                ButtonsSerialEnabled = false;
            }
        }


        internal void addLan_Click(object sender, RoutedEventArgs e)
        {
            //Find next "Lan port" number
            int lanNumber = 0;
            string[] lanPorts = null;
            //Get the available ports from the parameter
            if (availableLanPorts.IsValid())
            {
                lanPorts = availableLanPorts.GetValue().Split(new char[] { ',' });
            }
            if (lanPorts != null && lanPorts.Length > 0)
            {
                foreach (string s in lanPorts)
                {
                    try
                    {
                        // Cutting at the last space keeps a leading space, which Int32.Parse
                        // accepts. A name without a space, or with a non-numeric tail, throws, is
                        // logged and skipped.
                        string number = s.Remove(0, s.LastIndexOf(' '));
                        number.Trim();
                        int tmp = Int32.Parse(number);
                        if (tmp > lanNumber)
                        {
                            lanNumber = tmp;
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgLog.LogDebugMessage("Exception adding Lan: " + ex.Message);
                    }
                }
            }
            lanNumber++;
            // The "Lan" prefix is what routes this name to the LAN create command in CreatePort.
            CreatePort("Lan Port " + lanNumber.ToString());
        }

        internal void removeLan_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.lanPortList.SelectedValue as LanPortProxy) != null)
            {
                LanPortProxy proxy = parent.lanPortList.SelectedValue as LanPortProxy;
                string str = proxy.PortName;
                if ((str != null) && (str.Length > 0))
                {
                    // As with serial ports, the proxy leaves the list before the delete command is
                    // written.
                    proxy.ReleaseServices();
                    listOfLan.Remove(proxy);
                    DeletePort(str);
                }
            }
        }

        /// <summary>
        /// Menu item handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        internal void setupLan_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.lanPortList.SelectedValue as LanPortProxy) != null)
            {
                LanPortProxy proxy = parent.lanPortList.SelectedValue as LanPortProxy;
                LanPortSetup setupForm = new LanPortSetup();
                setupForm.Initialize(this.ServiceProvider, null, new object[] { proxy.PortName, true, true, null, proxy.TranslatedName });
                setupForm.Show(Window.GetWindow(parent), false);
            }
        }

        internal void monitorLan_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.lanPortList.SelectedValue as LanPortProxy) != null)
            {
                LanPortProxy proxy = parent.lanPortList.SelectedValue as LanPortProxy;
                string str = proxy.PortName;
                if ((str != null) && (str.Length > 0))
                {
                    // Comma-joins every LAN port name for the monitor, the same way as the serial
                    // monitor.
                    string availablePorts = "";
                    foreach (LanPortProxy lpp in ListOfLan)
                    {
                        if (availablePorts.Length > 0)
                        {
                            availablePorts += ',';
                        }
                        availablePorts += lpp.PortName;
                    }

                    PortMonitorForm monitor = new PortMonitorForm();
                    monitor.Initialize(this.ServiceProvider, null, new object[] { str, availablePorts });
                    monitor.Show(true);
                    monitor.Owner = parent.Owner;
                }
            }
        }

        internal void sensorLan_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.lanPortList.SelectedValue as LanPortProxy) != null)
            {
                LanPortProxy proxy = parent.lanPortList.SelectedValue as LanPortProxy;
                // The sensor form receives the selected LAN proxy and listOfSensors.
                SelectSensorForm selectSensor = new SelectSensorForm(proxy, this.listOfSensors);
                selectSensor.Initialize(this.ServiceProvider, null, null);
                selectSensor.Show(true);
            }
        }

        internal void outputLan_Click(object sender, RoutedEventArgs e)
        {
            if ((parent.lanPortList.SelectedValue as LanPortProxy) != null)
            {
                LanPortProxy proxy = parent.lanPortList.SelectedValue as LanPortProxy;
                SelectOutputForm selectOutput = new SelectOutputForm(proxy, listOfOutputs);
                selectOutput.Initialize(this.ServiceProvider, null, null);
                selectOutput.Show(true);
            }
        }

        internal void lanPortList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any selection enables the per-port LAN buttons; none disables them.
            if ((sender as ListView).SelectedIndex >= 0)
            {
                ButtonsLanEnabled = true;
            }
            else
            {
                ButtonsLanEnabled = false;
            }
        }

        #endregion

        private void CreatePort(string port)
        {
            // Routes by name prefix: names starting with "Lan" go to the LAN create command, all
            // others to the serial one. A null or empty name is ignored.
            if (port != null && port.Length > 0)
            {
                if (port.StartsWith("Lan"))
                {
                    execute_CreateLanPort.Set(port);
                }
                else
                {
                    execute_CreateSerialPort.Set(port);
                }
            }

        }
        private void DeletePort(string port)
        {
            // Same prefix routing as CreatePort, using the delete commands.
            if (port != null && port.Length > 0)
            {
                if (port.StartsWith("Lan"))
                {
                    execute_DeleteLanPort.Set(port);
                }
                else
                {
                    execute_DeleteSerialPort.Set(port);
                }
            }
        }
    }


}
