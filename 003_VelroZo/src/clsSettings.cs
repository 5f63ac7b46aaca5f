using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    /// <summary>
    /// Summary description for clsSettings.
    /// </summary>
    public partial class clsSettings
    {
        /// <summary>
        /// Loads SETTINGS.CheckVersion into CheckVersion; a SqlException is kept in ErrorMsg rather
        /// than thrown, so callers must check ErrorMsg.
        /// </summary>
        public void FetchCheckVersion()
        {
            Cursor.Current = Cursors.WaitCursor;

            string sqlQuery = "SELECT CheckVersion FROM SETTINGS";

            SqlCommand objCmd = new SqlCommand(sqlQuery, Connection);

            objCmd = new SqlCommand(sqlQuery, Connection);
            try
            {
                // Opens only a closed connection and leaves it open afterwards for other callers.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader dR = null;
                dR = objCmd.ExecuteReader();

                // With several rows the last one wins; with no rows CheckVersion keeps its
                // previous value.
                while (dR.Read())
                {
                    CheckVersion = dR["CheckVersion"].ToString().Trim();
                }
                dR.Close();

                Cursor.Current = Cursors.Default;

                objCmd.Dispose();
            }
            catch (SqlException ex)
            {
                ErrorMsg = ex.ToString();

                Cursor.Current = Cursors.Default;

                objCmd.Dispose();
            }
        }
    }
}
