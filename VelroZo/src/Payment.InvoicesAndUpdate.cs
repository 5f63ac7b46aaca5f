/*
 * Reads and writes supplier payment data for the partial Payment class, using the shared sqlConn,
 * sqlComm and sqlTran fields. Two methods build in-memory DataTables: one of the supplier's open
 * debit documents and one of unallocated payments. Two more total the outstanding payment amounts,
 * and two look up details of a nominal account. UpdateData rewrites an existing payment inside a
 * transaction. Methods that test boolInTran reuse the current sqlComm, with its connection and
 * transaction, when it is set, and leave opening, closing and committing to the caller; otherwise
 * they open the connection themselves. Errors are caught and turned into a null, 0 or false return
 * value.
 */
using System;
using  System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Payment
    {
        /// <summary>
        /// Returns the supplier's open debit-side documents: purchase invoices, negative payments
        /// and debit or opening-balance purchase journals. Each row shows the gross amount, what
        /// other payments have paid, what stays unpaid, and the discount and amount that payment
        /// intID allocated to the document. Returns null on any exception.
        /// </summary>
        public DataTable FetchInvoiceData(int Supplier_ID)
        {
            string strSQL;
            double currentinvamt;
            double discountamount;
            double unpaidamount;
           
            SqlDataReader reader = null;
            DataTable invoicedata = null;
            Cursor.Current = Cursors.WaitCursor;

           
            try
            {
                // A new command on sqlConn is created on each call and replaces whatever sqlComm
                // held. The connection is opened if it is closed, and it is still open when the
                // method returns.
                sqlComm = new SqlCommand();
                invoicedata = new DataTable();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "";

                // For a negative payment no rows are fetched. The table gets the same ten columns
                // as the other branch but stays empty, so callers receive the same shape either
                // way.
                if (boolNegativePayment)
                {
                   
                        invoicedata.Columns.Add("ID", System.Type.GetType("System.Int32"));
                        invoicedata.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                        invoicedata.Columns.Add("TranType", System.Type.GetType("System.String"));
                        invoicedata.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                        invoicedata.Columns.Add("InvNo", System.Type.GetType("System.String"));
                        invoicedata.Columns.Add("Amount", System.Type.GetType("System.Double"));
                        invoicedata.Columns.Add("AmountPaid", System.Type.GetType("System.Double"));
                        invoicedata.Columns.Add("AmountUnPaid", System.Type.GetType("System.Double"));
                        invoicedata.Columns.Add("Discount", System.Type.GetType("System.Double"));
                        invoicedata.Columns.Add("Allocation", System.Type.GetType("System.Double")); 
                }
                else
                   
                {
                    // ABS makes negative payments and debit journals read as positive amounts,
                    // like invoices. The Allocation join matches only allocations made by this
                    // payment (AdjID = intID), so Discount and Amount are null for documents it
                    // has not touched.
                    strSQL += "SELECT J.ID, J.TranType, J.TranId, J.TranDate, J.DocNo, abs(J.GrossAmount) as GrossAmount, ";
                    strSQL += "abs(J.AllocAmount) as AllocAmount, A.Discount, A.Amount, J.SupplierID, J.NominalID, S.CurrencyID As SuppCurrID, N.CurrencyID As BankCurrID ";
                    strSQL += "FROM JOURNAL J ";
                    strSQL += "LEFT OUTER JOIN Allocation A ON (J.ID = A.DocID AND A.AdjID = @AdjID) ";
                    strSQL += "LEFT OUTER JOIN Supplier S ON (J.SupplierID = S.ID) ";
                    strSQL += "LEFT OUTER JOIN NominalAnalysis N ON (J.NominalID = N.ID AND N.IsBankAcc='Yes') ";
                    // Each OR branch admits one kind of debit document. Only the 'Master Control'
                    // row of a transaction is read, which gives one row per document.
                    strSQL += "WHERE (J.TranType = 'Purchase Invoice' OR ";
                    strSQL += "(J.TranType = 'Payment' AND J.GrossAmount <0) OR ";
                    strSQL += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'Debit') OR ";
                    strSQL += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'Op. Bal (Dr.)') OR ";//Opening Balance
                    strSQL += "(J.TranType = 'Purchase Journal' AND J.Purpose = 'OpBal(Dr)NoVAT')) ";
                    strSQL += "AND J.TranSubType = 'Master Control' AND J.SupplierID = @SupplierID ";
                    
                    // When an existing payment is being edited (intID > 0), its own journal row is
                    // excluded. The @ID parameter is bound under the same condition below, because
                    // only then does the query text refer to it.
                    if (intID > 0) strSQL += "AND J.ID <> @ID ";
                    
                    sqlComm.CommandText = strSQL;
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    // @AdjID is bound even when intID is 0. The join then matches only allocations
                    // whose AdjID is 0.
                    sqlComm.Parameters["@AdjID"].Value = intID;
                    sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                    sqlComm.Parameters["@SupplierID"].Value = Supplier_ID;
                    if (intID > 0)
                    {
                        sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        sqlComm.Parameters["@ID"].Value = intID;
                    }
                    sqlComm.CommandText = strSQL;
                    reader = sqlComm.ExecuteReader();
                    // The column order must match the order of the arguments passed to Rows.Add
                    // below.
                    invoicedata.Columns.Add("ID", System.Type.GetType("System.Int32"));
                    invoicedata.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                    invoicedata.Columns.Add("TranType", System.Type.GetType("System.String"));
                    invoicedata.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                    invoicedata.Columns.Add("InvNo", System.Type.GetType("System.String"));
                    invoicedata.Columns.Add("Amount", System.Type.GetType("System.Double"));
                    invoicedata.Columns.Add("AmountPaid", System.Type.GetType("System.Double"));
                    invoicedata.Columns.Add("AmountUnPaid", System.Type.GetType("System.Double"));
                    invoicedata.Columns.Add("Discount", System.Type.GetType("System.Double"));
                    invoicedata.Columns.Add("Allocation", System.Type.GetType("System.Double"));  
                    
                    while (reader.Read())
                    {
                        // A null Amount or Discount means this payment has no allocation row for
                        // the document, so both count as zero.
                        if (reader["Amount"] == System.DBNull.Value)
                        {
                            currentinvamt = 0;
                        }
                        else
                        {
                            currentinvamt = System.Convert.ToDouble(reader["Amount"]);
                        }

                        if (reader["Discount"] == System.DBNull.Value)
                        {
                            discountamount = 0;
                        }
                        else
                        {
                            discountamount = System.Convert.ToDouble(reader["Discount"]);
                        }
                        
                        // Unpaid is gross minus all allocations plus this payment's own discount
                        // and allocation, passed through Round to 2 places, so the payment's share
                        // is added back. Example: gross 500, AllocAmount 300, Discount 10 and
                        // Amount 100 give 500 − 300 + 10 + 100 = 310 unpaid. AmountPaid below is
                        // then 300 − 10 − 100 = 190, the part paid by other payments.
                        unpaidamount = Round(System.Convert.ToDouble(reader["GrossAmount"]) - System.Convert.ToDouble(reader["AllocAmount"]) + discountamount + currentinvamt,2);
                        // Documents that net to exactly zero are left out, so a document settled
                        // by other payments alone does not appear.
                        if (unpaidamount != 0)
                        {
                            invoicedata.Rows.Add(
                                System.Convert.ToInt32(reader["ID"]),
                                System.Convert.ToInt32(reader["TranID"]),
                                System.Convert.ToString(reader["TranType"]),
                                System.Convert.ToDateTime(reader["TranDate"]),
                                System.Convert.ToString(reader["DocNo"]),
                                System.Convert.ToDouble(reader["GrossAmount"]),
                                System.Convert.ToDouble(reader["AllocAmount"]) - discountamount - currentinvamt,
                                unpaidamount,
                                discountamount,
                                currentinvamt);
                        }
                    }
                    // Only the reader is closed here; the connection stays open for later calls.
                    reader.Close();
                    Cursor.Current = Cursors.Default;
                }

                return invoicedata;

            }
            catch (Exception err)
            {
                // Any exception resets the cursor and returns null, so callers must check for null
                // before binding the table.
                string strErr = err.Message;
                Cursor.Current = Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// Lists the supplier's payments that still have gross left after allocation, excluding
        /// payment intID, ordered by journal ID. Each row holds the ID, the unallocated amount, the
        /// supplier currency and the bank currency. Returns null on a SqlException.
        /// </summary>
        public DataTable FetchUnAllocatedPayment(int Supplier_ID)
        {
            string strSQL;
            double unpaidamount;

            SqlDataReader reader = null;
            DataTable invoicedata = null;
            Cursor.Current = Cursors.WaitCursor;


            try
            {
                invoicedata = new DataTable();
                // Outside a transaction the method opens the connection and creates its own
                // command. Inside one it reuses the caller's sqlComm, which carries the connection
                // and transaction.
                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }

                // SELECT * pulls every journal, supplier and nominal column. The aliases give the
                // two CurrencyID columns distinct names, SUPPCURRID and BANKCURRID, for the
                // reader.
                strSQL = "SELECT *, S.CURRENCYID AS SUPPCURRID, N.CURRENCYID AS BANKCURRID FROM JOURNAL J ";
                strSQL += "LEFT JOIN SUPPLIER S ON(J.SUPPLIERID=S.ID) ";
                strSQL += "LEFT JOIN NOMINALANALYSIS N ON(J.NOMINALID=N.ID AND N.ISBANKACC='Yes') ";
                strSQL += "WHERE (J.GROSSAMOUNT - J.ALLOCAMOUNT) > 0 ";
                strSQL += "AND J.TRANTYPE = 'Payment' AND J.TRANSUBTYPE = 'Master Control' ";
                strSQL += "AND J.SUPPLIERID = @SUPPLIERID AND J.ID <> @ID ORDER BY J.ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@SUPPLIERID", SqlDbType.Int));
                sqlComm.Parameters["@SUPPLIERID"].Value = Supplier_ID;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.CommandText = strSQL;
                reader = sqlComm.ExecuteReader();
                // ID and UNALLOCAMT are string-typed columns, so the DataTable stores the ID and
                // the double computed below as text. The currency IDs are Int32.
                invoicedata.Columns.Add("ID", System.Type.GetType("System.String"));
                invoicedata.Columns.Add("UNALLOCAMT", System.Type.GetType("System.String"));
                invoicedata.Columns.Add("SUPPCURRID", System.Type.GetType("System.Int32"));
                invoicedata.Columns.Add("BANKCURRID", System.Type.GetType("System.Int32"));

                int sCurrId = 0;
                int bCurrId = 0;
                while (reader.Read())
                {
                    // Both IDs are reset on every row so a null currency does not inherit the
                    // previous row's value. A null currency is reported as 0, for example when the
                    // nominal is not flagged as a bank account.
                    sCurrId = 0;
                    bCurrId = 0;
                    if ((reader["SUPPCURRID"]) != System.DBNull.Value)
                        sCurrId = System.Convert.ToInt32(reader["SUPPCURRID"].ToString());

                    if ((reader["BANKCURRID"]) != System.DBNull.Value)
                        bCurrId = System.Convert.ToInt32(reader["BANKCURRID"].ToString());

                    // The reported figure is CONVGROSSAMOUNT minus ALLOCAMOUNT; for example 750 −
                    // 200 gives 550. The row filter above tests GROSSAMOUNT instead.
                    unpaidamount =  System.Convert.ToDouble(reader["CONVGROSSAMOUNT"].ToString()) -  System.Convert.ToDouble(reader["ALLOCAMOUNT"].ToString());
                    invoicedata.Rows.Add(reader["ID"].ToString(), unpaidamount, sCurrId, bCurrId);
                }
                reader.Close();
                // The command and connection are closed only when this method opened them.
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;

                return invoicedata;

            }
            catch (SqlException error)
            {
                Cursor.Current = Cursors.Default;

                string strErr = error.Message;
                // The cleanup mirrors the success path: outside a transaction the reader, command
                // and connection are closed, and null is returned in either case.
                if (!boolInTran)
                {
                    if (reader != null && !reader.IsClosed) reader.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                return null;
            }
        }

        /// <summary>
        /// Sums GROSSAMOUNT − ALLOCAMOUNT over the supplier's master payment rows other than
        /// intPaymentID. There is no positive filter, so over-allocated rows lower the total.
        /// Returns 0 when no row matches (SUM yields NULL) and on any exception.
        /// </summary>
        public double GetUnPaidInvoices1(int Supplier_ID, int intPaymentID)
        {
            string strSQL;

            SqlDataReader reader = null;
            Cursor.Current = Cursors.WaitCursor;
           
            double Amount = 0;
            try
            {
                sqlComm = new SqlCommand();
                // The connection is opened if it is closed and is left open afterwards.
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }
                
                strSQL = "SELECT SUM(GROSSAMOUNT - ALLOCAMOUNT) AS UNPAIDAMOUNT FROM JOURNAL ";
                strSQL += "WHERE TRANTYPE = 'Payment' AND TRANSUBTYPE = 'Master Control' ";
                strSQL += "AND SUPPLIERID = @SUPPLIERID AND ID <> @ID ";
                
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@SUPPLIERID", SqlDbType.Int));
                sqlComm.Parameters["@SUPPLIERID"].Value = Supplier_ID;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intPaymentID;
                sqlComm.CommandText = strSQL;
                reader = sqlComm.ExecuteReader();
                // SUM without GROUP BY returns exactly one row, so this loop body runs once.
                while (reader.Read())
                {
                    if (reader["UNPAIDAMOUNT"] == System.DBNull.Value)
                        Amount = 0;
                    else
                        Amount = double.Parse(reader["UNPAIDAMOUNT"].ToString());

                }
                reader.Close();

                Cursor.Current = Cursors.Default;
                return Amount;

            }
            catch 
            {
                Cursor.Current = Cursors.Default;

                return 0;
            }
        }

        /// <summary>
        /// Returns the supplier's outstanding converted payment total. It takes the sum of positive
        /// CONVGROSSAMOUNT1 over master payment rows other than intPaymentID, then subtracts the
        /// positive ConvAmount allocations made by those payments, scaled by SuppCurrFactor.
        /// </summary>
        public double GetUnPaidInvoices(int Supplier_ID, int intPaymentID,double SuppCurrFactor)
        {
            // A factor of zero or below is treated as 1, so the allocation total is never wiped
            // out or flipped in sign.
            if (SuppCurrFactor <= 0)
                SuppCurrFactor = 1;

            string strSQL;
            SqlDataReader reader = null;
            Cursor.Current = Cursors.WaitCursor;
            double Amount = 0;
            double ConvAmount = 0;

            try
            {
                sqlComm = new SqlCommand();
                sqlComm.Connection = sqlConn;

                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT SUM(CONVGROSSAMOUNT1) AS UNPAIDAMOUNT FROM JOURNAL ";
                strSQL += "WHERE TRANTYPE = 'Payment' AND TRANSUBTYPE = 'Master Control' ";
                strSQL += "AND SUPPLIERID = @SUPPLIERID AND ID <> @ID AND CONVGROSSAMOUNT1>0";

                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@SUPPLIERID", SqlDbType.Int));
                sqlComm.Parameters["@SUPPLIERID"].Value = Supplier_ID;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intPaymentID;
                sqlComm.CommandText = strSQL;
                reader = sqlComm.ExecuteReader();
                while (reader.Read())
                {
                    if (reader["UNPAIDAMOUNT"] == System.DBNull.Value)
                        Amount = 0;
                    else
                        Amount = double.Parse(reader["UNPAIDAMOUNT"].ToString());
                   

                }
                reader.Close();

                strSQL = "";
                // The second query reuses the command without clearing Parameters, so @ID and
                // @SUPPLIERID keep the values bound above. Clearing them between the two queries
                // would leave this query unbound.
                strSQL = "SELECT SUM(A.CONVAMOUNT) AS UNPAIDAMOUNT FROM ALLOCATION A,JOURNAL J ";
                strSQL+="WHERE A.ADJID=J.ID AND J.TRANTYPE='Payment' AND J.TRANSUBTYPE='Master Control' ";
                strSQL += "AND J.ID <> @ID AND J.SUPPLIERID=@SUPPLIERID AND A.CONVAMOUNT>0";
                sqlComm.CommandText = strSQL;
                reader = sqlComm.ExecuteReader();

                while (reader.Read())
                {
                    if (reader["UNPAIDAMOUNT"] == System.DBNull.Value)
                        ConvAmount = 0;
                    else
                        ConvAmount = double.Parse(reader["UNPAIDAMOUNT"].ToString());

                }
                reader.Close();

                // Only the allocation total is scaled. Example: payments 1000, allocations 400 and
                // factor 1.25 give 1000 − 500 = 500; a factor of 0 becomes 1 and gives 600.
                if (ConvAmount > 0)
                    ConvAmount = ConvAmount * SuppCurrFactor;
                Amount = Amount - ConvAmount;

                Cursor.Current = Cursors.Default;
                return Amount;
            }
            catch
            {
                Cursor.Current = Cursors.Default;

                // A failure returns 0, which callers cannot tell apart from nothing outstanding.
                return 0;
            }
        }


        /// <summary>
        /// Returns the cost-centre percentage split configured for nominal NominalID as ID, Code,
        /// Description and Percentage rows. The table is empty when no split exists, and null is
        /// returned on any exception.
        /// </summary>
        public DataTable GetNominalCostCentreSplit(int NominalID)
        {
            string strSQL;
            SqlDataReader reader = null;
            DataTable dtNomCCSplit = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }
                strSQL = "SELECT NA.ID NominalID, NCC.CostCentreID, CC.Code CostCentreCode, ";
                strSQL += "CC.Description CostCentreDesc, NCC.Percentage ";
                strSQL += "FROM NominalAnalysis NA, NominalCCBreakdown NCC, CostCentre CC ";
                strSQL += "WHERE NA.ID = @NominalID  ";
                // These are inner joins written in the WHERE clause, so only breakdown rows whose
                // cost centre exists are returned.
                strSQL += "AND NA.ID = NCC.NominalID AND NCC.CostCentreID = CC.ID  ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = NominalID;
                reader = sqlComm.ExecuteReader();
                dtNomCCSplit = new DataTable();
                dtNomCCSplit.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtNomCCSplit.Columns.Add("Code", System.Type.GetType("System.String"));
                dtNomCCSplit.Columns.Add("Description", System.Type.GetType("System.String"));
                // Percentage is a Decimal column, while the value is read as a double; the
                // DataTable converts it when the row is added.
                dtNomCCSplit.Columns.Add("Percentage", System.Type.GetType("System.Decimal"));
                while (reader.Read())
                {
                    dtNomCCSplit.Rows.Add(
                        System.Convert.ToInt32(reader["CostCentreID"]),
                        System.Convert.ToString(reader["CostCentreCode"]),
                        System.Convert.ToString(reader["CostCentreDesc"]),
                        System.Convert.ToDouble(reader["Percentage"]));
                }
                reader.Close();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return dtNomCCSplit;
            }
            catch (Exception error)
            {
                string strErr = error.Message.ToString();
                // On error the reader is closed and the command disposed, whatever boolInTran is.
                if (reader != null && !reader.IsClosed) reader.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// Returns the currency ID of nominal mNomID when it is flagged as a bank account, and 0
        /// otherwise. It also returns 0 on any exception.
        /// </summary>
        public int GetBankCurrency(int mNomID)
        {
            string strSQL;
            SqlDataReader reader = null;
            Cursor.Current = Cursors.WaitCursor;

            try
            {
                int intCurrencyID = 0;
                if (!boolInTran)
                {
                    if (sqlConn.State == ConnectionState.Closed)
                    {
                        sqlConn.Open();
                    }
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = sqlConn;
                }

                strSQL = "SELECT CurrencyID FROM NominalAnalysis WHERE (IsBankAcc = 'Yes') and ID=@NominalID";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = mNomID;
                reader = sqlComm.ExecuteReader();
                while (reader.Read())
                {
                    // A null CurrencyID becomes an empty string, Convert.ToInt32 then throws
                    // FormatException, and the catch returns 0. If several rows matched, the last
                    // one read is kept.
                    intCurrencyID = System.Convert.ToInt32(reader["CurrencyID"].ToString());  
                }
                reader.Close();
                if (!boolInTran)
                {
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                Cursor.Current = Cursors.Default;
                return intCurrencyID;

            }
            catch (Exception error)
            {
                string strErr = error.Message.ToString();
                if (reader != null && !reader.IsClosed) reader.Close();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return 0;
            }
        }
        
        /// <summary>
        /// Update the payment
        /// </summary>
        /// <returns></returns>
        public bool UpdateData()
        {
            // UpdateData runs its steps in order on one command and transaction: reverse the
            // balances, reverse the allocations, remove the WIP expense links, delete the
            // dependent journal lines, update the master row, then reapply the balances. A false
            // step or an exception leads to a rollback when this method owns the transaction, so
            // no partial change is committed.
            string strSQL;
            SqlDataReader reader = null;
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                if (!boolInTran)
                {
                    // A SqlCommand's Transaction must belong to its Connection, so this.Connection
                    // and sqlConn have to be the same connection for the commands below to run.
                    if(this.Connection.State == ConnectionState.Open)
                    {
                        this.Connection.Close();
                    }

                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.Connection;
                    sqlComm.Transaction = sqlTran;
                }
                // Reverse the Supplier balance and Nominal balance amount
                if (!ReverseBalances())
                {
                    if (!boolInTran)
                    {
                        sqlTran.Rollback();
                        sqlComm.Dispose();
                        this.Connection.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                // Allocations are reversed after the balances and before any row is rewritten, so
                // both reversals see the payment as it is currently stored.
                if (!ReverseAllocation())
                {
                    if (!boolInTran)
                    {
                        sqlTran.Rollback();
                        sqlComm.Dispose();
                        sqlConn.Close();
                    }
                    Cursor.Current = Cursors.Default;
                    return false;
                }
                // Check whether the link to WIP has to be changed
                strSQL = "SELECT DISTINCT BatchID FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                // Only the first BatchID read is kept, in intWIPBatchID, before the WIP rows are
                // deleted, so the batch is still known afterwards. If no row exists, the field
                // keeps its previous value.
                strSQL += "TranType = 'Expense' ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
                reader = sqlComm.ExecuteReader();
                if (reader.Read()) intWIPBatchID = System.Convert.ToInt32(reader["BatchID"]);
                reader.Close();
                strSQL = "DELETE FROM WIP WHERE LinkedOutlayRefID = @LinkedOutlayRefID AND ";
                strSQL += "TranType = 'Expense' ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@LinkedOutlayRefID", SqlDbType.Int));
                sqlComm.Parameters["@LinkedOutlayRefID"].Value = intID;
                sqlComm.ExecuteNonQuery();
                // Every new entry will have the same transaction use of analysis, vat and control
                // Hence all the entried above can be deleted and made again (Necessary as the date / amount would have changed) 
                strSQL = "DELETE FROM JOURNAL WHERE TranID = @TranID AND ";
                // The dependent lines are matched by TranID, while the master row below is matched
                // by ID. The 'Master Control' row is not in the deleted subtypes, so it survives
                // to be updated.
                strSQL += "TranType = 'Payment' AND TranSubType IN ('Analysis', 'VAT', 'Control')";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.ExecuteNonQuery();
                // Update the payment entry
                strSQL = "UPDATE Journal SET DocNo = @DocNo, DocDate = @DocDate, RefNo = @RefNo, PayType = @PayType, Payee=@Payee, ";
                strSQL += "TranDate = @TranDate, PeriodNo = @PeriodNo, SupplierID = @SupplierID, NominalID = @NominalID, ";
                strSQL += "AnalysisID = @AnalysisID, Debit = @Debit, Credit = @Credit, NetAmount = @NetAmount,";
                strSQL += "VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, VATAmount = @VATAmount, ";
                strSQL += "GrossAmount = @GrossAmount, DiscAmount = @DiscAmount, Narration = @Narration, ";
                strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,ConversionRate=@ConversionRate ";
                // Following the same logic as in Invoices, the allocation properties of the original invoice to which payment is applied
                // is not changed.
                strSQL += "WHERE ID = @ID ";
                sqlComm.CommandText = strSQL;
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
                sqlComm.Parameters["@DocNo"].Value = strChequeNo;
                sqlComm.Parameters.Add(new SqlParameter("@DocDate", SqlDbType.DateTime));
                // Convert.ToDateTime(null) yields DateTime.MinValue, so an unset dtTranDate is
                // written as NULL. DocDate takes the transaction date as well.
                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@DocDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@DocDate"].Value = dtTranDate;
                }


                sqlComm.Parameters.Add(new SqlParameter("@RefNo", SqlDbType.VarChar));
                sqlComm.Parameters["@RefNo"].Value = strRefNo;
                sqlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
                sqlComm.Parameters["@PayType"].Value = strPayType;
                sqlComm.Parameters.Add(new SqlParameter("@Payee", SqlDbType.VarChar));
                sqlComm.Parameters["@Payee"].Value = strPayee;
                sqlComm.Parameters.Add(new SqlParameter("@TranDate", SqlDbType.DateTime));
                if (dtTranDate == System.Convert.ToDateTime(null))
                {
                    sqlComm.Parameters["@TranDate"].Value = DBNull.Value;
                }
                else
                {
                    sqlComm.Parameters["@TranDate"].Value = dtTranDate;
                }
                sqlComm.Parameters.Add(new SqlParameter("@PeriodNo", SqlDbType.Int));
                sqlComm.Parameters["@PeriodNo"].Value = intPeriodNo;
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = intSupplierID;
                sqlComm.Parameters.Add(new SqlParameter("@NominalID", SqlDbType.Int));
                sqlComm.Parameters["@NominalID"].Value = intNominalID;
                sqlComm.Parameters.Add(new SqlParameter("@AnalysisID", SqlDbType.Int));
                sqlComm.Parameters["@AnalysisID"].Value = AnalysisID;
                sqlComm.Parameters.Add(new SqlParameter("@Debit", SqlDbType.Float));
                // Debit is 0, and both Credit and GrossAmount are net plus VAT; for example, net
                // 100 and VAT 20 give 120.
                sqlComm.Parameters["@Debit"].Value = 0;
                sqlComm.Parameters.Add(new SqlParameter("@Credit", SqlDbType.Float));
                sqlComm.Parameters["@Credit"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@NetAmount", SqlDbType.Float));
                sqlComm.Parameters["@NetAmount"].Value = dblNetAmount;
                sqlComm.Parameters.Add(new SqlParameter("@VATID", SqlDbType.Int));
                sqlComm.Parameters["@VATID"].Value = intVATID;
                sqlComm.Parameters.Add(new SqlParameter("@VATCode", SqlDbType.VarChar));
                sqlComm.Parameters["@VATCode"].Value = strVATCode;
                sqlComm.Parameters.Add(new SqlParameter("@VATRate", SqlDbType.Float));
                sqlComm.Parameters["@VATRate"].Value = dblVATRate;
                sqlComm.Parameters.Add(new SqlParameter("@VATAmount", SqlDbType.Float));
                sqlComm.Parameters["@VATAmount"].Value = dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@GrossAmount", SqlDbType.Float));
                sqlComm.Parameters["@GrossAmount"].Value = dblNetAmount + dblVATAmount;
                sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float));
                sqlComm.Parameters["@DiscAmount"].Value = dblDiscAmount;
                sqlComm.Parameters.Add(new SqlParameter("@Narration", SqlDbType.VarChar));
                sqlComm.Parameters["@Narration"].Value = strNarration;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.Int));
                sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
                sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                // DateTime.Today records the date with no time of day.
                sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Today;
                sqlComm.Parameters.Add(new SqlParameter("@ConversionRate", SqlDbType.Float));
                sqlComm.Parameters["@ConversionRate"].Value = ConversionRate;

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intID;
                sqlComm.ExecuteNonQuery();

                if (boolRelateUser)   //If not a normal user then no balances are maintained
                {
                    // The nominal balance is adjusted by dblGrossAmount only when the period is
                    // not 9999 and the year flag is not "L". The supplier balance update runs
                    // regardless of those two values.
                    if (intPeriodNo != 9999 && strYearFlag != "L")
                        Functions.UpdateNomAnalBalance(sqlComm, intNominalID, dblGrossAmount, 0);
                    // ReverseBalances gave the supplier the old gross back; the payment takes the new gross off again
                    Functions.UpdateSupplierBalance(sqlComm, true, intID);
                }
               

                // The commit happens only when this method began the transaction; inside an outer
                // transaction the caller commits.
                if (!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    this.Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return true;
            }
            catch (Exception error)
            {
                strErrMsg = error.ToString();
                if (!boolInTran)
                {
                    if (reader != null && !reader.IsClosed)
                    {
                        reader.Close();
                    }
                    // After Commit or Rollback, SqlTransaction.Connection is null, so this check
                    // avoids rolling back a transaction that has already finished.
                    if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                    if (sqlComm != null) sqlComm.Dispose();
                    this.Connection.Close();
                }
                Cursor.Current = Cursors.Default;
                return false;
            }
        }
    }
}
