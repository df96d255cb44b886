using System;
using System.IO;
using System.Reflection;
using NasMgrLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NASManager.Tests
{
    /// <summary>
    /// Under the test host, Application.ExecutablePath names the host's own folder, so
    /// DataManager.Instance is pointed at the NASManager.xml beside the tests through the private
    /// constructor that Instance calls.
    /// </summary>
    internal static class ShippedData
    {
        public static readonly string FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NASManager.xml");

        public static DataManager Read()
        {
            return (DataManager)Activator.CreateInstance(typeof(DataManager),
                BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { FileName }, null);
        }

        public static DataManager UseAsInstance()
        {
            DataManager dataManager = Read();
            typeof(DataManager).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, dataManager);
            return DataManager.Instance;
        }
    }
}
