/*
 * Checks that settings saved by DataManager are read back by a fresh instance, and that the
 * extracted exception message keeps the inner message.
 */
using System;
using System.IO;
using NasMgrLib;
using Xunit;

namespace NASManager.Tests
{
    public class LibraryTests
    {
        [Fact]
        public void SettingsSavedComeBackWhenTheFileIsReadAgain()
        {
            // The shipped file is read first and written back in finally, so later tests again see
            // the default values asserted at this test's start.
            string shipped = File.ReadAllText(ShippedData.FileName);
            try
            {
                DataManager data = ShippedData.UseAsInstance();
                Assert.Equal(5, data.KillServiceWaitTime);
                Assert.Equal("", data.LicenseNo);
                Assert.Empty(data.Nas.Rows);

                data.KillServiceWaitTime = 12;
                data.LicenseNo = "L-0042";
                Assert.True(data.SaveDataSet());

                // Read builds a new DataManager from the file, so these assertions see what was
                // saved rather than the changed object in memory.
                DataManager reread = ShippedData.Read();
                Assert.Equal(12, reread.KillServiceWaitTime);
                Assert.Equal("L-0042", reread.LicenseNo);
            }
            finally
            {
                File.WriteAllText(ShippedData.FileName, shipped);
            }
        }

        [Fact]
        public void ExtractedMessageKeepsTheInnerExceptionsMessage()
        {
            var ex = new InvalidOperationException("outer failed", new IOException("inner cause"));

            string message = ExceptionHandler.ExtractExceptionMessage(ex);

            Assert.Contains("outer failed", message);
            Assert.Contains("inner cause", message);
        }
    }
}
