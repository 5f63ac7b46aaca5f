/*
 * Holds one client record in memory as a large set of private fields: identity and name parts, six
 * address blocks, phones and emails, two contacts, billing terms, fee and WIP figures, staff
 * assignments, status and personal details, plus a string flag per field saying whether it is
 * mandatory. Most public properties here simply store and return their backing field, with no
 * checks or conversion. InitDatabaseFields blanks the data fields, setting numbers to 0, strings
 * to "" and dates to dtNull. InitMandatoryVariables sets every mandatory flag to "No" and zeroes
 * the contact position ID. The two methods touch separate sets of fields, so a fully blank object
 * needs both calls, and neither assigns intID.
 */
using System;
using System.Data.SqlClient;

// the Client object stores details on the client

namespace VelroZo
{
    public partial class Client
    { 
    
        /// <summary>
        /// Database handle fields: reader, connection, SQL text, command and transaction. No reset
        /// method or property in this file assigns or releases them, so calling InitDatabaseFields
        /// leaves any open connection or transaction as it was.
        /// </summary>
        private SqlDataReader oReader;
        private SqlConnection sqlConn;
        private string strSQL;
        private SqlCommand sqlComm;
        private SqlTransaction sqlTran;
        /// <summary>
        /// The blank date: InitDatabaseFields copies this into every DateTime field. A reset date
        /// field holds 1775-01-01, so it must be compared with dtNull rather than
        /// DateTime.MinValue, which is what a date field holds on a new instance before any reset.
        /// </summary>
        private DateTime dtNull = new DateTime(1775,1,1);
  
        /// <summary>
        /// The record's own identity. InitDatabaseFields never assigns it, so an ID set through ID
        /// survives a reset of all the other data.
        /// </summary>
        private int intID;
        private int intRefID;
        private string strCode;
        /// <summary>
        /// The int fields ending in ID are in-memory keys. Many of them are paired with a Desc or
        /// Name string, and InitDatabaseFields blanks each pair together.
        /// </summary>
        private int intNameID;
        private string strName;
        private int intEntityTypeID;
        private string strEntityTypeDesc;
        private string strClientType;
        private string strPersonalName;
        private int intTitleID;
        private string strTitle;
        private string strFirstName;
        private string strMiddleName;
        private string strLastName;
        private int intSuffixID;
        private string strSuffix;
        private string strGender;
        private string strFormalSalutation;
        private string strInformalSalutation;
        private string strFileAs;
        /// <summary>
        /// intParentID and strParentDesc form one of those pairs: the ID is exposed through
        /// ParentID, and the description is reset alongside it.
        /// </summary>
        private int intParentID;
        private string strParentDesc;
        private string strOtherRef;
        /// <summary>
        /// One address ID per address block, 1 to 6. The trailing digit matches the block number of
        /// the string fields below, so intAddrID3 goes with strAddr31 to strCountry3.
        /// </summary>
        private int intAddrID1;
        private int intAddrID2;
        private int intAddrID3;
        private int intAddrID4;
        private int intAddrID5;
        private int intAddrID6;
    
        private string strAddr11;
        private string strAddr12;
        private string strAddr13;
        private string strAddr14;
        private string strCity1;
        private string strCounty1;
        private string strPostCode1;
        private string strCountry1;
    
        private string strAddr21;
        private string strAddr22;
        private string strAddr23;
        private string strAddr24;
        private string strCity2;
        private string strCounty2;
        private string strPostCode2;
        private string strCountry2;
    
        private string strAddr31;
        private string strAddr32;
        private string strAddr33;
        private string strAddr34;
        private string strCity3;
        private string strCounty3;
        private string strPostCode3;
        private string strCountry3;
    
        private string strAddr41;
        private string strAddr42;
        private string strAddr43;
        private string strAddr44;
        private string strCity4;
        private string strCounty4;
        private string strPostCode4;
        private string strCountry4;
    
        private string strAddr51;
        private string strAddr52;
        private string strAddr53;
        private string strAddr54;
        private string strCity5;
        private string strCounty5;
        private string strPostCode5;
        private string strCountry5;
    
        private string strAddr61;
        private string strAddr62;
        private string strAddr63;
        private string strAddr64;
        private string strCity6;
        private string strCounty6;
        private string strPostCode6;
        private string strCountry6;
    
        /// <summary>
        /// Contact channels: two phones, two mobiles and two emails, but each kind has only one
        /// mandatory flag further down (strPhoneMandatory, strMobileMandatory, strEmailMandatory).
        /// </summary>
        private string strPhone1;
        private string strPhone2;
        private string strMobile1;
        private string strMobile2;
        private string strFax;
        private string strSkypeID;
        private string strEmail1;
        private string strEmail2;
        private string strWeb;
        private string strOther1;
        private string strOther2;
    
        /// <summary>
        /// The two contacts each have an ID, a name ID, an address ID, a display name and a
        /// position. The Contact1 and Contact2 fields are declared in interleaved order, but the
        /// two sets are symmetric.
        /// </summary>
        private int intContact1ID;
        private int intContact1NameID;
        private int intContact2NameID;
        private int intContact1AddrID;
        private string strContact1;
        private string strPosition1;
        private int intContact2ID;
        private string strContact2;
        private int intContact2AddrID;
        private string strPosition2;
    
        private int intCampaignID;
        private string strCampaignName;
        private int intClientSourceID;
        private string strClientSourceDesc;
        private int intRefByID;
        private string strRefByDesc;
        private int intOrgPartnerID;
        private string strOrgPartnerName;
        /// <summary>
        /// Dates in this group reset to dtNull, not DateTime.MinValue, after InitDatabaseFields.
        /// </summary>
        private DateTime dtTakeOnDate;
        private int intBusinessTypeID;
        private string strBusinessTypeDesc;
        /// <summary>
        /// The year end is held twice, as a DateTime (YearEnd) and as a string (YearEndDayMonth).
        /// Neither setter updates the other, so the two can hold unrelated values until the caller
        /// sets both.
        /// </summary>
        private DateTime dtYearEnd;
        private string strYearEnd;
        /// <summary>
        /// The AR date has the same two separate stores as the year end: ARDate for the DateTime
        /// and ARDateDayMonth for the string, with nothing keeping them in step.
        /// </summary>
        private DateTime dtARDate;
        private string strARDate;
        private DateTime dtIncorporationDate;
        private DateTime dtTradingStartDate;
        private int intNominalID;
        private string strNominalCode;
        private int intVATID;
        private string strVATCode;
        private string strVATNumber;
        /// <summary>
        /// Stored as a double and reset to 0. The VATRate setter applies no range check, so any
        /// value a caller assigns is kept as given.
        /// </summary>
        private double dblVATRate;
        private int intCurrencyID;
        private string strCurrencyDesc;
        private int intCreditTermsID;
        private string strCreditTermsDesc;
        private int intSettlementDays;
        private double dblSettlementDisc;
        /// <summary>
        /// WIP discount ID and amount are separate fields, and only the ID is exposed through
        /// WIPDiscID in this file.
        /// </summary>
        private int intWIPDiscID;
        private double dblWIPDisc;
        /// <summary>
        /// The group fees limit sits apart from the client-level fees and WIP figures declared
        /// below, as does dblGroupWIPLimit.
        /// </summary>
        private double dblGroupFeesLimit;
    
        /// <summary>
        /// Thirteen statement message strings, one unnumbered and 1 to 12. Their "" initialisers
        /// mean they are never null on a new instance, unlike most other strings, which stay null
        /// until InitDatabaseFields runs.
        /// </summary>
        private string strStatementMessage = "";
        private string strStatementMessage1 = "";
        private string strStatementMessage2 = "";
        private string strStatementMessage3 = "";
        private string strStatementMessage4 = "";
        private string strStatementMessage5 = "";
        private string strStatementMessage6 = "";
        private string strStatementMessage7 = "";
        private string strStatementMessage8 = "";
        private string strStatementMessage9 = "";
        private string strStatementMessage10 = "";
        private string strStatementMessage11 = "";
        private string strStatementMessage12 = "";
    
        /// <summary>
        /// Fees and WIP each have a limit, a budget with its date, a provision with its date, a
        /// balance and a last-year figure. All are doubles reset to 0, and their dates are reset to
        /// dtNull.
        /// </summary>
        private double dblFeesLimit;
        private double dblFeesBudget;
        private DateTime dtFeesBudgetDt;
        private double dblFeesProv;
        private DateTime dtFeesProvDt;
        private double dblFeesBal;
        private double dblFeesLastYear;
        private double dblGroupWIPLimit;
        private double dblWIPLimit;
        private double dblWIPBudget;
        private DateTime dtWIPBudgetDt;
        private double dblWIPProv;
        private DateTime dtWIPProvDt;
        private double dblWIPBal;
        private double dblWIPLastYear;
        /// <summary>
        /// Staff assignment pairs: office, partner, department, manager and lead staff, each an ID
        /// with a description or name.
        /// </summary>
        private int intOfficeID;
        private string strOfficeDesc;
        private int intPartnerID;
        private string strPartnerName;
        private int intDeptID;
        private string strDeptDesc;
        private int intManagerID;
        private string strManagerName;
        private int intLeadStaffID;
        private string strLeadStaffName;
        /// <summary>
        /// Services used and categories are kept as a raw string plus a description string. This
        /// file does not parse or validate either.
        /// </summary>
        private string strServicesUsed;
        private string strServicesUsedDesc;
        /// <summary>
        /// The status block is a status ID, its description, a reason, who set it (ID and name) and
        /// when (dtDateSet).
        /// </summary>
        private int intStatusID;
        private string strClientStatusDesc;
        private string strReason;
        private int intSetByID;
        private string strSetByName;
        private DateTime dtDateSet;
        private string strPassword;
        /// <summary>
        /// These flag-like strings accept any text through their properties, and no fixed value set
        /// is enforced in this file.
        /// </summary>
        private string strSendMail;
        private string strSynciPhone;
        private int intMaritalStatusID;
        private string strMaritalStatusDesc;
        private DateTime dtDateOfBirth;
        private DateTime dtSpouseDateOfBirth;
        private string strSpouseName;
        private string strPassportNumber;
        private string strChargeInterest;
        private string strCategories;
        private string strCategoriesDesc;
        /// <summary>
        /// The user and the created and changed timestamps are blanked by InitDatabaseFields.
        /// Nothing in this file fills them automatically, so the caller must set them.
        /// </summary>
        private int intUserID;
        private DateTime dtCreatedOn;
        private DateTime dtLastChangedOn;
        /// <summary>
        /// The error message text starts as "" and InitDatabaseFields clears it again, so an
        /// earlier error does not carry over into a reused instance.
        /// </summary>
        private string strErrMsg = "";
        /// <summary>
        /// The cost centre fields are the first ones InitDatabaseFields blanks.
        /// </summary>
        private int intCostCentreID;
        private string strCostCentreCode;
        private string strCostCentreName;
    
        // mandatory options
        private string strParentMandatory;
        /// <summary>
        /// The mandatory flags are strings, not bools. Until InitMandatoryVariables runs they are
        /// null, and afterwards each holds "No". This first group covers the reference, billing,
        /// fee, WIP and staff settings.
        /// </summary>
        private string strCampaignMandatory;
        private string strClientSourceMandatory;
        private string strRefByMandatory;
        private string strOrgPartnerMandatory;
        private string strTakeOnDateMandatory;
        private string strBusinessTypeMandatory;
        private string strNominalMandatory;
        private string strVATMandatory;
        private string strCurrencyMandatory;
        private string strCreditTermsMandatory;
        private string strSettlementDaysMandatory;
        private string strSettlementDiscMandatory;
        private string strWIPDiscMandatory;
        private string strFeesLimitMandatory;
        private string strFeesBudgetMandatory;
        private string strFeesBudgetDtMandatory;
        private string strFeesProvMandatory;
        private string strFeesProvDtMandatory;
        private string strGroupWIPLimitMandatory;
        private string strWIPLimitMandatory;
        private string strWIPBudgetMandatory;
        private string strWIPBudgetDtMandatory;
        private string strWIPProvMandatory;
        private string strWIPProvDtMandatory;
        private string strOfficeMandatory;
        private string strPartnerMandatory;
        private string strDeptMandatory;
        private string strManagerMandatory;
        private string strLeadStaffMandatory;
    
        private string strAddr11Mandatory;
        private string strAddr12Mandatory;
        private string strAddr13Mandatory;
        private string strAddr14Mandatory;
        private string strCity1Mandatory;
        private string strCounty1Mandatory;
        private string strCountry1Mandatory;
        private string strPostCode1Mandatory;
        private string strAddr21Mandatory;
        private string strAddr22Mandatory;
        private string strAddr23Mandatory;
        private string strAddr24Mandatory;
        private string strCity2Mandatory;
        private string strCounty2Mandatory;
        private string strCountry2Mandatory;
        private string strPostCode2Mandatory;
        private string strAddr31Mandatory;
        private string strAddr32Mandatory;
        private string strAddr33Mandatory;
        private string strAddr34Mandatory;
        private string strCity3Mandatory;
        private string strCounty3Mandatory;
        private string strCountry3Mandatory;
        private string strPostCode3Mandatory;
        private string strAddr41Mandatory;
        private string strAddr42Mandatory;
        private string strAddr43Mandatory;
        private string strAddr44Mandatory;
        private string strCity4Mandatory;
        private string strCounty4Mandatory;
        private string strCountry4Mandatory;
        private string strPostCode4Mandatory;
        private string strAddr51Mandatory;
        private string strAddr52Mandatory;
        private string strAddr53Mandatory;
        private string strAddr54Mandatory;
        private string strCity5Mandatory;
        private string strCounty5Mandatory;
        private string strCountry5Mandatory;
        private string strPostCode5Mandatory;
        private string strAddr61Mandatory;
        private string strAddr62Mandatory;
        private string strAddr63Mandatory;
        private string strAddr64Mandatory;
        private string strCity6Mandatory;
        private string strCounty6Mandatory;
        private string strCountry6Mandatory;
        private string strPostCode6Mandatory;
        /// <summary>
        /// Contact channels have one flag per kind, not one per numbered field, so
        /// strPhoneMandatory covers both strPhone1 and strPhone2 by name.
        /// </summary>
        private string strPhoneMandatory;
        private string strMobileMandatory;
        private string strFaxMandatory;
        private string strEmailMandatory;
        private string strWebMandatory;
        private string strYearEndMandatory;
        private string strAnnualReturnMandatory;
        /// <summary>
        /// The client contact position flag and intClientContactPositionID are both reset by
        /// InitMandatoryVariables, not by InitDatabaseFields.
        /// </summary>
        private string strClientContactPositionMandatory;

        private int intClientContactPositionID;
        /// <summary>
        /// The custom reference strings start as "" and are cleared again by InitDatabaseFields, so
        /// they are never null.
        /// </summary>
        private string ref1 = "";
        private string ref2 = "";
        private string ref3 = "";

        /// <summary>
        /// Neither reset method assigns this field, so it is null on a new instance and otherwise
        /// keeps whatever value it was last given.
        /// </summary>
        private string strTempTableWorkFlowStatus;
        /// <summary>
        /// InitDatabaseFields blanks this last, to 0.
        /// </summary>
        private int intDeadLineCountryID;
  
        /// <summary>
        /// Assigns a type-specific blank to each data field: 0 to int and double fields, "" to
        /// strings and dtNull to dates. The assignments are independent, so their order does not
        /// matter and calling the method twice gives the same result. It leaves intID, the database
        /// handles, the mandatory flags, intClientContactPositionID and strTempTableWorkFlowStatus
        /// unchanged.
        /// </summary>
        public void InitDatabaseFields()
        {
            // There is one blank value per type, so changing one of these locals, for example
            // dtZero, changes the reset value of every field of that type at once. Because
            // DateTime is a value type, dtZero is a copy of dtNull.
            int intZero = 0;
            DateTime dtZero = dtNull;
            string strZero = "";
            // Double and double are the same type, so this local serves every double field.
            Double dblZero = 0;

            intCostCentreID = intZero;
            strCostCentreCode = strZero;
            strCostCentreName = strZero;

            intRefID = intZero;    
            strCode  = strZero;
            intNameID = intZero;
            strName = strZero;
            intEntityTypeID = intZero;
            strEntityTypeDesc = strZero;
            strClientType = strZero;
            strPersonalName = strZero;
            intTitleID = intZero;
            strTitle = strZero;
            strFirstName = strZero;
            strMiddleName = strZero;
            strLastName = strZero;
            intSuffixID = intZero;
            strSuffix = strZero;
            strGender = strZero;
            strFormalSalutation = strZero;
            strInformalSalutation = strZero;
            strFileAs = strZero;
            strOtherRef = strZero;
            intParentID = intZero;
            strParentDesc = strZero;
            // Address IDs go to 0, and the address strings below are reset separately. Resetting
            // an ID does not blank its block's text by any link between them, only because both
            // are listed here.
            intAddrID1 = intZero;
            intAddrID2 = intZero;
            intAddrID3 = intZero;
            intAddrID4 = intZero;
            intAddrID5 = intZero;
            intAddrID6 = intZero;
        
            // All 48 address strings become "", not null, so string operations on them after a
            // reset will not hit a null reference.
            strAddr11 = strZero;
            strAddr12 = strZero;
            strAddr13 = strZero;
            strAddr14 = strZero;
            strCity1 = strZero;
            strCounty1 = strZero;
            strPostCode1 = strZero;
            strCountry1 = strZero;
        
            strAddr21 = strZero;
            strAddr22 = strZero;
            strAddr23 = strZero;
            strAddr24 = strZero;
            strCity2 = strZero;
            strCounty2 = strZero;
            strPostCode2 = strZero;
            strCountry2 = strZero;
        
            strAddr31 = strZero;
            strAddr32 = strZero;
            strAddr33 = strZero;
            strAddr34 = strZero;
            strCity3 = strZero;
            strCounty3 = strZero;
            strPostCode3 = strZero;
            strCountry3 = strZero;
        
            strAddr41 = strZero;
            strAddr42 = strZero;
            strAddr43 = strZero;
            strAddr44 = strZero;
            strCity4 = strZero;
            strCounty4 = strZero;
            strPostCode4 = strZero;
            strCountry4 = strZero;
        
            strAddr51 = strZero;
            strAddr52 = strZero;
            strAddr53 = strZero;
            strAddr54 = strZero;
            strCity5 = strZero;
            strCounty5 = strZero;
            strPostCode5 = strZero;
            strCountry5 = strZero;
        
            strAddr61 = strZero;
            strAddr62 = strZero;
            strAddr63 = strZero;
            strAddr64 = strZero;
            strCity6 = strZero;
            strCounty6 = strZero;
            strPostCode6 = strZero;
            strCountry6 = strZero;
        
            strPhone1 = strZero;
            strPhone2 = strZero;
            strMobile1 = strZero;
            strMobile2 = strZero;
            strFax = strZero;
            strSkypeID = strZero;
            strEmail1 = strZero;
            strEmail2 = strZero;
            strWeb = strZero;
            strOther1 = strZero;
            strOther2 = strZero;
        
            // Both contacts are blanked in full: IDs, name IDs and address IDs to 0, and display
            // names and positions to "".
            intContact1ID = intZero;
            strContact1 = strZero;
            intContact1AddrID = intZero;
            intContact1NameID = intZero;
            intContact2NameID = intZero;
            strPosition1 = strZero;
            intContact2ID = intZero;
            strContact2 = strZero;
            intContact2AddrID = intZero;
            strPosition2 = strZero;
        
            intCampaignID = intZero;
            strCampaignName = strZero;
            intClientSourceID = intZero;
            strClientSourceDesc = strZero;
            intRefByID = intZero;
            strRefByDesc = strZero;
            intOrgPartnerID = intZero;
            strOrgPartnerName = strZero;
            // Every date is reset to dtZero, which equals dtNull. A TakeOnDate of 1775-01-01
            // therefore means this field was blanked.
            dtTakeOnDate = dtZero;
            intBusinessTypeID = intZero;
            strBusinessTypeDesc = strZero;
            // The year end and AR date each reset both stores, the DateTime to dtNull and the
            // string to "", so after this they agree as blank.
            dtYearEnd = dtZero;
            strYearEnd = strZero;
            dtARDate = dtZero;
            strARDate = strZero;
            dtIncorporationDate = dtZero;
            dtTradingStartDate = dtZero;
            intNominalID = intZero;
            strNominalCode = strZero;
            intVATID = intZero;
            strVATCode = strZero;
            strVATNumber = strZero;
            dblVATRate = dblZero;
            intCurrencyID = intZero;
            strCurrencyDesc = strZero;
            intCreditTermsID = intZero;
            strCreditTermsDesc = strZero;
            intSettlementDays = intZero;
            dblSettlementDisc = dblZero;
            intWIPDiscID = intZero;
            dblWIPDisc = dblZero;
            dblGroupFeesLimit = dblZero;

            dblFeesLimit = dblZero;
            // The statement messages are cleared even though they are declared as "". This matters
            // when an instance is reused, because earlier messages would otherwise remain.
            strStatementMessage = strZero;
            strStatementMessage1 = strZero;
            strStatementMessage2 = strZero;
            strStatementMessage3 = strZero;
            strStatementMessage4 = strZero;
            strStatementMessage5 = strZero;
            strStatementMessage6 = strZero;
            strStatementMessage7 = strZero;
            strStatementMessage8 = strZero;
            strStatementMessage9 = strZero;
            strStatementMessage10 = strZero;
            strStatementMessage11 = strZero;
            strStatementMessage12 = strZero;
            dblFeesBudget = dblZero;
            dtFeesBudgetDt = dtZero;
            dblFeesProv = dblZero;
            dtFeesProvDt = dtZero;
            dblFeesBal = dblZero;
            dblFeesLastYear = dblZero;
            dblGroupWIPLimit = dblZero;
            dblWIPLimit = dblZero;
            dblWIPBudget = dblZero;
            dtWIPBudgetDt = dtZero;
            dblWIPProv = dblZero;
            dtWIPProvDt= dtZero;
            dblWIPBal = dblZero;
            dblWIPLastYear = dblZero;
            intOfficeID = intZero;
            strOfficeDesc = strZero;
            intPartnerID = intZero;
            strPartnerName = strZero;
            intDeptID = intZero;
            strDeptDesc = strZero;
            intManagerID = intZero;
            strManagerName = strZero;
            intLeadStaffID = intZero;
            strLeadStaffName = strZero;
            strServicesUsed = strZero;
            strServicesUsedDesc = strZero;
            intStatusID = intZero;
            strClientStatusDesc = strZero;
            strReason = strZero;
            intSetByID = intZero;
            strSetByName = strZero;
            dtDateSet = dtZero;
            strPassword = strZero;
            strSendMail = strZero;
            strSynciPhone = strZero;
            intMaritalStatusID = intZero;
            strMaritalStatusDesc = strZero;
            dtDateOfBirth = dtZero;
            dtSpouseDateOfBirth = dtZero;
            strSpouseName = strZero;
            strPassportNumber = strZero;
            strChargeInterest = strZero;
            strCategories = strZero;
            strCategoriesDesc = strZero;
            intUserID = intZero;
            dtCreatedOn = dtZero;
            dtLastChangedOn = dtZero;
            // Clearing the error text here ties it to the data. A fresh load after a reset starts
            // with no error message.
            strErrMsg = strZero;

            // custom field variables
            ref1  = "";
            // The ref fields use the literal "" rather than strZero, which has the same effect.
            ref2  = "";
            ref3  = "";

            // The deadline country ID is the last field reset.
            intDeadLineCountryID = intZero;
        }

        /// <summary>
        /// Sets every mandatory flag to "No" and zeroes intClientContactPositionID. It touches no
        /// data field, so it can run before or after InitDatabaseFields. Until it runs, every flag
        /// is null, so code comparing a flag with "No" or "Yes" sees neither value.
        /// </summary>
        public void InitMandatoryVariables()
        {
            // Each flag gets the exact text "No". Any comparison made with these flags must use
            // the same spelling and case.
            strParentMandatory = "No";
            strCampaignMandatory = "No";
            strClientSourceMandatory = "No";
            strRefByMandatory = "No";
            strOrgPartnerMandatory = "No";
            strTakeOnDateMandatory = "No";
            strBusinessTypeMandatory = "No";
            strNominalMandatory = "No";
            strVATMandatory = "No";
            strCurrencyMandatory = "No";
            strCreditTermsMandatory = "No";
            strSettlementDaysMandatory = "No";
            strSettlementDiscMandatory = "No";
            strWIPDiscMandatory = "No";
            strFeesLimitMandatory = "No";
            strFeesBudgetMandatory = "No";
            strFeesBudgetDtMandatory = "No";
            strFeesProvMandatory = "No";
            strFeesProvDtMandatory = "No";
            strGroupWIPLimitMandatory = "No";
            strWIPLimitMandatory = "No";
            strWIPBudgetMandatory = "No";
            strWIPBudgetDtMandatory = "No";
            strWIPProvMandatory = "No";
            strWIPProvDtMandatory = "No";
            strOfficeMandatory = "No";
            strPartnerMandatory = "No";
            strDeptMandatory = "No";
            strManagerMandatory = "No";
            strLeadStaffMandatory = "No";

            // The address flags are reset block by block, in the same order as their declarations.
            strAddr11Mandatory = "No";
            strAddr12Mandatory = "No";
            strAddr13Mandatory = "No";
            strAddr14Mandatory = "No";
            strCity1Mandatory = "No";
            strCounty1Mandatory = "No";
            strCountry1Mandatory = "No";
            strPostCode1Mandatory = "No";
            strAddr21Mandatory = "No";
            strAddr22Mandatory = "No";
            strAddr23Mandatory = "No";
            strAddr24Mandatory = "No";
            strCity2Mandatory = "No";
            strCounty2Mandatory = "No";
            strCountry2Mandatory = "No";
            strPostCode2Mandatory = "No";
            strAddr31Mandatory = "No";
            strAddr32Mandatory = "No";
            strAddr33Mandatory = "No";
            strAddr34Mandatory = "No";
            strCity3Mandatory = "No";
            strCounty3Mandatory = "No";
            strCountry3Mandatory = "No";
            strPostCode3Mandatory = "No";
            strAddr41Mandatory = "No";
            strAddr42Mandatory = "No";
            strAddr43Mandatory = "No";
            strAddr44Mandatory = "No";
            strCity4Mandatory = "No";
            strCounty4Mandatory = "No";
            strCountry4Mandatory = "No";
            strPostCode4Mandatory = "No";
            strAddr51Mandatory = "No";
            strAddr52Mandatory = "No";
            strAddr53Mandatory = "No";
            strAddr54Mandatory = "No";
            strCity5Mandatory = "No";
            strCounty5Mandatory = "No";
            strCountry5Mandatory = "No";
            strPostCode5Mandatory = "No";
            strAddr61Mandatory = "No";
            strAddr62Mandatory = "No";
            strAddr63Mandatory = "No";
            strAddr64Mandatory = "No";
            strCity6Mandatory = "No";
            strCounty6Mandatory = "No";
            strCountry6Mandatory = "No";
            strPostCode6Mandatory = "No";
            // The channel, year end, annual return and contact position flags finish the list.
            // Every flag declared above is assigned somewhere in this method.
            strPhoneMandatory = "No";
            strMobileMandatory = "No";
            strFaxMandatory = "No";
            strEmailMandatory = "No";
            strWebMandatory = "No";
            strYearEndMandatory = "No";
            strAnnualReturnMandatory = "No";
            strClientContactPositionMandatory = "No";

            // The contact position ID is reset here, with its flag, rather than in
            // InitDatabaseFields.
            intClientContactPositionID = 0;
        }

        /// <summary>
        /// Passes intID through unchanged. This is the only member in this file that writes intID,
        /// which is why the ID survives InitDatabaseFields.
        /// </summary>
        public int ID
        {
            get {return intID;}
            set {intID = value;}
        }

        /// <summary>
        /// A plain pass-through with no checks, so 0, negative numbers and duplicates are all
        /// stored as given.
        /// </summary>
        public int RefID
        {
            get {return intRefID;}
            set {intRefID = value;}
        }

        /// <summary>
        /// Stores any string, including null, and returns it unchanged. Uniqueness or format of the
        /// code is not checked here.
        /// </summary>
        public string Code
        {
            get{return strCode;}
            set{strCode = value;}
        }

        public int NameID
        {
            get{return intNameID;}
            set{intNameID = value;}
        }

        public string Name
        {
            get{return strName;}
            set{strName = value;}
        }
    
        /// <summary>
        /// EntityTypeID and EntityTypeDesc are independent properties. Changing one does not update
        /// the other.
        /// </summary>
        public int EntityTypeID
        {
            get {return intEntityTypeID;}
            set {intEntityTypeID = value;}
        }

        public string EntityTypeDesc
        {
            get{return strEntityTypeDesc;}
            set{strEntityTypeDesc = value;}
        }
    
        public string ClientType
        {
            get{return strClientType;}
            set{strClientType = value;}
        }
    
        /// <summary>
        /// The personal name is stored on its own and is not built from the title, first, middle,
        /// last and suffix fields, so it can disagree with them.
        /// </summary>
        public string PersonalName
        {
            get{return strPersonalName;}
            set{strPersonalName = value;}
        }
    
        /// <summary>
        /// TitleID and Title are stored separately, and the same holds for SuffixID and Suffix.
        /// Setting an ID does not look up or change its text.
        /// </summary>
        public int TitleID
        {
            get {return intTitleID;}
            set {intTitleID = value;}
        }

        public string Title
        {
            get{return strTitle;}
            set{strTitle = value;}
        }
    
        public string FirstName
        {
            get{return strFirstName;}
            set{strFirstName = value;}
        }
    
        public string MiddleName
        {
            get{return strMiddleName;}
            set{strMiddleName = value;}
        }
    
        public string LastName
        {
            get{return strLastName;}
            set{strLastName = value;}
        }
    
        public int SuffixID
        {
            get {return intSuffixID;}
            set {intSuffixID = value;}
        }

        public string Suffix
        {
            get{return strSuffix;}
            set{strSuffix = value;}
        }
    
        public string Gender
        {
            get{return strGender;}
            set{strGender = value;}
        }
    
        /// <summary>
        /// Both salutations are stored text. Neither is derived from the name fields.
        /// </summary>
        public string FormalSalutation
        {
            get{return strFormalSalutation;}
            set{strFormalSalutation = value;}
        }
    
        public string InformalSalutation
        {
            get{return strInformalSalutation;}
            set{strInformalSalutation = value;}
        }
    
        /// <summary>
        /// FileAs is stored as given, not computed from the name parts.
        /// </summary>
        public string FileAs
        {
            get{return strFileAs;}
            set{strFileAs = value;}
        }
    
        /// <summary>
        /// This property exposes only the parent ID. The parent description is held in
        /// strParentDesc and reset alongside it.
        /// </summary>
        public int ParentID
        {
            get {return intParentID;}
            set {intParentID = value;}
        }
    
        public string OtherRef
        {
            get{return strOtherRef;}
            set{strOtherRef = value;}
        }
    
        /// <summary>
        /// AddrIDn pairs with address block n by its digit. Setting an address ID does not load or
        /// clear the address strings for that block.
        /// </summary>
        public int AddrID1
        {
            get {return intAddrID1;}
            set {intAddrID1 = value;}
        }
        public int AddrID2
        {
            get {return intAddrID2;}
            set {intAddrID2 = value;}
        }
        public int AddrID3
        {
            get {return intAddrID3;}
            set {intAddrID3 = value;}
        }
        public int AddrID4
        {
            get {return intAddrID4;}
            set {intAddrID4 = value;}
        }
        public int AddrID5
        {
            get {return intAddrID5;}
            set {intAddrID5 = value;}
        }
        public int AddrID6
        {
            get {return intAddrID6;}
            set {intAddrID6 = value;}
        }

        /// <summary>
        /// Contact1ID, Contact1NameID and Contact1AddrID are three separate stored IDs, and setting
        /// one does not alter the others.
        /// </summary>
        public int Contact1ID
        {
            get {return intContact1ID;}
            set {intContact1ID = value;}
        }
    
        public string Contact1
        {
            get{return strContact1;}
            set{strContact1 = value;}
        }

        /// <summary>
        /// Contact1NameID and Contact2NameID are declared next to each other, and each simply
        /// passes its field through.
        /// </summary>
        public int Contact1NameID
        {
            get {return intContact1NameID;}
            set {intContact1NameID = value;}
        }

        public int Contact2NameID
        {
            get {return intContact2NameID;}
            set {intContact2NameID = value;}
        }

        public int Contact1AddrID
        {
            get {return intContact1AddrID;}
            set {intContact1AddrID = value;}
        }
    
        public string Position1
        {
            get{return strPosition1;}
            set{strPosition1 = value;}
        }
    
        public int Contact2ID 
        {
            get {return intContact2ID;}
            set {intContact2ID = value;}
        }
    
        public string Contact2
        {
            get{return strContact2;}
            set{strContact2 = value;}
        }

        public int Contact2AddrID
        {
            get {return intContact2AddrID;}
            set {intContact2AddrID = value;}
        }
     
        public string Position2
        {
            get{return strPosition2;}
            set{strPosition2 = value;}
        }
    
        /// <summary>
        /// Only the campaign ID is exposed here. Its name, strCampaignName, is reset together with
        /// it.
        /// </summary>
        public int CampaignID 
        {
            get {return intCampaignID;}
            set {intCampaignID = value;}
        }

        public int RefByID
        {
            get {return intRefByID;}
            set {intRefByID = value;}
        }
    
        public int ClientSourceID 
        {
            get {return intClientSourceID;}
            set {intClientSourceID = value;}
        }
    
        /// <summary>
        /// OrgPartnerID and OrgPartnerName are independent, so setting the ID leaves the name as it
        /// was.
        /// </summary>
        public int OrgPartnerID
        {
            get {return intOrgPartnerID;}
            set {intOrgPartnerID = value;}
        }

        public string OrgPartnerName
        {
            get{return strOrgPartnerName;}
            set{strOrgPartnerName = value;}
        }
    
        /// <summary>
        /// A reset TakeOnDate reads back as dtNull (1775-01-01), while a never-reset instance
        /// returns DateTime.MinValue.
        /// </summary>
        public DateTime TakeOnDate
        {
            get {return dtTakeOnDate;}
            set {dtTakeOnDate = value;}
        }
    
        public int BusinessTypeID
        {
            get {return intBusinessTypeID;}
            set {intBusinessTypeID = value;}
        }
    
        /// <summary>
        /// Returns only the DateTime store. The string form is read through YearEndDayMonth, and
        /// the two are not kept in step.
        /// </summary>
        public DateTime YearEnd
        {
            get {return dtYearEnd;}
            set {dtYearEnd = value;}
        }
    
        public DateTime ARDate
        {
            get {return dtARDate;}
            set {dtARDate = value;}
        }
    
        public DateTime IncorporationDate
        {
            get {return dtIncorporationDate;}
            set {dtIncorporationDate = value;}
        }
    
        public DateTime TradingStartDate
        {
            get {return dtTradingStartDate;}
            set {dtTradingStartDate = value;}
        }

        /// <summary>
        /// Backs strYearEnd, not dtYearEnd. It holds whatever text is assigned, and no format is
        /// checked.
        /// </summary>
        public string YearEndDayMonth
        {
            get{return strYearEnd;}
            set{strYearEnd = value;}
        }

        /// <summary>
        /// Backs strARDate, which is separate from the DateTime returned by ARDate.
        /// </summary>
        public string ARDateDayMonth
        {
            get{return strARDate;}
            set{strARDate = value;}
        }

        public int NominalID
        {
            get {return intNominalID;}
            set {intNominalID = value;}
        }
    
        public int VATID
        {
            get {return intVATID;}
            set {intVATID = value;}
        }
    
        public string VATCode
        {
            get{return strVATCode;}
            set{strVATCode = value;}
        }
    
        /// <summary>
        /// Returns dblVATRate unchanged. Together with VATID, VATCode and VATNumber, it is a set of
        /// stored values that are not linked to one another here.
        /// </summary>
        public double VATRate
        {
            get{return dblVATRate;}
            set{dblVATRate = value;}
        }
    
        public string VATNumber
        {
            get{return strVATNumber;}
            set{strVATNumber = value;}
        }
    
        public int CurrencyID
        {
            get {return intCurrencyID;}
            set {intCurrencyID = value;}
        }

        public int CreditTermsID
        {
            get {return intCreditTermsID;}
            set {intCreditTermsID = value;}
        }

        /// <summary>
        /// An int count with no lower bound check, so a negative value is kept as assigned.
        /// </summary>
        public int SettlementDays
        {
            get {return intSettlementDays;}
            set {intSettlementDays = value;}
        }

        /// <summary>
        /// Stored as a double with no range check, and reset to 0.
        /// </summary>
        public double SettlementDisc
        {
            get{return dblSettlementDisc;}
            set{dblSettlementDisc = value;}
        }
 
        public int WIPDiscID
        {
            get {return intWIPDiscID;}
            set {intWIPDiscID = value;}
        }

        /// <summary>
        /// Group fees limit and FeesLimit are separate values. Nothing here compares or constrains
        /// one against the other.
        /// </summary>
        public double GroupFeesLimit
        {
            get{return dblGroupFeesLimit;}
            set{dblGroupFeesLimit = value;}
        }
    
        public double FeesLimit
        {
            get{return dblFeesLimit;}
            set{dblFeesLimit = value;}
        }
    
        /// <summary>
        /// The unnumbered statement message is a separate field from StatementMessage1 to
        /// StatementMessage12.
        /// </summary>
        public string StatementMessage
        {
            get{return strStatementMessage;}
            set{strStatementMessage = value;}
        }
        
        /// <summary>
        /// The numbered messages each wrap their own field. Their values are "" on a new instance,
        /// so they are never null unless null is assigned.
        /// </summary>
        public string StatementMessage1
        {
            get{return strStatementMessage1;}
            set{strStatementMessage1 = value;}
        }

        public string StatementMessage2
        {
            get{return strStatementMessage2;}
            set{strStatementMessage2 = value;}
        }

        public string StatementMessage3
        {
            get{return strStatementMessage3;}
            set{strStatementMessage3 = value;}
        }

        public string StatementMessage4
        {
            get{return strStatementMessage4;}
            set{strStatementMessage4 = value;}
        }

        public string StatementMessage5
        {
            get{return strStatementMessage5;}
            set{strStatementMessage5 = value;}
        }

        public string StatementMessage6
        {
            get{return strStatementMessage6;}
            set{strStatementMessage6 = value;}
        }

        public string StatementMessage7
        {
            get{return strStatementMessage7;}
            set{strStatementMessage7 = value;}
        }

        public string StatementMessage8
        {
            get{return strStatementMessage8;}
            set{strStatementMessage8 = value;}
        }

        public string StatementMessage9
        {
            get{return strStatementMessage9;}
            set{strStatementMessage9 = value;}
        }

        public string StatementMessage10
        {
            get{return strStatementMessage10;}
            set{strStatementMessage10 = value;}
        }

        public string StatementMessage11
        {
            get{return strStatementMessage11;}
            set{strStatementMessage11 = value;}
        }

        public string StatementMessage12
        {
            get{return strStatementMessage12;}
            set{strStatementMessage12 = value;}
        }

        /// <summary>
        /// The budget amount and its date (FeesBudgetDt) are set independently, so a budget can
        /// carry a blank dtNull date.
        /// </summary>
        public double FeesBudget
        {
            get{return dblFeesBudget;}
            set{dblFeesBudget = value;}
        }
    
        public DateTime FeesBudgetDt
        {
            get {return dtFeesBudgetDt;}
            set {dtFeesBudgetDt = value;}
        }
    
        public double FeesProv
        {
            get{return dblFeesProv;}
            set{dblFeesProv = value;}
        }
    
        public DateTime FeesProvDt
        {
            get {return dtFeesProvDt;}
            set {dtFeesProvDt = value;}
        }
    
        /// <summary>
        /// Backs dblFeesBal. The balance is stored as given, not computed from budget, provision or
        /// last year.
        /// </summary>
        public double FeesBalance
        {
            get{return dblFeesBal;}
            set{dblFeesBal = value;}
        }
    
        public double FeesLastYear
        {
            get{return dblFeesLastYear;}
            set{dblFeesLastYear = value;}
        }
    
        /// <summary>
        /// The group WIP limit and the client WIP limit are independent values, both reset to 0.
        /// </summary>
        public double GroupWIPLimit
        {
            get{return dblGroupWIPLimit;}
            set{dblGroupWIPLimit = value;}
        }
    
        public double WIPLimit
        {
            get{return dblWIPLimit;}
            set{dblWIPLimit = value;}
        }
    
        public double WIPBudget
        {
            get{return dblWIPBudget;}
            set{dblWIPBudget = value;}
        }
    
        public DateTime WIPBudgetDt
        {
            get {return dtWIPBudgetDt;}
            set {dtWIPBudgetDt = value;}
        }
    
        public double WIPProv
        {
            get{return dblWIPProv;}
            set{dblWIPProv = value;}
        }
    
        public DateTime WIPProvDt
        {
            get {return dtWIPProvDt;}
            set {dtWIPProvDt = value;}
        }
    
        /// <summary>
        /// Backs dblWIPBal. Like FeesBalance, it is a stored figure with no calculation behind it.
        /// </summary>
        public double WIPBalance
        {
            get{return dblWIPBal;}
            set{dblWIPBal = value;}
        }
    
        public double WIPLastYear
        {
            get{return dblWIPLastYear;}
            set{dblWIPLastYear = value;}
        }
    
        /// <summary>
        /// Each staff ID property, such as office, partner, department, manager and lead staff, has
        /// a matching name or description property that must be set separately.
        /// </summary>
        public int OfficeID
        {
            get {return intOfficeID;}
            set {intOfficeID = value;}
        }

        public string OfficeDesc
        {
            get{return strOfficeDesc;}
            set{strOfficeDesc = value;}
        }
    
        public int PartnerID
        {
            get {return intPartnerID;}
            set {intPartnerID = value;}
        }

        public string PartnerName
        {
            get{return strPartnerName;}
            set{strPartnerName = value;}
        }
    
        public int DeptID
        {
            get {return intDeptID;}
            set {intDeptID = value;}
        }
    
        public string DeptDesc
        {
            get{return strDeptDesc;}
            set{strDeptDesc = value;}
        }
    
        public int ManagerID
        {
            get {return intManagerID;}
            set {intManagerID = value;}
        }

        public string ManagerName
        {
            get{return strManagerName;}
            set{strManagerName = value;}
        }
    
        public int LeadStaffID
        {
            get {return intLeadStaffID;}
            set {intLeadStaffID = value;}
        }

        public string LeadStaffName
        {
            get{return strLeadStaffName;}
            set{strLeadStaffName = value;}
        }
    
        /// <summary>
        /// ServicesUsed and ServicesUsedDesc are two stored strings. The description is not derived
        /// from the raw value.
        /// </summary>
        public string ServicesUsed
        {
            get{return strServicesUsed;}
            set{strServicesUsed = value;}
        }

        public string ServicesUsedDesc
        {
            get{return strServicesUsedDesc;}
            set{strServicesUsedDesc = value;}
        }
    
        /// <summary>
        /// The status ID is stored apart from Reason, SetByID and DateSet. Changing the status here
        /// does not update those fields.
        /// </summary>
        public int StatusID
        {
            get {return intStatusID;}
            set {intStatusID = value;}
        }

        public string Reason
        {
            get{return strReason;}
            set{strReason = value;}
        }
    
        public int SetByID
        {
            get {return intSetByID;}
            set {intSetByID = value;}
        }

        /// <summary>
        /// A reset DateSet reads as dtNull. Setting a status does not fill this in automatically.
        /// </summary>
        public DateTime DateSet
        {
            get {return dtDateSet;}
            set {dtDateSet = value;}
        }

        public string Password
        {
            get{return strPassword;}
            set{strPassword = value;}
        }
    
        /// <summary>
        /// SendMail and SynciPhone accept any string, with no check that it holds a particular flag
        /// value.
        /// </summary>
        public string SendMail
        {
            get{return strSendMail;}
            set{strSendMail = value;}
        } 

        public string SynciPhone
        {
            get{return strSynciPhone;}
            set{strSynciPhone = value;}
        }
         
        /// <summary>
        /// Only the marital status ID is exposed here. Its description is reset together with it.
        /// </summary>
        public int MaritalStatusID
        {
            get {return intMaritalStatusID;}
            set {intMaritalStatusID = value;}
        }
         
        /// <summary>
        /// A reset value is dtNull (1775-01-01), and on a never-reset instance it is
        /// DateTime.MinValue, so code checking whether a birth date is known must allow for both.
        /// </summary>
        public DateTime DateOfBirth
        {
            get {return dtDateOfBirth;}
            set {dtDateOfBirth = value;}
        }



    }
    // end of class Client
}
// end of namespace VelroZo
