/*
 * Records one split of a recurring payment as journal rows in RecurringJournal: an optional VAT
 * row, an Analysis row, and a Control row shared per transaction and cost centre. The method
 * either runs inside a transaction the caller has already started, shown by boolInTran, or opens,
 * commits and closes its own on the shared sqlConn, sqlTran and sqlComm fields. Each statement
 * reuses the one sqlComm, so its text and parameters are replaced before every execution. The VAT
 * row's identity is read back and stored on the Analysis row, which makes that insert order
 * required. Failures are reported through the return value and strErrMsg rather than thrown.
 */
using System;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class RecurringPayment
    {
        /// <summary>
        /// Returns true once every row for the split is written, false after any exception. Debits
        /// and credits balance per split: with SplitNetAmount 100 and SplitVATAmount 20, the VAT
        /// row debits 20, the Analysis row debits 100 and the Control row gains a credit of 120.
        /// When boolInTran is true, sqlComm must already carry an open connection and transaction,
        /// because this method does no setup in that case. A later split for the same intTranID and
        /// CostCentreID adds its amounts to the existing Control row instead of adding another.
        /// </summary>
        public bool InsertNomAnalSplitData(double SplitNetAmount, double SplitVATAmount, int VATID, string VATCode, double VATRate, int AnalysisID, int CostCentreID, int VATControlID, string Notes, string IsLinkedOutlay, string strHNotes)
        {
            string strSQL;
            // Stays 0 when no VAT row is written or no identity comes back, so the Analysis row
            // then stores a VATRefID of 0.
            int intVATRefID = 0;
            int intRecCount = 0;
            // Declared outside the try block so the catch block can close a reader that an
            // exception left open.
            SqlDataReader rsCount = null;

            // The wait cursor is set back to Default on both the success path and the failure path
            // before returning.
            System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

            try
            {
                // Only a standalone call sets up its own transaction; inside a caller's
                // transaction the existing sqlComm, and the transaction attached to it, are used
                // as they are.
                if (!boolInTran)
                {
                    // An already open connection is closed first so that Open succeeds and the new
                    // transaction starts on a fresh session of the shared sqlConn.
                    if (sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                    sqlConn.Open();
                    // The new command is bound to both the connection and the transaction, since
                    // SqlClient rejects commands on a connection with a pending local transaction
                    // unless they name that transaction.
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                    sqlComm.Transaction = sqlTran;
                }

                // A VAT row is written only for a positive VATID; with 0 or a negative value the
                // split posts only its net amount as a debit.
                if (VATID > 0)
                {
                    strSQL = "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, PayType, TranDate, ";
                    strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                    strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                    strSQL += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                    strSQL += "CreatedOn) ";
                    strSQL += "Values (@TranID, @DocNo, @RefNo, @PayType, @TranDate, ";
                    strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                    strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                    strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                    strSQL += "@CreatedOn) ";
                    // The trailing SELECT returns the new row's identity in the same batch, so
                    // ExecuteReader can read it back without a separate round trip.
                    strSQL += "SELECT @@IDENTITY AS ID";

                    sqlComm.CommandText = strSQL;

                    // The command object is shared by every statement in the method, so the
                    // previous statement's parameters are cleared before this statement's set is
                    // added.
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@PayType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

                    // TranID, RefNo, PayType, SupplierID and UserID come from fields of the class,
                    // not from the arguments, so every split posted in one transaction shares
                    // them.
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@DocNo"].Value = "";
                    sqlComm.Parameters["@RefNo"].Value = strRefNo;
                    sqlComm.Parameters["@PayType"].Value = strPayType;
                    sqlComm.Parameters["@TranDate"].Value = System.DateTime.Today;
                    sqlComm.Parameters["@TranType"].Value = "Payment";
                    sqlComm.Parameters["@TranSubType"].Value = "VAT";
                    sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                    // The VAT amount is booked against the VAT control account passed in, while
                    // the AnalysisID column records the class's intNominalID.
                    sqlComm.Parameters["@NominalID"].Value = VATControlID;
                    sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    // The VAT row debits only the VAT part; its Net, VAT and Gross columns still
                    // carry the whole split, so for 100 net and 20 VAT it shows Debit 20 and Gross
                    // 120.
                    sqlComm.Parameters["@Debit"].Value = SplitVATAmount;
                    sqlComm.Parameters["@Credit"].Value = 0;
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
                    sqlComm.Parameters["@VATID"].Value = VATID;
                    // The VAT row itself has no reference; the link goes the other way, from the
                    // Analysis row to this row's identity.
                    sqlComm.Parameters["@VATRefID"].Value = 0;
                    sqlComm.Parameters["@VATCode"].Value = VATCode;
                    sqlComm.Parameters["@VATRate"].Value = VATRate;
                    sqlComm.Parameters["@Narration"].Value = Notes;
                    sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                    // ExecuteReader rather than ExecuteNonQuery is used because the batch returns
                    // the identity row.
                    rsCount = sqlComm.ExecuteReader();

                    // If the batch yields no row, intVATRefID keeps its default of 0 and the
                    // Analysis row is written with that value.
                    if (rsCount.Read())
                        intVATRefID = System.Convert.ToInt32(rsCount["ID"]);

                    // The reader must be closed before the next command runs on this connection,
                    // since an open SqlDataReader blocks further commands on it unless multiple
                    // active result sets are enabled.
                    rsCount.Close();
                }


                // The Analysis row is always written, with or without VAT, and is the only row
                // that carries the LinkedOutlay column.
                strSQL = "INSERT INTO RecurringJournal (TranID, DocNo, RefNo, PayType, TranDate, ";
                strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, LinkedOutlay, ";
                strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, VATID, ";
                strSQL += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, ";
                strSQL += "CreatedOn) ";
                strSQL += "Values (@TranID, @DocNo, @RefNo, @PayType, @TranDate, ";
                strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, @LinkedOutlay, ";
                strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @VATID, ";
                strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, ";
                strSQL += "@CreatedOn) ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@PayType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlay", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@DocNo"].Value = "";
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters["@PayType"].Value = strPayType;
                sqlComm.Parameters["@TranDate"].Value = System.DateTime.Today;
                sqlComm.Parameters["@TranType"].Value = "Payment";
                // This row posts the net part of the split to the analysis account given by the
                // caller.
                sqlComm.Parameters["@TranSubType"].Value = "Analysis";
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                // NominalID takes the AnalysisID argument and the AnalysisID column takes
                // intNominalID, the reverse of how the Control row below fills these two columns.
                sqlComm.Parameters["@NominalID"].Value = AnalysisID;
                sqlComm.Parameters["@AnalysisID"].Value = intNominalID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                // IsLinkedOutlay is stored as the string passed in, with no check on its value.
                sqlComm.Parameters["@LinkedOutlay"].Value = IsLinkedOutlay;
                // The debit is the net amount only; the VAT part was already debited on the VAT
                // row, so the two debits add up to the gross credited on the Control row.
                sqlComm.Parameters["@Debit"].Value = SplitNetAmount;
                sqlComm.Parameters["@Credit"].Value = 0;
                sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
                sqlComm.Parameters["@VATID"].Value = VATID;
                // Holds the identity read back from the VAT insert, or 0, which ties this Analysis
                // row to its VAT row.
                sqlComm.Parameters["@VATRefID"].Value = intVATRefID;
                sqlComm.Parameters["@VATCode"].Value = VATCode;
                sqlComm.Parameters["@VATRate"].Value = VATRate;
                sqlComm.Parameters["@Narration"].Value = Notes;
                sqlComm.Parameters["@HeaderNarration"].Value = strHNotes;
                sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                sqlComm.ExecuteNonQuery();


                // ************
                // ** Control
                // ************
                strSQL = "SELECT Count(ID) TotRec FROM RecurringJournal ";
                // There is one Control row per TranID and CostCentreID, so the count decides
                // between adding to it and creating it.
                strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;

                // COUNT always returns exactly one row, so Read succeeds whenever the query runs,
                // and a total of 0 means no Control row exists yet.
                rsCount = sqlComm.ExecuteReader();

                if (rsCount.Read())
                    intRecCount = System.Convert.ToInt32(rsCount["TotRec"]);

                // Closed before the UPDATE or INSERT below for the same reason as the earlier
                // reader.
                rsCount.Close();

                // A count above 1 is treated like 1, and the UPDATE then adds the amounts to every
                // matching Control row.
                if (intRecCount > 0)
                {
                    // The amounts are added on the server, so totals build up across splits: after
                    // splits of 100+20 and 50+10, Credit is 180, NetAmount 150, VATAmount 30 and
                    // GrossAmount 180.
                    strSQL = "UPDATE RecurringJournal SET Debit = Debit + @Debit, Credit = Credit + @Credit, ";
                    strSQL += "NetAmount = NetAmount + @NetAmount, VATAmount = VATAmount + @VATAmount, ";
                    strSQL += "GrossAmount = GrossAmount + @GrossAmount, DiscAmount = DiscAmount + @DiscAmount ";
                    strSQL += "WHERE TranID = @TranID AND TranType = 'Payment' ";
                    strSQL += "AND TranSubType = 'Control' AND CostCentreID = @CostCentreID ";

                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", System.Data.SqlDbType.Float));

                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    sqlComm.Parameters["@Debit"].Value = 0;
                    // The Control side takes the gross of the split as a credit, balancing the net
                    // and VAT debits written above; Debit and DiscAmount are added as 0, which
                    // leaves them unchanged.
                    sqlComm.Parameters["@Credit"].Value = (SplitNetAmount + SplitVATAmount);
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
                    sqlComm.Parameters["@DiscAmount"].Value = 0;


                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // The first split for a transaction and cost centre creates the Control row,
                    // with the same amounts the UPDATE branch would add to it.
                    strSQL = "INSERT INTO RecurringJournal (TranID, TranDate, DocNo, RefNo, PayType, ";
                    strSQL += "TranType, TranSubType, SupplierID, NominalID, AnalysisID, CostCentreID, ";
                    strSQL += "Debit, Credit, NetAmount, VATAmount, GrossAmount, DiscAmount, VATID, ";
                    strSQL += "VATRefID, VATCode, VATRate, Narration, HeaderNarration, CreatedBy, CreatedOn) ";
                    strSQL += "Values (@TranID, @TranDate, @DocNo, @RefNo, @PayType, ";
                    strSQL += "@TranType, @TranSubType, @SupplierID, @NominalID, @AnalysisID, @CostCentreID, ";
                    strSQL += "@Debit, @Credit, @NetAmount, @VATAmount, @GrossAmount, @DiscAmount, @VATID, ";
                    strSQL += "@VATRefID, @VATCode, @VATRate, @Narration, @HeaderNarration, @CreatedBy, @CreatedOn) ";

                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@TranDate", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@DocNo", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@RefNo", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@PayType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@TranSubType", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@NominalID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CostCentreID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Debit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Credit", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@NetAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@VATID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRefID", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@VATCode", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@VATRate", System.Data.SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@Narration", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@HeaderNarration", System.Data.SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));

                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@TranDate"].Value = System.DateTime.Today;
                    sqlComm.Parameters["@DocNo"].Value = "";
                    sqlComm.Parameters["@RefNo"].Value = strRefNo;
                    sqlComm.Parameters["@PayType"].Value = strPayType;
                    sqlComm.Parameters["@TranType"].Value = "Payment";
                    sqlComm.Parameters["@TranSubType"].Value = "Control";
                    sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                    // Unlike the Analysis row, the Control row uses the class's intNominalID and
                    // intAnalysisID fields rather than the account arguments.
                    sqlComm.Parameters["@NominalID"].Value = intNominalID;
                    sqlComm.Parameters["@AnalysisID"].Value = intAnalysisID;
                    sqlComm.Parameters["@CostCentreID"].Value = CostCentreID;
                    sqlComm.Parameters["@Debit"].Value = 0;
                    // Credit starts at the gross of this first split, for example 120 for 100 net
                    // and 20 VAT, and later splits raise it through the UPDATE.
                    sqlComm.Parameters["@Credit"].Value = (SplitNetAmount + SplitVATAmount);
                    sqlComm.Parameters["@NetAmount"].Value = SplitNetAmount;
                    sqlComm.Parameters["@VATAmount"].Value = SplitVATAmount;
                    sqlComm.Parameters["@GrossAmount"].Value = (SplitNetAmount + SplitVATAmount);
                    sqlComm.Parameters["@DiscAmount"].Value = 0;
                    sqlComm.Parameters["@VATID"].Value = 0;
                    sqlComm.Parameters["@VATRefID"].Value = 0;
                    sqlComm.Parameters["@VATCode"].Value = "";
                    sqlComm.Parameters["@VATRate"].Value = 0;
                    // The narrations come from the class fields strNarration and
                    // strHeaderNarration, not from the Notes and strHNotes arguments, so the
                    // Control row keeps the first values present when it is created.
                    sqlComm.Parameters["@Narration"].Value = strNarration;
                    sqlComm.Parameters["@HeaderNarration"].Value = strHeaderNarration;
                    sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                    sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;

                    sqlComm.ExecuteNonQuery();

                }

                // Commit, dispose and close happen only when this method started the transaction;
                // a caller's transaction is left open for the caller to finish.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }

                // The cursor is reset on this path only after the commit has run.
                System.Windows.Forms.Cursor.Current = Cursors.Default;

                return true;
            }
            catch (Exception e)
            {
                // The full exception text, including its stack trace, is kept in strErrMsg for the
                // caller, since the method itself only returns false.
                strErrMsg = e.ToString();

                // Inside a caller's transaction nothing is rolled back or closed here, so the
                // caller has to roll back after a false result or the VAT and Analysis rows
                // already written stay pending.
                if (!boolInTran)
                {
                    // A SqlTransaction's Connection becomes null once it has been committed or
                    // rolled back, so this check skips Rollback when the failure happened after
                    // Commit.
                    if (sqlTran != null && sqlTran.Connection != null)
                        sqlTran.Rollback();
                    if (rsCount != null)
                        rsCount.Close();
                    if (sqlComm != null)
                        sqlComm.Dispose();
                    sqlConn.Close();
                }

                // Reset on the failure path as well so the wait cursor set at the start never
                // stays on.
                System.Windows.Forms.Cursor.Current = Cursors.Default;

                // A false result means no row of this split is kept when the method owned the
                // transaction; otherwise the outcome depends on the caller's rollback.
                return false;
            }
        }


    }
}
