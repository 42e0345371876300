// Stand-in for the host service's own services (Common.Host), which are outside this project: starting a program
// as the signed-in user (under Mono through the runtime), the system's power and session events, the service's
// status and the application notifications. Each event source has a Raise method for the example host to call.
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Common.Host
{
    public interface IProcessExtensions
    {
        bool StartProcessAsCurrentUser(string appPath, string cmdLine, string workDir, bool visible);
    }

    /// <summary>
    /// Starts the program as this process's user. Under Mono a managed program runs in the runtime, and Mono names
    /// a process after its executable file: the program is started through a copy of the runtime named after it,
    /// so that its process is found by the program's name, as on Windows.
    /// </summary>
    public class ProcessExtensions : IProcessExtensions
    {
        public bool StartProcessAsCurrentUser(string appPath, string cmdLine, string workDir, bool visible)
        {
            if (!File.Exists(appPath))
                return false;

            var info = new ProcessStartInfo
            {
                FileName = appPath,
                Arguments = cmdLine ?? "",
                WorkingDirectory = workDir ?? Path.GetDirectoryName(appPath),
                UseShellExecute = false,
                CreateNoWindow = !visible
            };
            if (Type.GetType("Mono.Runtime") != null)
            {
                info.FileName = NamedRuntime(Path.GetFileNameWithoutExtension(appPath));
                info.Arguments = $"\"{appPath}\" {cmdLine}";
            }
            return Process.Start(info) != null;
        }

        private static string NamedRuntime(string name)
        {
            string runtime = Process.GetCurrentProcess().MainModule.FileName;
            string copy = Path.Combine(Path.GetTempPath(), "named-runtimes", name);
            if (!File.Exists(copy) || new FileInfo(copy).Length != new FileInfo(runtime).Length)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(runtime, copy, true);
            }
            return copy;
        }
    }

    public interface ISystemEvents
    {
        event Action<PowerModes> OnPowerStatusChangedEvent;
        event Action<SessionSwitchReason> OnSessionChangedEvent;
    }

    public class SystemEvents : ISystemEvents
    {
        public event Action<PowerModes> OnPowerStatusChangedEvent;
#pragma warning disable CS0067 // no session switch is raised here
        public event Action<SessionSwitchReason> OnSessionChangedEvent;
#pragma warning restore CS0067

        public void RaisePowerStatusChanged(PowerModes mode) => OnPowerStatusChangedEvent?.Invoke(mode);
    }

    public enum ServiceStatus
    {
        Running,
        Paused
    }

    public interface IServiceStatus
    {
        event Action<ServiceStatus> OnServiceStatusChangedEvent;
    }

    public class ServiceStatusEvents : IServiceStatus
    {
        public event Action<ServiceStatus> OnServiceStatusChangedEvent;

        public void RaiseServiceStatusChanged(ServiceStatus status) => OnServiceStatusChangedEvent?.Invoke(status);
    }

    public interface IApplicationNotication
    {
        event Action<string> OnNotifyEvent;
    }

    public class ApplicationNotication : IApplicationNotication
    {
        public event Action<string> OnNotifyEvent;

        public void RaiseNotify(string msg) => OnNotifyEvent?.Invoke(msg);
    }
}
