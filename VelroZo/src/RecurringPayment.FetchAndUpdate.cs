/*
 * Reads and writes one recurring payment's rows in RecurringJournal and RecurringWIP, and reads
 * supplier invoices from JOURNAL and Allocation, using ADO.NET commands. All methods share the
 * class's connection, command and transaction fields. When boolInTran is true they run on the
 * caller's prepared sqlComm and leave commit, rollback and closing to that caller; otherwise each
 * update method opens its own transaction and closes the connection afterwards. The record is
 * identified by fields set elsewhere in the class: intID is its row ID and the value matched in
 * RecurringWIP.LinkedOutlayRefID and Allocation.AdjID, and intTranID groups its Payment journal
 * lines. Failures come back as null or false, and every method except FetchInvoiceData stores the
 * exception text in an error field.
 */
using System;
using System.Data;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class RecurringPayment
	{
		/// <summary>
		/// Loads the RecurringWIP rows whose LinkedOutlayRefID equals JournalID, with staff,
		/// client, job, cost centre and WIP analysis codes and names joined in, into a new
		/// 22-column DataTable. It returns null after a SqlException and stores the text in
		/// ErrorMsg, while any other exception propagates to the caller.
		/// </summary>
		public DataTable FetchLinkedOutlayData(int JournalID)
		{
			string strSQL;
			// Declared outside the try so the catch block can close a reader that was opened
			// before the failure.
			SqlDataReader dtrRead=null;
			DataTable dataSubTable=null;
			// The wait cursor set here is reset to Default on both the normal return and the
			// SqlException return.
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Outside a shared transaction a fresh command is bound to sqlConn; inside one,
				// the caller's sqlComm is reused as the caller set it up.
				if(!boolInTran)
				{
					sqlComm=new SqlCommand();
					sqlComm.Connection=sqlConn;
				}
				dataSubTable=new DataTable();
				// Opened only when closed, so a connection already open for a shared transaction
				// is left as it is.
				if (sqlConn.State == System.Data.ConnectionState.Closed) 
				{ 
					sqlConn.Open(); 
				}
				strSQL="SELECT W.ID, W.BatchID, W.StaffID, S.Code StaffCode, S.Name StaffName, ";
				strSQL+="W.ClientID, C.Code ClientCode, CN.Name ClientName, W.JobID, J.Code JobCode, ";
				strSQL+="J.Name JobName, W.CostCentreID, CC.Code CostCentreCOde, W.WIPDrID, ";
				// WA.MarkupPercent is the WIP analysis code's own markup, aliased
				// DefaultMarkupPercent so it can sit beside the row's own MarkupPercent.
				strSQL+="WA.Code WIPDrCode, WA.Description WIPDrDesc,  W.WIPCrID, W.NetAmount,W.CostNetAmount,W.MarkupPercent,W.MarkupAmount,WA.MarkupPercent as DefaultMarkupPercent,W.Narration as Notes ";
				strSQL+="FROM RECURRINGWIP W ";
				strSQL+="LEFT OUTER JOIN STAFF S ON W.StaffID = S.ID ";
				strSQL+="LEFT OUTER JOIN CLIENT C ON W.ClientID = C.ID ";
				strSQL+="LEFT OUTER JOIN Name CN ON C.NameID = CN.ID ";
				strSQL+="LEFT OUTER JOIN JOB J ON W.JobID = J.ID ";
				strSQL+="LEFT OUTER JOIN CostCentre CC ON W.CostCentreID = CC.ID ";
				strSQL+="LEFT OUTER JOIN WIPAnalysis WA ON W.WIPDrID = WA.ID ";
				// Every join is LEFT OUTER, so a WIP row is returned even when a lookup row is
				// missing; its code and name columns then come back NULL, and Convert.ToString
				// turns them into empty strings.
				strSQL+="WHERE W.LinkedOutlayRefID = @LinkedOutlayRefID ";
				sqlComm.CommandText=strSQL;
				// Clearing first matters because sqlComm may be shared with earlier calls that
				// left their own parameters on it.
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value=JournalID;
				sqlComm.CommandText=strSQL;
				dtrRead=sqlComm.ExecuteReader();
						
				// Column names differ from the query's: WIPDrID fills WIPID, WIPCrID fills
				// WIPOutLayContID and NetAmount fills Amount, so callers must read these table
				// names. The order here must match the value order in Rows.Add below.
				dataSubTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("ClientName", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("JobID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("JobName", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("StaffID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("StaffCode", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("StaffName", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("WIPID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("WIPCode", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("WIPDesc", System.Type.GetType("System.String"));
				dataSubTable.Columns.Add("WIPOutLayContID", System.Type.GetType("System.Int32"));
				dataSubTable.Columns.Add("Amount", System.Type.GetType("System.Double"));
				dataSubTable.Columns.Add("CostNetAmount", System.Type.GetType("System.Double"));
				dataSubTable.Columns.Add("MarkupPercent", System.Type.GetType("System.Double"));
				dataSubTable.Columns.Add("MarkupAmount", System.Type.GetType("System.Double"));
				dataSubTable.Columns.Add("DefaultMarkupPercent", System.Type.GetType("System.Double"));
				dataSubTable.Columns.Add("Notes", System.Type.GetType("System.String"));
							
				while(dtrRead.Read())
				{					
					// Only these four amounts tolerate NULL and default to 0; the ID columns and
					// NetAmount are converted directly, so a NULL there raises an
					// InvalidCastException, which the SqlException handler does not catch.
					double dblCostNetAmount=0,dblMarkupPercent=0,dblMarkupAmount=0,dblDefaultMarkupPercent=0;
					if(dtrRead["CostNetAmount"]!=System.DBNull.Value)
						dblCostNetAmount=Convert.ToDouble(dtrRead["CostNetAmount"].ToString());
					if(dtrRead["MarkupPercent"]!=System.DBNull.Value)
						dblMarkupPercent=Convert.ToDouble(dtrRead["MarkupPercent"].ToString());
					if(dtrRead["MarkupAmount"]!=System.DBNull.Value)
						dblMarkupAmount=Convert.ToDouble(dtrRead["MarkupAmount"].ToString());
					if(dtrRead["DefaultMarkupPercent"]!=System.DBNull.Value)
						dblDefaultMarkupPercent=Convert.ToDouble(dtrRead["DefaultMarkupPercent"].ToString());

					// One value per column in the order declared above; for example, a row with
					// CostNetAmount NULL and MarkupPercent 10 is added with 0 and 10 in those two
					// slots.
					dataSubTable.Rows.Add(new object[] {Convert.ToInt32(dtrRead["ID"]),
														Convert.ToInt32(dtrRead["ClientID"]),
														Convert.ToString(dtrRead["ClientCode"]),
														Convert.ToString(dtrRead["ClientName"]),
														Convert.ToInt32(dtrRead["JobID"]),
														Convert.ToString(dtrRead["JobCode"]),
														Convert.ToString(dtrRead["JobName"]),
														Convert.ToInt32(dtrRead["CostCentreID"]),
														Convert.ToString(dtrRead["CostCentreCode"]),
                        Convert.ToInt32(dtrRead["StaffID"]), 
														Convert.ToString(dtrRead["StaffCode"]),
														Convert.ToString(dtrRead["StaffName"]),
														Convert.ToInt32(dtrRead["WIPDrID"]),
														Convert.ToString(dtrRead["WIPDrCode"]),
														Convert.ToString(dtrRead["WIPDrDesc"]),
														Convert.ToInt32(dtrRead["WIPCrID"]),
														Convert.ToDouble(dtrRead["NetAmount"]),
														dblCostNetAmount,
														dblMarkupPercent,
														dblMarkupAmount,
														dblDefaultMarkupPercent,
                            Convert.ToString(dtrRead["Notes"])
														}); 
				}
				// The reader must be closed before the connection can run another command, which
				// matters when the connection stays open for a shared transaction.
				dtrRead.Close(); 
				// Only a command this method created is disposed and the connection closed; in a
				// shared transaction both stay open for the caller.
				if(!boolInTran)
				{
					sqlComm.Dispose();
					sqlConn.Close();
				}
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return(dataSubTable);
			}
			catch(SqlException sqlExc)
			{
				// The text is written to ErrorMsg, whereas the update methods below write
				// strErrMsg.
				ErrorMsg=sqlExc.ToString();
				// The reader is still null if the failure came before ExecuteReader returned.
				if(dtrRead!=null)
					dtrRead.Close();
				if(!boolInTran)
				{
					sqlComm.Dispose();
					sqlConn.Close();
				}
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				// A null result signals failure, while an empty table means no linked rows were
				// found.
				return(null);
			}
		}
		/// <summary>
		/// To fetch all the invoices of the Supplier
		/// </summary>
		/// <param name="Supplier_ID"></param>
		/// <returns></returns>
        public DataTable FetchInvoiceData(int Supplier_ID)
        {
            string strSQL;
            SqlDataReader dtrRead = null;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // A new command is created on every call, whatever boolInTran is, and no
                // transaction is attached to it; the connection is opened if closed and is not
                // closed again in this method.
                sqlComm = new SqlCommand();
                DataTable dataSubTable = new DataTable();
                sqlComm.Connection = sqlConn;
                if (sqlConn.State == System.Data.ConnectionState.Closed) { sqlConn.Open(); }
                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.TranType, J.DocNo, J.GrossAmount, ";
                strSQL += "J.AllocAmount, A.Discount, A.Amount ";
                strSQL += "FROM JOURNAL J ";
                // The join is limited to allocations whose AdjID is this record's intID, so
                // Discount and Amount describe only what this payment has set against each
                // invoice, and are NULL for invoices it has not touched.
                strSQL += "LEFT OUTER JOIN Allocation A ON (J.ID = A.DocID AND A.AdjID = @AdjID) ";
                // Only Master Control lines of purchase invoices for the given supplier are read,
                // so the invoice's other lines are not counted.
                strSQL += "WHERE J.TranType = 'Purchase Invoice' AND J.TranSubType = 'Master Control' ";
                strSQL += "AND J.SupplierID = @SupplierID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = intID;
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = Supplier_ID;
                sqlComm.CommandText = strSQL;
                dtrRead = sqlComm.ExecuteReader();

                // Columns are renamed for display: DocNo fills InvNo and GrossAmount fills Amount,
                // while AmountPaid and AmountUnPaid are computed per row.
                dataSubTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dataSubTable.Columns.Add("TranType", System.Type.GetType("System.String"));
                dataSubTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dataSubTable.Columns.Add("InvNo", System.Type.GetType("System.String"));
                dataSubTable.Columns.Add("Amount", System.Type.GetType("System.Double"));
                dataSubTable.Columns.Add("AmountPaid", System.Type.GetType("System.Double"));
                dataSubTable.Columns.Add("AmountUnPaid", System.Type.GetType("System.Double"));
                dataSubTable.Columns.Add("Discount", System.Type.GetType("System.Double"));
                dataSubTable.Columns.Add("Allocation", System.Type.GetType("System.Double"));

                while (dtrRead.Read())
                {
                    double dblAmount, dblDiscount, dblAmountUnPaid;
                    // NULL means this record has no allocation against the invoice, and it is
                    // treated as 0.
                    if (dtrRead["Amount"] == DBNull.Value) { dblAmount = 0; } else { dblAmount = Convert.ToDouble(dtrRead["Amount"]); }
                    if (dtrRead["Discount"] == DBNull.Value) { dblDiscount = 0; } else { dblDiscount = Convert.ToDouble(dtrRead["Discount"]); }
                    // This record's Discount and Amount are added back to the open balance and
                    // subtracted from AllocAmount for AmountPaid, which keeps AmountPaid plus
                    // AmountUnPaid equal to GrossAmount. Example: GrossAmount 500, AllocAmount
                    // 300, Discount 10 and Amount 100 give unpaid 500 - 300 + 10 + 100 = 310 and
                    // paid 300 - 10 - 100 = 190, summing to 500.
                    dblAmountUnPaid = Convert.ToDouble(dtrRead["GrossAmount"]) - Convert.ToDouble(dtrRead["AllocAmount"]) + dblDiscount + dblAmount;
                    // Invoices with nothing open, counting this record's own allocation as open,
                    // are left out; the test is exact equality, so any floating-point remainder
                    // keeps the row.
                    if (dblAmountUnPaid == 0) { continue; }
                    // Discount and Allocation carry this record's existing discount and allocation
                    // against the invoice.
                    dataSubTable.Rows.Add(new object[] {Convert.ToInt32(dtrRead["ID"]),
                                                          Convert.ToString(dtrRead["TranType"]),
                                                          Convert.ToDateTime(dtrRead["TranDate"]),
                                                          Convert.ToString(dtrRead["DocNo"]),
                                                          Convert.ToDouble(dtrRead["GrossAmount"]),
                                                          Convert.ToDouble(dtrRead["AllocAmount"])-dblDiscount-dblAmount,
                                                          dblAmountUnPaid, 
                                                          dblDiscount,
                                                          dblAmount
                                                          }); 
                }
                dtrRead.Close(); 
                return (dataSubTable);
            }
            catch
            {
                // Any exception yields null, and no error text is stored.
                return (null);
            }
        }
		/// <summary>
		/// To Update the Data
		/// </summary>
		/// <returns></returns>
        public bool UpdateData()
        {
            string strSQL;
            SqlDataReader dtrRead=null;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                // Outside a shared transaction, a transaction is begun so the deletes and the
                // update below commit or roll back together; inside one, the caller's sqlComm and
                // transaction are used as they stand.
                if((!boolInTran))
                {
                    if (Connection.State == ConnectionState.Open)
                        Connection.Close();
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm=new SqlCommand();
                    sqlComm.Connection=Connection;
                    sqlComm.Transaction=sqlTran;
                }
                // The batch of the linked Expense WIP rows is read before the delete below removes
                // them. Only the first BatchID returned is kept, and when no rows match,
                // intWIPBatchID keeps its earlier value.
                strSQL="SELECT DISTINCT BatchID FROM RecurringWIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL+="TranType = 'Expense' ";
                sqlComm.CommandText=strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value=intID;
                dtrRead=sqlComm.ExecuteReader();
                if(dtrRead.Read())
                    intWIPBatchID=Convert.ToInt32(dtrRead["BatchID"]);
                // Closed before the next command, since the connection cannot run another command
                // while this reader is open.
                dtrRead.Close();
                // Removes every Expense WIP row linked to this record through LinkedOutlayRefID.
                strSQL="DELETE FROM RecurringWIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL+="TranType = 'Expense' ";
                sqlComm.CommandText=strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value=intID;
                sqlComm.ExecuteNonQuery();
                // Removes the Analysis, VAT and Control Payment lines under intTranID. If the row
                // with ID intID had one of these subtypes, it is gone, and the update below
                // changes nothing without raising an error.
                strSQL="DELETE FROM RecurringJournal WHERE TranID = @TranID AND ";
                strSQL+="TranType = 'Payment' AND TranSubType IN ('Analysis', 'VAT', 'Control')";
                sqlComm.CommandText=strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value=intTranID;
                sqlComm.ExecuteNonQuery();
                strSQL="";
                
                // Rewrites the row with ID intID from the object's fields, inside the same
                // transaction as the deletes.
                strSQL+="UPDATE RecurringJournal SET DocNo = @DocNo, RefNo = @RefNo, PayType = @PayType, ";
                strSQL+="TranDate = @TranDate, SupplierID = @SupplierID, NominalID = @NominalID, ";
                strSQL+="AnalysisID = @AnalysisID, Debit = @Debit, Credit = @Credit, ";
                strSQL+="NetAmount = @NetAmount, VATAmount = @VATAmount, GrossAmount = @GrossAmount, ";
                strSQL+="VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, ";
                strSQL+="Narration = @Narration, HeaderNarration = @HeaderNarration, AutoAllocate = @AutoAllocate, ";
                strSQL+="FirstEntry = @FirstEntry, NoOfEntries = @NoOfEntries, Frequency = @Frequency, ";
                strSQL+="LastEntry = @LastEntry, EntriesPosted = @EntriesPosted, PutOnHold = @PutOnHold, ";
                strSQL+="LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                strSQL+="WHERE ID = @ID ";
                sqlComm.CommandText=strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                // DocNo is always stored as an empty string.
                sqlComm.Parameters["@DocNo"].Value="";
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value=strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                sqlComm.Parameters["@PayType"].Value=strPayType;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                // TranDate takes the current date and time, while LastChangedOn below takes
                // today's date at midnight.
                sqlComm.Parameters["@TranDate"].Value=DateTime.Now;
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value=intSupplierID;
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value=intNominalID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value=intAnalysisID;
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                // The payment is written as a credit: with net 100 and VAT 20, Credit and
                // GrossAmount are both 120 and Debit is 0.
                sqlComm.Parameters["@Debit"].Value=0;
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters["@Credit"].Value=dblNetAmount+dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value=dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value=dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value=dblNetAmount+dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value=intVATID;
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value=strVATCode;
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value=dblVATRate;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value=strNarration;
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
                sqlComm.Parameters["@HeaderNarration"].Value=strHeaderNarration;
                sqlComm.Parameters.Add(new SqlParameter("@AutoAllocate", SqlDbType.VarChar));
                sqlComm.Parameters["@AutoAllocate"].Value=strAutoAllocate;
                sqlComm.Parameters.Add(new SqlParameter("@FirstEntry", SqlDbType.DateTime));
                // Convert.ToDateTime(null) gives DateTime.MinValue, the value of an unset
                // DateTime, so an unset first entry date is stored as NULL; SQL Server's datetime
                // type cannot hold a year-1 date.
                if(dtFirstEntryDate==Convert.ToDateTime(null))
                    sqlComm.Parameters["@FirstEntry"].Value=System.DBNull.Value;
                else
                    sqlComm.Parameters["@FirstEntry"].Value=dtFirstEntryDate;
                sqlComm.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
                sqlComm.Parameters["@NoOfEntries"].Value=intNoOfEntries;
                sqlComm.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
                sqlComm.Parameters["@Frequency"].Value=strFrequency;
                sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
                // The same MinValue-to-NULL rule applies to the last entry date.
                if(dtLastEntryDate==Convert.ToDateTime(null))
                    sqlComm.Parameters["@LastEntry"].Value=System.DBNull.Value;
                else
                    sqlComm.Parameters["@LastEntry"].Value=dtLastEntryDate;
                sqlComm.Parameters.Add(new SqlParameter("@EntriesPosted", SqlDbType.Int));
                sqlComm.Parameters["@EntriesPosted"].Value=intEntriesPosted;
                sqlComm.Parameters.Add(new SqlParameter("@PutOnHold", SqlDbType.VarChar));
                sqlComm.Parameters["@PutOnHold"].Value=strPutOnHold;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value=intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                sqlComm.Parameters["@LastChangedOn"].Value=System.DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value=intID;
                sqlComm.ExecuteNonQuery();
                // Commit, dispose and close happen only when this method began the transaction; in
                // a shared one, the caller commits.
                if(!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    Connection.Close();
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return(true);
            }
            catch(System.Exception exc)
            {
                // Exception.ToString includes the stack trace, and the text is kept in strErrMsg
                // for the caller to read after a false return.
                strErrMsg=exc.ToString();
                // When boolInTran is true, nothing is rolled back here; the caller's transaction
                // stays open for the caller to resolve.
                if(!boolInTran)
                {
                    // SqlTransaction.Connection is null once a transaction has been committed or
                    // rolled back, so this check skips a transaction that is already finished or
                    // was never begun.
                    if(sqlTran!=null && sqlTran.Connection!=null)
                        sqlTran.Rollback();
                    if(sqlComm!=null)
                        sqlComm.Dispose();
                    Connection.Close();
                }
                System.Windows.Forms.Cursor.Current = Cursors.Default;
                return(false);
            }
        }
		/// <summary>
		/// To Update the Header Data
		/// </summary>
		/// <returns></returns>
		public bool UpdateHeaderData()
		{
            // Writes the schedule and header fields to the Payment lines under intTranID, then
            // stamps the linked Expense WIP rows, then sets HeaderNarration on those Payment
            // lines. When this method begins its own transaction, all three statements are in it.
            // Amounts, supplier, nominal and VAT columns are not changed.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			try
			{
				if((!boolInTran))
				{
					if (Connection.State == ConnectionState.Open)
						Connection.Close();
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm=new SqlCommand();
					sqlComm.Connection=Connection;
					sqlComm.Transaction=sqlTran;
				}
				sqlComm.Parameters.Clear();

				string strSQL="";
				strSQL+="UPDATE RecurringJournal SET DocNo = @DocNo, RefNo = @RefNo, PayType = @PayType, ";
				strSQL+="TranDate = @TranDate, AutoAllocate = @AutoAllocate, ";
				strSQL+="FirstEntry = @FirstEntry, NoOfEntries = @NoOfEntries, Frequency = @Frequency, ";
				strSQL+="LastEntry = @LastEntry, EntriesPosted = @EntriesPosted, PutOnHold = @PutOnHold, ";
				strSQL+="LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
				// Unlike UpdateData, this matches on TranID rather than ID, so every Payment line
				// of the transaction, whatever its subtype, gets the same schedule values.
				strSQL+="WHERE TranType = 'Payment' AND TranID = @TranID ";
				sqlComm.CommandText=strSQL;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				sqlComm.Parameters["@DocNo"].Value="";
				sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
				sqlComm.Parameters["@RefNo"].Value=strRefNo;
				sqlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
				sqlComm.Parameters["@PayType"].Value=strPayType;
				sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				sqlComm.Parameters["@TranDate"].Value=DateTime.Now;
				sqlComm.Parameters.Add(new SqlParameter("@AutoAllocate", SqlDbType.VarChar));
				sqlComm.Parameters["@AutoAllocate"].Value=strAutoAllocate;
				sqlComm.Parameters.Add(new SqlParameter("@FirstEntry", SqlDbType.DateTime));
				if(dtFirstEntryDate==Convert.ToDateTime(null))
					sqlComm.Parameters["@FirstEntry"].Value=System.DBNull.Value;
				else
					sqlComm.Parameters["@FirstEntry"].Value=dtFirstEntryDate;
				sqlComm.Parameters.Add(new SqlParameter("@NoOfEntries", SqlDbType.Int));
				sqlComm.Parameters["@NoOfEntries"].Value=intNoOfEntries;
				sqlComm.Parameters.Add(new SqlParameter("@Frequency", SqlDbType.VarChar));
				sqlComm.Parameters["@Frequency"].Value=strFrequency;
				sqlComm.Parameters.Add(new SqlParameter("@LastEntry", SqlDbType.DateTime));
				if(dtLastEntryDate==Convert.ToDateTime(null))
					sqlComm.Parameters["@LastEntry"].Value=System.DBNull.Value;
				else
					sqlComm.Parameters["@LastEntry"].Value=dtLastEntryDate;
				sqlComm.Parameters.Add(new SqlParameter("@EntriesPosted", SqlDbType.Int));
				sqlComm.Parameters["@EntriesPosted"].Value=intEntriesPosted;
				sqlComm.Parameters.Add(new SqlParameter("@PutOnHold", SqlDbType.VarChar));
				sqlComm.Parameters["@PutOnHold"].Value=strPutOnHold;
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters["@LastChangedBy"].Value=intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@LastChangedOn"].Value=System.DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=intTranID;
				sqlComm.ExecuteNonQuery();				
				sqlComm.Parameters.Clear();

				// Only Expense WIP rows linked by intID whose Narration already equals
				// strHeaderNarration are changed; linked rows with any other narration are left as
				// they are.
				strSQL="UPDATE RecurringWIP SET YrPrefix = @YrPrefix, PostDate = @PostDate, ";
				strSQL+="RefNo = @RefNo, TranDate = @TranDate, LastChangedBy = @LastChangedBy, ";
				strSQL+="LastChangedOn = @LastChangedOn WHERE TranType = 'Expense' AND Narration = @Narration AND ";
                strSQL += "LinkedOutlayRefID = @LinkedOutlayRefID ";
				sqlComm.CommandText=strSQL;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@YrPrefix", SqlDbType.Int));
				// YrPrefix is the current calendar year as an integer, and PostDate is today's
				// date at midnight.
				sqlComm.Parameters["@YrPrefix"].Value=System.DateTime.Today.Year;
				sqlComm.Parameters.Add(new SqlParameter("@PostDate", SqlDbType.DateTime));
				sqlComm.Parameters["@PostDate"].Value=System.DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
				// RefNo on these WIP rows is cleared to an empty string, unlike the journal lines
				// above, which take strRefNo.
				sqlComm.Parameters["@RefNo"].Value="";
				sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
				sqlComm.Parameters["@TranDate"].Value=DateTime.Now;
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
				sqlComm.Parameters["@LastChangedBy"].Value=intUserID;
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
				sqlComm.Parameters["@LastChangedOn"].Value=System.DateTime.Today;
				sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
				sqlComm.Parameters["@Narration"].Value=strHeaderNarration;
				sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
				sqlComm.Parameters["@LinkedOutlayRefID"].Value=intID;
				sqlComm.ExecuteNonQuery();				
				sqlComm.Parameters.Clear();
			
				sqlComm.Parameters.Clear();
				// HeaderNarration is set in a separate statement after the WIP update, on the same
				// Payment lines the first statement changed.
				strSQL="UPDATE RecurringJournal SET HeaderNarration = @HeaderNarration ";
				strSQL+="WHERE TranType = 'Payment' AND TranID = @TranID ";
				sqlComm.CommandText=strSQL;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", SqlDbType.VarChar));
				sqlComm.Parameters["@HeaderNarration"].Value=strHeaderNarration;
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value=intTranID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				if(!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					Connection.Close();
				}
                System.Windows.Forms.Cursor.Current = Cursors.Default;
				return(true);
			}
			catch(System.Exception exc)
			{
				strErrMsg=exc.ToString();
				if(!boolInTran)
				{
					if(sqlTran!=null && sqlTran.Connection!=null)
						sqlTran.Rollback();
					if(sqlComm!=null)
						sqlComm.Dispose();
					Connection.Close();
				}
                System.Windows.Forms.Cursor.Current = Cursors.Default;
				return(false);
			}
		}
		/// <summary>
		/// To update the notes of a linked Recurring Outlay
		/// </summary>
		/// <param name="intOutlayID"></param>
		/// <param name="strNarration"></param>
		/// <returns></returns>
		public bool UpdateLinkOutlayNotes(int intOutlayID,string strNarration)
		{

			try
			{
				// Unless a shared transaction is active, sqlConn is reopened and a transaction
				// begun just for the single update below.
				if(!boolInTran)
				{
					if (sqlConn.State == System.Data.ConnectionState.Open)
						sqlConn.Close();
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm=new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction=sqlTran;
				}
				// Targets one RecurringWIP row by its ID, with no check of TranType or link; if no
				// row has that ID, nothing changes and true is still returned.
				string strSQL="Update  RecurringWIP Set Narration=@Narration where ID=@ID ";
				sqlComm.CommandText=strSQL;
				sqlComm.Parameters.Clear();				
				sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
				// The value written is the object's strHeaderNarration field.
				sqlComm.Parameters["@Narration"].Value=strHeaderNarration;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value=intOutlayID;
				sqlComm.ExecuteNonQuery();
				if(!boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}
                System.Windows.Forms.Cursor.Current = Cursors.Default;
				return(true);
			}
			catch(System.Exception exc)
			{
				// Outside a shared transaction the update is rolled back; in every case false is
				// returned and the exception text is kept in strErrMsg.
				strErrMsg=exc.ToString();
				if(!boolInTran)
				{
					if(sqlTran!=null && sqlTran.Connection!=null)
						sqlTran.Rollback();
					if(sqlComm!=null)
						sqlComm.Dispose();
					sqlConn.Close();
				}
                System.Windows.Forms.Cursor.Current = Cursors.Default;
				return(false);
			}
		}

	}
}
