using System;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    public class FeesStandaloneAlloc 
    {
        private SqlConnection sqlConn;
        private	SqlCommand sqlComm;
        private SqlTransaction sqlTran;
        private bool boolInTran;
        private int intUserID;
        private int intClientID;
        private int intJobID;
        private string strErrMsg;
        private	bool boolRelateUser;
        private string strEnhancedLinkedClientFunction;
        
        /// <summary>
        ///
        /// </summary>
        public FeesStandaloneAlloc()
        {
           
        }
        /// <summary>
        ///
        /// </summary>
        public int UserID
        {
            get
            {
                return intUserID;
            }
            set
            {
                intUserID= value;
            }
        }
        /// <summary>
        ///
        /// </summary>
        public int ClientID
        {
            get
            {
                return intClientID;
            }
            set
            {
                intClientID = value;
            }
        }
        /// <summary>
        ///
        /// </summary>
        public int JobID
        {
            get
            {
                return intJobID;
            }
            set
            {
                intJobID = value;
            }
        }
        /// <summary>
        ///
        /// </summary>
        public SqlConnection Connection
        {
            get
            {
                return sqlConn;
            }
            set
            {
                sqlConn = value;
            }
        }
        /// <summary>
        ///
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return strErrMsg;
            }
            set
            {
                strErrMsg = value;
            }
        }
        /// <summary>
        ///
        /// </summary>
        public bool RelateUser
        {
            get
            {
                return boolRelateUser;
            }
            set
            {
                boolRelateUser = value;
            }
        }
        public string EnhancedLinkedClientFunction
        {
            get
            {
                return strEnhancedLinkedClientFunction;
            }
            set
            {
                strEnhancedLinkedClientFunction = value;
            }
        }

        /// <summary>
        /// Always reopens the connection before starting the shared transaction. Later calls then
        /// see boolInTran set and use sqlComm instead of opening their own transaction. Returns
        /// false with ErrorMsg set when it fails.
        /// </summary>
        public bool BeginTransaction()
        {
            try
            {
                // An open connection is closed first, which cancels any work still pending on it.
                if(sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }
                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Connection = this.Connection;
                sqlComm.Transaction = sqlTran;
                boolInTran = true;
                return(true);
            }
            catch(Exception e)
            {
                ErrorMsg = e.ToString();
                return(false);
            }
        }
        /// <summary>
        /// Commits the shared transaction and closes the connection. A failure is kept in ErrorMsg
        /// and boolInTran stays true.
        /// </summary>
        public void CommitTransaction()
        {
            try
            {
                sqlTran.Commit();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch(Exception e)
            {
                this.ErrorMsg = e.ToString();
            }
        }
        /// <summary>
        /// Undoes everything done since BeginTransaction. Like commit, a failure only sets
        /// ErrorMsg.
        /// </summary>
        public void RollbackTransaction()
        {
            try
            {
                sqlTran.Rollback();
                sqlComm.Dispose();
                this.Connection.Close();
                boolInTran = false;
            }
            catch(Exception e)
            {
                this.ErrorMsg = e.ToString();
            }
        }

        /// <summary>
        /// Returns the TRANID of journal row MasterControlID. It returns 0 when the row is missing,
        /// TRANID is null, or the query fails, and the query failure is kept in strErrMsg. The
        /// reader closes before returning so the shared command can run its next statement.
        /// </summary>
        public int GetMasterTranID(SqlCommand objSQlComm, int MasterControlID)
        {
            objSQlComm.Parameters.Clear();
 
            int Tran = 0;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            string strSQL = "SELECT  TRANID FROM JOURNAL WHERE ID=@ID ";
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = MasterControlID;
            
            
            try
            {
                SqlDataReader SQLReader = null;
                SQLReader = objSQlComm.ExecuteReader();
                // With several rows the last one read wins.
                while(SQLReader.Read() )
                {
                    if(SQLReader["TRANID"].ToString() == "")
                        Tran = 0;
                    else
                        Tran = Convert.ToInt32(SQLReader["TRANID"].ToString());
                }
        
                SQLReader.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return Tran;
            }
            catch(System.Data.SqlClient.SqlException X)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                strErrMsg = X.Message; 
                return Tran;
            }
        }
        /// <summary>
        /// Returns the cost centre of the WIP row for journal JID, client, job and type. It returns
        /// 0 when none is found or the query fails.
        /// </summary>
        public int GetWIPCostCentre(SqlCommand objSQlComm, int JID, int Client, int Job, string AdjType)
        {
            objSQlComm.Parameters.Clear();
 
            int CostID = 0;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            string strSQL = "SELECT  COSTCENTREID FROM WIP WHERE JOURNALID=@JOURNALID AND CLIENTID = @CLIENTID AND JOBID = @JOBID AND TRANTYPE = @TRANTYPE ";
            // Bill and sales credit note WIP rows are matched only on the 'Bills Raised' sub type,
            // so other sub types of the same journal are ignored.
            if(AdjType == "Sales Credit Note" || AdjType == "Bill")  //sales invoice is being saved as bill
                strSQL += " AND TRANSUBTYPE = @TRANSUBTYPE"  ;  
        
            
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
            objSQlComm.Parameters["@JOURNALID"].Value = JID;
            objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
            objSQlComm.Parameters["@CLIENTID"].Value = Client;
            objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
            objSQlComm.Parameters["@JOBID"].Value = Job;
            objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
            objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;
            if(AdjType == "Sales Credit Note" || AdjType == "Bill")
            {
                objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Bills Raised";
            }
            
            try
            {
                SqlDataReader SQLReader = null;
                SQLReader = objSQlComm.ExecuteReader();
                while(SQLReader.Read() )
                {
                    if(SQLReader["COSTCENTREID"].ToString() == "")
                        CostID = 0;
                    else
                        CostID = Convert.ToInt32(SQLReader["COSTCENTREID"].ToString());
                }
        
                SQLReader.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return CostID;
            }
            catch(System.Data.SqlClient.SqlException X)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                strErrMsg = X.Message; 
                return CostID;
            }
        }
 
        /// <summary>
        /// Adds the allocated amount to the control journal line of the given master transaction
        /// and cost centre. WIP stores sales invoices as "Bill", so that type is mapped to "Sales
        /// Invoice" to match the journal.
        /// </summary>
        private bool UpdatePreviousReceiptControl(SqlCommand objSQlComm, int TranID, int CostID, double dblAllocAmt, string AdjType)
        {
            if(AdjType == "Bill")
                AdjType = "Sales Invoice";   

            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL ="UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT " +
                    " WHERE TRANID = @TRANID AND COSTCENTREID = @COSTCENTREID AND TRANTYPE = @TRANTYPE AND TRANSUBTYPE = 'Control'";
            
                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@COSTCENTREID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt;
                objSQlComm.Parameters["@TRANID"].Value = TranID;
                objSQlComm.Parameters["@COSTCENTREID"].Value = CostID;
                objSQlComm.Parameters["@TRANTYPE"].Value = AdjType;
                
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException X)
            {
                ErrorMsg = X.ToString();
                // Disposing here also disposes the shared command, so the callers stop on the false
                // return.
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Lists the WIP rows of one child client and job under parent PClientID that are not yet
        /// fully allocated, signed for display. IsDraftBill limits bills and credit notes to
        /// signed-off ones (Yes, null or empty). Returns null on a SqlException.
        /// </summary>
        public System.Data.DataTable FetchAllocableData(int PClientID, int CClientID, int JobID, string Selection, bool IsDraftBill)
        {
            string strSQL, strTranType, strSubType, strPurpose, strTranTypeDisp;
            double dblGrossAmt = 0, dblAllocDisc = 0, dblAllocAmt = 0;
            SqlDataReader SQLReader = null;
            System.Data.DataTable dTbl = null;
            string proformabill="";
            //Opening first the connection and the command
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlCommand objSQlComm = new SqlCommand();
            try
            {
                dTbl = new System.Data.DataTable();
                objSQlComm.Connection = sqlConn;

                if(this.sqlConn.State==ConnectionState.Closed )
                {
                    this.sqlConn.Open();
                }
                if(IsDraftBill)
                {
                    strSQL  = "SELECT W.ID as WipID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.DocNo," +
                        "W.ProformaBill, W.RefNo, W.TranType, W.ClientID, W.JobID, W.NetAmount, W.GrossAmount," +
                        "W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                    	"FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                    	"(W.TranType='Bill' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))  OR (W.TranType='Sales Credit Note' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))) ";
                }	
                else
                {
                    strSQL  = "SELECT W.ID as WipID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.DocNo," +
                        "W.ProformaBill, W.RefNo, W.TranType, W.ClientID, W.JobID, W.NetAmount, W.GrossAmount," +
                        "W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "W.TranType IN ('Bill', 'Sales Credit Note')) ";
                }
                strSQL +=  "AND (W.TranSubType IN ('', 'Bills Raised'))  " +
						   "AND W.ClientID = @ClientID AND W.JobID = @JobID AND W.ParentClientID=@ParentClientID " +
						   "AND ABS(W.GrossAmount) <> ABS(W.AllocAmount) AND W.GROSSAMOUNT<>0 ";
                
            	// Any Selection other than these two leaves out the year filter.
            	if(Selection == "Current Year")
            	{
                    strSQL += "AND W.YearFlag = 'C' ";
            	}
            	if(Selection == "Last Year")
            	{
                    strSQL += "AND W.YearFlag = 'L' ";
                } 
                strSQL += " ORDER BY W.TRANDATE, W.ID ";  

            	dTbl.Columns.Add("WipID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JournalID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("ClientID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JobID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime") );
                dTbl.Columns.Add("DocNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("ProformaBill", System.Type.GetType("System.String") );
                dTbl.Columns.Add("RefNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranType", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranTypeDisp", System.Type.GetType("System.String") );
                dTbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("Discount", System.Type.GetType("System.Double") );
            	dTbl.Columns.Add("Allocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("OldAllocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("YearFlag", System.Type.GetType("System.String") );
                objSQlComm.CommandText = strSQL;
            
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ClientID"].Value = CClientID;
                objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objSQlComm.Parameters["@JobID"].Value = JobID;
                objSQlComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ParentClientID"].Value = PClientID;
                
                SQLReader = objSQlComm.ExecuteReader();
            
                strSubType = "";
                while(SQLReader.Read() )
                {
                    strPurpose = "";
                    strTranTypeDisp = "";
                    strSubType = "";
                    // The YearFlag is held in strSubType, which ends up in the YearFlag column.
                    if(!(SQLReader["YearFlag"] == System.DBNull.Value))
                    {
                        strSubType = SQLReader["YearFlag"].ToString();
                    }
                    strTranType = Convert.ToString(SQLReader["TranType"]);

                    strTranTypeDisp = strTranType;
                    // The purpose is read on a separate connection because the main connection is
                    // busy with the open reader. This costs one connection per journal row.
                    if(strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        SqlCommand objSQlCommLoc = new SqlCommand();
                        objSQlCommLoc.Connection = new SqlConnection(sqlConn.ConnectionString);
                        objSQlCommLoc.Connection.Open();
                        objSQlCommLoc.Parameters.Clear();
                        strPurpose = GetPurpose(objSQlCommLoc, Convert.ToInt32(SQLReader["JournalID"].ToString()));
                        objSQlCommLoc.Connection.Close();
                        objSQlCommLoc.Dispose();
                    }
                    if(strTranType=="Bill" || strTranType=="Sales Credit Note")
                    {
                        if( SQLReader["ProformaBill"]== System.DBNull.Value)
                        {
                            proformabill="";
                        }
                        else
                        {
                            proformabill = SQLReader["ProformaBill"].ToString().Trim();
                        }
                    }
                    else
                    {
                        proformabill="";
                    }

                    if (strTranType == "Sales Credit Note")
                    {
                        strTranTypeDisp = "Credit Note";
                    }

                    if (strTranType == "Bill")
                    {
                        dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Sales Credit Note")
                    {
                        dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                        // For credit notes only the allocated amount is negated, so UnAllocAmount
                        // = gross + allocated. Example: gross -100, allocated 40 gives -60.
                        dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Receipt")
                    {
                        // Receipts are stored negative, so both values are flipped to show
                        // positive. Example: gross -500, allocated -200 gives 500 and 200, leaving
                        // 300 unallocated.
                        dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        // These purposes are credits and are flipped like receipts. Any other
                        // purpose keeps its stored sign.
                        if (strPurpose == "Write-Off Bad Debts" || strPurpose == "Rounding Credit" || strPurpose == "Op. Bal (Cr.)" || strPurpose == "OpBal(Cr)NoVAT" || strPurpose == "Loss")
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                        else
                        {
                            dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                    }

                    // && binds tighter than ||, so every bill keeps its discount but a fees
                    // journal keeps it only when its gross is positive.
                    if (strTranType == "Bill" || strTranType == "Fees Journal" && dblGrossAmt > 0)
                        dblAllocDisc = SetDoubleValue(SQLReader["AllocDisc"]);
                    else
                        dblAllocDisc = 0;

                    // Allocation and OldAllocation start at 0 and are filled in by the caller. The
                    // value order must match the column order above.
                    dTbl.Rows.Add(new object[] {
                            Convert.ToInt32(SQLReader["WipID"]), 
                            Convert.ToInt32(SQLReader["JournalID"]), 
                            Convert.ToInt32(SQLReader["ClientID"]), 
                            Convert.ToInt32(SQLReader["JobID"]), 
                            Convert.ToDateTime(SQLReader["TranDate"]), 
                            SQLReader["DocNo"].ToString(), 
                            proformabill, 
                            SQLReader["RefNo"].ToString(), 
                            strTranType, 
                            strTranTypeDisp, 
                            Round(dblGrossAmt, 2), 
                            Round(dblGrossAmt-dblAllocAmt, 2), 
                            Round(dblAllocDisc, 2),
                            0, 
                            0,
                            strSubType});
                }
                SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            	return dTbl;
            }
            catch(SqlException X)
            {
                string ex=X.Message; 
                if(SQLReader != null)
                    SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// This function is used to fetch the client analysis data for a client for the allocation of fees done 
        /// </summary>
        public System.Data.DataTable FetchAllocableData(int PClientID, int CClientID, int JobID, string Selection, string mFetchType, bool IsDraftBill)
        {
            string strSQL, strTranType, strTranTypeDisp, strPurpose;
            string strYearFlag = "";
            string proformabill="";
            double dblGrossAmt = 0, dblAllocDisc = 0, dblAllocAmt = 0;
            double dblCalcAlloc = 0;
            double dblPrevAlloc = 0;

            SqlDataReader SQLReader = null;
            System.Data.DataTable dTbl = null;


            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlCommand objSQlComm = new SqlCommand();

            try
            {
                dTbl = new System.Data.DataTable();
                objSQlComm.Connection = this.sqlConn;

                if(this.sqlConn.State==ConnectionState.Closed )
                {
                    this.sqlConn.Open();
                }
                strSQL  = "SELECT W.ID as WipID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.DocNo," +
                    "W.ProformaBill, W.RefNo, W.TranType, W.ClientID, W.JobID, W.NetAmount, ";
                if(IsDraftBill)
                {
                    strSQL +="W.GrossAmount,W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        	"FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
							"(W.TranType='Bill' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))OR (W.TranType='Sales Credit Note' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))) " ;
                }
                else
                {
                    strSQL +="W.GrossAmount,W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
							"W.TranType IN ('Bill','Sales Credit Note')) " ;
                }
                strSQL	+=  "AND (W.TranSubType IN ('', 'Bills Raised')) " +
							"AND W.GROSSAMOUNT<>0 AND W.ClientID = @ClientID AND W.JobID = @JobID AND W.ParentClientID=@ParentClientID ";
                if(mFetchType=="Outstanding")
                {
                    strSQL+="AND ABS(W.GrossAmount) <> ABS(W.AllocAmount) ";
                }
                if(Selection == "Current Year")
                {
                    strSQL += "AND W.YearFlag = 'C' ";
                }
                if(Selection == "Last Year")
                {
                    strSQL += "AND W.YearFlag = 'L' ";
                }

                strSQL += " ORDER BY W.TRANDATE, W.ID ";  

            	dTbl.Columns.Add("WipID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JournalID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("ClientID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JobID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime") );
                dTbl.Columns.Add("DocNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("ProformaBill", System.Type.GetType("System.String") );
                dTbl.Columns.Add("RefNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranType", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranTypeDisp", System.Type.GetType("System.String") );
                dTbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("Discount", System.Type.GetType("System.Double") );
            	dTbl.Columns.Add("Allocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("OldAllocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("PrevAlloc", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("YearFlag", System.Type.GetType("System.String") );
                objSQlComm.CommandText = strSQL;
            
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ClientID"].Value = CClientID;
                objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objSQlComm.Parameters["@JobID"].Value = JobID;
                objSQlComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ParentClientID"].Value = PClientID;
                // Allows up to 300 seconds, because "All" can return a client's whole history.
                objSQlComm.CommandTimeout = 300;
            
                SQLReader = objSQlComm.ExecuteReader();
            

                while(SQLReader.Read() )
                {
                    strYearFlag="";
                    strPurpose = "";
                    strTranTypeDisp = "";
                    if(!(SQLReader["YearFlag"] == System.DBNull.Value))
                    {
                        strYearFlag = SQLReader["YearFlag"].ToString();
                    }
                    strTranType = Convert.ToString(SQLReader["TranType"]);
                    strTranTypeDisp = strTranType;
                    if(strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        SqlCommand objSQlCommLoc = new SqlCommand();
                        objSQlCommLoc.Connection = new SqlConnection(sqlConn.ConnectionString);
                        objSQlCommLoc.Connection.Open();
                        objSQlCommLoc.Parameters.Clear();
                        strPurpose = GetPurpose(objSQlCommLoc, Convert.ToInt32(SQLReader["JournalID"].ToString()));
                        objSQlCommLoc.Connection.Close();
                        objSQlCommLoc.Dispose();
                    }
                    if(strTranType=="Bill" || strTranType=="Sales Credit Note")
                    {
                        if( SQLReader["ProformaBill"]== System.DBNull.Value)
                        {
                            proformabill="";
                        }
                        else
                        {
                            proformabill = SQLReader["ProformaBill"].ToString().Trim();
                        }
                    }
                    else
                    {
                        proformabill="";
                    }

                    if (strTranType == "Sales Credit Note")
                    {
                        strTranTypeDisp = "Credit Note";
                    }
                    // Unlike the overload above, credit note allocations keep their stored sign
                    // here.
                    if(strTranType == "Bill" || strTranType == "Sales Credit Note")
                    {
                        dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Receipt")
                    {
                        // Both branches flip the sign the same way, so a receipt shows negated
                        // whatever the sign of its gross.
                        if(SetDoubleValue(SQLReader["GrossAmount"]) < 0)
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                        else
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                    }
                    else if (strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        if (strPurpose == "Write-Off Bad Debts" || strPurpose == "Rounding Credit" || strPurpose == "Op. Bal (Cr.)" || strPurpose == "OpBal(Cr)NoVAT" || strPurpose == "Loss")
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                        else
                        {
                            dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                    }
                    if (mFetchType == "All")
                    {
                        dblCalcAlloc = dblAllocAmt;
                        dblPrevAlloc = 0;
                    }
                    else
                    {
                        dblCalcAlloc = 0;
                        dblPrevAlloc = dblAllocAmt;
                    }
                    // Outstanding rows never carry a discount, so Allocation equals the calculated
                    // allocation.
                    if (mFetchType == "Outstanding")
                    {
                        dblAllocDisc = 0;
                    }
                    else
                    {
                        if (strTranType == "Bill" || strTranType == "Fees Journal" && dblGrossAmt > 0)
                            dblAllocDisc = SetDoubleValue(SQLReader["AllocDisc"]);
                        else
                            dblAllocDisc = 0;
                    }
                    dTbl.Rows.Add(new object[] { Convert.ToInt32(SQLReader["WipID"]), 
                            Convert.ToInt32(SQLReader["JournalID"]), 
                            Convert.ToInt32(SQLReader["ClientID"]), 
                            Convert.ToInt32(SQLReader["JobID"]), 
                            Convert.ToDateTime(SQLReader["TranDate"]), 
                            SQLReader["DocNo"].ToString(), 
                            proformabill, 
                            SQLReader["RefNo"].ToString(), 
                            strTranType, 
                            strTranTypeDisp, 
                            Round(dblGrossAmt, 2), 
                            Round(dblGrossAmt - dblAllocAmt, 2),
                            Round(dblAllocDisc, 2),
                            Round(dblCalcAlloc - dblAllocDisc, 2),
                            Round(dblCalcAlloc, 2), 
                            Round(dblPrevAlloc, 2), 
                            strYearFlag});
                }
                SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            	return dTbl;
            }
            catch(SqlException X)
            {
                string ex=X.Message; 
                if(SQLReader != null)
                    SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;

            }
        }

        /// <summary>
        /// Same as the first FetchAllocableData but with no parent client filter, so it matches
        /// rows under every parent for this client and job.
        /// </summary>
        public System.Data.DataTable FetchLinkAllocableData(int CClientID, int JobID, string Selection, bool IsDraftBill)
        {
            string strSQL, strTranType, strSubType, strPurpose, strTranTypeDisp;
            double dblGrossAmt = 0, dblAllocDisc = 0, dblAllocAmt = 0;
            SqlDataReader SQLReader = null;
            System.Data.DataTable dTbl = null;
            string proformabill="";
            //Opening first the connection and the command
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlCommand objSQlComm = new SqlCommand();
            try
            {
                dTbl = new System.Data.DataTable();
                objSQlComm.Connection = sqlConn;

                if(this.sqlConn.State==ConnectionState.Closed )
                {
                    this.sqlConn.Open();
                }
                if(IsDraftBill)
                {
                    strSQL  = "SELECT W.ID as WipID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.DocNo," +
                        "W.ProformaBill, W.RefNo, W.TranType, W.ClientID, W.JobID, W.NetAmount, W.GrossAmount," +
                        "W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "(W.TranType='Bill' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))  OR (W.TranType='Sales Credit Note' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))) ";
                }
                else
                {
                    strSQL  = "SELECT W.ID as WipID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.DocNo," +
                        "W.ProformaBill, W.RefNo, W.TranType, W.ClientID, W.JobID, W.NetAmount, W.GrossAmount," +
                        "W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "W.TranType IN ('Bill', 'Sales Credit Note')) ";
                }
                strSQL +=  "AND (W.TranSubType IN ('', 'Bills Raised'))  " +
                           "AND W.ClientID = @ClientID AND W.JobID = @JobID " +
                           "AND ABS(W.GrossAmount) <> ABS(W.AllocAmount) AND W.GROSSAMOUNT<>0 ";
                
                if(Selection == "Current Year")
                {
                    strSQL += "AND W.YearFlag = 'C' ";
                }
                if(Selection == "Last Year")
                {
                    strSQL += "AND W.YearFlag = 'L' ";
                } 
                strSQL += " ORDER BY W.TRANDATE, W.ID ";  

                dTbl.Columns.Add("WipID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JournalID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("ClientID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JobID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime") );
                dTbl.Columns.Add("DocNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("ProformaBill", System.Type.GetType("System.String") );
                dTbl.Columns.Add("RefNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranType", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranTypeDisp", System.Type.GetType("System.String") );
                dTbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("Discount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("Allocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("OldAllocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("YearFlag", System.Type.GetType("System.String") );
                objSQlComm.CommandText = strSQL;
            
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ClientID"].Value = CClientID;
                objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objSQlComm.Parameters["@JobID"].Value = JobID;

                SQLReader = objSQlComm.ExecuteReader();
            
                strSubType = "";
                while(SQLReader.Read() )
                {
                    strPurpose = "";
                    strTranTypeDisp = "";
                    strSubType = "";
                    if(!(SQLReader["YearFlag"] == System.DBNull.Value))
                    {
                        strSubType = SQLReader["YearFlag"].ToString();
                    }
                    strTranType = Convert.ToString(SQLReader["TranType"]);

                    strTranTypeDisp = strTranType;
                    if(strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        SqlCommand objSQlCommLoc = new SqlCommand();
                        objSQlCommLoc.Connection = new SqlConnection(sqlConn.ConnectionString);
                        objSQlCommLoc.Connection.Open();
                        objSQlCommLoc.Parameters.Clear();
                        strPurpose = GetPurpose(objSQlCommLoc, Convert.ToInt32(SQLReader["JournalID"].ToString()));
                        objSQlCommLoc.Connection.Close();
                        objSQlCommLoc.Dispose();
                    }
                    if(strTranType=="Bill" || strTranType=="Sales Credit Note")
                    {
                        if( SQLReader["ProformaBill"]== System.DBNull.Value)
                        {
                            proformabill="";
                        }
                        else
                        {
                            proformabill = SQLReader["ProformaBill"].ToString().Trim();
                        }
                    }
                    else
                    {
                        proformabill="";
                    }

                    if (strTranType == "Sales Credit Note")
                    {
                        strTranTypeDisp = "Credit Note";
                    }

                    if (strTranType == "Bill")
                    {
                        dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Sales Credit Note")
                    {
                        dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Receipt")
                    {
                        dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        if (strPurpose == "Write-Off Bad Debts" || strPurpose == "Rounding Credit" || strPurpose == "Op. Bal (Cr.)" || strPurpose == "OpBal(Cr)NoVAT" || strPurpose == "Loss")
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                        else
                        {
                            dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                    }

                    if (strTranType == "Bill" || strTranType == "Fees Journal" && dblGrossAmt > 0)
                        dblAllocDisc = SetDoubleValue(SQLReader["AllocDisc"]);
                    else
                        dblAllocDisc = 0;

                    dTbl.Rows.Add(new object[] {
                            Convert.ToInt32(SQLReader["WipID"]), 
                            Convert.ToInt32(SQLReader["JournalID"]), 
                            Convert.ToInt32(SQLReader["ClientID"]), 
                            Convert.ToInt32(SQLReader["JobID"]), 
                            Convert.ToDateTime(SQLReader["TranDate"]), 
                            SQLReader["DocNo"].ToString(), 
                            proformabill, 
                            SQLReader["RefNo"].ToString(), 
                            strTranType, 
                            strTranTypeDisp, 
                            Round(dblGrossAmt, 2), 
                            Round(dblGrossAmt-dblAllocAmt, 2), 
                            Round(dblAllocDisc, 2),
                            0, 
                            0,
                            strSubType});
                }
                SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return dTbl;
            }
            catch(SqlException X)
            {
                string ex=X.Message; 
                if(SQLReader != null)
                    SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;
            }
        }

        /// <summary>
        /// This function is used to fetch the client analysis data for a client for the allocation of fees done 
        /// </summary>
        public System.Data.DataTable FetchLinkAllocableData(int CClientID, int JobID, string Selection, string mFetchType, bool IsDraftBill)
        {
            string strSQL, strTranType, strTranTypeDisp, strPurpose;
            string strYearFlag = "";
            string proformabill="";
            double dblGrossAmt = 0, dblAllocDisc = 0, dblAllocAmt = 0;
            double dblCalcAlloc = 0;
            double dblPrevAlloc = 0;

            SqlDataReader SQLReader = null;
            System.Data.DataTable dTbl = null;


            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlCommand objSQlComm = new SqlCommand();
            try
            {
                dTbl = new System.Data.DataTable();
                objSQlComm.Connection = this.sqlConn;

                if(this.sqlConn.State==ConnectionState.Closed )
                {
                    this.sqlConn.Open();
                }
                strSQL  = "SELECT W.ID as WipID, W.JournalID, W.ClientID, W.JobID, W.TranDate,  W.DocNo," +
                    "W.ProformaBill, W.RefNo, W.TranType, W.ClientID, W.JobID, W.NetAmount, ";
                if(IsDraftBill)
                {
                    strSQL +="W.GrossAmount,W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "(W.TranType='Bill' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))OR (W.TranType='Sales Credit Note' and (W.SignedOff='Yes' or W.SignedOff is null or W.SignedOff=''))) " ;
                }
                else
                {
                    strSQL +="W.GrossAmount,W.AllocDisc, W.AllocAmount, '' as Purpose, W.YearFlag " +
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "W.TranType IN ('Bill','Sales Credit Note')) " ;
                }
                strSQL	+=  "AND (W.TranSubType IN ('', 'Bills Raised')) " +
                            "AND W.GROSSAMOUNT<>0 AND W.ClientID = @ClientID AND W.JobID = @JobID ";
                if(mFetchType=="Outstanding")
                {
                    strSQL+="AND ABS(W.GrossAmount) <> ABS(W.AllocAmount) ";
                }
                if(Selection == "Current Year")
                {
                    strSQL += "AND W.YearFlag = 'C' ";
                }
                if(Selection == "Last Year")
                {
                    strSQL += "AND W.YearFlag = 'L' ";
                }

                strSQL += " ORDER BY W.TRANDATE, W.ID ";  

                dTbl.Columns.Add("WipID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JournalID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("ClientID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JobID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime") );
                dTbl.Columns.Add("DocNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("ProformaBill", System.Type.GetType("System.String") );
                dTbl.Columns.Add("RefNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranType", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranTypeDisp", System.Type.GetType("System.String") );
                dTbl.Columns.Add("GrossAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("UnAllocAmount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("Discount", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("Allocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("OldAllocation", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("PrevAlloc", System.Type.GetType("System.Double") );
                dTbl.Columns.Add("YearFlag", System.Type.GetType("System.String") );
                objSQlComm.CommandText = strSQL;
            
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ClientID"].Value = CClientID;
                objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objSQlComm.Parameters["@JobID"].Value = JobID;

                SQLReader = objSQlComm.ExecuteReader();
            

                while(SQLReader.Read() )
                {
                    strYearFlag="";
                    strPurpose = "";
                    strTranTypeDisp = "";
                    if(!(SQLReader["YearFlag"] == System.DBNull.Value))
                    {
                        strYearFlag = SQLReader["YearFlag"].ToString();
                    }
                    strTranType = Convert.ToString(SQLReader["TranType"]);
                    strTranTypeDisp = strTranType;
                    if(strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        SqlCommand objSQlCommLoc = new SqlCommand();
                        objSQlCommLoc.Connection = new SqlConnection(sqlConn.ConnectionString);
                        objSQlCommLoc.Connection.Open();
                        objSQlCommLoc.Parameters.Clear();
                        strPurpose = GetPurpose(objSQlCommLoc, Convert.ToInt32(SQLReader["JournalID"].ToString()));
                        objSQlCommLoc.Connection.Close();
                        objSQlCommLoc.Dispose();
                    }
                    if(strTranType=="Bill" || strTranType=="Sales Credit Note")
                    {
                        if( SQLReader["ProformaBill"]== System.DBNull.Value)
                        {
                            proformabill="";
                        }
                        else
                        {
                            proformabill = SQLReader["ProformaBill"].ToString().Trim();
                        }
                    }
                    else
                    {
                        proformabill="";
                    }

                    if (strTranType == "Sales Credit Note")
                    {
                        strTranTypeDisp = "Credit Note";
                    }
                    if(strTranType == "Bill" || strTranType == "Sales Credit Note")
                    {
                        dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                        dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                    }
                    else if (strTranType == "Receipt")
                    {
                        if(SetDoubleValue(SQLReader["GrossAmount"]) < 0)
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                        else
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                    }
                    else if (strTranType == "Fees Journal" || strTranType == "Currency Adjustment")
                    {
                        if (strPurpose == "Write-Off Bad Debts" || strPurpose == "Rounding Credit" || strPurpose == "Op. Bal (Cr.)" || strPurpose == "OpBal(Cr)NoVAT" || strPurpose == "Loss")
                        {
                            dblGrossAmt = -1 * SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = -1 * SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                        else
                        {
                            dblGrossAmt = SetDoubleValue(SQLReader["GrossAmount"]);
                            dblAllocAmt = SetDoubleValue(SQLReader["AllocAmount"]);
                        }
                    }

                    if (mFetchType == "All")
                    {
                        dblCalcAlloc = dblAllocAmt;
                        dblPrevAlloc = 0;
                    }
                    else
                    {
                        dblCalcAlloc = 0;
                        dblPrevAlloc = dblAllocAmt;
                    }
                    if (mFetchType == "Outstanding")
                    {
                        dblAllocDisc = 0;
                    }
                    else
                    {
                        if (strTranType == "Bill" || strTranType == "Fees Journal" && dblGrossAmt > 0)
                            dblAllocDisc = SetDoubleValue(SQLReader["AllocDisc"]);
                        else
                            dblAllocDisc = 0;
                    }
                    dTbl.Rows.Add(new object[] { Convert.ToInt32(SQLReader["WipID"]), 
                            Convert.ToInt32(SQLReader["JournalID"]), 
                            Convert.ToInt32(SQLReader["ClientID"]), 
                            Convert.ToInt32(SQLReader["JobID"]), 
                            Convert.ToDateTime(SQLReader["TranDate"]), 
                            SQLReader["DocNo"].ToString(), 
                            proformabill, 
                            SQLReader["RefNo"].ToString(), 
                            strTranType, 
                            strTranTypeDisp, 
                            Round(dblGrossAmt, 2), 
                            Round(dblGrossAmt - dblAllocAmt, 2),
                            Round(dblAllocDisc, 2),
                            Round(dblCalcAlloc - dblAllocDisc, 2),
                            Round(dblCalcAlloc, 2), 
                            Round(dblPrevAlloc, 2), 
                            strYearFlag});
                }
                SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();

                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return dTbl;
            }
            catch(SqlException X)
            {
                string ex=X.Message; 
                if(SQLReader != null)
                    SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;

            }
        }

        /// <summary>
        /// Rounds half away from zero to intDigit places. Example: -2.345 at 2 gives -234.5, the
        /// absolute floor of -234.0 is 234, so the result is -2.34. The string round-trip trims
        /// binary noise before flooring.
        /// </summary>
        public static double Round(double dblVal, int intDigit)
        {
            double dblFinalVal;

            dblFinalVal = Convert.ToDouble(Convert.ToString(dblVal * Math.Pow(10, intDigit)));
            dblFinalVal = Math.Sign(dblFinalVal) * Math.Abs(Math.Floor(dblFinalVal + 0.5));
            return (dblFinalVal / Math.Pow(10, intDigit));
        }

        /// <summary>
        /// Returns every WIP row of the client and job with its stored discount, including fully
        /// allocated ones. Only when EnhancedLinkedClientFunction is exactly "No" is the list
        /// limited to PClientID. Returns null on a SqlException.
        /// </summary>
        public System.Data.DataTable ClearAllocatedData(int PClientID, int CClientID, int JobID)
        {
            string strSQL, strTranType;
            SqlDataReader SQLReader = null;
            System.Data.DataTable dTbl = null;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SqlCommand objSQlComm = new SqlCommand();
            try
            {
                dTbl = new System.Data.DataTable();
                objSQlComm.Connection = this.sqlConn;

                if(this.sqlConn.State==ConnectionState.Closed )
                {
                    this.sqlConn.Open();
                }

                if(EnhancedLinkedClientFunction=="No")
                {
                    strSQL  = "SELECT W.ID as WipID, W.JournalID,W.ParentClientID,W.ClientID, W.JobID,W.TranDate,  W.DocNo, W.RefNo, W.TranType, " +
                        " W.NetAmount,W.GrossAmount,W.AllocDisc, W.AllocAmount "+
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "W.TranType IN ('Bill', 'Sales Credit Note')) AND (W.TranSubType IN ('', 'Bills Raised')) " +
                        "AND W.GROSSAMOUNT<>0 AND W.ClientID = @ClientID AND W.JobID = @JobID AND W.ParentClientID=@ParentClientID "+ 
                        " ORDER BY W.TRANDATE, W.ID ";  
                }
                else
                {
                    strSQL  = "SELECT W.ID as WipID, W.JournalID,W.ParentClientID,W.ClientID, W.JobID,W.TranDate,  W.DocNo, W.RefNo, W.TranType, " +
                        " W.NetAmount,W.GrossAmount,W.AllocDisc, W.AllocAmount "+
                        "FROM WIP W " +
                        "WHERE (W.TranType = 'Receipt' OR W.TranType = 'Fees Journal' OR W.TranType = 'Currency Adjustment' OR " +
                        "W.TranType IN ('Bill', 'Sales Credit Note')) AND (W.TranSubType IN ('', 'Bills Raised')) " +
                        "AND W.GROSSAMOUNT<>0 AND W.ClientID = @ClientID AND W.JobID = @JobID "+ 
                        " ORDER BY W.TRANDATE, W.ID ";  
                }
                dTbl.Columns.Add("WipID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JournalID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("ParentClientID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("ClientID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("JobID", System.Type.GetType("System.Int32") );
                dTbl.Columns.Add("TranDate", System.Type.GetType("System.DateTime") );
                dTbl.Columns.Add("DocNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("RefNo", System.Type.GetType("System.String") );
                dTbl.Columns.Add("TranType", System.Type.GetType("System.String") );
                dTbl.Columns.Add("Discount", System.Type.GetType("System.Double") );
                
                objSQlComm.CommandText = strSQL;
            
                objSQlComm.Parameters.Clear();
                objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objSQlComm.Parameters["@ClientID"].Value = CClientID;
                objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                objSQlComm.Parameters["@JobID"].Value = JobID;
                if(EnhancedLinkedClientFunction=="No")
                {
                    objSQlComm.Parameters.Add(new SqlParameter("@ParentClientID", SqlDbType.Int));
                    objSQlComm.Parameters["@ParentClientID"].Value = PClientID;
                }
                SQLReader = objSQlComm.ExecuteReader();
            
                while(SQLReader.Read() )
                {
                    strTranType = Convert.ToString(SQLReader["TranType"]);
                    dTbl.Rows.Add(new object[] { Convert.ToInt32(SQLReader["WipID"]), 
                            Convert.ToInt32(SQLReader["JournalID"]), 
                            Convert.ToInt32(SQLReader["ParentClientID"]), 
                            Convert.ToInt32(SQLReader["ClientID"]), 
                            Convert.ToInt32(SQLReader["JobID"]), 
                            Convert.ToDateTime(SQLReader["TranDate"]), 
                            SQLReader["DocNo"].ToString(), 
                            SQLReader["RefNo"].ToString(), 
                            strTranType, 
                            SetDoubleValue(SQLReader["AllocDisc"])});
                }
                SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return dTbl;
            }
            catch(SqlException X)
            {
                string ex=X.Message; 
                if(SQLReader != null)
                    SQLReader.Close();
                objSQlComm.Dispose();
                sqlConn.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return null;
            }
            
        }

        /// <summary>
        /// Deletes every allocation for the current ClientID/JobID and zeroes the allocated amount
        /// on all their WIP and Journal rows. Within BeginTransaction the caller commits. Otherwise
        /// it commits itself.
        /// </summary>
        public bool DeleteAllocData()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                if(!boolInTran)
                {
                    if(sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                //Delete Records from allocation
                string strSQL = "Delete from Allocation Where ClientID=@ClientID and JobID=@JobID";
            
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;
               
                sqlComm.ExecuteNonQuery();

                //Update Allocated Amount to nil in WIP
                sqlComm.CommandText  = "Update WIP set AllocAmount=0 Where ClientID=@ClientID and JobID=@JobID";
                sqlComm.ExecuteNonQuery();

                sqlComm.CommandText  = "Update Journal set AllocAmount=0 Where ClientID=@ClientID and JobID=@JobID";
                sqlComm.ExecuteNonQuery();
                                
                if(!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return(true);
            }
            catch(Exception e)
            {
                strErrMsg = e.ToString();
                if(!boolInTran)
                {
                    sqlTran.Rollback();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }
        }

        /// <summary>
        /// Records AllocAmount between a document (DocID/intDocWipID) and an adjustment
        /// (AdjID/intAdjWipID) for the current client and job. It also moves the WIP and Journal
        /// allocated amounts of both sides and of their control lines. Outside an open
        /// BeginTransaction it runs in its own transaction and commits or rolls back before
        /// returning.
        /// </summary>
        public bool InsertAllocationData(int intDocWipID, int intAdjWipID, int DocID, string DocTranType, System.DateTime DocTranDate, int AdjID, string AdjTranType, System.DateTime AdjTranDate, double AllocAmount)
        {
            string strSQL;
            bool boolIsEntryExists = false;
            SqlDataReader SQLReader = null;

            int MasterTran = 0;
            int WIPCostID = 0;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                if(!boolInTran)
                {

                    if(sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                // An existing Doc/Adj pair is topped up rather than duplicated, so calling this
                // twice for the same pair adds the two amounts together.
                strSQL  = "SELECT Count(DocID) TotRec FROM Allocation  ";
                strSQL += "WHERE DocID = @DocID AND AdjID = @AdjID ";
                strSQL += "AND ClientID =  @ClientID AND JobID = @JobID";
                                
                sqlComm.CommandText = strSQL;
                
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                sqlComm.Parameters["@DocID"].Value = DocID;
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = AdjID;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;

                SQLReader = sqlComm.ExecuteReader();

                if(SQLReader.Read())
                {
                    if(SQLReader["TotRec"] != System.DBNull.Value && Convert.ToInt32(SQLReader["TotRec"]) > 0)
                        boolIsEntryExists = true;
                }
                SQLReader.Close();

                if(boolIsEntryExists)
                {
                    strSQL  = "UPDATE Allocation SET Amount = Amount + @Amount, ConvAmount = ConvAmount + @Amount, ";
                    strSQL += "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
                    strSQL += "WHERE DocID = @DocID AND AdjID = @AdjID ";
                    strSQL += "AND ClientID =  @ClientID AND JobID = @JobID";
                                
                    sqlComm.CommandText = strSQL;
                
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                    sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
                    sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));

                    sqlComm.Parameters["@DocID"].Value = DocID;
                    sqlComm.Parameters["@AdjID"].Value = AdjID;
                    sqlComm.Parameters["@Amount"].Value = AllocAmount;
                    sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
                    sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
                    sqlComm.Parameters["@ClientID"].Value = intClientID;
                    sqlComm.Parameters["@JobID"].Value = intJobID;
                
                    sqlComm.ExecuteNonQuery();
                }
                else
                {
                    // A new pair is only inserted for a positive amount. The WIP and Journal
                    // updates below still run for zero or negative amounts, so those balances can
                    // move with no matching Allocation row.
                    if(AllocAmount>0)
                    {
                        strSQL  = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
                        strSQL += "AdjTranType, AdjTranDate, Amount, ClientID, JobID, CreatedBy, CreatedOn, ConvAmount) ";
                        strSQL += "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
                        strSQL += "@AdjTranType, @AdjTranDate, @Amount, @ClientID, @JobID, @CreatedBy, @CreatedOn, @Amount) ";
                                    
                        sqlComm.CommandText = strSQL;
                
                        sqlComm.Parameters.Clear();
                        sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@DocTranDate", SqlDbType.DateTime));
                        sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@AdjTranType", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
                        sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
                        sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                        sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
                        sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
                        sqlComm.Parameters["@DocID"].Value = DocID;
                        sqlComm.Parameters["@DocTranType"].Value = DocTranType;
                        sqlComm.Parameters["@DocTranDate"].Value = DocTranDate;
                        sqlComm.Parameters["@AdjID"].Value = AdjID;
                        sqlComm.Parameters["@AdjTranType"].Value = AdjTranType;
                        sqlComm.Parameters["@AdjTranDate"].Value = AdjTranDate;
                        sqlComm.Parameters["@Amount"].Value = AllocAmount;
                        sqlComm.Parameters["@ClientID"].Value = intClientID;
                        sqlComm.Parameters["@JobID"].Value = intJobID;
                        sqlComm.Parameters["@CreatedBy"].Value = intUserID;
                        sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
                    
                        sqlComm.ExecuteNonQuery();
                    }
                }

                // A receipt's WIP and journal allocated amounts are stored negative, in line with
                // the sign flip the fetch methods apply to receipts. That is why the document side
                // is negated only for receipts.
                strSQL = "UPDATE WIP SET AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
            
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                if(DocTranType == "Receipt")
                    sqlComm.Parameters["@AllocAmount"].Value = -AllocAmount;
                else
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intDocWipID;
                
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
            
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                if(DocTranType == "Receipt")
                {
                    sqlComm.Parameters["@AllocAmount"].Value = (-AllocAmount);
                }
                else
                {
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                }

                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = DocID;
                
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                // A fees journal document spreads the amount over its control lines. Any other
                // type adds it to the single control line found by master TRANID and WIP cost
                // centre.
                if(DocTranType == "Fees Journal")
                {
                    // The master TRANID is taken from the journal row DocID. A missing row gives
                    // 0, and the control updates then match nothing.
                    MasterTran = GetMasterTranID(sqlComm, DocID);
                    
                    ProrataFeesJournal(sqlComm, MasterTran, AllocAmount);    
                }
                else
                {
                    MasterTran = GetMasterTranID(sqlComm, DocID);
                    WIPCostID = GetWIPCostCentre(sqlComm, DocID, intClientID, intJobID, DocTranType);
                    
                    // This amount is passed un-negated even for a receipt, unlike the WIP and
                    // Journal updates just above.
                    if(!UpdatePreviousReceiptControl(sqlComm, MasterTran, WIPCostID, AllocAmount, DocTranType))
                        throw new InvalidOperationException(ErrorMsg);
                }
                sqlComm.Parameters.Clear();
                // The adjustment side is always increased by the positive amount, whatever its
                // type.
                strSQL = "UPDATE Journal SET AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
            
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = AdjID;
                
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();
                if(AdjTranType == "Fees Journal")
                {
                    MasterTran = GetMasterTranID(sqlComm, AdjID);
                    
                    ProrataFeesJournal(sqlComm, MasterTran, AllocAmount);    
                }
                else
                {
                    MasterTran = GetMasterTranID(sqlComm, AdjID);
                    WIPCostID = GetWIPCostCentre(sqlComm, AdjID, intClientID, intJobID, AdjTranType);

                    if(!UpdatePreviousReceiptControl(sqlComm, MasterTran, WIPCostID, AllocAmount, AdjTranType))
                        throw new InvalidOperationException(ErrorMsg);
                }
                sqlComm.Parameters.Clear();

                strSQL = "UPDATE WIP SET AllocAmount = AllocAmount + @AllocAmount ";
                strSQL += "WHERE ID = @ID ";
            
                sqlComm.CommandText = strSQL;

                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intAdjWipID;
                
                sqlComm.ExecuteNonQuery();

                sqlComm.Parameters.Clear();

                if(!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return(true);
            }
            catch(Exception e)
            {
                strErrMsg = e.ToString();
                if(!boolInTran)
                {
                    sqlTran.Rollback();
                    if(SQLReader != null)
                        SQLReader.Close();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return(false);
            }
        }

        /// <summary>
        /// Removes the allocation between a document and an adjustment. Only when the pair exists
        /// does it take back what InsertAllocationData moved on both WIP rows, both Journal rows
        /// and their control lines, with the same receipt sign flip on the document side.
        /// </summary>
        public bool DeleteAllocationData(int intDocWipID, int intAdjWipID, int DocID, string DocTranType, System.DateTime DocTranDate, int AdjID, string AdjTranType, System.DateTime AdjTranDate, double AllocAmount)
        {
            string strSQL;
            bool boolIsEntryExists = false;
            SqlDataReader SQLReader = null;

            int MasterTran = 0;
            int WIPCostID = 0;

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            try
            {
                if(!boolInTran)
                {

                    if(sqlConn.State == System.Data.ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Open();
                    sqlTran = sqlConn.BeginTransaction();
                    sqlComm = new SqlCommand();
                    sqlComm.Connection = this.sqlConn;
                    sqlComm.Transaction = sqlTran;
                }
                strSQL  = "SELECT Count(DocID) TotRec FROM Allocation  ";
                strSQL += "WHERE DocID = @DocID AND AdjID = @AdjID ";
                strSQL += "AND ClientID =  @ClientID AND JobID = @JobID";
                                
                sqlComm.CommandText = strSQL;
                
                sqlComm.Parameters.Clear();
                sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                sqlComm.Parameters["@DocID"].Value = DocID;
                sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                sqlComm.Parameters["@AdjID"].Value = AdjID;
                sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                sqlComm.Parameters["@ClientID"].Value = intClientID;
                sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                sqlComm.Parameters["@JobID"].Value = intJobID;

                SQLReader = sqlComm.ExecuteReader();

                if(SQLReader.Read())
                {
                    if(SQLReader["TotRec"] != System.DBNull.Value && Convert.ToInt32(SQLReader["TotRec"]) > 0)
                        boolIsEntryExists = true;
                }
                SQLReader.Close();

                // A missing pair is not an error. Nothing changes and the method returns true.
                if(boolIsEntryExists)
                {
                    strSQL  = "DELETE FROM Allocation WHERE DocID = @DocID AND AdjID = @AdjID ";
                    strSQL += "AND ClientID =  @ClientID AND JobID = @JobID";

                    sqlComm.CommandText = strSQL;
                
                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));

                    sqlComm.Parameters["@DocID"].Value = DocID;
                    sqlComm.Parameters["@AdjID"].Value = AdjID;
                    sqlComm.Parameters["@ClientID"].Value = intClientID;
                    sqlComm.Parameters["@JobID"].Value = intJobID;
                
                    sqlComm.ExecuteNonQuery();

                    strSQL = "UPDATE WIP SET AllocAmount = AllocAmount - @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
            
                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    if(DocTranType == "Receipt")
                        sqlComm.Parameters["@AllocAmount"].Value = -AllocAmount;
                    else
                        sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = intDocWipID;
                
                    sqlComm.ExecuteNonQuery();

                    sqlComm.Parameters.Clear();
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount - @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
            
                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    if(DocTranType == "Receipt")
                        sqlComm.Parameters["@AllocAmount"].Value = -AllocAmount;
                    else
                        sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;

                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = DocID;
                
                    sqlComm.ExecuteNonQuery();

                    sqlComm.Parameters.Clear();
                    MasterTran = GetMasterTranID(sqlComm, DocID);
                    if(DocTranType == "Fees Journal")
                        ProrataFeesJournal(sqlComm, MasterTran, -AllocAmount);
                    else if(!UpdatePreviousReceiptControl(sqlComm, MasterTran, GetWIPCostCentre(sqlComm, DocID, intClientID, intJobID, DocTranType), -AllocAmount, DocTranType))
                        throw new InvalidOperationException(ErrorMsg);

                    sqlComm.Parameters.Clear();
                    strSQL = "UPDATE Journal SET AllocAmount = AllocAmount - @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
            
                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = AdjID;
                
                    sqlComm.ExecuteNonQuery();

                    sqlComm.Parameters.Clear();
                    MasterTran = GetMasterTranID(sqlComm, AdjID);
                    if(AdjTranType == "Fees Journal")
                        ProrataFeesJournal(sqlComm, MasterTran, -AllocAmount);
                    else if(!UpdatePreviousReceiptControl(sqlComm, MasterTran, GetWIPCostCentre(sqlComm, AdjID, intClientID, intJobID, AdjTranType), -AllocAmount, AdjTranType))
                        throw new InvalidOperationException(ErrorMsg);

                    sqlComm.Parameters.Clear();
                    strSQL = "UPDATE WIP SET AllocAmount = AllocAmount - @AllocAmount ";
                    strSQL += "WHERE ID = @ID ";
            
                    sqlComm.CommandText = strSQL;

                    sqlComm.Parameters.Clear();
                    sqlComm.Parameters.Add(new SqlParameter("@AllocAmount", SqlDbType.Float));
                    sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
                    sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    sqlComm.Parameters["@ID"].Value = intAdjWipID;
                
                    sqlComm.ExecuteNonQuery();

                    sqlComm.Parameters.Clear();
                }

                if(!boolInTran)
                {
                    sqlTran.Commit();
                    sqlComm.Dispose();
                    sqlConn.Close();
                }
            
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return(true);
            }
            catch(Exception e)
            {
                strErrMsg = e.ToString();
                if(!boolInTran)
                {
                    sqlTran.Rollback();
                    if(SQLReader != null)
                        SQLReader.Close();

                    sqlComm.Dispose();
                    sqlConn.Close();
                }
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return(false);
            }
        }
        
        /// <summary>
        /// Spreads an allocation made against a fees journal over all of that journal's control
        /// lines sharing the same TRANID. It uses the command and transaction of the caller.
        /// </summary>
        private void ProrataFeesJournal(SqlCommand objSQlComm, int Tran, double AllocAmount)
        {
            double TotalDebit = 0, TotalCredit = 0;
            GetTotalAmountForFeesAllocation(objSQlComm, Tran, ref TotalDebit, ref TotalCredit);

            System.Data.DataTable dblt;
            dblt = new System.Data.DataTable();
            // The table created on the line above is replaced here. It is null if the query raised
            // a SqlException, and AdjustFeesAllocationDataTable would then throw on the null
            // table.
            dblt = GetFeesAllocationControlRecords(objSQlComm, Tran);

            AdjustFeesAllocationDataTable(objSQlComm, TotalDebit, TotalCredit, AllocAmount, dblt);
            dblt.Dispose();
        }
        private void GetTotalAmountForFeesAllocation(SqlCommand objSQlComm, int Tran, ref double TotalDebit, ref double TotalCredit)
        {
            objSQlComm.Parameters.Clear();
            TotalDebit = 0;
            TotalCredit = 0;
        
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // SUM returns NULL when no control rows match, which the reader shows as an empty
            // string. Both totals then stay 0.
            string strSQL = "SELECT SUM(CREDIT) AS TOTCREDIT, SUM(DEBIT)AS TOTDEBIT FROM JOURNAL WHERE TRANTYPE = 'Fees Journal' AND TRANSUBTYPE = 'Control' AND TRANID = @TRANID";
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            objSQlComm.Parameters["@TRANID"].Value = Tran;

            try
            {
                SqlDataReader SQLReader = null;
                SQLReader = objSQlComm.ExecuteReader();
                while(SQLReader.Read() )
                {
                    if(SQLReader["TOTDEBIT"].ToString() == "")
                        TotalDebit = 0;
                    else
                        TotalDebit = SetDoubleValue(SQLReader["TOTDEBIT"].ToString());

                    if(SQLReader["TOTCREDIT"].ToString() == "")
                        TotalCredit = 0;
                    else
                        TotalCredit = SetDoubleValue(SQLReader["TOTCREDIT"].ToString());
                }
        
                SQLReader.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
            catch(System.Data.SqlClient.SqlException X)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                strErrMsg = X.Message; 
                TotalDebit = 0;
                TotalCredit = 0;
            }
        }

        /// <summary>
        /// Returns the control lines of fees journal Tran in ID order with TOALLOC set to 0.
        /// Returns null if the query fails.
        /// </summary>
        private System.Data.DataTable GetFeesAllocationControlRecords(SqlCommand objSQlComm, int Tran)
        {
            objSQlComm.Parameters.Clear();
 
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            string strSQL = "SELECT ID, DEBIT, CREDIT FROM JOURNAL WHERE TRANTYPE = 'Fees Journal' AND TRANSUBTYPE = 'Control' AND TRANID = @TRANID ORDER BY ID";
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
            objSQlComm.Parameters["@TRANID"].Value = Tran;
        
            SqlDataReader SQLReader = null;


            System.Data.DataTable dblt = null;
            dblt = new System.Data.DataTable();
            dblt.Columns.Add("ID", System.Type.GetType("System.Int32") );
            dblt.Columns.Add("DEBIT", System.Type.GetType("System.Double") );
            dblt.Columns.Add("CREDIT", System.Type.GetType("System.Double") );
            dblt.Columns.Add("TOALLOC", System.Type.GetType("System.Double") );

            try
            {
                SQLReader = objSQlComm.ExecuteReader();
                while(SQLReader.Read() )
                {
                    dblt.Rows.Add(new object[] { Convert.ToInt32(SQLReader["ID"]) , 
                            SetDoubleValue(SQLReader["DEBIT"]) ,
                            SetDoubleValue(SQLReader["CREDIT"]),
                            0});
                }
        
                SQLReader.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return dblt;
            }
            catch(System.Data.SqlClient.SqlException X)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                strErrMsg = X.Message; 
                return null;
            }
        
        }
        /// <summary>
        /// Splits AllocAmount across the fees journal control lines in proportion to each line's
        /// debit, or to its credit when the debit total is zero. Example: lines with debits 60 and
        /// 40 (total 100) and AllocAmount 50 give a ratio of 0.5, so the first line gets 30. The
        /// last line takes the remainder, 50 - 30 = 20, so the shares always add up to AllocAmount
        /// after rounding.
        /// </summary>
        private void AdjustFeesAllocationDataTable(SqlCommand objSQlComm, double TotalDebit, double TotalCredit, double AllocAmount, System.Data.DataTable dbtbl)
        {
            double AmtRatio = 0;
            double PrevAllocTotal = 0;
            double Alloc = 0;
            int NoOfRecords = 0;
            // When both totals are zero the division gives infinity or NaN in double arithmetic
            // rather than throwing. The shares written for every line except the last then come
            // out non-numeric.
            if(TotalDebit == 0)
                AmtRatio = AllocAmount / TotalCredit;
            else
                AmtRatio = AllocAmount / (TotalDebit);
        
            foreach(System.Data.DataRow dtr in dbtbl.Rows) 
            {
                NoOfRecords = NoOfRecords + 1;
                // Every line but the last gets its proportional share, capped at its own debit or
                // credit. The last line absorbs whatever is left, so rounding drift lands on the
                // last line only.
                if(NoOfRecords != dbtbl.Rows.Count)
                {
                    if(TotalDebit == 0)
                    {
                        Alloc = SetDoubleValue(dtr["CREDIT"]) * AmtRatio;
                        // Formatting with "n" rounds to two decimals with group separators, and
                        // SetDoubleValue parses it back under the current culture. If a culture's
                        // separators do not round-trip, the value falls back to 0.
                        Alloc = SetDoubleValue(Alloc.ToString("n"));
                        if(Alloc <= SetDoubleValue(dtr["CREDIT"]))
                            dtr["TOALLOC"] = Alloc.ToString("n");
                        else
                        {
                            Alloc = SetDoubleValue(dtr["CREDIT"]);
                            dtr["TOALLOC"] = Alloc.ToString("n");
                        }
                        PrevAllocTotal = PrevAllocTotal + Alloc;
                    }
                    else
                    {
                        Alloc = SetDoubleValue(dtr["DEBIT"]) * AmtRatio;
                        Alloc = SetDoubleValue(Alloc.ToString("n"));
                        if(Alloc <= SetDoubleValue(dtr["DEBIT"]))
                            dtr["TOALLOC"] = Alloc.ToString("n");
                        else
                        {
                            Alloc = SetDoubleValue(dtr["DEBIT"]);
                            dtr["TOALLOC"] = Alloc.ToString("n");
                        }
                        PrevAllocTotal = PrevAllocTotal + Alloc;
                    }
                }
                else
                {
                    // The remainder is not capped, so the last line can receive more than its own
                    // debit or credit when earlier lines were capped.
                    Alloc = AllocAmount - PrevAllocTotal;
                    Alloc = SetDoubleValue(Alloc.ToString("n"));
            
                    dtr["TOALLOC"] = Alloc.ToString("n");
                    PrevAllocTotal = PrevAllocTotal + Alloc;
                }
            }	
            // The writes happen only after every share is worked out, so a failure part-way
            // through the arithmetic updates no control line.
            foreach(System.Data.DataRow dtr in dbtbl.Rows) {
                int TranCostID = Convert.ToInt32(dtr["ID"]);
                double Alloc_Amt = SetDoubleValue(dtr["TOALLOC"]);
                if(!UpdateFeesJournalControl(objSQlComm, TranCostID, Alloc_Amt))
                    throw new InvalidOperationException(ErrorMsg);
            }
        }
        /// <summary>
        /// Adds dblAllocAmt to one journal line. It returns false and disposes the shared command
        /// on failure, and the caller then throws, so the allocation or its removal returns false.
        /// </summary>
        private bool UpdateFeesJournalControl(SqlCommand objSQlComm, int intID, double dblAllocAmt)
        {
            objSQlComm.Parameters.Clear();
            try
            {
                string strSQL ="UPDATE JOURNAL SET  ALLOCAMOUNT = ALLOCAMOUNT + @ALLOCAMOUNT  "+
                    "WHERE ID = @ID";
        
                objSQlComm.CommandText = strSQL;

                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters["@ID"].Value = intID;
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmt;
                objSQlComm.ExecuteNonQuery();
                return true;
            }
            catch (SqlException X)
            {
                ErrorMsg = X.ToString();
                objSQlComm.Dispose();
                return false;
            }
        }                                                                                                   

        /// <summary>
        /// To get the purpose of a Fees Journal
        /// </summary>
        public string GetPurpose(SqlCommand objSQlComm, int intJournal)
        {
            objSQlComm.Parameters.Clear();
 
            string strPurpose = "";
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            string strSQL = "SELECT PURPOSE FROM JOURNAL WHERE ID = @ID";
            objSQlComm.CommandText = strSQL;
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQlComm.Parameters["@ID"].Value = intJournal;
        
            try
            {
                SqlDataReader SQLReader = null;
                SQLReader = objSQlComm.ExecuteReader();
                while(SQLReader.Read() )
                {
                    if(SQLReader["PURPOSE"].ToString() == "")
                        strPurpose = "";
                    else
                        strPurpose = SQLReader["PURPOSE"].ToString();
                }
        
                SQLReader.Close();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return strPurpose;
            }
            catch(System.Data.SqlClient.SqlException X)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                strErrMsg = X.Message; 
                return strPurpose;
            }
        }

        /// <summary>
        /// Takes the "CA" user lock on ClientID so that only one user allocates fees for the client
        /// at a time. The caller must call ReleaseLock when done.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool rtnValue;
                UserLock objUserLock = new UserLock();

                objUserLock.Connection= this.Connection;
                objUserLock.UserID = this.UserID;
                try
                {
                    objUserLock.LockCode = "CA" ;
                    objUserLock.LockUNO= this.ClientID ;
                    rtnValue = objUserLock.Insertlock() ;
                    if (rtnValue==false)
                    {
                        this.ErrorMsg = objUserLock.ErrorMsg + "this Fees Allocation";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                return(true);
            }
            catch(Exception e)
            {
                ErrorMsg = e.ToString();
                return(false);
            }
        }
        /// <summary>
        /// Returns false when CheckIfItemAlreadyLockedBySameUser reports true for the "CA" lock on
        /// this client.
        /// </summary>
        public bool SetAllocLock()
        {
            try
            {
                bool rtnValue;
                UserLock objUserLock = new UserLock();

                objUserLock.Connection= this.Connection;
                objUserLock.UserID = UserID;
                objUserLock.LockCode = "CA" ;
                objUserLock.LockUNO= this.intClientID ;
                rtnValue = objUserLock.CheckIfItemAlreadyLockedBySameUser();
                if (rtnValue)
                {
                    this.ErrorMsg = objUserLock.ErrorMsg + "this Client";
                    return false;
                }
                return(true);
            }
            catch(Exception e)
            {
                ErrorMsg = e.ToString();
                return(false);
            }
        }

        /// <summary>
        /// Releases the "CA" lock taken by SetLock. A failure leaves ErrorMsg set and returns
        /// false.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool rtnValue;
                UserLock objUserLock = new UserLock();

                objUserLock.Connection= this.Connection;
                objUserLock.UserID = this.UserID;
                try
                {
                    objUserLock.LockCode = "CA" ;
                    objUserLock.LockUNO= this.ClientID ;
                    rtnValue = objUserLock.Releaselock() ;
                    if (rtnValue == false)
                    {
                        this.ErrorMsg = objUserLock.ErrorMsg + "this Fees Allocation";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                return(true);
            }
            catch(Exception e)
            {
                ErrorMsg = e.ToString();
                return(false);
            }
        }


        /// <summary>
        /// Converts null, DBNull or text that cannot be parsed to 0 rather than throwing, so a
        /// missing amount counts as zero.
        /// </summary>
        private double SetDoubleValue(object Val)
        {
            double Dbl = 0;
            try
            {
                Dbl = System.Convert.ToDouble(Val);
            }
            catch{}
        
            return Dbl;
        }

        /// <summary>
        /// Converts to DateTime.MinValue rather than throwing when the value cannot be converted.
        /// </summary>
        private System.DateTime SetDateTimeValue(object Val)
        {
            System.DateTime Dt = new System.DateTime(1,1,1);
            try
            {
                Dt = System.Convert.ToDateTime(Val);
            }
            catch{}
        
            return Dt;
        }

        /// <summary>
        /// Converts to 0 rather than throwing when the value cannot be converted.
        /// </summary>
        private int SetIntegerValue(object Val)
        {
            int Intgr = 0;
            try
            {
                Intgr = System.Convert.ToInt32(Val);
            }
            catch{}
            return Intgr;
        }
        
    }
}
