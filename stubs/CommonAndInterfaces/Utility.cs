// Stand-ins for the host's utilities and service interfaces (Utility, Utility.Logging, ManagedInterfaces) and for
// the sensor I/O control's simulated-input call (Lornevia.SensorIoManagement).
namespace Lornevia.CommonAndInterfaces.Utility
{
    using System;
    using System.Diagnostics;

    public static class ServiceLocator
    {
        /// <summary>
        /// The service of type T that the given object is or provides; null when there is none.
        /// </summary>
        public static T LocateService<T>(object provider) where T : class
        {
            T service = provider as T;
            IServiceProvider services = provider as IServiceProvider;
            if (service == null && services != null)
            {
                service = services.GetService(typeof(T)) as T;
            }
            return service;
        }
    }

    public static class ApplicationProperties
    {
        /// <summary>
        /// The folder the program runs from.
        /// </summary>
        public static string ApplicationRootPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/'); }
        }
    }

    public static class ProcessUtilities
    {
        /// <summary>
        /// Starts the program and returns its process; with waitForExit, returns once it has ended.
        /// </summary>
        public static Process RunApplication(string path, string arguments, ProcessWindowStyle windowStyle, bool waitForExit)
        {
            Process process = Process.Start(new ProcessStartInfo(path, arguments) { WindowStyle = windowStyle, UseShellExecute = true });
            if (waitForExit && process != null)
            {
                process.WaitForExit();
            }
            return process;
        }
    }
}

namespace Lornevia.CommonAndInterfaces.Utility.Logging
{
    using System.Diagnostics;

    /// <summary>
    /// The host's log, written to the trace listeners here.
    /// </summary>
    public static class MsgLog
    {
        public static void LogDebugMessage(string message)
        {
            Trace.WriteLine("Debug: " + message);
        }

        public static void LogMaintenanceMessage(string message)
        {
            Trace.WriteLine("Maintenance: " + message);
        }
    }
}

namespace Lornevia.CommonAndInterfaces.ManagedInterfaces
{
    /// <summary>
    /// Translated texts by section and key.
    /// </summary>
    public interface ILanguageManager
    {
        string GetString(string section, string key);
    }

    /// <summary>
    /// The installed product's options.
    /// </summary>
    public interface IOptionsManager
    {
        string ProductGroupId { get; }
    }
}

namespace Lornevia.SensorIoManagement
{
    using Lornevia.CommonAndInterfaces.Utility.Logging;

    /// <summary>
    /// The sensor I/O control's call that feeds a sensor a simulated input.
    /// </summary>
    public interface ISensorIOControl
    {
        void SimulatedInput(string sensor, object data, out bool success);
    }

    /// <summary>
    /// Plain stand-in for the sensor I/O control, which drives the real sensors: it logs the request and reports it
    /// taken.
    /// </summary>
    public class SensorIOControl : ISensorIOControl
    {
        public void SimulatedInput(string sensor, object data, out bool success)
        {
            MsgLog.LogMaintenanceMessage("Simulated input requested for sensor " + sensor);
            success = true;
        }
    }
}
