// Stand-in for WMI: System.Management.ManagementObject, compiled into NASManager.exe where the OS is
// not Windows. It holds the one property that ManagementObjectSearcher's query selects.
namespace System.Management
{
    /// <summary>
    /// A Win32_Service object with its ProcessId.
    /// </summary>
    public class ManagementObject
    {
        readonly uint processId;

        internal ManagementObject(uint processId)
        {
            this.processId = processId;
        }

        public object this[string propertyName]
        {
            get
            {
                if (propertyName != "ProcessId")
                    throw new ArgumentException("Only ProcessId is selected.", "propertyName");
                return processId;
            }
        }
    }
}
