/*
 * Supports supplier allocation in the purchase journal: looking up currency rates, clearing and
 * inserting allocation rows, and correcting rounding in converted journal amounts. The read-only
 * lookups open their own connection from this.sqlConn's connection string, which keeps them
 * outside any transaction on the main connection. The write methods use this.sqlConn with a
 * transaction. DeleteAllAllocData joins a caller's transaction when boolInTran is set, and
 * InsertAllocation saves dtblAlloc through a data adapter. RecalculateRoundOff walks a supplier's
 * Master Control entries and passes each transaction to RecalculateConvertedAmount.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace VelroZo
{
	public partial class PurchaseAllocation
	{
		/// <summary>
		/// Resolves the rate in three steps: a non-positive currency ID returns 1, and a positive
		/// supplied rate is returned as it is. Only otherwise is CurrencyRate queried for the row
		/// whose StartDate to FinishDate range contains the date. Example: currency 2 with supplied
		/// rate 0, on a date inside a range holding Rate 1.25, returns 1.25. With no matching range
		/// the result is 1.
		/// </summary>
		private double GetCurrencyRate(int intCurrencyID, DateTime dtTranDate, 
			double dblConversionRate)
		{
			if(intCurrencyID <= 0)return 1;
			if(dblConversionRate > 0) return dblConversionRate;
			string strSQL = "";
			strSQL = "select Rate From CurrencyRate ";
			strSQL += "where @Date between StartDate and FinishDate " +
				" and CurrencyID=@CurrencyID ";
			
			// A separate connection built from the main connection string, so this read is not
			// part of any transaction open on this.sqlConn.
			SqlConnection PCSConn = new SqlConnection(this.sqlConn.ConnectionString);
			SqlCommand sqlComm = new SqlCommand();
			sqlComm.CommandText = strSQL;
            sqlComm.Parameters.Add(new SqlParameter("@CurrencyID",SqlDbType.Int));
            sqlComm.Parameters.Add(new SqlParameter("@Date",SqlDbType.DateTime));
            sqlComm.Parameters["@CurrencyID"].Value = intCurrencyID;
            sqlComm.Parameters["@Date"].Value = dtTranDate;
			sqlComm.Connection = PCSConn;
			try
			{
				PCSConn.Open();
				SqlDataReader dtrPCS = null;
				dtrPCS = sqlComm.ExecuteReader();
				double dblCurRate=0;
				// If several ranges contain the date, the last row read wins. A null or
				// unconvertible Rate becomes 0, and then 1 below.
				while (dtrPCS.Read()) 
				{
					try
					{
						dblCurRate = Convert.ToDouble(dtrPCS["Rate"]);
					}
					catch
					{
						dblCurRate=0;
					}
				}
				dtrPCS.Close();
				PCSConn.Close();
				PCSConn.Dispose();
				sqlComm.Dispose();
				if (dblCurRate <= 0) dblCurRate = 1;
				return dblCurRate;
			}
			catch
			{
				// Any failure, including an open or query error, falls back to a rate of 1.
				sqlComm.Dispose();
				return 1;
			}
		}

		/// <summary>
		/// Reads CurrencyID from the first row of Settings. It returns 0 when there is no row or a
		/// SqlException occurs, and sets strErrMsg on the exception. A 0 passed on to
		/// GetCurrencyRate yields a rate of 1.
		/// </summary>
		private int GetDefaultCurrency()
		{
			int intCurrencyID = 0;
			SqlConnection PCSConn = new SqlConnection(this.sqlConn.ConnectionString);
			if (PCSConn.State == System.Data.ConnectionState.Open)
			{PCSConn.Close();}
			// The open sits outside the try, so a failure to connect is not caught here and
			// reaches the caller.
			PCSConn.Open();	
			string strSQL = "Select CurrencyID from Settings";
			SqlDataReader dtrPCS = null;
			SqlCommand sqlComm = new SqlCommand(strSQL,PCSConn);
			try
			{
				dtrPCS = sqlComm.ExecuteReader();
				if(dtrPCS.Read())
				{
					intCurrencyID = Convert.ToInt32(dtrPCS["CurrencyID"]);	
				}
				dtrPCS.Close();
				PCSConn.Close();
				PCSConn.Dispose();
				sqlComm.Dispose();
			}
			catch(SqlException)
			{strErrMsg = "Fetching Practice Currency";}
			return intCurrencyID;
		}

		/// <summary>
		/// Returns the first row's value of one column as a string, or an empty string when the
		/// table has no rows or the query fails. The names go straight into the SQL text:
		/// GetFieldValue("Settings", "CurrencyID") runs "Select CurrencyID AS CNT FROM Settings"
		/// and reads the CNT alias.
		/// </summary>
		private string GetFieldValue(string TableName, string FieldName)
		{
			string strID = "";
			SqlConnection PCSConn = new SqlConnection(this.sqlConn.ConnectionString);
			if (PCSConn.State == System.Data.ConnectionState.Open)
			{PCSConn.Close();}
			PCSConn.Open();	
			string strSQL = "Select " + FieldName + " AS CNT FROM " + TableName;
			SqlDataReader dtrPCS = null;
			SqlCommand sqlComm = new SqlCommand(strSQL,PCSConn);
			try
			{
				dtrPCS = sqlComm.ExecuteReader();
				if(dtrPCS.Read())
				{
					strID = dtrPCS["CNT"].ToString();	
				}
				dtrPCS.Close();
				PCSConn.Close();
				PCSConn.Dispose();
				sqlComm.Dispose();
			}
			catch(SqlException)
			{strErrMsg = "Fetching Field in " + TableName + " Table";}
			return strID;
		}

		/// <summary>
		/// Removes every allocation tied to the supplier's Master Control journal lines, whether
		/// that line is the document side (DocID) or the adjusting side (AdjID). It then zeroes
		/// DiscAmount and allocamount on all of that supplier's journal lines. On failure strErrMsg
		/// gets the full exception text and the result is false.
		/// </summary>
		public bool DeleteAllAllocData()
		{
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

			try
			{
				// When boolInTran is false, this method owns the work: it reopens this.sqlConn and
				// starts its own transaction and command. When true, it uses this.sqlComm and
				// this.sqlTran already set up by the caller, who then commits or rolls back.
				if (!this.boolInTran)
				{
					if (this.sqlConn.State==System.Data.ConnectionState.Open)
					{this.sqlConn.Close();}
					this.sqlConn.Open();
					this.sqlTran = this.sqlConn.BeginTransaction();
					this.sqlComm = new SqlCommand();
					this.sqlComm.Connection = sqlConn;
					this.sqlComm.Transaction = this.sqlTran;
				}				
				string strSQL = "Delete from allocation where DocID IN" + 
					"(Select ID from journal where " + 
					"supplierid=@SupplierID and Transubtype='Master Control')";
				this.sqlComm.CommandText = strSQL;
				// Parameters are cleared once. The @SupplierID added here serves all three
				// statements, which only change CommandText.
				this.sqlComm.Parameters.Clear();
                this.sqlComm.Parameters.Add(new SqlParameter("@SupplierID",SqlDbType.Int));
				this.sqlComm.Parameters["@SupplierID"].Value = this.intSupplierID;
				this.sqlComm.ExecuteNonQuery();
				
				strSQL = "";
				strSQL = "Delete from allocation where AdjID IN" + 
					"(Select ID from journal where " + 
					"supplierid=@SupplierID and Transubtype='Master Control')";
				this.sqlComm.CommandText = strSQL;
				this.sqlComm.ExecuteNonQuery();

				strSQL = "";
				strSQL = "Update journal set DiscAmount=0,allocamount=0 " + 
					"where SupplierID=@SupplierID ";
				this.sqlComm.CommandText = strSQL;
				this.sqlComm.ExecuteNonQuery();

				// Commit and cleanup happen only for a transaction this method started. A shared
				// one stays open for the caller.
				if (!this.boolInTran)
				{
					this.sqlTran.Commit();
					this.sqlComm.Dispose();
					this.sqlConn.Close();
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				if (!this.boolInTran)
				{
					// Rollback is tried only while the transaction still has a connection, since a
					// SqlTransaction that is already committed or rolled back reports a null
					// Connection.
					if (this.sqlTran != null && this.sqlTran.Connection != null) this.sqlTran.Rollback();
					if (this.sqlComm != null) this.sqlComm.Dispose();
					this.sqlConn.Close();
				}
				System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Writes the rows of dtblAlloc to Allocation in one transaction on this.sqlConn, opening
		/// the connection if it is closed. The connection is left open afterwards.
		/// </summary>
		public bool InsertAllocation()
		{
			string strSQL = "Select * from Allocation";
			if (this.sqlConn.State == System.Data.ConnectionState.Closed) 
				sqlConn.Open();
			SqlCommand SelectCmd = new SqlCommand(strSQL, this.sqlConn);
			strSQL = "";
			strSQL = " INSERT INTO dbo.Allocation ( " +
				"DocID,DocTranType,DocTranDate,AdjID,AdjTranType,AdjTranDate" +
				", Amount" +
				", Discount" +
				", ClientID" +
				", JobID" +
				", CreatedBy" +
				", CreatedOn" +
				", LastChangedBy" +
				", LastChangedOn" +
				", ConvAmount" +
				", ConvDiscount" +
				") VALUES (" + 
				"@DocID,@DocTranType,@DocTranDate,@AdjID,@AdjTranType,@AdjTranDate" +
				",@Amount" +
				",@Discount" +
				",@ClientID" +
				",@JobID" +
				",@CreatedBy" +
				",@CreatedOn" +
				",@LastChangedBy" +
				",@LastChangedOn" +
				",@ConvAmount" +
				",@ConvDiscount" +
				")";
			
			//Insert new record				
			SqlCommand sqlCommInsert = new SqlCommand(strSQL,this.sqlConn);
			// The last argument of each Add maps the parameter to a column of dtblAlloc. The
			// adapter fills every parameter from the matching column of each row it inserts.
			sqlCommInsert.Parameters.Add("@DocID",SqlDbType.Int,4,"DocID");
			sqlCommInsert.Parameters.Add("@DocTranType",SqlDbType.VarChar,4000
				,"DocTranType");
			sqlCommInsert.Parameters.Add("@DocTranDate",SqlDbType.DateTime,8
				,"DocTranDate");
			sqlCommInsert.Parameters.Add("@AdjID",SqlDbType.Int,4,"AdjID");
			sqlCommInsert.Parameters.Add("@AdjTranType",SqlDbType.VarChar,4000
				,"AdjTranType");
			sqlCommInsert.Parameters.Add("@AdjTranDate",SqlDbType.DateTime,8
				,"AdjTranDate");
			sqlCommInsert.Parameters.Add("@Amount",SqlDbType.Decimal,9,"Amount");
			sqlCommInsert.Parameters.Add("@Discount",SqlDbType.Decimal,9,"Discount");
			sqlCommInsert.Parameters.Add("@ClientID",SqlDbType.Int,4,"ClientID");
			sqlCommInsert.Parameters.Add("@JobID",SqlDbType.Int,4,"JobID");
			sqlCommInsert.Parameters.Add("@CreatedBy",SqlDbType.Int,4,"CreatedBy");
			sqlCommInsert.Parameters.Add("@CreatedOn",SqlDbType.DateTime,8
				,"CreatedOn");
			sqlCommInsert.Parameters.Add("@LastChangedBy",SqlDbType.Int,4
				,"LastChangedBy");
			sqlCommInsert.Parameters.Add("@LastChangedOn",SqlDbType.DateTime,8
				,"LastChangedOn");
			sqlCommInsert.Parameters.Add("@ConvAmount",SqlDbType.Decimal,9
				,"ConvAmount");
			sqlCommInsert.Parameters.Add("@ConvDiscount",SqlDbType.Decimal,9
				,"ConvDiscount");

			SqlDataAdapter dadContent = new SqlDataAdapter("Select * from Allocation",
				this.sqlConn);
			dadContent.SelectCommand = SelectCmd;
			dadContent.InsertCommand = sqlCommInsert;
			SqlTransaction tra = null;
			// The transaction comes from the insert command's connection and is attached to that
			// command, which is the one Update runs for rows in the Added state.
			tra=dadContent.InsertCommand.Connection.BeginTransaction();
			dadContent.InsertCommand.Transaction = tra;
			try 
			{
				// Save the allocation rows to the database.
				dadContent.Update(this.dtblAlloc);
				tra.Commit();
				return true;
			}
			catch (SqlException SQLexc)
			{
				// On a SqlException the message is shown in a message box, the whole batch is
				// rolled back, and false is returned.
				string strErrorMessage = SQLexc.Message;
				System.Windows.Forms.MessageBox.Show(strErrorMessage);
				tra.Rollback();
				return false;
			}
		}

		/// <summary>
		/// Collects the supplier's Master Control journal lines of the four purchase transaction
		/// types and reruns the converted-amount correction for each one's transaction. The
		/// supplier ID is an int written into the SQL text, and Fill opens and closes the
		/// connection itself.
		/// </summary>
		private void RecalculateRoundOff()
		{
			string strSQL = "SELECT J.ID, J.TranId, J.TranDate,  ";
			strSQL += "J.DocNo, J.RefNo, J.TranType, J.SupplierID,J.Purpose ";
			strSQL += "FROM JOURNAL J ";
			strSQL += "WHERE (J.TranType IN ('Purchase Invoice', 'Payment', 'Purchase Credit Note', 'Purchase Journal')) ";
			strSQL += "AND J.TranSubType = 'Master Control' ";
			strSQL += "And SupplierID = " + this.intSupplierID.ToString() + " ";
			
			string strCondition = "";
			SqlConnection PCSConn = new SqlConnection(this.sqlConn.ConnectionString);
			SqlDataAdapter sqlDAdap = new SqlDataAdapter (strSQL,PCSConn);
			DataSet dsJournal = new DataSet();
			sqlDAdap.Fill(dsJournal);
			sqlDAdap.Dispose();
			PCSConn.Close();
			int intRow = dsJournal.Tables[0].Rows.Count;
			if(intRow >= 0)
			{
				for (int i=0;i<=intRow-1;i++)
				{
					strCondition = "";
					// strCondition is always empty here, so the purpose is never "Credit" and the
					// adjustment direction depends only on the transaction type.
					RecalculateConvertedAmount(this.SetIntegerValue(
						dsJournal.Tables[0].Rows[i]["TranID"]),
						dsJournal.Tables[0].Rows[i]["TranType"].ToString(),
						strCondition);
				}
			}

		}

		/// <summary>
		/// Corrects rounding differences in the converted (Conv...) amounts of one transaction,
		/// inside a transaction of its own on this.sqlConn. First it brings the Control lines into
		/// line with the Master Control totals. Then it balances converted debits against credits
		/// on all non-master lines by adjusting the last Analysis line. Any failure rolls back both
		/// corrections and is swallowed, with no result or message.
		/// </summary>
		public void RecalculateConvertedAmount(int intTranID, string strTranType,
			string strPurpose)
		{
			string strSQL = "";
			double dblTotalDebit=0;
			double dblTotalCredit=0;
			double dblAdjustAmt=0;
			int intJournalID=0;

			SqlCommand sqlComm = new SqlCommand();
			SqlTransaction sqlTran = null;
			SqlDataReader dtrPCS =null;
			Cursor.Current = Cursors.WaitCursor;
			if (this.sqlConn.State == System.Data.ConnectionState.Open)
			{
				this.sqlConn.Close();
			}
			sqlConn.Open();
			sqlTran=sqlConn.BeginTransaction();
			sqlComm.Connection = sqlConn;
			sqlComm.Transaction = sqlTran;
			try
			{
				//check for control rounding off
				double dblControlTotalDebit=0;
				double dblControlTotalCredit=0;
				double dblControlTotalNet=0;
				double dblControlTotalVAT=0;

				strSQL = "";
				sqlComm.Parameters.Clear();
				// Totals of the converted columns across all Control lines of the transaction,
				// rounded to 2 places below.
				strSQL =  "Select Sum(ConvDebit) as TotalDebit, " + 
					"Sum(ConvCredit) as TotalCredit," +
					"Sum(ConvNetAmount) as TotalNet, "
					+ "Sum(ConvVATAmount) as TotalVAT From Journal ";
				strSQL +=  "Where TranType=@TranType and TranID=@TranID and " +
					"TranSubType='Control'";
                sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TranType",SqlDbType.VarChar));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@TranType"].Value = strTranType;
				sqlComm.CommandText = strSQL;
				dtrPCS = sqlComm.ExecuteReader();
				double	dblCControlTotalDebit=0;
				double	dblCControlTotalCredit=0;
				double  dblCControlTotalNet=0;
				double	dblCControlTotalVAT=0;
				while(dtrPCS.Read())
				{
					dblCControlTotalDebit = 
						this.SetDoubleValue(dtrPCS["TotalDebit"]);
					dblCControlTotalCredit = this.SetDoubleValue(dtrPCS["TotalCredit"]);
					dblCControlTotalNet = this.SetDoubleValue(dtrPCS["TotalNet"]);
					dblCControlTotalVAT = this.SetDoubleValue(dtrPCS["TotalVAT"]);
				}
				dtrPCS.Close();
				dblCControlTotalDebit = Round(dblCControlTotalDebit,2);
				dblCControlTotalCredit = Round(dblCControlTotalCredit,2);
				dblCControlTotalNet = Round(dblCControlTotalNet,2);
				dblCControlTotalVAT = Round(dblCControlTotalVAT,2);
									  

				strSQL = "";
				sqlComm.Parameters.Clear();
				// The same totals for the Master Control line, which are the reference the Control
				// lines must match.
				strSQL =  "Select Sum(ConvDebit) as TotalDebit, " + 
					"Sum(ConvCredit) as TotalCredit,"
					+ "Sum(ConvNetAmount) as TotalNet, "
					+ "Sum(ConvVATAmount) as TotalVAT From Journal ";
				strSQL +=  "Where TranType=@TranType and TranID=@TranID and TranSubType='Master Control'";
                sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TranType",SqlDbType.VarChar));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@TranType"].Value = strTranType;
				sqlComm.CommandText = strSQL;
				dtrPCS = sqlComm.ExecuteReader();
				while(dtrPCS.Read())
				{
					dblControlTotalDebit = this.SetDoubleValue(dtrPCS["TotalDebit"]);
					dblControlTotalCredit = this.SetDoubleValue(dtrPCS["TotalCredit"]);
					dblControlTotalNet = this.SetDoubleValue(dtrPCS["TotalNet"]);
					dblControlTotalVAT = this.SetDoubleValue(dtrPCS["TotalVAT"]);
				}
				dblControlTotalDebit = Round(dblControlTotalDebit,2);
				dblControlTotalCredit = Round(dblControlTotalCredit,2);
				dblControlTotalNet = Round(dblControlTotalNet,2);
				dblControlTotalVAT = Round(dblControlTotalVAT,2);
				dtrPCS.Close();
				
				double dblControlDebitRoundOff=0;
				double dblControlCreditRoundOff=0;
				double dblControlNetRoundOff=0;
				double dblControlVATRoundOff=0;
				// Each difference is Master Control minus Control. Example: a Master ConvDebit of
				// 100.00 against a Control total of 99.99 gives +0.01. That amount is added to a
				// Control line, so the Control total becomes 100.00.
				if (dblControlTotalDebit != dblCControlTotalDebit)
					dblControlDebitRoundOff = dblControlTotalDebit - 
						dblCControlTotalDebit;
				if (dblControlTotalCredit != dblCControlTotalCredit)
					dblControlCreditRoundOff = dblControlTotalCredit - 
						dblCControlTotalCredit;
				if (dblControlTotalNet != dblCControlTotalNet)
					dblControlNetRoundOff = dblControlTotalNet - 
						dblCControlTotalNet;
				if (dblControlTotalVAT != dblCControlTotalVAT)
					dblControlVATRoundOff = dblControlTotalVAT - 
						dblCControlTotalVAT;
				dblControlDebitRoundOff = Round(dblControlDebitRoundOff,2);
				dblControlCreditRoundOff = Round(dblControlCreditRoundOff,2);		
				dblControlNetRoundOff = Round(dblControlNetRoundOff,2);		
				dblControlVATRoundOff = Round(dblControlVATRoundOff,2);			
				if (dblControlDebitRoundOff != 0 || 
					dblControlCreditRoundOff != 0 ||
					dblControlNetRoundOff !=0 ||
					dblControlVATRoundOff!=0)
				{
					strSQL = "";
					sqlComm.Parameters.Clear();
					// Sorting by highest ID first and breaking after one read puts the round-off
					// on the last Control line. If no Control line exists, the ID stays 0.
					strSQL = "Select ID From Journal Where TranType=@TranType and " + 
						"TranID=@TranID and TranSubType='Control' Order By ID DESC";
                    sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@TranType",SqlDbType.VarChar));
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@TranType"].Value = strTranType;
					sqlComm.CommandText = strSQL;
					dtrPCS = sqlComm.ExecuteReader();
					int intJournalCtrlID=0;
					while (dtrPCS.Read()) 
					{
						intJournalCtrlID = Convert.ToInt32(dtrPCS["ID"].ToString());
						break;
					}
					dtrPCS.Close();
				
					strSQL = "";
					sqlComm.Parameters.Clear();
					// All four differences are added in one update. Components that already
					// matched add 0.
					strSQL = "Update Journal Set ConvDebit=ConvDebit+@ConvDebit," + 
						"ConvCredit=ConvCredit+@ConvCredit," + 
						"ConvNetAmount=ConvNetAmount+@ConvNetAmount," + 
						"ConvVATAmount=ConvVATAmount+@ConvVATAmount " +
						"Where TranID=@TranID and ID=@ID";
                    sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvDebit",SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvCredit",SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvNetAmount",SqlDbType.Decimal));
                    sqlComm.Parameters.Add(new SqlParameter("@ConvVATAmount",SqlDbType.Decimal));
                    sqlComm.Parameters["@TranID"].Value = intTranID;
                    sqlComm.Parameters["@ID"].Value = intJournalCtrlID;
                    sqlComm.Parameters["@ConvDebit"].Value = dblControlDebitRoundOff;
                    sqlComm.Parameters["@ConvCredit"].Value = dblControlCreditRoundOff;
                    sqlComm.Parameters["@ConvNetAmount"].Value = dblControlNetRoundOff;
                    sqlComm.Parameters["@ConvVATAmount"].Value = dblControlVATRoundOff;
					sqlComm.CommandText = strSQL;
					sqlComm.ExecuteNonQuery();
			}

				//now recalculate the Analysis
				sqlComm.Parameters.Clear();
				// Runs after the Control update in the same transaction, so these totals include
				// the corrected Control lines. Master Control lines are left out of this balance.
				strSQL = "Select Sum(ConvDebit) as TotalDebit, " + 
					"Sum(ConvCredit) as TotalCredit " + 
					"From Journal Where TranType=@TranType and TranID=@TranID " + 
					"and TranSubType<>'Master Control'";
                sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TranType",SqlDbType.VarChar));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@TranType"].Value = strTranType;
				sqlComm.CommandText = strSQL;
				dtrPCS = sqlComm.ExecuteReader();
				while(dtrPCS.Read())
				{
					dblTotalDebit = this.SetDoubleValue(dtrPCS["TotalDebit"]);
					dblTotalCredit = this.SetDoubleValue(dtrPCS["TotalCredit"]);
				}
				dtrPCS.Close();
				// For Purchase Invoice, Payment, Sales Credit Note or a Credit purpose, the
				// shortfall is credit minus debit; otherwise it is debit minus credit. Example: a
				// Purchase Invoice with converted credits of 120.00 and debits of 119.98 gives
				// 0.02. That amount is added to ConvDebit below, so both sides reach 120.00.
				if (strTranType == "Purchase Invoice" || 
					strTranType == "Payment" || 
					strTranType == "Sales Credit Note"||
					strPurpose == "Credit")
					dblAdjustAmt = dblTotalCredit - dblTotalDebit;
				else
					dblAdjustAmt = dblTotalDebit - dblTotalCredit;
				dblAdjustAmt = Round(dblAdjustAmt,2);

				//Fetch the last Analysis line
				strSQL = "";
				sqlComm.Parameters.Clear();
				// As with the Control line, the adjustment goes to the Analysis line with the
				// highest ID.
				strSQL = "Select ID from Journal Where TranType=@TranType " + 
					"and TranSubType='Analysis' and TranID=@TranID Order By ID DESC";
                sqlComm.Parameters.Add(new SqlParameter("@TranID",SqlDbType.Int));
                sqlComm.Parameters.Add(new SqlParameter("@TranType",SqlDbType.VarChar));
                sqlComm.Parameters["@TranID"].Value = intTranID;
                sqlComm.Parameters["@TranType"].Value = strTranType;
				sqlComm.CommandText = strSQL;
				dtrPCS = sqlComm.ExecuteReader();
				while (dtrPCS.Read()) 
				{
					intJournalID=this.SetIntegerValue(dtrPCS["ID"].ToString());
					break;
				}
				dtrPCS.Close();
				
				strSQL = "";
				sqlComm.Parameters.Clear();
				// The column matches the direction computed above: a credit-minus-debit shortfall
				// is added to debit, and a debit-minus-credit one to credit. A negative amount
				// reduces that column.
				if (strTranType == "Purchase Invoice" || strTranType == "Payment" || 
					strTranType == "Sales Credit Note" || strPurpose == "Credit")
					strSQL = "Update Journal Set ConvDebit=ConvDebit+@AdjustAmt " + 
						"Where ID=@ID";
				else
					strSQL = "Update Journal Set ConvCredit=ConvCredit+@AdjustAmt " +
						"Where ID=@ID";
                sqlComm.Parameters.Add(new SqlParameter("@ID",SqlDbType.Int));
                sqlComm.Parameters["@ID"].Value = intJournalID;
                sqlComm.Parameters.Add(new SqlParameter("@AdjustAmt",SqlDbType.Decimal));
                sqlComm.Parameters["@AdjustAmt"].Value = dblAdjustAmt;
				sqlComm.CommandText = strSQL;
				sqlComm.ExecuteNonQuery();
				Cursor.Current = Cursors.Default;
				sqlTran.Commit();
				sqlComm.Dispose();
				sqlConn.Close();
			}
			catch
			{
				// The rollback undoes the Control and Analysis updates together, so either both
				// corrections apply or neither does.
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				if (dtrPCS != null) dtrPCS.Close();
				sqlComm.Dispose();
				sqlConn.Close();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Reads from the dsConversionRate cache, so FillConversionRate must have run first. It
		/// returns the ConversionRate of the row with the given ID, or 0 when there is none. A 0
		/// passed as GetCurrencyRate's rate makes it fall back to the dated CurrencyRate lookup.
		/// </summary>
		private double GetConversionRate(int intAdjID)
		{
			double dblConvRate=0;
			DataRow [] foundRows;
			foundRows = dsConversionRate.Tables[0].Select("ID='"+ intAdjID.ToString() +"'");
			int intRow = foundRows.Length;
			if(intRow >= 0)
			{
				for (int i=0;i<=intRow-1;i++)
				{
					dblConvRate = this.SetDoubleValue(foundRows[i]["ConversionRate"].ToString());
				}
			}
			return dblConvRate;
		}
		/// <summary>
		/// Replaces the cache with a new DataSet holding ConversionRate and ID for every Journal
		/// row. The adapter opens and closes its own connection during Fill.
		/// </summary>
		private void FillConversionRate()
		{
			string strSQL = "";
			SqlConnection PCSConn = new SqlConnection(this.sqlConn.ConnectionString);
			if (PCSConn.State != System.Data.ConnectionState.Closed) 
				{PCSConn.Close();}
			strSQL = "select ConversionRate,ID from Journal  ";
			dsConversionRate = new DataSet();
			SqlDataAdapter sqlDAdap = new SqlDataAdapter(strSQL, PCSConn);
			sqlDAdap.Fill(dsConversionRate);
			sqlDAdap.Dispose();
			PCSConn.Close();
			PCSConn.Dispose();
		}
	}
}
