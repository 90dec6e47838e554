namespace Lornevia.SensorIoManagement.SensorMMI
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Threading;
    using Lornevia.CommonAndInterfaces.Interop.DebugComponent;
    using Lornevia.CommonAndInterfaces.Interop.Parameter;
    using Lornevia.CommonAndInterfaces.Interop.SensorManagement;
    using Lornevia.ScreenManagement.WindowManager.FormBase;
    using Lornevia.CommonAndInterfaces.ManagedInterfaces;

    /// <summary>
    /// Viewmodel for port monitor dialog window
    /// </summary>
    public class PortMonitorViewModel : FormBaseViewModel, IParameterProvider
    {
        /// <summary>
        /// selected port to monitor
        /// </summary>
        private string selectedPort;

        /// <summary>
        /// port name in alternative langauge
        /// </summary>
        private string translatedPortName;

        /// <summary>
        /// possible port alternatives
        /// </summary>
        private ObservableCollection<string> portAlternatives = new ObservableCollection<string>();

        /// <summary>
        /// possible port alternatives, original format
        /// </summary>
        private List<string> portNames = new List<string>();

        /// <summary>
        /// the port we are currently monitoring
        /// </summary>
        private object currentCommPort;

        /// <summary>
        /// if set the rx data in monitor dialog is displayed as HEX
        /// </summary>
        private bool displayHexRx = false;

        /// <summary>
        /// if set the tx data in monitor dialog is displayed as HEX
        /// </summary>
        private bool displayHexTx = false;

        /// <summary>
        /// automatic scrolling is set for rx
        /// </summary>
        private bool autoUpdateRx = true;

        /// <summary>
        /// automatic scrolling is set for tx
        /// </summary>
        private bool autoUpdateTx = true;

        /// <summary>
        /// selected item id in tx list
        /// </summary>
        private int lastOutput;

        /// <summary>
        /// tx list
        /// </summary>
        private ObservableCollection<string> listBoxTx = new ObservableCollection<string>();

        /// <summary>
        /// selected item id in rx list
        /// </summary>
        private int lastInput;

        /// <summary>
        /// rx list
        /// </summary>
        private ObservableCollection<string> listBoxRx = new ObservableCollection<string>();

        /// <summary>
        /// title for dialog
        /// </summary>
        private string title;

        /// <summary>
        /// language manager
        /// </summary>
        private ILanguageManager languageManager;

        /// <summary>
        /// reference to parent form
        /// </summary>
        internal FormBase2 Parent;

        /// <summary>
        /// Initializes a new instance of the PortMonitorViewModel class.
        /// </summary>
        public PortMonitorViewModel()
        {
            // Help page opened for this dialog.
            this.HelpId = "pi5_port_monitor.html";
        }

        /// <summary>
        /// initialize portnames
        /// </summary>
        /// <param name="availablePorts">current available ports with comma-separation</param>
        private void PopulatePortNames(string availablePorts)
        {
            // No trimming. "Ser 1,Lan 2" gives two names, but "Ser 1, Lan 2" keeps a leading space
            // on the second. An empty input string yields one empty name.
            var values = availablePorts.Split(',');
            foreach (var p in values)
            {
                // Both lists are filled at the same index. The SelectedPort setter maps a
                // translated name back to its internal name by position.
                this.portAlternatives.Add(this.TranslatePort(p));
                this.portNames.Add(p);
            }
        }

        /// <summary>
        /// initialize comm ports to the selected serial port and subscribe for tx/rx
        /// </summary>
        /// <param name="port">selected port to subscribe</param>
        private void InitializeDataSubscription(string port)
        {
            // Until AcquireServices sets the provider, no port can be looked up.
            if (this.ServiceProvider == null)
            {
                return;
            }

            // clean up
            this.TerminateDataSubscription();

            // The previous subscription is already removed and both lists cleared. If the service
            // is missing, the dialog stays empty.
            var service = this.ServiceProvider.GetService(typeof(IHWPortManager)) as IHWPortManager;
            if (service != null)
            {
                try
                {
                    object commChannel = null;
                    object commHandshake = null;
                    // The channel and handshake come back through the ref arguments; only the
                    // channel is used here.
                    service.GetHWPortProperties(port, ref commChannel, ref commHandshake);

                    // Only a channel that supports IDebugComponent3 is kept. Any other channel
                    // leaves currentCommPort null, so nothing is shown.
                    this.currentCommPort = commChannel as IDebugComponent3;
                    if (this.currentCommPort != null)
                    {
                        var debug = this.currentCommPort as IDebugComponent3;
                        if (debug != null)
                        {
                            // From here on the port pushes data into SetParameter with the names
                            // "RX" and "TX".
                            debug.SetCallback(this);
                        }
                    }
                }
                catch (System.Exception)
                {
                    // just swallow any exceptions - there is nothing we can do about it
                }
            }
        }

        /// <summary>
        /// stop recieiving data from comm port
        /// </summary>
        private void TerminateDataSubscription()
        {
            try
            {
                if (this.currentCommPort != null)
                {
                    var debug = this.currentCommPort as IDebugComponent3;
                    if (debug != null)
                    {
                        // The callback is detached before the reference is dropped, so the old
                        // port stops calling into this view model.
                        debug.SetCallback(null);
                    }

                    this.currentCommPort = null;
                }

                // Both lists are cleared, so switching port also discards RX history.
                this.ListBoxTx.Clear();
                this.ListBoxRx.Clear();
            }
            catch (System.Exception)
            {
                // just swallow any exceptions - there is nothing we can do about it
            }
        }

        /// <summary>
        /// user want to clear tx-list
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">event args</param>
        internal void deleteTxButton_Click(object sender, RoutedEventArgs e)
        {
            this.ListBoxTx.Clear();
        }

        /// <summary>
        /// user want to clear rx-list
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">event args</param>
        internal void deleteRxButton_Click(object sender, RoutedEventArgs e)
        {
            this.ListBoxRx.Clear();
        }

        #region interface IParameterProvider Members

        /// <summary>
        /// IParameterProvider.GetParameter implementation
        /// </summary>
        /// <param name="bstrParameterName">name of property that we are asking for</param>
        /// <returns>value for property</returns>
        public object GetParameter(string bstrParameterName)
        {
            throw new System.Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// IParameterProvider.SetParameter implementation
        /// </summary>
        /// <param name="bstrParameterName">name of property to change</param>
        /// <param name="vPar">new property value</param>
        public void SetParameter(string bstrParameterName, object vPar)
        {
            try
            {
                // Names are compared case-sensitively; any other name is ignored.
                if (bstrParameterName == "RX")
                {
                    // While auto update is off, incoming data is discarded, not buffered.
                    if (!this.autoUpdateRx)
                    {
                        return;
                    }

                    // The text or hex format is fixed when data arrives, so toggling Hex changes
                    // only later entries. A null value throws here and is swallowed below.
                    var item = this.GetStringFromData(vPar, this.displayHexRx);

                    if (this.Parent != null)
                    {
                        // The conversion runs on the caller's thread. The bound collection is
                        // changed only on the form's UI thread, queued at Input priority.
                        this.Parent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (DispatcherOperationCallback)delegate(object state) { this.UpdateRxList(item); return null; }, null);
                    }
                }
                else if (bstrParameterName == "TX")
                {
                    if (!this.autoUpdateTx)
                    {
                        return;
                    }

                    var item = this.GetStringFromData(vPar, this.displayHexTx);

                    if (this.Parent != null)
                    {
                        this.Parent.Dispatcher.BeginInvoke(DispatcherPriority.Input, (DispatcherOperationCallback)delegate(object state) { this.UpdateTxList(item); return null; }, null);
                    }
                }
            }
            catch (System.Exception)
            {
                // just swallow any exceptions - there is nothing we can do about it
            }
        }

        /// <summary>
        /// send a tx string to form
        /// </summary>
        /// <param name="str">string to send</param>
        private void UpdateTxList(string str)
        {
            // A null item (an unsupported data type) and an empty item are both dropped.
            if (!string.IsNullOrEmpty(str))
            {
                // enforce some sort of log limit
                if (this.listBoxTx.Count >= 1000)
                {
                    // remove all but 500 entries
                    while (this.listBoxTx.Count > 500)
                    {
                        // The newest entry is at index 0, so this removes the oldest. At 1000
                        // entries the list is cut back to 500.
                        this.listBoxTx.RemoveAt(this.listBoxTx.Count - 1);
                    }
                }

                if (!this.displayHexTx)
                {
                    // "\r\n" is listed first so a CRLF counts as one break. Blank lines are
                    // dropped. "a\r\nb" inserts "a" and then "b", so "b" ends on top.
                    var tokens = str.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    foreach (var t in tokens)
                    {
                        if (!string.IsNullOrEmpty(t))
                        {
                            this.listBoxTx.Insert(0, t);
                            // Index 0 is the newest line; setting the bound SelectedIndex to it
                            // keeps the latest line selected.
                            this.LastOutput = 0;
                        }
                    }

                    return;
                }

                // In hex mode the whole chunk becomes one entry, without line splitting.
                this.listBoxTx.Insert(0, str);
            }
        }

        /// <summary>
        /// send an rx-string to form
        /// </summary>
        /// <param name="str">string to send</param>
        private void UpdateRxList(string str)
        {
            // RX follows the same rules as TX: trim at 1000 down to 500, newest on top, and line
            // splitting only in text mode.
            if (!string.IsNullOrEmpty(str))
            {
                // enforce some sort of log limit
                if (this.listBoxRx.Count >= 1000)
                {
                    // remove all but 500 entries
                    while (this.listBoxRx.Count > 500)
                    {
                        this.listBoxRx.RemoveAt(this.listBoxRx.Count - 1);
                    }
                }

                if (!this.displayHexRx)
                {
                    var tokens = str.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
                    foreach (var t in tokens)
                    {
                        if (!string.IsNullOrEmpty(t))
                        {
                            this.listBoxRx.Insert(0, t);
                            this.LastInput = 0;
                        }
                    }

                    return;
                }

                this.listBoxRx.Insert(0, str);
            }
        }

        /// <summary>
        /// make a string of the form an interface pointer
        /// </summary>
        /// <param name="vPar">value</param>
        /// <param name="hex">display way</param>
        /// <returns>string of form user want to display</returns>
        private string GetStringFromData(object vPar, bool hex)
        {
            // Only an exact byte[] or string is accepted. Any other type returns null and is
            // dropped by the list update.
            if (vPar.GetType() == typeof(byte[]))
            {
                var srx = string.Empty;
                var rx = (byte[])vPar;
                foreach (var r in rx)
                {
                    if (hex)
                    {
                        // Two uppercase hex digits per byte with no separator; { 0x0D, 0x0A }
                        // gives "0D0A".
                        srx += string.Format("{0:X2}", r);
                    }
                    else
                    {
                        // Each byte maps to the char with the same value, 0-255, so multi-byte
                        // encodings are not decoded.
                        srx += (char)r;
                    }
                }

                return srx;
            }
            else if (vPar.GetType() == typeof(string))
            {
                return (string)vPar;
            }

            return null;
        }

        #endregion
        
        /// <summary>
        /// Access to flag displaying tx data as hex
        /// </summary>
        public bool DisplayHexTx
        {
            get 
            {
                return this.displayHexTx; 
            }

            set 
            { 
                this.displayHexTx = value; 
            }
        }

        /// <summary>
        /// Access to flag for automatic scrolling for tx window
        /// </summary>
        public bool AutoUpdateTx
        {
            get 
            {
                return this.autoUpdateTx; 
            }

            set 
            { 
                this.autoUpdateTx = value;
                this.Notify("AutoUpdateTx");
            }
        }

        /// <summary>
        /// Access to flag displaying rx data as hex
        /// </summary>
        public bool DisplayHexRx
        {
            get 
            { 
                return this.displayHexRx; 
            }

            set 
            { 
                this.displayHexRx = value; 
            }
        }

        /// <summary>
        /// Access to flag for automatic scrolling for rx window
        /// </summary>
        public bool AutoUpdateRx
        {
            get 
            { 
                return this.autoUpdateRx; 
            }

            set 
            { 
                this.autoUpdateRx = value;
                this.Notify("AutoUpdateRx");
            }
        }

        /// <summary>
        /// Access to TX list (for data-binding)
        /// </summary>
        public ObservableCollection<string> ListBoxTx
        {
            get 
            { 
                return this.listBoxTx; 
            }
        }

        /// <summary>
        /// Access to selected index for tx list (for data-binding)
        /// </summary>
        public int LastOutput
        {
            get 
            {
                return this.lastOutput; 
            }

            set 
            { 
                this.lastOutput = value;
                this.Notify("LastOutput");
            }
        }

        /// <summary>
        /// Access to RX list (for data-binding)
        /// </summary>
        public ObservableCollection<string> ListBoxRx
        {
            get 
            { 
                return this.listBoxRx; 
            }
        }

        /// <summary>
        /// Access to selected index for rx list (for data-binding)
        /// </summary>
        public int LastInput
        {
            get 
            { 
                return this.lastInput; 
            }

            set 
            { 
                this.lastInput = value;
                this.Notify("LastInput");
            }
        }

        /// <summary>
        /// Access to selected port (data binded)
        /// </summary>
        public string SelectedPort
        {
            // The combo box shows the translated name, while selectedPort holds the internal name.
            get
            {
                // this is propably invalid - the winform seems to get one TextChanged event after
                // the true value for the combobox. For instance "SerP7" (Serial Port 7) is cahnged to "S"
                // we return the last VALID value
                return this.translatedPortName;
            }

            set
            {
                // make sure we got a valid value
                if (this.portNames.Contains(value))
                {
                    this.selectedPort = value;
                    this.translatedPortName = this.TranslatePort(this.selectedPort);
                }
                else if (this.portAlternatives.Contains(value))
                {
                    // Index i in the translated list matches index i in the internal list. If two
                    // ports translate alike, the first one wins.
                    this.selectedPort = this.portNames[this.portAlternatives.IndexOf(value)];
                    this.translatedPortName = value;
                }
                
                // title with dialog
                string title = "Port monitor for ";
                // The fallback title ends with a space; the translated title is joined to the port
                // name with nothing added.
                if (this.languageManager != null)
                {
                title = this.languageManager.GetString("IO", "PortMonitor");
                }

                this.Title = title + this.translatedPortName;

                // clear tx-list
                this.ListBoxTx.Clear();

                // subscribe for data
                this.InitializeDataSubscription(this.selectedPort);
                this.Notify("SelectedPort");
            }
        }

        /// <summary>
        /// translate an internal port name to the alternative language we have selected
        /// </summary>
        /// <param name="untranslatedPort">port name in internal format (Serial xn | Lan xn)</param>
        /// <returns>translated port name to a new langauge</returns>
        private string TranslatePort(string untranslatedPort)
        {
            var translatedPort = untranslatedPort;

            if (this.languageManager != null)
            {
                // "Ser 1" splits into ["Ser", "1"] and becomes the translated "Serial" text + "
                // 1". Only the last token is kept. A name with no space is returned unchanged.
                var values = untranslatedPort.Split(' ');

                // this might throw if any corrupted port names are passed in
                if (values.Length > 1)
                {
                    if (values[0].StartsWith("Ser"))
                    {
                        translatedPort = this.languageManager.GetString("IO", "Serial") + " " + values[values.Length - 1];
                    }
                    else if (values[0].StartsWith("L"))
                    {
                        translatedPort = this.languageManager.GetString("IO", "Lan") + " " + values[values.Length - 1];
                    }
                }
            }

            return translatedPort;
        }

        /// <summary>
        /// Access to available ports (data-binding)
        /// </summary>
        public ObservableCollection<string> PortAlternatives
        {
            get
            {
                return this.portAlternatives;
            }
        }

        /// <summary>
        /// Gets or sets the title for the dialog  (data-binded)
        /// </summary>
        public string Title
        {
            get 
            {
                return this.title; 
            }

            set 
            { 
                this.title = value;
                this.Notify("Title");
            }
        }

        /// <summary>
        /// acquire services
        /// </summary>
        /// <param name="_serviceProvider">ServiceProvider object</param>
        /// <param name="parameters">all parameters available for this sub-dialog</param>
        protected override void AcquireServices(IServiceProvider _serviceProvider, object[] parameters)
        {
            this.ServiceProvider = _serviceProvider;
            // parameters[0] is the port to open. parameters[1] is the comma-separated list of
            // available ports.
            string selectedPort = (string)parameters[0];

            // The language manager is needed before PopulatePortNames and SelectedPort; without it
            // TranslatePort returns names untranslated.
            this.languageManager = this.ServiceProvider.GetService(typeof(ILanguageManager)) as ILanguageManager;

            // populate available serial ports
            this.PopulatePortNames((string)parameters[1]);

            // trigger subscription
            this.SelectedPort = selectedPort;

            // The base call runs only after the port list is filled and the subscription started.
            base.AcquireServices(this.ServiceProvider, parameters);
        }

        /// <summary>
        /// Clean up 
        /// </summary>
        protected override void ReleaseServices()
        {
            // stop recieiving data
            this.TerminateDataSubscription();
        }
    }
}
