namespace Lornevia.SensorIoManagement.SensorMMI
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Lornevia.ScreenManagement.WindowManager.FormBase;

    /// <summary>
    /// Interaction logic for SelectOutputForm.xaml
    /// </summary>
    public partial class SelectOutputForm : FormBase2
    {
        /// <summary>
        /// Initializes a new instance of the SelectOutputForm class.
        /// </summary>
        /// <param name="ipp">port where outputs listed are attached</param>
        /// <param name="los">list of output for the port suppplied</param>
        public SelectOutputForm(IPortProxy ipp, List<OutputProxy> los)
        {
            // InitializeComponent must run first; the handlers below attach to its named controls.
            this.InitializeComponent();

            // The view model gets the port and that port's outputs. It must exist before the
            // handlers below are attached.
            this.ViewModel = new SelectOutputFormViewModel(ipp, los);
            // The bottom line displays the same view model.
            this.formBottomLine.Content = this.ViewModel;

            // avaliable ports
            this.AvailableOutputList.SelectionChanged += ((SelectOutputFormViewModel)this.ViewModel).AvOutputList_SelectionChanged;

            // configure ports
            this.configureOutput.Click += ((SelectOutputFormViewModel)this.ViewModel).configure_Click;

            // remove, add from-to ports
            this.SelectedOutputs.SelectionChanged += ((SelectOutputFormViewModel)this.ViewModel).SelectedOutputs_SelectionChanged;
            // The move buttons are handled by the same view model that receives both lists'
            // selection changes.
            this.buttonAdd.Click += ((SelectOutputFormViewModel)this.ViewModel).addToPort_Click;
            this.buttonRemove.Click += ((SelectOutputFormViewModel)this.ViewModel).removeFromPort_Click;
        }
    }
}
