// The example host: does the host's part for SensorMMI and no more. It fills the stand-in parameter server from
// parameters.txt, joins the port manager to it, puts the server, the port manager and the sensor I/O control into the
// services, sets a Reflector going on them and opens the form named on the command line through Initialize and Show.
// The server answers its subscribers on the form's thread, after the call that subscribed. Windows only (WPF).
namespace Lornevia.SensorIoManagement.SensorMMI.Example
{
    using System;
    using System.ComponentModel.Design;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using Lornevia.CommonAndInterfaces.Interop.Parameter2;
    using Lornevia.CommonAndInterfaces.Interop.SensorManagement;
    using Lornevia.ScreenManagement.WindowManager.FormBase;

    public static class Program
    {
        /// <summary>
        /// args: the form's class name (PortManagementForm when none), then its parameters; "true" and "false" are
        /// passed as bool. A form without a parameterless constructor is built from them too.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            ParameterServer server = new ParameterServer();
            Load(server, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "parameters.txt"));
            ServiceContainer services = new ServiceContainer();
            services.AddService(typeof(IParameterServerDN), server);
            HWPortManager portManager = new HWPortManager();
            portManager.Join(server, "Local");
            services.AddService(typeof(IHWPortManager), portManager);
            services.AddService(typeof(ISensorIOControl), new SensorIOControl());
            server.Services = services;

            Reflector reflector = new Reflector();
            reflector.AcquireServices(services);
            reflector.SetParameter("InputPort", "Serial Port 1");
            reflector.SetParameter("OutputPort", "Serial Port 2");

            bool flag;
            object[] parameters = args.Skip(1).Select(a => bool.TryParse(a, out flag) ? (object)flag : a).ToArray();
            string name = args.Length > 0 ? args[0] : "PortManagementForm";
            Type type = typeof(Reflector).Assembly.GetType(typeof(Reflector).Namespace + "." + name, true);
            new Application();
            server.Context = new DispatcherSynchronizationContext();
            IForm2 form = (IForm2)(type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : Activator.CreateInstance(type, parameters));
            form.Initialize(services, null, parameters);
            form.Show(true);

            reflector.Stop();
            reflector.ReleaseServices();
        }

        /// <summary>
        /// Lines "path = value" and "path [attribute] = value", under the prefix Local; '#' starts a comment.
        /// </summary>
        private static void Load(ParameterServer server, string file)
        {
            int errorCode = 0;
            foreach (string line in File.ReadAllLines(file))
            {
                int split = line.IndexOf('=');
                if (line.StartsWith("#") || split < 0)
                {
                    continue;
                }
                string path = "Local/" + line.Substring(0, split).Trim();
                object value = Parse(line.Substring(split + 1).Trim());
                int attribute = path.IndexOf('[');
                if (attribute < 0)
                {
                    server.SetParameterNC_r(path, value, ref errorCode);
                }
                else
                {
                    server.SetAttribute(path.Substring(0, attribute).Trim(), path.Substring(attribute + 1).TrimEnd(']'), value);
                }
            }
        }

        /// <summary>
        /// A whole number is an int, a number with a point a double, anything else text.
        /// </summary>
        private static object Parse(string text)
        {
            int whole;
            double number;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
            {
                return whole;
            }
            if (text.Contains(".") && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return number;
            }
            return text;
        }
    }
}
