/*
 * Sums allocated amounts and discounts held against a client's documents, reads a journal's
 * purpose, and uses such lookups to rebuild the rows of allocation grids for receipts and refunds.
 * Each query method takes a shared SqlCommand, clears its parameters, runs one aggregate or
 * single-column query, closes the reader and returns a default (0 or "") when the column is empty.
 * On a SqlException the message goes into the class's strErrMsg field and the default or last-read
 * value is returned instead of throwing. The two grid builders copy the fetched rows, empty the
 * original table, recompute the allocated and unallocated amounts and the conversion rate per row,
 * and re-add only the rows that pass sign, purpose and balance filters.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using Microsoft.Win32;
using DevExpress.XtraEditors;
using System.Data;


namespace VelroZo
{
    /// <summary>
    /// VelroZo
    /// </summary>
    public partial class Receipt
    {
        #region Public Properties, Enumerations & Declarations

        /// <summary>
        /// Gets Total Amount that can not be exceeded Based on Invoice No./Doc ID
        /// </summary>
        public double GetTotalAllocAmount(SqlCommand objSQlComm, int Clientid, int intDoc, bool boolActiveJobOnly)
        {
            // The command object is reused across calls, so clearing first means only this query's
            // parameters are sent.
            objSQlComm.Parameters.Clear();
            double dblAmt = 0.0;
            // The wait cursor is reset to the default on both the success path and the
            // SqlException path.
            Cursor.Current = Cursors.WaitCursor;
            string strSQLCommand = "";
            if (boolActiveJobOnly)
            {
                // In SQL, adding a NULL sum gives NULL, so if either the AMOUNT or the DISCOUNT
                // sum is NULL the column comes back empty and the method returns 0. Example:
                // allocations (100, 5) and (50, 0) give 150 + 5 = 155.
                strSQLCommand = "SELECT  (SUM (A.AMOUNT) + SUM (A.DISCOUNT)) AS ALLOCAMT ";
                strSQLCommand += "FROM ALLOCATION A ";
                // The inner join drops allocations with no matching job, while the left join keeps
                // jobs with no status row; the IS NULL test keeps those too, because NULL <>
                // 'Closed' is not true.
                strSQLCommand += "Inner Join Job J on A.JobID = J.ID ";
                strSQLCommand += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                strSQLCommand += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
                strSQLCommand += "and A.CLIENTID=@CLIENTID AND A.DOCID = @DOCID ";
            }
            else
            {
                // Without the job filter, every allocation row for the client and document is
                // summed, whatever the job's status.
                strSQLCommand = "SELECT  (SUM (AMOUNT) + SUM (DISCOUNT)) AS ALLOCAMT FROM ALLOCATION WHERE CLIENTID=@CLIENTID AND DOCID = @DOCID ";
            }
            objSQlComm.CommandText = strSQLCommand;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
            objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
            objSQlComm.Parameters["@DOCID"].Value = intDoc;
            try
            {
                SqlDataReader objSQlDr = null;
                objSQlDr = objSQlComm.ExecuteReader();
                // An aggregate with no GROUP BY returns exactly one row, so the loop runs once;
                // when no allocation rows match, the sum is NULL.
                while (objSQlDr.Read())
                {
                    // A DBNull value turns into an empty string with ToString, which is mapped to
                    // 0 here.
                    if (objSQlDr["ALLOCAMT"].ToString() == "")
                    {
                        dblAmt = 0;
                    }
                    else
                    {
                        dblAmt = SetDoubleValue(objSQlDr["ALLOCAMT"].ToString());
                    }
                }

                objSQlDr.Close();
                Cursor.Current = Cursors.Default;
                return dblAmt;
            }
            catch (SqlException Ex)
            {
                // Only SqlException is caught; other exceptions reach the caller.
                Cursor.Current = Cursors.Default;
                strErrMsg = Ex.Message;
                return dblAmt;
            }
        }

        /// <summary>
        /// Works like GetTotalAllocAmount but sums AMOUNT only, without DISCOUNT, and narrows the
        /// rows to one AdjID as well as client and document. Example: rows for AdjID 7 with amounts
        /// 40 and 60 return 100.
        /// </summary>
        public double GetTotalAllocAmountByReceipt(SqlCommand objSQlComm, int Clientid, int intDoc, int intAdjID, bool boolActiveJobOnly)
        {
            objSQlComm.Parameters.Clear();
            double dblAmt = 0.0;
            Cursor.Current = Cursors.WaitCursor;
            string strSQLCommand = "";
            if (boolActiveJobOnly)
            {
                strSQLCommand = "SELECT  SUM (A.AMOUNT) AS ALLOCAMT ";
                strSQLCommand += "FROM ALLOCATION A ";
                strSQLCommand += "Inner Join Job J on A.JobID = J.ID ";
                strSQLCommand += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                strSQLCommand += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
                strSQLCommand += "and A.CLIENTID=@CLIENTID AND A.DOCID = @DOCID AND A.AdjID = @AdjID ";
            }
            else
            {
                // SUM over no matching rows yields NULL, which the read loop turns into 0.
                strSQLCommand = "SELECT  SUM (AMOUNT)  AS ALLOCAMT FROM ALLOCATION WHERE CLIENTID=@CLIENTID AND DOCID = @DOCID AND AdjID = @AdjID ";
            }
            objSQlComm.CommandText = strSQLCommand;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
            objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
            objSQlComm.Parameters["@DOCID"].Value = intDoc;
            // @AdjID is the extra filter that separates this sum from the client and document
            // total.
            objSQlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
            objSQlComm.Parameters["@AdjID"].Value = intAdjID;
            try
            {
                SqlDataReader objSQlDr = null;
                objSQlDr = objSQlComm.ExecuteReader();
                while (objSQlDr.Read())
                {
                    if (objSQlDr["ALLOCAMT"].ToString() == "")
                    {
                        dblAmt = 0;
                    }
                    else
                    {
                        dblAmt = SetDoubleValue(objSQlDr["ALLOCAMT"].ToString());
                    }
                }

                objSQlDr.Close();
                Cursor.Current = Cursors.Default;
                return dblAmt;
            }
            catch (SqlException Ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = Ex.Message;
                return dblAmt;
            }
        }

        /// <summary>
        /// Mirrors GetTotalAllocAmountByReceipt but sums the DISCOUNT column, giving the discount
        /// part for one client, document and AdjID, with an optional filter that drops jobs whose
        /// status is Closed.
        /// </summary>
        public double GetTotalDiscAmountByReceipt(SqlCommand objSQlComm, int Clientid,  int intDoc, int intAdjID, bool boolActiveJobOnly)
        {
            objSQlComm.Parameters.Clear();
            double dblAmt = 0.0;
            Cursor.Current = Cursors.WaitCursor;
            string strSQLCommand = "";
            if (boolActiveJobOnly)
            {
                // The alias stays ALLOCAMT even though discounts are summed, because the read loop
                // below looks up that column name.
                strSQLCommand = "SELECT  SUM (A.DISCOUNT) AS ALLOCAMT ";
                strSQLCommand += "FROM ALLOCATION A ";
                strSQLCommand += "Inner Join Job J on A.JobID = J.ID ";
                strSQLCommand += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
                strSQLCommand += " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL) ";
                strSQLCommand += "and A.CLIENTID=@CLIENTID AND A.DOCID = @DOCID AND A.AdjID = @AdjID ";
            }
            else
            {
                strSQLCommand = "SELECT  SUM (DISCOUNT) AS ALLOCAMT FROM ALLOCATION WHERE CLIENTID=@CLIENTID AND DOCID = @DOCID AND AdjID = @AdjID ";
            }
            objSQlComm.CommandText = strSQLCommand;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
            objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
            objSQlComm.Parameters["@DOCID"].Value = intDoc;
            objSQlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
            objSQlComm.Parameters["@AdjID"].Value = intAdjID;
            try
            {
                SqlDataReader objSQlDr = null;
                objSQlDr = objSQlComm.ExecuteReader();
                while (objSQlDr.Read())
                {
                    if (objSQlDr["ALLOCAMT"].ToString() == "")
                    {
                        dblAmt = 0;
                    }
                    else
                    {
                        dblAmt = SetDoubleValue(objSQlDr["ALLOCAMT"].ToString());
                    }
                }

                objSQlDr.Close();
                Cursor.Current = Cursors.Default;
                return dblAmt;
            }
            catch (SqlException Ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = Ex.Message;
                return dblAmt;
            }
        }

        /// <summary>
        /// Reads the PURPOSE text of one JOURNAL row by ID. A missing row or a NULL purpose both
        /// yield ""; if several rows matched, the last one read would win.
        /// </summary>
        public string GetPurpose(SqlCommand objSQlComm, int intJournal)
        {
            objSQlComm.Parameters.Clear();
            string funReturn = "";
            Cursor.Current = Cursors.WaitCursor;
            string strSQLCommand = "SELECT PURPOSE FROM JOURNAL WHERE ID = @ID";
            objSQlComm.CommandText = strSQLCommand;
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intJournal;
            try
            {
                SqlDataReader objSQlDr = null;
                objSQlDr = objSQlComm.ExecuteReader();
                while (objSQlDr.Read())
                {
                    // The empty check only maps NULL to "", the same value the else branch would
                    // give.
                    if (objSQlDr["PURPOSE"].ToString() == "")
                    {
                        funReturn = "";
                    }
                    else
                    {
                        funReturn = objSQlDr["PURPOSE"].ToString();
                    }
                }

                objSQlDr.Close();
                Cursor.Current = Cursors.Default;
                return funReturn;
            }
            catch (SqlException Ex)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = Ex.Message;
                return funReturn;
            }
        }
       

        /// <summary>
        /// Builds the allocation grid for a client and job: FetchAllocRecords supplies the raw
        /// rows, each row gets its allocated, unallocated and rate values recalculated, and
        /// Negative chooses refund filtering over receipt filtering.
        /// </summary>
        public DataTable FetchAllocGridData(SqlCommand objSQlComm, int intClient, int intJob, int intReceiptID, bool Negative, bool IsDraftBill)
        {
            DataTable AutoAllocationGridData = new DataTable();
            AutoAllocationGridData = FetchAllocRecords(objSQlComm, intClient, intJob, intReceiptID, Negative, IsDraftBill);

            //		New code for deleting record that does not have difference between amount and allocation and after this error message is displayed

            DataTable AllocationGridCopy = new DataTable("TEMPTABLE");
            // Copy duplicates the schema and data; Rows.Clear then keeps the columns, so rows
            // added later go back into the same column layout. The Rows.Add calls below are
            // positional and must match that column order.
            AllocationGridCopy = AutoAllocationGridData.Copy();
            AutoAllocationGridData.Rows.Clear();

            string strPurpose = "";
            double dblAbsGross, dblTotalAlloc, dblThisAlloc, dblDiscount, dblRate;
            int intClientId;
            DateTime dtTranDate;
            int intClientCurrencyId;

            foreach (DataRow rw in AllocationGridCopy.Rows)
            {
                // The gross is taken as an absolute value so that negative refund amounts are
                // compared by size.
                dblAbsGross = Math.Abs(SetDoubleValue(rw["GROSSAMOUNT"].ToString()));
                dblTotalAlloc = 0;
                dblThisAlloc = SetDoubleValue(rw["THISALLOC"].ToString());
                dblDiscount = SetDoubleValue(rw["DISCOUNT"].ToString());

                // Rows with an invoice number get their total from the database; rows with INVNO 0
                // keep the ALLOCAMOUNT already fetched.
                if (SetIntegerValue(rw["INVNO"].ToString()) != 0)  //Exclude cash amount;
                {
                    // This call uses the six-argument overload, passing the job, the Negative flag
                    // and false.
                    dblTotalAlloc = GetTotalAllocAmount(objSQlComm, intClient, intJob, SetIntegerValue(rw["INVNO"].ToString()), Negative, false);
                    // Example: total 300, this allocation 100, discount 10 gives ALLOCAMOUNT 190;
                    // with gross 500, UNALLOCATED is 500 - 300 = 200.
                    rw["ALLOCAMOUNT"] = dblTotalAlloc - (dblThisAlloc + dblDiscount); 
                    rw["UNALLOCATED"] = dblAbsGross - dblTotalAlloc;
                }
                else
                {
                    // In the cash branch, the fetched allocation is taken as an absolute value and
                    // used as the total.
                    dblTotalAlloc = Math.Abs(SetDoubleValue(rw["ALLOCAMOUNT"].ToString()));
                    rw["ALLOCAMOUNT"] = dblTotalAlloc - (dblThisAlloc + dblDiscount);
                    rw["UNALLOCATED"] = Math.Abs(dblAbsGross)- Math.Abs(dblTotalAlloc);
                }

                // With no receipt yet, DISCOUNT is seeded from DISCAMOUNT and also subtracted from
                // the unallocated figure. Example: gross 500, total 300, DISCAMOUNT 20 gives
                // UNALLOCATED 180.
                if (intReceiptID == 0)
                {
                    rw["DISCOUNT"] = rw["DISCAMOUNT"];
                    rw["UNALLOCATED"] = dblAbsGross - dblTotalAlloc - SetDoubleValue(rw["DISCOUNT"]);
                }

                // A rate of 0 means none was stored, so one is looked up from the row's client
                // currency on the transaction date. Convert.ToDateTime throws if TRANDATE is empty
                // or cannot be parsed.
                dblRate = SetDoubleValue(rw["CONVERSIONRATE"].ToString());
                if (dblRate == 0)
                {
                    intClientId = SetIntegerValue(rw["CLIENTID"].ToString());
                    dtTranDate = Convert.ToDateTime(rw["TRANDATE"].ToString());
                    intClientCurrencyId = ClientCurrencyID(intClientId);
                    rw["CONVERSIONRATE"] = GetCurrencyRate(intClientCurrencyId, dtTranDate);
                }
                else
                {
                    rw["CONVERSIONRATE"] = rw["CONVERSIONRATE"];
                }

                if (Negative) //Refund
                {
                    // The comparison uses the recalculated ALLOCAMOUNT and absolute values after
                    // Round to 2, so a refund row is dropped when its allocation already matches
                    // its gross in size.
                    if (Math.Abs(Round(SetDoubleValue(rw["GROSSAMOUNT"].ToString()), 2)) == Math.Abs(Round(SetDoubleValue(rw["ALLOCAMOUNT"].ToString()), 2)))
                    {
                        //Record Ignored...
                    }
                    else
                    {
                        // A purpose is looked up only for rows that survive the balance test,
                        // which costs one extra query per such row.
                        strPurpose = GetPurpose(objSQlComm, SetIntegerValue(rw["JOURNALID"].ToString()));
                        // Refund side: rows pass on a credit-type purpose, a Sales Credit Note, a
                        // Bill with negative gross or a Receipt with positive gross.
                        if ((strPurpose == "Write-Off Bad Debts") || (strPurpose == "Rounding Credit") || (strPurpose == "Op. Bal (Cr.)") || (strPurpose == "OpBal(Cr)NoVAT") || (rw["TRANTYPE"].ToString() == "Sales Credit Note") || ((rw["TRANTYPE"].ToString() == "Bill") && (SetDoubleValue(rw["GROSSAMOUNT"].ToString()) < 0)) || ((rw["TRANTYPE"].ToString() == "Receipt") && (SetDoubleValue(rw["GROSSAMOUNT"].ToString()) > 0)))                        
                        {
                            // The 19 values are positional; gross and unallocated are stored as
                            // absolute values, while ALLOCAMOUNT keeps its sign.
                            AutoAllocationGridData.Rows.Add(
                                              rw["CLIENTID"],
                                              rw["JOBID"],
                                              rw["ID"],
                                              rw["JOURNALID"],
                                              rw["DOCNO"],
                                              rw["REFNO"],
                                              rw["INVNO"],
                                              rw["TRANDATE"],
                                              rw["TRANTYPE"],
                                              rw["TRANSUBTYPE"],
                                              Math.Abs(SetDoubleValue(rw["GROSSAMOUNT"])),
                                              rw["DISCAMOUNT"],
                                              rw["ALLOCAMOUNT"],
                                              Math.Abs(SetDoubleValue(rw["UNALLOCATED"])),
                                              rw["DISCOUNT"],
                                              rw["THISALLOC"],
                                              rw["OLDDISCOUNT"],
                                              rw["OLDTHISALLOC"],
                                              rw["CONVERSIONRATE"]
                                              );
                        }
                    }
                }
                else //Receipt
                {
                    // For receipts the rounded values are compared with their signs, so a gross of
                    // -50 against an allocation of 50 is not dropped here.
                    if (Round(SetDoubleValue(rw["GROSSAMOUNT"].ToString()), 2) == Round(SetDoubleValue(rw["ALLOCAMOUNT"].ToString()), 2))
                    {
                        //Record Ignored...
                    }
                    else
                    {
                        strPurpose = GetPurpose(objSQlComm, SetIntegerValue(rw["JOURNALID"].ToString()));
                        // Receipt side takes the opposite signs from the refund branch: debit-type
                        // purposes, a Bill with positive gross or a Receipt with negative gross.
                        if ((strPurpose == "Repayments") || (strPurpose == "Rounding Debit") || (strPurpose == "Op. Bal (Dr.)") || (strPurpose == "OpBal(Dr)NoVAT") || ((rw["TRANTYPE"].ToString() == "Bill") && (SetDoubleValue(rw["GROSSAMOUNT"].ToString()) > 0)) || ((rw["TRANTYPE"].ToString() == "Receipt") && (SetDoubleValue(rw["GROSSAMOUNT"].ToString()) < 0)))
                        {
                            AutoAllocationGridData.Rows.Add(
                                                        rw["CLIENTID"],
                                                        rw["JOBID"],
                                                        rw["ID"],
                                                        rw["JOURNALID"],
                                                        rw["DOCNO"],
                                                        rw["REFNO"],
                                                        rw["INVNO"],
                                                        rw["TRANDATE"],
                                                        rw["TRANTYPE"],
                                                        rw["TRANSUBTYPE"],
                                                        Math.Abs(SetDoubleValue(rw["GROSSAMOUNT"])),
                                                        rw["DISCAMOUNT"],
                                                        rw["ALLOCAMOUNT"],
                                                        Math.Abs(SetDoubleValue(rw["UNALLOCATED"])),
                                                        rw["DISCOUNT"],
                                                        rw["THISALLOC"],
                                                        rw["OLDDISCOUNT"],
                                                        rw["OLDTHISALLOC"],
                                                        rw["CONVERSIONRATE"]
                                                        );
                        }
                    }
                }
            }
            // Only rows that passed both the balance test and the purpose or type test are
            // returned, with their recalculated columns.
            return AutoAllocationGridData;
        }
        /// <summary>
        /// Builds the client-wide allocation grid using its own command on the class's Connection.
        /// The receipt id drives the this-allocation and discount lookups, and
        /// TransactionThisClient selects which total overload is called.
        /// </summary>
        public DataTable FetchClientBasedAllocGridData(int intClient, int intReceiptID, bool IsDraftBill, bool TransactionThisClient, int intCostID, bool boolActiveJobOnly)
        {
            SqlCommand objSQlComm = new SqlCommand();
            objSQlComm.Connection = this.Connection;
            DataTable AutoAllocationGridData = new DataTable();
            AutoAllocationGridData = FetchClientBasedAllocRecords(objSQlComm, intClient, intReceiptID, IsDraftBill, TransactionThisClient, intCostID);
            // A null or empty fetch result is returned unchanged without processing.
            if (AutoAllocationGridData != null && AutoAllocationGridData.Rows.Count > 0)
            {
                //		New code for deleting record that does not have difference between amount and allocation and after this error message is displayed
                DataTable AllocationGridCopy = new DataTable("TEMPTABLE");
                // As in FetchAllocGridData, the original table keeps its columns and gets its rows
                // back through the positional Rows.Add below.
                AllocationGridCopy = AutoAllocationGridData.Copy();
                AutoAllocationGridData.Rows.Clear();

                string strPurpose = "";
                double dblAmt, dblAmt2, dblAmt3, dblAmt4, dblAmt5, dblAmt6;
                int intClientId;
                DateTime dtTranDate;
                int intClientCurrencyId;

                foreach (DataRow rw in AllocationGridCopy.Rows)
                {
                    // dblAmt holds the absolute gross, dblAmt4 and dblAmt5 the fetched
                    // this-allocation and discount; dblAmt2, dblAmt3 and dblAmt6 start at 0 for
                    // each row.
                    dblAmt = Math.Abs(SetDoubleValue(rw["GROSSAMOUNT"].ToString()));
                    dblAmt2 = 0;
                    dblAmt3 = 0;
                    dblAmt6 = 0;
                    dblAmt4 = SetDoubleValue(rw["THISALLOC"].ToString());
                    dblAmt5 = SetDoubleValue(rw["DISCOUNT"].ToString());

                    if (SetIntegerValue(rw["INVNO"].ToString()) != 0)  //Exclude cash amount;
                    {
                        // With TransactionThisClient false, the overload takes only the invoice
                        // number and flag; with it true, the client and cost id are passed as
                        // well.
                        if (TransactionThisClient == false)
                            dblAmt2 = GetTotalAllocAmount(objSQlComm, SetIntegerValue(rw["INVNO"].ToString()), boolActiveJobOnly);
                        else
                            dblAmt2 = GetTotalAllocAmount(objSQlComm, SetIntegerValue(rw["INVNO"].ToString()), intClient, intCostID, boolActiveJobOnly);

                        // This result replaces THISALLOC, so the fetched value is kept only in the
                        // cash branch.
                        dblAmt3 = GetTotalAllocAmountByReceipt(objSQlComm, SetIntegerValue(rw["INVNO"].ToString()), intReceiptID,  boolActiveJobOnly);
                        rw["THISALLOC"] = dblAmt3;

                        // The discount is queried only for an existing receipt; otherwise dblAmt6
                        // stays 0 and the fetched DISCOUNT is kept.
                        if (intReceiptID > 0)
                        {
                            dblAmt6 = GetTotalDiscAmountByReceipt(objSQlComm, SetIntegerValue(rw["INVNO"].ToString()), intReceiptID, boolActiveJobOnly);
                            rw["DISCOUNT"] = dblAmt6;
                        }

                        // Example: total 400, this allocation 150, discount 10 gives ALLOCAMOUNT
                        // 240; with gross 600, UNALLOCATED is 600 - 400 = 200.
                        rw["ALLOCAMOUNT"] = dblAmt2 - (dblAmt3 + dblAmt6);
                        rw["UNALLOCATED"] = dblAmt - dblAmt2;
                    }
                    else
                    {
                        // For cash rows the fetched allocation, taken as an absolute value, serves
                        // as the total, as in FetchAllocGridData.
                        dblAmt2 = Math.Abs(SetDoubleValue(rw["ALLOCAMOUNT"].ToString()));
                        rw["ALLOCAMOUNT"] = dblAmt2 - (dblAmt4 + dblAmt5);
                        rw["UNALLOCATED"] = Math.Abs(dblAmt) - Math.Abs(dblAmt2);
                    }

                    if (intReceiptID == 0)
                    {
                        rw["DISCOUNT"] = rw["DISCOUNT"];
                        // With no receipt, the row's DISCOUNT is subtracted as well. Example:
                        // gross 600, total 400, discount 25 gives 175.
                        rw["UNALLOCATED"] = dblAmt - dblAmt2 - SetDoubleValue(rw["DISCOUNT"]); 
                    }

                      // dblAmt4 is reused to hold the rate once the fetched this-allocation is no
                      // longer needed.
                      dblAmt4 = SetDoubleValue(rw["CONVERSIONRATE"].ToString());
                    if (dblAmt4 == 0)
                    {
                        // The rate lookup uses the intClient argument for every row rather than
                        // each row's own client column.
                        intClientId = intClient;
                        dtTranDate = Convert.ToDateTime(rw["TRANDATE"].ToString());
                        intClientCurrencyId = ClientCurrencyID(intClientId);
                        rw["CONVERSIONRATE"] = GetCurrencyRate(intClientCurrencyId, dtTranDate);
                    }
                    else
                    {
                        rw["CONVERSIONRATE"] = rw["CONVERSIONRATE"];
                    }

                    //In case of UnAllocated Discount Values, It used to populate 3-Zero when Cancel icon clicked in UI
                    if (Round(SetDoubleValue(rw["UNALLOCATED"].ToString()), 2) == 0)
                    {
                        // The skip needs all three rounded values, unallocated, this allocation
                        // and discount, to be 0; continue then bypasses the purpose query for that
                        // row.
                        if (Round(SetDoubleValue(rw["THISALLOC"].ToString()), 2) == 0 && (Round(SetDoubleValue(rw["DISCOUNT"].ToString()), 2) == 0))
                        {// Record Ignored...
                            continue;
                        }
                    }

                      // A row whose rounded gross equals its recalculated ALLOCAMOUNT is dropped,
                      // with signs compared as they are.
                      if (Round(SetDoubleValue(rw["GROSSAMOUNT"].ToString()), 2) == Round(SetDoubleValue(rw["ALLOCAMOUNT"].ToString()), 2))
                    {
                        //Record Ignored...
                    }
                    else
                    {
                        // The purpose lookup is one query per row that reaches this point.
                        strPurpose = GetPurpose(objSQlComm, SetIntegerValue(rw["JOURNALID"].ToString()));
                        // Only debit-side rows pass: the listed debit purposes or a Bill with
                        // positive gross. There is no refund or negative Receipt case here.
                        if ((strPurpose == "Repayments") || (strPurpose == "Rounding Debit") || (strPurpose == "Op. Bal (Dr.)") || (strPurpose == "OpBal(Dr)NoVAT") || ((rw["TRANTYPE"].ToString() == "Bill") && (SetDoubleValue(rw["GROSSAMOUNT"].ToString()) > 0)))
                        {
                            // This table has a 15-column positional layout that differs from
                            // FetchAllocGridData's. Gross, foreign gross, allocated and
                            // unallocated are all stored as absolute values.
                            AutoAllocationGridData.Rows.Add(
                                                        rw["JOURNALID"],
                                                        rw["TRANDATE"],
                                                        rw["CLIENT"],
                                                        rw["DOCNO"],
                                                        rw["REFNO"],
                                                        rw["INVNO"],
                                                        rw["TRANTYPE"],
                                                        rw["TRANSUBTYPE"],
                                                        rw["CONVERSIONRATE"],
                                                        Math.Abs(SetDoubleValue(rw["GROSSAMOUNT"])),
                                                        Math.Abs(SetDoubleValue(rw["GROSSAMOUNTFOREIGN"])),
                                                        Math.Abs(SetDoubleValue(rw["ALLOCAMOUNT"])),
                                                        Math.Abs(SetDoubleValue(rw["UNALLOCATED"])),
                                                        rw["DISCOUNT"],
                                                        rw["THISALLOC"]
                                                        );
                        }
                    }                    
                }
            }
            // The result may be null if FetchClientBasedAllocRecords returned null.
            return AutoAllocationGridData;
        }
    #endregion
    }
}
