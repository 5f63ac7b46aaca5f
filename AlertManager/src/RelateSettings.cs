/*
 * Loads the practice's Settings row through a fresh connection built from Connection's string, and
 * keeps the first row in Values for later reads; SetProperty reports whether a row was found.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace AlertManager
{
    /// <summary>
    /// The practice's settings (the Settings row) for the connection in use. SetProperty reads
    /// them again from Connection.
    /// </summary>
    public static class RelateSettings
    {
        public static SqlConnection Connection;

        public static DataRow Values { get; private set; }

        public static bool SetProperty()
        {
            DataTable dtSettings = new DataTable();
            try
            {
                // Connection must be set first. Only its connection string is used, so the shared
                // object is not opened here; Fill opens and closes this copy.
                using (SqlConnection objConn = new SqlConnection(Connection.ConnectionString))
                using (SqlDataAdapter objAdapter = new SqlDataAdapter("SELECT * FROM Settings", objConn))
                {
                    objAdapter.Fill(dtSettings);
                }
                Values = dtSettings.Rows.Count > 0 ? dtSettings.Rows[0] : null;
                return Values != null;
            }
            catch (Exception ex)
            {
                RelateFunctions.WriteToLogFile("RelateSettings.SetProperty - " + ex.Message);
                Values = null;
                return false;
            }
        }
    }
}
