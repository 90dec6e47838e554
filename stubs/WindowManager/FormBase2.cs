// Stand-in for the host's forms (WindowManager): FormBase2 shows a view model, FormBase is the older form that is
// its own binding source. Both are started by the host's Initialize and Show, and both end in a bottom line of
// Help, OK, Apply and Cancel.
namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;

    /// <summary>
    /// A form that the host starts.
    /// </summary>
    public interface IForm2
    {
        void Initialize(IServiceProvider serviceProvider, object storage, params object[] parameters);

        bool? Show(bool modal);
    }

    /// <summary>
    /// A form that configures outputs and names the ones it put on a port: "a;b;".
    /// </summary>
    public interface IIOForm
    {
        string GetPort(string port);
    }

    /// <summary>
    /// What both forms share: the host's Show, and what the bottom line's buttons act on.
    /// </summary>
    public abstract class HostForm : Window
    {
        private bool modal;

        internal abstract string HelpPage { get; }

        /// <summary>
        /// Modal: returns the dialog result once the form has closed.
        /// </summary>
        public bool? Show(bool modal)
        {
            this.modal = modal;
            if (modal)
            {
                return ShowDialog();
            }
            Show();
            return null;
        }

        internal abstract bool Accept();

        /// <summary>
        /// Once shown, the form keeps its size.
        /// </summary>
        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            SizeToContent = SizeToContent.Manual;
        }

        internal void Finish(bool result)
        {
            if (modal)
            {
                DialogResult = result;
            }
            else
            {
                Close();
            }
        }
    }

    public class FormBase2 : HostForm, IForm2
    {
        private FormBaseViewModel viewModel;

        public FormBase2()
        {
            // A view model set as a ContentControl's content shows as the bottom line.
            Resources.Add(new DataTemplateKey(typeof(FormBaseViewModel)), new DataTemplate(typeof(FormBaseViewModel)) { VisualTree = new FrameworkElementFactory(typeof(BottomLine)) });
            SetBinding(TitleProperty, "Title");
        }

        /// <summary>
        /// The view model is also the form's DataContext.
        /// </summary>
        public FormBaseViewModel ViewModel
        {
            get { return viewModel; }
            set { viewModel = value; DataContext = value; }
        }

        internal override string HelpPage
        {
            get { return viewModel.HelpId; }
        }

        public void Initialize(IServiceProvider serviceProvider, object storage, params object[] parameters)
        {
            viewModel.Initialize(serviceProvider, storage, parameters);
            SizeToContent = viewModel.SizeToContent;
            if (viewModel.FormWidth > 0)
            {
                Width = viewModel.FormWidth;
            }
        }

        /// <summary>
        /// Shows the form over its owner and returns once it has closed; the flag is not used here.
        /// </summary>
        public bool? Show(Window owner, bool flag)
        {
            Owner = owner;
            return Show(true);
        }

        internal override bool Accept()
        {
            if (!viewModel.AcceptChanges())
            {
                return false;
            }
            viewModel.ApplyIsEnabled = false;
            return true;
        }

        protected override void OnClosed(EventArgs e)
        {
            if (viewModel != null)
            {
                viewModel.ReleaseServices();
            }
            base.OnClosed(e);
        }
    }

    public class FormBase : HostForm, IForm2, INotifyPropertyChanged
    {
        protected string helpID;
        protected IParameterServerDN parameterServer;

        public FormBase()
        {
            // The bottom line stands under the form's content.
            FrameworkElementFactory root = new FrameworkElementFactory(typeof(DockPanel));
            root.SetValue(Panel.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            FrameworkElementFactory bottomLine = new FrameworkElementFactory(typeof(BottomLine));
            bottomLine.SetValue(DockPanel.DockProperty, Dock.Bottom);
            root.AppendChild(bottomLine);
            root.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            Template = new ControlTemplate(typeof(FormBase)) { VisualTree = root };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal override string HelpPage
        {
            get { return helpID; }
        }

        public void Initialize(IServiceProvider serviceProvider, object storage, params object[] parameters)
        {
            AcquireServices(serviceProvider, parameters);
        }

        internal override bool Accept()
        {
            return AcceptChanges();
        }

        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        protected virtual void AcquireServices(IServiceProvider serviceProvider, object[] parameters)
        {
        }

        protected virtual bool AcceptChanges()
        {
            return true;
        }

        protected virtual void ReleaseServices()
        {
        }

        protected override void OnClosed(EventArgs e)
        {
            ReleaseServices();
            base.OnClosed(e);
        }
    }
}
