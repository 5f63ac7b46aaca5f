/*
 * Recalculates the currency-converted amounts of a receipt's journal lines and allocations, and
 * moves rounding leftovers onto one Analysis row and one Control row so the totals agree. It also
 * rebuilds WIP and Journal allocation totals for one parent client, client and job, deletes the
 * client payments linked to a receipt, issues the next lodgement number from the TOKEN table, and
 * reads a receipt's VAT date. RecalculateConvertedAmount and RecalculateJournalAllocAmount run
 * their commands on this.Connection inside SaveTran, so the caller sets up that transaction.
 * GetNextLodgementNumber opens its own transaction on sqlConn and passes SaveComm to
 * GetLastLodgementToken, LodgementExists and UpdateToken, which run on whatever connection and
 * transaction that command carries. Only SqlException is caught. Its text goes into ErrorMsg or
 * strErrMsg, and the method returns a default value instead of throwing.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;


namespace VelroZo
{
    public partial class Receipt
    {
        /// <summary>
        /// Takes the ID of one receipt journal row and looks up its TranID. It then rewrites the
        /// converted columns of every receipt row in that transaction using dblCurrencyFactor, and
        /// dblClientCurrencyFactor for ConvGrossAmount1. After that it pushes rounding gaps onto an
        /// Analysis row and a Control row and rescales the receipt's Allocation rows. All commands
        /// share sqlCom1 on this.Connection within SaveTran.
        /// </summary>
        public void RecalculateConvertedAmount(int _AdJID)
        {
            string strSQLString = "";
            double dblTotalDebits = 0;
            double dblTotalCredits = 0;
            double dblDiffAmount = 0;
            int intRecID = 0;
            int intTranID = 0;
            SqlDataReader sqlR = null;

            // The wait cursor stays on for the whole run and is set back to the default in both
            // the success path and the catch.
            Cursor.Current = Cursors.WaitCursor;

            // A factor of zero or below is replaced by 1, so converted values equal the originals.
            // For example, -0.5 becomes 1 and a debit of 80 converts to 80.
            if (dblCurrencyFactor <= 0)
                dblCurrencyFactor = 1;

            try
            {
                SqlCommand sqlCom1 = new SqlCommand();
                sqlCom1.Connection = this.Connection;
                sqlCom1.Transaction = SaveTran;

                // Rows are buffered in a DataTable because the reader has to be closed before the
                // same connection can run the per-row UPDATEs below.
                DataTable dtTemp = new DataTable();
                dtTemp.Columns.Add("ID", Type.GetType("System.Int32")); 
                dtTemp.Columns.Add("Debit", Type.GetType("System.Double")); 
                dtTemp.Columns.Add("Credit", Type.GetType("System.Double")); 
                dtTemp.Columns.Add("NetAmount", Type.GetType("System.Double"));
                dtTemp.Columns.Add("VATAmount", Type.GetType("System.Double"));

                sqlCom1.Parameters.Clear();
                // Maps the passed row ID to its TranID. If more than one row matched, the last one
                // read would win.
                strSQLString = "Select TranID From Journal Where TranType='Receipt' and ID=@ID";
                sqlCom1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCom1.Parameters["@ID"].Value = _AdJID;
                sqlCom1.CommandText = strSQLString;
                sqlR = sqlCom1.ExecuteReader();
                while (sqlR.Read())
                {
                    intTranID = SetIntegerValue(sqlR["TranID"].ToString());
                }
                sqlR.Close();

                // With no matching receipt row, or a TranID of 0, the method stops here and
                // nothing is updated.
                if (!(intTranID > 0)) return;

                sqlCom1.Parameters.Clear();
                strSQLString = "Select ID, Debit, Credit, NetAmount, VatAmount From Journal Where TranType='Receipt' and TranID=@TranID";
                sqlCom1.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlCom1.Parameters["@TranID"].Value = intTranID;
                sqlCom1.CommandText = strSQLString;
                sqlR = sqlCom1.ExecuteReader();

                DataRow dr;
                while (sqlR.Read())
                {
                    dr = dtTemp.NewRow();
                    dr["ID"] = SetIntegerValue(sqlR["ID"].ToString());
                    dr["Debit"] = SetDoubleValue(sqlR["Debit"].ToString());
                    dr["Credit"] = SetDoubleValue(sqlR["Credit"].ToString());
                    dr["NetAmount"] = SetDoubleValue(sqlR["NetAmount"].ToString());
                    dr["VATAmount"] = SetDoubleValue(sqlR["VATAmount"].ToString());
                    dtTemp.Rows.Add(dr);
                }
                sqlR.Close();

                int intRecordID = 0;
                double dblDebit = 0;
                double dblCredit = 0;
                double dblNetAmount = 0;
                double dblVATAmount = 0;
                double dblGrossAmount = 0;

                // Each buffered row gets its own UPDATE keyed by its ID. The parameters are
                // cleared and rebuilt on every pass.
                foreach (DataRow dataRow in dtTemp.Rows)
                {
                    dr = dataRow;

                    intRecordID = 0;
                    dblDebit = 0;
                    dblCredit = 0;
                    dblNetAmount = 0;
                    dblVATAmount = 0;

                    intRecordID = SetIntegerValue(dr["ID"].ToString());
                    dblDebit = SetDoubleValue(dr["Debit"].ToString());
                    dblCredit = SetDoubleValue(dr["Credit"].ToString());
                    dblNetAmount = SetDoubleValue(dr["NetAmount"].ToString());
                    dblVATAmount = SetDoubleValue(dr["VATAmount"].ToString());

                    strSQLString = "Update Journal Set ConvDebit=@ConvDebit, ConvCredit=@ConvCredit,";
                    strSQLString += "ConvNetAmount=@ConvNetAmount, ConvVATAmount=@ConvVATAmount,";
                    strSQLString += "ConvGrossAmount=@ConvGrossAmount, ConvGrossAmount1=@ConvGrossAmount1 Where ID=@ID";

                    sqlCom1.Parameters.Clear();
                    sqlCom1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvGrossAmount", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvGrossAmount1", SqlDbType.Decimal));
                    sqlCom1.Parameters["@ID"].Value = intRecordID;
                    // Each converted value is the original times the factor, rounded to 2 places.
                    // For example, a debit of 80 with a factor of 1.25 gives a ConvDebit of 100.
                    sqlCom1.Parameters["@ConvDebit"].Value = Round(dblDebit * dblCurrencyFactor, 2);
                    sqlCom1.Parameters["@ConvCredit"].Value = Round(dblCredit * dblCurrencyFactor, 2);
                    sqlCom1.Parameters["@ConvNetAmount"].Value = Round(dblNetAmount * dblCurrencyFactor, 2);
                    sqlCom1.Parameters["@ConvVATAmount"].Value = Round(dblVATAmount * dblCurrencyFactor, 2);
                    dblGrossAmount = 0;
                    // Gross is net plus VAT in the original currency, rounded before it is
                    // converted. For example, net 100 and VAT 23 give 123. With a factor of 0.8
                    // that gives ConvGrossAmount 98.4, and with a client factor of 1.1 it gives
                    // ConvGrossAmount1 135.3.
                    dblGrossAmount = Round(dblNetAmount + dblVATAmount, 2);
                    sqlCom1.Parameters["@ConvGrossAmount"].Value = Round(dblGrossAmount * dblCurrencyFactor, 2);
                    sqlCom1.Parameters["@ConvGrossAmount1"].Value = Round(dblGrossAmount * dblClientCurrencyFactor, 2);
                    sqlCom1.CommandText = strSQLString;
                    sqlCom1.ExecuteNonQuery();
                }
                dtTemp.Dispose();
                dtTemp = null;

                // Master Control rows are left out, so the balance check compares only the detail
                // lines of the receipt.
                strSQLString = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit ";
                strSQLString += "From Journal Where TranType='Receipt' and TranID=@TranID ";
                strSQLString += "and TranSubType<>'Master Control'";
                sqlCom1.Parameters.Clear();
                sqlCom1.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlCom1.Parameters["@TranID"].Value = intTranID;
                sqlCom1.CommandText = strSQLString;
                sqlR = sqlCom1.ExecuteReader();
                while (sqlR.Read())
                {
                    dblTotalDebits = SetDoubleValue(sqlR["TotalDebit"].ToString());
                    dblTotalCredits = SetDoubleValue(sqlR["TotalCredit"].ToString());
                }
                sqlR.Close();

                // Any gap at all between the converted debit and credit totals, even 0.01,
                // triggers the adjustment below.
                if (dblTotalDebits != dblTotalCredits)
                {
                    // Credits minus debits is added onto ConvDebit. For example, debits of 100.01
                    // and credits of 100.00 give -0.01, which brings the debits back to 100.00.
                    dblDiffAmount = dblTotalCredits - dblTotalDebits;
                    dblDiffAmount = Round(dblDiffAmount, 2);

                    strSQLString = "";
                    // The parameters were not cleared after the sum query, so @TranID still
                    // carries intTranID for this lookup.
                    strSQLString = "Select ID from Journal Where TranType='Receipt' ";
                    strSQLString += "and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
                    sqlCom1.CommandText = strSQLString;
                    sqlR = sqlCom1.ExecuteReader();
                    // With ORDER BY ID DESC and the break, the highest-ID Analysis row is the one
                    // that takes the difference.
                    while (sqlR.Read())
                    {
                        intRecID = SetIntegerValue(sqlR["ID"].ToString());
                        break;
                    }
                    sqlR.Close();

                    strSQLString = "";
                    // @ID and @ConvDebit are appended to a collection that still holds @TranID,
                    // and the statement uses only the two new ones. If no Analysis row was found,
                    // intRecID stays 0 and the WHERE matches only a row whose ID is 0.
                    strSQLString = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit Where ID=@ID";
                    sqlCom1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlCom1.Parameters["@ID"].Value = intRecID;
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    sqlCom1.Parameters["@ConvDebit"].Value = dblDiffAmount;
                    sqlCom1.CommandText = strSQLString;
                    sqlCom1.ExecuteNonQuery();
                }

                strSQLString = "";
                sqlCom1.Parameters.Clear();

                // Sums the converted columns of the Control rows. The next query sums the Master
                // Control rows, and any gap between the two is moved onto a Control row.
                strSQLString = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQLString += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQLString += "Where TranType='Receipt' and TranID=@TranID and TranSubType='Control'";

                sqlCom1.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlCom1.Parameters["@TranID"].Value = intTranID;
                sqlCom1.CommandText = strSQLString;
                sqlR = sqlCom1.ExecuteReader();

                double dblRoundMain_Debit = 0;
                double dblRoundMain_Credit = 0;
                double dblRoundMain_Net = 0;
                double dblRoundMain_VAT = 0;

                while (sqlR.Read())
                {
                    dblRoundMain_Debit = SetDoubleValue(sqlR["TotalDebit"].ToString());
                    dblRoundMain_Credit = SetDoubleValue(sqlR["TotalCredit"].ToString());
                    dblRoundMain_Net = SetDoubleValue(sqlR["TotalNet"].ToString());
                    dblRoundMain_VAT = SetDoubleValue(sqlR["TotalVAT"].ToString());
                }
                // Both sets of sums are rounded to 2 places so that the inequality tests below
                // compare cent values.
                dblRoundMain_Debit = Round(dblRoundMain_Debit, 2);
                dblRoundMain_Credit = Round(dblRoundMain_Credit, 2);
                dblRoundMain_Net = Round(dblRoundMain_Net, 2);
                dblRoundMain_VAT = Round(dblRoundMain_VAT, 2);

                sqlR.Close();

                strSQLString = "";
                sqlCom1.Parameters.Clear();

                strSQLString = "Select Sum(ConvDebit) as TotalDebit, Sum(ConvCredit) as TotalCredit,";
                strSQLString += "Sum(ConvNetAmount) as TotalNet, Sum(ConvVATAmount) as TotalVAT From Journal ";
                strSQLString += "Where TranType='Receipt' and TranID=@TranID and TranSubType='Master Control'";

                sqlCom1.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlCom1.Parameters["@TranID"].Value = intTranID;
                sqlCom1.CommandText = strSQLString;
                sqlR = sqlCom1.ExecuteReader();

                while (sqlR.Read())
                {
                    // dblTotalDebits, dblTotalCredits, dblNetAmount and dblVATAmount are reused
                    // here to hold the Master Control totals, because their earlier values are no
                    // longer needed.
                    dblTotalDebits = SetDoubleValue(sqlR["TotalDebit"].ToString());
                    dblTotalCredits = SetDoubleValue(sqlR["TotalCredit"].ToString());
                    dblNetAmount = SetDoubleValue(sqlR["TotalNet"].ToString());
                    dblVATAmount = SetDoubleValue(sqlR["TotalVAT"].ToString());
                }
                dblTotalDebits = Round(dblTotalDebits, 2);
                dblTotalCredits = Round(dblTotalCredits, 2);
                dblNetAmount = Round(dblNetAmount, 2);
                dblVATAmount = Round(dblVATAmount, 2);

                sqlR.Close();

                double dblUpdateDebit = 0;
                double dblUpdateCredit = 0;
                double dblUpdateNet = 0;
                double dblUpdateVAT = 0;

                // Each delta is the Master Control total minus the Control total. For example, a
                // Master debit of 240.00 against Control debits of 239.98 gives +0.02.
                if (dblTotalDebits != dblRoundMain_Debit)
                    dblUpdateDebit = dblTotalDebits - dblRoundMain_Debit;
                if (dblTotalCredits != dblRoundMain_Credit)
                    dblUpdateCredit = dblTotalCredits - dblRoundMain_Credit;
                if (dblNetAmount != dblRoundMain_Net)
                    dblUpdateNet = dblNetAmount - dblRoundMain_Net;
                if (dblVATAmount != dblRoundMain_VAT)
                    dblUpdateVAT = dblVATAmount - dblRoundMain_VAT;

                // When all four totals already match, the Control rows are left untouched.
                if (dblUpdateDebit != 0 || dblUpdateCredit != 0 || dblUpdateNet != 0 || dblUpdateVAT != 0)
                {
                    strSQLString = "";
                    sqlCom1.Parameters.Clear();
                    strSQLString = "Select ID From Journal Where TranType='Receipt' and ";
                    strSQLString += "TranID=@TranID and TranSubType='Control' Order By ID DESC";

                    sqlCom1.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlCom1.Parameters["@TranID"].Value = intTranID;
                    sqlCom1.CommandText = strSQLString;
                    sqlR = sqlCom1.ExecuteReader();

                    int intControlID = 0;

                    // There is no break, so the row kept is the last one read. Under DESC order
                    // that is the lowest-ID Control row.
                    while (sqlR.Read())
                    {
                        intControlID = SetIntegerValue(sqlR["ID"].ToString());
                    }
                    sqlR.Close();

                    strSQLString = "";
                    sqlCom1.Parameters.Clear();

                    // The deltas are added to the existing values. Once the row is found, the
                    // Control sums equal the Master Control totals; in the example, 239.98 + 0.02
                    // = 240.00.
                    strSQLString = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit,";
                    strSQLString += "ConvCredit=ConvCredit+@ConvCredit,";
                    strSQLString += "ConvNetAmount=ConvNetAmount+@ConvNetAmount,";
                    strSQLString += "ConvVATAmount=ConvVATAmount+@ConvVATAmount ";
                    strSQLString += "Where TranType='Receipt' and ";
                    strSQLString += "TranID=@TranID and ID=@ID";

                    sqlCom1.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                    sqlCom1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvDebit", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvCredit", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvNetAmount", SqlDbType.Decimal));
                    sqlCom1.Parameters.Add(new SqlParameter("@ConvVATAmount", SqlDbType.Decimal));
                    sqlCom1.Parameters["@TranID"].Value = intTranID;
                    sqlCom1.Parameters["@ID"].Value = intControlID;
                    sqlCom1.Parameters["@ConvDebit"].Value = dblUpdateDebit;
                    sqlCom1.Parameters["@ConvCredit"].Value = dblUpdateCredit;
                    sqlCom1.Parameters["@ConvNetAmount"].Value = dblUpdateNet;
                    sqlCom1.Parameters["@ConvVATAmount"].Value = dblUpdateVAT;
                    sqlCom1.CommandText = strSQLString;
                    sqlCom1.ExecuteNonQuery();
                }

                // Rescales the Allocation rows whose AdjID equals the passed row ID, not the
                // TranID. The new values come from their unconverted Amount and Discount times
                // dblCurrencyFactor, with no rounding in code.
                strSQLString = "Update Allocation Set ConvAmount=Amount*@Conv,";
                strSQLString += "ConvDiscount=Discount*@Conv ";
                strSQLString += "Where ADJTranType='Receipt' and ";
                strSQLString += "AdjID=@ID";
                sqlCom1.Parameters.Clear();
                sqlCom1.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlCom1.Parameters.Add(new SqlParameter("@Conv", SqlDbType.Decimal));
                sqlCom1.Parameters["@ID"].Value = _AdJID;
                sqlCom1.Parameters["@Conv"].Value = dblCurrencyFactor;
                sqlCom1.CommandText = strSQLString;
                sqlCom1.ExecuteNonQuery();

                Cursor.Current = Cursors.Default;
                sqlCom1.Dispose();
            }
            catch (SqlException ex)
            {
                // Closing an open reader here frees the connection for later commands on it.
                this.ErrorMsg = ex.ToString();
                if (sqlR != null)
                    sqlR.Close();
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Reads the Master Control receipt row with ID intRecID. It deletes each client payment
        /// listed in that row's comma-separated ClientACCRefID, then passes ClientBankID and
        /// GrossAmount to BankMaster.UpdateBalance. The deletes and the balance update each use a
        /// new connection opened from objSQlComm's connection string, not objSQlComm's own
        /// connection. When ClientBankID is null or 0, nothing happens after the read.
        /// </summary>
        private void DeleteClientPayments(SqlCommand objSQlComm, int intRecID)
        {
            objSQlComm.Parameters.Clear();
            SqlDataReader objReader = null;
            string strClientRefID = "";
            int intClientBankID = 0;
            double dblGrossAmount = 0;

            try
            {
                string strSQLString = "Select ID, ClientBankID, ClientACCRefID, GrossAmount FROM JOURNAL WHERE ID = @ID AND TRANTYPE = 'Receipt' and TranSubType='Master Control'";
                objSQlComm.CommandText = strSQLString;
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = intRecID;
                objReader = objSQlComm.ExecuteReader();
                while (objReader.Read())
                {
                    // A null column leaves its default of "", 0 or 0 in place.
                    if (objReader["ClientACCRefID"] != DBNull.Value)
                    {
                        strClientRefID = objReader["ClientACCRefID"].ToString();
                    }
                    if (objReader["ClientBankID"] != DBNull.Value)
                    {
                        intClientBankID = SetIntegerValue(objReader["ClientBankID"].ToString());
                    }
                    if (objReader["GrossAmount"] != DBNull.Value)
                    {
                        dblGrossAmount = SetDoubleValue(objReader["GrossAmount"].ToString());
                    }
                }
                objReader.Close();

                // For example, "14,15," splits into "14", "15" and "". The empty entry is skipped,
                // and an empty ClientACCRefID yields a single empty entry, so no deletes happen.
                string[] arrClientRefIDs = strClientRefID.Split(',');
                int intClientRefID = 0;
                foreach (string strClientRefIDs in arrClientRefIDs)
                {
                    if (strClientRefIDs != "")
                    {
                        if (intClientBankID > 0)
                        {
                            intClientRefID = SetIntegerValue(strClientRefIDs);

                            ClientPayments objClientPayments = new ClientPayments();
                            SqlConnection sqlConn = new SqlConnection(objSQlComm.Connection.ConnectionString);
                            sqlConn.Open();
                            objClientPayments.Connection = sqlConn;
                            objClientPayments.ID = intClientRefID;
                            // The result of DeleteClientPayments is not checked; the loop moves on
                            // either way.
                            if (objClientPayments.DeleteClientPayments())
                            { }
                            sqlConn.Close();
                            sqlConn.Dispose();
                            sqlConn = null;
                        }
                    }
                }
                // The balance update runs whenever a bank ID was found, even when no payment IDs
                // were listed.
                if (intClientBankID > 0)
                {
                    SqlConnection sqlConn = new SqlConnection(objSQlComm.Connection.ConnectionString);
                    sqlConn.Open();
                    BankMaster objBankMaster = new BankMaster();
                    objBankMaster.Connection = sqlConn;
                    objBankMaster.InitDatabaseFields();
                    objBankMaster.UpdateBalance(true, intClientBankID, dblGrossAmount);
                    sqlConn.Close();
                    sqlConn.Dispose();
                    sqlConn = null;
                }
            }
            catch (SqlException ex)
            {
                this.ErrorMsg = ex.ToString();
                objSQlComm.Dispose();
            }
        }
        /// <summary>
        /// Reads LASTLODGEMENTNO from TOKEN using the caller's command and transaction. If several
        /// rows exist, the last one read wins. A null or blank value gives 0, and so does a
        /// SqlException, whose message is left in strErrMsg.
        /// </summary>
        private int GetLastLodgementToken(SqlCommand objSQlComm)
        {
            int intTokenValue = 0;
            objSQlComm.Parameters.Clear();

            Cursor.Current = Cursors.WaitCursor;
            string strSQLCommand = "SELECT LASTLODGEMENTNO FROM TOKEN";

            try
            {
                objSQlComm.CommandText = strSQLCommand;
                SqlDataReader objReader = null;
                objReader = objSQlComm.ExecuteReader();
                while (objReader.Read())
                {
                    // A DBNull column gives an empty string from ToString, so a null token is read
                    // as 0.
                    if (objReader["LASTLODGEMENTNO"].ToString() == "")
                    {
                        intTokenValue = 0;
                    }
                    else
                    {
                        intTokenValue = SetIntegerValue(objReader["LASTLODGEMENTNO"].ToString());
                    }
                }
                objReader.Close();
                Cursor.Current = Cursors.Default;
                return intTokenValue;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return 0;
            }
        }
        /// <summary>
        /// Writes TokenValue into LASTLODGEMENTNO. With no WHERE clause, every row of TOKEN gets
        /// the value. A SqlException is recorded in ErrorMsg and not rethrown, so the caller
        /// carries on.
        /// </summary>
        private void UpdateToken(SqlCommand objSQlComm, int TokenValue)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQLCommand = "UPDATE TOKEN SET LASTLODGEMENTNO = @LASTLODGEMENTNO";

                objSQlComm.CommandText = strSQLCommand;
                objSQlComm.Parameters.Add(new SqlParameter("@LASTLODGEMENTNO", SqlDbType.Int));
                objSQlComm.Parameters["@LASTLODGEMENTNO"].Value = TokenValue;
                objSQlComm.ExecuteNonQuery();
            }
            catch (SqlException ex)
            {
                this.ErrorMsg = ex.ToString();
            }
        }
        /// <summary>
        /// Returns true when at least one receipt row has DOCNO equal to strLodgDoc and YEARFLAG
        /// 'C'. On a SqlException it returns false, so the caller treats the number as free.
        /// </summary>
        private bool LodgementExists(SqlCommand objSQlComm, string strLodgDoc)
        {
            bool blnExists = false;
            objSQlComm.Parameters.Clear();

            Cursor.Current = Cursors.WaitCursor;

            string strSQLCommand = "SELECT ID FROM JOURNAL WHERE DOCNO = @DOCNO AND TRANTYPE = 'Receipt' AND YEARFLAG = 'C' ";

            try
            {
                objSQlComm.CommandText = strSQLCommand;
                objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
                objSQlComm.Parameters["@DOCNO"].Value = strLodgDoc;

                SqlDataReader objReader = null;
                objReader = objSQlComm.ExecuteReader();
                while (objReader.Read())
                {
                    blnExists = true;
                }
                objReader.Close();
                Cursor.Current = Cursors.Default;
                return blnExists;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Returns LodgPrefix followed by the next lodgement number, zero-padded to intLodgDigits,
        /// and stores that number in TOKEN. The read, the existence checks and the writes all run
        /// inside one transaction on sqlConn through SaveComm. On a SqlException it rolls back and
        /// returns an empty string.
        /// </summary>
        public string GetNextLodgementNumber(string LodgPrefix, int intLodgStart, int intLodgDigits)
        {
            SqlTransaction objTran = null;
            SaveComm = new SqlCommand();

            try
            {
                // Closing first means the connection is opened fresh before the transaction
                // begins, whatever state it was in.
                sqlConn.Close();
                sqlConn.Open();
                objTran = sqlConn.BeginTransaction("SampleTransaction");
                SaveComm.Connection = sqlConn;
                SaveComm.Transaction = objTran;

                int intLodgeDocNoToken = 0;
                string strLodgDocNo = "";

                string strLodgeDocNo = "";

                intLodgeDocNoToken = GetLastLodgementToken(SaveComm);

                // The stored value is raised to intLodgStart if it is lower, and otherwise
                // incremented. For example, with a start of 1000, a stored 0 gives 1000 and a
                // stored 1005 gives 1006.
                if (intLodgeDocNoToken < intLodgStart)
                    intLodgeDocNoToken = intLodgStart;
                else
                    intLodgeDocNoToken = intLodgeDocNoToken + 1;

                string strPrefix = "";

                // Builds a string of intLodgDigits zeros that is used for left padding.
                for (int i = 1; i <= intLodgDigits; i++)
                {
                    strPrefix += '0';
                }

                string strDocMask = "";

                // Padding keeps the last intLodgDigits characters. For example, with 5 digits,
                // token 42 gives "0000042" and then "00042". Token 123456 is already longer than
                // 5, so it is used as is and never cut short.
                if (intLodgDigits > intLodgeDocNoToken.ToString().Length)
                {
                    strDocMask = strPrefix + intLodgeDocNoToken.ToString();
                    strLodgeDocNo = strDocMask.Substring(strDocMask.Length - intLodgDigits, intLodgDigits);
                }
                else
                    strLodgeDocNo = intLodgeDocNoToken.ToString();

                // For example, the prefix "RC" with "00042" gives "RC00042".
                strLodgDocNo = LodgPrefix + strLodgeDocNo;

                // Each pass moves on to the next number and stores it, so a number already used
                // as a current-year receipt DocNo is skipped.
                while (LodgementExists(SaveComm, strLodgDocNo))
                {
                    intLodgeDocNoToken = intLodgeDocNoToken + 1;
                    if (intLodgDigits > intLodgeDocNoToken.ToString().Length)
                    {
                        strDocMask = strPrefix + intLodgeDocNoToken.ToString();
                        strLodgeDocNo = strDocMask.Substring(strDocMask.Length - intLodgDigits, intLodgDigits);
                    }
                    else
                        strLodgeDocNo = intLodgeDocNoToken.ToString();

                    strLodgDocNo = LodgPrefix + strLodgeDocNo;

                    UpdateToken(SaveComm, intLodgeDocNoToken);
                }

                // The final number is stored even when the first candidate was free and the loop
                // never ran.
                UpdateToken(SaveComm, intLodgeDocNoToken);

                // Committing makes the stored token permanent together with the number being
                // returned.
                objTran.Commit();
                return strLodgDocNo;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                if (objTran != null)
                {
                    // Rolling back by the name given at BeginTransaction undoes any token writes
                    // made in this call.
                    objTran.Rollback("SampleTransaction");
                    objTran.Dispose();
                }
                SaveComm.Dispose();
                sqlConn.Close();
                return "";
            }
        }
        /// <summary>
        /// Rebuilds allocated and discount amounts on WIP rows for one parent client, client and
        /// job from the Allocation table. It then adds the per-journal totals onto Journal. On a
        /// SqlException it leaves the message in ErrorMsg, rolls SaveTran back, closes the
        /// connection and returns false.
        /// </summary>
        public bool RecalculateJournalAllocAmount(int intPCID, int intCID, int intJID)
        {
            try
            {
                // Uses this.Connection and SaveTran, just as RecalculateConvertedAmount does.
                SqlCommand sqlCom1 = new SqlCommand("", this.Connection);
                sqlCom1.Transaction = SaveTran;
                sqlCom1.Parameters.Clear();
                // The three parameters are set once and stay on the command for every statement
                // below, including the ones that do not reference them.
                sqlCom1.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int)).Value = intPCID;
                sqlCom1.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int)).Value = intCID;
                sqlCom1.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int)).Value = intJID;

                Application.DoEvents();
                //Clear alloc amounts
                string strSQLCommand = "UPDATE WIP Set AllocAmount = 0, AllocDisc = 0, Balance = 0, DiscAmount = 0 ";
                // WIP rows for this parent client, client and job are zeroed first, except Time,
                // Expense and Journal rows. Any row that matches no allocation below therefore
                // ends at 0.
                strSQLCommand += "WHERE TranType NOT IN ('Time','Expense','Journal') ";
                strSQLCommand += "and ParentClientID=@ParentClientID and ClientID=@ClientID and JobID=@JobID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();
                Application.DoEvents();

                try
                {
                    // Removes a table left behind by an earlier run. When the table does not
                    // exist, the error is swallowed by the empty catch.
                    strSQLCommand = "DROP TABLE Temp_CAlloc ";
                    sqlCom1.CommandText = strSQLCommand;
                    sqlCom1.ExecuteNonQuery();
                }
                catch { }

                strSQLCommand = "CREATE TABLE Temp_CAlloc (ID int, ClientID int, JobID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                // Allocation rows are grouped once by DocID and once by AdjID, filtered only on
                // ClientID, so every job of the client is included. ABS makes every total
                // positive, and the sign is applied later per WIP type. For example, a row with
                // DocID 10, AdjID 20, Amount -50 and Discount 5 yields temp rows for ID 10 and ID
                // 20, each with 50 and 5.
                strSQLCommand = "INSERT INTO Temp_CAlloc SELECT DocID, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)) FROM Allocation ";
                strSQLCommand += "GROUP BY DocID, ClientID, JobID Having ClientID = @ClientID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                strSQLCommand = "INSERT INTO Temp_CAlloc SELECT AdjID, ClientID, JobID, SUM(ABS(Amount)), SUM(ABS(Discount)) FROM Allocation ";
                strSQLCommand += "GROUP BY AdjID, ClientID, JobID Having ClientID = @ClientID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                // Every row of a document takes the total of its DocID and AdjID rows for the client
                // and job, so the UPDATEs below get the full total whichever row they join.
                strSQLCommand = "UPDATE Temp_CAlloc SET Amount = S.Amount, Discount = S.Discount FROM (SELECT ID, ClientID, JobID, SUM(Amount) AS Amount, SUM(Discount) AS Discount FROM Temp_CAlloc GROUP BY ID, ClientID, JobID) S ";
                strSQLCommand += "WHERE Temp_CAlloc.ID = S.ID AND Temp_CAlloc.ClientID = S.ClientID AND Temp_CAlloc.JobID = S.JobID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();
                Application.DoEvents();

                // Non-negative Bill and Fees Journal rows raised as bills get an AllocAmount that
                // includes the discount. For example, Amount 90 and Discount 10 give AllocAmount
                // 100 and AllocDisc 10.
                strSQLCommand = "UPDATE WIP SET WIP.AllocAmount = (Temp_CAlloc.Amount + Temp_CAlloc.Discount), WIP.AllocDisc = Temp_CAlloc.Discount ";
                strSQLCommand += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLCommand += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLCommand += "AND (WIP.TranType IN ('Bill','Fees Journal') AND WIP.GrossAmount >= 0) AND WIP.TranSubType = 'Bills Raised' ";
                strSQLCommand += "AND WIP.ParentClientID=@ParentClientID AND WIP.ClientID=@ClientID AND WIP.JobID=@JobID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                // Negative-gross Bill and Sales Credit Note rows get the same totals negated, for
                // example -100 and -10.
                strSQLCommand = "UPDATE WIP SET WIP.AllocAmount = -(Temp_CAlloc.Amount + Temp_CAlloc.Discount), WIP.AllocDisc = -Temp_CAlloc.Discount ";
                strSQLCommand += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLCommand += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLCommand += "AND (WIP.TranType IN ('Bill','Sales Credit Note') AND WIP.GrossAmount < 0) ";
                strSQLCommand += "AND WIP.TranSubType = 'Bills Raised' ";
                strSQLCommand += "AND WIP.ParentClientID=@ParentClientID AND WIP.ClientID=@ClientID AND WIP.JobID=@JobID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                // Receipts take the Amount alone, without adding the discount. Receipts with a
                // negative gross get both values negated in the next statement.
                strSQLCommand = "UPDATE WIP SET WIP.AllocAmount = Temp_CAlloc.Amount, WIP.AllocDisc = Temp_CAlloc.Discount ";
                strSQLCommand += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLCommand += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLCommand += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount >= 0 ";
                strSQLCommand += "AND WIP.ParentClientID=@ParentClientID AND WIP.ClientID=@ClientID AND WIP.JobID=@JobID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                strSQLCommand = "UPDATE WIP SET WIP.AllocAmount = -Temp_CAlloc.Amount, WIP.AllocDisc = -Temp_CAlloc.Discount ";
                strSQLCommand += "FROM WIP, Temp_CAlloc WHERE WIP.JournalID = Temp_CAlloc.ID ";
                strSQLCommand += "AND WIP.ClientID = Temp_CAlloc.ClientID AND WIP.JobID = Temp_CAlloc.JobID ";
                strSQLCommand += "AND WIP.TranType = 'Receipt' AND WIP.GrossAmount < 0 ";
                strSQLCommand += "AND WIP.ParentClientID=@ParentClientID AND WIP.ClientID=@ClientID AND WIP.JobID=@JobID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                strSQLCommand = "DROP TABLE Temp_CAlloc ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();
                Application.DoEvents();

                // Temp_JRNAlloc is not dropped beforehand. A copy left by a failed run makes this
                // CREATE fail, and the catch then rolls SaveTran back and returns false.
                strSQLCommand = "CREATE TABLE Temp_JRNAlloc (JournalID int, Amount numeric(16,2), Discount numeric(16,2)) ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                // Totals the WIP values just written per JournalID: bill-type rows here and
                // receipt rows in the next insert. The Journal update then adds these totals onto
                // AllocAmount and DiscAmount.
                strSQLCommand = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Bill','Sales Credit Note','Fees Journal') ";
                strSQLCommand += "AND ParentClientID=@ParentClientID AND ClientID=@ClientID AND JobID=@JobID ";
                strSQLCommand += "AND TranSubtype='Bills Raised' GROUP BY JournalID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();
                Application.DoEvents();

                strSQLCommand = "INSERT INTO Temp_JRNAlloc SELECT JournalID, SUM(AllocAmount), SUM(AllocDisc) FROM WIP where TranType IN ('Receipt') ";
                strSQLCommand += "AND ParentClientID=@ParentClientID AND ClientID=@ClientID AND JobID=@JobID ";
                strSQLCommand += "GROUP BY JournalID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();
                Application.DoEvents();

                strSQLCommand = "UPDATE Journal SET Journal.AllocAmount = Journal.AllocAmount + Temp_JRNAlloc.Amount,Journal.DiscAmount = Journal.DiscAmount+Temp_JRNAlloc.Discount FROM Journal, Temp_JRNAlloc ";
                strSQLCommand += "WHERE Journal.ID = Temp_JRNAlloc.JournalID ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();

                // The drop happens only on the success path. A failure before this point leaves
                // the table to the rollback of SaveTran.
                strSQLCommand = "DROP TABLE Temp_JRNAlloc ";
                sqlCom1.CommandText = strSQLCommand;
                sqlCom1.ExecuteNonQuery();
                return true;
            }
            catch (SqlException ex)
            {
                strErrMsg = ex.Message;
                return RollbackSave();
            }
        }
        /// <summary>
        /// Returns the VatDate of the receipt rows with this TranID. It returns DateTime.MinValue
        /// when no row has a date and also on a SqlException. It opens this.Connection if it is
        /// closed and leaves it open on success; the catch closes it.
        /// </summary>
        public DateTime GetVATDate(int TranID)
        {
            // Convert.ToDateTime(null) yields DateTime.MinValue, which is what callers receive
            // when no date is found.
            DateTime dtVatDate = Convert.ToDateTime(null);
            Cursor.Current = Cursors.WaitCursor;

            string strSQLCommand = "select VatDate from Journal where TranID=@TranID and TranType='Receipt' and VatDate is not null ";
            SqlCommand objSQLCommand = new SqlCommand(strSQLCommand, this.Connection);
            objSQLCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
            objSQLCommand.Parameters["@TranID"].Value = TranID;

            try
            {
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                SqlDataReader objDataReader = null;
                objDataReader = objSQLCommand.ExecuteReader();
                while (objDataReader.Read())
                {
                    // The last non-null date read wins. The value is turned into a string and
                    // parsed back with the current culture's date format.
                    dtVatDate = Convert.ToDateTime(objDataReader["VATDate"].ToString());
                }
                objDataReader.Close();
                objSQLCommand.Dispose();
                Cursor.Current = Cursors.Default;
                return dtVatDate;
            }
            catch (SqlException ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = ex.Message;
                this.Connection.Close();
                objSQLCommand.Dispose();
                return dtVatDate;
            }
        }
    }
}
