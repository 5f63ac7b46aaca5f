/*
 * Writes a recurring sales invoice into the RecurringJournal table as a set of ledger lines. In
 * Add mode, InsertData inserts a master control line that debits the gross amount. Unless the bill
 * is split, it then inserts a VAT line and an analysis line that credit the VAT and net amounts.
 * In Edit mode it first runs the delete and update calls, then inserts only those two lines when
 * the bill is not split. InsertBillforSplit inserts one VAT line and one analysis line from the
 * amounts passed to it. Each analysis line stores the identity of the VAT line inserted just
 * before it in VATREFID. Both methods run on the shared connection and transaction fields, close
 * the connection only when boolInTran is false, and on a SqlException roll back objSQLTran and
 * report failure.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	#region RecurringBill
	public partial class RecurringBill
    {
    /// <summary>
    /// Returns the master line's identity (intID) on success and 0 on a SqlException. Mode is
    /// compared case-sensitively to "Edit" and "Add". Any other value skips both the pre-delete
    /// step and the master insert, but still inserts the VAT and analysis lines when boolIsSplitted
    /// is false.
    /// </summary>
    public int InsertData(string Mode)
    {
    	SqlCommand objSQlComm = null;
        try
        {
      	// Holds the identity of the VAT line inserted below, which the analysis line stores in
      	// VATREFID to point back at it. It stays 0 when the bill is split.
      	int mVATRefID = 0;
      	// In Edit mode DeleteRecurringBill, DeleteRecurringWIP and UpdateBill run, in that order,
      	// before any insert here. Their results are not checked, so the inserts go ahead
      	// regardless.
      	if (Mode == "Edit")
      	{
      		DeleteRecurringBill();
		      DeleteRecurringWIP();

		      UpdateBill (boolIsSplitted);
      	}

      	objReader = null;
    	// mID receives each identity read back from an insert. It is reused for the master line
    	// and then for the VAT line.
    	int mID = 0;
    	/* Insert the Master Record holding the Gross amount */
		string strSQL = "INSERT INTO RecurringJournal(TRANID, CLIENTID, JOBID,DocNo, RefNo, TranDate, TranType, TranSubType, NominalID, AnalysisID, Debit, Credit, Reconciled, ReconcileDate, Narration, HeaderNarration, ProcessFlag, " ;
		strSQL = strSQL + "FirstEntry, NoOfEntries, Frequency, PutOnHold, LastEntry, EntriesPosted, AmountBasis, AutoAllocate,";
		strSQL = strSQL + "VATID, VATCODE, VATRATE, VATAMOUNT, VATREFID, NETAMOUNT,";
		strSQL = strSQL + "GROSSAMOUNT, BALANCE, PROFORMABILL, IGNOREWIP, CostCentreID,TemplateID,";
		strSQL = strSQL + "CreatedBy, CreatedOn,LastChangedBy, LastChangedOn) VALUES ";
		strSQL = strSQL + "(@TRANID, @CLIENTID, @JOBID,@DocNo, @RefNo, @TranDate, @TranType, @TranSubType, @NominalID, @AnalysisID, @Debit, @Credit, @Reconciled, @ReconcileDate, @Narration, @HeaderNarration, @ProcessFlag, ";
		strSQL = strSQL + "@FirstEntry, @NoOfEntries, @Frequency, @PutOnHold, @LastEntry, @EntriesPosted, @AmountBasis, @AutoAllocate, ";
		strSQL = strSQL + "@VATID, @VATCODE, @VATRATE, @VATAMOUNT, @VATREFID, @NETAMOUNT,";
		strSQL = strSQL + "@GROSSAMOUNT, @BALANCE, @PROFORMABILL, @IGNOREWIP, @CostCentreID, @TemplateID,";
		strSQL = strSQL + "@CreatedBy, @CreatedOn,@LastChangedBy, @LastChangedOn) ";
		// The trailing SELECT @@IDENTITY makes the insert return the new row's identity as a
		// one-row result named ID. That is why the inserts that need it use ExecuteReader rather
		// than ExecuteNonQuery.
		strSQL = strSQL + "SELECT @@IDENTITY AS ID";

		// objSQlComm is still null at this point, so a new command is built on this.Connection on
		// every call. It is then enlisted in SQLTran so its inserts join that transaction.
		if (!boolInTran || objSQlComm == null)
			objSQlComm = new SqlCommand(strSQL,this.Connection);
		objSQlComm.Transaction = SQLTran;

		// Opens sqlConn only when it is closed, so a connection already open for a caller's
		// transaction is reused.
		if (sqlConn.State == ConnectionState.Closed)
			{sqlConn.Open();}

      	// The same command object is cleared and refilled for each of the inserts that follow.
      	objSQlComm.Parameters.Clear();
      	objSQlComm.CommandText = strSQL;

      	// Only Add inserts the master line. With a split bill in Edit mode nothing is inserted,
      	// and the method returns the stored intID.
      	if (Mode == "Add")
      	{
	    	AddIntParameter(objSQlComm,"@TRANID",intTranID);
	    	AddIntParameter(objSQlComm,"@CLIENTID",intClientID);
	    	AddIntParameter(objSQlComm,"@JOBID",intJobID);
	    	// The master control line is written with CostCentreID 0; only the VAT and analysis
	    	// lines carry intCostCentreID.
	    	AddIntParameter(objSQlComm,"@CostCentreID",0);
	    	AddCharParameter(objSQlComm,"@DocNo",strDocNO);
	    	AddCharParameter(objSQlComm,"@RefNo",strRefNO);

	    	AddDateParameter(objSQlComm,  "@TranDate", dtTranDate);
	    	AddCharParameter(objSQlComm,"@TranType","Sales Invoice");
	    	AddCharParameter(objSQlComm,"@TranSubType","Master Control");
	    	AddIntParameter(objSQlComm,"@NominalID",intSalesControlID);
	    	if(!IsSplitted)
	    	AddIntParameter(objSQlComm,"@AnalysisID",intAnalysisID);
	    	else
	    	AddIntParameter(objSQlComm,"@AnalysisID",0);

	    	// Debit takes dblGrossAmount, while GROSSAMOUNT below is computed as dblNetAmount +
	    	// dblVATAmount. The two agree only when the caller keeps dblGrossAmount equal to that
	    	// sum: net 100 and VAT 20 store GROSSAMOUNT 120, but the debit is 120 only if
	    	// dblGrossAmount is 120.
	    	AddDblParameter(objSQlComm,"@Debit", dblGrossAmount);
	    	AddDblParameter(objSQlComm,"@Credit", (double) 0);
	    	AddCharParameter(objSQlComm,"@Reconciled", strReconciled);

	    	AddDateParameter(objSQlComm, "@ReconcileDate", dtReconcileDate);
	    	AddCharParameter(objSQlComm, "@Narration", strNarration);
	    	AddCharParameter(objSQlComm, "@HeaderNarration",strHeaderNarration);
	    	AddCharParameter(objSQlComm, "@ProcessFlag", strProcessFlag);
	    	AddDateParameter(objSQlComm, "@FirstEntry", dtFirstEntry);
	    	AddIntParameter(objSQlComm, "@NoOfEntries", intNoOfEntries);
	    	AddCharParameter(objSQlComm, "@Frequency", strFrequency);
	    	AddCharParameter(objSQlComm, "@PutOnHold", strPutOnHold);
	    	AddDblParameter(objSQlComm, "@VATAMOUNT",dblVATAmount);
	    	AddIntParameter(objSQlComm, "@VATID", intVATID);
	    	AddCharParameter(objSQlComm, "@VATCODE", strVATCode);

	    	AddDblParameter(objSQlComm,"@VATRATE",dblVATRate);
	    	// The master line carries VATREFID 0; only analysis lines point at a VAT line.
	    	AddIntParameter(objSQlComm, "@VATREFID",0);
	    	AddDblParameter(objSQlComm, "@NETAMOUNT", dblNetAmount);
	    	AddDblParameter(objSQlComm, "@GROSSAMOUNT", dblNetAmount + dblVATAmount);
	    	AddDblParameter(objSQlComm, "@BALANCE", (double) 0);
	    	AddCharParameter(objSQlComm, "@PROFORMABILL", strProformaBill);
	    	AddCharParameter(objSQlComm, "@IGNOREWIP", strIgnoreWIP);
	    	AddCharParameter(objSQlComm, "@AmountBasis", strAmountBasis);
	    	AddCharParameter(objSQlComm, "@AutoAllocate", strAutoAllocate);
	    	AddIntParameter(objSQlComm, "@TemplateID",intTemplateID);
		    AddDateParameter(objSQlComm, "@LastEntry",dtLastEntry);
		    AddIntParameter(objSQlComm, "@EntriesPosted",intEntriesPosted);
	    	AddIntParameter(objSQlComm, "@LastChangedBy", intLastChangedBy);
	    	AddDateParameter(objSQlComm, "@LastChangedOn", dtLastChangedOn);
	    	AddIntParameter(objSQlComm,"@CreatedBy", intUserID);
	    	AddDateParameter(objSQlComm, "@CreatedOn",dtCreatedOn);
	    	// Runs the insert and returns the identity row. If no row is read, mID stays 0 and
	    	// intID is set to 0.
	    	objReader = objSQlComm.ExecuteReader();

			if (objReader.Read())
			mID = System.Convert.ToInt32(objReader["ID"]);
			// intID keeps the master's identity, which the method returns. mID is reused below
			// for the VAT line.
			intID = mID;
			// The reader has to be closed before the command runs again, because a SqlConnection
			// allows only one open data reader at a time unless multiple active result sets are
			// enabled.
			objReader.Close();
      	}

		// When boolIsSplitted is false, two more lines are written from the object's fields. The
		// VAT line must come first, because the analysis line needs its identity.
		if (!boolIsSplitted)
		{
	    	/*Insert the VAT only line for the above */
	      	objSQlComm.Parameters.Clear();
	    	AddIntParameter(objSQlComm,"@TRANID",intTranID);
	    	AddIntParameter(objSQlComm,"@CLIENTID",intClientID);
	    	AddIntParameter(objSQlComm,"@JOBID",intJobID);
	    	// From here on the cost centre is intCostCentreID, not the 0 used on the master line.
	    	AddIntParameter(objSQlComm,"@CostCentreID",intCostCentreID);

	    	AddCharParameter(objSQlComm,"@DocNo",strDocNO);
	    	AddCharParameter(objSQlComm,"@RefNo",strRefNO);
	    	AddDateParameter(objSQlComm,  "@TranDate", dtTranDate);
	    	AddCharParameter(objSQlComm, "@TranType","Sales Invoice");
	    	AddCharParameter(objSQlComm, "@TranSubType","VAT");
	    	// The VAT line credits the VAT control nominal by dblVATAmount and records the sales
	    	// control as its AnalysisID. With net 100 and VAT 20, it credits 20.
	    	AddIntParameter(objSQlComm,"@NominalID", intVATControlID);
	    	AddIntParameter(objSQlComm,"@AnalysisID",intSalesControlID);
	    	AddDblParameter(objSQlComm,"@Debit", (double) 0);
	    	AddDblParameter(objSQlComm,"@Credit", dblVATAmount);
	    	AddCharParameter(objSQlComm,"@Reconciled", strReconciled);
	    	AddDateParameter(objSQlComm, "@ReconcileDate", dtReconcileDate);
	    	AddCharParameter(objSQlComm, "@Narration", strNarration);
	    	AddCharParameter(objSQlComm, "@HeaderNarration", strHeaderNarration);
	    	AddCharParameter(objSQlComm, "@ProcessFlag", strProcessFlag);
	    	AddDateParameter(objSQlComm, "@FirstEntry", dtFirstEntry);
	    	AddIntParameter(objSQlComm, "@NoOfEntries", intNoOfEntries);
	    	AddCharParameter(objSQlComm, "@Frequency", strFrequency);
	    	AddCharParameter(objSQlComm, "@PutOnHold", strPutOnHold);
	    	AddDblParameter(objSQlComm, "@VATAMOUNT",dblVATAmount);
	    	AddIntParameter(objSQlComm, "@VATID",intVATID);
	    	AddCharParameter(objSQlComm, "@VATCODE",strVATCode);
	    	AddDblParameter(objSQlComm,"@VATRATE",dblVATRate);
	    	AddIntParameter(objSQlComm, "@VATREFID",0);
	    	// NETAMOUNT and GROSSAMOUNT both hold the VAT amount on this line.
	    	AddDblParameter(objSQlComm, "@NETAMOUNT", dblVATAmount);
	    	AddDblParameter(objSQlComm, "@GROSSAMOUNT", dblVATAmount);
	    	AddDblParameter(objSQlComm, "@BALANCE", (double) 0);
	    	AddCharParameter(objSQlComm, "@PROFORMABILL", strProformaBill);
	    	AddCharParameter(objSQlComm, "@IGNOREWIP", strIgnoreWIP);
	    	AddCharParameter(objSQlComm, "@AmountBasis", strAmountBasis);
	    	AddCharParameter(objSQlComm, "@AutoAllocate", strAutoAllocate);
	    	// TemplateID is 0 on the VAT and analysis lines; only the master line keeps
	    	// intTemplateID.
	    	AddIntParameter(objSQlComm, "@TemplateID",0);
		    AddDateParameter(objSQlComm, "@LastEntry",dtLastEntry);
		    AddIntParameter(objSQlComm, "@EntriesPosted",intEntriesPosted);
	    	AddIntParameter(objSQlComm,"@LastChangedBy",intLastChangedBy);
	    	AddDateParameter(objSQlComm, "@LastChangedOn", dtLastChangedOn);
	    	AddIntParameter(objSQlComm,"@CreatedBy", intUserID);
	    	AddDateParameter(objSQlComm, "@CreatedOn",dtCreatedOn);

	    	objReader = objSQlComm.ExecuteReader();

			if (objReader.Read())
			mID = System.Convert.ToInt32(objReader["ID"]);
			// Keeps the VAT line's identity for the analysis line's VATREFID. It is 0 if no row
			// came back.
			mVATRefID = mID;
			objReader.Close();

 	    	/*Insert the Net amount Line against the Control and the Analysis */
	      	objSQlComm.Parameters.Clear();

	    	AddIntParameter(objSQlComm,"@TRANID",intTranID);
	    	AddIntParameter(objSQlComm,"@CLIENTID",intClientID);
	    	AddIntParameter(objSQlComm,"@JOBID",intJobID);
	    	AddIntParameter(objSQlComm,"@CostCentreID",intCostCentreID);

	    	AddCharParameter(objSQlComm,"@DocNo",strDocNO);
	    	AddCharParameter(objSQlComm,"@RefNo",strRefNO);
	    	AddDateParameter(objSQlComm,  "@TranDate", dtTranDate);
	    	AddCharParameter(objSQlComm, "@TranType","Sales Invoice");
	    	AddCharParameter(objSQlComm, "@TranSubType","Analysis");
	    	// The analysis line posts to intAnalysisID and credits dblNetAmount. With net 100 and
	    	// VAT 20, the credits of 20 and 100 add up to the 120 debited on the master line when
	    	// dblGrossAmount is 120.
	    	AddIntParameter(objSQlComm,"@NominalID", intAnalysisID);
	    	AddIntParameter(objSQlComm,"@AnalysisID",intSalesControlID);
	    	AddDblParameter(objSQlComm,"@Debit", (double) 0);
	    	AddDblParameter(objSQlComm,"@Credit", dblNetAmount);
	    	AddCharParameter(objSQlComm,"@Reconciled", strReconciled);
	    	AddDateParameter(objSQlComm, "@ReconcileDate", dtReconcileDate);
	    	// This line uses strSplitNarration, whereas the other two lines use strNarration.
	    	AddCharParameter(objSQlComm, "@Narration", strSplitNarration);
	    	AddCharParameter(objSQlComm, "@HeaderNarration", strHeaderNarration);
	    	AddCharParameter(objSQlComm, "@ProcessFlag", strProcessFlag);
	    	AddDateParameter(objSQlComm, "@FirstEntry", dtFirstEntry);
	    	AddIntParameter(objSQlComm, "@NoOfEntries", intNoOfEntries);
	    	AddCharParameter(objSQlComm, "@Frequency", strFrequency);
	    	AddCharParameter(objSQlComm, "@PutOnHold", strPutOnHold);
	    	AddDblParameter(objSQlComm, "@VATAMOUNT",dblVATAmount);
	    	AddIntParameter(objSQlComm, "@VATID", intVATID);
	    	AddCharParameter(objSQlComm, "@VATCODE", strVATCode);
	    	AddDblParameter(objSQlComm,"@VATRATE",dblVATRate );
	    	// Links this line to the VAT line inserted just above.
	    	AddIntParameter(objSQlComm, "@VATREFID",mVATRefID);
	    	AddDblParameter(objSQlComm, "@NETAMOUNT", dblNetAmount);
	    	AddDblParameter(objSQlComm, "@GROSSAMOUNT", dblNetAmount + dblVATAmount);
	    	AddDblParameter(objSQlComm, "@BALANCE", (double) 0);
	    	AddCharParameter(objSQlComm, "@PROFORMABILL", strProformaBill);
	    	AddCharParameter(objSQlComm, "@IGNOREWIP", strIgnoreWIP);
	    	AddCharParameter(objSQlComm, "@AmountBasis", strAmountBasis);
	    	AddCharParameter(objSQlComm, "@AutoAllocate", strAutoAllocate);
	    	AddIntParameter(objSQlComm, "@TemplateID",0);
		    AddDateParameter(objSQlComm, "@LastEntry",dtLastEntry);
		    AddIntParameter(objSQlComm, "@EntriesPosted",intEntriesPosted);
	    	AddIntParameter(objSQlComm,"@LastChangedBy",intLastChangedBy);
	    	AddDateParameter(objSQlComm, "@LastChangedOn", dtLastChangedOn);
	    	AddIntParameter(objSQlComm,"@CreatedBy", intUserID);
	    	AddDateParameter(objSQlComm, "@CreatedOn",dtCreatedOn);

	    	// No identity is needed from the analysis line, so ExecuteNonQuery is used and the
	    	// trailing SELECT result is discarded.
	    	objSQlComm.ExecuteNonQuery();
	    	objSQlComm.Parameters.Clear();
    	}

    	// Inside a caller's transaction the connection stays open and the command is not disposed
    	// here. This method never commits; that is left to whoever owns the transaction.
    	if(!boolInTran)
       	{
    	sqlConn.Close();
    	objSQlComm.Dispose();
    	}
 	// In Edit mode no master line is inserted, so intID is whatever it held before the call.
 	return intID;

      }
      catch (SqlException Ex)
      {
      	// The full exception text goes to strErrMsg and strErrType is set to "System" for the
      	// caller to inspect, since the method itself only returns 0.
      	strErrMsg = Ex.ToString();
      	strErrType = "System";
      	// Rolls back objSQLTran, and the 0 return tells the caller the save failed. Only
      	// SqlException is caught; other exceptions propagate without a rollback.
      	objSQLTran.Rollback();
      	objSQlComm.Dispose();
      	return 0;
 	  }
    }

    /// <summary>
    /// Inserts one VAT line and one analysis line. Amounts, VAT details, nominal, narrations,
    /// discount and cost centre come from the arguments; everything else comes from the object's
    /// fields and properties. Returns true on success or when NET is 0, and false on a
    /// SqlException.
    /// </summary>
    public bool InsertBillforSplit(double NET, int VATID, string VATCode, double VATRate, double VATAmt,
    		int NomID, string Narr, double Discount, int mCostCentre, string strHNarr )
    {
    	// A zero NET writes nothing, even when VATAmt is non-zero, and still counts as success.
    	if (NET == 0)
            return true;

    	SqlCommand objSQlComm = null;
    	try
    	{
        // Unlike the statement in InsertData, this one fills DISCAMOUNT and omits TemplateID,
        // LastEntry and EntriesPosted.
        string strSQL = "INSERT INTO RECURRINGJOURNAL(TRANID, CLIENTID, JOBID, CostCentreID, DocNO,";
        strSQL = strSQL + "REFNO, TRANDATE, TRANTYPE, TRANSUBTYPE,";
        strSQL = strSQL + "NOMINALID, ANALYSISID, DEBIT, CREDIT, VATAMOUNT,";
        strSQL = strSQL + "NARRATION, HEADERNARRATION, VATREFID, VATID, VATCODE, VATRATE,";
        strSQL = strSQL + "NETAMOUNT, GROSSAMOUNT, BALANCE, DISCAMOUNT, PROFORMABILL, IGNOREWIP, AMOUNTBASIS, AutoAllocate,";
        strSQL = strSQL + "RECONCILED,RECONCILEDATE,PROCESSFLAG,FIRSTENTRY,NOOFENTRIES,FREQUENCY,PUTONHOLD,";
        strSQL = strSQL + "CREATEDBY, CREATEDON, LASTCHANGEDBY, LASTCHANGEDON)";
        strSQL = strSQL + " VALUES ";
        strSQL = strSQL + "(@TRANID, @CLIENTID, @JOBID, @CostCentreID, @DocNO,";
        strSQL = strSQL + "@REFNO, @TRANDATE, @TRANTYPE, @TRANSUBTYPE,";
        strSQL = strSQL + "@NOMINALID, @ANALYSISID, @DEBIT, @CREDIT,";
        strSQL = strSQL + "@VATAMOUNT, @NARRATION, @HEADERNARRATION, @VATREFID, @VATID, @VATCODE, @VATRATE,";
        strSQL = strSQL + "@NETAMOUNT, @GROSSAMOUNT, @BALANCE, @DISCAMOUNT, @PROFORMABILL, @IGNOREWIP, @AMOUNTBASIS, @AutoAllocate,";
        strSQL = strSQL + "@RECONCILED,@RECONCILEDATE,@PROCESSFLAG,@FIRSTENTRY,@NOOFENTRIES,@FREQUENCY,@PUTONHOLD,";
        strSQL = strSQL + "@CREATEDBY, @CREATEDON, @LASTCHANGEDBY, @LASTCHANGEDON) ";
        strSQL = strSQL + "SELECT @@IDENTITY AS ID";

        // As in InsertData, objSQlComm is null here, so a new command is built on this.Connection
        // and joined to SQLTran.
        if (!boolInTran || objSQlComm == null)
		    objSQlComm = new SqlCommand(strSQL,this.Connection);
        objSQlComm.Transaction = SQLTran;

        if (sqlConn.State == ConnectionState.Closed)
			{sqlConn.Open();}
		objSQlComm.Parameters.Clear();
    	objSQlComm.CommandText = strSQL;
    	// Typed parameters are declared once, and only their values change between the two inserts
    	// below. Amounts are sent as Decimal even though the arguments are double.
    	objSQlComm.Parameters.Add(new SqlParameter("@TRANID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@CLIENTID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@JOBID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@CostCentreID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@DocNO",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@REFNO",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@TRANDATE",SqlDbType.DateTime));
    	objSQlComm.Parameters.Add(new SqlParameter("@TRANTYPE",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@TRANSUBTYPE",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@NOMINALID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@ANALYSISID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@DEBIT",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@CREDIT",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@NARRATION",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@HEADERNARRATION",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@VATAMOUNT",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@VATREFID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@VATID",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@VATCODE",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@VATRATE",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@NETAMOUNT",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@GROSSAMOUNT",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@BALANCE",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@DISCAMOUNT",SqlDbType.Decimal));
    	objSQlComm.Parameters.Add(new SqlParameter("@PROFORMABILL",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@IGNOREWIP",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@AMOUNTBASIS",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@AutoAllocate",SqlDbType.VarChar));
    	objSQlComm.Parameters.Add(new SqlParameter("@CREATEDBY",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@CREATEDON",SqlDbType.DateTime));
    	objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDBY",SqlDbType.Int));
    	objSQlComm.Parameters.Add(new SqlParameter("@LASTCHANGEDON",SqlDbType.DateTime));

        // These schedule fields are added through the helper methods and keep the same values for
        // both inserts.
        AddCharParameter(objSQlComm,"@Reconciled",strReconciled);
        AddDateParameter(objSQlComm, "@ReconcileDate", dtReconcileDate);
        AddCharParameter(objSQlComm, "@ProcessFlag", strProcessFlag);
        AddDateParameter(objSQlComm, "@FirstEntry", dtFirstEntry);
        AddIntParameter(objSQlComm, "@NoOfEntries", intNoOfEntries);
        AddCharParameter(objSQlComm, "@Frequency", strFrequency);
        AddCharParameter(objSQlComm, "@PutOnHold", strPutOnHold);

        // A positive UserID is used together with CreatedOn. Otherwise intUserID is used with the
        // current time. LastChangedOn is always the current time, whereas InsertData uses
        // dtLastChangedOn.
        if (this.UserID > 0)
        {
        	objSQlComm.Parameters["@CREATEDBY"].Value = this.UserID;
        	objSQlComm.Parameters["@CREATEDON"].Value = this.CreatedOn;
        }
        else
        {
        	objSQlComm.Parameters["@CREATEDBY"].Value = intUserID;
        	objSQlComm.Parameters["@CREATEDON"].Value = DateTime.Now;
        }
        objSQlComm.Parameters["@LASTCHANGEDBY"].Value = intLastChangedBy;
        objSQlComm.Parameters["@LASTCHANGEDON"].Value = DateTime.Now;

        objSQlComm.Parameters["@TRANID"].Value = TranID;
    	objSQlComm.Parameters["@CLIENTID"].Value = ClientID;
    	objSQlComm.Parameters["@JOBID"].Value = JobID;
    	objSQlComm.Parameters["@CostCentreID"].Value = mCostCentre;
    	objSQlComm.Parameters["@DocNO"].Value = strDocNO;
    	objSQlComm.Parameters["@REFNO"].Value = strRefNO;
    	objSQlComm.Parameters["@TRANDATE"].Value = TranDate;
    	objSQlComm.Parameters["@TRANTYPE"].Value = "Sales Invoice";
    	// First insert, the VAT line: it credits VATAmt to VATControlID with SalesControlID as its
    	// analysis.
    	objSQlComm.Parameters["@TRANSUBTYPE"].Value = "VAT";
    	objSQlComm.Parameters["@NOMINALID"].Value = VATControlID;
    	objSQlComm.Parameters["@ANALYSISID"].Value = SalesControlID;
    	objSQlComm.Parameters["@DEBIT"].Value = 0;
    	objSQlComm.Parameters["@CREDIT"].Value = VATAmt;
    	objSQlComm.Parameters["@VATAMOUNT"].Value = VATAmt;
    	objSQlComm.Parameters["@NARRATION"].Value = Narr;
    	objSQlComm.Parameters["@HEADERNARRATION"].Value = strHNarr;
    	objSQlComm.Parameters["@VATREFID"].Value =  0 ;
    	objSQlComm.Parameters["@VATID"].Value = VATID;
    	objSQlComm.Parameters["@VATCODE"].Value = VATCode;
    	objSQlComm.Parameters["@VATRATE"].Value = VATRate;
    	objSQlComm.Parameters["@NETAMOUNT"].Value = VATAmt;
    	objSQlComm.Parameters["@GROSSAMOUNT"].Value = VATAmt;
    	// Here BALANCE is set to the amount, not the 0 used in InsertData. With VATAmt 50, the VAT
    	// line stores NETAMOUNT, GROSSAMOUNT and BALANCE of 50.
    	objSQlComm.Parameters["@BALANCE"].Value = VATAmt;
    	// DISCAMOUNT is set once and not reassigned before the second insert, so the analysis line
    	// carries the same Discount.
    	objSQlComm.Parameters["@DISCAMOUNT"].Value = Discount;
    	objSQlComm.Parameters["@PROFORMABILL"].Value = ProformaBill;
    	objSQlComm.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
    	objSQlComm.Parameters["@AMOUNTBASIS"].Value = AmountBasis;
    	objSQlComm.Parameters["@AutoAllocate"].Value = AutoAllocate;
    	objReader = null;
    	int mVATRefID = 0;
    	// Reads the VAT line's identity back into mVATRefID. A zero VATAmt still writes this line.
    	objReader = objSQlComm.ExecuteReader();

    	if (objReader.Read())
    	mVATRefID = System.Convert.ToInt32(objReader["ID"]);
    	objReader.Close();

    	// The command and its parameters are reused for the second insert. Each value the analysis
    	// line needs is overwritten, and the rest carry over unchanged.
    	objSQlComm.CommandText = strSQL;
		objSQlComm.Parameters["@TRANID"].Value = TranID;
    	objSQlComm.Parameters["@CLIENTID"].Value = ClientID;
    	objSQlComm.Parameters["@JOBID"].Value = JobID;
    	objSQlComm.Parameters["@CostCentreID"].Value = mCostCentre;
    	objSQlComm.Parameters["@DocNO"].Value = strDocNO;
    	objSQlComm.Parameters["@REFNO"].Value = strRefNO;
    	objSQlComm.Parameters["@TRANDATE"].Value = TranDate;
    	objSQlComm.Parameters["@TRANTYPE"].Value = "Sales Invoice";
    	objSQlComm.Parameters["@TRANSUBTYPE"].Value = "Analysis";
    	// The analysis line posts to the NomID passed in rather than to a stored analysis ID, so
    	// each call can credit a different nominal.
    	objSQlComm.Parameters["@NOMINALID"].Value = NomID;
    	objSQlComm.Parameters["@ANALYSISID"].Value = SalesControlID;
    	objSQlComm.Parameters["@DEBIT"].Value = 0;
    	objSQlComm.Parameters["@CREDIT"].Value = NET;
    	objSQlComm.Parameters["@VATAMOUNT"].Value = VATAmt;
    	objSQlComm.Parameters["@NARRATION"].Value = Narr;
    	objSQlComm.Parameters["@HEADERNARRATION"].Value = strHNarr;
    	objSQlComm.Parameters["@VATREFID"].Value =  mVATRefID;
    	objSQlComm.Parameters["@VATID"].Value = VATID;
    	objSQlComm.Parameters["@VATCODE"].Value = VATCode;
    	objSQlComm.Parameters["@VATRATE"].Value = VATRate;
    	objSQlComm.Parameters["@NETAMOUNT"].Value = NET;
    	// With NET 250 and VATAmt 50, this line stores CREDIT 250, NETAMOUNT 250, GROSSAMOUNT 300
    	// and BALANCE 300, and its VATREFID points to the VAT line just written.
    	objSQlComm.Parameters["@GROSSAMOUNT"].Value = (NET + VATAmt);
    	objSQlComm.Parameters["@BALANCE"].Value = (NET + VATAmt);
    	objSQlComm.Parameters["@PROFORMABILL"].Value = ProformaBill;
    	objSQlComm.Parameters["@IGNOREWIP"].Value = IgnoreWIP;
    	objSQlComm.Parameters["@AMOUNTBASIS"].Value = AmountBasis;
    	objSQlComm.Parameters["@AutoAllocate"].Value = AutoAllocate;
    	objSQlComm.ExecuteNonQuery();

    	// The command is disposed and the connection closed only when the method is not running
    	// inside a caller's transaction.
    	if(!boolInTran)
    	{
    	objSQlComm.Dispose();
		sqlConn.Close();
		}

   		return true;
    	}
    	catch(SqlException Ex)
 		{
      	// On failure the message goes to ErrorMsg, objSQLTran is rolled back and false is
      	// returned. Other exception types are not caught here.
      	ErrorMsg = Ex.ToString();
      	objSQLTran.Rollback();
      	objSQlComm.Dispose();
      	return false;
 		}
    }
	}
	#endregion
}
