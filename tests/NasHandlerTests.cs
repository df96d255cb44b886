/*
 * Registers shell scripts as NAS services in a private Mono registry and fills the DataManager
 * singleton with NAS and task rows. It then drives NasManagerService's private CreateNasHandlers
 * and StopNasHandlers by reflection. The scripts append their pid to a log, and one also appends
 * its registry values, so the tests can tell what each start saw, when the next start came and
 * whether every process was gone.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using NasMgrLib;
using Xunit;

namespace NASManager.Tests
{
    /// <summary>
    /// Runs NAS stand-ins, registered in a registry folder of the tests' own, through the handlers
    /// that NasManagerService creates and stops.
    /// </summary>
    public class NasHandlerTests : IDisposable
    {
        /// <summary>
        /// One folder serves the whole class, as the static constructor sets it before any test
        /// touches the registry.
        /// </summary>
        static readonly string RegistryFolder = Path.Combine(Path.GetTempPath(), "nasmanager-registry-" + Guid.NewGuid().ToString("N"));
        readonly string folder = Path.Combine(Path.GetTempPath(), "nasmanager-nas-" + Guid.NewGuid().ToString("N"));
        readonly NasManagerService service = new NasManagerService();

        static NasHandlerTests()
        {
            // Mono reads the registry's folder when the registry is first used.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", RegistryFolder);
        }

        public NasHandlerTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Registers a NAS stand-in whose process runs the shell script and then sleeps.
        /// </summary>
        void RegisterNas(string name, string script)
        {
            string scriptFile = Path.Combine(folder, name + ".sh");
            // exec replaces the shell with sleep, so the pid logged through $$ remains the
            // service's process for 60 seconds.
            File.WriteAllText(scriptFile, script + "\nexec sleep 60\n");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SYSTEM\\CurrentControlSet\\Services\\" + name))
                key.SetValue("ImagePath", "/bin/sh " + scriptFile);
        }

        /// <summary>
        /// The file in which Mono's registry keeps the values of a NAS's key.
        /// </summary>
        static string ValuesFile(string name)
        {
            return Path.Combine(RegistryFolder, "LocalMachine/system/currentcontrolset/services", name, "values.xml");
        }

        static void AddTask(DataManager data, string name, int runTime)
        {
            // The leading 1 matches the NAS_Id that the tests give their NAS row, and runTime is
            // stored as a string.
            data.Task.Rows.Add("1", "srv-" + name, "db-" + name, "co-" + name, "/par-" + name, runTime.ToString());
        }

        /// <summary>
        /// Runs the handlers until the condition holds, then stops them; returns when it held.
        /// </summary>
        TimeSpan RunHandlersUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            typeof(NasManagerService).GetMethod("CreateNasHandlers", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            // Polls every 100 ms for at most 30 seconds. The elapsed time is taken before the
            // stop, so StopNasHandlers' own wait is not counted.
            while (watch.Elapsed.TotalSeconds < 30 && !condition())
                Thread.Sleep(100);
            TimeSpan held = watch.Elapsed;
            typeof(NasManagerService).GetMethod("StopNasHandlers", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(service, null);
            // This is checked again after the stop, so a timeout fails the test.
            Assert.True(condition());
            return held;
        }

        static int[] Pids(string log)
        {
            return Regex.Matches(File.Exists(log) ? File.ReadAllText(log) : "", @"pid (\d+)").Cast<Match>()
                .Select(match => int.Parse(match.Groups[1].Value)).ToArray();
        }

        static bool Exited(int pid)
        {
            // Waits up to 50 times 100 ms, five seconds in all, for the process's /proc entry to
            // vanish.
            for (int i = 0; i < 50 && Directory.Exists("/proc/" + pid); i++)
                Thread.Sleep(100);
            return !Directory.Exists("/proc/" + pid);
        }

        [Fact]
        public void EachTaskRunsTheNasWithItsParametersForItsRunTime()
        {
            string log = Path.Combine(folder, "starts.log");
            // After its pid, the script copies the service's values.xml, which the test expects to
            // hold the task's server, database, company and parameters for that start.
            RegisterNas("nascycle", string.Format("echo pid $$ >> {0}\ncat {1} >> {0}", log, ValuesFile("nascycle")));
            DataManager data = ShippedData.UseAsInstance();
            data.Nas.Rows.Add("1", "nascycle");
            AddTask(data, "a", 1);
            AddTask(data, "b", 2);

            TimeSpan secondStart = RunHandlersUntil(() => Pids(log).Length >= 2);

            // Splitting on "pid " gives one chunk for each start in order, so starts[0] belongs to
            // task a and starts[1] to task b.
            string[] starts = File.ReadAllText(log).Split(new[] { "pid " }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string value in new[] { "srv-a", "db-a", "co-a", "/par-a" })
                Assert.Contains(">" + value + "<", starts[0]);
            foreach (string value in new[] { "srv-b", "db-b", "co-b", "/par-b" })
                Assert.Contains(">" + value + "<", starts[1]);
            // With task a's run time of 1, the second start is expected between 1 and 10 seconds
            // in.
            Assert.InRange(secondStart.TotalSeconds, 1, 10);
            Assert.All(Pids(log), pid => Assert.True(Exited(pid)));
        }

        [Fact]
        public void ANasWhoseStopHangsIsKilledAndTheNextTaskStarts()
        {
            string log = Path.Combine(folder, "starts.log");
            // trap '' TERM makes the shell ignore SIGTERM, so the stop request does not end it.
            // KillServiceWaitTime is set to 0 below.
            RegisterNas("nashung", string.Format("trap '' TERM\necho pid $$ >> {0}", log));
            DataManager data = ShippedData.UseAsInstance();
            data.KillServiceWaitTime = 0;
            data.Nas.Rows.Add("1", "nashung");
            AddTask(data, "a", 1);
            try
            {
                RunHandlersUntil(() => Pids(log).Length >= 2);

                Assert.True(Exited(Pids(log)[0]));
            }
            finally
            {
                // SIGKILL cannot be trapped, so this clears every logged process even when an
                // assertion failed.
                Process.Start("kill", "-9 " + string.Join(" ", Pids(log))).WaitForExit();
            }
        }

        [Fact]
        public void ANasThatIsNotInstalledOrATaskWithoutRunTimeIsRefused()
        {
            // No registry key is written for nasmissing, so the constructor is expected to throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => new NasHandler("nasmissing"));

            RegisterNas("nasempty", "");
            DataManager data = ShippedData.UseAsInstance();
            data.Nas.Rows.Add("1", "nasempty");
            // The empty RunTime string is expected to make AddTask throw FormatException.
            DataRow task = data.Task.Rows.Add("1", "srv", "db", "co", "", "");
            Assert.Throws<FormatException>(() => new NasHandler("nasempty").AddTask(task));
        }
    }
}
