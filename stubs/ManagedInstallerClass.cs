// Stand-in for the installer: System.Configuration.Install.ManagedInstallerClass, compiled into
// NASManager.exe where the OS is not Windows. It registers each ServiceInstaller's service as the SCM
// does, as a key under HKLM\SYSTEM\CurrentControlSet\Services (Mono's registry), or removes that key.
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

namespace System.Configuration.Install
{
    /// <summary>
    /// Runs the RunInstaller(true) installers of an assembly.
    /// </summary>
    public static class ManagedInstallerClass
    {
        /// <summary>
        /// args[0] is /i to install or /u to uninstall, args[1] the path of the assembly.
        /// </summary>
        public static void InstallHelper(string[] args)
        {
            bool install = args[0].Equals("/i", StringComparison.OrdinalIgnoreCase);
            Assembly assembly = Assembly.LoadFrom(args[1]);

            foreach (Type type in assembly.GetTypes())
            {
                var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (runInstaller == null || !runInstaller.RunInstaller || !typeof(Installer).IsAssignableFrom(type))
                    continue;

                var installer = (Installer)Activator.CreateInstance(type);
                ServiceProcessInstaller processInstaller = installer.Installers.OfType<ServiceProcessInstaller>().First();

                foreach (ServiceInstaller serviceInstaller in installer.Installers.OfType<ServiceInstaller>())
                {
                    string keyName = ServiceController.ServicesKey + "\\" + serviceInstaller.ServiceName;
                    if (install)
                    {
                        using (RegistryKey service = Registry.LocalMachine.CreateSubKey(keyName))
                        {
                            service.SetValue("ImagePath", args[1]);
                            service.SetValue("DisplayName", serviceInstaller.DisplayName);
                            service.SetValue("Description", serviceInstaller.Description);
                            service.SetValue("Start", (int)serviceInstaller.StartType);
                            service.SetValue("ObjectName", processInstaller.Account == ServiceAccount.LocalSystem
                                ? "LocalSystem" : processInstaller.Username);
                        }
                        Console.WriteLine("Service {0} has been installed.", serviceInstaller.ServiceName);
                    }
                    else
                    {
                        Registry.LocalMachine.DeleteSubKeyTree(keyName);
                        Console.WriteLine("Service {0} has been removed.", serviceInstaller.ServiceName);
                    }
                }
            }
        }
    }
}
