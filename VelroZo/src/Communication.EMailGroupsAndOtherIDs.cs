/*
 * Turns comma-separated recipient lists into data. One routine expands group names into the member
 * addresses stored in the EMailGroup table. The other checks each address against job, contact,
 * client and supplier rows, and fills in the job, client and supplier ids and the contact name of
 * a Communication object. Both reopen a connection field before each address and run parameterised
 * queries through the class's command and reader fields. On a failure they store the exception
 * text in strErrMsg with strErrType "System" and move on to the next address rather than throw.
 */
using System;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Communication
    {
        public string DesolveEMailGroup(string strEMailAddresses)
        {
            // An empty list returns an empty string without touching the database.
            if (strEMailAddresses.Length == 0) return "";
            string[] arrAddress = null;
            arrAddress = strEMailAddresses.Split(',');
            string strMail, strEMail, strTmp;
            bool bIsEMailGroup;
            strTmp = "";
            // Blank pieces, such as those from ",," or a trailing comma, are skipped by the length
            // test below.
            foreach (object result in arrAddress)
            {
                strEMail = result.ToString().Trim();
                if (strEMail.Length > 0)
                {
                    try
                    {
                        // The connection is closed if it is open and then opened again for every
                        // entry, so each group query starts on a newly opened connection whatever
                        // state the previous entry left.
                        if (Connection.State == System.Data.ConnectionState.Open)
                            Connection.Close();
                        Connection.Open();
                        // Reset per entry so that the fallback below depends only on whether this
                        // entry's own query returned rows.
                        bIsEMailGroup = false;
                        objCommand = new SqlCommand("Select ContactEMail from EMailGroup where GroupName = @GroupName",
                            Connection);
                        AddCharParameter(objCommand, "@GroupName", strEMail);

                        objReader = objCommand.ExecuteReader();
                        // Each member address is appended with a leading comma. A group whose rows
                        // all have a blank ContactEMail adds nothing yet still counts as a group,
                        // so its name is dropped from the result.
                        while (objReader.Read())
                        {
                            bIsEMailGroup = true;
                            strMail = objReader["ContactEMail"].ToString().Trim();
                            if (strMail.Length > 0)
                                strTmp = strTmp + "," + strMail;
                        }
                        // No matching group row means the entry is treated as a plain address and
                        // passed through unchanged.
                        if (!bIsEMailGroup)
                            strTmp = strTmp + "," + strEMail;
                        objReader.Close();
                        objCommand.Dispose();
                    }
                    catch (Exception err)
                    {
                        // On a failure the error text is kept for the caller and the loop carries
                        // on with the next entry, so this entry contributes only what was appended
                        // before the exception.
                        strErrMsg = err.ToString();
                        strErrType = "System";
                        if (objCommand != null) objCommand.Dispose();
                    }
                }
            }
            // Every piece was appended as "," plus the address, so dropping the first character
            // removes the single leading comma. An input made only of blanks returns an empty
            // string.
            if (strTmp.Length > 0)
                strTmp = strTmp.Substring(1);
            return strTmp;
        }

        private string RemoveBracket(string strEmail)
        {
            string strRet = strEmail;
            try
            {
                // i is one past the bracket so that a missing "(" (IndexOf returns -1) gives 0 and
                // fails the i > 0 test.
                int i = strEmail.IndexOf("(") + 1; 
                int j = strEmail.IndexOf(")");
                if (i > 0 && j > 0)
                {
                    strRet = strEmail.Substring(0, i - 1);
                    strRet = strRet.Trim();
                }
            }
            catch
            {
                //do nothing, take the full email/ entry
            }
            return strRet;
        }

        public Communication SetOtherIDs(string strEMailAddresses, Communication objCommData)
        {
            // An empty list returns the object untouched.
            if (strEMailAddresses.Length == 0)
                return objCommData;
            string[] arrAddress = null;
            arrAddress = strEMailAddresses.Split(',');
            int intAddress;
            string strWeb, strMail;
            int intClientID, intJobID, intSupplierID;
            string strContactName;
            // These working values are set once, not per address, so they keep whatever the
            // previous address left in them.
            intClientID = 0;
            intJobID = 0;
            intSupplierID = 0;
            strContactName = "";
            foreach (object result in arrAddress)
            {
                intAddress = 0;
                strWeb = "";
                // A non-blank address is examined only while at least one of the three ids is
                // zero. The supplier stages run only when ClientID is zero, so once a client is
                // found, later addresses can only add a JobID for that same client.
                if (result.ToString().Trim().Length > 0
                    && (objCommData.JobID == 0 || objCommData.ClientID == 0 || objCommData.SupplierID == 0))
                {
                    strMail = RemoveBracket(result.ToString());
                    intAddress = strMail.IndexOf("@");
                    if (intAddress > 0)
                    {
                        strWeb = strMail.Substring(intAddress + 1);
                        strWeb = "www." + strWeb;                        
                    }                    
                    try
                    {
                        if (objConnection.State == System.Data.ConnectionState.Open)
                            objConnection.Close();
                        objConnection.Open();

                        // If the cleaned address comes back empty, the method returns at once, so
                        // any addresses after it in the list are not examined.
                        strMail = GetEmailAddressOnly(strMail.Trim());
                        if (strMail.Length == 0)
                            return objCommData;

                        // Job stage: only the first matching job row is used. Its job is accepted
                        // when objCommData has no client yet, which also sets the client, or when
                        // its client equals the one already set. With ClientID 7 and a first row
                        // of job 20 under client 9, JobID stays 0.
                        if (objCommData.JobID == 0)
                        {
                            strSQL = "SELECT ID, ClientID from Job Where EMail1 = @EMail1 or EMail2 = @EMail2";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strMail);
                            AddCharParameter(objCommand, "@EMail2", strMail);
                            objReader = objCommand.ExecuteReader();
                            intAddress = 0;
                            while (objReader.Read())
                            {
                                intJobID = Convert.ToInt32(objReader["ID"].ToString());
                                intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
                                if (objCommData.ClientID == intClientID)
                                {
                                    objCommData.JobID = intJobID;                                    
                                }
                                if (objCommData.ClientID == 0)
                                {
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = intJobID;                                    
                                }
                                break;                                
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            // A job was matched, so the name is taken from a client-type contact
                            // with this address on the job's client, if one exists.
                            if (objCommData.JobID > 0)
                            {
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact " +
                                "Inner Join Name On Contact.NameID = Name.ID " +
                                "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strMail);
                                AddCharParameter(objCommand, "@EMail2", strMail);
                                AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    strContactName = objReader["Name"].ToString().Trim();
                                    objCommData.EmailContactName = strContactName;
                                    objCommData.Contact = strContactName;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // No job matched directly, so the address is tried against contacts of
                            // type 'Job', whose REFID is the job id and whose ClientID comes from
                            // the joined job row.
                            if (objCommData.JobID == 0)
                            {
                                strSQL = "SELECT J.ClientID, C.REFID,Name.Name as Name,C.CPosition as Position,DisplayText=Name.Name from Contact C " +
                                "Inner Join Name on Name.ID=C.NameID " +
                                "Left Join Job J on C.REFID = J.ID " +
                                "Where C.Type = 'Job' and (C.EMail1 = @EMail1 or C.EMail2 = @EMail2)";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strMail);
                                AddCharParameter(objCommand, "@EMail2", strMail);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    // A contact whose REFID matches no job gets a null ClientID
                                    // and is skipped, so the first row tied to a real job is the
                                    // one used.
                                    if (objReader["ClientID"] == DBNull.Value) continue;
                                    intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
                                    intJobID = Convert.ToInt32(objReader["REFID"].ToString());
                                    strContactName = objReader["Name"].ToString().Trim();
                                    if (objCommData.ClientID == intClientID)
                                    {
                                        objCommData.JobID = intJobID;
                                    }
                                    if (objCommData.ClientID == 0)
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = intJobID;
                                    }
                                    // The contact name is set from this row even when its job was
                                    // rejected for belonging to another client.
                                    objCommData.EmailContactName = strContactName;
                                    objCommData.Contact = strContactName;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                        }
                        // Client stage, run only when no client is known yet. A contact of an
                        // active client wins at once. The first contact with any other status is
                        // remembered as a fallback, used only if every later client lookup fails.
                        if (objCommData.ClientID == 0)
                        {
                            int intClientIDseconary = 0; string strContactNameSecondary = "";
                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID,CS.Description as Status ";
                            strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                            strSQL += "left join Client C on Contact.RefID=C.ID ";
                            strSQL += "Left Join ClientStatus CS on CS.ID=C.StatusID ";
                            strSQL += "Where Type = 'Client' and (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2)";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strMail);
                            AddCharParameter(objCommand, "@EMail2", strMail);
                            objReader = objCommand.ExecuteReader();
                            intAddress = 0;
                            while (objReader.Read())
                            {
                                // A contact with no matching client or status reads as an empty
                                // status, because DBNull converts to an empty string. It is
                                // therefore treated as not active and can become the fallback.
                                if (objReader["Status"].ToString() != "Active")
                                {
                                    if (intClientIDseconary == 0)
                                    {
                                        intClientIDseconary = Convert.ToInt32(objReader["REFID"].ToString());
                                        strContactNameSecondary = objReader["Name"].ToString().Trim();
                                    }
                                }
                                else
                                {
                                    intClientID = Convert.ToInt32(objReader["REFID"].ToString());
                                    strContactName = objReader["Name"].ToString().Trim();
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    objCommData.EmailContactName = strContactName;
                                    objCommData.Contact = strContactName;
                                    break;
                                }
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            // No active client contact was found, so the Client table is searched
                            // for clients that have this address and an 'Active' status.
                            if (objCommData.ClientID == 0)
                            {
                                bool exist = false;
                                try
                                {
                                    strSQL = "SELECT C.ID as ID,C.ClientType from Client C Left Join ClientStatus CS on CS.ID=C.StatusID Where (C.EMail1 = @EMail1 or C.EMail2 = @EMail2) and CS.Description='Active' Order By C.ClientType,C.ID desc ";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strMail);
                                    AddCharParameter(objCommand, "@EMail2", strMail);
                                    objReader = objCommand.ExecuteReader();
                                    intAddress = 0;
                                    int intClient = 0,intProspect=0,intContact=0;
                                    // Within each ClientType, rows come in descending ID. The
                                    // first 'Client' row ends the loop, so the highest Client id
                                    // wins. 'Prospect' and 'Contact' ids are overwritten on each
                                    // row, leaving the last and lowest id of each type. The choice
                                    // below ranks Client, then Prospect, then Contact.
                                    while (objReader.Read())
                                    {
                                        intClientID = Convert.ToInt32(objReader["ID"].ToString());
                                        if (objReader["ClientType"].ToString() == "Client")
                                        {
                                            intClient = intClientID;
                                            break;
                                        }
                                        else if (objReader["ClientType"].ToString() == "Prospect")
                                            {
                                                intProspect = intClientID;
                                            }
                                        else if (objReader["ClientType"].ToString() == "Contact")
                                                {
                                                    intContact = intClientID;
                                                }
                                        
                                    }
                                    if (intClient > 0)
                                    {
                                        intClientID = intClient;
                                    }
                                    else if (intProspect > 0)
                                    {
                                        intClientID = intProspect;
                                    }
                                    else if (intContact > 0)
                                    {
                                        intClientID = intContact;
                                    }
                                    if (intClientID > 0)
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        exist = true;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();
                                }
                                catch { }
                                // A failure in the active-client query is swallowed and leaves
                                // exist false. The plain client search below then runs instead, as
                                // it also does when no id was chosen.
                                if (!exist)
                                {
                                    // This search ignores status and takes the first client row
                                    // that has the address.
                                    strSQL = "SELECT ID from Client Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strMail);
                                    AddCharParameter(objCommand, "@EMail2", strMail);
                                    objReader = objCommand.ExecuteReader();
                                    intAddress = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = Convert.ToInt32(objReader["ID"].ToString());
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        break;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();
                                }
                            }
                            // Once a client is set, its client-type contact with this address
                            // supplies the name. Without such a contact, the name stays as it was.
                            if (objCommData.ClientID > 0)
                            {
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact " +
                                             "Inner Join Name On Contact.NameID = Name.ID " +
                                             "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strMail);
                                AddCharParameter(objCommand, "@EMail2", strMail);
                                AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    strContactName = objReader["Name"].ToString().Trim();
                                    objCommData.EmailContactName = strContactName;
                                    objCommData.Contact = strContactName;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // Last resort: the remembered non-active contact's client and name.
                            // When no such contact was seen, this writes ClientID 0 and an empty
                            // contact name, overwriting any earlier name.
                            if (objCommData.ClientID == 0)
                            {
                                objCommData.ClientID = intClientIDseconary;
                                objCommData.JobID = 0;
                                objCommData.EmailContactName = strContactNameSecondary;
                                objCommData.Contact = strContactNameSecondary;
                            }
                        }
                        // Supplier stage, run only when neither a supplier nor a client is known.
                        // A supplier-type contact gives both the supplier id (its REFID) and the
                        // name. Failing that, the Supplier table's own email fields give just the
                        // id.
                        if (objCommData.SupplierID == 0 && objCommData.ClientID == 0)
                        {
                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name,Contact.REFID from Contact " +
                            "Inner Join Name On Contact.NameID = Name.ID " +
                            "Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2)";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strMail);
                            AddCharParameter(objCommand, "@EMail2", strMail);
                            objReader = objCommand.ExecuteReader();
                            intAddress = 0;
                            while (objReader.Read())
                            {
                                intSupplierID = Convert.ToInt32(objReader["REFID"].ToString());
                                strContactName = objReader["Name"].ToString().Trim();
                                objCommData.SupplierID = intSupplierID;
                                objCommData.EmailContactName = strContactName;
                                objCommData.Contact = strContactName;
                                break;
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            if (objCommData.SupplierID == 0)
                            {
                                strSQL = "SELECT ID from Supplier Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strMail);
                                AddCharParameter(objCommand, "@EMail2", strMail);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    intSupplierID = Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.SupplierID = intSupplierID;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                        }
                        // Website stage, run only when the address matched no client or supplier.
                        // strWeb is compared exactly with the WEB column of jobs, then clients,
                        // then suppliers. Each comparison takes its first row and is skipped once
                        // an earlier one has set ClientID.
                        if (objCommData.ClientID == 0 && objCommData.SupplierID == 0)                        
                        {
                            if (objCommData.JobID == 0 && strWeb.Length > 0)
                            {
                                strSQL = "SELECT ID, ClientID FROM JOB WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    intClientID = Convert.ToInt32(objReader["ClientID"].ToString());
                                    intJobID = Convert.ToInt32(objReader["ID"].ToString());
                                    // ClientID is zero here, so this first test passes only for a
                                    // job whose ClientID is 0. The second test accepts the job and
                                    // its client.
                                    if (objCommData.ClientID == intClientID)
                                    {
                                        objCommData.JobID = intJobID;
                                    }
                                    if (objCommData.ClientID == 0)
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = intJobID;
                                    }
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            if (objCommData.ClientID == 0 && strWeb.Length > 0)
                            {
                                strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    intClientID = Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            if (objCommData.SupplierID == 0 && strWeb.Length > 0 && objCommData.ClientID == 0)
                            {
                                strSQL = "SELECT ID FROM SUPPLIER WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intAddress = 0;
                                while (objReader.Read())
                                {
                                    intSupplierID = Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.SupplierID = intSupplierID;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        // A failure records the error text, disposes the current command and moves
                        // on to the next address. Any ids already written to objCommData are kept.
                        strErrMsg = err.ToString();
                        strErrType = "System";
                        if (objCommand != null) objCommand.Dispose();
                    }
                }
            }
            return objCommData;
        }
    }
}
