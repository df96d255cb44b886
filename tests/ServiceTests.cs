/*
 * Starts NASManager.exe under mono-service with a lock file and a local event log folder, then
 * waits for the license refusal to be logged. It ends the service with kill and checks the start,
 * refusal and stop messages in order. A theory calls the private TestLicense by reflection and
 * reads the private BreachInLicense field.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using NASManager.Properties;
using NasMgrLib;
using Xunit;

namespace NASManager.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// The messages of the local event log's NASManager entries, oldest first.
        /// </summary>
        static string[] LogMessages(string eventLogFolder)
        {
            string folder = Path.Combine(eventLogFolder, "NASManager");
            if (!Directory.Exists(folder))
                return new string[0];
            // Each entry is a numbered .log file, so files are sorted by their number as an int; a
            // string sort would put 10 before 2.
            return Directory.GetFiles(folder, "*.log")
                .OrderBy(file => int.Parse(Path.GetFileNameWithoutExtension(file)))
                .Select(file => File.ReadAllText(file).TrimEnd())
                .ToArray();
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 300 times 100 ms, 30 seconds in all, then asserts, so a timeout fails
            // the test.
            for (int i = 0; i < 300 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        [Fact]
        public void StartWithoutLicenseLogsTheRefusalAndStopsWhenEnded()
        {
            string folder = Path.Combine(Path.GetTempPath(), "nasmanager-service-" + Guid.NewGuid().ToString("N"));
            string lockFile = Path.Combine(folder, "service.lock");
            Directory.CreateDirectory(folder);
            var start = new ProcessStartInfo("mono-service",
                string.Format("-l:{0} {1}", lockFile, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NASManager.exe")))
            {
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + folder;
            // The launcher is waited for, but the service keeps running: its pid is read from the
            // lock file below and it is ended with kill.
            Process.Start(start).WaitForExit();

            WaitFor(() => LogMessages(folder).Any(message => message.EndsWith(Resources.InvalidLicense)));
            WaitFor(() => File.Exists(lockFile) && File.ReadAllText(lockFile).Trim().Length > 0);
            int pid = int.Parse(File.ReadAllText(lockFile).Trim());
            Process.Start("kill", pid.ToString()).WaitForExit();
            WaitFor(() => !Directory.Exists("/proc/" + pid));

            string[] messages = LogMessages(folder);
            // The first message is the start, the second the refusal, and the last the stop that
            // kill brought about.
            Assert.EndsWith(Resources.ServiceStart, messages[0]);
            Assert.EndsWith(Resources.InvalidLicense, messages[1]);
            Assert.EndsWith(Resources.ServiceStop, messages.Last());
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A partner license that expired yesterday is a breach. One expiring today is not, and
        /// neither is a non-partner license that expired yesterday.
        /// </summary>
        [Theory]
        [InlineData(true, -1, true)]
        [InlineData(true, 0, false)]
        [InlineData(false, -1, false)]
        public void OnlyAPartnerLicensePastItsExpiryDateIsABreach(bool partnerLicense, int expiresInDays, bool breach)
        {
            var license = new LicenseInfo();
            license.SetLicenseInfo("L-1", "Company", "", "", "", "", "", "", partnerLicense, DateTime.Today.AddDays(expiresInDays));
            var service = new NasManagerService();

            typeof(NasManagerService).GetMethod("TestLicense", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(service, new object[] { license });

            Assert.Equal(breach, typeof(NasManagerService).GetField("BreachInLicense", BindingFlags.Instance | BindingFlags.NonPublic)
                .GetValue(service));
        }
    }
}
