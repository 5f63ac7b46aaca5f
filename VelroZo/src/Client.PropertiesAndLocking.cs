/*
 * Holds the field-backed properties of a client record, a pair of methods that take and release a
 * per-client lock through UserLock, and small helpers that add typed parameters to a SqlCommand.
 * The properties read and write their backing fields directly, with no validation or conversion.
 * SetLock and ReleaseLock both build a UserLock from Connection, UserID, this client's ID and the
 * code "CL", so these must be set the same way for both calls. Either lock method reports a
 * failure through ErrorMsg and a false return instead of letting an exception escape. The
 * parameter helpers decide what the database receives for empty values: a date in year 1 becomes
 * DBNull, and strings are trimmed first.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Client
	{		
		/* public getters/setters */
		public DateTime SpouseDateOfBirth {get{return dtSpouseDateOfBirth;}set {dtSpouseDateOfBirth = value;}}
		/// <summary>
		/// Each property in this list reads and writes one backing field and nothing else, so any
		/// value, including null strings, is stored exactly as assigned.
		/// </summary>
		public string SpouseName {get {return strSpouseName;} set {strSpouseName = value;}}
		public string PassportNumber {get {return strPassportNumber;} set {strPassportNumber = value;}}
		public string ChargeInterest {get {return strChargeInterest;} set {strChargeInterest = value;}}
		public string Categories {get {return strCategories;} set {strCategories = value;}}
		public string CategoriesDesc {get{return strCategoriesDesc;}set {strCategoriesDesc = value;}}
		/// <summary>
		/// Both lock methods copy UserID into the UserLock they build, so it must be set before
		/// either SetLock or ReleaseLock is called.
		/// </summary>
		public int UserID {get {return intUserID;} set {intUserID = value;}}
		public DateTime CreatedOn {get {return dtCreatedOn;} set {dtCreatedOn = value;}}
		public DateTime LastChangedOn {get {return dtLastChangedOn;} set {dtLastChangedOn = value;}}
		/// <summary>
		/// The address properties follow one numbering pattern: AddrNM is line M, from 1 to 4, of
		/// set N, from 1 to 6.
		/// </summary>
		public string Addr11 {get{return strAddr11;} set{strAddr11 = value;}}
		public string Addr12 {get{return strAddr12;} set{strAddr12 = value;}}
		public string Addr13 {get{return strAddr13;} set{strAddr13 = value;}}
		public string Addr14 {get{return strAddr14;} set{strAddr14 = value;}}
		public string Addr21 {get{return strAddr21;} set{strAddr21 = value;}}
		public string Addr22 {get{return strAddr22;} set{strAddr22 = value;}}
		public string Addr23 {get{return strAddr23;} set{strAddr23 = value;}}
		public string Addr24 {get{return strAddr24;} set{strAddr24 = value;}}
		public string Addr31 {get{return strAddr31;} set{strAddr31 = value;}}
		public string Addr32 {get{return strAddr32;} set{strAddr32 = value;}}
		public string Addr33 {get{return strAddr33;} set{strAddr33 = value;}}
		public string Addr34 {get{return strAddr34;} set{strAddr34 = value;}}
		public string Addr41 {get{return strAddr41;} set{strAddr41 = value;}}
		public string Addr42 {get{return strAddr42;} set{strAddr42 = value;}}
		public string Addr43 {get{return strAddr43;} set{strAddr43 = value;}}
		public string Addr44 {get{return strAddr44;} set{strAddr44 = value;}}
		public string Addr51 {get{return strAddr51;} set{strAddr51 = value;}}
		public string Addr52 {get{return strAddr52;} set{strAddr52 = value;}}
		public string Addr53 {get{return strAddr53;} set{strAddr53 = value;}}
		public string Addr54 {get{return strAddr54;} set{strAddr54 = value;}}
		public string Addr61 {get{return strAddr61;} set{strAddr61 = value;}}
		public string Addr62 {get{return strAddr62;} set{strAddr62 = value;}}
		public string Addr63 {get{return strAddr63;} set{strAddr63 = value;}}
		public string Addr64 {get{return strAddr64;} set{strAddr64 = value;}}		
		/// <summary>
		/// City, County, PostCode and Country each exist once for every number from 1 to 6,
		/// matching the six sets of Addr lines above.
		/// </summary>
		public string City1 {get{return strCity1;} set{strCity1 = value;}}
		public string County1 {get{return strCounty1;} set{strCounty1 = value;}}
		public string PostCode1 {get{return strPostCode1;} set{strPostCode1 = value;}}
		public string Country1 {get{return strCountry1;} set{strCountry1 = value;}}
		public string City2 {get{return strCity2;} set{strCity2 = value;}}
		public string County2 {get{return strCounty2;} set{strCounty2 = value;}}
		public string PostCode2 {get{return strPostCode2;} set{strPostCode2 = value;}}
		public string Country2 {get{return strCountry2;} set{strCountry2 = value;}}
		public string City3 {get{return strCity3;} set{strCity3 = value;}}
		public string County3 {get{return strCounty3;} set{strCounty3 = value;}}
		public string PostCode3 {get{return strPostCode3;} set{strPostCode3 = value;}}
		public string Country3 {get{return strCountry3;} set{strCountry3 = value;}}
		public string City4 {get{return strCity4;} set{strCity4 = value;}}
		public string County4 {get{return strCounty4;} set{strCounty4 = value;}}
		public string PostCode4 {get{return strPostCode4;} set{strPostCode4 = value;}}
		public string Country4 {get{return strCountry4;} set{strCountry4 = value;}}
		public string City5 {get{return strCity5;} set{strCity5 = value;}}
		public string County5 {get{return strCounty5;} set{strCounty5 = value;}}
		public string PostCode5 {get{return strPostCode5;} set{strPostCode5 = value;}}
		public string Country5 {get{return strCountry5;} set{strCountry5 = value;}}
		public string City6 {get{return strCity6;} set{strCity6 = value;}}
		public string County6 {get{return strCounty6;} set{strCounty6 = value;}}
		public string PostCode6 {get{return strPostCode6;} set{strPostCode6 = value;}}
		public string Country6 {get{return strCountry6;} set{strCountry6 = value;}}
		public string Phone1 {get{return strPhone1;} set{strPhone1 = value;}}
		public string Phone2 {get{return strPhone2;} set{strPhone2 = value;}}
		public string Mobile1 {get{return strMobile1;} set{strMobile1 = value;}}
		public string Mobile2 {get{return strMobile2;} set{strMobile2 = value;}}
		public string SkypeID {get{return strSkypeID;} set{strSkypeID = value;}}
		public string Fax {get{return strFax;} set{strFax = value;}}
		public string Email1 {get{return strEmail1;} set{strEmail1 = value;}}
		public string Email2 {get{return strEmail2;} set{strEmail2 = value;}}
		public string Web {get{return strWeb;} set{strWeb = value;}}
		public string Other1 {get{return strOther1;} set{strOther1 = value;}}
		public string Other2 {get{return strOther2;} set{strOther2 = value;}}		
		public string ClientStatusDesc {get {return strClientStatusDesc;} set {strClientStatusDesc = value;}}
		public string MaritalStatusDesc {get {return strMaritalStatusDesc;} set {strMaritalStatusDesc = value;}}
		/// <summary>
		/// SetLock and ReleaseLock write ErrorMsg when they fail, but neither clears it on success.
		/// A message from an earlier failure can therefore still be present after a later call
		/// returns true.
		/// </summary>
		public string ErrorMsg {get {return strErrMsg;} set {strErrMsg = value;}}
		/// <summary>
		/// The same SqlConnection object is handed to every UserLock created below, so it must be
		/// assigned before SetLock or ReleaseLock is called.
		/// </summary>
		public SqlConnection Connection {get {return sqlConn;} set {sqlConn = value;}}
		/// <summary>
		/// The Mandatory properties are plain strings with no fixed set of values enforced by their
		/// setters.
		/// </summary>
		public string ParentMandatory {get{return strParentMandatory;} set{strParentMandatory = value;}}
		public string CampaignMandatory {get{return strCampaignMandatory;} set{strCampaignMandatory = value;}}
		public string ClientSourceMandatory {get{return strClientSourceMandatory;} set{strClientSourceMandatory = value;}}
		public string RefByMandatory {get{return strRefByMandatory;} set{strRefByMandatory = value;}}
		public string OrgPartnerMandatory {get{return strOrgPartnerMandatory;} set{strOrgPartnerMandatory = value;}}
		public string TakeOnDateMandatory {get{return strTakeOnDateMandatory;} set{strTakeOnDateMandatory = value;}}
		public string BusinessTypeMandatory {get{return strBusinessTypeMandatory;} set{strBusinessTypeMandatory = value;}}
		public string NominalMandatory {get{return strNominalMandatory;} set{strNominalMandatory = value;}}
		public string VATMandatory {get{return strVATMandatory;} set{strVATMandatory = value;}}
		public string CurrencyMandatory {get{return strCurrencyMandatory;} set{strCurrencyMandatory = value;}}
		public string CreditTermsMandatory {get{return strCreditTermsMandatory;} set{strCreditTermsMandatory = value;}}
		public string SettlementDaysMandatory {get{return strSettlementDaysMandatory;} set{strSettlementDaysMandatory = value;}}
		public string SettlementDiscMandatory {get{return strSettlementDiscMandatory;} set{strSettlementDiscMandatory = value;}}
		public string WIPDiscMandatory {get{return strWIPDiscMandatory;} set{strWIPDiscMandatory = value;}}
		public string FeesLimitMandatory {get{return strFeesLimitMandatory;} set{strFeesLimitMandatory = value;}}
		public string FeesBudgetMandatory {get{return strFeesBudgetMandatory;} set{strFeesBudgetMandatory = value;}}
		public string FeesBudgetDtMandatory {get{return strFeesBudgetDtMandatory;} set{strFeesBudgetDtMandatory = value;}}
		public string FeesProvMandatory {get{return strFeesProvMandatory;} set{strFeesProvMandatory = value;}}
		public string FeesProvDtMandatory {get{return strFeesProvDtMandatory;} set{strFeesProvDtMandatory = value;}}
		public string GroupWIPLimitMandatory {get{return strGroupWIPLimitMandatory;} set{strGroupWIPLimitMandatory = value;}}
		public string WIPLimitMandatory {get{return strWIPLimitMandatory;} set{strWIPLimitMandatory = value;}}
		public string WIPBudgetMandatory {get{return strWIPBudgetMandatory;} set{strWIPBudgetMandatory = value;}}
		public string WIPBudgetDtMandatory {get{return strWIPBudgetDtMandatory;} set{strWIPBudgetDtMandatory = value;}}
		public string WIPProvMandatory {get{return strWIPProvMandatory;} set{strWIPProvMandatory = value;}}
		public string WIPProvDtMandatory {get{return strWIPProvDtMandatory;} set{strWIPProvDtMandatory = value;}}
		public string OfficeMandatory {get{return strOfficeMandatory;} set{strOfficeMandatory = value;}}
		public string PartnerMandatory {get{return strPartnerMandatory;} set{strPartnerMandatory = value;}}
		public string DeptMandatory {get{return strDeptMandatory;} set{strDeptMandatory = value;}}
		public string ManagerMandatory {get{return strManagerMandatory;} set{strManagerMandatory = value;}}
		public string LeadStaffMandatory {get{return strLeadStaffMandatory;} set{strLeadStaffMandatory = value;}}
		/// <summary>
		/// The address Mandatory properties use the same numbering as the address properties, with
		/// Country listed before PostCode for each number.
		/// </summary>
		public string Addr11Mandatory {get{return strAddr11Mandatory;} set{strAddr11Mandatory = value;}}
		public string Addr12Mandatory {get{return strAddr12Mandatory;} set{strAddr12Mandatory = value;}}
		public string Addr13Mandatory {get{return strAddr13Mandatory;} set{strAddr13Mandatory = value;}}
		public string Addr14Mandatory {get{return strAddr14Mandatory;} set{strAddr14Mandatory = value;}}
		public string City1Mandatory {get{return strCity1Mandatory;} set{strCity1Mandatory = value;}}
		public string County1Mandatory {get{return strCounty1Mandatory;} set{strCounty1Mandatory = value;}}
		public string Country1Mandatory {get{return strCountry1Mandatory;} set{strCountry1Mandatory = value;}}
		public string PostCode1Mandatory {get{return strPostCode1Mandatory;} set{strPostCode1Mandatory = value;}}
		public string Addr21Mandatory {get{return strAddr21Mandatory;} set{strAddr21Mandatory = value;}}
		public string Addr22Mandatory {get{return strAddr22Mandatory;} set{strAddr22Mandatory = value;}}
		public string Addr23Mandatory {get{return strAddr23Mandatory;} set{strAddr23Mandatory = value;}}
		public string Addr24Mandatory {get{return strAddr24Mandatory;} set{strAddr24Mandatory = value;}}
		public string City2Mandatory {get{return strCity2Mandatory;} set{strCity2Mandatory = value;}}
		public string County2Mandatory {get{return strCounty2Mandatory;} set{strCounty2Mandatory = value;}}
		public string Country2Mandatory {get{return strCountry2Mandatory;} set{strCountry2Mandatory = value;}}
		public string PostCode2Mandatory {get{return strPostCode2Mandatory;} set{strPostCode2Mandatory = value;}}
		public string Addr31Mandatory {get{return strAddr31Mandatory;} set{strAddr31Mandatory = value;}}
		public string Addr32Mandatory {get{return strAddr32Mandatory;} set{strAddr32Mandatory = value;}}
		public string Addr33Mandatory {get{return strAddr33Mandatory;} set{strAddr33Mandatory = value;}}
		public string Addr34Mandatory {get{return strAddr34Mandatory;} set{strAddr34Mandatory = value;}}
		public string City3Mandatory {get{return strCity3Mandatory;} set{strCity3Mandatory = value;}}
		public string County3Mandatory {get{return strCounty3Mandatory;} set{strCounty3Mandatory = value;}}
		public string Country3Mandatory {get{return strCountry3Mandatory;} set{strCountry3Mandatory = value;}}
		public string PostCode3Mandatory {get{return strPostCode3Mandatory;} set{strPostCode3Mandatory = value;}}
		public string Addr41Mandatory {get{return strAddr41Mandatory;} set{strAddr41Mandatory = value;}}
		public string Addr42Mandatory {get{return strAddr42Mandatory;} set{strAddr42Mandatory = value;}}
		public string Addr43Mandatory {get{return strAddr43Mandatory;} set{strAddr43Mandatory = value;}}
		public string Addr44Mandatory {get{return strAddr44Mandatory;} set{strAddr44Mandatory = value;}}
		public string City4Mandatory {get{return strCity4Mandatory;} set{strCity4Mandatory = value;}}
		public string County4Mandatory {get{return strCounty4Mandatory;} set{strCounty4Mandatory = value;}}
		public string Country4Mandatory {get{return strCountry4Mandatory;} set{strCountry4Mandatory = value;}}
		public string PostCode4Mandatory {get{return strPostCode4Mandatory;} set{strPostCode4Mandatory = value;}}
		public string Addr51Mandatory {get{return strAddr51Mandatory;} set{strAddr51Mandatory = value;}}
		public string Addr52Mandatory {get{return strAddr52Mandatory;} set{strAddr52Mandatory = value;}}
		public string Addr53Mandatory {get{return strAddr53Mandatory;} set{strAddr53Mandatory = value;}}
		public string Addr54Mandatory {get{return strAddr54Mandatory;} set{strAddr54Mandatory = value;}}
		public string City5Mandatory {get{return strCity5Mandatory;} set{strCity5Mandatory = value;}}
		public string County5Mandatory {get{return strCounty5Mandatory;} set{strCounty5Mandatory = value;}}
		public string Country5Mandatory {get{return strCountry5Mandatory;} set{strCountry5Mandatory = value;}}
		public string PostCode5Mandatory {get{return strPostCode5Mandatory;} set{strPostCode5Mandatory = value;}}
		public string Addr61Mandatory {get{return strAddr61Mandatory;} set{strAddr61Mandatory = value;}}
		public string Addr62Mandatory {get{return strAddr62Mandatory;} set{strAddr62Mandatory = value;}}
		public string Addr63Mandatory {get{return strAddr63Mandatory;} set{strAddr63Mandatory = value;}}
		public string Addr64Mandatory {get{return strAddr64Mandatory;} set{strAddr64Mandatory = value;}}
		public string City6Mandatory {get{return strCity6Mandatory;} set{strCity6Mandatory = value;}}
		public string County6Mandatory {get{return strCounty6Mandatory;} set{strCounty6Mandatory = value;}}
		public string Country6Mandatory {get{return strCountry6Mandatory;} set{strCountry6Mandatory = value;}}
		public string PostCode6Mandatory {get{return strPostCode6Mandatory;} set{strPostCode6Mandatory = value;}}
		/// <summary>
		/// ClientContactPositionID is an int, so an unassigned value reads as 0 rather than null.
		/// </summary>
		public int ClientContactPositionID {get {return intClientContactPositionID;} set {intClientContactPositionID = value;}}
		public string ClientContactPositionMandatory {get{return strClientContactPositionMandatory;} set{strClientContactPositionMandatory = value;}}
		public string PhoneMandatory {get{return strPhoneMandatory;} set{strPhoneMandatory = value;}}
		public string MobileMandatory {get{return strMobileMandatory;} set{strMobileMandatory = value;}}
		public string FaxMandatory {get{return strFaxMandatory;} set{strFaxMandatory = value;}}
		public string EmailMandatory {get{return strEmailMandatory;} set{strEmailMandatory = value;}}
		public string WebMandatory {get{return strWebMandatory;} set{strWebMandatory = value;}}
		public string YearEndMandatory {get{return strYearEndMandatory;} set{strYearEndMandatory = value;}}
		public string AnnualReturnMandatory {get{return strAnnualReturnMandatory;} set{strAnnualReturnMandatory = value;}}

		public string Ref1 {get{return ref1;} set{ref1 = value;}}
		public string Ref2 {get{return ref2;} set{ref2 = value;}}
		public string Ref3 {get{return ref3;} set{ref3 = value;}}
		public int DeadLineCountryID {get {return intDeadLineCountryID;} set {intDeadLineCountryID = value;}}
		/// <summary>
		/// CostCentreID, CostCentreCode and CostCentreName are stored independently, and setting
		/// one does not update the others.
		/// </summary>
		public int CostCentreID {get {return intCostCentreID;} set {intCostCentreID = value;}}
		public string CostCentreCode {get {return strCostCentreCode;} set {strCostCentreCode = value;}}
		public string CostCentreName {get {return strCostCentreName;} set {strCostCentreName = value;}}
			
		/// <summary>
		/// This function sets lock in UserLock DataObject against the client.
		/// </summary>
		/// <returns>true/false</returns>
		public bool SetLock()
		{
			// Any exception raised while building the lock, looking up the client name or
			// inserting the lock is caught below, so callers only ever see true or false.
			try
			{
				bool blnRes;				
				// A new UserLock is built for each call. It identifies the lock by the current
				// UserID, the code "CL" and this client's ID.
				UserLock objUserLock = new UserLock();
				objUserLock.Connection = this.Connection;
				objUserLock.UserID = UserID;				
				objUserLock.LockCode = "CL";
				objUserLock.LockUNO = this.ID;
				// The client name is fetched before the insert so it can be appended to a failure
				// message. It is looked up even when the insert succeeds, and if the lookup
				// throws, no insert is attempted.
				string ClientName = this.GetClientName(ID);
				blnRes = objUserLock.Insertlock();
				if (!blnRes)
				{
					// The UserLock error text is kept and followed directly by "Client: " and the
					// name, with no separator between them. For example, error text "Locked by U1"
					// and name "N1" give "Locked by U1Client: N1".
					this.ErrorMsg = objUserLock.ErrorMsg + "Client: "+ClientName;
				}
				return blnRes;
			}
			catch(Exception ex)
			{
				// The full exception text, including its stack trace, replaces whatever ErrorMsg
				// held before.
				this.ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// This function releases the lock set in SetLock.
		/// </summary>
		/// <returns>true/false</returns>
		public bool ReleaseLock()
		{
			// ReleaseLock mirrors SetLock with the same user, code and client ID. It targets the
			// lock SetLock inserted only if UserID and ID have not changed between the two calls.
			try
			{
				bool blnRes;				
				UserLock objUserLock = new UserLock();
				objUserLock.Connection = this.Connection;
				objUserLock.UserID = UserID;				
				objUserLock.LockCode = "CL";
				objUserLock.LockUNO = this.ID;				
				// Unlike SetLock, a false result from Releaselock leaves ErrorMsg untouched. Only
				// an exception writes to it here, so callers cannot read a reason for a plain
				// false.
				blnRes = objUserLock.Releaselock();
				return blnRes;
			}
			catch(Exception ex)
			{
				this.ErrorMsg = ex.ToString();
				return false;
			}
		}

		/// <summary>
		/// arrColumns is a public field created with each Client. It starts empty and non-null, and
		/// callers may read it, add to it or replace it directly.
		/// </summary>
		public System.Collections.ArrayList arrColumns = new System.Collections.ArrayList();

		
		public Client()
		{			
			// The constructor starts with no transaction, so code that tests sqlTran sees null
			// until one is assigned.
			sqlTran = null;
			// dtNull is the first day of year 1. Its year is not greater than 1, so
			// AddDateParameter sends it as DBNull.
			dtNull = new System.DateTime(1,1,1);
		}

					

		/// <summary>
		/// This function generates the Reference ID i.e, the client ID shown to users.
		/// </summary>
		/// <returns>true/false</returns>
		private bool GenerateID()
		{
			// Random.Next excludes its upper bound, so the candidate lies between 1 and 99999998
			// inclusive and is never 0.
			int intCandidate = 0;
			System.Random rndCandidate = new Random();
			intCandidate = rndCandidate.Next(1, 99999999 );
			RefID = intCandidate;		

			// The drawn value is at least 1, so this test returns false only if RefID does not
			// hold the value just assigned to it.
			if (RefID == 0)
				return false;
			else
				return true;
		}

		/// <summary>
		/// Adds a DateTime parameter. A value whose year is greater than 1 is sent unchanged, while
		/// any date in year 1, such as dtNull or an unassigned DateTime field, is sent as DBNull.
		/// Callers therefore use a year-1 date to mean "no date".
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{			
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			objCmd.Parameters[strParameterName].Value = (dtValue.Year > 1) ? (object)dtValue : Convert.DBNull;			
		}

		/// <summary>
		/// strValue must not be null, because Trim is called on it first and would throw. After
		/// trimming, "  AB " is sent as "AB", and an all-space string becomes "" and is sent as an
		/// empty string, never as DBNull. Both branches of the conditional yield the trimmed value.
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			strValue = strValue.Trim();
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
			objCmd.Parameters[strParameterName].Value = (strValue.Length > 0) ? strValue : "";			
		}

		/// <summary>
		/// Works the same way as AddCharParameter, with the same non-null requirement and trimming,
		/// but types the parameter as NText.
		/// </summary>
		private void AddNTextParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			strValue = strValue.Trim();
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.NText));
			objCmd.Parameters[strParameterName].Value = (strValue.Length > 0) ? strValue : "";			
		}

		/// <summary>
		/// The int is sent unchanged. Unlike the date helper, there is no empty-value mapping, so 0
		/// reaches the database as 0 rather than DBNull.
		/// </summary>
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int iValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = iValue;			
		}

		/// <summary>
		/// The double is sent as SqlDbType.Float. As with the int helper, there is no mapping to
		/// DBNull, so 0.0 is stored as 0.
		/// </summary>
		private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;			
		}		
	}
}
