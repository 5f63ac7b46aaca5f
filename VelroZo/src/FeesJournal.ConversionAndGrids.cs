/*
 * Converts one fees journal transaction's amounts into another currency and loads journal lines
 * for grid display. RecalculateConvertedAmount runs inside the caller's open Connection and
 * SQLTran. It fills the Conv columns of every line of intTranID using dblCurrencyFactor, then
 * makes the converted debits match the credits through the newest Analysis line. It then brings
 * the Control lines' converted totals into line with the Master Control totals, and finally
 * converts the WIP rows linked to ID. Round gives the two-decimal rounding used throughout, and
 * the two Fetch methods query Master Control lines through AddTranTypeParameters, open and close
 * Connection themselves, and return null with ErrorMsg set when SQL Server raises an error.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class FeesJournal
    {
        /// <summary>
        /// Connection must already be open and SQLTran begun on it, because the command is bound to
        /// both and nothing here opens, commits or rolls back. Only SqlException is caught: its
        /// text goes to ErrorMsg and the method returns normally, so callers must check ErrorMsg to
        /// detect failure.
        /// </summary>
        public void RecalculateConvertedAmount()
        {
            string strSQL= "";

            // These hold the converted debit and credit totals for the balance check and the
            // difference that is pushed into an Analysis line.
            double dblDebitAmount = 0;
            double dblCreditAmount = 0;
            double dblDiff = 0;
            int intAnalysisID = 0;

            SqlDataReader objDataReader = null;

            // The wait cursor is reset only on the normal path and in the SqlException handler;
            // any other exception leaves it set.
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                SqlCommand objSQLCommand = new SqlCommand();
                objSQLCommand.Connection = Connection;
                objSQLCommand.Transaction = SQLTran;
                
                // Lines are buffered into this table so the reader can be closed before the
                // per-line updates run; a connection cannot run a second command while a reader is
                // open on it unless multiple active result sets are enabled.
                DataTable objItemTable = new DataTable();
                objItemTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                objItemTable.Columns.Add("Debit", System.Type.GetType("System.Double"));
                objItemTable.Columns.Add("Credit", System.Type.GetType("System.Double"));
                objItemTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                objItemTable.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                
                objSQLCommand.Parameters.Clear();

                // There is no TranSubType filter here, so Analysis, Control and Master Control
                // lines are all converted in the loop below.
                strSQL = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Fees Journal' and TranID=@TranID";
                
                objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objSQLCommand.Parameters["@TranID"].Value = intTranID;
 
                objSQLCommand.CommandText = strSQL;
    
                objDataReader = objSQLCommand.ExecuteReader();

                while (objDataReader.Read())
                {
                    DataRow objRow = objItemTable.NewRow();
                    objRow["ID"] = Convert.ToInt32(objDataReader["ID"].ToString());
                    objRow["Debit"] = Convert.ToDouble(objDataReader["Debit"].ToString());
                    objRow["Credit"] = Convert.ToDouble(objDataReader["Credit"].ToString());
                    objRow["NetAmount"] = Convert.ToDouble(objDataReader["NetAmount"].ToString());
                    objRow["VATAmount"] = Convert.ToDouble(objDataReader["VATAmount"].ToString());
                    objItemTable.Rows.Add(objRow);
                }
                objDataReader.Close();

                int intID = 0;
                double dblDebit = 0;
                double dblCredit = 0;
                double dblNetAmount = 0;
                double dblVATAmount = 0;

                // Each buffered line gets its own UPDATE by primary key; parameters are cleared
                // and rebuilt on every pass because the command is reused.
                foreach (DataRow dr in objItemTable.Rows)
                {
                    intID = 0;
                    dblDebit = 0;
                    dblCredit = 0;
                    dblNetAmount = 0;
                    dblVATAmount = 0;

                    intID = Convert.ToInt32(dr["ID"].ToString());
                    dblDebit = Convert.ToDouble(dr["Debit"].ToString());
                    dblCredit = Convert.ToDouble(dr["Credit"].ToString());
                    dblNetAmount = Convert.ToDouble(dr["NetAmount"].ToString());
                    dblVATAmount = Convert.ToDouble(dr["VATAmount"].ToString());

                    strSQL = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    strSQL += "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    strSQL += "ConvGrossAmount=@ConvGrossAmount,ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";

                    objSQLCommand.Parameters.Clear();
                    objSQLCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));

                    objSQLCommand.Parameters["@ID"].Value = intID;
                    // Each amount is converted and rounded on its own. For example, a debit of
                    // 10.25 at a factor of 0.5 gives 5.125, which Round turns into 5.13.
                    objSQLCommand.Parameters["@ConvDebit"].Value = Round(dblDebit * dblCurrencyFactor, 2);
                    objSQLCommand.Parameters["@ConvCredit"].Value = Round(dblCredit * dblCurrencyFactor, 2);
                    objSQLCommand.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount * dblCurrencyFactor, 2);
                    objSQLCommand.Parameters["@ConvVATAmount"].Value = Round(dblVATAmount * dblCurrencyFactor, 2);
                    // Gross is converted from net plus VAT before rounding, so it can differ by a
                    // cent from ConvNetAmount plus ConvVATAmount. For example, at a factor of 1, a
                    // net of 0.125 and VAT of 0.125 store 0.13 each, but the gross is 0.25. Both
                    // gross columns receive the same value.
                    objSQLCommand.Parameters["@ConvGrossAmount"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);
                    objSQLCommand.Parameters["@ConvGrossAmount1"].Value = Round((dblNetAmount + dblVATAmount) * dblCurrencyFactor, 2);

                    objSQLCommand.CommandText = strSQL;
                    objSQLCommand.ExecuteNonQuery();
                }
                objItemTable.Dispose();
                objItemTable=null;

                //Make sure DR and CR are balanced.
                strSQL="";
                // Master Control lines are left out, so the balance check covers only the other
                // lines of the transaction.
                strSQL="Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                strSQL += "From Journal Where TranType='Fees Journal' and TranID=@TranID ";
                strSQL += "and TranSubType<>'Master Control'";

                objSQLCommand.Parameters.Clear();

                objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objSQLCommand.Parameters["@TranID"].Value = intTranID;

                objSQLCommand.CommandText = strSQL;

                objDataReader = objSQLCommand.ExecuteReader();

                while (objDataReader.Read())
                {
                    dblDebitAmount = Convert.ToDouble(objDataReader["TotalDebit"].ToString());
                    dblCreditAmount = Convert.ToDouble(objDataReader["TotalCredit"].ToString());
                }
                objDataReader.Close();

                // The comparison is exact on doubles. Each converted value was already rounded to
                // two places, so any gap is normally a whole number of cents.
                if (dblDebitAmount != dblCreditAmount)
                {
                    // Credit minus debit is added to a debit, which closes the gap. For example,
                    // debits of 100.00 and credits of 100.01 give 0.01, although the raw double
                    // subtraction carries extra digits that Round removes.
                    dblDiff = dblCreditAmount - dblDebitAmount;
                    dblDiff = Round(dblDiff, 2);

                    strSQL = "";
                    // Lines are ordered newest first so that the first row read is the Analysis
                    // line with the highest ID. The @TranID parameter from the balance query is
                    // still attached and is reused here.
                    strSQL = "Select ID from Journal Where TranType='Fees Journal' ";
                    strSQL += "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";

                    objSQLCommand.CommandText = strSQL;

                    objDataReader = objSQLCommand.ExecuteReader();

                    // The break keeps only the first row. If no Analysis line exists,
                    // intAnalysisID stays 0.
                    while (objDataReader.Read())
                    {
                        intAnalysisID = Convert.ToInt32(objDataReader["ID"].ToString());
                        break;
                    }
                    objDataReader.Close();

                    strSQL = "";
                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";

                    // The parameters are not cleared, so @TranID stays in the collection next to
                    // the two new ones; the UPDATE simply does not reference it.
                    objSQLCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQLCommand.Parameters["@ID"].Value = intAnalysisID;

                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    objSQLCommand.Parameters["@ConvDebit"].Value = dblDiff;

                    objSQLCommand.CommandText = strSQL;
                    objSQLCommand.ExecuteNonQuery();
                }

                #region Fees Journal - Control A/c

                // These are the Control lines' converted totals. The DBNull checks below leave the
                // totals at zero when no Control line exists, since SUM over no rows returns NULL.
                strSQL = "";
                objSQLCommand.Parameters.Clear();
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQL += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL += "Where TranType='Fees Journal' and TranID=@TranID and TranSubType='Control'";

                objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objSQLCommand.Parameters["@TranID"].Value = intTranID;
                objSQLCommand.CommandText = strSQL;

                objDataReader = objSQLCommand.ExecuteReader();

                double dblTCDebit = 0;
                double dblTCCredit = 0;
                double dblTCNet = 0;
                double dblTCVAT = 0;

                while (objDataReader.Read())
                {
                    if (objDataReader["TotalDebit"] != System.DBNull.Value)
                        dblTCDebit = Convert.ToDouble(objDataReader["TotalDebit"].ToString());

                    if (objDataReader["TotalCredit"] != System.DBNull.Value)
                        dblTCCredit = Convert.ToDouble(objDataReader["TotalCredit"].ToString());

                    if (objDataReader["TotalNet"] != System.DBNull.Value)
                        dblTCNet = Convert.ToDouble(objDataReader["TotalNet"].ToString());

                    if (objDataReader["TotalVAT"] != System.DBNull.Value)
                        dblTCVAT = Convert.ToDouble(objDataReader["TotalVAT"].ToString());
                }
                objDataReader.Close();

                // The sums are rounded to two places so that the exact comparisons with the Master
                // Control totals are not thrown off by floating-point residue.
                dblTCDebit = Round(dblTCDebit, 2);
                dblTCCredit = Round(dblTCCredit, 2);
                dblTCNet = Round(dblTCNet, 2);
                dblTCVAT = Round(dblTCVAT, 2);

                #endregion

                #region Fees Journal - Master Control A/c

                strSQL = "";
                objSQLCommand.Parameters.Clear();

                // The Master Control totals are read into the per-line variables reused from the
                // conversion loop.
                strSQL = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQL += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQL += "Where TranType='Fees Journal' and TranID=@TranID and TranSubType='Master Control'";

                objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                objSQLCommand.Parameters["@TranID"].Value = intTranID;
                objSQLCommand.CommandText = strSQL;

                objDataReader = objSQLCommand.ExecuteReader();

                while (objDataReader.Read())
                {
                    if (objDataReader["TotalDebit"] != System.DBNull.Value)
                        dblDebit = Convert.ToDouble(objDataReader["TotalDebit"].ToString());

                    if (objDataReader["TotalCredit"] != System.DBNull.Value)
                        dblCredit = Convert.ToDouble(objDataReader["TotalCredit"].ToString());

                    if (objDataReader["TotalNet"] != System.DBNull.Value)
                        dblNetAmount = Convert.ToDouble(objDataReader["TotalNet"].ToString());

                    if (objDataReader["TotalVAT"] != System.DBNull.Value)
                        dblVATAmount = Convert.ToDouble(objDataReader["TotalVAT"].ToString());
                }
                dblDebit = Round(dblDebit, 2);
                dblCredit = Round(dblCredit, 2);
                dblNetAmount = Round(dblNetAmount, 2);
                dblVATAmount = Round(dblVATAmount, 2);

                objDataReader.Close();

                double dblMisMatchConvDebit = 0;
                double dblMisMatchConvCredit = 0;
                double dblMisMatchConvTotalNet = 0;
                double dblMisMatchConvVatAmt = 0;

                // Each mismatch is Master Control minus Control. For example, a Master Control
                // ConvNetAmount of 250.00 against a Control total of 249.99 gives 0.01 to add to
                // the Control side.
                if (dblDebit != dblTCDebit)
                    dblMisMatchConvDebit = dblDebit - dblTCDebit;

                if (dblCredit != dblTCCredit)
                    dblMisMatchConvCredit = dblCredit - dblTCCredit;

                if (dblNetAmount != dblTCNet)
                    dblMisMatchConvTotalNet = dblNetAmount - dblTCNet;

                if (dblVATAmount != dblTCVAT)
                    dblMisMatchConvVatAmt = dblVATAmount - dblTCVAT;

                //Adjust the difference in the control A/c item
                if ((dblMisMatchConvDebit != 0) || (dblMisMatchConvCredit != 0) || (dblMisMatchConvTotalNet != 0) || (dblMisMatchConvVatAmt != 0))
                {
                    // This block runs only when at least one of the four totals differs; all four
                    // mismatches are applied together to a single Control line.
                    strSQL = "";
                    objSQLCommand.Parameters.Clear();

                    strSQL = "Select ID From Journal Where TranType='Fees Journal' and ";
                    strSQL += "TranID=@TranID and TranSubType='Control' Order By ID DESC";

                    objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    objSQLCommand.Parameters["@TranID"].Value = intTranID;
                    objSQLCommand.CommandText = strSQL;

                    objDataReader = objSQLCommand.ExecuteReader();

                    int intControlID = 0;

                    // The loop overwrites intControlID on every row without breaking, so with
                    // descending order it ends holding the Control line with the lowest ID.
                    while (objDataReader.Read())
                    {
                        intControlID = Convert.ToInt32(objDataReader["ID"].ToString());
                    }
                    objDataReader.Close();

                    strSQL = "";
                    objSQLCommand.Parameters.Clear();

                    // Adding each mismatch to the chosen Control line makes the Control totals
                    // equal the Master Control totals. Columns whose mismatch is zero are left
                    // unchanged in effect.
                    strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    strSQL += "ConvCredit=ConvCredit+@ConvCredit,";
                    strSQL += "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQL += "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    strSQL += "Where TranType='Fees Journal' and ";
                    strSQL += "TranID=@TranID and ID=@ID";

                    objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    objSQLCommand.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));

                    objSQLCommand.Parameters["@TranID"].Value = intTranID;
                    objSQLCommand.Parameters["@ID"].Value = intControlID;
                    objSQLCommand.Parameters["@ConvDebit"].Value = dblMisMatchConvDebit;
                    objSQLCommand.Parameters["@ConvCredit"].Value = dblMisMatchConvCredit;
                    objSQLCommand.Parameters["@ConvNetAmount"].Value = dblMisMatchConvTotalNet;
                    objSQLCommand.Parameters["@ConvVATAmount"].Value = dblMisMatchConvVatAmt;

                    objSQLCommand.CommandText = strSQL;
                    objSQLCommand.ExecuteNonQuery();
                }
                #endregion

                // WIP rows are converted in SQL from their own stored amounts, without Round, and
                // are selected by the ID member rather than by intTranID.
                strSQL = "Update WIP Set ConvNetAmount=NetAmount*@Conv,";
                strSQL += "ConvGrossAmount=GrossAmount*@Conv,ConvGrossAmount1=GrossAmount*@Conv, ";
                strSQL += "ConvVATAmount=VATAmount*@Conv ";
                strSQL += "Where TranType='Fees Journal' and ";
                strSQL += "JournalID=@ID";

                objSQLCommand.Parameters.Clear();
                objSQLCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQLCommand.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));

                objSQLCommand.Parameters["@ID"].Value = ID;
                objSQLCommand.Parameters["@Conv"].Value = dblCurrencyFactor;

                objSQLCommand.CommandText = strSQL;
                objSQLCommand.ExecuteNonQuery();

                Cursor.Current = Cursors.Default;
                objSQLCommand.Dispose();
            }
            catch (SqlException Ex)
            {
                // The reader may still be open if the failure happened mid-read, so it is closed
                // here to free the connection for the caller's rollback or next command.
                ErrorMsg = Ex.ToString();
                if (objDataReader != null) objDataReader.Close();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Rounds half away from zero for positive values and half toward positive infinity for
        /// negative ones. For example, 1.125 becomes 1.13 and -1.125 becomes -1.12. A value of zero
        /// stays zero because Math.Sign returns 0.
        /// </summary>
        public static double Round(double dblVal, int intDigit)
        {
            // The scaled value goes through its string form and back before it is rounded.
            double x = Convert.ToDouble(Convert.ToString(dblVal * Math.Pow(10, intDigit)));
            // Math.Floor(x + 0.5) does the rounding, and the sign and absolute value keep the sign
            // of the input. For -112.5, x + 0.5 is -112, and the result is -1 times 112, which
            // gives -112.
            x = Math.Sign(x) * Math.Abs(Math.Floor(x + 0.5));
            return x / Math.Pow(10, intDigit);
        }

        private static string AddTranTypeParameters(SqlCommand objSQLCmd, string strTranType)
        {
            string[] arrTypes = (strTranType ?? "").Split(new string[] { "','" }, StringSplitOptions.None);
            string[] arrNames = new string[arrTypes.Length];
            for (int i = 0; i < arrTypes.Length; i++)
            {
                arrNames[i] = "@TranType" + i;
                objSQLCmd.Parameters.Add(new SqlParameter(arrNames[i], SqlDbType.NVarChar)).Value = arrTypes[i];
            }
            return string.Join(",", arrNames);
        }

        public string InvoiceType
        {
            get { return strInvType; }
            set { strInvType = value; }
        }

        /// <summary>
        /// Both grid fetches write this value into the TranSubType column of every row they return,
        /// in place of the subtype stored on the journal line.
        /// </summary>
        public string InvoiceSubType
        {
            get { return strInvSubType; }
            set { strInvSubType = value; }
        }

        public string BillType
        {
            get { return strBillType; }
            set { strBillType = value; }
        }


        /// <summary>
        /// Loads the Master Control lines of the given transaction types into a display table that
        /// has VAT and gross columns. Credit purposes are negated, and stored purpose codes are
        /// swapped for their display text. On SqlException it sets ErrorMsg and returns null; other
        /// exceptions are not caught.
        /// </summary>
        public DataTable FetchGridData(string strTranType, string TransactionYear)
        {
            string strSQL;

            SqlDataReader objDataReader = null;
            DataTable dtData = null;
            SqlCommand objSQLCmd = new SqlCommand();

            Cursor.Current = Cursors.WaitCursor;

            strSQL = "Select J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PD.PeriodDesc,J.TranType, ";
            strSQL += "J.TranSubType, J.Purpose, J.ClientID,J.JobID,J.NominalID,J.AnalysisID,NA.Description, ";
            strSQL += "J.NetAmount,J.VATAmount,J.GrossAmount, J.VATCode,J.VATRate,J.Narration, ";
            strSQL += "NM.Name ClientName,JB.Name As JobName, J.YearFlag From Journal J ";
            strSQL += "Inner Join Client CL ON J.ClientID = CL.ID ";
            strSQL += "Inner Join Name NM ON NM.ID = CL.NameID ";
            strSQL += "Left Outer Join Job JB ON J.JobID = JB.ID ";
            strSQL += "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";
            strSQL += "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            // The type values are bound as parameters and only their generated names are spliced
            // into the SQL, so the IN list grows with the number of types passed.
            strSQL += "Where J.TranType IN (" + AddTranTypeParameters(objSQLCmd, strTranType) + ") AND ";
            strSQL += "J.TranSubTYpe = 'Master Control' ";

            // Only these two exact strings add a YearFlag filter ('C' current, 'L' previous); any
            // other value returns lines from both years.
            if (TransactionYear == "Current Year Transactions") strSQL += "AND J.YearFlag = 'C' ";
            else if (TransactionYear == "Previous Year Transactions") strSQL += "AND J.YearFlag = 'L' ";

            try
            {
                dtData = new DataTable();
                objSQLCmd.Connection = this.Connection;
                objSQLCmd.CommandText = strSQL;

                // The connection is opened only if closed, but it is closed on both exit paths,
                // even if the caller had it open on entry.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                objDataReader = objSQLCmd.ExecuteReader();
                // Rows.Add below fills these columns by position, so adding, removing or
                // reordering a column here needs the same change there.
                dtData.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("TRANID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                dtData.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtData.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dtData.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                dtData.Columns.Add("TranType", System.Type.GetType("System.String"));
                dtData.Columns.Add("TranSubType", System.Type.GetType("System.String"));
                dtData.Columns.Add("Purpose", System.Type.GetType("System.String"));
                dtData.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dtData.Columns.Add("JobId", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("JobName", System.Type.GetType("System.String"));
                dtData.Columns.Add("NominalID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("AnalysisID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dtData.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                dtData.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dtData.Columns.Add("Analysis", System.Type.GetType("System.String"));
                dtData.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dtData.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dtData.Columns.Add("Narration", System.Type.GetType("System.String"));
                dtData.Columns.Add("YearFlag", System.Type.GetType("System.String"));

                while (objDataReader.Read())
                {
                    // Convert.ToDateTime(null) yields DateTime.MinValue, so lines with no date
                    // show that value rather than a null. dtTranDate and PeriodDesc are instance
                    // members, so after the call they still hold the last row's values.
                    if (objDataReader["TranDate"] == System.DBNull.Value)
                    {
                        dtTranDate = Convert.ToDateTime(null);
                    }
                    else
                    {
                        dtTranDate = Convert.ToDateTime(objDataReader["TranDate"]);
                    }

                    string strJobName = Convert.ToString(objDataReader["JobName"]);
                    string strAnalysis = "";
                    strAnalysis = Convert.ToString(objDataReader["Description"]);
                    // A blank or missing analysis description (the join is outer) is shown as
                    // "Split Analysis".
                    if (strAnalysis.Trim() == "") strAnalysis = "Split Analysis";

                    // For current-year lines, period 9999 is labelled "Future Period" and other
                    // periods use the joined description; every line not flagged 'C' is labelled
                    // "Previous Year" whatever its period.
                    if (Convert.ToString(objDataReader["YearFlag"]) == "C")
                    {
                        if (Convert.ToInt32(objDataReader["PeriodNo"]) == 9999) PeriodDesc = "Future Period";
                        else PeriodDesc = Convert.ToString(objDataReader["PeriodDesc"]);
                    }
                    else
                    {
                        PeriodDesc = "Previous Year";
                    }
                        
                    double dblNetAmount = Convert.ToDouble(objDataReader["NetAmount"]);
                    double dblVATAmount = Convert.ToDouble(objDataReader["VATAmount"]);
                    double dblGrossAmount = Convert.ToDouble(objDataReader["GrossAmount"]);

                    string strPurpose = objDataReader["Purpose"].ToString();

                    // These purposes are credits, so they are shown negated. For example, a
                    // Write-Off Bad Debts net of 100 displays as -100. The check uses the raw
                    // Purpose value, so the stored code "OpBal(Cr)NoVAT" is listed as well as
                    // its display text.
                    if (strPurpose == "Op. Bal (Cr.)" || strPurpose == "Write-Off Bad Debts" || strPurpose == "Rounding Credit" || strPurpose == "Op. Bal (Cr.) without VAT" || strPurpose == "OpBal(Cr)NoVAT")
                    {
                        dblNetAmount = -dblNetAmount;
                        dblVATAmount = -dblVATAmount;
                        dblGrossAmount =-dblGrossAmount;
                    }

                    string strPurposedisplay = "";

                    // The two no-VAT opening balance codes are mapped to readable text; any other
                    // purpose is shown as stored.
                    if (Convert.ToString(objDataReader["Purpose"]) == "OpBal(Dr)NoVAT")
                        strPurposedisplay = "Op. Bal (Dr.) without VAT";
                    else if (Convert.ToString(objDataReader["Purpose"]) == "OpBal(Cr)NoVAT")
                        strPurposedisplay = "Op. Bal (Cr.) without VAT";
                    else
                        strPurposedisplay = Convert.ToString(objDataReader["Purpose"]);

                    // The values are given in the same order as the columns above. TranSubType
                    // takes strInvSubType instead of the line's own column.
                    dtData.Rows.Add(
                         Convert.ToInt32(objDataReader["ID"]),
                         Convert.ToInt32(objDataReader["TRANID"]),
                         Convert.ToString(objDataReader["DOCNO"]),
                         Convert.ToString(objDataReader["RefNo"]),
                         dtTranDate,
                         Convert.ToInt32(objDataReader["PeriodNo"]),
                         PeriodDesc,
                         Convert.ToString(objDataReader["TranType"]),
                         strInvSubType,
                         strPurposedisplay,
                         Convert.ToInt32(objDataReader["ClientID"]),
                         Convert.ToString(objDataReader["ClientName"]),
                         Convert.ToInt32(objDataReader["JobID"]),
                         strJobName,
                         Convert.ToInt32(objDataReader["NominalID"]),
                         Convert.ToInt32(objDataReader["AnalysisID"]),
                         dblNetAmount,
                         dblVATAmount,
                         dblGrossAmount,
                         strAnalysis,
                         Convert.ToString(objDataReader["VATCode"]),
                         Convert.ToDouble(objDataReader["VATRate"]),
                         Convert.ToString(objDataReader["Narration"]),
                         Convert.ToString(objDataReader["YearFlag"]));
                    }
                    objDataReader.Close();
                    objSQLCmd.Dispose();

                    Connection.Close();

                    Cursor.Current = Cursors.Default;
                    return dtData;
                
            }
            catch (SqlException Ex)
            {
                // The table built so far is discarded and null is returned, so callers must test
                // for null and read ErrorMsg.
                ErrorMsg = Ex.ToString();
                if (objDataReader != null) objDataReader.Close();
                objSQLCmd.Dispose();
                Connection.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }
            finally
            {
            }
        }


        /// <summary>
        /// Same query and year filter as FetchGridData, but it returns only net amounts, with no
        /// VAT, gross or VAT code. Purpose is returned exactly as stored, and amounts keep their
        /// stored sign, with no credit negation and no display mapping.
        /// </summary>
        public DataTable FetchCurrencyAdjGridData(string strTranType, string TransactionYear)
        {
            string strSQL;

            SqlDataReader objDataReader = null;
            DataTable dtData = null;
            SqlCommand objSQLCmd = new SqlCommand();

            Cursor.Current = Cursors.WaitCursor;

            strSQL = "Select J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PD.PeriodDesc,J.TranType, ";
            strSQL += "J.TranSubType,J.ClientID,J.JobID,J.NominalID,J.AnalysisID,J.Purpose,NA.Description, ";
            strSQL += "J.NetAmount,J.Narration, ";
            strSQL += "NM.Name ClientName,JB.Name As JobName, J.YearFlag From Journal J ";
            strSQL += "Inner Join Client CL ON J.ClientID = CL.ID ";
            strSQL += "Inner Join Name NM ON NM.ID = CL.NameID ";
            strSQL += "Left Outer Join Job JB ON J.JobID = JB.ID ";
            strSQL += "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";
            strSQL += "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            strSQL += "Where J.TranType IN (" + AddTranTypeParameters(objSQLCmd, strTranType) + ") AND ";
            strSQL += "J.TranSubTYpe = 'Master Control' ";

            if (TransactionYear == "Current Year Transactions") strSQL += "AND J.YearFlag = 'C' ";
            else if (TransactionYear == "Previous Year Transactions") strSQL += "AND J.YearFlag = 'L' ";

            try
            {
                dtData = new DataTable();
                objSQLCmd.Connection = this.Connection;
                objSQLCmd.CommandText = strSQL;

                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                objDataReader = objSQLCmd.ExecuteReader();
                dtData.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("TRANID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                dtData.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtData.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dtData.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                dtData.Columns.Add("TranType", System.Type.GetType("System.String"));
                dtData.Columns.Add("TranSubType", System.Type.GetType("System.String"));
                dtData.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dtData.Columns.Add("JobId", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("JobName", System.Type.GetType("System.String"));
                dtData.Columns.Add("NominalID", System.Type.GetType("System.Int32"));
                dtData.Columns.Add("AnalysisID", System.Type.GetType("System.Int32"));
                // Purpose sits after AnalysisID here, not after TranSubType as in FetchGridData,
                // and the Rows.Add order below follows this layout.
                dtData.Columns.Add("Purpose", System.Type.GetType("System.String"));
                dtData.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                dtData.Columns.Add("Analysis", System.Type.GetType("System.String"));
                dtData.Columns.Add("Narration", System.Type.GetType("System.String"));
                dtData.Columns.Add("YearFlag", System.Type.GetType("System.String"));

                while (objDataReader.Read())
                {
                    if (objDataReader["TranDate"] == System.DBNull.Value)
                    {
                        dtTranDate = Convert.ToDateTime(null);
                    }
                    else
                    {
                        dtTranDate = Convert.ToDateTime(objDataReader["TranDate"]);
                    }

                    string strJobName = Convert.ToString(objDataReader["JobName"]);
                    string strAnalysis = "";
                    strAnalysis = Convert.ToString(objDataReader["Description"]);
                    if (strAnalysis.Trim() == "") strAnalysis = "Split Analysis";

                    if (Convert.ToString(objDataReader["YearFlag"]) == "C")
                    {
                        if (Convert.ToInt32(objDataReader["PeriodNo"]) == 9999) PeriodDesc = "Future Period";
                        else PeriodDesc = Convert.ToString(objDataReader["PeriodDesc"]);
                    }
                    else
                    {
                        PeriodDesc = "Previous Year";
                    }

                    // The values are given in the order of the columns above, again with
                    // strInvSubType standing in for the line's own TranSubType.
                    dtData.Rows.Add(
                         Convert.ToInt32(objDataReader["ID"]),
                         Convert.ToInt32(objDataReader["TRANID"]),
                         Convert.ToString(objDataReader["DOCNO"]),
                         Convert.ToString(objDataReader["RefNo"]),
                         dtTranDate,
                         Convert.ToInt32(objDataReader["PeriodNo"]),
                         PeriodDesc,
                         Convert.ToString(objDataReader["TranType"]),
                         strInvSubType,
                         Convert.ToInt32(objDataReader["ClientID"]),
                         Convert.ToString(objDataReader["ClientName"]),
                         Convert.ToInt32(objDataReader["JobID"]),
                         strJobName,
                         Convert.ToInt32(objDataReader["NominalID"]),
                         Convert.ToInt32(objDataReader["AnalysisID"]),
                         Convert.ToString(objDataReader["Purpose"]),
                         Convert.ToDouble(objDataReader["NetAmount"]),
                         strAnalysis,
                         Convert.ToString(objDataReader["Narration"]),
                         Convert.ToString(objDataReader["YearFlag"]));
                }
                objDataReader.Close();
                objSQLCmd.Dispose();
                objSQLCmd=null;

                // As in FetchGridData, the connection is closed even if it was open when the
                // method was called.
                Connection.Close();

                Cursor.Current = Cursors.Default;
                return dtData;
            }
            catch (SqlException Ex)
            {
                // On SqlException, ErrorMsg gets the full exception text and null is returned in
                // place of a partly filled table.
                ErrorMsg = Ex.ToString();
                if (objDataReader != null) objDataReader.Close();
                objSQLCmd.Dispose();
                Connection.Close();

                Cursor.Current = Cursors.Default;

                return null;
            }
            finally
            {
            }
        }
    }
}
