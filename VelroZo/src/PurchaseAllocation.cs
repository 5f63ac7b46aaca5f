/*
 * Loads a supplier's purchase invoices, credit notes, payments and purchase journals from JOURNAL
 * into a DataTable of signed amounts for allocation, and runs one SQL transaction on the class's
 * connection. BeginTransaction opens sqlConn and binds a new command to a new transaction.
 * CommitTransaction or RollbackTransaction ends that transaction and closes the connection.
 * Failures in these three methods are recorded in ErrorMsg rather than thrown. The two
 * FetchSupplierAllocableData overloads each replace the shared sqlComm with a plain command, read
 * the rows, sign them so invoices and debit journals are positive and credits and payments
 * negative, then close sqlConn and return the table, or null on a SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class PurchaseAllocation
    {

        #region Class Members

        private int intSupplierID;

        private string strSupplierCode;
        private string strSupplierName;

        /// <summary>
        /// Must be assigned before BeginTransaction or either fetch is called, because Initialize
        /// leaves it null.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// Shared by the transaction methods and both fetches; each fetch overwrites it with a
        /// command that carries no transaction.
        /// </summary>
        private SqlCommand sqlComm;
        /// <summary>
        /// Created by BeginTransaction and ended by CommitTransaction or RollbackTransaction.
        /// </summary>
        private SqlTransaction sqlTran;
        private System.Collections.ArrayList arrTranID = new System.Collections.ArrayList();
        public DataTable dtblAlloc = null;

        /// <summary>
        /// True from a successful BeginTransaction until a commit or rollback that does not throw.
        /// </summary>
        private bool boolInTran;
        private int intUserID;
        private string strErrMsg;

        private System.Data.DataSet dsConversionRate = null;

        private bool boolRelateUser;

        #endregion

        #region Constructor

        public PurchaseAllocation()
        {
            // Puts the scalar fields into their empty defaults. Fields with declaration
            // initializers, such as arrTranID, keep those values.
            Initialize();
        }
        #endregion

        #region subroutine to initialise variables
        /// <summary>
        /// Sets supplier, user and error fields to zero or empty, clears the connection and command
        /// references, and marks no transaction as open.
        /// </summary>
        private void Initialize()
        {
            intSupplierID = 0;
            strSupplierCode = "";
            strSupplierName = "";
            sqlConn = null;
            sqlComm = null;
            boolInTran = false;
            intUserID = 0;
            strErrMsg = "";
            boolRelateUser = false;
        }
        #endregion

        #region Functions

        #region Subroutine to begin the SQL Transaction

        /// <summary>
        /// Returns true once a transaction and its command are ready. On any exception it returns
        /// false and puts the exception text in ErrorMsg, so callers must check the return value.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                // SqlConnection.Open throws on an already open connection, so an open connection
                // is closed first. The transaction then always starts on a freshly opened
                // connection.
                if (sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Connection = Connection;
                sqlComm.Transaction = sqlTran;
                boolInTran = true;
                return true;
            }
            catch (Exception excep)
            {
                // A null sqlConn also ends up here as a caught exception. boolInTran keeps its
                // earlier value.
                this.ErrorMsg = excep.ToString();
                return false;
            }
        }

        #endregion

        #region Subroutine to commit the SQL Transaction

        /// <summary>
        /// Commits, then frees the command and closes the connection. Any exception is swallowed
        /// into ErrorMsg and nothing is returned, so callers can only detect failure through
        /// ErrorMsg.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                // The commit must come before the close, because closing a SqlConnection with a
                // pending transaction rolls it back.
                sqlTran.Commit();
                sqlComm.Dispose();
                Connection.Close();
                boolInTran = false;
            }
            catch (Exception excep)
            {
                // If the commit throws, boolInTran stays true and the connection may remain open.
                ErrorMsg = excep.ToString();
            }
        }
        #endregion

        #region Subroutine to rollback the SQL Transaction

        /// <summary>
        /// Mirrors CommitTransaction but discards the work, and follows the same rule of recording
        /// exceptions rather than throwing them.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                sqlTran.Rollback();
                sqlComm.Dispose();
                Connection.Close();
                boolInTran = false;
            }
            catch (Exception excep)
            {
                ErrorMsg = excep.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Returns only the supplier's entries that are not yet fully allocated. The Allocation,
        /// Discount, OldAllocation and PrevAlloc slots are filled with a rounded discount and three
        /// zeros. Returns null on a SqlException.
        /// </summary>
        public DataTable FetchSupplierAllocableData(int SupplierID, bool AllData, bool OnlyCurrentYearData, bool OnlyLastYearData)
        {
            string strSQL;
            string strTranType;
            string strDocType;
            string strDocType1;
            double dblDocAmount = 0;
            double dblAllocAmount = 0;
            double dblPrevAlloc = 0;
            double dblOldDiscAmount = 0;

            SqlDataReader sqlDR = null;
            DataTable dtbl = null;

            // The wait cursor is reset on both the normal path and the SqlException path.
            Cursor.Current = Cursors.WaitCursor;
            try
            {
                // Replaces the shared command field, so a command prepared by BeginTransaction is
                // lost if this runs inside a transaction.
                sqlComm = new SqlCommand();

                dtbl = new DataTable();

                sqlComm.Connection = sqlConn;

                // An already open connection is reused, but it is closed at the end either way.
                if (sqlConn.State == ConnectionState.Closed)
                {
                    sqlConn.Open();
                }

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.TranType, J.SupplierID, ";
                strSQL += "J.AnalysisID, N.Description AnalysisDesc, J.NetAmount,  ";
                strSQL += "J.VATAmount, J.GrossAmount, J.ConvGrossAmount1, J.AllocAmount,J.DiscAmount, J.Purpose ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                // Only "Master Control" rows count. A row is kept while its total differs from
                // AllocAmount, for example gross 100 with 40 allocated. Payments are compared
                // using ConvGrossAmount1 and the other three types using GrossAmount.
                strSQL += "WHERE (J.TranType IN ('Purchase Invoice', 'Payment', 'Purchase Credit Note', 'Purchase Journal')) ";
                strSQL += "AND J.TranSubType = 'Master Control'  AND J.SupplierID = @SupplierID AND ";
                strSQL += "(((J.ConvGrossAmount1 <> AllocAmount) and (J.TranType IN ('Payment'))) OR ";
                strSQL += "((J.GrossAmount <> AllocAmount) and (J.TranType IN ('Purchase Invoice', 'Purchase Credit Note', 'Purchase Journal'))))";
                // The year flags are independent: neither flag gives all years, and both flags set
                // append both conditions, so no row can match.
                if (OnlyCurrentYearData)
                {
                    strSQL += "AND J.YearFlag = 'C' ";
                }
                if (OnlyLastYearData)
                {
                    strSQL += "AND J.YearFlag = 'L' ";
                }
                strSQL += "Order By J.TranDate, J.ID ";

                // Rows are added below as positional object arrays, so any change to this column
                // order must be made to the value arrays as well.
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dtbl.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dtbl.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtbl.Columns.Add("TranType", System.Type.GetType("System.String"));
                dtbl.Columns.Add("TranTypeDisp", System.Type.GetType("System.String"));
                dtbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("Allocation", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("Discount", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("OldAllocation", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("PrevAlloc", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));

                sqlComm.CommandText = strSQL;

                // The supplier ID is sent as a typed parameter rather than joined into the SQL
                // text.
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = SupplierID;

                sqlDR = sqlComm.ExecuteReader();

                while (sqlDR.Read())
                {
                    // These per-row values are reset so a row whose type matches no branch gets
                    // empty text and zero amounts instead of the previous row's values.
                    strDocType1 = "";
                    strDocType = "";
                    dblDocAmount = 0;
                    dblAllocAmount = 0;
                    strTranType = Convert.ToString(sqlDR["TranType"]);

                    // Purpose is read only for journals, where it decides both the display text
                    // and the sign.
                    if (strTranType == "Purchase Journal")
                    {
                        strDocType1 = Convert.ToString(sqlDR["Purpose"]);
                    }

                    if (strTranType == "Purchase Invoice")
                    {
                        strDocType = "Invoice";
                    }
                    if (strTranType == "Purchase Credit Note")
                    {
                        strDocType = "Credit Note";
                    }
                    if (strTranType == "Payment")
                    {
                        strDocType = "Payment";
                    }
                    // A journal whose Purpose matches none of these six values gets an empty
                    // display type, and below it gets zero amounts.
                    if (strTranType == "Purchase Journal")
                    {
                        if (strDocType1 == "Debit")
                        {
                            strDocType = "Journal-Debit";
                        }
                        else if (strDocType1 == "Credit")
                        {
                            strDocType = "Journal-Credit";
                        }
                        else if (strDocType1 == "Op. Bal (Dr.)")
                        {
                            strDocType = "Journal-Op. Bal (Dr.)";
                        }
                        else if (strDocType1 == "Op. Bal (Cr.)")
                        {
                            strDocType = "Journal-Op. Bal (Cr.)";
                        }
                        else if (strDocType1 == "OpBal(Dr)NoVAT")
                        {
                            strDocType = "Journal-Op. Bal (Dr.) Without VAT";
                        }
                        else if (strDocType1 == "OpBal(Cr)NoVAT")
                        {
                            strDocType = "Journal-Op. Bal (Cr.) Without VAT";
                        }
                    }
                    // && binds tighter than ||, so each journal test needs both its type and its
                    // Purpose to match. These debit-side rows keep their sign: an invoice with
                    // gross 100 and allocation 40 gives 100 and 40.
                    if (strTranType == "Purchase Invoice" || strTranType == "Purchase Journal" && strDocType1 == "Debit" ||
                        strTranType == "Purchase Journal" && strDocType1 == "Op. Bal (Dr.)" || strTranType == "Purchase Journal" && strDocType1 == "OpBal(Dr)NoVAT")
                    {
                        dblDocAmount = Convert.ToDouble(sqlDR["GrossAmount"]);
                        dblAllocAmount = Convert.ToDouble(sqlDR["AllocAmount"]);
                    }
                    else if (strTranType == "Purchase Credit Note" || strTranType == "Purchase Journal" && strDocType1 == "Credit"
                        || strTranType == "Purchase Journal" && strDocType1 == "Op. Bal (Cr.)" || strTranType == "Purchase Journal" && strDocType1 == "OpBal(Cr)NoVAT")
                    {
                        // Credit-side rows are negated. A credit note with gross 50 and allocation
                        // 20 gives -50 and -20, so its unallocated amount is -30.
                        dblDocAmount = -1 * Convert.ToDouble(sqlDR["GrossAmount"]);
                        dblAllocAmount = -1 * Convert.ToDouble(sqlDR["AllocAmount"]);
                    }
                    // Payments are negated like credits but take ConvGrossAmount1, the same column
                    // the query filter compares for payments.
                    if (strTranType == "Payment")
                    {
                        dblDocAmount = -1 * Convert.ToDouble(sqlDR["ConvGrossAmount1"]);
                        dblAllocAmount = -1 * Convert.ToDouble(sqlDR["AllocAmount"]);
                    }
                    // A stored discount is read only for invoices and for journals whose signed
                    // amount is positive, meaning debit-type journals. Credits, payments and
                    // unmatched journals get 0.
                    if (strTranType == "Purchase Invoice" || strTranType == "Purchase Journal" && dblDocAmount > 0)
                        dblOldDiscAmount = Convert.ToDouble(sqlDR["DiscAmount"]);
                    else
                        dblOldDiscAmount = 0;

                    // Unallocated is the signed amount minus the signed allocation, as in the 100
                    // - 40 = 60 and -50 - (-20) = -30 examples. When no PeriodsDate row matches,
                    // Convert.ToString turns the null PeriodDesc into "", but a null PeriodNo
                    // would make Convert.ToInt32 throw.
                    dtbl.Rows.Add(new object[] {  Convert.ToInt32(sqlDR["ID"]),
                                                  Convert.ToInt32(sqlDR["TranID"]),
                                                  Convert.ToDateTime(sqlDR["TranDate"]),
                                                  Convert.ToString(sqlDR["DocNo"]),
                                                  Convert.ToString(sqlDR["RefNo"]),
                                                  strTranType,  //TranType
                                                  strDocType,  //TranTypeDisp
                                                  dblDocAmount,  //Gross Amount
                                                  dblDocAmount - dblAllocAmount, //Unallocated Amount
                                                  Round(dblOldDiscAmount, 2), //discountfigure
                                                  0,
                                                  0,
                                                  0, //Previous Alloc
                                                  Convert.ToInt32(sqlDR["PeriodNo"]),
                                                  Convert.ToString(sqlDR["PeriodDesc"]) });
                }
                // The reader must be closed before the connection it is reading from.
                sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return dtbl;
            }
            catch (SqlException excep)
            {
                // Only SqlException is handled. Conversion errors while reading rows leave this
                // method without this cleanup, so the reader stays open and the wait cursor stays
                // set.
                ErrorMsg = excep.ToString();
                if (sqlDR != null)
                {
                    sqlDR.Close();
                }
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }

        }


        /// <summary>
        /// Same query and signing as the other overload. mFetchType "Outstanding" limits the rows
        /// to unallocated entries and "All" pre-fills the current allocations. Any other value
        /// returns every entry and fills the allocation columns the way "Outstanding" does.
        /// </summary>
        public DataTable FetchSupplierAllocableData(int SupplierID, bool AllData, bool OnlyCurrentYearData, bool OnlyLastYearData, string mFetchType)
        {
            string strSQL;
            string strTranType;
            string strDocType;
            string strDocType1;
            double dblDocAmount = 0;
            double dblAllocAmount = 0;
            double dblAllocValue = 0;
            double dblOldDiscAmount = 0;
            // Declared outside the loop and set only under "Outstanding". Because mFetchType is
            // fixed for the whole call, it stays 0 on every row for the other fetch types.
            double dblDiscAmount = 0;

            SqlDataReader sqlDR = null;
            DataTable dtbl = null;

            Cursor.Current = Cursors.WaitCursor;
            try
            {
                sqlComm = new SqlCommand();
                dtbl = new DataTable();
                sqlComm.Connection = sqlConn;
                if (sqlConn.State == ConnectionState.Closed) { sqlConn.Open(); }

                strSQL = "SELECT J.ID, J.TranId, J.TranDate, J.PeriodNo, PD.PeriodDesc, ";
                strSQL += "J.DocNo, J.RefNo, J.TranType, J.SupplierID, ";
                strSQL += "J.AnalysisID, N.Description AnalysisDesc, J.NetAmount,  ";
                strSQL += "J.VATAmount, J.GrossAmount, J.ConvGrossAmount1, J.AllocAmount,J.DiscAmount, J.Purpose ";
                strSQL += "FROM JOURNAL J ";
                strSQL += "LEFT OUTER JOIN Nominalanalysis N ON J.AnalysisID = N.ID ";
                strSQL += "LEFT OUTER JOIN PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
                strSQL += "WHERE (J.TranType IN ('Purchase Invoice', 'Payment', 'Purchase Credit Note', 'Purchase Journal')) ";
                strSQL += "AND J.TranSubType = 'Master Control'  AND J.SupplierID = @SupplierID ";

                // This is the same unallocated filter as the other overload. Without it, fully
                // allocated entries are returned as well.
                if (mFetchType == "Outstanding")
                {
                    strSQL += "AND (((J.GrossAmount <> J.AllocAmount) and (J.TranType IN ('Purchase Invoice', 'Purchase Credit Note', 'Purchase Journal')))";
                    strSQL += "or ((J.ConvGrossAmount1 <> J.AllocAmount) and (J.TranType IN ('Payment'))))";
                }


                if (OnlyCurrentYearData)
                {
                    strSQL += "AND J.YearFlag = 'C' ";
                }
                if (OnlyLastYearData)
                {
                    strSQL += "AND J.YearFlag = 'L' ";
                }
                strSQL += "Order By J.TranDate, J.ID ";

                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranID", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                dtbl.Columns.Add("DocNo", System.Type.GetType("System.String"));
                dtbl.Columns.Add("RefNo", System.Type.GetType("System.String"));
                dtbl.Columns.Add("TranType", System.Type.GetType("System.String"));
                dtbl.Columns.Add("TranTypeDisp", System.Type.GetType("System.String"));
                dtbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("Allocation", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("Discount", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("OldAllocation", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("PrevAlloc", System.Type.GetType("System.Double"));
                dtbl.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                dtbl.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                // This extra sixteenth column holds the stored discount when fetching outstanding
                // entries.
                dtbl.Columns.Add("OldDiscAllocation", System.Type.GetType("System.Double"));

                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@SupplierID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@SupplierID"].Value = SupplierID;

                sqlDR = sqlComm.ExecuteReader();

                while (sqlDR.Read())
                {
                    strDocType1 = "";
                    strDocType = "";
                    dblDocAmount = 0;
                    dblAllocAmount = 0;
                    strTranType = Convert.ToString(sqlDR["TranType"]);

                    if (strTranType == "Purchase Journal")
                    {
                        strDocType1 = Convert.ToString(sqlDR["Purpose"]);
                    }

                    if (strTranType == "Purchase Invoice")
                    {
                        strDocType = "Invoice";
                    }
                    if (strTranType == "Purchase Credit Note")
                    {
                        strDocType = "Credit Note";
                    }
                    if (strTranType == "Payment")
                    {
                        strDocType = "Payment";
                    }
                    if (strTranType == "Purchase Journal")
                    {
                        if (strDocType1 == "Debit")
                        {
                            strDocType = "Journal-Debit";
                        }
                        else if (strDocType1 == "Credit")
                        {
                            strDocType = "Journal-Credit";
                        }
                        else if (strDocType1 == "Op. Bal (Dr.)")
                        {
                            strDocType = "Journal-Op. Bal (Dr.)";
                        }
                        else if (strDocType1 == "Op. Bal (Cr.)")
                        {
                            strDocType = "Journal-Op. Bal (Cr.)";
                        }
                        else if (strDocType1 == "OpBal(Dr)NoVAT")
                        {
                            strDocType = "Journal-Op. Bal (Dr.) Without VAT";
                        }
                        else if (strDocType1 == "OpBal(Cr)NoVAT")
                        {
                            strDocType = "Journal-Op. Bal (Cr.) Without VAT";
                        }
                    }
                    if (strTranType == "Purchase Invoice" || strTranType == "Purchase Journal" && strDocType1 == "Debit" ||
                        strTranType == "Purchase Journal" && strDocType1 == "Op. Bal (Dr.)" || strTranType == "Purchase Journal" && strDocType1 == "OpBal(Dr)NoVAT")
                    {
                        dblDocAmount = Convert.ToDouble(sqlDR["GrossAmount"]);
                        dblAllocAmount = Convert.ToDouble(sqlDR["AllocAmount"]);
                    }
                    else if (strTranType == "Purchase Credit Note" || strTranType == "Purchase Journal" && strDocType1 == "Credit" ||
                        strTranType == "Purchase Journal" && strDocType1 == "Op. Bal (Cr.)" || strTranType == "Purchase Journal" && strDocType1 == "OpBal(Cr)NoVAT")
                    {
                        dblDocAmount = -1 * Convert.ToDouble(sqlDR["GrossAmount"]);
                        dblAllocAmount = -1 * Convert.ToDouble(sqlDR["AllocAmount"]);
                    }
                    if (strTranType == "Payment")
                    {
                        dblDocAmount = -1 * Convert.ToDouble(sqlDR["ConvGrossAmount1"]);
                        dblAllocAmount = -1 * Convert.ToDouble(sqlDR["AllocAmount"]);
                    }

                    // With "All", the existing allocation goes into the editable slots. With any
                    // other type it is kept aside as PrevAlloc and the editable allocation starts
                    // at 0.
                    double OldAlloc = 0;
                    if (mFetchType == "All")
                    {
                        dblAllocValue = dblAllocAmount;
                        OldAlloc = 0;
                    }
                    else
                    {
                        dblAllocValue = 0;
                        OldAlloc = dblAllocAmount;
                    }

                    // With "Outstanding", the stored discount moves to OldDiscAllocation and the
                    // editable discount starts at 0. Other types put the invoice or debit-journal
                    // discount into the editable slots, as in the other overload.
                    if (mFetchType == "Outstanding")
                    {
                        dblOldDiscAmount = 0;
                        dblDiscAmount = Convert.ToDouble(sqlDR["DiscAmount"]);
                    }
                    else
                    {
                        if (strTranType == "Purchase Invoice" || strTranType == "Purchase Journal" && dblDocAmount > 0)
                            dblOldDiscAmount = Convert.ToDouble(sqlDR["DiscAmount"]);
                        else
                            dblOldDiscAmount = 0;
                    }
                    // With "All", an invoice with gross 100, allocation 100 and discount 5 gives
                    // UnAlloc 0, Allocation 95, Discount 5, OldAllocation 100 and PrevAlloc 0.
                    // With "Outstanding", gross 100, allocation 40 and discount 3 give UnAlloc 60,
                    // Allocation 0, Discount 0, OldAllocation 0, PrevAlloc 40 and
                    // OldDiscAllocation 3.
                    dtbl.Rows.Add(new object[] {  Convert.ToInt32(sqlDR["ID"]),
                                                  Convert.ToInt32(sqlDR["TranID"]),
                                                  Convert.ToDateTime(sqlDR["TranDate"]),
                                                  Convert.ToString(sqlDR["DocNo"]),
                                                  Convert.ToString(sqlDR["RefNo"]),
                                                  strTranType,  //TranType
                                                  strDocType,  //TranTypeDisp
                                                  dblDocAmount,  //Gross Amount
                                                  dblDocAmount - dblAllocAmount, //Unallocated Amount
                                                  Round(dblAllocValue - dblOldDiscAmount, 2), //Allocation
                                                  Round(dblOldDiscAmount, 2), //discountfigure
                                                  Round(dblAllocValue, 2),  //OldAllocation
                                                  Round(OldAlloc, 2), //Previous Alloc
                                                  Convert.ToInt32(sqlDR["PeriodNo"]),
                                                  Convert.ToString(sqlDR["PeriodDesc"]),
                                                  Round(dblDiscAmount, 2) }); //OldDiscAllocation
                }

                // Same cleanup order as the other overload: reader, command, connection, then
                // cursor.
                sqlDR.Close();
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return dtbl;
            }
            catch (SqlException excep)
            {
                // As in the other overload, only a SqlException is caught and turned into a null
                // return with the text in ErrorMsg. Other exceptions propagate without this
                // cleanup.
                ErrorMsg = excep.ToString();
                if (sqlDR != null)
                {
                    sqlDR.Close();
                }
                sqlComm.Dispose();
                sqlConn.Close();
                Cursor.Current = Cursors.Default;
                return null;
            }
            finally
            {
            }
        }

        #endregion

	}
}
