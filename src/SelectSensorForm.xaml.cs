/*
 * Hosts the sensor selection view. The constructor creates a SelectSensorFormViewModel for the
 * given port and sensor list, shows it in the bottom line, and wires the list and button events
 * straight to its handlers.
 */
using System.Windows;
using System.Windows.Controls;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.SensorIoManagement;
using System.Collections.Generic;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    /// <summary>
    /// Interaction logic for SelectSensorForm.xaml
    /// </summary>
    public partial class SelectSensorForm : FormBase2
    {
        public SelectSensorForm(IPortProxy ipp, List<SensorProxy> los)
        {
            InitializeComponent();
            ViewModel = new SelectSensorFormViewModel(ipp, los);
            formBottomLine.Content = ViewModel;

            // Each subscription casts ViewModel back to SelectSensorFormViewModel, so ViewModel
            // must be assigned first. Every handler is then bound to that one instance.
            this.AvailableSensorList.SelectionChanged += new SelectionChangedEventHandler(((SelectSensorFormViewModel)ViewModel).AvSensorList_SelectionChanged);
            this.configureSensor.Click += new RoutedEventHandler(((SelectSensorFormViewModel)ViewModel).configure_Click);
            this.SelectedSensors.SelectionChanged += new SelectionChangedEventHandler(((SelectSensorFormViewModel)ViewModel).SelectedSensors_SelectionChanged);
            this.buttonAdd.Click += new RoutedEventHandler(((SelectSensorFormViewModel)ViewModel).addToPort_Click);
            this.buttonRemove.Click += new RoutedEventHandler(((SelectSensorFormViewModel)ViewModel).removeFromPort_Click);
        }
    }
}
