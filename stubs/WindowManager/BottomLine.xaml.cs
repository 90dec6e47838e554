// Stand-in for the host's form bottom line: its buttons act on the form that holds it.
namespace Lornevia.ScreenManagement.WindowManager.FormBase
{
    using System.Windows;
    using System.Windows.Controls;

    public partial class BottomLine : UserControl
    {
        public BottomLine()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK accepts and closes, Apply accepts, Cancel closes; Help names the form's help page. The button takes the
        /// focus first, so that a box's typed text reaches its view model.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            ((Button)sender).Focus();
            HostForm form = Window.GetWindow(this) as HostForm;
            if (form == null)
            {
                return;
            }
            switch ((string)((Button)sender).Tag)
            {
                case "Help":
                    MessageBox.Show(form.HelpPage, "Help");
                    break;
                case "OK":
                    if (form.Accept())
                    {
                        form.Finish(true);
                    }
                    break;
                case "Apply":
                    form.Accept();
                    break;
                default:
                    form.Finish(false);
                    break;
            }
        }
    }
}
