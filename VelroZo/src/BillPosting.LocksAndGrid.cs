/*
 * Supports bill posting against a SQL Server ledger. It works out the next sales invoice number
 * for a document-number prefix and posts matching debit and credit amounts into WIP analysis rows
 * inside the caller's transaction. It also takes and releases user locks on a bill and its client,
 * and loads the journal rows a billing grid shows. Invoice numbering works on sqlConn, while the
 * grid query and the lock objects use Connection. UpdateWIPAnalysis relies on Connection and
 * SQLTran already being set up by the caller. The lock methods build a fresh UserLock on each call
 * and report failures through ErrorMsg instead of throwing.
 */
namespace VelroZo
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Data.SqlTypes;
	using System.Windows.Forms;

	public partial class BillPosting
	{
		#region privatefunctions
		/// <summary>
		/// Returns the prefix followed by one more than the highest numeric suffix already used on
		/// a Sales Invoice journal row with that prefix. It returns an empty string after a
		/// SqlException. Exceptions of any other type are not caught here and reach the caller.
		/// </summary>
		private string GenerateInvoice(string strDocNO)
		{
			string strINVNo="";
			string strSQL="";
			int intMaxDocNo= 0;
			int intDocNO = 0;
			int intNext = 0;
			SqlDataReader objmyDataReader=null;

			strINVNo = strDocNO;
			try
			{
				if (sqlConn.State == ConnectionState.Closed)
				{
					sqlConn.Open();
				}
				// intDocNO is the prefix length compared by LEFT(), and intNext is the 1-based
				// position where the suffix starts; for prefix "INV" these are 3 and 4.
				intDocNO = strDocNO.Length;
				intNext = strDocNO.Length + 1;
				strSQL = "";
				// The suffix is read as at most 10 characters after the prefix. Ordering the cast
				// suffix descending under TOP 1 picks the highest number instead of the lexically
				// largest string, so "INV41" ranks above "INV7".
				strSQL = "SELECT top 1 CAST(SUBSTRING(DocNo," + intNext.ToString() + ",10) AS int) as MaxDocNo FROM Journal ";
				strSQL = strSQL + "WHERE LEFT(DocNo," + intDocNO.ToString() + ")= @DocNO ";
				strSQL = strSQL + "AND TranType='Sales Invoice' ";
				// The ISNUMERIC filter keeps rows with non-numeric suffixes out of the ranking.
				strSQL = strSQL + "AND ISNUMERIC(SUBSTRING(DocNo," + intNext.ToString() + ",10))<>0 ";
				strSQL = strSQL + "Order By CAST(SUBSTRING(DocNo," + intNext.ToString() + ",10) AS int) Desc ";
				SqlCommand myCommand=new SqlCommand();
				myCommand.Connection = sqlConn;
				myCommand.CommandText=strSQL;
				myCommand.Parameters.Clear();
				// The prefix travels as a parameter, while only the two computed lengths are
				// spliced into the SQL text.
				myCommand.Parameters.Add(new SqlParameter("@DocNo", SqlDbType.VarChar));
				myCommand.Parameters["@DocNo"].Value=strDocNO.Trim();

				objmyDataReader = myCommand.ExecuteReader();
				intMaxDocNo = 0;
				// When no row matches, Read() is false and intMaxDocNo stays 0, so numbering
				// starts at 1.
				if (objmyDataReader.Read())
				{
					// An empty or DBNull value is treated like no row, so the count starts from 0.
					if (objmyDataReader["MaxDocNo"].ToString().Trim().Length > 0)
					{
						if (objmyDataReader["MaxDocNo"] != System.DBNull.Value)
							intMaxDocNo = System.Convert.ToInt32(objmyDataReader["MaxDocNo"].ToString());
						else
							intMaxDocNo = 0;
					}
					else
					{
						intMaxDocNo = 0;
					}
				}
				objmyDataReader.Close();
				myCommand.Dispose();
				myCommand = null;		
				sqlConn.Close();
				// Worked case: existing "INV7" and "INV41" give 41 here, which becomes 42, and the
				// method returns "INV42".
				intMaxDocNo++;
				return strDocNO + intMaxDocNo.ToString();
			}
			catch(SqlException objSQLError)
			{
				ErrorMsg=objSQLError.Message;
				if (objmyDataReader != null)
					objmyDataReader.Close();
				sqlConn.Close();
				return "";
			}
			finally
			{

			}
		
		}
        #endregion
        #region publicfunction 
        /// <summary>
        /// Adds mWIPAmt to DEBIT on row mWIPDrID and to CREDIT on row mWIPCrID, each with a zero
        /// for the other column. It runs on Connection inside SQLTran, so the caller owns opening,
        /// committing and rolling back. Example: (5, 9, 100) adds 100 to row 5's DEBIT and 100 to
        /// row 9's CREDIT.
        /// </summary>
        public void UpdateWIPAnalysis(int mWIPDrID, int mWIPCrID, double mWIPAmt)
        {
            string strSQL = "";
            strSQL = "UPDATE WIPANALYSIS SET CREDIT = CREDIT + @CREDIT, ";
            strSQL += "DEBIT = DEBIT + @DEBIT WHERE ID = @ID ";

            SqlCommand objSQLComm = new SqlCommand(strSQL, Connection);
            // A command run on a connection that has a pending transaction must carry that
            // transaction, so SQLTran is attached before any execution.
            objSQLComm.Transaction = SQLTran;
            objSQLComm.CommandText = strSQL;
            objSQLComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objSQLComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Float));
            objSQLComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Float));
            // An ID of zero or less skips that side, so a one-sided posting is possible. The same
            // command object is reused by resetting its parameter values.
            if (mWIPDrID > 0)
            {
                objSQLComm.Parameters["@ID"].Value = mWIPDrID;
                objSQLComm.Parameters["@DEBIT"].Value = mWIPAmt;
                objSQLComm.Parameters["@CREDIT"].Value = 0;
                objSQLComm.ExecuteNonQuery();
            }

            if (mWIPCrID > 0)
            {
                objSQLComm.Parameters["@ID"].Value = mWIPCrID;
                objSQLComm.Parameters["@DEBIT"].Value = 0;
                objSQLComm.Parameters["@CREDIT"].Value = mWIPAmt;
                objSQLComm.ExecuteNonQuery();
            }
            objSQLComm.Dispose();
            objSQLComm = null;
        }

        /// <summary>
        /// Takes a "BI" lock on this bill and then a "CA" lock on its client, skipping either whose
        /// ID is not positive. It returns true when every lock it tried succeeded, including when
        /// it tried none.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool boolStatus = false;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;


                if (intID > 0)
                {
                    try
                    {
                        objLock.LockCode = "BI";
                        objLock.LockUNO = this.ID;
                        boolStatus = objLock.Insertlock();
                        // On failure, the UserLock's own message is kept and "this Bill" is
                        // appended to it.
                        if (boolStatus == false)
                        {
                            this.ErrorMsg = objLock.ErrorMsg + "this Bill";
                            return false;
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }

                if (intClientID > 0)
                {

                    try
                    {
                        objLock.LockCode = "CA";
                        objLock.LockUNO = this.ClientID;
                        boolStatus = objLock.Insertlock();

                        // If the client lock is refused, the bill lock taken just before is
                        // released, so the method never leaves only half of the pair held.
                        if (boolStatus == false)
                        {
                            if (intID > 0)
                            {
                                objLock.LockCode = "BI";
                                objLock.LockUNO = this.ID;
                                objLock.Releaselock();
                            }
                            this.ErrorMsg = objLock.ErrorMsg + "this Client";

                            return false;
                        }
                    }
                    catch
                    {
                        if (intID > 0)
                        {
                            objLock.LockCode = "BI";
                            objLock.LockUNO = this.ID;
                            objLock.Releaselock();
                        }

                        return false;
                    }
                }
                return true;
            }
            catch(Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }

        }

        /// <summary>
        /// Locks a client under "TS" when strTranType is "Time" and under "OL" for any other value.
        /// The intClientID parameter hides the field of the same name, so the field is neither read
        /// nor changed here.
        /// </summary>
        public bool SetLock(string strTranType, int intClientID)
        {
            try
            {
                bool boolStatus = false;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;

                if (strTranType == "Time") objLock.LockCode = "TS"; else objLock.LockCode = "OL";

                objLock.LockUNO = intClientID;
                boolStatus = objLock.Insertlock();

                if (boolStatus == false)
                {
                    this.ErrorMsg = objLock.ErrorMsg  + "this Client";

                    return false;
                }
                return boolStatus;
            }
            catch (Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }

        }

        /// <summary>
        /// Releases, in order, the "BI" lock on this bill and then the "CA", "TS" and "OL" locks on
        /// the intClientID field. It stops at the first release that fails or throws, so any later
        /// locks in that order stay held. Unlike SetLock, it attempts every release whatever the
        /// IDs are.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool boolStatus = false;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;

                try
                {
                    objLock.LockCode = "BI";
                    objLock.LockUNO = this.ID;
                    boolStatus = objLock.Releaselock();
                    if (boolStatus == false)
                    {
                        this.ErrorMsg = objLock.ErrorMsg + "this Bill";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                try
                {
                    objLock.LockCode = "CA";
                    objLock.LockUNO = this.intClientID;

                    boolStatus = objLock.Releaselock();

                    if (boolStatus == false)
                    {
                        this.ErrorMsg = objLock.ErrorMsg + "this Client";
                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                // "TS" and "OL" locks are released for the field intClientID. They match locks
                // taken by the two-argument SetLock only when that call was given the same client
                // ID.
                try
                {
                    objLock.LockCode = "TS";
                    objLock.LockUNO = this.intClientID;

                    boolStatus = objLock.Releaselock();

                    if (boolStatus == false)
                    {
                        this.ErrorMsg = objLock.ErrorMsg + "this Client";

                        return false;
                    }
                }
                catch
                {
                    return false;
                }

                try
                {
                    objLock.LockCode = "OL";
                    objLock.LockUNO = this.intClientID;

                    boolStatus = objLock.Releaselock();

                    if (boolStatus == false)
                    {
                        this.ErrorMsg = objLock.ErrorMsg + "this Client";

                        return false;
                    }
                }
                catch
                {
                    return false;
                }
                return true;
            }
            catch (Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }

        }

        /// <summary>
        /// Plain pass-throughs to the invoice type, sub type and bill type fields, with no
        /// validation.
        /// </summary>
        public string InvoiceType
        {
            get { return strInvType; }
            set { strInvType = value; }
        }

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
        /// Loads Master Control journal rows of the given transaction types into a DataTable for
        /// the billing grid. It returns null after a SqlException. Stand-alone mode adds DISTINCT
        /// and ignores TransactionYear. Otherwise "Current Year Transactions" limits rows to
        /// YearFlag 'C', "Previous Year Transactions" limits them to 'L', and any other value
        /// applies no year filter.
        /// </summary>
        public DataTable FetchGridData(string strTranType, bool boolStandAlone, string TransactionYear)
        {
            string strSQL;
            SqlDataAdapter objSQL = new SqlDataAdapter();
            DataTable objDataTable = null;

            // The wait cursor is set before the query is built and is reset on both the success
            // path and the SqlException path.
            Cursor.Current = Cursors.WaitCursor;
            strSQL = "Select ";
            if (boolStandAlone) strSQL += " distinct ";
            strSQL += "J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PeriodDesc=CASE WHEN  J.YearFlag='L' THEN 'Previous Year' ELSE PD.PeriodDesc END,";
            strSQL += "J.TranType,J.ProformaBill,J.IgnoreWIP,J.ClientID,J.JobID,";
            strSQL += "J.NominalID,J.AnalysisID,NA.Description As Analysis,J.NetAmount,";
            strSQL += "J.VATAmount,J.GrossAmount,J.VATCode,J.VATRate,J.Narration,";
            strSQL += "J.ProformaBill,NM.Name ClientName,JB.Name As JobName,";
            strSQL += "CL.Code as ClientCode, JB.Code as JobCode, J.YearFlag,J.Status,J.ReviewedByID,J.ApprovedByID,J.SignOffByID, ";
            strSQL += "S.Name as CreatedBy, J.CreatedOn, S1.Name as LastChangedBy,";
            strSQL += "J.LastChangedOn, C.Description As CostCentreCode, J.CostCentreID,S2.Name as Partner,";
            // Rows with a null or empty CurrentStatus are shown as "Signed Off". PeriodDesc reads
            // "Previous Year" for YearFlag 'L' in place of the period's own description.
            strSQL += "CurrentStatus=CASE WHEN  J.CurrentStatus is null or J.CurrentStatus='' THEN 'Signed Off' ELSE J.CurrentStatus END,S3.Code as DraftStaff, ";
            strSQL += "J.DraftDate,S4.Code as ReviewStaff,J.ReviewDate,S5.Code as ApproveStaff,J.ApproveDate,S6.Code as SignOffStaff,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID,J.OriginalDate, ";
            // With draft billing off, every row is coloured "Approved". With it on, only
            // signed-off or status-less rows are "Approved" and the rest are "Draft".
            if (strDraftBilling == "No")
                strSQL += "ColorCode='Approved' ";
            if (strDraftBilling == "Yes")
                strSQL += "ColorCode=CASE WHEN J.CurrentStatus='Signed Off' or J.CurrentStatus is null or J.CurrentStatus='' THEN 'Approved' ELSE 'Draft' END ";
            strSQL += "From Journal J ";
            strSQL += "Inner Join Client CL ON J.ClientID = CL.ID ";
            strSQL += "Inner Join Name NM ON NM.ID = CL.NameID ";
            strSQL += "Left Outer Join Job JB ON J.JobID = JB.ID ";
            strSQL += "Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";
            strSQL += "Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
            strSQL += "Left Outer Join Staff S ON S.ID = J.CreatedBy ";
            strSQL += "Left Outer Join Staff S1 ON S1.ID = J.LastChangedBy ";
            strSQL += "Left Outer Join Staff S2 ON S2.ID = CL.PartnerID ";
            strSQL += "Left  Join Staff S3 ON S3.ID = J.DraftedByID ";
            strSQL += "Left  Join Staff S4 ON S4.ID = J.ReviewedByID ";
            strSQL += "Left  Join Staff S5 ON S5.ID = J.ApprovedByID ";
            strSQL += "Left  Join Staff S6 ON S6.ID = J.SignOffByID ";
            strSQL += "Left Outer Join CostCentre C ON C.ID = J.CostCentreID ";
            // strTranType is a list joined by the sequence quote-comma-quote, and each piece gets
            // its own parameter. Example: "Sales Invoice','Credit Note" becomes "IN
            // (@TranType0,@TranType1)". A null value becomes one parameter holding an empty
            // string.
            string[] arrTranTypes = (strTranType ?? "").Split(new string[] { "','" }, StringSplitOptions.None);
            string strTranTypeParams = "";
            for (int t = 0; t < arrTranTypes.Length; t++)
            {
                if (t > 0) strTranTypeParams += ",";
                strTranTypeParams += "@TranType" + t.ToString();
            }
            strSQL += "Where J.TranType IN (" + strTranTypeParams + ") AND ";
            strSQL += "J.TranSubTYpe = 'Master Control' ";
            if (!boolStandAlone)
            {
                if (TransactionYear == "Current Year Transactions")
                    strSQL += "AND J.YearFlag = 'C' ";
                else if (TransactionYear == "Previous Year Transactions")
                    strSQL += "AND J.YearFlag = 'L' ";
            }
            try
            {
                // The columns are declared with fixed types before Fill, so the grid gets these
                // types and names. Result columns not declared here are added by Fill under its
                // default schema handling.
                objDataTable = new DataTable();
                objDataTable.Columns.Add("ID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("TRANID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("DOCNO", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("RefNo", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TranDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("PeriodNo", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("PeriodDesc", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("BillType", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("TranType", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ClientID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ClientName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobId", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("JobName", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("NominalID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("AnalysisID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("NetAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("VATAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("Analysis", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("VATCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                objDataTable.Columns.Add("Narration", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ProformaBill", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("YearFlag", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostCentreCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("CostCentreID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("Status", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("Partner", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ReviewedByID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("ApprovedByID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("SignOffByID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("CurrentStatus", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DraftStaff", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("DraftDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("ReviewStaff", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ReviewDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("ApproveStaff", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("ApproveDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("SignOffStaff", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("SignOffDate", System.Type.GetType("System.DateTime"));
                objDataTable.Columns.Add("PartnerID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("ManagerID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("LeadStaffID", System.Type.GetType("System.Int32"));
                objDataTable.Columns.Add("ColorCode", System.Type.GetType("System.String"));
                objDataTable.Columns.Add("OriginalDate", System.Type.GetType("System.DateTime"));
               
                objSQL.SelectCommand = new SqlCommand(strSQL, Connection);
                // Allows up to 300 seconds, since this query joins many tables.
                objSQL.SelectCommand.CommandTimeout = 300;
                for (int t = 0; t < arrTranTypes.Length; t++)
                    objSQL.SelectCommand.Parameters.Add(new SqlParameter("@TranType" + t.ToString(), SqlDbType.VarChar)).Value = arrTranTypes[t];
                // Fill opens Connection if it is closed. The explicit Close below then leaves the
                // connection closed whichever state it started in.
                objSQL.Fill(objDataTable);
                DataRow objRow;
                // Rows with AnalysisID 0 are labelled "Split Analysis", and rows with CostCentreID
                // 0 are labelled "Multiple". AcceptChanges keeps these display-only edits from
                // showing as pending modifications.
                DataRow[] myRow = objDataTable.Select("AnalysisID=0");
                for (int r = 0; r < myRow.Length; r++)
                {
                    objRow = myRow[r];
                    objRow["Analysis"] = "Split Analysis";
                    objRow.AcceptChanges();
                }
                myRow = objDataTable.Select("CostCentreID=0");
                for (int r = 0; r < myRow.Length; r++)
                {
                    objRow = myRow[r];
                    objRow["CostCentreCode"] = "Multiple";
                    objRow.AcceptChanges();
                }
                this.Connection.Close();
                objSQL.Dispose();
                objSQL = null;
                Cursor.Current = Cursors.Default;
                return objDataTable;
            }
            catch (SqlException myerror)
            {
                this.ErrorMsg = myerror.Message;
                this.Connection.Close();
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
