using Lornevia.ScreenManagement.WindowManager.FormBase;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for SerialPortSetupForm.xaml
    /// </summary>
    public partial class SerialPortSetupForm : FormBase2 
    {
        /// <summary>
        /// The view model is also set as the bottom line content; the form's controls bind to it.
        /// </summary>
        public SerialPortSetupForm()
        {
            InitializeComponent();

            ViewModel = new SerialPortSetupFormViewModel();

            formBottomLine.Content = ViewModel;
        }
    }
}
