/*
 * Converts a sales credit note's journal amounts into a second currency and rebuilds allocation
 * totals in the WIP and Journal tables. RecalculateConvertedAmount works on the class's Connection
 * inside SQLTran. It multiplies each row by dblCurrencyFactor, then moves the rounding differences
 * onto one Analysis row and one Control row. RecalculateJournalAllocAmount uses a command supplied
 * by the caller and rebuilds totals through scratch tables created in the database. The two
 * recalculation methods write caught exception text to ErrorMsg, while the Get lookups return null
 * and set strErrMsg. The Intial reset methods each open a separate connection, so their updates
 * run outside SQLTran.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    public partial class BillCreditNotePosting
    {
        /// <summary>
        /// Runs in four stages: convert every Journal row of credit note intTranID, balance
        /// converted debits against credits (Control rows excluded), match the Control totals to
        /// the Master Control totals, then convert the WIP rows. Each stage reads values the
        /// earlier one wrote, so the order must stay. Only a SqlException is caught; its text goes
        /// to ErrorMsg and is not rethrown, so callers must check ErrorMsg. SQLTran is neither
        /// committed nor rolled back here.
        /// </summary>
        public void RecalculateConvertedAmount()
        {
            string strSQLComm = "";
            double dblTotalDebit = 0;
            double dblTotalCredit = 0;
            double dblDebitVariance = 0;

            int intAnalysisLineID = 0;

            // Declared outside the try block so the catch handler can close a reader left open by
            // a failed query.
            SqlDataReader SQLReader = null;

            Cursor.Current = Cursors.WaitCursor;

            try
            {

                SqlCommand objSQLComm = new SqlCommand();
                objSQLComm.Connection = this.Connection;
                // SqlClient rejects a command on a connection that has an open local transaction
                // unless the command carries that transaction, so every statement here is bound to
                // SQLTran.
                objSQLComm.Transaction = SQLTran;

                // A connection with an open data reader cannot run another command, so the rows
                // are copied into this table and the reader is closed before the per-row updates
                // run.
                DataTable dtbl = new DataTable();
                dtbl.Columns.Add("ID", Type.GetType("System.Int32"));
                dtbl.Columns.Add("Debit", Type.GetType("System.Double"));
                dtbl.Columns.Add("Credit", Type.GetType("System.Double"));
                dtbl.Columns.Add("NetAmount", Type.GetType("System.Double"));
                dtbl.Columns.Add("VATAmount", Type.GetType("System.Double"));

                objSQLComm.Parameters.Clear();

                strSQLComm = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Sales Credit Note' and TranID=@TranID";

                objSQLComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@TranID"].Value = intTranID;

                objSQLComm.CommandText = strSQLComm;
                SQLReader = objSQLComm.ExecuteReader();

                DataRow drow;

                while (SQLReader.Read())
                {
                    drow = dtbl.NewRow();
                    drow["ID"] = Convert.ToInt32(SQLReader["ID"].ToString());
                    drow["Debit"] = Convert.ToDouble(SQLReader["Debit"].ToString());
                    drow["Credit"] = Convert.ToDouble(SQLReader["Credit"].ToString());
                    drow["NetAmount"] = Convert.ToDouble(SQLReader["NetAmount"].ToString());
                    drow["VATAmount"] = Convert.ToDouble(SQLReader["VATAmount"].ToString());
                    
                    dtbl.Rows.Add(drow);
                }
                SQLReader.Close();

                int intID = 0;
                double dblDebit = 0;
                double dblCredit = 0;
                double dblNetAmount = 0;
                double dblVATAmount = 0;

                foreach (DataRow dr in dtbl.Rows)
                {
                    intID = 0;
                    dblDebit = 0; dblCredit = 0; dblNetAmount = 0; dblVATAmount = 0;
                    intID = Convert.ToInt32(dr["ID"].ToString());
                    dblDebit = Convert.ToDouble(dr["Debit"].ToString());
                    dblCredit = Convert.ToDouble(dr["Credit"].ToString());
                    dblNetAmount = Convert.ToDouble(dr["NetAmount"].ToString());
                    dblVATAmount = Convert.ToDouble(dr["VATAmount"].ToString());

                    // Each converted figure is the stored amount times dblCurrencyFactor, rounded
                    // to two places. Gross is rounded from the unrounded sum, so it can differ
                    // from ConvNet plus ConvVAT. For example, with factor 0.502, Net 2 and VAT 2
                    // convert to 1.00 each, but the gross of 4 becomes 2.008, which rounds to
                    // 2.01. ConvGrossAmount1 receives the same value as ConvGrossAmount.
                    strSQLComm = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    strSQLComm += "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    strSQLComm += "ConvGrossAmount=@ConvGrossAmount,ConvGrossAmount1=@ConvGrossAmount Where ID=@ID";

                    objSQLComm.Parameters.Clear();
                    objSQLComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvGrossAmount", System.Data.SqlDbType.Decimal));

                    objSQLComm.Parameters["@ID"].Value = intID;
                    objSQLComm.Parameters["@ConvDebit"].Value = Round(dblDebit * dblCurrencyFactor,2);
                    objSQLComm.Parameters["@ConvCredit"].Value = Round(dblCredit * dblCurrencyFactor, 2);
                    objSQLComm.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount * dblCurrencyFactor, 2);
                    objSQLComm.Parameters["@ConvVATAmount"].Value = Round(dblVATAmount * dblCurrencyFactor, 2);
                    objSQLComm.Parameters["@ConvGrossAmount"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                    objSQLComm.CommandText = strSQLComm;
                    objSQLComm.ExecuteNonQuery();
                }

                dtbl.Dispose(); dtbl = null;

                // An aggregate query returns exactly one row, so the loop below reads once. With
                // no matching rows, the sums come back NULL and the empty-string conversion
                // throws.
                strSQLComm = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                strSQLComm += "From Journal Where TranType='Sales Credit Note' and TranID=@TranID ";
                strSQLComm += "and TranSubType<>'Control'";

                objSQLComm.Parameters.Clear();
                objSQLComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@TranID"].Value = intTranID;

                objSQLComm.CommandText = strSQLComm;
                SQLReader = objSQLComm.ExecuteReader();

                while (SQLReader.Read())
                {
                    dblTotalDebit = Convert.ToDouble(SQLReader["TotalDebit"].ToString());
                    dblTotalCredit = Convert.ToDouble(SQLReader["TotalCredit"].ToString());
                }
                SQLReader.Close();

                // Converted totals are compared only after every row has been rounded to two
                // places, so a difference here is rounding drift from the currency factor, not a
                // posting error. Control rows are left out of this sum because they are matched to
                // the Master Control separately below.
                if (dblTotalDebit != dblTotalCredit)
                {
                    // The variance is credit minus debit and goes onto the debit side only. For
                    // example, a TotalDebit of 500.00 and a TotalCredit of 500.02 give +0.02. If
                    // debits are larger, the variance is negative and reduces the Analysis row's
                    // ConvDebit.
                    dblDebitVariance = (dblTotalCredit - dblTotalDebit);
                    dblDebitVariance = Round(dblDebitVariance, 2);

                    strSQLComm = "";

                    // The parameter collection is not cleared here, so @TranID from the totals
                    // query is still bound and this query uses it. The @ID and @ConvDebit
                    // parameters added below are appended next to it.
                    strSQLComm = "Select ID from Journal Where TranType='Sales Credit Note' ";
                    strSQLComm += "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";

                    objSQLComm.CommandText = strSQLComm;
                    SQLReader = objSQLComm.ExecuteReader();

                    // The loop breaks after the first row because the query sorts IDs in
                    // descending order, so that row is the latest Analysis line. If no Analysis
                    // line exists, intAnalysisLineID stays 0.
                    while (SQLReader.Read())
                    {
                        intAnalysisLineID = Convert.ToInt32(SQLReader["ID"].ToString());
                        break;
                    }
                    SQLReader.Close();

                    strSQLComm = "";

                    // The variance is added to the row's existing ConvDebit instead of replacing
                    // it. If no Analysis row was found, the statement targets ID 0.
                    strSQLComm = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";

                    objSQLComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters["@ID"].Value = intAnalysisLineID;

                    objSQLComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters["@ConvDebit"].Value = dblDebitVariance;

                    objSQLComm.CommandText = strSQLComm;
                    objSQLComm.ExecuteNonQuery();
                }

                strSQLComm = "";
                
                objSQLComm.Parameters.Clear();
                // The DBNull checks leave each total at 0 when the credit note has no Control
                // rows.
                strSQLComm = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQLComm += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQLComm += "Where TranType='Sales Credit Note' and TranID=@TranID and TranSubType='Control'";

                objSQLComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@TranID"].Value = intTranID;

                objSQLComm.CommandText = strSQLComm;
                SQLReader = objSQLComm.ExecuteReader();

                double dblTempTDebit = 0, dblTempTCredit = 0, dblTempTNet = 0, dblTempTVAT = 0;
                while (SQLReader.Read())
                {
                    if (SQLReader["TotalDebit"] != System.DBNull.Value)
                        dblTempTDebit = Convert.ToDouble(SQLReader["TotalDebit"].ToString());
                    if (SQLReader["TotalCredit"] != System.DBNull.Value)
                        dblTempTCredit = Convert.ToDouble(SQLReader["TotalCredit"].ToString());
                    if (SQLReader["TotalNet"] != System.DBNull.Value)
                        dblTempTNet = Convert.ToDouble(SQLReader["TotalNet"].ToString());
                    if (SQLReader["TotalVAT"] != System.DBNull.Value)
                        dblTempTVAT = Convert.ToDouble(SQLReader["TotalVAT"].ToString());
                }
                SQLReader.Close();

                // Both sets of totals are rounded to two places before the comparison, so only
                // differences at cent level or above count as variance.
                dblTempTDebit = Round(dblTempTDebit, 2);
                dblTempTCredit = Round(dblTempTCredit, 2);
                dblTempTNet = Round(dblTempTNet, 2);
                dblTempTVAT = Round(dblTempTVAT, 2);

                strSQLComm = "";
                objSQLComm.Parameters.Clear();
                strSQLComm = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQLComm += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQLComm += "Where TranType='Sales Credit Note' and TranID=@TranID and TranSubType='Master Control'";

                objSQLComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@TranID"].Value = intTranID;

                objSQLComm.CommandText = strSQLComm;
                SQLReader = objSQLComm.ExecuteReader();

                // These variables are reset to 0, so missing Master Control rows read as zero
                // totals instead of values left over from the conversion loop.
                dblDebit = 0; dblCredit = 0; dblNetAmount = 0; dblVATAmount = 0;
                while (SQLReader.Read())
                {
                    if (SQLReader["TotalDebit"] != System.DBNull.Value)
                        dblDebit = Convert.ToDouble(SQLReader["TotalDebit"].ToString());
                    if (SQLReader["TotalCredit"] != System.DBNull.Value)
                        dblCredit = Convert.ToDouble(SQLReader["TotalCredit"].ToString());
                    if (SQLReader["TotalNet"] != System.DBNull.Value)
                        dblNetAmount = Convert.ToDouble(SQLReader["TotalNet"].ToString());
                    if (SQLReader["TotalVAT"] != System.DBNull.Value)
                        dblVATAmount = Convert.ToDouble(SQLReader["TotalVAT"].ToString());
                }
                dblDebit = Round(dblDebit, 2);
                dblCredit = Round(dblCredit, 2);
                dblNetAmount = Round(dblNetAmount, 2);
                dblVATAmount = Round(dblVATAmount, 2);

                SQLReader.Close();

                // Each variance is the Master Control total minus the Control total for that
                // column. For example, a Master ConvCredit of 300.00 against a Control sum of
                // 299.98 gives 0.02. That amount is added to one Control row, so the Control sum
                // then equals the Master figure. The differences are not rounded again after the
                // subtraction.
                double dblVarTDebit = 0, dblVarTCredit = 0, dblVarTNet = 0, dblVarTVAT = 0;

                if (dblDebit != dblTempTDebit)
                    dblVarTDebit = dblDebit - dblTempTDebit;
                if (dblCredit != dblTempTCredit)
                    dblVarTCredit = dblCredit - dblTempTCredit;
                if (dblNetAmount != dblTempTNet)
                    dblVarTNet = dblNetAmount - dblTempTNet;
                if (dblVATAmount != dblTempTVAT)
                    dblVarTVAT = dblVATAmount - dblTempTVAT;

                if (dblVarTDebit != 0 || dblVarTCredit != 0 || dblVarTNet != 0 || dblVarTVAT != 0)
                {
                    strSQLComm = "";
                    objSQLComm.Parameters.Clear();

                    strSQLComm = "Select ID From Journal Where TranType='Sales Credit Note' and ";
                    strSQLComm += "TranID=@TranID and TranSubType='Control' Order By ID DESC";

                    objSQLComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters["@TranID"].Value = intTranID;

                    objSQLComm.CommandText = strSQLComm;
                    SQLReader = objSQLComm.ExecuteReader();

                    // Unlike the Analysis lookup, this loop reads every row without breaking. With
                    // descending order, intControlID ends on the lowest Control ID, and that row
                    // receives the variance.
                    int intControlID = 0;

                    while (SQLReader.Read())
                    {
                        intControlID = Convert.ToInt32(SQLReader["ID"].ToString());
                    }
                    SQLReader.Close();

                    strSQLComm = "";
                    objSQLComm.Parameters.Clear();
                    // Besides ID, the statement filters on TranType and TranID, so only a row
                    // belonging to this credit note can be changed.
                    strSQLComm = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    strSQLComm += "ConvCredit=ConvCredit+@ConvCredit,";
                    strSQLComm += "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQLComm += "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    strSQLComm += "Where TranType='Sales Credit Note' and ";
                    strSQLComm += "TranID=@TranID and ID=@ID";


                    objSQLComm.Parameters.Add(new SqlParameter("@TranID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvDebit", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvCredit", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvNetAmount", System.Data.SqlDbType.Decimal));
                    objSQLComm.Parameters.Add(new SqlParameter("@ConvVATAmount", System.Data.SqlDbType.Decimal));
                    
                    objSQLComm.Parameters["@TranID"].Value = intTranID;
                    objSQLComm.Parameters["@ID"].Value = intControlID;
                    objSQLComm.Parameters["@ConvDebit"].Value = dblVarTDebit;
                    objSQLComm.Parameters["@ConvCredit"].Value = dblVarTCredit;
                    objSQLComm.Parameters["@ConvNetAmount"].Value = dblVarTNet;
                    objSQLComm.Parameters["@ConvVATAmount"].Value = dblVarTVAT;

                    objSQLComm.CommandText = strSQLComm;
                    objSQLComm.ExecuteNonQuery();
                }


                // The WIP conversion is done in SQL from the raw NetAmount, GrossAmount and
                // VATAmount columns and is not passed through Round, unlike the Journal rows. It
                // applies to WIP rows whose JournalID equals ID.
                strSQLComm = "Update WIP Set ConvNetAmount=NetAmount*@Conv,";
                strSQLComm += "ConvGrossAmount=GrossAmount*@Conv,ConvGrossAmount1=GrossAmount*@Conv,";
                strSQLComm += "ConvVATAmount=VATAmount*@Conv ";
                strSQLComm += "Where TranType='Sales Credit Note' and ";
                strSQLComm += "JournalID=@ID";

                objSQLComm.Parameters.Clear();
                objSQLComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters.Add(new SqlParameter("@Conv", System.Data.SqlDbType.Decimal));

                objSQLComm.Parameters["@ID"].Value = ID;
                objSQLComm.Parameters["@Conv"].Value = dblCurrencyFactor;

                objSQLComm.CommandText = strSQLComm;
                objSQLComm.ExecuteNonQuery();

                Cursor.Current = Cursors.Default;

                objSQLComm.Dispose();
            }
            catch (SqlException ex)
            {
                // The exception text is stored and the reader is closed, but the transaction stays
                // open. Earlier updates inside SQLTran remain pending until whoever holds SQLTran
                // ends it.
                ErrorMsg = ex.ToString();

                if (SQLReader != null)
                    SQLReader.Close();
                Cursor.Current = Cursors.Default;
            }

        }
        /// <summary>
        /// Rebuilds allocated and discount totals for one parent client, client and job from the
        /// Allocation table. It clears the WIP figures, rolls them up into Journal, recomputes WIP
        /// from Allocation, and then rolls them into Journal again. Any exception is stored in
        /// ErrorMsg, and a failure part-way can leave the figures zeroed.
        /// </summary>
        private void RecalculateJournalAllocAmount(SqlCommand objSQlComm, int intPCID, int intCID, int intJID)
        {
            // Recalculate alloc amount
            try
            {
                // The three parameters are bound once and reused by every statement below.
                // Statements that do not mention @JID simply leave it unused.
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@PCID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JID", System.Data.SqlDbType.Int));
                objSQlComm.Parameters["@PCID"].Value = intPCID;
                objSQlComm.Parameters["@CID"].Value = intCID;
                objSQlComm.Parameters["@JID"].Value = intJID;
                // DoEvents lets the window process messages between the long-running statements.
                Application.DoEvents();
                // Zeroing first means WIP rows of this job with no matching Allocation entry end
                // at 0 instead of keeping old figures. Balance and DiscAmount are cleared here and
                // are not recomputed by this method.
                string strSQLComm = "UPDATE WIP Set AllocAmount = 0, AllocDisc = 0, Balance = 0, DiscAmount = 0 ";
                strSQLComm += "WHERE TranType NOT IN ('Time','Expense','Journal') ";
                strSQLComm = strSQLComm + "and ParentClientID=@PCID and ClientID=@CID and JobID=@JID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                Application.DoEvents();

                try
                {
                    // Temp_JRNAlloc is an ordinary named table, not a session temp table, so a
                    // copy left by an interrupted run is dropped first. The empty catch covers the
                    // case where the table does not exist.
                    strSQLComm = "DROP TABLE Temp_JRNAlloc ";
                    objSQlComm.CommandText = strSQLComm;
                    objSQlComm.ExecuteNonQuery();
                }
                catch { }


                Application.DoEvents();

                strSQLComm = "CREATE TABLE Temp_JRNAlloc (JournalID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                // This first rollup filters by parent client and client but not by job, so each
                // Journal total covers every job. The rows of this job, just zeroed, add 0.
                // Bill-type rows count only with subtype 'Bills Raised', while the Receipt pass
                // below takes any subtype.
                strSQLComm = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal') ";
                strSQLComm = strSQLComm + "AND ParentClientID=@PCID AND ClientID=@CID ";
                strSQLComm += "AND TranSubtype='Bills Raised' GROUP BY JournalID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();
            
                Application.DoEvents();

                strSQLComm = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Receipt') ";
                strSQLComm = strSQLComm + "AND ParentClientID=@PCID AND ClientID=@CID ";
                strSQLComm += "GROUP BY JournalID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                Application.DoEvents();

                // Journal rows that have no group in Temp_JRNAlloc keep their current AllocAmount
                // and DiscAmount.
                strSQLComm = "UPDATE Journal SET Journal.AllocAmount = Temp_JRNAlloc.Amount,Journal.DiscAmount = Temp_JRNAlloc.Discount FROM Journal, Temp_JRNAlloc ";
                strSQLComm += "WHERE Journal.ID = Temp_JRNAlloc.JournalID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                strSQLComm = "DROP TABLE Temp_JRNAlloc ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();


                try
                {
                    // Same guarded drop as for Temp_JRNAlloc, for the per-document allocation
                    // scratch table.
                    strSQLComm = "DROP TABLE Temp_CAlloc ";
                    objSQlComm.CommandText = strSQLComm;
                    objSQlComm.ExecuteNonQuery();
                }
                catch { }

                strSQLComm = "CREATE TABLE Temp_CAlloc (ID int, ClientID int, JobID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                // Get Bill Journal IDs allocated
                strSQLComm = "INSERT INTO Temp_CAlloc SELECT DocID, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)) FROM Allocation ";
                // HAVING filters after grouping, with no job or parent-client filter, so the table
                // holds totals for every job of the client. ABS stores magnitudes only. For
                // example, Allocation amounts of -40 and 60 for one DocID give 100, and the sign
                // is restored below from WIP.GrossAmount.
                strSQLComm = strSQLComm + "GROUP BY DocID, ClientID, JobID Having ClientID = @CID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                // Get Payment Journal IDs allocated
                strSQLComm = "INSERT INTO Temp_CAlloc SELECT AdjID, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)) FROM Allocation ";
                // The same totals are keyed by AdjID, so journals on the paying side of an
                // allocation also get a row.
                strSQLComm = strSQLComm + "GROUP BY AdjID, ClientID, JobID Having ClientID = @CID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();


                Application.DoEvents();

                // Update AllocAmount for Bill
                strSQLComm = "UPDATE WIP SET WIP.AllocAmount = (Temp_CAlloc.Amount + Temp_CAlloc.Discount), WIP.AllocDisc = Temp_CAlloc.Discount ";
                // Non-negative Bill and Fees Journal rows get Amount plus Discount. For example,
                // Amount 100 and Discount 5 on a bill with GrossAmount 200 give AllocAmount 105
                // and AllocDisc 5.
                strSQLComm += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLComm += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLComm += "AND (WIP.TranType IN ('Bill','Fees Journal') AND WIP.GrossAmount >= 0) AND WIP.TranSubType = 'Bills Raised' ";
                strSQLComm = strSQLComm + "AND WIP.ParentClientID=@PCID AND WIP.ClientID=@CID AND WIP.JobID=@JID ";
                objSQlComm.CommandText = strSQLComm;            
                objSQlComm.ExecuteNonQuery();

                // Negative Bill and Sales Credit Note rows get the same totals negated. For
                // example, Amount 100 with Discount 0 on a credit note with GrossAmount -120 gives
                // AllocAmount -100.
                strSQLComm = "UPDATE WIP SET WIP.AllocAmount = -(Temp_CAlloc.Amount + Temp_CAlloc.Discount), WIP.AllocDisc = -Temp_CAlloc.Discount ";
                strSQLComm += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLComm += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLComm += "AND (WIP.TranType IN ('Bill','Sales Credit Note') AND WIP.GrossAmount < 0) ";
                strSQLComm += "AND WIP.TranSubType = 'Bills Raised' ";
                strSQLComm = strSQLComm + "AND WIP.ParentClientID=@PCID AND WIP.ClientID=@CID AND WIP.JobID=@JID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();


                // Update AllocAmount for Payment
                strSQLComm = "UPDATE WIP SET WIP.AllocAmount = Temp_CAlloc.Amount, WIP.AllocDisc = Temp_CAlloc.Discount ";
                // Receipts take Amount alone, without the discount added, and the discount is held
                // separately in AllocDisc. The sign follows GrossAmount, as for bills.
                strSQLComm += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLComm += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLComm += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount >= 0 ";
                strSQLComm = strSQLComm + "AND WIP.ParentClientID=@PCID AND WIP.ClientID=@CID AND WIP.JobID=@JID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                strSQLComm = "UPDATE WIP SET WIP.AllocAmount = -Temp_CAlloc.Amount, WIP.AllocDisc = -Temp_CAlloc.Discount ";
                strSQLComm += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLComm += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLComm += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount < 0 ";
                strSQLComm = strSQLComm + "AND WIP.ParentClientID=@PCID AND WIP.ClientID=@CID AND WIP.JobID=@JID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                strSQLComm = "DROP TABLE Temp_CAlloc ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                Application.DoEvents();

                // This repeats the first rollup so that Journal picks up the WIP figures just
                // rebuilt from Allocation. The earlier pass left this job's share at zero.
                strSQLComm = "CREATE TABLE Temp_JRNAlloc (JournalID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();
                
                strSQLComm = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal') ";
                strSQLComm = strSQLComm + "AND ParentClientID=@PCID AND ClientID=@CID ";
                strSQLComm += "AND TranSubtype='Bills Raised' GROUP BY JournalID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                Application.DoEvents();

                strSQLComm = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Receipt') ";
                strSQLComm = strSQLComm + "AND ParentClientID=@PCID AND ClientID=@CID  ";
                strSQLComm += "GROUP BY JournalID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                Application.DoEvents();

                strSQLComm = "UPDATE Journal SET Journal.AllocAmount = Temp_JRNAlloc.Amount,Journal.DiscAmount = Temp_JRNAlloc.Discount FROM Journal, Temp_JRNAlloc ";
                strSQLComm += "WHERE Journal.ID = Temp_JRNAlloc.JournalID ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

                strSQLComm = "DROP TABLE Temp_JRNAlloc ";
                objSQlComm.CommandText = strSQLComm;
                objSQlComm.ExecuteNonQuery();

            }
            catch (Exception ex)
            {
                // Any exception is caught and not rethrown. Scratch tables left behind by a
                // failure are removed by the guarded drops on the next run.
                ErrorMsg = ex.ToString();
            }
        }

        /// <summary>
        /// Returns the distinct ClientID values of the WIP rows posted under intJournalID, or an
        /// empty table if there are none. On a SqlException it returns null and stores the message
        /// in strErrMsg, not ErrorMsg.
        /// </summary>
        public DataTable GetCRNClient(int intJournalID)
        {
            DataTable objDT = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQLComm = "";

                strSQLComm = "Select Distinct ClientID from WIP where JournalID=@JournalID ";

                SqlCommand objSQLComm = new SqlCommand(strSQLComm, this.Connection);

                objSQLComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@JournalID"].Value = intJournalID;

                // Fill opens a closed connection and closes it again afterwards, and leaves an
                // already open connection open. This command is not bound to SQLTran.
                SqlDataAdapter objSQLDA = new SqlDataAdapter(objSQLComm);
                objSQLDA.Fill(objDT);

                Cursor.Current = Cursors.Default;

                return objDT;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return null;
            }
        }
        /// <summary>
        /// The argument is matched against Allocation.AdjID. The result is the distinct DocID and
        /// ClientID pairs of documents that the given journal was allocated against.
        /// </summary>
        public DataTable GetCRNJournalID(int intJournalID)
        {
            DataTable objDT = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQLComm = "";

                strSQLComm = "Select Distinct DocID,ClientID from Allocation where ADJID=@ADJID ";

                SqlCommand objSQLComm = new SqlCommand(strSQLComm, this.Connection);

                objSQLComm.Parameters.Add(new SqlParameter("@ADJID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@ADJID"].Value = intJournalID;

                SqlDataAdapter objSQLDA = new SqlDataAdapter(objSQLComm);
                objSQLDA.Fill(objDT);
               
                Cursor.Current = Cursors.Default;

                return objDT;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns the distinct ParentClientID values of the WIP rows for intJournalID. On a
        /// SqlException it returns null and stores the message in strErrMsg.
        /// </summary>
        public DataTable GetCRNParentClient(int intJournalID)
        {
            DataTable objDT = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQLComm = "";

                strSQLComm = "Select Distinct ParentClientID from WIP where JournalID=@JournalID ";

                SqlCommand objSQLComm = new SqlCommand(strSQLComm, this.Connection);

                objSQLComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@JournalID"].Value = intJournalID;

                SqlDataAdapter objSQLDA = new SqlDataAdapter(objSQLComm);
                objSQLDA.Fill(objDT);

                Cursor.Current = Cursors.Default;

                return objDT;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Returns the distinct ParentClientID values found in WIP for intJournalID. On a
        /// SqlException it returns null and stores the message in strErrMsg.
        /// </summary>
        public DataTable GetCRNParentClient(int intJournalID, int intClientID)
        {
            DataTable objDT = new DataTable();
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                string strSQLComm = "";

                strSQLComm = "Select Distinct ParentClientID from WIP where JournalID=@JournalID ";

                SqlCommand objSQLComm = new SqlCommand(strSQLComm, this.Connection);

                objSQLComm.Parameters.Add(new SqlParameter("@JournalID", System.Data.SqlDbType.Int));
                objSQLComm.Parameters["@JournalID"].Value = intJournalID;

                SqlDataAdapter objSQLDA = new SqlDataAdapter(objSQLComm);
                objSQLDA.Fill(objDT);

                Cursor.Current = Cursors.Default;

                return objDT;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Zeroes WIP allocation and balance figures for every job and parent client of the client.
        /// Time, Expense and Journal rows and 'Accrued WIP' rows are left alone. Under SQL
        /// semantics, rows whose TranSubType is NULL fail the NOT IN test and are also left alone.
        /// There is no catch block, so failures reach the caller.
        /// </summary>
        public void IntialWIPAllocAmount(int intClientID)
        {
            // A new connection built from the same connection string is not enlisted in SQLTran,
            // so this update does not wait for that transaction to commit or roll back.
            SqlConnection objSQLConn = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand objSQlComm = new SqlCommand("", objSQLConn);
            objSQlComm.Parameters.Clear();

            if (objSQLConn.State == ConnectionState.Closed)
                objSQLConn.Open();

            // Reset alloc amount
            string strSQLComm = "UPDATE WIP Set AllocAmount = 0, AllocDisc = 0, Balance = 0, DiscAmount = 0 ";
            strSQLComm += "WHERE TranType NOT IN ('Time','Expense','Journal') And TranSubType NOT IN('Accrued WIP')";
            strSQLComm = strSQLComm + "and ClientID=@ClientID ";
            objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ClientID"].Value = intClientID;
            objSQlComm.CommandText = strSQLComm;
            objSQlComm.ExecuteNonQuery();

            objSQLConn.Close();
            objSQLConn.Dispose();
            objSQlComm.Dispose();
        }

        /// <summary>
        /// Resets the allocation, discount and balance figures on every Journal row of the client,
        /// with no filter on transaction type. It uses a separate connection like the WIP reset and
        /// has no error handling.
        /// </summary>
        public void IntialJournalAllocAmount(int intClientID)
        {
            SqlConnection objSQLConn = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand objSQlComm = new SqlCommand("", objSQLConn);
            objSQlComm.Parameters.Clear();

            if (objSQLConn.State == ConnectionState.Closed)
                objSQLConn.Open();


            // Reset alloc amount
            string strSQLComm = "UPDATE Journal SET AllocAmount = 0, DiscAmount = 0, Balance = 0 Where ClientID=@ClientID ";
            objSQlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ClientID"].Value = intClientID;

            objSQlComm.CommandText = strSQLComm;
            objSQlComm.ExecuteNonQuery();

            objSQLConn.Close();
            objSQLConn.Dispose();
            objSQlComm.Dispose();
        }

        /// <summary>
        /// Resets a single Journal row, chosen by its ID, on its own connection and outside
        /// SQLTran. Any failure propagates to the caller.
        /// </summary>
        public void IntialLinkedJournalAllocAmount(int intJournalID)
        {
            SqlConnection objSQLConn = new SqlConnection(this.Connection.ConnectionString);
            SqlCommand objSQlComm = new SqlCommand("", objSQLConn);
            objSQlComm.Parameters.Clear();

            if (objSQLConn.State == ConnectionState.Closed)
                objSQLConn.Open();

            
            // Reset alloc amount
            string strSQLComm = "UPDATE Journal SET AllocAmount = 0, DiscAmount = 0, Balance = 0 Where ID=@ID ";
            objSQlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intJournalID;

            objSQlComm.CommandText = strSQLComm;
            objSQlComm.ExecuteNonQuery();

            objSQLConn.Close();
            objSQLConn.Dispose();
            objSQlComm.Dispose();
        }
    }
}
