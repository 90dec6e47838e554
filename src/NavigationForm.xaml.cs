/*
 * Code-behind for a navigation form that shows its view model in the bottom line, forwards setup
 * clicks by button Uid, and starts the system on-screen keyboard, closing it with the form.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.ScreenManagement.WindowManager.FormBase;
using Lornevia.FormsAndControls.CommonWpfControls;

namespace Lornevia.SensorIoManagement.SensorMMI
{
    public partial class NavigationForm : FormBase2
    {
        /// <summary>
        /// Null until the keyboard button is clicked; each click replaces it with the newest
        /// process.
        /// </summary>
        private Process oskProcess;

        public NavigationForm()
        {
            InitializeComponent();

            ViewModel = new NavigationFormViewModel();

            formBottomLine.Content = ViewModel;
        }

        private void tabControl1_Loaded(object sender, RoutedEventArgs e)
        {
            TabControlHelper.AdjustToLargestTab(tabControl1);
        }

        /// <summary>
        /// One handler serves every setup button; the button's Uid tells the view model which was
        /// clicked.
        /// </summary>
        private void setup_Click(object sender, RoutedEventArgs e)
        {
            ((NavigationFormViewModel)ViewModel).SetupClicked(((Button) sender).Uid);
        }

        private void OSK_Click(object sender, RoutedEventArgs e)
        {
            oskProcess = ProcessUtilities.RunApplication(Environment.SystemDirectory + "\\osk.exe", "", ProcessWindowStyle.Normal, false);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Closing is only requested of a running process, but the handle is released either
            // way.
            if (oskProcess != null && !oskProcess.HasExited)
            {
                oskProcess.CloseMainWindow();
            }
            if (oskProcess != null)
            {
                oskProcess.Dispose();
            }

            base.OnClosed(e);
        }
    }
}
