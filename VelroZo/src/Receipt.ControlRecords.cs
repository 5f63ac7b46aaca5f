/*
 * Reads and updates receipt control data in the JOURNAL, WIP and USERLOCK tables for the partial
 * Receipt class. Some methods build their own command on the shared Connection, opening it when
 * closed. Others take a caller's SqlCommand, clear its parameters and replace its CommandText, so
 * one command, and its connection and transaction, can be passed through a chain of lookups and
 * updates. SaveControlRecords walks the in-memory cost-centre table built by CreateDataTable and
 * hands each row, with one shared command bound to SaveTran, to InsertCostCentreControlReceipt.
 * Most methods catch database errors, store the message in strErrMsg or ErrorMsg, and return 0,
 * the running value or false instead of throwing.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;
using System.Net.NetworkInformation;
using System.Net;

namespace VelroZo
{
    public partial class Receipt
    {
        /// <summary>
        /// Builds a SELECT from the table and field names and appends the trimmed condition text as
        /// it is, so the condition must carry its own keyword. For example, "TRANID", "JOURNAL" and
        /// " WHERE ID = 5 " give "SELECT TRANID From JOURNAL WHERE ID = 5". Only the first row is
        /// read, through SetIntegerValue. The result is 0 when no row comes back or when any
        /// exception is raised, and in that case the message is kept in strErrMsg.
        /// </summary>
        public int GetIntFieldValue(string strTableName, string strFieldName, string strCondition)
        {
            int intValue = 0;
            string strQuery;
            SqlCommand objSQlComm;
            SqlDataReader dtrSQlComm = null;

            strQuery = "SELECT " + strFieldName + " From " + strTableName + " ";
            // A null condition throws here, outside the try, so the exception reaches the caller
            // rather than being turned into 0.
            if (strCondition.Trim() != "")
            {
                strQuery += strCondition.Trim();
            }
            objSQlComm = new SqlCommand(strQuery, Connection);
            // Connection is not opened here, so it must already be open. The command joins
            // SaveTran because ADO.NET rejects a command run on a connection that has a pending
            // local transaction unless the command is enlisted in it.
            objSQlComm.Transaction = SaveTran;
            try
            {
                dtrSQlComm = null;
                dtrSQlComm = objSQlComm.ExecuteReader();

                if (dtrSQlComm.Read())
                {
                    intValue = this.SetIntegerValue(dtrSQlComm[strFieldName]);
                }
                dtrSQlComm.Close();
                objSQlComm.Dispose();
                return intValue;
            }
            catch (Exception ex)
            {
                // The reader stays null when ExecuteReader itself failed, so it is only closed if
                // it was actually opened.
                if (dtrSQlComm != null && !dtrSQlComm.IsClosed)
                {
                    dtrSQlComm.Close();
                }
                objSQlComm.Dispose();
                strErrMsg = ex.Message;
                return 0; ;
            }
        }

        public double GetLodgementTotal(string TransactionYear)
        {
            SqlCommand objSQlComm = null;
            double TotalAmount = 0;
            Cursor.Current = Cursors.WaitCursor;
            string sqlQuery = "SELECT SUM(CONVGROSSAMOUNT) AS TOTAMOUNT FROM JOURNAL WHERE TRANTYPE = 'Receipt' AND TRANSUBTYPE = 'Master Control'  AND DOCNO = @DOCNO AND YEARFLAG = @YEARFLAG";
            objSQlComm = new SqlCommand(sqlQuery, Connection);
            if (Connection.State == ConnectionState.Closed)
            {
                Connection.Open();
            }
            objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            objSQlComm.Parameters["@DOCNO"].Value = strDocNo;

            if (TransactionYear == "C")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters["@YEARFLAG"].Value = "C";
            }
            else if (TransactionYear == "L")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
                objSQlComm.Parameters["@YEARFLAG"].Value = "L";
            }
            try
            {
                SqlDataReader dr = null;
                dr = objSQlComm.ExecuteReader();

                while (dr.Read())
                {
                    // SUM yields NULL when no row matches. That arrives as DBNull, whose text is
                    // empty, so it maps to 0 rather than reaching SetDoubleValue.
                    if (dr["TOTAMOUNT"].ToString() == "")
                    {
                        TotalAmount = 0;
                    }
                    else
                    {
                        TotalAmount = SetDoubleValue(dr["TOTAMOUNT"].ToString());
                    }
                }
                dr.Close();
                Cursor.Current = Cursors.Default;
                objSQlComm.Dispose();
                Connection.Close();
                return TotalAmount;
            }
            catch (SqlException pErr)
            {
                Connection.Close();
                objSQlComm.Dispose();
                strErrMsg = pErr.Message;
                Cursor.Current = Cursors.Default;
                return TotalAmount;
            }
        }

        /// <summary>
        /// Removes this machine's lock entry, keyed as the trimmed code, a colon and the number.
        /// For example, " REC " and "42" become "REC:42". It returns true whenever the DELETE runs,
        /// even if no row matched. Any exception stores the full exception text in ErrorMsg and
        /// returns false.
        /// </summary>
        public bool Releaselock(string LockCode, string LockUNO)
        {
            string strSQL, LockItem;
            SqlCommand objSQlComm = null;

            try
            {
                LockItem = LockCode.Trim() + ":" + LockUNO.ToString();

                strSQL = "DELETE FROM USERLOCK WHERE MachineName = @MachineName AND ";
                strSQL += "LockItem = @LockItem ";

                // Connection is closed before the delete, which then runs on sqlConn, opened
                // through the command's own Connection property.
                if (this.Connection.State != ConnectionState.Closed)
                {
                    this.Connection.Close();
                }
                objSQlComm = new SqlCommand(strSQL, sqlConn);

                objSQlComm.Parameters.Add(new SqlParameter("@MachineName", SqlDbType.VarChar));
                // The machine name from GetMachineName must match the one stored when the lock was
                // taken. If that lookup fails it supplies "", and only rows stored under an empty
                // name are removed.
                objSQlComm.Parameters["@MachineName"].Value = GetMachineName();

                objSQlComm.Parameters.Add(new SqlParameter("@LockItem", SqlDbType.VarChar));
                objSQlComm.Parameters["@LockItem"].Value = LockItem;

                objSQlComm.Connection.Open();

                objSQlComm.ExecuteNonQuery();
                objSQlComm.Dispose();
                this.Connection.Close();

                return true;
            }
            catch (Exception pErr)
            {
                objSQlComm.Dispose();
                this.ErrorMsg = pErr.ToString();
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Returns Environment.MachineName trimmed. If either the DNS host-name call or the
        /// environment read throws, it returns an empty string instead.
        /// </summary>
        public string GetMachineName()
        {
            string strHostName;
           
            try
            {
                strHostName = Dns.GetHostName();
                string MachineName = Environment.MachineName;

                return MachineName.Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// The column order COSTID, JOBID, GROSS, DISCOUNT, ALLOCATION matters, because
        /// SaveControlRecords adds its default row as a positional object array.
        /// </summary>
        private void CreateDataTable()
        {
            //Create an in memory datatable to hold the control records
            tblCostCentreControl = new DataTable();
            tblCostCentreControl.Columns.Add("COSTID", System.Type.GetType("System.Int32"));
            tblCostCentreControl.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
            tblCostCentreControl.Columns.Add("GROSS", System.Type.GetType("System.Double"));
            tblCostCentreControl.Columns.Add("DISCOUNT", System.Type.GetType("System.Double"));
            tblCostCentreControl.Columns.Add("ALLOCATION", System.Type.GetType("System.Double"));
        }

        /// <summary>
        /// Writes one cost-centre control record per row of tblCostCentreControl. All inserts share
        /// a single command bound to SaveTran, so the caller must have opened Connection and begun
        /// that transaction first. The placeholder command text " " is replaced by each insert.
        /// </summary>
        public void SaveControlRecords()
        {
            SqlCommand objSQlComm = new SqlCommand(" ", this.Connection);
            objSQlComm.Transaction = SaveTran;
            // AdjustHeaderControlRecords runs only when no rows were collected. The table is
            // checked again afterwards, because that call may or may not add rows.
            if (tblCostCentreControl.Rows.Count == 0)
            {
                AdjustHeaderControlRecords();
            }
            // Proces all control records
            double GrossAmount;
            double AllocAmount;
            double DiscAmount;
            double TotDiscAmount;
            double TotAllocAmount;
            int intCostID;
            int intJobID;
            if (tblCostCentreControl.Rows.Count == 0)
            {
                // If the table is still empty, one row is added with intDefaultCostID, job 0 and
                // zero amounts, so at least one control record is always inserted.
                tblCostCentreControl.Rows.Add(new object[] { intDefaultCostID, 0, 0, 0, 0 });
            }
            TotDiscAmount = 0;
            TotAllocAmount = 0;
            foreach (DataRow row in tblCostCentreControl.Rows)
            {
                GrossAmount = 0;
                AllocAmount = 0;
                DiscAmount = 0;
                intCostID = 0;
                intJobID = 0;

                // Blank cells (DBNull, whose text is empty) leave the matching value at its reset
                // 0 for this row.
                if (row["GROSS"].ToString() != "") GrossAmount = SetDoubleValue(row["GROSS"]);

                if (row["DISCOUNT"].ToString() != "") DiscAmount = SetDoubleValue(row["DISCOUNT"]);

                if (row["ALLOCATION"].ToString() != "")
                {
                    AllocAmount = SetDoubleValue(row["ALLOCATION"]);
                    // dblAllocAmount is overwritten by every row whose allocation is not blank.
                    // With allocations 100 and then blank, it ends at 100, the last non-blank
                    // value.
                    dblAllocAmount = AllocAmount;
                }

                if (row["COSTID"].ToString() != "") intCostID = SetIntegerValue(row["COSTID"]);

                if (row["JOBID"].ToString() != "") intJobID = SetIntegerValue(row["JOBID"]);

                InsertCostCentreControlReceipt(objSQlComm, GrossAmount, AllocAmount, DiscAmount, intCostID, intJobID);
            }
            tblCostCentreControl.Dispose();

        }

        /// <summary>
        /// Looks up the TRANID of the journal row with the given ID, using the caller's command and
        /// therefore its connection and transaction. If several rows are read, the last one wins.
        /// NULL or no row gives 0, and on SqlException the method returns 0 with the message in
        /// strErrMsg.
        /// </summary>
        public int GetMasterTranID(SqlCommand objSQlComm, int MasterControlID)
        {
            objSQlComm.Parameters.Clear();
            int lngTranID = 0;
            Cursor.Current = Cursors.WaitCursor;
            string sqlQuery = "SELECT  TRANID FROM JOURNAL WHERE ID=@ID ";
            objSQlComm.CommandText = sqlQuery;
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = MasterControlID;
            try
            {
                SqlDataReader dr = null;
                dr = objSQlComm.ExecuteReader();

                while (dr.Read())
                {
                    if (dr["TRANID"].ToString() == "")
                    {
                        lngTranID = 0;
                    }
                    else
                    {
                        lngTranID = SetIntegerValue(dr["TRANID"].ToString());
                    }
                }
                // The reader is closed before returning because the caller goes on to reuse the
                // same command and connection, which cannot run another command while a reader is
                // open.
                dr.Close();
                Cursor.Current = Cursors.Default;
                return lngTranID;
            }
            catch (SqlException pErr)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = pErr.Message;
                return lngTranID;
            }
        }

        /// <summary>
        /// Finds the cost centre of the WIP rows for a journal, client and job. For rows of type
        /// "Sales Credit Note" or "Bill", only the subtype "Bills Raised" may set the result; rows
        /// of any other type always set it. The last qualifying row read wins. For example, the
        /// rows (Bill, Bills Raised, 7) and (Bill, Other, 9) give 7, while adding a later (Receipt,
        /// any, 3) gives 3.
        /// </summary>
        public int GetWIPCostCentre(SqlCommand objSQlComm, int JID, int Client, int Job, string AdjType)
        {
            objSQlComm.Parameters.Clear();
            int lngCostID = 0;
            Cursor.Current = Cursors.WaitCursor;
            string sqlQuery = "SELECT  TRANTYPE, TRANSUBTYPE, COSTCENTREID FROM WIP WHERE JOURNALID=@JOURNALID AND CLIENTID = @CLIENTID AND JOBID = @JOBID ";
            objSQlComm.CommandText = sqlQuery;
            objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
            objSQlComm.Parameters["@JOURNALID"].Value = JID;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Client;
            objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            objSQlComm.Parameters["@JOBID"].Value = Job;

            try
            {
                SqlDataReader dr = null;
                dr = objSQlComm.ExecuteReader();

                while (dr.Read())
                {
                    if (dr["TRANTYPE"].ToString() == "Sales Credit Note" | dr["TRANTYPE"].ToString() == "Bill")
                    {
                        if (dr["TRANSUBTYPE"].ToString() == "Bills Raised")
                        {
                            // A NULL cost centre resets the result to 0, even if an earlier row
                            // had set a value.
                            if (dr["COSTCENTREID"].ToString() == "")
                            {
                                lngCostID = 0;
                            }
                            else
                            {
                                lngCostID = SetIntegerValue(dr["COSTCENTREID"].ToString());
                            }
                        }
                    }
                    else
                    {
                        if (dr["COSTCENTREID"].ToString() == "")
                        {
                            lngCostID = 0;
                        }
                        else
                        {
                            lngCostID = SetIntegerValue(dr["COSTCENTREID"].ToString());
                        }
                    }
                }
                dr.Close();
                Cursor.Current = Cursors.Default;
                return lngCostID;
            }
            catch (SqlException pErr)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = pErr.Message;
                return lngCostID;
            }
        }

        /// <summary>
        /// Adjusts the 'Receipt' / 'Control' journal rows for a TRANID and cost centre by the
        /// change between the new and previous figures, not by the new figures themselves. For
        /// example, an allocation of 150 over a previous 100 adds 50, and a discount of 5 over a
        /// previous 8 adds -3. It returns true even when no row matches.
        /// </summary>
        private bool UpdatePreviousReceiptControl(SqlCommand objSQlComm, int TranID, int CostID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string sqlQuery;
                sqlQuery = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,  DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID AND TRANTYPE = 'Receipt' AND TRANSUBTYPE = 'Control'";
                objSQlComm.CommandText = sqlQuery;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));

                // The double differences are stored in Decimal-typed parameters, so ADO.NET
                // converts them when the command runs.
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@DISCAMOUNT"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException pErr)
            {
                this.ErrorMsg = pErr.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Applies the same delta update as UpdatePreviousReceiptControl, except that the
        /// transaction type comes from AdjType. This targets the 'Control' rows of whichever
        /// document type is being adjusted.
        /// </summary>
        private bool UpdateInvoiceControl(SqlCommand objSQlComm, int TranID, int CostID, double dblAllocAmt, double dblPrevAllocAmt, double dbldisc, double dblPrevDisc, string AdjType)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string sqlQuery;
                sqlQuery = "UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT,  DISCAMOUNT = DISCAMOUNT + @DISCAMOUNT WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID AND TRANTYPE = @TRANTYPE AND TRANSUBTYPE = 'Control'";
                objSQlComm.CommandText = sqlQuery;
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));

                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = (dblAllocAmt - dblPrevAllocAmt);
                objSQlComm.Parameters["@DISCAMOUNT"].Value = (dbldisc - dblPrevDisc);
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;
                objSQlComm.ExecuteNonQuery();

                return true;

            }
            catch (SqlException pErr)
            {
                this.ErrorMsg = pErr.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Counts the current-year ('C') 'Receipt' / 'Master Control' journal rows for strDocNo.
        /// The connection is opened when closed and left open on success, but it is closed on a
        /// SqlException, when the count returned is 0 and the message is in strErrMsg.
        /// </summary>
        public int GetBatchRecord()
        {
            int intBatchCount = 0;
            Cursor.Current = Cursors.WaitCursor;
            string sqlQuery = "SELECT  Count(*) AS TOTREC FROM JOURNAL WHERE TRANTYPE = 'Receipt'  AND DOCNO = @DOCNO AND TRANSUBTYPE = 'Master Control' AND YEARFLAG = 'C'";
            SqlCommand objSQlComm = new SqlCommand(sqlQuery, Connection);
            objSQlComm.Parameters.Add(new SqlParameter("@DOCNO", SqlDbType.VarChar));
            objSQlComm.Parameters["@DOCNO"].Value = strDocNo;

            try
            {
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }

                SqlDataReader dr = null;
                dr = objSQlComm.ExecuteReader();

                while (dr.Read())
                {
                    // COUNT(*) never yields NULL. The empty-text check only guards the conversion
                    // done by SetIntegerValue.
                    if (dr["TOTREC"].ToString() == "")
                    {
                        intBatchCount = 0;
                    }
                    else
                    {
                        intBatchCount = SetIntegerValue(dr["TOTREC"].ToString());
                    }
                }
                dr.Close();
                objSQlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return intBatchCount;
            }
            catch (SqlException pErr)
            {
                Cursor.Current = Cursors.Default;
                strErrMsg = pErr.Message;
                Connection.Close();
                objSQlComm.Dispose();
                return intBatchCount;
            }
        }
    }
}
