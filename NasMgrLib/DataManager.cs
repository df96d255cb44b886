/*
 * Keeps the application's settings plus the NAS and Task tables in one DataSet. The schema comes
 * from an embedded XSD resource, and the data comes from NASManager.xml in the executable's
 * folder. A lazily created single instance loads that file on first access. Scalar settings live
 * in row 0 of the NASManager table and are committed on each write. SaveDataSet commits everything
 * and writes the whole set back to the file it was read from.
 */
namespace NasMgrLib {
	using System;
	using System.IO;
	using System.Data;
	using System.Windows.Forms;
	using NasMgrLib.Properties;
	
	public class DataManager {
		private static DataManager instance;
		private DataSet nasMgrDataSet;

		public static DataManager Instance {
			get {
				if (instance == null) {
					// Created on first access; the data file path is fixed relative to the
					// executable's folder.
					instance = new DataManager(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "NASManager.xml"));
				}
				return instance;
			}
		}
		
		private string dataFileName = "";
		private DataManager() { InitDataSet(); }
		private DataManager(string dataFileName) { 
			InitDataSet(); 
			// The schema is loaded first, so ReadXml fills the typed tables instead of inferring
			// new ones.
			this.DataFileName = dataFileName;
			// Marks freshly loaded rows as unchanged, so only later edits count as changes.
			NasManager.AcceptChanges();
			Nas.AcceptChanges();
			Task.AcceptChanges();
		}
		public DataSet NASMgrDataSet { get { return nasMgrDataSet; } }  
		public Int32 KillServiceWaitTime { get { 
			// Stored as text in row 0. This needs at least one row and an integer string, or the
			// indexer or Parse throws.
			return Int32.Parse(NasManager.Rows[0]["KillServiceTimeout"].ToString()); 
		} set {
			NasManager.Rows[0]["KillServiceTimeout"] = value.ToString();
			NasManager.AcceptChanges();
		}}
		public string LicenseNo { get { return NasManager.Rows[0]["LicenseNo"].ToString(); } set {
			NasManager.Rows[0]["LicenseNo"] = value;
			NasManager.AcceptChanges();
		} }
		private DataTable NasManager 	{ get { return this.nasMgrDataSet.Tables["NASManager"]; } } 
		public  DataTable Nas 	{ get { return this.nasMgrDataSet.Tables["NAS"]; } } 
		public  DataTable Task 	{ get { return this.nasMgrDataSet.Tables["Task"]; } }
		public string DataFileName { 
			get { return dataFileName; }
			set {
				dataFileName = value;
				nasMgrDataSet.ReadXml(dataFileName);
			}
		}

		public bool SaveDataSet() {
			try {
				// Any failure, such as an unwritable file, is shown to the user and reported as
				// false instead of being thrown.
				nasMgrDataSet.AcceptChanges();
				nasMgrDataSet.WriteXml(dataFileName);
				return true;
			} catch(Exception ex) {
				ExceptionHandler.ShowException(ex);
				return false;
			}
		}

		private void InitDataSet() {
			this.nasMgrDataSet = new DataSet("NASManager");
			this.nasMgrDataSet.ReadXmlSchema(new StringReader(Resources.DataXsd));
		}
	}
}
