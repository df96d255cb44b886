/*
 * Runs NASManager.exe under mono with /i and then /u against a fresh registry folder. Through the
 * files Mono's registry writes, it checks that the service key is created with its values and then
 * removed.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace NASManager.Tests
{
    public class InstallTests
    {
        static void RunNasManager(string argument, string registryFolder)
        {
            var start = new ProcessStartInfo("mono", string.Format("{0} {1}", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NASManager.exe"), argument))
            {
                UseShellExecute = false
            };
            // The child process's registry lives in this test's own folder, which each run names
            // anew with a GUID.
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registryFolder;
            Process process = Process.Start(start);
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
        }

        [Fact]
        public void InstallRegistersTheServiceAndUninstallRemovesIt()
        {
            string registryFolder = Path.Combine(Path.GetTempPath(), "nasmanager-install-" + Guid.NewGuid().ToString("N"));
            string serviceKey = Path.Combine(registryFolder, "LocalMachine/system/currentcontrolset/services/nasmanager");

            RunNasManager("/i", registryFolder);

            string values = File.ReadAllText(Path.Combine(serviceKey, "values.xml"));
            Assert.Contains(">" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NASManager.exe") + "<", values);
            Assert.Contains(">NAS Manager<", values);
            Assert.Contains(">Manages NAS Service(s) to perform many different tasks for Microsoft Dynamics NAV.<", values);
            // 2 is the int written for the service's start type.
            Assert.Contains("type=\"int\">2<", values);
            Assert.Contains(">LocalSystem<", values);

            RunNasManager("/u", registryFolder);

            // The uninstall is expected to delete the key's folder, and the test then removes the
            // registry folder itself.
            Assert.False(Directory.Exists(serviceKey));
            Directory.Delete(registryFolder, true);
        }
    }
}
