/*
 * Holds one customer license as a single-row LicenseInfo table. It is filled either directly
 * through SetLicenseInfo or by Read, which decrypts NASManager.nml from the executable's folder.
 * That file starts with a plain-text header that ends at its second line framed by asterisks. The
 * header supplies the key on a 59-character line carrying "NM-" at offset 27. The bytes after the
 * header are Rijndael ciphertext that decrypts to XML loaded into this set. The License property
 * creates a default row when the table is empty, so every typed getter reads row 0.
 */
namespace NasMgrLib {
	using System;
	using System.IO;
	using System.Data;
	using System.Text;
	using System.Security;
	using System.Security.Cryptography;
	using System.Windows.Forms;

	public sealed class LicenseInfo : DataSet {
		public LicenseInfo() {
			this.DataSetName = "Licensing";
			DataTable table = this.Tables.Add("LicenseInfo");
			table.Columns.Add("LicenseNo", 	System.Type.GetType("System.String"));
			table.Columns.Add("CompanyName",System.Type.GetType("System.String"));
			table.Columns.Add("AddressLine1",System.Type.GetType("System.String"));
			table.Columns.Add("AddressLine2",System.Type.GetType("System.String"));
			table.Columns.Add("City", 		System.Type.GetType("System.String"));
			table.Columns.Add("PostCode", 	System.Type.GetType("System.String"));
			table.Columns.Add("Country", 	System.Type.GetType("System.String"));
			table.Columns.Add("PhoneNo", 	System.Type.GetType("System.String"));
			table.Columns.Add("PartnerLicense", 	System.Type.GetType("System.Boolean"));
			table.Columns.Add("ExpiryDate", 	System.Type.GetType("System.DateTime"));
			table.Columns.Add("CreatedBy", 	System.Type.GetType("System.String"));
			table.Columns.Add("CreatedDate", System.Type.GetType("System.DateTime"));
		}
		
		private DataTable LicenseInfoTable { get { return this.Tables["LicenseInfo"]; } }

		public DataRow License {
			get {
				if (LicenseInfoTable.Rows.Count == 0) {
					// The default row holds empty strings, PartnerLicense true and both dates set
					// to today, so getters and casts never hit an empty table.
					LicenseInfoTable.Rows.Add(new Object [] { "", "", "", "", "", "", "", "", true, DateTime.Today, "", DateTime.Today });
				}
				return LicenseInfoTable.Rows[0];
			}
		}
		public string 	LicenseNo { get { return License["LicenseNo"].ToString(); } }
		public string 	CompanyName { get { return License["CompanyName"].ToString(); } }
		public string 	AddressLine1 { get { return License["AddressLine1"].ToString(); } }
		public string 	AddressLine2 { get { return License["AddressLine2"].ToString(); } }
		public string 	City { get { return License["City"].ToString(); } }
		public string 	PostCode { get { return License["PostCode"].ToString(); } }
		public string 	Country { get { return License["Country"].ToString(); } }
		public string 	PhoneNo { get { return License["PhoneNo"].ToString(); } }
		public bool		PartnerLicense { get { return (bool) License["PartnerLicense"]; } }
		public DateTime ExpiryDate { get { return (DateTime) License["ExpiryDate"]; } }

		public void SetLicenseInfo(string licenseNo, string companyName, 
			string address1, string address2, string city, string postCode, string country,
			string phoneNo, bool partnerLicense, DateTime expiryDate) {
				License["LicenseNo"]	 = licenseNo;
				License["CompanyName"]	 = companyName;
				License["AddressLine1"]	 = address1;
				License["AddressLine2"]	 = address2;
				License["City"]	 = city;
				License["PostCode"]	 = postCode;
				License["Country"]	 = country;
				License["PhoneNo"]	 = phoneNo;
				License["PartnerLicense"] = partnerLicense;
				License["ExpiryDate"] = expiryDate;
				// CreatedBy and CreatedDate are stamped from the current user and today, not taken
				// from parameters.
				License["CreatedBy"]	 = System.Environment.UserName;
				License["CreatedDate"]	 = DateTime.Today;
				License.AcceptChanges();
		}
		public void Read() {
			// Empties any earlier license, so the loaded XML replaces it instead of adding a
			// second row.
			Clear();
			String xmlFile = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "NASManager.nml");
			string password = "";
			
			try {
				MemoryStream decrypted = new MemoryStream();
				StreamReader xmlReader = null;
				CryptoStream csDecrypt = null;
				try {
					//Read in the NML, split away the license key
					xmlReader = new StreamReader(xmlFile);
					int lineNo = 0;
					String xml = "";
					String line;
					do {
						line = xmlReader.ReadLine();
						// Two characters stand in for each line break stripped by ReadLine. This
						// keeps the UTF-8 length of the rebuilt header equal to its byte length in
						// the file, as long as each header line there ends in two bytes.
						xml = xml + line + '\f' + '\r';
						if (line.StartsWith("*****") && line.EndsWith("*****")) lineNo++;
						else if (line.Length == (59) && line.Substring(27).StartsWith("NM-")) {
							password = line.Substring(27); 
						}
					} while (lineNo != 2);
					
					//This is how much we must skip at the beginning to get to the encrypted NML.
					int xmlSize = StringToByteArray(xml).Length;
	
					//Prepare encryption/decryption stuff
					Rijndael rijndael = Rijndael.Create();
					rijndael.Key = StringToByteArray(password);
					rijndael.IV = StringToByteArray("IV-PLACEHOLDER!!");
					rijndael.Padding = PaddingMode.PKCS7;
					
					//Decrypt the NML with the license key
					byte[] encNML = new byte[xmlReader.BaseStream.Length - xmlSize];
					// Reads raw bytes from the underlying stream rather than through the reader,
					// so the reader's text buffering does not affect the position.
					xmlReader.BaseStream.Position = xmlSize;
					xmlReader.BaseStream.Read(encNML, 0, encNML.Length);
					csDecrypt = new CryptoStream(decrypted, rijndael.CreateDecryptor(), CryptoStreamMode.Write);
					csDecrypt.Write(encNML, 0, encNML.Length);
					// Decrypts the last block and strips PKCS7 padding. A wrong key or corrupt
					// data usually shows up here as a CryptographicException.
					csDecrypt.FlushFinalBlock();
					decrypted.Position = 0;
					ReadXml(decrypted);
				} finally {
					if (csDecrypt != null) csDecrypt.Close();
					if (xmlReader != null) xmlReader.Close();
					decrypted.Close();
					if (csDecrypt != null) csDecrypt.Dispose();
					if (xmlReader != null) xmlReader.Dispose();
					decrypted.Dispose();
				}
			} catch (CryptographicException) {
				// Nothing has been loaded yet at this point, so the set stays empty after Clear.
				// All other exceptions propagate to the caller.
				MessageBox.Show("The license file is invalid.", Application.ProductName);
			} catch (Exception ex) {
				throw ex;
			}
		}
		/// <summary>
		/// Uses UTF-8, so each ASCII character becomes one byte.
		/// </summary>
		private byte[] StringToByteArray(String str) {
			System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
			return encoding.GetBytes(str);
		}
	}
}
