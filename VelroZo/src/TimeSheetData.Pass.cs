using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	#region Time Sheet Data

	public partial class TimeSheetData
	{
		/// <summary>
		/// Gives every WIP row of one staff member's batch, matched on batch date as well, the year
		/// prefix intYear; returns true on commit, or false with strErrMsg set.
		/// </summary>
		public bool UpdateYrPrefix(int intStaff, int intBatch, DateTime dtB, 
			int intYear)
		{
			Cursor.Current = Cursors.WaitCursor;

			// The YrPrefix <= 0 condition touches only rows with no prefix yet, so a row that
			// already has a prefix keeps it and running this again changes nothing.
			string strSQL = "UPDATE WIP SET YRPREFIX = @YRPREFIX where StaffID=@STAFFID and BatchID=@BATCHID AND BATCHDATE=@BATCHDATE AND YrPrefix <=0 " ;


			SqlCommand curRecords = null;
			SqlTransaction curTran = null;

			try
			{
				curRecords = new SqlCommand();

				// Connection is shared by the class, so it is opened here only when closed and is
				// closed again before the method returns.
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				// The transaction has to be started before it is attached to the command, because
				// a command on a connection with an open transaction needs that transaction set.
				curTran = Connection.BeginTransaction();

				curRecords.Connection = Connection;
				curRecords.Transaction = curTran;
				curRecords.CommandText = strSQL;

				curRecords.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int, 4));
				curRecords.Parameters["@STAFFID"].Value = intStaff;

				curRecords.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int, 4));
				curRecords.Parameters["@BATCHID"].Value = intBatch;

				curRecords.Parameters.Add(new SqlParameter("@BATCHDATE", SqlDbType.DateTime, 4));
				curRecords.Parameters["@BATCHDATE"].Value = dtB;

				curRecords.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int, 4));
				curRecords.Parameters["@YRPREFIX"].Value = intYear;

				// The number of affected rows is not checked, so a batch with no unprefixed rows
				// still commits and returns true.
				curRecords.ExecuteNonQuery();  
				curTran.Commit();

				curRecords.Dispose();
				Connection.Close();

				return true;

			}
			catch(SqlException sqlErr)
			{
				// Rollback runs only if BeginTransaction succeeded; a failure while opening the
				// connection leaves curTran null.
				if (curTran != null) curTran.Rollback();
				Connection.Close();

				curRecords.Dispose();
				if (curTran != null) curTran.Dispose();

				Cursor.Current = Cursors.Default;

				// The message is kept for the caller to show, since the method itself only returns
				// false.
				strErrMsg = sqlErr.Message;
				return false;
			}
			finally
			{
				// Runs after both the return true and the return false, so the connection is
				// closed and the wait cursor reset on every path.
				Connection.Close();
				curRecords.Dispose();
				if (curTran != null) curTran.Dispose();
				Cursor.Current = Cursors.Default;
			}

		}

		/// <summary>
		/// Writes the passed value for one staff member's batch onto the HeaderPassed column of
		/// each current-year ('C') Time row with the given year prefix, leaving the totals columns
		/// as they are.
		/// </summary>
		public bool UpdatePassedOnly(int intStaff, int intBatch, 
			int intYear)
		{
			// The value is fetched before the wait cursor and transaction begin; whatever string
			// GetPassed returns is written unchanged, including an empty one.
			string strPass = GetPassed(intStaff, intBatch, intYear);

			Cursor.Current = Cursors.WaitCursor;

			// YEARFLAG = 'C' and TRANTYPE 'Time' limit the update to current-year time entries, so
			// other transaction types in the same batch keep their HeaderPassed.
			string strSQL = "UPDATE WIP SET HeaderPassed = @HeaderPassed " +
					" " +
				" WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID AND " +
				" YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'" ;

			SqlCommand curRecords = null;
			SqlTransaction curTran = null;

			try
			{
				curRecords = new SqlCommand();

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				curTran = Connection.BeginTransaction();

				curRecords.Connection = Connection;
				curRecords.Transaction = curTran;
				curRecords.CommandText = strSQL;

				curRecords.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int, 4));
				curRecords.Parameters["@STAFFID"].Value = intStaff;

				curRecords.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int, 4));
				curRecords.Parameters["@BATCHID"].Value = intBatch;

				curRecords.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int, 4));
				curRecords.Parameters["@YRPREFIX"].Value = intYear;

				curRecords.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				curRecords.Parameters["@TRANTYPE"].Value = "Time";

				curRecords.Parameters.Add(new SqlParameter("@HeaderPassed", SqlDbType.VarChar));
				curRecords.Parameters["@HeaderPassed"].Value = strPass;

				curRecords.ExecuteNonQuery();  
				curTran.Commit();

				curRecords.Dispose();
				Connection.Close();

				return true;

			}
			catch(SqlException sqlErr)
			{
				if (curTran != null) curTran.Rollback();
				Connection.Close();

				curRecords.Dispose();
				if (curTran != null) curTran.Dispose();

				Cursor.Current = Cursors.Default;

				strErrMsg = sqlErr.Message;
				return false;
			}
			finally
			{
				Connection.Close();
				curRecords.Dispose();
				if (curTran != null) curTran.Dispose();
				Cursor.Current = Cursors.Default;
			}

		}

		/// <summary>
		/// Like UpdatePassedOnly, but it also writes the batch totals, taken from the class fields,
		/// into every matched row in the same statement.
		/// </summary>
		public bool UpdatePassed(int intStaff, int intBatch, 
			int intYear)
		{
			string strPass = GetPassed(intStaff, intBatch, intYear);

			Cursor.Current = Cursors.WaitCursor;

			// All four totals go to every row of the batch, so each row of the batch holds the
			// same batch-wide totals afterwards.
			string strSQL = "UPDATE WIP SET HeaderPassed = @HeaderPassed, " +
				" CHARGEABLE = @CHARGEABLE, NONCHARGEABLE = @NONCHARGEABLE, TOTAL = @TOTAL, OVERTIME = @OVERTIME " +
				" WHERE  BATCHID = @BATCHID AND STAFFID = @STAFFID AND " +
				" YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'" ;

			SqlCommand curRecords = null;
			SqlTransaction curTran = null;

			try
			{
				curRecords = new SqlCommand();

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				curTran = Connection.BeginTransaction();

				curRecords.Connection = Connection;
				curRecords.Transaction = curTran;
				curRecords.CommandText = strSQL;

				curRecords.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int, 4));
				curRecords.Parameters["@STAFFID"].Value = intStaff;

				curRecords.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int, 4));
				curRecords.Parameters["@BATCHID"].Value = intBatch;

				curRecords.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int, 4));
				curRecords.Parameters["@YRPREFIX"].Value = intYear;

				curRecords.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				curRecords.Parameters["@TRANTYPE"].Value = "Time";

				curRecords.Parameters.Add(new SqlParameter("@HeaderPassed", SqlDbType.VarChar));
				curRecords.Parameters["@HeaderPassed"].Value = strPass;

				// dblChargeable, dblNonChargeable, dblTotal and dblOverTime are read as they stand
				// when the method runs; they are not computed here.
				curRecords.Parameters.Add(new SqlParameter("@CHARGEABLE", SqlDbType.Float));
				curRecords.Parameters["@CHARGEABLE"].Value = dblChargeable;

				curRecords.Parameters.Add(new SqlParameter("@NONCHARGEABLE", SqlDbType.Float));
				curRecords.Parameters["@NONCHARGEABLE"].Value = dblNonChargeable;

				curRecords.Parameters.Add(new SqlParameter("@TOTAL", SqlDbType.Float));
				curRecords.Parameters["@TOTAL"].Value = dblTotal;

				curRecords.Parameters.Add(new SqlParameter("@OVERTIME", SqlDbType.Float));
				curRecords.Parameters["@OVERTIME"].Value = dblOverTime;

				curRecords.ExecuteNonQuery();  
				curTran.Commit();

				curRecords.Dispose();
				Connection.Close();

				return true;

			}
			catch(SqlException sqlErr)
			{
				if (curTran != null) curTran.Rollback();
				Connection.Close();

				curRecords.Dispose();
				if (curTran != null) curTran.Dispose();

				Cursor.Current = Cursors.Default;

				strErrMsg = sqlErr.Message;
				return false;
			}
			finally
			{
				Connection.Close();
				curRecords.Dispose();
				if (curTran != null) curTran.Dispose();
				Cursor.Current = Cursors.Default;
			}

		}

		/// <summary>
		/// Returns a one-row table holding the chargeable, non-chargeable and total time stored on
		/// a staff member's current-year time batch, or null with strErrMsg set on a SqlException.
		/// </summary>
		public DataTable GetTotal(int intStaff, int intBatch, 
				int intYear)
		{
			// DISTINCT collapses the copies of the totals that UpdatePassed writes onto each row
			// of the batch, so a consistent batch yields one row.
			string strSQL = "select distinct chargeable as totchargeable, nonchargeable as totnonchargeable, total as tottotal from wip where " +
				
				"batchid=@BATCHID AND " +
				"STAFFID = @STAFFID AND " +
				"YRPREFIX = @YRPREFIX AND " +
				"TRANTYPE = @TRANTYPE AND " +
				"YEARFLAG = 'C'";


			SqlCommand curRecords = null;

			try
			{
				curRecords = new SqlCommand();

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				curRecords.Connection = Connection;
				curRecords.CommandText = strSQL;

				curRecords.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int, 4));
				curRecords.Parameters["@STAFFID"].Value = intStaff;

				curRecords.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int, 4));
				curRecords.Parameters["@BATCHID"].Value = intBatch;

				curRecords.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int, 4));
				curRecords.Parameters["@YRPREFIX"].Value = intYear;

				curRecords.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				curRecords.Parameters["@TRANTYPE"].Value = "Time";


				// The table's column names differ from the SQL aliases; rows are filled by
				// position, so column order here must match the nRow indexes below.
				DataTable dtTotal = new DataTable();
				dtTotal.Columns.Add("Chargeable", System.Type.GetType("System.Double"));
				dtTotal.Columns.Add("NonChargeable", System.Type.GetType("System.Double"));
				dtTotal.Columns.Add("TotalTime", System.Type.GetType("System.Double"));


				SqlDataReader sqlRead = null;
				sqlRead = curRecords.ExecuteReader();

				DataRow nRow = null;
			
				// One row is created before reading, so the table always holds exactly one row; if
				// nothing matches, its three cells stay DBNull.
				nRow = dtTotal.NewRow();

				// If DISTINCT still returns several rows, each row overwrites the earlier values,
				// so the last row read wins for every column that is not null.
				while(sqlRead.Read())
				{

					// A null column is skipped and leaves that cell as it was, either DBNull or a
					// value from an earlier row.
					if (sqlRead["totchargeable"] != System.DBNull.Value)
						nRow[0] = System.Convert.ToDouble(sqlRead["totchargeable"].ToString());
					if (sqlRead["totnonchargeable"] != System.DBNull.Value)
						nRow[1] = System.Convert.ToDouble(sqlRead["totnonchargeable"].ToString());
					if (sqlRead["tottotal"] != System.DBNull.Value)
						nRow[2] = System.Convert.ToDouble(sqlRead["tottotal"].ToString());

				}

				dtTotal.Rows.Add(nRow);

				sqlRead.Close();
				curRecords.Dispose();
				Connection.Close();

				return dtTotal;
			}
			catch(SqlException sqlErr)
			{
				Connection.Close();
				curRecords.Dispose();

				Cursor.Current = Cursors.Default;


				strErrMsg = sqlErr.Message;
				return null;
			}
			finally
			{
				Connection.Close();
				curRecords.Dispose();
				Cursor.Current = Cursors.Default;

			}


		}

		/// <summary>
		/// Returns the PASSED text of the WIP row whose ID is the class field intID, or "" when
		/// there is no such row or a SqlException occurs.
		/// </summary>
		public string GetPass()
		{

			string strData="";

			string strSQL = "SELECT PASSED FROM WIP WHERE ID = @ID ";

			// BrowseConnection is used here instead of Connection, and it is not closed after a
			// successful read.
			SqlCommand curRecords = new SqlCommand(strSQL, BrowseConnection);

			curRecords.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int, 4));
			curRecords.Parameters["@ID"].Value = intID;
			

			try
			{
				if (BrowseConnection.State == ConnectionState.Closed)
				{
					BrowseConnection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				// Each row read replaces strData, so the value returned is the last one read; with
				// no rows it stays "".
				while(nRead.Read())
				{
					strData = nRead["PASSED"].ToString();
				}

				nRead.Close();
				curRecords.Dispose();

				return strData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return "";
			}
		}

		/// <summary>
		/// Same lookup as GetPass(), but the row ID is passed in as intTID instead of being read
		/// from intID.
		/// </summary>
		public string GetPass(int intTID)
		{

			string strData="";

			string strSQL = "SELECT PASSED FROM WIP WHERE ID = @ID ";

			SqlCommand curRecords = new SqlCommand(strSQL, BrowseConnection);

			curRecords.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int, 4));
			curRecords.Parameters["@ID"].Value = intTID;
			

			try
			{
				if (BrowseConnection.State == ConnectionState.Closed)
				{
					BrowseConnection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				while(nRead.Read())
				{
					strData = nRead["PASSED"].ToString();
				}

				nRead.Close();
				curRecords.Dispose();

				return strData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return "";
			}
		}

		/// <summary>
		/// Returns the discount from WIPDiscount linked to the job, but only if that job belongs to
		/// the given client; otherwise the result is -1.
		/// </summary>
		public double GetJobDiscount(int intJob, int intClient)
		{
			// -1 marks "no discount found", so a job with a stored discount of 0 can still be told
			// apart from a job or client that did not match.
			double nData	= -1;
			string strSQL	= "";

			strSQL = "SELECT W.Discount FROM Job J, WIPDiscount W ";
			strSQL += "WHERE J.WIPDiscID = W.ID AND J.ID = @JobID AND ";
			strSQL += "J.ClientID = @ClientID ";

			SqlCommand curRecords = new SqlCommand(strSQL, Connection);

			curRecords.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int, 4));
			curRecords.Parameters["@JobID"].Value = intJob;
			
			curRecords.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int, 4));
			curRecords.Parameters["@ClientID"].Value = intClient;

			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				while(nRead.Read())
				{
					nData = Convert.ToDouble(nRead["Discount"]);
				}

				nRead.Close();
				curRecords.Dispose();

				return nData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return -1.0;
			}
		}

		/// <summary>
		/// Returns the client's discount through its WIPDiscID link, or 0 when the client has none,
		/// so here "none" and a zero discount look the same.
		/// </summary>
		public double GetClientDiscount(int intClient)
		{
			double nData	= 0;
			string strSQL	= "";

			strSQL = "SELECT W.Discount FROM Client C, WIPDiscount W ";
			strSQL += "WHERE C.WIPDiscID = W.ID AND C.ID = @ClientID ";

			SqlCommand curRecords = new SqlCommand(strSQL, Connection);

			curRecords.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int, 4));
			curRecords.Parameters["@ClientID"].Value = intClient;

			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				while(nRead.Read())
				{
					nData = Convert.ToDouble(nRead["Discount"]);
				}

				nRead.Close();
				curRecords.Dispose();

				return nData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return 0.0;
			}
		}

		/// <summary>
		/// Returns the highest (boolMax true) or lowest batch ID among current-year time entries;
		/// intYear is not used in the query.
		/// </summary>
		public int GetMinMaxBatchNumber(int intYear, bool boolMax)
		{
			int nData	= 0;
			string strSQL	= "";

			if (boolMax)
			{
				strSQL = "SELECT MAX(BATCHID) AS MAXBATCH FROM WIP WHERE TRANTYPE = 'Time' " ;
			}
			else
			{
				// Both branches alias the result MAXBATCH so that the reading loop below can
				// handle either one.
				strSQL = "SELECT MIN(BATCHID) AS MAXBATCH FROM WIP WHERE TRANTYPE = 'Time' " ;
			}

			// Appended after the branch so that both the MIN and the MAX query are limited to
			// current-year rows.
			strSQL += "AND  YEARFLAG = 'C'";

			SqlCommand curRecords = new SqlCommand(strSQL, Connection);

			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				while(nRead.Read())
				{
					// MIN or MAX over no rows still returns one row holding NULL, which ToString
					// turns into ""; that case returns 0. For example, if no current-year Time
					// rows exist, the result is 0 and not an exception.
					if (nRead["MAXBATCH"].ToString()== "")
						nData = 0;
					else
						nData = Convert.ToInt32(nRead["MAXBATCH"]);
				}

				nRead.Close();
				curRecords.Dispose();

				return nData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return 0;
			}
		}

		/// <summary>
		/// Builds a table of time entries for a grid: with PassTime true it lists unpassed
		/// current-year time, otherwise passed time that no WIPALLOCATION row points at. The
		/// caller's extra SQL narrows the list.
		/// </summary>
		public DataTable FetchPassedTimeData(string strCriteria, bool boolFrom, bool boolTo, DateTime FromDate, DateTime ToDate, bool PassTime)
		{

			Cursor.Current = Cursors.WaitCursor;

			DataTable datTemp = new DataTable();

			string strSQL;
			// Both queries use LEFT OUTER JOIN, so an entry with a missing staff, client, job, WIP
			// analysis or activity still appears, with empty codes.
			if (PassTime)
			{
				//Get all not yet passed time
				 strSQL = "select T.*, S.CODE AS STAFFCODE, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE " +
					"FROM WIP T LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
					"LEFT JOIN NAME N ON C.NameID = N.id " +
					"WHERE TRANTYPE = 'Time' AND T.YEARFLAG = 'C' AND PASSED = 'No' " ;
			}
			else
			{
				//Get all passed time that are not allocated to invoice or credit note
			 strSQL = "select T.*, S.CODE AS STAFFCODE, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE, WA.WIPID " +
				"FROM WIP T LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
				"LEFT JOIN NAME N ON C.NameID = N.id " +
				"LEFT JOIN WIPALLOCATION WA ON T.ID = WA.WIPID " +
				"WHERE T.TRANTYPE = 'Time' AND T.YEARFLAG = 'C' AND PASSED = 'Yes' AND WA.WIPID is null " ;
			}

			// strCriteria is appended straight after the WHERE conditions, so it must start with
			// AND (or be empty), and it may refer to @FROMDATE and @TODATE.
			strSQL += strCriteria;

			SqlCommand curRecords = new SqlCommand(strSQL, Connection);
			SqlDataReader Timedr = null;

			curRecords.Parameters.Clear();

			try
			{

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
			

				// The date parameters are added only when their flags are set; each flag must
				// match whether strCriteria refers to that parameter, or the query fails.
				if (boolFrom)
				{
					curRecords.Parameters.Add(new SqlParameter("@FROMDATE", SqlDbType.DateTime, 4));
					curRecords.Parameters["@FROMDATE"].Value = FromDate;
				}

				if (boolTo)
				{
					curRecords.Parameters.Add(new SqlParameter("@TODATE", SqlDbType.DateTime, 4));
					curRecords.Parameters["@TODATE"].Value = ToDate;
				}

				Timedr = curRecords.ExecuteReader();

				// The object array passed to Rows.Add below is matched to these columns by
				// position, so adding, removing or moving a column means changing that array the
				// same way.
				datTemp.Columns.Add("ID", System.Type.GetType("System.String"));
				datTemp.Columns.Add("BatchID", System.Type.GetType("System.String"));
				datTemp.Columns.Add("BatchNo", System.Type.GetType("System.String"));
				datTemp.Columns.Add("YrPrefix", System.Type.GetType("System.String"));
				datTemp.Columns.Add("StaffID", System.Type.GetType("System.String"));
				datTemp.Columns.Add("StaffCode", System.Type.GetType("System.String"));
				datTemp.Columns.Add("PostDate", System.Type.GetType("System.DateTime"));
				datTemp.Columns.Add("RefNo", System.Type.GetType("System.String"));
				datTemp.Columns.Add("AccUnits", System.Type.GetType("System.String"));
				datTemp.Columns.Add("BatchTotal", System.Type.GetType("System.String"));
				datTemp.Columns.Add("CheckTotal", System.Type.GetType("System.String"));
				datTemp.Columns.Add("Narration", System.Type.GetType("System.String"));
				datTemp.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
				datTemp.Columns.Add("ClientCode", System.Type.GetType("System.String"));
				datTemp.Columns.Add("JobCode", System.Type.GetType("System.String"));
				datTemp.Columns.Add("WIPDrCode", System.Type.GetType("System.String"));
				datTemp.Columns.Add("WIPDrDesc", System.Type.GetType("System.String"));
				datTemp.Columns.Add("ActivityCode", System.Type.GetType("System.String"));
	
				datTemp.Columns.Add("Units", System.Type.GetType("System.Double"));
				datTemp.Columns.Add("RateID", System.Type.GetType("System.String"));
				datTemp.Columns.Add("Rate", System.Type.GetType("System.Double"));
				datTemp.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
				datTemp.Columns.Add("DiscPercent", System.Type.GetType("System.String"));
				datTemp.Columns.Add("DiscAmount", System.Type.GetType("System.String"));
				datTemp.Columns.Add("SurchargePercent", System.Type.GetType("System.String"));
				datTemp.Columns.Add("SurchargeAmount", System.Type.GetType("System.String"));
				datTemp.Columns.Add("Cap", System.Type.GetType("System.String"));
				datTemp.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
				datTemp.Columns.Add("CostRate", System.Type.GetType("System.String"));
				datTemp.Columns.Add("CostAmount", System.Type.GetType("System.String"));

				datTemp.Columns.Add("Balance", System.Type.GetType("System.String"));
				datTemp.Columns.Add("Passed", System.Type.GetType("System.Boolean"));
				datTemp.Columns.Add("CreatedBy", System.Type.GetType("System.String"));
				datTemp.Columns.Add("CreatedOn", System.Type.GetType("System.String"));
				datTemp.Columns.Add("LastChangedBy", System.Type.GetType("System.String"));
				datTemp.Columns.Add("LastChangedOn", System.Type.GetType("System.String"));
				datTemp.Columns.Add("Name", System.Type.GetType("System.String"));

				datTemp.Columns.Add("Review", System.Type.GetType("System.Boolean"));

				while(Timedr.Read())
				{

					// create temp date variables to prevent error if the date is null.
					DateTime nPostDate	= Convert.ToDateTime(null);
					DateTime nTranDate	= Convert.ToDateTime(null);
					DateTime nCreatedOn	= Convert.ToDateTime(null);
					DateTime nChangedOn	= Convert.ToDateTime(null);

					// An empty string means the column is null, and the date is then left at
					// DateTime.MinValue, the value Convert.ToDateTime(null) gives.
					if (Timedr["POSTDATE"].ToString().Length>0)
						nPostDate = Convert.ToDateTime(Timedr["POSTDATE"].ToString());
					if (Timedr["TranDate"].ToString().Length>0)
						nTranDate = Convert.ToDateTime(Timedr["TranDate"].ToString());
					if (Timedr["CreatedOn"].ToString().Length>0)
						nCreatedOn = Convert.ToDateTime(Timedr["CreatedOn"].ToString());
					if (Timedr["LastChangedOn"].ToString().Length>0)
						nChangedOn = Convert.ToDateTime(Timedr["LastChangedOn"].ToString());

					bool nPassed;
					// Only the exact text "Yes" counts as true; "No", null and any other value all
					// become false.
					if (Timedr["Passed"].ToString()== "Yes")
						nPassed = true;
					else
						nPassed = false;

					bool nReview;
					if (Timedr["Reviewed"].ToString()== "Yes")
						nReview = true;
					else
						nReview = false;

					// The flags and dates worked out above go in as typed values, while most other
					// fields are stored as their string form, matching the column types declared
					// above.
					datTemp.Rows.Add(new Object[] {Timedr["ID"].ToString(), 
					Timedr["BatchID"].ToString(), 
					Timedr["BatchNo"].ToString(),
					Timedr["YrPrefix"].ToString(),
					Timedr["StaffID"].ToString(),
					Timedr["StaffCode"].ToString(),
					nPostDate, 
					Timedr["RefNo"].ToString(),
					Timedr["AccUnits"].ToString(),
					Timedr["BatchTotal"].ToString(),
					Timedr["CheckTotal"].ToString(),
					Timedr["Narration"].ToString(),
					nTranDate,
					Timedr["ClientCode"].ToString(),
					Timedr["JobCode"].ToString(),
					Timedr["WIPDrCode"].ToString(),
					Timedr["WIPDrDesc"].ToString(),
					Timedr["ActivityCode"].ToString(),
					Convert.ToDouble(Timedr["Units"].ToString()),
					Timedr["RateID"].ToString(),
					Convert.ToDouble(Timedr["Rate"].ToString()),
					Convert.ToDouble(Timedr["NetAmount"].ToString()),
					Timedr["DiscPercent"].ToString(),
					Timedr["DiscAmount"].ToString(),
					Timedr["SurchargePercent"].ToString(),
					Timedr["SurchargeAmount"].ToString(),
					Timedr["Cap"].ToString(),
					Convert.ToDouble(Timedr["GrossAmount"].ToString()),
					Timedr["CostRate"].ToString(),
					Timedr["CostAmount"].ToString(),
					Timedr["Balance"].ToString(),
					nPassed,
					Timedr["CreatedBy"].ToString(),
					nCreatedOn,
					Timedr["LastChangedBy"].ToString(),
					nChangedOn,
					Timedr["Name"].ToString(),
					nReview});
					
				}


				Timedr.Close();
				curRecords.Dispose();

				Cursor.Current = Cursors.Default;

				return datTemp;

			}
			catch(SqlException sqlErr)
			{

				Cursor.Current = Cursors.Default;

				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				// On a SqlException the caller gets null instead of an empty table, so null must
				// be checked before binding.
				return null;
			}

		}

		/// <summary>
		/// Returns the staff ID of the given WIP row if the logged-on user (intLogonUser) is that
		/// staff member, their partner or their manager; otherwise 0.
		/// </summary>
		public int CanStaffPass(int WIPID)
		{
			int nData	= 0;
			string strSQL	= "";

			// Although STAFF is left-joined, the conditions on S.ID, S.PARTNERID and S.MANAGERID
			// drop any row without a matching staff record, so an orphaned WIP row gives 0.
			strSQL = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T LEFT OUTER JOIN " +
				"STAFF S ON  T.STAFFID = S.ID WHERE ((S.ID = @LOGONID) OR " +
				"(S.PARTNERID = @LOGONID) OR (S.MANAGERID = @LOGONID)) and T.ID = @WIPID";
				
			SqlCommand curRecords = new SqlCommand(strSQL, Connection);

			curRecords.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int, 4));
			curRecords.Parameters["@WIPID"].Value = WIPID;

			curRecords.Parameters.Add(new SqlParameter("@LOGONID", SqlDbType.Int, 4));
			curRecords.Parameters["@LOGONID"].Value = intLogonUser;
			
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				while(nRead.Read())
				{
					// A null STAFFID gives 0, the same result as no permission, so callers cannot
					// tell the two apart.
					if (nRead["STAFFID"].ToString()== "")
						nData = 0;
					else
						nData = Convert.ToInt32(nRead["STAFFID"]);
				}

				nRead.Close();
				curRecords.Dispose();

				return nData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return 0;
			}
		}

		/// <summary>
		/// Batch form of the check: returns intStaff if the logged-on user may pass that staff
		/// member's current-year time batch and at least one such row exists, else 0.
		/// </summary>
		public int CanStaffPass(int intStaff, int intBatch, int intYear)
		{
			int nData	= 0;
			string strSQL	= "";

			// T.STAFFID = @STAFFID makes every returned row carry the same staff ID, so the result
			// does not depend on how many rows the batch has.
			strSQL = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T LEFT OUTER JOIN " +
				"STAFF S ON  T.STAFFID = S.ID WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) OR " +
				"(S.MANAGERID = @LOGONID)) " +
				"AND T.BATCHID = @BATCHID AND T.TRANTYPE = 'TIME' AND T.STAFFID = @STAFFID " +
				"AND T.YRPREFIX = @YRPREFIX AND YEARFLAG = 'C'";
				
			SqlCommand curRecords = new SqlCommand(strSQL, Connection);




			curRecords.Parameters.Add(new SqlParameter("@LOGONID", SqlDbType.Int, 4));
			curRecords.Parameters["@LOGONID"].Value = intLogonUser;

			curRecords.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int, 4));
			curRecords.Parameters["@BATCHID"].Value = intBatch;

			curRecords.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int, 4));
			curRecords.Parameters["@STAFFID"].Value = intStaff;

			curRecords.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int, 4));
			curRecords.Parameters["@YRPREFIX"].Value = intYear;

			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				SqlDataReader nRead = null;
				nRead = curRecords.ExecuteReader();
				
				while(nRead.Read())
				{
					if (nRead["STAFFID"].ToString()== "")
						nData = 0;
					else
						nData = Convert.ToInt32(nRead["STAFFID"]);
				}

				nRead.Close();
				curRecords.Dispose();

				return nData;

			}
			catch(SqlException sqlErr)
			{
				strErrMsg = sqlErr.Message;
				Connection.Close();
				curRecords.Dispose();

				return 0;
			}
		}

		/// <summary>
		/// Returns true if DateValue lies inside any period marked locked, with both ends included;
		/// AddEdit and ShowMessage are not used.
		/// </summary>
		public bool IsDateinLockedPeriod(DateTime DateValue, string AddEdit, bool ShowMessage)
		{
			bool blnFoundDates = false;
			SqlDataReader dr = null;
			string strSQL = "SELECT COUNT(*) AS RECCOUNT FROM ";
			strSQL += "PeriodsDate WHERE IsLocked = 'Yes' AND  ";
			// The same value is bound to @FromDate and @ToDate, so this checks PeriodFromDate <=
			// date <= PeriodToDate, and a date equal to either end counts as locked.
			strSQL += "PeriodFromDate <= @FromDate AND PeriodToDate >= @ToDate";

			// A separate connection made from sqlConn's connection string leaves the shared
			// Connection's state untouched.
			SqlConnection cnSetCash = new SqlConnection(sqlConn.ConnectionString);
			SqlCommand cmSetCash = new SqlCommand(strSQL, cnSetCash);

			cmSetCash.Parameters.Add(new SqlParameter("@FromDate", SqlDbType.DateTime));
			cmSetCash.Parameters.Add(new SqlParameter("@ToDate", SqlDbType.DateTime));
			cmSetCash.Parameters["@FromDate"].Value = DateValue;
			cmSetCash.Parameters["@ToDate"].Value = DateValue;

			try
			{
				if (cnSetCash.State == ConnectionState.Open)
				{
					cnSetCash.Close();
				}
				cnSetCash.Open();

				dr = cmSetCash.ExecuteReader();
				if (dr.Read())
				{
					// COUNT(*) always returns one row; any count above zero, whether one locked
					// period or several overlapping ones, gives true.
					if (Convert.ToInt32(dr["RECCOUNT"]) > 0)
					{
						blnFoundDates = true;
					}
				}

				dr.Close();
				cnSetCash.Close();
				cnSetCash.Dispose();
				cmSetCash.Dispose();
			}
			catch
			{
				cnSetCash.Close();
				cnSetCash.Dispose();
				cmSetCash.Dispose();
			}

			return blnFoundDates;
		}
	}

	#endregion
}
