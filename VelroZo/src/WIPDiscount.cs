/*
 * Loads, saves and deletes one row of the WIPDiscount table through properties that mirror its
 * columns. A caller sets Connection first, then ID, UserID and the fields, and calls one data
 * method. Every data method shares sqlConn: it closes the connection if it is not closed, reopens
 * it, and runs one parameterized command, with writes wrapped in a transaction. Only SqlException
 * is caught, and its text goes to ErrorMsg rather than being thrown. IsTransactionExist reports
 * rows in other tables that refer to ID and sets ValidationMessage.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public class WIPDiscount
	{
		private int intID;
		private string strDescription;
		private double dblDiscount;
		/// <summary>
		/// Shared by every data method and set only through the write-only Connection property, so
		/// it must be assigned before any data method runs.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Holds the text of the last SqlException and is not cleared on success, so an old message
		/// can remain after a later call succeeds.
		/// </summary>
		private string strErrMsg;
		/// <summary>
		/// Written into CreatedBy on insert and into LastChangedBy on insert and update.
		/// </summary>
		private int intUserID;
		/// <summary>
		/// Set only by IsTransactionExist.
		/// </summary>
		private string strValidMsg;

		public string Description
		{
			get
			{
				return strDescription;
			}
			set
			{
				strDescription = value;
			}
		}
		public double Discount
		{
			get
			{
				return dblDiscount;
			}
			set
			{
				dblDiscount = value;
			}
		}

        public int ID
		{
			get
			{
				return intID;
			}
			set
			{
				intID = value;
			}
		}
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
			set
			{
				strErrMsg = value;
			}
		}
		public int UserID
		{
			get
			{
				return intUserID;
			}
			set
			{
				intUserID = value;
			}
		}

		public string ValidationMessage
		{
			get
			{
				return strValidMsg;
			}
			set
			{
				strValidMsg = value;
			}
		}

		/// <summary>
		/// Returns true after the commit, or false with ErrorMsg set after a rollback. The new
		/// row's ID is not read back, so the ID property is unchanged.
		/// </summary>
		public bool InsertData()
		{
			Cursor.Current = Cursors.WaitCursor;
			// Earlier calls leave the connection open, and SqlConnection.Open throws on a
			// connection that is not closed, so it is closed first.
			if(sqlConn.State!=System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}
			string strSQL = "INSERT INTO WIPDiscount (Description,Discount,";
			strSQL = strSQL + "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn)";
			strSQL = strSQL + "VALUES (@Description,@Discount,";
			strSQL = strSQL + "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn)";
			
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			SqlTransaction trns = null;

			try
			{
				sqlComm.Connection.Open();
				trns = sqlComm.Connection.BeginTransaction();
				sqlComm.Transaction = trns;

				sqlComm.Parameters.Add(new SqlParameter("@Description",System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Discount",System.Data.SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy",System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn",System.Data.SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy",System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn",System.Data.SqlDbType.DateTime));

				// Description must not be null, because Trim would throw a NullReferenceException
				// that the SqlException handler does not catch.
				sqlComm.Parameters["@Description"].Value = Description.Trim();
				sqlComm.Parameters["@Discount"].Value = Discount;
				sqlComm.Parameters["@CreatedBy"].Value = UserID;
				// CreatedOn and LastChangedOn each read DateTime.Now separately, so they can
				// differ slightly.
				sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Now;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;

				sqlComm.ExecuteNonQuery();
				trns.Commit();
			}
			catch(SqlException sqlEx)
			{
				// The finally block still runs after this return, so the command and transaction
				// are disposed there a second time.
				if(trns != null) trns.Rollback();
				ErrorMsg = sqlEx.Message;
				sqlComm.Dispose();
				if(trns != null) trns.Dispose();
				return false;    
			}
			finally
			{
				sqlComm.Dispose();
				if(trns != null) trns.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return true;

        }

		/// <summary>
		/// Matches the row on ID and leaves the Created columns untouched. The affected-row count
		/// is ignored, so an ID with no row still returns true.
		/// </summary>
		public bool UpdateData()
		{
			Cursor.Current = Cursors.WaitCursor;
			if(sqlConn.State!=System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}
			string strSQL = "UPDATE WIPDiscount SET Description=@Description,Discount=@Discount,";
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
			strSQL = strSQL + "WHERE ID=@ID";
			
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			SqlTransaction trns = null;
    
			try
			{
				sqlComm.Connection.Open();
				trns = sqlComm.Connection.BeginTransaction();
				sqlComm.Transaction =  trns;

				sqlComm.Parameters.Add(new SqlParameter("@ID",System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@Description",System.Data.SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@Discount",System.Data.SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy",System.Data.SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn",System.Data.SqlDbType.DateTime));

				sqlComm.Parameters["@ID"].Value = ID;
				sqlComm.Parameters["@Description"].Value = Description.Trim();
				sqlComm.Parameters["@Discount"].Value = Discount;
				sqlComm.Parameters["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Now;
				sqlComm.ExecuteNonQuery(); 
				trns.Commit();
			}
			catch(SqlException sqlEx)
			{
				if(trns != null) trns.Rollback();
				ErrorMsg = sqlEx.Message;
				sqlComm.Dispose();
				if(trns != null) trns.Dispose();
				return false;    
			}
			finally
			{  
				sqlComm.Dispose();
				if(trns != null) trns.Dispose();
				Cursor.Current = Cursors.Default;
			}
			return true;
		}

		/// <summary>
		/// Deletes the row with this ID without checking references; IsTransactionExist reports
		/// those. Unlike the other writes, it does not show the wait cursor.
		/// </summary>
		public bool DeleteData()
		{
			if(sqlConn.State!=System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}
			string strSQL = "DELETE FROM WIPDiscount WHERE ID = @ID";
			
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			SqlTransaction trns = null;
			
			sqlComm.Parameters.Add(new SqlParameter("@ID",System.Data.SqlDbType.Int));
			sqlComm.Parameters["@ID"].Value = ID;
			try 
			{
				sqlComm.Connection.Open();
				trns = sqlComm.Connection.BeginTransaction();
				sqlComm.Transaction =  trns;
				sqlComm.ExecuteNonQuery();  
				trns.Commit();
				Cursor.Current = Cursors.Default;
			}
			catch(SqlException sqlEx)
			{
				if(trns != null) trns.Rollback();
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlEx.Message;
				sqlComm.Dispose();
				if(trns != null) trns.Dispose();
				return false;    
			}
			finally
			{
				sqlComm.Dispose();
				if(trns != null) trns.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Copies Description and Discount from the row with this ID. If no row matches, both keep
		/// their previous values. If several rows match, the last one read wins. Errors surface
		/// only through ErrorMsg.
		/// </summary>
		public void FetchData()
		{
			Cursor.Current = Cursors.WaitCursor;
			if(sqlConn.State!=System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}
						
			string strSQL = "SELECT * FROM WIPDiscount  WHERE ID = @ID ";
			
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			
			sqlComm.Parameters.Add(new SqlParameter("@ID",System.Data.SqlDbType.Int));
			sqlComm.Parameters["@ID"].Value = ID;

			try
			{
				sqlComm.Connection.Open();
				SqlDataReader sqlReader=null;
				// The reader is not closed here; the next method's Close on the connection
				// releases it.
				sqlReader = sqlComm.ExecuteReader();
				if(sqlReader == null)
				{
					return;
				}
				while (sqlReader.Read())
				{
					Description = sqlReader["Description"].ToString();
					// Discount is converted through its string form into a double.
					Discount = Convert.ToDouble(sqlReader["Discount"].ToString());
				}
				Cursor.Current = Cursors.Default;
				sqlComm.Dispose();
			}
			catch(SqlException sqlEx)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlEx.Message;
				sqlComm.Dispose();
			}
		}

		/// <summary>
		/// Checks Client, then Job, then RecurringJob and stops at the first table that has a
		/// reference, so only one message is set. A SQL error in the helper yields false, so it
		/// reads as no reference.
		/// </summary>
		public bool IsTransactionExist()
		{
			if(IsWIPDiscExists("Client","WIPDiscId", ID)) 
			{
				ValidationMessage = "This WIP Discount Description has reference in Clients, cannot delete";
				return true;
			}
			else if(IsWIPDiscExists("Job","WIPDiscId", ID)) 
			{
				ValidationMessage = "This WIP Discount Description has reference in Jobs, cannot delete";
				return true;
			}
			else if(IsWIPDiscExists("RecurringJob","WIPDiscId", ID)) 
			{
				ValidationMessage = "This WIP Discount Description has reference in Jobs, cannot delete";
				return true;
			}
			return false;
		}

		private bool IsWIPDiscExists(string strTableName, string strFieldName, int intID)
		{
			int intCnt = 0;
			if(sqlConn.State!=System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}
			string strSQL = "";
     
			// Table and column names cannot be bound as SQL parameters, so they are joined into
			// the text; only the ID value is bound.
			strSQL = "SELECT COUNT(ID) AS CNT from " + strTableName + " Where " + strFieldName + " = @ID";
							
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
			sqlComm.Parameters.Add(new SqlParameter("@Id",System.Data.SqlDbType.Int)); 
			sqlComm.Parameters["@Id"].Value = ID;

			try
			{
				sqlComm.Connection.Open();
				SqlDataReader sqlReader=null;
				sqlReader = sqlComm.ExecuteReader();
				if(sqlReader != null)
				{
					while (sqlReader.Read())
					{
						intCnt = Convert.ToInt32(sqlReader["CNT"].ToString());
					}
					sqlReader.Close();
					sqlComm.Dispose();
					// The count row is read once. For example, 3 matching rows give intCnt 3 and
					// true, while 0 gives false.
					if(intCnt>0) return true;
					else return false;
				}
			}
			catch(SqlException sqlEx)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlEx.Message;
				sqlComm.Dispose();
				return false;
			}
			finally
			{
				sqlComm.Dispose();
			}
			return true;
		}

		/// <summary>
		/// Returns the largest ID in WIPDiscount, or -1 when the table is empty or a SqlException
		/// occurs. For example, IDs 4, 7 and 12 give 12.
		/// </summary>
		public int GetMaxID()
		{
			int intCnt = 0;
			if(sqlConn.State!=System.Data.ConnectionState.Closed)
			{
				sqlConn.Close();
			}
			string strSQL="";
			strSQL = "SELECT Max(ID) AS CNT from WIPDiscount ";

			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
			sqlComm.Connection = sqlConn;
				
			try
			{
				sqlComm.Connection.Open();
				SqlDataReader sqlReader=null;
				sqlReader = sqlComm.ExecuteReader();
				if(sqlReader != null)
				{
					while (sqlReader.Read())
					{
						// On an empty table MAX gives NULL, which is skipped, so intCnt stays 0
						// and -1 is returned.
						if(sqlReader["CNT"] != DBNull.Value)
							intCnt = Convert.ToInt32(sqlReader["CNT"].ToString());
					}
					sqlReader.Close();
					sqlComm.Dispose();
					// A maximum of 0 or below is also reported as -1.
					if(intCnt>0) return intCnt;
					else return -1;
				}
			}
			catch(SqlException sqlEx)
			{
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlEx.Message;
				sqlComm.Dispose();
				return -1;
			}
			finally
			{
				sqlComm.Dispose();
			}
			return intCnt;
		}
	}
}
