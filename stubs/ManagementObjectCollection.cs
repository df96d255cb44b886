// Stand-in for WMI: System.Management.ManagementObjectCollection, compiled into NASManager.exe where
// the OS is not Windows. It holds the objects that ManagementObjectSearcher's query found.
using System.Collections.Generic;

namespace System.Management
{
    /// <summary>
    /// The result of a query, disposed when it has been read.
    /// </summary>
    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        /// <summary>
        /// Releases nothing: the stand-in holds no handles.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
