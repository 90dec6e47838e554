/*
 * Dialog that lets the user pick one serial port from a list the caller passes in, and reports the
 * choice back. The constructor creates the view model, places it in the form's bottom line and
 * hands it the list. The view model keeps the selected index, and on accept copies the chosen
 * entry into Port2Add and sets DialogResult2. The caller reads both values through the form's
 * properties.
 */
using System.Windows;
using System.Windows.Controls;

using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using System.Collections;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for AddSerialPortForm.xaml
    /// </summary>
    public partial class AddSerialPortForm : FormBase2
    {
        public AddSerialPortForm(ArrayList _ports)
        {
            this.InitializeComponent();

            ViewModel = new AddSerialPortViewModel();
            // The bottom line shows the same view model instance that later holds the result.
            formBottomLine.Content = ViewModel;

            ((AddSerialPortViewModel)ViewModel).Ports = _ports;
        }

        /// <summary>
        /// DialogResult
        /// </summary>
        public bool DialogResult2
        {
            get
            {
                // Without a view model the result reads as false, so the caller sees 'not
                // accepted' instead of an exception.
                if (ViewModel == null)
                {
                    return false;
                }
                return ((AddSerialPortViewModel)ViewModel).DialogResult2;
            }
        }

        /// <summary>
        /// Port2Add
        /// </summary>
        public string Port2Add
        {
            get
            {
                // Without a view model no port is reported.
                if (ViewModel == null)
                {
                    return null;
                }
                return ((AddSerialPortViewModel)ViewModel).Port2Add;
            }
        }
    }

    /// <summary>
    /// 
    /// </summary>
    public class AddSerialPortViewModel : FormBaseViewModel
    {
        private ArrayList ports = null;
        /// <summary>
        /// 
        /// </summary>
        public AddSerialPortViewModel()
        {
            HelpId = "wes_add_serial_port.html";

            // The apply button is collapsed so it takes no layout space, and the result starts
            // false, so a dialog closed without accepting reports no choice.
            ApplyButtonVisibility = Visibility.Collapsed;
            DialogResult2 = false;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public ArrayList Ports
        {
            get 
            { 
                return ports; 
            }
            set
            {
                ports = value;
                Notify("Ports");
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool DialogResult2
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string Port2Add
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public int SelectedPort
        {
            get;
            set;
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        protected override bool  AcceptChanges()
        {
            int port = SelectedPort;
            // A negative index means nothing is selected: Port2Add stays null and DialogResult2
            // stays false. A non-negative index must lie within Ports; for example, index 1 of a
            // three-entry list takes the second entry. An unset SelectedPort is 0, so the first
            // entry is taken. The base accept logic runs in both cases.
            if (port >= 0)
            {
                Port2Add = (string)Ports[port];
                DialogResult2 = true;
            }
            return base.AcceptChanges();
        }


    }
}
