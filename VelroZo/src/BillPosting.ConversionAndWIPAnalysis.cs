/*
 * Recomputes a sales invoice's currency-converted amounts in the Journal and WIP tables from
 * dblCurrencyFactor, then pushes any rounding gap onto a single row so that Control rows add up to
 * Master Control, converted debits match converted credits, and Bills Raised WIP rows add up to
 * their journal row. RecalculateConvertedAmount runs all its statements on one command inside the
 * shared Connection and SQLTran, keyed by the fields intTranID and ID, and reports SQL errors
 * through ErrorMsg rather than throwing. InitializeWIPAnalysisBalance zeroes WIPANALYSIS Debit and
 * Credit, and UpdateWIPAnalysisBalance then refills them from WIP NetAmount sums; both read on
 * Connection while writing on a second connection. The other methods do single lookups (WIP
 * allocations against a bill, a journal VAT date) or convert and round values without throwing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;
namespace VelroZo
{

    /// <summary>
    /// This class is used in Billing's Bill Posting module
    /// </summary>
    public partial class BillPosting
    {

        #region Methods

        /// <summary>
        /// Method to Update WIP and Journal Table's converted amounts when Conversion Factor Changes
        /// </summary> 
        public void RecalculateConvertedAmount()
        {
            // dblJDebitTotal and dblJCreditTotal receive the converted totals of the non-Control
            // recheck near the end. intJDebitIDForAnalysis stays 0 unless an Analysis row is
            // found. One SqlCommand serves every statement, which is why its Parameters collection
            // is cleared before most queries.
            string strSQL = "";
            double dblJDebitTotal = 0, dblJCreditTotal = 0, dblDiffTotalForAnalysis = 0;
            int intJDebitIDForAnalysis = 0;
            SqlDataReader dtrTemp = null;
            SqlCommand cmd = null;
            try
            {
                // The command is bound to SQLTran, so every statement below runs in the caller's
                // transaction and sees its uncommitted rows. This method neither commits nor rolls
                // back.
                cmd = new SqlCommand
                {
                    Connection = Connection,
                    Transaction = SQLTran
                };
                // Get all Journal Entries of the Sales Invoice

                var dtJournal = new DataTable();
                // Journal rows are copied into this table first because the reader must be closed
                // before the same connection can run the per-row UPDATEs. A connection serves one
                // open reader at a time unless multiple active result sets are enabled.
                dtJournal.Columns.Add("ID", Type.GetType("System.Int32"));
                dtJournal.Columns.Add("Debit", Type.GetType("System.Double"));
                dtJournal.Columns.Add("Credit", Type.GetType("System.Double"));
                dtJournal.Columns.Add("NetAmount", Type.GetType("System.Double"));
                dtJournal.Columns.Add("VATAmount", Type.GetType("System.Double"));

                cmd.Parameters.Clear();
                strSQL = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Sales Invoice' and TranID=@TranID";
                cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                cmd.Parameters["@TranID"].Value = intTranID;
                cmd.CommandText = strSQL;

                dtrTemp = cmd.ExecuteReader();
                while (dtrTemp.Read())
                {
                    var row = dtJournal.NewRow();
                    row["ID"] = Convert.ToInt32(dtrTemp["ID"].ToString());
                    row["Debit"] = Convert.ToDouble(dtrTemp["Debit"].ToString());
                    row["Credit"] = Convert.ToDouble(dtrTemp["Credit"].ToString());
                    row["NetAmount"] = Convert.ToDouble(dtrTemp["NetAmount"].ToString());
                    row["VATAmount"] = Convert.ToDouble(dtrTemp["VATAmount"].ToString());
                    dtJournal.Rows.Add(row);
                }

                dtrTemp.Close();

                var intID = 0;
                double dblDebit = 0, dblCredit = 0, dblNet = 0, dblVAT = 0;
                double dblSumDebit, dblSumCredit, dblSumNet, dblSumVAT;
                double dblDifDebit = 0, dblDifCredit = 0, dblDifNet = 0, dblDifVAT = 0;
                int intBillID;


                // Calculate all Journal Entry converted values(Debit, Credit, Net, VAT)
                foreach (DataRow row in dtJournal.Rows)
                {
                    intID = 0;
                    dblDebit = 0;
                    dblCredit = 0;
                    dblNet = 0;
                    dblVAT = 0;
                    intID = Convert.ToInt32(row["ID"].ToString());
                    dblDebit = Convert.ToDouble(row["Debit"].ToString());
                    dblCredit = Convert.ToDouble(row["Credit"].ToString());
                    dblNet = Convert.ToDouble(row["NetAmount"].ToString());
                    dblVAT = Convert.ToDouble(row["VATAmount"].ToString());

                    strSQL = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    strSQL = strSQL + "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    strSQL = strSQL + "ConvGrossAmount=@ConvGrossAmount,ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";

                    cmd.Parameters.Clear();
                    cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
                    cmd.Parameters["@ID"].Value = intID;
                    // Each converted amount is rounded to 2 places by the class's Round, so the
                    // stored values are whole cents.
                    cmd.Parameters["@ConvDebit"].Value = Round(dblDebit * dblCurrencyFactor, 2);
                    cmd.Parameters["@ConvCredit"].Value = Round(dblCredit * dblCurrencyFactor, 2);
                    cmd.Parameters["@ConvNetAmount"].Value = Round(dblNet * dblCurrencyFactor, 2);
                    cmd.Parameters["@ConvVATAmount"].Value = Round(dblVAT * dblCurrencyFactor, 2);
                    // Both gross columns get the same value, rounded from the unrounded gross
                    // rather than added from the rounded parts. Example with factor 0.375, Net 3
                    // and VAT 1: ConvNet 1.125 gives 1.13 and ConvVAT 0.375 gives 0.38, but gross
                    // 1.5 gives 1.50, one cent below 1.13 + 0.38.
                    cmd.Parameters["@ConvGrossAmount"].Value = Round((dblNet + dblVAT) * dblCurrencyFactor, 2);
                    cmd.Parameters["@ConvGrossAmount1"].Value = Round((dblNet + dblVAT) * dblCurrencyFactor, 2);

                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                }
                dtJournal.Dispose();
                dtJournal = null;

                // Sum Values of all Control records of Journal Table
                strSQL = "";
                cmd.Parameters.Clear();
                // Sums the converted columns over the 'Control' rows only. A SUM over no rows
                // returns NULL, which the DBNull checks below leave as the 0 set before the loop.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQL = strSQL + "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL = strSQL + "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Control'";
                cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                cmd.Parameters["@TranID"].Value = intTranID;
                cmd.CommandText = strSQL;

                dtrTemp = cmd.ExecuteReader();
                dblSumDebit = 0;
                dblSumCredit = 0;
                dblSumNet = 0;
                dblSumVAT = 0;
                while (dtrTemp.Read())
                {
                    if (dtrTemp["TotalDebit"] != DBNull.Value)
                        dblSumDebit = Convert.ToDouble(dtrTemp["TotalDebit"].ToString());

                    if (dtrTemp["TotalCredit"] != DBNull.Value)
                        dblSumCredit = Convert.ToDouble(dtrTemp["TotalCredit"].ToString());

                    if (dtrTemp["TotalNet"] != DBNull.Value)
                        dblSumNet = Convert.ToDouble(dtrTemp["TotalNet"].ToString());

                    if (dtrTemp["TotalVAT"] != DBNull.Value)
                        dblSumVAT = Convert.ToDouble(dtrTemp["TotalVAT"].ToString());
                }
                dtrTemp.Close();

                // The sums are rounded to 2 places so that the equality tests below compare cents
                // rather than floating-point residue.
                dblSumDebit = Round(dblSumDebit, 2);
                dblSumCredit = Round(dblSumCredit, 2);
                dblSumNet = Round(dblSumNet, 2);
                dblSumVAT = Round(dblSumVAT, 2);

                // Sum Values of all records of Journal Table(Master Control)
                strSQL = "";
                cmd.Parameters.Clear();
                // These are the same four sums taken over the 'Master Control' rows. The gap
                // between them and the Control sums is what gets added to one Control row further
                // down.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQL = strSQL + "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL = strSQL + "Where TranType='Sales Invoice' and TranID=@TranID and TranSubType='Master Control'";
                cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                cmd.Parameters["@TranID"].Value = intTranID;
                cmd.CommandText = strSQL;

                dtrTemp = cmd.ExecuteReader();

                while (dtrTemp.Read())
                {
                    if (dtrTemp["TotalDebit"] != DBNull.Value)
                        dblDebit = Convert.ToDouble(dtrTemp["TotalDebit"].ToString());

                    if (dtrTemp["TotalCredit"] != DBNull.Value)
                        dblCredit = Convert.ToDouble(dtrTemp["TotalCredit"].ToString());

                    if (dtrTemp["TotalNet"] != DBNull.Value)
                        dblNet = Convert.ToDouble(dtrTemp["TotalNet"].ToString());

                    if (dtrTemp["TotalVAT"] != DBNull.Value)
                        dblVAT = Convert.ToDouble(dtrTemp["TotalVAT"].ToString());
                }

                dblDebit = Round(dblDebit, 2);
                dblCredit = Round(dblCredit, 2);
                dblNet = Round(dblNet, 2);
                dblVAT = Round(dblVAT, 2);
                dtrTemp.Close();

                dblDifDebit = 0;
                dblDifCredit = 0;
                dblDifNet = 0;
                dblDifVAT = 0;

                // Each difference is Master Control minus the Control sum, so adding it to a
                // Control row makes the two totals equal. Example: Master Control ConvDebit 100.00
                // against Control rows summing to 99.99 gives +0.01.
                if (dblDebit != dblSumDebit)
                    dblDifDebit = dblDebit - dblSumDebit;

                if (dblCredit != dblSumCredit)
                    dblDifCredit = dblCredit - dblSumCredit;

                if (dblNet != dblSumNet)
                    dblDifNet = dblNet - dblSumNet;

                if (dblVAT != dblSumVAT)
                    dblDifVAT = dblVAT - dblSumVAT;

                // The difference is rounded again because a double subtraction such as 100.00 -
                // 99.99 comes out slightly off 0.01. Round brings it back to 0.01.
                dblDifDebit = Round(dblDifDebit, 2);
                dblDifCredit = Round(dblDifCredit, 2);
                dblDifNet = Round(dblDifNet, 2);
                dblDifVAT = Round(dblDifVAT, 2);

                // Update last Control Entry with the difference to Master Control
                if (dblDifDebit != 0 || dblDifCredit != 0 || dblDifNet != 0 || dblDifVAT != 0)
                {
                    strSQL = "";
                    cmd.Parameters.Clear();
                    // The loop overwrites intID on each row, so it ends with the ID of the row
                    // read last. If there are no Control rows, intID stays 0 and the UPDATE below
                    // matches no row.
                    strSQL = "Select ID From Journal Where TranType='Sales Invoice' and ";
                    strSQL = strSQL + "TranID=@TranID and TranSubType='Control' Order By ID DESC";
                    cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    cmd.Parameters["@TranID"].Value = intTranID;
                    cmd.CommandText = strSQL;

                    dtrTemp = cmd.ExecuteReader();
                    intID = 0;
                    while (dtrTemp.Read())
                    {
                        intID = Convert.ToInt32(dtrTemp["ID"].ToString());
                    }

                    dtrTemp.Close();

                    strSQL = "";
                    cmd.Parameters.Clear();
                    // Only the debit, credit, net and VAT converted columns are adjusted. The
                    // row's ConvGrossAmount and ConvGrossAmount1 keep the values written in the
                    // per-row loop.
                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    strSQL = strSQL + "ConvCredit=ConvCredit+@ConvCredit,";
                    strSQL = strSQL + "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQL = strSQL + "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    strSQL = strSQL + "Where TranType='Sales Invoice' and ";
                    strSQL = strSQL + "TranID=@TranID and ID=@ID";

                    cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    cmd.Parameters["@TranID"].Value = intTranID;
                    cmd.Parameters["@ID"].Value = intID;
                    cmd.Parameters["@ConvDebit"].Value = dblDifDebit;
                    cmd.Parameters["@ConvCredit"].Value = dblDifCredit;
                    cmd.Parameters["@ConvNetAmount"].Value = dblDifNet;
                    cmd.Parameters["@ConvVATAmount"].Value = dblDifVAT;
                    cmd.CommandText = strSQL;

                    cmd.ExecuteNonQuery();
                }

                // Recheck Total Debit and Total Credit of all entries of Journal Table
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                // Every row whose TranSubType is not 'Control' takes part, including Master
                // Control and Analysis rows. SQL's <> leaves out rows whose TranSubType is NULL.
                // SetDoubleValue turns a NULL sum, read as an empty string, into 0.
                strSQL = strSQL + "From Journal Where TranType='Sales Invoice' and TranID=@TranID ";
                strSQL = strSQL + "and TranSubType<>'Control'";
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                cmd.Parameters["@TranID"].Value = intTranID;
                cmd.CommandText = strSQL;

                dtrTemp = cmd.ExecuteReader();
                while (dtrTemp.Read())
                {
                    dblJDebitTotal = SetDoubleValue(dtrTemp["TotalDebit"].ToString());
                    dblJCreditTotal = SetDoubleValue(dtrTemp["TotalCredit"].ToString());
                }
                dtrTemp.Close();
                // Update Journal Entry Having TranSubType='Analysis' Having Max ID if Debit and Credit are not equal
                if (dblJDebitTotal != dblJCreditTotal)
                {
                    // Credit minus debit, added to one Analysis row's ConvDebit, brings total
                    // debit level with total credit. Example: credits 250.00 and debits 249.98
                    // give +0.02. When debits exceed credits the difference is negative and that
                    // debit drops.
                    dblDiffTotalForAnalysis = dblJCreditTotal - dblJDebitTotal;
                    dblDiffTotalForAnalysis = Round(dblDiffTotalForAnalysis, 2);
                    strSQL = "";
                    // Parameters is not cleared here, so @TranID from the recheck query is still
                    // bound and serves this query. The loop stops after the first row, so with
                    // ORDER BY ID DESC it takes the Analysis row with the highest ID.
                    strSQL = "Select ID from Journal Where TranType='Sales Invoice' ";
                    strSQL = strSQL + "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";

                    cmd.CommandText = strSQL;
                    dtrTemp = cmd.ExecuteReader();
                    while (dtrTemp.Read())
                    {
                        intJDebitIDForAnalysis = Convert.ToInt32(dtrTemp["ID"].ToString());
                        break;
                    }
                    dtrTemp.Close();

                    strSQL = "";
                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";
                    // @ID and @ConvDebit are added beside the still-bound @TranID, which this
                    // UPDATE does not reference.
                    cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    cmd.Parameters["@ID"].Value = intJDebitIDForAnalysis;
                    cmd.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    cmd.Parameters["@ConvDebit"].Value = dblDiffTotalForAnalysis;

                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                }

                // Update Bill Entry of WIP Table
                strSQL = "Update WIP Set ConvNetAmount=NetAmount*@Conv,";
                // The multiplication happens in SQL and does not pass through Round. The UPDATE
                // touches only TranType 'Bill' rows whose JournalID equals the field ID.
                strSQL = strSQL + "ConvGrossAmount=GrossAmount*@Conv,ConvGrossAmount1=GrossAmount*@Conv,";
                strSQL = strSQL + "ConvVATAmount=VATAmount*@Conv ";
                strSQL = strSQL + "Where TranType='Bill' and ";
                strSQL = strSQL + "JournalID=@ID";
                cmd.Parameters.Clear();
                cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                cmd.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                cmd.Parameters["@ID"].Value = ID;
                cmd.Parameters["@Conv"].Value = dblCurrencyFactor;
                cmd.CommandText = strSQL;
                cmd.ExecuteNonQuery();


                // Recheck Bill Raised Entry of WIP Table
                strSQL = "select w.Journalid,(j.ConvNetAmount) JNet,sum((w.convNetamount)) WNet,";
                strSQL = strSQL + "(j.ConvVATAmount) JVAT,sum((w.convVATamount)) as WVAT, ";
                strSQL = strSQL + "(j.ConvGrossAmount) JGross,sum((w.convgrossamount)) WGross, ";
                strSQL = strSQL + "(j.ConvGrossAmount1) JGross1,sum((w.convgrossamount1)) WGross1 ";
                strSQL = strSQL + "from journal j,wip w ";
                strSQL = strSQL + "where j.id = w.journalid ";
                strSQL = strSQL + "and JournalID=@JournalID and W.TranSubType='Bills Raised' ";
                strSQL = strSQL + "group by w.Journalid,j.ConvNetAmount,j.ConvVATAmount,j.ConvGrossAmount,j.ConvGrossAmount1 ";
                strSQL = strSQL + "having (j.ConvGrossAmount)<>sum((w.convgrossamount)) ";
                cmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                cmd.Parameters["@JournalID"].Value = ID;
                cmd.CommandText = strSQL;

                dtrTemp = cmd.ExecuteReader();
                dblSumNet = 0;
                dblSumVAT = 0;
                dblSumDebit = 0;
                dblSumCredit = 0;
                while (dtrTemp.Read())
                {
                    // Each value is the journal amount minus the WIP sum, so adding it to one WIP
                    // row closes the gap. dblSumDebit and dblSumCredit are reused here for the two
                    // gross columns. When no row comes back, all four stay 0.
                    dblSumNet = SetDoubleValue(dtrTemp["JNet"].ToString()) - SetDoubleValue(dtrTemp["WNet"].ToString());
                    dblSumVAT = SetDoubleValue(dtrTemp["JVAT"].ToString()) - SetDoubleValue(dtrTemp["WVAT"].ToString());
                    dblSumDebit = SetDoubleValue(dtrTemp["JGross"].ToString()) - SetDoubleValue(dtrTemp["WGross"].ToString());
                    dblSumCredit = SetDoubleValue(dtrTemp["JGross1"].ToString()) - SetDoubleValue(dtrTemp["WGross1"].ToString());
                }
                // The gaps are rounded to 4 places, so a gap below 0.00005 rounds to 0 and starts
                // no correction. For example, 0.00004 scales to 0.4 and Floor(0.9) gives 0.
                dblSumNet = Round(dblSumNet, 4);
                dblSumVAT = Round(dblSumVAT, 4);
                dblSumDebit = Round(dblSumDebit, 4);
                dblSumCredit = Round(dblSumCredit, 4);
                dtrTemp.Close();

                // Update Bill Raised Entry of WIP Table if problem exists
                if (dblSumDebit != 0 || dblSumCredit != 0)
                {
                    strSQL = "";
                    cmd.Parameters.Clear();
                    // intBillID ends as the ID of the row read last. If no Bills Raised row exists
                    // it stays 0, and the UPDATE below changes nothing.
                    strSQL = "Select ID From WIP Where TranType='Bill' and TranSubType='Bills Raised' ";
                    strSQL = strSQL + "and JournalID=@JournalID Order By ID DESC";
                    cmd.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                    cmd.Parameters["@JournalID"].Value = ID;
                    cmd.CommandText = strSQL;

                    dtrTemp = cmd.ExecuteReader();
                    intBillID = 0;
                    while (dtrTemp.Read())
                    {
                        intBillID = Convert.ToInt32(dtrTemp["ID"].ToString());
                    }
                    dtrTemp.Close();

                    strSQL = "";
                    cmd.Parameters.Clear();
                    strSQL = "Update WIP Set ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQL = strSQL + "ConvVATAmount=ConvVATAmount+@ConvVATAmount, ";
                    strSQL = strSQL + "ConvGrossAmount=ConvGrossAmount+@ConvGrossAmount, ";
                    strSQL = strSQL + "ConvGrossAmount1=ConvGrossAmount1+@ConvGrossAmount1 ";
                    strSQL = strSQL + "Where TranType='Bill' and TranSubType='Bills Raised' and ";
                    strSQL = strSQL + "ID=@ID";
                    cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    cmd.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    cmd.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
                    cmd.Parameters["@ID"].Value = intBillID;
                    cmd.Parameters["@ConvNetAmount"].Value = dblSumNet;
                    cmd.Parameters["@ConvVATAmount"].Value = dblSumVAT;
                    cmd.Parameters["@ConvGrossAmount"].Value = dblSumDebit;
                    cmd.Parameters["@ConvGrossAmount1"].Value = dblSumCredit;
                    cmd.CommandText = strSQL;
                    cmd.ExecuteNonQuery();
                }
                // On success the command is disposed, while the shared Connection and SQLTran stay
                // open for the caller.
                cmd.Dispose();
                cmd = null;

            }
            catch (SqlException ex)
            {
                // Only SqlException is caught. Its text goes to ErrorMsg and the method returns
                // normally, without touching the transaction. Other exceptions, such as a
                // FormatException from a NULL journal column, leave the method.
                ErrorMsg = ex.ToString();
                if (dtrTemp != null)
                    dtrTemp.Close();
                cmd.Dispose();
                cmd = null;
            }
        }

        /// <summary>
        /// Converts any value to double and returns 0 instead of throwing. Callers pass ToString
        /// results, so a DBNull column arrives as an empty string, fails to parse and gives 0.
        /// String parsing uses the current culture.
        /// </summary>
        private double SetDoubleValue(object Val)
        {
            double returnValue = 0;
            try
            {
                returnValue = Convert.ToDouble(Val);
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// Returns DateTime(1,1,1), the same value as DateTime.MinValue, when Val cannot be
        /// converted. A null Val gives that value too, because Convert.ToDateTime returns MinValue
        /// for null.
        /// </summary>
        private DateTime SetDateTimeValue(object Val)
        {
            var returnValue = new DateTime(1, 1, 1);
            try
            {
                returnValue = Convert.ToDateTime(Val);
            }
            catch { }
            return returnValue;
        }

        /// <summary>
        /// Returns 0 when Val cannot be converted. A string such as "3.7" fails and gives 0, while
        /// a boxed double 3.7 is rounded by Convert to 4.
        /// </summary>
        private int SetIntegerValue(object Val)
        {
            int returnValue = 0;
            try
            {
                returnValue = Convert.ToInt32(Val);
            }
            catch { }
            return returnValue;
        }

        // Round function : Preferred Accounting Round - To round up to the nearest whole number when rounded number ends 
        // in 5 to 9 and to round down when number ends in 4 and lower than 4
        //
        // Example:  1.4 will round down to 1, 1.5 will round up to 2 
        //
        // This is the correct function to use USE THIS CODE DO NOT USE .NET ROUND FUNCTION WHICH IS INCORRECT
        private double Round(double dblVal, int intDigit)
        {
            // Scaling puts the last kept digit in the units place: 1.125 with 2 digits becomes
            // 112.5. The product goes to its string form and back before rounding, so rounding
            // works on the digits ToString produces rather than on the raw binary value.
            var num = Convert.ToDouble(Convert.ToString(dblVal * Math.Pow(10, intDigit)));
            // Floor(num + 0.5) rounds halves upward, and the sign is reapplied to its absolute
            // value. Traced: 112.5 gives Floor(113.0) = 113, so 1.125 returns 1.13. For -112.5,
            // Floor(-112.0) = -112, and its absolute value times sign -1 is -112, so -1.125
            // returns -1.12; negative halves move toward zero. Zero stays 0 because Math.Sign(0)
            // is 0.
            num = Math.Sign(num) * Math.Abs(Math.Floor(num + 0.5));
            // Dividing by the same power of ten restores the scale. The result is still a double,
            // so a value such as 1.13 is held as its nearest binary approximation.
            return num / Math.Pow(10, intDigit);
        }

        /// <summary>
        /// WIPAnalysis Balance Initialize
        /// </summary> 

        public void InitializeWIPAnalysisBalance(int intClientID)
        {
            // Create a new connection object since the first reader will get invalid.
            var newConn = new SqlConnection(Connection.ConnectionString);
            // Connection is closed if it is open and then reopened, so it is open when the query
            // runs. newConn uses the same connection string and carries the UPDATEs, because
            // Connection is busy with the open reader.
            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            string strSQL = "";
            Connection.Open();
            var cmdRecord = new SqlCommand(strSQL, Connection);

            SqlDataReader Reader = null;

            // AND binds tighter than OR, so Time, Expense and Journal rows with Passed='Yes' are
            // selected for every client. Only the other TranTypes are limited to WIPDrIDs found on
            // the client's WIP rows. DISTINCT and GROUP BY each leave every WIPDrID once.
            strSQL = "SELECT Distinct WIPDrID FROM WIP ";
            strSQL = strSQL + "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
            strSQL = strSQL + "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPDrID in(select Distinct WIPDrID from WIP where ParentClientID=" + intClientID + ")";
            strSQL = strSQL + " GROUP BY WIPDrID ";

            cmdRecord.CommandText = strSQL;
            Reader = cmdRecord.ExecuteReader();
            while (Reader.Read())
            {
                // Update Value
                if (newConn.State == ConnectionState.Open)
                {
                    newConn.Close();
                }
                // newConn is closed and reopened for each row. Each UPDATE sets both Debit and
                // Credit to 0 on the WIPANALYSIS row whose ID equals the WIPDrID.
                newConn.Open();
                strSQL = "UPDATE WIPANALYSIS SET Debit = @Debit,Credit = @Credit Where ID = @ID ";

                var updateDr = new SqlCommand(strSQL, newConn);
                updateDr.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                updateDr.Parameters["@ID"].Value = Convert.ToInt32(Reader["WipDrID"]);

                updateDr.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                updateDr.Parameters["@Debit"].Value = 0;

                updateDr.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                updateDr.Parameters["@Credit"].Value = 0;

                updateDr.ExecuteNonQuery();
            }
            Reader.Close();

            // New Connection Open for Credit
            if (Connection.State != ConnectionState.Closed)
            {
                Connection.Close();
            }
            // Connection is reopened for the credit pass. The debit reader is already closed, so
            // cmdRecord can be pointed back at Connection and reused.
            Connection.Open();

            // This is the same filter on the credit side, grouped by WIPCrID. An ID that appears
            // on both sides is zeroed twice, which leaves the same result.
            strSQL = "SELECT WIPCrID FROM WIP ";
            strSQL = strSQL + "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
            strSQL = strSQL + "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPCrID in(select Distinct WIPCrID from WIP where ParentClientID=" + intClientID + ")";
            strSQL = strSQL + " GROUP BY WIPCrID ";

            cmdRecord.CommandText = strSQL;
            cmdRecord.Connection = Connection;
            Reader = cmdRecord.ExecuteReader();

            while (Reader.Read())
            {
                // Each credit row gets a newly created connection, opened and closed around its
                // single UPDATE, so the state check always finds it closed.
                var newCrConn = new SqlConnection(Connection.ConnectionString);
                if (newCrConn.State != ConnectionState.Closed)
                {
                    newCrConn.Close();
                }
                newCrConn.Open();

                strSQL = "UPDATE WIPANALYSIS SET Debit = @Debit,Credit = @Credit WHERE ID = @ID ";

                var updateCommand1 = new SqlCommand(strSQL, newCrConn);
                updateCommand1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                updateCommand1.Parameters["@ID"].Value = Convert.ToInt32(Reader["WipCrID"]);

                updateCommand1.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                updateCommand1.Parameters["@Debit"].Value = 0;

                updateCommand1.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                updateCommand1.Parameters["@Credit"].Value = 0;

                updateCommand1.ExecuteNonQuery();
                newCrConn.Close();
            }

            Reader.Close();
            // Connection is left open afterward; newConn and the shared command are released.
            newConn.Close();
            newConn.Dispose();
            cmdRecord.Dispose();
        }

        /// <summary>
        /// WIPAnalysis Balance Update
        /// </summary> 
        public void UpdateWIPAnalysisBalance(int intClientID)
        {
            // This relies on InitializeWIPAnalysisBalance having run first. The debit pass writes
            // only Debit and the credit pass only Credit, so an ID that appears on one side only
            // would otherwise keep its old value in the other column. The connection handling is
            // the same as in the initializer.
            var newConn = new SqlConnection(Connection.ConnectionString);
            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
            string strSQL = "";
            Connection.Open();

            var cmdRecord = new SqlCommand(strSQL, Connection);

            SqlDataReader Reader = null;

            // Update Debit
            strSQL = "SELECT WIPDrID, SUM(NetAmount) AS DrAmt FROM WIP ";
            // NetAmount is summed per WIPDrID with the same row filter as
            // InitializeWIPAnalysisBalance, so the same IDs are touched. Example: two selected
            // rows with WIPDrID 7 and NetAmount 100 and 50 set WIPANALYSIS row 7's Debit to 150.
            strSQL = strSQL + "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
            strSQL = strSQL + "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPDrID in(select Distinct WIPDrID from WIP where ParentClientID=" + intClientID + ")";
            strSQL = strSQL + " GROUP BY WIPDrID ";

            cmdRecord.CommandText = strSQL;
            Reader = cmdRecord.ExecuteReader();

            while (Reader.Read())
            {
                // Update Value
                if (newConn.State == ConnectionState.Open)
                {
                    newConn.Close();
                }
                // newConn carries the writes while Connection holds the open reader, and it is
                // closed and reopened for each row.
                newConn.Open();

                strSQL = "UPDATE WIPANALYSIS SET Debit = @Debit Where ID = @ID ";

                var updateDr = new SqlCommand(strSQL, newConn);
                updateDr.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                updateDr.Parameters["@ID"].Value = Convert.ToInt32(Reader["WipDrID"]);
                updateDr.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                // SqlDbType.Float corresponds to a .NET double, so the summed amount is written as
                // it comes, with no Round applied.
                updateDr.Parameters["@Debit"].Value = Convert.ToDouble(Reader["DrAmt"]);
                updateDr.ExecuteNonQuery();
            }

            Reader.Close();

            // New Connection Open for Credit

            if (Connection.State != ConnectionState.Closed)
            {
                Connection.Close();
            }
            // Connection is reopened before the credit pass. The debit reader has been closed, so
            // cmdRecord can be reused.
            Connection.Open();

            // Update Credit
            strSQL = "SELECT WIPCrID, SUM(NetAmount) AS CrAmt FROM WIP ";
            // On the credit side, NetAmount is summed per WIPCrID and written to Credit only. Each
            // selected WIP row therefore counts once toward its debit account and once toward its
            // credit account.
            strSQL = strSQL + "WHERE (TranType IN ('Time','Expense','Journal') AND Passed='Yes') ";
            strSQL = strSQL + "OR (TranType NOT IN ('Time','Expense','Journal')) and WIPCrID in(select Distinct WIPCrID from WIP where ParentClientID=" + intClientID + ")";
            strSQL = strSQL + " GROUP BY WIPCrID ";

            cmdRecord.CommandText = strSQL;
            cmdRecord.Connection = Connection;
            Reader = cmdRecord.ExecuteReader();

            while (Reader.Read())
            {
                // Update Value

                var newCrConn = new SqlConnection(Connection.ConnectionString);
                if (newCrConn.State != ConnectionState.Closed)
                {
                    newCrConn.Close();
                }
                // A new connection is opened for each credit row and closed right after its
                // UPDATE.
                newCrConn.Open();

                strSQL = "UPDATE WIPANALYSIS SET Credit = @Credit WHERE ID = @ID ";

                var updateCommand1 = new SqlCommand(strSQL, newCrConn);
                updateCommand1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                updateCommand1.Parameters["@ID"].Value = Convert.ToInt32(Reader["WipCrID"]);

                updateCommand1.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                updateCommand1.Parameters["@Credit"].Value = Convert.ToDouble(Reader["CrAmt"]);

                updateCommand1.ExecuteNonQuery();
                newCrConn.Close();
            }

            Reader.Close();
            // Connection stays open; only newConn and the shared command are released.
            newConn.Close();
            newConn.Dispose();
            cmdRecord.Dispose();
        }

        /// <summary>
        /// Method to Check Whether Bill is for WIP Reverse or Not
        /// </summary>
        public bool IsBillForWIPReverse(int intBillID)
        {
            // Returns true when at least one WIPAllocation row has AdjTranType 'Bill' and AdjID
            // equal to intBillID. Connection is opened only if it is closed, and is left open.
            bool funcRes = false;
            string strSQL = "";
            strSQL = "Select count(*) as CNT from WIPAllocation where AdjTranType='Bill' and AdjID=@ADJID";
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            var cmdTemp = new SqlCommand(strSQL, Connection);

            try
            {
                SqlDataReader reader = null;
                cmdTemp.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                cmdTemp.Parameters["@ADJID"].Value = intBillID;
                reader = cmdTemp.ExecuteReader();
                while (reader.Read())
                {
                    // COUNT(*) without GROUP BY returns exactly one non-NULL row, so the loop runs
                    // once and this check always passes.
                    if (reader["CNT"] != DBNull.Value)
                    {
                        if (int.Parse(reader["CNT"].ToString()) > 0)
                        {
                            funcRes = true;
                            break;
                        }
                    }

                }
                reader.Close();
                cmdTemp.Dispose();
                return (funcRes);
            }
            catch (SqlException ex)
            {
                // On a SqlException the cursor is reset, the error text goes to ErrorMsg and false
                // is returned. That is the same answer as for a bill with no allocations, so only
                // ErrorMsg tells the two cases apart.
                Cursor.Current = Cursors.Default;
                ErrorMsg = ex.ToString();
                cmdTemp.Dispose();
                return false;
            }

        }

        /// <summary>
        /// Convert.ToDateTime(null) gives DateTime.MinValue, which is returned when no Sales
        /// Invoice journal row for TranID has a VatDate, or when the query fails before a row is
        /// read. The wait cursor is reset on both the success and the SqlException path.
        /// </summary>
        public DateTime GetVATDate(int TranID)
        {
            var funcRes = System.Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "select VatDate from Journal where TranID=@TranID and TranType='Sales Invoice' and VatDate is not null ";
            var cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            cmd.Parameters["@TranID"].Value = TranID;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader r = null;
                r = cmd.ExecuteReader();
                while (r.Read())
                {
                    // With several rows the loop keeps the last one read, and without ORDER BY the
                    // server decides which row that is. The date is formatted and parsed back
                    // using the current culture.
                    funcRes = System.Convert.ToDateTime(r["VATDate"].ToString());
                }
                r.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return funcRes;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                // The error text goes to strErrMsg rather than ErrorMsg. Connection is closed
                // here, unlike the success path, which leaves it open.
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return funcRes;
            }
        }

        /// <summary>
        /// This is the same lookup as the TranID-only overload, but with a TranType the caller
        /// chooses. A null strTemptrantype is sent as an empty string, which matches only journal
        /// rows whose TranType is empty.
        /// </summary>
        public DateTime GetVATDate(string strTemptrantype, int TranID)
        {
            DateTime funcRes = System.Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;
            string strSQL = "select VatDate from Journal where TranID=@TranID and TranType=@TranType and VatDate is not null ";
            SqlCommand cmd = new SqlCommand(strSQL, Connection);
            cmd.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            cmd.Parameters["@TranID"].Value = TranID;
            cmd.Parameters.Add(new SqlParameter("@TranType", SqlDbType.NVarChar));
            cmd.Parameters["@TranType"].Value = strTemptrantype ?? string.Empty;
            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
                SqlDataReader r = null;
                r = cmd.ExecuteReader();
                while (r.Read())
                {
                    funcRes = System.Convert.ToDateTime(r["VATDate"].ToString());
                }
                r.Close();
                cmd.Dispose();
                Cursor.Current = Cursors.Default;
                return funcRes;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                Connection.Close();
                cmd.Dispose();
                return funcRes;
            }
        }
        #endregion

    }
}
