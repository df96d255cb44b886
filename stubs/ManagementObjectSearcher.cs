// Stand-in for WMI: System.Management.ManagementObjectSearcher, compiled into NASManager.exe where the
// OS is not Windows. It answers the one query that NasHandler.KillService makes,
// SELECT ProcessId FROM Win32_Service WHERE Name='...', from the ServiceController stand-in.
using System.ServiceProcess;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Runs a WQL query for the process id of a service.
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex ProcessIdQuery = new Regex(@"^SELECT ProcessId FROM Win32_Service WHERE Name='((?:[^'\\]|\\.)*)'$");

        readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        /// <summary>
        /// One object whose ProcessId is the service's process id, 0 when it has none.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match match = ProcessIdQuery.Match(queryString);
            if (!match.Success)
                throw new NotSupportedException("This stand-in answers only the ProcessId query of a Win32_Service.");

            // The query escapes backslashes and single quotes with a backslash.
            string serviceName = Regex.Replace(match.Groups[1].Value, @"\\(.)", "$1");
            return new ManagementObjectCollection { new ManagementObject(ServiceController.ProcessIdOf(serviceName)) };
        }

        /// <summary>
        /// Releases nothing: the stand-in holds no handles.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
