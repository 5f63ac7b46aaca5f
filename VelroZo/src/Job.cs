using System;
using System.Data ; 
using System.Data.SqlClient ;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Data object for one job row. It holds every Job column as a field and builds the grid, load,
	/// save, delete, lock and lookup SQL around them. Each method opens and closes the shared
	/// Connection itself, so callers only have to assign it.
	/// </summary>
	public class Job
	{
        #region "Class Variables"
        private SqlDataReader oReader;
        private SqlConnection sqlConn;
        private string strSQL;
        private SqlCommand objCommand;
        private SqlTransaction objTransaction = null;
        /// <summary>
        /// Marker for a date that has not been set. AddDateParameter treats any year of 1 as "no
        /// date" and sends NULL, so this value and default(DateTime) are both written as NULL.
        /// </summary>
        private DateTime dtNull = new DateTime(1,1,1);
        #endregion
        
        #region "Class Fields"
        private Int32 intID, intClientID, intCategoryID;
        private string strCategoryDesc;
        private Int32 intPrevYrJobID, intScheduleID;
        private string strCode, strName, strOtherRef;
        private Int32 intAddrID1, intAddrID2, intAddrID3;
        private string strAddr11,strAddr12,strAddr13,strAddr14,
            strCity1,strCounty1,strPostCode1,strCountry1;
        private string
            strAddr21,strAddr22,strAddr23,strAddr24,
            strCity2,strCounty2,strPostCode2,strCountry2;
        private string
            strAddr31,strAddr32,strAddr33,strAddr34,
            strCity3,strCounty3,strPostCode3,strCountry3;
        private string strPhone1,strPhone2,strMobile1,strMobile2,
            strFax,strEmail1,strEmail2,strWeb,strOther1,strOther2;
        private Int32 intContact1ID,intContact1AddrID;
        private string strContact1,strPosition1;
        private Int32 intContact2ID,intContact2AddrID;
        private string strContact2,strPosition2;
        private Int32 intCampaignID;
        private string strCampaignName;
        private Int32 intOrgPartnerID;
        private string strOrgPartnerName;
        private DateTime dtStartDate, dtYearEnd;
        private Int32 intNominalID;
        private string strNominalCode;
        private Int32 intVATID;
        private string strVATCode;
        private double dblVATRate;
        private Int32 intCreditTermsID;
        private string strCreditTermsDesc;
        private Int32 intSettlementDays;
        private double dblSettlementDisc;
        private Int32 intWIPDiscID;
        private double dblWIPDisc;
        private double dblFeesLimit,dblFeesBudget;
        private DateTime dtFeesBudgetDt;
        private double dblFeesProv;
        private DateTime dtFeesProvDt;
        private double dblFeesLastYear;
        private double dblWIPLimit,dblWIPBudget;
        private DateTime dtWIPBudgetDt;
        private double dblWIPProv;
        private DateTime dtWIPProvDt;
        private double dblWIPLastYear;
        private Int32 intCostCentreID;
        private string strCostCentreCode;
        private string strCostCentreName;
        private Int32 intOfficeID;
        private string strOfficeDesc;
        private Int32 intPartnerID;
        private string strPartnerName;
        private Int32 intDeptID;
        private string strDeptDesc;
        private Int32 intManagerID;
        private string strManagerName;
        private Int32 intLeadStaffID;
        private string strLeadStaffName;
        private string strServicesUsed,strServicesUsedDesc;
        private Int32 intStatusID;
        private string strStatusDesc;
        private Int32 intSetByID;
        private string strSetByName;
        private DateTime dtDateSet;
        private string strPassword;
        private string strCategories;
        private string strCategoriesDesc;
        private Int32 intUserID;
        private DateTime dtCreatedOn,dtLastChangedOn; 
        
        #endregion

        #region "Job Manadatory Page - Private variables"
        /// <summary>
        /// Receives the text of the last failure. Methods report failure through a false or empty
        /// return and leave the details here instead of throwing.
        /// </summary>
        private string strErrMsg;
        
        /// <summary>
        /// The mandatory settings are held as text flags. InitMandatoryVariables sets each to "No",
        /// and FetchJobMandatoryData replaces a flag only when the JobMandatory column is
        /// non-empty.
        /// </summary>
        private string strJobTypeMandatory;
        private string strStartDateMandatory;
        private string strCampaignMandatory;
        private string strOrgPartnerMandatory;
        private string strNominalMandatory;
        private string strVATMandatory;
        private string strCreditTermsMandatory;
        private string strSettlementDaysMandatory;
        private string strSettlementDiscMandatory;
        private string strWIPDiscMandatory;
        private string strFeesLimitMandatory;
        private string strFeesBudgetMandatory;
        private string strFeesBudgetDtMandatory;
        private string strFeesProvMandatory;
        private string strFeesProvDtMandatory;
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
        private string strPhoneMandatory;
        private string strMobileMandatory;
        private string strFaxMandatory;
        private string strEmailMandatory;
        private string strWebMandatory;

        private Int32 intContact1NameID ; 
        private Int32 intContact2NameID ;
        private string strSkypeId;
        #endregion

        #region "Common Functions"
        /// <summary>
        /// Resets every loaded field to zero, empty or dtNull before a load. intID is not reset, so
        /// FetchData can still use it to look the row up. intUserID is cleared here, so set UserID
        /// again after a load if a save follows.
        /// </summary>
        public void InitDatabaseFields()
        {
            int Val = 0;
            DateTime dtTmp = dtNull;
            string strTmp = "";
            double dblVal = 0.00;

            intClientID = Val;
            intCategoryID = Val;
            strCategoryDesc = strTmp;
            intPrevYrJobID = Val;
            intScheduleID = Val;
            strCode = strTmp;
            strName = strTmp;
            strOtherRef = strTmp;
            intAddrID1 = Val;
            intAddrID2 = Val;
            intAddrID3 = Val;
            strAddr11 = strTmp;
            strAddr12 = strTmp;
            strAddr13 = strTmp;
            strAddr14 = strTmp;
            strCity1 = strTmp;
            strCounty1 = strTmp;
            strPostCode1 = strTmp;
            strCountry1 = strTmp;
            strAddr21 = strTmp;
            strAddr22 = strTmp;
            strAddr23 = strTmp;
            strAddr24 = strTmp;
            strCity2 = strTmp;
            strCounty2 = strTmp;
            strPostCode2 = strTmp;
            strCountry2 = strTmp;
            strAddr31 = strTmp;
            strAddr32 = strTmp;
            strAddr33 = strTmp;
            strAddr34 = strTmp;
            strCity3 = strTmp;
            strCounty3 = strTmp;
            strPostCode3 = strTmp;
            strCountry3 = strTmp;
            strPhone1 = strTmp;
            strPhone2 = strTmp;
            strMobile1 = strTmp;
            strMobile2 = strTmp;
            strFax = strTmp;
            strEmail1 = strTmp;
            strEmail2 = strTmp;
            strWeb = strTmp;
            strOther1 = strTmp;
            strOther2 = strTmp;
            intContact1ID = Val;
            strContact1 = strTmp;
            intContact1AddrID = Val;
            strPosition1 = strTmp;
            intContact2ID = Val;
            strContact2 = strTmp;
            intContact2AddrID = Val;
            strPosition2 = strTmp;
            intCampaignID = Val;
            strCampaignName = strTmp;
            intOrgPartnerID = Val;
            strOrgPartnerName = strTmp;
            dtStartDate = dtTmp;
            dtYearEnd = dtTmp;
            intNominalID = Val;
            strNominalCode = strTmp;
            intVATID = Val;
            strVATCode = strTmp;
            dblVATRate = dblVal;
            intCreditTermsID = Val;
            strCreditTermsDesc = strTmp;
            intSettlementDays = Val;
            dblSettlementDisc = dblVal;
            intWIPDiscID = Val;
            dblWIPDisc = dblVal;
            dblFeesLimit = dblVal;
            dblFeesBudget = dblVal;
            dtFeesBudgetDt = dtTmp;
            dblFeesProv = dblVal;
            dtFeesProvDt = dtTmp;
            dblFeesLastYear = dblVal;
            dblWIPLimit = dblVal;
            dblWIPBudget = dblVal;
            dtWIPBudgetDt = dtTmp;
            dblWIPProv = dblVal;
            dtWIPProvDt = dtTmp;
            dblWIPLastYear = dblVal;
            intCostCentreID = Val;
            strCostCentreCode = strTmp;
            strCostCentreName = strTmp;
            intOfficeID = Val;
            strOfficeDesc = strTmp;
            intPartnerID = Val;
            strPartnerName = strTmp;
            intDeptID = Val;
            strDeptDesc = strTmp;
            intManagerID = Val;
            strManagerName = strTmp;
            intLeadStaffID = Val;
            strLeadStaffName = strTmp;
            strServicesUsed = strTmp;
            strServicesUsedDesc = strTmp;
            intStatusID = Val;
            strStatusDesc = strTmp;
            intSetByID = Val;
            strSetByName = strTmp;
            dtDateSet = dtTmp;
            strPassword = strTmp;
            strCategories = strTmp;
            strCategoriesDesc = strTmp;
            intContact1NameID = Val;
            intContact2NameID = Val;
            intUserID = Val ;
            dtCreatedOn = dtTmp;
            dtLastChangedOn = dtTmp;
            strErrMsg = strTmp;
            strSkypeId = strTmp;
        }
        /// <summary>
        /// Puts every mandatory flag back to "No". If the JobMandatory row is missing or a column
        /// is NULL, the field counts as optional.
        /// </summary>
        public void InitMandatoryVariables()
        {
            //Job Manadatory Page - Private variables
            strJobTypeMandatory = "No";
            strCampaignMandatory = "No";
            strStartDateMandatory = "No";
            strOrgPartnerMandatory = "No";
            strNominalMandatory = "No";
            strVATMandatory = "No";
            strCreditTermsMandatory = "No";
            strSettlementDaysMandatory = "No";
            strSettlementDiscMandatory = "No";
            strWIPDiscMandatory = "No";
            strFeesLimitMandatory = "No";
            strFeesBudgetMandatory = "No";
            strFeesBudgetDtMandatory = "No";
            strFeesProvMandatory = "No";
            strFeesProvDtMandatory = "No";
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
            strPhoneMandatory = "No";
            strMobileMandatory = "No";
            strFaxMandatory = "No";
            strEmailMandatory = "No";
            strWebMandatory = "No";
        }
        //Database Fields
        public Int32 ID 
		{
			get { return intID ;}
			set { intID = value ;}
		}
        public Int32 ClientID 
		{
			get { return intClientID ;}
			set { intClientID = value ;}
		}
		public Int32 CategoryID 
		{
			get { return intCategoryID ;}
			set { intCategoryID = value ;}
		}
        public string CategoryDesc 
        {
            get { return strCategoryDesc ;}
            set { strCategoryDesc = value ;}
        }
        public Int32 PrevYrJobID 
		{
			get { return intPrevYrJobID ;}
			set { intPrevYrJobID = value ;}
		}
        public string Code 
		{
			get { return strCode ;}
			set { strCode = value ;}
		}
        public string Name 
		{
			get { return strName ;}
			set { strName = value ;}
		}
        public string OtherRef 
		{
			get { return strOtherRef ;}
			set { strOtherRef = value ;}
		}
        public Int32 ScheduleID 
		{
			get { return intScheduleID ;}
			set { intScheduleID = value ;}
		}
        public Int32 AddrID1 
		{
			get { return intAddrID1 ;}
			set { intAddrID1 = value ;}
		}
        public Int32 AddrID2 
		{
			get { return intAddrID2 ;}
			set { intAddrID2 = value ;}
		}
        public Int32 AddrID3 
		{
			get { return intAddrID3 ;}
			set { intAddrID3 = value ;}
		}
        public Int32 Contact1NameID 
		{
			get { return intContact1NameID ;}
			set { intContact1NameID = value ;}
		}
        public Int32 Contact2NameID 
		{
			get { return intContact2NameID ;}
			set { intContact2NameID = value ;}
		}
        public Int32 Contact1ID 
		{
			get { return intContact1ID ;}
			set { intContact1ID = value ;}
		}
        public string Contact1 
		{
			get { return strContact1 ;}
			set { strContact1 = value ;}
		}
        public Int32 Contact1AddrID 
		{
			get { return intContact1AddrID ;}
			set { intContact1AddrID = value ;}
		}
        public string Position1 
		{
			get { return strPosition1 ;}
			set { strPosition1 = value ;}
		}
		public Int32 Contact2ID 
		{
			get { return intContact2ID ;}
			set { intContact2ID = value ;}
		}
        public string Contact2 
		{
			get { return strContact2 ;}
			set { strContact2 = value ;}
		}
        public Int32 Contact2AddrID 
		{
			get { return intContact2AddrID ;}
			set { intContact2AddrID = value ;}
		}
        public string Position2 
		{
			get { return strPosition2 ;}
			set { strPosition2 = value ;}
		}
        public Int32 CampaignID 
		{
			get { return intCampaignID ;}
			set { intCampaignID = value ;}
		}
        public Int32 OrgPartnerID 
		{
			get { return intOrgPartnerID ;}
			set { intOrgPartnerID = value ;}
		}
        public DateTime StartDate 
		{
			get { return dtStartDate ;}
			set { dtStartDate = value ;}
		}
        public DateTime YearEnd 
		{
			get { return dtYearEnd ;}
			set { dtYearEnd = value ;}
		}
        public Int32 NominalID 
		{
			get { return intNominalID ;}
			set { intNominalID = value ;}
		}
        public Int32 VATID 
		{
			get { return intVATID ;}
			set { intVATID = value ;}
		}
        public string VATCode 
		{
			get { return strVATCode ;}
			set { strVATCode = value ;}
		}
        public double VATRate 
		{
			get { return dblVATRate ;}
			set { dblVATRate = value ;}
		}
        public Int32 CreditTermsID 
		{
			get { return intCreditTermsID ;}
			set { intCreditTermsID = value ;}
		}
        public Int32 SettlementDays 
		{
			get { return intSettlementDays ;}
			set { intSettlementDays = value ;}
		}
        public double SettlementDisc 
		{
			get { return dblSettlementDisc ;}
			set { dblSettlementDisc = value ;}
		}
        public Int32 WIPDiscID 
		{
			get { return intWIPDiscID ;}
			set { intWIPDiscID = value ;}
		}
        public double FeesLimit 
		{
			get { return dblFeesLimit ;}
			set { dblFeesLimit = value ;}
		}
        public double FeesBudget 
		{
			get { return dblFeesBudget ;}
			set { dblFeesBudget = value ;}
		}
        public DateTime FeesBudgetDt 
		{
			get { return dtFeesBudgetDt ;}
			set { dtFeesBudgetDt = value ;}
		}
        public double FeesProv 
		{
			get { return dblFeesProv ;}
			set { dblFeesProv = value ;}
		}
        public DateTime FeesProvDt 
		{
			get { return dtFeesProvDt ;}
			set { dtFeesProvDt = value ;}
		}
        public double FeesLastYear 
		{
			get { return dblFeesLastYear ;}
			set { dblFeesLastYear = value ;}
		}
        public double WIPLimit 
		{
			get { return dblWIPLimit ;}
			set { dblWIPLimit = value ;}
		}
        public double WIPBudget 
		{
			get { return dblWIPBudget ;}
			set { dblWIPBudget = value ;}
		}
        public DateTime WIPBudgetDt 
		{
			get { return dtWIPBudgetDt ;}
			set { dtWIPBudgetDt = value ;}
		}
        public double WIPProv 
		{
			get { return dblWIPProv ;}
			set { dblWIPProv = value ;}
		}
        public DateTime WIPProvDt 
		{
			get { return dtWIPProvDt ;}
			set { dtWIPProvDt = value ;}
		}
        public double WIPLastYear 
		{
			get { return dblWIPLastYear ;}
			set { dblWIPLastYear = value ;}
		}
        public Int32 CostCentreID 
		{
			get { return intCostCentreID ;}
			set { intCostCentreID = value ;}
		}
        public string CostCentreCode 
		{
			get { return strCostCentreCode ;}
			set { strCostCentreCode = value ;}
		}
        public string CostCentreName 
		{
			get { return strCostCentreName ;}
			set { strCostCentreName = value ;}
		}
        public Int32 OfficeID 
		{
			get { return intOfficeID ;}
			set { intOfficeID = value ;}
		}
        public Int32 PartnerID 
		{
			get { return intPartnerID ;}
			set { intPartnerID = value ;}
		}
        public Int32 DeptID 
		{
			get { return intDeptID ;}
			set { intDeptID = value ;}
		}
        public Int32 ManagerID 
		{
			get { return intManagerID ;}
			set { intManagerID = value ;}
		}
        public Int32 LeadStaffID 
		{
			get { return intLeadStaffID ;}
			set { intLeadStaffID = value ;}
		}
        public string LeadStaffName 
        {
            get { return strLeadStaffName ;}
            set { strLeadStaffName = value ;}
        }
        public string ServicesUsed
		{
			get { return strServicesUsed ;}
			set { strServicesUsed = value ;}
		}
        public string ServicesUsedDesc
		{
			get { return strServicesUsedDesc ;}
			set { strServicesUsedDesc = value ;}
		}
        public Int32 StatusID 
		{
			get { return intStatusID ;}
			set { intStatusID = value ;}
		}
        public Int32 SetByID 
		{
			get { return intSetByID ;}
			set { intSetByID = value ;}
		}
        public DateTime DateSet 
		{
			get { return dtDateSet ;}
			set { dtDateSet = value ;}
		}
        public string Password
		{
			get { return strPassword ;}
			set { strPassword = value ;}
		}
        public string Categories
		{
			get { return strCategories ;}
			set { strCategories = value ;}
		}
        public string CategoriesDesc
		{
			get { return strCategoriesDesc ;}
			set { strCategoriesDesc = value ;}
		}
        public Int32 UserID
		{
			get { return intUserID ;}
			set { intUserID = value ;}
		}
        public DateTime CreatedOn 
		{
			get { return dtCreatedOn ;}
			set { dtCreatedOn = value ;}
		}
        public DateTime LastChangedOn 
		{
			get { return dtLastChangedOn ;}
			set { dtLastChangedOn = value ;}
		}
        public string OrgPartnerName 
        {
            get { return strOrgPartnerName ;}
            set { strOrgPartnerName = value ;}
        }
        public string PartnerName 
        {
            get { return strPartnerName ;}
            set { strPartnerName = value ;}
        }
        public string ManagerName 
        {
            get { return strManagerName ;}
            set { strManagerName = value ;}
        }
        public string Addr11
        {
            get { return strAddr11 ;}
            set { strAddr11= value ;}
        }
        public string Addr12
        {
            get { return strAddr12 ;}
            set { strAddr12= value ;}
        }
        public string Addr13
        {
            get { return strAddr13 ;}
            set { strAddr13= value ;}
        }
        public string Addr14
        {
            get { return strAddr14 ;}
            set { strAddr14= value ;}
        }
        public string Addr21
        {
            get { return strAddr21 ;}
            set { strAddr21= value ;}
        }
        public string Addr22
        {
            get { return strAddr22 ;}
            set { strAddr22= value ;}
        }
        public string Addr23
        {
            get { return strAddr23 ;}
            set { strAddr23= value ;}
        }
        public string Addr24
        {
            get { return strAddr24 ;}
            set { strAddr24= value ;}
        }
        public string Addr31
        {
            get { return strAddr31 ;}
            set { strAddr31= value ;}
        }
        public string Addr32
        {
            get { return strAddr32 ;}
            set { strAddr32= value ;}
        }
        public string Addr33
        {
            get { return strAddr33 ;}
            set { strAddr33= value ;}
        }
        public string Addr34
        {
            get { return strAddr34 ;}
            set { strAddr34= value ;}
        }
        public string City1
        {
            get { return strCity1 ;}
            set { strCity1= value ;}
        }
        public string County1
        {
            get { return strCounty1 ;}
            set { strCounty1= value ;}
        }
        public string PostCode1
        {
            get { return strPostCode1 ;}
            set { strPostCode1= value ;}
        }
        public string Country1
        {
            get { return strCountry1 ;}
            set { strCountry1= value ;}
        }
        public string City2
        {
            get { return strCity2 ;}
            set { strCity2= value ;}
        }
        public string County2
        {
            get { return strCounty2 ;}
            set { strCounty2= value ;}
        }
        public string PostCode2
        {
            get { return strPostCode2 ;}
            set { strPostCode2= value ;}
        }
        public string Country2
        {
            get { return strCountry2 ;}
            set { strCountry2= value ;}
        }
        public string City3
        {
            get { return strCity3 ;}
            set { strCity3= value ;}
        }
        public string County3
        {
            get { return strCounty3 ;}
            set { strCounty3= value ;}
        }
        public string PostCode3
        {
            get { return strPostCode3 ;}
            set { strPostCode3= value ;}
        }
        public string Country3
        {
            get { return strCountry3 ;}
            set { strCountry3= value ;}
        }
        public string Phone1
        {
            get { return strPhone1 ;}
            set { strPhone1= value ;}
        }
        public string Phone2
        {
            get { return strPhone2 ;}
            set { strPhone2= value ;}
        }
        public string Mobile1
        {
            get { return strMobile1 ;}
            set { strMobile1= value ;}
        }
        public string Mobile2
        {
            get { return strMobile2 ;}
            set { strMobile2= value ;}
        }
        public string Fax
        {
            get { return strFax ;}
            set { strFax= value ;}
        }
        public string Email1
        {
            get { return strEmail1 ;}
            set { strEmail1= value ;}
        }
        public string Email2
        {
            get { return strEmail2 ;}
            set { strEmail2= value ;}
        }
        public string Web
        {
            get { return strWeb ;}
            set { strWeb= value ;}
        }
        public string Other1
        {
            get { return strOther1 ;}
            set { strOther1= value ;}
        }
        public string Other2
        {
            get { return strOther2 ;}
            set { strOther2= value ;}
        }
        public string OfficeDesc
        {
            get { return strOfficeDesc ;}
            set { strOfficeDesc = value ;}
        }
        public string DeptDesc
        {
            get { return strDeptDesc ;}
            set { strDeptDesc = value ;}
        }
        public string StatusDesc
        {
            get { return strStatusDesc ;}
            set { strStatusDesc = value ;}
        }
        public string ErrorMsg
		{
			get { return strErrMsg ;}
			set { strErrMsg = value ;}
		}
		/// <summary>
		/// The one connection used by every query in this class. Nearly every method closes it if
		/// it is open, then reopens it, so callers should not keep a reader or a transaction of
		/// their own open on it across these calls.
		/// </summary>
		public System.Data.SqlClient.SqlConnection Connection
		{
			get { return sqlConn ;}
			set { sqlConn = value ;}
		}

        public string JobTypeMandatory
        {
            get { return strJobTypeMandatory ;}
            set { strJobTypeMandatory = value ;}
        }
        public string CampaignMandatory
        {
            get { return strCampaignMandatory ;}
            set { strCampaignMandatory = value ;}
        }
        public string OrgPartnerMandatory
        {
            get { return strOrgPartnerMandatory ;}
            set { strOrgPartnerMandatory = value ;}
        }
        public string StartDateMandatory
        {
            get { return strStartDateMandatory ;}
            set { strStartDateMandatory = value ;}
        }
        public string NominalMandatory
        {
            get { return strNominalMandatory ;}
            set { strNominalMandatory = value ;}
        }
        public string VATMandatory
        {
            get { return strVATMandatory ;}
            set { strVATMandatory = value ;}
        }
        public string CreditTermsMandatory
        {
            get { return strCreditTermsMandatory ;}
            set { strCreditTermsMandatory = value ;}
        }
        public string SettlementDaysMandatory
        {
            get { return strSettlementDaysMandatory ;}
            set { strSettlementDaysMandatory = value ;}
        }
        public string SettlementDiscMandatory
        {
            get { return strSettlementDiscMandatory ;}
            set { strSettlementDiscMandatory = value ;}
        }
        public string WIPDiscMandatory
        {
            get { return strWIPDiscMandatory ;}
            set { strWIPDiscMandatory = value ;}
        }
        public string FeesLimitMandatory
        {
            get { return strFeesLimitMandatory ;}
            set { strFeesLimitMandatory = value ;}
        }
        public string FeesBudgetMandatory
        {
            get { return strFeesBudgetMandatory ;}
            set { strFeesBudgetMandatory = value ;}
        }
        public string FeesBudgetDtMandatory
        {
            get { return strFeesBudgetDtMandatory ;}
            set { strFeesBudgetDtMandatory = value ;}
        }
        public string FeesProvMandatory
        {
            get { return strFeesProvMandatory ;}
            set { strFeesProvMandatory = value ;}
        }
        public string FeesProvDtMandatory
        {
            get { return strFeesProvDtMandatory ;}
            set { strFeesProvDtMandatory = value ;}
        }
        public string WIPLimitMandatory
        {
            get { return strWIPLimitMandatory ;}
            set { strWIPLimitMandatory = value ;}
        }
        public string WIPBudgetMandatory
        {
            get { return strWIPBudgetMandatory ;}
            set { strWIPBudgetMandatory = value ;}
        }
        public string WIPBudgetDtMandatory
        {
            get { return strWIPBudgetDtMandatory ;}
            set { strWIPBudgetDtMandatory = value ;}
        }
        public string WIPProvMandatory
        {
            get { return strWIPProvMandatory ;}
            set { strWIPProvMandatory = value ;}
        }
        public string WIPProvDtMandatory
        {
            get { return strWIPProvDtMandatory ;}
            set { strWIPProvDtMandatory = value ;}
        }
        public string OfficeMandatory
        {
            get { return strOfficeMandatory ;}
            set { strOfficeMandatory = value ;}
        }
        public string PartnerMandatory
        {
            get { return strPartnerMandatory ;}
            set { strPartnerMandatory = value ;}
        }
        public string DeptMandatory
        {
            get { return strDeptMandatory ;}
            set { strDeptMandatory = value ;}
        }
        public string ManagerMandatory
        {
            get { return strManagerMandatory ;}
            set { strManagerMandatory = value ;}
        }
        public string LeadStaffMandatory
        {
            get { return strLeadStaffMandatory ;}
            set { strLeadStaffMandatory = value ;}
        }
        public string Addr11Mandatory
        {
            get { return strAddr11Mandatory ;}
            set { strAddr11Mandatory = value ;}
        }
        public string Addr12Mandatory
        {
            get { return strAddr12Mandatory ;}
            set { strAddr12Mandatory = value ;}
        }
        public string Addr13Mandatory
        {
            get { return strAddr13Mandatory ;}
            set { strAddr13Mandatory = value ;}
        }
        public string Addr14Mandatory
        {
            get { return strAddr14Mandatory ;}
            set { strAddr14Mandatory = value ;}
        }
        public string City1Mandatory
        {
            get { return strCity1Mandatory ;}
            set { strCity1Mandatory = value ;}
        }
        public string County1Mandatory
        {
            get { return strCounty1Mandatory ;}
            set { strCounty1Mandatory = value ;}
        }
        public string Country1Mandatory
        {
            get { return strCountry1Mandatory ;}
            set { strCountry1Mandatory = value ;}
        }
        public string PostCode1Mandatory
        {
            get { return strPostCode1Mandatory ;}
            set { strPostCode1Mandatory = value ;}
        }
        public string Addr21Mandatory
        {
            get { return strAddr21Mandatory ;}
            set { strAddr21Mandatory = value ;}
        }
        public string Addr22Mandatory
        {
            get { return strAddr22Mandatory ;}
            set { strAddr22Mandatory = value ;}
        }
        public string Addr23Mandatory
        {
            get { return strAddr23Mandatory ;}
            set { strAddr23Mandatory = value ;}
        }
        public string Addr24Mandatory
        {
            get { return strAddr24Mandatory ;}
            set { strAddr24Mandatory = value ;}
        }
        public string City2Mandatory
        {
            get { return strCity2Mandatory ;}
            set { strCity2Mandatory = value ;}
        }
        public string County2Mandatory
        {
            get { return strCounty2Mandatory ;}
            set { strCounty2Mandatory = value ;}
        }
        public string Country2Mandatory
        {
            get { return strCountry2Mandatory ;}
            set { strCountry2Mandatory = value ;}
        }
        public string PostCode2Mandatory
        {
            get { return strPostCode2Mandatory ;}
            set { strPostCode2Mandatory = value ;}
        }
        public string Addr31Mandatory
        {
            get { return strAddr31Mandatory ;}
            set { strAddr31Mandatory = value ;}
        }
        public string Addr32Mandatory
        {
            get { return strAddr32Mandatory ;}
            set { strAddr32Mandatory = value ;}
        }
        public string Addr33Mandatory
        {
            get { return strAddr33Mandatory ;}
            set { strAddr33Mandatory = value ;}
        }
        public string Addr34Mandatory
        {
            get { return strAddr34Mandatory ;}
            set { strAddr34Mandatory = value ;}
        }
        public string City3Mandatory
        {
            get { return strCity3Mandatory ;}
            set { strCity3Mandatory = value ;}
        }
        public string County3Mandatory
        {
            get { return strCounty3Mandatory ;}
            set { strCounty3Mandatory = value ;}
        }
        public string Country3Mandatory
        {
            get { return strCountry3Mandatory ;}
            set { strCountry3Mandatory = value ;}
        }
        public string PostCode3Mandatory
        {
            get { return strPostCode3Mandatory ;}
            set { strPostCode3Mandatory = value ;}
        }
        public string PhoneMandatory
        {
            get { return strPhoneMandatory ;}
            set { strPhoneMandatory = value ;}
        }
        public string MobileMandatory
        {
            get { return strMobileMandatory ;}
            set { strMobileMandatory = value ;}
        }
        public string FaxMandatory
        {
            get { return strFaxMandatory ;}
            set { strFaxMandatory = value ;}
        }
        public string EmailMandatory
        {
            get { return strEmailMandatory ;}
            set { strEmailMandatory = value ;}
        }
        public string WebMandatory
        {
            get { return strWebMandatory ;}
            set { strWebMandatory = value ;}
        }

        public string SkypeId
        {
            get { return strSkypeId; }
            set { strSkypeId = value; }
        }
        /// <summary>
        /// Takes the per-user edit lock for this job. It returns false and sets ErrorMsg if the
        /// lock cannot be inserted; any exception is also turned into false.
        /// </summary>
        public bool SetLock()
        {
            try
            {
                bool blnRetVal;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection ;
                objLock.UserID = this.UserID ;
                // "JB" together with the job ID identifies the lock. ReleaseLock must pass the
                // same code and ID to free it.
                objLock.LockCode = "JB" ;
                objLock.LockUNO = this.ID ;
                // The job name is read before the insert so a failure message can name the job the
                // user tried to open.
                string strName = this.GetJobName(this.ID); // get job name
                blnRetVal = objLock.Insertlock();
                // Appends the job name to the lock object's own message, which is expected to say
                // who holds the lock.
                if (blnRetVal == false) { ErrorMsg = objLock.ErrorMsg + "Job: " + strName; }
                return blnRetVal ;
            }
            catch (System.Exception e)
            {
                ErrorMsg = e.ToString();
                return false;
            }
        }
        /// <summary>
        /// Frees the lock taken by SetLock for the same UserID and job ID. An exception is returned
        /// as false.
        /// </summary>
        public bool ReleaseLock()
        {
            try
            {
                bool blnRetVal;
                UserLock objLock = new UserLock();
                objLock.Connection = this.Connection ;
                objLock.UserID = this.UserID ;
                objLock.LockCode = "JB" ;
                objLock.LockUNO = this.ID ;
                blnRetVal = objLock.Releaselock();
                return blnRetVal ;
            }
            catch (System.Exception e)
            {
                ErrorMsg = e.ToString();
                return false;
            }
        }
		#endregion
		//ArrayList ini temporary storeage of col name to appear in grid.
        public System.Collections.ArrayList arrColumns = new System.Collections.ArrayList();
        /// <summary>
        /// Starts with all fields at their empty defaults, so a new job saves NULL dates and zero
        /// IDs unless they are set.
        /// </summary>
        public Job()
        {
            InitDatabaseFields();
        }
        
        /// <summary>
        /// Dates with a year of 1, meaning unset (dtNull or the DateTime default), are sent as
        /// DBNull so the column stores NULL, never year 1.
        /// </summary>
        private void AddDateParameter(SqlCommand objCmd, string strParameterName, DateTime dtValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.DateTime));
            objCmd.Parameters[strParameterName].Value = (( dtValue.Year > 1 ) ? dtValue : System.Convert.DBNull);
        }
        /// <summary>
        /// A zero-length value is sent as an empty string, not NULL. The parameter is Char, so the
        /// database may pad the value to the column width.
        /// </summary>
        private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Char));
            objCmd.Parameters[strParameterName].Value = ((strValue.Length > 0) ? strValue : "");
        }
        /// <summary>
        /// Same rule as AddCharParameter, but typed NText for the long services and category lists.
        /// </summary>
        private void AddNTextParameter(SqlCommand objCmd, string strParameterName, string strValue)
        {
            strValue.Trim();
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.NText));
            objCmd.Parameters[strParameterName].Value = ((strValue.Length > 0) ? strValue : "");
        }
        private void AddIntParameter(SqlCommand objCmd, string strParameterName, Int32 iValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Int));
            objCmd.Parameters[strParameterName].Value = (iValue);
        }
        private void AddDblParameter(SqlCommand objCmd, string strParameterName, double dblValue)
        {
            objCmd.Parameters.Add(new SqlParameter(strParameterName, SqlDbType.Float));
            objCmd.Parameters[strParameterName].Value = (dblValue);
        }
        #region Private Methods
        /// <summary>
        /// The only rule enforced before insert or update is a non-blank code; uniqueness is
        /// checked separately through IsDuplicateJobCode. Example: a code of "   " fails and the
        /// message names the job.
        /// </summary>
        private bool ValidData()
        {
            if (Code.Trim() == "")
            {
                ErrorMsg = "Job cannot be saved with out Job Code - " + Name;
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns the Settings.HideClosedJobs text, which callers compare with "Yes". If the table
        /// has no rows the result is "", and closed jobs are shown. If there are several rows, the
        /// last one read wins.
        /// </summary>
        private string GetHideClosedJobs()
        {
            string strVal = "";
            string sql = "SELECT HideClosedJobs from Settings";
            SqlCommand objCommand;
            objCommand = new SqlCommand(sql, sqlConn);
            // SqlConnection.Open throws if the connection is already open, so it is closed first.
            // This pattern repeats throughout the class.
            if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Close();
            }
            objCommand.Connection.Open();
            oReader = objCommand.ExecuteReader();
            while (oReader.Read())
            {
                try { strVal = oReader["HideClosedJobs"].ToString(); }
                catch { }
            }
            oReader.Close();
            objCommand.Connection.Close();
            objCommand.Dispose();
            return strVal;
        }
        #endregion   
        #region Display Job Page Search
        /// <summary>
        /// Builds the job grid query from arrColumns, the current ClientID and the access filter.
        /// ClientID &gt; 0 limits the grid to one client. intFilterID &gt; 0 with strAccess of
        /// "Staffwise", "Managerwise", "Deptwise", "Partnerwise" or "Officewise" limits it further.
        /// On a SQL error it returns whatever was filled, possibly an empty table, and sets
        /// ErrorMsg.
        /// </summary>
        public System.Data.DataTable FetchGridData(string strAccess, int intFilterID)
        {
            Cursor.Current = Cursors.WaitCursor;
            // Read once at the start, because both the JobStatus join and the WHERE clause depend
            // on it and they must agree.
            string hideClosedJobs = GetHideClosedJobs();
            System.Data.DataTable dtblData = new System.Data.DataTable();
            string colsSQL = ""; string tblSQL = "";
            string strWHERE = "";
            #region Query
            //Job Columns which are required always in the SQLSelect
            colsSQL = "SELECT J.ID, J.ClientID, J.CategoryID, J.Code as JobCode, J.Name as JobDescription, J.OtherRef, J.ScheduleID, ";
            colsSQL += "J.AddrID1,";
            //Job Tables which are required always in the SQLFrom
            tblSQL = "FROM Job J ";

            // Each optional block adds a column and its join together. Adding one without the
            // other breaks the query.
            if (arrColumns.IndexOf("Contact1") >= 0 || arrColumns.IndexOf("Position1") >= 0)
            {
                colsSQL += "NCON1.Name as Contact1, CON1.CPosition as Position1,";
                tblSQL += "Left Join Contact CON1 on J.Contact1ID = CON1.ID ";
                tblSQL += "Left Join Name NCON1 on CON1.NameID = NCON1.ID ";
            }
            if (arrColumns.IndexOf("Contact2") >= 0 || arrColumns.IndexOf("Position2") >= 0)
            {
                colsSQL += "NCON2.Name as Contact2, CON2.CPosition as Position2, ";
                tblSQL += "Left Join Contact CON2 on J.Contact2ID = CON2.ID ";
                tblSQL += "Left Join Name NCON2 on CON2.NameID = NCON2.ID ";
            }
            
            colsSQL += "J.OrgPartnerID, J.StartDate, J.YearEnd, J.CampaignID, ";
            colsSQL += "J.NominalID, J.VATID, J.CreditTermsID, J.CostCentreID,";
            
            if (arrColumns.IndexOf("CCCode") >= 0 || arrColumns.IndexOf("CCName") >= 0)
            {
                colsSQL += "CS.Code as CCCode, CS.Description as CCName,";
                tblSQL += "Left Join CostCentre CS on J.CostCentreID = CS.ID ";
            }
            colsSQL += "J.SettlementDays, J.SettlementDisc, J.WIPDiscID, J.FeesLimit, J.FeesBudget, J.FeesBudgetDt, ";
            colsSQL += "J.FeesProv, J.FeesProvDt, J.WIPLimit, J.WIPBudget, J.WIPBudgetDt, J.WIPProv, J.WIPProvDt,  ";
            colsSQL += "J.OfficeID, J.PartnerID, J.DeptID, J.ManagerID, J.LeadStaffID, J.ServicesUsed, J.ServicesUsedDesc, J.StatusID,  ";
            colsSQL += "J.SetByID, J.DateSet,  J.Password, J.WIPBalance, J.FeesBalance, "; 
            
            if (arrColumns.IndexOf("CategoryType") >= 0)
            {
                colsSQL += "JC.Description as CategoryType, "; //CategoryID		
                tblSQL += "Left Join JobCategory JC on J.CategoryID = JC.ID ";
            }
            if (arrColumns.IndexOf("ScheduleDesc") >= 0)
            {
                colsSQL += "JS.Description as ScheduleDesc, "; //ScheduleID		
                tblSQL += "Left Join WorkSchedule JS on J.ScheduleID = JS.ID ";
            }
            // Any one of the address grid columns pulls in the whole Address join for the first
            // address.
            if (arrColumns.IndexOf("Address") >= 0 ||
                arrColumns.IndexOf("City1") >= 0 ||
                arrColumns.IndexOf("County1") >= 0 ||
                arrColumns.IndexOf("PostCode1") >= 0 ||
                arrColumns.IndexOf("Country1") >= 0)
            {
                // With SQL Server's default null handling, the combined Address comes out NULL if
                // any of the three parts is NULL.
                colsSQL += "A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 as Address, A.City1, ";
                colsSQL += "A.County1, A.PostCode1, A.Country1, "; //AddrID
                tblSQL += "Left Join Address A on J.AddrID1 = A.ID ";
            }
            colsSQL += "J.Phone1, J.Phone2, J.Mobile1, J.Mobile2, J.Fax, ";
            colsSQL += "J.Email1,";
            
            colsSQL += "J.Web, J.Other1, J.Other2,";

            if (arrColumns.IndexOf("CampaignName") >= 0)
            {
                colsSQL += "CA.CampName as CampaignName,";
                tblSQL += "Left Join Campaign CA on J.CampaignID = CA.ID ";
            }
            if (arrColumns.IndexOf("OrgPartner") >= 0)
            {
                colsSQL += "OP.Name as OrgPartner,  ";
                tblSQL += "Left Join Staff OP on J.OrgPartnerID = OP.ID ";
            }
            if (arrColumns.IndexOf("NominalCode") >= 0)
            {
                colsSQL += "NA.Code as NominalCode,";
                tblSQL += "Left Join NominalAnalysis NA on J.NominalID = NA.ID ";
            }
            if (arrColumns.IndexOf("VATCode") >= 0 || arrColumns.IndexOf("VATRate") >= 0)
            {
                colsSQL += "VR.Code as VATCode, VR.Rate as VATRate, ";
                tblSQL += "Left Join VATRate VR on J.VATID = VR.ID ";
            }
            if (arrColumns.IndexOf("CreditTerms") >= 0)
            {
                colsSQL += "CT.Description as CreditTerms,  ";
                tblSQL += "Left Join CreditTerms CT on J.CreditTermsID = CT.ID ";
            }
            if (arrColumns.IndexOf("WIPDisc") >= 0)
            {
                colsSQL += "WD.Discount as WIPDisc, ";
                tblSQL += "Left Join WIPDiscount WD on J.WIPDiscID = WD.ID ";
            }
            if (arrColumns.IndexOf("Office") >= 0)
            {
                colsSQL += "O.Description as Office, ";
                tblSQL += "Left Join Office O on J.OfficeID = O.ID ";
            }
            if (arrColumns.IndexOf("Partner") >= 0)
            {
                colsSQL += "SP.Name as Partner,";
                tblSQL += "Left Join Staff SP on J.PartnerID = SP.ID ";
            }
            if (arrColumns.IndexOf("Department") >= 0)
            {
                colsSQL += "D.Description as Department,  ";
                tblSQL += "Left Join Department D on J.DeptID = D.ID ";
            }
            if (arrColumns.IndexOf("Manager") >= 0)
            {
                colsSQL += "SM.Name as Manager,"; 
                tblSQL += "Left Join Staff SM on J.ManagerID = SM.ID ";
            }
            if (arrColumns.IndexOf("LeadStaff") >= 0)
            {
                colsSQL += "LS.Name as LeadStaff,";  
                tblSQL += "Left Join Staff LS on J.LeadStaffID = LS.ID ";
            }
            // The join is also needed when closed jobs are hidden, because the WHERE filter reads
            // JBS.Description even if the grid does not show the status.
            if (arrColumns.IndexOf("JobStatus") >= 0 || hideClosedJobs == "Yes")
            {
                colsSQL += "JBS.Description as JobStatus,";
                tblSQL += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
            }
            if (arrColumns.IndexOf("SetBy") >= 0)
            {
                colsSQL += "SS.Name as SetBy,";
                tblSQL += "Left Join Staff SS on J.SetByID = SS.ID ";
            }
            if (arrColumns.IndexOf("ClientCode") >= 0 || arrColumns.IndexOf("ClientName") >= 0)
            {
                colsSQL += "CL.Code as ClientCode, NameCL.Name as ClientName, ";
                tblSQL += "Left Join Client CL on J.ClientID = CL.ID ";
                tblSQL += "Left Join Name NameCL on CL.NameID = NameCL.ID ";
            }
            // The select list ends here with no trailing comma. Every optional block above ends in
            // a comma because at least these two columns always follow.
            colsSQL += " J.QuoteBalance, ";
            colsSQL += "J.CategoriesDesc ";
            #endregion
            #region AccessString
            // The client filter comes first and opens the WHERE clause. Access filters are
            // appended with AND after it, or open the WHERE themselves when no client is set.
            if (this.ClientID > 0)
            { // Client Filterwise
                strWHERE = " WHERE J.ClientID = @ClientID";
                if (intFilterID > 0)
                { // Client & Partner Filterwise
                    if (strAccess == "Staffwise")
                        strWHERE += " AND J.LeadStaffID = @FilterID "; 
                    else if (strAccess == "Managerwise")
                        strWHERE += " AND J.ManagerID = @FilterID "; 
                    else if (strAccess == "Deptwise")
                        strWHERE += " AND J.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) "; 
                    else if (strAccess == "Partnerwise")
                        strWHERE += " AND J.PartnerID = @FilterID "; 
                    else if (strAccess == "Officewise")
                        strWHERE += " AND J.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";
                }
                // Jobs with no status row, where the Description is NULL, are kept. "<>" alone
                // would drop them too.
                if (hideClosedJobs == "Yes")
                    strWHERE += " AND (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
            }
            else
            { // Show All Clients
                // An intFilterID > 0 with an unrecognised strAccess leaves strWHERE empty here. In
                // that case the hide-closed clause below would begin with AND and have no WHERE
                // before it.
                if (intFilterID > 0)
                { 
                    if (strAccess == "Staffwise")
                        strWHERE = " WHERE J.LeadStaffID = @FilterID "; 
                    else if (strAccess == "Managerwise")
                        strWHERE = " WHERE J.ManagerID = @FilterID "; 
                    else if (strAccess == "Deptwise")
                        strWHERE = " WHERE J.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) "; 
                    else if (strAccess == "Partnerwise")
                        strWHERE = " WHERE J.PartnerID = @FilterID "; 
                    else if (strAccess == "Officewise")
                        strWHERE = " WHERE J.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";
                    if (hideClosedJobs == "Yes")
                        strWHERE += " AND (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
                }
                else
                { // No Filter - All Clients
                    if (hideClosedJobs == "Yes")
                        strWHERE = " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
                }
            }
            #endregion
            strSQL = colsSQL + tblSQL + strWHERE;
            // Rows are always ordered by the job code, whatever columns were chosen.
            strSQL += " Order By J.CODE"; //JobCode
            SqlDataAdapter adpt = new SqlDataAdapter();
            try
            {
                //Push the data In
                if (sqlConn.State != System.Data.ConnectionState.Closed) sqlConn.Close();
                adpt.SelectCommand = new SqlCommand(strSQL, sqlConn);
                // Each parameter is added only when its clause was built, matching the conditions
                // used above.
                if (this.ClientID > 0)
                {
                    adpt.SelectCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    adpt.SelectCommand.Parameters["@ClientID"].Value = this.ClientID ;
                }
                if (intFilterID > 0)
                {
                    adpt.SelectCommand.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
                    adpt.SelectCommand.Parameters["@FilterID"].Value = intFilterID;
                }
                adpt.Fill(dtblData);
            }
            catch (System.Exception e)
            {
                ErrorMsg = e.Message;
            }
            Cursor.Current = Cursors.Default;
            return dtblData;
        }

        /// <summary>
        /// Same query as FetchGridData, plus a filter on the office's Description equal to
        /// strOffice. The Office join is therefore added always, not only when the grid shows the
        /// office.
        /// </summary>
        public System.Data.DataTable FetchGridDataForOffice(string strAccess, int intFilterID, string strOffice)
        {
            Cursor.Current = Cursors.WaitCursor;
            string hideClosedJobs = GetHideClosedJobs();
            System.Data.DataTable dtblData = new System.Data.DataTable();
            string colsSQL = ""; string tblSQL = "";
            string strWHERE = "";
            #region Query
            //Job Columns which are required always in the SQLSelect
            colsSQL = "SELECT J.ID, J.ClientID, J.CategoryID, J.Code as JobCode, J.Name as JobDescription, J.OtherRef, J.ScheduleID, ";
            colsSQL += "J.AddrID1,";
            //Job Tables which are required always in the SQLFrom
            tblSQL = "FROM Job J ";

            if (arrColumns.IndexOf("Contact1") >= 0 || arrColumns.IndexOf("Position1") >= 0)
            {
                colsSQL += "NCON1.Name as Contact1, CON1.CPosition as Position1,";
                tblSQL += "Left Join Contact CON1 on J.Contact1ID = CON1.ID ";
                tblSQL += "Left Join Name NCON1 on CON1.NameID = NCON1.ID ";
            }
            if (arrColumns.IndexOf("Contact2") >= 0 || arrColumns.IndexOf("Position2") >= 0)
            {
                colsSQL += "NCON2.Name as Contact2, CON2.CPosition as Position2, ";
                tblSQL += "Left Join Contact CON2 on J.Contact2ID = CON2.ID ";
                tblSQL += "Left Join Name NCON2 on CON2.NameID = NCON2.ID ";
            }

            colsSQL += "J.OrgPartnerID, J.StartDate, J.YearEnd, J.CampaignID, ";
            colsSQL += "J.NominalID, J.VATID, J.CreditTermsID, J.CostCentreID,";

            if (arrColumns.IndexOf("CCCode") >= 0 || arrColumns.IndexOf("CCName") >= 0)
            {
                colsSQL += "CS.Code as CCCode, CS.Description as CCName,";
                tblSQL += "Left Join CostCentre CS on J.CostCentreID = CS.ID ";
            }
            colsSQL += "J.SettlementDays, J.SettlementDisc, J.WIPDiscID, J.FeesLimit, J.FeesBudget, J.FeesBudgetDt, ";
            colsSQL += "J.FeesProv, J.FeesProvDt, J.WIPLimit, J.WIPBudget, J.WIPBudgetDt, J.WIPProv, J.WIPProvDt,  ";
            colsSQL += "J.OfficeID, J.PartnerID, J.DeptID, J.ManagerID, J.LeadStaffID, J.ServicesUsed, J.ServicesUsedDesc, J.StatusID,  ";
            colsSQL += "J.SetByID, J.DateSet,  J.Password, J.WIPBalance, J.FeesBalance, ";

            if (arrColumns.IndexOf("CategoryType") >= 0)
            {
                colsSQL += "JC.Description as CategoryType, "; //CategoryID		
                tblSQL += "Left Join JobCategory JC on J.CategoryID = JC.ID ";
            }
            if (arrColumns.IndexOf("ScheduleDesc") >= 0)
            {
                colsSQL += "JS.Description as ScheduleDesc, "; //ScheduleID		
                tblSQL += "Left Join WorkSchedule JS on J.ScheduleID = JS.ID ";
            }
            if (arrColumns.IndexOf("Address") >= 0 ||
                arrColumns.IndexOf("City1") >= 0 ||
                arrColumns.IndexOf("County1") >= 0 ||
                arrColumns.IndexOf("PostCode1") >= 0 ||
                arrColumns.IndexOf("Country1") >= 0)
            {
                colsSQL += "A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 as Address, A.City1, ";
                colsSQL += "A.County1, A.PostCode1, A.Country1, "; //AddrID
                tblSQL += "Left Join Address A on J.AddrID1 = A.ID ";
            }
            colsSQL += "J.Phone1, J.Phone2, J.Mobile1, J.Mobile2, J.Fax, ";
            colsSQL += "J.Email1,";

            colsSQL += "J.Web, J.Other1, J.Other2,";

            if (arrColumns.IndexOf("CampaignName") >= 0)
            {
                colsSQL += "CA.CampName as CampaignName,";
                tblSQL += "Left Join Campaign CA on J.CampaignID = CA.ID ";
            }
            if (arrColumns.IndexOf("OrgPartner") >= 0)
            {
                colsSQL += "OP.Name as OrgPartner,  ";
                tblSQL += "Left Join Staff OP on J.OrgPartnerID = OP.ID ";
            }
            if (arrColumns.IndexOf("NominalCode") >= 0)
            {
                colsSQL += "NA.Code as NominalCode,";
                tblSQL += "Left Join NominalAnalysis NA on J.NominalID = NA.ID ";
            }
            if (arrColumns.IndexOf("VATCode") >= 0 || arrColumns.IndexOf("VATRate") >= 0)
            {
                colsSQL += "VR.Code as VATCode, VR.Rate as VATRate, ";
                tblSQL += "Left Join VATRate VR on J.VATID = VR.ID ";
            }
            if (arrColumns.IndexOf("CreditTerms") >= 0)
            {
                colsSQL += "CT.Description as CreditTerms,  ";
                tblSQL += "Left Join CreditTerms CT on J.CreditTermsID = CT.ID ";
            }
            if (arrColumns.IndexOf("WIPDisc") >= 0)
            {
                colsSQL += "WD.Discount as WIPDisc, ";
                tblSQL += "Left Join WIPDiscount WD on J.WIPDiscID = WD.ID ";
            }

            // Needed unconditionally because the WHERE below filters on O.Description.
            colsSQL += "O.Description as Office, ";
            tblSQL += "Left Join Office O on J.OfficeID = O.ID ";

            if (arrColumns.IndexOf("Partner") >= 0)
            {
                colsSQL += "SP.Name as Partner,";
                tblSQL += "Left Join Staff SP on J.PartnerID = SP.ID ";
            }
            if (arrColumns.IndexOf("Department") >= 0)
            {
                colsSQL += "D.Description as Department,  ";
                tblSQL += "Left Join Department D on J.DeptID = D.ID ";
            }
            if (arrColumns.IndexOf("Manager") >= 0)
            {
                colsSQL += "SM.Name as Manager,";
                tblSQL += "Left Join Staff SM on J.ManagerID = SM.ID ";
            }
            if (arrColumns.IndexOf("LeadStaff") >= 0)
            {
                colsSQL += "LS.Name as LeadStaff,";
                tblSQL += "Left Join Staff LS on J.LeadStaffID = LS.ID ";
            }
            if (arrColumns.IndexOf("JobStatus") >= 0 || hideClosedJobs == "Yes")
            {
                colsSQL += "JBS.Description as JobStatus,";
                tblSQL += "Left Join JobStatus JBS on J.StatusID = JBS.ID ";
            }
            if (arrColumns.IndexOf("SetBy") >= 0)
            {
                colsSQL += "SS.Name as SetBy,";
                tblSQL += "Left Join Staff SS on J.SetByID = SS.ID ";
            }
            if (arrColumns.IndexOf("ClientCode") >= 0 || arrColumns.IndexOf("ClientName") >= 0)
            {
                colsSQL += "CL.Code as ClientCode, NameCL.Name as ClientName, ";
                tblSQL += "Left Join Client CL on J.ClientID = CL.ID ";
                tblSQL += "Left Join Name NameCL on CL.NameID = NameCL.ID ";
            }
            colsSQL += " J.QuoteBalance, ";
            colsSQL += "J.CategoriesDesc ";
            #endregion
            #region AccessString
            if (this.ClientID > 0)
            { // Client Filterwise
                strWHERE = " WHERE J.ClientID = @ClientID";
                if (intFilterID > 0)
                { // Client & Partner Filterwise
                    if (strAccess == "Staffwise")
                        strWHERE += " AND J.LeadStaffID = @FilterID ";
                    else if (strAccess == "Managerwise")
                        strWHERE += " AND J.ManagerID = @FilterID ";
                    else if (strAccess == "Deptwise")
                        strWHERE += " AND J.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) ";
                    else if (strAccess == "Partnerwise")
                        strWHERE += " AND J.PartnerID = @FilterID ";
                    else if (strAccess == "Officewise")
                        strWHERE += " AND J.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";
                }
                if (hideClosedJobs == "Yes")
                    strWHERE += " AND (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
            }
            else
            { // Show All Clients
                if (intFilterID > 0)
                {
                    if (strAccess == "Staffwise")
                        strWHERE = " WHERE J.LeadStaffID = @FilterID ";
                    else if (strAccess == "Managerwise")
                        strWHERE = " WHERE J.ManagerID = @FilterID ";
                    else if (strAccess == "Deptwise")
                        strWHERE = " WHERE J.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) ";
                    else if (strAccess == "Partnerwise")
                        strWHERE = " WHERE J.PartnerID = @FilterID ";
                    else if (strAccess == "Officewise")
                        strWHERE = " WHERE J.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";
                    if (hideClosedJobs == "Yes")
                        strWHERE += " AND (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
                }
                else
                { // No Filter - All Clients
                    if (hideClosedJobs == "Yes")
                        strWHERE = " WHERE (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
                }
            }
            // The office condition has to open the WHERE clause when no other filter was built,
            // and otherwise join it with AND.
            if (strWHERE.Length == 0)
                strWHERE += " Where O.Description=@Office "; 
            else 
                strWHERE += " and O.Description=@Office ";
            #endregion
            strSQL = colsSQL + tblSQL + strWHERE;
            strSQL += " Order By J.CODE"; //JobCode
            SqlDataAdapter adpt = new SqlDataAdapter();
            try
            {
                //Push the data In
                if (sqlConn.State != System.Data.ConnectionState.Closed) sqlConn.Close();
                adpt.SelectCommand = new SqlCommand(strSQL, sqlConn);
                // @Office is always bound, because the office condition is always present.
                adpt.SelectCommand.Parameters.Add(new SqlParameter("@Office", SqlDbType.VarChar));
                adpt.SelectCommand.Parameters["@Office"].Value = strOffice;
                if (this.ClientID > 0)
                {
                    adpt.SelectCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                    adpt.SelectCommand.Parameters["@ClientID"].Value = this.ClientID;
                }
                if (intFilterID > 0)
                {
                    adpt.SelectCommand.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
                    adpt.SelectCommand.Parameters["@FilterID"].Value = intFilterID;
                }
                adpt.Fill(dtblData);
            }
            catch (System.Exception e)
            {
                ErrorMsg = e.Message;
            }
            Cursor.Current = Cursors.Default;
            return dtblData;
        }

        /// <summary>
        /// Overload picked by the extra string argument, whose value is not read. It returns a
        /// fixed set of columns with display text for dates and the year-end. The DataTable columns
        /// are declared in the same order as the values in each Rows.Add array, which fills them by
        /// position.
        /// </summary>
        public System.Data.DataTable FetchGridData(string strAccess, int intFilterID, string strArchitect)
        {
            Cursor.Current = Cursors.WaitCursor;
            System.Data.DataTable dtblData = new System.Data.DataTable();
            int intSettlementDays = 0;
            string strStartDate = null;
            string strYearEnd = null;
            string strFeesBudgetDt = null;
            string strFeesProvDt = null;
            string strWIPBudgetDt = null;
            string strWIPProvDt = null;
            string strDateSet = null;
            strSQL = "SELECT J.ID, J.ClientID, J.CategoryID, J.Code, J.Name, J.OtherRef, J.ScheduleID, J.AddrID1, NCON1.Name as Contact1, CON1.CPosition as Position1, NCON2.Name as Contact2, CON2.CPosition as Position2, J.OrgPartnerID, J.StartDate, J.YearEnd, J.CampaignID, J.NominalID, J.VATID, J.CreditTermsID, J.CostCentreID, CS.Code as CostCentreCode, CS.Description as CostCentreName, J.SettlementDays, J.SettlementDisc, J.WIPDiscID, J.FeesLimit, J.FeesBudget, J.FeesBudgetDt, J.FeesProv, J.FeesProvDt, J.WIPLimit, J.WIPBudget, J.WIPBudgetDt, J.WIPProv, J.WIPProvDt,  J.OfficeID, J.PartnerID, J.DeptID, J.ManagerID, J.LeadStaffID, J.ServicesUsed, J.ServicesUsedDesc, J.StatusID,  J.SetByID, J.DateSet,  J.Password, J.WIPBalance, J.FeesBalance, JC.Description as CategoryDesc, JS.Description as ScheduleDesc, A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 as Addr1, A.City1, A.County1, A.PostCode1, A.Country1, J.Phone1, J.Phone2, J.Mobile1, J.Mobile2,  J.Fax, J.Email1, J.Email2, J.Web, J.Other1, J.Other2, CA.CampName as CampaignName, OP.Name as OrgPartnerName,  NA.Code as NominalCode, VR.Code as VATCode, VR.Rate as VATRate, CT.Description as CreditTerms,  WD.Discount as WIPDisc, O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc,  SM.Name as ManagerName, LS.Name as LeadStaffName,  JBS.Description as JobStatusDesc, SS.Name as SetByName, J.CategoriesDesc,J.QuoteBalance FROM Job J Left Join Contact CON1 on J.Contact1ID = CON1.ID Left Join Name NCON1 on CON1.NameID = NCON1.ID Left Join Contact CON2 on J.Contact2ID = CON2.ID Left Join Name NCON2 on CON2.NameID = NCON2.ID Left Join JobCategory JC on J.CategoryID = JC.ID Left Join WorkSchedule JS on J.ScheduleID = JS.ID Left Join Address A on J.AddrID1 = A.ID Left Join Campaign CA on J.CampaignID = CA.ID Left Join Staff OP on J.OrgPartnerID = OP.ID Left Join NominalAnalysis NA on J.NominalID = NA.ID Left Join VATRate VR on J.VATID = VR.ID Left Join CreditTerms CT on J.CreditTermsID = CT.ID Left Join WIPDiscount WD on J.WIPDiscID = WD.ID Left Join CostCentre CS on J.CostCentreID = CS.ID Left Join Office O on J.OfficeID = O.ID Left Join Staff SP on J.PartnerID = SP.ID Left Join Department D on J.DeptID = D.ID Left Join Staff SM on J.ManagerID = SM.ID Left Join Staff LS on J.LeadStaffID = LS.ID Left Join JobStatus JBS on J.StatusID = JBS.ID Left Join Staff SS on J.SetByID = SS.ID ";
            // The access conditions below are each joined with AND to this WHERE clause.
            strSQL += " WHERE 1 = 1";
            if (intFilterID > 0)
            {
                if (strAccess == "Staffwise")
                    strSQL += " AND J.LeadStaffID = @FilterID ";
                else if (strAccess == "Managerwise")
                    strSQL += " AND J.ManagerID = @FilterID ";
                else if (strAccess == "Deptwise")
                    strSQL += " AND J.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) ";
                else if (strAccess == "Partnerwise")
                    strSQL += " AND J.PartnerID = @FilterID ";
                else if (strAccess == "Officewise")
                    strSQL += " AND J.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";
            }
            if (GetHideClosedJobs() == "Yes")
                strSQL += " AND (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
            strSQL += " Order By J.CODE";
            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters["@ClientID"].Value = this.ClientID ;
                if (intFilterID > 0)
                {
                    objCommand.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
                    objCommand.Parameters["@FilterID"].Value = intFilterID;
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                // The column order here must match, position for position, the object array passed
                // to Rows.Add below.
                dtblData.Columns.Add("ID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ClientID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CategoryID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("AddrID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("JobDescription", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CategoryType", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Office", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Partner", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Department", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Manager", System.Type.GetType("System.String"));
                dtblData.Columns.Add("WIPBalance", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesBalance", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("CCCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CCName", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ScheduleDesc", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Address", System.Type.GetType("System.String"));
                dtblData.Columns.Add("City1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("County1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Phone1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Contact1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("OtherRef", System.Type.GetType("System.String"));
                dtblData.Columns.Add("PostCode1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Country1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Phone2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Mobile1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Mobile2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Fax", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Email1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Email2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Web", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Other1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Other2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Position1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Contact2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Position2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CampaignName", System.Type.GetType("System.String"));
                dtblData.Columns.Add("OrgPartner", System.Type.GetType("System.String"));
                dtblData.Columns.Add("StartDate", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("YearEnd", System.Type.GetType("System.String"));
                dtblData.Columns.Add("NominalCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("CreditTerms", System.Type.GetType("System.String"));
                dtblData.Columns.Add("SettlementDays", System.Type.GetType("System.Int32"));
                dtblData.Columns.Add("SettlementDisc", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPDisc", System.Type.GetType("System.String"));
                dtblData.Columns.Add("FeesLimit", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesBudget", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesBudgetDt", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("FeesProv", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesProvDt", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("WIPLimit", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPBudget", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPBudgetDt", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("WIPProv", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPProvDt", System.Type.GetType("System.String"));
                dtblData.Columns.Add("LeadStaff", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ServicesUsed", System.Type.GetType("System.String"));
                dtblData.Columns.Add("JobStatus", System.Type.GetType("System.String"));
                dtblData.Columns.Add("SetBy", System.Type.GetType("System.String"));
                dtblData.Columns.Add("DateSet", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("Password", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CategoriesDesc", System.Type.GetType("System.String"));
                dtblData.Columns.Add("QuoteBalance", System.Type.GetType("System.String"));
                while (oReader.Read())
                {

                    double WIPBalance;
                    // NULL money values come through as "" and ConvertString turns them into 0.
                    WIPBalance = ConvertString(oReader["WIPBalance"].ToString());
                    double FeesBalance;
                    FeesBalance = ConvertString(oReader["FeesBalance"].ToString());
                    double VATRate;
                    VATRate = ConvertString(oReader["VATRate"].ToString());
                    double SettlementDisc;
                    SettlementDisc = ConvertString(oReader["SettlementDisc"].ToString());
                    double FeesLimit;
                    FeesLimit = ConvertString(oReader["FeesLimit"].ToString());
                    double FeesBudget;
                    FeesBudget = ConvertString(oReader["FeesBudget"].ToString());
                    double FeesProv;
                    FeesProv = ConvertString(oReader["FeesProv"].ToString());
                    double WIPLimit;
                    WIPLimit = ConvertString(oReader["WIPLimit"].ToString());
                    double WIPBudget;
                    WIPBudget = ConvertString(oReader["WIPBudget"].ToString());
                    double WIPProv;
                    WIPProv = ConvertString(oReader["WIPProv"].ToString());
                    // A NULL SettlementDays is shown as 0 rather than left empty.
                    if (!oReader.IsDBNull(oReader.GetOrdinal("SettlementDays")))
                    {
                        intSettlementDays = System.Convert.ToInt32(oReader["SettlementDays"].ToString());
                    }
                    else
                    {
                        intSettlementDays = 0;
                    }
                    // Convert.ToDateTime throws on DBNull, so a NULL date becomes a null cell
                    // through the catch.
                    try { strStartDate = System.Convert.ToDateTime(oReader["StartDate"]).ToString(); }
                    catch { strStartDate = null; }
                    try
                    {
                        strYearEnd = System.Convert.ToDateTime(oReader["YearEnd"]).ToString();
                        // Side effect: the dtYearEnd field is overwritten with each row's year-end
                        // while the grid is built.
                        this.dtYearEnd = System.Convert.ToDateTime(oReader["YearEnd"]);
                        string monthName = this.GetMonthName(this.dtYearEnd.Month);
                        string strTemp = this.dtYearEnd.Day.ToString();
                        // The suffix follows the last digit of the day. Examples: 1 -> "1st", 22
                        // -> "22nd", 23 -> "23rd", 14 -> "14th". With the month added, 31 March
                        // becomes "31st March".
                        if (strTemp.Trim().EndsWith("1")) strTemp = strTemp + "st ";
                        else if (strTemp.Trim().EndsWith("2")) strTemp = strTemp + "nd ";
                        else if (strTemp.Trim().EndsWith("3")) strTemp = strTemp + "rd ";
                        else strTemp = strTemp + "th ";
                        strYearEnd = strTemp + monthName;
                    }
                    catch { strYearEnd = null; }
                    try { strFeesBudgetDt = System.Convert.ToDateTime(oReader["FeesBudgetDt"]).ToString(); }
                    catch { strFeesBudgetDt = null; }
                    try { strFeesProvDt = System.Convert.ToDateTime(oReader["FeesProvDt"]).ToString(); }
                    catch { strFeesProvDt = null; }
                    try { strWIPBudgetDt = System.Convert.ToDateTime(oReader["WIPBudgetDt"]).ToString(); }
                    catch { strWIPBudgetDt = null; }
                    try { strWIPProvDt = System.Convert.ToDateTime(oReader["WIPProvDt"]).ToString(); }
                    catch { strWIPProvDt = null; }
                    try { strDateSet = System.Convert.ToDateTime(oReader["DateSet"]).ToString(); }
                    catch { strDateSet = null; }
                    // Values are placed by position to match the column list above. The Address
                    // text is trimmed because its parts are joined with spaces.
                    dtblData.Rows.Add(new object[] { oReader["ID"].ToString(), oReader["ClientID"].ToString(), oReader["CategoryID"].ToString(), oReader["AddrID1"].ToString(), oReader["Code"].ToString(), oReader["Name"].ToString(), oReader["CategoryDesc"].ToString(), oReader["OfficeDesc"].ToString(), oReader["PartnerName"].ToString(), oReader["DeptDesc"].ToString(), oReader["ManagerName"].ToString(), WIPBalance, FeesBalance, oReader["CostCentreCode"].ToString(), oReader["CostCentreName"].ToString(), oReader["ScheduleDesc"].ToString(), oReader["Addr1"].ToString().Trim(), oReader["City1"].ToString(), oReader["County1"].ToString(), oReader["Phone1"].ToString(), oReader["Contact1"].ToString(), oReader["OtherRef"].ToString(), oReader["postCode1"].ToString(), oReader["Country1"].ToString(), oReader["Phone2"].ToString(), oReader["Mobile1"].ToString(), oReader["Mobile2"].ToString(), oReader["Fax"].ToString(), oReader["EMail1"].ToString(), oReader["EMail2"].ToString(), oReader["Web"].ToString(), oReader["Other1"].ToString(), oReader["Other2"].ToString(), oReader["Position1"].ToString(), oReader["Contact2"].ToString(), oReader["Position2"].ToString(), oReader["CampaignName"].ToString(), oReader["OrgPartnerName"].ToString(), strStartDate, strYearEnd, oReader["NominalCode"].ToString(), oReader["VATCode"].ToString(), VATRate, oReader["CreditTerms"].ToString(), intSettlementDays, SettlementDisc, oReader["WIPDisc"].ToString(), FeesLimit, FeesBudget, strFeesBudgetDt, FeesProv, strFeesProvDt, WIPLimit, WIPBudget, strWIPBudgetDt, WIPProv, strWIPProvDt, oReader["LeadStaffName"].ToString(), oReader["ServicesUsedDesc"].ToString(), oReader["JobStatusDesc"].ToString(), oReader["SetByName"].ToString(), strDateSet, oReader["Password"].ToString(), oReader["CategoriesDesc"].ToString(), ConvertString(oReader["QuoteBalance"].ToString()) });

                }

                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch (System.Exception e)
            {
                objCommand.Connection.Close();
                objCommand.Dispose();
                ErrorMsg = e.ToString();
            }
            Cursor.Current = Cursors.Default;
            return dtblData;
        }
        /// <summary>
        /// Same as the overload above, plus client code and name columns. The WHERE on ClientID is
        /// added only when intClientID &gt; 0.
        /// </summary>
        public System.Data.DataTable FetchGridData(string strAccess, int intFilterID, string strArchitect, int intClientID)
        {
            Cursor.Current = Cursors.WaitCursor;
            System.Data.DataTable dtblData = new System.Data.DataTable();
            int intSettlementDays = 0;
            string strStartDate = null;
            string strYearEnd = null;
            string strFeesBudgetDt = null;
            string strFeesProvDt = null;
            string strWIPBudgetDt = null;
            string strWIPProvDt = null;
            string strDateSet = null;
            string strClientCode = "";
            string strClientName = "";
            strSQL = "SELECT J.ID, J.ClientID, J.CategoryID, J.Code, J.Name, J.OtherRef, J.ScheduleID, J.AddrID1, NCON1.Name as Contact1, CON1.CPosition as Position1, NCON2.Name as Contact2, CON2.CPosition as Position2, J.OrgPartnerID, J.StartDate, J.YearEnd, J.CampaignID, J.NominalID, J.VATID, J.CreditTermsID, J.CostCentreID, CS.Code as CostCentreCode, CS.Description as CostCentreName, J.SettlementDays, J.SettlementDisc, J.WIPDiscID, J.FeesLimit, J.FeesBudget, J.FeesBudgetDt, J.FeesProv, J.FeesProvDt, J.WIPLimit, J.WIPBudget, J.WIPBudgetDt, J.WIPProv, J.WIPProvDt,  J.OfficeID, J.PartnerID, J.DeptID, J.ManagerID, J.LeadStaffID, J.ServicesUsed, J.ServicesUsedDesc, J.StatusID,  J.SetByID, J.DateSet,  J.Password, J.WIPBalance, J.FeesBalance, JC.Description as CategoryDesc, JS.Description as ScheduleDesc, A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 as Addr1, A.City1, A.County1, A.PostCode1, A.Country1, J.Phone1, J.Phone2, J.Mobile1, J.Mobile2,  J.Fax, J.Email1, J.Email2, J.Web, J.Other1, J.Other2, CA.CampName as CampaignName, OP.Name as OrgPartnerName,  NA.Code as NominalCode, VR.Code as VATCode, VR.Rate as VATRate, CT.Description as CreditTerms,  WD.Discount as WIPDisc, O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc,  SM.Name as ManagerName, LS.Name as LeadStaffName,  JBS.Description as JobStatusDesc, SS.Name as SetByName, J.CategoriesDesc,CL.Code as ClientCode,NameCL.Name as ClientName,J.QuoteBalance FROM Job J Left Join Contact CON1 on J.Contact1ID = CON1.ID Left Join Name NCON1 on CON1.NameID = NCON1.ID Left Join Contact CON2 on J.Contact2ID = CON2.ID Left Join Name NCON2 on CON2.NameID = NCON2.ID Left Join JobCategory JC on J.CategoryID = JC.ID Left Join WorkSchedule JS on J.ScheduleID = JS.ID Left Join Address A on J.AddrID1 = A.ID Left Join Campaign CA on J.CampaignID = CA.ID Left Join Staff OP on J.OrgPartnerID = OP.ID Left Join NominalAnalysis NA on J.NominalID = NA.ID Left Join VATRate VR on J.VATID = VR.ID Left Join CreditTerms CT on J.CreditTermsID = CT.ID Left Join WIPDiscount WD on J.WIPDiscID = WD.ID Left Join CostCentre CS on J.CostCentreID = CS.ID Left Join Office O on J.OfficeID = O.ID Left Join Staff SP on J.PartnerID = SP.ID Left Join Department D on J.DeptID = D.ID Left Join Staff SM on J.ManagerID = SM.ID Left Join Staff LS on J.LeadStaffID = LS.ID Left Join JobStatus JBS on J.StatusID = JBS.ID Left Join Staff SS on J.SetByID = SS.ID Left Join Client CL on J.ClientID = CL.ID Left Join Name NameCL on CL.NameID = NameCL.ID";
            strSQL += " WHERE 1 = 1";
            if (intClientID > 0)
                strSQL += " AND J.ClientID = @ClientID";
            if (intFilterID > 0)
            {
                if (strAccess == "Staffwise")
                    strSQL += " AND J.LeadStaffID = @FilterID ";
                else if (strAccess == "Managerwise")
                    strSQL += " AND J.ManagerID = @FilterID ";
                else if (strAccess == "Deptwise")
                    strSQL += " AND J.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) ";
                else if (strAccess == "Partnerwise")
                    strSQL += " AND J.PartnerID = @FilterID ";
                else if (strAccess == "Officewise")
                    strSQL += " AND J.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";


            }
            if (GetHideClosedJobs() == "Yes")
                strSQL += " AND (JBS.Description <> 'Closed' OR JBS.Description IS NULL)";
            strSQL += " Order By J.CODE";
            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                // @ClientID is always bound from intClientID, even when the query has no client
                // condition. An unused parameter is ignored by the server.
                objCommand.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                objCommand.Parameters["@ClientID"].Value = intClientID;
                if (intFilterID > 0)
                {
                    objCommand.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
                    objCommand.Parameters["@FilterID"].Value = intFilterID;
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                dtblData.Columns.Add("ID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ClientID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CategoryID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("AddrID", System.Type.GetType("System.String"));
                dtblData.Columns.Add("JobCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("JobDescription", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CategoryType", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Office", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Partner", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Department", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Manager", System.Type.GetType("System.String"));
                dtblData.Columns.Add("WIPBalance", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesBalance", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("CCCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CCName", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ScheduleDesc", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Address", System.Type.GetType("System.String"));
                dtblData.Columns.Add("City1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("County1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Phone1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Contact1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("OtherRef", System.Type.GetType("System.String"));
                dtblData.Columns.Add("PostCode1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Country1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Phone2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Mobile1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Mobile2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Fax", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Email1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Email2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Web", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Other1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Other2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Position1", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Contact2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("Position2", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CampaignName", System.Type.GetType("System.String"));
                dtblData.Columns.Add("OrgPartner", System.Type.GetType("System.String"));
                dtblData.Columns.Add("StartDate", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("YearEnd", System.Type.GetType("System.String"));
                dtblData.Columns.Add("NominalCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("VATCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("VATRate", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("CreditTerms", System.Type.GetType("System.String"));
                dtblData.Columns.Add("SettlementDays", System.Type.GetType("System.Int32"));
                dtblData.Columns.Add("SettlementDisc", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPDisc", System.Type.GetType("System.String"));
                dtblData.Columns.Add("FeesLimit", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesBudget", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesBudgetDt", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("FeesProv", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("FeesProvDt", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("WIPLimit", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPBudget", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPBudgetDt", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("WIPProv", System.Type.GetType("System.Double"));
                dtblData.Columns.Add("WIPProvDt", System.Type.GetType("System.String"));
                dtblData.Columns.Add("LeadStaff", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ServicesUsed", System.Type.GetType("System.String"));
                dtblData.Columns.Add("JobStatus", System.Type.GetType("System.String"));
                dtblData.Columns.Add("SetBy", System.Type.GetType("System.String"));
                dtblData.Columns.Add("DateSet", System.Type.GetType("System.DateTime"));
                dtblData.Columns.Add("Password", System.Type.GetType("System.String"));
                dtblData.Columns.Add("CategoriesDesc", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ClientCode", System.Type.GetType("System.String"));
                dtblData.Columns.Add("ClientName", System.Type.GetType("System.String"));
                dtblData.Columns.Add("QuoteBalance", System.Type.GetType("System.String"));
                while (oReader.Read())
                {

                    double WIPBalance;
                    WIPBalance = ConvertString(oReader["WIPBalance"].ToString());
                    double FeesBalance;
                    FeesBalance = ConvertString(oReader["FeesBalance"].ToString());
                    double VATRate;
                    VATRate = ConvertString(oReader["VATRate"].ToString());
                    double SettlementDisc;
                    SettlementDisc = ConvertString(oReader["SettlementDisc"].ToString());
                    double FeesLimit;
                    FeesLimit = ConvertString(oReader["FeesLimit"].ToString());
                    double FeesBudget;
                    FeesBudget = ConvertString(oReader["FeesBudget"].ToString());
                    double FeesProv;
                    FeesProv = ConvertString(oReader["FeesProv"].ToString());
                    double WIPLimit;
                    WIPLimit = ConvertString(oReader["WIPLimit"].ToString());
                    double WIPBudget;
                    WIPBudget = ConvertString(oReader["WIPBudget"].ToString());
                    double WIPProv;
                    WIPProv = ConvertString(oReader["WIPProv"].ToString());
                    if (!oReader.IsDBNull(oReader.GetOrdinal("SettlementDays")))
                    {

                        intSettlementDays = System.Convert.ToInt32(oReader["SettlementDays"].ToString());
                    }
                    else
                    {
                        intSettlementDays = 0;
                    }
                    try { strStartDate = System.Convert.ToDateTime(oReader["StartDate"]).ToString(); }
                    catch { strStartDate = null; }
                    try
                    {
                        strYearEnd = System.Convert.ToDateTime(oReader["YearEnd"]).ToString();
                        this.dtYearEnd = System.Convert.ToDateTime(oReader["YearEnd"]);
                        string monthName = this.GetMonthName(this.dtYearEnd.Month);
                        string strTemp = this.dtYearEnd.Day.ToString();
                        if (strTemp.Trim().EndsWith("1")) strTemp = strTemp + "st ";
                        else if (strTemp.Trim().EndsWith("2")) strTemp = strTemp + "nd ";
                        else if (strTemp.Trim().EndsWith("3")) strTemp = strTemp + "rd ";
                        else strTemp = strTemp + "th ";
                        strYearEnd = strTemp + monthName;
                    }
                    catch { strYearEnd = null; }
                    try { strFeesBudgetDt = System.Convert.ToDateTime(oReader["FeesBudgetDt"]).ToString(); }
                    catch { strFeesBudgetDt = null; }
                    try { strFeesProvDt = System.Convert.ToDateTime(oReader["FeesProvDt"]).ToString(); }
                    catch { strFeesProvDt = null; }
                    try { strWIPBudgetDt = System.Convert.ToDateTime(oReader["WIPBudgetDt"]).ToString(); }
                    catch { strWIPBudgetDt = null; }
                    try { strWIPProvDt = System.Convert.ToDateTime(oReader["WIPProvDt"]).ToString(); }
                    catch { strWIPProvDt = null; }
                    try { strDateSet = System.Convert.ToDateTime(oReader["DateSet"]).ToString(); }
                    catch { strDateSet = null; }
                    // Trimmed so that padded Char codes and names display without trailing spaces.
                    strClientCode = oReader["ClientCode"].ToString().Trim();
                    strClientName = oReader["ClientName"].ToString().Trim();
                    dtblData.Rows.Add(new object[] { oReader["ID"].ToString(), oReader["ClientID"].ToString(), oReader["CategoryID"].ToString(), oReader["AddrID1"].ToString(), oReader["Code"].ToString(), oReader["Name"].ToString(), oReader["CategoryDesc"].ToString(), oReader["OfficeDesc"].ToString(), oReader["PartnerName"].ToString(), oReader["DeptDesc"].ToString(), oReader["ManagerName"].ToString(), WIPBalance, FeesBalance, oReader["CostCentreCode"].ToString(), oReader["CostCentreName"].ToString(), oReader["ScheduleDesc"].ToString(), oReader["Addr1"].ToString().Trim(), oReader["City1"].ToString(), oReader["County1"].ToString(), oReader["Phone1"].ToString(), oReader["Contact1"].ToString(), oReader["OtherRef"].ToString(), oReader["postCode1"].ToString(), oReader["Country1"].ToString(), oReader["Phone2"].ToString(), oReader["Mobile1"].ToString(), oReader["Mobile2"].ToString(), oReader["Fax"].ToString(), oReader["EMail1"].ToString(), oReader["EMail2"].ToString(), oReader["Web"].ToString(), oReader["Other1"].ToString(), oReader["Other2"].ToString(), oReader["Position1"].ToString(), oReader["Contact2"].ToString(), oReader["Position2"].ToString(), oReader["CampaignName"].ToString(), oReader["OrgPartnerName"].ToString(), strStartDate, strYearEnd, oReader["NominalCode"].ToString(), oReader["VATCode"].ToString(), VATRate, oReader["CreditTerms"].ToString(), intSettlementDays, SettlementDisc, oReader["WIPDisc"].ToString(), FeesLimit, FeesBudget, strFeesBudgetDt, FeesProv, strFeesProvDt, WIPLimit, WIPBudget, strWIPBudgetDt, WIPProv, strWIPProvDt, oReader["LeadStaffName"].ToString(), oReader["ServicesUsedDesc"].ToString(), oReader["JobStatusDesc"].ToString(), oReader["SetByName"].ToString(), strDateSet, oReader["Password"].ToString(), oReader["CategoriesDesc"].ToString(), strClientCode, strClientName, ConvertString(oReader["QuoteBalance"].ToString()) });

                }

                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch (System.Exception e)
            {
                objCommand.Connection.Close();
                objCommand.Dispose();
                ErrorMsg = e.ToString();
            }
            Cursor.Current = Cursors.Default;
            return dtblData;
        }
        private double ConvertString(string strValue)
        {
            strValue.Trim();
            double dblVal = 0.00;
            if (strValue.Length > 0)
            {
                dblVal = System.Convert.ToDouble(strValue);
            }
            return dblVal;
        }
        #endregion

        #region Maintenance(for jobs)
        #region FetchData
        /// <summary>
        /// Loads the job whose ID is already set. It returns false if there is no such row or on a
        /// SqlException; in that case a message box is shown and ErrorMsg is set. Any column that
        /// is NULL keeps the reset default from InitDatabaseFields.
        /// </summary>
        public bool FetchData()
        {
            // Clears the previous job's values first, so nothing from an earlier load survives
            // into this one.
            this.InitDatabaseFields();
            // The VAT rate and code are taken from the VATRate master, aliased VATMaster*, not
            // from the rate and code copied onto the job row.
            strSQL = "SELECT J.*," +
                    "JC.Description as CategoryDesc, JS.Description as ScheduleDesc," +
                    "CS.Code as CostCentreCode, CS.Description as CostCentreName, " +
                    "A.Addr11, A.Addr12, A.Addr13, A.City1, A.County1, A.PostCode1, A.Country1, " +
                    "NCON1.Name as Contact1Name,NCON1.ID as Contact1NameID, CON1.CPosition as Position1Name, " +
                    "NCON2.Name as Contact2Name,NCON2.ID as Contact2NameID, CON2.CPosition as Position2Name, " +
                    "CA.CampName as CampaignName, OP.Name as OrgPartnerName, " +
                    "NA.Code as NominalCode, CT.Description as CreditTerms, WD.Discount as WIPDisc, " +
                    "O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, " +
                    "SM.Name as ManagerName, LS.Name as LeadStaffName, " +
                    "JBS.Description as JobStatus, SS.Name as SetByName, " +
                    "VR.Rate as VATMasterRate, VR.Code as VATMasterCode " +
                    "FROM Job J " +
                    "Left Join JobCategory JC on J.CategoryID = JC.ID "+
                    "Left Join WorkSchedule JS on J.ScheduleID = JS.ID "+
                    "Left Join CostCentre CS on J.CostCentreID = CS.ID "+
                    "Left Join Address A on J.AddrID1 = A.ID "+
                    "Left Join Contact CON1 on J.Contact1ID = CON1.ID " +
                    "Left Join Name NCON1 on CON1.NameID = NCON1.ID " +
                    "Left Join Contact CON2 on J.Contact2ID = CON2.ID " +
                    "Left Join Name NCON2 on CON2.NameID = NCON2.ID " +
                    "Left Join Campaign CA on J.CampaignID = CA.ID "+
                    "Left join STAFF OP on J.OrgPartnerID = OP.ID "+
                    "Left Join NominalAnalysis NA on J.NominalID = NA.ID "+
                    "Left Join CreditTerms CT on J.CreditTermsID = CT.ID "+
                    "Left Join WIPDiscount WD on J.WIPDiscID = WD.ID "+
                    "Left Join Office O on J.OfficeID = O.ID "+
                    "Left Join Staff SP on J.PartnerID = SP.ID "+
                    "Left Join Department D on J.DeptID = D.ID "+
                    "Left Join Staff SM on J.ManagerID = SM.ID "+
                    "Left Join Staff LS on J.LeadStaffID = LS.ID "+
                    "Left Join JobStatus JBS on J.StatusID = JBS.ID "+ 
                    "Left Join Staff SS on J.SetByID = SS.ID " +
                    "Left Join VATRate VR on J.VATID = VR.ID " + 
                    "WHERE J.ID = @ID " ;

            //Push the data In

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
                objCommand.Parameters["@ID"].Value = this.ID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    //Database Fields                    
                    if (oReader["ClientID"].ToString().Length > 0)
                    {
                        intClientID = int.Parse(oReader["ClientID"].ToString());
                    }
                    if (oReader["CategoryID"].ToString().Length > 0)
                    {
                        intCategoryID = int.Parse(oReader["CategoryID"].ToString());
                    }
                    strCategoryDesc = oReader["CategoryDesc"].ToString();
                    if (oReader["ScheduleID"].ToString().Length > 0)
                    {
                        intScheduleID = int.Parse(oReader["ScheduleID"].ToString());
                    }
                    if (oReader["CostCentreID"].ToString().Length > 0)
                    {
                        intCostCentreID = int.Parse(oReader["CostCentreID"].ToString());
                    }
                    strCode = oReader["Code"].ToString();
                    strName = oReader["Name"].ToString();
                    if (oReader["PrevYearJobID"].ToString().Length > 0)
                    {
                        intPrevYrJobID = int.Parse(oReader["PrevYearJobID"].ToString());
                    }
                    strAddr11 = oReader["Addr11"].ToString();
                    strCity1 = oReader["City1"].ToString();
                    strCounty1 = oReader["County1"].ToString();
                    strPhone1 = oReader["Phone1"].ToString();
                    strPhone2 = oReader["Phone2"].ToString();
                    strMobile1 = oReader["Mobile1"].ToString(); 
                    strMobile2 = oReader["Mobile2"].ToString();
                    strEmail1 = oReader["Email1"].ToString();
                    strEmail2 = oReader["Email2"].ToString();
                    strWeb = oReader["Web"].ToString();                    
                    strFax = oReader["Fax"].ToString();
                    strOther1 = oReader["Other1"].ToString();
                    strOther2 = oReader["Other2"].ToString();
                    strCostCentreCode = oReader["CostCentreCode"].ToString();
                    strCostCentreName = oReader["CostCentreName"].ToString();                    
                    if (oReader["Contact1ID"].ToString().Length > 0)
                    {
                        intContact1ID = int.Parse(oReader["Contact1ID"].ToString());
                    }
                    if (oReader["Contact1AddrID"].ToString().Length > 0)
                    {
                        intContact1AddrID = int.Parse(oReader["Contact1AddrID"].ToString());
                    }
                    if (oReader["Contact1NameID"].ToString().Length > 0)
                    {
                        intContact1NameID = int.Parse(oReader["Contact1NameID"].ToString());
                    }
                    if (oReader["Contact2NameID"].ToString().Length > 0)
                    {
                        intContact2NameID = int.Parse(oReader["Contact2NameID"].ToString());
                    }
                    strContact1 = oReader["Contact1Name"].ToString();
                    strOtherRef = oReader["OtherRef"].ToString();
                    if (oReader["AddrID1"].ToString().Length > 0)
                    {
                        intAddrID1 = int.Parse(oReader["AddrID1"].ToString());
                    }
                    if (oReader["AddrID2"].ToString().Length > 0)
                    {
                        intAddrID2 = int.Parse(oReader["AddrID2"].ToString());
                    }
                    if (oReader["AddrID3"].ToString().Length > 0)
                    {
                        intAddrID3 = int.Parse(oReader["AddrID3"].ToString());
                    }
                    strPosition1 = oReader["Position1Name"].ToString();
                    if (oReader["Contact2ID"].ToString().Length > 0)
                    {
                        intContact2ID = int.Parse(oReader["Contact2ID"].ToString());
                    }
                    if (oReader["Contact2AddrID"].ToString().Length > 0)
                    {
                        intContact2AddrID = int.Parse(oReader["Contact2AddrID"].ToString());
                    }
                    strContact2 = oReader["Contact2Name"].ToString();
                    strPosition2 = oReader["Position2Name"].ToString();
                    if (oReader["OrgPartnerID"].ToString().Length > 0)
                    {
                        intOrgPartnerID = int.Parse(oReader["OrgPartnerID"].ToString());
                    }
                    this.strOrgPartnerName = oReader["OrgPartnerName"].ToString();
                    if (oReader["StartDate"].ToString().Length > 0)
                    {
                        dtStartDate = System.Convert.ToDateTime(oReader["StartDate"].ToString());
                    }
                    if (oReader["YearEnd"].ToString().Length > 0)
                    {
                        dtYearEnd = System.Convert.ToDateTime(oReader["YearEnd"].ToString());
                    }
                    if (oReader["CampaignID"].ToString().Length > 0)
                    {
                        intCampaignID = int.Parse(oReader["CampaignID"].ToString());
                    }
                    if (oReader["NominalID"].ToString().Length > 0)
                    {
                        intNominalID = int.Parse(oReader["NominalID"].ToString());
                    }
                    if (oReader["VATID"].ToString().Length > 0)
                    {
                        intVATID = int.Parse(oReader["VATID"].ToString());
                    }
                    strVATCode = oReader["VATMasterCode"].ToString();
                    if (oReader["VATMasterRate"].ToString().Length > 0)
                    {
                        this.dblVATRate = System.Convert.ToDouble(oReader["VATMasterRate"].ToString());
                    }
                    if (oReader["CreditTermsID"].ToString().Length > 0)
                    {
                        intCreditTermsID = int.Parse(oReader["CreditTermsID"].ToString());
                    }
                    if (oReader["SettlementDays"].ToString().Length > 0)
                    {
                        intSettlementDays = int.Parse(oReader["SettlementDays"].ToString());
                    }
                    if (oReader["SettlementDisc"].ToString().Length > 0)
                    {
                        dblSettlementDisc = System.Convert.ToDouble(oReader["SettlementDisc"].ToString());
                    }
                    if (oReader["WIPDiscID"].ToString().Length > 0)
                    {
                        intWIPDiscID = int.Parse(oReader["WIPDiscID"].ToString());
                    }
                    if (oReader["FeesLimit"].ToString().Length > 0)
                    {
                        dblFeesLimit = System.Convert.ToDouble(oReader["FeesLimit"].ToString());
                    }
                    if (oReader["FeesBudget"].ToString().Length > 0)
                    {
                        dblFeesBudget = System.Convert.ToDouble(oReader["FeesBudget"].ToString());
                    }
                    if (oReader["FeesBudgetDt"].ToString().Length > 0)
                    {
                        dtFeesBudgetDt = System.Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
                    }
                    if (oReader["FeesProv"].ToString().Length > 0)
                    {
                        dblFeesProv = System.Convert.ToDouble(oReader["FeesProv"].ToString());
                    }
                    if (oReader["FeesProvDt"].ToString().Length > 0)
                    {
                        dtFeesProvDt = System.Convert.ToDateTime(oReader["FeesProvDt"].ToString());
                    }
                    if (oReader["FeesLastYear"].ToString().Length > 0)
                    {
                        dblFeesLastYear = System.Convert.ToDouble(oReader["FeesLastYear"].ToString());
                    }
                    if (oReader["WIPLimit"].ToString().Length > 0)
                    {
                        dblWIPLimit = System.Convert.ToDouble(oReader["WIPLimit"].ToString());
                    }
                    if (oReader["WIPBudget"].ToString().Length > 0)
                    {
                        dblWIPBudget = System.Convert.ToDouble(oReader["WIPBudget"].ToString());
                    }
                    if (oReader["WIPBudgetDt"].ToString().Length > 0)
                    {
                        dtWIPBudgetDt = System.Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
                    }
                    if (oReader["WIPProv"].ToString().Length > 0)
                    {
                        dblWIPProv = System.Convert.ToDouble(oReader["WIPProv"].ToString());
                    }
                    if (oReader["WIPProvDt"].ToString().Length > 0)
                    {
                        dtWIPProvDt = System.Convert.ToDateTime(oReader["WIPProvDt"].ToString());
                    }
                    if (oReader["WIPLastYear"].ToString().Length > 0)
                    {
                        dblWIPLastYear = System.Convert.ToDouble(oReader["WIPLastYear"].ToString());
                    }
                    if (oReader["OfficeID"].ToString().Length > 0)
                    {
                        intOfficeID = int.Parse(oReader["OfficeID"].ToString());
                    }
                    strOfficeDesc = oReader["OfficeDesc"].ToString();
                    if (oReader["PartnerID"].ToString().Length > 0)
                    {
                        intPartnerID = int.Parse(oReader["PartnerID"].ToString());
                    }
                    strPartnerName = oReader["PartnerName"].ToString();
                    if (oReader["DeptID"].ToString().Length > 0)
                    {
                        intDeptID = int.Parse(oReader["DeptID"].ToString());
                    }
                    strDeptDesc = oReader["DeptDesc"].ToString();
                    if (oReader["ManagerID"].ToString().Length > 0)
                    {
                        intManagerID = int.Parse(oReader["ManagerID"].ToString());
                    }
                    strManagerName = oReader["ManagerName"].ToString();
                    if (oReader["LeadStaffID"].ToString().Length > 0)
                    {
                        intLeadStaffID = int.Parse(oReader["LeadStaffID"].ToString());
                    }
                    strLeadStaffName = oReader["LeadStaffName"].ToString();
                    strServicesUsed = oReader["ServicesUsed"].ToString();
                    strServicesUsedDesc = oReader["ServicesUsedDesc"].ToString();
                    if (oReader["StatusID"].ToString().Length > 0)
                    {
                        intStatusID = int.Parse(oReader["StatusID"].ToString());
                    }
                    strStatusDesc = oReader["JobStatus"].ToString();
                    if (oReader["SetByID"].ToString().Length > 0)
                    {
                        intSetByID = int.Parse(oReader["SetByID"].ToString());
                    }
                    if (oReader["DateSet"].ToString().Length > 0)
                    {
                        dtDateSet = System.Convert.ToDateTime(oReader["DateSet"].ToString());
                    }
                    strPassword = oReader["Password"].ToString();
                    strCategories = oReader["Categories"].ToString();
                    strCategoriesDesc = oReader["CategoriesDesc"].ToString();
                    strSkypeId = oReader["SkypeId"].ToString();
                    //Close All connections
                    oReader.Close();
                    objCommand.Connection.Close();
                    objCommand.Dispose();
                    return true;

                }
                else
                {
                    //Close All connections
                    objCommand.Connection.Close();
                    objCommand.Dispose();
                    return false;
                }

            }
            catch (System.Data.SqlClient.SqlException e)
            {
                MessageBox.Show(e.Message);
                this.ErrorMsg = e.Message.ToString();
                //Close All connections
                objCommand.Connection.Close();
                objCommand.Dispose();
                return false;
            }
            finally
            {
                //nothing here
            }
        }
        #endregion
        #region FetchDefaults(FromJobMandatory)
        /// <summary>
        /// Loads the new-job defaults from the first JobMandatory row into the same fields a job
        /// uses, so a new-job form can be filled from this object. It returns false if there is no
        /// row or on a SqlException.
        /// </summary>
        public bool FetchJobDefaultData()
        {
            InitDatabaseFields();
            strSQL = "SELECT J.CategoryID,J.CampaignID,J.OrgPartnerID,J.StartDate,J.NominalID,J.VATID,J.CreditTermsID,J.SettlementDays,J.SettlementDisc,J.WIPDiscID,J.FeesLimit,J.FeesBudget,J.FeesBudgetDt,J.FeesProv,J.FeesProvDt,J.WIPLimit,J.WIPBudget,J.WIPBudgetDt,J.WIPProv,J.WIPProvDt,J.OfficeID,J.PartnerID,J.DeptID,J.ManagerID,J.LeadStaffID,J.Addr11,J.Addr12,J.Addr13,J.Addr14,J.City1,J.County1,J.Country1,J.PostCode1,J.Addr21,J.Addr22,J.Addr23,J.Addr24,J.City2,J.County2,J.Country2,J.PostCode2,J.Addr31,J.Addr32,J.Addr33,J.Addr34,J.City3,J.County3,J.Country3,J.PostCode3,J.Phone,J.Mobile,J.Fax,J.Email,J.Web, JC.Description as CategoryDesc, CA.CampName as CampaignName, OP.Name as OrgPartnerName, NA.Code as NominalCode, VR.Code VatCode, VR.Rate VatRate, CT.Description as CreditTerms, WD.Discount as WIPDisc, O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, SM.Name as ManagerName, LS.Name as LeadStaffName FROM JobMandatory J Left Join JobCategory JC on J.CategoryID = JC.ID Left Join Campaign CA on J.CampaignID = CA.ID Left join STAFF OP on J.OrgPartnerID = OP.ID Left Join NominalAnalysis NA on J.NominalID = NA.ID Left Join VATRate VR on J.VATID = VR.ID Left Join CreditTerms CT on J.CreditTermsID = CT.ID Left Join WIPDiscount WD on J.WIPDiscID = WD.ID Left Join Office O on J.OfficeID = O.ID Left Join Staff SP on J.PartnerID = SP.ID Left Join Department D on J.DeptID = D.ID Left Join Staff SM on J.ManagerID = SM.ID Left Join Staff LS on J.LeadStaffID = LS.ID ";
            //Push the data In

            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    //Database Fields
                    if (oReader["CategoryID"].ToString().Length > 0)
                    {
                        intCategoryID = int.Parse(oReader["CategoryID"].ToString());
                    }
                    if (oReader["CampaignID"].ToString().Length > 0)
                    {
                        intCampaignID = int.Parse(oReader["CampaignID"].ToString());
                    }
                    if (oReader["OrgPartnerID"].ToString().Length > 0)
                    {
                        intOrgPartnerID = int.Parse(oReader["OrgPartnerID"].ToString());
                    }
                    this.strOrgPartnerName = oReader["OrgPartnerName"].ToString();
                    if (oReader["StartDate"].ToString().Length > 0)
                    {
                        dtStartDate = System.Convert.ToDateTime(oReader["StartDate"].ToString());
                    }
                    if (oReader["NominalID"].ToString().Length > 0)
                    {
                        intNominalID = int.Parse(oReader["NominalID"].ToString());
                    }
                    if (oReader["VATID"].ToString().Length > 0)
                    {
                        intVATID = int.Parse(oReader["VATID"].ToString());
                    }
                    strVATCode = oReader["VATCode"].ToString();
                    if (oReader["VATRate"].ToString().Length > 0)
                    {
                        this.dblVATRate = System.Convert.ToDouble(oReader["VATRate"].ToString());
                    }
                    if (oReader["CreditTermsID"].ToString().Length > 0)
                    {
                        intCreditTermsID = int.Parse(oReader["CreditTermsID"].ToString());
                    }
                    if (oReader["SettlementDays"].ToString().Length > 0)
                    {
                        intSettlementDays = int.Parse(oReader["SettlementDays"].ToString());
                    }
                    if (oReader["SettlementDisc"].ToString().Length > 0)
                    {
                        dblSettlementDisc = System.Convert.ToDouble(oReader["SettlementDisc"].ToString());
                    }
                    if (oReader["WIPDiscID"].ToString().Length > 0)
                    {
                        intWIPDiscID = int.Parse(oReader["WIPDiscID"].ToString());
                    }
                    if (oReader["FeesLimit"].ToString().Length > 0)
                    {
                        dblFeesLimit = System.Convert.ToDouble(oReader["FeesLimit"].ToString());
                    }
                    if (oReader["FeesBudget"].ToString().Length > 0)
                    {
                        dblFeesBudget = System.Convert.ToDouble(oReader["FeesBudget"].ToString());
                    }
                    if (oReader["FeesBudgetDt"].ToString().Length > 0)
                    {
                        dtFeesBudgetDt = System.Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
                    }
                    if (oReader["FeesProv"].ToString().Length > 0)
                    {
                        dblFeesProv = System.Convert.ToDouble(oReader["FeesProv"].ToString());
                    }
                    if (oReader["FeesProvDt"].ToString().Length > 0)
                    {
                        dtFeesProvDt = System.Convert.ToDateTime(oReader["FeesProvDt"].ToString());
                    }
                    if (oReader["WIPLimit"].ToString().Length > 0)
                    {
                        dblWIPLimit = System.Convert.ToDouble(oReader["WIPLimit"].ToString());
                    }
                    if (oReader["WIPBudget"].ToString().Length > 0)
                    {
                        dblWIPBudget = System.Convert.ToDouble(oReader["WIPBudget"].ToString());
                    }
                    if (oReader["WIPBudgetDt"].ToString().Length > 0)
                    {
                        dtWIPBudgetDt = System.Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
                    }
                    if (oReader["WIPProv"].ToString().Length > 0)
                    {
                        dblWIPProv = System.Convert.ToDouble(oReader["WIPProv"].ToString());
                    }
                    if (oReader["WIPProvDt"].ToString().Length > 0)
                    {
                        dtWIPProvDt = System.Convert.ToDateTime(oReader["WIPProvDt"].ToString());
                    }
                    if (oReader["OfficeID"].ToString().Length > 0)
                    {
                        intOfficeID = int.Parse(oReader["OfficeID"].ToString());
                    }
                    strOfficeDesc = oReader["OfficeDesc"].ToString();
                    if (oReader["PartnerID"].ToString().Length > 0)
                    {
                        intPartnerID = int.Parse(oReader["PartnerID"].ToString());
                    }
                    strPartnerName = oReader["PartnerName"].ToString();
                    if (oReader["DeptID"].ToString().Length > 0)
                    {
                        intDeptID = int.Parse(oReader["DeptID"].ToString());
                    }
                    strDeptDesc = oReader["DeptDesc"].ToString();
                    if (oReader["ManagerID"].ToString().Length > 0)
                    {
                        intManagerID = int.Parse(oReader["ManagerID"].ToString());
                    }
                    strManagerName = oReader["ManagerName"].ToString();
                    if (oReader["LeadStaffID"].ToString().Length > 0)
                    {
                        intLeadStaffID = int.Parse(oReader["LeadStaffID"].ToString());
                    }
                    strLeadStaffName = oReader["LeadStaffName"].ToString();

                    strCategoryDesc = oReader["CategoryDesc"].ToString();
                    strAddr11 = oReader["Addr11"].ToString();
                    strAddr12 = oReader["Addr12"].ToString();
                    strAddr13 = oReader["Addr13"].ToString();
                    strAddr14 = oReader["Addr14"].ToString();
                    strCity1 = oReader["City1"].ToString();
                    strCounty1 = oReader["County1"].ToString();
                    strCountry1 = oReader["Country1"].ToString();
                    strPostCode1 = oReader["PostCode1"].ToString();
                    strAddr21 = oReader["Addr21"].ToString();
                    strAddr22 = oReader["Addr22"].ToString();
                    strAddr23 = oReader["Addr23"].ToString();
                    strAddr24 = oReader["Addr24"].ToString();
                    strCity2 = oReader["City2"].ToString();
                    strCounty2 = oReader["County2"].ToString();
                    strCountry2 = oReader["Country2"].ToString();
                    strPostCode2 = oReader["PostCode2"].ToString();
                    strAddr31 = oReader["Addr31"].ToString();
                    strAddr32 = oReader["Addr32"].ToString();
                    strAddr33 = oReader["Addr33"].ToString();
                    strAddr34 = oReader["Addr34"].ToString();
                    strCity3 = oReader["City3"].ToString();
                    strCounty3 = oReader["County3"].ToString();
                    strCountry3 = oReader["Country3"].ToString();
                    strPostCode3 = oReader["PostCode3"].ToString();
                    // JobMandatory holds a single phone, mobile and email. They fill only the
                    // first of each pair on the job.
                    strPhone1 = oReader["Phone"].ToString();
                    strMobile1 = oReader["Mobile"].ToString();
                    strFax = oReader["Fax"].ToString();
                    strEmail1 = oReader["EMail"].ToString();
                    strWeb = oReader["Web"].ToString();
                    //Close All connections
                    oReader.Close();
                    objCommand.Connection.Close();
                    objCommand.Dispose();
                    return true;

                }
                else
                {
                    //Close All connections
                    objCommand.Connection.Close();
                    objCommand.Dispose();
                    return false;
                }

            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                //Close All connections
                objCommand.Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }
        #endregion
        #region FetchMandatoryData From JobMandatory
        /// <summary>
        /// Loads the mandatory flags. It returns true even when the JobMandatory table has no row,
        /// and then every flag stays "No". It returns false only on a SqlException.
        /// </summary>
        public bool FetchJobMandatoryData()
        {
            InitMandatoryVariables();
            strSQL = "SELECT J.CategoryIDMandatory,J.CampaignIDMandatory,J.OrgPartnerIDMandatory,J.StartDateMandatory,J.NominalIDMandatory,J.VATIDMandatory,J.CreditTermsIDMandatory,J.SettlementDaysMandatory,J.SettlementDiscMandatory,J.WIPDiscIDMandatory,J.FeesLimitMandatory,J.FeesBudgetMandatory,J.FeesBudgetDtMandatory,J.FeesProvMandatory,J.FeesProvDtMandatory,J.WIPLimitMandatory,J.WIPBudgetMandatory,J.WIPBudgetDtMandatory, J.WIPProvMandatory,J.WIPProvDtMandatory,J.OfficeIDMandatory,J.PartnerIDMandatory,J.DeptIDMandatory,J.ManagerIDMandatory,J.LeadStaffIDMandatory,J.Addr11Mandatory,J.Addr12Mandatory,J.Addr13Mandatory,J.Addr14Mandatory,J.City1Mandatory,J.County1Mandatory,J.Country1Mandatory,J.PostCode1Mandatory,J.Addr21Mandatory,J.Addr22Mandatory,J.Addr23Mandatory,J.Addr24Mandatory,J.City2Mandatory,J.County2Mandatory,J.Country2Mandatory,J.PostCode2Mandatory,J.Addr31Mandatory,J.Addr32Mandatory,J.Addr33Mandatory,J.Addr34Mandatory,J.City3Mandatory,J.County3Mandatory,J.Country3Mandatory,J.PostCode3Mandatory,J.PhoneMandatory,J.MobileMandatory,J.FaxMandatory,J.EmailMandatory,J.WebMandatory FROM JobMandatory J";
            //Push the data In
            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    if (oReader["CategoryIDMandatory"].ToString().Length>0)
                    {
                        this.strJobTypeMandatory = oReader["CategoryIDMandatory"].ToString();
                    }
                    if (oReader["CampaignIDMandatory"].ToString().Length > 0)
                    {
                        strCampaignMandatory = oReader["CampaignIDMandatory"].ToString() ; 
                    }
                    if (oReader["OrgPartnerIDMandatory"].ToString().Length > 0)
                    {
                        this.strOrgPartnerMandatory = oReader["OrgPartnerIDMandatory"].ToString();
                    }
                    if (oReader["StartDateMandatory"].ToString().Length > 0)
                    {
                        this.strStartDateMandatory = oReader["StartDateMandatory"].ToString();
                    }
                    if (oReader["NominalIDMandatory"].ToString().Length > 0)
                    {
                        this.strNominalMandatory = oReader["NominalIDMandatory"].ToString();
                    }
                    if (oReader["VATIDMandatory"].ToString().Length > 0)
                    {
                        this.strVATMandatory = oReader["VATIDMandatory"].ToString();
                    }
                    if (oReader["CreditTermsIDMandatory"].ToString().Length > 0)
                    {
                        strCreditTermsMandatory = oReader["CreditTermsIDMandatory"].ToString();
                    }
                    if (oReader["SettlementDaysMandatory"].ToString().Length > 0)
                    {
                        strSettlementDaysMandatory = oReader["SettlementDaysMandatory"].ToString();
                    }
                    if (oReader["SettlementDiscMandatory"].ToString().Length > 0)
                    {
                        strSettlementDiscMandatory = oReader["SettlementDiscMandatory"].ToString();
                    }
                    if (oReader["WIPDiscIDMandatory"].ToString().Length > 0)
                    {
                        strWIPDiscMandatory = oReader["WIPDiscIDMandatory"].ToString();
                    }
                    if (oReader["FeesLimitMandatory"].ToString().Length > 0)
                    {
                        strFeesLimitMandatory = oReader["FeesLimitMandatory"].ToString();
                    }
                    if (oReader["FeesBudgetMandatory"].ToString().Length > 0)
                    {
                        strFeesBudgetMandatory = oReader["FeesBudgetMandatory"].ToString();
                    }
                    if (oReader["FeesBudgetDtMandatory"].ToString().Length > 0)
                    {
                        strFeesBudgetDtMandatory = oReader["FeesBudgetDtMandatory"].ToString();
                    }
                    if (oReader["FeesProvMandatory"].ToString().Length > 0)
                    {
                        strFeesProvMandatory = oReader["FeesProvMandatory"].ToString();
                    }
                    if (oReader["FeesProvDtMandatory"].ToString().Length > 0)
                    {
                        strFeesProvDtMandatory = oReader["FeesProvDtMandatory"].ToString();
                    }
                    if (oReader["WIPLimitMandatory"].ToString().Length > 0)
                    {
                        strWIPLimitMandatory = oReader["WIPLimitMandatory"].ToString();
                    }
                    if (oReader["WIPBudgetMandatory"].ToString().Length > 0)
                    {
                        strWIPBudgetMandatory = oReader["WIPBudgetMandatory"].ToString();
                    }
                    if (oReader["WIPBudgetDtMandatory"].ToString().Length > 0)
                    {
                        strWIPBudgetDtMandatory = oReader["WIPBudgetDtMandatory"].ToString();
                    }
                    if (oReader["WIPProvMandatory"].ToString().Length > 0)
                    {
                        strWIPProvMandatory = oReader["WIPProvMandatory"].ToString();
                    }
                    if (oReader["WIPProvDtMandatory"].ToString().Length > 0)
                    {
                        strWIPProvDtMandatory = oReader["WIPProvDtMandatory"].ToString();
                    }
                    if (oReader["OfficeIDMandatory"].ToString().Length > 0)
                    {
                        strOfficeMandatory = oReader["OfficeIDMandatory"].ToString();
                    }
                    if (oReader["PartnerIDMandatory"].ToString().Length > 0)
                    {
                        strPartnerMandatory = oReader["PartnerIDMandatory"].ToString();
                    }
                    if (oReader["DeptIDMandatory"].ToString().Length > 0)
                    {
                        strDeptMandatory = oReader["DeptIDMandatory"].ToString();
                    }
                    if (oReader["ManagerIDMandatory"].ToString().Length > 0)
                    {
                        strManagerMandatory = oReader["ManagerIDMandatory"].ToString();
                    }
                    if (oReader["LeadStaffIDMandatory"].ToString().Length > 0)
                    {
                        strLeadStaffMandatory = oReader["LeadStaffIDMandatory"].ToString();
                    }
                    if (oReader["Addr11Mandatory"].ToString().Length > 0)
                    {
                        strAddr11Mandatory = oReader["Addr11Mandatory"].ToString();
                    }
                    if (oReader["Addr12Mandatory"].ToString().Length > 0)
                    {
                        strAddr12Mandatory = oReader["Addr12Mandatory"].ToString();
                    }
                    if (oReader["Addr13Mandatory"].ToString().Length > 0)
                    {
                        strAddr13Mandatory = oReader["Addr13Mandatory"].ToString();
                    }
                    if (oReader["Addr14Mandatory"].ToString().Length > 0)
                    {
                        strAddr14Mandatory = oReader["Addr14Mandatory"].ToString();
                    }
                    if (oReader["City1Mandatory"].ToString().Length > 0)
                    {
                        strCity1Mandatory = oReader["City1Mandatory"].ToString();
                    }
                    if (oReader["County1Mandatory"].ToString().Length > 0)
                    {
                        strCounty1Mandatory = oReader["County1Mandatory"].ToString();
                    }
                    if (oReader["Country1Mandatory"].ToString().Length > 0)
                    {
                        strCountry1Mandatory = oReader["Country1Mandatory"].ToString();
                    }
                    if (oReader["PostCode1Mandatory"].ToString().Length > 0)
                    {
                        strPostCode1Mandatory = oReader["PostCode1Mandatory"].ToString();
                    }
                    if (oReader["Addr21Mandatory"].ToString().Length > 0)
                    {
                        strAddr21Mandatory = oReader["Addr21Mandatory"].ToString();
                    }
                    if (oReader["Addr22Mandatory"].ToString().Length > 0)
                    {
                        strAddr22Mandatory = oReader["Addr22Mandatory"].ToString();
                    }
                    if (oReader["Addr23Mandatory"].ToString().Length > 0)
                    {
                        strAddr23Mandatory = oReader["Addr23Mandatory"].ToString();
                    }
                    if (oReader["Addr24Mandatory"].ToString().Length > 0)
                    {
                        strAddr24Mandatory = oReader["Addr24Mandatory"].ToString();
                    }
                    if (oReader["City2Mandatory"].ToString().Length > 0)
                    {
                        strCity2Mandatory = oReader["City2Mandatory"].ToString();
                    }
                    if (oReader["County2Mandatory"].ToString().Length > 0)
                    {
                        strCounty2Mandatory = oReader["County2Mandatory"].ToString();
                    }
                    if (oReader["Country2Mandatory"].ToString().Length > 0)
                    {
                        strCountry2Mandatory = oReader["Country2Mandatory"].ToString();
                    }
                    if (oReader["PostCode2Mandatory"].ToString().Length > 0)
                    {
                        strPostCode2Mandatory = oReader["PostCode2Mandatory"].ToString();
                    }
                    if (oReader["Addr31Mandatory"].ToString().Length > 0)
                    {
                        strAddr31Mandatory = oReader["Addr31Mandatory"].ToString();
                    }
                    if (oReader["Addr32Mandatory"].ToString().Length > 0)
                    {
                        strAddr32Mandatory = oReader["Addr32Mandatory"].ToString();
                    }
                    if (oReader["Addr33Mandatory"].ToString().Length > 0)
                    {
                        strAddr33Mandatory = oReader["Addr33Mandatory"].ToString();
                    }
                    if (oReader["Addr34Mandatory"].ToString().Length > 0)
                    {
                        strAddr34Mandatory = oReader["Addr34Mandatory"].ToString();
                    }
                    if (oReader["City3Mandatory"].ToString().Length > 0)
                    {
                        strCity3Mandatory = oReader["City3Mandatory"].ToString();
                    }
                    if (oReader["County3Mandatory"].ToString().Length > 0)
                    {
                        strCounty3Mandatory = oReader["County3Mandatory"].ToString();
                    }
                    if (oReader["Country3Mandatory"].ToString().Length > 0)
                    {
                        strCountry3Mandatory = oReader["Country3Mandatory"].ToString();
                    }
                    if (oReader["PostCode3Mandatory"].ToString().Length > 0)
                    {
                        strPostCode3Mandatory = oReader["PostCode3Mandatory"].ToString();
                    }
                    if (oReader["PhoneMandatory"].ToString().Length > 0)
                    {
                        strPhoneMandatory = oReader["PhoneMandatory"].ToString();
                    }
                    if (oReader["MobileMandatory"].ToString().Length > 0)
                    {
                        strMobileMandatory = oReader["MobileMandatory"].ToString();
                    }
                    if (oReader["FaxMandatory"].ToString().Length > 0)
                    {
                        strFaxMandatory = oReader["FaxMandatory"].ToString();
                    }
                    if (oReader["EmailMandatory"].ToString().Length > 0)
                    {
                        strEmailMandatory = oReader["EMailMandatory"].ToString();
                    }
                    if (oReader["WebMandatory"].ToString().Length > 0)
                    {
                        strWebMandatory = oReader["WebMandatory"].ToString();
                    }
                    //Close All connections
                    oReader.Close();
                    objCommand.Connection.Close();
                    objCommand.Dispose();
                }
                else
                {
                    //Close All connections
                    objCommand.Connection.Close();
                    objCommand.Dispose();
                }
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                //Close All connections
                objCommand.Connection.Close();
                objCommand.Dispose();
                return false;
            }
        }
        #endregion
        #region Update
        /// <summary>
        /// Inserts this object as a new job row and sets ID to the new identity. It returns false
        /// if the code is blank or on a SqlException, and in that case rolls back.
        /// </summary>
        public bool InsertData()
        {
            if (!this.ValidData())
            {
                return false;
            }

            try
            {
                System.Data.SqlClient.SqlDataReader oReader = null;
                if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                // The insert and the identity read run in one transaction, committed only after
                // the new ID has been read.
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;
                // SELECT @@IDENTITY in the same batch returns the new row's ID. If a trigger on
                // Job inserted into another identity table, it would return that table's value
                // instead.
                objCommand.CommandText = "INSERT INTO Job (ClientID, CategoryID, Code, Name, ScheduleID, PrevYearJobID, OtherRef, AddrID, AddrID1, AddrID2, AddrID3, Phone1, Phone2, Mobile1, Mobile2, Email1, Email2, Fax, Web, Other1, Other2, Contact1ID, Contact1, Contact1AddrID, Position1, Contact2ID, Contact2, Contact2AddrID, Position2, OrgPartnerID, StartDate, YearEnd, CampaignID, NominalID, VATID, VATCode, VATRate, CreditTermsID, SettlementDays, SettlementDisc, WIPDiscID, FeesLimit, FeesBudget, FeesBudgetDt, FeesProv, FeesProvDt, WIPLimit, WIPBudget, WIPBudgetDt, WIPProv, WIPProvDt, CostCentreID, OfficeID, PartnerID, DeptID, ManagerID, LeadStaffID, ServicesUsed, ServicesUsedDesc, StatusID, SetByID, DateSet, Password, Categories, CategoriesDesc, FeesBalance,WIPBalance, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn,SkypeId) VALUES (@ClientID, @CategoryID, @Code, @Name, @ScheduleID, @PrevYearJobID, @OtherRef, @AddrID, @AddrID1, @AddrID2, @AddrID3, @Phone1, @Phone2, @Mobile1, @Mobile2, @Email1, @Email2, @Fax, @Web, @Other1, @Other2, @Contact1ID, @Contact1, @Contact1AddrID, @Position1, @Contact2ID, @Contact2, @Contact2AddrID, @Position2, @OrgPartnerID, @StartDate, @YearEnd, @CampaignID, @NominalID, @VATID, @VATCode, @VATRate, @CreditTermsID, @SettlementDays, @SettlementDisc, @WIPDiscID, @FeesLimit, @FeesBudget, @FeesBudgetDt, @FeesProv, @FeesProvDt, @WIPLimit, @WIPBudget, @WIPBudgetDt, @WIPProv, @WIPProvDt, @CostCentreID, @OfficeID, @PartnerID, @DeptID, @ManagerID, @LeadStaffID, @Services, @ServicesDesc, @StatusID, @SetByID, @DateSet, @Password, @Categories, @CategoriesDesc, @FeesBalance,@WIPBalance, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn,@SkypeId) SELECT @@IDENTITY AS ID";

                AddCharParameter(objCommand, "@SkypeId", strSkypeId); 
                AddIntParameter(objCommand, "@ClientID", this.intClientID);
                AddIntParameter(objCommand, "@CategoryID", this.intCategoryID);
                AddCharParameter(objCommand, "@Code", this.strCode);
                AddCharParameter(objCommand, "@Name", this.strName);
                AddIntParameter(objCommand, "@ScheduleID", this.intScheduleID);
                AddIntParameter(objCommand, "@PrevYearJobID", this.intPrevYrJobID);
                AddCharParameter(objCommand, "@OtherRef", this.strOtherRef);
                // The legacy AddrID column is always written as 0; the addresses go in AddrID1 to
                // AddrID3.
                AddIntParameter(objCommand, "@AddrID", 0);
                AddIntParameter(objCommand, "@AddrID1", this.intAddrID1);
                AddIntParameter(objCommand, "@AddrID2", this.intAddrID2);
                AddIntParameter(objCommand, "@AddrID3", this.intAddrID3);
                AddCharParameter(objCommand, "@Phone1", this.strPhone1);
                AddCharParameter(objCommand, "@Phone2", this.strPhone2);
                AddCharParameter(objCommand, "@Mobile1", this.strMobile1);
                AddCharParameter(objCommand, "@Mobile2", this.strMobile2);
                AddCharParameter(objCommand, "@Email1", this.strEmail1);
                AddCharParameter(objCommand, "@Email2", this.strEmail2);
                AddCharParameter(objCommand, "@Fax", this.strFax);
                AddCharParameter(objCommand, "@Web", this.strWeb);
                AddCharParameter(objCommand, "@Other1", this.strOther1);
                AddCharParameter(objCommand, "@Other2", this.strOther2);
                AddIntParameter(objCommand, "@Contact1ID", this.intContact1ID);
                AddCharParameter(objCommand, "@Contact1", this.strContact1);
                AddIntParameter(objCommand, "@Contact1AddrID", this.intContact1AddrID);
                AddCharParameter(objCommand, "@Position1", this.strPosition1);
                AddIntParameter(objCommand, "@Contact2ID", this.intContact2ID);
                AddCharParameter(objCommand, "@Contact2", this.strContact2);
                AddIntParameter(objCommand, "@Contact2AddrID", this.intContact2AddrID);
                AddCharParameter(objCommand, "@Position2", this.strPosition2);
                AddIntParameter(objCommand, "@OrgPartnerID", this.intOrgPartnerID);
                AddDateParameter(objCommand, "@StartDate", this.dtStartDate);
                AddDateParameter(objCommand, "@YearEnd", this.dtYearEnd);
                AddIntParameter(objCommand, "@CampaignID", this.intCampaignID);
                AddIntParameter(objCommand, "@NominalID", this.intNominalID);
                AddIntParameter(objCommand, "@VATID", this.intVATID);
                AddCharParameter(objCommand, "@VATCode", this.strVATCode);
                AddDblParameter(objCommand, "@VATRate", this.dblVATRate);
                AddIntParameter(objCommand, "@CreditTermsID", this.intCreditTermsID);
                AddIntParameter(objCommand, "@SettlementDays", this.intSettlementDays);
                AddDblParameter(objCommand, "@SettlementDisc", this.dblSettlementDisc);
                AddIntParameter(objCommand, "@WIPDiscID", this.intWIPDiscID);
                AddDblParameter(objCommand, "@FeesLimit", this.dblFeesLimit);
                AddDblParameter(objCommand, "@FeesBudget", this.dblFeesBudget);
                AddDateParameter(objCommand, "@FeesBudgetDt", this.dtFeesBudgetDt);
                AddDblParameter(objCommand, "@FeesProv", this.dblFeesProv);
                AddDateParameter(objCommand, "@FeesProvDt", this.dtFeesProvDt);
                AddDblParameter(objCommand, "@WIPLimit", this.dblWIPLimit);
                AddDblParameter(objCommand, "@WIPBudget", this.dblWIPBudget);
                AddDateParameter(objCommand, "@WIPBudgetDt", this.dtWIPBudgetDt);
                AddDblParameter(objCommand, "@WIPProv", this.dblWIPProv);
                AddDateParameter(objCommand, "@WIPProvDt", this.dtWIPProvDt);
                AddIntParameter(objCommand, "@CostCentreID", this.intCostCentreID);
                AddIntParameter(objCommand, "@OfficeID", this.intOfficeID);
                AddIntParameter(objCommand, "@PartnerID", this.intPartnerID);
                AddIntParameter(objCommand, "@DeptID", this.intDeptID);
                AddIntParameter(objCommand, "@ManagerID", this.intManagerID);
                AddIntParameter(objCommand, "@LeadStaffID", this.intLeadStaffID);
                AddNTextParameter(objCommand, "@Services", this.strServicesUsed);
                AddNTextParameter(objCommand, "@ServicesDesc", this.strServicesUsedDesc);
                AddIntParameter(objCommand, "@StatusID", this.intStatusID);
                AddIntParameter(objCommand, "@SetByID", this.intSetByID);
                AddDateParameter(objCommand, "@DateSet", this.dtDateSet);
                AddCharParameter(objCommand, "@Password", this.strPassword);
                AddNTextParameter(objCommand, "@Categories", this.strCategories);
                AddNTextParameter(objCommand, "@CategoriesDesc", this.strCategoriesDesc);
                // A new job always starts with zero fees and WIP balances, whatever the fields
                // hold.
                AddDblParameter(objCommand, "@FeesBalance", 0);
                AddDblParameter(objCommand, "@WIPBalance", 0);
                // The same UserID is recorded as both creator and last changer. CreatedOn and
                // LastChangedOn come from the caller; if they are unset they are stored as NULL.
                AddIntParameter(objCommand, "@CreatedBy", this.UserID);
                AddDateParameter(objCommand, "@CreatedOn", this.CreatedOn);
                AddIntParameter(objCommand, "@LastChangedBy", this.UserID);
                AddDateParameter(objCommand, "@LastChangedOn", this.LastChangedOn);
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    this.intID = System.Convert.ToInt32(oReader["ID"]);
                }
                oReader.Close();
                objTransaction.Commit();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                objTransaction.Rollback();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return false;
            }
            finally
            {
                //nothing here
            }
        }

        /// <summary>
        /// Rewrites every editable column of the row with this ID, apart from ClientID and the
        /// balances. It returns false if the code is blank or on a SqlException; a SqlException
        /// also rolls back.
        /// </summary>
        public bool UpdateData()
        {
            if (!this.ValidData())
            {
                return false;
            }

            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction ;
                objCommand.Connection = sqlConn;
                objCommand.CommandText = "UPDATE JOB Set CategoryID = @CategoryID, Code = @Code, Name = @Name, PrevYearJobID = @PrevYearJobID, ScheduleID = @ScheduleID, OtherRef = @OtherRef, AddrID1 = @AddrID1, AddrID2 = @AddrID2, AddrID3 = @AddrID3,Phone1 = @Phone1, Phone2 = @Phone2, Mobile1 = @Mobile1, Mobile2 = @Mobile2, Email1 = @Email1, Email2 = @Email2, Fax = @Fax, Web = @Web, Other1 = @Other1, Other2 = @Other2, Contact1ID = @Contact1ID, Contact1 = @Contact1, Contact1AddrID = @Contact1AddrID, Position1 = @Position1, Contact2ID = @Contact2ID, Contact2 = @Contact2, Contact2AddrID = @Contact2AddrID, Position2 = @Position2, OrgPartnerID  = @OrgPartnerID, StartDate = @StartDate, YearEnd = @YearEnd, CampaignID = @CampaignID, NominalID = @NominalID, VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, CreditTermsID = @CreditTermsID, SettlementDays = @SettlementDays, SettlementDisc = @SettlementDisc, WIPDiscID = @WIPDiscID, FeesLimit = @FeesLimit, FeesBudget = @FeesBudget, FeesBudgetDt = @FeesBudgetDt, FeesProv = @FeesProv, FeesProvDt = @FeesProvDt, WIPLimit = @WIPLimit, WIPBudget = @WIPBudget, WIPBudgetDt = @WIPBudgetDt, WIPProv = @WIPProv, WIPProvDt = @WIPProvDt, CostCentreID = @CostCentreID, OfficeID = @OfficeID, PartnerID = @PartnerID, DeptID = @DeptID, ManagerID	= @ManagerID, LeadStaffID = @LeadStaffID, ServicesUsed = @Services, ServicesUsedDesc = @ServicesDesc,StatusID = @StatusID, SetByID = @SetByID, DateSet = @DateSet, Password = @Password, Categories = @Categories, CategoriesDesc = @CategoriesDesc, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,SkypeId=@SkypeId Where ID = @ID";

                AddIntParameter(objCommand, "@ID", this.intID);
                AddIntParameter(objCommand, "@categoryID", this.intCategoryID);
                AddCharParameter(objCommand, "@Code", this.strCode);
                AddCharParameter(objCommand, "@Name", this.strName);
                AddIntParameter(objCommand, "@PrevYearJobID", this.intPrevYrJobID);
                AddIntParameter(objCommand, "@ScheduleID", this.intScheduleID);
                AddCharParameter(objCommand, "@OtherRef", this.strOtherRef);
                AddIntParameter(objCommand, "@AddrID1", this.intAddrID1);
                AddIntParameter(objCommand, "@AddrID2", this.intAddrID2);
                AddIntParameter(objCommand, "@AddrID3", this.intAddrID3);
                AddCharParameter(objCommand, "@Phone1", this.strPhone1);
                AddCharParameter(objCommand, "@Phone2", this.strPhone2);
                AddCharParameter(objCommand, "@Mobile1", this.strMobile1);
                AddCharParameter(objCommand, "@Mobile2", this.strMobile2);
                AddCharParameter(objCommand, "@Email1", this.strEmail1);
                AddCharParameter(objCommand, "@Email2", this.strEmail2);
                AddCharParameter(objCommand, "@Fax", this.strFax);
                AddCharParameter(objCommand, "@Web", this.strWeb);
                AddCharParameter(objCommand, "@Other1", this.strOther1);
                AddCharParameter(objCommand, "@Other2", this.strOther2);
                AddIntParameter(objCommand, "@Contact1ID", this.intContact1ID);
                AddCharParameter(objCommand, "@Contact1", this.strContact1);
                AddIntParameter(objCommand, "@Contact1AddrID", this.intContact1AddrID);
                AddCharParameter(objCommand, "@Position1", this.strPosition1);
                AddIntParameter(objCommand, "@Contact2ID", this.intContact2ID);
                AddCharParameter(objCommand, "@Contact2", this.strContact2);
                AddIntParameter(objCommand, "@Contact2AddrID", this.intContact2AddrID);
                AddCharParameter(objCommand, "@Position2", this.strPosition2);
                AddIntParameter(objCommand, "@OrgPartnerID", this.intOrgPartnerID);
                AddDateParameter(objCommand, "@StartDate", this.dtStartDate);
                AddDateParameter(objCommand, "@YearEnd", this.dtYearEnd);
                AddIntParameter(objCommand, "@CampaignID", this.intCampaignID);
                AddIntParameter(objCommand, "@NominalID", this.intNominalID);
                AddIntParameter(objCommand, "@VATID", this.intVATID);
                AddCharParameter(objCommand, "@VATCode", this.strVATCode);
                AddDblParameter(objCommand, "@VATRate", this.dblVATRate);
                AddIntParameter(objCommand, "@CreditTermsID", this.intCreditTermsID);
                AddIntParameter(objCommand, "@SettlementDays", this.intSettlementDays);
                AddDblParameter(objCommand, "@SettlementDisc", this.dblSettlementDisc);
                AddIntParameter(objCommand, "@WIPDiscID", this.intWIPDiscID);
                AddDblParameter(objCommand, "@FeesLimit", this.dblFeesLimit);
                AddDblParameter(objCommand, "@FeesBudget", this.dblFeesBudget);
                AddDateParameter(objCommand, "@FeesBudgetDt", this.dtFeesBudgetDt);
                AddDblParameter(objCommand, "@FeesProv", this.dblFeesProv);
                AddDateParameter(objCommand, "@FeesProvDt", this.dtFeesProvDt);
                AddDblParameter(objCommand, "@WIPLimit", this.dblWIPLimit);
                AddDblParameter(objCommand, "@WIPBudget", this.dblWIPBudget);
                AddDateParameter(objCommand, "@WIPBudgetDt", this.dtWIPBudgetDt);
                AddDblParameter(objCommand, "@WIPProv", this.dblWIPProv);
                AddDateParameter(objCommand, "@WIPProvDt", this.dtWIPProvDt);
                AddIntParameter(objCommand, "@CostCentreID", this.intCostCentreID);
                AddIntParameter(objCommand, "@OfficeID", this.intOfficeID);
                AddIntParameter(objCommand, "@PartnerID", this.intPartnerID);
                AddIntParameter(objCommand, "@DeptID", this.intDeptID);
                AddIntParameter(objCommand, "@ManagerID", this.intManagerID);
                AddIntParameter(objCommand, "@LeadStaffID", this.intLeadStaffID);
                AddNTextParameter(objCommand, "@Services", this.strServicesUsed);
                AddNTextParameter(objCommand, "@ServicesDesc", this.strServicesUsedDesc);
                AddIntParameter(objCommand, "@StatusID", this.intStatusID);
                AddIntParameter(objCommand, "@SetByID", this.intSetByID);
                AddDateParameter(objCommand, "@DateSet", this.dtDateSet);
                AddCharParameter(objCommand, "@Password", this.strPassword);
                AddNTextParameter(objCommand, "@Categories", this.strCategories);
                AddNTextParameter(objCommand, "@CategoriesDesc", this.strCategoriesDesc);
                AddIntParameter(objCommand, "@LastChangedBy", this.UserID);
                AddDateParameter(objCommand, "@LastChangedOn", this.LastChangedOn);
                AddCharParameter(objCommand, "@SkypeId", strSkypeId); 

                objCommand.ExecuteNonQuery();
                // Cleared so that a reused command cannot carry these parameters into a later
                // statement.
                objCommand.Parameters.Clear();
                objTransaction.Commit();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                objTransaction.Rollback();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return false;
            }
            finally
            {
                //nothing here
            }
        }
        /// <summary>
        /// Overload picked by the string argument, whose value is not read. Unlike UpdateData(), it
        /// also moves the job to ClientID and does not write SkypeId.
        /// </summary>
        public bool UpdateData(string strArchitect)
        {
            if (!this.ValidData())
            {
                return false;
            }


            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;
                objCommand.CommandText = "UPDATE JOB Set CategoryID = @CategoryID, Code = @Code, Name = @Name, PrevYearJobID = @PrevYearJobID, ScheduleID = @ScheduleID, OtherRef = @OtherRef, AddrID1 = @AddrID1, AddrID2 = @AddrID2, AddrID3 = @AddrID3,Phone1 = @Phone1, Phone2 = @Phone2, Mobile1 = @Mobile1, Mobile2 = @Mobile2, Email1 = @Email1, Email2 = @Email2, Fax = @Fax, Web = @Web, Other1 = @Other1, Other2 = @Other2, Contact1ID = @Contact1ID, Contact1 = @Contact1, Contact1AddrID = @Contact1AddrID, Position1 = @Position1, Contact2ID = @Contact2ID, Contact2 = @Contact2, Contact2AddrID = @Contact2AddrID, Position2 = @Position2, OrgPartnerID  = @OrgPartnerID, StartDate = @StartDate, YearEnd = @YearEnd, CampaignID = @CampaignID, NominalID = @NominalID, VATID = @VATID, VATCode = @VATCode, VATRate = @VATRate, CreditTermsID = @CreditTermsID, SettlementDays = @SettlementDays, SettlementDisc = @SettlementDisc, WIPDiscID = @WIPDiscID, FeesLimit = @FeesLimit, FeesBudget = @FeesBudget, FeesBudgetDt = @FeesBudgetDt, FeesProv = @FeesProv, FeesProvDt = @FeesProvDt, WIPLimit = @WIPLimit, WIPBudget = @WIPBudget, WIPBudgetDt = @WIPBudgetDt, WIPProv = @WIPProv, WIPProvDt = @WIPProvDt, CostCentreID = @CostCentreID, OfficeID = @OfficeID, PartnerID = @PartnerID, DeptID = @DeptID, ManagerID	= @ManagerID, LeadStaffID = @LeadStaffID, ServicesUsed = @Services, ServicesUsedDesc = @ServicesDesc,StatusID = @StatusID, SetByID = @SetByID, DateSet = @DateSet, Password = @Password, Categories = @Categories, CategoriesDesc = @CategoriesDesc, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn,ClientID = @ClientID Where ID = @ID";

                AddIntParameter(objCommand, "@ID", this.intID);
                AddIntParameter(objCommand, "@categoryID", this.intCategoryID);
                AddCharParameter(objCommand, "@Code", this.strCode);
                AddCharParameter(objCommand, "@Name", this.strName);
                AddIntParameter(objCommand, "@PrevYearJobID", this.intPrevYrJobID);
                AddIntParameter(objCommand, "@ScheduleID", this.intScheduleID);
                AddCharParameter(objCommand, "@OtherRef", this.strOtherRef);
                AddIntParameter(objCommand, "@ClientID", this.intClientID);
                AddIntParameter(objCommand, "@AddrID1", this.intAddrID1);
                AddIntParameter(objCommand, "@AddrID2", this.intAddrID2);
                AddIntParameter(objCommand, "@AddrID3", this.intAddrID3);
                AddCharParameter(objCommand, "@Phone1", this.strPhone1);
                AddCharParameter(objCommand, "@Phone2", this.strPhone2);
                AddCharParameter(objCommand, "@Mobile1", this.strMobile1);
                AddCharParameter(objCommand, "@Mobile2", this.strMobile2);
                AddCharParameter(objCommand, "@Email1", this.strEmail1);
                AddCharParameter(objCommand, "@Email2", this.strEmail2);
                AddCharParameter(objCommand, "@Fax", this.strFax);
                AddCharParameter(objCommand, "@Web", this.strWeb);
                AddCharParameter(objCommand, "@Other1", this.strOther1);
                AddCharParameter(objCommand, "@Other2", this.strOther2);
                AddIntParameter(objCommand, "@Contact1ID", this.intContact1ID);
                AddCharParameter(objCommand, "@Contact1", this.strContact1);
                AddIntParameter(objCommand, "@Contact1AddrID", this.intContact1AddrID);
                AddCharParameter(objCommand, "@Position1", this.strPosition1);
                AddIntParameter(objCommand, "@Contact2ID", this.intContact2ID);
                AddCharParameter(objCommand, "@Contact2", this.strContact2);
                AddIntParameter(objCommand, "@Contact2AddrID", this.intContact2AddrID);
                AddCharParameter(objCommand, "@Position2", this.strPosition2);
                AddIntParameter(objCommand, "@OrgPartnerID", this.intOrgPartnerID);
                AddDateParameter(objCommand, "@StartDate", this.dtStartDate);
                AddDateParameter(objCommand, "@YearEnd", this.dtYearEnd);
                AddIntParameter(objCommand, "@CampaignID", this.intCampaignID);
                AddIntParameter(objCommand, "@NominalID", this.intNominalID);
                AddIntParameter(objCommand, "@VATID", this.intVATID);
                AddCharParameter(objCommand, "@VATCode", this.strVATCode);
                AddDblParameter(objCommand, "@VATRate", this.dblVATRate);
                AddIntParameter(objCommand, "@CreditTermsID", this.intCreditTermsID);
                AddIntParameter(objCommand, "@SettlementDays", this.intSettlementDays);
                AddDblParameter(objCommand, "@SettlementDisc", this.dblSettlementDisc);
                AddIntParameter(objCommand, "@WIPDiscID", this.intWIPDiscID);
                AddDblParameter(objCommand, "@FeesLimit", this.dblFeesLimit);
                AddDblParameter(objCommand, "@FeesBudget", this.dblFeesBudget);
                AddDateParameter(objCommand, "@FeesBudgetDt", this.dtFeesBudgetDt);
                AddDblParameter(objCommand, "@FeesProv", this.dblFeesProv);
                AddDateParameter(objCommand, "@FeesProvDt", this.dtFeesProvDt);
                AddDblParameter(objCommand, "@WIPLimit", this.dblWIPLimit);
                AddDblParameter(objCommand, "@WIPBudget", this.dblWIPBudget);
                AddDateParameter(objCommand, "@WIPBudgetDt", this.dtWIPBudgetDt);
                AddDblParameter(objCommand, "@WIPProv", this.dblWIPProv);
                AddDateParameter(objCommand, "@WIPProvDt", this.dtWIPProvDt);
                AddIntParameter(objCommand, "@CostCentreID", this.intCostCentreID);
                AddIntParameter(objCommand, "@OfficeID", this.intOfficeID);
                AddIntParameter(objCommand, "@PartnerID", this.intPartnerID);
                AddIntParameter(objCommand, "@DeptID", this.intDeptID);
                AddIntParameter(objCommand, "@ManagerID", this.intManagerID);
                AddIntParameter(objCommand, "@LeadStaffID", this.intLeadStaffID);
                AddNTextParameter(objCommand, "@Services", this.strServicesUsed);
                AddNTextParameter(objCommand, "@ServicesDesc", this.strServicesUsedDesc);
                AddIntParameter(objCommand, "@StatusID", this.intStatusID);
                AddIntParameter(objCommand, "@SetByID", this.intSetByID);
                AddDateParameter(objCommand, "@DateSet", this.dtDateSet);
                AddCharParameter(objCommand, "@Password", this.strPassword);
                AddNTextParameter(objCommand, "@Categories", this.strCategories);
                AddNTextParameter(objCommand, "@CategoriesDesc", this.strCategoriesDesc);
                AddIntParameter(objCommand, "@LastChangedBy", this.UserID);
                AddDateParameter(objCommand, "@LastChangedOn", this.LastChangedOn);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();
                objTransaction.Commit();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                objTransaction.Rollback();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return false;
            }
            finally
            {
                //nothing here
            }
        }

        /// <summary>
        /// Writes only WIPLastYear and the change stamp for this ID.
        /// </summary>
        public bool UpdateLastYearWIP()
        {

            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;
                objCommand.CommandText = "UPDATE JOB Set WIPLastYear = @WIPLAstYear, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn Where ID = @ID";

                AddIntParameter(objCommand, "@ID", this.intID);
                AddDblParameter(objCommand, "@WIPLastYear", this.dblWIPLastYear);
                AddIntParameter(objCommand, "@LastChangedBy", this.UserID);
                AddDateParameter(objCommand, "@LastChangedOn", this.LastChangedOn);

                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();
                objTransaction.Commit();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                objTransaction.Rollback();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return false;
            }
            finally
            {
                //nothing here
            }
        }
        /// <summary>
        /// Writes only FeesLastYear and the change stamp for this ID.
        /// </summary>
        public bool UpdateLastYearFees()
        {

            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction;
                objCommand.Connection = sqlConn;
                objCommand.CommandText = "UPDATE JOB Set FeesLastYear = @FeesLAstYear, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn Where ID = @ID";

                AddIntParameter(objCommand, "@ID", this.intID);
                AddDblParameter(objCommand, "@FeesLastYear", this.dblFeesLastYear);
                AddIntParameter(objCommand, "@LastChangedBy", this.UserID);
                AddDateParameter(objCommand, "@LastChangedOn", this.LastChangedOn);

                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();
                objTransaction.Commit();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return true;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message.ToString();
                objTransaction.Rollback();
                sqlConn.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return false;
            }
            finally
            {
                //nothing here
            }
        }
        #endregion
        #region Delete
        /// <summary>
        /// Deletes the job with the current ID. Order matters. FetchData loads the address IDs.
        /// IsJobDeletable blocks the delete if any linked rows exist. The address checks run while
        /// the job row still exists, so a "Job" address used only by this job counts 1 and may be
        /// deleted. Contacts are removed in their own transaction before the job. The method
        /// returns true even if a later step fails; see ErrorMsg.
        /// </summary>
        public bool DeleteData()
        {
            // An ID of 0 means no job was loaded or saved, so there is nothing to delete.
            if (ID == 0)
            {
                this.ErrorMsg = "Job ID is Missing";
                return false;
            }
            this.FetchData();
            if (!this.IsJobDeletable(ID)) return false;
            bool blnDelAddr1 = false, blnDelAddr2 = false, blnDelAddr3 = false;
            blnDelAddr1 = this.IsAddressDeletable("Job", intAddrID1);
            blnDelAddr2 = this.IsAddressDeletable("Job", intAddrID2);
            blnDelAddr3 = this.IsAddressDeletable("Job", intAddrID3);
            this.DeleteContacts("Job", ID);
            this.DeleteJob(blnDelAddr1, blnDelAddr2, blnDelAddr3);
            return true;
        }
        /// <summary>
        /// Returns false with a reason if the job is referenced as a previous-year job, or has WIP,
        /// journal, schedule, receipt, payment, transfer (either side) or quote rows. Because
        /// IsJobExists answers true on error, a failed check also blocks the delete.
        /// </summary>
        public bool IsJobDeletable(int iJobID)
        {
            if (this.IsJobExists("JOB", "PrevYearJobID", iJobID))
            {
                this.ErrorMsg = "This Job is Linked to another Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("WIP", "JobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("JOURNAL", "JobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("WORKSCHEDULE", "JobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("ClientReceipt", "JobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("ClientPayments", "JobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("ClientTransfers", "FromJobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("ClientTransfers", "ToJobID", iJobID))
            {
                this.ErrorMsg = "Transaction already exists for this Job, cannot delete";
                return false;
            }
            if (this.IsJobExists("Quote", "JobID", iJobID))
            {
                this.ErrorMsg = "You cannot delete this Job as it already has a Quote";
                return false;
            }
            return true;
        }
        /// <summary>
        /// Returns true if any row in strTableName has strFieldName equal to the job ID. The table
        /// and column names are put into the SQL text, so only the fixed names from IsJobDeletable
        /// may be passed.
        /// </summary>
        private bool IsJobExists(string strTableName, string strFieldName, int intJobsID)
        {
            int intRecCount = 0;
            strSQL = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where " + strFieldName + " = @JobID";            
            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                AddIntParameter(objCommand, "@JobID", intJobsID);
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                if (intRecCount > 0) return true;
                else  return false;
            }
            catch (System.Exception e)
            {
                objCommand.Connection.Close();
                ErrorMsg = e.ToString();
                // Errors count as "exists", so a failed check stops a delete instead of letting it
                // go ahead.
                return true;
            }
        }        
        /// <summary>
        /// Deletes every Contact row of type strSource whose RefID is this job, together with each
        /// contact's name and addresses where PrepareContactDelete marked them "Yes". With no
        /// contacts it returns true without opening a transaction.
        /// </summary>
        private bool DeleteContacts(string strSource, int intRefID)
        {
            System.Data.DataTable dtbl = PrepareContactDelete(strSource, intRefID);
            if (dtbl == null) return true;
            else if (dtbl.Rows.Count == 0) return true;
            if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close(); 
            sqlConn.Open();
            objTransaction = sqlConn.BeginTransaction();
            objCommand = new SqlCommand();
            objCommand.Transaction = objTransaction;
            objCommand.Connection = sqlConn;
            try
            {
                foreach (System.Data.DataRow row in dtbl.Rows)
                {
                    // One command is reused for each statement. Parameters are cleared after each
                    // one so @ID always binds the current row's value.
                    objCommand.CommandText = "DELETE FROM CONTACT WHERE ID = @ID";
                    this.AddIntParameter(objCommand, "@ID", SetIntegerValue(row["ID"])); 
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();

                    // Only "Yes" deletes. "" (no ID on the row) and "No" (still in use elsewhere)
                    // both keep the name or address.
                    if (row["DelName"].ToString() == "Yes")
                    {
                        objCommand.CommandText = "DELETE FROM NAME WHERE ID = @ID";
                        this.AddIntParameter(objCommand, "@ID", SetIntegerValue(row["NameID"])); 
                        objCommand.ExecuteNonQuery();
                        objCommand.Parameters.Clear();
                    }
                    if (row["DelAddr1"].ToString() == "Yes")
                    {
                        objCommand.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        this.AddIntParameter(objCommand, "@ID", SetIntegerValue(row["AddrID1"])); 
                        objCommand.ExecuteNonQuery();
                        objCommand.Parameters.Clear();
                    }
                    if (row["DelAddr2"].ToString() == "Yes")
                    {
                        objCommand.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        this.AddIntParameter(objCommand, "@ID", SetIntegerValue(row["AddrID2"])); 
                        objCommand.ExecuteNonQuery();
                        objCommand.Parameters.Clear();
                    }
                    if (row["DelAddr3"].ToString() == "Yes")
                    {
                        objCommand.CommandText = "DELETE FROM ADDRESS WHERE ID = @ID";
                        this.AddIntParameter(objCommand, "@ID", SetIntegerValue(row["AddrID3"])); 
                        objCommand.ExecuteNonQuery();
                        objCommand.Parameters.Clear();
                    }
                }
                objTransaction.Commit();
                objCommand.Dispose();
                return true;
            }
            catch (System.Exception e)
            {
                this.strErrMsg = e.ToString();
                objTransaction.Rollback();
                objCommand.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Lists this job's contacts and marks each one's name and up to three addresses "Yes" or
        /// "No" for deletion. The checks run here, before the delete transaction, while the rows
        /// still exist. IDs of 0 or NULL leave the mark as "".
        /// </summary>
        private System.Data.DataTable PrepareContactDelete(string strSource, int intRefID)
        {
            System.Data.DataTable dtbl = new System.Data.DataTable();
            string sql = "SELECT C.ID, C.NameID, C.AddrID1, C.AddrID2, C.AddrID3 FROM Contact C WHERE C.RefID = @RefID AND C.Type = @Type Order By C.ID";
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed) objCommand.Connection.Close();
                objCommand.Parameters.Add(new SqlParameter("@RefID", SqlDbType.Int));
                objCommand.Parameters["@RefID"].Value = intRefID;
                objCommand.Parameters.Add(new SqlParameter("@Type", SqlDbType.VarChar));
                objCommand.Parameters["@Type"].Value = strSource;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                dtbl.Columns.Add("ID", System.Type.GetType("System.Int32"));
                // The ID columns are held as text so that a NULL from the reader can be stored as
                // "". SetIntegerValue turns "" back into 0.
                dtbl.Columns.Add("NameID", System.Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID1", System.Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID2", System.Type.GetType("System.String"));
                dtbl.Columns.Add("AddrID3", System.Type.GetType("System.String"));
                dtbl.Columns.Add("DelName", System.Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr1", System.Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr2", System.Type.GetType("System.String"));
                dtbl.Columns.Add("DelAddr3", System.Type.GetType("System.String"));
                while (oReader.Read())
                {
                    dtbl.Rows.Add(new object[] { oReader["ID"].ToString(), oReader["NameID"].ToString(), oReader["AddrID1"].ToString(), oReader["AddrID2"].ToString(), oReader["AddrID3"].ToString(), "", "", "", "" });
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch (System.Exception e)
            {
                objCommand.Connection.Close();
                objCommand.Dispose();
                ErrorMsg = e.ToString();
            }
            if (dtbl.Rows.Count == 0) return dtbl;
            int intTmpRef = 0;
            foreach (System.Data.DataRow row in dtbl.Rows)
            {
                intTmpRef = SetIntegerValue(row["NameID"]);
                if (intTmpRef > 0)
                {
                    if (IsNameDeletable("Contact", intTmpRef)) row["DelName"] = "Yes";
                    else row["DelName"] = "No";
                }
                intTmpRef = SetIntegerValue(row["AddrID1"]);
                if (intTmpRef > 0)
                {
                    if (this.IsAddressDeletable("Contact", intTmpRef)) row["DelAddr1"] = "Yes";
                    else row["DelAddr1"] = "No";
                }
                intTmpRef = SetIntegerValue(row["AddrID2"]); 
                if (intTmpRef > 0)
                {
                    if (this.IsAddressDeletable("Contact", intTmpRef)) row["DelAddr2"] = "Yes";
                    else row["DelAddr2"] = "No";
                }
                intTmpRef = SetIntegerValue(row["AddrID3"]);
                if (intTmpRef > 0)
                {
                    if (this.IsAddressDeletable("Contact", intTmpRef)) row["DelAddr3"] = "Yes";
                    else row["DelAddr3"] = "No";
                }
                // Clears the row states so the table reads as unchanged to whoever receives it.
                dtbl.AcceptChanges();
            }
            return dtbl;
        }
        /// <summary>
        /// Converts to int, giving 0 for anything Convert.ToInt32 rejects, such as "" or DBNull.
        /// </summary>
        private int SetIntegerValue(object Val)
        {
            int intVal = 0;
            try { intVal = System.Convert.ToInt32(Val); }
            catch { }
            return intVal; 
        }
        /// <summary>
        /// Deletes the job row, its JobOtherInfo rows and the addresses flagged by the caller, all
        /// in one transaction. Any failure rolls all of them back.
        /// </summary>
        private bool DeleteJob(bool DelAddrID1, bool DelAddrID2, bool DelAddrID3)
        {
            try
            {
                if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
                sqlConn.Open();
                objTransaction = sqlConn.BeginTransaction();
                objCommand = new SqlCommand();
                objCommand.Transaction = objTransaction ;
                objCommand.Connection = sqlConn;

                objCommand.CommandText = "DELETE FROM JOB WHERE ID = @ID";
                this.AddIntParameter(objCommand, "@ID", ID);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                objCommand.CommandText = "DELETE FROM JobOtherInfo WHERE JobID = @JobID";
                this.AddIntParameter(objCommand, "@JobID", ID);
                objCommand.ExecuteNonQuery();
                objCommand.Parameters.Clear();

                if (DelAddrID1 == true)
                {
                    objCommand.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    this.AddIntParameter(objCommand, "@ID", intAddrID1);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                if (DelAddrID2 == true)
                {
                    objCommand.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    this.AddIntParameter(objCommand, "@ID", intAddrID2);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                if (DelAddrID3 == true)
                {
                    objCommand.CommandText = "DELETE FROM Address WHERE ID = @ID";
                    this.AddIntParameter(objCommand, "@ID", intAddrID3);
                    objCommand.ExecuteNonQuery();
                    objCommand.Parameters.Clear();
                }
                objTransaction.Commit();
                objCommand.Connection.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return true;
            }
            catch (System.Exception e)
            {
                this.strErrMsg = e.ToString();
                objTransaction.Rollback();
                objCommand.Connection.Close();
                objCommand.Dispose();
                objTransaction.Dispose();
                return false;
            }
        }
        
        /// <summary>
        /// An address can go only if every table that references it is the owning table strOption,
        /// and that table references it at most once. Example: with strOption "Job", an address
        /// used by this job alone (count 1) may be deleted; one also used by a client may not.
        /// Because IsAddressExists answers true on error, a failed check keeps the address.
        /// </summary>
        private bool IsAddressDeletable(string strOption, int intAddrID)
        {
            if (this.IsAddressExists("Client", intAddrID))
            {
                if (strOption == "Client")
                {
                    if (this.GetAddressCount("Client", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Clients, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Client, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Staff", intAddrID))
            {
                if (strOption == "Staff")
                {
                    if (this.GetAddressCount("Staff", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Staff, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Staff, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Supplier", intAddrID))
            {
                if (strOption == "Supplier")
                {
                    if (this.GetAddressCount("Supplier", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Suppliers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Supplier, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Job", intAddrID))
            {
                if (strOption == "Job")
                {
                    if (this.GetAddressCount("Job", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Jobs, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Job, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("RecurringJob", intAddrID))
            {
                if (strOption == "RecurringJob")
                {
                    if (this.GetAddressCount("RecurringJob", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other RecurringJobs, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for RecurringJob, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Banker", intAddrID))
            {
                if (strOption == "Banker")
                {
                    if (this.GetAddressCount("Banker", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Bankers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Banker, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Solicitor", intAddrID))
            {
                if (strOption == "Solicitor")
                {
                    if (this.GetAddressCount("Solicitor", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Solicitors, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Solicitor, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Office", intAddrID))
            {
                if (strOption == "Office")
                {
                    if (this.GetAddressCount("Office", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Office, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("TaxOffice", intAddrID))
            {
                if (strOption == "TaxOffice")
                {
                    if (this.GetAddressCount("TaxOffice", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Tax Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Tax Office, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("VATOffice", intAddrID))
            {
                if (strOption == "VATOffice")
                {
                    if (this.GetAddressCount("VATOffice", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other VAT Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for VAT Office, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Contact", intAddrID))
            {
                if (strOption == "Contact")
                {
                    if (this.GetAddressCount("Contact", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Contact, cannot delete";
                    return false;
                }
            }
            if (this.IsAddressExists("Settings", intAddrID))
            {
                if (strOption == "Settings")
                {
                    if (this.GetAddressCount("Settings", intAddrID) > 1)
                    {
                        this.ErrorMsg = "Address already exists for other Settings, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Address already exists for Settings, cannot delete";
                    return false;
                }
            }
            return true;
        }
        private bool IsAddressExists(string strTableName, int intAddrID)
        {
            System.Data.SqlClient.SqlDataReader oReader = null;
            int intRecCount = 0;
            string sql = "";
            sql = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            // Staff rows have no AddrID3 column, so the third condition is left out for that
            // table.
            if (strTableName != "Staff") sql += " or AddrID3 = @AddressKey";
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@AddressKey", SqlDbType.Int));
                objCommand.Parameters["@AddressKey"].Value = intAddrID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                if (intRecCount > 0) return true; else return false;
            }
            catch (System.Exception e)
            {
                this.ErrorMsg = e.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                // Errors count as "in use", so a failed lookup never allows a delete.
                return true;
            }
        }
        private int GetAddressCount(string strTableName, int intAddrID)
        {
            System.Data.SqlClient.SqlDataReader oReader = null;
            int intRecCount = 0;
            string sql = "";
            sql = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where AddrID1 = @AddressKey or AddrID2 = @AddressKey ";
            if (strTableName != "Staff") sql += "or AddrID3 = @AddressKey";
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@AddressKey", SqlDbType.Int));
                objCommand.Parameters["@AddressKey"].Value = intAddrID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                return intRecCount;
            }
            catch (System.Exception e)
            {
                this.ErrorMsg = e.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                // An error returns 0, which the callers read as "not shared".
                return 0; ;
            }
        }
        /// <summary>
        /// Same rule as IsAddressDeletable, for a Name ID. Tables are checked both by NameID and by
        /// their Contact1ID and Contact2ID columns.
        /// </summary>
        private bool IsNameDeletable(string strOption, int intMasterNameID)
        {
            if (this.IsNameExists("Client", intMasterNameID))
            {
                if (strOption == "Client")
                {
                    if (this.GetNameCount("Client", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Clients, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Client, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExists("Supplier", intMasterNameID))
            {
                if (strOption == "Supplier")
                {
                    if (this.GetNameCount("Supplier", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Suppliers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Supplier, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExists("Banker", intMasterNameID))
            {
                if (strOption == "Banker")
                {
                    if (this.GetNameCount("Banker", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Bankers, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Banker, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExists("Solicitor", intMasterNameID))
            {
                if (strOption == "Solicitor")
                {
                    if (this.GetNameCount("Solicitor", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Solicitors, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Solicitor, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExists("TaxOffice", intMasterNameID))
            {
                if (strOption == "TaxOffice")
                {
                    if (this.GetNameCount("TaxOffice", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Tax Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Tax Office, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExists("VATOffice", intMasterNameID))
            {
                if (strOption == "VATOffice")
                {
                    if (this.GetNameCount("VATOffice", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other VAT Offices, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for VAT Office, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExists("Contact", intMasterNameID))
            {
                if (strOption == "Contact")
                {
                    if (this.GetNameCount("Contact", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Contact, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExistsAsContact("Banker", intMasterNameID))
            {
                if (strOption == "Banker")
                {
                    if (this.GetNameCountAsContact("Banker", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Bankers Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Banker Contact, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExistsAsContact("Solicitor", intMasterNameID))
            {
                if (strOption == "Solicitor")
                {
                    if (this.GetNameCountAsContact("Solicitor", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Solicitors Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Solicitor Contact, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExistsAsContact("TaxOffice", intMasterNameID))
            {
                if (strOption == "TaxOffice")
                {
                    if (this.GetNameCountAsContact("TaxOffice", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Tax Offices Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Tax Office Contact, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExistsAsContact("VATOffice", intMasterNameID))
            {
                if (strOption == "VATOffice")
                {
                    if (this.GetNameCountAsContact("VATOffice", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other VAT Offices Contact, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for VAT Office Contact, cannot delete";
                    return false;
                }
            }
            if (this.IsNameExistsAsContact("Contact", intMasterNameID))
            {
                if (strOption == "Contact")
                {
                    if (this.GetNameCountAsContact("Contact", intMasterNameID) > 1)
                    {
                        this.ErrorMsg = "Name already exists for other Contacts, cannot delete";
                        return false;
                    }
                }
                else
                {
                    this.ErrorMsg = "Name already exists for Contact, cannot delete";
                    return false;
                }
            }
            return true;
        }
        private bool IsNameExists(string strTableName, int intMasterNameID)
        {
            System.Data.SqlClient.SqlDataReader oReader = null;
            int intRecCount = 0;
            string sql = "";
            sql = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where NameID = @NameKey ";            
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                objCommand.Parameters["@NameKey"].Value = intMasterNameID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                if(intRecCount>0) return true; else return false;
            }
            catch (System.Exception e)
            {
                this.ErrorMsg = e.ToString(); 
                objCommand.Connection.Close();
                objCommand.Dispose();
                // Errors count as "in use", so the name is kept.
                return true;
            }
        }
        private bool IsNameExistsAsContact(string strTableName, int intMasterNameID)
        {
            System.Data.SqlClient.SqlDataReader oReader = null;
            int intRecCount = 0;
            string sql = "";
            sql = "SELECT COUNT(*) AS RECCOUNT from " + strTableName + " Where Contact1ID = @NameKey OR Contact2ID = @NameKey";
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                objCommand.Parameters["@NameKey"].Value = intMasterNameID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                if(intRecCount>0) return true; else return false;
            }
            catch (System.Exception e)
            {
                this.ErrorMsg = e.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                return true;
            }
        }
        private int GetNameCount(string strTableName, int intMasterNameID)
        {
            System.Data.SqlClient.SqlDataReader oReader = null;
            int intRecCount = 0;
            string sql = "";
            sql = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where NameID = @NameKey";
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                objCommand.Parameters["@NameKey"].Value = intMasterNameID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                return intRecCount;
            }
            catch (System.Exception e)
            {
                this.ErrorMsg = e.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                return 0; ;
            }
        }
        private int GetNameCountAsContact(string strTableName, int intMasterNameID)
        {
            System.Data.SqlClient.SqlDataReader oReader = null;
            int intRecCount = 0;
            string sql = "";
            sql = "SELECT COUNT(ID) AS RECCOUNT from " + strTableName + " Where Contact1ID = @NameKey OR Contact2ID = @NameKey";
            try
            {
                objCommand = new SqlCommand(sql, sqlConn);
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Parameters.Add(new SqlParameter("@NameKey", SqlDbType.Int));
                objCommand.Parameters["@NameKey"].Value = intMasterNameID;
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    intRecCount = System.Convert.ToInt32(oReader["RECCOUNT"].ToString());
                }
                oReader.Close();
                objCommand.Connection.Close();
                objCommand.Dispose();
                return intRecCount;
            }
            catch (System.Exception e)
            {
                this.ErrorMsg = e.ToString();
                objCommand.Connection.Close();
                objCommand.Dispose();
                return 0; ;
            }
        }

        public bool DeleteData(int intJobID , int intAddressID1 , int intAddressID2 , int intAddressID3)
        {
            // Same steps as DeleteData() for a job and addresses the caller already holds.
            ID = intJobID; intAddrID1 = intAddressID1; intAddrID2 = intAddressID2; intAddrID3 = intAddressID3;
            if (ID == 0) { this.ErrorMsg = "Job ID is Missing"; return false; }
            if (!this.IsJobDeletable(ID)) return false;
            bool blnDelAddr1 = this.IsAddressDeletable("Job", intAddrID1);
            bool blnDelAddr2 = this.IsAddressDeletable("Job", intAddrID2);
            bool blnDelAddr3 = this.IsAddressDeletable("Job", intAddrID3);
            this.DeleteContacts("Job", ID);
            return this.DeleteJob(blnDelAddr1, blnDelAddr2, blnDelAddr3);
        }
        #endregion



        #region GetStaffName,PartnerName
        /// <summary>
        /// Returns "" if there is no staff row with this ID.
        /// </summary>
        private string GetStaffName(int iStaffID)
        {
            string strStaffName = "";
            strSQL = "SELECT Name from Staff where ID = @ID";
            objCommand = new SqlCommand(strSQL, sqlConn);
            if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Close();
            }
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = iStaffID;
            objCommand.Connection.Open();
            oReader = objCommand.ExecuteReader();
            while (oReader.Read())
            {
                strStaffName = oReader["Name"].ToString();
            }
            oReader.Close();
            objCommand.Connection.Close();
            objCommand.Dispose();
            return strStaffName;
        }

        private string GetStaffCodeAndName(int iStaffID)
        {
            string strStaffName = "";
            string strStaffCode = "";
            string strName = "";
            strSQL = "SELECT Code,Name from Staff where ID = @ID";
            objCommand = new SqlCommand(strSQL, sqlConn);
            if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Close();
            }
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = iStaffID;
            objCommand.Connection.Open();
            oReader = objCommand.ExecuteReader();
            while (oReader.Read())
            {
                strStaffCode = oReader["Code"].ToString();
                strName = oReader["Name"].ToString();

                // Code and name are separated by four spaces. Example: "AB1" and "Smith" give "AB1
                // Smith".
                strStaffName = strStaffCode.Trim() + "    " + strName.Trim();
            }
            oReader.Close();
            objCommand.Connection.Close();
            objCommand.Dispose();
            return strStaffName;
        }
        /// <summary>
        /// Looks up the staff member's PartnerID, then that partner's name. If the staff row is
        /// missing, the name lookup runs with ID 0.
        /// </summary>
        public string GetPartner(int intStaffID)
        {
            string strPartnerName = "";
            int intPartnerID = 0;
            strSQL = "SELECT PartnerID from Staff WHERE ID = @ID";
            objCommand = new SqlCommand(strSQL, sqlConn);
            if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Close();
            }
            AddIntParameter(objCommand, "@ID", intStaffID);
            objCommand.Connection.Open();
            oReader = objCommand.ExecuteReader();
            while (oReader.Read())
            {
                if (oReader["PartnerID"] != DBNull.Value)
                    intPartnerID = System.Convert.ToInt32(oReader["PartnerID"].ToString());
            }
            oReader.Close();
            objCommand.Connection.Close();
            objCommand.Dispose();
            strPartnerName = this.GetStaffName(intPartnerID);
            return strPartnerName;
        }
        public string GetPartnerCodeAndName(int intStaffID)
        {
            string strPartnerName = "";
            int intPartnerID = 0;
            strSQL = "SELECT PartnerID from Staff WHERE ID = @ID";
            objCommand = new SqlCommand(strSQL, sqlConn);
            if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Close();
            }
            AddIntParameter(objCommand, "@ID", intStaffID);
            objCommand.Connection.Open();
            oReader = objCommand.ExecuteReader();
            while (oReader.Read())
            {
                if (oReader["PartnerID"] != DBNull.Value)
                    intPartnerID = System.Convert.ToInt32(oReader["PartnerID"].ToString());
            }
            oReader.Close();
            objCommand.Connection.Close();
            objCommand.Dispose();
            strPartnerName = this.GetStaffCodeAndName(intPartnerID);
            return strPartnerName;
        }
        #endregion
        #region Job Name
        private string GetJobName(int iJobID)
        {
            string strName = "";
            strSQL = "SELECT Name from Job where ID = @ID";
            objCommand = new SqlCommand(strSQL, sqlConn);
            if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
            {
                objCommand.Connection.Close();
            }
            objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            objCommand.Parameters["@ID"].Value = iJobID;
            objCommand.Connection.Open();
            oReader = objCommand.ExecuteReader();
            while (oReader.Read())
            {
                strName = oReader["Name"].ToString();
            }
            oReader.Close();
            objCommand.Connection.Close();
            objCommand.Dispose();
            return strName;
        }
        #endregion
        #region IsDuplicateJobCode
        /// <summary>
        /// True if another job of the same client already uses this code. Pass the job's own ID
        /// when editing so that it is not counted, or 0 for a new job. A SqlException returns false
        /// and sets ErrorMsg, so a failed check does not block the save.
        /// </summary>
        public bool IsDuplicateJobCode(int iClientID, string strJobCode, int iJobID)
        {
            bool bResult = false;
            string sql;
            System.Data.SqlClient.SqlDataReader oReader = null;
            try
            {
                if (this.Connection.State == System.Data.ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sql = "SELECT COUNT(Code) AS CNT FROM Job WHERE ClientID = @ClntID AND Code = @JobCode ";
                if (iJobID > 0)
                {
                    // Excluding the current ID lets an unchanged code pass on update.
                    sql += " AND ID ";
                    sql += "!=@JobID";
                }
                objCommand = new SqlCommand(sql, this.Connection);                
                objCommand.Parameters.Add(new SqlParameter("@ClntID", SqlDbType.Int));
                objCommand.Parameters["@ClntID"].Value = iClientID;
                objCommand.Parameters.Add(new SqlParameter("@JobCode", SqlDbType.VarChar));
                objCommand.Parameters["@JobCode"].Value = strJobCode;
                if (iJobID > 0)
                {
                    objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    objCommand.Parameters["@JobID"].Value = iJobID;
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader != null)
                {
                    if (oReader.Read())
                    {
                        if (System.Convert.ToInt32(oReader["CNT"].ToString()) >= 1)
                        {
                            bResult = true;
                        }
                    }
                    oReader.Close();
                }
                objCommand.Connection.Close();
                objCommand.Dispose();
                sqlConn.Close();
                return bResult;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message;
                sqlConn.Close() ;
                objCommand.Dispose() ;
                return false;
            }
            finally
            {
                //nothing here
            }
        }
        #endregion
        #region IsDuplicateJobName
        /// <summary>
        /// Same as IsDuplicateJobCode, but matches on the job name within the client.
        /// </summary>
        public bool IsDuplicateJobName(int iClientID, string strJobName, int iJobID)
        {
            bool bResult = false;
            string sql;
            System.Data.SqlClient.SqlDataReader oReader = null;
            try
            {
                if (this.Connection.State == System.Data.ConnectionState.Open)
                {
                    this.Connection.Close();
                }
                sql = "SELECT COUNT(Code) AS CNT FROM Job WHERE ClientID = @ClntID AND Name = @JobName ";
                if (iJobID > 0)
                {
                    sql += " AND ID ";
                    sql += "!=@JobID";
                }
                objCommand = new SqlCommand(sql, this.Connection);
                objCommand.Parameters.Add(new SqlParameter("@ClntID", SqlDbType.Int));
                objCommand.Parameters["@ClntID"].Value = iClientID;
                objCommand.Parameters.Add(new SqlParameter("@JobName", SqlDbType.VarChar));
                objCommand.Parameters["@JobName"].Value = strJobName;
                if (iJobID > 0)
                {
                    objCommand.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                    objCommand.Parameters["@JobID"].Value = iJobID;
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader != null)
                {
                    if (oReader.Read())
                    {
                        if (System.Convert.ToInt32(oReader["CNT"].ToString()) >= 1)
                        {
                            bResult = true;

                        }
                    }
                    oReader.Close();
                }
                objCommand.Connection.Close();
                objCommand.Dispose();
                sqlConn.Close();
                return bResult;
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                this.ErrorMsg = e.Message;
                sqlConn.Close() ;
                objCommand.Dispose() ;
                return false;
            }
            finally
            {
                //nothing here
            }
        }
        #endregion

        #region GetUniqueNumber
        //returns the highest numeric part that follows the given prefix in existing job codes, optionally for one client
        public string GetUniqueNumber(string strPrefix, int intClID)
        {
            // Returns the highest number following strPrefix in existing codes, as text: "0" when
            // none match and null on a SqlException. Example: prefix "AB" (length 2) reads
            // SUBSTRING(Code,3,10); with codes AB7 and AB12 it returns "12". A client ID > 0
            // restricts the search to that client.
            string strCodeVal = "0";
            int intPrefixLen = 0;
            int intStart = 0;
            intPrefixLen = strPrefix.Length;
            intStart = strPrefix.Length + 1;
            strSQL = "SELECT distinct MAX(CAST(SUBSTRING(Code," + intStart.ToString() + ",10) AS int)) as MaxJobNo FROM Job ";
            strSQL = strSQL + "WHERE LEFT(Code," + intPrefixLen.ToString() + ")= @Prefix ";
            // Codes whose part after the prefix is not numeric are skipped by the ISNUMERIC test.
            strSQL = strSQL + "AND ISNUMERIC(SUBSTRING(Code," + intStart.ToString() + ",10))<>0 ";
            if (intClID > 0)
                strSQL += "AND ClientID = @ClntID";
            try
            {
                objCommand = new SqlCommand(strSQL, sqlConn);

                if (intClID > 0)
                {
                    objCommand.Parameters.Add(new SqlParameter("@ClntID", SqlDbType.Int));
                    objCommand.Parameters["@ClntID"].Value = intClID;
                }
                objCommand.Parameters.Add(new SqlParameter("@Prefix", SqlDbType.VarChar));
                objCommand.Parameters["@Prefix"].Value = strPrefix;
                if (objCommand.Connection.State != System.Data.ConnectionState.Closed)
                {
                    objCommand.Connection.Close();
                }
                objCommand.Connection.Open();
                oReader = objCommand.ExecuteReader();
                if (oReader.Read())
                {
                    if (oReader["MaxJobNo"].ToString().Trim().Length > 0)
                    {
                        strCodeVal = oReader["MaxJobNo"].ToString();
                    }
                    else
                        strCodeVal = "0";
                }
                objCommand.Connection.Close();
                objCommand.Dispose();
            }
            catch (System.Data.SqlClient.SqlException e)
            {
                objCommand.Connection.Close();
                objCommand.Dispose();
                this.ErrorMsg = e.Message.ToString();
                strCodeVal = null;
            }

            finally
            {
                //nothing here
            }
            return strCodeVal;
        }
        #endregion
        #region GetMonthName from month int
        /// <summary>
        /// Returns the English month name for 1 to 12, and "" for any other number.
        /// </summary>
        public string GetMonthName(int intMonth)
        {
            string strResult = "";
            switch (intMonth)
            {
                case 1:
                    strResult = "January";
                    break;
                case 2:
                    strResult = "February";
                    break;
                case 3:
                    strResult = "March";
                    break;
                case 4:
                    strResult = "April";
                    break;
                case 5:
                    strResult = "May";
                    break;
                case 6:
                    strResult = "June";
                    break;
                case 7:
                    strResult = "July";
                    break;
                case 8:
                    strResult = "August";
                    break;
                case 9:
                    strResult = "September";
                    break;
                case 10:
                    strResult = "October";
                    break;
                case 11:
                    strResult = "November";
                    break;
                case 12:
                    strResult = "December";
                    break;
            }


            return strResult;
        }
        #endregion
        #endregion

    }
}
