/*
 * Writes the journal rows for a receipt and keeps them up to date, reading every value from fields
 * of the partial Receipt class rather than from parameters. InsertMasterControlReceipt adds the
 * debit row with sub-type "Master Control" and reads back its identity into intID, and
 * InsertAnalysisSplit adds a matching credit row with sub-type "Analysis".
 * UpdateMasterControlSplit and UpdateControlForSplit later rewrite that master row, matched by
 * TRANID. The private methods reuse a SqlCommand supplied by the caller, while the two public
 * methods build their own command on Connection and close it afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;


namespace VelroZo
{
	public partial class Receipt
	{
		/// <summary>
		/// Adds one credit line for the receipt to JOURNAL, using the caller's command and its
		/// connection, which must already be open because this method never opens it. It returns
		/// true once the insert and any balance update have run. A SqlException is caught and
		/// returns false with the full exception text in ErrorMsg; any other exception type
		/// propagates to the caller.
		/// </summary>
		private bool InsertAnalysisSplit(SqlCommand objSQlComm)
		{

			// The command is shared with the other journal methods, so parameters from the
			// previous statement must be removed before this statement's own set is added.
			objSQlComm.Parameters.Clear();
			try
			{
				//Insert into Journal
				String strSQLComm = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm + "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
				strSQLComm = strSQLComm + "NOMINALID, ANALYSISID, DEBIT, CREDIT, NARRATION, ";
				strSQLComm = strSQLComm + "NETAMOUNT, GROSSAMOUNT, VATAMOUNT, BALANCE, YEARFLAG,RECONCILED,RECONCILEDATE, ";
				strSQLComm = strSQLComm + "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
				strSQLComm = strSQLComm + " VALUES ";
				strSQLComm = strSQLComm + "(@TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm + "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
				strSQLComm = strSQLComm + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NARRATION, ";
				strSQLComm = strSQLComm + "@NETAMOUNT, @GROSSAMOUNT, @VATAMOUNT, @BALANCE, @YEARFLAG,@RECONCILED,@RECONCILEDATE, ";
				strSQLComm = strSQLComm + "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON)";

				objSQlComm.CommandText = strSQLComm;

				objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));

				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

				// Parameters are bound by name, so assigning values in a different order from the
				// Add calls above has no effect on the SQL.
				objSQlComm.Parameters["@TRANID"].Value = intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
				objSQlComm.Parameters["@JOBID"].Value = intJobID;
				objSQlComm.Parameters["@DocNO"].Value = strDocNo;
				objSQlComm.Parameters["@REFNO"].Value = strRefNo;
				objSQlComm.Parameters["@PayType"].Value = strPayType;
				objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
				objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
				objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
				objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
				objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
				objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
				objSQlComm.Parameters["@NOMINALID"].Value = intAnalysisID;
				objSQlComm.Parameters["@ANALYSISID"].Value = intNominalID;
				// This line carries only a credit equal to dblNetAmount. Debit and the net, gross,
				// VAT and balance columns are all stored as zero, so the amount lives only in
				// CREDIT.
				objSQlComm.Parameters["@DEBIT"].Value = 0d;
				objSQlComm.Parameters["@CREDIT"].Value = dblNetAmount;
				objSQlComm.Parameters["@NARRATION"].Value = strNarration;
				objSQlComm.Parameters["@NETAMOUNT"].Value = 0d;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value = 0d;
				objSQlComm.Parameters["@VATAMOUNT"].Value = 0d;
				objSQlComm.Parameters["@BALANCE"].Value = 0d;
				objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
				objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;

				// Convert.ToDateTime(null) yields DateTime.MinValue, so an unset ReconcileDate is
				// stored as SQL NULL instead of that minimum date; any real date, for example a
				// date in period 3, is written as is.
				if (ReconcileDate != Convert.ToDateTime(null))
					objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
				else
					objSQlComm.Parameters["@RECONCILEDATE"].Value = System.DBNull.Value;
				objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;
     

				objSQlComm.ExecuteNonQuery();

                // The balance update runs only after the insert has succeeded, and only when
                // boolRelateUser is set, intPeriodNo is not 9999 and strYearFlag is not "L". If
                // any of the three checks fails, the row is written but no balance is changed.
                if (boolRelateUser == true)
                {
                    if (intPeriodNo != 9999 && strYearFlag != @"L")
                        Functions.UpdateNomAnalBalance(objSQlComm, intAnalysisID, dblNetAmount, 0);
                }
				return true;

			}
			catch (SqlException Er)
			{
				ErrorMsg = Er.ToString();

				// On failure the caller's command is disposed here, unlike in the other private
				// methods, which leave it to the caller.
				objSQlComm.Dispose();
				return false;
			}
		}

        /// <summary>
        /// Rewrites the existing "Master Control" receipt row identified by intTranID with the
        /// current field values, through the caller's already-open command. Document number,
        /// document date, transaction type, year flag and the created-by columns are left as they
        /// were inserted. Zero matching rows is not an error, because ExecuteNonQuery's row count
        /// is not checked.
        /// </summary>
        private bool UpdateMasterControlSplit(SqlCommand objSQlComm)
		{

			objSQlComm.Parameters.Clear();
			try
			{


				//Update Journal
				String strSQLComm = "UPDATE JOURNAL SET CLIENTID = @CLIENTID, JOBID = @JOBID, REFNO = @REFNO, PayType = @PayType, TRANDATE = @TRANDATE, ";
				strSQLComm = strSQLComm + "PERIODNO = @PERIODNO, HEADERTOTAL = @HEADERTOTAL, HEADERNARRATION = @HEADERNARRATION, NOMINALID = @NOMINALID, ANALYSISID = @ANALYSISID, ";
				strSQLComm = strSQLComm + "DEBIT = @DEBIT, CREDIT = @CREDIT, NARRATION = @NARRATION, NETAMOUNT = @NETAMOUNT, GROSSAMOUNT = @GROSSAMOUNT, ";
				strSQLComm = strSQLComm + "VATAMOUNT = @VATAMOUNT, BALANCE = @BALANCE, LASTCHANGEDBY = @LASTCHANGEDBY, LASTCHANGEDON = @LASTCHANGEDON ";
				// Only a row with TRANTYPE 'Receipt' and TRANSUBTYPE 'Master Control' is matched,
				// which is exactly the row InsertMasterControlReceipt writes. Any 'Analysis' rows
				// under the same TRANID are not touched by this update.
				strSQLComm = strSQLComm + "WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
				


				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@BALANCE", SqlDbType.Decimal));

				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

				objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));

				
				objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
				objSQlComm.Parameters["@JOBID"].Value = intJobID;
				objSQlComm.Parameters["@REFNO"].Value = strRefNo;
				objSQlComm.Parameters["@PayType"].Value = strPayType;
				objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
				objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
				objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
				objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
				objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;
				// The analysis account depends on whether the receipt has a client. For example,
				// intClientID 42 stores intAnalysisID, while intClientID 0 or a negative value
				// stores intNonDebtorsID instead. The same rule is used in the insert and in
				// UpdateControlForSplit.
				if (intClientID > 0)
					objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
				else
					objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;

				// The master row is the debit side, carrying dblGrossAmount with credit zero,
				// alongside the separate net, VAT and balance figures.
				objSQlComm.Parameters["@DEBIT"].Value = dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value = 0d;
				objSQlComm.Parameters["@NARRATION"].Value = strNarration;
				objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
				objSQlComm.Parameters["@VATAMOUNT"].Value = dblVATAmount;
				objSQlComm.Parameters["@BALANCE"].Value = dblBalanceAmount;

				objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

				objSQlComm.Parameters["@TRANID"].Value = intTranID;

				objSQlComm.ExecuteNonQuery();

				return true;

			}
			catch (SqlException Er)
			{
				ErrorMsg = Er.ToString();

				return false;
			}
		}

		/// <summary>
		/// Changes only the analysis account of the "Master Control" row for intTranID, leaving its
		/// amounts and other columns as they are. It uses the same client-versus-non-debtors choice
		/// as the full update and insert.
		/// </summary>
		private bool UpdateControlForSplit(SqlCommand objSQlComm)
		{

			objSQlComm.Parameters.Clear();
			try
			{

				//Update Journal
				String strSQLComm = "UPDATE JOURNAL SET ANALYSISID = @ANALYSISID WHERE TRANTYPE = 'Receipt' AND TRANID = @TRANID AND TRANSUBTYPE = 'Master Control'";
				
				objSQlComm.CommandText = strSQLComm;

				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
                // The value is set immediately after each Add here; both parameters must exist
                // before ExecuteNonQuery.
                if (intClientID > 0)
                    objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
                else
                    objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objSQlComm.Parameters["@TRANID"].Value = intTranID;

				objSQlComm.ExecuteNonQuery();

				return true;

			}
			catch (SqlException Er)
			{
				ErrorMsg = Er.ToString();

				return false;
			}
		}

		/// <summary>
		/// Writes mID into ClientPayments.ReceiptID for the payment whose ID is PayID, on its own
		/// command over the class Connection. The connection is opened only if closed and is always
		/// closed afterwards, even if it was already open on entry. On a SqlException, the message
		/// alone goes to strErrMsg, the wait cursor is reset, and the method returns false.
		/// </summary>
		public bool UpdateClientPaymentWithReceiptID(int mID, int PayID)
		{
			SqlCommand objSQlComm = null;
			try
			{
				String strSQLComm = "UPDATE ClientPayments SET ReceiptID = @ReceiptID WHERE ID = @ID";
				objSQlComm = new SqlCommand(strSQLComm, Connection);

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ReceiptID", SqlDbType.VarChar));
				// The receipt ID column is bound as VarChar, so the integer is passed as its
				// decimal text, for example 1057 becomes "1057".
				objSQlComm.Parameters["@ReceiptID"].Value = mID.ToString();
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				objSQlComm.Parameters["@ID"].Value = PayID;
				objSQlComm.ExecuteNonQuery();
				objSQlComm.Dispose();
				Connection.Close();
				return true;


			}
			catch (SqlException Er)
			{
				Connection.Close();
				objSQlComm.Dispose();
				strErrMsg = Er.Message;
				// Resetting the cursor here restores the normal pointer after a failure, in case
				// the caller set a wait cursor before saving.
				Cursor.Current = Cursors.Default;
				return false;
			}
		}
		/// <summary>
		/// Stores PaymentRefID as the ClientAccRefID of the receipt journal row whose ID is mID,
		/// opening and closing Connection in the same way as UpdateClientPaymentWithReceiptID. A
		/// null PaymentRefID throws a NullReferenceException at the ToString call; only
		/// SqlException is caught, so that error reaches the caller.
		/// </summary>
		public bool UpdateClientPaymentRefID(int mID, string PaymentRefID)
		{
			SqlCommand objSQlComm = null;
			try
			{
				// The row is matched by the journal row ID rather than TRANID. TRANTYPE 'Receipt'
				// keeps the update limited to receipt rows, even if another kind of row has the
				// same ID.
				String strSQLComm = "UPDATE JOURNAL SET ClientAccRefID = @ClientAccRefID WHERE TRANTYPE = 'Receipt' AND ID = @ID";
				objSQlComm = new SqlCommand(strSQLComm, Connection);

				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				objSQlComm.CommandText = strSQLComm;
				objSQlComm.Parameters.Add(new SqlParameter("@ClientAccRefID", SqlDbType.VarChar));
				objSQlComm.Parameters["@ClientAccRefID"].Value = PaymentRefID.ToString();
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				objSQlComm.Parameters["@ID"].Value = mID;
				objSQlComm.ExecuteNonQuery();
				objSQlComm.Dispose();
				Connection.Close();
				return true;
			}
			catch (SqlException Er)
			{
				Connection.Close();
				objSQlComm.Dispose();
				strErrMsg = Er.Message;
				Cursor.Current = Cursors.Default;
				return false;
			}


		}






		/// <summary>
		/// Inserts the "Master Control" debit row for the receipt and stores the new row's identity
		/// in intID, returning true even if no identity row is read. Unlike the other private
		/// methods, it opens the command's connection itself if that connection is closed. A
		/// SqlException leaves the message in ErrorMsg and returns false.
		/// </summary>
		private bool InsertMasterControlReceipt(SqlCommand objSQlComm)
		{
			objSQlComm.Parameters.Clear();
			try
			{
				String strSQLComm = "INSERT INTO JOURNAL(TRANID, CLIENTID, JOBID, DocNO, REFNO, PayType, ";
				strSQLComm = strSQLComm + "DOCDATE, TRANDATE, PERIODNO, TRANTYPE, TRANSUBTYPE, HEADERTOTAL, HEADERNARRATION, ";
				strSQLComm = strSQLComm + "NOMINALID, ANALYSISID, DEBIT, CREDIT, NETAMOUNT, GROSSAMOUNT, NARRATION, ALLOCAMOUNT, DISCAMOUNT, CLIENTACCREFID, CLIENTBANKID,";
				strSQLComm = strSQLComm + "YEARFLAG, CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON,CONVERSIONRATE,RECONCILED,RECONCILEDATE)";
				strSQLComm = strSQLComm + " VALUES ";
				strSQLComm = strSQLComm + "(@TRANID, @CLIENTID, @JOBID, @DocNO, @REFNO, @PayType, ";
				strSQLComm = strSQLComm + "@DOCDATE, @TRANDATE, @PERIODNO, @TRANTYPE, @TRANSUBTYPE, @HEADERTOTAL, @HEADERNARRATION, ";
				strSQLComm = strSQLComm + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT, @NETAMOUNT, @GROSSAMOUNT, @NARRATION, @ALLOCAMOUNT, @DISCAMOUNT, @CLIENTACCREFID, @CLIENTBANKID,";
				strSQLComm = strSQLComm + "@YEARFLAG, @CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON,@CONVERSIONRATE,@RECONCILED,@RECONCILEDATE)";
				// The SELECT is appended to the same batch, so the insert and the identity lookup
				// run in one round trip; T-SQL does not need a separator between the two
				// statements.
				strSQLComm = strSQLComm + "SELECT @@IDENTITY AS AUTOID";

				objSQlComm.CommandText = strSQLComm;
				SqlDataReader objSQLReader = null;
				objSQlComm.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@JOBID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DocNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@REFNO", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@PayType", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@DOCDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@PERIODNO", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERTOTAL", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@DEBIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@CREDIT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@NARRATION", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT", SqlDbType.Decimal));
				// CLIENTBANKID is added before CLIENTACCREFID, the reverse of the column list.
				// This is harmless because values are matched by parameter name, not by position.
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTBANKID", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CLIENTACCREFID", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@YEARFLAG", SqlDbType.VarChar));

				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON", SqlDbType.DateTime));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY", SqlDbType.Int));
				objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON", SqlDbType.DateTime));

				objSQlComm.Parameters.Add(new SqlParameter("@CONVERSIONRATE", SqlDbType.Decimal));
				objSQlComm.Parameters.Add(new SqlParameter("@RECONCILED", SqlDbType.VarChar));
				objSQlComm.Parameters.Add(new SqlParameter("@RECONCILEDATE", SqlDbType.DateTime));

				objSQlComm.Parameters["@TRANID"].Value = intTranID;
				objSQlComm.Parameters["@CLIENTID"].Value = intClientID;
				objSQlComm.Parameters["@JOBID"].Value = intJobID;
				objSQlComm.Parameters["@DocNO"].Value = strDocNo;
				objSQlComm.Parameters["@REFNO"].Value = strRefNo;
				objSQlComm.Parameters["@PayType"].Value = strPayType;
				objSQlComm.Parameters["@DOCDATE"].Value = dtDocDate;
				objSQlComm.Parameters["@TRANDATE"].Value = dtTranDate;
				objSQlComm.Parameters["@PERIODNO"].Value = intPeriodNo;
				objSQlComm.Parameters["@TRANTYPE"].Value = "Receipt";
				objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Master Control";
				objSQlComm.Parameters["@HEADERTOTAL"].Value = dblHeaderTotal;
				objSQlComm.Parameters["@HEADERNARRATION"].Value = strHeaderNarration;
				objSQlComm.Parameters["@NOMINALID"].Value = intNominalID;
				// A receipt with no client, intClientID zero or less, is posted to intNonDebtorsID
				// instead of intAnalysisID.
				if (intClientID > 0)
					objSQlComm.Parameters["@ANALYSISID"].Value = intAnalysisID;
				else
					objSQlComm.Parameters["@ANALYSISID"].Value = intNonDebtorsID;
				objSQlComm.Parameters["@DEBIT"].Value = dblGrossAmount;
				objSQlComm.Parameters["@CREDIT"].Value = 0d;
				objSQlComm.Parameters["@NETAMOUNT"].Value = dblNetAmount;
				objSQlComm.Parameters["@GROSSAMOUNT"].Value = dblGrossAmount;
				objSQlComm.Parameters["@NARRATION"].Value = strNarration;
				objSQlComm.Parameters["@ALLOCAMOUNT"].Value = dblAllocAmount;
				objSQlComm.Parameters["@DISCAMOUNT"].Value = dblDiscAmount;
				objSQlComm.Parameters["@CLIENTBANKID"].Value = intClientBankID;
				objSQlComm.Parameters["@CLIENTACCREFID"].Value = strClientAccRefID;
				objSQlComm.Parameters["@YEARFLAG"].Value = strYearFlag;
				objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
				objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
				objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intUserID;
				objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

				// ConversionRate and Reconciled are written only by this insert.
				// UpdateMasterControlSplit never changes them, so the values inserted here stay on
				// the row.
				objSQlComm.Parameters["@CONVERSIONRATE"].Value = ConversionRate;
				objSQlComm.Parameters["@RECONCILED"].Value = Reconciled;

				if (ReconcileDate != Convert.ToDateTime(null))
					objSQlComm.Parameters["@RECONCILEDATE"].Value = ReconcileDate;
				else
					objSQlComm.Parameters["@RECONCILEDATE"].Value = System.DBNull.Value;


				if (objSQlComm.Connection.State == ConnectionState.Closed)
					objSQlComm.Connection.Open();

				// The INSERT returns no rows, so the first result set the reader sees is the
				// one-row AUTOID result from the SELECT.
				objSQLReader = objSQlComm.ExecuteReader();

				// If no row comes back, intID keeps whatever value it held before this call.
				// Otherwise AUTOID is converted by SetIntegerValue and stored in intID.
				if (objSQLReader.Read()) intID = SetIntegerValue(objSQLReader["AUTOID"]);

				// The reader must be closed before the same connection can run another command,
				// such as the split insert that follows on the shared command.
				objSQLReader.Close();

				return true;

			}
			catch (SqlException Er)
			{
				ErrorMsg = Er.ToString();
				return false;
			}

		}


	}
}
