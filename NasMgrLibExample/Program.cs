/*
 * Prints the settings and NAS tasks held by the DataManager singleton, then reads the license and
 * prints its details or its joined exception messages. When given exactly two arguments, it first
 * changes and saves two settings.
 */
namespace NasMgrLibExample {
	using System;
	using System.Data;
	using NasMgrLib;

	/// <summary>
	/// Shows the NASManager.xml settings beside this program, or sets KillServiceWaitTime and LicenseNo
	/// with the arguments &lt;minutes&gt; &lt;license no&gt;, then reads the license.
	/// </summary>
	internal static class Program {
		static void Main(string[] args) {
			DataManager data = DataManager.Instance;
			if (args.Length == 2) {
				// Int32.Parse throws on a first argument that is not a number, so the program ends
				// before anything is saved.
				data.KillServiceWaitTime = Int32.Parse(args[0]);
				data.LicenseNo = args[1];
				Console.WriteLine("SaveDataSet: {0}", data.SaveDataSet());
			}
			Console.WriteLine("KillServiceWaitTime: {0}", data.KillServiceWaitTime);
			Console.WriteLine("LicenseNo: {0}", data.LicenseNo);
			foreach (DataRow nas in data.Nas.Rows) {
				Console.WriteLine("NAS {0}: {1}", nas["NAS_Id"], nas["ServiceName"]);
				foreach (DataRow task in data.Task.Rows) {
					// Tasks are matched to a NAS by comparing NAS_Id as strings. A NAS with no
					// tasks prints only its own line.
					if (task["NAS_Id"].ToString().Equals(nas["NAS_Id"].ToString()))
						Console.WriteLine("  Task: {0} {1} {2} {3} {4}", task["ServerName"], task["DatabaseName"],
							task["CompanyName"], task["Parameters"], task["RunTime"]);
				}
			}

			LicenseInfo license = new LicenseInfo();
			try {
				license.Read();
				Console.WriteLine("License {0}, {1}, partner: {2}, expires {3:d}", license.LicenseNo,
					license.CompanyName, license.PartnerLicense, license.ExpiryDate);
			} catch (Exception ex) {
				Console.WriteLine("License: {0}", ExceptionHandler.ExtractExceptionMessage(ex));
			}
		}
	}
}
