/*
 * Works out which client, job or supplier a Communication record belongs to. It matches the
 * record's e-mail addresses or mobile numbers against Contact, Client, Supplier and Job rows in
 * SQL Server. Both public methods take a comma-separated list and the Communication to fill, and
 * walk the list one entry at a time. They return the same object with the IDs and contact names
 * they found. An ID that is already non-zero is not looked up again, so the first entry that
 * resolves it wins. Every query runs through the class's shared connection, command, reader and
 * SQL-text fields, and the connection is reopened for each entry. GetTime is a small helper that
 * renders a DateTime as hours and minutes.
 */
using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;



namespace VelroZo
{
    public partial class Communication
    {
        /// <summary>
        /// Matches each e-mail address against records of the kind named by strIndexOn and writes
        /// the found ID, and where possible the contact's name, into objCommData, which is also
        /// returned. "Supplier" fills SupplierID. "Contact", or "Prospect" with boolPostProspectWIP
        /// false, fills ClientID from Client rows of type Contact or Prospect. "Client", or
        /// "Prospect" with boolPostProspectWIP true, fills ClientID from rows of type Client or
        /// Prospect. Any other strIndexOn runs no query. Each branch falls back step by step:
        /// contact, then company row by e-mail, then company by web domain.
        /// </summary>
        public Communication SetOtherIDsForIndexChangeNew(string strEMailAddresses, Communication objCommData, string strIndexOn, bool boolPostProspectWIP)
        {
            // An empty list returns the object untouched; the list must not be null, since Length
            // is read before anything else.
            if (strEMailAddresses.Length == 0) return objCommData;
            
            string[] arrEMailAddresses = null;
            arrEMailAddresses = strEMailAddresses.Split(',');
            int intCnt;
            string strEMailAddress, strWeb;
            int intClientID, intJobID, intSupplierID, intMatchLevel;
            string strContact;

            intClientID = 0;
            intJobID = 0;
            intSupplierID = 0;
            intMatchLevel = 0;
            strContact = "";

            foreach (object R in arrEMailAddresses)
            {
                intCnt = 0;
                strWeb = "";
                // The domain below is taken from RemoveBracket's result, while the blank-entry
                // checks further down test the raw entry R instead.
                strEMailAddress = RemoveBracket(R.ToString());
                // intCnt is reused here as the position of the first "@" and is reset by every
                // query loop below without being read again.
                intCnt = strEMailAddress.IndexOf("@");
                if (intCnt > 0)
                {
                    strWeb = strEMailAddress.Substring(intCnt + 1);
                    strWeb = "www." + strWeb;
                }

                // Supplier lookups: each non-blank entry tries, in order, a supplier contact with
                // this e-mail, a Supplier row with this e-mail, and a Supplier row whose WEB
                // equals the derived domain.
                if (strIndexOn == "Supplier")
                    if (R.ToString().Trim().Length > 0)
                    {

                        try
                        {
                            // The shared connection is closed if open and opened again for every
                            // entry, so each entry's queries start on a freshly opened connection.
                            // The same objConnection, objCommand and objReader fields are reused
                            // by every query in the class.
                            if (objConnection.State == ConnectionState.Open) objConnection.Close();
                            objConnection.Open();

                            // GetEmailAddressOnly reduces the trimmed address to the form the
                            // queries use; an empty result returns at once, so any later addresses
                            // in the list are never tried.
                            strEMailAddress = GetEmailAddressOnly(strEMailAddress.Trim());
                            if (strEMailAddress.Length == 0) return objCommData;

                            // Once SupplierID is non-zero, whether passed in or found for an
                            // earlier address, every later address skips all queries, so the first
                            // address that resolves decides the supplier.
                            if (objCommData.SupplierID == 0)
                            {
                                // Both parameters carry the same address so a contact matches on
                                // either of its two e-mail columns; Position and DisplayText are
                                // selected but only REFID and Name are read.
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name,Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2)";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                objReader = objCommand.ExecuteReader();
                                intCnt = 0;
                                // The loop reads at most one row and breaks; the query has no
                                // ORDER BY, so with several matching contacts the database decides
                                // which one is used.
                                while (objReader.Read())
                                {
                                    // REFID is converted through its string form; a null REFID
                                    // becomes an empty string, which Convert.ToInt32 rejects, and
                                    // the exception ends this entry's supplier lookups in the
                                    // empty catch below.
                                    intSupplierID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContact = objReader["Name"].ToString().Trim();
                                    objCommData.SupplierID = intSupplierID;
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break;
                                }
                                // The reader must be closed before the next command runs on the
                                // same connection, which allows only one open reader at a time
                                // unless multiple active result sets are enabled.
                                objReader.Close();
                                objCommand.Dispose();

                                // Second step, reached only when no supplier contact matched: the
                                // Supplier row's own e-mail columns, which set the ID but leave
                                // the contact names unchanged.
                                if (objCommData.SupplierID == 0)
                                {
                                    //Find the supplier from the wild Supplier Database
                                    strSQL = "SELECT ID from Supplier Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                    AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                    objReader = objCommand.ExecuteReader();
                                    intCnt = 0;
                                    while (objReader.Read())
                                    {
                                        intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                        objCommData.SupplierID = intSupplierID;
                                        break;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();

                                    //Find the supplier from the ClientWeb
                                    if (objCommData.SupplierID == 0 && strWeb.Length > 0)
                                    {
                                        strSQL = "SELECT ID FROM SUPPLIER WHERE WEB = @WEB";
                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@WEB", strWeb);
                                        objReader = objCommand.ExecuteReader();
                                        intCnt = 0;
                                        while (objReader.Read())
                                        {
                                            intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                            objCommData.SupplierID = intSupplierID;
                                            break;
                                        }
                                        objReader.Close();
                                        objCommand.Dispose();
                                        // SupplierID can only be positive here if the web query
                                        // just found it, because this block is entered only while
                                        // it was zero; a contact of that supplier with the same
                                        // address then supplies the name.
                                        if (objCommData.SupplierID > 0)
                                        {
                                            // Contact.RefID = @RefID limits the name to a contact
                                            // belonging to the supplier just found by web domain.
                                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                            objCommand = new SqlCommand(strSQL, objConnection);
                                            AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                            AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                            AddIntParameter(objCommand, "@RefID", objCommData.SupplierID);
                                            objReader = objCommand.ExecuteReader();
                                            intCnt = 0;
                                            while (objReader.Read())
                                            {
                                                strContact = objReader["Name"].ToString().Trim();
                                                objCommData.EmailContactName = strContact;
                                                objCommData.Contact = strContact;
                                                break;
                                            }
                                            objReader.Close();
                                            objCommand.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }


                // Contact and prospect lookups: the entry is matched against contacts whose Client
                // row has ClientType 'Contact', or 'Prospect' when boolPostProspectWIP is false,
                // through four steps that stop once ClientID is set.
                if ((strIndexOn == "Contact") || ((strIndexOn == "Prospect") && (boolPostProspectWIP == false)))
                    if (R.ToString().Trim().Length > 0)
                    {
                        try
                        {
                            // As in the supplier branch, the shared connection is reopened before
                            // this entry's queries.
                            if (objConnection.State == ConnectionState.Open) objConnection.Close();
                            objConnection.Open();

                            // An empty normalized address ends the whole method here too,
                            // returning whatever has been set so far.
                            strEMailAddress = GetEmailAddressOnly(strEMailAddress.Trim());
                            if (strEMailAddress.Length == 0) return objCommData;

                            // Skipped once ClientID is set, so an ID already on objCommData, or
                            // one found for an earlier address, is kept.
                            if (objCommData.ClientID == 0)
                            {
                                // The join condition ends in "and " and is completed by exactly
                                // one of the two appends below, because this branch only runs for
                                // strIndexOn "Contact" or "Prospect"; each append ends with a
                                // space so the next text stays separate.
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Inner Join Client on Client.ID=Contact.RefID and ";
                                if (strIndexOn == "Contact")
                                    strSQL += "Client.ClientType='Contact' ";
                                if (strIndexOn == "Prospect")
                                    strSQL += "Client.ClientType='Prospect' ";

                                // First step: only clients whose ClientStatus description is
                                // 'Active' match, so a contact of an inactive client is left for
                                // the second step.
                                strSQL += " Left Join ClientStatus CS on CS.ID=Client.StatusID ";
                                strSQL += "Where (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2) and  CS.Description='Active'";

                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                objReader = objCommand.ExecuteReader();
                                intCnt = 0;
                                while (objReader.Read())
                                {
                                    // REFID is the Client the contact belongs to, the same row
                                    // joined above on Client.ID.
                                    intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContact = objReader["Name"].ToString().Trim();
                                    objCommData.ClientID = intClientID;
                                    // Every step in this method that sets ClientID also sets JobID
                                    // to 0, so any JobID the object carried is dropped whenever a
                                    // client is matched by e-mail.
                                    objCommData.JobID = 0;
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();

                                // Second step: the same join without the ClientStatus filter, so a
                                // contact of any client of the requested type still resolves.
                                if (objCommData.ClientID == 0)
                                {
                                    //Find the client from the wild Client Database
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Inner Join Client on Client.ID=Contact.RefID and ";
                                    if (strIndexOn == "Contact")
                                        strSQL += "Client.ClientType='Contact' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "Client.ClientType='Prospect' ";
                                    // Without the status join this WHERE follows the ClientType
                                    // condition directly; the trailing space left by the append
                                    // keeps the two apart.
                                    strSQL += "Where (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2)";

                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                    AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                    objReader = objCommand.ExecuteReader();
                                    intCnt = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                        strContact = objReader["Name"].ToString().Trim();
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        objCommData.EmailContactName = strContact;
                                        objCommData.Contact = strContact;
                                        break;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();

                                    // Third step: the Client row's own e-mail columns, limited to
                                    // the same ClientType; it sets the ID but no contact name.
                                    if (objCommData.ClientID == 0)
                                    {
                                        // The trailing "And " is completed by exactly one of the
                                        // ClientType appends below.
                                        strSQL = "SELECT ID from Client Where (EMail1 = @EMail1 or EMail2 = @EMail2) And ";
                                        if (strIndexOn == "Contact")
                                            strSQL += "ClientType='Contact' ";
                                        if (strIndexOn == "Prospect")
                                            strSQL += "ClientType='Prospect' ";

                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                        AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                        objReader = objCommand.ExecuteReader();
                                        intCnt = 0;
                                        while (objReader.Read())
                                        {
                                            intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                            objCommData.ClientID = intClientID;
                                            objCommData.JobID = 0;
                                            break;
                                        }
                                        objReader.Close();
                                        objCommand.Dispose();
                                    }


                                    //Find the client from the ClientWeb
                                    if (objCommData.ClientID == 0 && strWeb.Length > 0)
                                    {
                                        // Fourth step, inside the second step's zero check and run
                                        // after the third: Client.WEB must equal the derived
                                        // domain, limited to the same ClientType.
                                        strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB And ";
                                        if (strIndexOn == "Contact")
                                            strSQL += "ClientType='Contact' ";
                                        if (strIndexOn == "Prospect")
                                            strSQL += "ClientType='Prospect' ";

                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@WEB", strWeb);
                                        objReader = objCommand.ExecuteReader();
                                        intCnt = 0;
                                        while (objReader.Read())
                                        {
                                            intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                            objCommData.ClientID = intClientID;
                                            objCommData.JobID = 0;
                                            break;
                                        }
                                        objReader.Close();
                                        objCommand.Dispose();

                                        // Positive only if the web match just succeeded; a contact
                                        // of that client with this address then supplies the name,
                                        // and if none exists the names stay unchanged.
                                        if (objCommData.ClientID > 0)
                                        {
                                            // This name query filters on Contact.Type 'Client'
                                            // rather than joining Client by type, and RefID ties
                                            // the contact to the client just found.
                                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                            objCommand = new SqlCommand(strSQL, objConnection);
                                            AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                            AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                            AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                            objReader = objCommand.ExecuteReader();
                                            intCnt = 0;
                                            while (objReader.Read())
                                            {
                                                strContact = objReader["Name"].ToString().Trim();
                                                objCommData.EmailContactName = strContact;
                                                objCommData.Contact = strContact;
                                                break;
                                            }
                                            objReader.Close();
                                            objCommand.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
                // Client lookups: the same four steps as the contact branch, restricted to
                // ClientType 'Client', or 'Prospect' when boolPostProspectWIP is true. For a
                // "Prospect" call the flag chooses exactly one of the two client branches.
                if ((strIndexOn == "Client") || ((strIndexOn == "Prospect") && (boolPostProspectWIP == true)))
                    if (R.ToString().Trim().Length > 0)
                    {
                        try
                        {
                            if (objConnection.State == ConnectionState.Open) objConnection.Close();
                            objConnection.Open();

                            strEMailAddress = GetEmailAddressOnly(strEMailAddress.Trim());
                            if (strEMailAddress.Length == 0) return objCommData;

                            // As in the other branches, nothing is queried once ClientID is
                            // non-zero.
                            if (objCommData.ClientID == 0)
                            {
                                // One of the two appends below completes the join, since this
                                // branch only runs for "Client" or "Prospect".
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Inner Join Client on Client.ID=Contact.RefID and ";
                                if (strIndexOn == "Client")
                                    strSQL += "Client.ClientType='Client' ";
                                if (strIndexOn == "Prospect")
                                    strSQL += "Client.ClientType='Prospect' ";

                                strSQL += " Left Join ClientStatus CS on CS.ID=Client.StatusID ";
                                // The first step again requires an 'Active' status; the step below
                                // drops that filter.
                                strSQL += "Where  (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2) and CS.Description='Active' ";

                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                objReader = objCommand.ExecuteReader();
                                intCnt = 0;
                                while (objReader.Read())
                                {
                                    intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContact = objReader["Name"].ToString().Trim();
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();

                                // Fallback when no active contact matched: any contact of a client
                                // of the requested type.
                                if (objCommData.ClientID == 0)
                                {
                                    //Find the client from the wild Client Database
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Inner Join Client on Client.ID=Contact.RefID and ";
                                    if (strIndexOn == "Client")
                                        strSQL += "Client.ClientType='Client' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "Client.ClientType='Prospect' ";
                                    strSQL += "Where  (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2)";

                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                    AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                    objReader = objCommand.ExecuteReader();
                                    intCnt = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                        strContact = objReader["Name"].ToString().Trim();
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        objCommData.EmailContactName = strContact;
                                        objCommData.Contact = strContact;
                                        break;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();

                                    if (objCommData.ClientID == 0)
                                    {
                                        // The ClientType condition carries the Client table
                                        // prefix, which names the only table in this FROM clause.
                                        strSQL = "SELECT ID from Client Where (EMail1 = @EMail1 or EMail2 = @EMail2) And ";
                                        if (strIndexOn == "Client")
                                            strSQL += "Client.ClientType='Client' ";
                                        if (strIndexOn == "Prospect")
                                            strSQL += "Client.ClientType='Prospect' ";
                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                        AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                        objReader = objCommand.ExecuteReader();
                                        intCnt = 0;
                                        while (objReader.Read())
                                        {
                                            intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                            objCommData.ClientID = intClientID;
                                            objCommData.JobID = 0;
                                            break;
                                        }
                                        objReader.Close();
                                        objCommand.Dispose();
                                    }


                                    //Find the client from the ClientWeb
                                    if (objCommData.ClientID == 0 && strWeb.Length > 0)
                                    {
                                        // Web-domain fallback for this branch, with the same
                                        // exact-match and ClientType rules as the contact branch.
                                        strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB And ";
                                        if (strIndexOn == "Client")
                                            strSQL += "Client.ClientType='Client' ";
                                        if (strIndexOn == "Prospect")
                                            strSQL += "Client.ClientType='Prospect' ";
                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@WEB", strWeb);
                                        objReader = objCommand.ExecuteReader();
                                        intCnt = 0;
                                        while (objReader.Read())
                                        {
                                            intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                            objCommData.ClientID = intClientID;
                                            objCommData.JobID = 0;
                                            break;
                                        }
                                        objReader.Close();
                                        objCommand.Dispose();

                                        if (objCommData.ClientID > 0)
                                        {
                                            // Name lookup for a client found only by web domain,
                                            // tied to it through Contact.RefID.
                                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                            objCommand = new SqlCommand(strSQL, objConnection);
                                            AddCharParameter(objCommand, "@EMail1", strEMailAddress);
                                            AddCharParameter(objCommand, "@EMail2", strEMailAddress);
                                            AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                            objReader = objCommand.ExecuteReader();
                                            intCnt = 0;
                                            while (objReader.Read())
                                            {
                                                strContact = objReader["Name"].ToString().Trim();
                                                objCommData.EmailContactName = strContact;
                                                objCommData.Contact = strContact;
                                                break;
                                            }
                                            objReader.Close();
                                            objCommand.Dispose();
                                        }
                                    }
                                }
                            }
                        }
                        catch { }
                    }
            }

            // The same instance that was passed in is returned, changed in place, so the caller's
            // reference and the return value are the same object.
            return objCommData;


        }

        /// <summary>
        /// Matches each mobile number against jobs, job contacts, clients, client contacts,
        /// suppliers and supplier contacts, filling JobID, ClientID and SupplierID on objCommData,
        /// which is returned. It sets no contact names. A caught exception is stored in strErrMsg
        /// and strErrType rather than discarded.
        /// </summary>
        public Communication SetOtherIDForMobile(string strMobileNos, Communication objCommData)
        {
            // An empty list returns the object unchanged; a null list would throw when Length is
            // read.
            if (strMobileNos.Length == 0) return objCommData;

            // Only the whole string is trimmed, so in "0411, 0422" the second entry keeps its
            // leading space and is queried as " 0422".
            strMobileNos = strMobileNos.Trim();
            string[] arrMobileNos = null;
            arrMobileNos = strMobileNos.Split(',');
            string strMobileNo;
            int intClientID;

            foreach (object R in arrMobileNos)
            {
                strMobileNo = R.ToString();
                // An entry does work only while at least one of the three IDs is still 0; once all
                // are set, the remaining entries are passed over.
                if (objCommData.JobID == 0 || objCommData.ClientID == 0 || objCommData.SupplierID == 0)
                {
                    try
                    {
                        // The shared connection is reopened for each entry, as in the e-mail
                        // method.
                        if (objConnection.State == ConnectionState.Open) objConnection.Close();
                        objConnection.Open();
                        // Job lookup runs only while JobID is 0. A job is accepted if it belongs
                        // to the current client, or, when no client is set yet, it brings its
                        // client along with it.
                        if (objCommData.JobID == 0)
                        {
                            strSQL = "SELECT ID, ClientID from Job Where Mobile1 = @Mobile1 or Mobile2 = @Mobile2";
                            objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@Mobile1", strMobileNo);
                            AddCharParameter(objCommand, "@Mobile2", strMobileNo);
                            objReader = objCommand.ExecuteReader();
                            // Only the first returned row is used; with no ORDER BY, the database
                            // decides which job that is when several share the number.
                            if (objReader.Read())
                            {
                                intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                // Example: with ClientID 12, a job row with ClientID 12 and ID 340
                                // sets JobID to 340. A row with ClientID 15 is ignored, leaving
                                // JobID 0 for the contact fallback below.
                                if (objCommData.ClientID == intClientID)
                                {
                                    objCommData.JobID = System.Convert.ToInt32(objReader["ID"].ToString());
                                }
                                // With no client yet, the job's client is adopted together with
                                // the job's ID.
                                if (objCommData.ClientID == 0)
                                {
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = System.Convert.ToInt32(objReader["ID"].ToString());
                                }
                            }
                            objReader.Close();
                            objCommand.Dispose();

                            // Fallback when no job was accepted: a contact of type 'Job' with this
                            // mobile, whose REFID is the job's ID, joined to Job to learn its
                            // client. The same acceptance rule applies.
                            if (objCommData.JobID == 0)
                            {
                                // With the left join, a contact whose REFID matches no Job returns
                                // a null ClientID. Its empty string form makes Convert.ToInt32
                                // throw, so control passes to the catch and this entry's client
                                // and supplier lookups are skipped.
                                strSQL = "SELECT J.ClientID, C.REFID from Contact C Left Join Job J on C.REFID = J.ID Where C.Type = 'Job' and (C.Mobile1 = @Mobile1 or C.Mobile2 = @Mobile2)";
                                objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@Mobile1", strMobileNo);
                                AddCharParameter(objCommand, "@Mobile2", strMobileNo);
                                objReader = objCommand.ExecuteReader();
                                if (objReader.Read())
                                {
                                    intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                    if (objCommData.ClientID == intClientID)
                                    {
                                        objCommData.JobID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    }
                                    if (objCommData.ClientID == 0)
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    }
                                }
                                objReader.Close();
                                objCommand.Dispose();

                            }


                        }
                        // Client lookup runs whenever ClientID is still 0 after the job steps. It
                        // tries the Client row first, then a contact of type 'Client', and clears
                        // JobID when it sets a client.
                        if (objCommData.ClientID == 0)
                        {
                            strSQL = "SELECT ID from Client Where Mobile1 = @Mobile1 or Mobile2 = @Mobile2";
                            objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@Mobile1", strMobileNo);
                            AddCharParameter(objCommand, "@Mobile2", strMobileNo);
                            objReader = objCommand.ExecuteReader();
                            if (objReader.Read())
                            {
                                objCommData.ClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                objCommData.JobID = 0;
                            }
                            objReader.Close();
                            objCommand.Dispose();

                            // Contact fallback: the REFID of a 'Client' contact is the client's
                            // ID.
                            if (objCommData.ClientID == 0)
                            {
                                strSQL = "SELECT REFID from Contact Where Type = 'Client' and (Mobile1 = @Mobile1 or Mobile2 = @Mobile2)";
                                objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@Mobile1", strMobileNo);
                                AddCharParameter(objCommand, "@Mobile2", strMobileNo);
                                objReader = objCommand.ExecuteReader();
                                if (objReader.Read())
                                {
                                    objCommData.ClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    objCommData.JobID = 0;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                        }
                        // Supplier lookup does not depend on the client or job results. It tries
                        // the Supplier row first, then a contact of type 'Supplier', whose REFID
                        // is the supplier's ID.
                        if (objCommData.SupplierID == 0)
                        {
                            strSQL = "SELECT ID from Supplier Where Mobile1 = @Mobile1 or Mobile2 = @Mobile2";
                            objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@Mobile1", strMobileNo);
                            AddCharParameter(objCommand, "@Mobile2", strMobileNo);
                            objReader = objCommand.ExecuteReader();
                            if (objReader.Read()) objCommData.SupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                            objReader.Close();
                            objCommand.Dispose();

                            if (objCommData.SupplierID == 0)
                            {
                                strSQL = "SELECT REFID from Contact Where Type = 'Supplier' and (Mobile1 = @Mobile1 or Mobile2 = @Mobile2)";
                                objCommand = new System.Data.SqlClient.SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@Mobile1", strMobileNo);
                                AddCharParameter(objCommand, "@Mobile2", strMobileNo);
                                objReader = objCommand.ExecuteReader();
                                if (objReader.Read()) objCommData.SupplierID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                objReader.Close();
                                objCommand.Dispose();
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // The full exception text is kept on the object's error fields,
                        // overwriting any earlier error, and the loop goes on to the next number.
                        strErrMsg = e.ToString();
                        strErrType = "System";
                        // Disposes the command held in the shared field at the moment of failure.
                        if (objCommand != null) objCommand.Dispose();
                    }
                }
            }

            // Returns the same instance that was passed in, with whatever IDs were found.
            return objCommData;
        }

        /// <summary>
        /// Formats the time of day on a 24-hour clock: 14:05:30 gives "14:05" and 09:07 gives
        /// "09:07". If formatting throws, the empty string is returned instead.
        /// </summary>
        private string GetTime(System.DateTime DateValue)
        {
            string DateText = "";
            try
            {
                DateText = DateValue.ToString("HH:mm");
            }
            catch
            {
            } return DateText;
        }
    }
}
