/*
 * Hosts the sensor input view, showing a new SensorInputFormViewModel in its bottom line. Button
 * clicks are forwarded to that view model's Button_Click.
 */
using System.Windows;
using System.Windows.Controls;
using Lornevia.ScreenManagement.WindowManager.FormBase;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for SensorInputForm.xaml
    /// </summary>
    public partial class SensorInputForm : FormBase2
    {
        public SensorInputForm()
        {
            InitializeComponent();
            ViewModel = new SensorInputFormViewModel();
            formBottomLine.Content = ViewModel;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((SensorInputFormViewModel)ViewModel).Button_Click(sender, e);
        }
    }
}
