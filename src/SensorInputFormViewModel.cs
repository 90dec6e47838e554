using System.Windows.Controls;
using Lornevia.SensorIoManagement;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    public partial class SensorInputFormViewModel : FormBaseViewModel
    {
        public SensorInputFormViewModel()
        {

        }

        public void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // Compares against the literal caption "Test", so changing the button text disables
            // the test.
            if (b.Content.ToString() == "Test")
            {
                bool success;
                // Sends a test input named by the form title. The success result is not checked,
                // and sensorProxy must already be set.
                sensorProxy.SimulatedInput(Title, null, out success);
            }
        }
    }
}
