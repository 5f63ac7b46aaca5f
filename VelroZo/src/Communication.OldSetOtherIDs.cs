using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
    public partial class Communication
    {
        /// <summary>
        /// Set IDs for other emails
        /// </summary>
        /// <param name="strEMailAddresses">email address</param>
        /// <param name="objCommData">client comm properies</param>
        /// <returns>Comm Object</returns>
        public Communication SetOtherIDsOLD(string strEMailAddresses, Communication objCommData)
        {
            // An empty string returns objCommData untouched, without opening the connection or
            // running any query.
            if (strEMailAddresses.Length == 0) return objCommData;
            string[] strEmailList = null;
            strEmailList = strEMailAddresses.Split(new char[] { ',' });
            int intPos = 0;
            string strWeb = "";
            // These hold values from the most recent row read and are not reset per address; in
            // this method each use assigns them from a row before reading them.
            int intClientID = 0;
            int intJobID = 0;
            int intSupplierID = 0;
            string strContact = "";
            // Entries are typed as object, so each use calls ToString, which for a string gives
            // back the same text.
            foreach (object objOn in strEmailList)
            {
                // intPos and strWeb are reset per address so a domain from an earlier address
                // cannot leak into this one's web lookups.
                intPos = 0;
                strWeb = "";
                // Blank entries are skipped. Once JobID, ClientID and SupplierID are all non-zero,
                // every remaining address is skipped too, so earlier addresses take priority: if
                // the first address fills all three, the second is never queried.
                if (objOn.ToString().Trim().Length > 0 && (objCommData.JobID == 0 || objCommData.ClientID == 0 || objCommData.SupplierID == 0))
                {
                    string strEmailTemp = RemoveBracket(objOn.ToString());
                    // IndexOf gives -1 with no '@' and 0 when the text starts with '@'; both leave
                    // strWeb empty, which turns off every web-domain lookup below.
                    intPos = strEmailTemp.IndexOf("@");
                    if (intPos > 0)
                    {
                        strWeb = strEmailTemp.Substring(intPos + 1);
                        strWeb = "www." + strWeb;
                    }
                    // check database on sender
                    try
                    {
                        // The shared connection is closed if it is open and then opened again for
                        // every address, so each address's queries start from a fresh Open call.
                        if (objConnection.State == ConnectionState.Open) objConnection.Close();
                        objConnection.Open();
                        strEmailTemp = GetEmailAddressOnly(strEmailTemp.Trim());// remove any display text
                        // An address that reduces to nothing ends the whole method at once,
                        // returning whatever earlier addresses set; later list entries are not
                        // looked at.
                        if (strEmailTemp.Length == 0) return objCommData;
                        //-------------------------- Job
                        if (objCommData.JobID == 0)
                        {
                            // The job stage runs only while JobID is zero. The query matches the
                            // address against either of the job's two e-mail columns, and both
                            // parameters carry the same value.
                            strSQL = "SELECT ID, ClientID from Job Where EMail1 = @EMail1 or EMail2 = @EMail2";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                            AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                            objReader = objCommand.ExecuteReader();
                            intPos = 0;
                            // The break below means only the first row is used, and the while form
                            // just copes with an empty result; with no ORDER BY, which matching
                            // job comes first is up to the server.
                            while (objReader.Read())
                            {
                                // A NULL column turns into an empty string through ToString, and
                                // Convert.ToInt32 throws FormatException on it; the catch at the
                                // end of this address then records the error.
                                intJobID = System.Convert.ToInt32(objReader["ID"].ToString());
                                intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                // A job is taken only if it belongs to the client already set, or
                                // when no client is set yet, in which case both IDs are filled.
                                // Example: with ClientID 12, a row ID 40 / ClientID 7 leaves JobID
                                // at 0; with ClientID 0 the same row gives ClientID 7 and JobID
                                // 40.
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

                            // The reader is closed before the next ExecuteReader on the same
                            // connection, which SqlClient requires unless the connection enables
                            // multiple active result sets.
                            objReader.Close();
                            objCommand.Dispose();
                            //------------- Get contact on this job
                            if (objCommData.JobID > 0)
                            {
                                // Once a job is known, looks for a Client-type contact with this
                                // address whose RefID is the job's client, only to fill the
                                // contact name.
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                strSQL += "And Contact.RefID=@RefID";// only for jobs client
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    // The first matching name is trimmed and written to both
                                    // EmailContactName and Contact; with no row, both keep their
                                    // previous values.
                                    strContact = objReader["Name"].ToString().Trim();
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break;
                                }

                                objReader.Close();
                                objCommand.Dispose();
                            }
                            //-----------------------------------------
                            if (objCommData.JobID == 0)
                            {
                                // email was from client
                                strSQL = "SELECT J.ClientID, C.REFID,Name.Name as Name,C.CPosition as Position,DisplayText=Name.Name from Contact C ";
                                strSQL += "Inner Join Name on Name.ID=C.NameID ";
                                strSQL += "Left Join Job J on C.REFID = J.ID Where C.Type = 'Job' and (C.EMail1 = @EMail1 or C.EMail2 = @EMail2)";

                                // Still no job from the job's own columns, so this query looks at
                                // contacts stored against a job (Type 'Job', REFID being the job
                                // ID) and joins Job to learn that job's client.
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    // The left join gives a NULL ClientID when the contact's REFID
                                    // has no job row; such rows are skipped with continue, so the
                                    // next row is tried instead of ending the loop.
                                    if (objReader["ClientID"] == DBNull.Value) continue;
                                    intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                    intJobID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContact = objReader["Name"].ToString().Trim();
                                    // The same client-agreement rule as the first job query
                                    // decides whether the IDs are written.
                                    if (objCommData.ClientID == intClientID)
                                    {
                                        objCommData.JobID = intJobID;
                                    }
                                    if (objCommData.ClientID == 0)
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = intJobID;
                                    }
                                    // The contact name is written even when the job was rejected
                                    // because it belongs to a different client than the one
                                    // already set.
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break; // get first only
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // check for web match
                            if (objCommData.JobID == 0 && strWeb.Length > 0)
                            {
                                strSQL = "SELECT ID, ClientID FROM JOB WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                    intJobID = System.Convert.ToInt32(objReader["ID"].ToString());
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
                                //------------- Get contact on this job
                                if (objCommData.JobID > 0)
                                {
                                    // When a job was found through the web domain, looks up this
                                    // address among the job client's contacts for the contact
                                    // name, as done after the first job query.
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                    strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                    strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                    strSQL += "And Contact.RefID=@RefID";// only for jobs client
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                    AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                    AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                    objReader = objCommand.ExecuteReader();
                                    intPos = 0;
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
                                //-----------------------------------------
                            }
                            //--------------------------
                        }
                        //-------------------------- Client
                        if (objCommData.ClientID == 0)
                        {
                            // The client stage runs when neither the caller nor the job stage set
                            // a client. Every client found in this stage also sets JobID to 0,
                            // even a JobID the caller supplied. This query takes Client-type
                            // contacts with this address, reading REFID as the client ID.
                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                            strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                            strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2)";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                            AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                            objReader = objCommand.ExecuteReader();
                            intPos = 0;
                            while (objReader.Read())
                            {
                                // There is no RefID filter, so any client with such a contact
                                // qualifies, and the first row returned wins.
                                intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                strContact = objReader["Name"].ToString().Trim();
                                objCommData.ClientID = intClientID;
                                objCommData.JobID = 0;
                                objCommData.EmailContactName = strContact;
                                objCommData.Contact = strContact;
                                break; // get first only
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            // No client contact matched, so the Client table's own e-mail columns
                            // are tried next.
                            if (objCommData.ClientID == 0)
                            {
                                strSQL = "SELECT ID from Client Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    break; // get first only
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // check for web match
                            if (objCommData.ClientID == 0 && strWeb.Length > 0)
                            {
                                strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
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

                            //------------- Get main contact on this company
                            if (objCommData.ClientID > 0)
                            {
                                // Reads the contact name for the chosen client. A client found
                                // through the Client table or the web domain gets a name here only
                                // if one of its Client-type contacts also has this address.
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                strSQL += "And Contact.RefID=@RefID";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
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
                            //-----------------------------------------
                        }
                        //------------------------- Supplier
                        if (objCommData.SupplierID == 0)
                        {
                            // The supplier stage does not depend on the job or client results and
                            // runs last, so any supplier contact found here replaces the contact
                            // name written above. REFID of a Supplier-type contact is read as the
                            // supplier ID.
                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name,Contact.REFID ";
                            strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                            strSQL += "Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2)";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                            AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                            objReader = objCommand.ExecuteReader();
                            intPos = 0;
                            while (objReader.Read())
                            {
                                intSupplierID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                strContact = objReader["Name"].ToString().Trim();
                                objCommData.SupplierID = intSupplierID;
                                objCommData.EmailContactName = strContact;
                                objCommData.Contact = strContact;
                                break; // get first only
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            // Falls back to the Supplier table's own e-mail columns. No
                            // contact-name lookup follows this branch; only the web branch below
                            // has one.
                            if (objCommData.SupplierID == 0)
                            {
                                strSQL = "SELECT ID from Supplier Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.SupplierID = intSupplierID;
                                    break; // get first only
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // check for web match
                            if (objCommData.SupplierID == 0 && strWeb.Length > 0)
                            {
                                strSQL = "SELECT ID FROM SUPPLIER WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.SupplierID = intSupplierID;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();

                                //------------- Get contact on this Supplier
                                if (objCommData.SupplierID > 0)
                                {
                                    // Supplier-type contacts for the supplier just found, matched
                                    // on this address and the supplier ID, supply the contact
                                    // name.
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                    strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                    strSQL += "Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                    strSQL += "And Contact.RefID=@RefID";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                    AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                    AddIntParameter(objCommand, "@RefID", objCommData.SupplierID);
                                    objReader = objCommand.ExecuteReader();
                                    intPos = 0;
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
                                //-----------------------------------------
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        // A database or conversion error is written to the class-level error
                        // fields, and the loop moves on to the next address. IDs and names written
                        // before the error stay on objCommData.
                        strErrMsg = ex.ToString();
                        strErrType = "System";
                        if (objCommand != null) objCommand.Dispose();
                    }
                }
            }
            // The caller gets back the same object it passed in, with its fields already changed.
            return objCommData;
        }
        /// <summary>
        /// Runs the same per-address pipeline as SetOtherIDsOLD, with identical job and supplier
        /// stages. Its client stage prefers clients whose status is Active, ranks Client, Prospect
        /// and Contact types, and keeps an inactive match as a last fallback.
        /// </summary>
        public Communication OLDSetOtherIDs(string strEMailAddresses, Communication objCommData)
        {
            // An empty list returns the object as it came in, with no database work.
            if (strEMailAddresses.Length == 0) return objCommData;
            string[] strEmailList = null;
            // Each comma-separated piece is handled as its own address, with spacing and display
            // text removed further down.
            strEmailList = strEMailAddresses.Split(new char[] { ',' });
            int intPos = 0;
            string strWeb = "";
            int intClientID = 0;
            int intJobID = 0;
            int intSupplierID = 0;
            string strContact = "";
            foreach (object objOn in strEmailList)
            {
                intPos = 0;
                strWeb = "";
                // As before, blank entries and any address reached after all three IDs are set are
                // skipped, so the earliest addresses decide the result.
                if (objOn.ToString().Trim().Length > 0 && (objCommData.JobID == 0 || objCommData.ClientID == 0 || objCommData.SupplierID == 0))
                {
                    string strEmailTemp = RemoveBracket(objOn.ToString());
                    intPos = strEmailTemp.IndexOf("@");
                    if (intPos > 0)
                    {
                        strWeb = strEmailTemp.Substring(intPos + 1);
                        strWeb = "www." + strWeb;
                    }
                    // check database on sender
                    try
                    {
                        // The connection is reset for every address that gets this far.
                        if (objConnection.State == ConnectionState.Open) objConnection.Close();
                        objConnection.Open();
                        strEmailTemp = GetEmailAddressOnly(strEmailTemp.Trim());// remove any display text
                        // An empty cleaned address stops the whole method here, and later
                        // addresses are not examined.
                        if (strEmailTemp.Length == 0) return objCommData;
                        //-------------------------- Job
                        if (objCommData.JobID == 0)
                        {
                            // Job stage, only while JobID is zero: the first job whose e-mail
                            // columns match the address is checked against the client already set.
                            strSQL = "SELECT ID, ClientID from Job Where EMail1 = @EMail1 or EMail2 = @EMail2";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                            AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                            objReader = objCommand.ExecuteReader();
                            intPos = 0;
                            while (objReader.Read())
                            {
                                intJobID = System.Convert.ToInt32(objReader["ID"].ToString());
                                intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                // With ClientID 12, a job row for client 12 sets JobID. With
                                // ClientID 0 it sets both IDs. A job of any other client is
                                // ignored.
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
                            //------------- Get contact on this job
                            if (objCommData.JobID > 0)
                            {
                                // A Client-type contact of the job's client with this address
                                // supplies the contact name.
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                strSQL += "And Contact.RefID=@RefID";// only for jobs client
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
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
                            //-----------------------------------------
                            if (objCommData.JobID == 0)
                            {
                                // email was from client
                                strSQL = "SELECT J.ClientID, C.REFID,Name.Name as Name,C.CPosition as Position,DisplayText=Name.Name from Contact C ";
                                strSQL += "Inner Join Name on Name.ID=C.NameID ";
                                strSQL += "Left Join Job J on C.REFID = J.ID Where C.Type = 'Job' and (C.EMail1 = @EMail1 or C.EMail2 = @EMail2)";

                                // Contacts kept against a job (Type 'Job') are tried when the
                                // job's own columns gave nothing, and Job is joined to find that
                                // job's client.
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    // Contacts whose job row is missing come back with a NULL
                                    // ClientID and are passed over for the next row.
                                    if (objReader["ClientID"] == DBNull.Value) continue;
                                    intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                    intJobID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContact = objReader["Name"].ToString().Trim();
                                    if (objCommData.ClientID == intClientID)
                                    {
                                        objCommData.JobID = intJobID;
                                    }
                                    if (objCommData.ClientID == 0)
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = intJobID;
                                    }
                                    // The contact name is set from this row whether or not its job
                                    // was accepted.
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break; // get first only
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // check for web match
                            if (objCommData.JobID == 0 && strWeb.Length > 0)
                            {
                                // Job matched through the WEB column against the derived domain,
                                // under the same client rule.
                                strSQL = "SELECT ID, ClientID FROM JOB WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                    intJobID = System.Convert.ToInt32(objReader["ID"].ToString());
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
                                //------------- Get contact on this job
                                if (objCommData.JobID > 0)
                                {
                                    // The contact name for a job found through the web domain
                                    // comes from the job client's contacts.
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                    strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                    strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                    strSQL += "And Contact.RefID=@RefID";// only for jobs client
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                    AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                    AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                    objReader = objCommand.ExecuteReader();
                                    intPos = 0;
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
                                //-----------------------------------------
                            }
                            //--------------------------
                        }
                        //-------------------------- Client
                        if (objCommData.ClientID == 0)
                        {
                            // The client stage runs only when no client is set. These two hold the
                            // first contact row whose client is not Active, used at the very end
                            // if nothing better turns up.
                            int intHoldLastClientID = 0;
                            string strHoldLastContact = "";
                            // check if the email address is with suspend client

                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID,CS.Description as Status ";
                            strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                            strSQL += "left join Client C on Contact.RefID=C.ID ";
                            strSQL += "Left Join ClientStatus CS on CS.ID=C.StatusID ";
                            strSQL += "Where Type = 'Client' and (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2)";
                                
                            // The left joins keep contacts whose client or status row is missing,
                            // so such contacts still come back here with a NULL Status.
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                            AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                            objReader = objCommand.ExecuteReader();
                            intPos = 0;
                            while (objReader.Read())
                            {
                                // The comparison is exact text. A NULL Status reads as an empty
                                // string, so a contact with a missing client or status counts as
                                // not Active.
                                if (objReader["Status"].ToString() != "Active")
                                {
                                    // Only the first inactive row is held. Later inactive rows are
                                    // ignored, and an Active row further on still wins.
                                    if (intHoldLastClientID == 0)
                                    {
                                        intHoldLastClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                        strHoldLastContact = objReader["Name"].ToString().Trim();
                                    }
                                }
                                else
                                {
                                    // The first contact of an Active client is taken at once: it
                                    // sets the client and contact name, clears JobID and ends the
                                    // loop.
                                    intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContact = objReader["Name"].ToString().Trim();
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    objCommData.EmailContactName = strContact;
                                    objCommData.Contact = strContact;
                                    break; // get first only
                                }
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            // If not client status is active, we need to find anyone with the email address
                            if (objCommData.ClientID == 0)
                            {
                                // blnFound records whether the ranked query on Active clients
                                // produced an ID, which decides whether the unfiltered Client
                                // query runs.
                                bool blnFound = false;
                                // An exception inside this block is caught by the empty catch,
                                // which leaves blnFound false so the unfiltered query below runs.
                                try
                                {
                                    strSQL = "SELECT C.ID as ID,C.ClientType from Client C ";
                                    strSQL += "Left Join ClientStatus CS on CS.ID=C.StatusID ";
                                    // Because CS.Description is tested in the WHERE clause, this
                                    // left join acts like an inner join: clients with no status
                                    // row cannot match. Rows arrive grouped by ClientType, with
                                    // IDs descending within each type.
                                    strSQL += "Where (C.EMail1 = @EMail1 or C.EMail2 = @EMail2) and CS.Description='Active' Order By C.ClientType,C.ID desc ";
                                    
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                    AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                    objReader = objCommand.ExecuteReader();
                                    intPos = 0;
                                    // These hold the best candidate seen for each client type.
                                    int intIfClient = 0;
                                    int intIfProspect = 0;
                                    int intIfContact = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                        // The first Client-type row read ends the loop; given the
                                        // descending ID order, that is the highest-ID Active
                                        // Client-type client.
                                        if (objReader["ClientType"].ToString() == "Client")
                                        {
                                            intIfClient = intClientID;
                                            break;
                                        }
                                        // Prospect and Contact rows do not stop the loop, so each
                                        // variable ends holding the last row of its type read,
                                        // which is the lowest ID of that type.
                                        if (objReader["ClientType"].ToString() == "Prospect")
                                        {
                                            intIfProspect = intClientID;
                                        }
                                        if (objReader["ClientType"].ToString() == "Contact" )
                                        {
                                            intIfContact = intClientID;
                                        }
                                    }
                                    // The ranking is Client, then Prospect, then Contact, whatever
                                    // order the rows came in. Example: rows Contact 30, Contact 25
                                    // and Prospect 18 give intIfContact 25 and intIfProspect 18,
                                    // and 18 is chosen.
                                    if (intIfClient > 0)
                                    {
                                        intClientID = intIfClient;
                                    }
                                    else
                                        if (intIfProspect > 0)
                                        {
                                            intClientID = intIfProspect;
                                        }
                                        else
                                            if (intIfContact > 0) 
                                            {
                                                intClientID = intIfContact;
                                            }

                                    // Only a positive ID is written. Writing it clears JobID and
                                    // sets blnFound, which skips the unfiltered fallback.
                                    if(intClientID > 0 )
                                    {
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        blnFound = true;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();
                                }
                                catch
                                {
                                }
                                //---
                                if (!blnFound)
                                {
                                    // Without the Active filter, the first client whose own e-mail
                                    // columns match is taken.
                                    strSQL = "SELECT ID from Client Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                    AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                    objReader = objCommand.ExecuteReader();
                                    intPos = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        break; // get first only
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();
                                    //---
                                } // end if (!blnFound)
                            }

                            // check for web match
                            if (objCommData.ClientID == 0 && strWeb.Length > 0)
                            {
                                // A client matched through its WEB column against the derived
                                // domain.
                                strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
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

                            //------------- Get main contact on this company
                            if (objCommData.ClientID > 0)
                            {
                                // The contact name for the chosen client is re-read from its
                                // Client-type contacts with this address.
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                strSQL += "Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                strSQL += "And Contact.RefID=@RefID";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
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
                            //-----------------------------------------
                            if (objCommData.ClientID == 0)
                            {
                                // Nothing matched through an Active contact, the Client table or
                                // the web domain, so the held inactive client and its contact name
                                // are used. When nothing was held, this writes 0 and an empty
                                // name, replacing whatever contact name the object had.
                                objCommData.ClientID = intHoldLastClientID;
                                objCommData.JobID = 0;
                                objCommData.EmailContactName = strHoldLastContact;
                                objCommData.Contact = strHoldLastContact;
                            

                            }
                        }
                        //------------------------- Supplier
                        if (objCommData.SupplierID == 0)
                        {
                            // The supplier stage is the same as in SetOtherIDsOLD and runs last,
                            // so a supplier contact's name overrides the job or client name.
                            strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name,Contact.REFID ";
                            strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                            strSQL += "Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2)";
                            objCommand = new SqlCommand(strSQL, objConnection);
                            AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                            AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                            objReader = objCommand.ExecuteReader();
                            intPos = 0;
                            while (objReader.Read())
                            {
                                intSupplierID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                strContact = objReader["Name"].ToString().Trim();
                                objCommData.SupplierID = intSupplierID;
                                objCommData.EmailContactName = strContact;
                                objCommData.Contact = strContact;
                                break; // get first only
                            }
                            objReader.Close();
                            objCommand.Dispose();
                            // No supplier contact matched, so the Supplier table's e-mail columns
                            // are tried. This path looks up no contact name.
                            if (objCommData.SupplierID == 0)
                            {
                                strSQL = "SELECT ID from Supplier Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.SupplierID = intSupplierID;
                                    break; // get first only
                                }
                                objReader.Close();
                                objCommand.Dispose();
                            }
                            // check for web match
                            if (objCommData.SupplierID == 0 && strWeb.Length > 0)
                            {
                                // A supplier matched through its WEB column. Only this path goes
                                // on to look up a supplier contact name.
                                strSQL = "SELECT ID FROM SUPPLIER WHERE WEB = @WEB";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@WEB", strWeb);
                                objReader = objCommand.ExecuteReader();
                                intPos = 0;
                                while (objReader.Read())
                                {
                                    intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                    objCommData.SupplierID = intSupplierID;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();

                                //------------- Get contact on this Supplier
                                if (objCommData.SupplierID > 0)
                                {
                                    // The contact name comes from Supplier-type contacts of that
                                    // supplier that carry this address.
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID ";
                                    strSQL += "from Contact Inner Join Name On Contact.NameID = Name.ID ";
                                    strSQL += "Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2) ";
                                    strSQL += "And Contact.RefID=@RefID";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEmailTemp);
                                    AddCharParameter(objCommand, "@EMail2", strEmailTemp);
                                    AddIntParameter(objCommand, "@RefID", objCommData.SupplierID);
                                    objReader = objCommand.ExecuteReader();
                                    intPos = 0;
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
                                //-----------------------------------------
                            }

                        }

                    }
                    catch (Exception ex)
                    {
                        // Errors for this address go to the class-level error fields, and
                        // processing continues with the next address. Values written before the
                        // error are kept.
                        strErrMsg = ex.ToString();
                        strErrType = "System";
                        if (objCommand != null) objCommand.Dispose();
                    }
                }
            }
            // Returns the same object that was passed in, now updated.
            return objCommData;
        }
    }
}
