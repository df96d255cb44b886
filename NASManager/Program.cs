/*
 * A first argument of /i or /u installs or uninstalls this executable through InstallHelper; the
 * match trims spaces and ignores case. With no arguments, the process runs NasManagerService as a
 * Windows service. Any other first argument does nothing.
 */
using System;
using System.Configuration.Install;
using System.Reflection;
using System.ServiceProcess;

namespace NASManager
{
    internal static class Program
    {
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0].Trim().Equals("/i", StringComparison.CurrentCultureIgnoreCase))
                {
                    string[] mArgs = {"/i", Assembly.GetExecutingAssembly().Location};
                    ManagedInstallerClass.InstallHelper(mArgs);
                }
                else if (args[0].Trim().Equals("/u", StringComparison.CurrentCultureIgnoreCase))
                {
                    string[] mArgs = {"/u", Assembly.GetExecutingAssembly().Location};
                    ManagedInstallerClass.InstallHelper(mArgs);
                }
            }
            else
                RunService();
        }

        static void RunService()
        {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[] 
                    { 
                        new NasManagerService() 
                    };
                // Run blocks until the service control manager stops the service.
                ServiceBase.Run(ServicesToRun);
        }
    }
}
