/*
 * Holds application settings read from the SETTINGS table over a caller-supplied SqlConnection.
 * Connection must be assigned before FetchCheckVersion is called. That method opens the connection
 * only if it is closed, stores the CheckVersion column and records any SqlException text in
 * ErrorMsg instead of throwing.
 */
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
        /// Set by the caller; FetchCheckVersion opens it when closed and leaves it open afterwards.
        /// </summary>
        private SqlConnection sqlConn;
        private string strErrMsg;
        private DateTime dtRecBillDate;
        private int intStartNumber;
        private string strFrequency;

        public SqlConnection Connection
        {
            get { return sqlConn; }
            set { sqlConn = value; }
        }

        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        public string CheckVersion { get; set; }

        public string ArchiveDocumentLocation { get; set; }

        /// <summary>
        /// The last recurring bill date, start number and frequency that GetLastSavedRecValues
        /// loads.
        /// </summary>
        public DateTime RecBillDate
        {
            get { return dtRecBillDate; }
        }

        public int StartNumber
        {
            get { return intStartNumber; }
        }

        public string Frequency
        {
            get { return strFrequency; }
        }

        public void FetchCheckVersion()
        {
            // The wait cursor is reset on both the success path and the SqlException path.
            Cursor.Current = Cursors.WaitCursor;

            string sqlQuery = "SELECT CheckVersion FROM SETTINGS";

            SqlCommand objCmd = new SqlCommand(sqlQuery, Connection);

            objCmd = new SqlCommand(sqlQuery, Connection);
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader dR = null;
                dR = objCmd.ExecuteReader();

                // Each row overwrites CheckVersion, so with several rows the last one read wins;
                // with no rows the previous value stays.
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
                // Keeps the full exception text, stack trace included; only SqlException is caught
                // here.
                ErrorMsg = ex.ToString();

                Cursor.Current = Cursors.Default;

                objCmd.Dispose();
            }
        }
    }
}
