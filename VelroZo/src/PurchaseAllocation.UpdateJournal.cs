/*
 * Recomputes the converted amounts stored on a supplier's purchase-side journal lines and
 * allocations, and releases the supplier's user lock. UpdateJournal and UpdateJournal1 each read
 * every Purchase Invoice, Purchase Credit Note, Purchase Journal and Payment line for SupplierID.
 * When the registration's MultiCurrency setting is "Yes", each line gets a rate from its currency
 * and date. The rounded results are buffered in a DataTable, written back row by row, and then
 * UpdateAllocationForMultiCurrency converts the allocation amounts the same way. Connection
 * supplies the connection string for the separate connections each query opens, while the
 * allocation updates run on Connection itself. The Set helpers turn DBNull or unconvertible values
 * into 0 or 0001-01-01, and that date means "no date", so a line without a usable currency, date
 * or rate keeps a rate of 1.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace VelroZo {
    public partial class PurchaseAllocation {
        /// <summary>
        /// Frees the "SA" user lock on the current supplier, building the UserLock from Connection
        /// and UserID. Returns true only when Releaselock reports success. When it reports failure,
        /// ErrorMsg becomes the lock's own message followed by "this Supplier". An exception while
        /// setting the lock fields or releasing returns false and leaves ErrorMsg as it was. One
        /// thrown earlier, such as while creating the UserLock, stores the full exception text in
        /// ErrorMsg.
        /// </summary>
        public bool ReleaseLock() {
            try {
                bool boolLock;

                UserLock Lock = new UserLock();
                Lock.Connection = this.Connection;
                Lock.UserID = this.UserID;

                try {
                    // The lock is identified by the code "SA" together with the supplier number,
                    // so SupplierID must be set before this call.
                    Lock.LockCode = "SA";
                    Lock.LockUNO = this.intSupplierID;
                    boolLock = Lock.Releaselock();
                    if (boolLock == false) {
                        this.ErrorMsg = Lock.ErrorMsg + "this Supplier";
                        return false;
                    }
                }
                catch {
                    return false;
                }

                return true;
            }
            catch (Exception v) {
                this.ErrorMsg = v.ToString();
                return false;
            }
        }

        public int SupplierID {
            get { return this.intSupplierID; }
            set { this.intSupplierID = value; }
        } //SupplierID

        public string SupplierCode {
            get { return this.strSupplierCode; }
            set { this.strSupplierCode = value; }
        } // SupplierCode

        public string SupplierName {
            get { return this.strSupplierName; }
            set { this.strSupplierName = value; }
        } // SupplierName

        public int UserID {
            get { return this.intUserID; }
            set { this.intUserID = value; }
        } // UserID

        /// <summary>
        /// The journal methods use only its connection string and open their own connections;
        /// UpdateAllocationForMultiCurrency also runs its Allocation updates directly on this
        /// connection, opening it when closed and leaving it open.
        /// </summary>
        public SqlConnection Connection {
            get { return this.sqlConn; }
            set { this.sqlConn = value; }
        } // SqlConn

        /// <summary>
        /// Set by ReleaseLock and by UpdateJournal1 when a journal update fails, and never cleared
        /// on success, so a message from an earlier call can still be present after a later call
        /// succeeds.
        /// </summary>
        public string ErrorMsg {
            get { return this.strErrMsg; }
            set { this.strErrMsg = value; }
        } // ErrorMsg

        public bool RelateUser {
            get { return this.boolRelateUser; }
            set { this.boolRelateUser = value; }
        } // RelateUser


        /// <summary>
        /// Rebuilds ConvDebit, ConvCredit, ConvNetAmount, ConvVATAmount, ConvGrossAmount,
        /// ConvDiscAmount and ConvGrossAmount1 on each purchase-side journal line of the supplier.
        /// All lines are read into a DataTable and the reader is closed before any line is written
        /// back by ID. Allocation conversions are then refreshed, and RecalculateRoundOff runs
        /// last, after the new allocation figures are in place. Exceptions from the read, such as a
        /// NULL amount, are not caught and reach the caller.
        /// </summary>
        public void UpdateJournal() {
            int intNominalID = 0;
            double dblDebit = 0.0,
                    dblCredit = 0.0,
                    dblNetAmnt = 0.0,
                    dblVATAmnt = 0.0,
                    dblGrossAmnt = 0.0,
                    dblDiscAmnt = 0.0,
                    dblConvDebit = 0.0,
                    dblConvCredit = 0.0,
                    dblConvNetAmnt = 0.0,
                    dblConvVATAmnt = 0.0,
                    dblConvGrossAmnt = 0.0,
                    dblConvDiscAmnt = 0.0,
                    dblConvGrossAmnt1 = 0.0;

            int intCurrencyID = 0;
            double dblConvRate = 0;
            // Convert.ToDateTime of null gives DateTime.MinValue, which serves below as the "no
            // date" value that every rate lookup is guarded against.
            DateTime dtTranDate = Convert.ToDateTime(null);
            string strIsBankAcc = "";
            int intTranID = 0;
            bool blnIsMultiCurrency = false;
            int intTranJournalID = 0;
            string strTranType = "",
            strTranSubType = "";
            double ConversionRate = 0.0;
            int intSupCurrencyID = 0;
            bool blnMultiCurrency = false;
            int intDefaultCurrencyID = 0;
            // Unless the setting is exactly "Yes", each line keeps rate 1, so the debit, credit,
            // net, VAT, gross and discount amounts are only rounded to two places.
            if (GetFieldValue("Registration", "MultiCurrency") == "Yes")
                blnMultiCurrency = true;
            else
                blnMultiCurrency = false;
            // A line already in the default currency is never converted, because each rate check
            // below requires the currency to differ from this ID.
            intDefaultCurrencyID = GetDefaultCurrency();

            // A separate connection built from the shared connection string carries the reader, so
            // Connection itself is left free.
            SqlConnection sqlCnn = new SqlConnection(sqlConn.ConnectionString);

            if (sqlCnn.State != ConnectionState.Closed)
            {
                sqlCnn.Close();
            }

            string strSQL = "";
            SqlDataReader sqlDR = null;

            // The LEFT JOINs keep lines that have no nominal, supplier or client; those columns
            // then come back as DBNull, and the Set helpers read them as 0 or an empty string.
            strSQL = "SELECT J.ID,J.TranID,J.TranDate,J.TranType,J.TranSubType,";
            strSQL = strSQL + "J.Debit,J.Credit,J.NetAmount,J.VATAmount,J.GrossAmount,J.DiscAmount,N.ID as NominalID,";
            strSQL = strSQL + "S.CurrencyID,J.SupplierID,N.IsBankAcc,N.CurrencyID as BankCurrencyID,";
            strSQL = strSQL + "J.ClientID,C.CurrencyID as ClientCurrencyID,S.CurrencyID as SupplierCurrencyID,J.ConversionRate ";
            strSQL = strSQL + "FROM Journal J ";
            strSQL = strSQL + "LEFT JOIN NominalAnalysis N ON N.ID = J.NominalID ";
            strSQL = strSQL + "LEFT JOIN Supplier S ON S.ID=J.SupplierID ";
            strSQL = strSQL + "LEFT JOIN Client C ON C.ID=J.ClientID ";
            strSQL = strSQL + "Where J.Trantype in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment') ";
            strSQL = strSQL + "And SupplierID = @SupplierID ";
            strSQL = strSQL + "Order by J.TranType,J.TranID,J.ID ";

            if (sqlCnn.State != ConnectionState.Closed)
            {
                sqlCnn.Close();
            }

            sqlCnn.Open();
            SqlCommand sqlSel;
            sqlSel = new SqlCommand(strSQL, sqlCnn);
            sqlSel.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
            sqlSel.Parameters["@SupplierID"].Value = this.intSupplierID;
            sqlDR = sqlSel.ExecuteReader();

            // The columns keep the raw names Debit, Credit and so on, but they hold converted
            // amounts; the update loop writes them to the Conv columns.
            DataTable dt = new DataTable();
            dt = new DataTable();
            dt.Columns.Add("ID", Type.GetType("System.Int32"));
            dt.Columns.Add("TranID", Type.GetType("System.Int32"));
            dt.Columns.Add("TranType", Type.GetType("System.String"));
            dt.Columns.Add("TranSubType", Type.GetType("System.String"));
            dt.Columns.Add("Debit", Type.GetType("System.Double"));
            dt.Columns.Add("Credit", Type.GetType("System.Double"));
            dt.Columns.Add("NetAmount", Type.GetType("System.Double"));
            dt.Columns.Add("VATAmount", Type.GetType("System.Double"));
            dt.Columns.Add("GrossAmount", Type.GetType("System.Double"));
            dt.Columns.Add("DiscAmount", Type.GetType("System.Double"));
            dt.Columns.Add("ConvGrossAmount1", Type.GetType("System.Double"));
            double dbConvRate = 0;

            while (sqlDR.Read())
            {
                strIsBankAcc = sqlDR["IsBankAcc"].ToString();
                strTranType = sqlDR["TranType"].ToString();
                strTranSubType = sqlDR["TranSubType"].ToString();
                intNominalID = this.SetIntegerValue(sqlDR["NominalID"]);

                intTranJournalID = this.SetIntegerValue(sqlDR["ID"]);
                // Reset for each row so that a currency or master-control flag from the previous
                // line cannot carry over.
                intCurrencyID = 0;
                blnIsMultiCurrency = false;

                intTranID = 0;
                // A NULL or non-numeric TranID leaves 0, and GetCurrencyIDFromMasterControl then
                // returns 0 without querying.
                try
                {
                    intTranID = Convert.ToInt32(sqlDR["TranID"].ToString());
                }
                catch { }
               
                // The line's stored ConversionRate (0 when NULL) is passed to every
                // GetCurrencyRate call made for this line.
                dbConvRate = this.SetDoubleValue(sqlDR["ConversionRate"]);

                // Starting at 1 means any path that finds no foreign currency, no date or no rate
                // leaves the amounts unconverted.
                ConversionRate = 1;
                dblConvGrossAmnt1 = 1;
                if (blnMultiCurrency)
                {
                    try
                    {
                        // VAT, Analysis and To lines take the currency of their transaction's
                        // Master Control line. Other lines take the bank nominal's currency when
                        // they post to a bank account, or the supplier's currency on invoice,
                        // credit note and purchase journal lines. A non-bank Payment line outside
                        // those subtypes keeps currency 0 and so is not converted.
                        if (strTranSubType == "VAT" || strTranSubType == "Analysis" || strTranSubType == "To")
                        {
                            blnIsMultiCurrency = true;
                            intCurrencyID = GetCurrencyIDFromMasterControl(intTranID, strTranType);
                        }
                        else
                        {
                            if (strIsBankAcc == "Yes")
                                intCurrencyID = this.SetIntegerValue(sqlDR["BankCurrencyID"]);
                            else if (strTranType == "Purchase Invoice" || strTranType == "Purchase Credit Note" || strTranType == "Purchase Journal")
                                intCurrencyID = this.SetIntegerValue(sqlDR["SupplierCurrencyID"]);
                        }
                    }
                    catch
                    { }
                    // Reset for each row so that a NULL date on this line cannot pick up the
                    // previous line's date.
                    dtTranDate = Convert.ToDateTime(null);
                    try
                    {
                        dtTranDate = Convert.ToDateTime(sqlDR["TranDate"]);
                    }
                    catch
                    { }
                    if (strTranType == "Nominal Journal")
                    {
                        ConversionRate = 1;
                    }
                    else
                    {
                        if (this.intSupplierID > 0 || strIsBankAcc == "Yes" || blnIsMultiCurrency)
                        {
                            // Payment lines get their rate here whatever their date;
                            // GetCurrencyRate's result is inverted, so 1.25 becomes 0.8 and a
                            // debit of 100 becomes 80.00.
                            if (strTranType == "Payment")
                            {
                                // Both branches make the same lookup, so a payment is treated
                                // alike with or without a supplier set.
                                if (this.intSupplierID != 0)
                                {
                                    if (intCurrencyID != intDefaultCurrencyID && intCurrencyID > 0)
                                    {
                                        ConversionRate = GetCurrencyRate(intCurrencyID, dtTranDate, dbConvRate);
                                        if (ConversionRate != 0)
                                            ConversionRate = 1 / ConversionRate;
                                    }
                                }
                                else
                                {
                                    if (intCurrencyID != intDefaultCurrencyID && intCurrencyID > 0)
                                    {
                                        ConversionRate = GetCurrencyRate(intCurrencyID, dtTranDate, dbConvRate);
                                        if (ConversionRate != 0)
                                            ConversionRate = 1 / ConversionRate;
                                    }
                                }
                            }
                            // For a foreign currency and a real date, invoice, credit note and
                            // purchase journal lines get the inverted rate here, and a rate still
                            // at 0 falls back to 1. A Payment whose lookup returned 0 and which
                            // has no date keeps 0, so its converted amounts come out as 0.
                            if (intCurrencyID != intDefaultCurrencyID && intCurrencyID > 0)
                            {
                                if (dtTranDate != Convert.ToDateTime(null))
                                {
                                    if (strTranType == "Purchase Invoice" || strTranType == "Purchase Credit Note" || strTranType == "Purchase Journal")
                                    {
                                        ConversionRate = GetCurrencyRate(intCurrencyID, dtTranDate, dbConvRate);
                                        if (ConversionRate != 0)
                                            ConversionRate = 1 / ConversionRate;
                                    }

                                    if (ConversionRate == 0)
                                        ConversionRate = 1;
                                }
                            }

                        }
                    }
                }
                dblDebit = Convert.ToDouble(sqlDR["Debit"]);
                dblCredit = Convert.ToDouble(sqlDR["Credit"]);
                dblNetAmnt = Convert.ToDouble(sqlDR["NetAmount"]);
                dblVATAmnt = Convert.ToDouble(sqlDR["VATAmount"]);
                dblGrossAmnt = Convert.ToDouble(sqlDR["GrossAmount"]);
                dblDiscAmnt = Convert.ToDouble(sqlDR["DiscAmount"]);

                // Each amount is multiplied by the same rate and rounded to two places with halves
                // going up. For example, 12.3456 × 0.8 = 9.87648 becomes 9.88.
                dblConvDebit = Round(dblDebit * ConversionRate, 2);
                dblConvCredit = Round(dblCredit * ConversionRate, 2);
                dblConvNetAmnt = Round(dblNetAmnt * ConversionRate, 2);
                dblConvVATAmnt = Round(dblVATAmnt * ConversionRate, 2);
                dblConvGrossAmnt = Round(dblGrossAmnt * ConversionRate, 2);
                dblConvDiscAmnt = Round(dblDiscAmnt * ConversionRate, 2);
                // ConvGrossAmount1 depends on the supplier's currency. When it matches the line
                // currency, the converted gross is divided back by the rate, so 80.00 / 0.8 gives
                // 100.00 again. Otherwise the raw gross is multiplied by the supplier currency's
                // rate from GetCurrencyRate, not inverted, with 0 read as 1. Both branches of the
                // stored-rate test compute the same. With multi-currency off, the line currency
                // stays 0 and the date stays 0001-01-01, so a supplier with a currency takes the
                // second path.
                if (this.SetDoubleValue(sqlDR["ConversionRate"]) == 0)
                {
                    intSupCurrencyID = SetIntegerValue(sqlDR["SupplierCurrencyID"]);
                    if (intSupCurrencyID == intCurrencyID)
                        dblConvGrossAmnt1 = Round(dblConvGrossAmnt / ConversionRate, 2);
                    else
                    {
                        double dblConvRate1;
                        dblConvRate1 = GetCurrencyRate(intSupCurrencyID, dtTranDate, dbConvRate);
                        if (dblConvRate1 == 0)
                            dblConvRate1 = 1;
                        dblConvGrossAmnt1 = Round(dblGrossAmnt * dblConvRate1, 2);
                    }
                }
                else
                {
                    intSupCurrencyID = SetIntegerValue(sqlDR["SupplierCurrencyID"]);
                    if (intSupCurrencyID == intCurrencyID)
                        dblConvGrossAmnt1 = Round(dblConvGrossAmnt / ConversionRate, 2);
                    else
                    {
                        double dblConvRate1;
                        dblConvRate1 = GetCurrencyRate(intSupCurrencyID, dtTranDate, dbConvRate);
                        if (dblConvRate1 == 0)
                            dblConvRate1 = 1;
                        dblConvGrossAmnt1 = Round(dblGrossAmnt * dblConvRate1, 2);
                    }
                }
                // Rows.Add fills by position, so the argument order must match the order of the
                // Columns.Add calls above.
                dt.Rows.Add(intTranJournalID, intTranID, strTranType, strTranSubType, dblConvDebit, dblConvCredit, dblConvNetAmnt, dblConvVATAmnt, dblConvGrossAmnt, dblConvDiscAmnt, dblConvGrossAmnt1);
            }
            // The reader is fully drained and its connection closed before any update is sent.
            sqlDR.Close();
            sqlCnn.Close();
            sqlCnn.Dispose();
            sqlSel.Dispose();

            string strSQLUpdate;
            strSQLUpdate = "UPDATE Journal Set ConvDebit = @ConvDebit,ConvCredit = @ConvCredit,";
            strSQLUpdate = strSQLUpdate + "ConvNetAmount = @ConvNetAmount,ConvVATAmount = @ConvVATAmount,";
            strSQLUpdate = strSQLUpdate + "ConvGrossAmount = @ConvGrossAmount,ConvDiscAmount = @ConvDiscAmount,ConvGrossAmount1=@ConvGrossAmount1 ";
            strSQLUpdate = strSQLUpdate + "Where ID = @ID ";

            SqlConnection sqlCnn2 = new SqlConnection(this.sqlConn.ConnectionString);
            SqlCommand sqlSel2 = new SqlCommand(strSQLUpdate, sqlCnn2);
            if (sqlCnn2.State == ConnectionState.Closed)
            {
                sqlCnn2.Open();
            }
            // On each pass the connection is reopened if closed, the eight parameters are added
            // fresh, the update runs, and the parameters are cleared. The connection is closed
            // again at the end of the pass.
            foreach (DataRow dr in dt.Rows)
            {
                if (sqlCnn2.State == ConnectionState.Closed)
                {
                    sqlCnn2.Open();
                }
                sqlSel2.CommandText = strSQLUpdate;
                sqlSel2.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvDiscAmount", SqlDbType.Float));
                sqlSel2.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));

                // Values come from the buffered table, where Debit, Credit and the rest already
                // hold the converted figures, so each journal line's Conv columns receive them by
                // ID.
                sqlSel2.Parameters["@ID"].Value = this.SetIntegerValue(dr["ID"]);
                sqlSel2.Parameters["@ConvDebit"].Value = this.SetDoubleValue(dr["Debit"]);
                sqlSel2.Parameters["@ConvCredit"].Value = this.SetDoubleValue(dr["Credit"]);
                sqlSel2.Parameters["@ConvNetAmount"].Value = this.SetDoubleValue(dr["NetAmount"]);
                sqlSel2.Parameters["@ConvVATAmount"].Value = this.SetDoubleValue(dr["VATAmount"]);
                sqlSel2.Parameters["@ConvGrossAmount"].Value = this.SetDoubleValue(dr["GrossAmount"]);
                sqlSel2.Parameters["@ConvDiscAmount"].Value = this.SetDoubleValue(dr["DiscAmount"]);
                sqlSel2.Parameters["@ConvGrossAmount1"].Value = this.SetDoubleValue(dr["ConvGrossAmount1"]);
                try
                {
                    sqlSel2.ExecuteNonQuery();
                    sqlSel2.Parameters.Clear();
                }
                catch (SqlException x)
                {
                    // A failing row shows the server message in a message box, nothing is
                    // rethrown, and the loop goes on with the next row.
                    System.Windows.Forms.MessageBox.Show(x.Message);
                    sqlSel2.Parameters.Clear();
                    sqlCnn.Close();
                    sqlCnn.Dispose();
                    sqlSel2.Dispose();
                }
                sqlCnn2.Close();
            }
            sqlCnn.Close();
            sqlCnn.Dispose();
            sqlSel2.Dispose();

            UpdateAllocationForMultiCurrency();
            RecalculateRoundOff();
        }

        /// <summary>
        /// Writes the same Conv columns as UpdateJournal, with simpler currency rules. Only VAT,
        /// Analysis and To lines get a currency, taken from their Master Control line, and all four
        /// transaction types use the inverted rate. ConvGrossAmount1 is the raw gross times a base
        /// rate, which is other than 1 only on Payment lines of a supplier whose currency is not
        /// the default. It returns at once when no supplier is set, runs every update on one
        /// connection, reports failures through ErrorMsg instead of a message box, and does not
        /// call RecalculateRoundOff.
        /// </summary>
        public void UpdateJournal1() {
            if (this.intSupplierID <= 0) return;
            int intNominalID = 0;
            double dblDebit = 0.0,
                    dblCredit = 0.0,
                    dblNetAmnt = 0.0,
                    dblVATAmnt = 0.0,
                    dblGrossAmnt = 0.0,
                    dblDiscAmnt = 0.0,
                    dblConvDebit = 0.0,
                    dblConvCredit = 0.0,
                    dblConvNetAmnt = 0.0,
                    dblConvVATAmnt = 0.0,
                    dblConvGrossAmnt = 0.0,
                    dblConvDiscAmnt = 0.0,
                    dblConvGrossAmnt1 = 0.0;

            int intCurrencyID = 0;
            double dblConvRate = 0;
            DateTime dtTranDate = Convert.ToDateTime(null);
            string strIsBankAcc = "";

            int intTranID = 0;
            bool blnIsMultiCurrency = false;

            int intTranJournalID = 0, intTranSubJournalID = 0;
            string strTranType = "", strTranSubType = "";

            double ConversionRate = 0.0;
            double ConversionRateBase = 0.0;
            int intSupCurrencyID = 0;
            bool blnMultiCurrency = false;
            int intDefaultCurrencyID = 0;
            if (GetFieldValue("Registration", "MultiCurrency") == "Yes")
                blnMultiCurrency = true;
            else
                blnMultiCurrency = false;
            intDefaultCurrencyID = GetDefaultCurrency();

            SqlConnection sqlCnn = new SqlConnection(sqlConn.ConnectionString);
            if (sqlCnn.State != ConnectionState.Closed)
            {
                sqlCnn.Close();
            }
            int intCount = 0;
            SqlDataReader sqlDR = null;
            string strSQL = "";
            strSQL = "SELECT J.ID,J.TranID,J.TranDate,J.TranType,J.TranSubType,";
            strSQL = strSQL + "J.Debit,J.Credit,J.NetAmount,J.VATAmount,J.GrossAmount,J.DiscAmount,N.ID as NominalID,";
            strSQL = strSQL + "S.CurrencyID,J.SupplierID,N.IsBankAcc,N.CurrencyID as BankCurrencyID,";
            strSQL = strSQL + "J.ClientID,C.CurrencyID as ClientCurrencyID,S.CurrencyID as SupplierCurrencyID,J.ConversionRate ";
            strSQL = strSQL + "FROM Journal J ";
            strSQL = strSQL + "LEFT JOIN NominalAnalysis N ON N.ID = J.NominalID ";
            strSQL = strSQL + "LEFT JOIN Supplier S ON S.ID=J.SupplierID ";
            strSQL = strSQL + "LEFT JOIN Client C ON C.ID=J.ClientID ";
            strSQL = strSQL + "Where J.Trantype in ('Purchase Invoice','Purchase Credit Note','Purchase Journal','Payment') ";
            strSQL = strSQL + "And SupplierID=@SupplierID ";
            strSQL = strSQL + "Order by J.TranType,J.TranID,J.ID ";

            if (sqlCnn.State != ConnectionState.Closed)
            {
                sqlCnn.Close();
            }

            sqlCnn.Open();
            SqlCommand sqlSel;
            sqlSel = new SqlCommand(strSQL, sqlCnn);
            sqlSel.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
            sqlSel.Parameters["@SupplierID"].Value = this.intSupplierID;
            sqlDR = sqlSel.ExecuteReader();

            DataTable dt = new DataTable();
            dt.Columns.Add("ID", Type.GetType("System.Int32"));
            dt.Columns.Add("TranID", Type.GetType("System.Int32"));
            dt.Columns.Add("TranType", Type.GetType("System.String"));
            dt.Columns.Add("TranSubType", Type.GetType("System.String"));
            dt.Columns.Add("Debit", Type.GetType("System.Double"));
            dt.Columns.Add("Credit", Type.GetType("System.Double"));
            dt.Columns.Add("NetAmount", Type.GetType("System.Double"));
            dt.Columns.Add("VATAmount", Type.GetType("System.Double"));
            dt.Columns.Add("GrossAmount", Type.GetType("System.Double"));
            dt.Columns.Add("DiscAmount", Type.GetType("System.Double"));
            dt.Columns.Add("ConvGrossAmount1", Type.GetType("System.Double"));

            while (sqlDR.Read())
            {
                strIsBankAcc = sqlDR["IsBankAcc"].ToString();
                strTranType = sqlDR["TranType"].ToString();
                strTranSubType = sqlDR["TranSubType"].ToString();
                // SetIntegerValue gives 0 for DBNull, so a line without a nominal account is
                // still processed.
                intNominalID = this.SetIntegerValue(sqlDR["NominalID"]);

                // Convert.ToInt32 throws on DBNull instead of giving 0, so each journal line read
                // here needs an ID.
                intTranJournalID = Convert.ToInt32(sqlDR["ID"]);
                intCurrencyID = 0;
                blnIsMultiCurrency = false;

                intTranID = 0;
                try
                {
                    intTranID = Convert.ToInt32(sqlDR["TranID"].ToString());
                }
                catch { }

                dblConvRate = this.SetDoubleValue(sqlDR["ConversionRate"]);

                ConversionRate = 1;
                ConversionRateBase = 1;
                if (blnMultiCurrency)
                {
                    try
                    {
                        // All lines outside these subtypes keep currency 0; the checks below
                        // require a positive currency, so those lines stay at rate 1.
                        if (strTranSubType == "VAT" || strTranSubType == "Analysis" || strTranSubType == "To")
                        {
                            blnIsMultiCurrency = true;
                            intCurrencyID = GetCurrencyIDFromMasterControl(intTranID, strTranType);
                        }
                    }
                    catch
                    { }
                    dtTranDate = Convert.ToDateTime(null);
                    try
                    {
                        dtTranDate = Convert.ToDateTime(sqlDR["TranDate"]);
                    }
                    catch
                    { }
                    if (strTranType == "Nominal Journal")
                    {
                        ConversionRate = 1;
                    }
                    else
                    {
                        if (this.intSupplierID > 0 || strIsBankAcc == "Yes" || blnIsMultiCurrency)
                        {
                            // Take a line in currency 3 with default currency 1, a real date, and
                            // GetCurrencyRate returning 1.25: it gets 1 / 1.25 = 0.8, so a net
                            // amount of 50 becomes 40.00. A returned 0 leaves rate 1.
                            if (intCurrencyID != intDefaultCurrencyID && intCurrencyID > 0)
                            {
                                if (dtTranDate != Convert.ToDateTime(null))
                                {
                                    ConversionRate = GetCurrencyRate(intCurrencyID, dtTranDate, dblConvRate);
                                    if (strTranType == "Purchase Invoice" || strTranType == "Purchase Credit Note" || strTranType == "Purchase Journal" || strTranType == "Payment")
                                    {
                                        if (ConversionRate != 0)
                                            ConversionRate = 1 / ConversionRate;
                                    }
                                    if (ConversionRate == 0)
                                        ConversionRate = 1;
                                }
                            }
                        }
                    }

                    // Payment lines take the supplier currency's rate as returned, not inverted,
                    // as their base rate. This needs a supplier currency and a default currency
                    // above 0 that differ, plus a real date. Convert.ToInt32 throws when the
                    // supplier's currency is NULL. Example: a gross of 200 with rate 1.1 gives
                    // ConvGrossAmount1 220.00.
                    if (strTranType == "Payment")
                    {
                        intSupCurrencyID = Convert.ToInt32(sqlDR["SupplierCurrencyID"]);
                        if (intSupCurrencyID != intDefaultCurrencyID)
                        {
                            if (intSupCurrencyID > 0 && intDefaultCurrencyID > 0)
                            {
                                if (dtTranDate != Convert.ToDateTime(null))
                                {
                                    ConversionRateBase = GetCurrencyRate(intSupCurrencyID, dtTranDate, dblConvRate);
                                    if (strTranType == "Payment")
                                    {
                                        if (ConversionRateBase != 0)
                                            ConversionRateBase = 1 * ConversionRateBase;
                                    }
                                    if (ConversionRateBase == 0)
                                        ConversionRateBase = 1;
                                }
                            }
                        }
                    }
                }
                dblDebit = Convert.ToDouble(sqlDR["Debit"]);
                dblCredit = Convert.ToDouble(sqlDR["Credit"]);
                dblNetAmnt = Convert.ToDouble(sqlDR["NetAmount"]);
                dblVATAmnt = Convert.ToDouble(sqlDR["VATAmount"]);
                dblGrossAmnt = Convert.ToDouble(sqlDR["GrossAmount"]);
                dblDiscAmnt = Convert.ToDouble(sqlDR["DiscAmount"]);

                dblConvDebit = Round(dblDebit * ConversionRate, 2);
                dblConvCredit = Round(dblCredit * ConversionRate, 2);
                dblConvNetAmnt = Round(dblNetAmnt * ConversionRate, 2);
                dblConvVATAmnt = Round(dblVATAmnt * ConversionRate, 2);
                dblConvGrossAmnt = Round(dblGrossAmnt * ConversionRate, 2);
                dblConvDiscAmnt = Round(dblDiscAmnt * ConversionRate, 2);

                // For non-payment lines, and whenever multi-currency is off, the base rate stays
                // 1, so ConvGrossAmount1 is just the gross rounded to two places.
                dblConvGrossAmnt1 = Round(dblGrossAmnt * ConversionRateBase, 2);

                dt.Rows.Add(intTranJournalID, intTranID, strTranType, strTranSubType, dblConvDebit, dblConvCredit, dblConvNetAmnt, dblConvVATAmnt, dblConvGrossAmnt, dblConvDiscAmnt, dblConvGrossAmnt1);
            }
            sqlDR.Close();
            sqlCnn.Close();
            sqlCnn.Dispose();
            sqlSel.Dispose();

            int intUpdate = 0;
            // One connection, opened once here, serves every update in the loop.
            SqlConnection sqlCnn1 = new SqlConnection(this.sqlConn.ConnectionString);
            sqlCnn1.Close();
            sqlCnn1.Open();
            SqlCommand sqlSel1 = new SqlCommand();
            sqlSel1.Connection = sqlCnn1;
            foreach (DataRow dr in dt.Rows)
            {
                // The statement and the eight parameters are rebuilt for each row. The collection
                // is cleared after each run on both the success and the failure path, so the
                // command carries only the current row's parameters.
                string strSQLUpdate;
                strSQLUpdate = "UPDATE Journal Set ConvDebit = @ConvDebit,ConvCredit = @ConvCredit,";
                strSQLUpdate = strSQLUpdate + "ConvNetAmount = @ConvNetAmount,ConvVATAmount = @ConvVATAmount,";
                strSQLUpdate = strSQLUpdate + "ConvGrossAmount = @ConvGrossAmount,ConvDiscAmount = @ConvDiscAmount,ConvGrossAmount1=@ConvGrossAmount1 ";
                strSQLUpdate = strSQLUpdate + "Where ID = @ID ";

                sqlSel1.CommandText = strSQLUpdate;
                sqlSel1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlSel1.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Float));
                sqlSel1.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Float));
                sqlSel1.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Float));
                sqlSel1.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Float));
                sqlSel1.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Float));
                sqlSel1.Parameters.Add(new SqlParameter("@ConvDiscAmount", SqlDbType.Float));

                sqlSel1.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Float));

                // The buffered table always holds numbers here, since each row was filled from
                // computed values, so Convert cannot meet a DBNull.
                sqlSel1.Parameters["@ID"].Value = Convert.ToInt32(dr["ID"]);
                sqlSel1.Parameters["@ConvDebit"].Value = Convert.ToDouble(dr["Debit"]);
                sqlSel1.Parameters["@ConvCredit"].Value = Convert.ToDouble(dr["Credit"]);
                sqlSel1.Parameters["@ConvNetAmount"].Value = Convert.ToDouble(dr["NetAmount"]);
                sqlSel1.Parameters["@ConvVATAmount"].Value = Convert.ToDouble(dr["VATAmount"]);
                sqlSel1.Parameters["@ConvGrossAmount"].Value = Convert.ToDouble(dr["GrossAmount"]);
                sqlSel1.Parameters["@ConvDiscAmount"].Value = Convert.ToDouble(dr["DiscAmount"]);

                sqlSel1.Parameters["@ConvGrossAmount1"].Value = Convert.ToDouble(dr["ConvGrossAmount1"]);

                try
                {
                    sqlSel1.ExecuteNonQuery();
                    this.sqlConn.Close();
                    this.sqlTran.Dispose();
                    sqlSel1.Parameters.Clear();
                    sqlSel1.Parameters.Clear();
                }
                catch (SqlException)
                {
                    // On failure the message is recorded and the loop moves on. The parameters are
                    // cleared so the next row can add them again.
                    strErrMsg = "Updating Currency Conversion in Journal Table";
                    sqlSel1.Parameters.Clear();
                }
            }
            sqlSel1.Dispose();
            sqlSel1 = null;
            sqlCnn1.Dispose();
            sqlCnn1 = null;

            // Allocation amounts are refreshed only after every journal line has been sent.
            UpdateAllocationForMultiCurrency();
        }


        /// <summary>
        /// Scales the value by 10 to the power intDigit, rounds it to a whole number with halves
        /// going up, then scales it back. The string round trip passes the scaled value through
        /// default double formatting before rounding. With 0 digits, 12.5 gives Floor(13.0) = 13,
        /// while -12.5 gives Floor(-12.0) = -12, so negative halves move toward zero. With 2
        /// digits, 3.14159 → 314.159 → 314 → 3.14.
        /// </summary>
        public static double Round(double dblVal, int intDigit) {
            double dblTemp = Convert.ToDouble(Convert.ToString((dblVal * Math.Pow(10, intDigit))));

            // The result always equals Floor(x + 0.5). For -7.6: Floor(-7.1) = -8, its Abs is 8,
            // and Sign -1 gives -8. For -0.3: Floor(0.2) = 0, and the sign does not change 0.
            dblTemp = Math.Sign(dblTemp) * Math.Abs(Math.Floor(dblTemp + 0.5));
            return dblTemp / Math.Pow(10, intDigit);
        }

        /// <summary>
        /// Recomputes ConvAmount and ConvDiscount on each Allocation row whose DocID is one of the
        /// supplier's purchase-side journal lines. FillConversionRate runs first. Each allocation
        /// then gets a rate from its currency and date, with GetConversionRate for its AdjID passed
        /// to GetCurrencyRate. Purchase lines use the inverted rate and payments use the rate as
        /// returned. A SqlException from the query ends the method without reporting it, while one
        /// from a single update skips only that row.
        /// </summary>
        private void UpdateAllocationForMultiCurrency() {
            FillConversionRate();
            string strSQL = "";
            int intNominalID = 0;

            double dblAmount = 0.0,
                    dblDiscount = 0.0,
                    dblConvAmount = 0.0,
                    dblConvDiscount = 0.0;

            int intCurrencyID = 0;
            double dblConvRate = 0;
            DateTime dtTranDate = Convert.ToDateTime(null);
            string strIsBankAcc = "";
            int intAdjTranID = 0;
            int intTranID = 0;
            string strTranType = "";
            bool blnIsMultiCurrency = false;
            int intDefaultCurrencyID = 0;

            // Unless the setting is "Yes", the rate stays 1 and ConvAmount and ConvDiscount are
            // only the raw values rounded to two places.
            if (GetFieldValue("Registration", "MultiCurrency") == "Yes")
                blnIsMultiCurrency = true;
            else
                blnIsMultiCurrency = false;

            intDefaultCurrencyID = GetDefaultCurrency();

            SqlConnection sqlCnn = new SqlConnection(sqlConn.ConnectionString);

            if (sqlCnn.State != ConnectionState.Closed)
            {
                sqlCnn.Close();
            }
            SqlDataReader sqlDR = null;

            // The inner join yields one row per allocation that points at a journal line through
            // DocID. A journal line with several allocations is read several times, and a line
            // with none is skipped.
            strSQL = "SELECT J.ID,A.DocID,A.AdjID,J.TranID,J.TranDate,J.TranType,J.TranSubType,";
            strSQL = strSQL + "A.Amount,A.Discount,N.ID as NominalID,";
            strSQL = strSQL + "S.CurrencyID,J.SupplierID,N.IsBankAcc,N.CurrencyID as BankCurrencyID,C.CurrencyID as ClientCurrencyID,J.ClientID,J.ConversionRate ";
            strSQL = strSQL + "FROM Journal J ";
            strSQL = strSQL + "inner join Allocation A on A.Docid=J.ID ";
            strSQL = strSQL + "LEFT JOIN NominalAnalysis N ON N.ID = J.NominalID ";
            strSQL = strSQL + "LEFT JOIN Supplier S ON S.ID=J.SupplierID ";
            strSQL = strSQL + "LEFT JOIN Client C ON C.ID=J.ClientID ";
            strSQL = strSQL + "Where J.Trantype in ('Purchase Invoice','Purchase Journal','Purchase Credit Note','Payment') ";
            strSQL = strSQL + "And J.SupplierID = @SupplierID ";
            strSQL = strSQL + "Order by J.TranType,J.TranID,J.ID ";

            try
            {
                SqlCommand sqlSel = new SqlCommand(strSQL, sqlCnn);
                sqlSel.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlSel.Parameters["@SupplierID"].Value = this.intSupplierID;

                if (sqlCnn.State == ConnectionState.Closed)
                {
                    sqlCnn.Open();
                }
                sqlDR = sqlSel.ExecuteReader();
                double dblConvRateBase = 0;

                while (sqlDR.Read())
                {
                    strIsBankAcc = sqlDR["IsBankAcc"].ToString();
                    strTranType = sqlDR["TranType"].ToString();

                    intNominalID = SetIntegerValue(sqlDR["NominalID"]);

                    intAdjTranID = SetIntegerValue(sqlDR["AdjID"]);
                    // Through the join, DocID equals the journal line's ID; together with AdjID it
                    // selects the Allocation rows to update.
                    intTranID = SetIntegerValue(sqlDR["DocID"]);
                    intCurrencyID = 0;

                    try
                    {
                        // Bank account lines use the bank nominal's currency, and all others use
                        // CurrencyID, which is the supplier's currency from S.CurrencyID. A NULL
                        // value gives 0, which means no conversion.
                        if (strIsBankAcc == "Yes")
                            intCurrencyID = SetIntegerValue(sqlDR["BankCurrencyID"]);
                        else
                            intCurrencyID = SetIntegerValue(sqlDR["CurrencyID"]);
                    }
                    catch
                    { }
                    dtTranDate = Convert.ToDateTime(null);
                    try
                    {
                        // A NULL or invalid date becomes 0001-01-01, which counts as no date below
                        // and keeps the rate at 1.
                        dtTranDate = SetDateTimeValue(sqlDR["TranDate"]);
                    }
                    catch
                    { }

                    dblConvRate = 1;
                    if (blnIsMultiCurrency)
                    {
                        // The rate GetCurrencyRate receives here comes from the allocation's
                        // AdjID, not from the journal line's stored ConversionRate.
                        dblConvRateBase = GetConversionRate(intAdjTranID); 
                        if (this.intSupplierID > 0 || strIsBankAcc == "Yes")
                        {
                            if (intCurrencyID != intDefaultCurrencyID && intCurrencyID > 0)
                            {
                                if (dtTranDate != Convert.ToDateTime(null))
                                {
                                    dblConvRate = GetCurrencyRate(intCurrencyID, dtTranDate, dblConvRateBase);
                                    // With a returned rate of 1.25, an invoice allocation of 100
                                    // becomes 100 × 0.8 = 80.00, while a payment allocation of 100
                                    // becomes 125.00.
                                    if (strTranType == "Purchase Invoice" || strTranType == "Purchase Credit Note" || strTranType == "Purchase Journal" || strTranType == "Bank Transfer")
                                    {
                                        if (dblConvRate != 0)
                                            dblConvRate = 1 / dblConvRate;
                                    }
                                    else if (strTranType == "Payment")
                                    {
                                        if (dblConvRate != 0)
                                            dblConvRate = 1 * dblConvRate;
                                    }
                                    if (dblConvRate == 0)
                                        dblConvRate = 1;
                                }
                            }
                        }
                    }

                    dblAmount = SetDoubleValue(sqlDR["Amount"]);
                    dblDiscount = SetDoubleValue(sqlDR["Discount"]);

                    dblConvAmount = Round(dblAmount * dblConvRate, 2);
                    dblConvDiscount = Round(dblDiscount * dblConvRate, 2);

                    // Update In Amount
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                    // Each Allocation row with this AdjID and DocID pair receives the same
                    // converted amount and discount.
                    string sqlUpdate = "UPDATE Allocation Set ConvAmount = @ConvAmount,ConvDiscount = @ConvDiscount ";
                    sqlUpdate = sqlUpdate + "Where AdjID = @ID and DocID = @DocID ";
                    SqlCommand sqlmScal1 = new SqlCommand(sqlUpdate, sqlConn);
                    sqlmScal1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlmScal1.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlmScal1.Parameters["@ID"].Value = intAdjTranID;
                    sqlmScal1.Parameters["@DocID"].Value = intTranID;
                    sqlmScal1.Parameters.Add(new SqlParameter("@ConvAmount", SqlDbType.Float));
                    sqlmScal1.Parameters.Add(new SqlParameter("@ConvDiscount", SqlDbType.Float));
                    sqlmScal1.Parameters["@ConvAmount"].Value = dblConvAmount;
                    sqlmScal1.Parameters["@ConvDiscount"].Value = dblConvDiscount;
                    try
                    {
                        sqlmScal1.ExecuteNonQuery();
                    }
                    catch (SqlException) { }
                }
                sqlDR.Close();
                sqlCnn.Close();
                sqlCnn.Dispose();
                sqlSel.Dispose();
            }
            catch (SqlException Ex)
            {
                string strError = Ex.Message;
            }
        }

        /// <summary>
        /// True only for 0001-01-01 00:00:00, the value that SetDateTimeValue and
        /// Convert.ToDateTime(null) give for a missing date. Milliseconds are not checked, so
        /// 0001-01-01 00:00:00.5 also counts as blank.
        /// </summary>
        public static bool IsBlankDate(DateTime dt) {
            if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1 && dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 0001-01-01 when the value cannot be converted, for example DBNull or a string
        /// that is not a date, so callers can treat that date as missing.
        /// </summary>
        private DateTime SetDateTimeValue(object Val) {
            DateTime Dt = new DateTime(1, 1, 1);
            try
            {
                Dt = Convert.ToDateTime(Val);
            }
            catch { }
            return Dt;
        }

        /// <summary>
        /// Convert.ToInt32 accepts numbers and numeric strings and rounds fractions to the nearest
        /// even integer, so 2.5 gives 2 and 3.5 gives 4. DBNull, text such as "abc" or "2.5", and
        /// out-of-range values give 0.
        /// </summary>
        private int SetIntegerValue(object Val) {
            int Int = 0;
            try
            {
                Int = Convert.ToInt32(Val);
            }
            catch { }
            return Int;
        }

        /// <summary>
        /// DBNull and non-numeric text give 0.0, so a missing stored rate reads as 0.
        /// </summary>
        private double SetDoubleValue(object Val) {
            double Dbl = 0.0;
            try
            {
                Dbl = Convert.ToDouble(Val);
            }
            catch { }
            return Dbl;
        }

        /// <summary>
        /// Returns the currency of the Master Control line for this transaction and the current
        /// supplier: the nominal's currency when that nominal is a bank account, otherwise the
        /// supplier's. It returns 0 when intTranID is 0 or less, when no line matches, when the
        /// currency is NULL, or when the query fails. If several lines match, the last one read
        /// wins. Because of the inner join on NominalAnalysis, a Master Control line without a
        /// nominal is never found.
        /// </summary>
        private int GetCurrencyIDFromMasterControl(int intTranID, string strTranType) {
            if (intTranID <= 0)
            {
                return 0;
            }
            string strSQL = "";

            strSQL = "Select Case when IsBankAcc ='Yes' then N.CurrencyID else S.CurrencyID end as CurrencyID from Journal J ";
            strSQL = strSQL + "Inner Join NominalAnalysis N  on J.NominalID=N.ID ";
            strSQL = strSQL + "Left Join Supplier S  on J.SupplierID=S.ID ";
            strSQL = strSQL + "where J.TranID=@TranID and J.TranType=@TranType ";
            strSQL = strSQL + "and TranSubType='Master Control' and SupplierID=@SupplierID ";

            SqlConnection sqlCnn = new SqlConnection(this.sqlConn.ConnectionString);
            SqlCommand sqlSelJournal = new SqlCommand();
            sqlSelJournal.CommandText = strSQL;
            sqlSelJournal.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            sqlSelJournal.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
            sqlSelJournal.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));

            sqlSelJournal.Parameters["@TranID"].Value = intTranID;
            sqlSelJournal.Parameters["@TranType"].Value = strTranType;
            sqlSelJournal.Parameters["@SupplierID"].Value = this.intSupplierID;

            // A connection of its own is opened for this lookup and closed before the result is
            // returned.
            sqlSelJournal.Connection = sqlCnn;
            try
            {
                sqlCnn.Open();
                SqlDataReader sqlDR = null;
                sqlDR = sqlSelJournal.ExecuteReader();
                int intCurrencyID = 0;
                while (sqlDR.Read())
                {
                    try
                    {
                        intCurrencyID = Convert.ToInt32(sqlDR["CurrencyID"]);
                    }
                    catch
                    {
                        intCurrencyID = 0;
                    }
                }
                sqlDR.Close();
                sqlCnn.Close();
                sqlCnn.Dispose();
                sqlSelJournal.Dispose();
                return intCurrencyID;
            }
            catch
            {
                sqlSelJournal.Dispose();
                return 0;
            }
        }
    }
}
