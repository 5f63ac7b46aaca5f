/*
 * Builds and runs SQL Server queries that load client and job rows into DataTables for a grid.
 * FetchGridData assembles a SELECT piece by piece from the names held in arrColumns, adding each
 * table join only when a requested column needs it, then fills the table with a SqlDataAdapter.
 * FetchGridData1 runs one fixed query and copies each row by hand, turning balances into doubles
 * and year-end and annual-return dates into day-and-month text. Both narrow the rows by an access
 * mode, a filter id and a client type, all passed as parameters, and may drop closed clients
 * depending on GetHideClosedClients. FetchJobData lists jobs that have a code and a client. All of
 * them share the class's sqlConn and strSQL, and they close the connection before running.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    public partial class Client { 

        // Method to fetch the client grid data
        public DataTable FetchGridData(string strType, string strAccess, int intFilterID)
        {
            // This table is returned even when the fill fails: a SqlException only sets ErrorMsg,
            // so the caller still gets a DataTable rather than null.
            DataTable oDataTable = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter();
            // Set only when the @ClientType condition is written into the SQL, so that the
            // parameter is added exactly when the text refers to it.
            bool bolType = false;
            string strSELECT = "";
            string strJOIN = "";
            // Holds only the Address join and is appended after every other join, so each address
            // column can test it for emptiness and add the join once; for example, Address plus
            // City1 yields a single "Left Join Address A" rather than two joins under the same
            // alias.
            string strJOIN1 = "";

            // These columns are always selected. Every piece ends with a comma so the next one can
            // simply be appended, and the final trailing comma is cut off just before FROM is
            // added.
            strSELECT = "SELECT C.ID, C.RefID, C.AddrID1 as AddrID, C.NameID, C.Code, C.ClientType As DisplayType, ET.Description as Entity, ";
            
            strJOIN = " Left Join EntityType ET on C.EntityTypeID = ET.ID ";
            // ClientOtherInfo is joined every time because the loop below may select COI columns.
            strJOIN += " Left Join ClientOtherInfo COI on C.ID = COI.ClientID ";
            string strCOI = "";
            // Any requested name that contains "Field" anywhere, after trimming, is read from COI
            // under that same name; for example, "Field3" adds "COI.Field3,". The match is
            // case-sensitive.
            for (int i = 0; i < arrColumns.Count; i++)
            {
                if (arrColumns[i].ToString().Trim().IndexOf("Field") >= 0)
                { 
                    strCOI = "COI." + arrColumns[i].ToString().Trim();
                    strSELECT = strSELECT + strCOI + ",";
                }
            }
            // From here on, each check looks up the whole name with IndexOf instead of testing
            // part of each entry, so a column is added only when that exact name is requested.
            if (arrColumns.IndexOf("QuoteBalance") >= 0)
            {
                strSELECT += " C.QuoteBalance, ";
            }
            if (arrColumns.IndexOf("EntityType") >= 0)
            {
                strSELECT += " ET.Description as EntityType, ";
            }
            if (arrColumns.IndexOf("Name") >= 0)
            {
                // The display name lives in the Name table, so its join is added together with the
                // column.
                strSELECT += "BN.Name, ";
                strJOIN += " LEFT Join Name BN on C.NameID = BN.ID ";
            }
            if (arrColumns.IndexOf("FileAs") >= 0)
            {
                strSELECT += "C.FileAs, ";
            }
            if (arrColumns.IndexOf("Address") >= 0)
            {
                // The four address lines are joined with spaces and trimmed at both ends in SQL,
                // giving a single Address column.
                strSELECT += "LTRIM(RTRIM(A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 + ' ' + A.Addr14)) as Address, ";
                // This is the first check to touch strJOIN1, so it is still empty here and the
                // join is added unconditionally.
                strJOIN1 += " Left Join Address A on C.AddrID1 = A.ID ";
            }
            if (arrColumns.IndexOf("City1") >= 0)
            {
                strSELECT += "A.City1, ";
                // The join is added only if no earlier address column has already added it; City1,
                // County1, Country1 and PostCode1 all share the alias A.
                if (strJOIN1 == "") strJOIN1 += "Left Join Address A on C.AddrID1 = A.ID ";
            }
            if (arrColumns.IndexOf("County1") >= 0)
            {
                strSELECT += "A.County1, ";
                if (strJOIN1 == "") strJOIN1 += "Left Join Address A on C.AddrID1 = A.ID ";
            }
            if (arrColumns.IndexOf("Country1") >= 0)
            {
                strSELECT += "A.Country1, ";
                if (strJOIN1 == "") strJOIN1 += "Left Join Address A on C.AddrID1 = A.ID ";
            }
            if (arrColumns.IndexOf("PostCode1") >= 0)
            {
                strSELECT += "A.PostCode1, ";
                if (strJOIN1 == "") strJOIN1 += "Left Join Address A on C.AddrID1 = A.ID ";
            }
            if (arrColumns.IndexOf("Phone1") >= 0)
            {
                strSELECT += "C.Phone1, ";
            }
            if (arrColumns.IndexOf("SkypeID") >= 0)
            {
                strSELECT += "C.SkypeID, ";
            }
            if (arrColumns.IndexOf("FeesBudget") >= 0)
            {
                strSELECT += "C.FeesBudget, ";
            }
            if (arrColumns.IndexOf("WIPBudget") >= 0)
            {
                strSELECT += "C.WIPBudget, ";
            }
            
            // Contact1 and Contact1_Name both read NCON1.Name under different aliases. The CON1
            // and NCON1 joins they need are added once, further down.
            if (arrColumns.IndexOf("Contact1") >= 0)
            {
                strSELECT += "NCON1.Name as Contact1, ";
            }
            // Contact1 fields

            if(arrColumns.IndexOf("Contact1_Name") >= 0)
            {
                strSELECT += "NCON1.Name as Contact1_Name,";
            }
            if (arrColumns.IndexOf("Contact1_Phone1") >= 0)
            {
                strSELECT += "CON1.Phone1 as Contact1_Phone1,";
            }
            if (arrColumns.IndexOf("Contact1_Phone2") >= 0)
            {
                strSELECT += "CON1.Phone2 as Contact1_Phone2,";
            }
            if (arrColumns.IndexOf("Contact1_Mobile1") >= 0)
            {
                strSELECT += "CON1.Mobile1 as Contact1_Mobile1,";
            }
            if (arrColumns.IndexOf("Contact1_Mobile2") >= 0)
            {
                strSELECT += "CON1.Mobile2 as Contact1_Mobile2,";
            }
            if (arrColumns.IndexOf("Contact1_Email1") >= 0)
            {
                strSELECT += "CON1.Email1 as Contact1_Email1,";
            }
            if (arrColumns.IndexOf("Contact1_Email2") >= 0)
            {
                strSELECT += "CON1.Email2 as Contact1_Email2,";
            }
            if (arrColumns.IndexOf("Contact1_Fax") >= 0)
            {
                strSELECT += "CON1.Fax as Contact1_Fax,";
            }
            if (arrColumns.IndexOf("Contact1_Web") >= 0)
            {
                strSELECT += "CON1.Web as Contact1_Web,";
            }
            if (arrColumns.IndexOf("Contact1_Other1") >= 0)
            {
                strSELECT += "CON1.Other1 as Contact1_Other1,";
            }
            if (arrColumns.IndexOf("Contact1_Other2") >= 0)
            {
                strSELECT += "CON1.Other2 as Contact1_Other2,";
            }
            // This condition must name every Contact1 column selected above; a column left out
            // here would refer to CON1 or NCON1 without their joins. The SELECT list and the join
            // text are kept in separate strings, so adding the joins after the columns is fine.
            if (arrColumns.IndexOf("Contact1") >= 0 || arrColumns.IndexOf("Contact1_Name") >= 0 || arrColumns.IndexOf("Contact1_Phone1") >= 0 || arrColumns.IndexOf("Contact1_Phone2") >= 0 || arrColumns.IndexOf("Contact1_Mobile1") >= 0 || arrColumns.IndexOf("Contact1_Mobile2") >= 0 || arrColumns.IndexOf("Contact1_Email1") >= 0 || arrColumns.IndexOf("Contact1_Email2") >= 0 || arrColumns.IndexOf("Contact1_Fax") >= 0 || arrColumns.IndexOf("Contact1_Web") >= 0 || arrColumns.IndexOf("Contact1_Other1") >= 0 || arrColumns.IndexOf("Contact1_Other2") >= 0)
            {
                strJOIN += "Left Join Contact CON1 on C.Contact1ID = CON1.ID ";
                strJOIN += "Left Join Name NCON1 on CON1.NameID = NCON1.ID ";
            }
            
            // Contact 2 fields
            if (arrColumns.IndexOf("Contact2_Name") >= 0)
            {
                strSELECT += "NCON2.Name as Contact2_Name,";
            }
            if (arrColumns.IndexOf("Contact2_Phone1") >= 0)
            {
                strSELECT += "CON2.Phone1 as Contact2_Phone1,";
            }
            if (arrColumns.IndexOf("Contact2_Phone2") >= 0)
            {
                strSELECT += "CON2.Phone2 as Contact2_Phone2,";
            }
            if (arrColumns.IndexOf("Contact2_Mobile1") >= 0)
            {
                strSELECT += "CON2.Mobile1 as Contact2_Mobile1,";
            }
            if (arrColumns.IndexOf("Contact2_Mobile2") >= 0)
            {
                strSELECT += "CON2.Mobile2 as Contact2_Mobile2,";
            }
            if (arrColumns.IndexOf("Contact2_Email1") >= 0)
            {
                strSELECT += "CON2.Email1 as Contact2_Email1,";
            }
            if (arrColumns.IndexOf("Contact2_Email2") >= 0)
            {
                strSELECT += "CON2.Email2 as Contact2_Email2,";
            }
            if (arrColumns.IndexOf("Contact2_Fax") >= 0)
            {
                strSELECT += "CON2.Fax as Contact2_Fax,";
            }
            if (arrColumns.IndexOf("Contact2_Web") >= 0)
            {
                strSELECT += "CON2.Web as Contact2_Web,";
            }
            if (arrColumns.IndexOf("Contact2_Other1") >= 0)
            {
                strSELECT += "CON2.Other1 as Contact2_Other1,";
            }
            if (arrColumns.IndexOf("Contact2_Other2") >= 0)
            {
                strSELECT += "CON2.Other2 as Contact2_Other2,";
            }
            // Same rule as for contact 1, but there is no plain "Contact2" column, so the joins
            // follow only from the Contact2_ names.
            if ( arrColumns.IndexOf("Contact2_Name") >= 0 || arrColumns.IndexOf("Contact2_Phone1") >= 0 || arrColumns.IndexOf("Contact2_Phone2") >= 0 || arrColumns.IndexOf("Contact2_Mobile1") >= 0 || arrColumns.IndexOf("Contact2_Mobile2") >= 0 || arrColumns.IndexOf("Contact2_Email1") >= 0 || arrColumns.IndexOf("Contact2_Email2") >= 0 || arrColumns.IndexOf("Contact2_Fax") >= 0 || arrColumns.IndexOf("Contact2_Web") >= 0 || arrColumns.IndexOf("Contact2_Other1") >= 0 || arrColumns.IndexOf("Contact2_Other2") >= 0)
            {
                strJOIN += "Left Join Contact CON2 on C.Contact2ID = CON2.ID ";
                strJOIN += "Left Join Name NCON2 on CON2.NameID = NCON2.ID ";
            }

            if (arrColumns.IndexOf("ClientType") >= 0)
            {
                strSELECT += "C.ClientType, ";
            }
            if (arrColumns.IndexOf("ParentName") >= 0)
            {
                strSELECT += " PN.Name as ParentName, ";
                // The parent is a second instance of Client under the alias CP, and its name comes
                // from a second Name join, PN.
                strJOIN += "Left Join Client CP on C.ParentID = CP.ID ";
                strJOIN += "Left join Name PN on CP.NameID = PN.ID ";
            }

            // Processing workflow status
            if (arrColumns.IndexOf("WorkflowStatus") >= 0)
            {
                // Cleared before ProcessWorkflowStatus runs, so an earlier call's name is not
                // reused. If it is still empty after the call, the WorkflowStatus column is left
                // out rather than pointing at a missing table.
                strTempTableWorkFlowStatus = "";
                ProcessWorkflowStatus();
                if (strTempTableWorkFlowStatus != "")
                {
                    strSELECT += " CWS.WorkflowStatus, ";
                    // The temporary table's name is placed directly into the SQL text and matched
                    // on ClientID.
                    strJOIN += "Left Join "+ strTempTableWorkFlowStatus +" CWS on CWS.ClientID = C.ID ";
                }
            }
            if (arrColumns.IndexOf("OtherRef") >= 0)
            {
                strSELECT += "C.OtherRef, ";
            }
            if (arrColumns.IndexOf("OtherRef") >= 0)
            {
                strSELECT += "C.OtherRef, ";
            }
            if (arrColumns.IndexOf("Mobile1") >= 0)
            {
                strSELECT += "C.Mobile1, ";
            }
            if (arrColumns.IndexOf("Fax") >= 0)
            {
                strSELECT += "C.Fax, ";
            }
            if (arrColumns.IndexOf("Email1") >= 0)
            {
                strSELECT += "C.Email1, ";
            }
            if (arrColumns.IndexOf("TakeOnDate") >= 0)
            {
                strSELECT += "C.TakeOnDate, ";
            }
            if (arrColumns.IndexOf("BusinessType") >= 0)
            {
                strSELECT += "BT.Description as BusinessType, ";
                strJOIN += "Left Join BusinessType BT on C.BusinessTypeID = BT.ID  ";
            }
            if (arrColumns.IndexOf("YearEnd") >= 0)
            {
                // The value is cast to text and only its first six characters are kept; ARDate
                // below is handled the same way.
                strSELECT += "Left(Cast(C.YearEnd as varchar(255)),6) as YearEnd, ";
            }
            if (arrColumns.IndexOf("ARDate") >= 0)
            {
                strSELECT += "Left(Cast(C.ARDate as varchar(255)),6) as ARDate, ";
            }
            if (arrColumns.IndexOf("FeesBalance") >= 0)
            {
                strSELECT += "C.FeesBalance, ";
            }
            if (arrColumns.IndexOf("WIPBalance") >= 0)
            {
                strSELECT += "C.WIPBalance, ";
            }
            if (arrColumns.IndexOf("Office") >= 0)
            {
                strSELECT += "O.Description as Office, ";
                strJOIN += "Left Join Office O on C.OfficeID = O.ID ";
            }

            // Asking for either Partner or PartnerCode selects both columns from the same Staff
            // join. Manager, LeadStaff and the cost centre pairs below work the same way.
            if (arrColumns.IndexOf("Partner") >= 0 || arrColumns.IndexOf("PartnerCode") >= 0)
            {
                strSELECT += "SP.Name as Partner,SP.Code as PartnerCode, ";
                // Staff is joined up to three times, under the aliases SP, SM and S, for partner,
                // manager and lead staff, so each alias must stay distinct.
                strJOIN += "Left Join Staff SP on C.PartnerID = SP.ID ";
            }
            if (arrColumns.IndexOf("Department") >= 0)
            {
                strSELECT += "D.Description as Department, ";
                strJOIN += "Left Join Department D on C.DeptID = D.ID ";
            }

            if (arrColumns.IndexOf("Manager") >= 0 || arrColumns.IndexOf("ManagerCode") >= 0)
            {
                strSELECT += "SM.Name as Manager,SM.Code as ManagerCode, ";
                strJOIN += "Left Join Staff SM on C.ManagerID = SM.ID ";
            }
            if (arrColumns.IndexOf("LeadStaff") >= 0 || arrColumns.IndexOf("LeadStaffCode") >= 0)
            {
                strSELECT += "S.Name as LeadStaff,S.Code as LeadStaffCode, ";
                strJOIN += "Left Join Staff S on C.LeadStaffID = S.ID ";
            }
            if (arrColumns.IndexOf("ClientStatus") >= 0)
            {
                // No join is added here because the ClientStatus join SC is always appended after
                // these checks.
                strSELECT += "SC.Description as ClientStatus, ";
            }
            if (arrColumns.IndexOf("CategoriesDesc") >= 0)
            {
                strSELECT += "C.CategoriesDesc, ";
            }

            if (arrColumns.IndexOf("RegNo_NI_LLPRegNo_UTR") >= 0)
            {
                strSELECT += "C.RegNo_NI_LLPRegNo_UTR, ";
            }
            if (arrColumns.IndexOf("CTRef_UTR") >= 0)
            {
                strSELECT += "C.CTRef_UTR, ";
            }
            if (arrColumns.IndexOf("VATNumber") >= 0)
            {
                strSELECT += "C.VATNumber, ";
            }
            if (arrColumns.IndexOf("PayeRef") >= 0)
            {
                strSELECT += "C.PayeRef, ";
            }
            if (arrColumns.IndexOf("Unallocated") >= 0)
            {
                strSELECT += "C.Unallocated, ";
            }

            if (arrColumns.IndexOf("Current") >= 0)
            {
                strSELECT += "C.CurrentBal as [Current], ";
            }
            if (arrColumns.IndexOf("Ageing1") >= 0)
            {
                strSELECT += "C.Aged30Days as Ageing1, ";
            }
            if (arrColumns.IndexOf("Ageing2") >= 0)
            {
                strSELECT += "C.Aged60Days as Ageing2, ";
            }
            if (arrColumns.IndexOf("Ageing3") >= 0)
            {
                strSELECT += "C.Aged90Days as Ageing3, ";
            }
            if (arrColumns.IndexOf("Ageing4") >= 0)
            {
                strSELECT += "C.Aged120Days as Ageing4, ";
            }

            if (arrColumns.IndexOf("LastBillDate") >= 0)
            {
                 strSELECT += "C.LastBillDate, ";
            }
            if (arrColumns.IndexOf("LastBillAmount") >= 0)
            {
                 strSELECT += "C.LastBillAmount, ";
            }

            if (arrColumns.IndexOf("CCCode") >= 0 || arrColumns.IndexOf("CCName") >= 0)
            {
                strSELECT += "CC.Code as CCCode, CC.Description as CCName,";
                strJOIN += "Left Join CostCentre CC on C.CostCentreID = CC.ID ";
            }

            // Remove the trailing ","
            strSELECT = strSELECT.Trim();
            // Trim removes the trailing space first, so the last character is the comma; for
            // example, "..., C.WIPBalance, " becomes "..., C.WIPBalance," and then "...,
            // C.WIPBalance". The fixed columns above ensure there is always a comma to remove.
            strSELECT = strSELECT.Substring(0, strSELECT.Length-1);
            // This join is always added because the hide-closed filter below compares
            // SC.Description, even when ClientStatus is not selected.
            strJOIN += " Left Join ClientStatus SC on C.StatusID = SC.ID ";
            strSQL = "";
            // The Address join (strJOIN1) goes last, after all the joins collected in strJOIN.
            strSQL = strSELECT + " From Client C " + strJOIN + strJOIN1;

            // Set filter
            strSQL += " Where C.ID <>0 ";
            // A filter id of zero or less adds no access condition. An access mode that matches
            // none of the names adds nothing either, yet the type check still applies. In Deptwise
            // and Officewise modes the id is a staff id, and that staff member's department or
            // office is looked up from STAFF.
            if (intFilterID > 0)
            {
                if (strAccess == "Staffwise")
                    strSQL += " AND C.LeadStaffID = @FilterID ";
                else if (strAccess == "Managerwise")
                    strSQL += " AND C.ManagerID = @FilterID ";
                else if (strAccess == "Deptwise")
                    strSQL += " AND C.DeptID = (SELECT DEPTID FROM STAFF WHERE ID = @FilterID) ";
                else if (strAccess == "Partnerwise")
                    strSQL += " AND C.PartnerID = @FilterID ";
                else if (strAccess == "Officewise")
                    strSQL += " AND C.OfficeID = (SELECT OFFICEID FROM STAFF WHERE ID = @FilterID) ";

                // The type check is the same in both branches, and an empty strType means clients
                // of every type.
                if (strType != "")
                {
                    strSQL += "And C.ClientType = @ClientType ";
                    bolType = true;
                }
            }
            else {
                // Check the type of client
                if (strType != "")
                {
                    strSQL += "And C.ClientType = @ClientType ";
                    bolType = true;
                }
            }

            // To hide clients based on the client status
            if (GetHideClosedClients() == "Yes")
                strSQL += "AND (SC.Description <> 'Closed' OR SC.Description IS NULL)";

            // Rows come back sorted by client code.
            strSQL += "Order By C.CODE";
            // If another call left the connection open, it is closed here. Fill then opens the
            // closed connection itself and closes it again when done.
            if (sqlConn.State != ConnectionState.Closed)
            {
                sqlConn.Close();
            }
            adapter.SelectCommand = new SqlCommand(strSQL, sqlConn);
            if (intFilterID > 0)
            {
                // Matches the intFilterID > 0 test that decided whether @FilterID could appear in
                // the text.
                adapter.SelectCommand.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
                adapter.SelectCommand.Parameters["@FilterID"].Value = intFilterID;
            }
            if(bolType)
            {
                // bolType is true only when "C.ClientType = @ClientType" was written above.
                adapter.SelectCommand.Parameters.Add(new SqlParameter("@ClientType", SqlDbType.VarChar));
                adapter.SelectCommand.Parameters["@ClientType"].Value = strType;
            }
            try
            {
                // Allows the query up to 300 seconds before timing out.
                adapter.SelectCommand.CommandTimeout = 300;
                adapter.Fill(oDataTable);
            }
            catch (SqlException exSQL)
            {
                // Only SqlException is caught and stored in ErrorMsg. Other exceptions reach the
                // caller, and the finally block still closes the connection.
                ErrorMsg = exSQL.Message.ToString();
            }
            finally
            {
                // The shared connection is closed, not disposed, so later calls can use it again.
                sqlConn.Close();
                adapter.Dispose();
            }
            return oDataTable;
        }

        /// <summary>
        /// Fixed-column counterpart of FetchGridData: it always joins every lookup table, reads the
        /// rows with a data reader and builds a typed table itself. Unlike FetchGridData, its
        /// Deptwise and Officewise modes compare the client's DeptID or OfficeID directly with the
        /// filter id. On a SqlException it sets ErrorMsg and returns null, so callers must check
        /// for null.
        /// </summary>
        public DataTable FetchGridData1(string strType, string strAccess, int intFilterID)
        {
            DataTable oDataTable = new DataTable();
            string strTakeOnDate;
            string strYearEndText;
            string strARDateText;

            // Address lines are merged in SQL as Addr1 and renamed Address in the output table.
            // The WHERE clause is already open, so each condition below starts with And.
            strSQL = "SELECT C.ID, C.RefID, C.AddrID1, C.Code, BN.Name, C.ClientType, C.FileAs, PN.Name as ParentName, C.OtherRef, NCON1.Name as Contact1, C.TakeOnDate, C.BusinessTypeID, C.YearEnd, C.ARDate, C.FeesBalance, C.WIPBalance, ET.Description as EntityType, LTRIM(RTRIM(A.Addr11 + ' ' + A.Addr12 + ' ' + A.Addr13 + ' ' + A.Addr14)) as Addr1, A.City1, A.County1, A.PostCode1, A.Country1, C.Phone1, C.Mobile1, C.Fax, C.SkypeID, C.Email1, BT.Description as BusinessType, O.Description as OfficeDesc, SP.Name as PartnerName, D.Description as DeptDesc, SM.Name as ManagerName, SC.Description as ClientStatus from Client C Left Join Name BN on C.NameID = BN.ID Left Join Contact CON1 on C.Contact1ID = CON1.ID Left Join Name NCON1 on CON1.NameID = NCON1.ID Left Join EntityType ET on C.EntityTypeID = ET.ID Left Join Client CP on C.ParentID = CP.ID Left Join Name PN on CP.NameID = PN.ID Left Join Address A on C.AddrID1 = A.ID Left Join BusinessType BT on C.BusinessTypeID = BT.ID  Left Join Office O on C.OfficeID = O.ID   Left Join Staff SP on C.PartnerID = SP.ID  Left Join Department D on C.DeptID = D.ID  Left Join Staff SM on C.ManagerID = SM.ID  Left Join ClientStatus SC on C.StatusID = SC.ID Where C.ID <> 0 ";

            // Check the type of client
            if (intFilterID > 0)
            {
                // Each condition ends with a space, so the next appended piece stays a separate
                // word.
                if (strAccess == "Staffwise")
                    strSQL += "And C.LeadStaffID = @FilterID ";
                else if (strAccess == "Managerwise")
                    strSQL += "And C.ManagerID = @FilterID ";
                else if (strAccess == "Deptwise")
                    strSQL += "And C.DeptID = @FilterID ";
                else if (strAccess == "Partnerwise")
                    strSQL += "And C.PartnerID = @FilterID ";
                else if (strAccess == "Officewise")
                    strSQL += "And C.OfficeID = @FilterID ";

                // An empty strType adds no type condition, in both branches.
                if (strType != "")
                    strSQL = strSQL + "And C.ClientType = @ClientType ";
            }
            else
            {
                if (strType != "")
                    strSQL = strSQL + "And C.ClientType = @ClientType ";
            }

            // To hide clients based on the client status
            if (GetHideClosedClients() == "Yes")
                strSQL += "AND (SC.Description <> 'Closed' OR SC.Description IS NULL) ";


            strSQL += "Order By C.CODE";

            try
            {
                // sqlComm and oReader are class fields, so this replaces whatever a previous call
                // left in them.
                sqlComm = new SqlCommand(strSQL, sqlConn);
                if (sqlComm.Connection.State != ConnectionState.Closed)
                {
                    sqlComm.Connection.Close();
                }
                if (intFilterID > 0)
                {
                    sqlComm.Parameters.Add(new SqlParameter("@FilterID", SqlDbType.Int));
                    sqlComm.Parameters["@FilterID"].Value = intFilterID;
                }
                // A null strType also passes this test and the condition was written into the SQL
                // for it, so ?? sends an empty string instead, which matches only clients whose
                // type is empty.
                if (strType != "")
                {
                    sqlComm.Parameters.Add(new SqlParameter("@ClientType", SqlDbType.VarChar));
                    sqlComm.Parameters["@ClientType"].Value = strType ?? "";
                }
                // Opened explicitly because ExecuteReader, unlike the adapter's Fill, needs an
                // open connection.
                sqlComm.Connection.Open();
                oReader = sqlComm.ExecuteReader();
                // These 32 columns must stay in the same order as the arguments to Rows.Add below,
                // because values are assigned by position. Balances are typed Double, TakeOnDate
                // is DateTime and everything else is text.
                oDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("RefID", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("AddrID", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Code", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Name", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("FileAs", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Address", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("City1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("County1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Phone1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Contact1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("EntityType", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("ClientType", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("ParentName", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("OtherRef", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("PostCode1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Country1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Mobile1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Fax", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("SkypeID", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Email1", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("TakeOnDate", System.Type.GetType("System.DateTime"));
                oDataTable.Columns.Add("BusinessType", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("YearEnd", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("ARDate", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("FeesBalance", System.Type.GetType("System.Double"));
                oDataTable.Columns.Add("WIPBalance", System.Type.GetType("System.Double"));
                oDataTable.Columns.Add("Office", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Partner", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Department", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("Manager", System.Type.GetType("System.String"));
                oDataTable.Columns.Add("ClientStatus", System.Type.GetType("System.String"));

                // Declared outside the loop but overwritten for every row.
                String Addr1 = "";
                while (oReader.Read())
                {
                    // A NULL balance reads as an empty string through DBNull.ToString, and
                    // ConvertString turns that into 0.
                    double dblWIP = ConvertString(oReader["WIPBalance"].ToString());
                    double dblFees = ConvertString(oReader["FeesBalance"].ToString());
                    try
                    {
                        // Convert.ToDateTime throws on DBNull, so a missing take-on date lands in
                        // the catch and becomes null.
                        strTakeOnDate = System.Convert.ToDateTime(oReader["TakeOnDate"]).ToString();
                    }
                    catch
                    {
                        strTakeOnDate = null;
                    }

                    try
                    {
                        strYearEndText = System.Convert.ToDateTime(oReader["YearEnd"]).ToString();

                        // dtYearEnd is a class field, so it keeps the last row's year end after
                        // the loop.
                        dtYearEnd = System.Convert.ToDateTime(oReader["YearEnd"]);
                        string strMonthName = GetMonthName(dtYearEnd.Month);
                        string strDay = dtYearEnd.Day.ToString();
                        // The suffix depends on the day's last digit; for example, day 31 gives
                        // "31st ", day 22 gives "22nd " and day 30 gives "30th ". The month name
                        // from GetMonthName is then appended after the space.
                        if (strDay.Trim().EndsWith("1"))
                            strDay += "st ";
                        else if (strDay.Trim().EndsWith("2"))
                            strDay += "nd ";
                        else if (strDay.Trim().EndsWith("3"))
                            strDay += "rd ";
                        else
                            strDay += "th ";
                        strYearEndText = strDay + strMonthName;
                    }
                    catch
                    {
                        // A NULL or unconvertible YearEnd leaves the cell empty instead of
                        // stopping the whole load.
                        strYearEndText = null;
                    }

                    try
                    {
                        strARDateText = System.Convert.ToDateTime(oReader["ARDate"]).ToString();

                        // Same day-and-suffix formatting as YearEnd, applied to ARDate and stored
                        // in the dtARDate field.
                        dtARDate = System.Convert.ToDateTime(oReader["ARDate"]);
                        string strMonthName = GetMonthName(dtARDate.Month);
                        string strDay = dtARDate.Day.ToString();
                        if (strDay.Trim().EndsWith("1"))
                            strDay += "st ";
                        else if (strDay.Trim().EndsWith("2"))
                            strDay += "nd ";
                        else if (strDay.Trim().EndsWith("3"))
                            strDay += "rd ";
                        else
                            strDay += "th ";
                        strARDateText = strDay + strMonthName;
                    }
                    catch
                    {
                        strARDateText = null;
                    }

                    // Already trimmed in SQL; trimming again here strips any edges that remain,
                    // for example when some address lines are empty.
                    Addr1 = oReader["Addr1"].ToString().Trim();

                    // Fill the table with data
                    oDataTable.Rows.Add(oReader["ID"].ToString(), oReader["RefID"].ToString(),
                                        oReader["AddrID1"].ToString(), oReader["Code"].ToString(),
                                        oReader["Name"].ToString(), oReader["FileAs"].ToString(),
                                        Addr1.Trim(), oReader["City1"].ToString(),
                                        oReader["County1"].ToString(), oReader["Phone1"].ToString(),
                                        oReader["Contact1"].ToString(), oReader["EntityType"].ToString(),
                                        oReader["ClientType"].ToString(), oReader["ParentName"].ToString(),
                                        oReader["OtherRef"].ToString(), oReader["postCode1"].ToString(),
                                        oReader["Country1"].ToString(), oReader["Mobile1"].ToString(),
                                        oReader["Fax"].ToString(), oReader["SkypeID"].ToString(),
                                        oReader["EMail1"].ToString(), strTakeOnDate, oReader["BusinessType"].ToString(),
                                        strYearEndText, strARDateText, dblFees, dblWIP, oReader["OfficeDesc"].ToString(), 
                                        oReader["PartnerName"].ToString(), oReader["DeptDesc"].ToString(), 
                                        oReader["ManagerName"].ToString(), oReader["ClientStatus"].ToString());
                }
                // This point is reached only on success. Closing the reader before the connection
                // releases the result set first.
                oReader.Close();
                sqlConn.Close();
                sqlComm.Dispose();
            }
            catch (SqlException exSQL)
            {
                // show errors, if any. 
                ErrorMsg = exSQL.Message.ToString();
                // On a SQL error the partly filled table is discarded, and the caller gets null
                // with the message in ErrorMsg.
                sqlConn.Close();
                sqlComm.Dispose();
                return null;
            }
            return oDataTable;
        }


        /// <summary>
        /// Loads every job that has a positive client id and a non-null code, sorted by client id
        /// so that one client's jobs sit next to each other. It has no error handling of its own,
        /// so any exception goes straight to the caller.
        /// </summary>
        public DataTable FetchJobData()
        {
            DataTable oDataTable = new DataTable();

            strSQL = "SELECT J.ID, J.CLIENTID, J.ADDRID1, J.CODE, J.NAME, JC.Description as CATEGORYDESC, O.Description as OFFICEDESC, SP.Name as PARTNERNAME, D.Description as DEPTDESC, SM.Name as MANAGERNAME FROM Job J Left Join JobCategory JC on J.CategoryID = JC.ID Left Join Office O on J.OfficeID = O.ID Left Join Staff SP on J.PartnerID = SP.ID Left Join Department D on J.DeptID = D.ID Left Join Staff SM on J.ManagerID = SM.ID WHERE J.CLIENTID > 0 AND J.CODE IS NOT NULL ORDER BY J.CLIENTID";
            sqlComm = new SqlCommand(strSQL, sqlConn);

            // Closes an open connection left by another call, because it is opened again on the
            // next line.
            if (sqlComm.Connection.State != ConnectionState.Closed)
            {
                sqlComm.Connection.Close();
            }
            sqlComm.Connection.Open();
            oReader = sqlComm.ExecuteReader();
            oDataTable.Columns.Add("ID", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("CLIENTID", System.Type.GetType("System.String"));
            // Output names differ from the query's: ADDRID1 becomes ADDRID, CODE becomes JobCode,
            // NAME becomes JobName and so on. The order must match the Rows.Add arguments.
            oDataTable.Columns.Add("ADDRID", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobCode", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobName", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobCategory", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobOffice", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobPartner", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobDepartment", System.Type.GetType("System.String"));
            oDataTable.Columns.Add("JobManager", System.Type.GetType("System.String"));

            while (oReader.Read())
            {
                // The reader looks up names case-sensitively first and then falls back to a
                // case-insensitive match, which is why "ClientID" finds the CLIENTID column. The
                // same applies to "postCode1" and "EMail1" in FetchGridData1.
                oDataTable.Rows.Add(oReader["ID"].ToString(), oReader["ClientID"].ToString(),
                                    oReader["AddrID1"].ToString(), oReader["Code"].ToString(),
                                    oReader["Name"].ToString(), oReader["CategoryDesc"].ToString(), 
                                    oReader["OfficeDesc"].ToString(), oReader["PartnerName"].ToString(),
                                    oReader["DeptDesc"].ToString(), oReader["ManagerName"].ToString());
            }
            // The reader is closed before the connection, and the command is disposed once the
            // data has been copied into the table.
            oReader.Close();
            sqlComm.Connection.Close();
            sqlComm.Dispose();
            return oDataTable;
        }

        private double ConvertString(string strValue)
        {
            strValue.Trim();
            double dbl = 0;
            if (strValue.Length > 0)
            {
                // Parsed with the current culture, the same culture ToString used when the
                // reader's value was turned into text, so a value like 1234.5 reads back as the
                // same number.
                dbl = System.Convert.ToDouble(strValue);
            }
            return dbl;
        }

    }
}
