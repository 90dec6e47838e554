// Stand-in for the Depth output's configure form, which another program provides (Bin/SounderOutputMgr.dll): it
// shows the output and the bottom line, and after OK names the output that it put on the port.
namespace Lornevia.DataOutputManagement.Output
{
    using System.Windows;
    using System.Windows.Controls;
    using Lornevia.ScreenManagement.WindowManager.FormBase;

    public class SerialOutputForm3 : FormBase2
    {
        public SerialOutputForm3()
        {
            ViewModel = new SerialOutputViewModel { Title = "Depth output" };
            StackPanel panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = "Depth", Margin = new Thickness(8) });
            panel.Children.Add(new ContentControl { Content = ViewModel });
            Content = panel;
        }
    }

    public class SerialOutputViewModel : FormBaseViewModel, IIOForm
    {
        /// <summary>
        /// The outputs put on the port: "Depth;".
        /// </summary>
        public string GetPort(string port)
        {
            return "Depth;";
        }
    }
}
