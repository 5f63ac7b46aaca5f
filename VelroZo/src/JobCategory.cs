/*
 * Adds, renames, deletes and lists the job categories kept in the Category table, with every
 * statement limited to rows whose GroupID is "JOBS". The caller sets Connection, fills
 * Description, OldDescription, UserID or ID, and then calls one public method. Each write first
 * runs the matching private Validate overload, which counts rows with that description. The write
 * then runs in its own transaction on the same connection. A failure returns false, or an empty
 * string from FetchData(), and leaves the reason in ErrorMsg; sqlComm and sqlTran are replaced on
 * every call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
	/// <summary>
	/// Holds one category's values and runs its queries; the methods rely on the shared fields, so
	/// calls on one instance should not overlap.
	/// </summary>
	public class JobCategory
	{
		private int intID = 0;
        private string strDescName;
		/// <summary>
		/// The description the row holds now; UpdateData uses it to find the row to rename.
		/// </summary>
		private string strOldDescName;
		private int intUserID;
		/// <summary>
		/// Written only when a method fails, and never cleared, so read it only after a false or
		/// empty result.
		/// </summary>
		private string strErrMsg;
		
		/// <summary>
		/// Supplied by the caller through Connection; each method closes it before returning,
		/// except after an exception other than SqlException.
		/// </summary>
		private SqlConnection sqlConn;
		private SqlCommand sqlComm;
		private SqlTransaction sqlTran;

		public int ID
		{ 
			get { return intID; }
			set { intID = value; }
		}

		public string Description
		{
			get { return strDescName; }
			set { strDescName = value; }
		}

		public string OldDescription
		{
			get { return strOldDescName; }
			set { strOldDescName = value; }
		}

		public int UserID
		{
			get { return intUserID; }
			set { intUserID = value; }
		}

		/// <summary>
		/// Write-only, and it must be set before any other call, because every method dereferences
		/// sqlConn.
		/// </summary>
		public SqlConnection Connection
		{
			set { sqlConn = value; }
		}

		public string ErrorMsg
		{
			get { return strErrMsg; }
		}

		/// <summary>
		/// Checks a new category: the trimmed Description must be non-empty and must not already
		/// exist in JOBS. For example, "  Plumbing " is trimmed to "Plumbing"; if one such row
		/// exists, CNT is 1 and the check fails with "This category already exists".
		/// </summary>
		private bool Validate()
		{
			
			bool blnSuccess = true;
			
			// ***** START Validate Header record *****
			if (Description.Trim() == "")
			{
				strErrMsg = "Category Name Missing";
				blnSuccess = false;
			}
			if (!blnSuccess) return blnSuccess;

			SqlDataReader sqlDtr = null;
			try
			{
				// Closes a connection left open so that the Open call below starts from Closed;
				// opening an already open SqlConnection throws.
				if (sqlConn.State != ConnectionState.Closed) { sqlConn.Close(); }

				string strSQL = "SELECT COUNT(Description) AS CNT ";	
				strSQL += "FROM Category ";
				strSQL += "WHERE Description = @Description AND GroupID = @GroupID";

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = Description.Trim();
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "JOBS";
				
				sqlConn.Open();
				sqlDtr = sqlComm.ExecuteReader();
				if (sqlDtr.Read()) 
				{
					if (Convert.ToInt32(sqlDtr["CNT"]) > 0)
					{
						strErrMsg = "This category already exists";
						blnSuccess = false;
					}
				}
			}
			catch(SqlException sqlErr)
			{
				// Database errors do not propagate; they turn into a false result with the
				// server's message.
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}
			finally
			{
				if (sqlDtr != null) sqlDtr.Close();
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}
			// ****** END Validate Header record *****

			return blnSuccess;

		}

		/// <summary>
		/// Check before a delete: the category must exist, so a CNT of 0 fails. Emptiness is tested
		/// on the trimmed value, but the query uses strDelCode exactly as given.
		/// </summary>
		private bool Validate(string strDelCode)
		{

			if (strDelCode.Trim()  == "")
			{
				strErrMsg = "Category Name Missing";
				return false;
			}

			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlDtr = null;
			bool blnSuccess = true;
			try
			{
				if (sqlConn.State != ConnectionState.Closed) { sqlConn.Close(); }

				string strSQL = "SELECT COUNT(Description) AS CNT ";
				strSQL += "FROM Category ";
				strSQL += "WHERE Description = @Description AND GroupID = @GroupID ";

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = strDelCode;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "JOBS";

				sqlConn.Open();
				sqlDtr = sqlComm.ExecuteReader();
				if (sqlDtr.Read())
				{
					if (Convert.ToInt32(sqlDtr["CNT"]) == 0)
					{
						strErrMsg = "Category not Found";
						blnSuccess = false;
					}
				}
				else
				{
					// Reached only if the count query returns no row at all.
					blnSuccess = false;
					strErrMsg = "Record not Found";
				}
			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}
			finally
			{
				if (sqlDtr != null) sqlDtr.Close();
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}

			return blnSuccess;
		}



		/// <summary>
		/// Check before a rename, in two phases: strOldCode must match an existing row, then
		/// strNewCode must not. For example, renaming "Paint" to "Painting" needs a count of at
		/// least 1 for "Paint" and 0 for "Painting".
		/// </summary>
		private bool Validate(string strOldCode, string strNewCode)
		{
			if (strNewCode.Trim()  == "")
			{
				strErrMsg = "Category Name Missing";
				return false;
			}
			if (strOldCode.Trim()  == "")
			{
				strErrMsg = "Category Name Missing";
				return false;
			}

			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlDtr = null;
			bool blnSuccess = true;
			string strSQL;
			try
			{
				if (sqlConn.State != ConnectionState.Closed) { sqlConn.Close(); }

				strSQL = "SELECT COUNT(Description) AS CNT ";
				strSQL += "FROM Category ";
				strSQL += "WHERE Description = @Description AND GroupID = @GroupID";

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = strOldCode;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "JOBS";

				sqlConn.Open();
				sqlDtr = sqlComm.ExecuteReader();
				if (sqlDtr.Read()) 
				{
					if (Convert.ToInt32(sqlDtr["CNT"]) == 0)
					{
						strErrMsg = "Category not Found";
						blnSuccess = false;
					}
				}
				else
				{
					blnSuccess = false;
					strErrMsg = "Record not Found";
				}
			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}
			finally
			{
				if (sqlDtr != null) sqlDtr.Close();
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}

			// Skips the duplicate query when the old name was not found, so ErrorMsg keeps
			// "Category not Found".
			if (!blnSuccess) return blnSuccess;

			// When the trimmed names are equal, the row would match itself, so the duplicate check
			// is skipped; renaming "Paint" to "Paint " therefore passes.
			if (strOldCode.Trim() != strNewCode.Trim())
			{		
				try
				{
					if (sqlConn.State != ConnectionState.Closed) { sqlConn.Close(); }
					// ***** START Validate Header record *****

					strSQL = "SELECT COUNT(Description) AS CNT ";	
					strSQL += "FROM Category ";
					strSQL += "WHERE Description = @Description AND GroupID = @GroupID";

					sqlComm = new SqlCommand(strSQL, sqlConn);
					sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
					sqlComm.Parameters["@Description"].Value = strNewCode.Trim();
					sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
					sqlComm.Parameters["@GroupID"].Value = "JOBS";
				
					sqlConn.Open();
					sqlDtr = sqlComm.ExecuteReader();
					if (sqlDtr.Read()) 
					{
						if (Convert.ToInt32(sqlDtr["CNT"]) > 0)
						{
							strErrMsg = "This category already exists";
							blnSuccess = false;
						}
					}
				}
				catch(SqlException sqlErr)
				{
					strErrMsg = sqlErr.Message;
					blnSuccess = false;
				}
				finally
				{
					if (sqlDtr != null) sqlDtr.Close();
					sqlConn.Close();
					sqlComm.Dispose();
					Cursor.Current = Cursors.Default;
				}
				// ****** END Validate Header record *****
			}

			return blnSuccess;
		}

		/// <summary>
		/// Inserts Description under JOBS and stamps UserID as creator and last changer. Returns
		/// false without touching the database if Validate fails.
		/// </summary>
		public bool InsertData()
		{
			if (!Validate()) { return false; }

			Cursor.Current = Cursors.WaitCursor;
			bool blnSuccess = true;
			try
			{
				string strSQL = "INSERT INTO Category (GroupID, Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
				strSQL += "VALUES (@GroupID, @Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";

				// Validate always leaves the connection closed, so it is reopened here before the
				// transaction starts.
				if (sqlConn.State == ConnectionState.Closed) {sqlConn.Open();}
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Transaction = sqlTran;

				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));

				sqlComm.Parameters["@GroupID"].Value = "JOBS";	
				// Stored untrimmed, although Validate checked the trimmed text for emptiness and
				// duplicates.
				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				// DateTime.Now is read separately here and for LastChangedOn, so the two stamps
				// can differ by a few ticks.
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;

				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException sqlErr)
			{
				// The insert is undone, ErrorMsg takes the server text, and the connection is
				// closed in finally.
				sqlTran.Rollback();
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}
			finally
			{
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}

			return blnSuccess;
		}

		/// <summary>
		/// Renames the category: every JOBS row whose Description equals OldDescription gets the
		/// new Description and fresh LastChanged values. Validate(OldDescription, Description) must
		/// pass first.
		/// </summary>
		public bool UpdateData()
		{
			if (!Validate(OldDescription, Description)) { return false; }

			Cursor.Current = Cursors.WaitCursor;
			bool blnSuccess = true;
			try
			{
				string strSQL = "UPDATE Category SET Description = @Description, ";
				strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				// The row is found by its old text, not by ID, so OldDescription must hold the
				// stored value exactly.
				strSQL += "WHERE Description = @OldDescription AND GroupID = @GroupID";

				if (sqlConn.State == ConnectionState.Closed) {sqlConn.Open();}
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Transaction = sqlTran;

				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@OldDescription", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
		
				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters["@GroupID"].Value = "JOBS";
				sqlComm.Parameters["@OldDescription"].Value = OldDescription;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();	
			}
			catch(SqlException sqlErr)
			{
				sqlTran.Rollback();
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}
			finally
			{
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return blnSuccess;
		}

		/// <summary>
		/// Deletes every JOBS row whose Description matches, after Validate(Description) confirms
		/// at least one exists.
		/// </summary>
		public bool DeleteData()
		{

			if (!Validate(Description)) { return false; }

			bool blnSuccess = true;
			try
			{
				string strSQL = "DELETE FROM CateGory WHERE Description = @Description AND GroupID = @GroupID";

				if (sqlConn.State == ConnectionState.Closed) {sqlConn.Open();}
				sqlTran = sqlConn.BeginTransaction();

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Transaction = sqlTran;

				sqlComm.Parameters.Add(new SqlParameter("@Description", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "JOBS";

				// The affected-row count is not read, so the result reports only whether a
				// SqlException occurred.
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();	
			}
			catch(SqlException sqlErr)
			{
				sqlTran.Rollback();
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}
			finally
			{
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return blnSuccess;
		}

		/// <summary>
		/// Appends every JOBS category, ordered by Description, to two parallel lists: item i of
		/// cbx_Category has its ID, as a string, at index i of arListIdValue. Neither list is
		/// cleared first, so a second call adds duplicates and both lists need clearing together.
		/// </summary>
		public bool FetchData(CheckedListBoxControl cbx_Category, ArrayList arListIdValue)
		{
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlDtr = null;
			bool blnSuccess = true;
			try
			{
				if (sqlConn.State != ConnectionState.Closed) { sqlConn.Close(); }

				string strSQL = "SELECT ID,Description FROM Category WHERE GroupID = @GroupID ORDER BY Description";

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "JOBS";

				sqlConn.Open();
				sqlDtr = sqlComm.ExecuteReader();
				while (sqlDtr.Read())
				{
					arListIdValue.Add(sqlDtr["ID"].ToString());
					cbx_Category.Items.Add(sqlDtr["Description"].ToString());
				}
				// The reader is closed inside the try, and the connection is closed after the
				// catch rather than in a finally block.
				sqlDtr.Close();
			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				blnSuccess = false;
			}

			sqlConn.Close();
			sqlComm.Dispose();
			Cursor.Current = Cursors.Default;
			return blnSuccess;
		}

		/// <summary>
		/// Returns the Description of the JOBS row whose ID equals the ID property. A missing row
		/// or a SqlException yields "" with the reason in ErrorMsg.
		/// </summary>
		public string FetchData()
		{
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlDtr = null;
			string strDescription = "";
			try
			{
				if (sqlConn.State != ConnectionState.Closed) { sqlConn.Close(); }

				string strSQL = "SELECT ID,Description FROM Category WHERE GroupID = @GroupID AND ID = @ID ";

				sqlComm = new SqlCommand(strSQL, sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "JOBS";

				sqlConn.Open();
				sqlDtr = sqlComm.ExecuteReader();
				if (sqlDtr.Read())
				{
					strDescription  = sqlDtr["Description"].ToString();
				}
				else
				{
					// The empty string set above is still returned in this case.
					strErrMsg = "Record not Found";
				}
				sqlDtr.Close();
			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
			}

			sqlConn.Close();
			sqlComm.Dispose();
			Cursor.Current = Cursors.Default;
			return strDescription;
		}
	
	}
}
