/*
 * Saves and removes a single client row through the connection, transaction and command fields
 * shared across the partial Client class. UpdateData and InsertData each close any open
 * connection, reopen it, start a transaction, bind the client's properties as named parameters and
 * commit. Either one turns a SqlException into ErrorMsg and a false result. InsertData also reads
 * the new identity back into ID. DeleteData runs deletability checks for the client, its six
 * address slots and its name before calling DeleteJobs, DeleteRecJobs, DeleteContacts and finally
 * DeleteClient. GetID, IsContactExists and GetClientProspectType are single-value lookups, and
 * IsContactExists uses its own connection rather than the shared one.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Client
    {
        /// <summary>
        /// Writes the in-memory client values over the row whose key is ID and returns true once
        /// the transaction commits. The success path does not read the row count from
        /// ExecuteNonQuery, so an ID that matches no row still returns true. On SqlException it
        /// stores the message in ErrorMsg, rolls back and returns false. Exceptions of any other
        /// type pass to the caller.
        /// </summary>
        public bool UpdateData()
        {
            // Update the Client values into Client Table
            try
            {
                // Closing first means the Open below never meets an already open connection, and
                // it drops whatever state an earlier call left on the shared connection.
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();

                sqlConn.Open();
                // sqlTran and sqlComm are fields shared with the class's other methods, so each
                // call replaces whatever they held before.
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;					
				// Each @name in this text must match a parameter added below. Binding is by name,
				// so the Add calls need not follow column order. @Name, @SourceID, @Services,
				// @ServicesDesc and @DOB fill columns with different names (PersonalName,
				// ClientSourceID, ServicesUsed, ServicesUsedDesc, DateOfBirth), and @SDOB fills
				// SpouseDateOfBirth.
				sqlComm.CommandText = "UPDATE Client Set " +
					"RefID = @RefID, Code = @Code, NameID = @NameID, " +
					"EntityTypeID = @EntityTypeID, ClientType = @ClientType, " +
					"PersonalName = @Name, TitleID = @TitleID, SuffixID = @SuffixID, " +
					"Title = @Title, FirstName = @FirstName, MiddleName = @MiddleName," +
					"LastName = @LastName, Suffix = @Suffix, Gender = @Gender, " +
					"FormalSalutation = @FormalSalutation, InformalSalutation = @InformalSalutation, " +
					"FileAs = @FileAs, ParentID = @ParentID, OtherRef = @OtherRef, " +
					"AddrID1 = @AddrID1, AddrID2 = @AddrID2, AddrID3 = @AddrID3," +
					"AddrID4 = @AddrID4,AddrID5 = @AddrID5,AddrID6 = @AddrID6, " +
					"Phone1 = @Phone1, Phone2 = @Phone2, Mobile1 = @Mobile1, " +
					"Mobile2 = @Mobile2, Fax = @Fax, SkypeID=@SkypeID, Email1 = @Email1, Email2 = @Email2, " +
					"Web = @Web, Other1 = @Other1, Other2 = @Other2, " +
					"Contact1ID = @Contact1ID, Contact1 = @Contact1, Contact1AddrID = @Contact1AddrID, " +
					"Position1 = @Position1, Contact2ID = @Contact2ID, Contact2 = @Contact2, " +
					"Contact2AddrID = @Contact2AddrID, Position2 = @Position2, " +
					"CampaignID = @CampaignID, ClientSourceID = @SourceID " +
					", RefByID = @RefByID, OrgPartnerID  = @OrgPartnerID, TakeOnDate = @TakeOnDate, " +
					"BusinessTypeID = @BusinessTypeID, YearEnd	= @YearEnd, YearEndDDMM = @YearEndDDMM, " +
					"ARDate = @ARDate, ARDateDDMM = @ARDateDDMM, NominalID = @NominalID, VATID = @VATID, " +
					"VATCode = @VATCode, VATRate = @VATRate, VATNumber = @VATNumber, CurrencyID = @CurrencyID, " +
					"CreditTermsID = @CreditTermsID, SettlementDays = @SettlementDays, SettlementDisc = @SettlementDisc, " +
					"WIPDiscID = @WIPDiscID, GroupFeesLimit = @GroupFeesLimit, FeesLimit = @FeesLimit," +
					"StatementMessage=@StatementMessage,StatementMessage1=@StatementMessage1, StatementMessage2 = @StatementMessage2, " +
					"StatementMessage3 = @StatementMessage3, StatementMessage4 = @StatementMessage4, " +
					"StatementMessage5 = @StatementMessage5,StatementMessage6 = @StatementMessage6,StatementMessage7=@StatementMessage7, " +
					"StatementMessage8 = @StatementMessage8, StatementMessage9 = @StatementMessage9, " +
					"StatementMessage10 = @StatementMessage10, StatementMessage11 = @StatementMessage11,StatementMessage12=@StatementMessage12, " +
					"FeesBudget = @FeesBudget, FeesBudgetDt = @FeesBudgetDt, FeesProv = @FeesProv, " +
					"FeesProvDt = @FeesProvDt, GroupWIPLimit = @GroupWIPLimit, WIPLimit = @WIPLimit, WIPBudget = @WIPBudget, " +
					"WIPBudgetDt = @WIPBudgetDt, WIPProv = @WIPProv, WIPProvDt = @WIPProvDt, OfficeID = @OfficeID, " +
					"PartnerID = @PartnerID, DeptID = @DeptID, ManagerID	= @ManagerID, LeadStaffID = @LeadStaffID, " +
					"ServicesUsed = @Services, ServicesUsedDesc = @ServicesDesc," +
					"StatusID = @StatusID, Reason	= @Reason, SetByID = @SetByID, DateSet = @DateSet, Password = @Password, " +
					"SendMail = @SendMail,Sync_iPhone=@Sync_iPhone, MaritalStatusID = @MaritalStatusID, DateOfBirth = @DOB, SpouseName = @SpouseName," +
					"SpouseDateOfBirth = @SDOB, Categories = @Categories, CategoriesDesc = @CategoriesDesc, " +
					"RegNo_NI_LLPRegNo_UTR=@RegNo_NI_LLPRegNo_UTR, CTRef_UTR=@CTRef_UTR, PayeRef=@PayeRef,PassportNumber=@PassportNumber, LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn," +
					"CostCentreID = @CostCentreID,ChargeInterest=@ChargeInterest Where ID = @ID";

                // ID only selects the row in the WHERE clause; the statement never changes the ID
                // column itself.
                AddIntParameter(sqlComm, "@ID", ID);
                AddIntParameter(sqlComm, "@RefID", RefID);
                // Trim is called on Code here and on ref1, ref2, ref3 and PassportNumber below, so
                // these must be non-null. A null raises NullReferenceException, which the
                // SqlException handler does not catch.
                AddCharParameter(sqlComm, "@Code", Code.Trim());
                AddIntParameter(sqlComm, "@NameID", NameID);
                AddIntParameter(sqlComm, "@EntityTypeID", EntityTypeID);
                AddCharParameter(sqlComm, "@ClientType", ClientType);
                AddCharParameter(sqlComm, "@Name", PersonalName);
                AddIntParameter(sqlComm, "@TitleID", TitleID);
                AddIntParameter(sqlComm, "@SuffixID", SuffixID);
                AddCharParameter(sqlComm, "@Title", Title);
                AddCharParameter(sqlComm, "@FirstName", FirstName);
                AddCharParameter(sqlComm, "@MiddleName", MiddleName);
                AddCharParameter(sqlComm, "@LastName", LastName);
                AddCharParameter(sqlComm, "@Suffix", Suffix);
                AddCharParameter(sqlComm, "@Gender", Gender);
                AddCharParameter(sqlComm, "@FormalSalutation", FormalSalutation);
                AddCharParameter(sqlComm, "@InformalSalutation", InformalSalutation);
                AddCharParameter(sqlComm, "@FileAs", FileAs);
                AddIntParameter(sqlComm, "@ParentID", ParentID);
                AddCharParameter(sqlComm, "@OtherRef", OtherRef);
                AddIntParameter(sqlComm, "@AddrID1", AddrID1);
                AddIntParameter(sqlComm, "@AddrID2", AddrID2);
                AddIntParameter(sqlComm, "@AddrID3", AddrID3);
				AddIntParameter(sqlComm, "@AddrID4", AddrID4);
				AddIntParameter(sqlComm, "@AddrID5", AddrID5);
				AddIntParameter(sqlComm, "@AddrID6", AddrID6);
                AddCharParameter(sqlComm, "@Phone1", Phone1);
                AddCharParameter(sqlComm, "@Phone2", Phone2);
                AddCharParameter(sqlComm, "@Mobile1", Mobile1);
                AddCharParameter(sqlComm, "@Mobile2", Mobile2);
                AddCharParameter(sqlComm, "@Fax", Fax);
				AddCharParameter(sqlComm, "@SkypeID", SkypeID);
                AddCharParameter(sqlComm, "@Email1", Email1);
                AddCharParameter(sqlComm, "@Email2", Email2);
                AddCharParameter(sqlComm, "@Web", Web);
                AddCharParameter(sqlComm, "@Other1", Other1);
                AddCharParameter(sqlComm, "@Other2", Other2);
                AddIntParameter(sqlComm, "@Contact1ID", Contact1ID);
                AddCharParameter(sqlComm, "@Contact1", Contact1);
                AddIntParameter(sqlComm, "@Contact1AddrID", Contact1AddrID);
                AddCharParameter(sqlComm, "@Position1", Position1);
                AddIntParameter(sqlComm, "@Contact2ID", Contact2ID);
                AddCharParameter(sqlComm, "@Contact2", Contact2);
                AddIntParameter(sqlComm, "@Contact2AddrID", Contact2AddrID);
                AddCharParameter(sqlComm, "@Position2", Position2);
                AddIntParameter(sqlComm, "@CampaignID", CampaignID);
                AddIntParameter(sqlComm, "@SourceID", ClientSourceID);
                AddIntParameter(sqlComm, "@RefByID", RefByID);
                AddIntParameter(sqlComm, "@OrgPartnerID", OrgPartnerID);
                AddDateParameter(sqlComm, "@TakeOnDate", TakeOnDate);
                AddIntParameter(sqlComm, "@BusinessTypeID", BusinessTypeID);
                AddDateParameter(sqlComm, "@YearEnd", YearEnd);
                // The day-month text columns are written alongside the full YearEnd and ARDate
                // values. The two forms come from separate properties and neither is derived from
                // the other here.
                AddCharParameter(sqlComm, "@YearEndDDMM", YearEndDayMonth);
                AddDateParameter(sqlComm, "@ARDate", ARDate);
                AddCharParameter(sqlComm, "@ARDateDDMM", ARDateDayMonth);
                AddIntParameter(sqlComm, "@NominalID", NominalID);
                AddIntParameter(sqlComm, "@VATID", VATID);
                AddCharParameter(sqlComm, "@VATCode", VATCode);
                AddDblParameter(sqlComm, "@VATRate", VATRate);
                AddCharParameter(sqlComm, "@VATNumber", VATNumber);
                AddIntParameter(sqlComm, "@CurrencyID", CurrencyID);
                AddIntParameter(sqlComm, "@CreditTermsID", CreditTermsID);
                AddIntParameter(sqlComm, "@SettlementDays", SettlementDays);
                AddDblParameter(sqlComm, "@SettlementDisc", SettlementDisc);
                AddIntParameter(sqlComm, "@WIPDiscID", WIPDiscID);
                AddDblParameter(sqlComm, "@GroupFeesLimit", GroupFeesLimit);
                AddDblParameter(sqlComm, "@FeesLimit", FeesLimit);
                AddNTextParameter(sqlComm, "@StatementMessage", StatementMessage);
                AddNTextParameter(sqlComm, "@StatementMessage1", StatementMessage1);
                AddNTextParameter(sqlComm, "@StatementMessage2", StatementMessage2);
                AddNTextParameter(sqlComm, "@StatementMessage3", StatementMessage3);
                AddNTextParameter(sqlComm, "@StatementMessage4", StatementMessage4);
                AddNTextParameter(sqlComm, "@StatementMessage5", StatementMessage5);
                AddNTextParameter(sqlComm, "@StatementMessage6", StatementMessage6);
                AddNTextParameter(sqlComm, "@StatementMessage7", StatementMessage7);
                AddNTextParameter(sqlComm, "@StatementMessage8", StatementMessage8);
                AddNTextParameter(sqlComm, "@StatementMessage9", StatementMessage9);
                AddNTextParameter(sqlComm, "@StatementMessage10", StatementMessage10);
                AddNTextParameter(sqlComm, "@StatementMessage11", StatementMessage11);
                AddNTextParameter(sqlComm, "@StatementMessage12", StatementMessage12);
                AddDblParameter(sqlComm, "@FeesBudget", FeesBudget);
                AddDateParameter(sqlComm, "@FeesBudgetDt", FeesBudgetDt);
                AddDblParameter(sqlComm, "@FeesProv", FeesProv);
                AddDateParameter(sqlComm, "@FeesProvDt", FeesProvDt);
                AddDblParameter(sqlComm, "@GroupWIPLimit", GroupWIPLimit);
                AddDblParameter(sqlComm, "@WIPLimit", WIPLimit);
                AddDblParameter(sqlComm, "@WIPBudget", WIPBudget);
                AddDateParameter(sqlComm, "@WIPBudgetDt", WIPBudgetDt);
                AddDblParameter(sqlComm, "@WIPProv", WIPProv);
                AddDateParameter(sqlComm, "@WIPProvDt", WIPProvDt);
                AddIntParameter(sqlComm, "@OfficeID", OfficeID);
                AddIntParameter(sqlComm, "@PartnerID", PartnerID);
                AddIntParameter(sqlComm, "@DeptID", DeptID);
                AddIntParameter(sqlComm, "@ManagerID", ManagerID);
                AddIntParameter(sqlComm, "@LeadStaffID", LeadStaffID);
                AddNTextParameter(sqlComm, "@Services", ServicesUsed);
                AddNTextParameter(sqlComm, "@ServicesDesc", ServicesUsedDesc);
                AddIntParameter(sqlComm, "@StatusID", StatusID);
                AddCharParameter(sqlComm, "@Reason", Reason);
                AddIntParameter(sqlComm, "@SetByID", SetByID);
                AddDateParameter(sqlComm, "@DateSet", DateSet);
                AddCharParameter(sqlComm, "@Password", Password);
                AddCharParameter(sqlComm, "@SendMail", SendMail);
                AddCharParameter(sqlComm, "@Sync_iPhone", SynciPhone);
                AddIntParameter(sqlComm, "@MaritalStatusID", MaritalStatusID);
                AddDateParameter(sqlComm, "@DOB", DateOfBirth);
                AddCharParameter(sqlComm, "@SpouseName", SpouseName);
                AddDateParameter(sqlComm, "@SDOB", SpouseDateOfBirth);
                AddNTextParameter(sqlComm, "@Categories", Categories);
                // ref1, ref2 and ref3 fill the RegNo_NI_LLPRegNo_UTR, CTRef_UTR and PayeRef
                // columns, in that order.
                AddCharParameter(sqlComm, "@RegNo_NI_LLPRegNo_UTR", ref1.Trim());
                AddCharParameter(sqlComm, "@CTRef_UTR", ref2.Trim());
                AddCharParameter(sqlComm, "@PayeRef", ref3.Trim());
                AddCharParameter(sqlComm, "@PassportNumber", PassportNumber.Trim());
                AddNTextParameter(sqlComm, "@CategoriesDesc", CategoriesDesc);
                // The editing user comes from UserID rather than from a LastChangedBy property.
                // LastChangedOn is written exactly as the property holds it.
                AddIntParameter(sqlComm, "@LastChangedBy", UserID);
                AddDateParameter(sqlComm, "@LastChangedOn", LastChangedOn);
                AddIntParameter(sqlComm, "@CostCentreID", CostCentreID);
                AddCharParameter(sqlComm, "@ChargeInterest", ChargeInterest);

                // Runs inside sqlTran, so the change is not visible to other connections until
                // Commit.
                sqlComm.ExecuteNonQuery();
                sqlComm.Parameters.Clear();
                // After Commit the transaction's Connection property becomes null, which is the
                // state the guard in the catch block tests for.
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();
                return true;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
                // SqlTransaction.Connection is null once the transaction is committed or rolled
                // back. sqlTran can also still hold a transaction from an earlier call if the
                // failure came before BeginTransaction. The check skips Rollback in both cases.
                if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
                if (sqlComm != null) sqlComm.Dispose();
                // Close is reached on every SqlException path, so the shared connection is left
                // closed after both success and failure.
                sqlConn.Close();
                return false;
            }
            finally
            { }
        }

        /// <summary>
        /// Adds a new Client row from the current property values and, on success, sets ID to the
        /// identity the database assigned. GenerateID runs before the connection is reset and
        /// outside the transaction. FeesBalance and WIPBalance always start at zero, and CreatedBy
        /// and LastChangedBy both take UserID. Returns false with ErrorMsg set on SqlException.
        /// </summary>
        public bool InsertData()
        {
            // Insert the new Client and its properties into Client
            try
            {
                GenerateID();
                // This local reader hides the class-level oReader that GetID and
                // GetClientProspectType use.
                SqlDataReader oReader = null;
                if (sqlConn.State == ConnectionState.Open) sqlConn.Close();

                sqlConn.Open();
                sqlTran = sqlConn.BeginTransaction();
                sqlComm = new SqlCommand();
                sqlComm.Transaction = sqlTran;
                sqlComm.Connection = sqlConn;

				// The INSERT and the trailing SELECT run as one batch, so the ExecuteReader below
				// receives the identity row as its result set. @@IDENTITY gives the last identity
				// value produced in this connection's session. Columns and VALUES entries are
				// matched by position, so a column added to one list must go in at the same place
				// in the other.
				sqlComm.CommandText = "INSERT INTO Client (" +
					"RefID,	Code, NameID, EntityTypeID, ClientType, PersonalName, TitleID, SuffixID, Title," +
					"FirstName, MiddleName, LastName, Suffix, Gender, FormalSalutation, InformalSalutation, " +
					"FileAs, ParentID, OtherRef, AddrID1, AddrID2, AddrID3,AddrID4,AddrID5,AddrID6, " +
					"Phone1, Phone2, Mobile1, Mobile2, Fax, SkypeID, Email1, Email2, Web, Other1, Other2, Contact1ID, " +
					"Contact1, Contact1AddrID, Position1, Contact2ID, Contact2, Contact2AddrID, Position2, CampaignID, " +
					"ClientSourceID, RefByID, OrgPartnerID, TakeOnDate, BusinessTypeID, YearEnd, YearEndDDMM, " +
					"ARDate, ARDateDDMM, NominalID, VATID, VATCode, VATRate, VATNumber, CurrencyID, CreditTermsID, " +
					"SettlementDays, SettlementDisc, WIPDiscID, GroupFeesLimit, FeesLimit," +
					"StatementMessage, FeesBudget, FeesBudgetDt, FeesProv, FeesProvDt, " +
					"StatementMessage1,StatementMessage2, StatementMessage3,StatementMessage4, StatementMessage5, " +
					"StatementMessage6, StatementMessage7, StatementMessage8, StatementMessage9, StatementMessage10,StatementMessage11, " +
					"StatementMessage12, GroupWIPLimit, WIPLimit, " +
					"WIPBudget, WIPBudgetDt, WIPProv, WIPProvDt, OfficeID, PartnerID, DeptID, ManagerID, LeadStaffID, ServicesUsed, " +
					"ServicesUsedDesc,StatusID, Reason, SetByID, DateSet, Password, SendMail," +
					"Sync_iPhone, MaritalStatusID, DateOfBirth, SpouseName," +
					"SpouseDateOfBirth, Categories, CategoriesDesc, RegNo_NI_LLPRegNo_UTR, CTRef_UTR, PayeRef," +
					"FeesBalance,WIPBalance,PassportNumber, CreatedBy, CreatedOn, LastChangedBy, LastChangedOn," +
                    "IncorporationDate,CostCentreID,ChargeInterest) VALUES (" +
					"@RefID, @Code, @NameID, @EntityTypeID, @ClientType, @Name, @TitleID, @SuffixID, @Title," +
					"@FirstName, @MiddleName, @LastName, @Suffix, @Gender, @FormalSalutation, @InformalSalutation, " +
					"@FileAs, @ParentID, @OtherRef, @AddrID1, @AddrID2, @AddrID3,@AddrID4,@AddrID5,@AddrID6, " +
					"@Phone1, @Phone2, @Mobile1, @Mobile2, @Fax, @SkypeID, @Email1, @Email2, @Web, @Other1, @Other2, @Contact1ID, " +
					"@Contact1, @Contact1AddrID, @Position1, @Contact2ID, @Contact2, @Contact2AddrID, @Position2, @CampaignID, " +
					"@SourceID, @RefByID, @OrgPartnerID, @TakeOnDate, @BusinessTypeID, @YearEnd, @YearEndDDMM, " +
					"@ARDate, @ARDateDDMM, @NominalID, @VATID, @VATCode, @VATRate, @VATNumber, @CurrencyID, @CreditTermsID, " +
					"@SettlementDays, @SettlementDisc, @WIPDiscID, @GroupFeesLimit, @FeesLimit," +
					"@StatementMessage, @FeesBudget, @FeesBudgetDt, @FeesProv, @FeesProvDt, " +
					"@StatementMessage1,@StatementMessage2, @StatementMessage3,@StatementMessage4, @StatementMessage5, " +
					"@StatementMessage6, @StatementMessage7, @StatementMessage8, @StatementMessage9, @StatementMessage10,@StatementMessage11, " +
					"@StatementMessage12, @GroupWIPLimit, @WIPLimit, " +
					"@WIPBudget, @WIPBudgetDt, @WIPProv, @WIPProvDt, @OfficeID, @PartnerID, @DeptID, @ManagerID, @LeadStaffID, @Services, " +
					"@ServicesDesc,@StatusID, @Reason, @SetByID, @DateSet, @Password, @SendMail," +
					"@Sync_iPhone, @MaritalStatusID, @DOB, @SpouseName," +
					"@SDOB, @Categories, @CategoriesDesc, @RegNo_NI_LLPRegNo_UTR, @CTRef_UTR, @PayeRef," +
					"@FeesBalance,@WIPBalance,@PassportNumber, @CreatedBy, @CreatedOn, @LastChangedBy, @LastChangedOn," +
					"@IncorporationDate,@CostCentreID,@ChargeInterest)  SELECT @@IDENTITY AS ID";
				
                // No @ID is bound here; the key comes from the identity column and is read back
                // after execution.
                AddIntParameter(sqlComm, "@RefID", RefID);
                AddCharParameter(sqlComm, "@Code", Code.Trim());
                AddIntParameter(sqlComm, "@NameID", NameID);
                AddIntParameter(sqlComm, "@EntityTypeID", EntityTypeID);
                AddCharParameter(sqlComm, "@ClientType", ClientType);
                AddCharParameter(sqlComm, "@Name", PersonalName);
                AddIntParameter(sqlComm, "@TitleID", TitleID);
                AddIntParameter(sqlComm, "@SuffixID", SuffixID);
                AddCharParameter(sqlComm, "@Title", Title);
                AddCharParameter(sqlComm, "@FirstName", FirstName);
                AddCharParameter(sqlComm, "@MiddleName", MiddleName);
                AddCharParameter(sqlComm, "@LastName", LastName);
                AddCharParameter(sqlComm, "@Suffix", Suffix);
                AddCharParameter(sqlComm, "@Gender", Gender);
                AddCharParameter(sqlComm, "@FormalSalutation", FormalSalutation);
                AddCharParameter(sqlComm, "@InformalSalutation", InformalSalutation);
                AddCharParameter(sqlComm, "@FileAs", FileAs);
                AddIntParameter(sqlComm, "@ParentID", ParentID);
                // OtherRef is trimmed on insert, unlike in UpdateData, so a null OtherRef throws
                // here.
                AddCharParameter(sqlComm, "@OtherRef", OtherRef.Trim());
                AddIntParameter(sqlComm, "@AddrID1", AddrID1);
                AddIntParameter(sqlComm, "@AddrID2", AddrID2);
                AddIntParameter(sqlComm, "@AddrID3", AddrID3);
				AddIntParameter(sqlComm, "@AddrID4", AddrID4);
				AddIntParameter(sqlComm, "@AddrID5", AddrID5);
				AddIntParameter(sqlComm, "@AddrID6", AddrID6);
                AddCharParameter(sqlComm, "@Phone1", Phone1);
                AddCharParameter(sqlComm, "@Phone2", Phone2);
                AddCharParameter(sqlComm, "@Mobile1", Mobile1);
                AddCharParameter(sqlComm, "@Mobile2", Mobile2);
                AddCharParameter(sqlComm, "@Fax", Fax);
                AddCharParameter(sqlComm, "@SkypeID", SkypeID);
                AddCharParameter(sqlComm, "@Email1", Email1);
                AddCharParameter(sqlComm, "@Email2", Email2);
                AddCharParameter(sqlComm, "@Web", Web);
                AddCharParameter(sqlComm, "@Other1", Other1);
                AddCharParameter(sqlComm, "@Other2", Other2);
                AddIntParameter(sqlComm, "@Contact1ID", Contact1ID);
                AddCharParameter(sqlComm, "@Contact1", Contact1);
                AddIntParameter(sqlComm, "@Contact1AddrID", Contact1AddrID);
                AddCharParameter(sqlComm, "@Position1", Position1);
                AddIntParameter(sqlComm, "@Contact2ID", Contact2ID);
                AddCharParameter(sqlComm, "@Contact2", Contact2);
                AddIntParameter(sqlComm, "@Contact2AddrID", Contact2AddrID);
                AddCharParameter(sqlComm, "@Position2", Position2);
                AddIntParameter(sqlComm, "@CampaignID", CampaignID);
                AddIntParameter(sqlComm, "@SourceID", ClientSourceID);
                AddIntParameter(sqlComm, "@RefByID", RefByID);
                AddIntParameter(sqlComm, "@OrgPartnerID", OrgPartnerID);
                AddDateParameter(sqlComm, "@TakeOnDate", TakeOnDate);
                AddIntParameter(sqlComm, "@BusinessTypeID", BusinessTypeID);
                AddDateParameter(sqlComm, "@YearEnd", YearEnd);
                AddCharParameter(sqlComm, "@YearEndDDMM", YearEndDayMonth);
                AddDateParameter(sqlComm, "@ARDate", ARDate);
                AddCharParameter(sqlComm, "@ARDateDDMM", ARDateDayMonth);
                AddIntParameter(sqlComm, "@NominalID", NominalID);
                AddIntParameter(sqlComm, "@VATID", VATID);
                AddCharParameter(sqlComm, "@VATCode", VATCode);
                AddDblParameter(sqlComm, "@VATRate", VATRate);
                AddCharParameter(sqlComm, "@VATNumber", VATNumber);
                AddIntParameter(sqlComm, "@CurrencyID", CurrencyID);
                AddIntParameter(sqlComm, "@CreditTermsID", CreditTermsID);
                AddIntParameter(sqlComm, "@SettlementDays", SettlementDays);
                AddDblParameter(sqlComm, "@SettlementDisc", SettlementDisc);
                AddIntParameter(sqlComm, "@WIPDiscID", WIPDiscID);
                AddDblParameter(sqlComm, "@GroupFeesLimit", GroupFeesLimit);
                AddDblParameter(sqlComm, "@FeesLimit", FeesLimit);
                AddNTextParameter(sqlComm, "@StatementMessage", StatementMessage);
                AddNTextParameter(sqlComm, "@StatementMessage1", StatementMessage1);
                AddNTextParameter(sqlComm, "@StatementMessage2", StatementMessage2);
                AddNTextParameter(sqlComm, "@StatementMessage3", StatementMessage3);
                AddNTextParameter(sqlComm, "@StatementMessage4", StatementMessage4);
                AddNTextParameter(sqlComm, "@StatementMessage5", StatementMessage5);
                AddNTextParameter(sqlComm, "@StatementMessage6", StatementMessage6);
                AddNTextParameter(sqlComm, "@StatementMessage7", StatementMessage7);
                AddNTextParameter(sqlComm, "@StatementMessage8", StatementMessage8);
                AddNTextParameter(sqlComm, "@StatementMessage9", StatementMessage9);
                AddNTextParameter(sqlComm, "@StatementMessage10", StatementMessage10);
                AddNTextParameter(sqlComm, "@StatementMessage11", StatementMessage11);
                AddNTextParameter(sqlComm, "@StatementMessage12", StatementMessage12);
                AddDblParameter(sqlComm, "@FeesBudget", FeesBudget);
                AddDateParameter(sqlComm, "@FeesBudgetDt", FeesBudgetDt);
                AddDblParameter(sqlComm, "@FeesProv", FeesProv);
                AddDateParameter(sqlComm, "@FeesProvDt", FeesProvDt);
                AddDblParameter(sqlComm, "@GroupWIPLimit", GroupWIPLimit);
                AddDblParameter(sqlComm, "@WIPLimit", WIPLimit);
                AddDblParameter(sqlComm, "@WIPBudget", WIPBudget);
                AddDateParameter(sqlComm, "@WIPBudgetDt", WIPBudgetDt);
                AddDblParameter(sqlComm, "@WIPProv", WIPProv);
                AddDateParameter(sqlComm, "@WIPProvDt", WIPProvDt);
                AddIntParameter(sqlComm, "@OfficeID", OfficeID);
                AddIntParameter(sqlComm, "@PartnerID", PartnerID);
                AddIntParameter(sqlComm, "@DeptID", DeptID);
                AddIntParameter(sqlComm, "@ManagerID", ManagerID);
                AddIntParameter(sqlComm, "@LeadStaffID", LeadStaffID);
                AddNTextParameter(sqlComm, "@Services", ServicesUsed);
                AddNTextParameter(sqlComm, "@ServicesDesc", ServicesUsedDesc);
                AddIntParameter(sqlComm, "@StatusID", StatusID);
                AddCharParameter(sqlComm, "@Reason", Reason);
                AddIntParameter(sqlComm, "@SetByID", SetByID);
                AddDateParameter(sqlComm, "@DateSet", DateSet);
                AddCharParameter(sqlComm, "@Password", Password);
                AddCharParameter(sqlComm, "@SendMail", SendMail);
                AddCharParameter(sqlComm, "@Sync_iPhone", SynciPhone);
                AddIntParameter(sqlComm, "@MaritalStatusID", MaritalStatusID);
                AddDateParameter(sqlComm, "@DOB", DateOfBirth);
                AddCharParameter(sqlComm, "@SpouseName", SpouseName);
                AddDateParameter(sqlComm, "@SDOB", SpouseDateOfBirth);
                AddNTextParameter(sqlComm, "@Categories", Categories);
                AddNTextParameter(sqlComm, "@CategoriesDesc", CategoriesDesc);
                AddCharParameter(sqlComm, "@RegNo_NI_LLPRegNo_UTR", ref1.Trim());
                AddCharParameter(sqlComm, "@CTRef_UTR", ref2.Trim());
                AddCharParameter(sqlComm, "@PayeRef", ref3.Trim());
                // New clients start with both balances at zero. These two literals are the only
                // values in the statement not taken from a property.
                AddDblParameter(sqlComm, "@FeesBalance", 0d);
                AddDblParameter(sqlComm, "@WIPBalance", 0d);
                AddCharParameter(sqlComm, "@PassportNumber", PassportNumber.Trim());
                // On insert the creator and the last editor are the same user. CreatedOn and
                // LastChangedOn are written exactly as their properties hold them.
                AddIntParameter(sqlComm, "@CreatedBy", UserID);
                AddDateParameter(sqlComm, "@CreatedOn", CreatedOn);
                AddIntParameter(sqlComm, "@LastChangedBy", UserID);
                AddDateParameter(sqlComm, "@LastChangedOn", LastChangedOn);
                // IncorporationDate appears only in the insert; the update statement has no column
                // for it.
                AddDateParameter(sqlComm, "@IncorporationDate", IncorporationDate);
                AddIntParameter(sqlComm, "@CostCentreID", CostCentreID);
                AddCharParameter(sqlComm, "@ChargeInterest", ChargeInterest);
               
                // Executes the insert and opens a reader over the SELECT @@IDENTITY result.
                oReader = sqlComm.ExecuteReader();

                // If no row comes back, ID keeps the value it had before this point.
                if (oReader.Read())
                {
                    // Convert.ToInt32 accepts the decimal value that @@IDENTITY returns, which a
                    // direct cast to int would reject.
                    ID = Convert.ToInt32(oReader["ID"]);
                }
                
                sqlComm.Parameters.Clear();
                // The reader must be closed before Commit, because a connection with an open data
                // reader rejects other commands on it, including the commit of its transaction.
                oReader.Close();
                sqlTran.Commit();
                sqlConn.Close();
                sqlComm.Dispose();					
                return true;
            }
            catch (SqlException e)
            {
                ErrorMsg = e.Message.ToString();
                // Undoing the transaction removes the inserted row, so a false return leaves the
                // Client table without the new client.
                sqlTran.Rollback();
                sqlComm.Dispose();
                sqlConn.Close();
                return false;
            }
			finally
			{
							
			}
        }

        /// <summary>
        /// Returns the ID of the first Client row whose RefID equals intRefnID, or 0 when none
        /// matches. It runs on the shared sqlConn without opening it, so the caller must leave that
        /// connection open. It closes the connection before returning and overwrites the shared
        /// strSQL, sqlComm and oReader fields.
        /// </summary>
        private int GetID(int intRefnID)
        {
            int iClientID = 0;
            strSQL = "SELECT ID from Client Where RefID = @RefID";

            sqlComm = new SqlCommand(strSQL, sqlConn);

            AddIntParameter(sqlComm, "@RefID", intRefnID);

            oReader = sqlComm.ExecuteReader();
            if (oReader.Read())
            {
                // The value goes through ToString before conversion. A NULL ID becomes an empty
                // string, and Convert.ToInt32 throws FormatException on it rather than returning
                // 0.
                iClientID = Convert.ToInt32(oReader["ID"].ToString());
            }
            oReader.Close();
            // Closing here ends the connection the caller had open, so a caller that goes on using
            // sqlConn must reopen it.
            sqlConn.Close();
            sqlComm.Dispose();

            return iClientID;
        }
        /// <summary>
        /// Checks whether a Contact row with the given ID exists. It returns true only when the ID
        /// read back is greater than zero, so a row whose ID is 0 or negative counts as missing. It
        /// works on its own connection built from the shared connection string, which leaves the
        /// class-level sqlConn untouched. It still replaces the shared strSQL and sqlComm fields.
        /// </summary>
        public bool IsContactExists(int ContactID)
        {
            int iContactID = 0;
            strSQL = "SELECT ID from Contact Where ID = @ID";
            // This local sqlConn hides the field of the same name for the rest of the method;
            // this.sqlConn is only read for its connection string.
            SqlConnection sqlConn = new SqlConnection(this.sqlConn.ConnectionString);
            // A newly created SqlConnection is always Closed, so this branch always opens it.
            if (sqlConn.State == ConnectionState.Closed)
            {

                sqlConn.Open();
            }

            sqlComm = new SqlCommand(strSQL, sqlConn);
            AddIntParameter(sqlComm, "@ID", ContactID);
            SqlDataReader oReader = null;

            oReader = sqlComm.ExecuteReader();
            if (oReader.Read())
            {
                iContactID = Convert.ToInt32(oReader["ID"].ToString());
            }
            oReader.Close();
            sqlConn.Close();
            // The local connection is disposed here because nothing outside this method holds a
            // reference to it.
            sqlConn.Dispose();
            sqlComm.Dispose();

            return (iContactID > 0);
        }
        /// <summary>
        /// Removes the client whose ID is set, together with its jobs and contacts, and the name
        /// and address rows that the checks allow. It returns false with a message when ID is 0,
        /// and false when IsClientDeletable refuses the client. Every deletability check runs
        /// before anything is deleted, so each answer reflects the data as it stood beforehand.
        /// </summary>
        public bool DeleteData()
        {

            // One flag per address slot plus one for the name. Each records whether that linked
            // row may be removed and is passed to DeleteClient.
            bool bAddr1 = false, bAddr2 = false, bAddr3 = false, bAddr4 = false, bAddr5 = false, bAddr6 = false, bName = false;
            
            if (ID == 0)
            {
                ErrorMsg = "Client ID is Missing";
                return false;
            }

            // FetchData runs before any AddrID or NameID is read, so the checks below see whatever
            // FetchData leaves in those fields.
            FetchData();
           

            // This method sets no ErrorMsg on this path.
            if (!IsClientDeletable(ID))
                return false;


            // Each of the six slots is checked even when its AddrID is 0. The result for a zero ID
            // is whatever IsAddressDeletable returns for it.
            bAddr1 = IsAddressDeletable("Client", AddrID1);
            bAddr2 = IsAddressDeletable("Client", AddrID2);
            bAddr3 = IsAddressDeletable("Client", AddrID3);
			bAddr4 = IsAddressDeletable("Client", AddrID4);
			bAddr5 = IsAddressDeletable("Client", AddrID5);
			bAddr6 = IsAddressDeletable("Client", AddrID6);
            bName = IsNameDeletable("Client", NameID);
            // Jobs and contacts are removed before DeleteClient runs, so the client row is the
            // last to go.
            DeleteJobs();
            DeleteRecJobs();
            DeleteContacts("Client", ID);
            // True means the checks passed and the client row went with its links; the outcomes of
            // the job and contact steps are not read here.
            return DeleteClient(bName, bAddr1, bAddr2, bAddr3, bAddr4,bAddr5,bAddr6);
        }
        /// <summary>
        /// Reads the ClientType text for a given client ID and returns "Client" when no row
        /// matches. It closes the shared connection if it is not already closed, reopens it for the
        /// query and closes it again afterwards. The connection is therefore closed on return
        /// whatever its state on entry.
        /// </summary>
        private string GetClientProspectType(int iClientID)
        {
            string strClientProspectType = "Client";
            strSQL = "SELECT ClientType from Client Where ID = @ID";

            sqlComm = new SqlCommand(strSQL, sqlConn);

            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }

            // The parameter is built directly here rather than through AddIntParameter. The
            // command ends up with an Int parameter named @ID.
            sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
            sqlComm.Parameters["@ID"].Value = iClientID;
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();

            if (oReader.Read())
            {
                // A NULL ClientType reads as an empty string through ToString, not as the "Client"
                // default.
                strClientProspectType = oReader["ClientType"].ToString();
            }
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();
            return strClientProspectType;
        }
    }
}
