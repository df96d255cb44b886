using System.Data;

namespace NASManager
{
    /// <summary>
    /// This object is a data object for the task information
    /// </summary>
    /// <remarks>
    /// When using this kind of object in Dynamics NAV, 
    /// we have used the 'Table' object.
    /// We do not have access to this in handler
    /// so we have created this object to simplify the code
    /// </remarks>
    internal class Task
    {
        /// <summary>
        /// Instaniates a new instance of the Task object based on a DataRow
        /// </summary>
        /// <param name="row"></param>
        public Task(DataRow row)
        {
            // Every column must be present in the row or the indexer throws. A DBNull value
            // becomes an empty string.
            ServerName = row["ServerName"].ToString();
            DatabaseName = row["DatabaseName"].ToString();
            CompanyName = row["CompanyName"].ToString();
            Parameters = row["Parameters"].ToString();
            // RunTime is in seconds. The value must parse as an integer, so an empty or DBNull
            // RunTime throws FormatException, and that NAS then gets no handler thread.
            RunTime = int.Parse(row["RunTime"].ToString());
        }

        /// <summary>
        /// Instantiates a new instance of the Task object based on individual values
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="databaseName"></param>
        /// <param name="companyName"></param>
        /// <param name="parameters"></param>
        /// <param name="runTime"></param>
        public Task(string serverName, string databaseName, string companyName, string parameters, int runTime)
        {
            ServerName = serverName;
            DatabaseName = databaseName;
            CompanyName = companyName;
            Parameters = parameters;
            RunTime = runTime;
        }

        /// <summary>
        /// Gets and sets the servername
        /// </summary>
        public string ServerName { get; set; }
        /// <summary>
        /// Gets and sets the database name
        /// </summary>
        public string DatabaseName { get; set; }
        /// <summary>
        /// Gets and sets the company name
        /// </summary>
        public string CompanyName { get; set; }
        /// <summary>
        /// Gets and sets the parameters to be used by the nas
        /// </summary>
        public string Parameters { get; set; }
        /// <summary>
        /// Gets and sets the runtime
        /// </summary>
        public int RunTime { get; set; }
    }
}
