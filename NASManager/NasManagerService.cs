using System;
using System.Collections.Generic;
using System.Data;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using NASManager.Properties;
using NasMgrLib;

namespace NASManager
{
    public partial class NasManagerService : ServiceBase
    {
        private List<NasHandler> nasHandlers;
        private List<Thread> threadList;

        private LicenseInfo license;
        private bool BreachInLicense = false;
        private System.Timers.Timer LicenseTimer;

        /// <summary>
        /// Constructor
        /// </summary>
        public NasManagerService()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The LicenseTimer that will be used to repeatedly check the license,
        /// when this service is running
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicenseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The timer keeps firing on thread-pool threads after Stop is requested, so a breach
            // can call Stop more than once.
            TestLicense(license);

            if (BreachInLicense)
                Stop();
        }

        /// <summary>
        /// Method handling the start of the service, checking the license
        /// and launching threads based on the amount of nas.
        /// </summary>
        /// <param name="args"></param>
        protected override void OnStart(string[] args)
        {
            try
            {
                EventLogger.Info(Resources.ServiceStart);

                // Read license
                license = new LicenseInfo();
                // A license that cannot be read counts as a breach. Expiry is still tested
                // afterwards, so license must not be null there.
                try
                {
                    license.Read();
                }
                catch (Exception)
                {
                    EventLogger.Error(Resources.InvalidLicense);
                    BreachInLicense = true;
                }

                TestLicense(license);

                // Calling Stop from inside OnStart leaves nasHandlers null, and OnStop then hits a
                // NullReferenceException that its catch block logs.
                if (BreachInLicense)
                    Stop();
                else
                {
                    // Starts the LicenseTimer
                    LicenseTimer = new System.Timers.Timer(60 * 1000);//Pr min
                    LicenseTimer.Elapsed += LicenseTimer_Elapsed;
                    LicenseTimer.Enabled = true;

                    // Create the Nas Handlers and tasks.
                    CreateNasHandlers();
                }
            }
            catch (Exception ex)
            {
                EventLogger.Error(ExceptionHandler.ExtractExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Method to stop all running service(s) and threads,
        /// and finish the up the current tasks.
        /// </summary>
        protected override void OnStop()
        {
            try
            {
                StopNasHandlers();

                EventLogger.Info(Resources.ServiceStop);
            }
            catch (Exception ex)
            {
                EventLogger.Error(ExceptionHandler.ExtractExceptionMessage(ex));
            }
        }
        
        /// <summary>
        /// Method to create the Nas handlers and their tasks
        /// The Nas handlers will start the threads.
        /// </summary>
        /// <remarks>
        /// This method will use 2 DataSets from the DataManager class,
        /// Nas and Task.
        /// </remarks>
        private void CreateNasHandlers()
        {
            try
            {
                nasHandlers = new List<NasHandler>();
                threadList = new List<Thread>();

                // Each row in Nas gets its own handler and thread. If a service name is not
                // installed or a task row is malformed, the error is logged and the next row is
                // set up.
                foreach (DataRow nasRow in DataManager.Instance.Nas.Rows)
                {
                    try
                    {
                        string nasName = nasRow["ServiceName"].ToString();

                        var nasHandler = new NasHandler(nasName);
                    
                        EventLogger.Info(Resources.SetupNAS, nasName);

                        nasHandlers.Add(nasHandler);

                        // Add all tasks linked to this nas
                        foreach (DataRow taskRow in DataManager.Instance.Task.Rows)
                            if (taskRow["NAS_Id"].ToString().Equals(nasRow["NAS_Id"].ToString()))
                                nasHandler.AddTask(taskRow);

                        // Start new thread
                        var thread = new Thread(nasHandler.Start);
                        threadList.Add(thread);

                        // Start Nas
                        thread.Start();
                    }
                    catch (Exception ex)
                    {
                        EventLogger.Error(ExceptionHandler.ExtractExceptionMessage(ex));
                    }
                }
            }
            catch (Exception ex)
            {
                EventLogger.Error(ExceptionHandler.ExtractExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Method to stop all running threads 
        /// </summary>
        /// <remarks>
        /// This method invokes the Stop method of the NasHandler objects,
        /// and terminates the thread, by invoking Join.
        /// </remarks>
        private void StopNasHandlers()
        {
            try
            {
                // Stop NasHandlers
                foreach (NasHandler nasHandler in nasHandlers)
                {
                    EventLogger.Info(Resources.StopNAS, nasHandler.NasName);
                    // Stop only raises a flag. Join then waits for each handler to end its run
                    // window and stop its helper service, which can take up to KillServiceWaitTime
                    // plus the kill.
                    nasHandler.Stop();
                }

                // Terminate threads
                foreach (Thread thread in threadList)
                    thread.Join();
            }
            catch (Exception ex)
            {
                EventLogger.Error(ExceptionHandler.ExtractExceptionMessage(ex));
            }
        }

        /// <summary>
        /// Method to test if the license is valid
        /// </summary>
        /// <param name="license"></param>
        private void TestLicense(LicenseInfo license)
        {
            // Expiry is enforced only for partner licenses. The date compare uses today's date, so
            // the service still runs on the expiry day itself and stops from the next day on.
            if (license.PartnerLicense)
                if (DateTime.Today.CompareTo(license.ExpiryDate) > 0)
                {
                    EventLogger.Error(Resources.LicenseExpired);
                    BreachInLicense = true;
                }
        }
    }
}
