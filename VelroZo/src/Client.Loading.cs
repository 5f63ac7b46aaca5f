/*
 * Loads a client record from SQL Server into this partial class's properties, and offers smaller
 * reads for the client's name, for one of its six addresses and for the full list of client IDs.
 * FetchData, GetClientName and FetchClientAddressData share class-level state. Each builds its
 * query in strSQL, creates a command on sqlConn in sqlComm, and reads through oReader. On a
 * SqlException each stores the message in ErrorMsg and returns false. FetchData reads the text of
 * the first address only, through a join, so the other address slots are filled by calling
 * FetchClientAddressData with an address ID and a position from 1 to 6.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Client
	{

		#region Methods for the Client form
		/// <summary>
		/// Loads the client whose ID is already set on the object, filling its own columns and the
		/// joined names and descriptions. Returns true when the query runs, whether or not a row
		/// matched. Returns false only on a SqlException, with the message in ErrorMsg. Parse and
		/// conversion errors are not caught and reach the caller.
		/// </summary>
		public bool FetchData()
		{
			// Fetches the existing Client's details
            InitDatabaseFields();

			// Returns one row: the Client columns plus lookup names and descriptions. Every lookup
			// is a left join, so a NULL or dangling foreign key gives NULL description columns
			// instead of dropping the client row. Staff and Name are each joined several times
			// under different aliases, one per role.
			strSQL  = "SELECT C.ID, C.RefID, C.Code, C.NameID, NB.Name, C.ClientType, ";
            strSQL +=          "C.PersonalName, C.TitleID, C.FirstName, C.MiddleName, C.LastName, C.SuffixID, ";
            strSQL +=          "NB.Gender, C.FormalSalutation, C.InformalSalutation, ";
            strSQL +=		   "C.EntityTypeID, C.FileAs, C.ParentID, C.OtherRef, C.AddrID1, C.AddrID2, C.AddrID3,C.AddrID4,C.AddrID5,C.AddrID6, ";
            // Contact names come from Name through Contact, so Contact1NameID (NCON1.ID) is a
            // different key from Contact1ID, and both are read below.
            strSQL +=		   "C.Contact1ID, C.Contact1AddrID,NCON1.ID as Contact1NameID, NCON1.Name as Contact1, CON1.CPosition as Position1, ";
            strSQL +=		   "C.Contact2ID, C.Contact2AddrID,NCON2.ID as Contact2NameID, NCON2.Name as Contact2, CON2.CPosition as Position2, ";
            strSQL +=		   "C.CampaignID, C.ClientSourceID, C.RefByID, C.OrgPartnerID, C.TakeOnDate, ";
            strSQL +=		   "C.BusinessTypeID, C.YearEnd, C.YearEndDDMM, C.ARDate, C.ARDateDDMM, C.NominalID, C.VATID, C.CurrencyID, ";
            strSQL +=		   "C.CreditTermsID, C.SettlementDays, C.SettlementDisc, C.WIPDiscID, ";
            strSQL +=          "C.GroupFeesLimit, C.FeesLimit,C.StatementMessage, C.FeesBudget, C.FeesBudgetDt, C.FeesProv, C.FeesProvDt, ";
            strSQL +=          "C.StatementMessage1,C.StatementMessage2,C.StatementMessage3,C.StatementMessage4,C.StatementMessage5,C.StatementMessage6,";
            strSQL += "C.StatementMessage7,C.StatementMessage8,C.StatementMessage9,C.StatementMessage10,C.StatementMessage11,C.StatementMessage12,";
            strSQL +=		   "C.FeesBalance, C.FeesLastYear, C.GroupWIPLimit, C.WIPLimit, C.WIPBudget, C.WIPBudgetDt, C.WIPProv, ";
            strSQL +=		   "C.WIPProvDt, C.WIPBalance, C.WIPLastYear, C.OfficeID, C.PartnerID, C.DeptID, ";
            strSQL +=		   "C.ManagerID, C.LeadStaffID, C.ServicesUsed, C.ServicesUsedDesc, C.StatusID, C.Reason, ";
            strSQL +=		   "C.SetByID, C.DateSet,  C.Password, C.SendMail,C.Sync_iPhone, C.MaritalStatusID, C.DateOfBirth, C.CreatedOn, C.LastChangedOn, ";
            strSQL +=		   "C.SpouseName,C.SpouseDateOfBirth, C.Categories, C.CategoriesDesc, NT.Description as Title, ";
            strSQL +=		   "NS.Description as Suffix, ET.Description as EntityType, PN.Name as ParentName, ";
            // Only the first address's lines are joined, through AddrID1; AddrID2 to AddrID6 come
            // back as IDs only, for FetchClientAddressData.
            strSQL +=		   "A.Addr11, A.Addr12, A.Addr13, A.Addr14, A.City1, A.County1, A.PostCode1, A.Country1, ";
            strSQL +=		   "C.Phone1, C.Phone2, C.Mobile1, C.Mobile2, C.Fax, C.SkypeID, C.Email1, C.Email2, C.Web, C.Other1, C.Other2, ";
            strSQL +=		   "CA.CampName as CampaignName, CS.Description as ClientSource,";
            strSQL +=		   "OP.Name as OrgPartnerName, BT.Description as BusinessType, NA.Code as NominalCode, ";
            strSQL +=		   "VR.Code VatCode, VR.Rate VatRate, C.VATNumber, CR.Description as Currency, ";
            strSQL +=		   "CT.Description as CreditTerms, WD.Discount as WIPDisc, O.Description as OfficeDesc, ";
            strSQL +=		   "SP.Name as PartnerName, D.Description as DeptDesc, SM.Name as ManagerName, ";
            strSQL +=		   "SL.Name as LeadStaffName, SC.Description as ClientStatus, SS.Name as SetByName, ";
            strSQL +=		   "MS.Description as MaritalStatus, ";
            strSQL +=          "C.RegNo_NI_LLPRegNo_UTR, C.CTRef_UTR, C.PayeRef,C.PassportNumber, CC.Code as CostCentreCode,CC.Description as CostCentreName,C.CostCentreID,C.ChargeInterest ";
            strSQL += "FROM Client C ";
            strSQL += "Left Join Name NB on C.NameID = NB.ID ";
            strSQL += "Left Join NameTitle NT on C.TitleID = NT.ID ";
            strSQL += "Left Join NameSuffix NS on C.SuffixID = NS.ID ";
            strSQL += "Left Join Contact CON1 on C.Contact1ID = CON1.ID ";
            strSQL += "Left Join Name NCON1 on NCON1.ID = CON1.NameID ";
            strSQL += "Left Join Contact CON2 on C.Contact2ID = CON2.ID ";
            strSQL += "Left Join Name NCON2 on NCON2.ID = CON2.NameID ";
            strSQL += "Left Join EntityType ET on C.EntityTypeID = ET.ID ";
            // Client is joined to itself as CP so that the parent client's name can be reached
            // through the parent's own NameID.
            strSQL += "Left Join Client CP on C.ParentID = CP.ID ";
            strSQL += "Left Join Name PN on CP.NameID = PN.ID ";
            strSQL += "Left Join Address A on C.AddrID1 = A.ID ";
            strSQL += "Left Join Campaign CA on C.CampaignID = CA.ID ";
            strSQL += "Left Join ClientSource CS on C.ClientSourceID = CS.ID ";
            strSQL += "Left join STAFF OP on C.OrgPartnerID = OP.ID ";
            strSQL += "Left Join BusinessType BT on C.BusinessTypeID = BT.ID ";
            strSQL += "Left Join NominalAnalysis NA on C.NominalID = NA.ID ";
            strSQL += "Left Join VATRate VR on C.VATID = VR.ID ";
            strSQL += "Left Join Currency CR on C.CurrencyID = CR.ID ";
            strSQL += "Left Join CreditTerms CT on C.CreditTermsID = CT.ID ";
            strSQL += "Left Join WIPDiscount WD on C.WIPDiscID = WD.ID ";
            strSQL += "Left Join Office O on C.OfficeID = O.ID ";
            strSQL += "Left Join Staff SP on C.PartnerID = SP.ID ";
            strSQL += "Left Join Department D on C.DeptID = D.ID ";
            strSQL += "Left Join Staff SM on C.ManagerID = SM.ID ";
            strSQL += "Left Join Staff SL on C.LeadStaffID = SL.ID ";
            strSQL += "Left Join ClientStatus SC on C.StatusID = SC.ID ";
            strSQL += "Left Join Staff SS on C.SetByID = SS.ID ";
            strSQL += "Left Join MaritalStatus MS on C.MaritalStatusID = MS.ID ";
            strSQL += "Left Join CostCentre CC on C.CostCentreID = CC.ID ";
            // The client is chosen by the @ID parameter, which is bound after the command is
            // created.
            strSQL += "Where C.ID = @ID ";

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
                // SqlConnection.Open throws if the connection is already open, so any state other
                // than Closed is closed first. The three sqlConn methods all follow this pattern
                // on the same shared connection.
                if (sqlComm.Connection.State != ConnectionState.Closed) sqlComm.Connection.Close();
				sqlComm.Connection.Open();
				// The parameter is typed Int, so the ID property is sent as an integer rather than
				// as text in the SQL.
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				oReader = sqlComm.ExecuteReader();

				// ID is the key, so at most one row is expected, and only the first row is read.
				if (oReader.Read())
				{
					// Rewrites ID with the value it was queried by; it parses directly because the
					// key column is not NULL for a matched row.
					ID			=		Int32.Parse(oReader["ID"].ToString());
                    // A NULL column reads as an empty string through ToString, so this Length test
                    // skips the parse and leaves the property unchanged. For example, a RefID of
                    // 1057 reads as "1057" and is parsed to 1057, while NULL reads as "" and is
                    // skipped. The same test guards every numeric and date column below.
                    if (oReader["RefID"].ToString().Length > 0) RefID = Int32.Parse(oReader["RefID"].ToString());
					// Code alone is trimmed, so padding such as "AB12  " becomes "AB12". Other
					// text columns are copied as stored, and a NULL one becomes an empty string.
					Code		=		oReader["Code"].ToString().Trim();
                    if (oReader["NameID"].ToString().Length > 0) NameID = Int32.Parse(oReader["NameID"].ToString());
                    Name		=		oReader["Name"].ToString();

					Addr11		=		oReader["Addr11"].ToString();
					Addr12		=		oReader["Addr12"].ToString();
					Addr13		=		oReader["Addr13"].ToString();
					Addr14		=		oReader["Addr14"].ToString();
					PostCode1	=		oReader["PostCode1"].ToString();
					// The reader falls back to a case-insensitive name match, so "EMail1" finds
					// the Email1 column.
					Email1		=		oReader["EMail1"].ToString();
					Email2		=		oReader["EMail2"].ToString();
					Fax			=		oReader["Fax"].ToString();
                    SkypeID     =       oReader["SkypeID"].ToString();
					Web			=		oReader["Web"].ToString();
					City1		=		oReader["City1"].ToString();

                    if (oReader["Contact1ID"].ToString().Length > 0) Contact1ID = Int32.Parse(oReader["Contact1ID"].ToString());
                    if (oReader["Contact1NameID"].ToString().Length > 0) Contact1NameID = Int32.Parse(oReader["Contact1NameID"].ToString());
                    // Contact2NameID is read here and Contact2ID further down; the order doesn't
                    // matter, because each line reads its own column.
                    if (oReader["Contact2NameID"].ToString().Length > 0) Contact2NameID = Int32.Parse(oReader["Contact2NameID"].ToString());

                    if (oReader["Contact1AddrID"].ToString().Length > 0) Contact1AddrID = Int32.Parse(oReader["Contact1AddrID"].ToString());
                    if (oReader["Contact2ID"].ToString().Length > 0) Contact2ID = Int32.Parse(oReader["Contact2ID"].ToString());
                    if (oReader["Contact2AddrID"].ToString().Length > 0) Contact2AddrID = Int32.Parse(oReader["Contact2AddrID"].ToString());

					County1		=		oReader["County1"].ToString();
					Country1	=		oReader["Country1"].ToString();
					Phone1		=		oReader["Phone1"].ToString();
					Phone2		=		oReader["Phone2"].ToString();
					Mobile1		=		oReader["Mobile1"].ToString();
					Mobile2		=		oReader["Mobile2"].ToString();
					Other1		=		oReader["Other1"].ToString();
					Other2		=		oReader["Other2"].ToString();
					Contact1	=		oReader["Contact1"].ToString();

					if (oReader["EntityTypeID"].ToString().Length > 0) EntityTypeID = Int32.Parse(oReader["EntityTypeID"].ToString());
					EntityTypeDesc		=		oReader["EntityType"].ToString();
					ClientType	=		oReader["ClientType"].ToString();
					PersonalName	=		oReader["PersonalName"].ToString();

					if (oReader["TitleID"].ToString().Length > 0) TitleID	=	Int32.Parse(oReader["TitleID"].ToString());
					Title			=		oReader["Title"].ToString();

					FirstName		=		oReader["FirstName"].ToString();
					MiddleName		=		oReader["MiddleName"].ToString();
					LastName		=		oReader["LastName"].ToString();

					if (oReader["SuffixID"].ToString().Length > 0) SuffixID	=	Int32.Parse(oReader["SuffixID"].ToString());
					Suffix			=		oReader["Suffix"].ToString();
					Gender			=		oReader["Gender"].ToString();
					FormalSalutation=		oReader["FormalSalutation"].ToString();
					InformalSalutation=		oReader["InformalSalutation"].ToString();
					FileAs			=		oReader["FileAs"].ToString();

					// ParentID stays unset for a client with no parent; ParentName is selected in
					// the query but not copied on this path.
					if (oReader["ParentID"].ToString().Length > 0) ParentID			= Int32.Parse(oReader["ParentID"].ToString());

					OtherRef		=		oReader["OtherRef"].ToString();

					if (oReader["AddrID1"].ToString().Length > 0) AddrID1		=	Int32.Parse(oReader["AddrID1"].ToString());
                    if (oReader["AddrID2"].ToString().Length > 0) AddrID2 = Int32.Parse(oReader["AddrID2"].ToString());
                    if (oReader["AddrID3"].ToString().Length > 0) AddrID3 = Int32.Parse(oReader["AddrID3"].ToString());
                    if (oReader["AddrID4"].ToString().Length > 0) AddrID4 = Int32.Parse(oReader["AddrID4"].ToString());
                    if (oReader["AddrID5"].ToString().Length > 0) AddrID5 = Int32.Parse(oReader["AddrID5"].ToString());
                    if (oReader["AddrID6"].ToString().Length > 0) AddrID6 = Int32.Parse(oReader["AddrID6"].ToString());

                    Position1		=		oReader["Position1"].ToString();
                    Contact2 = oReader["Contact2"].ToString();
                    Position2 = oReader["Position2"].ToString();

                    if (oReader["CampaignID"].ToString().Length > 0) CampaignID	= Int32.Parse(oReader["CampaignID"].ToString());
                    if (oReader["RefByID"].ToString().Length > 0) RefByID = Int32.Parse(oReader["RefByID"].ToString());
                    if (oReader["ClientSourceID"].ToString().Length > 0) ClientSourceID = Int32.Parse(oReader["ClientSourceID"].ToString());
                    if (oReader["OrgPartnerID"].ToString().Length > 0) OrgPartnerID = Int32.Parse(oReader["OrgPartnerID"].ToString());
                    OrgPartnerName	=		oReader["OrgPartnerName"].ToString();
                    // Dates go through ToString and back with Convert.ToDateTime, both using the
                    // current culture, so the text parses back in the same session. The default
                    // string form has no fractions of a second, so those are not kept.
                    if (oReader["TakeOnDate"].ToString().Length > 0) TakeOnDate = Convert.ToDateTime(oReader["TakeOnDate"].ToString());
					if (oReader["BusinessTypeID"].ToString().Length > 0) BusinessTypeID	= Int32.Parse(oReader["BusinessTypeID"].ToString());
					if (oReader["YearEnd"].ToString().Length > 0) YearEnd	=	Convert.ToDateTime(oReader["YearEnd"].ToString());
					if (oReader["ARDate"].ToString().Length > 0) ARDate		= Convert.ToDateTime(oReader["ARDate"].ToString());
                    // The day-month text columns are copied as they are, next to the full YearEnd
                    // and ARDate dates parsed above, and can be empty when those dates are set.
                    YearEndDayMonth = oReader["YearEndDDMM"].ToString();
                    ARDateDayMonth = oReader["ARDateDDMM"].ToString();

                    if (oReader["NominalID"].ToString().Length > 0) NominalID = Int32.Parse(oReader["NominalID"].ToString());
					if (oReader["VATID"].ToString().Length > 0) VATID		=	Int32.Parse(oReader["VATID"].ToString());
					VATCode			=		oReader["VATCode"].ToString();
                    if (oReader["VATRate"].ToString().Length > 0) VATRate = Convert.ToDouble(oReader["VATRate"].ToString());
					VATNumber		=		oReader["VATNumber"].ToString();
					if (oReader["CurrencyID"].ToString().Length > 0) CurrencyID	=	Int32.Parse(oReader["CurrencyID"].ToString());

					if (oReader["CreditTermsID"].ToString().Length > 0) CreditTermsID		=		Int32.Parse(oReader["CreditTermsID"].ToString());
					if (oReader["SettlementDays"].ToString().Length > 0) SettlementDays		=		Int32.Parse(oReader["SettlementDays"].ToString());
					if (oReader["SettlementDisc"].ToString().Length > 0) SettlementDisc		=		Convert.ToDouble(oReader["SettlementDisc"].ToString());
					if (oReader["WIPDiscID"].ToString().Length > 0) WIPDiscID				=		Int32.Parse(oReader["WIPDiscID"].ToString());

					if (oReader["GroupFeesLimit"].ToString().Length > 0) GroupFeesLimit		=		Convert.ToDouble(oReader["GroupFeesLimit"].ToString());
					if (oReader["FeesLimit"].ToString().Length > 0) FeesLimit				=		Convert.ToDouble(oReader["FeesLimit"].ToString());
                    // Unlike most text columns, the statement messages are assigned only when
                    // non-empty, so an empty or NULL message keeps the property's earlier value.
                    if (oReader["StatementMessage"].ToString().Length > 0) StatementMessage = oReader["StatementMessage"].ToString();
                    if (oReader["StatementMessage1"].ToString().Length > 0) StatementMessage1 = oReader["StatementMessage1"].ToString();
                    if (oReader["StatementMessage2"].ToString().Length > 0) StatementMessage2 = oReader["StatementMessage2"].ToString();
                    if (oReader["StatementMessage3"].ToString().Length > 0) StatementMessage3 = oReader["StatementMessage3"].ToString();
                    if (oReader["StatementMessage4"].ToString().Length > 0) StatementMessage4 = oReader["StatementMessage4"].ToString();
                    if (oReader["StatementMessage5"].ToString().Length > 0) StatementMessage5 = oReader["StatementMessage5"].ToString();
                    if (oReader["StatementMessage6"].ToString().Length > 0) StatementMessage6 = oReader["StatementMessage6"].ToString();
                    if (oReader["StatementMessage7"].ToString().Length > 0) StatementMessage7 = oReader["StatementMessage7"].ToString();
                    if (oReader["StatementMessage8"].ToString().Length > 0) StatementMessage8 = oReader["StatementMessage8"].ToString();
                    if (oReader["StatementMessage9"].ToString().Length > 0) StatementMessage9 = oReader["StatementMessage9"].ToString();
                    if (oReader["StatementMessage10"].ToString().Length > 0) StatementMessage10 = oReader["StatementMessage10"].ToString();
                    if (oReader["StatementMessage11"].ToString().Length > 0) StatementMessage11 = oReader["StatementMessage11"].ToString();
                    if (oReader["StatementMessage12"].ToString().Length > 0) StatementMessage12 = oReader["StatementMessage12"].ToString();
                    if (oReader["FeesBudget"].ToString().Length > 0) FeesBudget				=		Convert.ToDouble(oReader["FeesBudget"].ToString());
					if (oReader["FeesBudgetDt"].ToString().Length > 0) FeesBudgetDt			=		Convert.ToDateTime(oReader["FeesBudgetDt"].ToString());
                    if (oReader["FeesProv"].ToString().Length > 0) FeesProv = Convert.ToDouble(oReader["FeesProv"].ToString());
					if (oReader["FeesProvDt"].ToString().Length > 0) FeesProvDt				=		Convert.ToDateTime(oReader["FeesProvDt"].ToString());
					if (oReader["FeesBalance"].ToString().Length > 0) FeesBalance			=		Convert.ToDouble(oReader["FeesBalance"]);
					if (oReader["FeesLastYear"].ToString().Length > 0) FeesLastYear			=		Convert.ToDouble(oReader["FeesLastYear"]);

					if (oReader["GroupWIPLimit"].ToString().Length > 0) GroupWIPLimit		=		Convert.ToDouble(oReader["GroupWIPLimit"].ToString());
					if (oReader["WIPLimit"].ToString().Length > 0) WIPLimit					=		Convert.ToDouble(oReader["WIPLimit"].ToString());
					if (oReader["WIPBudget"].ToString().Length > 0) WIPBudget				=		Convert.ToDouble(oReader["WIPBudget"].ToString());
					if (oReader["WIPBudgetDt"].ToString().Length > 0) WIPBudgetDt			=		Convert.ToDateTime(oReader["WIPBudgetDt"].ToString());
					if (oReader["WIPProv"].ToString().Length > 0) WIPProv					=		Convert.ToDouble(oReader["WIPProv"].ToString());
					if (oReader["WIPProvDt"].ToString().Length > 0) WIPProvDt				=		Convert.ToDateTime(oReader["WIPProvDt"].ToString());
					if (oReader["WIPBalance"].ToString().Length > 0) WIPBalance				=		Convert.ToDouble(oReader["WIPBalance"]);
					if (oReader["WIPLastYear"].ToString().Length > 0) WIPLastYear			=		Convert.ToDouble(oReader["WIPLastYear"]);

				// Each ID is followed by its joined description; the description is empty when the
				// ID is NULL or points at no lookup row.
				if (oReader["OfficeID"].ToString().Length > 0) OfficeID			=		Int32.Parse(oReader["OfficeID"].ToString());
                    OfficeDesc = oReader["OfficeDesc"].ToString();
                    if (oReader["PartnerID"].ToString().Length > 0) PartnerID = Int32.Parse(oReader["PartnerID"].ToString());
                    PartnerName = oReader["PartnerName"].ToString();
                    if (oReader["DeptID"].ToString().Length > 0) DeptID = Int32.Parse(oReader["DeptID"].ToString());
                    DeptDesc = oReader["DeptDesc"].ToString();
                    if (oReader["ManagerID"].ToString().Length > 0) ManagerID = Int32.Parse(oReader["ManagerID"].ToString());
                    ManagerName = oReader["ManagerName"].ToString();
                    if (oReader["LeadStaffID"].ToString().Length > 0) LeadStaffID = Int32.Parse(oReader["LeadStaffID"].ToString());
                    LeadStaffName = oReader["LeadStaffName"].ToString();

					ServicesUsed		=		oReader["ServicesUsed"].ToString();
					ServicesUsedDesc	=		oReader["ServicesUsedDesc"].ToString();

					if (oReader["StatusID"].ToString().Length > 0) StatusID	=		Int32.Parse(oReader["StatusID"].ToString());
                    ClientStatusDesc = oReader["ClientStatus"].ToString();

					Reason			=		oReader["Reason"].ToString();

					if (oReader["SetByID"].ToString().Length > 0) SetByID			=		Int32.Parse(oReader["SetByID"].ToString());
					if (oReader["DateSet"].ToString().Length > 0) DateSet			=		Convert.ToDateTime(oReader["DateSet"].ToString());

					Password		=		oReader["Password"].ToString();

					SendMail		=		oReader["SendMail"].ToString();
                    // A NULL, empty or whitespace-only value becomes "No"; anything else is kept
                    // trimmed, so " Yes " becomes "Yes".
                    if (oReader["Sync_iPhone"] != System.DBNull.Value)
                    {
                        if (oReader["Sync_iPhone"].ToString().Trim().Length > 0)
                            SynciPhone = oReader["Sync_iPhone"].ToString().Trim();
                        else
                            SynciPhone = "No";
                    }
                    else
                        SynciPhone = "No";

                    if (oReader["MaritalStatusID"].ToString().Length > 0) MaritalStatusID = Int32.Parse(oReader["MaritalStatusID"].ToString());
                    MaritalStatusDesc = oReader["MaritalStatus"].ToString();

					if (oReader["DateOfBirth"].ToString().Length > 0) DateOfBirth	=		Convert.ToDateTime(oReader["DateOfBirth"].ToString());

					// Unlike the other dates, CreatedOn is always assigned: it becomes dtNull when
					// NULL. LastChangedOn falls back to CreatedOn, so CreatedOn must be set first;
					// when both are NULL, LastChangedOn also ends up as dtNull.
					if (oReader["CreatedOn"].ToString().Length > 0) CreatedOn		=		Convert.ToDateTime(oReader["CreatedOn"].ToString()); else CreatedOn = dtNull;
					if (oReader["LastChangedOn"].ToString().Length > 0) LastChangedOn	=	Convert.ToDateTime(oReader["LastChangedOn"].ToString());else	LastChangedOn = CreatedOn;

					SpouseName		=		oReader["SpouseName"].ToString();
					if (oReader["SpouseDateOfBirth"].ToString().Length > 0) SpouseDateOfBirth		=		Convert.ToDateTime(oReader["SpouseDateOfBirth"].ToString());

                    Categories      =       oReader["Categories"].ToString();
                    CategoriesDesc  =       oReader["CategoriesDesc"].ToString();

                    // These four are tested against DBNull directly rather than by length, so an
                    // empty string stored in the database is still copied over the earlier value.
                    if (oReader["RegNo_NI_LLPRegNo_UTR"] != System.DBNull.Value) ref1 = oReader["RegNo_NI_LLPRegNo_UTR"].ToString();
                    if (oReader["CTRef_UTR"] != System.DBNull.Value) ref2 = oReader["CTRef_UTR"].ToString();
                    if (oReader["PayeRef"] != System.DBNull.Value) ref3 = oReader["PayeRef"].ToString();
                    if (oReader["PassportNumber"] != System.DBNull.Value) PassportNumber = oReader["PassportNumber"].ToString();

                    if (oReader["CostCentreID"].ToString().Length > 0) CostCentreID = Int32.Parse(oReader["CostCentreID"].ToString());
                    CostCentreCode = oReader["CostCentreCode"].ToString();
                    CostCentreName = oReader["CostCentreName"].ToString();

                    // ChargeInterest defaults to "No" and is replaced only by a non-NULL value,
                    // which is copied untrimmed and can be empty.
                    ChargeInterest = "No";
                    if (oReader["ChargeInterest"] != System.DBNull.Value)
                        ChargeInterest = oReader["ChargeInterest"].ToString();


					// The reader is closed before the connection it uses; the command is disposed
					// because every call builds a new one.
					oReader.Close();
					sqlComm.Connection.Close();
					sqlComm.Dispose();

					return true;
				}

				// No matching client: the connection is closed and true is still returned, with
				// the properties as InitDatabaseFields and earlier values left them.
				sqlComm.Connection.Close();
				sqlComm.Dispose();

				return true;
			}
			catch( SqlException SqlExc )
			{
				// Only SqlException is handled here. The connection is closed and false is
				// returned, leaving the reason in ErrorMsg for the caller.
				ErrorMsg			=		SqlExc.Message.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return false;
			}
			finally
			{

			}
		}

        /// <summary>
        /// Returns a DataTable with one Int32 column, ID, holding one row per Client row. The query
        /// has no ORDER BY, so the order is whatever the server returns. It shows the wait cursor
        /// while reading and has no exception handling of its own, so a SqlException reaches the
        /// caller.
        /// </summary>
        public DataTable FetchDataForOutlook()
        {
            DataTable dt = new DataTable();
            SqlDataReader reader = null;
            Cursor.Current = Cursors.WaitCursor;
            // This local sqlComm hides the field of the same name, so the shared command used by
            // the other methods is not touched; it runs on Connection rather than sqlConn.
            SqlCommand sqlComm = new SqlCommand("SELECT ID FROM Client", Connection);
            // Only the Open state is checked here; an open connection is closed and reopened,
            // because Open throws on a connection that is already open.
            if (Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }

            Connection.Open();
            reader = sqlComm.ExecuteReader();
            // The column is typed Int32 before any rows are added, so each row holds an int rather
            // than text.
            dt.Columns.Add("ID", typeof(System.Int32));
            while (reader.Read())
            {
                // The ID goes through its string form into Int32.Parse, and each reader row
                // becomes one single-value table row.
                dt.Rows.Add(new object[] { Int32.Parse(reader["ID"].ToString()) });
            }
            // Only the reader is closed; the connection is left open, and the state check above
            // closes it the next time this method runs.
            reader.Close();
            Cursor.Current = Cursors.Default;
            return dt;
        }
		/// <summary>
		/// Reads only Name and ClientType for the current ID. Unlike FetchData, it returns false
		/// when no client matches as well as on a SqlException, so its result also tells whether
		/// the client exists.
		/// </summary>
		public bool GetClientName()
		{
			// strName is cleared here, while the name that is read goes to Name.
			strName	=	"";
			// The left join keeps the client row when NameID has no Name row, giving an empty
			// Name.
			strSQL  = "SELECT NB.Name, C.ClientType ";
			strSQL += "FROM Client C ";
            strSQL += "Left Join Name NB on C.NameID = NB.ID ";
			strSQL += "Where C.ID = @ID ";

			try
			{
				sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed) sqlComm.Connection.Close();
				sqlComm.Connection.Open();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = ID;
				oReader = sqlComm.ExecuteReader();

				// At most one row is expected, since ID is the key; the reader is closed only on
				// this path.
				if (oReader.Read())
				{
		    		Name		=	oReader["Name"].ToString();
					ClientType	=	oReader["ClientType"].ToString();

					oReader.Close();
					sqlComm.Connection.Close();
					sqlComm.Dispose();

					return true;
				}

				sqlComm.Connection.Close();
				sqlComm.Dispose();

				// No row found: false is returned without touching Name or ClientType, so they
				// keep their earlier values.
				return false;
			}
			catch( SqlException SqlExc )
			{
				// ErrorMsg takes the server message, and the shared connection is closed so the
				// next call can open it again.
				ErrorMsg		=	SqlExc.Message.ToString();
				sqlComm.Connection.Close();
				sqlComm.Dispose();
				return false;
			}
			finally
			{

			}
		}
        /// <summary>
        /// Reads the Address row with ID intID and copies its lines into the address slot chosen by
        /// intPosition. For example, position 3 fills Addr31 to Addr34, City3, County3, Country3
        /// and PostCode3. Returns true when the address exists, and false when it doesn't or on a
        /// SqlException.
        /// </summary>
        public bool FetchClientAddressData(int intID, int intPosition) 
        {
            // The Address table's columns carry a 1 suffix whatever slot they fill; the lower-case
            // names still match the reader lookups below, because name lookup falls back to a
            // case-insensitive match.
            strSQL = "select Addr11, addr12, addr13, addr14, city1, county1, country1, postcode1 from address where id= @ID";
            try
            {
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed) sqlComm.Connection.Close();
                sqlComm.Connection.Open();
                // AddIntParameter binds intID to @ID; FetchData and GetClientName add their
                // parameters inline instead.
                AddIntParameter(sqlComm, "@ID", intID);
                oReader = sqlComm.ExecuteReader();

                if (oReader.Read())
                {
                    // A position outside 1 to 6 matches no branch: the row is read, nothing is
                    // copied, and true is still returned.
                    if (intPosition == 1)
                    {
                        // Position 1 overwrites the same fields FetchData fills from its AddrID1
                        // join, so calling both leaves whichever ran last.
                        Addr11 = oReader["Addr11"].ToString();
                        Addr12 = oReader["Addr12"].ToString();
                        Addr13 = oReader["Addr13"].ToString();
                        Addr14 = oReader["Addr14"].ToString();
                        City1 = oReader["City1"].ToString();
                        County1 = oReader["County1"].ToString();
                        Country1 = oReader["Country1"].ToString();
                        PostCode1 = oReader["PostCode1"].ToString();
                    }
                    else
                        if (intPosition == 2)
                        {
                            // Each slot from 2 on maps the same source columns to its own numbered
                            // fields; only the target names differ from position 1.
                            Addr21 = oReader["Addr11"].ToString();
                            Addr22 = oReader["Addr12"].ToString();
                            Addr23 = oReader["Addr13"].ToString();
                            Addr24 = oReader["Addr14"].ToString();
                            City2 = oReader["City1"].ToString();
                            County2 = oReader["County1"].ToString();
                            Country2 = oReader["Country1"].ToString();
                            PostCode2 = oReader["PostCode1"].ToString();
                        }
                        else
                            if (intPosition == 3)
                            {
                                Addr31 = oReader["Addr11"].ToString();
                                Addr32 = oReader["Addr12"].ToString();
                                Addr33 = oReader["Addr13"].ToString();
                                Addr34 = oReader["Addr14"].ToString();
                                City3 = oReader["City1"].ToString();
                                County3 = oReader["County1"].ToString();
                                Country3 = oReader["Country1"].ToString();
                                PostCode3 = oReader["PostCode1"].ToString();
                            }
                            else
                                if (intPosition == 4)
                                {
                                    Addr41 = oReader["Addr11"].ToString();
                                    Addr42 = oReader["Addr12"].ToString();
                                    Addr43 = oReader["Addr13"].ToString();
                                    Addr44 = oReader["Addr14"].ToString();
                                    City4 = oReader["City1"].ToString();
                                    County4 = oReader["County1"].ToString();
                                    Country4 = oReader["Country1"].ToString();
                                    PostCode4 = oReader["PostCode1"].ToString();
                                }
                                else
                                    if (intPosition == 5)
                                    {
                                        Addr51 = oReader["Addr11"].ToString();
                                        Addr52 = oReader["Addr12"].ToString();
                                        Addr53 = oReader["Addr13"].ToString();
                                        Addr54 = oReader["Addr14"].ToString();
                                        City5 = oReader["City1"].ToString();
                                        County5 = oReader["County1"].ToString();
                                        Country5 = oReader["Country1"].ToString();
                                        PostCode5 = oReader["PostCode1"].ToString();
                                    }
                                    else
                                        if (intPosition == 6)
                                        {
                                            Addr61 = oReader["Addr11"].ToString();
                                            Addr62 = oReader["Addr12"].ToString();
                                            Addr63 = oReader["Addr13"].ToString();
                                            Addr64 = oReader["Addr14"].ToString();
                                            City6 = oReader["City1"].ToString();
                                            County6 = oReader["County1"].ToString();
                                            Country6 = oReader["Country1"].ToString();
                                            PostCode6 = oReader["PostCode1"].ToString();
                                        }

                    // Reached for any position once a row was read, so every successful read
                    // closes the reader, the connection and the command here.
                    oReader.Close();
                    sqlComm.Connection.Close();
                    sqlComm.Dispose();

                    return true;
                }

                sqlComm.Connection.Close();
                sqlComm.Dispose();

                // A missing address returns false, unlike FetchData, which returns true for a
                // missing client.
                return false;
            }
            catch (SqlException SqlExc)
            {
                // The handler closes the shared connection and disposes the command, as in the
                // other two sqlConn methods, then returns false.
                ErrorMsg = SqlExc.Message.ToString();
                sqlComm.Connection.Close();
                sqlComm.Dispose();
                return false;
            }
        }
        #endregion
    }
}
