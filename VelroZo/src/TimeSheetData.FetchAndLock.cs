/*
 * Reads time-sheet work-in-progress (WIP) data and related lookup values from SQL Server through
 * the shared Connection member, and takes or releases user locks on a time sheet or a client.
 * Every query method opens Connection only when it is closed and leaves it open after success. On
 * SqlException it stores the message in strErrMsg, closes the connection so the next call reopens
 * it, and returns its starting value (false, empty string, null, 0 or the initial date). FetchData
 * and FetchTimeRecords join WIP rows to client, job, WIP analysis, activity and name rows and copy
 * them into a DataTable whose columns are built in code. The lock methods work through a UserLock
 * on the same connection and report through ErrorMsg rather than strErrMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public partial class TimeSheetData
    {
        /// <summary>
        /// Returns true when at least one WIP row of type "Time" matches the staff, year prefix and
        /// batch. It returns false both when nothing matches and when the query fails, so callers
        /// can tell these apart only through strErrMsg.
        /// </summary>
        public bool IsBatchExist(int intStaff, int intYr, int intBatch)
        {
            bool tExist = false;
            string strQuery = "select ID from WIP Where StaffID = @StaffID and yrPrefix = @yrPrefix and BatchID = @BatchID AND TRANTYPE = @TRANTYPE  ";
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@StaffID", SqlDbType.Int));
            cmd.Parameters["@StaffID"].Value = intStaff;
            cmd.Parameters.Add(new SqlParameter("@yrPrefix", SqlDbType.Int));
            cmd.Parameters["@yrPrefix"].Value = intYr;
            cmd.Parameters.Add(new SqlParameter("@BatchID", SqlDbType.Int));
            cmd.Parameters["@BatchID"].Value = intBatch;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                    Connection.Open();
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // A single Read is enough because only the existence of a row matters, not how
                // many there are.
                if (dr.Read())
                {
                    tExist = true;
                }
                dr.Close();
                cmd.Parameters.Clear();
                cmd.Dispose();
                return tExist;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                cmd.Parameters.Clear();
                cmd.Dispose();
                Connection.Close();
                return false;
            }
        }

        /// <summary>
        /// Looks up one column of a table by its Code value and returns it as text, or "" when no
        /// row matches or the query fails.
        /// </summary>
        public string GetString(string strTableName, string strFieldName, string strValue)
        {
            // A blank or whitespace-only value returns "" at once, without a database call.
            if (strValue.Trim() == "")
                return "";
            string strReturn = "";

            // The table and field names go into the SQL text itself, while the value is passed as
            // a parameter. For example, ("JOB", "NAME", "J01") runs "select NAME from  JOB Where
            // Code = @Code". strFieldName is also used as the reader key below, so it must be a
            // plain column name, not an expression.
            string strQuery = "select " + strFieldName + " from  " + strTableName + " Where Code = @Code";
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            cmd.Parameters["@Code"].Value = strValue;

            try
            {

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // If several rows share the code, each row overwrites strReturn, so the last row
                // read is returned.
                while (dr.Read())
                {
                    strReturn = dr[strFieldName].ToString();
                }
                dr.Close();
                return strReturn;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return strReturn;
            }
        }
        /// <summary>
        /// Returns the job's code and name for a job code under the client with the given client
        /// code, or "" when there is no match or an error.
        /// </summary>
        public string GetJobString(string strClientCd, string strJobCd)
        {
            string strReturn = "";

            // The client is found by its code through a subquery. If that subquery yields more
            // than one ID, SQL Server raises an error, which lands in the catch and gives "".
            string strQuery = "SELECT CODE, NAME FROM JOB WHERE CODE = @JOBCODE AND CLIENTID = (SELECT ID FROM CLIENT WHERE CODE = @CLIENTCODE)";

            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@JOBCODE", SqlDbType.VarChar));
            cmd.Parameters["@JOBCODE"].Value = strJobCd;
            cmd.Parameters.Add(new SqlParameter("@CLIENTCODE", SqlDbType.VarChar));
            cmd.Parameters["@CLIENTCODE"].Value = strClientCd;
            try
            {

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // Code and name are joined by four spaces. For example, CODE "J01" and NAME
                    // "Audit" give "J01    Audit". With several matching rows, the last one wins.
                    strReturn = dr["CODE"].ToString() + "    " + dr["NAME"].ToString();
                }
                dr.Close();
                cmd.Dispose();
                return strReturn;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return strReturn;
            }
        }

        /// <summary>
        /// Reverse of GetString: finds the Code of the row whose strFieldName column equals
        /// strValue, and returns "" when none matches or the query fails.
        /// </summary>
        public string GetCode(string strTableName, string strFieldName, string strValue)
        {
            string strReturn = "";

            // For example, ("JOB", "NAME", "Audit") runs "select Code from  JOB Where NAME =
            // @value". The last matching row read is returned.
            string strQuery = "select Code from  " + strTableName + " Where " + strFieldName + " = @value";
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@value", SqlDbType.VarChar));
            cmd.Parameters["@value"].Value = strValue;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    strReturn = dr["Code"].ToString();
                }
                dr.Close();
                return strReturn;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return strReturn;
            }
        }



        /// <summary>
        /// Loads the WIP record whose ID equals the intID member, together with its client, name,
        /// job, WIP analysis and activity codes, into a new DataTable. It returns null on
        /// SqlException.
        /// </summary>
        public DataTable FetchData()
        {
            // The wait cursor is reset to Default on both the success path and the SqlException
            // path.
            Cursor.Current = Cursors.WaitCursor;
            DataTable tblVouch = new DataTable();
            // LEFT OUTER joins keep the WIP row even when a client, job, WIP analysis or activity
            // reference is missing. The joined codes then read as DBNull and become "" through
            // ToString.
            string strQuery = "select T.*, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE FROM WIP T LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE T.ID = @ID ";

            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intID;
            SqlDataReader dr = null;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                dr = cmd.ExecuteReader();
                // This column list defines the shape callers bind to. Rows.Add below fills columns
                // by position, so adding, removing or reordering a column here needs the same
                // change in the Rows.Add argument list.
                tblVouch.Columns.Add("ID", Type.GetType("System.String"));
                tblVouch.Columns.Add("BatchID", Type.GetType("System.String"));
                tblVouch.Columns.Add("BatchNo", Type.GetType("System.String"));
                tblVouch.Columns.Add("StaffID", Type.GetType("System.String"));
                tblVouch.Columns.Add("PostDate", Type.GetType("System.DateTime"));
                tblVouch.Columns.Add("BatchDate", Type.GetType("System.DateTime"));
                tblVouch.Columns.Add("RefNo", Type.GetType("System.String"));
                tblVouch.Columns.Add("AccUnits", Type.GetType("System.String"));
                tblVouch.Columns.Add("BatchTotal", Type.GetType("System.String"));
                tblVouch.Columns.Add("CheckTotal", Type.GetType("System.String"));
                tblVouch.Columns.Add("Narration", Type.GetType("System.String"));
                tblVouch.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                tblVouch.Columns.Add("ClientCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("JobCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("WIPDrCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("WIPDrDesc", Type.GetType("System.String"));
                tblVouch.Columns.Add("ActivityCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("Units", Type.GetType("System.Double"));
                tblVouch.Columns.Add("RateID", Type.GetType("System.String"));
                tblVouch.Columns.Add("Rate", Type.GetType("System.Double"));
                tblVouch.Columns.Add("NetAmount", Type.GetType("System.Double"));
                tblVouch.Columns.Add("DiscPercent", Type.GetType("System.String"));
                tblVouch.Columns.Add("DiscAmount", Type.GetType("System.String"));
                tblVouch.Columns.Add("SurchargePercent", Type.GetType("System.String"));
                tblVouch.Columns.Add("SurchargeAmount", Type.GetType("System.String"));
                tblVouch.Columns.Add("Cap", Type.GetType("System.String"));
                tblVouch.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                tblVouch.Columns.Add("CostRate", Type.GetType("System.String"));
                tblVouch.Columns.Add("CostAmount", Type.GetType("System.String"));
                tblVouch.Columns.Add("Balance", Type.GetType("System.String"));
                tblVouch.Columns.Add("Passed", Type.GetType("System.Boolean"));
                tblVouch.Columns.Add("CreatedBy", Type.GetType("System.String"));
                tblVouch.Columns.Add("CreatedOn", Type.GetType("System.String"));
                tblVouch.Columns.Add("LastChangedBy", Type.GetType("System.String"));
                tblVouch.Columns.Add("LastChangedOn", Type.GetType("System.String"));
                tblVouch.Columns.Add("Name", Type.GetType("System.String"));
                tblVouch.Columns.Add("Reviewed", Type.GetType("System.Boolean"));
                tblVouch.Columns.Add("ReviewedBy", Type.GetType("System.Int32"));
                tblVouch.Columns.Add("ReviewedOn", Type.GetType("System.DateTime"));

                while (dr.Read())
                {
                    // Convert.ToDateTime(null) gives DateTime.MinValue. A NULL column reads as
                    // DBNull, whose ToString is "", so the length check leaves MinValue in place.
                    // Otherwise the value is parsed from its string form using the current
                    // culture.
                    DateTime postDt = Convert.ToDateTime(null);
                    if (dr["POSTDATE"].ToString().Length > 0)
                        postDt = Convert.ToDateTime(dr["POSTDATE"].ToString());
                    DateTime batchDt = Convert.ToDateTime(null);
                    if (dr["BATCHDATE"].ToString().Length > 0)
                        batchDt = Convert.ToDateTime(dr["BATCHDATE"].ToString());
                    DateTime tranDt = Convert.ToDateTime(null);
                    if (dr["TranDate"].ToString().Length > 0)
                        tranDt = Convert.ToDateTime(dr["TranDate"].ToString());
                    DateTime crOn = Convert.ToDateTime(null);
                    if (dr["CreatedOn"].ToString().Length > 0)
                        crOn = Convert.ToDateTime(dr["CreatedOn"].ToString());
                    DateTime chOn = Convert.ToDateTime(null);
                    if (dr["LastChangedOn"].ToString().Length > 0)
                        chOn = Convert.ToDateTime(dr["LastChangedOn"].ToString());
                    bool passed;
                    // Passed is stored as text in the table: only the exact string "Yes" maps to
                    // true, and anything else, including NULL, maps to false. Reviewed below
                    // follows the same rule.
                    if (dr["Passed"].ToString() == "Yes")
                    {
                        passed = true;
                    }
                    else
                    {
                        passed = false;
                    }
                    bool reviewed;
                    if (dr["Reviewed"].ToString() == "Yes")
                    {
                        reviewed = true;
                    }
                    else
                    {
                        reviewed = false;
                    }
                    tblVouch.Rows.Add(
                        dr["ID"].ToString(),
                        dr["BatchID"].ToString(),
                        dr["BatchNo"].ToString(),
                        dr["StaffID"].ToString(),
                        postDt,
                        batchDt,
                        dr["RefNo"].ToString(),
                        dr["AccUnits"].ToString(),
                        dr["BatchTotal"].ToString(),
                        dr["CheckTotal"].ToString(),
                        dr["Narration"].ToString(),
                        tranDt,
                        dr["ClientCode"].ToString(),
                        dr["JobCode"].ToString(),
                        dr["WIPDrCode"].ToString(),
                        dr["WIPDrDesc"].ToString(),
                        dr["ActivityCode"].ToString(),
                        Convert.ToDouble(dr["Units"].ToString()),
                        dr["RateID"].ToString(),
                        Convert.ToDouble(dr["Rate"].ToString()),
                        Convert.ToDouble(dr["NetAmount"].ToString()),
                        dr["DiscPercent"].ToString(),
                        dr["DiscAmount"].ToString(),
                        dr["SurchargePercent"].ToString(),
                        dr["SurchargeAmount"].ToString(),
                        dr["Cap"].ToString(),
                        Convert.ToDouble(dr["GrossAmount"].ToString()),
                        dr["CostRate"].ToString(),
                        dr["CostAmount"].ToString(),
                        dr["Balance"].ToString(),
                        passed,
                        dr["CreatedBy"].ToString(),
                        crOn,
                        dr["LastChangedBy"].ToString(),
                        chOn,
                        dr["Name"].ToString(),
                        reviewed,
                        dr["ReviewedBy"],
                        dr["ReviewedOn"] == DBNull.Value ? (object)DateTime.Now : dr["ReviewedOn"]
                    );
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return tblVouch;
            }
            catch (SqlException se)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = se.Message;
                Connection.Close();
                // dr stays null when ExecuteReader itself threw, so it is closed only if it was
                // created.
                if (dr != null)
                    dr.Close();
                cmd.Dispose();
                // A null table signals failure; callers must check for it before use and read
                // strErrMsg for the reason.
                return null;
            }
        }



        /// <summary>
        /// Loads every "Time" WIP row for the intStaffID member, optionally narrowed by the year
        /// flag, into a new DataTable. It returns null on SqlException.
        /// </summary>
        public DataTable FetchTimeRecords()
        {
            Cursor.Current = Cursors.WaitCursor;
            DataTable tblVouch = new DataTable();
            string strQuery = "select T.*, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE, J.NAME AS JOBNAME, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE FROM WIP T LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE T.STAFFID = @STAFFID AND TRANTYPE = @TRANTYPE ";

            // strFilterOption "C" keeps rows with YEARFLAG 'C', and "P" keeps rows with YEARFLAG
            // 'L'. Any other value adds no year filter. The appended text relies on the trailing
            // space already at the end of the base query.
            if (strFilterOption == "C")
                strQuery += "AND T.YEARFLAG = 'C'";
            if (strFilterOption == "P")
                strQuery += "AND T.YEARFLAG = 'L'";

            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            SqlDataReader dr = null;
            cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
            cmd.Parameters["@STAFFID"].Value = intStaffID;
            cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            cmd.Parameters["@TRANTYPE"].Value = "Time";
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                dr = cmd.ExecuteReader();
                // Unlike FetchData, this table has an extra JobName column after JobCode, keeps
                // Passed as a string column, and has no Reviewed, ReviewedBy or ReviewedOn
                // columns. It must stay in step with the Rows.Add order below.
                tblVouch.Columns.Add("ID", Type.GetType("System.String"));
                tblVouch.Columns.Add("BatchID", Type.GetType("System.String"));
                tblVouch.Columns.Add("BatchNo", Type.GetType("System.String"));
                tblVouch.Columns.Add("StaffID", Type.GetType("System.String"));
                tblVouch.Columns.Add("PostDate", Type.GetType("System.DateTime"));
                tblVouch.Columns.Add("BatchDate", Type.GetType("System.DateTime"));
                tblVouch.Columns.Add("RefNo", Type.GetType("System.String"));
                tblVouch.Columns.Add("AccUnits", Type.GetType("System.String"));
                tblVouch.Columns.Add("BatchTotal", Type.GetType("System.String"));
                tblVouch.Columns.Add("CheckTotal", Type.GetType("System.String"));
                tblVouch.Columns.Add("Narration", Type.GetType("System.String"));
                tblVouch.Columns.Add("TranDate", Type.GetType("System.DateTime"));
                tblVouch.Columns.Add("ClientCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("JobCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("JobName", Type.GetType("System.String"));
                tblVouch.Columns.Add("WIPDrCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("WIPDrDesc", Type.GetType("System.String"));
                tblVouch.Columns.Add("ActivityCode", Type.GetType("System.String"));
                tblVouch.Columns.Add("Units", Type.GetType("System.Double"));
                tblVouch.Columns.Add("RateID", Type.GetType("System.String"));
                tblVouch.Columns.Add("Rate", Type.GetType("System.Double"));
                tblVouch.Columns.Add("NetAmount", Type.GetType("System.Double"));
                tblVouch.Columns.Add("DiscPercent", Type.GetType("System.String"));
                tblVouch.Columns.Add("DiscAmount", Type.GetType("System.String"));
                tblVouch.Columns.Add("SurchargePercent", Type.GetType("System.String"));
                tblVouch.Columns.Add("SurchargeAmount", Type.GetType("System.String"));
                tblVouch.Columns.Add("Cap", Type.GetType("System.String"));
                tblVouch.Columns.Add("GrossAmount", Type.GetType("System.Double"));
                tblVouch.Columns.Add("CostRate", Type.GetType("System.String"));
                tblVouch.Columns.Add("CostAmount", Type.GetType("System.String"));
                tblVouch.Columns.Add("Balance", Type.GetType("System.String"));
                tblVouch.Columns.Add("Passed", Type.GetType("System.String"));
                tblVouch.Columns.Add("CreatedBy", Type.GetType("System.String"));
                tblVouch.Columns.Add("CreatedOn", Type.GetType("System.String"));
                tblVouch.Columns.Add("LastChangedBy", Type.GetType("System.String"));
                tblVouch.Columns.Add("LastChangedOn", Type.GetType("System.String"));
                tblVouch.Columns.Add("Name", Type.GetType("System.String"));

                while (dr.Read())
                {
                    // NULL dates read as "" and stay DateTime.MinValue, as in FetchData.
                    DateTime postDt = Convert.ToDateTime(null);
                    if (dr["POSTDATE"].ToString().Length > 0)
                        postDt = Convert.ToDateTime(dr["POSTDATE"].ToString());
                    DateTime batchDt = Convert.ToDateTime(null);
                    if (dr["BATCHDATE"].ToString().Length > 0)
                        batchDt = Convert.ToDateTime(dr["BATCHDATE"].ToString());
                    DateTime tranDt = Convert.ToDateTime(null);
                    if (dr["TranDate"].ToString().Length > 0)
                        tranDt = Convert.ToDateTime(dr["TranDate"].ToString());
                    DateTime crOn = Convert.ToDateTime(null);
                    if (dr["CreatedOn"].ToString().Length > 0)
                        crOn = Convert.ToDateTime(dr["CreatedOn"].ToString());
                    DateTime chOn = Convert.ToDateTime(null);
                    if (dr["LastChangedOn"].ToString().Length > 0)
                        chOn = Convert.ToDateTime(dr["LastChangedOn"].ToString());
                    // Passed is normalised to exactly "Yes" or "No". Any value other than "Yes",
                    // including NULL, becomes "No".
                    string passed;
                    if (dr["Passed"].ToString() == "Yes")
                    {
                        passed = "Yes";
                    }
                    else
                    {
                        passed = "No";
                    }
                    // Positional fill matching the columns above. The same numeric-text
                    // precondition on Units, Rate, NetAmount and GrossAmount applies as in
                    // FetchData.
                    tblVouch.Rows.Add(dr["ID"].ToString(),
                        dr["BatchID"].ToString(),
                        dr["BatchNo"].ToString(),
                        dr["StaffID"].ToString(),
                        postDt, 
                        batchDt, 
                        dr["RefNo"].ToString(), 
                        dr["AccUnits"].ToString(), 
                        dr["BatchTotal"].ToString(),
                        dr["CheckTotal"].ToString(),
                        dr["Narration"].ToString(),
                        tranDt,
                        dr["ClientCode"].ToString(),
                        dr["JobCode"].ToString(),
                        dr["JobName"].ToString(),
                        dr["WIPDrCode"].ToString(),
                        dr["WIPDrDesc"].ToString(),
                        dr["ActivityCode"].ToString(),
                        Convert.ToDouble(dr["Units"].ToString()),
                        dr["RateID"].ToString(),
                        Convert.ToDouble(dr["Rate"].ToString()),
                        Convert.ToDouble(dr["NetAmount"].ToString()),
                        dr["DiscPercent"].ToString(),
                        dr["DiscAmount"].ToString(),
                        dr["SurchargePercent"].ToString(),
                        dr["SurchargeAmount"].ToString(),
                        dr["Cap"].ToString(),
                        Convert.ToDouble(dr["GrossAmount"].ToString()),
                        dr["CostRate"].ToString(),
                        dr["CostAmount"].ToString(),
                        dr["Balance"].ToString(),
                        passed,
                        dr["CreatedBy"].ToString(),
                        crOn,
                        dr["LastChangedBy"].ToString(),
                        chOn,
                        dr["Name"].ToString());
                }
                dr.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return tblVouch;
            }
            catch (SqlException se)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = se.Message;
                Connection.Close();
                if (dr != null)
                    dr.Close();
                cmd.Dispose();
                return null;

            }
        }

        /// <summary>
        /// Returns the staff member's LEAVINGDATE. The starting value of 1 January 5000 is returned
        /// unchanged when no staff row matches, when the column is NULL, or when the query fails.
        /// </summary>
        public DateTime GetStaffLeavingDate(int intStaff)
        {
            DateTime dtDate = new DateTime(5000, 1, 1);
            string strQuery = "SELECT LEAVINGDATE FROM STAFF WHERE ID = @ID ";
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    // DBNull reads as "", so a NULL leaving date keeps the starting value instead
                    // of being parsed.
                    if (dr["LEAVINGDATE"].ToString() != "")
                    {
                        dtDate = Convert.ToDateTime(dr["LEAVINGDATE"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                return dtDate;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return dtDate;
            }
        }

        /// <summary>
        /// Returns the staff member's TAKEONDATE. The starting value of 1 January in year 5 is
        /// returned unchanged when no staff row matches, when the column is NULL, or when the query
        /// fails.
        /// </summary>
        public DateTime GetStaffJoiningDate(int intStaff)
        {
            DateTime dtDate = new DateTime(5, 1, 1);
            string strQuery = "SELECT TAKEONDATE FROM STAFF WHERE ID = @ID ";
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intStaff;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["TAKEONDATE"].ToString() != "")
                    {
                        dtDate = Convert.ToDateTime(dr["TAKEONDATE"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                return dtDate;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return dtDate;
            }
        }


        /// <summary>
        /// Returns the AmtAllowed value of the WIP analysis row with the given code. It returns 0
        /// when no row matches, when the value is NULL, or on SqlException, so 0 cannot be told
        /// apart from a missing limit.
        /// </summary>
        public double GetWIPLimit(string strWIPCode)
        {
            double dblWIPLimit = 0;
            string Query = "select AmtAllowed from wipanalysis where  Code = @Code";
            SqlCommand cmd = new SqlCommand(Query, Connection);
            cmd.Parameters.Add(new SqlParameter("@Code", SqlDbType.VarChar));
            cmd.Parameters["@Code"].Value = strWIPCode;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    if (dr["AmtAllowed"].ToString() != "")
                    {
                        // The value is parsed from its string form, so it follows current-culture
                        // number parsing.
                        dblWIPLimit = Convert.ToDouble(dr["AmtAllowed"].ToString());
                    }
                }
                dr.Close();
                cmd.Dispose();
                return dblWIPLimit;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return dblWIPLimit;
            }
        }

        /// <summary>
        /// Takes a user lock on the current time sheet, keyed by staff, year prefix and batch. It
        /// returns true only when the lock insert succeeded and IsWIPBatchLockedForAlloc then
        /// returned false. In every other case it returns false, with the reason in ErrorMsg.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool tVal;
                UserLock objLock = new UserLock();
                objLock.Connection = Connection;
                objLock.UserID = intLogonUser;
                // The lock code joins "TS" with the staff ID and year prefix as text. For example,
                // staff 12 with year prefix 24 gives "TS1224". The batch ID goes separately into
                // LockUNO.
                objLock.LockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                objLock.LockUNO = intBatchID;
                tVal = objLock.Insertlock();
                // A failed insert returns false at once. The message is objLock.ErrorMsg with
                // "this Time Sheet" appended, so that message is expected to read as the start of
                // a sentence.
                if (tVal == false)
                {
                    ErrorMsg = objLock.ErrorMsg + "this Time Sheet";
                    return tVal;
                }
                tVal = objLock.IsWIPBatchLockedForAlloc("Time", intBatchID, intStaffID, intYrPrefix);
                // When the batch is locked for allocation, the lock just inserted is released
                // using the same code and number, so a refused SetLock leaves this user's lock
                // removed.
                if (tVal == true)
                {
                    objLock.LockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                    objLock.LockUNO = intBatchID;
                    objLock.Releaselock();
                    ErrorMsg = objLock.ErrorMsg;
                }
                // The result is inverted: a locked batch (tVal true) means the lock was refused
                // and false is returned.
                return !tVal;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Same flow as SetLock(), but locks a client: the code is the plain "TS" and the number is
        /// the client ID. The allocation check also receives the client ID.
        /// </summary>
        public bool SetLock(int intClientID)
        {
            try
            {
                bool tVal;
                UserLock objLock = new UserLock();
                objLock.Connection = Connection;
                objLock.UserID = intLogonUser;
                objLock.LockCode = "TS";
                objLock.LockUNO = intClientID;
                tVal = objLock.Insertlock();
                if (tVal == false)
                {
                    // The failure message appends "this Client" to objLock.ErrorMsg.
                    ErrorMsg = objLock.ErrorMsg + "this Client";
                    return tVal;
                }
                // Batch, staff and year prefix come from the object's current state, so they
                // should be set before this call.
                tVal = objLock.IsWIPBatchLockedForAlloc("Time", intBatchID, intStaffID, intYrPrefix, intClientID);
                if (tVal == true)
                {
                    objLock.LockCode = "TS";
                    objLock.LockUNO = intClientID;
                    objLock.Releaselock();
                    ErrorMsg = objLock.ErrorMsg;
                }
                return !tVal;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the time-sheet lock. The code and number are rebuilt from intStaffID,
        /// intYrPrefix and intBatchID, so these must still hold the values used in SetLock(), or a
        /// different key is targeted.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool tVal;
                UserLock objLock = new UserLock();
                objLock.Connection = Connection;
                objLock.UserID = intLogonUser;
                objLock.LockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                objLock.LockUNO = intBatchID;
                tVal = objLock.Releaselock();
                return tVal;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Releases the client lock taken by SetLock(int) with the same client ID, using the plain
        /// "TS" code.
        /// </summary>
        public bool ReleaseLock(int intClientID)
        {
            try
            {
                bool tVal;
                UserLock objLock = new UserLock();
                objLock.Connection = Connection;
                objLock.UserID = intLogonUser;
                objLock.LockCode = "TS";
                objLock.LockUNO = intClientID;
                tVal = objLock.Releaselock();
                return tVal;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns true when a WIP analysis row with this ID has type 'Time' and Productive set to
        /// 'Productive'. It returns false when no such row exists or the query fails.
        /// </summary>
        public bool IsWIPProductive(int intWIP)
        {
            bool blExist = false;
            string strQuery = "select code from wipanalysis where  type = 'Time'  and Productive = 'Productive' and ID = @ID";
            SqlCommand cmd = new SqlCommand(strQuery, Connection);
            cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            cmd.Parameters["@ID"].Value = intWIP;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                    Connection.Open();
                SqlDataReader dr = null;
                dr = cmd.ExecuteReader();
                // Any row read sets the flag. The loop only tests whether one exists.
                while (dr.Read())
                {
                    blExist = true;
                }
                dr.Close();
                cmd.Dispose();
                return blExist;
            }
            catch (SqlException se)
            {
                strErrMsg = se.Message;
                Connection.Close();
                cmd.Dispose();
                return false;
            }
        }

    }
}
