// Stand-in for the host's form view model base (WindowManager): what the host's Initialize sets, the order in which
// it runs a view model's parts, and the properties that the form's bottom line shows.
namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Utility;
    using Lornevia.CommonAndInterfaces.Utility.Parameter.User;

    /// <summary>
    /// Only this class is named; no member of it is called.
    /// </summary>
    public class ScreenOpacity
    {
    }

    public class FormBaseViewModel : INotifyPropertyChanged
    {
        private bool applyIsEnabled;

        public event PropertyChangedEventHandler PropertyChanged;

        public string HelpId { get; set; }

        public string Title { get; set; }

        public double FormWidth { get; set; }

        public SizeToContent SizeToContent { get; set; } = SizeToContent.WidthAndHeight;

        public Visibility ApplyButtonVisibility { get; set; }

        public Visibility OkButtonVisibility { get; set; }

        public string CancelButtonName { get; set; } = "Cancel";

        public bool ApplyIsEnabled
        {
            get { return applyIsEnabled; }
            set { applyIsEnabled = value; Notify("ApplyIsEnabled"); }
        }

        public IServiceProvider ServiceProvider { get; set; }

        public IParameterServerDN ParameterServer { get; private set; }

        public string ServerApplicationPrefix { get; private set; }

        public ParameterProxySet ParameterSet { get; private set; }

        public object Storage { get; private set; }

        public ScreenOpacity ScreenOpacity { get; set; }

        /// <summary>
        /// The host's call: services and server first, then AcquireServices, then InitializeParameters.
        /// </summary>
        internal void Initialize(IServiceProvider serviceProvider, object storage, object[] parameters)
        {
            ServiceProvider = serviceProvider;
            Storage = storage;
            FindServer();
            ParameterSet = new ParameterProxySet(ParameterServer);
            AcquireServices(serviceProvider, parameters);
            InitializeParameters();
        }

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Finds the parameter server among the services; its values lie under the prefix "Local".
        /// </summary>
        protected void FindServer()
        {
            ParameterServer = ServiceLocator.LocateService<IParameterServerDN>(ServiceProvider);
            ServerApplicationPrefix = "Local";
        }

        protected internal virtual void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
        }

        protected internal virtual void InitializeParameters()
        {
        }

        /// <summary>
        /// OK and Apply: commits the parameter set.
        /// </summary>
        protected internal virtual bool AcceptChanges()
        {
            ParameterSet.AcceptChanges();
            return true;
        }

        /// <summary>
        /// Runs when the form closes.
        /// </summary>
        protected internal virtual void ReleaseServices()
        {
            ParameterSet.Terminate();
        }
    }
}
