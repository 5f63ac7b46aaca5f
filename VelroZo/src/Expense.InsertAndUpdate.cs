/*
 * Saves an expense entry as a row in the WIP table and keeps the client, job and WIP analysis
 * balances in line with it. InsertData writes a full row and reads back its new identity.
 * UpdateData first moves the entry's allocation rows to the new transaction date, then rewrites
 * either a few fields or the whole row, depending on whether any amount is allocated.
 * UpdateMarkupData rewrites only the amount and markup fields. Each write opens this.Connection if
 * it is closed and runs in its own transaction. For passed entries, the old balance effect is
 * reversed before the row changes and the new one is posted after, in that same transaction.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Expense
	{
		public bool InsertData()
		{
			// The wait cursor is put back to Cursors.Default in the finally block, so it is
			// restored on both the success and the failure path.
			Cursor.Current = Cursors.WaitCursor;

			// The insert and a trailing SELECT @@IDENTITY go to the server as one batch. The
			// reader below then gets a single result set whose ID column holds the identity value
			// produced by the insert.
			string strSQL = "";
			strSQL = "INSERT INTO WIP ";
			strSQL = strSQL + "(TranType, BatchID, BatchNo, YrPrefix,";
			strSQL = strSQL + "StaffID, PostDate, RefNo, BatchTotal,";
			strSQL = strSQL + "CheckTotal, ChequeNo, Narration, TranDate, ";
			strSQL = strSQL + "PeriodNo, ClientID, JobID, CostCentreID,";
			strSQL = strSQL + "WIPDrID, WIPCrID, Units, Rate,";
			strSQL = strSQL + "OriginalRate, SurchargePercent, SurchargeAmount,";
			strSQL = strSQL + "NetAmount, GrossAmount, VATCode, VATRate,";
			strSQL = strSQL + "VATAmount, Passed, ExpenseType, ";
			strSQL = strSQL + "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,CostGrossAmount,CostNetAmount,CostVATAmount,MarkupPercent,MarkupAmount) ";
			strSQL = strSQL + "VALUES (@TranType, @BatchID, @BatchNo, @YrPrefix,";
			strSQL = strSQL + "@StaffID, @PostDate, @RefNo, @BatchTotal,";
			strSQL = strSQL + "@CheckTotal, @ChequeNo, @Narration, @TranDate,";
			strSQL = strSQL + "@PeriodNo, @ClientID, @JobID, @CostCentreID,";
			strSQL = strSQL + "@WIPDrID, @WIPCrID, @Units, @Rate,";
			strSQL = strSQL + "@OriginalRate, @SurchargePercent, @SurchargeAmount,";
			strSQL = strSQL + "@NetAmount, @GrossAmount, @VATCode, @VATRate,";
			strSQL = strSQL + "@VATAmount, @Passed, @ExpenseType, ";
			strSQL = strSQL + "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn,@CostGrossAmount,@CostNetAmount,@CostVATAmount,@MarkupPercent,@MarkupAmount) ";
			strSQL = strSQL + "SELECT @@IDENTITY AS ID " ;
			
			SqlCommand objCommand = null;
			SqlTransaction objTrans = null;
			SqlDataReader oReader = null;

			try
			{
				// These calls run before the connection is opened here. GetPeriodNo receives the
				// same connection and turns dtTranDate into the period number bound to @PeriodNo.
				double RateAmount = GetRateAmout(false);
				CalculateRateAmount(this.intWIPDrID,RateAmount,true);
				int intPeriodNo = Functions.GetPeriodNo(this.Connection , this.dtTranDate);
				objCommand = new SqlCommand(strSQL, this.Connection);
				
				// An already open connection is reused as is. Whichever way it was opened, it is
				// closed again before the method returns.
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				//Create the Transaction
				objTrans = this.Connection.BeginTransaction();
				
				//Bind the command object
				objCommand.Transaction = objTrans;
				// Every placeholder in the VALUES list gets a typed parameter here, and the values
				// are bound below by name.
				objCommand.Parameters.Add(new SqlParameter("@TranType" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@BatchID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@BatchNo" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@YrPrefix" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@StaffID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@PostDate" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@RefNo" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@BatchTotal" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@CheckTotal" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@ChequeNo" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@Narration" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@TranDate" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@PeriodNo" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@ClientID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@JobID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@CostCentreID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@WIPDrID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@WIPCrID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@Units" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@Rate" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@OriginalRate" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@SurchargePercent" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@SurchargeAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@NetAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@GrossAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@VATCode" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@VATRate" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@VATAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@Passed" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@ExpenseType" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@CreatedBy" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@CreatedOn" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedBy" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedOn" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@CostGrossAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@CostNetAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@CostVATAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@MarkupPercent" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@MarkupAmount" , SqlDbType.Float));
                
				//Bind the values
				objCommand.Parameters["@TranType"].Value = "Expense";
				// Most values come straight from this object's fields, so the caller must set them
				// all before calling InsertData.
				objCommand.Parameters["@BatchID"].Value = this.intBatchID;
				objCommand.Parameters["@BatchNo"].Value = this.strBatchNo;
				objCommand.Parameters["@YrPrefix"].Value = this.intYrPrefix;
				objCommand.Parameters["@StaffID"].Value = this.intStaffID;
				objCommand.Parameters["@PostDate"].Value = this.dtPostDate;
				objCommand.Parameters["@RefNo"].Value = this.strRefNo;
				objCommand.Parameters["@BatchTotal"].Value = this.dblBatchTotal;
				objCommand.Parameters["@CheckTotal"].Value = this.dblCheckTotal;
				objCommand.Parameters["@ChequeNo"].Value = this.strChequeNo;
				objCommand.Parameters["@Narration"].Value = this.strNarration;
				objCommand.Parameters["@TranDate"].Value = this.dtTranDate;
				// intPeriodNo comes from the GetPeriodNo lookup made before the transaction
				// started, not from a field.
				objCommand.Parameters["@PeriodNo"].Value = intPeriodNo;
				objCommand.Parameters["@ClientID"].Value = this.intClientID;
				objCommand.Parameters["@JobID"].Value = this.intJobID;
				objCommand.Parameters["@CostCentreID"].Value = this.intCostID;
				objCommand.Parameters["@WIPDrID"].Value = this.intWIPDrID;
				objCommand.Parameters["@WIPCrID"].Value = this.intWIPCrID;
				objCommand.Parameters["@Units"].Value = this.dblUnits;
				objCommand.Parameters["@Rate"].Value = this.dblRate;
				// On insert, OriginalRate is set to the same dblRate as Rate. UpdateUnAllocData
				// instead binds the RateAmount returned by GetRateAmout.
				objCommand.Parameters["@OriginalRate"].Value = this.dblRate;
				objCommand.Parameters["@SurchargePercent"].Value = this.dblSurchargePercent;
				objCommand.Parameters["@SurchargeAmount"].Value = this.dblSurchargeAmount;
				objCommand.Parameters["@NetAmount"].Value = this.dblNetAmount;
				objCommand.Parameters["@GrossAmount"].Value = this.dblGrossAmount;
				objCommand.Parameters["@VatCode"].Value = strVATCode;
				objCommand.Parameters["@VATRate"].Value = this.dblVATRate;
				objCommand.Parameters["@VATAmount"].Value = this.dblVATAmount;
				objCommand.Parameters["@Passed"].Value = this.strPassed;
				objCommand.Parameters["@ExpenseType"].Value = this.strExpenseType;
				// The numeric logon user is passed through a VarChar parameter and converted to
				// text when the command runs.
				objCommand.Parameters["@CreatedBy"].Value = this.intLogonUser;
				// DateTime.Now is read separately for CreatedOn and LastChangedOn, so the two
				// stamps can differ slightly.
				objCommand.Parameters["@CreatedOn"].Value = DateTime.Now;
				objCommand.Parameters["@LastChangedBy"].Value = this.intLogonUser;
				objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
				objCommand.Parameters["@CostGrossAmount"].Value = this.dblCostGrossAmount;
				objCommand.Parameters["@CostNetAmount"].Value = this.dblCostNetAmount;
				objCommand.Parameters["@CostVATAmount"].Value = this.dblCostVATAmount;
				objCommand.Parameters["@MarkupPercent"].Value = this.dblMarkupPercent;
				objCommand.Parameters["@MarkupAmount"].Value = this.dblMarkupAmount;
                
				// ExecuteReader runs the whole batch; the INSERT returns no rows, so the first
				// result set the reader sees is the identity SELECT.
				oReader = objCommand.ExecuteReader();
				
				// If no row comes back, ID keeps whatever value it had before the call.
				if(oReader.Read())
				{
					try
					{
						// A failed conversion, for example a DBNull identity, is swallowed, and ID
						// keeps its previous value.
						this.ID = Convert.ToInt32(oReader["ID"]);
					}
					catch
					{}
				}

				// The reader must be closed before objCommand is reused for the balance updates,
				// because an open reader blocks further commands on the same connection.
				oReader.Close();


				// Only entries passed as "Yes" change balances. Client and job balances get the
				// net amount added. The debit analysis account is called with (0, net) and the
				// credit account with (net, 0). For a net of 100, that is UpdateWIPAnalBalance(dr,
				// 0, 100) and UpdateWIPAnalBalance(cr, 100, 0).
				if(this.strPassed == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand ,this.intClientID, this.dblNetAmount);
					Functions.UpdateJobWIPBalance(objCommand , this.intJobID, this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPDrID ,0 , this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPCrID , this.dblNetAmount , 0);
				}
                
				// The commit comes after the balance updates, so the new row and its balance
				// effects are committed together or not at all.
				objTrans.Commit();
				objCommand.Dispose();
				this.Connection.Close();

				return true;
			}
			catch (SqlException oExp)
			{
				// Only a SqlException is handled here. Any other exception goes to the caller
				// after the finally block has run, without an explicit rollback.
				if(objTrans != null)
					objTrans.Rollback();
				this.Connection.Close();
				if(objCommand != null)
					objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				// The caller finds the reason for a false result in strErrMsg.
				strErrMsg = oExp.Message;
				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				// This block runs after every return above as well. It closes the connection
				// again, disposes the command and transaction, and restores the cursor.
				this.Connection.Close();
				if(objCommand != null)
					objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// UpdateWIPAllocation commits in its own transaction first, and its result is not checked,
		/// so the allocation dates change even if the WIP update below fails.
		/// </summary>
		public bool UpdateData()
		{
			this.UpdateWIPAllocation();

			// Any positive allocated amount (say 50) takes the restricted UpdateAllocData path.
			// Zero or less takes UpdateUnAllocData, which rewrites the whole row.
			if(this.GetWIPAllocAmount(this.intID) > 0)
				return this.UpdateAllocData();
			else
				return this.UpdateUnAllocData();
		}

		/// <summary>
		/// Goes straight to the markup-only update, with no allocation check and no allocation date
		/// change.
		/// </summary>
		public bool UpdateMarkupData()
		{
			return this.UpdateUnAllocDataForMarkup();
		}

		/// <summary>
		/// Copies dtTranDate into WIPTranDate on every WIPALLOCATION row whose WIPID is this
		/// entry's intID. If no rows match, the update affects nothing and the method still returns
		/// true.
		/// </summary>
		public bool UpdateWIPAllocation()
		{
			Cursor.Current = Cursors.WaitCursor;

			string strSQL = "";
			strSQL = "UPDATE WIPALLOCATION ";
			strSQL = strSQL + "SET  " ;
			strSQL = strSQL + "WIPTranDate = @WIPTranDate, ";
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, ";
			strSQL = strSQL + "LastChangedOn = @LastChangedOn ";
			strSQL = strSQL + " WHERE WIPID = @WIPID";

			SqlCommand objCommand = null;
			SqlTransaction objTrans = null;

			try
			{
				// The command is created without a connection; the connection and transaction are
				// attached once the connection is open.
				objCommand = new SqlCommand();
				
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				//Create the Transaction
				objTrans = this.Connection.BeginTransaction();
				
				//Bind the command object
				objCommand.Connection = this.Connection;
				objCommand.Transaction = objTrans;
				objCommand.Parameters.Clear();
				// The SQL text and parameters are set after Parameters.Clear, following the same
				// pattern as the update methods below.
				objCommand.CommandText = strSQL;
				objCommand.Parameters.Add(new SqlParameter("@WIPTranDate" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedBy" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedOn" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@WIPID" , SqlDbType.Int));
				//Bind the values
				objCommand.Parameters["@WIPTranDate"].Value = this.dtTranDate;
				objCommand.Parameters["@LastChangedBy"].Value = this.intLogonUser;
				objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
				objCommand.Parameters["@WIPID"].Value = this.intID;
                
				// The row count is not checked, so updating zero allocation rows counts as
				// success.
				objCommand.ExecuteNonQuery();
				// Commits on its own, independently of any later update UpdateData performs.
				objTrans.Commit();
				objCommand.Dispose();
				this.Connection.Close();
				return true;
			}
			catch (SqlException oExp)
			{
				if(objTrans != null)
					objTrans.Rollback();
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;
				// The error message goes into the same strErrMsg field as the other methods, so a
				// later failure overwrites it.
				this.strErrMsg = oExp.Message;
				return false;
			}
			finally
			{
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Rewrites every editable column of an unallocated entry. Any passed balance effect is
		/// reversed first, and the new one is posted afterwards, in one transaction.
		/// </summary>
		public bool UpdateUnAllocData()
		{
			Cursor.Current = Cursors.WaitCursor;

			string strSQL = "";
			strSQL = "UPDATE WIP ";
			strSQL = strSQL + "SET StaffID = @StaffID, ";
			strSQL = strSQL + "PostDate = @PostDate, ";
			strSQL = strSQL + "RefNo = @RefNo, ";
			strSQL = strSQL + "BatchTotal = @BatchTotal, ";
			strSQL = strSQL + "CheckTotal = @CheckTotal, ";
			strSQL = strSQL + "Narration = @Narration, ";
			strSQL = strSQL + "ChequeNo = @ChequeNo, ";
			strSQL = strSQL + "TranDate = @TranDate, ";
			strSQL = strSQL + "PeriodNo = @PeriodNo, ";
			strSQL = strSQL + "ClientID = @ClientID, ";
			strSQL = strSQL + "JobID = @JobID, ";
			strSQL = strSQL + "CostCentreID = @CostCentreID, ";
			strSQL = strSQL + "WIPDrID = @WIPDrID, ";
			strSQL = strSQL + "WIPCrID = @WIPCrID, ";
			strSQL = strSQL + "Units = @Units, ";
			strSQL = strSQL + "Rate = @Rate, ";
			strSQL = strSQL + "OriginalRate = @OriginalRate, ";
			strSQL = strSQL + "SurchargePercent = @SurchargePercent, ";
			strSQL = strSQL + "SurchargeAmount = @SurchargeAmount, ";
			strSQL = strSQL + "NetAmount = @NetAmount, ";
			strSQL = strSQL + "GrossAmount = @GrossAmount, ";
			strSQL = strSQL + "VATCode = @VATCode, ";
			strSQL = strSQL + "VATRate = @VATRate, ";
			strSQL = strSQL + "VATAmount = @VATAmount, ";
			strSQL = strSQL + "Passed = @Passed, ";
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, ";
			strSQL = strSQL + "LastChangedOn = @LastChangedOn,";
			strSQL = strSQL + "CostGrossAmount=@CostGrossAmount,CostNetAmount=@CostNetAmount,CostVATAmount=@CostVATAmount,MarkupPercent=@MarkupPercent,MarkupAmount=@MarkupAmount ";
			strSQL = strSQL + " WHERE ID = @ID";

			// These calls are outside the try block, so an exception from them leaves the method
			// before any transaction exists, and the wait cursor set above stays on.
			double RateAmount = GetRateAmout(false);
			CalculateRateAmount(this.intWIPDrID,RateAmount,true);
			int intPeriodNo = Functions.GetPeriodNo(this.Connection , this.dtTranDate);

			SqlCommand objCommand = null;
			SqlTransaction objTrans = null;

			try
			{
				objCommand = new SqlCommand();
				
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				//Create the Transaction
				objTrans = this.Connection.BeginTransaction();
				//Bind the command object
				objCommand.Connection = this.Connection;
				// The balance helpers receive this command, so their statements join the same
				// transaction as the UPDATE.
				objCommand.Transaction = objTrans;

				//Remove the balances from the NetAmount.
				if(this.GetPass() == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand , this.intID, true);
					Functions.UpdateJobWIPBalance(objCommand , this.intID, true);
					Functions.UpdateWIPAnalBalance(objCommand , this.intID, true);
				}				
				
				// Clears whatever text and parameters the balance helpers left on the shared
				// command before the WIP UPDATE is set up.
				objCommand.Parameters.Clear();
				objCommand.CommandText = strSQL;
				objCommand.Parameters.Add(new SqlParameter("@StaffID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@PostDate" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@RefNo" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@BatchTotal" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@CheckTotal" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@Narration" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@ChequeNo" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@TranDate" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@PeriodNo" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@ClientID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@JobID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@CostCentreID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@WIPDrID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@WIPCrID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@Units" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@Rate" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@OriginalRate" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@SurchargePercent" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@SurchargeAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@NetAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@GrossAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@VATCode" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@VATRate" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@VATAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@Passed" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedBy" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedOn" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@CostGrossAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@CostNetAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@CostVATAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@MarkupPercent" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@MarkupAmount" , SqlDbType.Float));

				// @ID is the key for the WHERE clause, so intID must identify an existing WIP row;
				// if it matches nothing, no row changes but the method still returns true.
				objCommand.Parameters.Add(new SqlParameter("@ID" , SqlDbType.Int));
				//Bind the values
				objCommand.Parameters["@StaffID"].Value =this.intStaffID;
				objCommand.Parameters["@PostDate"].Value = this.dtPostDate;
				objCommand.Parameters["@RefNo"].Value = this.strRefNo;
				objCommand.Parameters["@BatchTotal"].Value = this.dblBatchTotal;
				objCommand.Parameters["@CheckTotal"].Value = this.dblCheckTotal;
				objCommand.Parameters["@Narration"].Value = this.strNarration;
				objCommand.Parameters["@ChequeNo"].Value = this.strChequeNo;
				objCommand.Parameters["@TranDate"].Value = this.dtTranDate;
				objCommand.Parameters["@PeriodNo"].Value = intPeriodNo;
				objCommand.Parameters["@ClientID"].Value = this.intClientID;
				objCommand.Parameters["@JobID"].Value = this.intJobID;
				objCommand.Parameters["@CostCentreID"].Value = this.intCostID;
				objCommand.Parameters["@WIPDrID"].Value = this.intWIPDrID;
				objCommand.Parameters["@WIPCrID"].Value = this.intWIPCrID;
				objCommand.Parameters["@Units"].Value = this.dblUnits;
				objCommand.Parameters["@Rate"].Value = this.dblRate;
				// OriginalRate is recalculated from GetRateAmout(false) on every unallocated
				// update, unlike the insert path.
				objCommand.Parameters["@OriginalRate"].Value = RateAmount;
				objCommand.Parameters["@SurchargePercent"].Value = this.dblSurchargePercent;
				objCommand.Parameters["@SurchargeAmount"].Value = this.dblSurchargeAmount;
				objCommand.Parameters["@NetAmount"].Value = this.dblNetAmount;
				objCommand.Parameters["@GrossAmount"].Value = this.dblGrossAmount;
				objCommand.Parameters["@VatCode"].Value = strVATCode;
				objCommand.Parameters["@VATRate"].Value = this.dblVATRate;
				objCommand.Parameters["@VATAmount"].Value = this.dblVATAmount;
				objCommand.Parameters["@Passed"].Value = this.strPassed;
				objCommand.Parameters["@LastChangedBy"].Value = this.intLogonUser;
				objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
				objCommand.Parameters["@CostGrossAmount"].Value = this.dblCostGrossAmount;
				objCommand.Parameters["@CostNetAmount"].Value = this.dblCostNetAmount;
				objCommand.Parameters["@CostVATAmount"].Value = this.dblCostVATAmount;
				objCommand.Parameters["@MarkupPercent"].Value = this.dblMarkupPercent;
				objCommand.Parameters["@MarkupAmount"].Value = this.dblMarkupAmount;
				objCommand.Parameters["@ID"].Value = this.intID;
				// The row now holds the new values, which the posting below also uses.
				objCommand.ExecuteNonQuery();

                
				// Posts the new amounts to the new client, job and accounts. If an entry passed
				// with a net of 100 is edited to 120, the 100 is reversed above and 120 is posted
				// here, a net change of +20.
				if(this.strPassed == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand , this.intClientID, this.dblNetAmount);
					Functions.UpdateJobWIPBalance(objCommand , this.intJobID, this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPDrID ,0 , this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPCrID , this.dblNetAmount , 0);
				}
                
				// Committing here makes the reversal, the row update and the re-posting permanent
				// together.
				objTrans.Commit();
				objCommand.Dispose();
				this.Connection.Close();
				return true;
			}
			catch (SqlException oExp)
			{
				if(objTrans != null)
					objTrans.Rollback();
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;				
				strErrMsg = oExp.Message;
				return false;
			}
			finally
			{
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
		}

		/// <summary>
		/// Changes only the amount, VAT, gross and markup columns of an entry. Balances are
		/// reversed and re-posted around the update, as in the other update methods.
		/// </summary>
		public bool UpdateUnAllocDataForMarkup()
		{ 
			Cursor.Current = Cursors.WaitCursor;

			string strSQL = "";
			strSQL = "UPDATE WIP ";
			
			strSQL = strSQL + "SET NetAmount = @NetAmount, ";
			strSQL = strSQL + "GrossAmount = @GrossAmount,";
			strSQL = strSQL + "VATAmount = @VATAmount, ";
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, ";
			strSQL = strSQL + "LastChangedOn = @LastChangedOn,";
			strSQL = strSQL + "MarkupPercent=@MarkupPercent,MarkupAmount=@MarkupAmount ";
			strSQL = strSQL + " WHERE ID = @ID";
			SqlCommand objCommand = null;
			SqlTransaction objTrans = null;

			try
			{
				objCommand = new SqlCommand();
				
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				//Create the Transaction
				objTrans = this.Connection.BeginTransaction();
				//Bind the command object
				objCommand.Connection = this.Connection;
				objCommand.Transaction = objTrans;
				
				// Unlike the other update paths, both the reversal and the re-posting here depend
				// on the Passed property rather than on GetPass() or strPassed.
				if(this.Passed == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand , this.intID, true);
					Functions.UpdateJobWIPBalance(objCommand , this.intID, true);
					Functions.UpdateWIPAnalBalance(objCommand , this.intID, true);
				}

				objCommand.Parameters.Clear();
				objCommand.CommandText = strSQL;
				// @ClientID and @JobID are added to the collection along with the amount
				// parameters, and are bound from the current fields below.
				objCommand.Parameters.Add(new SqlParameter("@ClientID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@JobID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@NetAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@GrossAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@VATAmount" , SqlDbType.Float));
				// LastChangedBy is typed Int here, while the other methods send it as VarChar.
				objCommand.Parameters.Add(new SqlParameter("@LastChangedBy" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedOn" , SqlDbType.DateTime));
			
				objCommand.Parameters.Add(new SqlParameter("@MarkupPercent" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@MarkupAmount" , SqlDbType.Float));
				objCommand.Parameters.Add(new SqlParameter("@ID" , SqlDbType.Int));
				//Bind the values
				objCommand.Parameters["@ClientID"].Value =this.intClientID;
				objCommand.Parameters["@JobID"].Value = this.intJobID;
				objCommand.Parameters["@NetAmount"].Value = this.dblNetAmount;
				objCommand.Parameters["@GrossAmount"].Value = this.dblGrossAmount;
				objCommand.Parameters["@VATAmount"].Value = this.dblVATAmount;
				objCommand.Parameters["@LastChangedBy"].Value = intLogonUser;
				objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
				
				objCommand.Parameters["@MarkupPercent"].Value = this.dblMarkupPercent;
				objCommand.Parameters["@MarkupAmount"].Value = this.dblMarkupAmount;
				// Uses intID, the same key the reversal helpers above received.
				objCommand.Parameters["@ID"].Value = intID;
				
				objCommand.ExecuteNonQuery();
				
				// Re-posting uses the current client, job and account fields, which this method
				// does not write to the row, together with the new net amount.
				if(this.Passed == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand , this.intClientID, this.dblNetAmount);
					Functions.UpdateJobWIPBalance(objCommand , this.intJobID, this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPDrID ,0 , this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPCrID , this.dblNetAmount , 0);
				}
                
				// Nothing is committed before this point, so a SqlException anywhere above rolls
				// back both the reversal and the update.
				objTrans.Commit();
				objCommand.Dispose();
				this.Connection.Close();
				return true;
			}
			catch (SqlException oExp)
			{
				if(objTrans != null)
					objTrans.Rollback();
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;				
				strErrMsg = oExp.Message;
				return false;
			}
			finally
			{
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
		}


		/// <summary>
		/// For an entry that already has allocations, only the narration, date, period and
		/// debit/credit accounts are rewritten. Client, job and amounts in the row stay unchanged.
		/// </summary>
		public bool UpdateAllocData()
		{
			Cursor.Current = Cursors.WaitCursor;

			string strSQL = "";
			strSQL = "UPDATE WIP ";
			strSQL = strSQL + "SET Narration = @Narration, ";
			strSQL = strSQL + "TranDate = @TranDate, ";
			strSQL = strSQL + "PeriodNo = @PeriodNo, ";
			strSQL = strSQL + "WIPDrID = @WIPDrID, ";
			strSQL = strSQL + "WIPCrID = @WIPCrID, ";			
			strSQL = strSQL + "LastChangedBy = @LastChangedBy, ";
			strSQL = strSQL + "LastChangedOn = @LastChangedOn ";
			strSQL = strSQL + " WHERE ID = @ID";

			SqlCommand objCommand = null;
			SqlTransaction objTrans = null;

			try
			{
				// Here the period lookup is inside the try block, so a SqlException from it is
				// handled like the others.
				int intPeriodNo = Functions.GetPeriodNo(
					this.Connection , this.dtTranDate);
				objCommand = new SqlCommand();
				
				if(this.Connection.State == ConnectionState.Closed)
				{
					this.Connection.Open();
				}
				//Create the Transaction
				objTrans = this.Connection.BeginTransaction();
				//Bind the command object
				objCommand.Connection = this.Connection;
				objCommand.Transaction = objTrans;

				//Remove the balances from the NetAmount.
				if(this.GetPass() == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand , this.intID, true);
					Functions.UpdateJobWIPBalance(objCommand , this.intID, true);
					Functions.UpdateWIPAnalBalance(objCommand , this.intID, true);
				}

				// Clears what the balance helpers left on the shared command before the restricted
				// UPDATE is set up.
				objCommand.Parameters.Clear();
				objCommand.CommandText = strSQL;
				objCommand.Parameters.Add(new SqlParameter("@Narration" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@TranDate" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@PeriodNo" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@WIPDrID" , SqlDbType.Int));
				objCommand.Parameters.Add(new SqlParameter("@WIPCrID" , SqlDbType.Int));				
				objCommand.Parameters.Add(new SqlParameter("@LastChangedBy" , SqlDbType.VarChar));
				objCommand.Parameters.Add(new SqlParameter("@LastChangedOn" , SqlDbType.DateTime));
				objCommand.Parameters.Add(new SqlParameter("@ID" , SqlDbType.Int));
				//Bind the values
				objCommand.Parameters["@Narration"].Value = this.strNarration;
				objCommand.Parameters["@TranDate"].Value = this.dtTranDate;
				objCommand.Parameters["@PeriodNo"].Value = intPeriodNo;
				objCommand.Parameters["@WIPDrID"].Value = this.intWIPDrID;
				objCommand.Parameters["@WIPCrID"].Value = this.intWIPCrID;				
				objCommand.Parameters["@LastChangedBy"].Value = this.intLogonUser;
				objCommand.Parameters["@LastChangedOn"].Value = DateTime.Now;
				objCommand.Parameters["@ID"].Value = this.intID;
				// After this, the row has its new accounts but the same net amount as before.
				objCommand.ExecuteNonQuery();

                
				// Re-posting uses dblNetAmount, intClientID and intJobID from this object, not
				// values read back from the row. Those fields must therefore match the stored row
				// for the balances to stay consistent with it.
				if(this.strPassed == "Yes")
				{
					Functions.UpdateClientWIPBalance(objCommand , this.intClientID, this.dblNetAmount);
					Functions.UpdateJobWIPBalance(objCommand , this.intJobID, this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPDrID ,0 , this.dblNetAmount);
					Functions.UpdateWIPAnalBalance(objCommand , this.intWIPCrID , this.dblNetAmount , 0);
				}
                
				// Commits the reversal, the field update and the re-posting together.
				objTrans.Commit();
				objCommand.Dispose();
				this.Connection.Close();
				return true;
			}
			catch (SqlException oExp)
			{
				if(objTrans != null)
					objTrans.Rollback();
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;				
				// On failure, nothing from this method has been committed. Only the earlier
				// UpdateWIPAllocation change, committed on its own, stays in place.
				strErrMsg = oExp.Message;
				return false;
			}
			finally
			{
				this.Connection.Close();
				objCommand.Dispose();
				if(objTrans != null)
					objTrans.Dispose();
				Cursor.Current = Cursors.Default;
			}
		}
	}
}
