/*
 * Records how work-in-progress amounts for a client job are allocated, billed and totalled in a
 * SQL Server database, working on values set through the properties before each call. Callers set
 * Connection and call BeginTransaction, which opens it and starts sqlTran. Every method that
 * writes, apart from the two WIP analysis rebuilds, attaches sqlTran to its commands, and the
 * caller then ends the work with CommitTransaction or RollbackTransaction. FetchAllocableData
 * reads a job's rows that are not fully allocated, on a connection of its own, into a DataTable;
 * InsertWIPAlloc then records each allocation of the WIP row in WIPID against the adjustment in
 * ID. The bill methods keep Bill rows whose journal is ID, and UpdateWIPBalance posts those rows
 * to WIPANALYSIS debits and credits. InitializeWIPAnalysisBalance and UpdateWIPAnalysisBalance
 * rebuild those totals outside the transaction by closing and reopening Connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

/// <summary>
/// Summary description for StandaloneWIPAlloc.
/// </summary>
namespace VelroZo
{
	public class StandaloneWIPAlloc
	{
		/// <summary>
		/// Every method uses this shared connection except FetchAllocableData, which only borrows
		/// its connection string. BeginTransaction and the two WIP analysis rebuilds close it and
		/// open it again.
		/// </summary>
		private SqlConnection sqlConn;
		/// <summary>
		/// Only BeginTransaction sets this. InsertWIPAlloc, InsertWIP and DeleteWIP roll it back
		/// themselves when they hit a SqlException, so after one of them returns false the
		/// transaction is already finished.
		/// </summary>
		private SqlTransaction sqlTran;
		/// <summary>
		/// FetchAllocableData compares this against exactly "Yes". Any other value, including this
		/// default, keeps accrued rows whatever their sign-off state.
		/// </summary>
		private string strDraftBilling = "No";
		private int intUserID;
		private string strWIPTranType;
		private string strADJTranType;
		private string strTranSubType;
		private int intClientID;
		private int intJobID;
		/// <summary>
		/// Serves as the ADJID of a WIPALLOCATION row and as the JOURNALID of every Bill row that
		/// the bill methods read, insert, update or delete.
		/// </summary>
		private int intID;
		/// <summary>
		/// ID of the WIP row being allocated. It is written to WIPALLOCATION.WIPID and picks the
		/// WIP row whose AllocAmount and Balance InsertWIPAlloc changes.
		/// </summary>
		private int intWIPID;
		private int intStaffID;
		/// <summary>
		/// Narrows the Accrued WIP NetAmount updates to one WIPDRID.
		/// </summary>
		private int intWIPDRID;
		/// <summary>
		/// Written as WIPCRID only when InsertWIP creates a row of subtype "WIP Billed"; every
		/// other inserted row gets 0.
		/// </summary>
		private int intWIPBilledControl;

		private DateTime dtWIPTranDate;
		/// <summary>
		/// GetBillTranDate fills this from JOURNAL.TranDate. It becomes ADJTRANDATE in
		/// WIPALLOCATION and the fallback Bill date in UpdateWIPForWIPBilled.
		/// </summary>
		private DateTime dtADJTranDate;
		/// <summary>
		/// Amount of one allocation. It is added to WIPALLOCATION.AMOUNT and WIP.AllocAmount and
		/// subtracted from WIP.Balance.
		/// </summary>
		private double dblAllocAmount;
		/// <summary>
		/// Added to the NetAmount of an existing Bill row, or used as NetAmount, GrossAmount and
		/// Balance of a new one.
		/// </summary>
		private double dblTotalAmount;
		private int intCostCentreID;
		/// <summary>
		/// FetchAllocableData stores only the SqlException message here. The other methods store
		/// the full exception text, including the stack trace.
		/// </summary>
		private string strErrMsg;
		private bool boolRelateUser;
		public StandaloneWIPAlloc()
		{
		}

		public int UserID
		{
			get { return intUserID; }
			set { intUserID = value; }
		}
		public string WIPTranType
		{
			get
			{
				return strWIPTranType;
			}
			set
			{
				strWIPTranType = value;
			}
		}
		public string ADJTranType
		{
			get
			{
				return strADJTranType;
			}
			set
			{
				strADJTranType = value;
			}
		}
		public string TranSubType
		{
			get
			{
				return strTranSubType;
			}
			set
			{
				strTranSubType = value;
			}
		}
		public int ClientID
		{
			get
			{
				return intClientID;
			}
			set
			{
				intClientID = value;
			}
		}
		public int JobID
		{
			get
			{
				return intJobID;
			}
			set
			{
				intJobID = value;
			}
		}
		public int StaffID
		{
			get
			{
				return intStaffID;
			}
			set
			{
				intStaffID = value;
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
		public int WIPID
		{
			get
			{
				return intWIPID;
			}
			set
			{
				intWIPID = value;
			}
		}
		public int WIPDRID
		{
			get
			{
				return intWIPDRID;
			}
			set
			{
				intWIPDRID = value;
			}
		}
		public int WIPBilledControl
		{
			get
			{
				return intWIPBilledControl;
			}
			set
			{
				intWIPBilledControl = value;
			}
		}
		public DateTime WIPTranDate
		{
			get
			{
				return dtWIPTranDate;
			}
			set
			{
				dtWIPTranDate = value;
			}
		}
		public DateTime ADJTranDate
		{
			get
			{
				return dtADJTranDate;
			}
			set
			{
				dtADJTranDate = value;
			}
		}
		public double AllocAmount
		{
			get
			{
				return dblAllocAmount;
			}
			set
			{
				dblAllocAmount = value;
			}
		}
		public double TotalAmount
		{
			get
			{
				return dblTotalAmount;
			}
			set
			{
				dblTotalAmount = value;
			}
		}
		public int CostCentreID
		{
			get
			{
                return intCostCentreID;
			}
			set
			{
				intCostCentreID = value;
			}
		}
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
		public bool RelateUser
		{
			get
			{
				return boolRelateUser;
			}
			set
			{
				boolRelateUser = value;
			}
		}

		/// <summary>
		/// Only the exact string "Yes" turns on the sign-off filter for accrued rows in
		/// FetchAllocableData.
		/// </summary>
		public string DraftBilling
		{
			get { return strDraftBilling; }
			set { strDraftBilling = value; }
		}

		/// <summary>
		/// Closing an open connection first makes sure Open runs on a fresh connection; a
		/// transaction still pending on it is discarded by the close. Returns false, with the
		/// exception text in ErrorMsg, when Connection is null or Open or BeginTransaction fails.
		/// </summary>
		public bool BeginTransaction()
		{
			try
			{
				if (this.Connection.State == System.Data.ConnectionState.Open)
					this.Connection.Close();
				this.Connection.Open();
				sqlTran = Connection.BeginTransaction();
				return true;
			}
			catch (Exception ex)
			{
				ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// Failures, including a call with no transaction started, are only written to ErrorMsg.
		/// Nothing is returned, so callers have to inspect ErrorMsg themselves.
		/// </summary>
		public void CommitTransaction()
		{
			try
			{
				sqlTran.Commit();
			}
			catch (Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
		}

		/// <summary>
		/// Like CommitTransaction, this reports failure only through ErrorMsg. Calling it after a
		/// method has already rolled back fails here, because that transaction is already complete.
		/// </summary>
		public void RollbackTransaction()
		{
			try
			{
				sqlTran.Rollback();
			}
			catch (Exception ex)
			{
				ErrorMsg = ex.ToString();
			}
		}

		/// <summary>
		/// Returns the job's rows that still carry an unallocated amount, ordered by date and then
		/// ID, or null after a SqlException. The two flags drop Expense rows whose ExpenseType is
		/// "Direct" or "Indirect" respectively. ClientID and JobID are also kept in the fields, so
		/// later bill calls act on the same client and job.
		/// </summary>
		public DataTable FetchAllocableData(int ClientID, int JobID, string Selection, bool boolIgnoreDirectLinkedOutlay, bool boolIgnoreInDirectLinkedOutlay)
		{
			intClientID = ClientID;
			intJobID = JobID;

			string strQuery;
			string strTranType;
			double dblAmt = 0.0;
			double dblAlloc = 0.0;

			SqlDataReader sqlRdr = null;
			DataTable dt = null;
			// The wait cursor is reset on the success path and in the SqlException handler.
			Cursor.Current = Cursors.WaitCursor;
			SqlCommand sqlComm = new SqlCommand();


			SqlConnection sqlConn1 = null;
			try
			{
				dt = new DataTable();
				// Runs on a separate connection built from the same string. The read therefore is
				// not part of sqlTran and does not change the open state of Connection.
				sqlConn1 = new SqlConnection(Connection.ConnectionString);
				sqlComm.Connection = sqlConn1;
				if (sqlConn1.State == ConnectionState.Closed)
				{
					sqlConn1.Open();
				}
				// Keeps passed Time, Expense and Journal rows plus Bill rows of subtype Accrued
				// WIP for the client and job. WipDrID is returned under the alias WIPID, so the
				// table's WIPID column holds the analysis ID, not the WIP row ID.
				strQuery = "SELECT W.ID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.TranType, W.TranSubType, W.ClientID, ";
				strQuery += "W.JobID,W.NetAmount,W.GrossAmount, W.AllocAmount, W.StaffID,S.Code as StaffCode,W.WipDrID as WIPID, W.CostCentreID,W.SignedOff, WA.Code as WIPCODE, WA.Description,W.ExpenseType ";
				strQuery += "FROM WIP W LEFT OUTER JOIN STAFF S ON S.ID=W.StaffID LEFT OUTER JOIN WIPANALYSIS WA ON WA.ID=W.WipDrID WHERE ";
				strQuery += "((W.TranType IN ('Time', 'Expense', 'Journal') AND W.PASSED='Yes') OR ";
				strQuery += "(W.TranType='Bill' AND W.TranSubType='Accrued WIP')) AND W.ClientID = @ClientID AND W.JobID = @JobID ";
				// The second OR branch is the bare ABS comparison, so the amount test keeps any
				// row whose NetAmount and AllocAmount differ in size. For example, Net 1000 with
				// Alloc -1000 is left out, while Net 1000 with Alloc 400 is kept.
				strQuery += "AND ((ABS(W.NetAmount) <> ABS(W.AllocAmount) AND TRANTYPE IN('Time', 'Expense', 'Journal') AND PASSED='Yes') OR  ";
				strQuery += "(ABS(W.NetAmount) <> ABS(W.AllocAmount))) Order By W.TranDate, W.ID ";

				// UNALLOCAMOUNT is filled as NetAmount minus AllocAmount. ALLOCATION and
				// TEMPALLOCATION start at 0 for the caller to fill in.
				dt.Columns.Add("ID", Type.GetType("System.Int32"));
				dt.Columns.Add("JOURNALID", Type.GetType("System.Int32"));
				dt.Columns.Add("CLIENTID", Type.GetType("System.Int32"));
				dt.Columns.Add("JOBID", Type.GetType("System.Int32"));
				dt.Columns.Add("TRANDATE", Type.GetType("System.DateTime"));
				dt.Columns.Add("STAFFID", Type.GetType("System.Int32"));
				dt.Columns.Add("STAFFCODE", Type.GetType("System.String"));
				dt.Columns.Add("WIPID", Type.GetType("System.Int32"));
				dt.Columns.Add("WIPCODE", Type.GetType("System.String"));
				dt.Columns.Add("WIPDESCRIPTION", Type.GetType("System.String"));
				dt.Columns.Add("TRANTYPE", Type.GetType("System.String"));
				dt.Columns.Add("NETAMOUNT", Type.GetType("System.Double"));
				dt.Columns.Add("UNALLOCAMOUNT", Type.GetType("System.Double"));
				dt.Columns.Add("ALLOCATION", Type.GetType("System.Double"));
				dt.Columns.Add("TEMPALLOCATION", Type.GetType("System.Double"));
				dt.Columns.Add("COSTCENTREID", Type.GetType("System.Int32"));
				dt.Columns.Add("SignedOff", Type.GetType("System.String"));

				sqlComm.CommandText = strQuery;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
				sqlComm.Parameters["@ClientID"].Value = ClientID;
				sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
				sqlComm.Parameters["@JobID"].Value = JobID;
				sqlRdr = sqlComm.ExecuteReader();
				while (sqlRdr.Read())
				{
					dblAmt = 0.0;
					dblAlloc = 0.0;

					// Expense rows are skipped by ExpenseType only when the matching flag is set.
					// Rows of any other type pass this check untouched.
					if (sqlRdr["TRANTYPE"].ToString() == "Expense")
					{
						if (boolIgnoreDirectLinkedOutlay && sqlRdr["ExpenseType"].ToString() == "Direct")
						{
							continue;
						}
						if (boolIgnoreInDirectLinkedOutlay && sqlRdr["ExpenseType"].ToString() == "Indirect")
						{
							continue;
						}
					}

					// Only accrued rows that are negative or zero get past this check, and the
					// zero ones are dropped further down. An accrued row with Net 500 is skipped;
					// one with Net -500 and Alloc -200 is kept with UNALLOCAMOUNT -300.
					if (sqlRdr["TranSubType"].ToString() == "Accrued WIP" && Convert.ToDouble(sqlRdr["NETAMOUNT"]) > 0.0)
					{
						//Just need Accrued WIP since no required bill generated when Accrued WIP
						continue;
					}
					// Under draft billing an accrued row is skipped only when SignedOff is exactly
					// "No"; any other value passes.
					if (sqlRdr["TranSubType"].ToString() == "Accrued WIP" && (DraftBilling == "Yes" && sqlRdr["SignedOff"].ToString() == "No"))
					{
						//For DraftBilling = "Yes", Just need Accrued WIP which is Signed Off
						continue;
					}
					// Both branches read the amounts the same way. Only the TRANTYPE label
					// differs: accrued rows show "Accrued WIP" instead of their stored type
					// "Bill".
					if (sqlRdr["TranSubType"].ToString() == "Accrued WIP")
					{
						strTranType = "Accrued WIP";
						dblAmt = Convert.ToDouble(sqlRdr["NETAMOUNT"]);
						dblAlloc = Convert.ToDouble(sqlRdr["ALLOCAMOUNT"]);
					}
					else
					{
						strTranType = sqlRdr["TRANTYPE"].ToString();
						dblAmt = Convert.ToDouble(sqlRdr["NETAMOUNT"]);
						dblAlloc = Convert.ToDouble(sqlRdr["ALLOCAMOUNT"]);
					}
					// The query compares only absolute sizes, so a row with NetAmount 0 and a
					// nonzero AllocAmount can arrive. It is dropped here.
					if (dblAmt == 0.0)
					{
						continue;
					}
					// The values follow the column order up to COSTCENTREID. Names from the LEFT
					// JOINs become "" when nothing matches, because converting DBNull to a string
					// gives an empty string. A DBNull in an integer column instead makes
					// Convert.ToInt32 throw InvalidCastException, which leaves this method after
					// the finally block has disposed the connection and command.
					dt.Rows.Add(new object[] {Convert.ToInt32(sqlRdr["ID"]), 
												Convert.ToInt32(sqlRdr["JOURNALID"]),
												Convert.ToInt32(sqlRdr["CLIENTID"]),
												Convert.ToInt32(sqlRdr["JOBID"]),
												Convert.ToDateTime(sqlRdr["TRANDATE"]),
												Convert.ToInt32(sqlRdr["STAFFID"]),
												Convert.ToString(sqlRdr["STAFFCODE"]),
												Convert.ToInt32(sqlRdr["WIPID"]),
												Convert.ToString(sqlRdr["WIPCODE"]),
												Convert.ToString(sqlRdr["DESCRIPTION"]),
												strTranType,
												dblAmt,
												(dblAmt - dblAlloc),
												0,	
												0,
												Convert.ToInt32(sqlRdr["COSTCENTREID"])
											});
				}

				// The finally block closes the connection and disposes the command again.
				// Repeating Close and Dispose on them is harmless.
				sqlRdr.Close();
				sqlComm.Dispose();
				sqlConn1.Close();
				Cursor.Current = Cursors.Default;

				return dt;
			}
			catch (SqlException sqlEx)
			{
				strErrMsg = sqlEx.Message;
				if (sqlRdr != null)
					sqlRdr.Close();
				sqlConn1.Close();
				sqlConn1.Dispose();
				sqlConn1 = null;
				sqlComm.Dispose();
				sqlComm = null;
				Cursor.Current = Cursors.Default;
				return null;
			}
			finally
			{
				// Runs after both return statements. On the success path this is where the
				// connection and command are finally disposed.
				if (sqlConn1 != null)
				{
					sqlConn1.Close();
					sqlConn1.Dispose();
					sqlConn1 = null;
				}
				if (sqlComm != null)
				{
					sqlComm.Dispose();
					sqlComm = null;
				}
			}
		}

		/// <summary>
		/// Needs BeginTransaction first, plus WIPID, ID, both tran types and dates, AllocAmount,
		/// StaffID and UserID set. Returns true after both writes, or false after a SqlException,
		/// by which time it has rolled back sqlTran and closed Connection. Any later transactional
		/// call then needs a new BeginTransaction.
		/// </summary>
		public bool InsertWIPAlloc()
		{
			SqlCommand sqlComm = null;
			try
			{
				// Verify existance of record in table WIPALLOCATION
				string strQuery = "SELECT COUNT(*) AS TCNT FROM WIPALLOCATION WHERE WIPID=@WIPID AND ADJID=@ADJID";
				// Every command here is tied to sqlTran, so it has to run on the connection
				// BeginTransaction opened.
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlComm = new SqlCommand(strQuery, this.Connection);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
				sqlComm.Parameters["@WIPID"].Value = intWIPID;
				sqlComm.Parameters["@ADJID"].Value = intID;
				SqlDataReader myReader = sqlComm.ExecuteReader();
				int rCnt = 0;
				// COUNT returns exactly one row, so the loop reads the count once.
				while (myReader.Read())
					rCnt = int.Parse(myReader["TCNT"].ToString());
				myReader.Close();

				// A new WIP/adjustment pair inserts a row; an existing pair accumulates instead.
				// For example, an existing AMOUNT of 100 plus an AllocAmount of 50 becomes 150, so
				// repeated allocations never create duplicate pair rows.
				if (rCnt <= 0)
				{
					strQuery = "INSERT INTO WIPALLOCATION(WIPID, WIPTRANTYPE, WIPTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, AMOUNT, STAFFID, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
					strQuery += " VALUES ";
					strQuery += "(@WIPID, @WIPTRANTYPE, @WIPTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, @AMOUNT, @STAFFID, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

					sqlComm.Parameters.Clear();
					sqlComm.CommandText = strQuery;
					sqlComm.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@WIPTRANTYPE", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@WIPTRANDATE", SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					sqlComm.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
					sqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

					sqlComm.Parameters["@WIPID"].Value = intWIPID;
					sqlComm.Parameters["@WIPTRANTYPE"].Value = strWIPTranType;
					sqlComm.Parameters["@WIPTRANDATE"].Value = dtWIPTranDate;
					sqlComm.Parameters["@ADJID"].Value = intID;
					sqlComm.Parameters["@ADJTRANTYPE"].Value = strADJTranType;
					sqlComm.Parameters["@ADJTRANDATE"].Value = dtADJTranDate;
					// The double is passed to a Decimal parameter and converted by SqlClient when
					// the command runs.
					sqlComm.Parameters["@AMOUNT"].Value = dblAllocAmount;
					sqlComm.Parameters["@STAFFID"].Value = intStaffID;
					sqlComm.Parameters["@CREATEDBY"].Value = UserID;
					sqlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
					sqlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
					sqlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
				}
				else
				{
					strQuery = "UPDATE WIPALLOCATION SET AMOUNT=AMOUNT+@AMOUNT WHERE WIPID=@WIPID AND ADJID=@ADJID";

					sqlComm.Parameters.Clear();
					sqlComm.CommandText = strQuery;
					sqlComm.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));

					sqlComm.Parameters["@WIPID"].Value = intWIPID;
					sqlComm.Parameters["@ADJID"].Value = intID;
					sqlComm.Parameters["@AMOUNT"].Value = dblAllocAmount;
				}
				sqlComm.ExecuteNonQuery();

				// Only Time, Expense and Journal rows match. For an accrued Bill row the
				// WIPALLOCATION write still happens, but WIP is left as it was. For example, Net
				// 1000, Alloc 300 and Balance 700 with 200 allocated becomes Alloc 500 and Balance
				// 500.
				strQuery = "UPDATE WIP SET ALLOCAMOUNT=(ALLOCAMOUNT+@AMOUNT), BALANCE=(BALANCE-@AMOUNT) ";
				strQuery += "WHERE ID = @ID AND TRANTYPE IN('Time','Expense','Journal') ";

				sqlComm.CommandText = strQuery;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));

				sqlComm.Parameters["@ID"].Value = intWIPID;
				sqlComm.Parameters["@AMOUNT"].Value = dblAllocAmount;

				sqlComm.ExecuteNonQuery();

				return true;
			}
			catch (SqlException sqlEx)
			{
				ErrorMsg = sqlEx.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
		}

		/// <summary>
		/// Keeps one Bill row of subtype TranSubType for journal ID under ClientID and JobID. When
		/// none exists, InsertWIP creates one with TotalAmount, copying its header fields from the
		/// journal's "Bills Raised" row. Otherwise TotalAmount is added to the existing row's
		/// NetAmount. A SqlException here returns false without rolling back.
		/// </summary>
		public bool UpdateWIPForWIPBilled()
		{
			SqlCommand sqlComm = null;

			try
			{
				string strDocNo = "";
				string strRefNo = "";
				string strPRF = "";
				string strSignedOff = "";
				int intParentClientID = 0;
				// The bill's date (ADJTranDate) is written if no "Bills Raised" row exists, as
				// DateTime.MinValue is out of range for a SQL datetime.
				DateTime dtTranDate = dtADJTranDate;

				// This count decides between the insert path and the accumulate path.
				string strQuery = "SELECT COUNT(ID) AS CNT FROM WIP WHERE TRANTYPE='Bill' AND TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlComm = new SqlCommand(strQuery, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				sqlComm.Parameters["@JOURNALID"].Value = intID;
				sqlComm.Parameters["@TRANSUBTYPE"].Value = strTranSubType;
				sqlComm.Parameters["@CLIENTID"].Value = intClientID;
				sqlComm.Parameters["@JOBID"].Value = intJobID;

				SqlDataReader myReader = sqlComm.ExecuteReader();
				int rCnt = 0;

				while (myReader.Read())
				{
					rCnt = Convert.ToInt32(myReader["CNT"].ToString());
				}
				myReader.Close();

				if (rCnt <= 0)
				{
					// If several "Bills Raised" rows match, the last one read supplies the values.
					// If none match, the new row gets empty strings, a ParentClientID of 0 and the
					// journal date held in ADJTranDate.
					strQuery = "SELECT DocNo, RefNo, YearFlag, TranDate, ParentClientID, ProformaBill,SignedOff FROM WIP WHERE TRANTYPE='Bill' AND TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID ";

					sqlComm.Parameters.Clear();
					sqlComm.CommandText = strQuery;
					sqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					sqlComm.Parameters["@JOURNALID"].Value = intID;
					sqlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
					sqlComm.Parameters["@CLIENTID"].Value = intClientID;
					sqlComm.Parameters["@JOBID"].Value = intJobID;

					myReader.Close();
					myReader = sqlComm.ExecuteReader();
					string strYearFlag = "";
					while (myReader.Read())
					{
						strYearFlag = myReader["YEARFLAG"].ToString();
						strDocNo = myReader["DOCNO"].ToString();
						strRefNo = myReader["REFNO"].ToString();
						intParentClientID = Convert.ToInt32(myReader["PARENTCLIENTID"].ToString());
						strPRF = myReader["PROFORMABILL"].ToString();
						strSignedOff = myReader["SignedOff"].ToString();
						dtTranDate = Convert.ToDateTime(myReader["TRANDATE"].ToString());
					}
					myReader.Close();

					// The row is inserted with period 0. The return value is not checked; a failed
					// insert has already rolled back sqlTran and set ErrorMsg.
					InsertWIP(strDocNo,strRefNo, intParentClientID, TranSubType,dtTranDate,0,dblTotalAmount,strPRF,strYearFlag, strSignedOff);
				}
				else
				{
					// For Accrued WIP the update is narrowed to WIPDRID, so each analysis ID keeps
					// its own accrued row. For example, NetAmount -300 with a TotalAmount of 100
					// becomes -200.
					strQuery = "UPDATE WIP SET NETAMOUNT=NETAMOUNT + @AMOUNT WHERE TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID ";
					if (strTranSubType == "Accrued WIP")
						strQuery += "AND WIPDRID=@WIPDRID";

					sqlComm.Parameters.Clear();
					sqlComm.CommandText = strQuery;
					sqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
					sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					sqlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					if (strTranSubType == "Accrued WIP")
						sqlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int));

					sqlComm.Parameters["@JOURNALID"].Value = intID;
					sqlComm.Parameters["@TRANSUBTYPE"].Value = strTranSubType;
					sqlComm.Parameters["@CLIENTID"].Value = intClientID;
					sqlComm.Parameters["@JOBID"].Value = intJobID;
					sqlComm.Parameters["@AMOUNT"].Value = dblTotalAmount;
					if (strTranSubType == "Accrued WIP")
						sqlComm.Parameters["@WIPDRID"].Value = intWIPDRID;
				}
				// On the insert path sqlComm still holds the "Bills Raised" SELECT, so this call
				// only runs that read again; InsertWIP has already written the row. On the other
				// path it executes the NetAmount update.
				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch (SqlException sqlEx)
			{
				ErrorMsg = sqlEx.ToString();
				return false;
			}
		}

		/// <summary>
		/// Copies the journal's TRANDATE into ADJTranDate. It is left unchanged when no row is
		/// found or the date is null, and errors only reach ErrorMsg. Call it before InsertWIPAlloc
		/// or UpdateWIPForWIPBilled when their dates should come from the journal.
		/// </summary>
		public void GetBillTranDate(int mID)
		{
			SqlCommand sqlComm = null;
			try
			{
				string strQuery = "SELECT TRANDATE FROM JOURNAL WHERE ID=@ID ";
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlComm = new SqlCommand(strQuery, this.Connection);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = mID;
				SqlDataReader myReader = sqlComm.ExecuteReader();

				while (myReader.Read())
				{
					if (myReader["TRANDATE"] != System.DBNull.Value)
					{
						dtADJTranDate = Convert.ToDateTime(myReader["TRANDATE"].ToString());
					}
				}
				myReader.Close();
			}
			catch (SqlException sqlEx)
			{
				ErrorMsg = sqlEx.ToString();
			}
		}

		/// <summary>
		/// Inserts one Bill row for journal ID under the ClientID, JobID and CostCentreID held in
		/// the fields. It returns false after a SqlException, having already rolled back sqlTran.
		/// </summary>
		public bool InsertWIP(string mDocNo, string mRefNo, int mParentClientID, string mTranSubType, DateTime mTranDate, int mPeriodNo, double mAmount, string mProforma, string YearFlag,string mSignedOff)
		{
			SqlCommand sqlComm = null;
			try
			{
				string strQuery = "INSERT INTO WIP(JOURNALID, TRANDATE, PERIODNO, DOCNO, REFNO, TRANTYPE,";
				strQuery += "TRANSUBTYPE, PARENTCLIENTID, CLIENTID, JOBID, WIPDRID, WIPCRID, NETAMOUNT,";
				strQuery += "VATAMOUNT, GROSSAMOUNT, ALLOCAMOUNT, BALANCE, PROFORMABILL, SignedOff,IGNOREWIP, COSTCENTREID,";
				strQuery += "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strQuery += " VALUES ";
				strQuery += "(@JOURNALID, @TRANDATE, @PERIODNO, @DOCNO, @REFNO, @TRANTYPE, @TRANSUBTYPE,";
				strQuery += "@PARENTCLIENTID, @CLIENTID, @JOBID, @WIPDRID, @WIPCRID, @NETAMOUNT, @VATAMOUNT,";
				strQuery += "@GROSSAMOUNT, @ALLOCAMOUNT, @BALANCE, @PROFORMABILL,@SignedOff, @IGNOREWIP, @COSTCENTREID,";
				strQuery += "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlComm = new SqlCommand(strQuery, this.Connection);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@PARENTCLIENTID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@WIPCRID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@DISCPERCENT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@SignedOff", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				sqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

				sqlComm.Parameters["@JOURNALID"].Value = intID;
				sqlComm.Parameters["@DOCNO"].Value = mDocNo;
				sqlComm.Parameters["@REFNO"].Value = mRefNo;
				sqlComm.Parameters["@TRANTYPE"].Value = "Bill";
				sqlComm.Parameters["@TRANSUBTYPE"].Value = mTranSubType;
				sqlComm.Parameters["@TRANDATE"].Value = mTranDate;
				sqlComm.Parameters["@PERIODNO"].Value = mPeriodNo;
				sqlComm.Parameters["@PARENTCLIENTID"].Value = mParentClientID;
				sqlComm.Parameters["@CLIENTID"].Value = intClientID;
				sqlComm.Parameters["@JOBID"].Value = intJobID;
				sqlComm.Parameters["@WIPDRID"].Value = 0;
				sqlComm.Parameters["@WIPCRID"].Value = 0;
				// Only "WIP Billed" rows get the control ID on their credit side; WIPDRID stays 0
				// for every row written here.
				if (mTranSubType == "WIP Billed")
				{
					sqlComm.Parameters["@WIPCRID"].Value = intWIPBilledControl;
				}
				// The row starts fully unallocated: NetAmount, GrossAmount and Balance all equal
				// mAmount, and VAT and AllocAmount are 0. For example, an amount of 750 stores
				// 750, 750, 750, 0, 0.
				sqlComm.Parameters["@NETAMOUNT"].Value = mAmount;
				sqlComm.Parameters["@VATAMOUNT"].Value = 0;
				sqlComm.Parameters["@ALLOCAMOUNT"].Value = 0;
				sqlComm.Parameters["@BALANCE"].Value = mAmount;
				sqlComm.Parameters["@GROSSAMOUNT"].Value = mAmount;
				sqlComm.Parameters["@DISCPERCENT"].Value = 0;
				sqlComm.Parameters["@DISCAMOUNT"].Value = 0;
				sqlComm.Parameters["@PROFORMABILL"].Value = mProforma;
				sqlComm.Parameters["@SignedOff"].Value = mSignedOff;
				sqlComm.Parameters["@IGNOREWIP"].Value = "No";
				sqlComm.Parameters["@COSTCENTREID"].Value = intCostCentreID;
				sqlComm.Parameters["@YEARFLAG"].Value = YearFlag;
				sqlComm.Parameters["@CREATEDBY"].Value = UserID;
				sqlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
				sqlComm.Parameters["@LASTCHANGEDBY"].Value = UserID;
				sqlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch (SqlException sqlEx)
			{
				ErrorMsg = sqlEx.ToString();
				sqlTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Does the same as the accumulate branch of UpdateWIPForWIPBilled for Accrued WIP, but
		/// with no existence check first. When nothing matches, no row changes and it still returns
		/// true. A SqlException returns false without rolling back.
		/// </summary>
		public bool UpdateWIPForAccrued()
		{
			SqlCommand sqlComm = null;
			try
			{
				string strQuery = "";

				strQuery = "UPDATE WIP SET NETAMOUNT=NETAMOUNT + @AMOUNT WHERE TRANSUBTYPE=@TRANSUBTYPE AND JOURNALID=@JOURNALID AND CLIENTID=@CLIENTID AND JOBID=@JOBID AND WIPDRID=@WIPDRID";

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlComm = new SqlCommand(strQuery, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				sqlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
				sqlComm.Parameters.Add(new SqlParameter("@WIPDRID", SqlDbType.Int));
				sqlComm.Parameters["@JOURNALID"].Value = intID;
				sqlComm.Parameters["@TRANSUBTYPE"].Value = strTranSubType;
				sqlComm.Parameters["@CLIENTID"].Value = intClientID;
				sqlComm.Parameters["@JOBID"].Value = intJobID;
				sqlComm.Parameters["@AMOUNT"].Value = dblTotalAmount;
				sqlComm.Parameters["@WIPDRID"].Value = intWIPDRID;

				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch (SqlException sqlEx)
			{
				ErrorMsg = sqlEx.ToString();
				return false;
			}
		}

		/// <summary>
		/// Removes the journal's rows of the given subtype whose NetAmount is exactly 0, such as a
		/// Bill row whose additions have cancelled back to zero. It filters by neither ClientID,
		/// JobID nor TranType. A SqlException rolls back sqlTran and returns false.
		/// </summary>
		public bool DeleteWIP(string TRANSUBTYPE)
		{
			SqlCommand sqlComm = null;
			try
			{
				string strQuery = "DELETE FROM WIP WHERE JOURNALID = @JOURNALID AND TRANSUBTYPE = @TRANSUBTYPE AND NETAMOUNT=0";

				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				sqlComm = new SqlCommand(strQuery, sqlConn);
				sqlComm.Transaction = sqlTran;
				sqlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				sqlComm.Parameters["@JOURNALID"].Value = intID;
				sqlComm.Parameters["@TRANSUBTYPE"].Value = TRANSUBTYPE;
				sqlComm.ExecuteNonQuery();
				return true;
			}
			catch (SqlException sqlEx)
			{
				ErrorMsg = sqlEx.ToString();
				sqlTran.Rollback();
				sqlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Sets Debit and Credit to 0 on every WIPANALYSIS row that the selects below pick. The
		/// parameter hides the field of the same name and is matched against ParentClientID. No
		/// transaction is used, and nothing catches exceptions.
		/// </summary>
		public void InitializeWIPAnalysisBalance(int intClientID)
		{
			// The reader below keeps Connection busy until it is closed, so each update runs on
			// this second connection.
			SqlConnection updateConn = new SqlConnection(Connection.ConnectionString);
			// Reopening Connection discards any transaction that is still pending on it. For that
			// reason this should not be called between BeginTransaction and CommitTransaction.
			if (Connection.State == ConnectionState.Open)
			{
				Connection.Close();
			}

			string strSQL = "";

			Connection.Open();
			SqlCommand updateComm = new SqlCommand(strSQL, Connection);
			SqlDataReader sqlDR = null;

			// AND binds tighter than OR, so the filter is passed Time, Expense and Journal rows of
			// any client, OR other row types whose WIPDrID appears on a row of this parent client.
			strSQL = "SELECT Distinct WIPDrID FROM WIP ";
			strSQL += "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
			strSQL += "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPDrID in(select Distinct WIPDrID from WIP where ParentClientID=@ParentClientID)";
			strSQL += " GROUP BY WIPDrID ";
			updateComm.CommandText = strSQL;
			updateComm.CommandTimeout = 300;
			updateComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
			updateComm.Parameters["@ParentClientID"].Value = intClientID;
			sqlDR = updateComm.ExecuteReader();

			string strUpdateQuery;
			SqlCommand recordUpdateComm;

			// updateConn is closed and reopened once per analysis ID. It is disposed after the
			// second pass.
			while (sqlDR.Read())
			{
				if (updateConn.State == ConnectionState.Open)
				{
					updateConn.Close();
				}
				updateConn.Open();

				strUpdateQuery = "UPDATE WIPANALYSIS SET Debit = @Debit,Credit = @Credit Where ID = @ID ";
				recordUpdateComm = new SqlCommand(strUpdateQuery, updateConn);
				recordUpdateComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				recordUpdateComm.Parameters["@ID"].Value = Convert.ToInt32(sqlDR["WipDrID"]);
				recordUpdateComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
				recordUpdateComm.Parameters["@Debit"].Value = 0;
				recordUpdateComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
				recordUpdateComm.Parameters["@Credit"].Value = 0;

				recordUpdateComm.ExecuteNonQuery();
			}
			sqlDR.Close();

			if (Connection.State != ConnectionState.Closed)
			{
				Connection.Close();
			}
			Connection.Open();
			strSQL = "SELECT WIPCrID FROM WIP ";
			strSQL += "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
			strSQL += "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPCrID in(select Distinct WIPCrID from WIP where ParentClientID=@ParentClientID)";
			strSQL += " GROUP BY WIPCrID ";
			// The @ParentClientID parameter added for the first select is still on updateComm and
			// is reused for this one.
			updateComm.CommandText = strSQL;
			updateComm.CommandTimeout = 300;
			updateComm.Connection = Connection;
			sqlDR = updateComm.ExecuteReader();

			while (sqlDR.Read())
			{
				// A new connection is opened and closed for each credit-side ID.
				SqlConnection updateConn2 = new SqlConnection(Connection.ConnectionString);
				if (updateConn2.State != ConnectionState.Closed)
				{
					updateConn2.Close();
				}
				updateConn2.Open();
				strUpdateQuery = "UPDATE WIPANALYSIS SET Debit = @Debit,Credit = @Credit WHERE ID = @ID ";
				recordUpdateComm = new SqlCommand(strUpdateQuery, updateConn2);
				recordUpdateComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				recordUpdateComm.Parameters["@ID"].Value = Convert.ToInt32(sqlDR["WipCrID"]);

				recordUpdateComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
				recordUpdateComm.Parameters["@Debit"].Value = 0;
				recordUpdateComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
				recordUpdateComm.Parameters["@Credit"].Value = 0;

				recordUpdateComm.ExecuteNonQuery();
				updateConn2.Close();
			}
			sqlDR.Close();
			updateConn.Close();
			updateConn.Dispose();
			updateComm.Dispose();
		}

		/// <summary>
		/// Overwrites WIPANALYSIS Debit with the summed NetAmount per WIPDrID, and Credit with the
		/// summed NetAmount per WIPCrID, using the same row filter as InitializeWIPAnalysisBalance.
		/// Each pass writes only its own column. InitializeWIPAnalysisBalance zeroes both columns
		/// for the same ID sets, so running it first clears the column a given pass does not reach.
		/// </summary>
		public void UpdateWIPAnalysisBalance(int intClientID)
		{
			SqlConnection updateConn = new SqlConnection(Connection.ConnectionString);
			if (Connection.State == ConnectionState.Open)
			{
				Connection.Close();
			}

			string strSQL = "";

			Connection.Open();
			SqlCommand updateComm = new SqlCommand(strSQL, Connection);
			SqlDataReader sqlDR = null;

			// Sums are grouped by analysis ID. For example, two rows on WIPDrID 7 with NetAmount
			// 100 and 250 set Debit on analysis 7 to 350.
			strSQL = "SELECT WIPDrID, SUM(NetAmount) AS DrAmt FROM WIP ";
			strSQL += "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
			strSQL += "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPDrID in(select Distinct WIPDrID from WIP where ParentClientID=@ParentClientID)";
			strSQL += " GROUP BY WIPDrID ";
			updateComm.CommandText = strSQL;
			updateComm.CommandTimeout = 300;
			updateComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
			updateComm.Parameters["@ParentClientID"].Value = intClientID;
			sqlDR = updateComm.ExecuteReader();

			string strUpdateQuery;
			SqlCommand recordUpdateComm;

			while (sqlDR.Read())
			{
				if (updateConn.State == ConnectionState.Open)
				{
					updateConn.Close();
				}
				updateConn.Open();

				strUpdateQuery = "UPDATE WIPANALYSIS SET Debit = @Debit Where ID = @ID ";
				recordUpdateComm = new SqlCommand(strUpdateQuery, updateConn);
				recordUpdateComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				recordUpdateComm.Parameters["@ID"].Value = Convert.ToInt32(sqlDR["WipDrID"]);

				recordUpdateComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
				recordUpdateComm.Parameters["@Debit"].Value = Convert.ToDouble(sqlDR["DrAmt"]);
				recordUpdateComm.ExecuteNonQuery();
			}
			sqlDR.Close();

			if (Connection.State != ConnectionState.Closed)
			{
				Connection.Close();
			}
			Connection.Open();
			strSQL = "SELECT WIPCrID, SUM(NetAmount) AS CrAmt FROM WIP ";
			strSQL += "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
			strSQL += "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPCrID in(select Distinct WIPCrID from WIP where ParentClientID=@ParentClientID)";
			strSQL += " GROUP BY WIPCrID ";
			updateComm.CommandText = strSQL;
			updateComm.CommandTimeout = 300;
			updateComm.Connection = Connection;
			sqlDR = updateComm.ExecuteReader();

			while (sqlDR.Read())
			{
				SqlConnection updateConn2 = new SqlConnection(Connection.ConnectionString);
				if (updateConn2.State != ConnectionState.Closed)
				{
					updateConn2.Close();
				}
				updateConn2.Open();
				// The credit side mirrors the debit loop, but each ID gets a fresh connection like
				// the second pass of InitializeWIPAnalysisBalance.
				strUpdateQuery = "UPDATE WIPANALYSIS SET Credit = @Credit WHERE ID = @ID ";
				recordUpdateComm = new SqlCommand(strUpdateQuery, updateConn2);
				recordUpdateComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				recordUpdateComm.Parameters["@ID"].Value = Convert.ToInt32(sqlDR["WipCrID"]);
				recordUpdateComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
				recordUpdateComm.Parameters["@Credit"].Value = Convert.ToDouble(sqlDR["CrAmt"]);
				recordUpdateComm.ExecuteNonQuery();
				updateConn2.Close();
			}
			sqlDR.Close();
			updateConn.Close();
			updateConn.Dispose();
			updateComm.Dispose();
		}

		/// <summary>
		/// Posts every Bill row of journal ID to WIPANALYSIS inside sqlTran. With Reverse set, the
		/// same amounts are subtracted instead of added, which undoes an earlier forward call on
		/// unchanged rows. Returns false if an update fails, with no rollback and no ErrorMsg;
		/// updates already made stay in the transaction.
		/// </summary>
		public bool UpdateWIPBalance(bool Reverse)
		{
			SqlCommand sqlComm = null;
			string strQuery = "";
			strQuery = "SELECT WIPDRID, WIPCRID, NETAMOUNT, TRANSUBTYPE FROM WIP ";
			strQuery += "WHERE TRANTYPE='Bill' AND JOURNALID=@ID";
			if (sqlConn.State == ConnectionState.Closed)
			{
				sqlConn.Open();
			}
			sqlComm = new SqlCommand(strQuery, this.Connection);
			sqlComm.Transaction = sqlTran;
			sqlComm.CommandText = strQuery;
			SqlDataReader myReader = null;
			sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			sqlComm.Parameters["@ID"].Value = intID;
			myReader = sqlComm.ExecuteReader();
			// The rows are buffered so the reader can be closed before the updates run on the same
			// connection and transaction.
			DataTable dtJournalAnalysis = new DataTable();
			dtJournalAnalysis.Columns.Add("WIPDRID", Type.GetType("System.Int32"));
			dtJournalAnalysis.Columns.Add("WIPCRID", Type.GetType("System.Int32"));
			dtJournalAnalysis.Columns.Add("NETAMOUNT", Type.GetType("System.Decimal"));

			int intWIPDrID = 0;
			int intWIPCrID = 0;
			int intTemp = 0;
			double decNetAmt = 0;

			while (myReader.Read())
			{
				intWIPDrID = int.Parse(myReader["WIPDRID"].ToString());
				intWIPCrID = int.Parse(myReader["WIPCRID"].ToString());
				decNetAmt = double.Parse(myReader["NETAMOUNT"].ToString());
				// A negative amount is posted the other way round. For example, WIPDRID 5, WIPCRID
				// 9 and NetAmount -200 become debit analysis 9 and credit analysis 5 for 200.
				if (decNetAmt < 0)
				{
					intTemp = intWIPDrID;
					intWIPDrID = intWIPCrID;
					intWIPCrID = intTemp;
					decNetAmt = -decNetAmt;
				}
				dtJournalAnalysis.Rows.Add(new object[] { intWIPDrID, intWIPCrID, decNetAmt });

				intWIPDrID = 0;
				intWIPCrID = 0;
				intTemp = 0;
				decNetAmt = 0;
			}
			myReader.Close();

			// With no Bill rows for the journal, nothing is updated and the method returns true.
			if (dtJournalAnalysis.Rows.Count > 0)
			{
				strQuery = "";
				if (Reverse)
				{
					strQuery = "UPDATE WIPANALYSIS SET CREDIT = CREDIT - @CREDIT, ";
					strQuery += "DEBIT = DEBIT - @DEBIT WHERE ID = @ID ";
				}
				else
				{
					strQuery = "UPDATE WIPANALYSIS SET CREDIT = CREDIT + @CREDIT, ";
					strQuery += "DEBIT = DEBIT + @DEBIT WHERE ID = @ID ";
				}

				// One command is reused for every update. Each call sets only the side it posts
				// and passes 0 for the other.
				sqlComm.Parameters.Clear();
				sqlComm.CommandText = strQuery;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
				sqlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));

				for (int iRow = 0; iRow < dtJournalAnalysis.Rows.Count; iRow++)
				{
					try
					{
						int WIPDrID = int.Parse(dtJournalAnalysis.Rows[iRow]["WIPDRID"].ToString());
						int WIPCrID = int.Parse(dtJournalAnalysis.Rows[iRow]["WIPCRID"].ToString());
						double DebitAmount = double.Parse(dtJournalAnalysis.Rows[iRow]["NETAMOUNT"].ToString());
						double CreditAmount = double.Parse(dtJournalAnalysis.Rows[iRow]["NETAMOUNT"].ToString());

						// An ID of 0, such as the WIPDRID that InsertWIP writes, means no analysis
						// row on that side and is skipped.
						if (WIPDrID > 0)
						{
							sqlComm.Parameters["@ID"].Value = WIPDrID;
							sqlComm.Parameters["@DEBIT"].Value = DebitAmount;
							sqlComm.Parameters["@CREDIT"].Value = 0;
							sqlComm.ExecuteNonQuery();
						}
						if (WIPCrID > 0)
						{
							sqlComm.Parameters["@ID"].Value = WIPCrID;
							sqlComm.Parameters["@DEBIT"].Value = 0;
							sqlComm.Parameters["@CREDIT"].Value = CreditAmount;
							sqlComm.ExecuteNonQuery();
						}
					}
					catch
					{
						return false;
					}
				}
			}
			myReader.Close();
			return true;
		}
	}
}
