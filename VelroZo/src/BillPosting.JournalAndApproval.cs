/*
 * Reads, writes, audits and approves the journal rows of a sales invoice, and manages its
 * allocation lookups and client fee reversal. The IsBillAdjust, IsCRAdjust and
 * GetBillCurrentStatus checks run outside any transaction on the shared Connection, which they
 * open if it is closed. InsertAuditJournal, DeleteBillJournal, DeleteBill, UpdateBill and
 * ReverseClientFeesBalance all enlist in SQLTran, and each failing step rolls that shared
 * transaction back itself. ApproveBill instead opens its own connection and transaction from
 * ConnStr and commits or rolls back on its own. GetAdjustedAlloc fills dtblAdjustedAllocation and
 * DiscPercent, which the two GetAdjusted lookups then read per job.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class BillPosting
	{
		
				/// <summary>
				/// This fn will return whether a bill has got allocated.
				/// </summary>
				public bool IsBillAdjust()
				{
					// Stays false when no allocation is found and also when a SqlException occurs,
					// so callers cannot tell these two cases apart.
					bool returnvalue = false;
					string strSQL;
					strSQL = "SELECT COUNT(ID) AS CNT FROM JOURNAL WHERE TRANTYPE='Sales Invoice' AND TRANSUBTYPE='Master Control' ";
					strSQL += "AND TRANID = @TRANID AND ALLOCAMOUNT<>0";
					// The connection is opened here when needed but never closed by this method,
					// so it stays open on the shared object afterwards.
					if ( Connection.State == System.Data.ConnectionState.Closed )
					{
						Connection.Open();
					}
					SqlCommand cmdTemp = new SqlCommand(strSQL, Connection);
					try
					{
						SqlDataReader dr = null;
						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters["@TRANID"].Value = intTranID;
						// The first check counts Master Control rows of this sales invoice that
						// carry a nonzero allocated amount.
						dr = cmdTemp.ExecuteReader();
						// COUNT yields a single row, so the loop runs once and only the value of
						// that count decides the result.
						while (dr.Read())
						{
							if ( dr ["CNT"] != System.DBNull.Value )
							{
								if ( int.Parse ( dr ["CNT"].ToString () ) > 0 )
								{
									returnvalue = true;
									break; //as two flags are not needed
								}
							}
						}
						// Only when the invoice itself has no allocation is the second check run,
						// looking at work-in-progress allocations instead.
						if ( ! returnvalue )
						{
							// The reader must be closed before the same command and connection run
							// another query, because a connection allows only one open reader
							// here.
							dr.Close ();
							strSQL = "";
							// Counts credit-note allocations against any WIP item that this bill
							// (AdjID = intID, type 'Bill') also allocated, limited to WIP rows
							// whose ProformaBill matches strProformaBill; a count of 1 or more
							// means true.
							strSQL = "Select count(*) as CNT from WIPAllocation where AdjTranType='Sales Cr. Note' ";
							strSQL += "and WIPID in(Select WA.WIPID from WIPAllocation WA, WIP W where WA.AdjID=@ADJID and WA.AdjTranType='Bill' ";
							strSQL += "and W.JournalID=WA.JournalID and W.ProformaBill=@ProformaBill)";
							cmdTemp.CommandText = strSQL;
							// The first query's @TRANID parameter is dropped so the second command
							// carries only the two parameters it uses.
							cmdTemp.Parameters.Clear (); 
							cmdTemp.Parameters.Add(new SqlParameter("@ProformaBill", SqlDbType.VarChar));
							cmdTemp.Parameters["@ProformaBill"].Value = strProformaBill;
							cmdTemp.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
							cmdTemp.Parameters["@ADJID"].Value = intID;
							dr = cmdTemp.ExecuteReader();
							while (dr.Read())
							{
								if ( dr ["CNT"] != System.DBNull.Value )
								{
									if ( int.Parse ( dr ["CNT"].ToString () ) > 0 )
									{
										returnvalue = true;
										break; //as two flags are not needed
									}
								}
							}
						}
						dr.Close ();
						cmdTemp.Dispose ();
						return returnvalue;
					}
					catch ( SqlException eSQL )
					{
						// Only a SqlException is caught here; the wait cursor is reset and the
						// full exception text is kept in ErrorMsg for the caller to show.
						Cursor.Current = Cursors.Default;
						ErrorMsg = eSQL.ToString ();
						cmdTemp.Dispose ();
						return false;
					}
				}

				/// <summary>
				/// Returns the trimmed CurrentStatus of the first Master Control row of this sales
				/// invoice, an empty string when there is no such row, and also an empty string
				/// when a SqlException occurs, with the text in ErrorMsg.
				/// </summary>
				public string GetBillCurrentStatus ()
				{
					string returnvalue = "";
					string strSQL;
					strSQL = "SELECT CurrentStatus  FROM JOURNAL WHERE TRANTYPE='Sales Invoice' AND TRANSUBTYPE='Master Control' ";
					strSQL += "AND TRANID = @TRANID ";
					if ( Connection.State == System.Data.ConnectionState.Closed )
					{
						Connection.Open();
					}
					SqlCommand cmdTemp = new SqlCommand(strSQL, Connection);
					try
					{
						SqlDataReader dr = null;
						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters["@TRANID"].Value = intTranID;
						dr = cmdTemp.ExecuteReader();
						// Only the first row is read; the break stops after it even if several
						// Master Control rows match.
						while (dr.Read())
						{
							returnvalue = dr ["CurrentStatus"].ToString ().Trim ();
							break;
						}
						dr.Close ();
						cmdTemp.Dispose ();
						return returnvalue;
					}
					catch ( SqlException eSQL )
					{
						Cursor.Current = Cursors.Default;
						ErrorMsg = eSQL.ToString ();
						cmdTemp.Dispose ();
						return "";
					}
				}

				/// <summary>
				/// This fn will return whether a CR has got allocated.
				/// </summary>
				public bool IsCRAdjust()
				{
					// Same pattern as the first check of IsBillAdjust, but for Sales Credit Note
					// rows; there is no WIP fallback query here.
					bool returnvalue = false;
					string strSQL;
					strSQL = "SELECT COUNT(ID) AS CNT FROM JOURNAL WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE='Master Control' ";
					strSQL += "AND TRANID = @TRANID AND ALLOCAMOUNT<>0";
					if ( Connection.State == System.Data.ConnectionState.Closed )
					{
						Connection.Open();
					}
					SqlCommand cmdTemp = new SqlCommand(strSQL, Connection);
					try
					{
						SqlDataReader dr = null;
						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters["@TRANID"].Value = intTranID;
						dr = cmdTemp.ExecuteReader();
						while (dr.Read())
						{
							if ( dr ["CNT"] != System.DBNull.Value )
							{
								if ( int.Parse ( dr ["CNT"].ToString () ) > 0 )
								{
									returnvalue = true;
									break; //as two flags are not needed
								}
							}
						}
						// The connection is left open after the reader and command are released.
						dr.Close ();
						cmdTemp.Dispose ();
						return returnvalue;
					}
					catch ( SqlException eSQL )
					{
						Cursor.Current = Cursors.Default;
						ErrorMsg = eSQL.ToString ();
						cmdTemp.Dispose ();
						return false;
					}
				}

		
				/// <summary>
				/// This function will save the journal data to the audit table
				/// </summary>
				public bool InsertAuditJournal ()
				{
					// Must run inside SQLTran on Connection, which the caller starts; the command
					// is bound to that transaction below.
					SqlCommand cmdTemp = null;
					try
					{
						string strSQL;
						// Copies every Sales Invoice journal row for TranID, all subtypes, column
						// for column into AuditJournal, so the two column lists must stay in the
						// same order and of the same length.
						strSQL = "Insert Into AuditJournal (ID,TranID,DocNo,DocDate,RefNo,TranDate,PeriodNo,TranType,TranSubType,ClientID,JobID,SupplierID,NominalID,AnalysisID,Debit,Credit, ";
						strSQL += "NetAmount,VATAmount,GrossAmount,BaseAmount,AllocAmount,Balance,VATID,VATRefID,VATCode,VATRate,VATDate,DiscAmount,Reconciled,ReconcileDate,Narration,HeaderNarration,Purpose,HeaderTotal,YearFlag,ProcessFlag, ";
						strSQL += "ProformaBill,IgnoreWIP,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn,CostCentreID,FixedBill,TemplateID,TemplateOfficeAddr,TemplateClientAddr,TemplateDateFormat,LinkedOutlay,ConvDebit,ConvCredit,ConvNetAmount, ";
						strSQL += "ConvVATAmount,ConvGrossAmount,ConvDiscAmount,ConvGrossAmount1,ClientBankID,ClientAccRefID,Payee,OriginalDate,Status,ConversionRate,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate, ";
						strSQL += "ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,PayType ) select ID,TranID,DocNo,DocDate,RefNo,TranDate,PeriodNo,TranType,TranSubType,ClientID,JobID,SupplierID,NominalID,AnalysisID,Debit,Credit, ";
						strSQL += "NetAmount,VATAmount,GrossAmount,BaseAmount,AllocAmount,Balance,VATID,VATRefID,VATCode,VATRate,VATDate,DiscAmount,Reconciled,ReconcileDate,Narration,HeaderNarration,Purpose,HeaderTotal,YearFlag,ProcessFlag, ";
						strSQL += "ProformaBill,IgnoreWIP,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn,CostCentreID,FixedBill,TemplateID,TemplateOfficeAddr,TemplateClientAddr,TemplateDateFormat,LinkedOutlay,ConvDebit,ConvCredit,ConvNetAmount, ";
						strSQL += "ConvVATAmount,ConvGrossAmount,ConvDiscAmount,ConvGrossAmount1,ClientBankID,ClientAccRefID,Payee,OriginalDate,Status,ConversionRate,CurrentStatus,DraftedByID,DraftDate,ReviewedByID,ReviewDate, ";
						strSQL += "ApprovedByID,ApproveDate,SignOffByID,SignOffDate,PartnerID,ManagerID,LeadStaffID,PayType FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Sales Invoice' ";
						cmdTemp = new SqlCommand(strSQL, Connection);
						cmdTemp.Transaction = SQLTran;

						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters["@TRANID"].Value = TranID;
						// To capture the rows, this copy has to run before DeleteBillJournal
						// removes them within the same transaction.
						cmdTemp.ExecuteNonQuery();

						return true;
					}
					catch (SqlException eSQL)
					{
						ErrorMsg = eSQL.ToString();
						// The caller's whole transaction is rolled back here, so the caller should
						// stop on false rather than go on and commit.
						SQLTran.Rollback();
						return false;
					}
				}

				/// <summary>
				/// This function delete the journal data from the tran table
				/// </summary>
				public bool DeleteBillJournal ()
				{
					SqlCommand cmdTemp = null;
					try
					{
						string strSQL;
						// Removes all Sales Invoice rows for TranID, the Master Control row
						// included, unlike DeleteBill.
						strSQL = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Sales Invoice'";
						cmdTemp = new SqlCommand(strSQL, Connection);
						cmdTemp.Transaction = SQLTran;
						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters["@TRANID"].Value = TranID;
						cmdTemp.ExecuteNonQuery();
						return true;
					}
					catch (SqlException eSQL)
					{
						ErrorMsg = eSQL.ToString();
						// As in the other write steps, a failure undoes everything done so far in
						// SQLTran, not just this delete.
						SQLTran.Rollback();
						return false;
					}
				}

				/// <summary>
				/// This function delete the journal data from the tran table excluding master control transaction
				/// </summary>
				public bool DeleteBill()
				{
					SqlCommand cmdTemp = null;
					try
					{
						string strSQL;
						// Keeps the Master Control row and deletes only the Analysis, VAT and
						// Control lines, so the header row is left for UpdateBill to rewrite.
						strSQL = "DELETE FROM JOURNAL WHERE TRANID = @TRANID AND TRANTYPE='Sales Invoice' AND TRANSUBTYPE IN('Analysis', 'VAT', 'Control')";
						cmdTemp = new SqlCommand(strSQL, Connection);
						cmdTemp.Transaction = SQLTran;
						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters["@TRANID"].Value = TranID;
						cmdTemp.ExecuteNonQuery();
						cmdTemp.Dispose();
						cmdTemp = null;
						return true;
					}
					catch (SqlException eSQL)
					{
						ErrorMsg = eSQL.ToString();
						SQLTran.Rollback();
						return false;
					}
				}

				/// <summary>
				/// This function update the master control transaction
				/// </summary>
				public bool UpdateBill ( bool bolSplit )
				{
					// Rewrites the Master Control row of the invoice and then moves the
					// transaction date onto its allocation records, all inside SQLTran.
					SqlCommand cmdTemp = null;
					try
					{
						string strSQL;
						// Only the Master Control row is changed, chosen by TranID and the two
						// fixed type values in the WHERE clause.
						strSQL = "UPDATE JOURNAL SET TRANDATE=@TRANDATE, PERIODNO=@PERIODNO, DOCNO = @DOCNO,";
						strSQL += "REFNO=@REFNO, DEBIT=@DEBIT, CLIENTID=@CLIENTID,";

						strSQL += "JOBID=@JOBID, NETAMOUNT=@NETAMOUNT, VATAMOUNT=@VATAMOUNT,";
						strSQL += "GROSSAMOUNT=@GROSSAMOUNT, VATID=@VATID, VATCODE=@VATCODE,";
						strSQL += "VATRATE=@VATRATE, NARRATION=@NARRATION,NOMINALID=@NOMINALID, ANALYSISID=@ANALYSISID,PROFORMABILL=@PROFORMABILL, ";
						strSQL += "FIXEDBILL=@FIXEDBILL,YEARFLAG=@YEARFLAG,IGNOREWIP=@IGNOREWIP," ; 
						strSQL += "CurrentStatus=@CurrentStatus,DraftedByID=@DraftedByID,DraftDate=@DraftDate,ReviewedByID=@ReviewedByID,ReviewDate=@ReviewDate,ApprovedByID=@ApprovedByID,ApproveDate=@ApproveDate,SignOffByID=@SignOffByID,SignOffDate=@SignOffDate,PartnerID=@PartnerID,ManagerID=@ManagerID,LeadStaffID=@LeadStaffID, ";
						strSQL += "TEMPLATEID=@TEMPLATEID, LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON, CONVERSIONRATE = @CONVERSIONRATE ";
						strSQL += "WHERE TRANID = @TRANID AND ";
						strSQL += "TRANTYPE='Sales Invoice' AND TRANSUBTYPE ='Master Control'";

						cmdTemp = new SqlCommand(strSQL, Connection);
						cmdTemp.Transaction = SQLTran;

						// Parameters that the SQL text never refers to are still sent, and the
						// server ignores them; only names used in the statement take effect.
						cmdTemp.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
						cmdTemp.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
						cmdTemp.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@VATCODE", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@VATRATE", SqlDbType.Decimal));
						cmdTemp.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
						cmdTemp.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
						cmdTemp.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
						cmdTemp.Parameters.Add(new SqlParameter("@FIXEDBILL", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@IGNOREWIP", SqlDbType.VarChar));
						
						cmdTemp.Parameters.Add(new SqlParameter("@CurrentStatus", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@DraftedByID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@DraftDate", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@ReviewedByID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@ReviewDate", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@ApprovedByID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@ApproveDate", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@SignOffByID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@SignOffDate", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@PartnerID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@ManagerID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@LeadStaffID", SqlDbType.Int));
						
						cmdTemp.Parameters.Add(new SqlParameter("@TEMPLATEID", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@PROFORMABILL", SqlDbType.VarChar));
						cmdTemp.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
						cmdTemp.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));
                        cmdTemp.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));

						cmdTemp.Parameters["@TRANID"].Value = TranID;
						cmdTemp.Parameters["@CLIENTID"].Value = ClientID;
						cmdTemp.Parameters["@JOBID"].Value = JobID;
						cmdTemp.Parameters["@TRANTYPE"].Value = "Sales Invoice";
						cmdTemp.Parameters["@TRANSUBTYPE"].Value = "Master Control";
						cmdTemp.Parameters["@DOCNO"].Value = DocNo;
						cmdTemp.Parameters["@REFNO"].Value = REFNO;
						cmdTemp.Parameters["@TRANDATE"].Value = TranDate;
						cmdTemp.Parameters["@PERIODNO"].Value = PeriodNo;
						// The header always posts to the sales control nominal account.
						cmdTemp.Parameters["@NOMINALID"].Value = SalesControlID;
						// A split bill spreads its analysis over several lines, so the header gets
						// analysis 0 instead of the default analysis.
						if (!bolSplit)
							cmdTemp.Parameters["@ANALYSISID"].Value = DefAnalysisID;
						else
							cmdTemp.Parameters["@ANALYSISID"].Value = 0;
						// Debit, gross and balance are all net plus VAT; for example, net 100.00
						// and VAT 20.00 give 120.00 in each.
						cmdTemp.Parameters["@DEBIT"].Value = NetAmount+VATAmount;
						cmdTemp.Parameters["@VATAMOUNT"].Value = VATAmount;
						// Narration is cut to its first 2048 characters; for example, a
						// 3000-character text keeps characters 0 to 2047.
						if (Narration.Length > 2048)
							cmdTemp.Parameters["@NARRATION"].Value = Narration.Substring(0, 2048);
						else
							cmdTemp.Parameters["@NARRATION"].Value = Narration;
					
						// A split bill carries its VAT on the separate lines, so the header is
						// written with no VAT id, an empty code and a zero rate.
						if (!bolSplit) 
						{
							cmdTemp.Parameters["@VATID"].Value = VATID;
							cmdTemp.Parameters["@VATCODE"].Value = VATCode;
							cmdTemp.Parameters["@VATRATE"].Value = VATRate;
						}
						else
						{
							cmdTemp.Parameters["@VATID"].Value = 0;
							cmdTemp.Parameters["@VATCODE"].Value = "";
							cmdTemp.Parameters["@VATRATE"].Value = 0;
						}
					
						cmdTemp.Parameters["@NETAMOUNT"].Value = NetAmount;
						cmdTemp.Parameters["@GROSSAMOUNT"].Value = NetAmount + VATAmount;
						cmdTemp.Parameters["@BALANCE"].Value = NetAmount + VATAmount;
						cmdTemp.Parameters["@FIXEDBILL"].Value = FixedBill;
						cmdTemp.Parameters["@YEARFLAG"].Value = YearFlag;
						cmdTemp.Parameters["@IGNOREWIP"].Value = IgnoreWIP;

						cmdTemp.Parameters["@CurrentStatus"].Value = CurrentStatus;
						cmdTemp.Parameters["@DraftedByID"].Value = DraftedByID;

						// A date whose year is 1, the default DateTime value, means the step has
						// not happened yet and is stored as NULL; the same rule is used for the
						// review, approve and sign-off dates below.
						if (DraftDate.Year == 1)
							cmdTemp.Parameters["@DraftDate"].Value = System.DBNull.Value;
						else
							cmdTemp.Parameters["@DraftDate"].Value = DraftDate;

						cmdTemp.Parameters["@ReviewedByID"].Value = ReviewedByID;

						if (ReviewDate.Year == 1)
							cmdTemp.Parameters["@ReviewDate"].Value = System.DBNull.Value;
						else
							cmdTemp.Parameters["@ReviewDate"].Value = ReviewDate;

						cmdTemp.Parameters["@ApprovedByID"].Value = ApprovedByID;
						
						if (ApproveDate.Year == 1)
							cmdTemp.Parameters["@ApproveDate"].Value = System.DBNull.Value;
						else
							cmdTemp.Parameters["@ApproveDate"].Value = ApproveDate;
						
						cmdTemp.Parameters["@SignOffByID"].Value = SignOffByID;
						
						if (SignOffDate.Year == 1)
							cmdTemp.Parameters["@SignOffDate"].Value = System.DBNull.Value;
						else
							cmdTemp.Parameters["@SignOffDate"].Value = SignOffDate;
						
						cmdTemp.Parameters["@PartnerID"].Value = PartnerID;
						cmdTemp.Parameters["@ManagerID"].Value = ManagerID;
						cmdTemp.Parameters["@LeadStaffID"].Value = LeadStaffID;

						cmdTemp.Parameters["@PROFORMABILL"].Value = ProformaBill;	
						cmdTemp.Parameters["@LASTCHANGEDBY"].Value = UserID;
						// The change time is the client's local clock, not the server's.
						cmdTemp.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
						cmdTemp.Parameters["@TEMPLATEID"].Value = intTemplateID;
                        cmdTemp.Parameters["@CONVERSIONRATE"].Value = ConversionRate;

						cmdTemp.ExecuteNonQuery();

						// The same command object and transaction are reused; the parameters must
						// be cleared so the next statement gets only its own.
						cmdTemp.Parameters.Clear ();
						// Allocation rows whose document is this bill (DocID = intID) get
						// dtTranDate, so allocation dates follow the bill when its date is edited.
						cmdTemp.CommandText = "Update Allocation Set DocTranDate=@DocTranDate Where DocID=@DocID";
						cmdTemp.Parameters.Clear ();
						cmdTemp.Parameters.Add(new SqlParameter("@DOCTRANDATE", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
						cmdTemp.Parameters["@DOCTRANDATE"].Value = dtTranDate;
						cmdTemp.Parameters["@DOCID"].Value = intID;
						cmdTemp.ExecuteNonQuery();
				
						cmdTemp.Parameters.Clear ();
						// WIP allocation rows adjusted by this bill (AdjID = intID) get the same
						// dtTranDate.
						cmdTemp.CommandText = "Update WIPAllocation Set AdjTranDate=@AdjTranDate Where AdjID=@AdjID";
						cmdTemp.Parameters.Clear ();
						cmdTemp.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
						cmdTemp.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
						cmdTemp.Parameters["@AdjTranDate"].Value = dtTranDate;
						cmdTemp.Parameters["@AdjID"].Value = intID;
						cmdTemp.ExecuteNonQuery();
						
						cmdTemp.Dispose();
						cmdTemp = null;
						return true;
					}
					catch (SqlException eSQL)
					{
						ErrorMsg = eSQL.ToString();
						// A failure in any of the three statements rolls back the whole shared
						// transaction, header update included.
						SQLTran.Rollback();
						return false;
					}
				}

				/// <summary>
				/// Records one approval step for the invoice on its own connection and transaction,
				/// so it does not depend on SQLTran or Connection being open.
				/// </summary>
				public bool ApproveBill(int intStaffID,string strApprovalLevel, bool boolUpdateBillNo)
				{
					using (SqlConnection sqlConnApprve = new SqlConnection (ConnStr)) 
					{
						sqlConnApprve.Open ();
						SqlCommand cmdApprve = sqlConnApprve.CreateCommand ();
						SqlTransaction sqlTransApprve ;
						sqlTransApprve = sqlConnApprve.BeginTransaction ("DITransaction");
						
						cmdApprve.Connection = sqlConnApprve;		
						cmdApprve.Transaction = sqlTransApprve;
				
					try
					{
						// Only a sign-off with boolUpdateBillNo also rewrites DocNo on every Sales
						// Invoice row of the transaction.
						if (strApprovalLevel == "SignOff" && boolUpdateBillNo)
							cmdApprve.CommandText = "UPDATE JOURNAL SET DocNo=@DocNo,CurrentStatus=@CurrentStatus,LastChangedBy=@LASTCHANGEDBY,LastChangedOn=@LASTCHANGEDON,";
						else
							cmdApprve.CommandText = "UPDATE JOURNAL SET CurrentStatus=@CurrentStatus,LastChangedBy=@LASTCHANGEDBY,LastChangedOn=@LASTCHANGEDON,";												
						// The fixed part of the SET list ends with a comma, and the column pair
						// for Review, Approve or SignOff completes it; the other values of
						// strApprovalLevel match none of these three.
						if (strApprovalLevel == "Review")
							cmdApprve.CommandText += "ReviewedByID=@ReviewedByID,ReviewDate=@ReviewDate ";
						if (strApprovalLevel == "Approve")
							cmdApprve.CommandText += "ApprovedByID=@ApprovedByID,ApproveDate=@ApproveDate ";
						if (strApprovalLevel == "SignOff")
							cmdApprve.CommandText += "SignOffByID=@SignOffByID,SignOffDate=@SignOffDate ";
						// Unlike UpdateBill, this WHERE clause has no subtype filter, so all Sales
						// Invoice rows for TranID get the new status and approver.
						cmdApprve.CommandText += "WHERE TRANID = @TRANID AND ";
						cmdApprve.CommandText += "TRANTYPE='Sales Invoice' ";
						cmdApprve.Parameters.Clear ();
						cmdApprve.Parameters.Add ( new SqlParameter ( "@TRANID", SqlDbType.Int ));
						cmdApprve.Parameters.Add ( new SqlParameter ( "@CurrentStatus", SqlDbType.VarChar ));
						if (strApprovalLevel == "Review")
						{
							cmdApprve.Parameters.Add ( new SqlParameter ( "@ReviewedByID", SqlDbType.Int ));
							cmdApprve.Parameters.Add ( new SqlParameter ( "@ReviewDate", SqlDbType.DateTime ));
						}
						if (strApprovalLevel == "Approve")
						{
							cmdApprve.Parameters.Add ( new SqlParameter ( "@ApprovedByID", SqlDbType.Int ));
							cmdApprve.Parameters.Add ( new SqlParameter ( "@ApproveDate", SqlDbType.DateTime ));
						}
						if (strApprovalLevel == "SignOff")
						{
							cmdApprve.Parameters.Add ( new SqlParameter ( "@SignOffByID", SqlDbType.Int ));
							cmdApprve.Parameters.Add ( new SqlParameter ( "@SignOffDate", SqlDbType.DateTime ));
							if (boolUpdateBillNo)
								cmdApprve.Parameters.Add ( new SqlParameter ( "@DocNo", SqlDbType.VarChar ));
						}
						cmdApprve.Parameters.Add ( new SqlParameter ( "@LASTCHANGEDBY", SqlDbType.Int ));
						cmdApprve.Parameters.Add ( new SqlParameter ( "@LASTCHANGEDON", SqlDbType.DateTime ));
						cmdApprve.Parameters["@TRANID"].Value = TranID;

						// Each level maps to its stored status text: Review to Reviewed, Approve
						// to Approved, SignOff to Signed Off.
						if (strApprovalLevel == "Review")
							cmdApprve.Parameters["@CurrentStatus"].Value = "Reviewed";
						if (strApprovalLevel == "Approve")
							cmdApprve.Parameters["@CurrentStatus"].Value = "Approved";
						if (strApprovalLevel == "SignOff")
							cmdApprve.Parameters["@CurrentStatus"].Value = "Signed Off";

						if (strApprovalLevel == "Review")
						{
							cmdApprve.Parameters["@ReviewedByID"].Value = intStaffID;
							// Approval dates are the current date without a time, while
							// LastChangedOn below keeps the full time.
							cmdApprve.Parameters["@ReviewDate"].Value = DateTime.Today;
						}
						if (strApprovalLevel == "Approve")
						{
							cmdApprve.Parameters["@ApprovedByID"].Value = intStaffID;
							cmdApprve.Parameters["@ApproveDate"].Value = DateTime.Today;
						}
						if (strApprovalLevel == "SignOff")
						{
							cmdApprve.Parameters["@SignOffByID"].Value = intStaffID;
							cmdApprve.Parameters["@SignOffDate"].Value = DateTime.Today;
							if (boolUpdateBillNo)
								cmdApprve.Parameters["@DocNo"].Value = DocNo;
						}
						cmdApprve.Parameters["@LASTCHANGEDBY"].Value = UserID;
						cmdApprve.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
						cmdApprve.ExecuteNonQuery();

						// The second statement marks the bill's WIP rows, joined through Journal
						// by TranID, as signed off or not.
						cmdApprve.Parameters.Clear ();
						if (strApprovalLevel == "SignOff" && boolUpdateBillNo)
							cmdApprve.CommandText = "Update WIP set DocNo=@DocNo,SignedOff=@SignedOff from Journal J where WIP.Journalid=J.ID and WIP.Trantype='Bill' and  J.Tranid=@TranID";
						else
							cmdApprve.CommandText = "Update WIP set SignedOff=@SignedOff from Journal J where WIP.Journalid=J.ID and WIP.Trantype='Bill' and  J.Tranid=@TranID";
						if (strApprovalLevel == "SignOff" && boolUpdateBillNo)
							cmdApprve.Parameters.Add (new SqlParameter ( "@DocNo", SqlDbType.VarChar ));
						cmdApprve.Parameters.Add (new SqlParameter ( "@TRANID", SqlDbType.Int ));
						cmdApprve.Parameters["@TRANID"].Value = TranID;
        				cmdApprve.Parameters.Add ( new SqlParameter ( "@SignedOff", SqlDbType.VarChar ));
						// Only a sign-off sets SignedOff to Yes; a review or approval writes No.
						if (strApprovalLevel == "SignOff") 
						{
							cmdApprve.Parameters["@SignedOff"].Value = "Yes";
							if (boolUpdateBillNo)
								cmdApprve.Parameters["@DocNo"].Value = DocNo;
						}
						else
							cmdApprve.Parameters["@SignedOff"].Value = "No";
						cmdApprve.ExecuteNonQuery();
						
						cmdApprve.Parameters.Clear ();
						// The commit happens only after both updates succeed, so a failure in the
						// WIP update also undoes the journal status change.
						sqlTransApprve.Commit();
						return true;
					}
					catch
					{
						try
						{
							sqlTransApprve.Rollback();
							return false;
						}
						catch
						{
							return false;
						}
					}
				}
			}

			/// <summary>
			/// Returns the allocated amount of the first dtblAdjustedAllocation row for the job, or
			/// 0 when the table has not been built or holds no row for that job; for example, a row
			/// for job 7 with 150.50 returns 150.5 for _jobid 7.
			/// </summary>
			private double GetAdjustedAllocAmount (int _jobid )
			{
				if (dtblAdjustedAllocation == null)
					return 0.00;
				foreach (DataRow dr in dtblAdjustedAllocation.Rows)
				{
					// Values go through ToString and Parse, so they are turned into double text
					// using the current culture.
					if ( int.Parse ( dr ["JOBID"].ToString () ) == _jobid )
						return double.Parse ( dr ["ALLOCAMOUNT"].ToString () );
				}
				return 0.00;
            }

			/// <summary>
			/// Same lookup as GetAdjustedAllocAmount but returns the DISCAMOUNT column, which
			/// GetAdjustedAlloc fills from AllocDisc.
			/// </summary>
			private double GetAdjustedDiscAmount (int _jobid )
			{
				if (dtblAdjustedAllocation == null)
					return 0.00;
				foreach (DataRow dr in dtblAdjustedAllocation.Rows)
				{
					if ( int.Parse ( dr ["JOBID"].ToString () ) == _jobid )
						return double.Parse ( dr ["DISCAMOUNT"].ToString () );
				}
				return 0.00;
            }

			/// <summary>
			/// Builds dtblAdjustedAllocation from the Bills Raised WIP rows of this bill's journal
			/// entry (JournalID = intID), one row per WIP row, for the two lookups above.
			/// </summary>
			public void GetAdjustedAlloc()
			{
				SqlCommand cmdlocal = null;
				SqlDataReader drlocal = null;
				SqlConnection conlocal = null;
				try
				{
					string strSQL;
					strSQL = "Select JobID, AllocAmount,AllocDisc, DiscPercent From WIP Where TranType='Bill' And ";
					strSQL += "TranSubType='Bills Raised' And JournalID = @JournalID";
					// A separate connection is made from the same connection string, so reading
					// here does not hold a reader open on the shared Connection.
					conlocal = new SqlConnection(Connection.ConnectionString);
					if ( conlocal.State == System.Data.ConnectionState.Closed )
					{
						conlocal.Open();
					}
					cmdlocal = new SqlCommand(strSQL, conlocal);
					cmdlocal.Transaction = SQLTran;

					cmdlocal.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
					cmdlocal.Parameters["@JournalID"].Value = intID;
							drlocal = cmdlocal.ExecuteReader();
					// The table is replaced before any row is read, so earlier results are lost
					// even if reading then fails.
					dtblAdjustedAllocation = new DataTable ();
					dtblAdjustedAllocation.Columns.Add("JOBID", System.Type.GetType ("System.Int32"));
					dtblAdjustedAllocation.Columns.Add("ALLOCAMOUNT", System.Type.GetType ("System.Decimal"));
					dtblAdjustedAllocation.Columns.Add("DISCAMOUNT", System.Type.GetType ("System.Decimal"));
					while (drlocal.Read())
					{
						// The reader column names differ in case from the table's; the reader
						// matches names without regard to case after an exact match fails.
						int jobid = int.Parse ( drlocal ["JOBID"].ToString () );
						double allocAmt = double.Parse ( drlocal ["ALLOCAMOUNT"].ToString () );
						double allocDisc = double.Parse ( drlocal ["AllocDisc"].ToString () );
						dtblAdjustedAllocation.Rows.Add ( new object[] { 
							jobid, 
							allocAmt,
							allocDisc
							} );
						// DiscPercent is overwritten on every row, so the last row read wins; for
						// example, rows with 5 then 10 leave DiscPercent at 10.
						DiscPercent = double.Parse( drlocal["DiscPercent"].ToString() );
					}
					drlocal.Close();
					cmdlocal.Dispose();
					cmdlocal = null;
					conlocal.Close();
				}
				catch
				{
					if (drlocal != null)
						drlocal.Close();
					if (cmdlocal != null)
						cmdlocal.Dispose();
					cmdlocal = null;
					if (conlocal != null)
						conlocal.Close();
				}
			}

			/// <summary>
			/// Nothing is written for a zero amount; any other amount is passed on negated, for
			/// example 250.00 becomes -250.00, in a command bound to SQLTran on Connection so it
			/// commits or rolls back with the rest of the posting.
			/// </summary>
			public void ReverseClientFeesBalance (int intclient, double dblAmount)
			{
				if ( dblAmount != 0.00 )
				{					
					SqlCommand cmdTemp = new SqlCommand ("", Connection);
					cmdTemp.Transaction = SQLTran;
					Functions.UpdateClientFeesBalance(cmdTemp, intclient, -dblAmount);
					cmdTemp.Dispose();
					cmdTemp = null;
				}
			}

		}}
