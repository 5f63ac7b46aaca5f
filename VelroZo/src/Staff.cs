/*
 * Holds one staff member's ID, department, office and version values and runs queries against the
 * Staff table over the shared Connection. GetStaffName, GetStaffCodeAndName, GetUniqueNumber and
 * ActiveStaff close that connection if it is not closed and then reopen it. FetchDeptandOfficeID
 * and StaffIDforAllStaffDiary open it only when it is closed. Errors are recorded in ErrorMsg, and
 * often in ErrorType, instead of being thrown. The lock methods pass ID and LastChangedBy to
 * UserLock under a lock code, so both must be set first; the workflow-state methods use a
 * connection of their own built from ConnStr.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
namespace VelroZo
{
    public partial class Staff
    {
        private SqlConnection objConnection;
        private SqlCommand objCommand;
        private SqlDataReader objReader;
        /// <summary>
        /// Shared by the query methods, each of which overwrites it before building its command;
        /// ActiveStaff uses a local variable of the same name instead.
        /// </summary>
        private string strSQL;
        private string strErrMsg;
        private string strErrType;
        private int intID;
        private int intLastChangedBy;
        private int intDeptID;
        private int intOfficeID;
        private string strVersion1;
        private string strVersion2;

        /// <summary>
        /// The shared connection; the methods open and close it themselves.
        /// </summary>
        public SqlConnection Connection
        {
            get { return objConnection; }
            set { objConnection = value; }
        }

        /// <summary>
        /// The workflow-state methods open a connection of their own from this string.
        /// </summary>
        public string ConnStr { get; set; }

        public string ErrorMsg
        {
            get { return strErrMsg; }
            set { strErrMsg = value; }
        }

        public string ErrorType
        {
            get { return strErrType; }
            set { strErrType = value; }
        }

        public int ID
        {
            get { return intID; }
            set { intID = value; }
        }

        public int LastChangedBy
        {
            get { return intLastChangedBy; }
            set { intLastChangedBy = value; }
        }

        public int DeptID
        {
            get { return intDeptID; }
            set { intDeptID = value; }
        }

        public int OfficeID
        {
            get { return intOfficeID; }
            set { intOfficeID = value; }
        }

        /// <summary>
        /// The application versions that SetApplicationVersion records for this staff member.
        /// </summary>
        public string Version1
        {
            get { return strVersion1; }
            set { strVersion1 = value; }
        }

        public string Version2
        {
            get { return strVersion2; }
            set { strVersion2 = value; }
        }

        /// <summary>
        /// Callers pass the full parameter name, including the @ sign, and the same name is used to
        /// look the parameter up again.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            // A null string is sent as NULL.
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.VarChar));
            objCmd.Parameters[strParameterName].Value = (strValue == null ? Convert.DBNull : strValue);
        }

        private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = intValue;
        }

        /// <summary>
        /// Reads Name for iStaffID on the shared connection, which is closed first if open and then
        /// reopened. If several rows match, the last one read wins. No row or any error returns an
        /// empty string; on error the exception text goes to ErrorMsg and ErrorType becomes
        /// "System".
        /// </summary>
        private string GetStaffName(int iStaffID)
        {
            string strStaffName = "";
            strSQL = "SELECT Name from Staff where ID = @ID";
            try
            {
                objCommand = new SqlCommand(strSQL, objConnection);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }

                objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@ID"].Value = iStaffID;

                objCommand.Connection.Open();
                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    strStaffName = objReader["Name"].ToString();
                }
                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception SQLexc)
            {
                strErrMsg = SQLexc.ToString();
                strErrType = "System";
            }
            return strStaffName;
        }
        /// <summary>
        /// Builds a display string of trimmed Code, four spaces, then trimmed Name; for example,
        /// Code "S001 " and Name "Admin" give "S001    Admin". No row or an error gives an empty
        /// string, handled the same way as in GetStaffName.
        /// </summary>
        private string GetStaffCodeAndName(int iStaffID)
        {
            string strStaffName = "";
            string strCode = "";
            string strName = "";
            strSQL = "SELECT Code, Name from Staff where ID = @ID";
            try
            {
                objCommand = new SqlCommand(strSQL, objConnection);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }

                objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@ID"].Value = iStaffID;

                objCommand.Connection.Open();
                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    strCode = objReader["Code"].ToString();
                    strName = objReader["Name"].ToString();
                    strStaffName = strCode.Trim() + "    " + strName.Trim();
                }
                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception SQLexc)
            {
                strErrMsg = SQLexc.ToString();
                strErrType = "System";
            }
            return strStaffName;
        }

        /// <summary>
        /// Sets the Lock for the Staff Record
        /// </summary>
        public Boolean SetLock()
        {
            // Takes a record lock with code "ST" on this staff ID on behalf of LastChangedBy. The
            // staff name is fetched whether or not the lock succeeds. On failure, the name is
            // appended to UserLock's own message.
            Boolean blnLocked;
            String strStaffName = "";
            try
            {
                UserLock lck = new UserLock();
                lck.Connection = this.Connection;
                lck.UserID = LastChangedBy;
                lck.LockCode = "ST";
                lck.LockUNO = ID;
                blnLocked = lck.Insertlock();
                strStaffName = GetStaffName(ID);
                if(! blnLocked)
                    ErrorMsg = lck.ErrorMsg + "Staff : " + strStaffName;
                return blnLocked;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Release the lock for the Staff Record
        /// </summary>
        public Boolean ReleaseLock()
        {
            // Uses the same UserID, lock code "ST" and ID values that SetLock passes to UserLock.
            try
            {
                Boolean blnReleased;
                UserLock lck = new UserLock();
                lck.Connection = this.Connection;
                lck.UserID = LastChangedBy;
                lck.LockCode = "ST";
                lck.LockUNO = ID;
                blnReleased = lck.Releaselock();
                return blnReleased;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Sets the Security Lock for Logon
        /// </summary>
        public Boolean SetLogonUserLock()
        {
            // Takes the logon lock (code "LS") for this staff ID. Before inserting, it passes the
            // current machine name and ID to UserLock.RemoveUnNecessaryLock. If the insert still
            // fails, the message shows the staff name and the MachineName that UserLock reports.
            Boolean blnLocked;
            String strMachineName;
            String strStaffName="";
            try
            {
                UserLock lck = new UserLock();
                lck.Connection = this.Connection;
                lck.UserID = LastChangedBy;
                lck.LockCode = "LS";
                lck.LockUNO = ID;
                strMachineName = lck.GetMachineName();
                lck.RemoveUnNecessaryLock(strMachineName, ID);
                blnLocked = lck.Insertlock();
                strStaffName = GetStaffName(ID);
                if(! blnLocked)
                    ErrorMsg = "User : " + strStaffName + "\nhas already logged on\nfrom Machine : " + lck.MachineName ;
                return blnLocked;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Records Version1 and Version2 against this staff ID with the current local time. It
        /// updates the existing entry when UserLock.IsExist reports one and inserts a new one
        /// otherwise. Nothing is returned, so a failure only sets ErrorMsg.
        /// </summary>
        public void SetApplicationVersion()
        {
            try
            {
                UserLock lck = new UserLock();
                lck.Connection = this.Connection;
                lck.Version = strVersion1 ;
                lck.Version2 = strVersion2;
                lck.LastAccessedOn = DateTime.Now;
                lck.LastAccessedBy = ID;
                if (lck.IsExist())
                    lck.UpdateApplicationVersion();
                else
                    lck.InsertApplicationVersion();
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
            }
        }

        /// <summary>
        /// Release the lockfor the Logon security lock
        /// </summary>
        public Boolean ReleaseLogonUserLock()
        {
            // Matches SetLogonUserLock: the same machine-name call to RemoveUnNecessaryLock runs
            // before the "LS" lock is released.
            Boolean blnReleased;
            String strMachineName = "";
            try
            {
                UserLock lck = new UserLock();
                lck.Connection = this.Connection;
                lck.UserID = LastChangedBy;
                lck.LockCode = "LS";
                lck.LockUNO = ID;
                strMachineName = lck.GetMachineName();
                lck.RemoveUnNecessaryLock(strMachineName, ID);
                blnReleased = lck.Releaselock();
                return blnReleased;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                return false;
            }
        }

        /// <summary>
        /// Returns the highest numeric suffix among staff codes that begin with strPrefix, as a
        /// string; it does not add one to it. A null prefix throws at .Length, before the try
        /// block. If no code matches, MAX is NULL and reads as an empty string, so "0" is returned.
        /// A SqlException returns null, with the message in ErrorMsg.
        /// </summary>
        public String GetUniqueNumber(String strPrefix)
        {
            String uniqueNumber = "0";
            int iLenPrefix = 0;
            int iIDPos = 0;
            iLenPrefix = strPrefix.Length;
            iIDPos = strPrefix.Length + 1;
            // Only the two lengths are written into the SQL; the prefix itself goes in as @Prefix.
            // For example, with prefix "ST" the values are 2 and 3, so codes "ST007", "ST12" and
            // "STX9" give the suffixes "007", "12" and "X9". ISNUMERIC drops "X9", and MAX returns
            // 12.
            strSQL = "SELECT distinct MAX(CAST(SUBSTRING(Code," + iIDPos + ",10) AS int)) "
                    + "as MaxStaffNo FROM Staff WHERE LEFT(Code," + iLenPrefix + ")= @Prefix "
                    + "AND ISNUMERIC(SUBSTRING(Code," + iIDPos + ",10))<>0 ";
            try
            {
                objCommand = new SqlCommand(strSQL, objConnection);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Connection.Open();

                AddCharParameter(objCommand, "@Prefix", strPrefix);

                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    if (objReader["MaxStaffNo"].ToString().Trim().Length > 0)
                    {
                        uniqueNumber = objReader["MaxStaffNo"].ToString();
                    }
                    else
                        uniqueNumber = "0";
                }

                // Unlike most methods here, this one closes the connection after reading.
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch (SqlException SQLexc)
            {
                objCommand.Connection.Close();
                objCommand.Dispose();
                ErrorMsg = SQLexc.Message.ToString();
                uniqueNumber = null;
            }
            return uniqueNumber;
        }

        /// <summary>
        /// Loads DeptID and OfficeID for ID, opening the connection only when it is closed. A NULL
        /// column reads as an empty string and leaves the previous property value in place. When no
        /// row matches, the method still returns true with both values unchanged; any exception
        /// sets ErrorMsg and ErrorType and returns false.
        /// </summary>
        public Boolean FetchDeptandOfficeID()
        {
            strSQL = "Select DeptID, OfficeID from Staff where ID=@ID ";
            try
            {
                objCommand = new SqlCommand(strSQL, objConnection);
                if (objCommand.Connection.State == System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Open();
                }

                AddIntParameter(objCommand, "@ID", intID);

                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    if (objReader["DeptID"].ToString().Length > 0)
                    {
                        intDeptID = Convert.ToInt32(objReader["DeptID"].ToString());
                    }
                    if (objReader["OfficeID"].ToString().Length > 0)
                    {
                        intOfficeID = Convert.ToInt32(objReader["OfficeID"].ToString());
                    }
                }
                objReader.Close();
                objCommand.Dispose();
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                strErrType = "System";
                return false;
            }
        }

        /// <summary>
        /// Staffwise matches the ID itself, and Deptwise and Officewise match the department or
        /// office. Partnerwise and Managerwise match staff whose PartnerID or ManagerID equals
        /// intFilterID, plus this object's own ID, which is written into the SQL as a number. "All"
        /// reads every staff ID and ignores the filter.
        /// </summary>
        public string StaffIDforAllStaffDiary(int intFilterID,string strCriteria)
        {
            //returns the comma separated staff IDs based on intFilterID and strCriteria
            string strIDs = "";
            try
            {
            string strWhere = "";
            if (intFilterID > 0)
            {
                if (strCriteria == "Staffwise")
                    strWhere = "ID = @FilterID ";
                else if (strCriteria == "Partnerwise")
                    strWhere = "(ID = "+ intID.ToString() + " OR PartnerID = @FilterID) ";
                else if (strCriteria == "Managerwise")
                    strWhere = "(ID = " + intID.ToString() + " OR ManagerID = @FilterID) ";
                else if (strCriteria == "Deptwise")
                    strWhere = "DeptID = @FilterID ";
                else if (strCriteria == "Officewise")
                    strWhere = "OfficeID = @FilterID ";
            }

            string selSQL = "";
            if (strCriteria != "All")
            {
                selSQL = "select ID from staff Where " + strWhere;
            }
            else
            {
                selSQL = "select ID from staff ";
            }
            
            objCommand = new SqlCommand(selSQL, objConnection);
            if (objCommand.Connection.State == System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Open();
            }
            // The parameter is added under the same positive-filter condition that decides whether
            // strWhere uses @FilterID.
            if (intFilterID > 0)
            {
                objCommand.Parameters.Add("@FilterID", System.Data.SqlDbType.Int);
                objCommand.Parameters["@FilterID"].Value = intFilterID;
            }
            objReader = objCommand.ExecuteReader();
            while (objReader.Read())
            {
                // Each ID is followed by a comma, and the last comma is removed afterward. For
                // example, Deptwise with department 4 holding staff 3 and 7 gives "3,7," and then
                // "3,7".
                strIDs = strIDs + objReader["ID"].ToString() + ",";
            }
            
            objReader.Close();
            // With no rows the string is empty, so Remove throws; the catch then records the
            // error, and an empty string is returned.
            strIDs = strIDs.Remove(strIDs.Length - 1,1);
            objCommand.Dispose();
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
            }
            return strIDs;
        }

        /// <summary>
        /// Counts staff whose status row in staffstatus has Description 'Active', leaving out the
        /// account with Code 'SYSADM'. A failure closes the connection and returns 0, the same
        /// value as no active staff.
        /// </summary>
        public int ActiveStaff()
        {
            int intCount = 0;
            string strSQL = "SELECT COUNT(ID) AS RECCOUNT from staff where statusid in (select id from staffstatus where Description='Active')  and Code != 'SYSADM'";
            try
            {
                objCommand = new SqlCommand(strSQL, objConnection);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }

                objCommand.Connection.Open();
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    intCount = Convert.ToInt32(objReader["RECCOUNT"].ToString());
                }
                objReader.Close();
                objCommand.Dispose();
                return intCount;
            }
            catch
            {
                objConnection.Close();
                objCommand.Dispose();
                return 0;
            }
        }

        #region WorkFLow
        /// <summary>
        /// Reads this staff member's workflow display settings over a connection of its own; ISNULL
        /// supplies 5, 'Proj' and 'Yes' for unset columns. The data adapter opens and closes the
        /// connection itself. Any error is swallowed and the table comes back with no rows, as it
        /// also does when no row has this ID.
        /// </summary>
        public DataTable GetWorkflowState()
        {
            DataTable DtState = new DataTable();
            using (SqlConnection sqlcon = new SqlConnection(ConnStr))
            {
                try
                {
                    string selsql = "";
                    selsql = "Select isnull(WFResourceCnt,5) as WFResourceCnt,isnull(WFLastView,'Proj') as WFLastView,isnull(WFLeftPanelState,'Yes') as WFLeftPanelState from Staff where ID=@ID";
                    SqlDataAdapter da = new SqlDataAdapter();
                    SqlCommand selCmd = new SqlCommand(selsql, sqlcon);
                    da.SelectCommand = selCmd;
                    AddIntParameter(selCmd, "@ID", ID);
                    DtState.Rows.Clear();
                    da.Fill(DtState);
                    selCmd.Dispose();
                }
                catch
                { }
            }
            return DtState;
        }

        /// <summary>
        /// Writes the first row of dtState back to this staff record. A DBNull column falls back to
        /// 0, "Yes" and "Yes", which differ from the defaults GetWorkflowState reads back. For
        /// example, a row with WFResourceCnt as DBNull and WFLastView "Proj" stores 0 and "Proj".
        /// An empty table throws at Rows[0], and that error, like any other here, is swallowed
        /// without setting ErrorMsg, so nothing is written.
        /// </summary>
        public void SetWorkflowState(DataTable dtState)
        {
            int intWFResourceCnt = 0;
            string strWFLastView = "Yes";
            string strWFLeftPanelState = "Yes";

            using (SqlConnection sqlcon = new SqlConnection(ConnStr))
            {
                try
                {
                    string strSQL = "";
                    strSQL = "Update Staff set WFResourceCnt=@WFResourceCnt,WFLastView=@WFLastView,WFLeftPanelState=@WFLeftPanelState where ID=@ID";
                    sqlcon.Open();
                    SqlCommand updCmd = new SqlCommand(strSQL, sqlcon);

                    AddIntParameter(updCmd, "@ID", ID);

                    if (dtState.Rows[0]["WFResourceCnt"] != DBNull.Value)
                        intWFResourceCnt = Convert.ToInt32(dtState.Rows[0]["WFResourceCnt"].ToString());

                    if (dtState.Rows[0]["WFLastView"] != DBNull.Value)
                        strWFLastView = dtState.Rows[0]["WFLastView"].ToString();

                    if (dtState.Rows[0]["WFLeftPanelState"] != DBNull.Value)
                        strWFLeftPanelState = dtState.Rows[0]["WFLeftPanelState"].ToString();

                    AddIntParameter(updCmd, "@WFResourceCnt", intWFResourceCnt);
                    AddCharParameter(updCmd, "@WFLastView", strWFLastView);
                    AddCharParameter(updCmd, "@WFLeftPanelState", strWFLeftPanelState);

                    updCmd.ExecuteNonQuery();
                    updCmd.Dispose();
                }
                catch
                { }
            }
        }
        #endregion
    }
}
