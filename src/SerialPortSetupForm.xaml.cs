using Lornevia.ScreenManagement.WindowManager.FormBase;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for SerialPortSetupForm.xaml
    /// </summary>
    public partial class SerialPortSetupForm : FormBase2 
    {
        /// <summary>
        /// The view model is also set as the bottom line content, so its template supplies the
        /// form's controls.
        /// </summary>
        public SerialPortSetupForm()
        {
            InitializeComponent();

            ViewModel = new SerialPortSetupFormViewModel();

            formBottomLine.Content = ViewModel;
        }
    }
}
