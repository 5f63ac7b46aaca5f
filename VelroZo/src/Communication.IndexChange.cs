/*
 * Works out which supplier, client or prospect, and job, a communication belongs to from a
 * comma-separated list of email addresses, and writes SupplierID, ClientID, JobID, Contact and
 * EmailContactName onto the Communication object passed in. Each address is tried in turn against
 * the database. strIndexOn picks one of three search paths, and boolPostProspectWIP sends
 * prospects either down the contact-style path or down the job-style path. Within a path, lookups
 * run from the most specific match (a contact's own email) to the broadest (the web address built
 * from the email domain), and each later step runs only while the ID it would set is still zero.
 * The class's shared connection, command, reader and SQL string fields carry every query, and the
 * same object comes back holding whatever was found.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace VelroZo
{
    public partial class Communication
    {
        #region Methods

        #region SetOtherIDsForIndexChange
        /// <summary>
        /// This is used by the defailt validator to get the corrosspond Client/Job/Supplier ID from the EMail... Hence make sure strIndexOn is correctly set
        /// </summary>
        public Communication SetOtherIDsForIndexChange(string strEMailAddresses, Communication objCommData, string strIndexOn, bool boolPostProspectWIP)
        {
            // An empty list returns the object untouched, without opening the connection.
            if(strEMailAddresses.Length == 0)
                return objCommData;

            string [] EMails=null;
            // Separate email addresses.
            EMails=strEMailAddresses.Split(',');
            int intCount,intCodeLocation;
            intCount=0;
            int intSupplierID=0;
            int intClientID = 0;
            int intJobID = 0;
            string strContactName = "";
            string strEMailDomain,strEMail;

            strEMailDomain = "";
            // Every address goes through the same steps. Each search path first checks that its
            // target ID is still zero, so the first address that yields a match fixes the IDs.
            // Later addresses can only fill gaps, such as a missing job on the client path, or are
            // skipped entirely.
            foreach(Object obj in EMails)
            {
                intCodeLocation=0;
                strEMailDomain = "";
                strEMail = RemoveBracket(obj.ToString());
                intCodeLocation = strEMail.IndexOf("@");
                if (intCodeLocation > 0)
                {
                    strEMailDomain = strEMail.Substring(intCodeLocation + 1);
                    strEMailDomain = "www." + strEMailDomain;
                }

                // Supplier path: it runs only for a non-blank entry while no supplier has been
                // set, either by the caller or by an earlier address.
                if (strIndexOn == "Supplier")
                   if (obj.ToString().Trim().Length > 0 && objCommData.SupplierID == 0)
                   {
                       // Any exception raised by the lookups in this block is caught and discarded
                       // by the empty catch. The IDs already written stay as they are and the loop
                       // moves on to the next address.
                       try
                       {
                           // The shared connection is closed if it is already open and then opened
                           // again, so each address starts its queries on a freshly opened
                           // connection.
                           if (objConnection.State == ConnectionState.Open) objConnection.Close();
                           objConnection.Open();

                           // The address is cut down again with GetEmailAddressOnly. If nothing is
                           // left, the method returns at once, so any addresses after this one in
                           // the list are never tried.
                           strEMail = GetEmailAddressOnly(strEMail.Trim());
                           if (strEMail.Length == 0) return objCommData;

                           // Get Supplier id.
                           if (objCommData.SupplierID == 0)
                           {
                               //Try Contact First
                               strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name,Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2)";
                               // Step one looks for a Supplier-type contact whose EMail1 or EMail2
                               // equals the address. That contact's REFID becomes the supplier ID,
                               // and its trimmed name fills both Contact and EmailContactName. The
                               // loop breaks after one read, so only the first returned row counts
                               // when several contacts share the address.
                               objCommand = new SqlCommand(strSQL, objConnection);
                               AddCharParameter(objCommand, "@EMail1", strEMail);
                               AddCharParameter(objCommand, "@EMail2", strEMail);
                               objReader = objCommand.ExecuteReader();
                               intCount = 0;
                               while (objReader.Read())
                               {
                                   intSupplierID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                   strContactName = objReader["Name"].ToString().Trim();
                                   objCommData.SupplierID = intSupplierID;
                                   objCommData.EmailContactName = strContactName;
                                   objCommData.Contact = strContactName;
                                   break;
                               }
                               // The reader and command are released before the next query assigns
                               // new ones to the same shared fields.
                               objReader.Close();
                               objCommand.Dispose();

                               if (objCommData.SupplierID == 0)
                               {
                                   // Step two checks the supplier record's own two email columns
                                   // and takes the first matching ID. No contact name is set by
                                   // this step.
                                   strSQL = "SELECT ID from Supplier Where EMail1 = @EMail1 or EMail2 = @EMail2";
                                   objCommand = new SqlCommand(strSQL, objConnection);
                                   AddCharParameter(objCommand, "@EMail1", strEMail);
                                   AddCharParameter(objCommand, "@EMail2", strEMail);
                                   objReader = objCommand.ExecuteReader();
                                   intCount = 0;
                                   while (objReader.Read())
                                   {
                                       intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                       objCommData.SupplierID = intSupplierID;
                                       break;
                                   }
                                   objReader.Close();
                                   objCommand.Dispose();
                               }

                               if (objCommData.SupplierID == 0 && strEMailDomain.Length > 0)
                               {
                                   strSQL = "SELECT ID FROM SUPPLIER WHERE WEB = @WEB";
                                   objCommand = new SqlCommand(strSQL, objConnection);
                                   AddCharParameter(objCommand, "@WEB", strEMailDomain);
                                   objReader = objCommand.ExecuteReader();
                                   intCount = 0;
                                   while (objReader.Read())
                                   {
                                       intSupplierID = System.Convert.ToInt32(objReader["ID"].ToString());
                                       objCommData.SupplierID = intSupplierID;
                                       break;
                                   }
                                   objReader.Close();
                                   objCommand.Dispose();
                                   
                                   // Check if web address matched to perticular supplier then check if email exists get its contact
                                   if (objCommData.SupplierID > 0)
                                   {
                                       //Try Supplier Contact with valid Supplier ID
                                       strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Supplier' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                       // With the supplier now fixed by its web address, the
                                       // contact name is searched only among that supplier's
                                       // contacts, because RefID is bound to the new SupplierID.
                                       // The supplier ID stays set even when no contact row
                                       // matches, leaving Contact and EmailContactName as they
                                       // were.
                                       objCommand = new SqlCommand(strSQL, objConnection);
                                       AddCharParameter(objCommand, "@EMail1", strEMail);
                                       AddCharParameter(objCommand, "@EMail2", strEMail);
                                       AddIntParameter(objCommand, "@RefID", objCommData.SupplierID);
                                       objReader = objCommand.ExecuteReader();
                                       intCount = 0;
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
                               }
                           }
                       }
                       catch { ;}
                   }


                // Contact path, also used for prospects before the post-WIP stage: it runs while
                // ClientID is zero. Its three steps match the supplier path, but each query also
                // filters on the client's ClientType, which must equal the index kind.
                if (strIndexOn == "Contact" || (strIndexOn == "Prospect" && !boolPostProspectWIP ))
                    if (obj.ToString().Trim().Length > 0 && objCommData.ClientID == 0)
                    {
                        try
                        {
                            if (objConnection.State == ConnectionState.Open) objConnection.Close();
                            objConnection.Open();

                            strEMail = GetEmailAddressOnly(strEMail.Trim());
                            if (strEMail.Length == 0) return objCommData;

                            // Get Contact id and Client id.
                            if (objCommData.ClientID == 0)
                            {
                                //Try Contact First
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Inner Join Client on Client.ID=Contact.RefID and ";
                                // The ClientType filter is added to the join condition rather than
                                // the WHERE clause. With strIndexOn 'Contact' the join gets
                                // Client.ClientType='Contact'; with 'Prospect' it gets
                                // Client.ClientType='Prospect'.
                                if (strIndexOn == "Contact")
                                    strSQL += "Client.ClientType='Contact' ";
                                if (strIndexOn == "Prospect")
                                    strSQL += "Client.ClientType='Prospect' ";
                                
                                strSQL += "Where (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2)";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEMail);
                                AddCharParameter(objCommand, "@EMail2", strEMail);
                                objReader = objCommand.ExecuteReader();
                                intCount = 0;
                                while (objReader.Read())
                                {
                                    // The matched contact's REFID is taken as the client ID. JobID
                                    // is cleared because a match at client level carries no job.
                                    intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContactName = objReader["Name"].ToString().Trim();
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    objCommData.EmailContactName = strContactName;
                                    objCommData.Contact = strContactName;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();

                                if (objCommData.ClientID == 0)
                                {
                                    // Step two compares against the client record's own email
                                    // columns, with the same ClientType filter appended after the
                                    // trailing 'And '.
                                    strSQL = "SELECT ID from Client Where (EMail1 = @EMail1 or EMail2 = @EMail2) And ";
                                    if (strIndexOn == "Contact")
                                        strSQL += "ClientType='Contact' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "ClientType='Prospect' ";

                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMail);
                                    AddCharParameter(objCommand, "@EMail2", strEMail);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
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

                                if (objCommData.ClientID == 0 && strEMailDomain.Length > 0)
                                {
                                    // Step three is the web-address match on the client table.
                                    // Like the other client-level matches, it clears JobID.
                                    strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB And ";
                                    if (strIndexOn == "Contact")
                                        strSQL += "ClientType='Contact' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "ClientType='Prospect' ";

                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@WEB", strEMailDomain);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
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
                                        //Try Client Contact First with valid Client ID
                                        strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                        // This name lookup filters on Type = 'Client' and RefID
                                        // equal to the found client. No ClientType filter is
                                        // needed because the client is already fixed by its ID.
                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@EMail1", strEMail);
                                        AddCharParameter(objCommand, "@EMail2", strEMail);
                                        AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                        objReader = objCommand.ExecuteReader();
                                        intCount = 0;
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
                                }
                            }
                        }
                        catch { ;}
                    }

                // Client path, also used for prospects once boolPostProspectWIP is true. It runs
                // while either JobID or ClientID is zero, so a later address can add a job to a
                // client found by an earlier one. The job searches come first, and the client-only
                // searches at the end run only if still no client is known.
                if ((strIndexOn == "Client" || (strIndexOn == "Prospect" && boolPostProspectWIP)) )
                    if (obj.ToString().Trim().Length > 0 && (objCommData.JobID == 0 || objCommData.ClientID == 0))
                    {
                        try
                        {
                            if (objConnection.State == ConnectionState.Open) objConnection.Close();
                            objConnection.Open();

                            strEMail = GetEmailAddressOnly(strEMail.Trim());
                            if (strEMail.Length == 0) return objCommData;


                            // Get Contact id and Client id.
                            if (objCommData.JobID == 0)
                            {
                                // Job step one looks for a job whose own EMail1 or EMail2 matches,
                                // limited to clients of the indexed type ('Client' or 'Prospect').
                                strSQL = "SELECT Job.ID, Job.ClientID from Job inner join Client on Client.ID=Job.ClientID And ";
                                if (strIndexOn == "Client")
                                    strSQL += "Client.ClientType='Client' ";
                                if (strIndexOn == "Prospect")
                                    strSQL += "Client.ClientType='Prospect' ";
                                
                                strSQL += "Where (Job.EMail1 = @EMail1 or Job.EMail2 = @EMail2) ";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEMail);
                                AddCharParameter(objCommand, "@EMail2", strEMail);
                                objReader = objCommand.ExecuteReader();
                                intCount = 0;
                                while (objReader.Read())
                                {
                                    intJobID = System.Convert.ToInt32(objReader["ID"].ToString());
                                    intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                    // A job under the client already set only adds the JobID. When
                                    // no client is set yet, both IDs are taken from the row. A job
                                    // under a different client is ignored, so the earlier client
                                    // wins. Example: with ClientID 12 already set, a row of Job 40
                                    // / Client 12 sets JobID 40, while a row of Job 41 / Client 15
                                    // changes nothing.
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

                                if (objCommData.JobID > 0)
                                {//Try Client Contact First
                                    // Once a job is known, the contact name is searched among the
                                    // Client-type contacts of that job's client. RefID is bound to
                                    // ClientID, not to the job ID.
                                    strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMail);
                                    AddCharParameter(objCommand, "@EMail2", strEMail);
                                    AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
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


                                if (objCommData.JobID == 0)
                                {
                                    // Job step two looks for a Job-type contact whose email
                                    // matches. Here the contact's REFID is the job ID, and the
                                    // joined job supplies the ClientID. The same rule as above
                                    // decides which IDs are set. Contact and EmailContactName are
                                    // written from this row even when its client differs from the
                                    // one already set and the IDs are left unchanged.
                                    strSQL = "SELECT J.ClientID, C.REFID,Name.Name as Name,C.CPosition as Position,DisplayText=Name.Name from Contact C Inner Join Name on Name.ID=C.NameID Left Join Job J on C.REFID = J.ID Inner Join Client Cl on J.ClientID=Cl.ID And ";
                                    if (strIndexOn == "Client")
                                        strSQL += "Cl.ClientType='Client' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "Cl.ClientType='Prospect' ";

                                    strSQL += "Where C.Type = 'Job' and (C.EMail1 = @EMail1 or C.EMail2 = @EMail2)";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMail);
                                    AddCharParameter(objCommand, "@EMail2", strEMail);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = System.Convert.ToInt32(objReader["ClientID"].ToString());
                                        intJobID = System.Convert.ToInt32(objReader["REFID"].ToString());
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
                                        objCommData.EmailContactName = strContactName;
                                        objCommData.Contact = strContactName;
                                        break;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();
                                }



                                if (objCommData.JobID == 0 && strEMailDomain.Length > 0)
                                {
                                    strSQL = "SELECT Job.ID, Job.ClientID FROM JOB Inner Join Client on Client.ID=Job.ClientID and ";
                                    if (strIndexOn == "Client")
                                        strSQL += "Client.ClientType='Client' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "Client.ClientType='Prospect' ";

                                    strSQL += "WHERE Job.WEB = @WEB ";
                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@WEB", strEMailDomain);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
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

                                    // Check if web address matched to perticular Client then check if email exists get its contact
                                    if (objCommData.JobID > 0)
                                    {
                                        //Try Client Contact First with valid Client ID
                                        strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                        // A job found by its web address gets its contact name
                                        // from the Client-type contacts of that job's client,
                                        // matched on the full email address.
                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@EMail1", strEMail);
                                        AddCharParameter(objCommand, "@EMail2", strEMail);
                                        AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                        objReader = objCommand.ExecuteReader();
                                        intCount = 0;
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
                                }
                            }

                            // Client fallback, used when none of the job searches supplied a
                            // client. It repeats the contact, client-email and web-address steps
                            // of the contact path, with ClientType taken from strIndexOn. Every
                            // match here resets JobID to zero.
                            if (objCommData.ClientID == 0)
                            {
                                strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Inner Join Client on Client.ID=Contact.RefID and ";
                                if (strIndexOn == "Client")
                                    strSQL += "Client.ClientType='Client' ";
                                if (strIndexOn == "Prospect")
                                    strSQL += "Client.ClientType='Prospect' ";

                                strSQL += "Where  (Contact.EMail1 = @EMail1 or Contact.EMail2 = @EMail2)";
                                objCommand = new SqlCommand(strSQL, objConnection);
                                AddCharParameter(objCommand, "@EMail1", strEMail);
                                AddCharParameter(objCommand, "@EMail2", strEMail);
                                objReader = objCommand.ExecuteReader();
                                intCount = 0;
                                while (objReader.Read())
                                {
                                    // REFID of the matching contact becomes the client ID, and the
                                    // contact's trimmed name fills both name fields.
                                    intClientID = System.Convert.ToInt32(objReader["REFID"].ToString());
                                    strContactName = objReader["Name"].ToString().Trim();
                                    objCommData.ClientID = intClientID;
                                    objCommData.JobID = 0;
                                    objCommData.EmailContactName = strContactName;
                                    objCommData.Contact = strContactName;
                                    break;
                                }
                                objReader.Close();
                                objCommand.Dispose();

                                if (objCommData.ClientID == 0)
                                {
                                    // The client record's own email columns are checked next,
                                    // restricted to the indexed ClientType.
                                    strSQL = "SELECT ID from Client Where (EMail1 = @EMail1 or EMail2 = @EMail2) And ";
                                    if (strIndexOn == "Client")
                                        strSQL += "Client.ClientType='Client' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "Client.ClientType='Prospect' ";

                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@EMail1", strEMail);
                                    AddCharParameter(objCommand, "@EMail2", strEMail);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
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

                                if (objCommData.ClientID == 0 && strEMailDomain.Length > 0)
                                {
                                    strSQL = "SELECT ID FROM CLIENT WHERE WEB = @WEB And ";
                                    if (strIndexOn == "Client")
                                        strSQL += "Client.ClientType='Client' ";
                                    if (strIndexOn == "Prospect")
                                        strSQL += "Client.ClientType='Prospect' ";

                                    objCommand = new SqlCommand(strSQL, objConnection);
                                    AddCharParameter(objCommand, "@WEB", strEMailDomain);
                                    objReader = objCommand.ExecuteReader();
                                    intCount = 0;
                                    while (objReader.Read())
                                    {
                                        intClientID = System.Convert.ToInt32(objReader["ID"].ToString());
                                        objCommData.ClientID = intClientID;
                                        objCommData.JobID = 0;
                                        break;
                                    }
                                    objReader.Close();
                                    objCommand.Dispose();

                                    // Check if web address matched to perticular Client then check if email exists get its contact
                                    if (objCommData.ClientID > 0)
                                    {
                                        //Try Client Contact First with valid Client ID
                                        strSQL = "SELECT Name.Name as Name,Contact.CPosition as Position,DisplayText=Name.Name, Contact.REFID from Contact Inner Join Name On Contact.NameID = Name.ID Where Type = 'Client' and (EMail1 = @EMail1 or EMail2 = @EMail2) And Contact.RefID=@RefID";
                                        // A contact name is filled in only when one of the
                                        // web-matched client's own Client-type contacts carries
                                        // this exact email.
                                        objCommand = new SqlCommand(strSQL, objConnection);
                                        AddCharParameter(objCommand, "@EMail1", strEMail);
                                        AddCharParameter(objCommand, "@EMail2", strEMail);
                                        AddIntParameter(objCommand, "@RefID", objCommData.ClientID);
                                        objReader = objCommand.ExecuteReader();
                                        intCount = 0;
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
                                }
                            }
                        }
                        catch { ;}
                    }
            }
            // Reached once every address has been tried, unless an empty cleaned address caused an
            // early return. The object passed in is modified in place and returned, so the
            // caller's reference and the return value are the same instance.
            return objCommData;
        }
        #endregion SetOtherIDsForIndexChange
        #endregion
    }
}
