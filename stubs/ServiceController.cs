// Stand-in for the Windows Service Control Manager (SCM): System.ServiceProcess.ServiceController,
// compiled into NASManager.exe where the OS is not Windows, with the members that NasHandler calls.
// Its services database is the registry key HKLM\SYSTEM\CurrentControlSet\Services (Mono's registry),
// and a started service is the process that its ImagePath value names.
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    /// <summary>
    /// Controls one service of the Services key. Every controller of a service name in this process
    /// sees the same state, as the SCM keeps one state a service.
    /// </summary>
    public class ServiceController
    {
        internal const string ServicesKey = "SYSTEM\\CurrentControlSet\\Services";
        const int SIGTERM = 15;

        static readonly Dictionary<string, Process> processes = new Dictionary<string, Process>(StringComparer.OrdinalIgnoreCase);
        static readonly HashSet<string> stopsSent = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        ServiceController(string serviceName)
        {
            ServiceName = serviceName;
            Refresh();
        }

        public string ServiceName { get; private set; }

        /// <summary>
        /// The status as the last Refresh found it.
        /// </summary>
        public ServiceControllerStatus Status { get; private set; }

        /// <summary>
        /// One controller for each subkey of the Services key.
        /// </summary>
        public static ServiceController[] GetServices()
        {
            using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (services == null)
                    return new ServiceController[0];
                return Array.ConvertAll(services.GetSubKeyNames(), name => new ServiceController(name));
            }
        }

        /// <summary>
        /// Running while the service's process runs, StopPending after Stop until it exits, and
        /// Stopped when there is no process or it has exited.
        /// </summary>
        public void Refresh()
        {
            lock (processes)
            {
                if (RunningProcess(ServiceName) == null)
                    Status = ServiceControllerStatus.Stopped;
                else if (stopsSent.Contains(ServiceName))
                    Status = ServiceControllerStatus.StopPending;
                else
                    Status = ServiceControllerStatus.Running;
            }
        }

        /// <summary>
        /// Starts the program of the ImagePath value: its first word is the program, the rest its
        /// arguments.
        /// </summary>
        public void Start()
        {
            lock (processes)
            {
                if (RunningProcess(ServiceName) != null)
                    throw new InvalidOperationException(string.Format("Service {0} is not stopped.", ServiceName));

                string imagePath;
                using (RegistryKey service = Registry.LocalMachine.OpenSubKey(ServicesKey + "\\" + ServiceName))
                    imagePath = service.GetValue("ImagePath").ToString().Trim();

                string[] words = imagePath.Split(new[] { ' ' }, 2);
                var startInfo = new ProcessStartInfo(words[0], words.Length > 1 ? words[1] : "") { UseShellExecute = false };
                processes[ServiceName] = Process.Start(startInfo);
                stopsSent.Remove(ServiceName);
            }
        }

        /// <summary>
        /// Sends the stop request to the service's process as SIGTERM.
        /// </summary>
        public void Stop()
        {
            lock (processes)
            {
                Process process = RunningProcess(ServiceName);
                if (process == null)
                    throw new InvalidOperationException(string.Format("Service {0} is not running.", ServiceName));

                kill(process.Id, SIGTERM);
                stopsSent.Add(ServiceName);
            }
        }

        /// <summary>
        /// The id of the service's running process, 0 when it has none.
        /// </summary>
        internal static uint ProcessIdOf(string serviceName)
        {
            lock (processes)
            {
                Process process = RunningProcess(serviceName);
                return process == null ? 0 : (uint)process.Id;
            }
        }

        /// <summary>
        /// The service's process while it runs, else null. Callers hold the lock on processes.
        /// </summary>
        static Process RunningProcess(string serviceName)
        {
            Process process;
            if (!processes.TryGetValue(serviceName, out process) || process.HasExited)
                return null;
            return process;
        }

        [DllImport("libc", SetLastError = true)]
        static extern int kill(int pid, int signal);
    }
}
