/*
 * Loads and saves a client's year-end, accounts-reference, incorporation and trading-start dates,
 * builds and runs the client grid query behind the sub-contact search, and fills a workflow-status
 * staging table with one status per client. The members share the class fields sqlConn, sqlComm,
 * oReader, strSQL and ErrorMsg, and every method here that uses sqlConn closes it before it
 * returns or before opening its own connection. FetchGridDataForSubContacts reads the arrColumns
 * list to decide which columns to select, which joins to add and which columns the search text is
 * matched against. ProcessWorkflowStatus keeps the staging table's name in
 * strTempTableWorkFlowStatus and clears it to an empty string when the table cannot be created.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;

namespace VelroZo
{
	public partial class Client
	{
		/// <summary>
		/// Reads the first row for the client ID into the date properties. A column that is DBNull
		/// gives an empty string from ToString, so its property keeps its current value instead of
		/// being overwritten. DeadlineCountryID is written by UpdateDate but is not read here.
		/// </summary>
		public void LoadDate(int intClientID)
		{
			string strProc = "select YearEnd,YearEndDDMM,ARDate,ARDateDDMM,IncorporationDate,TradingStartDate from Client Where ID=@ID";
			try
			{
				// The reader is reset to null so the close after the catch can tell whether
				// ExecuteReader was reached.
				oReader = null;
				sqlComm = new SqlCommand(strProc, Connection);
				// The command's connection is opened only if it is closed. An open connection is
				// reused as it is.
				if(sqlComm.Connection.State == ConnectionState.Closed) sqlComm.Connection.Open();
				// Populate parameters
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = intClientID;

				oReader = sqlComm.ExecuteReader();
				// Read records
				if(oReader.Read()) 
				{
					// Dates go through their string form, so Convert.ToDateTime parses them with
					// the current culture. A value it cannot parse throws, which the catch below
					// reports.
					if(oReader["YearEnd"].ToString().Length > 0)
					{
						YearEnd = Convert.ToDateTime(oReader["YearEnd"].ToString());
					}
					if(oReader["YearEndDDMM"].ToString().Length > 0)
					{
						// The DDMM columns are copied as text with no parsing.
						YearEndDayMonth	= oReader["YearEndDDMM"].ToString();			
					}
					if(oReader["ARDate"].ToString().Length > 0)
					{
						ARDate = Convert.ToDateTime(oReader["ARDate"].ToString());
					}
					if(oReader["ARDateDDMM"].ToString().Length > 0)
					{
						ARDateDayMonth	= oReader["ARDateDDMM"].ToString();			
					}
					if(oReader["IncorporationDate"].ToString().Length > 0)
					{
						IncorporationDate = Convert.ToDateTime(oReader["IncorporationDate"].ToString());
					}
					if(oReader["TradingStartDate"].ToString().Length > 0)
					{
						TradingStartDate = Convert.ToDateTime(oReader["TradingStartDate"].ToString());
					}
				}
			}
			catch(Exception e)
			{
				// Any failure is shown to the user and not rethrown, so the caller cannot tell a
				// failed load from a client ID that matched no row.
				MessageBox.Show(e.ToString());
			}
			// Cleanup runs after the try/catch rather than in a finally. It closes sqlConn and
			// disposes the command whether or not the load succeeded.
			if(oReader != null) oReader.Close();
			sqlConn.Close();
			sqlComm.Dispose();
		}

		/// <summary>
		/// Writes the current date properties and DeadLineCountryID back to the row whose ID equals
		/// the ID property. Returns true when the statement runs and false on a SqlException, with
		/// the message stored in ErrorMsg. Other exception types are not caught and reach the
		/// caller.
		/// </summary>
		public bool UpdateDate()
		{
			try
			{
				// Closing an open connection first means the Open on the next line never runs
				// against an already open connection.
				if(sqlConn.State == ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();
				sqlComm			= new SqlCommand();
				sqlComm.Connection		= sqlConn;
				sqlComm.CommandText	= "UPDATE Client Set YearEnd\t= @YearEnd, YearEndDDMM = @YearEndDDMM, ARDate = @ARDate, ARDateDDMM = @ARDateDDMM, IncorporationDate=@IncorporationDate,TradingStartDate=@TradingStartDate,DeadlineCountryID=@DeadlineCountryID " +
					" Where ID = @ID";

				
				// The parameter helpers are expected to add each value under the placeholder names
				// used in the UPDATE text, so the names must stay in step with the command text.
				AddIntParameter(sqlComm, "@ID", ID);
				AddDateParameter(sqlComm, "@YearEnd", YearEnd);
				AddCharParameter(sqlComm, "@YearEndDDMM", YearEndDayMonth);
				AddDateParameter(sqlComm, "@ARDate", ARDate);
				AddCharParameter(sqlComm, "@ARDateDDMM", ARDateDayMonth);
				AddDateParameter(sqlComm, "@IncorporationDate", IncorporationDate);
				AddDateParameter(sqlComm, "@TradingStartDate", TradingStartDate);
				AddIntParameter(sqlComm, "@DeadlineCountryID", DeadLineCountryID);
				// The number of affected rows is not checked, so an ID that matches no row still
				// returns true.
				sqlComm.ExecuteNonQuery();
				sqlConn.Close();
				sqlComm.Dispose();
				return true;
			}
			catch(SqlException e)
			{
				// Connection and command are released on this path too, and the error text is left
				// for the caller to read.
				ErrorMsg = e.Message.ToString();
				sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
		}

		/// <summary>
		/// To get clients with the sub contact search criteria
		/// </summary>
		public DataTable FetchGridDataForSubContacts(string strType,
													 string strAccess,
													 int intFilterID, 
													 bool boolSubContact,
			                                         string strSubContactName)
		{
			// Builds one SELECT from the column names in arrColumns and returns the filled table.
			// When boolSubContact is true, every chosen column, plus any matching contact columns,
			// is compared with LIKE against the search text, and these comparisons are joined with
			// OR. The result is sorted by client code.
			DataTable			oDataTable;
			SqlDataAdapter		oDataAdapter;
			// Set only when a client-type filter is appended, so the @ClientType parameter is
			// added only when the query text uses it.
			bool				boolFilterType = false;
			// Set only when the sub-contact joins and WHERE are built, so the
			// @SubContactSearchString parameter is added only in that case.
			bool				boolTakeSubcontactSQL = false;

			// Each select fragment ends in a comma, and each condition fragment ends in "or ".
			// These trailing separators are stripped after all fragments are added.
			string				strSQLSelect = "";
			string				strSQLCondition	= "";
			string				strSQLJoinTable = "";
			string				strSQLJoinAddrTable = "";

			oDataTable		= new DataTable();
			oDataAdapter	= new SqlDataAdapter();

			// If you have subcontact search field
			if (boolSubContact) strSQLSelect = "SELECT distinct C.ID, C.RefID, C.AddrID1 as AddrID, C.NameID, C.Code, C.ClientType As DisplayType, ET.Description as Entity, ";
			else strSQLSelect = "SELECT C.ID, C.RefID, C.AddrID1 as AddrID, C.NameID, C.Code, C.ClientType As DisplayType, ET.Description as Entity, ";

			// Entity Type
			strSQLJoinTable += " Left Join EntityType ET on C.EntityTypeID = ET.ID ";
			// Client Other Info
			strSQLJoinTable += " Left Join ClientOtherInfo COI on C.ID = COI.ClientID ";

			// Any column name containing "Field" is read from ClientOtherInfo. The name is
			// bracketed with closing brackets doubled, so a name such as Field]1 becomes
			// COI.[Field]]1] and stays a single identifier.
			string strMatchColumn = "";
			// To build column condition using field
			for (int intCount = 0; intCount < arrColumns.Count; intCount++)
			{
				if (arrColumns[intCount].ToString().Trim().IndexOf("Field") >= 0)
				{
					strMatchColumn = "COI.[" + arrColumns[intCount].ToString().Trim().Replace("]", "]]") + "]";
					strSQLSelect = strSQLSelect + strMatchColumn + ",";
					strSQLCondition = strSQLCondition + strMatchColumn + " like @SubContactSearchString or ";
				}
			}

			// Quote Balance
			if (arrColumns.IndexOf("QuoteBalance") >= 0)
			{
				// To select only column that required
				strSQLSelect += " C.QuoteBalance, ";
			}

			// Code
			if (arrColumns.IndexOf("Code") >= 0)
			{
				// Code is already in the fixed select list, so only a search term is added here.
				strSQLCondition += "C.Code like @SubContactSearchString or ";
			}

			// Entity
			if (arrColumns.IndexOf("EntityType") >= 0)
			{
				strSQLSelect += " ET.Description as EntityType, ";
				strSQLCondition += "ET.Description like @SubContactSearchString or ";
			}

			// Name
			if (arrColumns.IndexOf("Name") >= 0)
			{
				// The search matches both the client's own name (BN) and the name of any linked
				// contact (CN). CN is joined only in sub-contact mode, which is also the only mode
				// that uses the conditions.
				strSQLSelect = strSQLSelect + "BN.Name, ";
				strSQLJoinTable += " LEFT Join Name BN on C.NameID = BN.ID ";
				strSQLCondition += "CN.Name like @SubContactSearchString or BN.Name like @SubContactSearchString or ";
			}
			// File As
			if (arrColumns.IndexOf("FileAs") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.FileAs, ";
				// The terms that mention CON, CN or CA rely on the contact joins added in
				// sub-contact mode. Without that mode the condition string is built but never put
				// into the query.
				strSQLCondition += "CON.FileAs like @SubContactSearchString or C.FileAs like @SubContactSearchString or ";
			}

			// Address
			if (arrColumns.IndexOf("Address") >= 0)
			{
				// The four address lines are joined with spaces and trimmed into one Address
				// column. The search still tests each line on its own, for both the client address
				// (A) and the contact address (CA).
				strSQLSelect = strSQLSelect + "LTRIM(RTRIM(A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 + ' ' + A.Addr14)) as Address, ";
				strSQLJoinAddrTable += " Left Join Address A on C.AddrID1 = A.ID ";
				strSQLCondition += "CA.Addr11 like @SubContactSearchString or A.Addr11 like @SubContactSearchString or CA.Addr12 like @SubContactSearchString or A.Addr12 like @SubContactSearchString or CA.Addr13 like @SubContactSearchString or A.Addr13 like @SubContactSearchString or CA.Addr14 like @SubContactSearchString or A.Addr14 like @SubContactSearchString or ";
			}

			// City
			if (arrColumns.IndexOf("City1") >= 0)
			{
				strSQLSelect = strSQLSelect + "A.City1, ";
				// The Address table is joined under alias A only if no earlier column has added
				// it, so the alias appears once however many address columns are chosen.
				if (strSQLJoinAddrTable == "") strSQLJoinAddrTable += "Left Join Address A on C.AddrID1 = A.ID ";
				strSQLCondition += "A.City1 like @SubContactSearchString or CA.City1 like @SubContactSearchString or ";
			}
			// County
			if (arrColumns.IndexOf("County1") >= 0)
			{
				strSQLSelect = strSQLSelect + "A.County1, ";
				if (strSQLJoinAddrTable == "") strSQLJoinAddrTable += "Left Join Address A on C.AddrID1 = A.ID ";
				strSQLCondition += "A.County1 like @SubContactSearchString or CA.County1 like @SubContactSearchString or ";
			}
			// Country
			if (arrColumns.IndexOf("Country1") >= 0)
			{
				strSQLSelect = strSQLSelect + "A.Country1, ";
				if (strSQLJoinAddrTable == "") strSQLJoinAddrTable += "Left Join Address A on C.AddrID1 = A.ID ";
				strSQLCondition += "A.Country1 like @SubContactSearchString or CA.Country1 like @SubContactSearchString or ";
			}
			// Postcode
			if (arrColumns.IndexOf("PostCode1") >= 0)
			{
				strSQLSelect = strSQLSelect + "A.PostCode1, ";
				if (strSQLJoinAddrTable == "") strSQLJoinAddrTable += "Left Join Address A on C.AddrID1 = A.ID ";
				strSQLCondition += "A.PostCode1 like @SubContactSearchString or CA.PostCode1 like @SubContactSearchString or ";
			}
			// Phone
			if (arrColumns.IndexOf("Phone1") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Phone1, ";
				strSQLCondition += "C.Phone1 like @SubContactSearchString or CON.Phone1 like @SubContactSearchString or ";
			}

			// Skype ID
			if (arrColumns.IndexOf("SkypeID") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.SkypeID, ";
				strSQLCondition += "C.SkypeID like @SubContactSearchString or ";
			}

			// Fees Budget
			if (arrColumns.IndexOf("FeesBudget") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.FeesBudget, ";
				strSQLCondition += "C.FeesBudget like @SubContactSearchString or ";
			}

			// WIP Budget
			if (arrColumns.IndexOf("WIPBudget") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.WIPBudget, ";
				strSQLCondition += "C.WIPBudget like @SubContactSearchString or ";
			}

			// Contact 1 tab
			if (arrColumns.IndexOf("Contact1") >= 0)
			{
				// Contact1 and Contact1_Name both select the same NCON1.Name value under different
				// aliases.
				strSQLSelect = strSQLSelect + "NCON1.Name as Contact1, ";
			}
			
			// Contact 1 tab - can split into the different columns
			if(arrColumns.IndexOf("Contact1_Name") >= 0)
			{
				strSQLSelect = strSQLSelect + "NCON1.Name as Contact1_Name,";
			}
			if(arrColumns.IndexOf("Contact1_Phone1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Phone1 as Contact1_Phone1,";
			}
			if(arrColumns.IndexOf("Contact1_Phone2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Phone2 as Contact1_Phone2,";
			}
			if(arrColumns.IndexOf("Contact1_Mobile1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Mobile1 as Contact1_Mobile1,";
			}
			if(arrColumns.IndexOf("Contact1_Mobile2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Mobile2 as Contact1_Mobile2,";
			}
			if(arrColumns.IndexOf("Contact1_Email1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Email1 as Contact1_Email1,";
			}
			if(arrColumns.IndexOf("Contact1_Email2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Email2 as Contact1_Email2,";
			}
			if(arrColumns.IndexOf("Contact1_Fax") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Fax as Contact1_Fax,";
			}
			if(arrColumns.IndexOf("Contact1_Web") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Web as Contact1_Web,";
			}
			if(arrColumns.IndexOf("Contact1_Other1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Other1 as Contact1_Other1,";
			}
			if(arrColumns.IndexOf("Contact1_Other2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON1.Other2 as Contact1_Other2,";
			}
			// The CON1 and NCON1 joins are added once if any Contact1 column is requested, and
			// CON1 skips contacts whose Type is 'Job'.
			if (arrColumns.IndexOf("Contact1") >= 0 || arrColumns.IndexOf("Contact1_Name") >= 0 || arrColumns.IndexOf("Contact1_Phone1") >= 0 
				|| arrColumns.IndexOf("Contact1_Phone2") >= 0 || arrColumns.IndexOf("Contact1_Mobile1") >= 0
				|| arrColumns.IndexOf("Contact1_Mobile2") >= 0 || arrColumns.IndexOf("Contact1_Email1") >= 0
				|| arrColumns.IndexOf("Contact1_Email2") >= 0 || arrColumns.IndexOf("Contact1_Fax") >= 0
				|| arrColumns.IndexOf("Contact1_Web") >= 0 || arrColumns.IndexOf("Contact1_Other1") >= 0
				|| arrColumns.IndexOf("Contact1_Other2") >= 0)
			{
				strSQLJoinTable += "Left Join Contact CON1 on C.Contact1ID = CON1.ID and CON1.Type<>'Job' ";
				strSQLJoinTable += "Left Join Name NCON1 on CON1.NameID = NCON1.ID ";
			}
			// Only the name columns of contact 1 take part in the search. Its phone, email and
			// other columns are shown but not searched.
			if (arrColumns.IndexOf("Contact1") >= 0 || arrColumns.IndexOf("Contact1_Name") >= 0)
			{
				strSQLCondition += "NCON1.Name like @SubContactSearchString or CON.CONTACT1 like @SubContactSearchString or ";
			}

			// Contact 2 tab
			// Contact 2 tab - can split into the different columns
			if(arrColumns.IndexOf("Contact2_Name") >= 0)
			{
				strSQLSelect = strSQLSelect + "NCON2.Name as Contact2_Name,";
			}
			if(arrColumns.IndexOf("Contact2_Phone1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Phone1 as Contact2_Phone1,";
			}
			if(arrColumns.IndexOf("Contact2_Phone2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Phone2 as Contact2_Phone2,";
			}
			if(arrColumns.IndexOf("Contact2_Mobile1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Mobile1 as Contact2_Mobile1,";
			}
			if(arrColumns.IndexOf("Contact2_Mobile2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Mobile2 as Contact2_Mobile2,";
			}
			if(arrColumns.IndexOf("Contact2_Email1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Email1 as Contact2_Email1,";
			}
			if(arrColumns.IndexOf("Contact2_Email2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Email2 as Contact2_Email2,";
			}
			if(arrColumns.IndexOf("Contact2_Fax") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Fax as Contact2_Fax,";
			}
			if(arrColumns.IndexOf("Contact2_Web") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Web as Contact2_Web,";
			}
			if(arrColumns.IndexOf("Contact2_Other1") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Other1 as Contact2_Other1,";
			}
			if(arrColumns.IndexOf("Contact2_Other2") >= 0)
			{
				strSQLSelect = strSQLSelect + "CON2.Other2 as Contact2_Other2,";
			}
			if (arrColumns.IndexOf("Contact2_Name") >= 0 || arrColumns.IndexOf("Contact2_Phone1") >= 0 
				|| arrColumns.IndexOf("Contact2_Phone2") >= 0 || arrColumns.IndexOf("Contact2_Mobile1") >= 0
				|| arrColumns.IndexOf("Contact2_Mobile2") >= 0 || arrColumns.IndexOf("Contact2_Email1") >= 0
				|| arrColumns.IndexOf("Contact2_Email2") >= 0 || arrColumns.IndexOf("Contact2_Fax") >= 0
				|| arrColumns.IndexOf("Contact2_Web") >= 0 || arrColumns.IndexOf("Contact2_Other1") >= 0
				|| arrColumns.IndexOf("Contact2_Other2") >= 0)
			{
				strSQLJoinTable += "Left Join Contact CON2 on C.Contact2ID = CON2.ID and CON2.Type<>'Job' ";
				strSQLJoinTable += "Left Join Name NCON2 on CON2.NameID = NCON2.ID ";
			}
			if(arrColumns.IndexOf("Contact2_Name") >= 0)
			{
				// Only Contact2_Name adds a search term for the second contact.
				strSQLCondition += "NCON2.Name like @SubContactSearchString or CON.CONTACT2 like @SubContactSearchString or ";
			}

			// Client Type
			if(arrColumns.IndexOf("ClientType") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.ClientType, ";
				strSQLCondition	+= "C.ClientType like @SubContactSearchString or ";
			}

			// Parent Name
			if(arrColumns.IndexOf("ParentName") >= 0)
			{
				// The parent client's name comes through a second copy of the Client table (CP)
				// joined on ParentID.
				strSQLSelect = strSQLSelect + " PN.Name as ParentName, ";
				strSQLJoinTable += "Left Join Client CP on C.ParentID = CP.ID ";
				strSQLJoinTable += "Left join Name PN on CP.NameID = PN.ID ";		
				strSQLCondition += "PN.Name like @SubContactSearchString or ";
			}

			// Other Ref
			if(arrColumns.IndexOf("OtherRef") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.OtherRef, ";
				strSQLCondition += "C.OtherRef like @SubContactSearchString or ";
			}		
			// Mobile
			if(arrColumns.IndexOf("Mobile1") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Mobile1, ";
				strSQLCondition += "C.Mobile1 like @SubContactSearchString or CON.Mobile1 like @SubContactSearchString or ";
			}
			// Fax
			if(arrColumns.IndexOf("Fax") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Fax, ";
				strSQLCondition += "C.Fax like @SubContactSearchString or CON.Fax like @SubContactSearchString or ";
			}
			// Email
			if(arrColumns.IndexOf("Email1") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Email1, ";
				strSQLCondition += "C.Email1 like @SubContactSearchString or CON.Email1 like @SubContactSearchString or ";
			}
			// Take on Date
			if(arrColumns.IndexOf("TakeOnDate") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.TakeOnDate, ";
				// Style 103 formats the date as dd/mm/yyyy before matching, so a search for
				// "31/03" finds any take-on date of 31 March.
				strSQLCondition += "convert(varchar(10),C.TakeOnDate,103) like @SubContactSearchString or ";
			}

			// Business Type
			if(arrColumns.IndexOf("BusinessType") >= 0)
			{
				strSQLSelect = strSQLSelect + "BT.Description as BusinessType, ";
				strSQLJoinTable += "Left Join BusinessType BT on C.BusinessTypeID = BT.ID  ";
				strSQLCondition += "BT.Description like @SubContactSearchString or ";
			}

			//yearend
			if(arrColumns.IndexOf("YearEnd") >= 0)
			{
				// Only the first six characters of the date's varchar form are both shown and
				// searched, so the search runs against that short text rather than the full date.
				strSQLSelect = strSQLSelect + "Left(Cast(C.YearEnd as varchar(255)),6) as YearEnd, ";
				strSQLCondition += "Left(Cast(C.YearEnd as varchar(255)),6) like @SubContactSearchString or ";
			}

			//ARDate
			if(arrColumns.IndexOf("ARDate") >= 0)
			{
				strSQLSelect = strSQLSelect + "Left(Cast(C.ARDate as varchar(255)),6) as ARDate, ";
				strSQLCondition += "Left(Cast(C.ARDate as varchar(255)),6) like @SubContactSearchString or ";
			}


			// Fees Balance
			if (arrColumns.IndexOf("FeesBalance") >= 0)
			{
				strSQLSelect += "C.FeesBalance, ";
				strSQLCondition += "C.FeesBalance like @SubContactSearchString or ";
			}

			// WIP Balance
			if (arrColumns.IndexOf("WIPBalance") >= 0)
			{
				strSQLSelect += "C.WIPBalance, ";
				strSQLCondition += "C.WIPBalance like @SubContactSearchString or ";
			}


			// Office
			if(arrColumns.IndexOf("Office") >= 0)
			{
				strSQLSelect = strSQLSelect + "O.Description as Office, ";
				strSQLJoinTable += "Left Join Office O on C.OfficeID = O.ID ";		
				strSQLCondition += "O.Description like @SubContactSearchString or ";
			}

			// Partner
			if(arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0)
			{
				// Asking for either Partner or PartnerCode selects both columns and joins Staff
				// once as SP. Manager and LeadStaff below behave the same way.
				strSQLSelect = strSQLSelect + "SP.Name as Partner,SP.Code as PartnerCode, ";
				strSQLJoinTable += "Left Join Staff SP on C.PartnerID = SP.ID ";		
				strSQLCondition += "SP.Name like @SubContactSearchString or SP.Code like @SubContactSearchString or ";
			}
			
			// Dept
			if(arrColumns.IndexOf("Department") >= 0)
			{			
				strSQLSelect = strSQLSelect + "D.Description as Department, ";
				strSQLJoinTable += "Left Join Department D on C.DeptID = D.ID ";		
				strSQLCondition += "D.Description like @SubContactSearchString or ";
			}

			// Manager
			if(arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0)
			{
				strSQLSelect = strSQLSelect + "SM.Name as Manager,SM.Code as ManagerCode, ";
				strSQLJoinTable += "Left Join Staff SM on C.ManagerID = SM.ID ";		
				strSQLCondition += "SM.Name like @SubContactSearchString or SM.Code like @SubContactSearchString or ";
			}

			// Lead Staff
			if(arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)
			{
				strSQLSelect = strSQLSelect + "S.Name as LeadStaff,S.Code as LeadStaffCode, ";
				strSQLJoinTable += "Left Join Staff S on C.LeadStaffID = S.ID ";
				strSQLCondition += "S.Name like @SubContactSearchString or S.Code like @SubContactSearchString or ";
			}

			//Status
			if(arrColumns.IndexOf("ClientStatus") >= 0)
			{
				// SC is not joined here. The ClientStatus join is always appended after the select
				// is built, so this column and the closed-client filter can use it.
				strSQLSelect = strSQLSelect + "SC.Description as ClientStatus, ";		
				strSQLCondition += "SC.Description like @SubContactSearchString or ";
			}

			//Categories
			if(arrColumns.IndexOf("CategoriesDesc") >= 0)
			{
				// Values longer than 8000 characters are cut to that length, both for display and
				// for matching.
				strSQLSelect = strSQLSelect + "cast(C.CategoriesDesc as varchar(8000)) as CategoriesDesc,";		
				strSQLCondition += "cast(C.CategoriesDesc as varchar(8000)) like @SubContactSearchString or ";
			}

			//RegNo_NI_LLPRegNo_UTR
			if(arrColumns.IndexOf("RegNo_NI_LLPRegNo_UTR") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.RegNo_NI_LLPRegNo_UTR, ";		
				strSQLCondition += "C.RegNo_NI_LLPRegNo_UTR like @SubContactSearchString or ";
			}

			//CTRef_UTR
			if(arrColumns.IndexOf("CTRef_UTR") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.CTRef_UTR, ";		
				strSQLCondition += "C.CTRef_UTR like @SubContactSearchString or ";
			}

			//VATNumber
			if(arrColumns.IndexOf("VATNumber") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.VATNumber, ";		
				strSQLCondition += "C.VATNumber like @SubContactSearchString or ";
			}

			//PayeRef
			if(arrColumns.IndexOf("PayeRef") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.PayeRef, ";		
				strSQLCondition += "C.PayeRef like @SubContactSearchString or ";
			}

			//Unallocated
			if(arrColumns.IndexOf("Unallocated") >= 0)
			{
				// Unallocated, Current and the four ageing balances are display-only and add no
				// search term.
				strSQLSelect = strSQLSelect + "C.Unallocated, ";		
			}

			//Current
			if(arrColumns.IndexOf("Current") >= 0)
			{
				// Current is bracketed because CURRENT is a reserved word in T-SQL.
				strSQLSelect = strSQLSelect + "C.CurrentBal as [Current], ";		
			}

			//Ageing1
			if(arrColumns.IndexOf("Ageing1") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Aged30Days as Ageing1, ";		
			}

			//Ageing2
			if(arrColumns.IndexOf("Ageing2") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Aged60Days as Ageing2, ";		
			}

			//Ageing3
			if(arrColumns.IndexOf("Ageing3") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Aged90Days as Ageing3, ";		
			}

			//Ageing4
			if(arrColumns.IndexOf("Ageing4") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.Aged120Days as Ageing4, ";		
			}

			//LastBillDate
			if(arrColumns.IndexOf("LastBillDate") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.LastBillDate, ";
				strSQLCondition += "convert(varchar(10),C.LastBillDate,103) like @SubContactSearchString or ";
			}

			//LastBillAmount
			if(arrColumns.IndexOf("LastBillAmount") >= 0)
			{
				strSQLSelect = strSQLSelect + "C.LastBillAmount, ";
				strSQLCondition += "C.LastBillAmount like @SubContactSearchString or ";
			}

			// To build search condition for sub searh dialog box
			strSQLCondition			= strSQLCondition.Trim();

			// After Trim the string ends in "or", and removing the last two characters drops it.
			// For example, "C.Code like @S or " becomes " where (C.Code like @S )". An empty
			// condition stays empty.
			if (strSQLCondition.Length > 3)
			{
				strSQLCondition		= strSQLCondition.Substring(0, strSQLCondition.Length - 2);
				strSQLCondition		= " where (" + strSQLCondition + ")";
			}

			// The fixed select list already ends in a comma, so after Trim the last character is
			// always a comma, even when no optional column was chosen, and removing it leaves
			// valid SQL.
			strSQLSelect			= strSQLSelect.Trim();
			strSQLSelect			= strSQLSelect.Substring(0, strSQLSelect.Length - 1);
			
			//status
			strSQLJoinTable += " Left Join ClientStatus SC on C.StatusID = SC.ID ";	
			
			// To get all selected data
			strSQL					= "";
			// The address join comes after all other joins, and the sub-contact joins come after
			// it.
			strSQL					= strSQLSelect + " From Client C " + strSQLJoinTable + strSQLJoinAddrTable;
			// If you have subcontact search field
			if (boolSubContact)
			{
				// Joining every contact of each client can repeat a client row once per contact.
				// The DISTINCT chosen at the start of the method collapses these repeats.
				strSQL				+= "Left Join Contact CON on C.ID = CON.RefID and CON.Type<>'Job' ";
				strSQL				+= "Left Join NAME CN ON CN.ID = CON.NAMEID ";
				strSQL				+= "Left Join ADDRESS CA ON CA.ID = CON.ADDRID1 ";
				// If no searchable column was chosen, the dummy condition C.ID <>0 is used. This
				// means a WHERE always exists for the AND clauses below to attach to.
				strSQL				+= (strSQLCondition != "") ? strSQLCondition : " Where C.ID <>0 ";
				boolTakeSubcontactSQL = true;
			}
			else strSQL			+= " Where C.ID <>0 ";
			
			// A positive filter ID limits the result to one staff member's clients, chosen by
			// strAccess. Values are compared exactly and case-sensitively, and an unmatched
			// strAccess adds no clause.
			if (intFilterID > 0)
			{
				// Deptwise and Officewise look up the staff member's department or office first,
				// then match the client on that.
				if(strAccess == "Staffwise")	strSQL +=" AND C.LeadStaffID = @FilterID ";
				else if(strAccess == "Managerwise")	strSQL +=" AND C.ManagerID = @FilterID ";
				else if(strAccess == "Deptwise")	strSQL +=" AND C.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) ";
				else if(strAccess == "Partnerwise")	strSQL +=" AND C.PartnerID = @FilterID ";
				else if(strAccess == "Officewise")	strSQL +=" AND C.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";
				
				// An empty type string skips the client-type filter. The two branches append the
				// same clause.
				if (strType != "")
				{
					strSQL		= strSQL + "And C.ClientType = @ClientType ";
					boolFilterType	= true;
				}
			}
			else     
			{
				if (strType != "")
				{
					strSQL		= strSQL + "AND C.ClientType = @ClientType ";
					boolFilterType		= true;
				}
			}

			// GetHideClosedClients returning "Yes" excludes clients whose status is Closed.
			// Clients with no status row are kept because SC.Description is NULL for them.
			if (GetHideClosedClients() == "Yes")
				strSQL			+= "AND (SC.Description <> 'Closed' OR SC.Description IS NULL)";

			strSQL				+= "Order By C.CODE";

			// The shared connection is closed so that Fill opens it for the query and leaves it
			// closed again afterwards.
			if(sqlConn.State != ConnectionState.Closed)
			{
				sqlConn.Close();
			}

			// Parameters are added only when the query text uses them, based on the same
			// conditions that added their placeholders.
			oDataAdapter.SelectCommand			= new SqlCommand(strSQL, sqlConn);     // Set the command
			// If you have subcontact search field
			if (boolTakeSubcontactSQL)
			{
				oDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@SubContactSearchString", SqlDbType.VarChar));
				// The search text is wrapped in % so it matches anywhere in a value. For example,
				// "Smith" becomes "%Smith%" and matches "A Smith Ltd".
				oDataAdapter.SelectCommand.Parameters["@SubContactSearchString"].Value = "%" + strSubContactName +"%";
			}
			if (intFilterID > 0)
			{
				oDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
				oDataAdapter.SelectCommand.Parameters["@FilterID"].Value = intFilterID;
			}
			if (boolFilterType)
			{
				oDataAdapter.SelectCommand.Parameters.Add(new SqlParameter("@ClientType", SqlDbType.VarChar));
				oDataAdapter.SelectCommand.Parameters["@ClientType"].Value = strType.Trim();
			}

			try
			{
				// Fill the data table.
				oDataAdapter.Fill(oDataTable);  
			}
			catch(SqlException oException)
			{
				// A SQL failure is recorded in ErrorMsg, and the table is still returned, empty or
				// partly filled. Other exception types propagate after the finally block runs.
				ErrorMsg			= oException.Message.ToString();
			}
			finally
			{
				sqlConn.Close();
				oDataAdapter.Dispose();
			}
			return oDataTable;
		}

		#region Process Data
		//This is an additional feature that gathers the workflow's status(overdue,ourstanding) per client.
		//It then builds a column with data representing which workflow state it is in
		private void ProcessWorkflowStatus()
		{
			//create a temp table of ClientID and WorkflowStatus
			if(!(sqlConn.State == ConnectionState.Closed))
			{
				// Drops and recreates the staging table, computes one workflow status per client,
				// and bulk-copies the statuses into the table. The shared connection is closed
				// first because this method does all its work on new connections built from the
				// same connection string.
				sqlConn.Close();
			}

			strTempTableWorkFlowStatus	= "Temp_WorkflowStatus00";
			// This connection has only just been created, so it is closed at this point.
			SqlConnection	sqlConnDrop	= new	SqlConnection(sqlConn.ConnectionString);
			if(!(sqlConnDrop.State == ConnectionState.Closed))
			{
				sqlConnDrop.Close();
			}

			string strSQLTemp = "";
			SqlCommand sqlCommDrop = new SqlCommand(strSQLTemp, sqlConnDrop);
			try
			{
				// The drop fails if the table does not exist. The empty catch ignores that so
				// creation can go ahead.
				strSQLTemp = "DROP TABLE " + strTempTableWorkFlowStatus;
				sqlCommDrop.CommandText = strSQLTemp;
				if(!(sqlConnDrop.State == ConnectionState.Closed))
				{
					sqlConnDrop.Close();
				}
				sqlConnDrop.Open();
				sqlCommDrop.ExecuteNonQuery();
				sqlConnDrop.Close();
			}
			catch
			{
				sqlConnDrop.Close();
			}
			//try to create a temp table named Temp_WorkflowStatus00 
			//But if it exists... so don't include workflow status feature
			try
			{
				// If creation fails, strTempTableWorkFlowStatus is cleared to an empty string, and
				// callers can test that value.
				strSQLTemp = "CREATE TABLE " + strTempTableWorkFlowStatus + " (ClientID int,WorkflowStatus varchar(20)) ";
				sqlCommDrop.CommandText = strSQLTemp;
				if(!(sqlConnDrop.State == ConnectionState.Closed))
				{
					sqlConnDrop.Close();
				}
				sqlConnDrop.Open();
				sqlCommDrop.ExecuteNonQuery();
				sqlConnDrop.Close();
				sqlCommDrop.Dispose();
			}
			catch
			{   //means table exists...hence no workflowstatus feature
				sqlConnDrop.Close();
				sqlCommDrop.Dispose();
				strTempTableWorkFlowStatus	= "";
			}
			//if above steps are satisfied
			SqlConnection SqlConnSel	= new SqlConnection(sqlConn.ConnectionString);
			SqlConnection	sqlConnBulkCopy	= new	SqlConnection(sqlConn.ConnectionString);

			string strSQL		= "";
			//this query fetches all the workflows that has a workflow status(either overdue/outstanding as compared to curr date)
			strSQL = "select W.Clientid,case when getdate()>W.deadlinedate and W.Deadlinedate>0 then 'Overdue' else 'Outstanding' end as WorkflowStatus ";
			// Each workflow has one row per stage that is not Completed. The WHERE test on
			// WS.workflowid turns the left join into an inner match.
			strSQL		+= "from Workflow W ";
			strSQL		+= "left join WorkflowStageDetails WS on WS.Workflowid=W.ID ";
			// Sorting by client and then by deadline puts each client's earliest deadline first.
			// In SQL Server, NULL deadlines sort before dated ones and are labelled Outstanding.
			strSQL		+= "where WS.workflowid=W.ID and WS.status!='Completed' order by W.Clientid,W.Deadlinedate " ;

			DataSet		dsTempWorkflow		= new DataSet();
			SqlDataAdapter sqlDaTempWorkflow	= new SqlDataAdapter(strSQL,sqlConnBulkCopy);
			// The timeout is 300 seconds, for both this query and the bulk copy below.
			sqlDaTempWorkflow.SelectCommand.CommandTimeout =300;
			sqlDaTempWorkflow.Fill(dsTempWorkflow);
			sqlDaTempWorkflow.Dispose();

			DataTable	dtTempWorkflow			= new DataTable();
			dtTempWorkflow.Columns.Add("ClientID",Type.GetType("System.Int32"));
			dtTempWorkflow.Columns.Add("WorkflowStatus",Type.GetType("System.String"));

			// Only the first row of each client is kept, so a client's status comes from its
			// earliest-deadline incomplete stage. For example, a client with rows Overdue (last
			// week) and Outstanding (next month) is stored as Overdue.
			int intWorkflowCount	= dsTempWorkflow.Tables[0].Rows.Count;
			for(int i=0;i<=intWorkflowCount-1;i++)
			{
				if(!IsWorkFlowExist(SetIntegerValue(dsTempWorkflow.Tables[0].Rows[i]["ClientID"].ToString()),dtTempWorkflow))
				{
					// To add row to detail data table
					dtTempWorkflow.Rows.Add(new object[]{SetIntegerValue(dsTempWorkflow.Tables[0].Rows[i]["ClientID"].ToString()),
															dsTempWorkflow.Tables[0].Rows[i]["WorkflowStatus"].ToString()});
				}
			}
			// The copy is skipped when no client has an incomplete workflow stage. Any error from
			// WriteToServer is swallowed, so a failed copy leaves the table empty with no signal
			// to the caller.
			if(dtTempWorkflow.Rows.Count>0)
			{
				//bulk copy this DTTempWorkflow into TempWorkflow
				SqlBulkCopy bulkCopy		= new SqlBulkCopy(sqlConn.ConnectionString);
				bulkCopy.DestinationTableName	= strTempTableWorkFlowStatus;
				bulkCopy.ColumnMappings.Add("ClientID", "ClientID");
				bulkCopy.ColumnMappings.Add("WorkflowStatus", "WorkflowStatus");
				bulkCopy.BulkCopyTimeout	= 300;
				try
				{
					bulkCopy.WriteToServer(dtTempWorkflow);
				}
				catch
				{
				}
			}
		}
		private bool IsWorkFlowExist(int intClientID,DataTable dtTemp)
		{
			DataRow[] drListTemp		= null;
			// The ID is passed as a quoted literal, and DataTable.Select converts it to the Int32
			// type of the ClientID column when comparing. Each call scans the whole table.
			drListTemp = dtTemp.Select("ClientID='" + intClientID + "'");

			int intCount	=	drListTemp.Length;
			bool boolTemp	=	false;
			//if there are rows
			if(intCount>0)
			{
				// True when at least one row already holds this client ID.
				boolTemp = true;
			}
			return boolTemp;
		}
		#endregion
	}
}
