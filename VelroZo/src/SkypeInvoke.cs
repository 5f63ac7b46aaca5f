/*
 * Finds which of three tables (staff, client or supplier) has a row whose SkypeID column equals
 * the SkypeID property, and returns that row's ID and name. The public GetID tries each table in
 * turn through the private overload. The private overload opens its own connection from
 * ConnectionString on every call and releases it before returning. It writes the name it finds
 * into the shared strName field, which the public method then copies into its name argument, so
 * ConnectionString and SkypeID must be set before calling.
 */
using System;
using System.Linq;

namespace VelroZo
{
    public class SkypeInvoke
    {
        private string strconnectionstring = "";
        private string strSkypeID = "";
        /// <summary>
        /// Filled by the private GetID only when it finds an ID; a lookup that finds nothing leaves
        /// the last name found in place.
        /// </summary>
        private string strName = "";

        /// <summary>
        /// set or gets connection string
        /// </summary>
        public string ConnectionString
        {
            get
            {
                return strconnectionstring;
            }
            set
            {
                strconnectionstring = value;
            }
        }
        /// <summary>
        /// set or gets skypeid value
        /// </summary>
        public string SkypeID
        {
            get
            {
                return strSkypeID;
            }
            set
            {
                strSkypeID = value;
            }
        }
        /// <summary>
        /// gets name
        /// </summary>
        public string Name
        {
            get
            {
                return strName;
            }
            set
            {
                strName = value;
            }
        }

        /// <summary>
        /// default constructor
        /// </summary>
        public SkypeInvoke()
        { 
        
        }

        /// <summary>
        /// gets the staffid, client id, or supplier id for the skypeID
        /// </summary>
        /// <param name="id">returns the ID</param>
        /// <returns>true is success else false</returns>
        public bool GetID(ref string type, ref int id, ref string name)
        {
            // Checks staff, then client, then supplier, and stops at the first ID above zero. For
            // example, if staff yields 0 and client yields 12, the outputs become "Client", 12 and
            // the client name, and true is returned. When no table matches, the outputs keep the
            // supplier attempt's values (type "Supplier", id 0 or -1) and false is returned.
            int number = 0;
            //check in staff 
            number = GetID("Staff");
            id = number;
            type = "Staff";
            name = strName;
            if (number > 0)
                return (number > 0);

            //check in client
            number = GetID("Client");
            id = number;
            type = "Client";
            name = strName;
            if (number > 0)
                return (number > 0);

            //check in supplier
            number = GetID("Supplier");
            id = number;
            type = "Supplier";
            name = strName;
            if (number > 0)
                return (number > 0);

            return false;
        }

        /// <param name="type">staff, client, supplier</param>
        /// <returns>returns the id</returns>
        private int GetID(string type)
        {
            string sql = string.Empty;
            int number = 0;

            System.Data.SqlClient.SqlConnection con = null;
            System.Data.SqlClient.SqlCommand scmd = null;

            try
            {
                // A type other than these three leaves sql empty, so executing the command throws
                // and the outer catch returns -1.
                if (type == "Staff") sql = "select ID from staff where SkypeID = @SkypeID";
                if (type == "Client") sql = "select ID from Client where SkypeID = @SkypeID";
                if (type == "Supplier") sql = "select ID from supplier where SkypeID = @SkypeID";


                con = new System.Data.SqlClient.SqlConnection(strconnectionstring);
                con.Open();
                scmd = new System.Data.SqlClient.SqlCommand();
                scmd.CommandText = sql;
                scmd.Connection = con;
                // A null SkypeID is sent as an empty string rather than as NULL.
                scmd.Parameters.AddWithValue("@SkypeID", strSkypeID ?? "");

                object value = scmd.ExecuteScalar();
                try
                {
                    // When no row matches, the result is null, which Convert.ToInt32 turns into 0;
                    // a database NULL or a non-numeric value throws instead and becomes -1.
                    number = Convert.ToInt32(value);
                }
                catch
                {
                    number = -1;
                }
                //get name
                if (number > 0)
                {
                    // The name query reuses the same open connection and command. Staff names come
                    // from the staff table itself, while client and supplier names come from the
                    // Name table through their NameID.
                    if (type == "Staff") sql = "select Name from staff where ID = " + number.ToString() + " ";
                    if (type == "Client") sql = "Select Name from Name where ID in(select NameID from Client where ID=" + number + ") ";
                    if (type == "Supplier") sql = "Select Name from Name where ID in(select NameID from Supplier where ID=" + number + ") ";
                    scmd.CommandText = sql;
                    value = scmd.ExecuteScalar();
                    try
                    {
                        strName = Convert.ToString(value);
                    }
                    catch
                    {
                        strName = "";
                    }
                }
                // The result is the ID when positive, 0 when no row matched, and -1 on any
                // failure.
                return number;
            }
            catch
            {
                return -1;
            }
            finally
            {
                // This runs after either return, so the connection and command are released on
                // every path.
                if (con != null)
                {
                    con.Close();
                    con.Dispose();
                    con = null;
                }
                if (scmd != null)
                {
                    scmd.Dispose();
                    scmd = null;
                }
            }
        }
    }
}
