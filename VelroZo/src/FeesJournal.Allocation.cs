/*
 * Keeps the ALLOCATION rows that tie a Fees Journal entry to the documents it settles, and rolls
 * those allocations up into the JOURNAL and WIP tables. The private helpers share one calling
 * pattern. Each clears and reuses the caller's SqlCommand inside the open SQLTran. On a
 * SqlException each records ErrorMsg, rolls SQLTran back, disposes the command and returns false,
 * so after a false result neither the command nor the transaction can be used again.
 * UpdateAllocatedAmount writes each settled document's Master Control ALLOCAMOUNT, and
 * UpdateAllocatedAmtInControl reads that total back and spreads it over the document's Control
 * lines by gross amount.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	/// <summary>
	/// Data Class for Fees Journal
	/// </summary>
	public partial class FeesJournal
	{
        #region Allocation

        /// <summary>
        /// Reports whether at least one 'Fees Journal' allocation row matches all four keys:
        /// document, adjusting entry, client and job. A false result also comes back after a
        /// SqlException, and only then is ErrorMsg set and SQLTran rolled back.
        /// </summary>
        private bool CheckAllocationExist(SqlCommand objSQlComm, int intDocID, int intAdjID, int Clientid, int Jobid)
        {
            // Parameters left over from the command's previous statement must go first, because
            // each statement here adds its own set under names that may repeat.
            objSQlComm.Parameters.Clear();
            try
            {
                bool blnAllocationExist = false;
                string strSql = "SELECT * FROM ALLOCATION " +
                        " WHERE ADJTRANTYPE = 'Fees Journal' AND DOCID = @DOCID " +
                        " AND ADJID = @ADJID AND CLIENTID = @CLIENTID AND JOBID = @JOBID";
                objSQlComm.CommandText = strSql;

                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                SqlDataReader objSQLReader = null; ;

                objSQLReader = objSQlComm.ExecuteReader();
                // Only whether a row exists matters, so the loop reads no column; one row or many
                // both give true.
                while (objSQLReader.Read())
                {
                    blnAllocationExist = true;
                }

                objSQLReader.Close();
                return blnAllocationExist;
            }
            catch (SqlException objSQLExc)
            {
                // The rollback ends the shared transaction for every later step, and the caller's
                // command is disposed, so the caller has to stop its whole posting once it gets
                // false.
                ErrorMsg = objSQLExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Adds dblAllocationAmt to the AMOUNT already stored but replaces DISCOUNT outright. For
        /// example, a stored AMOUNT of 100 and DISCOUNT of 3, called with 50 and 5, becomes AMOUNT
        /// 150 and DISCOUNT 5.
        /// </summary>
        private bool UpdateAllocation(SqlCommand objSQlComm, int intDocID, int intAdjID,
                                    double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid)
        {
            // A call with no amount and no discount is a no-op that still reports success, so
            // callers can pass every line without filtering zero lines first.
            if ((dblAllocationAmt == 0) && (dblDiscountAmt == 0))
                return true;

            objSQlComm.Parameters.Clear();
            try
            {
                string strSql = "UPDATE ALLOCATION SET AMOUNT = AMOUNT + @AMOUNT, DISCOUNT = @DISCOUNT " +
                    " WHERE ADJTRANTYPE = 'Fees Journal' AND DOCID = @DOCID AND ADJID = @ADJID AND CLIENTID = @CLIENTID AND JOBID = @JOBID";
                objSQlComm.CommandText = strSql;

                objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));              
                
                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                // The affected-row count is ignored, so true is returned even when no allocation
                // row matched the keys.
                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objSQLExc)
            {
                ErrorMsg = objSQLExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Adds one allocation row with this entry as the adjusting side. Unlike the overload
        /// below, ADJID comes from the class member intID rather than from a parameter, and
        /// ADJTRANDATE comes from dtTranDate.
        /// </summary>
        private bool InsertToAllocation(SqlCommand objSQlComm, int intDocID, string strDocTranType,
                        DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid)
        {
            // Zero amount together with zero discount writes no row and returns true, so no empty
            // allocation rows are ever stored.
            if ((dblAllocationAmt == 0) && (dblDiscountAmt == 0))
                return true;

            objSQlComm.Parameters.Clear();
            try
            {
                string strSql = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSql += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
                strSql += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSql += " VALUES ";
                strSql += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSql += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
                strSql += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSql;

                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANDATE", SqlDbType.DateTime));                
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));

                objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));

                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));                

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
                objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;                
                // The adjusting id is the member intID, so this overload only gives the right
                // ADJID once intID holds the saved entry's id.
                objSQlComm.Parameters["@ADJID"].Value = intID;
                objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Fees Journal";
                objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;

                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                // CREATEDON and LASTCHANGEDON come from two separate DateTime.Now calls, so the
                // two stored times can differ slightly.
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objSQLExc)
            {
                ErrorMsg = objSQLExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Returns the zero-based position of the first row whose COSTID equals CostID. It returns
        /// -1 for a null table or when no row matches; for example, rows with COSTIDs 4, 9 and 9
        /// searched for 9 give 1.
        /// </summary>
        private int GetDataIndex( DataTable dbtbl, int CostID)
        {
            int intIndex = -1;
            int intCountRow = 0;
            if (dbtbl == null)
                return intIndex;

            foreach (DataRow dbRow in dbtbl.Rows)
            {
                // COSTID goes through ToString before conversion, so the column may hold any type
                // whose text is an integer.
                if (Convert.ToInt32( dbRow["COSTID"].ToString()) == CostID)
                    return intCountRow;
                intCountRow++;
            }
            return intIndex;
        }

        /// <summary>
        /// Scans dblHeaderTable for the first row with this client and job and returns its
        /// COSTCENTREID, or 0 when there is no such row or the cell is blank.
        /// </summary>
        private int GetHeaderCostCentre(int intClient, int intJob)
        {
            int intCostID = 0;
            foreach (DataRow dbrow in dblHeaderTable.Rows)
            {
                if ((Convert.ToInt32(dbrow["CLIENTID"]) == intClient)  && ( Convert.ToInt32(dbrow["JOBID"])== intJob))
                {
                    // A DBNull cell gives an empty string from ToString, so a null cost centre
                    // leaves the result at 0 and does not reach Convert.
                    if (dbrow["COSTCENTREID"].ToString() != "")
                        intCostID = Convert.ToInt32(dbrow["COSTCENTREID"]);
                    return intCostID;
                }
            }
            return intCostID;
        }

        /// <summary>
        /// Returns ALLOCATED from the first dblHeaderTable row for this client and job, or 0 when
        /// no row matches.
        /// </summary>
        private double GetHeaderAllocation(int intClient, int intJob)
        {
            double dbAlloc = 0;
            foreach (DataRow dbrow in dblHeaderTable.Rows)
            {
                if ((Convert.ToInt32(dbrow["CLIENTID"]) == intClient) && (Convert.ToInt32(dbrow["JOBID"]) == intJob))
                {
                    // Unlike the other header lookups, there is no blank check here, so the
                    // ALLOCATED cell is converted as it stands.
                    dbAlloc = Convert.ToDouble(dbrow["ALLOCATED"]);
                    return dbAlloc;
                }
            }
            return dbAlloc;
        }

        /// <summary>
        /// Returns AMOUNT from the first dblHeaderTable row matching client and job. It returns 0
        /// when no row matches or the AMOUNT cell is empty or null.
        /// </summary>
        private double GetHeaderAmount(int intClient, int intJob)
        {
            double dbAmount = 0;
            foreach (DataRow dbrow in dblHeaderTable.Rows)
            {
                if ((Convert.ToInt32(dbrow["CLIENTID"]) == intClient) && (Convert.ToInt32(dbrow["JOBID"]) == intJob))
                {
                    // A blank AMOUNT keeps the 0 default, but the matching row still ends the
                    // scan, so a later duplicate row for the same client and job is never read.
                    if (dbrow["AMOUNT"].ToString() != "")
                        dbAmount = Convert.ToDouble(dbrow["AMOUNT"]);
                    return dbAmount;
                }
            }
            return dbAmount;
        }

        /// <summary>
        /// Same insert as the overload above, except that the adjusting entry's id is passed in as
        /// intAdjID instead of being taken from intID. ADJTRANDATE still comes from dtTranDate.
        /// </summary>
        private bool InsertToAllocation(SqlCommand objSQlComm, int intDocID, int intAdjID, string strDocTranType,
                       DateTime dtDocTranDate, double dblAllocationAmt, double dblDiscountAmt, int Clientid, int Jobid)
        {
            // A row with neither amount nor discount is skipped and still counts as success.
            if ((dblAllocationAmt == 0) && (dblDiscountAmt == 0))
                return true;

            objSQlComm.Parameters.Clear();
            try
            {
                string strSql = "INSERT INTO ALLOCATION(DOCID, DOCTRANTYPE, DOCTRANDATE, ADJID, ADJTRANTYPE, ADJTRANDATE, ";
                strSql += "AMOUNT, DISCOUNT, CLIENTID, JOBID, ";
                strSql += "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
                strSql += " VALUES ";
                strSql += "(@DOCID, @DOCTRANTYPE, @DOCTRANDATE, @ADJID, @ADJTRANTYPE, @ADJTRANDATE, ";
                strSql += "@AMOUNT, @DISCOUNT, @CLIENTID, @JOBID, ";
                strSql += "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

                objSQlComm.CommandText = strSql;

                objSQlComm.Parameters.Add(new SqlParameter("@DOCID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@DOCTRANDATE", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANTYPE", SqlDbType.VarChar));
                objSQlComm.Parameters.Add(new SqlParameter("@ADJTRANDATE", SqlDbType.DateTime));

                objSQlComm.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));

                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
                objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

                objSQlComm.Parameters["@DOCID"].Value = intDocID;
                objSQlComm.Parameters["@DOCTRANTYPE"].Value = strDocTranType;
                objSQlComm.Parameters["@DOCTRANDATE"].Value = dtDocTranDate;
                // This is the only difference from the other overload; everything else, including
                // the fixed 'Fees Journal' adjust type, is the same.
                objSQlComm.Parameters["@ADJID"].Value = intAdjID;
                objSQlComm.Parameters["@ADJTRANTYPE"].Value = "Fees Journal";
                objSQlComm.Parameters["@ADJTRANDATE"].Value = dtTranDate;

                objSQlComm.Parameters["@AMOUNT"].Value = dblAllocationAmt;
                objSQlComm.Parameters["@DISCOUNT"].Value = dblDiscountAmt;
                objSQlComm.Parameters["@CLIENTID"].Value = Clientid;
                objSQlComm.Parameters["@JOBID"].Value = Jobid;

                objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
                objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
                objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
                objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

                objSQlComm.ExecuteNonQuery();

                return true;
            }
            catch (SqlException objSQLExc)
            {
                ErrorMsg = objSQLExc.ToString();
                SQLTran.Rollback();
                objSQlComm.Dispose();
                return false;
            }
        }
        #endregion

        /// <summary>
        /// This gathers the allocations made by this entry, either as a Fees Journal or as a
        /// Currency Adjustment depending on strFromPosting. In "Delete" mode it takes each
        /// allocated amount back off the matching Bills Raised WIP line. It then builds
        /// per-document totals and per-cost-centre Control amounts and writes them to JOURNAL. This runs
        /// inside SQLTran, so it must be called while that transaction is open. When a WIP reversal
        /// fails it records ErrorMsg, rolls SQLTran back and returns false.
        /// </summary>
        public bool UpdateAllocatedAmount(string mMode)
        {
            // Every statement in this method runs on this one command, bound to the open SQLTran,
            // so all reads see the transaction's uncommitted writes.
            SqlCommand objSQlComm = new SqlCommand("", Connection);
            objSQlComm.Transaction = SQLTran;
            objSQlComm.Parameters.Clear();

            string strSql = "";
            // Check existing allocation exist
            if (strFromPosting == "Currency Adjustment")
            {
                // strFromPosting decides which kind of adjusting entry owns the allocations. Any
                // value other than "Currency Adjustment" falls to the Fees Journal query.
                strSql = "SELECT DocID, ClientID, JobID, AdjTranType, AdjID, Amount, Discount ";
                strSql += "FROM Allocation WHERE AdjTranType = 'Currency Adjustment' and AdjID=@ID";
            }
            else
            {
                strSql = "SELECT DocID, ClientID, JobID, AdjTranType, AdjID, Amount, Discount ";
                strSql += "FROM Allocation WHERE AdjTranType = 'Fees Journal' and AdjID=@ID";
            }

            objSQlComm.CommandText = strSql;
            objSQlComm.CommandText = strSql;

            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            // The member intID is this entry's id, and it is matched against AdjID, the adjusting
            // side of each allocation.
            objSQlComm.Parameters["@ID"].Value = intID;

            SqlDataReader objSQLReader = null;
            objSQLReader = objSQlComm.ExecuteReader();
            // The reader is copied into a table so it can be closed before the WIP updates below
            // run on the same connection. Discount is selected but not kept, so only Amount is
            // carried forward.
            DataTable objDBTbl = new DataTable();
            objDBTbl.Columns.Add("DOCID", System.Type.GetType("System.Int32"));
            objDBTbl.Columns.Add("CLIENTID", System.Type.GetType("System.Int32"));
            objDBTbl.Columns.Add("JOBID", System.Type.GetType("System.Int32"));
            objDBTbl.Columns.Add("ADJTRANTYPE", System.Type.GetType("System.String"));
            objDBTbl.Columns.Add("AMOUNT", System.Type.GetType("System.Decimal"));
            while (objSQLReader.Read())
            {
                objDBTbl.Rows.Add( Convert.ToInt32(objSQLReader["DOCID"].ToString()), 
                    Convert.ToInt32(objSQLReader["CLIENTID"].ToString()),
                    Convert.ToDouble(objSQLReader["JOBID"].ToString()),
                    objSQLReader["ADJTRANTYPE"].ToString(),
                    Convert.ToDouble(objSQLReader["AMOUNT"].ToString()));
            }
            objSQLReader.Close();

            // Any other mode skips the reversal and goes straight to recomputing totals.
            if (mMode == "Delete")
            {
                foreach (DataRow dbRow in objDBTbl.Rows)
                {
                    // Each allocation is reversed on the WIP 'Bills Raised' line whose JournalID
                    // is the allocated document. For example, GrossAmount 1000, AllocAmount 400
                    // and an allocation of 150 leave AllocAmount 250 and Balance 750.
                    strSql = "UPDATE WIP SET AllocAmount = (AllocAmount-@AllocAmt), ";
                    // In an UPDATE statement, SQL Server evaluates every right-hand side against
                    // the row's values from before the update. So Balance takes the subtraction
                    // itself, to match the AllocAmount left after it.
                    strSql += "Balance = (GrossAmount-(AllocAmount-@AllocAmt)),";
                    strSql += "AllocDisc = (AllocDisc-@Discount) Where JournalID = @ID ";
                    strSql += "AND ClientID = @ClientID AND JobID = @JobID AND ";
                    strSql += "TranSubType = 'Bills Raised' ";
                    objSQlComm.CommandText = strSql;
                    objSQlComm.Parameters.Clear();
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    objSQlComm.Parameters.Add(new SqlParameter("@AllocAmt", SqlDbType.Float));
                    objSQlComm.Parameters.Add(new SqlParameter("@Discount", SqlDbType.Float));
                    objSQlComm.Parameters["@ID"].Value = Convert.ToInt32(dbRow["DOCID"].ToString()); ;
                    objSQlComm.Parameters["@ClientID"].Value = Convert.ToInt32(dbRow["CLIENTID"].ToString());
                    objSQlComm.Parameters["@JobID"].Value = Convert.ToInt32(dbRow["JOBID"].ToString()); ;
                    // Discount is always 0 here, so AllocDisc keeps its value and only the
                    // allocated amount is taken back.
                    objSQlComm.Parameters["@Discount"].Value = 0;
                    objSQlComm.Parameters["@AllocAmt"].Value = Convert.ToDouble(dbRow["Amount"]);
                    try 
                    {
                        objSQlComm.ExecuteNonQuery();
                    }
                    catch (SqlException objSQLExc)
                    {
                        // A failed WIP update stops the reversal part way through, and the
                        // rollback undoes the WIP lines already reversed in this loop along with
                        // the rest of the transaction.
                        ErrorMsg = objSQLExc.ToString();
                        SQLTran.Rollback();
                        objSQlComm.Dispose();
                        return false;
                    }
                
                }
            }

            objSQlComm.Parameters.Clear();

            // Totals each document touched by any allocation with this AdjID, over all of its Bill
            // and Fees Journal allocations from every adjusting entry. AllocAmt already includes
            // the discount; for example, rows of 100 with discount 10 and 50 with discount 0 give
            // AllocAmt 160 and DiscAmt 10.
            strSql = "SELECT DocID, SUM(Amount+Discount) AS AllocAmt, SUM(Discount) As DiscAmt ";
            strSql += "FROM Allocation "; 
            strSql += "WHERE DocTranType IN('Bill','Fees Journal') and DocID IN(SELECT DOCID FROM ALLOCATION WHERE AdjID = @ID) Group By DocID";
            
            objSQlComm.CommandText = strSql;
            objSQlComm.Parameters.Clear();
            objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));

            objSQlComm.Parameters["@ID"].Value = intID;
            DataTable dbTbl = new DataTable();
            dbTbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
            dbTbl.Columns.Add("RecType", System.Type.GetType("System.String"));
            dbTbl.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
            dbTbl.Columns.Add("DiscAmount", System.Type.GetType("System.Double"));

            objSQLReader = objSQlComm.ExecuteReader();
            int mID = 0;
            while (objSQLReader.Read())
            {
                mID = Convert.ToInt32(objSQLReader["DocID"]);
                // Each document's totals are stored against its own JOURNAL ID, tagged "Master
                // Control", and written back by the final loop.
                dbTbl.Rows.Add( mID, "Master Control", 
                        Convert.ToDouble(objSQLReader["AllocAmt"]), 
                        Convert.ToDouble(objSQLReader["DiscAmt"]));
            }
            objSQLReader.Close();
            
            DataTable dbTblMasters = new DataTable("TEMPTABLE");
            // The loop below appends Control rows to dbTbl, and adding rows to a DataTable while a
            // foreach runs over its Rows throws. It therefore walks a copy holding only the Master
            // Control rows.
            dbTblMasters = dbTbl.Copy();
            foreach (DataRow dbRow1 in dbTblMasters.Rows)
            {
                int mTranID = 0;
                string mTranType = "";
                mID = Convert.ToInt32(dbRow1["ID"].ToString());

                objSQlComm.Parameters.Clear();
                // Finds the document's TranID and TranType. If several rows come back the last one
                // wins, and if none do they stay 0 and "", so no Control line will match below.
                strSql = "SELECT TranID, TranType FROM Journal Where ID = @ID";
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ID"].Value = mID;
                objSQlComm.CommandText = strSql;
                objSQLReader = objSQlComm.ExecuteReader();
                while (objSQLReader.Read())
                {
                    mTranID = Convert.ToInt32(objSQLReader["TranID"]);
                    mTranType = objSQLReader["TRANTYPE"].ToString();
                }
                objSQLReader.Close();

                objSQlComm.Parameters.Clear();
                strSql = "SELECT CostCentreID, AllocAmount, AllocDisc FROM WIP Where JournalID = @JournalID ";
                strSql += "AND TranType = @TranType AND TranSubType = 'Bills Raised' ";
                objSQlComm.CommandText = strSql;

                objSQlComm.Parameters.Add(new SqlParameter("@JournalID", SqlDbType.Int));
                objSQlComm.Parameters["@JournalID"].Value = mID;

                objSQlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                // In WIP a Sales Invoice journal is recorded under the TranType "Bill", so the
                // name is mapped before the WIP lines are matched. Any other type is matched as it
                // is.
                if (mTranType == "Sales Invoice")
                    objSQlComm.Parameters["@TranType"].Value = "Bill";
                else
                    objSQlComm.Parameters["@TranType"].Value = mTranType;

                objSQlComm.CommandText = strSql;

                DataTable dbTblWIPAlloc = new DataTable();
                dbTblWIPAlloc.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                dbTblWIPAlloc.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));
                dbTblWIPAlloc.Columns.Add("AllocDisc", System.Type.GetType("System.Double"));

                // Each Bills Raised WIP line gives one cost centre's allocated amount and discount
                // for this document.
                objSQLReader = objSQlComm.ExecuteReader();
                while (objSQLReader.Read())
                {
                    dbTblWIPAlloc.Rows.Add(Convert.ToInt32(objSQLReader["CostCentreID"].ToString()),
                        Convert.ToDouble(objSQLReader["AllocAmount"].ToString()),
                        Convert.ToDouble(objSQLReader["AllocDisc"].ToString()));
                }
                objSQLReader.Close();

                DataTable dbTblWIPAllocCopy = new DataTable("TEMPALLOCTABLE");
                dbTblWIPAllocCopy = dbTblWIPAlloc.Copy();
                foreach (DataRow dbRow in dbTblWIPAllocCopy.Rows)
                {
                    try 
                    {
                        // Only one reader can be open on the connection at a time, so whatever
                        // reader came before is closed ahead of the next ExecuteReader. Closing
                        // one that is already closed does nothing.
                        objSQLReader.Close(); 
                        objSQLReader = null; 
                        
                        // Locates the Control journal line for the same transaction and cost
                        // centre; the WIP line's amounts are then written onto that line.
                        strSql = "SELECT ID FROM Journal WHERE ";
                        strSql += "TranID = @TranID AND TranType = @TranType AND TranSubType = 'Control' ";
                        strSql += "AND CostCentreID = @CostCentreID ";

                        objSQlComm.Parameters.Clear();
                        objSQlComm.CommandText = strSql;

                        objSQlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID", SqlDbType.Int));
                        objSQlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
                        objSQlComm.Parameters["@TranID"].Value = mTranID;
                        objSQlComm.Parameters["@CostCentreID"].Value = Convert.ToInt32(dbRow["CostCentreID"]);
                        objSQlComm.Parameters["@TranType"].Value = mTranType;

                        objSQLReader = objSQlComm.ExecuteReader();

                        // Only the first matching Control line is used. A cost centre with no
                        // Control line adds nothing, and any exception for one cost centre is
                        // swallowed so the remaining ones still run.
                        if (objSQLReader.Read())
                        {
                            dbTbl.Rows.Add(Convert.ToInt32(objSQLReader["ID"]), "Control",
                                Convert.ToDouble(dbRow["AllocAmount"]),
                                Convert.ToDouble(dbRow["AllocDisc"]));
                        }
                        dbTbl.AcceptChanges();
                    }
                    catch { }
                }
                // Closes the last Control lookup's reader before the next document's queries reuse
                // the connection.
                objSQLReader.Close();
            }
            objSQLReader.Close();

            // The gathered totals are written back: each document's Master Control line and each
            // of its cost-centre Control lines take their allocated amount and discount.
            foreach (DataRow dbRow in dbTbl.Rows)
            {
                objSQlComm.Parameters.Clear();
                // Master Control rows carry document totals and Control rows carry per-cost-centre
                // WIP amounts, and both go through the same statement keyed by JOURNAL ID. These
                // updates are not wrapped in a try, so a SqlException reaches the caller with
                // SQLTran still open.
                objSQlComm.CommandText = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT, DISCAMOUNT = @DISCAMOUNT WHERE ID = @ID";
                objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
                objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objSQlComm.Parameters["@ALLOCAMOUNT"].Value = Convert.ToDouble(dbRow["AllocAmount"]);
                objSQlComm.Parameters["@DISCAMOUNT"].Value = Convert.ToDouble(dbRow["DiscAmount"]);
                objSQlComm.Parameters["@ID"].Value = Convert.ToInt32(dbRow["ID"]);
                objSQlComm.ExecuteNonQuery();
            }
            return true;
        }

        /// <summary>
        /// Spreads each settled document's Master Control ALLOCAMOUNT over that document's Control
        /// lines in proportion to their gross amounts. It reads the totals UpdateAllocatedAmount
        /// writes, so it only sees new totals after that method has run on the same transaction.
        /// Unlike the helpers above, a SqlException sets ErrorMsg and returns false without rolling
        /// back.
        /// </summary>
        public bool UpdateAllocatedAmtInControl(SqlCommand objSQlComm, int mID)
        {
            double dblFeeAmount = 0;
            double dblAllocPerc = 0;
            double dblTotalGross = 0;
            double dblGrossAmount = 0;
            double dblAllocAmount = 0;
            double dblLeftAmount = 0;
            // This local hides the class member intID that the other methods use as the current
            // entry's id; inside this method intID is only the Control line being written.
            int intID = 0;
            objSQlComm.Parameters.Clear();

            try
            {
                objSQlComm.Parameters.Clear();
                DataTable dtbl = new DataTable();
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));

                // mID plays the part of the adjusting entry here; each distinct document it
                // settled gets one pass of the loop below.
                string strSql = "SELECT DISTINCT A.DOCID AS JOURNALID FROM ALLOCATION A WHERE A.ADJID = @JOURNALID AND A.DOCTRANTYPE IN('Bill', 'Fees Journal')";
                objSQlComm.CommandText = strSql;
                objSQlComm.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
                objSQlComm.Parameters["@JOURNALID"].Value = mID;
                SqlDataReader objSQLReader = null;
                objSQLReader = objSQlComm.ExecuteReader();
                DataRow partDBRow;
                while (objSQLReader.Read())
                {
                    partDBRow = null;
                    partDBRow = dtbl.NewRow();
                    partDBRow["ID"] = Convert.ToInt32(objSQLReader["JOURNALID"]);
                    dtbl.Rows.Add( partDBRow); 
                }   
                objSQLReader.Close();

                int mJournalID;
                foreach (DataRow dbRow in dtbl.Rows)
                {
                    mJournalID = 0;
                    mJournalID = Convert.ToInt32(dbRow["ID"].ToString());

                    // The allocated total to spread is read from the document's Master Control
                    // line.
                    strSql = "SELECT SUM(ALLOCAMOUNT) AS TOTALLOC FROM JOURNAL WHERE TRANSUBTYPE='Master Control' AND ID=@ID";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSql;
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = mJournalID;

                    objSQLReader = null;
                    objSQLReader = objSQlComm.ExecuteReader();
                    while (objSQLReader.Read())
                    {
                        dblFeeAmount = Convert.ToDouble(objSQLReader["TOTALLOC"].ToString());
                    }
                    objSQLReader.Close();

                    objSQlComm.Parameters.Clear();

                    // Only the row whose ID is the document itself is summed, so the total gross
                    // is that journal line's own gross amount, not the sum of its Control lines.
                    strSql = "SELECT SUM(GROSSAMOUNT) AS TOTGROSS FROM JOURNAL WHERE TRANTYPE IN('Sales Invoice', 'Fees Journal') AND ID=@ID";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSql;
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = mJournalID;

                    objSQLReader = null;
                    objSQLReader = objSQlComm.ExecuteReader();
                    while (objSQLReader.Read())
                    {
                        dblTotalGross = Convert.ToDouble(objSQLReader["TOTGROSS"].ToString());
                    }
                    objSQLReader.Close();

                    objSQlComm.Parameters.Clear();

                    // The share is a plain double division. For example, 100 allocated against a
                    // gross of 300 gives about 0.3333. A zero gross yields infinity or NaN rather
                    // than an exception.
                    dblAllocPerc = dblFeeAmount / dblTotalGross;

                    DataTable TempTable = new DataTable();
                    TempTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                    TempTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                    TempTable.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));

                    // Every Sales Invoice or Fees Journal Control line under the same TRANID as
                    // the document takes a share of the allocation.
                    strSql = "SELECT ID, GROSSAMOUNT FROM JOURNAL WHERE TRANSUBTYPE='Control' AND TRANTYPE IN('Sales Invoice', 'Fees Journal') AND TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND TRANTYPE IN('Sales Invoice', 'Fees Journal')) ";
                    objSQlComm.Parameters.Clear();
                    objSQlComm.CommandText = strSql;
                    objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                    objSQlComm.Parameters["@ID"].Value = mJournalID;

                    objSQLReader = null;
                    objSQLReader = objSQlComm.ExecuteReader();
                    int intcount = 0;
                    while (objSQLReader.Read())
                    {
                        intID = Convert.ToInt32(objSQLReader["ID"].ToString());
                        dblGrossAmount = Convert.ToDouble(objSQLReader["GROSSAMOUNT"].ToString());
                        partDBRow = TempTable.NewRow();
                        partDBRow["ID"] = intID;
                        partDBRow["GrossAmount"] = dblGrossAmount;

                        // Each line's share is gross times the fraction, passed through Round with
                        // 2, and capped at the line's own gross so no line is shown as more than
                        // fully allocated.
                        dblAllocAmount = Round( dblGrossAmount * dblAllocPerc, 2);
                        if (dblAllocAmount > dblGrossAmount)
                            dblAllocAmount = dblGrossAmount;
                        partDBRow["AllocAmount"] = dblAllocAmount;
                        TempTable.Rows.Add( partDBRow);
                        intcount++;
                    }
                    objSQLReader.Close();

                    objSQlComm.Parameters.Clear();

                    // The second pass writes the shares, keeping a running sum of every line but
                    // the last.
                    int iCount = 0;
                    dblLeftAmount = 0;
                    foreach (DataRow dbRow1 in TempTable.Rows)
                    {
                        iCount++;
                        intID = Convert.ToInt32(dbRow1["ID"].ToString());
                        dblAllocAmount = Convert.ToDouble(dbRow1["AllocAmount"].ToString());
                        if (intcount == iCount)
                        {
                            // The last line takes whatever is left, so the written amounts add up
                            // exactly to dblFeeAmount. With 100 over three lines of 100 gross, the
                            // first two get 33.33 each and the last gets 33.34. The gross cap does
                            // not apply to this line.
                            dblAllocAmount = dblFeeAmount - dblLeftAmount;
                        }
                        else
                        {
                            dblLeftAmount += dblAllocAmount;
                        }

                        // The TRANSUBTYPE filter makes sure only Control lines are changed, even
                        // if an ID were to point at another kind of line.
                        strSql = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT WHERE TRANSUBTYPE='Control' AND ID=@ID";
                        objSQlComm.Parameters.Clear();
                        objSQlComm.CommandText = strSql;
                        objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                        objSQlComm.Parameters["@ID"].Value = intID;

                        objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
                        objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;

                        objSQlComm.ExecuteNonQuery();
                    }
                }
                return true;
            }
            catch (SqlException objSQLExc)
            {
                // The transaction is left open here; the caller decides whether to roll it back.
                ErrorMsg = objSQLExc.ToString();
                return false;
            }
        }
    }
}
