/*
 * Handles the rows of the Category table whose GroupID is "SUPP": it adds them, renames them,
 * deletes them, lists them and finds one by ID. A caller sets Connection and whichever of
 * Description, OldDescription, UserID and ID the operation reads, then calls a public method; on
 * failure the method returns false (or an empty string) and leaves the reason in ErrorMsg. Insert,
 * update and delete first run a private Validate overload that counts matching descriptions, then
 * reopen the same connection and write inside a transaction. The connection, command and
 * transaction live in fields reused by every call, so one instance should run one operation at a
 * time.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using DevExpress.XtraEditors;

namespace VelroZo
{
	 /// <summary>
	 /// Connection must be set before any method runs, because every path that reaches the database
	 /// dereferences sqlConn without a null check.
	 /// </summary>
	 public class SupplierCategory
	{
        /// <summary>
        /// Read only by the parameterless FetchData, which looks a row up by this value; it stays 0
        /// unless the caller sets ID.
        /// </summary>
        private int intID = 0;
        private string strDescName;
        /// <summary>
        /// The row's current description before a rename; UpdateData finds the row to change by
        /// this value, and Description becomes the new text.
        /// </summary>
        private string strOldDescName;
        /// <summary>
        /// Written to CreatedBy and LastChangedBy on insert, and to LastChangedBy on update.
        /// </summary>
        private int intUserID;
        /// <summary>
        /// Set only on failure and never cleared, so after a successful call it may still hold text
        /// from an earlier failure.
        /// </summary>
        private string strErrMsg;
        /// <summary>
        /// Shared by every method; each one closes it when finished.
        /// </summary>
        private SqlConnection sqlConn;
        private SqlCommand sqlComm;
        /// <summary>
        /// Holds the transaction of the latest insert, update or delete, which is disposed in that
        /// method's finally block.
        /// </summary>
        private SqlTransaction sqlTran;

        public int ID
        {
            set
            {
                this.intID = value;
            }
            get
            {
                return intID;
            }
        }
		public string Description
		{
            set
            {
                this.strDescName = value;
            }
            get
            {
                return strDescName;
            }
		}

        public string OldDescription
        {
            set
            {
                this.strOldDescName = value;
            }
            get
            {
                return strOldDescName;
            }
        }        
        
		public int UserID
		{
            set
            {
                this.intUserID = value;
            }
            get
            {
                return intUserID;
            }
		}

        /// <summary>
        /// Write-only, because the class only borrows a connection the caller owns and never
        /// exposes it again.
        /// </summary>
        public SqlConnection Connection
        {
            set
            {
                sqlConn = value;
            }
        }

        public string ErrorMsg
        {
            get
            {
                return strErrMsg;
            }
        }


        /// <summary>
        ///		Checking for insert record
        /// </summary>
        private bool Validate()
        {
            bool bolRtn = true;

            // Description must be non-null, since Trim is called on it; a name made only of spaces
            // counts as missing.
            if (Description.Trim() == "")
            {
                this.strErrMsg = "Category Name Missing";
                bolRtn = false;
            }

            if (bolRtn == false)
            {
                return bolRtn;
            }

            // Starts as null so the finally block can tell whether ExecuteReader got far enough to
            // need closing.
            SqlDataReader dtrLstData = null;
            try
            {
                // Any open connection is closed first so the Open call below cannot fail on a
                // connection that is already open.
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }

                string strSQL = "SELECT COUNT(Description) AS CNT FROM Category ";
                // The duplicate check covers only the supplier group, so a name already used under
                // another GroupID does not block the insert.
                strSQL += "WHERE Description = @Description AND GroupID = @GroupID";

                sqlComm = new SqlCommand(strSQL, sqlConn);

                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                // The check uses the trimmed name, while InsertData stores Description as given;
                // for " Bulk", the query looks for "Bulk" but the insert writes " Bulk".
                sqlComm.Parameters["@Description"].Value = Description.Trim();
                sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "SUPP";
                sqlConn.Open();
                dtrLstData = sqlComm.ExecuteReader();
                if (dtrLstData.Read())
                {
                    // For example, if "Bulk" already exists under SUPP, CNT is 1 and the insert is
                    // refused with "This category already exists".
                    if (Convert.ToInt32(dtrLstData["CNT"]) > 0)
                    {
                        this.strErrMsg = "This category already exists";
                        bolRtn = false;
                    }
                }
            }
            catch (SqlException sqlexc)
            {
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
            }
            finally
            {
                if (dtrLstData != null)
                {
                    dtrLstData.Close();
                }
                sqlConn.Close();
                sqlComm.Dispose();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return bolRtn;
        }

        /// <summary>
        ///		Checking for delete record
        /// </summary>
        private bool Validate(string strDelCode)
        {
            // Validates a delete by checking that the named category exists; a blank name is
            // rejected before any database access.
            if (strDelCode.Trim() == "")
            {
                this.strErrMsg = "Category Name Missing";
                return false;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlDataReader dtrLstData = null;
            bool bolRtn = true;
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
                string strSQL = "SELECT COUNT(Description) AS CNT FROM Category ";
                strSQL += "WHERE Description = @Description AND GroupID = @GroupID ";

                sqlComm = new SqlCommand(strSQL, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                // The name is not trimmed here, matching DeleteData, which deletes by the same
                // untrimmed Description.
                sqlComm.Parameters["@Description"].Value = strDelCode;
                sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "SUPP";

                sqlConn.Open();
                dtrLstData = sqlComm.ExecuteReader();
                if (dtrLstData.Read())
                {
                    // A count of zero means there is nothing to delete, and the method reports
                    // "Category not Found".
                    if (!(Convert.ToInt32(dtrLstData["CNT"]) > 0))
                    {
                        this.strErrMsg = "Category not Found";
                        bolRtn = false;
                    }
                }
                else
                {
                    bolRtn = false;
                    this.strErrMsg = "Record not Found";
                }
            }
            catch (SqlException sqlexc)
            {
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
            }
            finally
            {
                if (dtrLstData != null)
                {
                    dtrLstData.Close();
                }
                sqlConn.Close();
                sqlComm.Dispose();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return bolRtn;
        }


        /// <summary>
        ///		Checking for update record
        /// </summary>
        private bool Validate(string strOldCode, string strNewCode)
        {
            // Both names are required, and either one being blank gives the same message.
            if (strNewCode.Trim() == "")
            {
                this.strErrMsg = "Category Name Missing";
                return false;
            }
            if (strOldCode.Trim() == "")
            {
                this.strErrMsg = "Category Name Missing";
                return false;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlDataReader dtrLstData = null;
            bool bolRtn = true;
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
                string strSQL = "SELECT COUNT(Description) AS CNT FROM Category ";
                strSQL += "WHERE Description = @Description AND GroupID = @GroupID";

                sqlComm = new SqlCommand(strSQL, sqlConn);

                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                // The first query only confirms that the row being renamed exists, using the old
                // name untrimmed, just as UpdateData's WHERE clause does.
                sqlComm.Parameters["@Description"].Value = strOldCode;
                sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "SUPP";

                sqlConn.Open();
                dtrLstData = sqlComm.ExecuteReader();

                if (dtrLstData.Read())
                {
                    if (!(Convert.ToInt32(dtrLstData["CNT"]) > 0))
                    {
                        this.strErrMsg = "Category not Found";
                        bolRtn = false;
                    }
                }
                else
                {
                    bolRtn = false;
                    this.strErrMsg = "Record not Found";
                }
            }
            catch (SqlException sqlexc)
            {
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
            }
            finally
            {
                if (dtrLstData != null)
                {
                    dtrLstData.Close();
                }
                sqlConn.Close();
                sqlComm.Dispose();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            // If the old name is missing or the query failed, the method stops here and the
            // duplicate check is skipped.
            if (bolRtn == false)
            {
                return bolRtn;
            }

            // The duplicate check runs only when the trimmed names differ; renaming "Bulk" to
            // "Bulk " skips it, and UpdateData then only refreshes the LastChanged fields and the
            // stored text.
            if (strOldCode.Trim() != strNewCode.Trim())
            {
                try
                {
                    if (sqlConn.State != ConnectionState.Closed)
                    {
                        sqlConn.Close();
                    }
                    string strSQL = "SELECT COUNT(Description) AS CNT FROM Category ";
                    strSQL += "WHERE Description = @Description AND GroupID = @GroupID";

                    sqlComm = new SqlCommand(strSQL, sqlConn);

                    sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                    // The new name is checked trimmed, so "Bulk " collides with an existing
                    // "Bulk".
                    sqlComm.Parameters["@Description"].Value = strNewCode.Trim();
                    sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                    sqlComm.Parameters["@GroupID"].Value = "SUPP";
                    sqlConn.Open();
                    dtrLstData = sqlComm.ExecuteReader();
                    if (dtrLstData.Read())
                    {
                        if (Convert.ToInt32(dtrLstData["CNT"]) > 0)
                        {
                            this.strErrMsg = "This category already exists";
                            bolRtn = false;
                        }
                    }
                }
                catch (SqlException sqlexc)
                {
                    this.strErrMsg = sqlexc.Message;
                    bolRtn = false;
                }
                finally
                {
                    dtrLstData.Close();
                    sqlConn.Close();
                    sqlComm.Dispose();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                }
            }
            return bolRtn;
        }
        

        /// <summary>
		///		Inserting a Record
		/// </summary>
		public bool InsertData()
		{
            // Validate leaves the connection closed on every path, so the write below always opens
            // it itself.
            if (!Validate())
            {
                return false;
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			bool bolRtn = true;
			try
			{
				string strSQL = "INSERT INTO Category (GroupID, Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
				strSQL += "VALUES (@GroupID, @Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
				
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				// A single statement runs inside the transaction; it is committed on success or
				// rolled back in the catch block.
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand(strSQL,sqlConn );			
				sqlComm.Transaction = sqlTran;

				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

				sqlComm.Parameters["@GroupID"].Value = "SUPP";
				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				// CreatedOn and LastChangedOn each call DateTime.Now separately, so the two stored
				// times can differ slightly.
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;

				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException sqlexc)
			{
				// Only a SqlException is caught and rolled back; any other exception passes
				// through the finally block to the caller.
				sqlTran.Rollback();
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
			}
            finally
            {
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return bolRtn;
		}
		
		/// <summary>
		///		Updatinng Data
		/// </summary>
		public bool UpdateData()
		{
            // The old name identifies the row, and the new name is checked for clashes within the
            // supplier group.
            if (!Validate(this.OldDescription, this.Description))
            {
                return false;
            }
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			bool bolRtn = true;
			try
			{
                string strSQL = "UPDATE Category SET Description = @Description, ";
				strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                // Matches on the old description within the supplier group, so every row in that
                // group with that description is changed.
                strSQL += "WHERE Description = @OldDescription AND GroupID = @GroupID";

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				
                sqlTran = sqlConn.BeginTransaction();
				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Transaction = sqlTran;

				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@OldDescription", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

				// The new Description is stored exactly as given; only the validation compares
				// trimmed text.
				sqlComm.Parameters["@Description"].Value = Description;
                sqlComm.Parameters["@GroupID"].Value = "SUPP";
                sqlComm.Parameters["@OldDescription"].Value = OldDescription;
                sqlComm.Parameters["@LastChangedBy"].Value = UserID;
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
				
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException sqlexc)
			{
				sqlTran.Rollback();
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
			}
            finally
            {
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return bolRtn;
		}
		
		/// <summary>
		///		Deleting a records
		/// </summary>
		public bool DeleteData()
		{
            // Refuses to delete when no supplier category with this exact Description exists.
            if (!Validate(Description))
            {
                return false;
            }

			bool bolRtn=true;
			try
			{
                // Removes every row in the supplier group whose description equals Description.
                string strSQL = "DELETE FROM CateGory WHERE Description = @Description AND GroupID = @GroupID";

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Transaction = sqlTran;

                sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
                sqlComm.Parameters["@Description"].Value = Description;
                sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "SUPP";
				
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException sqlexc)
			{
				sqlTran.Rollback();
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
			}
            finally
            {
                sqlConn.Close();
                sqlComm.Dispose();
                sqlTran.Dispose();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            return bolRtn;
		}
        
        /// <summary>
        /// Appends each supplier category in Description order to the control and its ID to
        /// arListIdValue, so entry i of the list holds the ID for item i of the control; neither
        /// collection is cleared first.
        /// </summary>
        public bool FetchData(CheckedListBoxControl cbx_Category, ArrayList arListIdValue )
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlDataReader dtrLstData = null;
            bool bolRtn = true;
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
                string strSQL = "SELECT ID,Description FROM Category WHERE GroupID = @GroupID ";
                strSQL += "ORDER BY Description";

                sqlComm = new SqlCommand(strSQL, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "SUPP";

                sqlConn.Open();
                dtrLstData = sqlComm.ExecuteReader();
                while (dtrLstData.Read())
                {
                    // IDs are stored as strings, so callers must convert them back to numbers to
                    // use them as keys.
                    arListIdValue.Add(dtrLstData["ID"].ToString());
                    cbx_Category.Items.Add(dtrLstData["Description"].ToString());
                }
                dtrLstData.Close();
            }
            catch (SqlException sqlexc)
            {
                this.strErrMsg = sqlexc.Message;
                bolRtn = false;
            }
            // Runs after the try/catch rather than in a finally block, so an exception that is not
            // a SqlException leaves the connection open and the cursor unchanged.
            sqlConn.Close();
            sqlComm.Dispose();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return bolRtn;
        }

        /// <summary>
        /// Returns the Description of the supplier category whose ID equals the ID property, or ""
        /// with ErrorMsg set when no row matches or the query fails.
        /// </summary>
        public string FetchData()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlDataReader dtrLstData = null;
            string strBrandID = "";
            try
            {
                if (sqlConn.State != ConnectionState.Closed)
                {
                    sqlConn.Close();
                }
                string strSQL = "SELECT ID,Description FROM Category WHERE GroupID = @GroupID AND ID = @ID";

                sqlComm = new SqlCommand(strSQL, sqlConn);
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                // If ID was never set, the lookup uses 0.
                sqlComm.Parameters["@ID"].Value = ID;
                sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
                sqlComm.Parameters["@GroupID"].Value = "SUPP";

                sqlConn.Open();
                dtrLstData = sqlComm.ExecuteReader();
                if (dtrLstData.Read())
                {
                    strBrandID = dtrLstData["Description"].ToString();
                }
                else
                {
                    this.strErrMsg = "Record not Found";
                }
                dtrLstData.Close();
            }
            catch (SqlException sqlexc)
            {
                this.strErrMsg = sqlexc.Message;
            }
            sqlConn.Close();
            sqlComm.Dispose();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return strBrandID;
        }
	}
}
