/*
 * Manages how a fees journal is allocated against a client's bills, fees journals and receipts,
 * and deletes journals. FetchAllocRecords reads the candidate WIP documents together with any
 * allocation this journal already holds. FetchAllocGridData turns those into grid rows with
 * allocated and unallocated figures. On save, AdjustAllocationGridRecords walks the edited grid
 * table inside the shared SQLTran on Connection, updating WIP and journal totals and replacing
 * each ALLOCATION row keyed by document and this record's intID. Failing write helpers record
 * ErrorMsg and roll SQLTran back themselves, so callers only check the boolean, while DeleteData
 * runs its deletes under its own transaction on DelConnection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class FeesJournal
	{
		/// <summary>
		/// Writes one ALLOCATION row that links document intDocID to this record (ADJID = intID,
		/// ADJTRANTYPE 'Fees Journal') inside SQLTran, so a transaction must already be open on
		/// Connection. Both trade-date columns take dtTranDate and both user columns take
		/// intUserID.
		/// </summary>
		private bool InsertToAllocation(int intDocID, double dblAllocationAmt, double dblDiscountAmt, string strDocTranType)
		{
			// A zero allocation writes nothing and still reports success, even when dblDiscountAmt
			// is not zero.
			if (dblAllocationAmt == 0)
				return true;
			else
			{
				var objSQlComm = new SqlCommand("", Connection) {Transaction = SQLTran};
				objSQlComm.Parameters.Clear();

				try
				{
					string strCommandText = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
					strCommandText += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
					strCommandText += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVAMOUNT)";
					strCommandText += " VALUES ";
					strCommandText += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
					strCommandText += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
					strCommandText += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVAMOUNT)";

					objSQlComm.CommandText = strCommandText;
					objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANTYPE", SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANDATE", SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
					objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT", SqlDbType.Decimal));
					objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
					objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
					objSQlComm.Parameters.Add(new SqlParameter("@CONVAMOUNT", SqlDbType.Decimal));

					objSQlComm.Parameters["@DOCID"].Value = intDocID;
					objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
					objSQlComm.Parameters["@DOCTRANDATE"].Value = dtTranDate;
					objSQlComm.Parameters["@ADJID"].Value = intID;
					objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Fees Journal";
					objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;
					objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
					objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
					objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
					objSQlComm.Parameters["@JOBID"].Value = intJobID;
					objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
					objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
					objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
					objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
					// The converted amount is the allocation times dblCurrencyFactor, rounded to
					// two places: 100 at a factor of 1.25 gives 125.00. The discount is stored
					// unconverted.
					objSQlComm.Parameters["@CONVAMOUNT"].Value = Round(dblAllocationAmt * dblCurrencyFactor, 2);

					objSQlComm.ExecuteNonQuery();
					return true;
				}
				catch (SqlException sqlError)
				{
					// A failure rolls back the whole SQLTran, not just this insert, so every
					// earlier step of the save is undone and the transaction must not be reused.
					ErrorMsg = sqlError.ToString();
					SQLTran.Rollback();
					objSQlComm.Dispose();
					return false;
				}
			}
		}

		/// <summary>
		/// Removes the ALLOCATION rows that pair document intDocID with the given adjusting record,
		/// within SQLTran. A pair with no row deletes nothing and still returns true.
		/// </summary>
		private bool DeleteFromAllocation(int intDocID, int intFeesJournalID)
		{
			var objSQlComm = new SqlCommand("", this.Connection);
			objSQlComm.Transaction = SQLTran;
			objSQlComm.Parameters.Clear();

			try
			{
				string strCommandText = "DELETE FROM ALLOCATION WHERE DOCID = @DOCID AND ADJID = @ADJID";
				objSQlComm.CommandText = strCommandText;
				objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
				objSQlComm.Parameters["@DOCID"].Value = intDocID;
				objSQlComm.Parameters["@ADJID"].Value = intFeesJournalID;
				objSQlComm.ExecuteNonQuery();
				return true;
			}
			catch (SqlException sqlError)
			{
				// As in InsertToAllocation, the reason is kept in ErrorMsg and the whole SQLTran
				// is rolled back.
				ErrorMsg = sqlError.ToString();
				SQLTran.Rollback();
				objSQlComm.Dispose();
				return false;
			}
		}

		/// <summary>
		/// Saves the allocation grid held in dblAllocationDataTable. A null or empty table means
		/// there is nothing to save, so the method returns true.
		/// </summary>
		private bool AdjustAllocationGridRecords()
		{
			try
			{
				var dt = new DataTable();
				dt = GetResultTable();

				if (dblAllocationDataTable == null)
					return true;

				if (dblAllocationDataTable.Rows.Count == 0)
					return true;

				// For each grid row, the WIP and journal totals are adjusted by the difference
				// between the new and old figures. The allocation row is then replaced through a
				// delete and re-insert, and that order keeps a single row per document and journal
				// pair. A step that fails has already set ErrorMsg and rolled SQLTran back, so the
				// method stops there and returns false.
				foreach (DataRow r in dblAllocationDataTable.Rows)
				{
					// The WIP row is addressed by the grid's ID column and receives the new and
					// old allocation, e.g. THISALLOC 80 against OLDTHISALLOC 50.
					if (!UpdateWIPAllocAmount(Convert.ToDouble(r["THISALLOC"]), Convert.ToDouble(r["OLDTHISALLOC"]), Convert.ToInt32(r["ID"])))
						return false;
					// The journal is addressed by JOURNALID and receives discount plus allocation
					// for both states. With DISCOUNT 5, THISALLOC 80, OLDDISCOUNT 0 and
					// OLDTHISALLOC 50, it gets 85 and 50.
					if (!UpdateJournalAllocAmount(Convert.ToInt32(r["JOURNALID"]), Convert.ToDouble(r["DISCOUNT"]) + Convert.ToDouble(r["THISALLOC"]), Convert.ToDouble(r["OLDDISCOUNT"]) + Convert.ToDouble(r["OLDTHISALLOC"]), r["TRANTYPE"].ToString().Trim()))
						return false;
					if (!DeleteFromAllocation(Convert.ToInt32(r["JOURNALID"]), intID))
						return false;

					// InsertToAllocation writes nothing when THISALLOC is zero, so a row whose
					// allocation was cleared leaves no ALLOCATION row behind, whatever its
					// DISCOUNT holds.
					if (!InsertToAllocation(Convert.ToInt32(r["JOURNALID"]), Convert.ToDouble(r["THISALLOC"]), Convert.ToDouble(r["DISCOUNT"]), r["TRANTYPE"].ToString()))
						return false;
				}
				return true;
			}
			catch (Exception ex)
			{
				// Grid values that cannot be converted, such as a null THISALLOC, end up here and
				// roll SQLTran back. SQL errors inside the helpers have already been handled there
				// and return false instead.
				ErrorMsg = ex.ToString();
				SQLTran.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Returns the total allocated against document intDoc for the client and job, counting
		/// both amount and discount. It runs on the caller's command, so it shares that command's
		/// connection and any transaction. The parameters are cleared first, so one command can
		/// serve repeated calls.
		/// </summary>
		public double GetTotalAllocAmount(SqlCommand objSQlComm, int intClient, int intJob, int intDoc)
		{
			objSQlComm.Parameters.Clear();
			double dblAllocAmt = 0;
			Cursor.Current = Cursors.WaitCursor;
			// If no rows match, or either column is NULL in every matching row, SQL Server yields
			// NULL for the total. That NULL reads back as an empty string below and becomes 0.
			string strSQLCommand = "SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE DOCID = @DOCID AND CLIENTID=@CLIENTID AND JOBID=@JOBID";
			objSQlComm.CommandText = strSQLCommand;
			objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
			objSQlComm.Parameters["@DOCID"].Value = intDoc;
			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
			objSQlComm.Parameters["@CLIENTID"].Value = intClient;
			objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
			objSQlComm.Parameters["@JOBID"].Value = intJob;

			try
			{
				SqlDataReader objDataReader = null;
				objDataReader = objSQlComm.ExecuteReader();

				while (objDataReader.Read())
				{
					if (objDataReader["ALLOCAMT"].ToString().Equals(""))
					{
						dblAllocAmt = 0;
					}
					else
					{
						dblAllocAmt = Convert.ToDouble(objDataReader["ALLOCAMT"].ToString());
					}
				}

				objDataReader.Close();
				Cursor.Current = Cursors.Default;
				return dblAllocAmt;
			}
			catch (SqlException err)
			{
				Cursor.Current = Cursors.Default;
				// A SQL error is reported only through strErrMsg and returns what was read so far,
				// normally 0. Without checking strErrMsg, callers cannot tell a failure from an
				// unallocated document.
				strErrMsg = err.Message;
				return dblAllocAmt;
			}
		}

		/// <summary>
		/// Builds the allocation grid for a client and job. It loads candidate rows through
		/// FetchAllocRecords, recomputes each row's figures, and keeps only the documents that
		/// others have not fully allocated. Returns null when that load hits a SQL error.
		/// </summary>
		public DataTable FetchAllocGridData(int intClient, int intJob, int intFeesJournalID, bool IsDraftBill)
		{
			var objSQlComm = new SqlCommand("", this.Connection);
			objSQlComm.Parameters.Clear();
			var tmpDt = new DataTable();

			// FetchAllocRecords reopens this command's connection and closes its reader before
			// returning, which frees the same command for the per-row GetTotalAllocAmount calls
			// below.
			tmpDt = FetchAllocRecords(objSQlComm, intClient, intJob, intFeesJournalID, IsDraftBill);
			if (tmpDt == null)
				return null;

			var dt = new DataTable("TEMPTABLE");
			// The loop reads from a copy while tmpDt is emptied, so tmpDt keeps its column layout
			// and is refilled with only the rows that survive.
			dt = tmpDt.Copy();
			tmpDt.Rows.Clear();
			foreach (DataRow row in dt.Rows)
			{
				double dblGrossAmt = Convert.ToDouble(row["GROSSAMOUNT"].ToString());
				double dblAllocAmt = 0;

				// INVNO is non-zero only when this journal already holds an allocation on the
				// document, and then the total comes from ALLOCATION. Otherwise the WIP allocated
				// figure is used as an absolute value.
				if (Convert.ToInt32(row["INVNO"].ToString()) != 0)
				{
					dblAllocAmt = GetTotalAllocAmount(objSQlComm, intClient, intJob, Convert.ToInt32(row["INVNO"].ToString()));
				}
				else
				{
					dblAllocAmt = Math.Abs(Convert.ToDouble(row["ALLOCAMOUNT"].ToString()));
				}

				double dblCurrAllocAmt = Convert.ToDouble(row["THISALLOC"].ToString());
				double dblCurrDiscAmt = Convert.ToDouble(row["DISCOUNT"].ToString());

				// The allocated figure excludes this journal's own amount and discount, while the
				// unallocated figure adds back only the discount. Example: gross 500 and total
				// allocated 300, including this journal's 100 plus 10 discount, give ALLOCAMOUNT
				// 300 - 110 = 190 and UNALLOCATED 500 - 310 = 190.
				row["ALLOCAMOUNT"] = dblAllocAmt - (dblCurrAllocAmt + dblCurrDiscAmt);
				row["UNALLOCATED"] = dblGrossAmt - (dblAllocAmt + dblCurrDiscAmt);
				var dCurrencyRate = Convert.ToDouble(row["CONVERSIONRATE"].ToString());
				// A stored rate of zero is replaced with the client's currency rate on the
				// document's date.
				if (dCurrencyRate == 0)
				{
					var dtDate = Convert.ToDateTime(row["TRANDATE"].ToString());
					int iCurrencyID = ClientCurrencyID(intClient);
					row["CONVERSIONRATE"] = GetCurrencyRate(iCurrencyID, dtDate);
				}
				else
				{
					row["CONVERSIONRATE"] = row["CONVERSIONRATE"];
				}

				// Rows are compared at two decimals, so gross 500 against ALLOCAMOUNT 500.004
				// counts as fully allocated and the row is dropped.
				if (Round(Convert.ToDouble(row["GROSSAMOUNT"].ToString()), 2) != Round(Convert.ToDouble(row["ALLOCAMOUNT"].ToString()), 2))
				{
					tmpDt.Rows.Add(row["ID"], row["JOURNALID"], row["DOCNO"], row["REFNO"], row["DOCNO"], row["TRANDATE"], row["TRANTYPE"], row["TRANSUBTYPE"], row["GROSSAMOUNT"], row["DISCAMOUNT"], row["ALLOCAMOUNT"], row["UNALLOCATED"],
					               row["DISCOUNT"], row["THISALLOC"], row["OLDDISCOUNT"], row["OLDTHISALLOC"], row["VATAMOUNT"], row["CALCVATAMOUNT"], row["CONVERSIONRATE"]);
				}
			}

			return (tmpDt);
		}

		/// <summary>
		/// Reports whether journal mID has one of the listed purposes. It opens its own connection
		/// from Connection's connection string because FetchAllocRecords calls it while its reader
		/// is still open, and a connection normally allows one open reader at a time. Exceptions
		/// are not caught here.
		/// </summary>
		private bool IsFeesJournalDebit(int mID)
		{
			var strQuery = "Select Count(*) as TCNT from Journal Where ID=@ID and Purpose in('Repayments','Rounding Debit','Op. Bal (Dr.)','OpBal(Dr)NoVAT')";
			var objSQlConnection = new SqlConnection(Connection.ConnectionString);
			objSQlConnection.Close();
			objSQlConnection.Open();
			var objSQlComm = new SqlCommand("", objSQlConnection);
			objSQlComm.CommandText = strQuery;
			objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			objSQlComm.Parameters["@ID"].Value = mID;
			SqlDataReader objDataReader = null;

			objDataReader = objSQlComm.ExecuteReader();
			int iCount = 0;
			while (objDataReader.Read())
				iCount = Convert.ToInt32(objDataReader["TCNT"].ToString());

			objDataReader.Close();
			objSQlConnection.Close();
			objSQlConnection.Dispose();
			objSQlComm.Dispose();
			return (iCount > 0);
		}

		public DataTable FetchAllocRecords(SqlCommand objSQlComm, int intClient, int intJob, int intFeesJournalID, bool IsDraftBill)
		{
			Cursor.Current = Cursors.WaitCursor;
			objSQlComm.Parameters.Clear();
			var objDataTable = new DataTable();
			string strQuery = "";

			// When this setting is 'No', both halves of the query also require ParentClientID to
			// equal the client, and the matching parameter is added only in that case.
			if (EnhancedLinkedClientFunction == "No")
			{
				// A new journal (ID 0) lists only bills still outstanding. An existing journal
				// drops that filter so that documents it has already fully allocated still appear,
				// and its receipts are not filtered by JOURNALID.
				if (intFeesJournalID == 0)
				{
					strQuery = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
					strQuery += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID ";
					strQuery += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
					// Draft-bill mode keeps only signed-off Bill rows, while Fees Journal rows
					// pass regardless.
					if (IsDraftBill)
						strQuery += "AND (W.SignedOff='Yes' or W.Trantype='Fees Journal') ";
					strQuery += "AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID = @ParentClientID ";
					strQuery += "AND W.ALLOCAMOUNT < W.GROSSAMOUNT AND W.JOURNALID<>@FEESJOURNALID " +
					          " Union SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE " +
					          " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID WHERE W.TRANTYPE = 'Receipt' AND W.GROSSAMOUNT<0 " +
					          " AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID = @ParentClientID" +
					          " AND W.JOURNALID<>@FEESJOURNALID " +
					          "ORDER BY W.TRANDATE " +
						" ";
				}
				else
				{
					strQuery = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
					strQuery += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID ";
					strQuery += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
					if (IsDraftBill)
						strQuery += "AND (W.SignedOff='Yes' or W.Trantype='Fees Journal') ";
					strQuery += "AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID = @ParentClientID AND W.JOURNALID<>@FEESJOURNALID " +
					            " Union " +
					            "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE " +
					            " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID WHERE W.TRANTYPE = 'Receipt' AND W.GROSSAMOUNT<0 " +
					            "AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.ParentClientID = @ParentClientID " +
					            "ORDER BY W.TRANDATE " +
						" ";
				}
			}
			else
			{
				if (intFeesJournalID == 0)
				{
					strQuery = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
					strQuery += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID ";
					strQuery += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
					if (IsDraftBill)
						strQuery += "AND (W.SignedOff='Yes' or W.Trantype='Fees Journal') ";
					strQuery += "AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID ";
					strQuery += "AND W.ALLOCAMOUNT < W.GROSSAMOUNT AND W.JOURNALID<>@FEESJOURNALID " +
					          " Union SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE " +
					          " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID WHERE W.TRANTYPE = 'Receipt' AND W.GROSSAMOUNT<0 " +
					          " AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID" +
					          " AND W.JOURNALID<>@FEESJOURNALID " +
					          "ORDER BY W.TRANDATE " +
						" ";
				}
				else
				{
					strQuery = "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE ";
					strQuery += " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID ";
					strQuery += "WHERE W.TRANTYPE  IN('Bill','Fees Journal') AND W.TRANSUBTYPE = 'Bills Raised' ";
					if (IsDraftBill)
						strQuery += "AND (W.SignedOff='Yes' or W.Trantype='Fees Journal') ";
					strQuery += "AND W.GROSSAMOUNT>0 AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID AND W.JOURNALID<>@FEESJOURNALID " +
					            " Union " +
					            "SELECT W.ID, W.JOURNALID, W.DOCNO, W.REFNO, W.TRANDATE, W.TRANTYPE, W.TRANSUBTYPE, W.DISCAMOUNT, W.GROSSAMOUNT, W.ALLOCAMOUNT, W.VATAMOUNT, A.DISCOUNT, A.AMOUNT AS THISALLOC, A.DOCID AS INVNO,W.CONVERSIONRATE " +
					            " FROM  WIP W LEFT OUTER JOIN ALLOCATION A ON W.JOURNALID = A.DOCID AND A.ADJID = @FEESJOURNALID WHERE W.TRANTYPE = 'Receipt' AND W.GROSSAMOUNT<0 " +
					            "AND W.CLIENTID = @CLIENTID AND W.JOBID = @JOBID " +
					            "ORDER BY W.TRANDATE " +
						" ";
				}
			}

			objSQlComm.CommandText = strQuery;
			objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
			objSQlComm.Parameters["@CLIENTID"].Value = intClient;
			objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
			objSQlComm.Parameters["@JOBID"].Value = intJob;
			objSQlComm.Parameters.Add(new SqlParameter("@FEESJOURNALID", SqlDbType.Int));
			objSQlComm.Parameters["@FEESJOURNALID"].Value = intFeesJournalID;
			if (EnhancedLinkedClientFunction == "No")
			{
				objSQlComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
				objSQlComm.Parameters["@ParentClientID"].Value = intClient;
			}

			SqlDataReader objDataReader = null;
			try
			{
				// Closing and reopening the connection lets reading start from an open connection,
				// whatever state the caller left it in.
				objSQlComm.Connection.Close();
				objSQlComm.Connection.Open();
				objDataReader = objSQlComm.ExecuteReader();
				// Identifier columns are strings. FetchAllocGridData re-adds rows positionally
				// into this same table, so its value order depends on this column order.
				objDataTable.Columns.Add("ID", Type.GetType("System.String"));
				objDataTable.Columns.Add("JOURNALID", Type.GetType("System.String"));
				objDataTable.Columns.Add("DOCNO", Type.GetType("System.String"));
				objDataTable.Columns.Add("REFNO", Type.GetType("System.String"));
				objDataTable.Columns.Add("INVNO", Type.GetType("System.String"));
				objDataTable.Columns.Add("TRANDATE", Type.GetType("System.DateTime"));
				objDataTable.Columns.Add("TRANTYPE", Type.GetType("System.String"));
				objDataTable.Columns.Add("TRANSUBTYPE", Type.GetType("System.String"));
				objDataTable.Columns.Add("GROSSAMOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("DISCAMOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("ALLOCAMOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("UNALLOCATED", Type.GetType("System.Double"));
				objDataTable.Columns.Add("DISCOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("THISALLOC", Type.GetType("System.Double"));
				objDataTable.Columns.Add("OLDDISCOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("OLDTHISALLOC", Type.GetType("System.Double"));
				objDataTable.Columns.Add("VATAMOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("CALCVATAMOUNT", Type.GetType("System.Double"));
				objDataTable.Columns.Add("CONVERSIONRATE", Type.GetType("System.Double"));
				while (objDataReader.Read())
				{
					// A missing date stays DateTime.MinValue, because converting null yields that
					// value.
					DateTime dTrandate = Convert.ToDateTime(null);
					if (objDataReader["TRANDATE"].ToString().Length > 0)
						dTrandate = Convert.ToDateTime(objDataReader["TRANDATE"].ToString());
					int iInvNo = 0;
					// Null joined values, where this journal has no allocation, read as empty
					// strings and default to 0.
					if (objDataReader["INVNO"].ToString() != "")
						iInvNo = Convert.ToInt32(objDataReader["INVNO"].ToString());
					double dblThisAlloc = 0;
					if (objDataReader["THISALLOC"].ToString() != "")
						dblThisAlloc = Convert.ToDouble(objDataReader["THISALLOC"].ToString());
					double dblDiscount = 0;
					if (objDataReader["DISCOUNT"].ToString() != "")
						dblDiscount = Convert.ToDouble(objDataReader["DISCOUNT"].ToString());
					double dblUnallocAmt = 0;
					int iJournalID = Convert.ToInt32(objDataReader["JOURNALID"].ToString());
					// && binds tighter than ||, so every non-Fees-Journal row is kept, and a Fees
					// Journal row only when its journal has a listed purpose. IsFeesJournalDebit
					// is evaluated first, so it opens its own connection for every row read.
					if (IsFeesJournalDebit(iJournalID) && objDataReader["TRANTYPE"].ToString() == "Fees Journal" || objDataReader["TRANTYPE"].ToString() != "Fees Journal")
					{
						// OLDDISCOUNT and OLDTHISALLOC start equal to the current values, which
						// lets AdjustAllocationGridRecords send both old and new figures after an
						// edit. UNALLOCATED and CALCVATAMOUNT start at 0, and gross is made
						// positive.
						objDataTable.Rows.Add(
							objDataReader["ID"].ToString(),
							objDataReader["JOURNALID"].ToString(),
							objDataReader["DOCNO"].ToString(),
							objDataReader["REFNO"].ToString(),
							iInvNo.ToString(),
							dTrandate,
							objDataReader["TRANTYPE"].ToString(),
							objDataReader["TRANSUBTYPE"].ToString(),
							Math.Abs(Convert.ToDouble(objDataReader["GROSSAMOUNT"].ToString())),
							Convert.ToDouble(objDataReader["DISCAMOUNT"].ToString()),
							Convert.ToDouble(objDataReader["ALLOCAMOUNT"].ToString()),
							Math.Abs(dblUnallocAmt),
							dblDiscount,
							dblThisAlloc,
							dblDiscount,
							dblThisAlloc,
							Convert.ToDouble(objDataReader["VATAMOUNT"].ToString()),
							0,
							Convert.ToDouble(objDataReader["CONVERSIONRATE"].ToString()));
					}
				}
				objDataReader.Close();
				Cursor.Current = Cursors.Default;
				return objDataTable;
			}
			catch (SqlException err)
			{
				Cursor.Current = Cursors.Default;
				// The reason goes to strErrMsg, and the null result is passed on by
				// FetchAllocGridData.
				strErrMsg = err.Message;
				if (objDataReader != null)
					objDataReader.Close();
				return null;
			}
		}

		/// <summary>
		/// True when ALLOCATION holds any row with this record (intID) as the document. The row
		/// type is 'Currency Adjustment' when strFromPosting says so and 'Fees Journal' otherwise.
		/// It runs outside SQLTran and opens Connection if closed. A SQL error also returns false,
		/// with the reason in ErrorMsg.
		/// </summary>
		public bool IsFeesJournalAdjust()
		{
			Cursor.Current = Cursors.WaitCursor;
			bool IsAdjusted = false;
			string strQuery = "";
			if (strFromPosting == "Currency Adjustment")
			{
				strQuery = "SELECT COUNT(*) AS CNT FROM ALLOCATION WHERE DOCTRANTYPE='Currency Adjustment' ";
				strQuery += "AND DOCID = @ID ";
			}
			else
			{
				strQuery = "SELECT COUNT(*) AS CNT FROM ALLOCATION WHERE DOCTRANTYPE='Fees Journal' ";
				strQuery += "AND DOCID = @ID ";
			}

			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}

			var objSQlComm = new SqlCommand(strQuery, Connection);
			SqlDataReader objDataReader = null;
			try
			{
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				objSQlComm.Parameters["@ID"].Value = intID;
				objDataReader = objSQlComm.ExecuteReader();
				while (objDataReader.Read())
				{
					if (!(objDataReader["CNT"] == System.DBNull.Value))
					{
						if (int.Parse(objDataReader["CNT"].ToString()) > 0)
						{
							IsAdjusted = true;
							break;
						}
					}
				}
				objDataReader.Close();

				Cursor.Current = Cursors.Default;
				objSQlComm.Dispose();
				return (IsAdjusted);
			}
			catch (SqlException sqlError)
			{
				if (objDataReader != null)
					objDataReader.Close();
				objSQlComm.Dispose();
				Cursor.Current = Cursors.Default;
				ErrorMsg = sqlError.ToString();
				return (false);
			}
		}

		/// <summary>
		/// True when this record (intID) is the adjusting side of any ALLOCATION row against a
		/// Receipt. A SQL error returns false and records no message, so it looks the same as
		/// finding no rows.
		/// </summary>
		public bool IsExist()
		{
			SqlCommand objSQlComm = null;
			SqlDataReader objDataReader = null;
			bool blnFoundRec = false;
			string strSQLComm = "";
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			strSQLComm = "Select count(*) as CNT from Allocation where AdjID=@AdjID and DocTranType=@DocTranType ";
			try
			{
				objSQlComm = new SqlCommand(strSQLComm, Connection);
				objSQlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				objSQlComm.Parameters["@AdjID"].Value = intID;

				objSQlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
				objSQlComm.Parameters["@DocTranType"].Value = "Receipt";

				objDataReader = objSQlComm.ExecuteReader();
				if (objDataReader.Read())
				{
					if (Convert.ToInt32(objDataReader["CNT"]) > 0)
						blnFoundRec = true;
					else
						blnFoundRec = false;
				}
				objSQlComm.Dispose();
				objDataReader.Close();
				return (blnFoundRec);
			}
			catch (SqlException)
			{
				objSQlComm.Dispose();
				if (objDataReader != null)
					objDataReader.Close();
				return (false);
			}
		}

		/// <summary>
		/// Deletes the JOURNAL rows of type Fees Journal whose TRANID equals TranID, within
		/// SQLTran. A failure rolls the whole transaction back. DeleteData calls a different
		/// overload that takes the command and document.
		/// </summary>
		public bool DeleteFeesJournal()
		{
			SqlCommand objSQlComm = null;
			try
			{
				string strSQLComm = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Fees Journal'";
				objSQlComm = new SqlCommand(strSQLComm, Connection);
				objSQlComm.Transaction = SQLTran;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objSQlComm.Parameters["@TRANID"].Value = TranID;

				objSQlComm.ExecuteNonQuery();
				return (true);
			}
			catch (SqlException sqlError)
			{
				ErrorMsg = sqlError.ToString();
				SQLTran.Rollback();
				return (false);
			}
		}

		/// <summary>
		/// Deletes a record under its own transaction on DelConnection, separate from SQLTran, so
		/// the helper calls commit together or roll back together on a SQL error. The connection is
		/// closed and reopened first, and closed and disposed on both outcomes.
		/// </summary>
		public bool DeleteData(int intRecID, int intRecTranID, int intRecClient, int intRecJob, string strDoc)
		{
			var objCmd = new SqlCommand();
			SqlTransaction objTran = null;
			SqlConnection objConn = DelConnection;
			if (objConn.State == ConnectionState.Open)
				objConn.Close();
			objConn.Open();
			objTran = objConn.BeginTransaction();
			objCmd.Connection = objConn;
			objCmd.Transaction = objTran;
			try
			{
				// With a client set, UpdateAllocationBalances and UpdateAllocatedAmtInControl run
				// before DeleteAllocation, and DeleteWIP runs last. With client 0, only
				// DeleteAllocation and DeleteFeesJournal run.
				if (intRecClient != 0)
				{
					UpdateAllocationBalances(objCmd, intRecID, intRecClient, intRecJob);
					UpdateAllocatedAmtInControl(objCmd, intRecID);
					DeleteAllocation(objCmd, intRecID);
					DeleteFeesJournal(objCmd, strDoc, intRecTranID);
					DeleteWIP(objCmd, intRecID);
				}
				else
				{
					DeleteAllocation(objCmd, intRecID);
					DeleteFeesJournal(objCmd, strDoc, intRecTranID);
				}

				objTran.Commit();
				objTran.Dispose();
				objCmd.Dispose();
				objConn.Close();
				objConn.Dispose();
				return (true);
			}
			catch (SqlException objError)
			{
				strErrMsg = objError.Message;
				objTran.Rollback();
				objTran.Dispose();
				objCmd.Dispose();
				objConn.Close();
				objConn.Dispose();
				return (false);
			}
		}
	}
}
