/*
 * Handles the sensor input form's buttons. The sensor I/O control is located when services are
 * acquired, and Button_Click either sends a simulated input through it or writes a parameter on
 * the server.
 */
using System.Windows.Controls;
using Lornevia.SensorIoManagement;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    public partial class SensorInputFormViewModel : FormBaseViewModel
    {
        /// <summary>
        /// The sensor I/O control, taken from the services.
        /// </summary>
        private ISensorIOControl sensorProxy;

        /// <summary>
        /// sensorProxy is looked up here, before the base class acquires its services, and the Test
        /// branch of Button_Click relies on it being set.
        /// </summary>
        protected override void AcquireServices(System.IServiceProvider serviceProvider, object[] parameters)
        {
            sensorProxy = ServiceLocator.LocateService<ISensorIOControl>(serviceProvider);
            base.AcquireServices(serviceProvider, parameters);
        }

        public void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Button b = (Button)sender;
            // Buttons are told apart by caption. Only content whose text is "Test" simulates
            // input; any other button writes -1 to the ActivateProfile parameter under the server
            // prefix.
            if (b.Content.ToString() == "Test")
            {
                bool success;
                // Sends a test input named by the form title. The success result is not checked.
                sensorProxy.SimulatedInput(Title, null, out success);
            }
            else
            {
                int errorCode = 0;
                ParameterServer.SetParameterNC_r(ServerApplicationPrefix + "/OwnShip/EnvironmentData/ActivateProfile", -1, ref errorCode);
            }
        }
    }
}
