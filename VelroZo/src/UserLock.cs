/*
 * Keeps edit locks as rows in a UserLock table of a SQL Server database, and keeps one row per
 * machine in an ApplicationVersion table. A caller sets Connection, UserID, LockCode and LockUNO,
 * then calls Insertlock to claim the item keyed "code:number" or Releaselock to drop it. A refused
 * claim leaves the holder's name and machine in ErrorMsg and MachineName. Most methods close the
 * shared Connection if it is open, reopen it for their own command and close it again, so calls
 * must not overlap on one instance. A "DL" row blocks every new lock, and the IsWIP methods test
 * related items by inserting and then releasing short-lived locks.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    /// <summary>
    /// One instance carries the identity of a single user and a single lock target between calls.
    /// Methods read UserID, LockCode and LockUNO from properties rather than parameters. Several
    /// methods also overwrite UserName, MachineName, ErrorMsg, LockCode or LockUNO as a side
    /// effect, so read those values right after the call that set them.
    /// </summary>
    public class UserLock
    {
        private long lngUserID;
        private string strUserName;
        private string strLockCode;
        /// <summary>
        /// Numeric half of a lock key; Insertlock joins it to the trimmed LockCode, so code "CL"
        /// with 1024 becomes "CL:1024".
        /// </summary>
        private long lngLockUNO;
        private SqlConnection sqlConn;
        /// <summary>
        /// Overwritten by most failing calls with a message or the full exception text; the IsWIP
        /// methods append to it instead.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Not set by Initialize, so it is null until a method stores either this computer's name
        /// or the machine of a user who holds a lock.
        /// </summary>
        private string strMachineName;
        private DateTime dtLastAccessedOn;
        private int intLastAccessedBy;
        private string strVersion;
        private string strVersion2;
        /// <summary>
        /// Connection starts as null and must be assigned before any database method is called.
        /// </summary>
        public UserLock()
        {
            Initialize();
        }
        private void Initialize()
        {
            UserID = 0;
            UserName = "";
            LockCode = "";
            LockUNO = 0;
            ErrorMsg = "";
            Connection = null;
            strVersion = "";
            strVersion2 = "";
            // Equals DateTime.MinValue. SQL Server's datetime type starts in 1753, so set
            // LastAccessedOn before using the ApplicationVersion methods.
            dtLastAccessedOn = new DateTime(1, 1, 1);
            intLastAccessedBy = 0;
        }
        //To Get the User name
        private void GetUserName()
        {
            string strSQL;
            SqlDataReader objReader = null;
            SqlCommand objCommand = null;

            try
            {
                // SqlConnection.Open throws if the connection is already open, so any state other
                // than Closed is closed first.
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                // Reads the staff name for UserID. If no row matches, UserName keeps its previous
                // value; if several rows match, the last one read wins because the loop keeps
                // assigning.
                strSQL = "Select Name From Staff Where ID = @ID";
                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                // UserID is a long but is sent as an Int parameter.
                objCommand.Parameters["@ID"].Value = UserID;

                objCommand.Connection.Open();
                objReader = objCommand.ExecuteReader();
                while (objReader.Read()) UserName = Convert.ToString(objReader["Name"]);
                objReader.Close();
                objCommand.Dispose();
                Connection.Close();
            }
            catch (Exception ex)
            {
                // The caller (Insertlock or InsertApplicationVersion) does not check this, so the
                // insert then goes ahead with whatever UserName already held.
                ErrorMsg = ex.ToString();
                if (objReader != null) objReader.Close();
                if (objCommand != null) objCommand.Dispose();
                Connection.Close();
            }
        }
        //To Get the Machine name
        public string GetMachineName()
        {
            try
            {
                string strHostName = System.Net.Dns.GetHostName();
                string strMachineName = Environment.MachineName.ToString() + "\\" + Environment.UserName.ToString();
                return strMachineName;
            }
            catch
            {
                // Any failure yields an empty string, which is then stored or matched as the
                // machine name.
                return "";
            }
        }
        /// <summary>
        /// Maps a lock code to display text using exact, case-sensitive comparisons. Each test runs
        /// on its own, but the codes are distinct, so at most one matches. Any other code, such as
        /// the composite "TS524" built in IsWIPLockedForEdit, returns "".
        /// </summary>
        private string GetLockDescription(string strLockCode)
        {
            string strActivityName = "";

            if (strLockCode == "CL") strActivityName = "Edit Client";
            if (strLockCode == "TS") strActivityName = "Edit Time sheet";
            if (strLockCode == "BI") strActivityName = "Edit Bill";
            if (strLockCode == "PI") strActivityName = "Edit Purchase Invoice";
            if (strLockCode == "RI") strActivityName = "Edit Recurring Purchase Invoice";
            if (strLockCode == "OC") strActivityName = "Edit Client Other Information";
            if (strLockCode == "WS") strActivityName = "Edit Job Plan";
            if (strLockCode == "AC") strActivityName = "Edit Accrual";
            if (strLockCode == "RA") strActivityName = "Edit Recurring Accrual";
            if (strLockCode == "WO") strActivityName = "Write-Off";
            if (strLockCode == "PA") strActivityName = "Purchase Allocation";
            if (strLockCode == "SA") strActivityName = "Supplier Allocation Record";
            if (strLockCode == "CA") strActivityName = "Client Allocation Record";
            if (strLockCode == "DL") strActivityName = "Total Database Lock";
            if (strLockCode == "SP") strActivityName = "Edit Supplier";
            if (strLockCode == "OL") strActivityName = "Edit OutLay/Expense";
            if (strLockCode == "BC") strActivityName = "Edit Bill Credit Note";
            if (strLockCode == "PC") strActivityName = "Edit Purchase Credit Note";
            if (strLockCode == "RY") strActivityName = "Edit Recurring Payment";
            if (strLockCode == "OU") strActivityName = "Edit Staff Other Information";
            if (strLockCode == "JB") strActivityName = "Edit Job";
            if (strLockCode == "PR") strActivityName = "Edit Prepayment";
            if (strLockCode == "RP") strActivityName = "Edit Recurring Prepayment";
            if (strLockCode == "RJ") strActivityName = "Edit Recurring Journal";
            if (strLockCode == "ST") strActivityName = "Edit Staff";
            if (strLockCode == "WJ") strActivityName = "Edit WIP Journal";
            if (strLockCode == "RC") strActivityName = "Edit Receipt";
            if (strLockCode == "PM") strActivityName = "Edit Payment";
            if (strLockCode == "PJ") strActivityName = "Edit Purchase Journal";
            if (strLockCode == "OS") strActivityName = "Edit Supplier Other Information";
            if (strLockCode == "ME") strActivityName = "Edit Nominal Journal";
            if (strLockCode == "RM") strActivityName = "Edit Recurring Nominal Journal";
            if (strLockCode == "LS") strActivityName = "Logged on to Drive";
            if (strLockCode == "RB") strActivityName = "Edit Recurring Bill";
            return strActivityName;
        }
        private string GetActivityDesc(string strLockItem)
        {
            //LockItem = Lock code + ":" + Lock UNO
            string strLockCode = strLockItem;
            int intPos = 0;

            // Takes the text before the first colon, for example "CL:1024" gives "CL" and "Edit
            // Client". With no colon, IndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException; FetchGridData catches this and shows an empty
            // description.
            intPos = strLockItem.IndexOf(":", 0);
            strLockCode = strLockItem.Substring(0, intPos);

            return GetLockDescription(strLockCode);
        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To fetch all active locks for analysing the lock activity</para>
        /// </summary>
        /// <returns>
        /// A DataTable It return LockItem, UserName, MachineName, ActivityDesc 
        /// values( it returns all the active locks)
        /// </returns>
        public DataTable FetchGridData()
        {
            // The columns are added only after the reader opens. If the query fails, the caller
            // gets a table with no columns rather than an empty four-column table.
            DataTable dt = new DataTable();

            SqlDataReader objReader = null;
            SqlCommand objCommand = null;

            string strSQL = "Select LockItem, LockType, UserID, UserName, MachineName FROM UserLock";
            try
            {
                // An open connection is closed and reopened so that this command starts on a fresh
                // connection.
                if (Connection.State == ConnectionState.Open) Connection.Close();

                Connection.Open();
                objCommand = new SqlCommand(strSQL, Connection);

                objReader = objCommand.ExecuteReader();

                // The result has only these four string columns. LockItem keeps the full
                // "code:number" form that DeleteData expects back.
                dt.Columns.Add("LockItem", System.Type.GetType("System.String"));
                dt.Columns.Add("UserName", System.Type.GetType("System.String"));
                dt.Columns.Add("MachineName", System.Type.GetType("System.String"));
                dt.Columns.Add("ActivityDesc", System.Type.GetType("System.String"));

                while (objReader.Read())
                {
                    string strActivityName;
                    // A row with a malformed LockItem still appears in the grid, only with a blank
                    // description.
                    try
                    {
                        strActivityName = GetActivityDesc(objReader["LockItem"].ToString());
                    }
                    catch
                    {
                        strActivityName = "";
                    }

                    dt.Rows.Add(new object[] { objReader["LockItem"].ToString(), objReader["UserName"].ToString(),
                                            objReader["MachineName"].ToString(), strActivityName });
                }
                // Connection is left open here. The other methods close an open connection before
                // they open it again.
                objReader.Close();
                objCommand.Dispose();
            }
            catch (Exception ex)
            {
                // Rows read before the failure stay in the returned table, so a partial list can
                // come back along with an ErrorMsg.
                strErrMsg = ex.ToString();
            }
            return dt;
        }
        //To lock the total database
        public bool LockTotalDatabase()
        {
            String strSQL;
            SqlCommand objCommand = null;
            try
            {
                // Looks for any lock other than this user's own logon row "LS:<UserID>". For
                // UserID 7, only "LS:7" is excluded, so another user's logon row or any item lock,
                // including this user's own, refuses the database lock.
                strSQL = "SELECT UserName, MachineName FROM UserLock WHERE LockItem <> @LockItem";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@LockItem", System.Data.SqlDbType.Char));
                objCommand.Parameters["@LockItem"].Value = "LS" + ":" + UserID;

                objCommand.Connection.Open();
                SqlDataReader objReader = objCommand.ExecuteReader();

                // Only the first blocking row is reported, and UserName is overwritten with that
                // other user's name. Insertlock reloads UserName from Staff, so that only matters
                // on this refusal path.
                if (objReader.Read())
                {
                    UserName = objReader["UserName"].ToString();
                    strMachineName = objReader["MachineName"].ToString();
                    ErrorMsg = "There is more than one user logged into the database.\n\n";
                    ErrorMsg += "Please ensure all other users have exited the application before continuing";
                    objReader.Close();
                    objCommand.Dispose();
                    Connection.Close();
                    return false;
                }

                objReader.Close();
                objCommand.Dispose();
                Connection.Close();

                // Claims the item given by the caller's LockCode and LockUNO. This method does not
                // set them, so LockCode must already be "DL" for IsLockedDatabase to see the row
                // afterwards. Insertlock also refuses if a DL lock already exists.
                return Insertlock();
            }
            catch (Exception ex)
            {
                // On an exception this returns false, the same value as a refused lock; only
                // ErrorMsg tells the two apart.
                ErrorMsg = ex.ToString();
                objCommand.Dispose();
                return false;
            }
        }
        //To check the database is locking or Not
        private bool IsLockedDatabase()
        {
            //Trap for the Lock of Total Database
            bool flag = false;
            String strSQL;

            SqlCommand objCommand = null;
            try
            {
                // Matches any LockItem that begins with "DL", such as "DL:0", regardless of who
                // holds it. A user who holds the DL lock is therefore also blocked by it in
                // Insertlock.
                strSQL = "SELECT UserName, MachineName FROM UserLock WHERE LockItem LIKE 'DL' + '%'";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);
                objCommand.Connection.Open();

                SqlDataReader objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    UserName = objReader["UserName"].ToString();
                    strMachineName = objReader["MachineName"].ToString();
                    // MachineName reads the strMachineName value stored on the line above, so the
                    // message names the holder's machine.
                    ErrorMsg = "Total Database has been Locked by User : " + UserName + " from Machine : " + MachineName;
                    flag = true;
                }

                objReader.Close();
                objCommand.Dispose();
                Connection.Close();
                return flag;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                objCommand.Dispose();
                // A failed check counts as locked, so Insertlock and
                // CheckIfItemAlreadyLockedBySameUser refuse rather than go ahead.
                return true;
            }
        }
        //To insert the lock
        public bool Insertlock()
        {
            string strSQL;
            SqlCommand objCommand = null;

            // The database-wide lock is checked before anything else. A refusal leaves its message
            // in ErrorMsg and does not touch the UserLock row for this item.
            if (IsLockedDatabase()) return false;

            // Both names are refreshed on every call, because earlier calls may have replaced them
            // with another user's values.
            strMachineName = GetMachineName();
            GetUserName();

            try
            {
                strSQL = "INSERT INTO UserLock (LockItem, LockType, UserID, UserName, MachineName) ";
                strSQL += "Values (@LockItem, @LockType, @UserID, @UserName, @MachineName) ";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@LockItem", System.Data.SqlDbType.VarChar));
                // Key format shared with Releaselock, CheckIfItemAlreadyLockedBySameUser and
                // GetLockedUserStatus: LockCode " CL " with LockUNO 1024 gives "CL:1024".
                objCommand.Parameters["@LockItem"].Value = LockCode.Trim() + ":" + LockUNO;

                objCommand.Parameters.Add(new SqlParameter("@LockType", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@LockType"].Value = "R"; // 'R' refers to a lock inserted by this class

                // UserID is sent as VarChar here, while Releaselock sends it as Int.
                objCommand.Parameters.Add(new SqlParameter("@UserID", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@UserId"].Value = UserID;

                objCommand.Parameters.Add(new SqlParameter("@UserName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@UserName"].Value = UserName;

                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = strMachineName;

                objCommand.Connection.Open();
                // Any exception from this insert, such as the database rejecting a second row for
                // the same item, leads to the catch, which decides the result.
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch
            {
                // A clash with a row that this same user already holds from this same machine
                // counts as success, so claiming an item twice from one workstation is allowed.
                if (CheckIfItemAlreadyLockedBySameUser(strMachineName))
                {
                    // Fills ErrorMsg with the holder's name and machine and sets MachineName to
                    // the holder's machine. This happens even on the true path, where the holder
                    // is this workstation.
                    GetLockedUserStatus();
                    objCommand.Dispose();
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                    return true;
                }
                else
                {
                    // Refused: ErrorMsg ends with "is already working on ", so callers such as the
                    // IsWIP methods can append what the item is.
                    GetLockedUserStatus();
                    objCommand.Dispose();
                    if (Connection.State == ConnectionState.Open)
                    {
                        Connection.Close();
                    }
                    return false;
                }
            }
        }
        /// <summary>
        /// Tests ownership without inserting. It returns false when a DL lock exists, when the
        /// check fails, or when the item is free or held by someone else.
        /// </summary>
        public bool CheckIfItemAlreadyLockedBySameUser()
        {
            if (IsLockedDatabase()) return false;
            strMachineName = GetMachineName();
            if (CheckIfItemAlreadyLockedBySameUser(strMachineName))
            {
                // On true, ErrorMsg and MachineName describe this workstation's own existing lock.
                GetLockedUserStatus();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To Insert only the version into ApplicationVersion table</para>
        /// </summary>
        /// <returns>
        /// </returns>
        public bool InsertApplicationVersion()
        {
            string strSQL;
            SqlCommand objCommand = null;

            // Machine and user names are refreshed before the insert; UserName is loaded from
            // Staff but is not written to ApplicationVersion.
            strMachineName = GetMachineName();
            GetUserName();

            try
            {
                // The caller must set Version, Version2, LastAccessedOn and LastAccessedBy first;
                // all four are written as they stand.
                strSQL = "INSERT INTO ApplicationVersion (MachineName, Version, Version2,LastAccessedOn,LastAccessedBy) ";
                strSQL += "Values (@MachineName, @Version, @Version2,@LastAccessedOn,@LastAccessedBy) ";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);
                if (strMachineName.Trim().Length > 40)
                    strMachineName = strMachineName.Substring(0, 39);
                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = strMachineName;

                objCommand.Parameters.Add(new SqlParameter("@Version", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@Version"].Value = strVersion;

                objCommand.Parameters.Add(new SqlParameter("@Version2", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@Version2"].Value = strVersion2;

                objCommand.Parameters.Add(new SqlParameter("@LastAccessedOn", System.Data.SqlDbType.DateTime));
                objCommand.Parameters["@LastAccessedOn"].Value = dtLastAccessedOn;

                objCommand.Parameters.Add(new SqlParameter("@LastAccessedBy", System.Data.SqlDbType.Int));
                objCommand.Parameters["@LastAccessedBy"].Value = intLastAccessedBy;
                objCommand.Connection.Open();
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch
            {
                // Failure is reported only through the false result, and ErrorMsg is left
                // unchanged.
                objCommand.Dispose();
                Connection.Close();
                return false;
            }

        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To update the details for the current machine if for an particular machine record is exist</para>
        /// </summary>
        /// <returns>
        /// </returns>

        public bool UpdateApplicationVersion()
        {
            string strSQL;
            SqlCommand objCommand = null;

            strMachineName = GetMachineName();
            try
            {
                // Only Version2 and the last-access fields change; the Version column keeps the
                // value written by InsertApplicationVersion.
                strSQL = "UPDATE ApplicationVersion SET Version2=@Version2,LastAccessedOn=@LastAccessedOn,LastAccessedBy=@LastAccessedBy where MachineName=@MachineName ";



                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);
                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = strMachineName;

                objCommand.Parameters.Add(new SqlParameter("@Version2", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@Version2"].Value = strVersion2;

                objCommand.Parameters.Add(new SqlParameter("@LastAccessedOn", System.Data.SqlDbType.DateTime));
                objCommand.Parameters["@LastAccessedOn"].Value = dtLastAccessedOn;

                objCommand.Parameters.Add(new SqlParameter("@LastAccessedBy", System.Data.SqlDbType.Int));
                objCommand.Parameters["@LastAccessedBy"].Value = intLastAccessedBy;
                objCommand.Connection.Open();
                // The count of affected rows is not checked, so this returns true even when no row
                // exists for the machine. IsExist reports whether such a row exists.
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch
            {
                objCommand.Dispose();
                Connection.Close();
                return false;
            }

        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To check the record is exists or not for a particular machine</para>
        /// </summary>
        /// <returns>
        /// true-if the record exists
        /// false- if record not exists
        /// </returns>
        public bool IsExist()
        {
            string strSQL = "";
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;
            bool blnIsExist = false;

            strMachineName = GetMachineName();
            // A count query always returns one row, so the answer depends only on whether the
            // count is above zero.
            strSQL = "Select count(*) as CNT from ApplicationVersion where MachineName=@MachineName ";

            try
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                // Connection is opened before the command is built; unlike most methods it is not
                // closed again on return.
                Connection.Open();
                objCommand = new SqlCommand(strSQL, sqlConn);
                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = strMachineName;

                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    if (Convert.ToInt32(objReader["CNT"]) > 0)
                        blnIsExist = true;
                    else
                        blnIsExist = false;
                }
                objCommand.Dispose();
                objReader.Close();
                return blnIsExist;
            }
            catch (SqlException)
            {
                if (objCommand != null) objCommand.Dispose();
                if (objReader != null) objReader.Close();
                return false;
            }

        }
        /// <summary>
        /// This Function is opened for the use of internal classes only
        /// </summary>
        /// <para>DESCRIPTION: This function is responsible for checking whether the existing Lock is exist
        /// in the Lock table and it confirms that item is Locked by the same user and System
        /// </para>
        /// <returns>
        /// this Function return result as true or false depending upon the existing of the lock in the same machine
        /// <paramref name="MachineName"></paramref>
        /// </returns>
        private bool CheckIfItemAlreadyLockedBySameUser(string MachineName)
        {
            string strSQL;
            bool blnRet = false;
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;

            try
            {
                strSQL = "SELECT Count(LockItem) As TotRec FROM UserLock ";
                // All three must match: the exact item key, this UserID and the given machine
                // text. The same user on another machine, or another user on this machine, gives
                // false.
                strSQL += "WHERE LockItem = @LockItem AND UserID = @UserID AND MachineName = @MachineName ";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@LockItem", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@LockItem"].Value = LockCode.Trim() + ":" + LockUNO;

                objCommand.Parameters.Add(new SqlParameter("@UserID", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@UserId"].Value = UserID;

                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = MachineName;

                objCommand.Connection.Open();
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    // The DBNull test is a guard; Count returns 0 rather than null when no rows
                    // match.
                    if (objReader["TotRec"] != DBNull.Value && Convert.ToInt32(objReader["TotRec"]) > 0)
                    {
                        blnRet = true;
                    }
                }
                objReader.Close();
                objCommand.Dispose();
                Connection.Close();
                return blnRet;
            }
            catch
            {
                if (objReader != null && !objReader.IsClosed)
                {
                    objReader.Close();
                }
                objCommand.Dispose();
                return blnRet;
            }
        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To delete the Lock details from the table when it is user itself logged in machine</para>
        /// </summary>
        /// <returns>
        /// true-if the lock is released
        /// false- if the lock is not released
        /// </returns>
        public bool Releaselock()
        {
            string strSQL;
            SqlCommand objCommand = null;

            try
            {
                // Deletes only this user's row for the item from this machine. Another user's lock
                // on the same item is left alone.
                strSQL = "DELETE FROM USERLOCK WHERE MachineName = @MachineName AND UserID=@UserID AND ";
                strSQL += "LockItem = @LockItem ";

                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@UserID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@UserID"].Value = UserID;

                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = GetMachineName();

                objCommand.Parameters.Add(new SqlParameter("@LockItem", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@LockItem"].Value = LockCode.Trim() + ":" + LockUNO;

                objCommand.Connection.Open();
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
                Connection.Close();
                // Returns true even when no row matched, because the deleted count is not checked.
                return true;
            }
            catch (Exception ex)
            {
                objCommand.Dispose();
                ErrorMsg = ex.ToString();
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                return false;
            }
        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To delete the Lock details of other user from the table with respect to machine name and locked item</para>
        /// </summary>
        /// <param name="strMachineName">Current workstation machine Name of the user as String</param>
        /// <param name="strLockItem">Current locked Item as String</param>
        /// <returns>
        /// true-if the lock is deleted
        /// false- if the lock is not deleted
        /// </returns>
        public bool DeleteData(string strMachineName, string strLockItem)
        {
            string strSQL;
            SqlCommand objCommand = null;

            try
            {
                // Any UserID matches, so this can clear another user's lock; true is returned
                // whether or not a row was deleted.
                strSQL = "DELETE FROM USERLOCK WHERE MachineName = @MachineName AND LockItem = @LockItem ";

                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = strMachineName;

                objCommand.Parameters.Add(new SqlParameter("@LockItem", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@LockItem"].Value = strLockItem;

                objCommand.Connection.Open();
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (Exception ex)
            {
                objCommand.Dispose();
                ErrorMsg = ex.ToString();
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                return false;
            }
        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To delete all the active locks</para>
        /// </summary>
        /// <returns>
        /// true-if the lock is deleted
        /// false- if the lock is not deleted
        /// </returns>
        public bool InitializeLockTable()
        {
            string strSQL;
            SqlCommand objCommand = null;

            try
            {
                strSQL = "DELETE FROM USERLOCK ";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);
                objCommand.Connection.Open();
                objCommand.ExecuteNonQuery();

                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                objCommand.Dispose();
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To delete all the locks where Machine name is logged</para>
        /// </summary>
        /// <param name="MachineName">Current workstation machine Name of the user to delete his all locks</param>
        /// <returns>
        /// true-if the lock is deleted
        /// false- if the lock is not deleted
        /// </returns>
        public bool RemoveUnNecessaryLock(string MachineName)
        {
            string strSQL;
            SqlCommand objCommand = null;

            try
            {
                strSQL = "DELETE FROM USERLOCK WHERE MachineName = @MachineName";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);
                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = MachineName;

                objCommand.Connection.Open();
                objCommand.ExecuteNonQuery();

                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                objCommand.Dispose();
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                return false;
            }
        }
        /// <summary>
        /// This Function is opened for the use of external classes 
        /// <para>Description: To delete all the locks based on user logged in machine name and UserID</para>
        /// </summary>
        /// <param name="MachineName">Current workstation machine Name of the user as String</param>
        /// <param name="UserID">Current logged user Id as Integer</param>
        /// <returns>
        /// true-if the lock is deleted
        /// false- if the lock is not deleted
        /// </returns>
        public bool RemoveUnNecessaryLock(string MachineName, int UserID)
        {
            string strSQL;
            SqlCommand objCommand = null;

            try
            {
                strSQL = "DELETE FROM USERLOCK WHERE MachineName = @MachineName AND UserID = @UserID";

                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@MachineName", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@MachineName"].Value = MachineName;

                objCommand.Parameters.Add(new SqlParameter("@UserID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@UserID"].Value = (int)UserID;

                objCommand.Connection.Open();
                objCommand.ExecuteNonQuery();
                objCommand.Dispose();
                Connection.Close();
                return true;
            }
            catch (Exception ex)
            {
                objCommand.Dispose();
                ErrorMsg = ex.ToString();
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
                return false;
            }
        }
        //To get the locked user name and machine name for locked item
        private void GetLockedUserStatus()
        {
            string strSQL;
            SqlDataReader objReader = null;
            SqlCommand objCommand = null;

            try
            {
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }

                // Reads the first row holding this item. If none is found, for example because the
                // insert failed for another reason, ErrorMsg keeps whatever it held before.
                strSQL = "Select UserName, MachineName From UserLock Where LockItem = @LockItem ";
                objCommand = new SqlCommand(strSQL, sqlConn);

                objCommand.Parameters.Add(new SqlParameter("@LockItem", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@LockItem"].Value = LockCode.Trim() + ":" + LockUNO;

                objCommand.Connection.Open();
                objReader = objCommand.ExecuteReader();
                if (objReader.Read())
                {
                    // The message deliberately ends with "is already working on ", so callers
                    // append what the item is.
                    ErrorMsg = "User : " + Convert.ToString(objReader["UserName"]) + " from Machine : ";
                    ErrorMsg += Convert.ToString(objReader["MachineName"]);
                    ErrorMsg += "\n\nis already working on ";
                    // Overwrites MachineName with the holder's machine, so after a refusal
                    // MachineName no longer names this computer.
                    strMachineName = Convert.ToString(objReader["MachineName"]);
                }
                objReader.Close();
                objCommand.Dispose();
                Connection.Close();
            }
            catch (Exception ex)
            {
                if (objReader != null) objReader.Close();
                if (objCommand != null) objCommand.Dispose();
                ErrorMsg = ex.ToString();
                if (Connection.State == ConnectionState.Open)
                {
                    Connection.Close();
                }
            }
        }
        private bool looged()
        {
            return true;
        }


        //This function will return true if locked. 
        public bool IsWIPBatchLockedForAlloc(string TranType, int BatchNo)
        {
            bool flag;
            int intClientID;
            string strSQL;
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;
            SqlConnection localSqlConn = null;
            try
            {

                // Rows with ClientID 0 or below are skipped by the query; DISTINCT ensures each
                // client is tested once.
                strSQL = "SELECT DISTINCT CLIENTID FROM WIP WHERE BatchID = @BatchID ";
                strSQL = strSQL + "AND TranType = @TranType AND CLIENTID > 0 ORDER BY CLIENTID ";

                // A separate connection keeps the reader open while Insertlock and Releaselock
                // close and reopen the shared Connection in each pass of the loop.
                localSqlConn = new SqlConnection(sqlConn.ConnectionString);


                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                objCommand = new SqlCommand(strSQL, localSqlConn);
                objCommand.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = BatchNo;
                objCommand.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = TranType;
                objCommand.Connection.Open();

                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    if (!(objReader["ClientID"] == DBNull.Value))
                    {
                        intClientID = Convert.ToInt32(objReader["ClientID"]);
                        // Tests the client allocation lock "CA:<client>". For batch 12 with
                        // clients 3 and 8, if client 3 is free it is claimed and released, and if
                        // client 8 is held elsewhere the method returns true.
                        this.strLockCode = "CA";
                        this.lngLockUNO = intClientID;
                        // Insertlock also returns true when this user on this machine already
                        // holds the same item. In that case the existing row is kept and not
                        // released.
                        bool blnAlreadyHeld = this.CheckIfItemAlreadyLockedBySameUser(GetMachineName());
                        flag = this.Insertlock();
                        if (flag)
                        {
                            if (!blnAlreadyHeld) this.Releaselock();
                        }
                        else
                        {
                            // ErrorMsg normally ends with "is already working on ", so the full
                            // text reads "... is already working on a Client of this Batch ".
                            ErrorMsg += "a Client of this Batch ";
                            objReader.Close();
                            objCommand.Dispose();
                            localSqlConn.Close();
                            // Stops at the first blocked client, so later clients are not tested.
                            return true;
                        }
                    }

                }
                objReader.Close();
                objCommand.Dispose();
                localSqlConn.Close();
                return false;

            }
            catch (Exception ex)
            {
                // Any failure counts as locked, so the caller blocks the allocation.
                ErrorMsg = ex.ToString();
                objCommand.Dispose();

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                return true;
            }
        }

        //This function will return true if locked. 
        public bool IsWIPBatchLockedForAlloc(string TranType, int BatchNo, int intClientID)
        {
            bool flag;
            String strSQL;
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;
            SqlConnection localSqlConn = null;

            try
            {

                strSQL = "SELECT DISTINCT CLIENTID FROM WIP WHERE BatchID = @BatchID ";
                // The equality filter on CLIENTID means the loop sees at most one row.
                strSQL = strSQL + "AND TranType = @TranType AND CLIENTID = @CLIENTID ORDER BY CLIENTID ";

                localSqlConn = new SqlConnection(sqlConn.ConnectionString);

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                objCommand = new SqlCommand(strSQL, localSqlConn);
                objCommand.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = BatchNo;
                objCommand.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = TranType;

                objCommand.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@CLIENTID"].Value = intClientID;

                objCommand.Connection.Open();

                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    if (!(objReader["ClientID"] == DBNull.Value))
                    {
                        // The value read equals the intClientID filter value, so the parameter is
                        // simply reassigned.
                        intClientID = Convert.ToInt32(objReader["ClientID"]);
                        this.strLockCode = "CA";
                        this.lngLockUNO = intClientID;
                        bool blnAlreadyHeld = this.CheckIfItemAlreadyLockedBySameUser(GetMachineName());
                        flag = this.Insertlock();
                        if (flag)
                        {
                            if (!blnAlreadyHeld) this.Releaselock();
                        }
                        else
                        {
                            // Appends to the holder message from GetLockedUserStatus, giving "...
                            // is already working on this Client".
                            ErrorMsg += "this Client";
                            objReader.Close();
                            objCommand.Dispose();
                            localSqlConn.Close();
                            return true;
                        }
                    }

                }
                objReader.Close();
                objCommand.Dispose();
                localSqlConn.Close();
                return false;

            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                objCommand.Dispose();

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                return true;
            }
        }

        //This function will return true if locked. 
        public bool IsWIPBatchLockedForAlloc(string TranType, int BatchNo, int StaffID, int YearPrefix)
        {
            bool flag;
            String strSQL;
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;
            SqlConnection localSqlConn = null;

            try
            {

                strSQL = "SELECT DISTINCT CLIENTID FROM WIP WHERE BatchID = @BatchID ";
                // Same test as the two-argument overload, limited to one staff member and year
                // prefix within the batch.
                strSQL = strSQL + "AND StaffID = @StaffID AND YrPrefix = @YrPrefix ";
                strSQL = strSQL + "AND TranType = @TranType AND CLIENTID > 0 ORDER BY CLIENTID ";


                localSqlConn = new SqlConnection(sqlConn.ConnectionString);

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                objCommand = new SqlCommand(strSQL, localSqlConn);
                objCommand.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = BatchNo;
                objCommand.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@StaffID"].Value = StaffID;
                objCommand.Parameters.Add(new SqlParameter("@YrPrefix", System.Data.SqlDbType.Int));
                objCommand.Parameters["@YrPrefix"].Value = YearPrefix;
                objCommand.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = TranType;


                objCommand.Connection.Open();

                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    if (!(objReader["ClientID"] == DBNull.Value))
                    {
                        // The lock key uses only the client id, so one client is tested once here
                        // even if it appears under several staff members elsewhere.
                        int intClientID = Convert.ToInt32(objReader["ClientID"]);
                        this.strLockCode = "CA";
                        this.lngLockUNO = intClientID;
                        bool blnAlreadyHeld = this.CheckIfItemAlreadyLockedBySameUser(GetMachineName());
                        flag = this.Insertlock();
                        if (flag)
                        {
                            if (!blnAlreadyHeld) this.Releaselock();
                        }
                        else
                        {
                            ErrorMsg += "a Client of this Batch ";
                            objReader.Close();
                            objCommand.Dispose();
                            localSqlConn.Close();
                            return true;
                        }
                    }

                }
                objReader.Close();
                objCommand.Dispose();
                localSqlConn.Close();
                return false;

            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                objCommand.Dispose();

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                return true;
            }
        }


        //This function will return true if locked. 
        public bool IsWIPBatchLockedForAlloc(string TranType, int BatchNo, int StaffID, int YearPrefix, int intClientID)
        {
            bool flag;
            String strSQL;
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;
            SqlConnection localSqlConn = null;

            try
            {

                strSQL = "SELECT DISTINCT CLIENTID FROM WIP WHERE BatchID = @BatchID ";
                strSQL = strSQL + "AND StaffID = @StaffID AND YrPrefix = @YrPrefix ";
                strSQL = strSQL + "AND TranType = @TranType AND CLIENTID =@CLIENTID ORDER BY CLIENTID ";


                localSqlConn = new SqlConnection(sqlConn.ConnectionString);

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                objCommand = new SqlCommand(strSQL, localSqlConn);
                objCommand.Parameters.Add(new SqlParameter("@BatchID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@BatchID"].Value = BatchNo;
                objCommand.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@StaffID"].Value = StaffID;
                objCommand.Parameters.Add(new SqlParameter("@YrPrefix", System.Data.SqlDbType.Int));
                objCommand.Parameters["@YrPrefix"].Value = YearPrefix;
                objCommand.Parameters.Add(new SqlParameter("@CLIENTID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@CLIENTID"].Value = intClientID;
                objCommand.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                objCommand.Parameters["@TranType"].Value = TranType;

                objCommand.Connection.Open();

                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    if (!(objReader["ClientID"] == DBNull.Value))
                    {
                        int intClientRef = Convert.ToInt32(objReader["ClientID"]);
                        this.strLockCode = "CA";
                        // Uses the intClientID parameter, which equals the value read because the
                        // query filters on CLIENTID = @CLIENTID.
                        this.lngLockUNO = intClientID;
                        bool blnAlreadyHeld = this.CheckIfItemAlreadyLockedBySameUser(GetMachineName());
                        flag = this.Insertlock();
                        if (flag)
                        {
                            if (!blnAlreadyHeld) this.Releaselock();
                            objReader.Close();
                            objCommand.Dispose();
                            localSqlConn.Close();
                            // Returns after the first row, since the filter allows at most one
                            // distinct client.
                            return false;
                        }
                        else
                        {
                            ErrorMsg += "this Client";
                            objReader.Close();
                            objCommand.Dispose();
                            localSqlConn.Close();
                            return true;
                        }
                    }

                }
                objReader.Close();
                objCommand.Dispose();
                localSqlConn.Close();
                return false;

            }
            catch (Exception ex)
            {
                ErrorMsg = ex.ToString();
                objCommand.Dispose();

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                return true;
            }
        }

        //This function will return true if locked. 
        public bool IsWIPLockedForEdit(int ClientID)
        {
            bool flag;
            int intBatchID;
            int intStaffID;
            int intYrPrefix;
            String strSQL;
            String strTranType;
            SqlCommand objCommand = null;
            SqlDataReader objReader = null;
            SqlConnection localSqlConn = null;
            try
            {
                strSQL = "SELECT DISTINCT BatchID, StaffID, YrPrefix, TranType  ";
                strSQL = strSQL + "FROM WIP WHERE ClientID = @ClientID ";
                // Only these three transaction types are tested; other types in WIP are ignored.
                strSQL = strSQL + "AND TranType IN ('Time','Expense','Journal') ORDER BY BatchID ";


                localSqlConn = new SqlConnection(sqlConn.ConnectionString);

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                objCommand = new SqlCommand(strSQL, localSqlConn);
                objCommand.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
                objCommand.Parameters["@ClientID"].Value = ClientID;

                objCommand.Connection.Open();

                objReader = objCommand.ExecuteReader();
                while (objReader.Read())
                {
                    // Rows with a null BatchID are skipped. A null StaffID or YrPrefix makes
                    // Convert.ToInt32 throw, and the catch then reports locked.
                    if (!(objReader["BatchID"] == DBNull.Value))
                    {
                        intBatchID = Convert.ToInt32(objReader["BatchID"]);
                        intStaffID = Convert.ToInt32(objReader["StaffID"]);
                        intYrPrefix = Convert.ToInt32(objReader["YrPrefix"]);
                        strTranType = Convert.ToString(objReader["TranType"]);

                        if (strTranType == "Time")
                        {
                            // The staff id and year prefix are joined into the code: staff 5,
                            // prefix 24 and batch 301 give "TS524:301". GetLockDescription does
                            // not know such codes, so the grid shows no description for them.
                            this.strLockCode = "TS" + intStaffID.ToString() + intYrPrefix.ToString();
                            this.lngLockUNO = intBatchID;
                            flag = this.Insertlock();
                            if (flag)
                            {
                                // The test lock is released straight away; only the refusal case
                                // matters to the result.
                                this.Releaselock();
                            }
                            else
                            {
                                ErrorMsg += "a WIP allocated in this Write-Off";
                                objReader.Close();
                                objCommand.Dispose();
                                localSqlConn.Close();
                                // flag is false here, so this returns true.
                                return !flag;
                            }
                        }
                        else if (strTranType == "Expense")
                        {
                            // Expense batches use the same scheme with "OL", for example
                            // "OL524:301".
                            this.strLockCode = "OL" + intStaffID.ToString() + intYrPrefix.ToString();
                            this.lngLockUNO = intBatchID;
                            flag = this.Insertlock();
                            if (flag)
                            {
                                this.Releaselock();
                            }
                            else
                            {
                                ErrorMsg += "a WIP allocated in this Write-Off";
                                objReader.Close();
                                objCommand.Dispose();
                                localSqlConn.Close();
                                return !flag;
                            }
                        }
                        else if (strTranType == "Journal")
                        {
                            // Journal batches use a plain "WJ" code keyed by batch only, for
                            // example "WJ:301".
                            this.strLockCode = "WJ";
                            this.lngLockUNO = intBatchID;
                            flag = this.Insertlock();
                            if (flag)
                            {
                                this.Releaselock();
                            }
                            else
                            {
                                ErrorMsg += "a WIP allocated in this Write-Off";
                                objReader.Close();
                                objCommand.Dispose();
                                localSqlConn.Close();
                                return !flag;
                            }

                        }
                    }
                }
                objReader.Close();
                objCommand.Dispose();
                localSqlConn.Close();
                // Reached when every batch could be claimed, or when the client has no matching
                // WIP rows.
                return false;

            }
            catch (Exception ex)
            {
                // Any failure counts as locked, so the caller blocks the edit.
                ErrorMsg = ex.ToString();
                objCommand.Dispose();

                if (localSqlConn.State == ConnectionState.Open)
                {
                    localSqlConn.Close();
                }

                return true;
            }
        }
        //To get the current user
        public long UserID
        {
            get
            {
                return lngUserID;
            }
            set
            {
                lngUserID = value;
            }
        }
        public string UserName
        {
            get
            {
                return strUserName;
            }
            set
            {
                strUserName = value;
            }
        }
        /// <summary>
        /// The shared connection that most methods close, reopen and close per command. The IsWIP
        /// methods copy only its ConnectionString into their own connection.
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return sqlConn;
            }
            set
            {
                sqlConn = value;
            }
        }
        /// <summary>
        /// Trimmed before use in a key. The IsWIP methods overwrite it with "CA", "TS…", "OL…" or
        /// "WJ".
        /// </summary>
        public string LockCode
        {
            get
            {
                return strLockCode;
            }
            set
            {
                strLockCode = value;
            }
        }
        /// <summary>
        /// Second half of the lock key; the IsWIP methods overwrite it with a client or batch id.
        /// </summary>
        public long LockUNO
        {
            get
            {
                return lngLockUNO;
            }
            set
            {
                lngLockUNO = value;
            }
        }
        /// <summary>
        /// Holds the result of the most recent failing call. A successful call usually leaves the
        /// old text in place, so check the return value before reading this.
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return strErrMsg;
            }
            set
            {
                strErrMsg = value;
            }
        }

        /// <summary>
        /// Read-only. After a successful Insertlock it names this computer; after a refusal it
        /// names the holder's machine; after LockTotalDatabase refuses it names the first other
        /// user's machine.
        /// </summary>
        public string MachineName
        {
            get
            {
                return strMachineName;
            }
        }
        /// <summary>
        /// Written only by InsertApplicationVersion; UpdateApplicationVersion leaves the stored
        /// Version unchanged.
        /// </summary>
        public string Version
        {
            get
            {
                return strVersion;
            }
            set
            {
                strVersion = value;
            }
        }
        /// <summary>
        /// Written by both InsertApplicationVersion and UpdateApplicationVersion.
        /// </summary>
        public string Version2
        {
            get
            {
                return strVersion2;
            }
            set
            {
                strVersion2 = value;
            }
        }
        /// <summary>
        /// Sent as a SQL datetime by both ApplicationVersion methods.
        /// </summary>
        public DateTime LastAccessedOn
        {
            get
            {
                return dtLastAccessedOn;
            }
            set
            {
                dtLastAccessedOn = value;
            }
        }
        /// <summary>
        /// Sent as an Int by both ApplicationVersion methods.
        /// </summary>
        public int LastAccessedBy
        {
            get
            {
                return intLastAccessedBy;
            }
            set
            {
                intLastAccessedBy = value;
            }
        }
    }
}
