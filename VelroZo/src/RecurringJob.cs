/*
 * Holds one recurring job record in private fields behind get/set properties. It moves that record
 * to and from the RecurringJob table through a SqlConnection the caller supplies. The fetch
 * methods build SELECT text, read rows with the shared reader, and either fill the properties or
 * return DataTables for grids. InsertData, UpdateData and DeleteData write inside a transaction.
 * The query and write methods close the shared connection if it is open, reopen it, and leave
 * state in the shared command, reader and SQL fields, so calls must not overlap. Defaults and
 * per-field requirement flags come from the JobMandatory table.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
    public class RecurringJob
    {
        /// <summary>
        /// Shared by every fetch and lookup method, and each one assigns a new reader here. A
        /// method that calls another, as GetPartner calls GetStaffName, has its reader replaced, so
        /// the first reader must already be closed when the second method runs.
        /// </summary>
        private SqlDataReader	   oReader;
        /// <summary>
        /// Supplied by the caller through the Connection property before any database method runs.
        /// The methods open and close it themselves but never create it, so leaving it unset makes
        /// the first database call fail.
        /// </summary>
        private SqlConnection sqlConn		      = null;
        /// <summary>
        /// SQL text that each query method builds from scratch by concatenation. After any call it
        /// holds whatever the last method built, so no method can rely on text left by another.
        /// </summary>
        private string        strSQL              = "";
        /// <summary>
        /// Shared command object. Each method creates a new command here and disposes it on its way
        /// out, and the catch blocks dispose whatever this field holds at that moment.
        /// </summary>
        private SqlCommand    objCommand;
        /// <summary>
        /// Set by InsertData, UpdateData and DeleteData when they begin a transaction. Once Commit
        /// or Rollback has run, its Connection property is null, and the catch blocks test that so
        /// a finished transaction is not rolled back a second time.
        /// </summary>
        private SqlTransaction objTransaction     = null;

        /// <summary>
        /// Marks an absent date. The constructor sets it to Convert.ToDateTime(null), which is
        /// DateTime.MinValue in year 1. AddDateParameter turns any year-1 date into a database
        /// NULL, and the fetch methods fall back to this value when a date column is empty, so an
        /// unset date round-trips through save and reload.
        /// </summary>
        DateTime dtNull;
        /// <summary>
        /// Key of the job row. InitDatabaseFields leaves it alone, so FetchData can reset every
        /// other field and still query by this key.
        /// </summary>
        private int    intID	                         =0;
        private int    intClientID                     =0;
        private int    intCategoryID                   =0;
        /// <summary>
        /// Keys of up to three Address rows linked to the job, where 0 means no address. They are
        /// written and read as plain integers, and DeleteData, which takes the keys as arguments,
        /// skips any key of 0 or less.
        /// </summary>
        private int    intAddrID1                      =0;
        private int    intAddrID2                      =0;
        private int    intAddrID3                      =0;
        private string strJobPrefix                    ="";
        private string strOtherRef                     ="";
        private string strName                         ="";
        /// <summary>
        /// First address block. FetchData copies only Addr11, City1 and County1 from the Address
        /// row joined on AddrID1. FetchJobDefaultData fills the whole block straight from
        /// JobMandatory columns.
        /// </summary>
        private string strAddr11                       ="";
        private string strAddr12                       ="";
        private string strAddr13                       ="";
        private string strAddr14                       ="";
        private string strCity1                        ="";
        private string strCounty1                      ="";
        private string strPostCode1                    ="";
        private string strCountry1                     ="";
		
        /// <summary>
        /// Only FetchJobDefaultData fills the second and third address blocks. The write methods
        /// send just the address keys AddrID1 to AddrID3, never these text fields.
        /// </summary>
        private string strAddr21                       ="";
        private string strAddr22                       ="";
        private string strAddr23                       ="";
        private string strAddr24                       ="";
        private string strCity2                        ="";
        private string strCounty2                      ="";
        private string strPostCode2                    ="";
        private string strCountry2                     ="";

        private string strAddr31                       ="";
        private string strAddr32                       ="";
        private string strAddr33                       ="";
        private string strAddr34                       ="";
        private string strCity3                        ="";
        private string strCounty3                      ="";
        private string strPostCode3                    ="";
        private string strCountry3                     ="";

        /// <summary>
        /// Contact details kept on the job row itself, not in the Address table. They are written
        /// by InsertData and UpdateData and read back by name by every fetch method.
        /// </summary>
        private string strPhone1                       ="";
        private string strPhone2                       ="";
        private string strMobile1                      ="";
        private string strMobile2                      ="";
        private string strFax                          ="";
        private string strEmail1                       ="";
        private string strEmail2                       ="";
        private string strWeb                          ="";
        private string strOther1                       ="";
        private string strOther2                       ="";
        /// <summary>
        /// Contact keys are stored next to the free-text contact name and position. FetchData only
        /// overwrites a key when its column is not NULL, so a NULL key stays 0.
        /// </summary>
        private int    intContact1ID                   =0;
        private string strContact1                     ="";
        private string strPosition1                    ="";
        private int    intContact2ID                   =0;
        private string strContact2                     ="";
        private string strPosition2                    ="";
        private int    intOrgPartnerID                 =0;
        private string strOrgPartnerName               ="";
        private int    intNominalID                    =0;
        private string strNominalCode                  ="";
        /// <summary>
        /// The VAT key, code and rate are all written onto the job row. FetchData therefore returns
        /// the rate held when the job was saved, while FetchGridData shows the code and rate joined
        /// from the VATRate table by VATID.
        /// </summary>
        private int    intVATID                        =0;
        private string strVATCode                      ="";
        private double dblVATRate                      =0.00;
        private int    intCreditTermsID                =0;
        private string strCreditTermsDesc              ="";
        private int    intSettlementDays               =0;
        private double dblSettlementDisc               =0.00;
        private int    intWIPDiscID                    =0;
        private double dblWIPDisc                      =0.00;
        private double dblFeesLimit                    =0.00;
        private double dblFeesBudget                   =0.00;
        /// <summary>
        /// Fees and WIP dates start as DateTime.MinValue. Any date still in year 1 when saved is
        /// written as NULL by AddDateParameter.
        /// </summary>
        private DateTime dtFeesBudgetDt                 ;
        private double dblFeesProv                     =0.00;
        private DateTime dtFeesProvDt                   ;
        private double dblWIPLimit                     =0.00;
        private double dblWIPBudget                    =0.00;
        private DateTime dtWIPBudgetDt                  ;
        private double dblWIPProv                      =0.00;
        private DateTime dtWIPProvDt                    ;
        private int    intCostCentreID                 =0;
        private string strCostCentreCode               ="";
        private string strCostCentreName               ="";
        private int    intOfficeID                     =0;
        private string strOfficeDesc                   ="";
        private int    intPartnerID                    =0;
        private string strPartnerName                  ="";
        private int    intDeptID                       =0;
        private string strDeptDesc                     ="";
        private int    intManagerID                    =0;
        private string strManagerName                  ="";
        private int    intLeadStaffID                  =0;
        private string strLeadStaffName                ="";
        private string strPassword                     ="";
        /// <summary>
        /// Scheduling fields. FirstJobDate and LastPostDate follow the same NULL-when-unset rule as
        /// the other dates. Frequency is free text that this class stores and returns without
        /// checking it.
        /// </summary>
        private DateTime dtFirstJobDate                 ;		
        private string strFrequency                    ="";		
        private DateTime dtLastPostDate                 ;
        /// <summary>
        /// FetchRecJobGenData and FetchPendingData compare this column with the literal 'No' in
        /// SQL. Only rows equal to 'No' under the database's comparison rules are returned there,
        /// so any other value, NULL included, leaves the job out of those lists.
        /// </summary>
        private string strPutOnHold                    ="";
        /// <summary>
        /// Passed through as text by every fetch and write method; this class gives its value no
        /// meaning of its own.
        /// </summary>
        private string strIncludeyearSequenceNo         = "";    


        /// <summary>
        /// Current user's key. InsertData writes it to both CreatedBy and LastChangedBy, UpdateData
        /// writes it to LastChangedBy, and the lock methods hand it to UserLock.
        /// </summary>
        private int    intUserID                       =0;
        /// <summary>
        /// Audit timestamps are taken from these properties exactly as the caller sets them. If
        /// left at DateTime.MinValue, they are saved as NULL.
        /// </summary>
        private DateTime dtCreatedOn                    ;
        private DateTime dtLastChangedOn                ;
        /// <summary>
        /// Receives the exception text or message when a method fails. Successful calls do not
        /// clear it; only InitDatabaseFields empties it, so a message from an earlier failure can
        /// still be present after a later success.
        /// </summary>
        private string strErrMsg                       ="";


        //JobMandatory class
        private string strJobTypeMandatory             ="";
        /// <summary>
        /// Requirement flags, one per job field, filled by FetchJobMandatoryData.
        /// InitMandatoryVariables sets each one to "No", and a non-empty column value then replaces
        /// it with the stored text.
        /// </summary>
        private string strOrgPartnerMandatory          ="";
        private string strNominalMandatory             ="";
        private string strVATMandatory                 ="";
        private string strCreditTermsMandatory         ="";
        private string strSettlementDaysMandatory      ="";
        private string strSettlementDiscMandatory      ="";
        private string strWIPDiscMandatory             ="";
        private string strFeesLimitMandatory           ="";
        private string strFeesBudgetMandatory          ="";
        private string strFeesBudgetDtMandatory        ="";
        private string strFeesProvMandatory            ="";
        private string strFeesProvDtMandatory          ="";
        private string strWIPLimitMandatory            ="";
        private string strWIPBudgetMandatory           ="";
        private string strWIPBudgetDtMandatory         ="";
        private string strWIPProvMandatory             ="";
        private string strWIPProvDtMandatory           ="";
        private string strOfficeMandatory              ="";
        private string strPartnerMandatory             ="";
        private string strDeptMandatory                ="";
        private string strManagerMandatory             ="";
        private string strLeadStaffMandatory           ="";
        private string strAddr11Mandatory              ="";
        private string strAddr12Mandatory              ="";
        private string strAddr13Mandatory              ="";
        private string strAddr14Mandatory              ="";
        private string strCity1Mandatory               ="";
        private string strCounty1Mandatory             ="";
        private string strCountry1Mandatory            ="";
        private string strPostCode1Mandatory           ="";
        private string strAddr21Mandatory              ="";
        private string strAddr22Mandatory              ="";
        private string strAddr23Mandatory              ="";
        private string strAddr24Mandatory              ="";
        private string strCity2Mandatory               ="";
        private string strCounty2Mandatory             ="";
        private string strCountry2Mandatory            ="";
        private string strPostCode2Mandatory           ="";
        private string strAddr31Mandatory              ="";
        private string strAddr32Mandatory              ="";
        private string strAddr33Mandatory              ="";
        private string strAddr34Mandatory              ="";
        private string strCity3Mandatory               ="";
        private string strCounty3Mandatory             ="";
        private string strCountry3Mandatory            ="";
        private string strPostCode3Mandatory           ="";
        private string strPhoneMandatory               ="";
        private string strMobileMandatory              ="";
        private string strFaxMandatory                 ="";
        private string strEmailMandatory               ="";
        private string strWebMandatory                 ="";

		
		/////////////////PUBLIC FUNCTIONS/////////////////////////

		public void InitDatabaseFields()
		{
            // Resets every data field to 0, an empty string or DateTime.MinValue, except intID,
            // the connection, the mandatory flags and the shared command state. FetchData and
            // FetchJobDefaultData call it first, so any column they skip or find NULL keeps these
            // reset values instead of data from a previously loaded job.
            int intiValue = 0;
            // dtNull is DateTime.MinValue once the constructor has run, and AddDateParameter later
            // writes that value as NULL.
            DateTime dtDateValue = dtNull;
            string strValue = "";
            double dblValue = 0.00;

            intClientID = intiValue;
            intCategoryID = intiValue;
            intAddrID1 = intiValue;
            intAddrID2 = intiValue;
            intAddrID3 = intiValue;
            strJobPrefix = strValue;
            strOtherRef = strValue;
            strName = strValue;
            strAddr11 = strValue;
            strAddr12 = strValue;
            strAddr13 = strValue;
            strAddr14 = strValue;
            strCity1 = strValue;
            strCounty1 = strValue;
            strPostCode1 = strValue;
            strCountry1 = strValue;
		
            strAddr21 = strValue;
            strAddr22 = strValue;
            strAddr23 = strValue;
            strAddr24 = strValue;
            strCity2 = strValue;
            strCounty2 = strValue;
            strPostCode2 = strValue;
            strCountry2 = strValue;

            strAddr31 = strValue;
            strAddr32 = strValue;
            strAddr33 = strValue;
            strAddr34 = strValue;
            strCity3 = strValue;
            strCounty3 = strValue;
            strPostCode3 = strValue;
            strCountry3 = strValue;

            strPhone1 = strValue;
            strPhone2 = strValue;
            strMobile1 = strValue;
            strMobile2 = strValue;
            strFax = strValue;
            strEmail1 = strValue;
            strEmail2 = strValue;
            strWeb = strValue;
            strOther1 = strValue;
            strOther2 = strValue;
            intContact1ID = intiValue;
            strContact1 = strValue;
            strPosition1 = strValue;
            intContact2ID = intiValue;
            strContact2 = strValue;
            strPosition2 = strValue;
            intOrgPartnerID = intiValue;
            strOrgPartnerName = strValue;
            intNominalID = intiValue;
            strNominalCode = strValue;
            intVATID = intiValue;
            strVATCode = strValue;
            dblVATRate = dblValue;
            intCreditTermsID = intiValue;
            strCreditTermsDesc = strValue;
            intSettlementDays = intiValue;
            dblSettlementDisc = dblValue;
            intWIPDiscID = intiValue;
            dblWIPDisc = dblValue;
            dblFeesLimit = dblValue;
            dblFeesBudget = dblValue;
            dtFeesBudgetDt = dtDateValue;
            dblFeesProv = dblValue;
            dtFeesProvDt = dtDateValue;
            dblWIPLimit = dblValue;
            dblWIPBudget = dblValue;
            dtWIPBudgetDt = dtDateValue;
            dblWIPProv = dblValue;
            dtWIPProvDt = dtDateValue;
            intCostCentreID = intiValue;
            strCostCentreCode = strValue;
            strCostCentreName = strValue;
            intOfficeID = intiValue;
            strOfficeDesc = strValue;
            intPartnerID = intiValue;
            strPartnerName = strValue;
            intDeptID = intiValue;
            strDeptDesc = strValue;
            intManagerID = intiValue;
            strManagerName = strValue;
            intLeadStaffID = intiValue;
            strLeadStaffName = strValue;
            strPassword = strValue;
            // Scheduling dates go back to DateTime.MinValue, so a record saved straight after this
            // reset stores NULL for them.
            dtFirstJobDate = dtDateValue;
            strFrequency = strValue;
            dtLastPostDate = dtDateValue;
            strPutOnHold = strValue;
            strIncludeyearSequenceNo = strValue;
            // UserID is reset along with the data. A caller that fetches and then saves must set
            // UserID again before InsertData, UpdateData, SetLock or ReleaseLock, or 0 is written
            // as the changing user.
            intUserID = intiValue;
            dtCreatedOn = dtDateValue;
            dtLastChangedOn = dtDateValue;
            // Clearing the error text here means a later ErrorMsg reflects only failures after
            // this reset.
            strErrMsg = strValue;
		}
		
        /// <summary>
        /// Sets every requirement flag to "No". FetchJobMandatoryData calls it first, so a missing
        /// JobMandatory row or an empty column leaves that field marked not required.
        /// </summary>
        public void InitMandatoryVariables()
		{

			strJobTypeMandatory ="No";
			strOrgPartnerMandatory ="No";
			strNominalMandatory ="No";
			strVATMandatory ="No";
			strCreditTermsMandatory ="No";
			strSettlementDaysMandatory ="No";
			strSettlementDiscMandatory ="No";
			strWIPDiscMandatory ="No";
			strFeesLimitMandatory ="No";
			strFeesBudgetMandatory ="No";
			strFeesBudgetDtMandatory ="No";
			strFeesProvMandatory ="No";
			strFeesProvDtMandatory ="No";
			strWIPLimitMandatory ="No";
			strWIPBudgetMandatory ="No";
			strWIPBudgetDtMandatory ="No";
			strWIPProvMandatory ="No";
			strWIPProvDtMandatory ="No";
			strOfficeMandatory ="No";
			strPartnerMandatory ="No";
			strDeptMandatory ="No";
			strManagerMandatory ="No";
			strLeadStaffMandatory ="No";
			strAddr11Mandatory ="No";
			strAddr12Mandatory ="No";
			strAddr13Mandatory ="No";
			strAddr14Mandatory ="No";
			strCity1Mandatory ="No";
			strCounty1Mandatory ="No";
			strCountry1Mandatory ="No";
			strPostCode1Mandatory ="No";
			strAddr21Mandatory="No";
			strAddr22Mandatory="No";
			strAddr23Mandatory="No";
			strAddr24Mandatory="No";
			strCity2Mandatory="No";
			strCounty2Mandatory="No";
			strCountry2Mandatory="No";
			strPostCode2Mandatory="No";
			strAddr31Mandatory="No";
			strAddr32Mandatory="No";
			strAddr33Mandatory="No";
			strAddr34Mandatory="No";
			strCity3Mandatory="No";
			strCounty3Mandatory="No";
			strCountry3Mandatory="No";
			strPostCode3Mandatory="No";
			strPhoneMandatory="No";
			strMobileMandatory="No";
			strFaxMandatory="No";
			strEmailMandatory="No";
			strWebMandatory="No";

		}

        /// <summary>
        /// Key of the job row. The caller sets it before FetchData, UpdateData, SetLock and
        /// ReleaseLock, and InsertData writes the new identity value back into it.
        /// </summary>
        public int ID
        {
            get{ return intID;}
            set{ intID = value;}
        }
		
        public int ClientID
        {
            get{ return intClientID;}
            set{ intClientID = value;}
        }
		
        public int CategoryID
        {
            get{ return intCategoryID;}
            set{ intCategoryID = value;}
        }

        public int AddrID1
        {
            get{ return intAddrID1;}
            set{ intAddrID1 = value;}
        }
		
        public int AddrID2
        {
            get{ return intAddrID2;}
            set{ intAddrID2 = value;}
        }
		
        public int AddrID3
        {
            get{ return intAddrID3;}
            set{ intAddrID3 = value;}
        }
		
        /// <summary>
        /// Job code. IsDuplicateJobCode compares a code against the JobPrefix column of other jobs
        /// for the same client.
        /// </summary>
        public string JobPrefix
        {
            get{ return strJobPrefix;}
            set{ strJobPrefix = value;}
        }
		
        public string OtherRef
        {
            get{ return strOtherRef;}
            set{ strOtherRef = value;}
        }
		
        /// <summary>
        /// Job name. IsDuplicateJobName checks it per client, and FetchGridData shows it in the
        /// JobDescription column.
        /// </summary>
        public string Name
        {
            get{ return strName;}
            set{ strName = value;}
        }
		
        public int Contact1ID
        {
            get{ return intContact1ID;}
            set{ intContact1ID = value;}
        }
		
        public string Contact1
        {
            get{ return strContact1;}
            set{ strContact1 = value;}
        }
		
        public string Position1
        {
            get{ return strPosition1;}
            set{ strPosition1 = value;}
        }
		
        public int Contact2ID
        {
            get{ return intContact2ID;}
            set{ intContact2ID = value;}
        }
		
        public string Contact2
        {
            get{ return strContact2;}
            set{ strContact2 = value;}
        }
		
        public string Position2
        {
            get{ return strPosition2;}
            set{ strPosition2 = value;}
        }

        public int OrgPartnerID
        {
            get{ return intOrgPartnerID;}
            set{ intOrgPartnerID = value;}
        }

        public int NominalID
        {
            get{ return intNominalID;}
            set{ intNominalID = value;}
        }
		
        public int VATID
        {
            get{ return intVATID;}
            set{ intVATID = value;}
        }
		
        public string VATCode
        {
            get{ return strVATCode;}
            set{ strVATCode = value;}
        }
		
        public double VATRate
        {
            get{ return dblVATRate;}
            set{ dblVATRate = value;}
        }

        public int CreditTermsID
        {
            get{ return intCreditTermsID;}
            set{ intCreditTermsID = value;}
        }

        public int SettlementDays
        {
            get{ return intSettlementDays;}
            set{ intSettlementDays = value;}
        }
		
        public double SettlementDisc
        {
            get{ return dblSettlementDisc;}
            set{ dblSettlementDisc = value;}
        }

        public int WIPDiscID
        {
            get{ return intWIPDiscID;}
            set{ intWIPDiscID = value;}
        }
		
        public int CostCentreID
        {
            get{ return intCostCentreID;}
            set{ intCostCentreID = value;}
        }
		
        public string CostCentreCode
        {
            get{ return strCostCentreCode;}
            set{ strCostCentreCode = value;}
        }
		
        public string CostCentreName
        {
            get{ return strCostCentreName;}
            set{ strCostCentreName = value;}
        }
		
        public double FeesLimit
        {
            get{ return dblFeesLimit;}
            set{ dblFeesLimit = value;}
        }
		
        public double FeesBudget
        {
            get{ return dblFeesBudget;}
            set{ dblFeesBudget = value;}
        }
		
        public DateTime FeesBudgetDt
        {
            get{ return dtFeesBudgetDt;}
            set{ dtFeesBudgetDt = value;}
        }
		
        public double FeesProv
        {
            get{ return dblFeesProv;}
            set{ dblFeesProv = value;}
        }
		
        public DateTime FeesProvDt
        {
            get{ return dtFeesProvDt;}
            set{ dtFeesProvDt = value;}
        }
		
        public double WIPLimit
        {
            get{ return dblWIPLimit;}
            set{ dblWIPLimit = value;}
        }
		
        public double WIPBudget
        {
            get{ return dblWIPBudget;}
            set{ dblWIPBudget = value;}
        }
		
        public DateTime WIPBudgetDt
        {
            get{ return dtWIPBudgetDt;}
            set{ dtWIPBudgetDt = value;}
        }
		
        public double WIPProv
        {
            get{ return dblWIPProv;}
            set{ dblWIPProv = value;}
        }

        public DateTime WIPProvDt
        {
            get{ return dtWIPProvDt;}
            set{ dtWIPProvDt = value;}
        }

        public int OfficeID
        {
            get{ return intOfficeID;}
            set{ intOfficeID = value;}
        }
		
        public int PartnerID
        {
            get{ return intPartnerID;}
            set{ intPartnerID = value;}
        }
		
        public int DeptID
        {
            get{ return intDeptID;}
            set{ intDeptID = value;}
        }
		
        public int ManagerID
        {
            get{ return intManagerID;}
            set{ intManagerID = value;}
        }
		
        public int LeadStaffID
        {
            get{ return intLeadStaffID;}
            set{ intLeadStaffID = value;}
        }
		
        public string Password
        {
            get{ return strPassword;}
            set{ strPassword = value;}
        }
		
        public DateTime FirstJobDate
        {
            get{ return dtFirstJobDate;}
            set{ dtFirstJobDate = value;}
        }
		
        public string Frequency
        {
            get{ return strFrequency;}
            set{ strFrequency = value;}
        }
		
        public DateTime LastPostDate
        {
            get{ return dtLastPostDate;}
            set{ dtLastPostDate = value;}
        }
		
        public string PutOnHold
        {
            get{ return strPutOnHold;}
            set{ strPutOnHold = value;}
        }
		
        public string IncludeyearSequenceNo
        {
            get{ return strIncludeyearSequenceNo;}
            set{ strIncludeyearSequenceNo = value;}
        }

        public int UserID
        {
            get{ return intUserID;}
            set{ intUserID = value;}
        }
		
        public DateTime CreatedOn
        {
            get{ return dtCreatedOn;}
            set{ dtCreatedOn = value;}
        }
		
        public DateTime LastChangedOn
        {
            get{ return dtLastChangedOn;}
            set{ dtLastChangedOn = value;}
        }

        public string OrgPartnerName
        {
            get{ return strOrgPartnerName;}
            set{ strOrgPartnerName = value;}
        }

        public string PartnerName
        {
            get{ return strPartnerName;}
            set{ strPartnerName = value;}
        }
        public string ManagerName
        {
            get{ return strManagerName;}
            set{ strManagerName = value;}
        }

        /// <summary>
        /// Address text properties are filled by the fetch methods. InsertData and UpdateData do
        /// not write them, since they store only the AddrID keys.
        /// </summary>
        public string Addr11
        {
            get{ return strAddr11;}
            set{ strAddr11 = value;}
        }
        public string Addr12
        {
            get{ return strAddr12;}
            set{ strAddr12 = value;}
        }
        public string Addr13
        {
            get{ return strAddr13;}
            set{ strAddr13 = value;}
        }
        public string Addr14
        {
            get{ return strAddr14;}
            set{ strAddr14 = value;}
        }
        public string Addr21
        {
            get{ return strAddr21;}
            set{ strAddr21 = value;}
        }
        public string Addr22
        {
            get{ return strAddr22;}
            set{ strAddr22 = value;}
        }
        public string Addr23
        {
            get{ return strAddr23;}
            set{ strAddr23 = value;}
        }
        public string Addr24
        {
            get{ return strAddr24;}
            set{ strAddr24 = value;}
        }
        public string Addr31
        {
            get{ return strAddr31;}
            set{ strAddr31 = value;}
        }
        public string Addr32
        {
            get{ return strAddr32;}
            set{ strAddr32 = value;}
        }
        public string Addr33
        {
            get{ return strAddr33;}
            set{ strAddr33 = value;}
        }
        public string Addr34
        {
            get{ return strAddr34;}
            set{ strAddr34 = value;}
        }

        public string City1
        {
            get{ return strCity1;}
            set{ strCity1 = value;}
        }

        public string County1
        {
            get{ return strCounty1;}
            set{ strCounty1 = value;}
        }

        public string PostCode1
        {
            get{ return strPostCode1;}
            set{ strPostCode1 = value;}
        }

        public string Country1
        {
            get{ return strCountry1;}
            set{ strCountry1 = value;}
        }

        public string City2
        {
            get{ return strCity2;}
            set{ strCity2 = value;}
        }

        public string County2
        {
            get{ return strCounty2;}
            set{ strCounty2 = value;}
        }

        public string PostCode2
        {
            get{ return strPostCode2;}
            set{ strPostCode2 = value;}
        }

        public string Country2
        {
            get{ return strCountry2;}
            set{ strCountry2 = value;}
        }

        public string City3
        {
            get{ return strCity3;}
            set{ strCity3 = value;}
        }

        public string County3
        {
            get{ return strCounty3;}
            set{ strCounty3 = value;}
        }

        public string PostCode3
        {
            get{ return strPostCode3;}
            set{ strPostCode3 = value;}
        }

        public string Country3
        {
            get{ return strCountry3;}
            set{ strCountry3 = value;}
        }
        public string Phone1
        {
            get{ return strPhone1;}
            set{ strPhone1 = value;}
        }
        public string Phone2
        {
            get{ return strPhone2;}
            set{ strPhone2 = value;}
        }
        public string Mobile1
        {
            get{ return strMobile1;}
            set{ strMobile1 = value;}
        }
        public string Mobile2
        {
            get{ return strMobile2;}
            set{ strMobile2 = value;}
        }
        public string Fax
        {
            get{ return strFax;}
            set{ strFax = value;}
        }
        public string Email1
        {
            get{ return strEmail1;}
            set{ strEmail1 = value;}
        }
        public string Email2
        {
            get{ return strEmail2;}
            set{ strEmail2 = value;}
        }
        public string Web
        {
            get{ return strWeb;}
            set{ strWeb = value;}
        }
        public string Other1
        {
            get{ return strOther1;}
            set{ strOther1 = value;}
        }
        public string Other2
        {
            get{ return strOther2;}
            set{ strOther2 = value;}
        }
        public string OfficeDesc
        {
            get{ return strOfficeDesc;}
            set{ strOfficeDesc = value;}
        }
        public string DeptDesc
        {
            get{ return strDeptDesc;}
            set{ strDeptDesc = value;}
        }
		
        /// <summary>
        /// Read by callers after a false return to learn why. SetLock appends its own suffix here,
        /// while DeleteData writes the backing field directly with the full exception text.
        /// </summary>
        public string ErrorMsg
        {
            get{ return strErrMsg;}
            set{ strErrMsg = value;}
        }
		
        /// <summary>
        /// Must be set before any database method. Each method closes the connection if it is open
        /// and then reopens it, so a connection shared with other objects loses any reader or
        /// transaction it was carrying.
        /// </summary>
        public SqlConnection Connection
        {
            get{ return sqlConn;}
            set{ sqlConn = value;}
        }		

        /// <summary>
        /// Filled from the CategoryIDMandatory column, so it holds the requirement flag for the job
        /// category.
        /// </summary>
        public string JobTypeMandatory
        {
            get{ return strJobTypeMandatory;}
            set{ strJobTypeMandatory = value;}
        }

        /// <summary>
        /// This flag and the other key-based flags are read from columns whose names carry an extra
        /// "ID", such as OrgPartnerIDMandatory and OfficeIDMandatory.
        /// </summary>
        public string OrgPartnerMandatory
        {
            get{ return strOrgPartnerMandatory;}
            set{ strOrgPartnerMandatory = value;}
        }

        public string NominalMandatory
        {
            get{ return strNominalMandatory;}
            set{ strNominalMandatory = value;}
        }

        public string VATMandatory
        {
            get{ return strVATMandatory;}
            set{ strVATMandatory = value;}
        }

        public string CreditTermsMandatory
        {
            get{ return strCreditTermsMandatory;}
            set{ strCreditTermsMandatory = value;}
        }

        public string SettlementDaysMandatory
        {
            get{ return strSettlementDaysMandatory;}
            set{ strSettlementDaysMandatory = value;}
        }

        public string SettlementDiscMandatory
        {
            get{ return strSettlementDiscMandatory;}
            set{ strSettlementDiscMandatory = value;}
        }

        public string WIPDiscMandatory
        {
            get{ return strWIPDiscMandatory;}
            set{ strWIPDiscMandatory = value;}
        }

        public string FeesLimitMandatory
        {
            get{ return strFeesLimitMandatory;}
            set{ strFeesLimitMandatory = value;}
        }

        public string FeesBudgetMandatory
        {
            get{ return strFeesBudgetMandatory;}
            set{ strFeesBudgetMandatory = value;}
        }

        public string FeesBudgetDtMandatory
        {
            get{ return strFeesBudgetDtMandatory;}
            set{ strFeesBudgetDtMandatory = value;}
        }

        public string FeesProvMandatory
        {
            get{ return strFeesProvMandatory;}
            set{ strFeesProvMandatory = value;}
        }

        public string FeesProvDtMandatory
        {
            get{ return strFeesProvDtMandatory;}
            set{ strFeesProvDtMandatory = value;}
        }

        public string WIPLimitMandatory
        {
            get{ return strWIPLimitMandatory;}
            set{ strWIPLimitMandatory = value;}
        }

        public string WIPBudgetMandatory
        {
            get{ return strWIPBudgetMandatory;}
            set{ strWIPBudgetMandatory = value;}
        }

        public string WIPBudgetDtMandatory
        {
            get{ return strWIPBudgetDtMandatory;}
            set{ strWIPBudgetDtMandatory = value;}
        }

        public string WIPProvMandatory
        {
            get{ return strWIPProvMandatory;}
            set{ strWIPProvMandatory = value;}
        }

        public string WIPProvDtMandatory
        {
            get{ return strWIPProvDtMandatory;}
            set{ strWIPProvDtMandatory = value;}
        }

        public string OfficeMandatory
        {
            get{ return strOfficeMandatory;}
            set{ strOfficeMandatory = value;}
        }

        public string PartnerMandatory
        {
            get{ return strPartnerMandatory;}
            set{ strPartnerMandatory = value;}
        }

        public string DeptMandatory
        {
            get{ return strDeptMandatory;}
            set{ strDeptMandatory = value;}
        }

        public string ManagerMandatory
        {
            get{ return strManagerMandatory;}
            set{ strManagerMandatory = value;}
        }

        public string LeadStaffMandatory
        {
            get{ return strLeadStaffMandatory;}
            set{ strLeadStaffMandatory = value;}
        }

        public string Addr11Mandatory
        {
            get{ return strAddr11Mandatory;}
            set{ strAddr11Mandatory = value;}
        }

        public string Addr12Mandatory
        {
            get{ return strAddr12Mandatory;}
            set{ strAddr12Mandatory = value;}
        }

        public string Addr13Mandatory
        {
            get{ return strAddr13Mandatory;}
            set{ strAddr13Mandatory = value;}
        }

        public string Addr14Mandatory
        {
            get{ return strAddr14Mandatory;}
            set{ strAddr14Mandatory = value;}
        }

        public string City1Mandatory
        {
            get{ return strCity1Mandatory;}
            set{ strCity1Mandatory = value;}
        }

        public string County1Mandatory
        {
            get{ return strCounty1Mandatory;}
            set{ strCounty1Mandatory = value;}
        }

        public string Country1Mandatory
        {
            get{ return strCountry1Mandatory;}
            set{ strCountry1Mandatory = value;}
        }

        public string PostCode1Mandatory
        {
            get{ return strPostCode1Mandatory;}
            set{ strPostCode1Mandatory = value;}
        }

        public string Addr21Mandatory
        {
            get{ return strAddr21Mandatory;}
            set{ strAddr21Mandatory = value;}
        }

        public string Addr22Mandatory
        {
            get{ return strAddr22Mandatory;}
            set{ strAddr22Mandatory = value;}
        }

        public string Addr23Mandatory
        {
            get{ return strAddr23Mandatory;}
            set{ strAddr23Mandatory = value;}
        }

        public string Addr24Mandatory
        {
            get{ return strAddr24Mandatory;}
            set{ strAddr24Mandatory = value;}
        }

        public string City2Mandatory
        {
            get{ return strCity2Mandatory;}
            set{ strCity2Mandatory = value;}
        }

        public string County2Mandatory
        {
            get{ return strCounty2Mandatory;}
            set{ strCounty2Mandatory = value;}
        }

        public string Country2Mandatory
        {
            get{ return strCountry2Mandatory;}
            set{ strCountry2Mandatory = value;}
        }

        public string PostCode2Mandatory
        {
            get{ return strPostCode2Mandatory;}
            set{ strPostCode2Mandatory = value;}
        }

        public string Addr31Mandatory
        {
            get{ return strAddr31Mandatory;}
            set{ strAddr31Mandatory = value;}
        }

        public string Addr32Mandatory
        {
            get{ return strAddr32Mandatory;}
            set{ strAddr32Mandatory = value;}
        }

        public string Addr33Mandatory
        {
            get{ return strAddr33Mandatory;}
            set{ strAddr33Mandatory = value;}
        }

        public string Addr34Mandatory
        {
            get{ return strAddr34Mandatory;}
            set{ strAddr34Mandatory = value;}
        }

        public string City3Mandatory
        {
            get{ return strCity3Mandatory;}
            set{ strCity3Mandatory = value;}
        }

        public string County3Mandatory
        {
            get{ return strCounty3Mandatory;}
            set{ strCounty3Mandatory = value;}
        }

        public string Country3Mandatory
        {
            get{ return strCountry3Mandatory;}
            set{ strCountry3Mandatory = value;}
        }

        public string PostCode3Mandatory
        {
            get{ return strPostCode3Mandatory;}
            set{ strPostCode3Mandatory = value;}
        }

        /// <summary>
        /// There is a single flag each for phone, mobile and email, while the job holds two values
        /// of each. FetchJobDefaultData likewise fills only Phone1, Mobile1 and Email1.
        /// </summary>
        public string PhoneMandatory
        {
            get{ return strPhoneMandatory;}
            set{ strPhoneMandatory = value;}
        }

        public string MobileMandatory
        {
            get{ return strMobileMandatory;}
            set{ strMobileMandatory = value;}
        }

        public string FaxMandatory
        {
            get{ return strFaxMandatory;}
            set{ strFaxMandatory = value;}
        }

        public string EmailMandatory
        {
            get{ return strEmailMandatory;}
            set{ strEmailMandatory = value;}
        }

        public string WebMandatory
        {
            get{ return strWebMandatory;}
            set{ strWebMandatory = value;}
        }

        /// <summary>
        /// Creates a UserLock with code "RJ", this object's connection, UserID and job ID, and
        /// returns the result of Insertlock. On a false result, ErrorMsg becomes the lock's message
        /// followed by a new line and "is already working on Recurring Job". Any exception also
        /// returns false, with its full text in ErrorMsg. ID and UserID must be set before calling.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool	blnRetFlag;
                UserLock objLock = new UserLock();

                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;
                // ReleaseLock passes this same code and the same ID, so both calls refer to the
                // same lock values.
                objLock.LockCode = "RJ";
                objLock.LockUNO = this.ID;
                blnRetFlag = objLock.Insertlock();
                if (blnRetFlag == false)
                {
                    this.ErrorMsg = objLock.ErrorMsg + "\nis already working on Recurring Job";
                }
                return blnRetFlag;
            }
            catch(Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }
        }

        /// <summary>
        /// Builds the UserLock from the same connection, user, code "RJ" and job ID as SetLock and
        /// returns what Releaselock returns. Unlike SetLock, it leaves ErrorMsg untouched on a
        /// plain false result and writes it only when an exception is thrown.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnRetFlag;
                UserLock objLock = new UserLock();

                objLock.Connection = this.Connection;
                objLock.UserID = this.UserID;
                objLock.LockCode = "RJ";
                objLock.LockUNO = this.ID;
                blnRetFlag = objLock.Releaselock();

                return blnRetFlag;
            }
            catch(Exception err)
            {
                this.ErrorMsg = err.ToString();
                return false;
            }
        }

		/// <summary>
		/// A new object starts with no active transaction. dtNull is fixed here so every later
		/// reset and date test uses the same value.
		/// </summary>
		public RecurringJob()
		{
			objTransaction = null;
			// Convert.ToDateTime(null) returns DateTime.MinValue, midnight on the first day of
			// year 1.
			dtNull = Convert.ToDateTime(null);
		}
		
		/// <summary>
		/// Adds a DateTime parameter, sending DBNull for any value whose year is 1 or less. An
		/// unset FeesBudgetDt, which is DateTime.MinValue with year 1, is stored as NULL, while a
		/// date in year 2 or later is sent unchanged. Because the fetch methods map NULL back to
		/// DateTime.MinValue, an unset date survives a save and reload.
		/// </summary>
		private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
		{

			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
			// The cast to object gives both branches of the conditional one type, so a DateTime
			// and DBNull can share the expression.
			objCmd.Parameters[strParameterName].Value =dtValue.Year > 1 ?dtValue:(object) System.Convert.DBNull;

		}
		
		/// <summary>
		/// Adds a Char parameter holding the string. strValue must not be null: calling Trim on
		/// null throws NullReferenceException, which leaves InsertData or UpdateData because their
		/// catch blocks take only SqlException.
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			strValue.Trim();
			// No size is given, so the parameter's size is inferred from the length of the value
			// assigned.
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
			objCmd.Parameters[strParameterName].Value = (strValue.Length >0 ?strValue:"");
		}
		
		/// <summary>
		/// Zero is sent as a real 0, not NULL, so an unselected key such as OfficeID = 0 is stored
		/// as 0 in the row.
		/// </summary>
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int iValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = iValue;
		}
		
		/// <summary>
		/// Maps a double to SQL float. Like the int helper it has no NULL case, so an unset amount
		/// is saved as 0.
		/// </summary>
		private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
		{
			objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
			objCmd.Parameters[strParameterName].Value = dblValue;
		}

        /// <summary>
        /// Returns a grid table of every job for ClientID. Lookup descriptions come through left
        /// joins, so a missing category, staff, office or other lookup row gives empty text rather
        /// than dropping the job. Amounts are parsed from their text, NULL dates become
        /// DateTime.MinValue, and the first address is flattened into one string. On any exception
        /// it sets ErrorMsg, shows it in a message box, and still returns the table with the rows
        /// read so far.
        /// </summary>
        public DataTable FetchGridData()
        {
            DataTable dtbl = new DataTable();
            int iValue = 0;
            // These local dates have the same names as the fields, so inside this method they hide
            // them. Building grid rows therefore never changes this object's own properties.
            DateTime dtFeesBudgetDt = dtNull;
            DateTime dtFeesProvDt   = dtNull;
            DateTime dtWIPBudgetDt  = dtNull;
            DateTime dtWIPProvDt    = dtNull;
            DateTime dtFirstJobDt   = dtNull;
            DateTime dtLastPostDt   = dtNull;

            // The SELECT names its columns and aliases lookup values such as CategoryDesc,
            // CostCentreCode and OrgPartnerName. The row builder below reads them by those
            // aliases, so renaming an alias means changing the matching reader call.
            strSQL = "SELECT J.ID, J.ClientID, J.CategoryID, J.JobPrefix, J.Name, ";
            strSQL = strSQL + "J.OtherRef, J.AddrID1, J.Contact1, J.Position1, J.Contact2, J.Position2, ";
            strSQL = strSQL + "J.OrgPartnerID, J.NominalID, J.VATID, J.CreditTermsID, J.CostCentreID, ";
            strSQL = strSQL + "J.SettlementDays, J.SettlementDisc, J.WIPDiscID, J.FeesLimit, J.FeesBudget, J.FeesBudgetDt, ";
            strSQL = strSQL + "J.FeesProv, J.FeesProvDt, J.WIPLimit, J.WIPBudget, J.WIPBudgetDt, ";
            strSQL = strSQL + "J.WIPProv, J.WIPProvDt, J.OfficeID, J.PartnerID, J.DeptID, ";
            strSQL = strSQL + "J.ManagerID, J.LeadStaffID, J.FirstJobDate, J.Frequency, ";
            strSQL = strSQL + "J.LastPostDate, J.PutOnHold,  J.Password, ";
            strSQL = strSQL + "JC.Description as CategoryDesc, CS.Code as CostCentreCode, CS.Description as CostCentreName, ";
            strSQL = strSQL + "A.Addr11, A.Addr12, A.Addr13, A.City1, A.County1,A.PostCode1,A.Country1 , ";
            strSQL = strSQL + "J.Phone1,J.Phone2,J.Mobile1,J.Mobile2,J.Fax,J.Email1,J.Email2,J.Web, ";
            strSQL = strSQL + "J.Other1,J.Other2,OP.Name as OrgPartnerName,  NA.Code as NominalCode,  ";
            strSQL = strSQL + "VR.Code as VATCode, VR.Rate as VATRate, CT.Description as CreditTerms, WD.Discount as WIPDisc, ";
            strSQL = strSQL + "O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, ";
            strSQL = strSQL + "SM.Name as ManagerName, LS.Name as LeadStaffName,J.IncludeyearSequenceNo  ";
            strSQL = strSQL + "FROM RecurringJob J ";
            strSQL = strSQL + "Left Join JobCategory JC on J.CategoryID = JC.ID ";
            strSQL = strSQL + "Left Join CostCentre CS on J.CostCentreID = CS.ID ";
            // Only AddrID1 is joined, so the grid shows the first address and ignores AddrID2 and
            // AddrID3.
            strSQL = strSQL + "Left Join Address A on J.AddrID1 = A.ID ";
            // Staff is joined four times under the aliases OP, SP, SM and LS, once for each staff
            // key on the job, so the four names can differ in one row.
            strSQL = strSQL + "Left Join Staff OP on J.OrgPartnerID = OP.ID ";
            strSQL = strSQL + "Left Join NominalAnalysis NA on J.NominalID = NA.ID ";
            strSQL = strSQL + "Left Join VATRate VR on J.VATID = VR.ID ";
            strSQL = strSQL + "Left Join CreditTerms CT on J.CreditTermsID = CT.ID ";
            strSQL = strSQL + "Left Join WIPDiscount WD on J.WIPDiscID = WD.ID ";
            strSQL = strSQL + "Left Join Office O on J.OfficeID = O.ID ";
            strSQL = strSQL + "Left Join Staff SP on J.PartnerID = SP.ID ";
            strSQL = strSQL + "Left Join Department D on J.DeptID = D.ID ";
            strSQL = strSQL + "Left Join Staff SM on J.ManagerID = SM.ID ";
            strSQL = strSQL + "Left Join Staff LS on J.LeadStaffID = LS.ID ";
            // The client key goes in as a typed parameter rather than pasted text, so its value
            // cannot change the shape of the statement.
            strSQL = strSQL + "WHERE J.ClientID = @ClientID ";

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                // Open throws if the connection is already open, so it is closed first; anything
                // still running on it ends.
                if (objCommand.Connection.State != ConnectionState.Closed)
				{
					objCommand.Connection.Close();
				}
		
				objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
				objCommand.Parameters["@ClientID"].Value = this.ClientID;

                objCommand.Connection.Open();
				oReader = objCommand.ExecuteReader();

                // Rows are added by position, so the column order here must match the order of
                // values in the Rows.Add array below. A new column needs its value inserted at the
                // same index.
                dtbl.Columns.Add("ID",              Type.GetType("System.String"));
                dtbl.Columns.Add("ClientID",        Type.GetType("System.String"));
                dtbl.Columns.Add("CategoryID",      Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID",          Type.GetType("System.String"));
                dtbl.Columns.Add("JobDescription",  Type.GetType("System.String"));
                dtbl.Columns.Add("CategoryType",    Type.GetType("System.String"));
                dtbl.Columns.Add("JobPrefix",       Type.GetType("System.String"));
                dtbl.Columns.Add("OtherRef",        Type.GetType("System.String"));
                dtbl.Columns.Add("Contact1",        Type.GetType("System.String"));
                dtbl.Columns.Add("Position1",       Type.GetType("System.String"));
                dtbl.Columns.Add("Contact2",        Type.GetType("System.String"));
                dtbl.Columns.Add("Position2",       Type.GetType("System.String"));
                dtbl.Columns.Add("OrgPartner",      Type.GetType("System.String"));
                dtbl.Columns.Add("NominalCode",     Type.GetType("System.String"));
                dtbl.Columns.Add("VATCode",         Type.GetType("System.String"));
                // VATRate, SettlementDays, SettlementDisc and the amounts are typed as numbers and
                // the dates as DateTime; keys and codes stay as text.
                dtbl.Columns.Add("VATRate",         Type.GetType("System.Double"));
                dtbl.Columns.Add("CreditTerms",     Type.GetType("System.String"));
                dtbl.Columns.Add("SettlementDays",  Type.GetType("System.Int32"));
                dtbl.Columns.Add("SettlementDisc",  Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPDisc",         Type.GetType("System.String"));
                dtbl.Columns.Add("CCCode",          Type.GetType("System.String"));
                dtbl.Columns.Add("CCName",          Type.GetType("System.String"));
                dtbl.Columns.Add("FeesLimit",       Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesBudget",      Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesBudgetDt",    Type.GetType("System.DateTime"));
                dtbl.Columns.Add("FeesProv",        Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesProvDt",      Type.GetType("System.DateTime"));
                dtbl.Columns.Add("WIPLimit",        Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPBudget",       Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPBudgetDt",     Type.GetType("System.DateTime"));
                dtbl.Columns.Add("WIPProv",         Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPProvDt",       Type.GetType("System.DateTime"));
                dtbl.Columns.Add("Office",          Type.GetType("System.String"));
                dtbl.Columns.Add("Partner",         Type.GetType("System.String"));
                dtbl.Columns.Add("Department",      Type.GetType("System.String"));
                dtbl.Columns.Add("Manager",         Type.GetType("System.String"));
                dtbl.Columns.Add("LeadStaff",       Type.GetType("System.String"));
                dtbl.Columns.Add("Password",        Type.GetType("System.String"));
                dtbl.Columns.Add("FirstJobDate",    Type.GetType("System.DateTime"));
                dtbl.Columns.Add("Frequency",       Type.GetType("System.String"));
                dtbl.Columns.Add("LastPostDate",    Type.GetType("System.DateTime"));
                dtbl.Columns.Add("PutOnHold",       Type.GetType("System.String"));
                // Address holds Addr11 to Addr13 joined by spaces, built for each row below.
                dtbl.Columns.Add("Address",         Type.GetType("System.String"));
                dtbl.Columns.Add("City1",           Type.GetType("System.String"));
                dtbl.Columns.Add("County1",         Type.GetType("System.String"));
                dtbl.Columns.Add("Phone1",          Type.GetType("System.String"));
                dtbl.Columns.Add("PostCode1",       Type.GetType("System.String"));
                dtbl.Columns.Add("Country1",        Type.GetType("System.String"));
                dtbl.Columns.Add("Phone2",          Type.GetType("System.String"));
                dtbl.Columns.Add("Mobile1",         Type.GetType("System.String"));
                dtbl.Columns.Add("Mobile2",         Type.GetType("System.String"));
                dtbl.Columns.Add("Fax",             Type.GetType("System.String"));
                dtbl.Columns.Add("Email1",          Type.GetType("System.String"));
                dtbl.Columns.Add("Email2",          Type.GetType("System.String"));
                dtbl.Columns.Add("Web",             Type.GetType("System.String"));
                dtbl.Columns.Add("Other1",          Type.GetType("System.String"));
                dtbl.Columns.Add("Other2",          Type.GetType("System.String"));
                dtbl.Columns.Add("IncludeyearSequenceNo", Type.GetType("System.String"));

                // These are declared once outside the loop, but every iteration assigns each of
                // them before use, so no value carries over from the previous row.
                double dVATRate = 0.00, dStlDisc = 0.00;
                double dFeesLmt = 0.00, dFeesBgt = 0.00, dFeesProv = 0.00;
                double dWIPLmt  = 0.00, dWIPBgt  = 0.00, dWIPProv  = 0.00;
                string strAddress = "";

                while(oReader.Read())
                {
                    // Dates are reset for each row because they are assigned only when the column
                    // is non-empty. Without this reset, a NULL date would show the previous row's
                    // value.
                    dtFeesBudgetDt = dtNull;
                    dtFeesProvDt   = dtNull;
                    dtWIPBudgetDt  = dtNull;
                    dtWIPProvDt    = dtNull;
                    dtFirstJobDt   = dtNull;
                    dtLastPostDt   = dtNull;
                    // DBNull.ToString() gives an empty string, which ConvertString turns into 0,
                    // so a NULL amount shows as 0 rather than blank.
                    dVATRate = ConvertString(oReader["VATRate"].ToString()); 
                    dStlDisc = ConvertString(oReader["SettlementDisc"].ToString());
                    dFeesLmt  = ConvertString(oReader["FeesLimit"].ToString()); 
                    dFeesBgt  = ConvertString(oReader["FeesBudget"].ToString()); 
                    dFeesProv = ConvertString(oReader["FeesProv"].ToString()); 
                    dWIPLmt   = ConvertString(oReader["WIPLimit"].ToString()); 
                    dWIPBgt   = ConvertString(oReader["WIPBudget"].ToString()); 
                    dWIPProv  = ConvertString(oReader["WIPProv"].ToString()); 
                    // SettlementDays is checked with IsDBNull rather than by text length; a NULL
                    // gives 0.
                    if (!(oReader.IsDBNull(oReader.GetOrdinal("SettlementDays"))))
					{
						iValue = Convert.ToInt32(oReader["SettlementDays"].ToString());
					}
					else
					{
						iValue = 0;
					}
                    // A NULL date's text is empty, so the date stays at DateTime.MinValue; a
                    // filled date is converted from the reader value itself.
                    if(oReader["FeesBudgetDt"].ToString().Trim().Length > 0)
                        dtFeesBudgetDt = Convert.ToDateTime(oReader["FeesBudgetDt"]);
                    if(oReader["FeesProvDt"].ToString().Trim().Length > 0)
                        dtFeesProvDt = Convert.ToDateTime(oReader["FeesProvDt"]);
                    if(oReader["WIPBudgetDt"].ToString().Trim().Length > 0)
                        dtWIPBudgetDt = Convert.ToDateTime(oReader["WIPBudgetDt"]);
                    if(oReader["WIPProvDt"].ToString().Trim().Length > 0)
                        dtWIPProvDt = Convert.ToDateTime(oReader["WIPProvDt"]);
                    if(oReader["FirstJobDate"].ToString().Trim().Length > 0)
                        dtFirstJobDt = Convert.ToDateTime(oReader["FirstJobDate"]);
                    if(oReader["LastPostDate"].ToString().Trim().Length > 0)
                        dtLastPostDt = Convert.ToDateTime(oReader["LastPostDate"]);

                    // Example: Addr11 "A", Addr12 "" and Addr13 "C" first give "A " (with a
                    // trailing space); the inner Trim makes "A", and adding " C" gives "A C". The
                    // middle Trim drops the extra space an empty Addr12 leaves, and the Trim in
                    // the row drops a trailing space when Addr13 is empty.
                    strAddress = oReader["Addr11"].ToString().Trim() + " " + oReader["Addr12"].ToString().Trim();
                    strAddress = strAddress.Trim() + " " + oReader["Addr13"].ToString().Trim();

                    // Values follow the column order above, one for one. Names read here must
                    // match the SQL aliases. The reader's name lookup falls back to a
                    // case-insensitive match, which is how "EMail1" finds the Email1 column.
                    dtbl.Rows.Add(new object[] { oReader["ID"].ToString(),oReader["ClientID"].ToString(), 
                                           oReader["CategoryID"].ToString(),oReader["AddrID1"].ToString(),
                                           oReader["Name"].ToString(),
                                           oReader["CategoryDesc"].ToString(),oReader["JobPrefix"].ToString(),oReader["OtherRef"].ToString(), 
                                           oReader["Contact1"].ToString(),oReader["Position1"].ToString(),oReader["Contact2"].ToString(),
                                           oReader["Position2"].ToString(),oReader["OrgPartnerName"].ToString(), 
                                           oReader["NominalCode"].ToString(), oReader["VATCode"].ToString(), 
                                           dVATRate,oReader["CreditTerms"].ToString(), 
                                           iValue, dStlDisc,
                                           oReader["WIPDisc"].ToString(), oReader["CostCentreCode"].ToString(),oReader["CostCentreName"].ToString(),
                                           dFeesLmt,dFeesBgt,dtFeesBudgetDt,
                                           dFeesProv,dtFeesProvDt,dWIPLmt,
                                           dWIPBgt,dtWIPBudgetDt,dWIPProv,
                                           dtWIPProvDt,oReader["OfficeDesc"].ToString(),oReader["PartnerName"].ToString(),
                                           oReader["DeptDesc"].ToString(),oReader["ManagerName"].ToString(),oReader["LeadStaffName"].ToString(),
                                           oReader["Password"].ToString(),dtFirstJobDt,oReader["Frequency"].ToString(),
                                           dtLastPostDt,oReader["PutOnHold"].ToString(),strAddress.Trim(),oReader["City1"].ToString(),
                                           oReader["County1"].ToString(),oReader["Phone1"].ToString(),
                                           oReader["PostCode1"].ToString(),oReader["Country1"].ToString(),
                                           oReader["Phone2"].ToString(),oReader["Mobile1"].ToString(),
                                           oReader["Mobile2"].ToString(),oReader["Fax"].ToString(),
                                           oReader["EMail1"].ToString(),oReader["EMail2"].ToString(),
                                           oReader["Web"].ToString(),oReader["Other1"].ToString(),
                                           oReader["Other2"].ToString(),oReader["IncludeyearSequenceNo"].ToString()});
                }

		        // On success the reader, connection and command are all released, so the next
		        // method starts from a closed connection.
		        oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch(System.Exception er)
            {
                // On failure the message box appears and the partly filled table is still
                // returned. A caller can tell a failure from an empty result only through
                // ErrorMsg.
                this.ErrorMsg = er.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                MessageBox.Show(this.ErrorMsg);
            }

            return dtbl;
        }

        public DataTable FetchRecJobGenData(int RecJobID, int ClientID, int OfficeID, int PartnerID, int DeptID, int ManagerID)
        {
            DataTable dtbl = new DataTable();
            int iValue = 0;
            DateTime dtFeesBudgetDt = dtNull;
            DateTime dtFeesProvDt   = dtNull;
            DateTime dtWIPBudgetDt  = dtNull;
            DateTime dtWIPProvDt    = dtNull;
            DateTime dtFirstJobDt   = dtNull;
            DateTime dtLastPostDt   = dtNull;
            // SELECT * returns every RecurringJob column. The row builder picks fields by name, so
            // extra columns are ignored, but a column it reads that is renamed raises an exception
            // at the lookup.
            strSQL = "SELECT * FROM RECURRINGJOB WHERE PUTONHOLD = 'No' ";

            if (RecJobID > 0)
                strSQL = strSQL + "AND ID = @RecJobID ";
            else
            {
                if (ClientID > 0)
                    strSQL = strSQL + "AND CLIENTID = @ClientID ";
                if (OfficeID > 0)
                    strSQL = strSQL + "AND OFFICEID	= @OfficeID ";
                if (PartnerID > 0)
                    strSQL = strSQL + "AND PARTNERID= @PartnerID ";
                if (DeptID > 0)
                    strSQL = strSQL + "AND DEPTID	= @DeptID ";
                if (ManagerID > 0)
                    strSQL = strSQL + "AND MANAGERID= @ManagerID ";
                // ORDER BY is added only in the filter branch; the single-job query returns at
                // most the rows for one key.
                strSQL = strSQL + "ORDER BY CLIENTID";
            }

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);

                if (objCommand.Connection.State != ConnectionState.Closed)
				{
					objCommand.Connection.Close();
				}
		
                // Parameters are added under the same conditions as the SQL fragments above. An
                // SQL condition without its parameter makes the command fail with an undeclared
                // variable.
                if (RecJobID > 0)
                {
                    objCommand.Parameters.Add(new SqlParameter("@RecJobID", SqlDbType.Int));
                    objCommand.Parameters["@RecJobID"].Value = RecJobID;
                }
                else
                {
                    if (ClientID > 0)
                    {
                        objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                        objCommand.Parameters["@ClientID"].Value = ClientID;
                    }
                    if (OfficeID > 0)
                    {
                        objCommand.Parameters.Add(new SqlParameter("@OfficeID", SqlDbType.Int));
                        objCommand.Parameters["@OfficeID"].Value = OfficeID;
                    }
                    if (PartnerID > 0)
                    {
                        objCommand.Parameters.Add(new SqlParameter("@PartnerID", SqlDbType.Int));
                        objCommand.Parameters["@PartnerID"].Value = PartnerID;
                    }
                    if (DeptID > 0)
                    {
                        objCommand.Parameters.Add(new SqlParameter("@DeptID", SqlDbType.Int));
                        objCommand.Parameters["@DeptID"].Value = DeptID;
                    }
                    if (ManagerID > 0)
                    {
                        objCommand.Parameters.Add(new SqlParameter("@ManagerID", SqlDbType.Int));
                        objCommand.Parameters["@ManagerID"].Value = ManagerID;
                    }
                }
                objCommand.Connection.Open();
				oReader = objCommand.ExecuteReader();

                // Unlike FetchGridData, these columns carry keys such as CostCentreID,
                // OrgPartnerID and OfficeID, plus all three address keys, instead of descriptions
                // and a flattened address. Column and value order must still match.
                dtbl.Columns.Add("ID",              Type.GetType("System.String"));
                dtbl.Columns.Add("ClientID",        Type.GetType("System.String"));
                dtbl.Columns.Add("CategoryID",      Type.GetType("System.String"));
                dtbl.Columns.Add("CostCentreID",    Type.GetType("System.String"));
                dtbl.Columns.Add("JobPrefix",       Type.GetType("System.String"));
                dtbl.Columns.Add("OtherRef",        Type.GetType("System.String"));
                dtbl.Columns.Add("Name",            Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID1",         Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID2",         Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID3",         Type.GetType("System.String"));
                dtbl.Columns.Add("Phone1",          Type.GetType("System.String"));
                dtbl.Columns.Add("Phone2",          Type.GetType("System.String"));
                dtbl.Columns.Add("Mobile1",         Type.GetType("System.String"));
                dtbl.Columns.Add("Mobile2",         Type.GetType("System.String"));
                dtbl.Columns.Add("Fax",             Type.GetType("System.String"));
                dtbl.Columns.Add("Email1",          Type.GetType("System.String"));
                dtbl.Columns.Add("Email2",          Type.GetType("System.String"));
                dtbl.Columns.Add("Web",             Type.GetType("System.String"));
                dtbl.Columns.Add("Other1",          Type.GetType("System.String"));
                dtbl.Columns.Add("Other2",          Type.GetType("System.String"));
                dtbl.Columns.Add("Contact1",        Type.GetType("System.String"));
                dtbl.Columns.Add("Position1",       Type.GetType("System.String"));
                dtbl.Columns.Add("Contact2",        Type.GetType("System.String"));
                dtbl.Columns.Add("Position2",       Type.GetType("System.String"));
                dtbl.Columns.Add("OrgPartnerID",    Type.GetType("System.String"));
                dtbl.Columns.Add("NominalID",       Type.GetType("System.String"));
                dtbl.Columns.Add("VATID",           Type.GetType("System.String"));
                dtbl.Columns.Add("VATCode",         Type.GetType("System.String"));
                dtbl.Columns.Add("VATRate",         Type.GetType("System.Double"));
                dtbl.Columns.Add("CreditTermsID",   Type.GetType("System.String"));
                dtbl.Columns.Add("SettlementDays",  Type.GetType("System.Int32"));
                dtbl.Columns.Add("SettlementDisc",  Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPDiscID",       Type.GetType("System.String"));
                dtbl.Columns.Add("FeesLimit",       Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesBudget",      Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesBudgetDt",    Type.GetType("System.DateTime"));
                dtbl.Columns.Add("FeesProv",        Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesProvDt",      Type.GetType("System.DateTime"));
                dtbl.Columns.Add("WIPLimit",        Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPBudget",       Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPBudgetDt",     Type.GetType("System.DateTime"));
                dtbl.Columns.Add("WIPProv",         Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPProvDt",       Type.GetType("System.DateTime"));
                dtbl.Columns.Add("OfficeID",        Type.GetType("System.String"));
                dtbl.Columns.Add("PartnerID",       Type.GetType("System.String"));
                dtbl.Columns.Add("DeptID",          Type.GetType("System.String"));
                dtbl.Columns.Add("ManagerID",       Type.GetType("System.String"));
                dtbl.Columns.Add("LeadStaffID",     Type.GetType("System.String"));
                dtbl.Columns.Add("Password",        Type.GetType("System.String"));
                dtbl.Columns.Add("FirstJobDate",    Type.GetType("System.DateTime"));
                dtbl.Columns.Add("Frequency",       Type.GetType("System.String"));
                dtbl.Columns.Add("LastPostDate",    Type.GetType("System.DateTime"));
                dtbl.Columns.Add("IncludeyearSequenceNo", Type.GetType("System.String"));

                while(oReader.Read())
                {
                    dtFeesBudgetDt = dtNull;
                    dtFeesProvDt   = dtNull;
                    dtWIPBudgetDt  = dtNull;
                    dtWIPProvDt    = dtNull;
                    dtFirstJobDt   = dtNull;
                    dtLastPostDt   = dtNull;
                    // Amounts are declared inside the loop here, so each row starts at 0.00 before
                    // its values are parsed.
                    double dVATRate = 0.00, dStlDisc = 0.00;
                    double dFeesLmt = 0.00, dFeesBgt = 0.00, dFeesProv = 0.00;
                    double dWIPLmt  = 0.00, dWIPBgt  = 0.00, dWIPProv  = 0.00;
                    dVATRate = ConvertString(oReader["VATRate"].ToString()); 
                    dStlDisc = ConvertString(oReader["SettlementDisc"].ToString());
                    dFeesLmt  = ConvertString(oReader["FeesLimit"].ToString()); 
                    dFeesBgt  = ConvertString(oReader["FeesBudget"].ToString()); 
                    dFeesProv = ConvertString(oReader["FeesProv"].ToString()); 
                    dWIPLmt   = ConvertString(oReader["WIPLimit"].ToString()); 
                    dWIPBgt   = ConvertString(oReader["WIPBudget"].ToString()); 
                    dWIPProv  = ConvertString(oReader["WIPProv"].ToString()); 
                    if (!(oReader.IsDBNull(oReader.GetOrdinal("SettlementDays"))))
					{
						iValue = Convert.ToInt32(oReader["SettlementDays"].ToString());
					}
					else
					{
						iValue = 0;
					}
                    // Here dates are converted through their text form, which the current culture
                    // both writes and reads back.
                    if(oReader["FirstJobDate"].ToString().Trim().Length>0)
                        dtFirstJobDt = Convert.ToDateTime(oReader["FirstJobDate"].ToString());
                    if(oReader["LastPostDate"].ToString().Trim().Length > 0)
                        dtLastPostDt = Convert.ToDateTime(oReader["LastPostDate"].ToString());
                    if(oReader["FeesBudgetDt"].ToString().Trim().Length > 0)
                        dtFeesBudgetDt = Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
                    if(oReader["FeesProvDt"].ToString().Trim().Length > 0)
                        dtFeesProvDt = Convert.ToDateTime(oReader["FeesProvDt"].ToString());
                    if(oReader["WIPBudgetDt"].ToString().Trim().Length > 0)
                        dtWIPBudgetDt = Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
                    if(oReader["WIPProvDt"].ToString().Trim().Length > 0)
                        dtWIPProvDt = Convert.ToDateTime(oReader["WIPProvDt"].ToString());
					
                    // Values follow the column order above, one for one, with numbers and dates
                    // typed and everything else as text.
                    dtbl.Rows.Add(new object[] { 
                        oReader["ID"].ToString(),                               oReader["ClientID"].ToString(), 
                        oReader["CategoryID"].ToString(),                       oReader["CostCentreID"].ToString(),
                        oReader["JobPrefix"].ToString(),                        oReader["OtherRef"].ToString(),
                        oReader["Name"].ToString(),                             oReader["AddrID1"].ToString(),
                        oReader["AddrID2"].ToString(),                          oReader["AddrID3"].ToString(),
                        oReader["Phone1"].ToString(),                           oReader["Phone2"].ToString(),
                        oReader["Mobile1"].ToString(),                          oReader["Mobile2"].ToString(),
                        oReader["Fax"].ToString(),                              oReader["Email1"].ToString(),
                        oReader["Email2"].ToString(),                           oReader["Web"].ToString(),
                        oReader["Other1"].ToString(),                           oReader["Other2"].ToString(),
                        oReader["Contact1"].ToString(),                         oReader["Position1"].ToString(),
                        oReader["Contact2"].ToString(),                         oReader["Position2"].ToString(),
                        oReader["OrgPartnerID"].ToString(),                     oReader["NominalID"].ToString(),
                        oReader["VATID"].ToString(),                            oReader["VATCode"].ToString(),
                        dVATRate,                                               oReader["CreditTermsID"].ToString(), 
                        iValue,                                                 dStlDisc,
                        oReader["WIPDiscID"].ToString(),                        dFeesLmt,
                        dFeesBgt,                                               dtFeesBudgetDt,
                        dFeesProv,                                              dtFeesProvDt,
                        dWIPLmt,                                                dWIPBgt,
                        dtWIPBudgetDt,                                          dWIPProv,
                        dtWIPProvDt,                                            oReader["OfficeID"].ToString(),
                        oReader["PartnerID"].ToString(),                        oReader["DeptID"].ToString(),
                        oReader["ManagerID"].ToString(),                        oReader["LeadStaffID"].ToString(), 
                        oReader["Password"].ToString(),                         dtFirstJobDt,
                        oReader["Frequency"].ToString(),                        dtLastPostDt,
                        oReader["IncludeyearSequenceNo"].ToString() });
                }

		        oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch(System.Exception er)
            {
                this.ErrorMsg = er.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                MessageBox.Show(this.ErrorMsg);
            }

            return dtbl;
        }

        /// <summary>
        /// Returns every job not on hold, across all clients and ordered by client, with each
        /// client's code and name added. Client and Name are inner-joined through the
        /// comma-separated FROM list and WHERE conditions, so a job whose client row or client name
        /// row is absent is left out. Four extra columns are appended for the caller's use:
        /// NoOfEntries, EntriesPosted and Number start at 0 and Generate starts true. This method
        /// computes none of them.
        /// </summary>
        public DataTable FetchPendingData()
        {
            DataTable dtbl = new DataTable();
            int iValue = 0;
            DateTime dtFeesBudgetDt = dtNull;
            DateTime dtFeesProvDt   = dtNull;
            DateTime dtWIPBudgetDt  = dtNull;
            DateTime dtWIPProvDt    = dtNull;
            DateTime dtFirstJobDt   = dtNull;
            DateTime dtLastPostDt   = dtNull;

            // RJ.* brings RecurringJob's own columns, so "Name" below is the job name; the
            // client's name comes only through the ClientName alias.
            strSQL = "SELECT RJ.*,C.Code As ClientCode,CN.Name As ClientName FROM"
                + " RECURRINGJOB RJ,Client C,Name CN WHERE RJ.ClientID=C.ID AND C.NAMEID=CN.ID AND RJ.PUTONHOLD = 'No' ORDER BY RJ.CLIENTID";

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);

                if (objCommand.Connection.State != ConnectionState.Closed)
				{
					objCommand.Connection.Close();
				}
		
                objCommand.Connection.Open();
				oReader = objCommand.ExecuteReader();

                dtbl.Columns.Add("ID", Type.GetType("System.String"));
                dtbl.Columns.Add("ClientID", Type.GetType("System.String"));
                dtbl.Columns.Add("CategoryID", Type.GetType("System.String"));
                dtbl.Columns.Add("CostCentreID", Type.GetType("System.String"));
                dtbl.Columns.Add("JobPrefix", Type.GetType("System.String"));
                dtbl.Columns.Add("OtherRef", Type.GetType("System.String"));
                dtbl.Columns.Add("Name", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID1", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID2", Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID3", Type.GetType("System.String"));
                dtbl.Columns.Add("Phone1", Type.GetType("System.String"));
                dtbl.Columns.Add("Phone2", Type.GetType("System.String"));
                dtbl.Columns.Add("Mobile1", Type.GetType("System.String"));
                dtbl.Columns.Add("Mobile2", Type.GetType("System.String"));
                dtbl.Columns.Add("Fax", Type.GetType("System.String"));
                dtbl.Columns.Add("Email1", Type.GetType("System.String"));
                dtbl.Columns.Add("Email2", Type.GetType("System.String"));
                dtbl.Columns.Add("Web", Type.GetType("System.String"));
                dtbl.Columns.Add("Other1", Type.GetType("System.String"));
                dtbl.Columns.Add("Other2", Type.GetType("System.String"));
                dtbl.Columns.Add("Contact1", Type.GetType("System.String"));
                dtbl.Columns.Add("Position1", Type.GetType("System.String"));
                dtbl.Columns.Add("Contact2", Type.GetType("System.String"));
                dtbl.Columns.Add("Position2", Type.GetType("System.String"));
                dtbl.Columns.Add("OrgPartnerID", Type.GetType("System.String"));
                dtbl.Columns.Add("NominalID", Type.GetType("System.String"));
                dtbl.Columns.Add("VATID", Type.GetType("System.String"));
                dtbl.Columns.Add("VATCode", Type.GetType("System.String"));
                dtbl.Columns.Add("VATRate", Type.GetType("System.Double"));
                dtbl.Columns.Add("CreditTermsID", Type.GetType("System.String"));
                dtbl.Columns.Add("SettlementDays", Type.GetType("System.Int32"));
                dtbl.Columns.Add("SettlementDisc", Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPDiscID", Type.GetType("System.String"));
                dtbl.Columns.Add("FeesLimit", Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesBudget", Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesBudgetDt", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("FeesProv", Type.GetType("System.Double"));
                dtbl.Columns.Add("FeesProvDt", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("WIPLimit", Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPBudget", Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPBudgetDt", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("WIPProv", Type.GetType("System.Double"));
                dtbl.Columns.Add("WIPProvDt", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("OfficeID", Type.GetType("System.String"));
                dtbl.Columns.Add("PartnerID", Type.GetType("System.String"));
                dtbl.Columns.Add("DeptID", Type.GetType("System.String"));
                dtbl.Columns.Add("ManagerID", Type.GetType("System.String"));
                dtbl.Columns.Add("LeadStaffID", Type.GetType("System.String"));
                dtbl.Columns.Add("Password", Type.GetType("System.String"));
                dtbl.Columns.Add("FirstJobDate", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("Frequency", Type.GetType("System.String"));
                dtbl.Columns.Add("LastPostDate", Type.GetType("System.DateTime"));
                dtbl.Columns.Add("ClientCode", Type.GetType("System.String"));
                dtbl.Columns.Add("ClientName", Type.GetType("System.String"));
                // These four columns have no source in the query; each row gets the fixed values
                // 0, 0, 0 and true near the end of Rows.Add.
                dtbl.Columns.Add("NoOfEntries", Type.GetType("System.Int32"));
                dtbl.Columns.Add("EntriesPosted", Type.GetType("System.Int32"));
                dtbl.Columns.Add("Number", Type.GetType("System.Int32"));
                dtbl.Columns.Add("Generate", Type.GetType("System.Boolean"));
                dtbl.Columns.Add("IncludeyearSequenceNo", Type.GetType("System.String"));


                while(oReader.Read())
                {
                    dtFeesBudgetDt = dtNull;
                    dtFeesProvDt   = dtNull;
                    dtWIPBudgetDt  = dtNull;
                    dtWIPProvDt    = dtNull;
                    dtFirstJobDt   = dtNull;
                    dtLastPostDt   = dtNull;
                    double dVATRate = 0.00, dStlDisc = 0.00;
                    double dFeesLmt = 0.00, dFeesBgt = 0.00, dFeesProv = 0.00;
                    double dWIPLmt  = 0.00, dWIPBgt  = 0.00, dWIPProv  = 0.00;
                    dVATRate = ConvertString(oReader["VATRate"].ToString()); 
                    dStlDisc = ConvertString(oReader["SettlementDisc"].ToString());
                    dFeesLmt  = ConvertString(oReader["FeesLimit"].ToString()); 
                    dFeesBgt  = ConvertString(oReader["FeesBudget"].ToString()); 
                    dFeesProv = ConvertString(oReader["FeesProv"].ToString()); 
                    dWIPLmt   = ConvertString(oReader["WIPLimit"].ToString()); 
                    dWIPBgt   = ConvertString(oReader["WIPBudget"].ToString()); 
                    dWIPProv  = ConvertString(oReader["WIPProv"].ToString()); 

                    if (!(oReader.IsDBNull(oReader.GetOrdinal("SettlementDays"))))
					{
						iValue = Convert.ToInt32(oReader["SettlementDays"].ToString());
					}
					else
					{
						iValue = 0;
					}

                    if(oReader["FirstJobDate"].ToString().Trim().Length>0)
                        dtFirstJobDt = Convert.ToDateTime(oReader["FirstJobDate"].ToString());

                    if(oReader["LastPostDate"].ToString().Trim().Length > 0)
                        dtLastPostDt = Convert.ToDateTime(oReader["LastPostDate"].ToString());

                    if(oReader["FeesBudgetDt"].ToString().Trim().Length > 0)
                        dtFeesBudgetDt = Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
                    if(oReader["FeesProvDt"].ToString().Trim().Length > 0)
                        dtFeesProvDt = Convert.ToDateTime(oReader["FeesProvDt"].ToString());
                    if(oReader["WIPBudgetDt"].ToString().Trim().Length > 0)
                        dtWIPBudgetDt = Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
                    if(oReader["WIPProvDt"].ToString().Trim().Length > 0)
                        dtWIPProvDt = Convert.ToDateTime(oReader["WIPProvDt"].ToString());
					
                    // Order and count must match the definitions above, ending with client code
                    // and name, the three zeros, true and the sequence flag.
                    dtbl.Rows.Add(new object[] { 
                        oReader["ID"].ToString(),oReader["ClientID"].ToString(), 
                        oReader["CategoryID"].ToString(),oReader["CostCentreID"].ToString(),
                        oReader["JobPrefix"].ToString(),oReader["OtherRef"].ToString(),
                        oReader["Name"].ToString(),oReader["AddrID1"].ToString(),oReader["AddrID2"].ToString(),oReader["AddrID3"].ToString(), 
                        oReader["Phone1"].ToString(),oReader["Phone2"].ToString(),oReader["Mobile1"].ToString(),oReader["Mobile2"].ToString(),
                        oReader["Fax"].ToString(),oReader["Email1"].ToString(),oReader["Email2"].ToString(),oReader["Web"].ToString(),
                        oReader["Other1"].ToString(),oReader["Other2"].ToString(),oReader["Contact1"].ToString(),oReader["Position1"].ToString(),
                        oReader["Contact2"].ToString(), oReader["Position2"].ToString(), 
                        oReader["OrgPartnerID"].ToString(), oReader["NominalID"].ToString(), 
                        oReader["VATID"].ToString(), oReader["VATCode"].ToString(), 
                        dVATRate, oReader["CreditTermsID"].ToString(),
                        iValue, dStlDisc, oReader["WIPDiscID"].ToString(),
                        dFeesLmt,dFeesBgt,dtFeesBudgetDt,
                        dFeesProv,dtFeesProvDt,dWIPLmt,
                        dWIPBgt,dtWIPBudgetDt,dWIPProv,dtWIPProvDt,
                        oReader["OfficeID"].ToString(),oReader["PartnerID"].ToString(), 
                        oReader["DeptID"].ToString(),oReader["ManagerID"].ToString(), 
                        oReader["LeadStaffID"].ToString(), oReader["Password"].ToString(), 
                        dtFirstJobDt, oReader["Frequency"].ToString(), 
                        dtLastPostDt, oReader["ClientCode"].ToString(), 
                        oReader["ClientName"].ToString(), 0,0,0, 
                        true, oReader["IncludeyearSequenceNo"].ToString() });
                }

		        oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch(System.Exception er)
            {
                this.ErrorMsg = er.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                MessageBox.Show(this.ErrorMsg);
            }

            return dtbl;
        }

        /// <summary>
        /// Turns reader text into a double. An empty string, which is what a NULL column gives,
        /// becomes 0; anything else is trimmed and parsed with the current culture. Under a culture
        /// that uses a point as the decimal separator, "17.5" gives 17.5 and "" gives 0. Text that
        /// does not parse throws FormatException, which ends the calling fetch in its catch block.
        /// </summary>
        private double ConvertString(String strValue)
        {
            double Value = 0.000;
            if(strValue.Length > 0)
            {
			    Value = Convert.ToDouble(strValue.Trim());
            }
			return Value;
        }

        /// <summary>
        /// Loads the job whose key is ID into the properties and returns true. It returns false if
        /// no row matches or a SqlException occurs. InitDatabaseFields runs first, so every NULL
        /// column leaves its property at 0, an empty string or DateTime.MinValue. Lookup names come
        /// from left joins, while VATCode and VATRate come from the job row through J.*. Exceptions
        /// other than SqlException, such as a parse failure, are not caught and reach the caller.
        /// </summary>
        public bool FetchData()
        {
            InitDatabaseFields();

            // J.* and the aliased lookup columns share one result row. If an alias matched a
            // RecurringJob column name, reading by that name would return the first of the two.
            strSQL = "SELECT J.*, JC.Description as CategoryDesc, CS.Code as CostCentreCode, CS.Description as CostCentreName, ";
            strSQL = strSQL + "A.Addr11, A.Addr12, A.Addr13, A.City1, A.County1,A.PostCode1,A.Country1 , ";
            strSQL = strSQL + "OP.Name as OrgPartnerName,  NA.Code as NominalCode, CT.Description as CreditTerms, WD.Discount as WIPDisc, ";
            strSQL = strSQL + "O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, ";
            strSQL = strSQL + "SM.Name as ManagerName, LS.Name as LeadStaffName ";
            strSQL = strSQL + "FROM RecurringJob J ";
            strSQL = strSQL + "Left Join JobCategory JC on J.CategoryID = JC.ID ";
            strSQL = strSQL + "Left Join CostCentre CS on J.CostCentreID = CS.ID ";
            strSQL = strSQL + "Left Join Address A on J.AddrID1 = A.ID ";
            strSQL = strSQL + "Left Join STAFF OP on J.OrgPartnerID = OP.ID ";
            strSQL = strSQL + "Left Join NominalAnalysis NA on J.NominalID = NA.ID ";
            strSQL = strSQL + "Left Join CreditTerms CT on J.CreditTermsID = CT.ID ";
            strSQL = strSQL + "Left Join WIPDiscount WD on J.WIPDiscID = WD.ID ";
            strSQL = strSQL + "Left Join Office O on J.OfficeID = O.ID ";
            strSQL = strSQL + "Left Join Staff SP on J.PartnerID = SP.ID ";
            strSQL = strSQL + "Left Join Department D on J.DeptID = D.ID ";
            strSQL = strSQL + "Left Join Staff SM on J.ManagerID = SM.ID ";
            strSQL = strSQL + "Left Join Staff LS on J.LeadStaffID = LS.ID ";
            strSQL = strSQL + "WHERE J.ID = @ID ";

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != ConnectionState.Closed)
				{
					objCommand.Connection.Close();
				}
		
				objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				// Uses the ID property, which InitDatabaseFields left unchanged.
				objCommand.Parameters["@ID"].Value = this.ID;
				
                objCommand.Connection.Open();
				oReader = objCommand.ExecuteReader();

				// Only the first matching row is read.
				if (oReader.Read())
				{
					// Each numeric column is checked for empty text first, because
					// DBNull.ToString() is empty and int.Parse would throw on it. A NULL therefore
					// keeps the reset value 0.
					if(oReader["ClientID"].ToString().Length > 0)
					{
						this.ClientID =	int.Parse(oReader["ClientID"].ToString());
					}
					if(oReader["CategoryID"].ToString().Length > 0)
					{
						this.CategoryID =	int.Parse(oReader["CategoryID"].ToString());
					}
					if(oReader["CostCentreID"].ToString().Length > 0)
					{
						this.CostCentreID =	int.Parse(oReader["CostCentreID"].ToString());
					}
                    this.CostCentreCode = oReader["CostCentreCode"].ToString();
                    this.CostCentreName = oReader["CostCentreName"].ToString();

					this.JobPrefix = oReader["JobPrefix"].ToString();
					this.Name=oReader["Name"].ToString();

                    // Of the joined address, only Addr11, City1 and County1 are copied, so the
                    // other address properties stay empty after this call.
                    this.Addr11 = oReader["Addr11"].ToString();
                    this.City1 = oReader["City1"].ToString();
                    this.County1 = oReader["County1"].ToString();

                    this.Phone1 = oReader["Phone1"].ToString();
                    this.Phone2 = oReader["Phone2"].ToString();
                    this.Mobile1 = oReader["Mobile1"].ToString();
                    this.Mobile2 = oReader["Mobile2"].ToString();
                    this.Fax = oReader["Fax"].ToString();
                    this.Email1 = oReader["Email1"].ToString();
                    this.Email2 = oReader["Email2"].ToString();
                    this.Web = oReader["Web"].ToString();
                    this.Other1 = oReader["Other1"].ToString();
                    this.Other2 = oReader["Other2"].ToString();
					if(oReader["Contact1ID"].ToString().Length>0)
					{
						this.Contact1ID = int.Parse(oReader["Contact1ID"].ToString());
					}
					this.Contact1=oReader["Contact1"].ToString();
					this.Position1=oReader["Position1"].ToString();
					if(oReader["Contact2ID"].ToString().Length>0)
					{
						this.Contact2ID = int.Parse(oReader["Contact2ID"].ToString());
					}
					this.Contact2=oReader["Contact2"].ToString();
					this.Position2=oReader["Position2"].ToString();
					this.OtherRef = oReader["OtherRef"].ToString();
					if(oReader["AddrID1"].ToString().Length>0)
					{
						this.AddrID1 = int.Parse(oReader["AddrID1"].ToString());
					}
					if(oReader["AddrID2"].ToString().Length>0)
					{
						this.AddrID2 = int.Parse(oReader["AddrID2"].ToString());
					}
					if(oReader["AddrID3"].ToString().Length>0)
					{
						this.AddrID3 = int.Parse(oReader["AddrID3"].ToString());
					}
					if(oReader["OrgPartnerID"].ToString().Length>0)
					{
						this.OrgPartnerID = int.Parse(oReader["OrgPartnerID"].ToString());
					}
					this.OrgPartnerName=oReader["OrgPartnerName"].ToString();
					if(oReader["NominalID"].ToString().Length>0)
					{
						this.NominalID = int.Parse(oReader["NominalID"].ToString());
					}
					if(oReader["VATID"].ToString().Length>0)
					{
						this.VATID = int.Parse(oReader["VATID"].ToString());
					}
					this.VATCode=oReader["VATCode"].ToString();
					// The VAT rate here is the value stored on the job row when it was saved, read
					// through J.*.
					if(oReader["VATRate"].ToString().Length>0)
					{
						this.VATRate = Convert.ToDouble(oReader["VATRate"].ToString());
					}
					if(oReader["CreditTermsID"].ToString().Length>0)
					{
						this.CreditTermsID = int.Parse(oReader["CreditTermsID"].ToString());
					}
					// int.Parse throws on text that is not a whole number in int range; that
					// exception is not a SqlException, so it leaves the method.
					if(oReader["SettlementDays"].ToString().Length>0)
					{
						this.SettlementDays = int.Parse(oReader["SettlementDays"].ToString());
					}
					if(oReader["SettlementDisc"].ToString().Length>0)
					{
						this.SettlementDisc = Convert.ToDouble(oReader["SettlementDisc"].ToString());
					}
					if(oReader["WIPDiscID"].ToString().Length>0)
					{
						this.WIPDiscID = int.Parse(oReader["WIPDiscID"].ToString());
					}
					if(oReader["FeesLimit"].ToString().Length>0)
					{
						this.FeesLimit = Convert.ToDouble(oReader["FeesLimit"].ToString());
					}
					if(oReader["FeesBudget"].ToString().Length>0)
					{
						this.FeesBudget = Convert.ToDouble(oReader["FeesBudget"].ToString());
					}
					if(oReader["FeesBudgetDt"].ToString().Length>0)
					{
						this.FeesBudgetDt = Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
					}
					if(oReader["FeesProv"].ToString().Length>0)
					{
						this.FeesProv = Convert.ToDouble(oReader["FeesProv"].ToString());
					}
					if(oReader["FeesProvDt"].ToString().Length>0)
					{
						this.FeesProvDt = Convert.ToDateTime(oReader["FeesProvDt"].ToString());
					}
					if(oReader["WIPLimit"].ToString().Length>0)
					{
						this.WIPLimit = Convert.ToDouble(oReader["WIPLimit"].ToString());
					}
					if(oReader["WIPBudget"].ToString().Length>0)
					{
						this.WIPBudget = Convert.ToDouble(oReader["WIPBudget"].ToString());
					}
					if(oReader["WIPBudgetDt"].ToString().Length>0)
					{
						this.WIPBudgetDt = Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
					}
					if(oReader["WIPProv"].ToString().Length>0)
					{
						this.WIPProv = Convert.ToDouble(oReader["WIPProv"].ToString());
					}
					if(oReader["WIPProvDt"].ToString().Length>0)
					{
						this.WIPProvDt = Convert.ToDateTime(oReader["WIPProvDt"].ToString());
					}
					if(oReader["OfficeID"].ToString().Length>0)
					{
						this.OfficeID = int.Parse(oReader["OfficeID"].ToString());
					}
					this.OfficeDesc = oReader["OfficeDesc"].ToString();
					if(oReader["PartnerID"].ToString().Length>0)
					{
						this.PartnerID = int.Parse(oReader["PartnerID"].ToString());
					}
					this.PartnerName = oReader["PartnerName"].ToString();
					if(oReader["DeptID"].ToString().Length>0)
					{
						this.DeptID = int.Parse(oReader["DeptID"].ToString());
					}
					this.DeptDesc = oReader["DeptDesc"].ToString();
					if(oReader["ManagerID"].ToString().Length>0)
					{
						this.ManagerID = int.Parse(oReader["ManagerID"].ToString());
					}
					this.ManagerName = oReader["ManagerName"].ToString();
					if(oReader["LeadStaffID"].ToString().Length>0)
					{
						this.LeadStaffID = int.Parse(oReader["LeadStaffID"].ToString());
					}
					if(oReader["FirstJobDate"].ToString().Length>0)
					{
						this.FirstJobDate = Convert.ToDateTime(oReader["FirstJobDate"].ToString());
					}
					// Text columns are copied even when NULL, giving an empty string rather than
					// null, which keeps AddCharParameter working on a later save.
					this.Frequency = oReader["Frequency"].ToString();
					if(oReader["LastPostDate"].ToString().Length>0)
					{
						this.LastPostDate = Convert.ToDateTime(oReader["LastPostDate"].ToString());
					}
					this.PutOnHold = oReader["PutOnHold"].ToString();
					this.Password = oReader["Password"].ToString();
                    this.IncludeyearSequenceNo = oReader["IncludeyearSequenceNo"].ToString();
					// The reader is closed and the command disposed, but the connection stays
					// open; the next database method closes it before reopening.
					oReader.Close();
					objCommand.Dispose();
					return true;
				}
				else
				{
					// No matching row returns false, with the fields at their reset values and
					// ErrorMsg empty.
					objCommand.Dispose();
					return false;
				}
			}
			catch(System.Data.SqlClient.SqlException er)
			{
                // A SqlException is shown in a message box and saved to ErrorMsg, and false is
                // returned.
                MessageBox.Show(er.Message);
				this.ErrorMsg = er.Message.ToString();
                objCommand.Dispose();
				return false;
			}
			finally
			{
			}
        }

        public bool InsertData()
        {
            try
            {
                SqlDataReader oRead = null;
                // Reopening gives a connection with no reader or transaction left over from
                // earlier calls, which BeginTransaction needs.
                if (sqlConn.State == ConnectionState.Open)
                    sqlConn.Close();

                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                // A command on a connection with a pending transaction must be enlisted in that
                // transaction, or SqlClient refuses to run it.
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;

                // The column list and the VALUES list must stay in the same order and count.
                // Parameters are matched by name, so the order of the Add calls below does not
                // matter.
                objCommand.CommandText = "INSERT INTO RecurringJob (ClientID, CategoryID, JobPrefix, OtherRef, "
                + "Name, AddrID, AddrID1, AddrID2, AddrID3, Phone1, Phone2, Mobile1, Mobile2, Fax, Email1, Email2, "
                + "Web, Other1, Other2, Contact1ID, Contact1, Position1, Contact2ID, Contact2, Position2,"
                + "OrgPartnerID, NominalID, VATID, VATCode, VATRate, CreditTermsID, SettlementDays, SettlementDisc,"
                + "WIPDiscID, CostCentreID, FeesLimit, FeesBudget, FeesBudgetDt, FeesProv, FeesProvDt,"
                + "WIPLimit, WIPBudget, WIPBudgetDt, WIPProv, WIPProvDt,"
                + "OfficeID, PartnerID, DeptID, ManagerID, LeadStaffID,"
                + "Password, FirstJobDate, Frequency, LastPostDate, PutOnHold, "
                + "CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,IncludeyearSequenceNo) VALUES "
                + "(@ClientID, @CategoryID, @JobPrefix, @OtherRef, @Name, @AddrID, @AddrID1, @AddrID2, @AddrID3, "
                + "@Phone1, @Phone2,@Mobile1, @Mobile2, @Fax, @Email1, @Email2, @Web, @Other1, @Other2, @Contact1ID, @Contact1, @Position1, "
                + "@Contact2ID, @Contact2, @Position2,@OrgPartnerID, @NominalID, @VATID, @VATCode, @VATRate, @CreditTermsID, @SettlementDays, "
                + "@SettlementDisc, @WIPDiscID, @CostCentreID, @FeesLimit, @FeesBudget, @FeesBudgetDt, @FeesProv, @FeesProvDt,"
                + "@WIPLimit, @WIPBudget, @WIPBudgetDt, @WIPProv, @WIPProvDt,"
                + "@OfficeID, @PartnerID, @DeptID, @ManagerID, @LeadStaffID,"
                + "@Password, @FirstJobDate, @Frequency, @LastPostDate, @PutOnHold, "
                + "@CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn,@IncludeyearSequenceNo) SELECT @@IDENTITY AS ID";

                AddIntParameter(objCommand,	"@ClientID", ClientID);
				AddIntParameter(objCommand,	"@CategoryID", CategoryID);
				AddCharParameter(objCommand,	"@JobPrefix", JobPrefix);
				AddCharParameter(objCommand,	"@OtherRef", OtherRef);
				AddCharParameter(objCommand,	"@Name", Name);
                // AddrID is always written as 0; the three addresses go through AddrID1 to
                // AddrID3.
                AddIntParameter(objCommand, "@AddrID", 0);
                AddIntParameter(objCommand, "@AddrID1", AddrID1);
                AddIntParameter(objCommand,	"@AddrID2", AddrID2);
                AddIntParameter(objCommand, "@AddrID3", AddrID3);
                AddCharParameter(objCommand, "@Phone1", Phone1);
                AddCharParameter(objCommand, "@Phone2", Phone2);
                AddCharParameter(objCommand, "@Mobile1", Mobile1);
                AddCharParameter(objCommand, "@Mobile2", Mobile2);
                AddCharParameter(objCommand, "@Fax", Fax);
                AddCharParameter(objCommand, "@Email1", Email1);
                AddCharParameter(objCommand, "@Email2", Email2);
                AddCharParameter(objCommand, "@Web", Web);
                AddCharParameter(objCommand, "@Other1", Other1);
                AddCharParameter(objCommand, "@Other2", Other2);
				AddIntParameter(objCommand,	"@Contact1ID", Contact1ID);
				AddCharParameter(objCommand,	"@Contact1", Contact1);
				AddCharParameter(objCommand,	"@Position1", Position1);
				AddIntParameter(objCommand,	"@Contact2ID", Contact2ID);
				AddCharParameter(objCommand,	"@Contact2", Contact2);
				AddCharParameter(objCommand,	"@Position2", Position2);
				AddIntParameter(objCommand,	"@OrgPartnerID", OrgPartnerID);
				AddIntParameter(objCommand,	"@NominalID", NominalID);
				AddIntParameter(objCommand,	"@VATID", VATID);
				AddCharParameter(objCommand,	"@VATCode", VATCode);
				AddDblParameter(objCommand,	"@VATRate", VATRate);
				AddIntParameter(objCommand,	"@CreditTermsID", CreditTermsID);
				AddIntParameter(objCommand,	"@SettlementDays", SettlementDays);
				AddDblParameter(objCommand,	"@SettlementDisc", SettlementDisc);
				AddIntParameter(objCommand,	"@WIPDiscID", WIPDiscID);
				AddIntParameter(objCommand,	"@CostCentreID", CostCentreID);
				AddDblParameter(objCommand,	"@FeesLimit", FeesLimit);
				AddDblParameter(objCommand,	"@FeesBudget", FeesBudget);
				AddDateParameter(objCommand,	"@FeesBudgetDt", FeesBudgetDt);
				AddDblParameter(objCommand,	"@FeesProv", FeesProv);
				AddDateParameter(objCommand,	"@FeesProvDt", FeesProvDt);
				AddDblParameter(objCommand,	"@WIPLimit", WIPLimit);
				AddDblParameter(objCommand,	"@WIPBudget", WIPBudget);
				AddDateParameter(objCommand,	"@WIPBudgetDt", WIPBudgetDt);
				AddDblParameter(objCommand,	"@WIPProv", WIPProv);
				AddDateParameter(objCommand,	"@WIPProvDt", WIPProvDt);
				AddIntParameter(objCommand,	"@OfficeID", OfficeID);
				AddIntParameter(objCommand,	"@PartnerID", PartnerID);
				AddIntParameter(objCommand,	"@DeptID", DeptID);
				AddIntParameter(objCommand,	"@ManagerID", ManagerID);
				AddIntParameter(objCommand,	"@LeadStaffID", LeadStaffID);
				AddCharParameter(objCommand,	"@Password", Password);
				AddDateParameter(objCommand,	"@FirstJobDate", FirstJobDate);
				AddCharParameter(objCommand,	"@Frequency", Frequency);
				AddDateParameter(objCommand,	"@LastPostDate", LastPostDate);
				AddCharParameter(objCommand,	"@PutOnHold", PutOnHold);
				AddIntParameter(objCommand,"@CreatedBy", UserID);
				// CreatedOn and LastChangedOn come from the caller, and unset values are stored as
				// NULL by AddDateParameter.
				AddDateParameter(objCommand,"@CreatedOn", CreatedOn);
				AddIntParameter(objCommand,"@LastChangedBy", UserID);
				AddDateParameter(objCommand,"@LastChangedOn", LastChangedOn);
                AddCharParameter(objCommand, "@IncludeyearSequenceNo", IncludeyearSequenceNo);
                // ExecuteReader runs the INSERT and returns the result of the trailing SELECT.
                // @@IDENTITY reports the last identity value created on this connection in any
                // scope.
                oRead = objCommand.ExecuteReader();
                if (oRead.Read())
                {
                    // If no row came back, ID keeps the value it had before the call.
                    this.ID = Convert.ToInt32(oRead["ID"]);
                }
				
                // The reader must be closed before Commit, since the connection cannot carry out
                // the commit while a reader is open on it.
                oRead.Close();
				objTransaction.Commit();
				sqlConn.Close();
				objCommand.Dispose();
				return true;
            }
            catch(System.Data.SqlClient.SqlException er)
            {
                this.ErrorMsg = er.Message.ToString();
                // A transaction's Connection is null once it has committed or rolled back. This
                // test therefore skips a finished transaction, including one left from an earlier
                // call when the failure came before BeginTransaction.
                if (objTransaction != null && objTransaction.Connection != null)
                    objTransaction.Rollback();
                if (objCommand != null)
                    objCommand.Dispose();
                sqlConn.Close();
                return false;
            }
            finally

            {
            }
        }
		
        /// <summary>
        /// Rewrites the row whose key is ID with the current property values, inside a transaction.
        /// ClientID, AddrID, CreatedBy and CreatedOn are not in the SET list, so they never change
        /// here. The affected row count is not checked, so an ID that matches no row still returns
        /// true. A SqlException stores the message, rolls back and returns false.
        /// </summary>
        public bool UpdateData()
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open)
                    sqlConn.Close();

                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;
				
				// SET clauses and parameters are matched by name; every @name in this text needs
				// its Add call below, or the command fails.
				objCommand.CommandText = "UPDATE RecurringJob Set "
					+ "CategoryID = @CategoryID, JobPrefix = @JobPrefix, Name = @Name, OtherRef = @OtherRef, AddrID1 = @AddrID1, AddrID2 = @AddrID2, AddrID3 = @AddrID3,"
                    + "Phone1 = @Phone1, Phone2 = @Phone2, Mobile1 = @Mobile1, Mobile2 = @Mobile2, Fax = @Fax, Email1 = @Email1, Email2 = @Email2, Web = @Web, "
                    + "Other1 = @Other1, Other2 = @Other2, Contact1ID = @Contact1ID, "
					+ "Contact1 = @Contact1, Position1 = @Position1, Contact2ID = @Contact2ID, Contact2 = @Contact2, Position2 = @Position2, OrgPartnerID = @OrgPartnerID,"
					+ "CostCentreID = @CostCentreID, NominalID = @NominalID, VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, "
					+ "CreditTermsID = @CreditTermsID, SettlementDays = @SettlementDays, SettlementDisc = @SettlementDisc, WIPDiscID = @WIPDiscID, "
					+ "FeesLimit = @FeesLimit, FeesBudget = @FeesBudget, FeesBudgetDt = @FeesBudgetDt, FeesProv = @FeesProv, FeesProvDt = @FeesProvDt, "
					+ "WIPLimit = @WIPLimit, WIPBudget = @WIPBudget, WIPBudgetDt = @WIPBudgetDt, WIPProv = @WIPProv, WIPProvDt = @WIPProvDt, "
					+ "OfficeID = @OfficeID, PartnerID = @PartnerID, DeptID = @DeptID, ManagerID	= @ManagerID, LeadStaffID = @LeadStaffID,"
					+ "Password = @Password, Frequency = @Frequency, "
					+ "FirstJobDate = @FirstJobDate, LastPostDate = @LastPostDate, "
					+ "PutOnHold = @PutOnHold, "
					+ "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,"
					+ "IncludeyearSequenceNo=@IncludeyearSequenceNo "
					+ "Where ID = @ID";

                // @ID picks the row to change, so ID must hold the key loaded by FetchData or
                // assigned by InsertData.
                AddIntParameter(objCommand, "@ID", ID);
                AddIntParameter(objCommand, "@CategoryID", CategoryID);
                AddCharParameter(objCommand, "@JobPrefix", JobPrefix);
                AddCharParameter(objCommand, "@Name", Name);
                AddCharParameter(objCommand, "@OtherRef", OtherRef);
                AddIntParameter(objCommand, "@AddrID1", AddrID1);
                AddIntParameter(objCommand, "@AddrID2", AddrID2);
                AddIntParameter(objCommand, "@AddrID3", AddrID3);
                AddCharParameter(objCommand, "@Phone1", Phone1);
                AddCharParameter(objCommand, "@Phone2", Phone2);
                AddCharParameter(objCommand, "@Mobile1", Mobile1);
                AddCharParameter(objCommand, "@Mobile2", Mobile2);
                AddCharParameter(objCommand, "@Fax", Fax);
                AddCharParameter(objCommand, "@Email1", Email1);
                AddCharParameter(objCommand, "@Email2", Email2);
                AddCharParameter(objCommand, "@Web", Web);
                AddCharParameter(objCommand, "@Other1", Other1);
                AddCharParameter(objCommand, "@Other2", Other2);
                AddIntParameter(objCommand, "@Contact1ID", Contact1ID);
                AddCharParameter(objCommand, "@Contact1", Contact1);
                AddCharParameter(objCommand, "@Position1", Position1);
                AddIntParameter(objCommand, "@Contact2ID", Contact2ID);
                AddCharParameter(objCommand, "@Contact2", Contact2);
                AddCharParameter(objCommand, "@Position2", Position2);
                AddIntParameter(objCommand, "@OrgPartnerID", OrgPartnerID);
                AddIntParameter(objCommand, "@CostCentreID", CostCentreID);
                AddIntParameter(objCommand, "@NominalID", NominalID);
                AddIntParameter(objCommand, "@VATID", VATID);
                AddCharParameter(objCommand, "@VATCode", VATCode);
                AddDblParameter(objCommand, "@VATRate", VATRate);
                AddIntParameter(objCommand, "@CreditTermsID", CreditTermsID);
                AddIntParameter(objCommand, "@SettlementDays", SettlementDays);
                AddDblParameter(objCommand, "@SettlementDisc", SettlementDisc);
                AddIntParameter(objCommand, "@WIPDiscID", WIPDiscID);
                AddDblParameter(objCommand, "@FeesLimit", FeesLimit);
                AddDblParameter(objCommand, "@FeesBudget", FeesBudget);
                AddDateParameter(objCommand, "@FeesBudgetDt", FeesBudgetDt);
                AddDblParameter(objCommand, "@FeesProv", FeesProv);
                AddDateParameter(objCommand, "@FeesProvDt", FeesProvDt);
                AddDblParameter(objCommand, "@WIPLimit", WIPLimit);
                AddDblParameter(objCommand, "@WIPBudget", WIPBudget);
                AddDateParameter(objCommand, "@WIPBudgetDt", WIPBudgetDt);
                AddDblParameter(objCommand, "@WIPProv", WIPProv);
                AddDateParameter(objCommand, "@WIPProvDt", WIPProvDt);
                AddIntParameter(objCommand, "@OfficeID", OfficeID);
                AddIntParameter(objCommand, "@PartnerID", PartnerID);
                AddIntParameter(objCommand, "@DeptID", DeptID);
                AddIntParameter(objCommand, "@ManagerID", ManagerID);
                AddIntParameter(objCommand, "@LeadStaffID", LeadStaffID);
                AddCharParameter(objCommand, "@Password", Password);
                AddDateParameter(objCommand, "@FirstJobDate", FirstJobDate);
                AddCharParameter(objCommand, "@Frequency", Frequency);
                AddDateParameter(objCommand, "@LastPostDate", LastPostDate);
                AddCharParameter(objCommand, "@PutOnHold", PutOnHold);
                // LastChangedBy takes UserID, which InitDatabaseFields resets to 0, so it has to
                // be set again after a fetch.
                AddIntParameter(objCommand,"@LastChangedBy", UserID);
				AddDateParameter(objCommand,"@LastChangedOn", LastChangedOn);
                AddCharParameter(objCommand, "@IncludeyearSequenceNo", IncludeyearSequenceNo);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();
                objTransaction.Commit();
                objCommand.Dispose();
                sqlConn.Close();
                return true;
            }
            catch(System.Data.SqlClient.SqlException er)
            {
                this.ErrorMsg = er.Message.ToString();
                if (objTransaction != null && objTransaction.Connection != null)
                    objTransaction.Rollback();
                if (objCommand != null)
                    objCommand.Dispose();
                sqlConn.Close();
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Deletes the job row and then up to three Address rows in one transaction, so either
        /// every deletion stands or, on any exception, none do. Only address keys above 0 are
        /// deleted, and 0 or a negative key is skipped. The keys come from the arguments, not this
        /// object's fields, so the caller supplies them. Unlike the other write methods, it catches
        /// every exception and stores the full exception text.
        /// </summary>
        public bool DeleteData(int intJobID, int intAddressID1, int intAddressID2, int intAddressID3)
        {
            try
            {
                if (sqlConn.State == ConnectionState.Open)
                    sqlConn.Close();

                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;
                objCommand.CommandText = "DELETE FROM RecurringJob WHERE ID = @ID";

                // @ID takes intJobID, not the ID property.
                AddIntParameter(objCommand, "@ID", intJobID);
                objCommand.ExecuteNonQuery();
                // Parameters are cleared after each statement so the next statement carries only
                // its own @ID.
                objCommand.Parameters.Clear();
                // Now delete address also, so that if we try to add new job using same name it is allowed.
                if(intAddressID1>0)
                {
                    objCommand.CommandText = "DELETE FROM Address WHERE ID = @ID";

                    AddIntParameter(objCommand, "@ID", intAddressID1);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                if(intAddressID2>0)
                {
                    objCommand.CommandText = "DELETE FROM Address WHERE ID = @ID";

                    AddIntParameter(objCommand, "@ID", intAddressID2);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                if(intAddressID3>0)
                {
                    objCommand.CommandText = "DELETE FROM Address WHERE ID = @ID";

                    AddIntParameter(objCommand, "@ID", intAddressID3);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                // Commit comes only after every delete has run, so a failure in any address delete
                // rolls back the job delete as well.
                objTransaction.Commit();
                objCommand.Dispose();
                sqlConn.Close();
                return true;
            }
            catch(System.Exception er)
            {
                // Writes the backing field directly; the effect is the same as setting ErrorMsg,
                // with the whole exception text.
                this.strErrMsg = er.ToString();
                if (objTransaction != null && objTransaction.Connection != null)
                    objTransaction.Rollback();
                if (objCommand != null)
                    objCommand.Dispose();
                sqlConn.Close();
                return false;
            }
        }

        public bool IsJobDeletable(int intJobID)
        {
            return true;
        }

        /// <summary>
        /// Fills this object with default values from the JobMandatory table after
        /// InitDatabaseFields has cleared everything except ID. The query has no WHERE clause, so
        /// the first row returned is used and any others are ignored. Lookup names come from left
        /// joins, and the table's single Phone, Mobile and EMail columns fill Phone1, Mobile1 and
        /// Email1. Returns true when a row exists, and false when none does or a SqlException
        /// occurs.
        /// </summary>
        public bool FetchJobDefaultData()
        {
            InitDatabaseFields();

            strSQL = "SELECT J.CategoryID,J.OrgPartnerID,J.StartDate,J.NominalID,J.VATID,";
            strSQL = strSQL + "J.CreditTermsID,J.SettlementDays,J.SettlementDisc,J.WIPDiscID,";
            strSQL = strSQL + "J.FeesLimit,J.FeesBudget,J.FeesBudgetDt,J.FeesProv,J.FeesProvDt,J.WIPLimit,J.WIPBudget,";
            strSQL = strSQL + "J.WIPBudgetDt,J.WIPProv,J.WIPProvDt,J.OfficeID,J.PartnerID,J.DeptID,J.ManagerID,J.LeadStaffID,";
            strSQL = strSQL + "J.Addr11,J.Addr12,J.Addr13,J.Addr14,J.City1,J.County1,J.Country1,J.PostCode1,";
            strSQL = strSQL + "J.Addr21,J.Addr22,J.Addr23,J.Addr24,J.City2,J.County2,J.Country2,J.PostCode2,";
            strSQL = strSQL + "J.Addr31,J.Addr32,J.Addr33,J.Addr34,J.City3,J.County3,J.Country3,J.PostCode3,";
            strSQL = strSQL + "J.Phone,J.Mobile,J.Fax,J.Email,J.Web, ";
            strSQL = strSQL + "JC.Description as CategoryDesc, OP.Name as OrgPartnerName, NA.Code as NominalCode, ";
            // VatCode and VatRate are aliased without AS. Reading them below as VATCode and
            // VATRate still works through the reader's case-insensitive name fallback.
            strSQL = strSQL + "VR.Code VatCode, VR.Rate VatRate, CT.Description as CreditTerms, WD.Discount as WIPDisc,  ";
            strSQL = strSQL + "O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, ";
            strSQL = strSQL + "SM.Name as ManagerName, LS.Name as LeadStaffName ";
            // Left joins keep the defaults row even when a lookup key points at nothing; the
            // matching name then reads as empty text.
            strSQL = strSQL + "FROM JobMandatory J Left Join JobCategory JC on J.CategoryID = JC.ID Left join STAFF OP on J.OrgPartnerID =";
            strSQL = strSQL + "OP.ID Left Join NominalAnalysis NA on J.NominalID = NA.ID ";
            strSQL = strSQL + "Left Join VATRate VR on J.VATID = VR.ID Left Join CreditTerms CT on J.CreditTermsID = CT.ID ";
            strSQL = strSQL + "Left Join WIPDiscount WD on J.WIPDiscID = WD.ID Left Join Office O on J.OfficeID = O.ID ";
            strSQL = strSQL + "Left Join Staff SP on J.PartnerID = SP.ID Left Join Department D on J.DeptID = D.ID ";
            strSQL = strSQL + "Left Join Staff SM on J.ManagerID = SM.ID Left Join Staff LS on J.LeadStaffID = LS.ID ";

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != ConnectionState.Closed)
				{
					objCommand.Connection.Close();
				}
				objCommand.Connection.Open();
				oReader = objCommand.ExecuteReader();

				if (oReader.Read())
				{
					// Numeric and date columns are parsed only when their text is non-empty, so
					// NULL defaults keep the 0 or DateTime.MinValue from InitDatabaseFields.
					if(oReader["CategoryID"].ToString().Length > 0)
					{
						CategoryID =	int.Parse(oReader["CategoryID"].ToString());
					}
					if(oReader["OrgPartnerID"].ToString().Length > 0)
					{
						OrgPartnerID = int.Parse(oReader["OrgPartnerID"].ToString());
					}
					OrgPartnerName=oReader["OrgPartnerName"].ToString();
					if(oReader["NominalID"].ToString().Length>0)
					{
						NominalID = int.Parse(oReader["NominalID"].ToString());
					}
					if(oReader["VATID"].ToString().Length>0)
					{
						VATID = int.Parse(oReader["VATID"].ToString());
					}
					VATCode=oReader["VATCode"].ToString();
					if(oReader["VATRate"].ToString().Length>0)
					{
						VATRate = Convert.ToDouble(oReader["VATRate"].ToString());
					}
					if(oReader["CreditTermsID"].ToString().Length>0)
					{
						CreditTermsID = int.Parse(oReader["CreditTermsID"].ToString());
					}
					if(oReader["SettlementDays"].ToString().Length>0)
					{
						SettlementDays = int.Parse(oReader["SettlementDays"].ToString());
					}
					if(oReader["SettlementDisc"].ToString().Length>0)
					{
						SettlementDisc = Convert.ToDouble(oReader["SettlementDisc"].ToString());
					}
					if(oReader["WIPDiscID"].ToString().Length>0)
					{
						WIPDiscID = int.Parse(oReader["WIPDiscID"].ToString());
					}
					if(oReader["FeesLimit"].ToString().Length>0)
					{
						FeesLimit = Convert.ToDouble(oReader["FeesLimit"].ToString());
					}
					if(oReader["FeesBudget"].ToString().Length>0)
					{
						FeesBudget = Convert.ToDouble(oReader["FeesBudget"].ToString());
					}
					if(oReader["FeesBudgetDt"].ToString().Length>0)
					{
						FeesBudgetDt = Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
					}
					if(oReader["FeesProv"].ToString().Length>0)
					{
						FeesProv = Convert.ToDouble(oReader["FeesProv"].ToString());
					}
					if(oReader["FeesProvDt"].ToString().Length>0)
					{
						FeesProvDt = Convert.ToDateTime(oReader["FeesProvDt"].ToString());
					}
					if(oReader["WIPLimit"].ToString().Length>0)
					{
						WIPLimit = Convert.ToDouble(oReader["WIPLimit"].ToString());
					}
					if(oReader["WIPBudget"].ToString().Length>0)
					{
						WIPBudget = Convert.ToDouble(oReader["WIPBudget"].ToString());
					}
					if(oReader["WIPBudgetDt"].ToString().Length>0)
					{
						WIPBudgetDt = Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
					}
					if(oReader["WIPProv"].ToString().Length>0)
					{
						WIPProv = Convert.ToDouble(oReader["WIPProv"].ToString());
					}
					if(oReader["WIPProvDt"].ToString().Length>0)
					{
						WIPProvDt = Convert.ToDateTime(oReader["WIPProvDt"].ToString());
					}
					if(oReader["OfficeID"].ToString().Length>0)
					{
						OfficeID = int.Parse(oReader["OfficeID"].ToString());
					}
					OfficeDesc = oReader["OfficeDesc"].ToString();
					if(oReader["PartnerID"].ToString().Length>0)
					{
						PartnerID = int.Parse(oReader["PartnerID"].ToString());
					}
					PartnerName = oReader["PartnerName"].ToString();
					if(oReader["DeptID"].ToString().Length>0)
					{
						DeptID = int.Parse(oReader["DeptID"].ToString());
					}
					DeptDesc = oReader["DeptDesc"].ToString();
					if(oReader["ManagerID"].ToString().Length>0)
					{
						ManagerID = int.Parse(oReader["ManagerID"].ToString());
					}
					ManagerName = oReader["ManagerName"].ToString();
					if(oReader["LeadStaffID"].ToString().Length>0)
					{
						LeadStaffID = int.Parse(oReader["LeadStaffID"].ToString());
					}
					// Unlike FetchData, this copies all three address blocks, straight from
					// JobMandatory columns.
					Addr11 = oReader["Addr11"].ToString();
					Addr12 = oReader["Addr12"].ToString();
					Addr13 = oReader["Addr13"].ToString();
					Addr14 = oReader["Addr14"].ToString();
					City1= oReader["City1"].ToString();
					County1= oReader["County1"].ToString();
					Country1 = oReader["Country1"].ToString();
					PostCode1 = oReader["PostCode1"].ToString();
					Addr21 = oReader["Addr21"].ToString();
					Addr22 = oReader["Addr22"].ToString();
					Addr23 = oReader["Addr23"].ToString();
					Addr24 = oReader["Addr24"].ToString();
					City2= oReader["City2"].ToString();
					County2= oReader["County2"].ToString();
					Country2 = oReader["Country2"].ToString();
					PostCode2 = oReader["PostCode2"].ToString();
					Addr31 = oReader["Addr31"].ToString();
					Addr32 = oReader["Addr32"].ToString();
					Addr33 = oReader["Addr33"].ToString();
					Addr34 = oReader["Addr34"].ToString();
					City3= oReader["City3"].ToString();
					County3= oReader["County3"].ToString();
					Country3 = oReader["Country3"].ToString();
					PostCode3 = oReader["PostCode3"].ToString();
					// The single default phone, mobile and email values go into the first slot of
					// each pair, so Phone2, Mobile2 and Email2 stay empty.
					Phone1=oReader["Phone"].ToString();
					Mobile1= oReader["Mobile"].ToString();
					Fax= oReader["Fax"].ToString();
					Email1 = oReader["EMail"].ToString();
					Web = oReader["Web"].ToString();
					// The connection is left open here, as in FetchData.
					oReader.Close();
					objCommand.Dispose();
					return true;
				}
				else
				{
					objCommand.Dispose();
					return false;
				}
			}
			catch(System.Data.SqlClient.SqlException er)
			{
				this.ErrorMsg = er.Message.ToString();
				objCommand.Dispose();
				return false;
			}
        }
        /// <summary>
        /// Reads the requirement flags from the first JobMandatory row into the Mandatory
        /// properties. InitMandatoryVariables first sets all of them to "No", and each column with
        /// non-empty text replaces its flag with the stored text, so NULL means not required.
        /// Returns true whether or not a row exists; only a SqlException gives false.
        /// </summary>
        public bool FetchJobMandatoryData()
        {
            InitMandatoryVariables();
            // Key-based columns carry "ID" in their names, such as CategoryIDMandatory and
            // OfficeIDMandatory, while the properties drop it; CategoryIDMandatory feeds
            // JobTypeMandatory.
            strSQL = "SELECT J.CategoryIDMandatory,J.OrgPartnerIDMandatory,J.StartDateMandatory,";
            strSQL = strSQL + "J.NominalIDMandatory,J.VATIDMandatory,J.CreditTermsIDMandatory,";
            strSQL = strSQL + "J.SettlementDaysMandatory,J.SettlementDiscMandatory,J.WIPDiscIDMandatory,";
            strSQL = strSQL + "J.FeesLimitMandatory,J.FeesBudgetMandatory,J.FeesBudgetDtMandatory,J.FeesProvMandatory,J.FeesProvDtMandatory,J.WIPLimitMandatory,";
            strSQL = strSQL + "J.WIPBudgetMandatory,J.WIPBudgetDtMandatory, J.WIPProvMandatory,J.WIPProvDtMandatory,J.OfficeIDMandatory,";
            strSQL = strSQL + "J.PartnerIDMandatory,J.DeptIDMandatory,J.ManagerIDMandatory,J.LeadStaffIDMandatory,J.Addr11Mandatory,";
            strSQL = strSQL + "J.Addr12Mandatory,J.Addr13Mandatory,J.Addr14Mandatory,J.City1Mandatory,J.County1Mandatory,J.Country1Mandatory,";
            strSQL = strSQL + "J.PostCode1Mandatory,J.Addr21Mandatory,J.Addr22Mandatory,J.Addr23Mandatory,J.Addr24Mandatory,J.City2Mandatory,";
            strSQL = strSQL + "J.County2Mandatory,J.Country2Mandatory,J.PostCode2Mandatory,J.Addr31Mandatory,J.Addr32Mandatory,J.Addr33Mandatory,";
            strSQL = strSQL + "J.Addr34Mandatory,J.City3Mandatory,J.County3Mandatory,J.Country3Mandatory,J.PostCode3Mandatory,J.PhoneMandatory,";
            strSQL = strSQL + "J.MobileMandatory,J.FaxMandatory,J.EmailMandatory,J.WebMandatory";
            strSQL = strSQL + " FROM JobMandatory J";
            
            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != ConnectionState.Closed)
				{
					objCommand.Connection.Close();
				}
				objCommand.Connection.Open();
				oReader = objCommand.ExecuteReader();

                if(oReader.Read())
				{
					// Stored text is copied unchanged. This class sets only the default "No" and
					// does not check the values the table holds.
					if(oReader["CategoryIDMandatory"].ToString().Length>0)
					{
						JobTypeMandatory =oReader["CategoryIDMandatory"].ToString();
					}
					if(oReader["OrgPartnerIDMandatory"].ToString().Length>0)
					{
						OrgPartnerMandatory =oReader["OrgPartnerIDMandatory"].ToString();
					}
					if(oReader["NominalIDMandatory"].ToString().Length>0)
					{
						NominalMandatory =oReader["NominalIDMandatory"].ToString();
					}
					if(oReader["VATIDMandatory"].ToString().Length>0)
					{
						VATMandatory =oReader["VATIDMandatory"].ToString();
					}
					if(oReader["CreditTermsIDMandatory"].ToString().Length>0)
					{
						CreditTermsMandatory =oReader["CreditTermsIDMandatory"].ToString();
					}
					if(oReader["SettlementDaysMandatory"].ToString().Length>0)
					{
						SettlementDaysMandatory =oReader["SettlementDaysMandatory"].ToString();
					}
					if(oReader["SettlementDiscMandatory"].ToString().Length>0)
					{
						SettlementDiscMandatory =oReader["SettlementDiscMandatory"].ToString();
					}
					if(oReader["WIPDiscIDMandatory"].ToString().Length>0)
					{
						WIPDiscMandatory =oReader["WIPDiscIDMandatory"].ToString();
					}
					if(oReader["FeesLimitMandatory"].ToString().Length>0)
					{
						FeesLimitMandatory =oReader["FeesLimitMandatory"].ToString();
					}
					if(oReader["FeesBudgetMandatory"].ToString().Length>0)
					{
						FeesBudgetMandatory =oReader["FeesBudgetMandatory"].ToString();
					}
					if(oReader["FeesBudgetDtMandatory"].ToString().Length>0)
					{
						FeesBudgetDtMandatory =oReader["FeesBudgetDtMandatory"].ToString();
					}

					if(oReader["FeesProvMandatory"].ToString().Length>0)
					{
						FeesProvMandatory =oReader["FeesProvMandatory"].ToString();
					}
					if(oReader["FeesProvDtMandatory"].ToString().Length>0)
					{
						FeesProvDtMandatory =oReader["FeesProvDtMandatory"].ToString();
					}
					
					if(oReader["WIPLimitMandatory"].ToString().Length>0)
					{
						WIPLimitMandatory =oReader["WIPLimitMandatory"].ToString();
					}
					if(oReader["WIPBudgetMandatory"].ToString().Length>0)
					{
						WIPBudgetMandatory =oReader["WIPBudgetMandatory"].ToString();
					}
					if(oReader["WIPBudgetDtMandatory"].ToString().Length>0)
					{
						WIPBudgetDtMandatory =oReader["WIPBudgetDtMandatory"].ToString();
					}
					if(oReader["WIPProvMandatory"].ToString().Length>0)
					{
						WIPProvMandatory =oReader["WIPProvMandatory"].ToString();
					}
					if(oReader["WIPProvDtMandatory"].ToString().Length>0)
					{
						WIPProvDtMandatory =oReader["WIPProvDtMandatory"].ToString();
					}
					if(oReader["OfficeIDMandatory"].ToString().Length>0)
					{
						OfficeMandatory =oReader["OfficeIDMandatory"].ToString();
					}
					if(oReader["PartnerIDMandatory"].ToString().Length>0)
					{
						PartnerMandatory =oReader["PartnerIDMandatory"].ToString();
					}
					if(oReader["DeptIDMandatory"].ToString().Length>0)
					{
						DeptMandatory =oReader["DeptIDMandatory"].ToString();
					}
					if(oReader["ManagerIDMandatory"].ToString().Length>0)
					{
						ManagerMandatory =oReader["ManagerIDMandatory"].ToString();
					}
					if(oReader["LeadStaffIDMandatory"].ToString().Length>0)
					{
						LeadStaffMandatory =oReader["LeadStaffIDMandatory"].ToString();
					}
					if(oReader["Addr11Mandatory"].ToString().Length>0)
					{
						Addr11Mandatory =oReader["Addr11Mandatory"].ToString();
					}
					if(oReader["Addr12Mandatory"].ToString().Length>0)
					{
						Addr12Mandatory =oReader["Addr12Mandatory"].ToString();
					}
					if(oReader["Addr13Mandatory"].ToString().Length>0)
					{
						Addr13Mandatory =oReader["Addr13Mandatory"].ToString();
					}
					if(oReader["Addr14Mandatory"].ToString().Length>0)
					{
						Addr14Mandatory =oReader["Addr14Mandatory"].ToString();
					}
					if(oReader["City1Mandatory"].ToString().Length>0)
					{
						City1Mandatory =oReader["City1Mandatory"].ToString();
					}
					if(oReader["County1Mandatory"].ToString().Length>0)
					{
						County1Mandatory =oReader["County1Mandatory"].ToString();
					}
					if(oReader["Country1Mandatory"].ToString().Length>0)
					{
						Country1Mandatory =oReader["Country1Mandatory"].ToString();
					}
					if(oReader["PostCode1Mandatory"].ToString().Length>0)
					{
						PostCode1Mandatory =oReader["PostCode1Mandatory"].ToString();
					}
					if(oReader["Addr21Mandatory"].ToString().Length>0)
					{
						Addr21Mandatory =oReader["Addr21Mandatory"].ToString();
					}
					if(oReader["Addr22Mandatory"].ToString().Length>0)
					{
						Addr22Mandatory =oReader["Addr22Mandatory"].ToString();
					}
					if(oReader["Addr23Mandatory"].ToString().Length>0)
					{
						Addr23Mandatory =oReader["Addr23Mandatory"].ToString();
					}
					if(oReader["Addr24Mandatory"].ToString().Length>0)
					{
						Addr24Mandatory =oReader["Addr24Mandatory"].ToString();
					}
					if(oReader["City2Mandatory"].ToString().Length>0)
					{
						City2Mandatory =oReader["City2Mandatory"].ToString();
					}
					if(oReader["County2Mandatory"].ToString().Length>0)
					{
						County2Mandatory =oReader["County2Mandatory"].ToString();
					}
					if(oReader["Country2Mandatory"].ToString().Length>0)
					{
						Country2Mandatory =oReader["Country2Mandatory"].ToString();
					}
					if(oReader["PostCode2Mandatory"].ToString().Length>0)
					{
						PostCode2Mandatory =oReader["PostCode2Mandatory"].ToString();
					}
					if(oReader["Addr31Mandatory"].ToString().Length>0)
					{
						Addr31Mandatory =oReader["Addr31Mandatory"].ToString();
					}
					if(oReader["Addr32Mandatory"].ToString().Length>0)
					{
						Addr32Mandatory =oReader["Addr32Mandatory"].ToString();
					}
					if(oReader["Addr33Mandatory"].ToString().Length>0)
					{
						Addr33Mandatory =oReader["Addr33Mandatory"].ToString();
					}
					if(oReader["Addr34Mandatory"].ToString().Length>0)
					{
						Addr34Mandatory =oReader["Addr34Mandatory"].ToString();
					}
					if(oReader["City3Mandatory"].ToString().Length>0)
					{
						City3Mandatory =oReader["City3Mandatory"].ToString();
					}
					if(oReader["County3Mandatory"].ToString().Length>0)
					{
						County3Mandatory =oReader["County3Mandatory"].ToString();
					}
					if(oReader["Country3Mandatory"].ToString().Length>0)
					{
						Country3Mandatory =oReader["Country3Mandatory"].ToString();
					}
					if(oReader["PostCode3Mandatory"].ToString().Length>0)
					{
						PostCode3Mandatory =oReader["PostCode3Mandatory"].ToString();
					}
					if(oReader["PhoneMandatory"].ToString().Length>0)
					{
						PhoneMandatory =oReader["PhoneMandatory"].ToString();
					}
					if(oReader["MobileMandatory"].ToString().Length>0)
					{
						MobileMandatory =oReader["MobileMandatory"].ToString();
					}
					if(oReader["FaxMandatory"].ToString().Length>0)
					{
						FaxMandatory =oReader["FaxMandatory"].ToString();
					}
					if(oReader["EmailMandatory"].ToString().Length>0)
					{
						// The test reads EmailMandatory and the assignment reads EMailMandatory;
						// both resolve to one column through the reader's case-insensitive name
						// fallback.
						EmailMandatory =oReader["EMailMandatory"].ToString();
					}
					if(oReader["WebMandatory"].ToString().Length>0)
					{
						WebMandatory =oReader["WebMandatory"].ToString();
					}
					
					oReader.Close();
					objCommand.Dispose();
				}
				else
				{
					objCommand.Dispose();
				}
				// Reached with or without a row, so true means only that the query ran.
				return true;
			}
			catch(System.Data.SqlClient.SqlException er)
			{
				this.ErrorMsg = er.Message.ToString();
				objCommand.Dispose();
				return false;
			}
        }

        /// <summary>
        /// Returns the Name of the Staff row with the given ID, or an empty string when there is
        /// none. The loop keeps the last row read. It has no catch block, so database errors go to
        /// the caller, and it leaves the connection open.
        /// </summary>
        private string GetStaffName(int iStaffID)
		{
			string strName="";
			strSQL = "SELECT Name from Staff ";
			strSQL = strSQL + "where ID = @ID ";

			objCommand = new SqlCommand(strSQL, sqlConn);
			// Closing first lets Open succeed even though the calling GetPartner has just left the
			// connection open.
			if (objCommand.Connection.State != ConnectionState.Closed)
			{
				objCommand.Connection.Close();
			}
		
			objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			objCommand.Parameters["@ID"].Value = iStaffID;
			objCommand.Connection.Open();
			oReader = objCommand.ExecuteReader();

			while (oReader.Read())
			{
				strName=oReader["Name"].ToString();
			}
			oReader.Close();
			objCommand.Dispose();
			return strName;
        }

        /// <summary>
        /// Like GetStaffName but returns code and name, each trimmed and joined by four spaces.
        /// Code "P01 " and name "Partner" give "P01    Partner". With no matching row the result
        /// stays an empty string, not four spaces.
        /// </summary>
        private string GetStaffCodeAndName(int iStaffID)
		{
			string strName="";
            string strCode = "";
            string strCodeName = "";
			strSQL = "SELECT Code, Name from Staff ";
			strSQL = strSQL + "where ID = @ID ";

			objCommand = new SqlCommand(strSQL, sqlConn);
			if (objCommand.Connection.State != ConnectionState.Closed)
			{
				objCommand.Connection.Close();
			}
		
			objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			objCommand.Parameters["@ID"].Value = iStaffID;
			objCommand.Connection.Open();
			oReader = objCommand.ExecuteReader();

			while (oReader.Read())
			{
				strCode = oReader["Code"].ToString();
				strName = oReader["Name"].ToString();
                strCodeName = strCode.Trim() + "    " + strName.Trim();
			}
			oReader.Close();
			objCommand.Dispose();
			return strCodeName;
        }

        /// <summary>
        /// Reads the PartnerID recorded on the Staff row for intStaffID, then returns that
        /// partner's name through GetStaffName. A missing staff row or a NULL PartnerID leaves the
        /// key at 0, and the lookup for 0 returns an empty string unless Staff has a row with ID 0.
        /// GetStaffName reuses strSQL, objCommand and oReader, so the reader is closed and the
        /// command disposed before that call.
        /// </summary>
        public string GetPartner(int intStaffID)
		{
			string strName="";
			int iValue=0;
			strSQL = "SELECT PartnerID from Staff ";
			strSQL = strSQL + "WHERE ID = @ID ";

			objCommand = new SqlCommand(strSQL, sqlConn);
			if (objCommand.Connection.State != ConnectionState.Closed)
			{
				objCommand.Connection.Close();
			}
			AddIntParameter(objCommand, "@ID", intStaffID);
			objCommand.Connection.Open();
			oReader = objCommand.ExecuteReader();

			while (oReader.Read())
			{
				// A NULL PartnerID becomes an empty string, which Convert.ToInt32 cannot parse, so
				// it is skipped.
				if (oReader["PartnerID"] != DBNull.Value)
					iValue=System.Convert.ToInt32(oReader["PartnerID"].ToString());
			}
			oReader.Close();
			objCommand.Dispose();
			// The connection is still open here; GetStaffName closes it before opening again.
			strName=GetStaffName(iValue);
			return strName;
        }

        /// <summary>
        /// Same two-step lookup as GetPartner, but the second step is GetStaffCodeAndName. The
        /// result is the partner's code and name separated by four spaces, or empty when no partner
        /// is found.
        /// </summary>
        public string GetPartnerCodeAndName(int intStaffID)
		{
			string strName="";
			int iValue=0;
			strSQL = "SELECT PartnerID from Staff ";
			strSQL = strSQL + "WHERE ID = @ID ";

			objCommand = new SqlCommand(strSQL, sqlConn);
			if (objCommand.Connection.State != ConnectionState.Closed)
			{
				objCommand.Connection.Close();
			}
			AddIntParameter(objCommand, "@ID", intStaffID);
			objCommand.Connection.Open();
			oReader = objCommand.ExecuteReader();

			while (oReader.Read())
			{
				// NULL is skipped here as in GetPartner, leaving the key at 0.
				if (oReader["PartnerID"] != DBNull.Value)
					iValue=System.Convert.ToInt32(oReader["PartnerID"].ToString());
			}
			oReader.Close();
			objCommand.Dispose();
			strName=GetStaffCodeAndName(iValue);
			return strName;
        }

        /// <summary>
        /// Returns true when a RecurringJob row for the same client already has JobPrefix equal to
        /// strJobCode. When iJobID is above 0, that row is excluded, so saving an edited job does
        /// not clash with its own code; with 0, every row of the client counts. For example, client
        /// 5, code "AUD" and job 12 count rows of client 5 with code "AUD" other than job 12, and a
        /// count of 1 or more means duplicate.
        /// </summary>
        public bool IsDuplicateJobCode(int iClientID, string strJobCode, int iJobID)
        {
            bool blnDup = false;
            string strSelSQL;
            SqlDataReader objReader = null;
            try
            {
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                // COUNT returns one row even when nothing matches, so Read succeeds whenever the
                // query runs; a count of 0 leaves blnDup false.
                strSelSQL = "SELECT COUNT(JobPrefix) AS CNT FROM RecurringJob WHERE ClientID = @ClntID AND JobPrefix = @JobCode ";
                // The exclusion text and its @JobID parameter are both added only when iJobID is
                // above 0, and the two must stay in step.
                if (iJobID > 0)
                {
                    strSelSQL += " AND ID ";
                    strSelSQL += "!=@JobID";
                }
                this.objCommand = new SqlCommand(strSelSQL, this.Connection);
                this.objCommand.Parameters.Add(new SqlParameter("@ClntID", SqlDbType.Int));
                this.objCommand.Parameters["@ClntID"].Value = iClientID;
                // VarChar with no size takes its size from the value; matching follows the
                // column's collation, so case sensitivity depends on the database.
                this.objCommand.Parameters.Add(new SqlParameter("@JobCode", SqlDbType.VarChar));
                this.objCommand.Parameters["@JobCode"].Value = strJobCode;
                if (iJobID > 0)
                {
                    this.objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    this.objCommand.Parameters["@JobID"].Value = iJobID;
                }
                this.objCommand.Connection.Open();

                objReader = this.objCommand.ExecuteReader();
                if (objReader != null)
                {
                    if (objReader.Read())
                    {
                        if (Convert.ToInt32(objReader["CNT"].ToString()) >= 1)
                        {
                            blnDup = true;
                        }
                    }
                    objReader.Close();
                }
                this.objCommand.Connection.Close();
                objCommand.Dispose();
                sqlConn.Close();
                return blnDup;
            }
            catch (System.Data.SqlClient.SqlException oException)
            {
                // A SqlException also returns false, the same as "no duplicate"; only the ErrorMsg
                // set here tells the two apart.
                this.ErrorMsg = oException.Message;
                sqlConn.Close();
                objCommand.Dispose();
                return false;
            }
            finally
            {
            }
        }

        /// <summary>
        /// Same check as IsDuplicateJobCode, applied to the Name column. It returns true when
        /// another job of the same client, excluding iJobID when it is above 0, already has this
        /// name. COUNT(NAME) skips NULL names, which could not equal the parameter anyway.
        /// </summary>
        public bool IsDuplicateJobName(int iClientID, string strJobName, int iJobID)
        {
            bool blnDup = false;
            string strSelSQL;
            SqlDataReader objReader = null;
            try
            {
                if (this.Connection.State == ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                strSelSQL = "SELECT COUNT(NAME) AS CNT FROM RecurringJob WHERE ClientID = @ClntID AND Name = @JobName ";
                if (iJobID > 0)
                {
                    strSelSQL += " AND ID ";
                    strSelSQL += "!=@JobID";
                }
                this.objCommand = new SqlCommand(strSelSQL, this.Connection);
                this.objCommand.Parameters.Add(new SqlParameter("@ClntID", SqlDbType.Int));
                this.objCommand.Parameters["@ClntID"].Value = iClientID;
                this.objCommand.Parameters.Add(new SqlParameter("@JobName", SqlDbType.VarChar));
                this.objCommand.Parameters["@JobName"].Value = strJobName;
                if (iJobID > 0)
                {
                    this.objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    this.objCommand.Parameters["@JobID"].Value = iJobID;
                }
                this.objCommand.Connection.Open();

                objReader = this.objCommand.ExecuteReader();
                if (objReader != null)
                {
                    if (objReader.Read())
                    {
                        if (Convert.ToInt32(objReader["CNT"].ToString()) >= 1)
                        {
                            blnDup = true;
                        }
                    }
                    objReader.Close();
                }
                this.objCommand.Connection.Close();
                objCommand.Dispose();
                sqlConn.Close();
                return blnDup;
            }
            catch (System.Data.SqlClient.SqlException oException)
            {
                // As in the code check, a failed query returns false and shows only through
                // ErrorMsg.
                this.ErrorMsg = oException.Message;
                sqlConn.Close();
                objCommand.Dispose();
                return false;
            }
            finally
            {
            }
        }
    }
}
