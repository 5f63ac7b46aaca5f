/*
 * Loads client-wide settings from the ClientMandatory table into the shared Client object, using
 * two methods that can each be called on their own. FetchClientDefaultData reads default IDs,
 * amounts, dates, six address blocks and contact details. Its query joins lookup tables, so staff
 * names, office and department descriptions and VAT values arrive alongside their IDs.
 * FetchClientMandatoryData reads the matching per-field Mandatory flags from the same table and
 * keeps them as strings. Both methods share the class's connection, command, reader, SQL text and
 * ErrorMsg fields, rebuild the command on each call and use only the first row returned.
 */
using System;
using System.Data.SqlClient;

namespace VelroZo
{
    #region "Client"
    public partial class Client
    {
        /// <summary>
        /// Fills the default fields from the first ClientMandatory row and returns true. It returns
        /// false when no row comes back or a SqlException occurs; in the second case ErrorMsg holds
        /// the server message. A column that is null in the row leaves its field at the value it
        /// held after InitDatabaseFields ran, because most reads below assign only when the column
        /// has text.
        /// </summary>
        public bool FetchClientDefaultData() {
            // Runs before the query because the null-skipping checks below leave a field untouched
            // when its column is null, so whatever state this call sets up is what such fields
            // keep after the fetch.
            this.InitDatabaseFields();

            // Every lookup is a LEFT JOIN, so a default ID with no matching lookup row still
            // returns the ClientMandatory row, with the joined name or description null; ToString
            // turns that null into an empty string below. Staff is joined four times under the
            // aliases OP, SP, SM and SL, one per role column, and the parent's name comes through
            // two joins, Client then Name. There is no WHERE clause, so the query can return more
            // than one ClientMandatory row.
            this.strSQL = "SELECT C.ParentID,C.CampaignID,C.ClientSourceID,C.RefByID,C.OrgPartnerID,C.TakeOnDate,C.BusinessTypeID,C.NominalID,C.VATID," + "C.CurrencyID,C.CreditTermsID,C.SettlementDays,C.SettlementDisc,C.WIPDiscID,C.FeesLimit,C.FeesBudget,C.FeesBudgetDt,C.FeesProv,C.FeesProvDt,C.GroupWIPLimit," + "C.WIPLimit,C.WIPBudget,C.WIPBudgetDt,C.WIPProv,C.WIPProvDt,C.OfficeID,C.PartnerID,C.DeptID,C.ManagerID,C.LeadStaffID,C.Addr11,C.Addr12,C.Addr13,C.Addr14," + "C.City1,C.County1,C.Country1,C.PostCode1,C.Addr21,C.Addr22,C.Addr23,C.Addr24,C.City2,C.County2,C.Country2,C.PostCode2,C.Addr31,C.Addr32,C.Addr33,C.Addr34,C.City3," + "C.County3,C.Country3,C.PostCode3,C.Addr41,C.Addr42,C.Addr43,C.Addr44,C.City4,C.County4,C.Country4,C.PostCode4,C.Addr51,C.Addr52,C.Addr53,C.Addr54,C.City5,C.County5,C.Country5,C.PostCode5,C.Addr61,C.Addr62,C.Addr63,C.Addr64,C.City6,C.County6,C.Country6,C.PostCode6,C.Phone,C.Mobile,C.Fax,C.Email,C.Web," + "PN.Name as ParentName, CA.CampName as CampaignName, CS.Description as ClientSource,ET.Description as EntityTypeDesc, C.EntityTypeID, OP.Name as OrgPartnerName, " + "BT.Description as BusinessType, NA.Code as NominalCode, VR.Code VatCode, VR.Rate VatRate, CR.Description as Currency, CT.Description as CreditTerms, WD.Discount as WIPDisc, O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, SM.Name as ManagerName, SL.Name as LeadStaffName, C.YearEnd,C.ARDate, C.DefClientType " + "FROM ClientMandatory C " + "Left Join Client CP on C.ParentID = CP.ID " + "Left Join Name PN on CP.NameID = PN.ID " + "Left Join Campaign CA on C.CampaignID = CA.ID " + "Left Join EntityType ET on C.EntityTypeID = ET.ID " + "Left Join ClientSource CS on C.ClientSourceID = CS.ID " + "Left join STAFF OP on C.OrgPartnerID = OP.ID " + "Left Join BusinessType BT on C.BusinessTypeID = BT.ID " + "Left Join NominalAnalysis NA on C.NominalID = NA.ID " + "Left Join VATRate VR on C.VATID = VR.ID " + "Left Join Currency CR on C.CurrencyID = CR.ID " + "Left Join CreditTerms CT on C.CreditTermsID = CT.ID " + "Left Join WIPDiscount WD on C.WIPDiscID = WD.ID " + "Left Join Office O on C.OfficeID = O.ID " + "Left Join Staff SP on C.PartnerID = SP.ID " + "Left Join Department D on C.DeptID = D.ID " + "Left Join Staff SM on C.ManagerID = SM.ID " + "Left Join Staff SL on C.LeadStaffID = SL.ID";

            try {
                // The command wraps the shared sqlConn, and each call replaces the sqlComm field
                // and later the oReader field held on the object.
                this.sqlComm = new SqlCommand(this.strSQL, this.sqlConn);

                // SqlConnection.Open throws if the connection is already open, so a connection
                // left open by an earlier call is closed first.
                if ((this.sqlComm.Connection.State != System.Data.ConnectionState.Closed)) {
                    this.sqlComm.Connection.Close();
                }

                this.sqlComm.Connection.Open();
                // The reader uses the default command behaviour, so it does not close the
                // connection when it is closed; the explicit Close calls on each exit path below
                // do that.
                this.oReader = this.sqlComm.ExecuteReader();

                // Only the first row is read, and any further rows the query returns are ignored.
                // With no row, control goes to the else branch, which returns false.
                if (this.oReader.Read())
                {
                    // A null column comes back as DBNull, whose ToString is an empty string, so
                    // this length test skips nulls and leaves ParentID unchanged. A stored 42
                    // arrives as "42" and int.Parse turns it into 42.
                    if ((this.oReader["ParentID"].ToString().Length > 0))
                    {
                        this.ParentID = int.Parse(this.oReader["ParentID"].ToString());
                    }

                    if ((this.oReader["CampaignID"].ToString().Length > 0))
                    {
                        this.CampaignID = int.Parse(this.oReader["CampaignID"].ToString());
                    }

                    if ((this.oReader["ClientSourceID"].ToString().Length > 0))
                    {
                        this.ClientSourceID = int.Parse(this.oReader["ClientSourceID"].ToString());
                    }

                    // RefByID is read like the other IDs, but the query joins nothing on it, so no
                    // name or description comes with it.
                    if ((this.oReader["RefByID"].ToString().Length > 0)) {
                        this.RefByID = int.Parse(this.oReader["RefByID"].ToString());
                    }

                    if ((this.oReader["OrgPartnerID"].ToString().Length > 0))
                    {
                        this.OrgPartnerID = int.Parse(this.oReader["OrgPartnerID"].ToString());
                    }

                    // Name columns are assigned without a null test. A missing staff row or a null
                    // OrgPartnerID gives an empty string here rather than keeping the previous
                    // value, unlike the ID just above.
                    this.OrgPartnerName = this.oReader["OrgPartnerName"].ToString();

                    // Dates pass through their string form. ToString and Convert.ToDateTime both
                    // use the current culture, and the default format has no fractional seconds.
                    // For example, a stored 14:30:05.250 is read back as 14:30:05.
                    if ((this.oReader["TakeOnDate"].ToString().Length > 0))
                    {
                        this.TakeOnDate = Convert.ToDateTime(this.oReader["TakeOnDate"].ToString());
                    }

                    if ((this.oReader["BusinessTypeID"].ToString().Length > 0))
                    {
                        this.BusinessTypeID = int.Parse(this.oReader["BusinessTypeID"].ToString());
                    }

                    if ((this.oReader["NominalID"].ToString().Length > 0))
                    {
                        this.NominalID = int.Parse(this.oReader["NominalID"].ToString());
                    }

                    if ((this.oReader["VATID"].ToString().Length > 0))
                    {
                        this.VATID = int.Parse(this.oReader["VATID"].ToString());
                    }

                    // The query aliases this column VatCode. The reader's name lookup falls back
                    // to a case-insensitive match, which is how "VATCode" finds it. When no VAT
                    // rate row joins, it becomes an empty string.
                    this.VATCode = this.oReader["VATCode"].ToString();

                    // Doubles also pass through text: a stored rate of 17.5 becomes "17.5" and
                    // then 17.5 again. Both conversions use the current culture, so the decimal
                    // separator written is the one read back.
                    if ((this.oReader["VATRate"].ToString().Length > 0))
                    {
                        this.VATRate = Convert.ToDouble(this.oReader["VATRate"].ToString());
                    }

                    if ((this.oReader["CurrencyID"].ToString().Length > 0))
                    {
                        this.CurrencyID = int.Parse(this.oReader["CurrencyID"].ToString());
                    }

                    if ((this.oReader["CreditTermsID"].ToString().Length > 0))
                    {
                        this.CreditTermsID = int.Parse(this.oReader["CreditTermsID"].ToString());
                    }

                    if ((this.oReader["SettlementDays"].ToString().Length > 0))
                    {
                        this.SettlementDays = int.Parse(this.oReader["SettlementDays"].ToString());
                    }

                    if ((this.oReader["SettlementDisc"].ToString().Length > 0))
                    {
                        this.SettlementDisc = Convert.ToDouble(this.oReader["SettlementDisc"].ToString());
                    }

                    if ((this.oReader["WIPDiscID"].ToString().Length > 0))
                    {
                        this.WIPDiscID = int.Parse(this.oReader["WIPDiscID"].ToString());
                    }

                    // The fee and WIP limit, budget and provision reads that follow all use the
                    // same skip-null-then-convert pattern, so a null amount keeps the field's
                    // prior value instead of becoming 0.
                    if ((this.oReader["FeesLimit"].ToString().Length > 0))
                    {
                        this.FeesLimit = Convert.ToDouble(this.oReader["FeesLimit"].ToString());
                    }

                    if ((this.oReader["FeesBudget"].ToString().Length > 0))
                    {
                        this.FeesBudget = Convert.ToDouble(this.oReader["FeesBudget"].ToString());
                    }

                    if ((this.oReader["FeesBudgetDt"].ToString().Length > 0))
                    {
                        this.FeesBudgetDt = Convert.ToDateTime(this.oReader["FeesBudgetDt"].ToString());
                    }

                    if ((this.oReader["FeesProv"].ToString().Length > 0))
                    {
                        this.FeesProv = Convert.ToDouble(this.oReader["FeesProv"].ToString());
                    }

                    if ((this.oReader["FeesProvDt"].ToString().Length > 0))
                    {
                        this.FeesProvDt = Convert.ToDateTime(this.oReader["FeesProvDt"].ToString());
                    }

                    if ((this.oReader["GroupWIPLimit"].ToString().Length > 0))
                    {
                        this.GroupWIPLimit = Convert.ToDouble(this.oReader["GroupWIPLimit"].ToString());
                    }

                    if ((this.oReader["WIPLimit"].ToString().Length > 0))
                    {
                        this.WIPLimit = Convert.ToDouble(this.oReader["WIPLimit"].ToString());
                    }

                    if ((this.oReader["WIPBudget"].ToString().Length > 0))
                    {
                        this.WIPBudget = Convert.ToDouble(this.oReader["WIPBudget"].ToString());
                    }

                    if ((this.oReader["WIPBudgetDt"].ToString().Length > 0))
                    {
                        this.WIPBudgetDt = Convert.ToDateTime(this.oReader["WIPBudgetDt"].ToString());
                    }

                    if ((this.oReader["WIPProv"].ToString().Length > 0))
                    {
                        this.WIPProv = Convert.ToDouble(this.oReader["WIPProv"].ToString());
                    }

                    if ((this.oReader["WIPProvDt"].ToString().Length > 0))
                    {
                        this.WIPProvDt = Convert.ToDateTime(this.oReader["WIPProvDt"].ToString());
                    }

                    // Each organisational ID from here on is paired with its joined text:
                    // OfficeDesc, PartnerName, DeptDesc, ManagerName and LeadStaffName. On a null
                    // ID the ID field is left as it was, while the text field becomes an empty
                    // string.
                    if ((this.oReader["OfficeID"].ToString().Length > 0))
                    {
                        this.OfficeID = int.Parse(this.oReader["OfficeID"].ToString());
                    }

                    this.OfficeDesc = this.oReader["OfficeDesc"].ToString();

                    if ((this.oReader["PartnerID"].ToString().Length > 0))
                    {
                        this.PartnerID = int.Parse(this.oReader["PartnerID"].ToString());
                    }

                    this.PartnerName = this.oReader["PartnerName"].ToString();

                    if ((this.oReader["DeptID"].ToString().Length > 0))
                    {
                        this.DeptID = int.Parse(this.oReader["DeptID"].ToString());
                    }

                    this.DeptDesc = this.oReader["DeptDesc"].ToString();

                    if ((this.oReader["ManagerID"].ToString().Length > 0))
                    {
                        this.ManagerID = int.Parse(this.oReader["ManagerID"].ToString());
                    }

                    this.ManagerName = this.oReader["ManagerName"].ToString();

                    if ((this.oReader["LeadStaffID"].ToString().Length > 0))
                    {
                        this.LeadStaffID = int.Parse(this.oReader["LeadStaffID"].ToString());
                    }

                    this.LeadStaffName = this.oReader["LeadStaffName"].ToString();
                    // These three fields are reset explicitly here. Each ends as 0 or an empty
                    // string when its column is null or, for the ID, cannot be parsed.
                    this.intEntityTypeID = 0;
                    this.strEntityTypeDesc = "";
                    this.strClientType = "";
                    // This block tests for DBNull directly instead of testing string length. It
                    // wraps int.Parse in a try with an empty catch, so a value that fails to parse
                    // leaves intEntityTypeID at the 0 just assigned instead of ending the whole
                    // fetch.
                    if (this.oReader["EntityTypeID"] != DBNull.Value)
                    {
                        try
                        {
                            this.intEntityTypeID = int.Parse(this.oReader["EntityTypeID"].ToString());
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Trim removes surrounding whitespace, so a description stored with trailing
                    // padding, such as "Ltd   ", is kept as "Ltd".
                    if (this.oReader["EntityTypeDesc"] != DBNull.Value)
                    {
                        this.strEntityTypeDesc = this.oReader["EntityTypeDesc"].ToString().Trim();
                    }
                    if (this.oReader["DefClientType"] != DBNull.Value)
                    {
                        this.strClientType = this.oReader["DefClientType"].ToString().Trim();
                    }

                    // Six address blocks follow, numbered 1 to 6. Each has four lines plus city,
                    // county, country and post code. They are copied as raw strings with no trim
                    // and no null test, so a null column becomes an empty string.
                    this.Addr11 = this.oReader["Addr11"].ToString();
                    this.Addr12 = this.oReader["Addr12"].ToString();
                    this.Addr13 = this.oReader["Addr13"].ToString();
                    this.Addr14 = this.oReader["Addr14"].ToString();
                    this.City1 = this.oReader["City1"].ToString();
                    this.County1 = this.oReader["County1"].ToString();
                    this.Country1 = this.oReader["Country1"].ToString();
                    this.PostCode1 = this.oReader["PostCode1"].ToString();

                    this.Addr21 = this.oReader["Addr21"].ToString();
                    this.Addr22 = this.oReader["Addr22"].ToString();
                    this.Addr23 = this.oReader["Addr23"].ToString();
                    this.Addr24 = this.oReader["Addr24"].ToString();
                    this.City2 = this.oReader["City2"].ToString();
                    this.County2 = this.oReader["County2"].ToString();
                    this.Country2 = this.oReader["Country2"].ToString();
                    this.PostCode2 = this.oReader["PostCode2"].ToString();

                    this.Addr31 = this.oReader["Addr31"].ToString();
                    this.Addr32 = this.oReader["Addr32"].ToString();
                    this.Addr33 = this.oReader["Addr33"].ToString();
                    this.Addr34 = this.oReader["Addr34"].ToString();
                    this.City3 = this.oReader["City3"].ToString();
                    this.County3 = this.oReader["County3"].ToString();
                    this.Country3 = this.oReader["Country3"].ToString();
                    this.PostCode3 = this.oReader["PostCode3"].ToString();

                    this.Addr41 = this.oReader["Addr41"].ToString();
                    this.Addr42 = this.oReader["Addr42"].ToString();
                    this.Addr43 = this.oReader["Addr43"].ToString();
                    this.Addr44 = this.oReader["Addr44"].ToString();
                    this.City4 = this.oReader["City4"].ToString();
                    this.County4 = this.oReader["County4"].ToString();
                    this.Country4 = this.oReader["Country4"].ToString();
                    this.PostCode4 = this.oReader["PostCode4"].ToString();

                    this.Addr51 = this.oReader["Addr51"].ToString();
                    this.Addr52 = this.oReader["Addr52"].ToString();
                    this.Addr53 = this.oReader["Addr53"].ToString();
                    this.Addr54 = this.oReader["Addr54"].ToString();
                    this.City5 = this.oReader["City5"].ToString();
                    this.County5 = this.oReader["County5"].ToString();
                    this.Country5 = this.oReader["Country5"].ToString();
                    this.PostCode5 = this.oReader["PostCode5"].ToString();

                    this.Addr61 = this.oReader["Addr61"].ToString();
                    this.Addr62 = this.oReader["Addr62"].ToString();
                    this.Addr63 = this.oReader["Addr63"].ToString();
                    this.Addr64 = this.oReader["Addr64"].ToString();
                    this.City6 = this.oReader["City6"].ToString();
                    this.County6 = this.oReader["County6"].ToString();
                    this.Country6 = this.oReader["Country6"].ToString();
                    this.PostCode6 = this.oReader["PostCode6"].ToString();

                    // Column names and field names differ here: Phone goes to Phone1, Mobile to
                    // Mobile1 and Email to Email1. The lookup "EMail" matches the selected Email
                    // column through the same case-insensitive fallback.
                    this.Phone1 = this.oReader["Phone"].ToString();
                    this.Mobile1 = this.oReader["Mobile"].ToString();
                    this.Fax = this.oReader["Fax"].ToString();
                    this.Email1 = this.oReader["EMail"].ToString();
                    this.Web = this.oReader["Web"].ToString();

                    // GetYearEndDate turns the column's text into the value stored in YearEnd. Any
                    // exception it raises is swallowed, so a bad or empty value leaves YearEnd as
                    // it was and the fetch still returns true.
                    try
                    {
                        this.YearEnd = this.GetYearEndDate(this.oReader["YearEnd"].ToString());
                    }
                    catch (Exception)
                    {
                    }

                    // ARDate goes through the same GetYearEndDate conversion as YearEnd, in its
                    // own try, so a failure on one does not skip the other.
                    try
                    {
                        this.ARDate = this.GetYearEndDate(this.oReader["ARDate"].ToString());
                    }
                    catch (Exception)
                    {
                    }

                    // The reader is closed before the connection, and the command is disposed
                    // last. The sqlComm and oReader fields still refer to these closed objects
                    // afterwards.
                    this.oReader.Close();
                    this.sqlComm.Connection.Close();
                    this.sqlComm.Dispose();
                    return true;
                }
                else {
                    // No row was found, so the connection is closed and the command disposed.
                    // False tells the caller that no defaults were loaded.
                    this.sqlComm.Connection.Close();
                    this.sqlComm.Dispose();
                    return false;
                }
            }
            catch (SqlException ex) {
                this.ErrorMsg = ex.Message.ToString();
                this.sqlComm.Connection.Close();
                this.sqlComm.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Loads the per-field Mandatory settings from the first ClientMandatory row into string
        /// fields, after InitMandatoryVariables has run. Unlike FetchClientDefaultData, it returns
        /// true whether or not a row was found. False comes back only from a SqlException, with the
        /// message in ErrorMsg.
        /// </summary>
        public bool FetchClientMandatoryData() {
            // Runs first because every flag read below assigns only when the column is non-empty,
            // so a null flag keeps whatever state this call set.
            this.InitMandatoryVariables();
            // Selects a flag column for each ID, amount, date, address and contact column that
            // FetchClientDefaultData reads, but none for entity type or default client type. It
            // also selects two ClientContactPosition columns that the other method does not load.
            // No joins are used, and there is again no WHERE clause.
            this.strSQL = "SELECT C.ParentIDMandatory,C.CampaignIDMandatory,C.ClientSourceIDMandatory,C.RefByIDMandatory,C.OrgPartnerIDMandatory,C.TakeOnDateMandatory,C.BusinessTypeIDMandatory,C.NominalIDMandatory,C.VATIDMandatory,C.CurrencyIDMandatory,C.CreditTermsIDMandatory,C.SettlementDaysMandatory,C.SettlementDiscMandatory,C.WIPDiscIDMandatory,C.FeesLimitMandatory,C.FeesBudgetMandatory,C.FeesBudgetDtMandatory,C.FeesProvMandatory,C.FeesProvDtMandatory,C.GroupWIPLimitMandatory,C.WIPLimitMandatory,C.WIPBudgetMandatory,C.WIPBudgetDtMandatory,"
                + "C.WIPProvMandatory,C.WIPProvDtMandatory,C.OfficeIDMandatory,C.PartnerIDMandatory,C.DeptIDMandatory,C.ManagerIDMandatory,C.LeadStaffIDMandatory,C.Addr11Mandatory,C.Addr12Mandatory,C.Addr13Mandatory,C.Addr14Mandatory,C.City1Mandatory,C.County1Mandatory,C.Country1Mandatory,C.PostCode1Mandatory,C.Addr21Mandatory,C.Addr22Mandatory,C.Addr23Mandatory,C.Addr24Mandatory,C.City2Mandatory,C.County2Mandatory,C.Country2Mandatory,C.PostCode2Mandatory,C.Addr31Mandatory,C.Addr32Mandatory,C.Addr33Mandatory,C.Addr34Mandatory,C.City3Mandatory,C.County3Mandatory,C.Country3Mandatory,C.PostCode3Mandatory,C.Addr41Mandatory,C.Addr42Mandatory,C.Addr43Mandatory,C.Addr44Mandatory,C.City4Mandatory,C.County4Mandatory,C.Country4Mandatory,C.PostCode4Mandatory,C.Addr51Mandatory,C.Addr52Mandatory,C.Addr53Mandatory,C.Addr54Mandatory,C.City5Mandatory,C.County5Mandatory,C.Country5Mandatory,C.PostCode5Mandatory,C.Addr61Mandatory,C.Addr62Mandatory,C.Addr63Mandatory,C.Addr64Mandatory,C.City6Mandatory,C.County6Mandatory,C.Country6Mandatory,C.PostCode6Mandatory,C.PhoneMandatory,C.MobileMandatory,C.FaxMandatory,C.EmailMandatory,C.WebMandatory,C.YearEndMandatory,C.ARDateMandatory,C.ClientContactPositionMandatory,C.ClientContactPositionID " + "FROM ClientMandatory C";

            try
            {
                this.sqlComm = new SqlCommand(this.strSQL, this.sqlConn);
                // This is the same close-before-open step as in the default fetch, since Open
                // fails on a connection that is already open.
                if ((this.sqlComm.Connection.State != System.Data.ConnectionState.Closed)) {
                    this.sqlComm.Connection.Close();
                }

                this.sqlComm.Connection.Open();
                this.oReader = this.sqlComm.ExecuteReader();

                // Flags are kept as the column's text form and not converted, so whatever ToString
                // yields for the stored value is what the fields hold. ID flag fields drop the ID
                // part of the column name; for example, ParentIDMandatory goes to ParentMandatory.
                if (this.oReader.Read()) {
                    // As in the default fetch, a null column gives an empty string and the length
                    // test skips it. A null flag therefore leaves ParentMandatory unchanged rather
                    // than blanking it.
                    if ((this.oReader["ParentIDMandatory"].ToString().Length > 0)) {
                        this.ParentMandatory = this.oReader["ParentIDMandatory"].ToString();
                    }

                    if ((this.oReader["CampaignIDMandatory"].ToString().Length > 0)) {
                        this.CampaignMandatory = this.oReader["CampaignIDMandatory"].ToString();
                    }

                    if ((this.oReader["ClientSourceIDMandatory"].ToString().Length > 0))
                    {
                        this.ClientSourceMandatory = this.oReader["ClientSourceIDMandatory"].ToString();
                    }

                    if ((this.oReader["RefByIDMandatory"].ToString().Length > 0)) {
                        this.RefByMandatory = this.oReader["RefByIDMandatory"].ToString();
                    }

                    if ((this.oReader["OrgPartnerIDMandatory"].ToString().Length > 0)) {
                        this.OrgPartnerMandatory = this.oReader["OrgPartnerIDMandatory"].ToString();
                    }

                    // Date and amount flags such as TakeOnDateMandatory use the full column name
                    // as the field name, unlike the ID flags above.
                    if ((this.oReader["TakeOnDateMandatory"].ToString().Length > 0))
                    {
                        this.TakeOnDateMandatory = this.oReader["TakeOnDateMandatory"].ToString();
                    }

                    if ((this.oReader["BusinessTypeIDMandatory"].ToString().Length > 0)) {
                        this.BusinessTypeMandatory = this.oReader["BusinessTypeIDMandatory"].ToString();
                    }

                    if ((this.oReader["NominalIDMandatory"].ToString().Length > 0)) {
                        this.NominalMandatory = this.oReader["NominalIDMandatory"].ToString();
                    }

                    if ((this.oReader["VATIDMandatory"].ToString().Length > 0)) {
                        this.VATMandatory = this.oReader["VATIDMandatory"].ToString();
                    }

                    if ((this.oReader["CurrencyIDMandatory"].ToString().Length > 0)) {
                        this.CurrencyMandatory = this.oReader["CurrencyIDMandatory"].ToString();
                    }

                    if ((this.oReader["CreditTermsIDMandatory"].ToString().Length > 0)) {
                        this.CreditTermsMandatory = this.oReader["CreditTermsIDMandatory"].ToString();
                    }

                    if ((this.oReader["SettlementDaysMandatory"].ToString().Length > 0)) {
                        this.SettlementDaysMandatory = this.oReader["SettlementDaysMandatory"].ToString();
                    }

                    if ((this.oReader["SettlementDiscMandatory"].ToString().Length > 0))
                    {
                        this.SettlementDiscMandatory = this.oReader["SettlementDiscMandatory"].ToString();
                    }

                    if ((this.oReader["WIPDiscIDMandatory"].ToString().Length > 0)) {
                        this.WIPDiscMandatory = this.oReader["WIPDiscIDMandatory"].ToString();
                    }

                    if ((this.oReader["FeesLimitMandatory"].ToString().Length > 0)) {
                        this.FeesLimitMandatory = this.oReader["FeesLimitMandatory"].ToString();
                    }

                    if ((this.oReader["FeesBudgetMandatory"].ToString().Length > 0)) {
                        this.FeesBudgetMandatory = this.oReader["FeesBudgetMandatory"].ToString();
                    }

                    if ((this.oReader["FeesBudgetDtMandatory"].ToString().Length > 0))
                    {
                        this.FeesBudgetDtMandatory = this.oReader["FeesBudgetDtMandatory"].ToString();
                    }

                    if ((this.oReader["FeesProvMandatory"].ToString().Length > 0)) {
                        this.FeesProvMandatory = this.oReader["FeesProvMandatory"].ToString();
                    }

                    if ((this.oReader["FeesProvDtMandatory"].ToString().Length > 0)) {
                        this.FeesProvDtMandatory = this.oReader["FeesProvDtMandatory"].ToString();
                    }

                    if ((this.oReader["GroupWIPLimitMandatory"].ToString().Length > 0))
                    {
                        this.GroupWIPLimitMandatory = this.oReader["GroupWIPLimitMandatory"].ToString();
                    }

                    if ((this.oReader["WIPLimitMandatory"].ToString().Length > 0)) {
                        this.WIPLimitMandatory = this.oReader["WIPLimitMandatory"].ToString();
                    }

                    if ((this.oReader["WIPBudgetMandatory"].ToString().Length > 0)) {
                        this.WIPBudgetMandatory = this.oReader["WIPBudgetMandatory"].ToString();
                    }

                    if ((this.oReader["WIPBudgetDtMandatory"].ToString().Length > 0)) {
                        this.WIPBudgetDtMandatory = this.oReader["WIPBudgetDtMandatory"].ToString();
                    }

                    if ((this.oReader["WIPProvMandatory"].ToString().Length > 0))
                    {
                        this.WIPProvMandatory = this.oReader["WIPProvMandatory"].ToString();
                    }

                    if ((this.oReader["WIPProvDtMandatory"].ToString().Length > 0))
                    {
                        this.WIPProvDtMandatory = this.oReader["WIPProvDtMandatory"].ToString();
                    }

                    if ((this.oReader["OfficeIDMandatory"].ToString().Length > 0))
                    {
                        this.OfficeMandatory = this.oReader["OfficeIDMandatory"].ToString();
                    }

                    if ((this.oReader["PartnerIDMandatory"].ToString().Length > 0))
                    {
                        this.PartnerMandatory = this.oReader["PartnerIDMandatory"].ToString();
                    }

                    if ((this.oReader["DeptIDMandatory"].ToString().Length > 0))
                    {
                        this.DeptMandatory = this.oReader["DeptIDMandatory"].ToString();
                    }

                    if ((this.oReader["ManagerIDMandatory"].ToString().Length > 0))
                    {
                        this.ManagerMandatory = this.oReader["ManagerIDMandatory"].ToString();
                    }

                    if ((this.oReader["LeadStaffIDMandatory"].ToString().Length > 0))
                    {
                        this.LeadStaffMandatory = this.oReader["LeadStaffIDMandatory"].ToString();
                    }

                    if ((this.oReader["Addr11Mandatory"].ToString().Length > 0))
                    {
                        this.Addr11Mandatory = this.oReader["Addr11Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr12Mandatory"].ToString().Length > 0))
                    {
                        this.Addr12Mandatory = this.oReader["Addr12Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr13Mandatory"].ToString().Length > 0))
                    {
                        this.Addr13Mandatory = this.oReader["Addr13Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr14Mandatory"].ToString().Length > 0))
                    {
                        this.Addr14Mandatory = this.oReader["Addr14Mandatory"].ToString();
                    }

                    if ((this.oReader["City1Mandatory"].ToString().Length > 0))
                    {
                        this.City1Mandatory = this.oReader["City1Mandatory"].ToString();
                    }

                    if ((this.oReader["County1Mandatory"].ToString().Length > 0))
                    {
                        this.County1Mandatory = this.oReader["County1Mandatory"].ToString();
                    }

                    if ((this.oReader["Country1Mandatory"].ToString().Length > 0))
                    {
                        this.Country1Mandatory = this.oReader["Country1Mandatory"].ToString();
                    }

                    if ((this.oReader["PostCode1Mandatory"].ToString().Length > 0))
                    {
                        this.PostCode1Mandatory = this.oReader["PostCode1Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr21Mandatory"].ToString().Length > 0))
                    {
                        this.Addr21Mandatory = this.oReader["Addr21Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr22Mandatory"].ToString().Length > 0))
                    {
                        this.Addr22Mandatory = this.oReader["Addr22Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr23Mandatory"].ToString().Length > 0))
                    {
                        this.Addr23Mandatory = this.oReader["Addr23Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr24Mandatory"].ToString().Length > 0))
                    {
                        this.Addr24Mandatory = this.oReader["Addr24Mandatory"].ToString();
                    }

                    if ((this.oReader["City2Mandatory"].ToString().Length > 0))
                    {
                        this.City2Mandatory = this.oReader["City2Mandatory"].ToString();
                    }

                    if ((this.oReader["County2Mandatory"].ToString().Length > 0))
                    {
                        this.County2Mandatory = this.oReader["County2Mandatory"].ToString();
                    }

                    if ((this.oReader["Country2Mandatory"].ToString().Length > 0))
                    {
                        this.Country2Mandatory = this.oReader["Country2Mandatory"].ToString();
                    }

                    if ((this.oReader["PostCode2Mandatory"].ToString().Length > 0))
                    {
                        this.PostCode2Mandatory = this.oReader["PostCode2Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr31Mandatory"].ToString().Length > 0))
                    {
                        this.Addr31Mandatory = this.oReader["Addr31Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr32Mandatory"].ToString().Length > 0))
                    {
                        this.Addr32Mandatory = this.oReader["Addr32Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr33Mandatory"].ToString().Length > 0))
                    {
                        this.Addr33Mandatory = this.oReader["Addr33Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr34Mandatory"].ToString().Length > 0))
                    {
                        this.Addr34Mandatory = this.oReader["Addr34Mandatory"].ToString();
                    }

                    if ((this.oReader["City3Mandatory"].ToString().Length > 0))
                    {
                        this.City3Mandatory = this.oReader["City3Mandatory"].ToString();
                    }

                    if ((this.oReader["County3Mandatory"].ToString().Length > 0))
                    {
                        this.County3Mandatory = this.oReader["County3Mandatory"].ToString();
                    }

                    if ((this.oReader["Country3Mandatory"].ToString().Length > 0))
                    {
                        this.Country3Mandatory = this.oReader["Country3Mandatory"].ToString();
                    }

                    if ((this.oReader["PostCode3Mandatory"].ToString().Length > 0))
                    {
                        this.PostCode3Mandatory = this.oReader["PostCode3Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr41Mandatory"].ToString().Length > 0))
                    {
                        this.Addr41Mandatory = this.oReader["Addr41Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr42Mandatory"].ToString().Length > 0))
                    {
                        this.Addr42Mandatory = this.oReader["Addr42Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr43Mandatory"].ToString().Length > 0))
                    {
                        this.Addr43Mandatory = this.oReader["Addr43Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr44Mandatory"].ToString().Length > 0))
                    {
                        this.Addr44Mandatory = this.oReader["Addr44Mandatory"].ToString();
                    }

                    if ((this.oReader["City4Mandatory"].ToString().Length > 0))
                    {
                        this.City4Mandatory = this.oReader["City4Mandatory"].ToString();
                    }

                    if ((this.oReader["County4Mandatory"].ToString().Length > 0))
                    {
                        this.County4Mandatory = this.oReader["County4Mandatory"].ToString();
                    }

                    if ((this.oReader["Country4Mandatory"].ToString().Length > 0))
                    {
                        this.Country4Mandatory = this.oReader["Country4Mandatory"].ToString();
                    }

                    if ((this.oReader["PostCode4Mandatory"].ToString().Length > 0))
                    {
                        this.PostCode4Mandatory = this.oReader["PostCode4Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr51Mandatory"].ToString().Length > 0))
                    {
                        this.Addr51Mandatory = this.oReader["Addr51Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr52Mandatory"].ToString().Length > 0))
                    {
                        this.Addr52Mandatory = this.oReader["Addr52Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr53Mandatory"].ToString().Length > 0))
                    {
                        this.Addr53Mandatory = this.oReader["Addr53Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr54Mandatory"].ToString().Length > 0))
                    {
                        this.Addr54Mandatory = this.oReader["Addr54Mandatory"].ToString();
                    }

                    if ((this.oReader["City5Mandatory"].ToString().Length > 0))
                    {
                        this.City5Mandatory = this.oReader["City5Mandatory"].ToString();
                    }

                    if ((this.oReader["County5Mandatory"].ToString().Length > 0))
                    {
                        this.County5Mandatory = this.oReader["County5Mandatory"].ToString();
                    }

                    if ((this.oReader["Country5Mandatory"].ToString().Length > 0))
                    {
                        this.Country5Mandatory = this.oReader["Country5Mandatory"].ToString();
                    }

                    if ((this.oReader["PostCode5Mandatory"].ToString().Length > 0))
                    {
                        this.PostCode5Mandatory = this.oReader["PostCode5Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr61Mandatory"].ToString().Length > 0))
                    {
                        this.Addr61Mandatory = this.oReader["Addr61Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr62Mandatory"].ToString().Length > 0))
                    {
                        this.Addr62Mandatory = this.oReader["Addr62Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr63Mandatory"].ToString().Length > 0))
                    {
                        this.Addr63Mandatory = this.oReader["Addr63Mandatory"].ToString();
                    }

                    if ((this.oReader["Addr64Mandatory"].ToString().Length > 0))
                    {
                        this.Addr64Mandatory = this.oReader["Addr64Mandatory"].ToString();
                    }

                    if ((this.oReader["City6Mandatory"].ToString().Length > 0))
                    {
                        this.City6Mandatory = this.oReader["City6Mandatory"].ToString();
                    }

                    if ((this.oReader["County6Mandatory"].ToString().Length > 0))
                    {
                        this.County6Mandatory = this.oReader["County6Mandatory"].ToString();
                    }

                    if ((this.oReader["Country6Mandatory"].ToString().Length > 0))
                    {
                        this.Country6Mandatory = this.oReader["Country6Mandatory"].ToString();
                    }

                    if ((this.oReader["PostCode6Mandatory"].ToString().Length > 0))
                    {
                        this.PostCode6Mandatory = this.oReader["PostCode6Mandatory"].ToString();
                    }

                    if ((this.oReader["PhoneMandatory"].ToString().Length > 0))
                    {
                        this.PhoneMandatory = this.oReader["PhoneMandatory"].ToString();
                    }

                    if ((this.oReader["MobileMandatory"].ToString().Length > 0))
                    {
                        this.MobileMandatory = this.oReader["MobileMandatory"].ToString();
                    }

                    if ((this.oReader["FaxMandatory"].ToString().Length > 0))
                    {
                        this.FaxMandatory = this.oReader["FaxMandatory"].ToString();
                    }

                    // The length test reads "EmailMandatory" and the assignment reads
                    // "EMailMandatory". Both resolve to the same selected column through the
                    // reader's case-insensitive fallback, so the value tested is the value stored.
                    if ((this.oReader["EmailMandatory"].ToString().Length > 0))
                    {
                        this.EmailMandatory = this.oReader["EMailMandatory"].ToString();
                    }

                    if ((this.oReader["WebMandatory"].ToString().Length > 0))
                    {
                        this.WebMandatory = this.oReader["WebMandatory"].ToString();
                    }

                    if ((this.oReader["YearEndMandatory"].ToString().Length > 0)) {
                        this.YearEndMandatory = this.oReader["YearEndMandatory"].ToString();
                    }

                    // The ARDateMandatory column is stored in AnnualReturnMandatory, the one flag
                    // whose field name does not follow its column name.
                    if ((this.oReader["ARDateMandatory"].ToString().Length > 0)) {
                        this.AnnualReturnMandatory = this.oReader["ARDateMandatory"].ToString();
                    }

                    // ClientContactPositionMandatory is stored as text like the other flags.
                    // ClientContactPositionID below is the only value in this method converted to
                    // a number.
                    if ((this.oReader["ClientContactPositionMandatory"].ToString().Length > 0))
                    {
                        this.ClientContactPositionMandatory = this.oReader["ClientContactPositionMandatory"].ToString();
                    }

                    // A value such as "7" becomes 7. Text that Convert.ToInt32 cannot parse, or a
                    // number beyond int range, throws inside the try, and the empty catch leaves
                    // ClientContactPositionID as it was.
                    if ((this.oReader["ClientContactPositionID"].ToString().Length > 0))
                    {
                        if (this.oReader["ClientContactPositionID"] != DBNull.Value)
                        {
                            try
                            {
                                this.ClientContactPositionID = Convert.ToInt32(this.oReader["ClientContactPositionID"].ToString());
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // The found and not-found paths both close the connection and dispose the
                    // command before reaching the shared return true.
                    this.oReader.Close();
                    this.sqlComm.Connection.Close();
                    this.sqlComm.Dispose();
                }
                else {
                    this.sqlComm.Connection.Close();
                    this.sqlComm.Dispose();
                }

                // Reached whether or not a row was found, so a true result does not show that a
                // row existed. With no row, the flags keep the values InitMandatoryVariables left.
                return true;

            }
            catch (SqlException ex) {
                // Handled the same way as in the default fetch: the message goes to ErrorMsg, the
                // connection is closed, the command is disposed and false is returned. Other
                // exception types reach the caller.
                this.ErrorMsg = ex.Message.ToString();
                this.sqlComm.Connection.Close();
                this.sqlComm.Dispose();
                return false;
            }
        }
    }
    #endregion
}
