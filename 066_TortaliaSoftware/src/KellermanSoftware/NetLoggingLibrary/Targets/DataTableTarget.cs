using System;
using System.Data;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
	/// <summary>
	/// This target logs messages to a table in memory.
	/// </summary>
	[Serializable]
	public class DataTableTarget : BaseTarget
	{
	    private bool _initialized;

        /// <summary>
		/// Explicit Constructor
		/// </summary>
		public DataTableTarget()
		{
			Name = "DataTableTarget";
		    // This table has no columns until the first LogMessage adds them to this same
		    // instance, so any binding made before then stays valid.
		    DataTable = new DataTable("DataTableTarget");
		}

		/// <summary>
		/// The table that attached data readers can bind to 
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		public DataTable DataTable { get; set; }

		/// <summary>
		/// Initialized the table
		/// </summary>
		private void Initialized()
		{
			// Columns are added to the existing table object, so earlier references to DataTable
			// see the columns and rows.
			if (DataTable == null) DataTable = new DataTable("DataTableTarget");
			DataTable.Columns.Add("Level", typeof(string));
			DataTable.Columns.Add("LogDate", typeof(DateTime));
			DataTable.Columns.Add("Message", typeof(string));
            DataTable.Columns.Add("LastLogTime", typeof(DateTime));
			DataTable.Columns.Add("ThreadName", typeof(string));
			DataTable.Columns.Add("UserName", typeof(string));
			DataTable.Columns.Add("MachineName", typeof(string));
			// No value is ever assigned to Identity, so it stays DBNull.
			DataTable.Columns.Add("Identity", typeof(string));
			DataTable.Columns.Add("CurrentAppDomain", typeof(string));
			DataTable.Columns.Add("AssemblyName", typeof(string));
			DataTable.Columns.Add("Namespace", typeof(string));
			DataTable.Columns.Add("ClassName", typeof(string));
			DataTable.Columns.Add("MethodName", typeof(string));
			DataTable.Columns.Add("FileName", typeof(string));
            DataTable.Columns.Add("LineNumber", typeof(string));
            DataTable.Columns.Add("InternalFailure", typeof(bool));
		}

		/// <summary>
		/// Insert a row in the data table
		/// </summary>
		/// <param name="entry"></param>
		public override bool LogMessage(LogEntry entry)
		{
			if (!_initialized)
			{
			    Initialized();
                _initialized = true;
			}

			DataRow row = DataTable.NewRow();
			row["Level"] = entry.Level.ToString();
			row["LogDate"] = entry.LogDate;
			row["Message"] = entry.Message;
			row["LastLogTime"] = entry.LastLogTime;
			row["ThreadName"] = entry.ProcessName;
			row["UserName"] = entry.UserName;
			row["MachineName"] = entry.MachineName;
			row["CurrentAppDomain"] = entry.CurrentAppDomain;
			row["AssemblyName"] = entry.AssemblyName;
			row["Namespace"] = entry.Namespace;
			row["ClassName"] = entry.ClassName;
			row["MethodName"] = entry.MethodName;
			row["FileName"] = entry.FileName;
			row["LineNumber"] = entry.LineNumber;
			row["InternalFailure"] = entry.InternalFailure;

			DataTable.Rows.Add(row);

			return true;
		}

        /// <summary>
        /// Clear the data table
        /// </summary>
        public override void ClearLog()
        {
            base.ClearLog();
            // Only rows are removed; the columns and the table instance stay.
            DataTable.Rows.Clear();
        }
	}
}
