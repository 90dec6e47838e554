namespace Lornevia.SensorIoManagement.SensorMMI
{
    using System.Windows;
    using Lornevia.ScreenManagement.WindowManager.FormBase;

    /// <summary>
    /// Interaction logic for PortMonitorForm.xaml
    /// </summary>
    public partial class PortMonitorForm : FormBase2
    {
        /// <summary>
        /// Initializes a new instance of the PortMonitorForm class.
        /// </summary>
        public PortMonitorForm()
        {
            // InitializeComponent must run first so the named controls and XAML handlers exist.
            this.InitializeComponent();
            // Parent must be set; SetParameter posts list updates through the Parent dispatcher
            // and drops data while Parent is null.
            this.ViewModel = new PortMonitorViewModel();
            ((PortMonitorViewModel)this.ViewModel).Parent = this;
        }

        /// <summary>
        /// user want to clear tx-list
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">event args</param>
        private void deleteTxButton_Click(object sender, RoutedEventArgs e)
        {
            ((PortMonitorViewModel)this.ViewModel).deleteTxButton_Click(sender, e);
        }

        /// <summary>
        /// user want to clear rx-list
        /// </summary>
        /// <param name="sender">clicked button</param>
        /// <param name="e">event args</param>
        private void deleteRxButton_Click(object sender, RoutedEventArgs e)
        {
            ((PortMonitorViewModel)this.ViewModel).deleteRxButton_Click(sender, e);
        }
    }
}
