/*
 * Builds the port management window around a single PortManagement object, which is constructed
 * with a reference to the form and then serves as both its view model and the content of its
 * bottom line. The serial and LAN buttons and list selection changes are wired straight to that
 * object's handlers, so the form itself holds no handling logic.
 */
namespace Lornevia.SensorIoManagement.SensorMMI
{
    using System.Windows;
    using System.Windows.Controls;
    using Lornevia.ScreenManagement.WindowManager.FormBase;

    /// <summary>
    /// Interaction logic for PortManagementForm.xaml
    /// </summary>
    public partial class PortManagementForm : FormBase2
    {
        /// <summary>
        /// Port manager object
        /// </summary>
        private PortManagement portManager;

        /// <summary>
        /// Initializes a new instance of the PortManagementForm class.
        /// </summary>
        public PortManagementForm()
        {
            // This must run first, because it creates the named controls that the wiring below
            // subscribes to.
            this.InitializeComponent();

            this.portManager = new PortManagement(this);

            this.ViewModel = this.portManager;

            // This reads the ViewModel property, so it depends on the assignment just above.
            this.formBottomLine.Content = this.ViewModel;

            // serial buttons
            this.addSerial.Click += this.portManager.addSerial_Click;
            // The click handlers live on the shared port manager, so each button acts on the state
            // that PortManagement holds.
            this.removeSerial.Click += this.portManager.removeSerial_Click;
            this.setupSerial.Click += this.portManager.setupSerial_Click;
            this.monitorSerial.Click += this.portManager.monitorSerial_Click;
            this.sensorSerial.Click += this.portManager.sensorSerial_Click;
            this.outputSerial.Click += this.portManager.outputSerial_Click;

            // serial list
            this.serialPortList.SelectionChanged += this.portManager.serialPortList_SelectionChanged;

            // lan buttons
            this.addLan.Click += this.portManager.addLan_Click;
            // The LAN buttons mirror the serial set, and each pair is routed to its own LAN
            // handler on the same object.
            this.removeLan.Click += this.portManager.removeLan_Click;
            this.setupLan.Click += this.portManager.setupLan_Click;
            this.monitorLan.Click += this.portManager.monitorLan_Click;
            this.sensorLan.Click += this.portManager.sensorLan_Click;
            this.outputLan.Click += this.portManager.outputLan_Click;

            // lan list
            this.lanPortList.SelectionChanged += this.portManager.lanPortList_SelectionChanged;
        }
    }
}
