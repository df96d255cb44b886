using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Management;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;
using NASManager.Properties;
using NasMgrLib;

namespace NASManager
{
    /// <summary>
    /// Implementation of a NasHandler object.
    /// The NasHandler is a wrapper for both the tasks and the ServiceController,
    /// making sure that no tasks are performed by the NAS instance, while 
    /// the tasks run new nas instances, and settings up the windows service setup
    /// for those instances.
    /// </summary>
    internal class NasHandler
    {
        private ServiceController nasServiceController;
        private List<Task> taskList;
        private volatile bool shouldStop;

        /// <summary>
        /// Constructor will create a new instance of the NasHandler class based
        /// on the name of a running windows service.
        /// </summary>
        /// <param name="nasName"></param>
        public NasHandler(string nasName)
        {
            // The service is matched by ServiceName with a case-sensitive, ordinal comparison.
            foreach (var service in ServiceController.GetServices())
                if (service.ServiceName.Equals(nasName))
                {
                    nasServiceController = service;
                    break;
                }

            if (nasServiceController == null)
                throw new ArgumentException(
                    "The value of the parameter nasName is invalid. No such service is installed on this system.");

            taskList = new List<Task>();
        }

        /// <summary>
        /// Read-Only property returning the NAS Server Instance
        /// </summary>
        public string NasName
        {
            get { return nasServiceController.ServiceName; }
        }

        /// <summary>
        /// Method to add a task row to the task collection
        /// </summary>
        /// <param name="detailRow"></param>
        public void AddTask(DataRow detailRow)
        {
            taskList.Add(new Task(detailRow));
        }

        /// <summary>
        /// Main method, performing and controlling the current tasks.
        /// </summary>
        public void Start()
        {
            try
            {
                // The task list is cycled until Stop is called. With an empty list this loop spins
                // without sleeping.
                while (!shouldStop)
                foreach (var task in taskList)
                {
                    if (shouldStop)
                        return;                    
                            
                    // While not running, and time is not reached proceed
                    if (IsStopping)
                    {
                        // The registry values have to be written before StartService, because the
                        // helper service reads them when it starts.
                        int runTimeSeconds = SetupService(task);
                        // For example, RunTime 300 gives a stop time five minutes after setup. A
                        // RunTime of zero or less starts the service and stops it again at once.
                        var stopTime = DateTime.Now.Add(new TimeSpan(0, 0, runTimeSeconds));
                        bool timeReached = DateTime.Now.CompareTo(stopTime) >= 0;

                        StartService();

                        while (!shouldStop && !timeReached)
                        {
                            Thread.Sleep(1000);
                            timeReached = DateTime.Now.CompareTo(stopTime) >= 0;
                        }

                        StopService();
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.Error(ExceptionHandler.ExtractExceptionMessage(ex));
            }
            finally
            {
                // The helper service is always asked to stop on the way out, even after an
                // exception, so it is not left running with the last task's settings.
                StopService();
            }
        }

        /// <summary>
        /// Method to stop a service
        /// </summary>
        /// <remarks>The method will first invoke the Refresh 
        /// method of the ServiceController 
        /// to get the latest information about the service. 
        /// Then, it will invoke the Stop method 
        /// on the Service Controller once the connection 
        /// with the service has been established.
        /// We always need to call Refresh after calling Stop,
        /// to get the proper status of the service.
        /// When running such an action in Dynamics NAV,
        /// don't perform a Commit() just before and just after running 
        /// such an action, this will start an explicit transaction preventing
        /// the COM call to succeed.
        /// </remarks>
        private void StopService()
        {
            nasServiceController.Refresh();

            // Stop is sent only if the service is not already stopping or stopped. Sending Stop
            // then would throw InvalidOperationException.
            if (!IsStopping)
            {
                nasServiceController.Stop();
            }

            nasServiceController.Refresh();
        }

        /// <summary>
        /// Method to start a service.
        /// </summary>
        /// <remarks>The method will first 
        /// invoke the Refresh method of the ServiceController 
        /// to get the latest information about the service. 
        /// Then, it will invoke the Start method on the Service
        /// Controller once the connection with the service has been
        /// established.
        /// We always need to call Refresh after calling Start,
        /// to get the proper status of the service.
        /// When running such an action in Dynamics NAV,
        /// don't perform a Commit() just before and just after running 
        /// such an action, this will start an explicit transaction preventing
        /// the COM call to succeed.
        /// </remarks>
        private void StartService()
        {
            nasServiceController.Refresh();
            // KillServiceWaitTime is in minutes. The loop waits that long for the previous stop to
            // finish, and kills the process if it has not.
            DateTime waitTill = DateTime.Now.AddMinutes(DataManager.Instance.KillServiceWaitTime);

            while (!IsStopped && DateTime.Now.CompareTo(waitTill) < 0)
                Thread.Sleep(1000);

            if (!IsStopped)
                KillService();

            // Start does not wait for the Running state. The following Refresh only updates the
            // cached status.
            nasServiceController.Start();
            nasServiceController.Refresh();
        }

        /// <summary>
        /// Method to kill a service if the stop timeout has been reached and service
        /// is still not stopped.
        /// </summary>
        /// <remarks>This method uses a ManagementObjectSearcher to find proper instance
        /// of the WMI query</remarks>
        private void KillService()
        {
            // Backslashes and single quotes are escaped so the service name stays inside the WQL
            // string literal.
            string escapedName = nasServiceController.ServiceName.Replace("\\", "\\\\").Replace("'", "\\'");
            string queryString = string.Format("SELECT ProcessId FROM Win32_Service WHERE Name='{0}'", escapedName);
            using (var searcher = new ManagementObjectSearcher(queryString))
            using (ManagementObjectCollection results = searcher.Get())
            foreach (ManagementObject managementObject in results)
            {
                // ProcessId is 0 when the service has no process, and the process lookup then
                // either fails or finds a process that is not this service.
                uint processId = (uint)managementObject["ProcessId"];
                Process process = null;

                try
                {
                    // An ArgumentException here means no process has that id. The warning is
                    // logged and process stays null, so Kill is skipped.
                    process = Process.GetProcessById((int)processId);
                }
                catch (ArgumentException)
                {
                    EventLogger.Warning(Resources.KillFailed1, nasServiceController.ServiceName);
                }

                try
                {
                    // The kill is awaited, because Start throws while the service is still
                    // stop-pending.
                    if (process != null)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
                catch (Win32Exception ex)
                {
                    EventLogger.Warning(Resources.KillFailed2, nasServiceController.ServiceName, ExceptionHandler.ExtractExceptionMessage(ex));
                }
                catch (InvalidOperationException)
                {
                    EventLogger.Warning(Resources.KillFailed3, nasServiceController.ServiceName);
                }
                finally
                {
                    if (process != null)
                        process.Dispose();
                }
            }
        }

        /// <summary>
        /// Method to stop this thread from the service object,
        /// This method will not stop the current instance of the Nas
        /// it will just stop the thread from restarting a new instance
        /// when the tasks are finished.
        /// </summary>
        public void Stop()
        {
            shouldStop = true;
        }

        /// <summary>
        /// Read-only property that returns wether the NAS is 
        /// currently trying to stop, or already stopped.
        /// </summary>
        bool IsStopping
        {
            get
            {
                nasServiceController.Refresh();
                var status = nasServiceController.Status;
                // StopPending counts too, so a task can begin while the service is still shutting
                // down. StartService then waits for the Stopped state.
                return status == ServiceControllerStatus.StopPending ||
                       status == ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Read-only property that returns wether the NAS is 
        /// currently stopped.
        /// </summary>
        bool IsStopped
        {
            get
            {
                nasServiceController.Refresh();
                return nasServiceController.Status == ServiceControllerStatus.Stopped;
            }
        }

        /// <summary>
        /// Method to setup the NAS, writing the parameters in the registry.
        /// </summary>
        /// <param name="task"></param>
        private int SetupService(Task task)
        {
            // OpenSubKey returns null if the service key is missing, and SetValue then throws.
            var wKey = Registry.LocalMachine.OpenSubKey(string.Format("SYSTEM\\CurrentControlSet\\services\\{0}", NasName), true);

            try
            {
                // These values replace the previous task's settings in the service's own registry
                // key.
                wKey.SetValue("SERVERNAME", task.ServerName);
                wKey.SetValue("DATABASE", task.DatabaseName);
                wKey.SetValue("COMPANY", task.CompanyName);
                wKey.SetValue("STARTUPPARAMETER", task.Parameters);

                return task.RunTime;
            }
            finally
            {
                wKey.Close();
            }
        }
    }
}
