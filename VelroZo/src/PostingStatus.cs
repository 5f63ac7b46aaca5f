/*
 * Looks up posting status for staff members, clients and jobs by joining each record to its status
 * table, and checks whether a WIP line has a zero status. Each private query runs on the shared
 * Connection, opening it only if it is closed, and copies the flag, description, changed-by ID and
 * change date into the instance fields. The public Get...Status wrappers run the status query
 * first and then turn the changed-by ID into a staff name. The ID written by the first call is the
 * one the second call reads. SQL errors are caught, their message is kept in ErrorMsg, and the
 * connection is closed.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	/// <summary>
	/// Reads the posting status of staff, clients, jobs and WIP lines.
	/// </summary>
	public class PostingStatus
	{
		
		// local variables to hold property values
		private SqlConnection sqlConn = null;
		/// <summary>
		/// These fields are written by the status queries, not only through the properties, so
		/// after a Get...Status call they describe the record last read.
		/// </summary>
		private int intStaffID;
		private string strPostFlag;
		private string strDescription;
	    private int intLastChangedByID;
		private string strLastChangedByName;
		private DateTime dtLastChangedOn;
		private string strErrMsg;

		#region properties
		/// <summary>
		/// SqlConnection object required for connection to the Database Server
		/// </summary>
		public SqlConnection Connection
		{
			// Every query builds its command on this connection, so it must be set before any
			// lookup. A closed connection is opened on demand and left open after a successful
			// query.
			get { return this.sqlConn; }
			set {this.sqlConn = value; }
		}

		/// <summary>
		/// Property to Set/Get value for StaffID
		/// </summary>
		public int StaffID
		{
			get { return this.intStaffID; }
			set{ this.intStaffID = value; }
		}

		/// <summary>
		/// Property to Set/Get value for PostFlag
		/// </summary>
		public string PostFlag
		{
			get { return this.strPostFlag; }
			set{ this.strPostFlag = value; }
		}

		/// <summary>
		/// Property to Set/Get value for Description
		/// </summary>
		public string Description
		{
			get { return this.strDescription; }
			set{ this.strDescription = value; }
		}

		/// <summary>
		/// Property to Set/Get value for LastChangedByID
		/// </summary>
		public int LastChangedByID
		{
			get { return this.intLastChangedByID; }
			set{ this.intLastChangedByID = value; }
		}

		/// <summary>
		/// Property to Set/Get value for LastChangedByName
		/// </summary>
		public string LastChangedByName
		{
			get { return this.strLastChangedByName; }
			set{ this.strLastChangedByName = value; }
		}

		/// <summary>
		/// Property to Set/Get value for LastChangedOn
		/// </summary>
		public DateTime LastChangedOn
		{
			get { return this.dtLastChangedOn; }
			set{ this.dtLastChangedOn = value; }
		}
	
		/// <summary>
		/// Property to Get value for Error Message
		/// </summary>
		public string ErrorMsg
		{
			// Holds the message of the last SqlException caught by a query. Successful calls leave
			// it as it was.
			get { return this.strErrMsg; }
			set{ this.strErrMsg = value; }
		}


		#endregion properties
		/// <summary>
		/// Empty Constructor
		/// </summary>
		public PostingStatus()
		{
			
		}

		/// <summary>
		/// Joins STAFFSTATUS to STAFF through STATUSID, so the flag comes from the status row the
		/// staff member points to. If several rows come back, the loop keeps the last one. With no
		/// rows the result is an empty string and the fields keep their earlier values.
		/// </summary>
		private string GetStaffPostingStatus(int intStaff)
		{
			string strStatus ="";
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT T.POSTFLAG, T.DESCRIPTION, T.LASTCHANGEDBY, T.LASTCHANGEDON  FROM STAFFSTATUS T,  STAFF S WHERE  T.ID = S.STATUSID AND S.ID = @ID ";
			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = intStaff;
			try
			{
				//open connection
				if (this.Connection.State == System.Data.ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				SqlDataReader dtrSet = null;
				dtrSet = sqlComm.ExecuteReader();
				// The inner try/finally closes the reader even when a conversion in the loop
				// throws. A FormatException is not a SqlException, so it passes to the caller
				// instead of the catch below.
				try
				{
				while (dtrSet.Read()) 
				{
					this.strPostFlag = dtrSet["POSTFLAG"].ToString(); 
					this.strDescription = dtrSet["DESCRIPTION"].ToString();
					this.intLastChangedByID = Convert.ToInt32(dtrSet["LASTCHANGEDBY"].ToString()); 
					this.dtLastChangedOn = Convert.ToDateTime(dtrSet["LASTCHANGEDON"].ToString());
					strStatus = this.strPostFlag;
				}
				}
				finally
				{
					dtrSet.Close();
				}

				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				// On success the connection stays open, so the name lookup that GetStaffStatus
				// runs next reuses it.
				return strStatus;
			}
			catch(SqlException sqlExc)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = sqlExc.Message;
				this.Connection.Close();
				sqlComm.Dispose();
				return strStatus;
			}
		}

		/// <summary>
		/// Returns the NAME of the staff row with the given ID, or an empty string when no row
		/// matches, for example when the changed-by ID is 0.
		/// </summary>
		private string GetStaffName(int intStaff)
		{
			string strStaffName ="";
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT NAME FROM STAFF WHERE ID = @ID";
			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = intStaff;
			try
			{
				//open connection
				if (this.Connection.State == System.Data.ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				SqlDataReader dtrSet = null;
				dtrSet = sqlComm.ExecuteReader();
				while (dtrSet.Read()) 
				{
					strStaffName = dtrSet["NAME"].ToString();
				}
				dtrSet.Close();
				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return strStaffName;
			}
			catch(SqlException sqlExc)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = sqlExc.Message;
				this.Connection.Close();
				sqlComm.Dispose();
				return strStaffName;
			}
		}

		/// <summary>
		/// Function to return the posting status of the Staff ID passed
		/// </summary>
		/// <param name="intStaff">ID of the Staff</param>
		/// <returns>Posting flag</returns>
		public string GetStaffStatus(int intStaff)
		{
			string strStatus = "";
			try
			{
				// The status query must run first because it sets intLastChangedByID, which the
				// name lookup on the next line reads.
				strStatus = GetStaffPostingStatus(intStaff);
				this.strLastChangedByName = GetStaffName(this.intLastChangedByID);
				return strStatus;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Unlike the staff query, the changed-by ID and date come from the client row's own
		/// SETBYID and DATESET columns, not from the status row.
		/// </summary>
		private string GetClientPostingStatus(int intClient)
		{
			string strStatus ="";
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT T.POSTFLAG, T.DESCRIPTION, C.SETBYID, C.DATESET  FROM CLIENTSTATUS T,  CLIENT C WHERE  T.ID = C.STATUSID AND C.ID = @ID ";
			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = intClient;
			try
			{
				//open connection
				if (this.Connection.State == System.Data.ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				SqlDataReader dtrSet = null;
				dtrSet = sqlComm.ExecuteReader();
				while (dtrSet.Read()) 
				{
					this.strPostFlag = dtrSet["POSTFLAG"].ToString(); 
					this.strDescription = dtrSet["DESCRIPTION"].ToString();
					// Reset to 0 first, so a null SETBYID (whose ToString is empty) leaves 0
					// rather than an earlier ID. A null DATESET leaves dtLastChangedOn unchanged.
					this.intLastChangedByID = 0; 
					if(dtrSet["SETBYID"].ToString() != "") this.intLastChangedByID = Convert.ToInt32(dtrSet["SETBYID"].ToString());
					if(dtrSet["DATESET"].ToString() != "") this.dtLastChangedOn = Convert.ToDateTime(dtrSet["DATESET"].ToString());
					strStatus = this.strPostFlag;
				}
				dtrSet.Close();

				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return strStatus;
			}
			catch(SqlException sqlExc)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = sqlExc.Message;
				this.Connection.Close();
				sqlComm.Dispose();
				return strStatus;
			}
		}

		/// <summary>
		/// Function to return the posting status of the Client ID passed
		/// </summary>
		/// <param name="intClient">ID of the Client</param>
		/// <returns>Posting flag</returns>
		public string GetClientStatus(int intClient)
		{
			string strStatus = "";
			try
			{
				strStatus = GetClientPostingStatus(intClient);
				this.strLastChangedByName = GetStaffName(this.intLastChangedByID);
				return strStatus;
			}
			catch
			{
				return "";
			}
		}

		private string GetJobPostingStatus(int intJob)
		{
			string strStatus ="";
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT T.POSTFLAG, T.DESCRIPTION, J.SETBYID, J.DATESET  FROM JOBSTATUS T,  JOB J WHERE  T.ID = J.STATUSID AND J.ID = @ID ";
			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = intJob;
			try
			{
				//open connection
				if (this.Connection.State == System.Data.ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				SqlDataReader dtrSet = null;
				dtrSet = sqlComm.ExecuteReader();
				while (dtrSet.Read()) 
				{
					this.strPostFlag = dtrSet["POSTFLAG"].ToString(); 
					this.strDescription = dtrSet["DESCRIPTION"].ToString();
					// A null SETBYID is tested against DBNull here and skips the assignment
					// without a reset, so intLastChangedByID keeps the value it held before.
					if(dtrSet["SETBYID"] != System.DBNull.Value)
					{
						this.intLastChangedByID = Convert.ToInt32(dtrSet["SETBYID"].ToString()); 
					}
					if(dtrSet["DATESET"].ToString() != "")
					{
						this.dtLastChangedOn = Convert.ToDateTime(dtrSet["DATESET"].ToString());
					}
					strStatus = this.strPostFlag;
				}
				dtrSet.Close();

				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				return strStatus;
			}
			catch(SqlException sqlExc)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = sqlExc.Message;
				this.Connection.Close();
				sqlComm.Dispose();
				return strStatus;
			}
		}

		/// <summary>
		/// Function to return the posting status of the Job ID passed
		/// </summary>
		/// <param name="intJob">ID of the Job</param>
		/// <returns>Posting flag</returns>
		public string GetJobStatus(int intJob)
		{
			string strStatus = "";
			try
			{
				strStatus = GetJobPostingStatus(intJob);
				this.strLastChangedByName = GetStaffName(this.intLastChangedByID);
				return strStatus;
			}
			catch
			{
				return "";
			}
		}


		/// <summary>
		/// Function to return the posting status of the WIPANALYSIS ID passed
		/// </summary>
		/// <param name="intWIP">ID of the WIP Line</param>
		/// <returns>Boolean</returns>
		public bool GetWIPStatus(int intWIP)
		{
			// Starts at 0, so a missing WIPANALYSIS row or a null STATUSID gives the same result
			// as a STATUSID of 0.
			int intStatus = 0;
			Cursor.Current = Cursors.WaitCursor;
			string strSQL = "SELECT STATUSID FROM WIPANALYSIS WHERE ID = @ID ";
			SqlCommand sqlComm = new SqlCommand(strSQL, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = intWIP;
			try
			{
				//open connection
				if (this.Connection.State == System.Data.ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				SqlDataReader dtrSet = null;
				dtrSet = sqlComm.ExecuteReader();
				while (dtrSet.Read()) 
				{
					if (dtrSet["STATUSID"] != System.DBNull.Value)
					{
						intStatus = Convert.ToInt32(dtrSet["STATUSID"].ToString());
					}
				}
				dtrSet.Close();

				sqlComm.Dispose();
				Cursor.Current = Cursors.Default;
				// True only when the status is 0. For example, STATUSID 3 returns false, while
				// null or no row returns true; a SqlException returns false.
				return (intStatus == 0);
			}
			catch(SqlException sqlExc)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg = sqlExc.Message;
				this.Connection.Close();
				sqlComm.Dispose();
				return false;
			}
		}

	}
}
