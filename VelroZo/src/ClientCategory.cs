/*
 * Keeps client categories, the Category rows whose GroupID is "CLNT", in step with the user's
 * edits. A caller sets Connection, then Description, OldDescription, UserID or ID, and calls
 * InsertData, UpdateData, DeleteData or one of the FetchData overloads. Each write first runs a
 * private Validate overload that counts rows with a matching description, and only then opens a
 * transaction for its single statement. Failures come back as false or an empty string, with the
 * reason left in ErrorMsg. Each call opens and closes the shared connection itself, and the
 * command, reader and transaction fields are replaced on every call.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Collections;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace VelroZo
{
    public class ClientCategory
    {
		/// <summary>
		/// strOldDescName is the description a row had before editing; UpdateData uses it to find
		/// that row, and strDescName supplies the new value.
		/// </summary>
		string strDescName, strOldDescName;
		/// <summary>
		/// intID is read only by the parameterless FetchData to pick one row; intUserID is written
		/// to CreatedBy and LastChangedBy.
		/// </summary>
		int intID = 0, intUserID;
		/// <summary>
		/// Nothing clears this message, so it still holds an earlier failure after a later call
		/// succeeds; read it only right after a call returns false or an empty string.
		/// </summary>
		string strErrMsg;
		/// <summary>
		/// Must be set through Connection before any data method runs, because each one reads
		/// sqlConn.State first.
		/// </summary>
		SqlConnection sqlConn;
		/// <summary>
		/// sqlComm and sqlTran hold the latest command and transaction and are disposed at the end
		/// of the method that created them.
		/// </summary>
		SqlCommand sqlComm;
		SqlTransaction sqlTran;

		public int ID
		{
			get{return intID; }
			set	{intID = value;}
		}

		public string Description
		{
			get{return strDescName;	}
			set	{strDescName = value; }
		}

		public string OldDescription
		{
			get { return strOldDescName; }
			set { strOldDescName = value; }
		}
 
		public int UserID
		{
			get	{ return intUserID;	}
			set	{ intUserID = value; }
		}

		/// <summary>
		/// Write-only: the caller owns the connection object, while every method here opens and
		/// closes it on its own.
		/// </summary>
		public SqlConnection Connection
		{
			set { sqlConn = value; }
		}

		public string ErrorMsg
		{
			get	{ return strErrMsg;	}
		}

		/// <summary>
		/// Insert check. It rejects a blank name, then rejects the name if any CLNT row already has
		/// it. A name of "  Retail " is checked as "Retail". Description must not be null, since
		/// Trim is called on it.
		/// </summary>
		private bool Validate()
		{
			bool bRes = true;
			if (Description.Trim() == "")
			{
				strErrMsg ="Category Name Missing";
				bRes = false;
			}

			if (bRes == false)
			{
				return bRes;
			}

			SqlDataReader sqlRd = null;
			try
			{
				// Open throws on a connection that is already open, so an open connection is
				// closed first.
				if (sqlConn.State != ConnectionState.Closed) 
				{
					sqlConn.Close();
				}

				sqlComm = new SqlCommand("SELECT COUNT(Description) AS CNT FROM Category WHERE Description = @Description AND GroupID = @GroupID", sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = Description.Trim();
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlConn.Open();
				sqlRd = sqlComm.ExecuteReader();
				// COUNT always yields one row, so Read normally succeeds and the count decides the
				// result.
				if (sqlRd.Read())
				{
					if(Convert.ToInt32(sqlRd["CNT"]) > 0)
					{
						strErrMsg ="This category already exists";
						bRes = false;
					}
				}
			}
			catch(SqlException se)
			{
				strErrMsg = se.Message;
				bRes=false;
			}
			finally
			{
				if (sqlRd != null)
				{
					sqlRd.Close();
				}
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return bRes;
		}

		/// <summary>
		/// Delete check. It passes only when at least one CLNT row has exactly strDelCode. The
		/// blank check trims the value, but the query uses it as given.
		/// </summary>
		private bool Validate(string strDelCode)
		{
			if (strDelCode.Trim() == "")
			{
				strErrMsg ="Category Name Missing";
				return false;
			}

			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlRd = null;
			bool bRes = true;
			try
			{
				if (sqlConn.State != ConnectionState.Closed) 
				{
					sqlConn.Close();
				}
				sqlComm = new SqlCommand("SELECT COUNT(Description) AS CNT FROM Category WHERE Description = @Description AND GroupID = @GroupID ", sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = strDelCode;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlConn.Open();
				sqlRd = sqlComm.ExecuteReader();
				if (sqlRd.Read())
				{
					if(Convert.ToInt32(sqlRd["CNT"]) == 0)
					{
						strErrMsg ="Category not Found";
						bRes = false;
					}
				}
				else
				{
					bRes = false;
					strErrMsg = "Record not Found";
				}
			}
			catch(SqlException se)
			{
				strErrMsg = se.Message;
				bRes=false;
			}
			finally
			{
				if (sqlRd != null)
				{
					sqlRd.Close();
				}
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}						

			return bRes;
		}

		/// <summary>
		/// Update check. Both names must be non-blank and the old name must exist. If the names
		/// differ after trimming, the new name must not exist yet. Renaming "Retail" to "Retail "
		/// skips the duplicate query because both trim to "Retail".
		/// </summary>
		private bool Validate(string strOldCode, string strNewCode)
		{
			if (strNewCode.Trim() == "")
			{
				strErrMsg ="Category Name Missing";
				return false;
			}

			if (strOldCode.Trim() == "")
			{
				strErrMsg ="Category Name Missing";
				return false;
			}

			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlRd = null;
			bool bRes = true;

			try
			{
				if (sqlConn.State != ConnectionState.Closed) 
				{
					sqlConn.Close();
				}
				sqlComm = new SqlCommand("SELECT COUNT(Description) AS CNT FROM Category WHERE Description = @Description AND GroupID = @GroupID", sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = strOldCode;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlConn.Open();
				sqlRd = sqlComm.ExecuteReader();
				if (sqlRd.Read())
				{
					if(Convert.ToInt32(sqlRd["CNT"]) == 0)
					{
						strErrMsg ="Category not Found";
						bRes = false;
					}
				}
				else
				{
					bRes = false;
					strErrMsg = "Record not Found";
				}
			}
			catch(SqlException se)
			{
				strErrMsg = se.Message;
				bRes = false;
			}
			finally
			{
				if (sqlRd != null)
				{
					sqlRd.Close();
				}
				sqlConn.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
			}		
	
			// A missing old name ends the check here, so the duplicate query never runs.
			if (bRes == false)
			{
				return bRes;
			}

			if(strOldCode.Trim() != strNewCode.Trim())
			{
				try
				{
					if (sqlConn.State != ConnectionState.Closed) 
					{
						sqlConn.Close();
					}
					sqlComm = new SqlCommand("SELECT COUNT(Description) AS CNT FROM Category WHERE Description = @Description AND GroupID = @GroupID", sqlConn);
					sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
					sqlComm.Parameters["@Description"].Value = strNewCode.Trim();
					sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
					sqlComm.Parameters["@GroupID"].Value = "CLNT";
					sqlConn.Open();
					sqlRd = sqlComm.ExecuteReader();
					if (sqlRd.Read())
					{
						if(Convert.ToInt32(sqlRd["CNT"]) > 0)
						{
							strErrMsg ="This category already exists";
							bRes = false;
						}
					}
				}
				catch(SqlException se)
				{
					strErrMsg = se.Message;
					bRes = false;
				}
				finally
				{
					if (sqlRd != null)
					{
						sqlRd.Close();
					}
					sqlConn.Close();
					sqlComm.Dispose();
					Cursor.Current = Cursors.Default;
				}
			}
			
			return bRes;
		}

		/// <summary>
		/// Adds one CLNT row after Validate passes. Validate leaves the connection closed, so it is
		/// opened again here. CreatedBy and LastChangedBy both get UserID, and the two timestamps
		/// come from separate DateTime.Now reads.
		/// </summary>
		public bool InsertData()
		{
			if (Validate() == false)
			{
				return false;
			}

			Cursor.Current = Cursors.WaitCursor;
			bool b = true;
			try
			{
				string sql = "INSERT INTO Category (GroupID, Description, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn) ";
				sql += "VALUES (@GroupID, @Description, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";

				if (sqlConn.State == ConnectionState.Closed) 
				{
					sqlConn.Open();
				}
				sqlTran = sqlConn.BeginTransaction();
				sqlComm =  new SqlCommand(sql, sqlConn);
				// SqlClient refuses to run a command on a connection with a pending transaction
				// unless the command is assigned that transaction.
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException se) 
			{
				// An SqlException undoes the insert, and its message becomes ErrorMsg.
				sqlTran.Rollback();
				strErrMsg = se.Message;
				b = false;
			}
			finally
			{
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return b;
		}

		/// <summary>
		/// Renames the CLNT row found by OldDescription to Description and stamps LastChangedBy and
		/// LastChangedOn. The number of affected rows is not checked, so the method returns true
		/// whenever no SqlException occurs.
		/// </summary>
		public bool UpdateData()
		{
			if (Validate(OldDescription, Description) == false)
			{
				return false;
			}

			Cursor.Current = Cursors.WaitCursor;
			bool b = true;
			try
			{
				string sql = "UPDATE Category SET Description = @Description, ";
				sql += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				sql += "WHERE Description = @OldDescription AND GroupID = @GroupID";
				if (sqlConn.State == ConnectionState.Closed) 
				{
					sqlConn.Open();
				}
				// The update runs inside a transaction, so a failed statement is rolled back
				// before the connection closes.
				sqlTran = sqlConn.BeginTransaction();
				sqlComm =  new SqlCommand(sql, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@OldDescription", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));

				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlComm.Parameters["@OldDescription"].Value = OldDescription;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException se) 
			{
				sqlTran.Rollback();
				strErrMsg = se.Message;
				b = false;
			}
			finally
			{
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return b;
		}

		/// <summary>
		/// Deletes every CLNT row whose description equals Description, once Validate has found at
		/// least one.
		/// </summary>
		public bool DeleteData()
		{
			if (Validate(Description) == false)
			{
				return false;
			}

			bool b = true;
			try
			{
				string sql = "DELETE FROM CateGory WHERE Description = @Description AND GroupID = @GroupID";
				if (sqlConn.State == ConnectionState.Closed) 
				{
					sqlConn.Open();
				}
				sqlTran = sqlConn.BeginTransaction();
				sqlComm =  new SqlCommand(sql, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@Description", SqlDbType.VarChar));
				sqlComm.Parameters["@Description"].Value = Description;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlComm.ExecuteNonQuery();
				sqlTran.Commit();
			}
			catch(SqlException se) 
			{
				sqlTran.Rollback();
				strErrMsg = se.Message;
				b = false;
			}
			finally
			{
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return b;
		}

		/// <summary>
		/// Appends every CLNT category, ordered by description, to two lists that the caller passes
		/// in. Nothing is cleared first. The ID string at index i in arListIdValue pairs with the
		/// item at index i in cbx_Category.Items only if both lists start empty. With rows (7,
		/// "Agent") and (3, "Retail"), the lists become ["7", "3"] and ["Agent", "Retail"].
		/// </summary>
		public bool FetchData(CheckedListBoxControl cbx_Category, ArrayList arListIdValue)
		{
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlRd = null;
			bool b = true;
			try
			{
				if (sqlConn.State != ConnectionState.Closed) 
				{
					sqlConn.Close();
				}
				sqlComm = new SqlCommand("SELECT ID,Description FROM Category WHERE GroupID = @GroupID ORDER BY Description", sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlConn.Open();
				sqlRd = sqlComm.ExecuteReader();
				while(sqlRd.Read())
				{
					arListIdValue.Add(sqlRd["ID"].ToString());
					cbx_Category.Items.Add(sqlRd["Description"].ToString());
				}
				sqlRd.Close();
			}
			catch(SqlException se) 
			{
				strErrMsg = se.Message;
				b = false;
			}
			// Cleanup sits after the try block rather than in a finally. It still runs after a
			// caught SqlException, which is the only exception handled.
			sqlConn.Close();
			sqlComm.Dispose();
			Cursor.Current = Cursors.Default;
			return b;
		}

		/// <summary>
		/// Returns the description of the CLNT row whose ID equals the ID property. Both "Record
		/// not Found" and an SqlException give an empty string, so check ErrorMsg to tell those
		/// cases apart from a row whose description is empty.
		/// </summary>
		public string FetchData()
		{
			Cursor.Current = Cursors.WaitCursor;
			SqlDataReader sqlRd = null;
			string strRes = "";
			try
			{
				if (sqlConn.State != ConnectionState.Closed) 
				{
					sqlConn.Close();
				}
				sqlComm = new SqlCommand("SELECT ID,Description FROM Category WHERE GroupID = @GroupID AND ID = @ID ", sqlConn);
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Parameters.Add(new SqlParameter("@GroupID", SqlDbType.VarChar));
				sqlComm.Parameters["@GroupID"].Value = "CLNT";
				sqlConn.Open();
				sqlRd = sqlComm.ExecuteReader();
				if (sqlRd.Read())
				{
					strRes= sqlRd["Description"].ToString();
				}
				else
				{
					// No matching row: the empty initial value of strRes is what gets returned.
					strErrMsg = "Record not Found";
				}
				sqlRd.Close();
			}
			catch(SqlException se) 
			{
				strErrMsg = se.Message;
			}
			sqlConn.Close();
			sqlComm.Dispose();
			Cursor.Current = Cursors.Default;
			return strRes;
		}
	}
}
