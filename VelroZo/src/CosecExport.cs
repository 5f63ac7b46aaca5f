/*
 * Writes lookup values, company records and addresses into an OLE DB database, and reads back
 * single field values, existence checks and a company-count limit. Each method that touches the
 * database builds its own OleDbConnection from the string set through the connection property and
 * opens it for its own statements, so that property must be set before any such call. Insert
 * methods bind values to positional ? placeholders in the order they are added, and send null
 * strings as "". Foreign IDs for companies, addresses and other addresses arrive as text and are
 * turned into integers by CosecId before binding.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.OleDb;

namespace VelroZo
{
    public class CosecExport
    {

        #region Variables

        /// <summary>
        /// OLE DB connection string, written only through the connection property; every database
        /// method creates a new OleDbConnection from it, so an unset value fails at the first Open.
        /// </summary>
        private string sConnection;
        /// <summary>
        /// Registered company limit, filled only by IsMaxCoRegistrationReached; it stays 0 until
        /// that method finds a row, and is set to 0 when the stored limit is NULL.
        /// </summary>
        private int intMaxCompanies;

        #endregion

        public CosecExport()
        {
        }

        #region Get/Set
        public string connection
        {
            // Write-only: nothing in the class reads the connection string back out.
            set { sConnection = value; }
        }

        /// <summary>
        /// Read after IsMaxCoRegistrationReached to get the limit it compared against.
        /// </summary>
        public int MaxCompanies
        {
            get { return intMaxCompanies; }
            set { intMaxCompanies = value; }
        }
        #endregion

        //Method used to get table values on requires table field name,Condition for selecting value and caliing tablename
        public string GetCosecFldValue1(string TableName, string FieldName, string Condition)
        {
            // Stays "" when no row matches the condition.
            string strID = "";
            OleDbConnection cn = new OleDbConnection(sConnection);

            // The field, table and condition are placed into the SQL text exactly as given, so
            // Condition must be a complete predicate in the database's dialect. For example,
            // ("towns", "ID", "town = 'Leeds'") gives "Select ID AS FldName FROM towns  Where town
            // = 'Leeds'". The fixed alias FldName lets the read below work for whichever column
            // was requested.
            string strSQL = "Select " + FieldName + " AS FldName FROM " + TableName + "  Where " + Condition;

            OleDbDataReader rsLocate = null; ;
            OleDbCommand cm = new OleDbCommand(strSQL, cn);
            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                rsLocate = cm.ExecuteReader();
                // Only the first matching row is used; any further rows are ignored.
                if (rsLocate.Read())
                {

                    // A NULL field is DBNull, whose ToString is "", so NULL and no-match give the
                    // same result.
                    strID = rsLocate["FldName"].ToString();
                }
            }
            finally
            {
                // The reader is still null when ExecuteReader itself threw, hence the check before
                // Close.
                if (rsLocate != null)
                    rsLocate.Close();
                cn.Close();
            }
            return strID;


        }

        //Method used to maintain the requires value for companytype on Cosec export from Relate+
        public string MapCosecValue(string strEntitytype)
        {

            // Matches are exact and case-sensitive. For example, "Company Limited By Shares"
            // becomes "Private company limited by shares", while "company limited by shares" or
            // null falls through to "".
            if (strEntitytype == "Company Limited By Shares")
                strEntitytype = "Private company limited by shares";
            else if (strEntitytype == "Company Limited By Guarantee")
                strEntitytype = "Private company limited by guarantee exempt under section 30";
            else if (strEntitytype == "Partnership")
                strEntitytype = "Partnership";
            else if (strEntitytype == "Sole Trader")
                strEntitytype = "Sole Trader";
            else
                strEntitytype = "";

            return strEntitytype;
        }

        //Method used to insert Cosec database companytype table for companytypes
        public bool InsertCosecCompanyType(string strCompanyType)
        {
            OleDbConnection cn = new OleDbConnection(sConnection);

            // Only the companytype column is supplied; the single ? receives the one parameter
            // added below.
            string strSQL = "insert into companytypes (companytype)values(?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            // A null type is stored as an empty string rather than NULL.
            cmdInsert.Parameters.AddWithValue("?", strCompanyType ?? "");

            if (cn.State != ConnectionState.Closed)
                cn.Close();

            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.CommandText = "select * from companytypes";
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }

            // True is returned whenever no exception occurs. A failed insert propagates as an
            // exception after the finally block has closed the connection.
            return true;
        }

        //Method used to insert Cosec database companystatus table for companystatus
        public bool InsertCosecCompanyStatus(string strCompanyStatus)
        {
            OleDbConnection cn = new OleDbConnection(sConnection);

            // Same sequence as InsertCosecCompanyType, against the companystatus table and column.
            string strSQL = "insert into companystatus (companystatus)values(?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            cmdInsert.Parameters.AddWithValue("?", strCompanyStatus ?? "");

            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.CommandText = "select * from companystatus";
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }

            // As with the other inserts, failure surfaces as an exception, not as false.
            return true;
        }

        //Method used to insert Cosec database companies table for companyDetails
        public bool AddToCosecCompanies(string guid, string strcode, string strOtherRef, string strName, string strCompanyTypeId, string strCompanyStatusId,
            string strPhone1, string strPhone2, string strMobile1, string strFax,
                string strEmail1, string strWeb, string TakeOnDateCosec,
                    string ARDate, string strName1, string strStatusdt)
        {
            OleDbConnection cn = new OleDbConnection(sConnection);

            string strSQL = "";
            object[] arrValues;
            // Both IDs are parsed before the connection opens, so non-numeric text throws before
            // anything is written.
            int intCompanyTypeId = CosecId(strCompanyTypeId);
            int intCompanyStatusId = CosecId(strCompanyStatusId);
            // Picks one of six column lists. With no status date, the four combinations of empty
            // or filled TakeOnDateCosec and ARDate decide whether fyend and NextARDate are
            // included. With a status date, ARDate is not written at all and only TakeOnDateCosec
            // decides.
            if (strStatusdt == null)
            {

                // Both dates empty: 13 columns and 13 values, with neither fyend nor NextARDate.
                if (TakeOnDateCosec == "" && ARDate == "")
                {
                    strSQL = "insert into companies (InternalRef,code,otherref,companyname,companytype,companystatus,phone1,phone2,mobile,fax,email,web,businessname) values(?,?,?,?,?," +
                       "?,?,?,?,?,?,?,?)";
                    arrValues = new object[] { guid, strcode, strOtherRef, strName, intCompanyTypeId, intCompanyStatusId, strPhone1, strPhone2, strMobile1, strFax, strEmail1, strWeb, strName1 };
                }
                else if (TakeOnDateCosec != "" && ARDate == "")
                {

                    // TakeOnDateCosec is written to the fyend column, placed just before
                    // businessname to keep positional order.
                    strSQL = "insert into companies (InternalRef,code,otherref,companyname,companytype,companystatus,phone1,phone2,mobile,fax,email,web,fyend,businessname) values(?,?,?,?,?,?"
                        + ",?,?,?,?,?,?,?,?)";
                    arrValues = new object[] { guid, strcode, strOtherRef, strName, intCompanyTypeId, intCompanyStatusId, strPhone1, strPhone2, strMobile1, strFax, strEmail1, strWeb, TakeOnDateCosec, strName1 };
                }
                else if (TakeOnDateCosec == "" && ARDate != "")
                {

                    // ARDate goes to NextARDate, in the same slot that fyend uses in the branch
                    // above.
                    strSQL = "insert into companies (InternalRef,code,otherref,companyname,companytype,companystatus,phone1,phone2,mobile,fax,email,web,NextARDate,businessname) values(?,?,?,?,?,?"
                        + ",?,?,?,?,?,?,?,?)";
                    arrValues = new object[] { guid, strcode, strOtherRef, strName, intCompanyTypeId, intCompanyStatusId, strPhone1, strPhone2, strMobile1, strFax, strEmail1, strWeb, ARDate, strName1 };
                }
                else
                {
                    // Both dates present: 15 placeholders, with fyend before NextARDate, matching
                    // the array order below.
                    strSQL = "insert into companies (InternalRef,code,otherref,companyname,companytype,companystatus,phone1,phone2,mobile,fax,email,web,fyend,NextARDate,businessname) values(?,?,?,?," +
                        "?,?,?,?,?,?,?,?,?,?,?)";
                    arrValues = new object[] { guid, strcode, strOtherRef, strName, intCompanyTypeId, intCompanyStatusId, strPhone1, strPhone2, strMobile1, strFax, strEmail1, strWeb, TakeOnDateCosec, ARDate, strName1 };
                }
            }
            else
            {
                // Only "" counts as empty here. A null TakeOnDateCosec is not equal to "", so it
                // takes the fyend branch and is then sent as "" by the ?? below.
                if (TakeOnDateCosec == "")
                {
                    // statusdate sits between companystatus and phone1, so strStatusdt is seventh
                    // in the array.
                    strSQL = "insert into companies (InternalRef,code,otherref,companyname,companytype,companystatus,statusdate,phone1,phone2,mobile,fax,email,web,businessname) values(?,?,?,?,"
                        + "?,?,?,?,?,?,?,?,?,?)";
                    arrValues = new object[] { guid, strcode, strOtherRef, strName, intCompanyTypeId, intCompanyStatusId, strStatusdt, strPhone1, strPhone2, strMobile1, strFax, strEmail1, strWeb, strName1 };

                }
                else
                {
                    strSQL = "insert into companies (InternalRef,code,otherref,companyname,companytype,companystatus,statusdate,phone1,phone2,mobile,fax,email,web,fyend,businessname) values(?,?,?,?," +
                        "?,?,?,?,?,?,?,?,?,?,?)";
                    arrValues = new object[] { guid, strcode, strOtherRef, strName, intCompanyTypeId, intCompanyStatusId, strStatusdt, strPhone1, strPhone2, strMobile1, strFax, strEmail1, strWeb, TakeOnDateCosec, strName1 };
                }
            }
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            // OLE DB binds ? by position, not by name, so the array order must match the column
            // list exactly; the branches produce 13, 14 or 15 values.
            foreach (object objValue in arrValues)
                cmdInsert.Parameters.AddWithValue("?", objValue ?? "");
            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                strSQL = "select * from companies";
                cmdInsert.CommandText = strSQL;
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                // The command is disposed here as well as the connection closed, whether or not
                // the insert threw.
                cmdInsert.Dispose();
                cn.Close();
            }
            return true;
        }

        //Method used to insert Cosec database towns table for townDetails
        public bool InsertCosecTown(string strTown)
        {

            OleDbConnection cn = new OleDbConnection(sConnection);

            // Single-column insert; the town value is the only parameter.
            string strSQL = "insert into towns (town) values(?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            cmdInsert.Parameters.AddWithValue("?", strTown ?? "");
            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.CommandText = "select * from towns";
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }
            return true;
        }

        //Method used to insert Cosec database county table for countyDetails
        public bool InsertCosecCounty(string strCounty)
        {

            OleDbConnection cn = new OleDbConnection(sConnection);

            // Same single-column pattern as towns, against the counties table.
            string strSQL = "insert into counties (county) values(?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            cmdInsert.Parameters.AddWithValue("?", strCounty ?? "");
            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.CommandText = "select * from counties";
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }
            return true;
        }

        //Method used to insert Cosec database country table for countryDetails
        public bool InsertCosecCountry(string strCountry)
        {

            OleDbConnection cn = new OleDbConnection(sConnection);

            // Same single-column pattern, against the countries table.
            string strSQL = "insert into countries (country) values(?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            cmdInsert.Parameters.AddWithValue("?", strCountry ?? "");
            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.CommandText = "select * from countries";
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }
            return true;
        }

        //Method used to insert Cosec database addresses table for addressDetails
        public bool InsertCosecAddress(string guid, string strFullAddress, string strTownId, string strCountyId, string strCountryId, string strPostCode)
        {

            OleDbConnection cn = new OleDbConnection(sConnection);

            // Six positional values: reference, address text, three numeric IDs and the postcode,
            // added below in that order.
            string strSQL = "insert into addresses (internalref,address,town,county,country,postcode) values(?,?," +
                "?,?,?,?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            cmdInsert.Parameters.AddWithValue("?", guid ?? "");
            cmdInsert.Parameters.AddWithValue("?", strFullAddress ?? "");
            // Town, county and country IDs are parsed here, before cn.Open, so bad ID text throws
            // without opening a connection.
            cmdInsert.Parameters.AddWithValue("?", CosecId(strTownId));
            cmdInsert.Parameters.AddWithValue("?", CosecId(strCountyId));
            cmdInsert.Parameters.AddWithValue("?", CosecId(strCountryId));
            cmdInsert.Parameters.AddWithValue("?", strPostCode ?? "");

            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                strSQL = "select * from addresses";
                cmdInsert.CommandText = strSQL;
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }
            return true;
        }

        //Method used to use maintain unique value when inserting into Cosec
        public bool GuidValidation(string strTableName, string strFieldName, string strValue)
        {
            bool result = false;

            OleDbConnection cn = new OleDbConnection(sConnection);
            // Table and field names are placed into the text as given, while the value is bound to
            // the ? parameter; a null value is searched for as "".
            string strSQL = "Select *  FROM " + strTableName + "  Where " + strFieldName + " =?";
            OleDbDataReader rsLocate = null;
            OleDbCommand cm = new OleDbCommand(strSQL, cn);
            cm.Parameters.AddWithValue("?", strValue ?? "");

            if (cn.State != ConnectionState.Closed)
                cn.Close();

            cn.Open();
            try
            {
                rsLocate = cm.ExecuteReader();

                // True as soon as one matching row exists; how many rows match is not checked.
                if (rsLocate.Read())
                {
                    result = true;
                }
            }
            finally
            {
                if (rsLocate != null)
                    rsLocate.Close();
                cn.Close();
            }
            return result;
        }

        //Method used to insert Cosec database otheraddresses table for otheraddressDetails
        public bool AddCosecOtherAddress(string guid, string strCompanyid1, string strAddressId1, string strAddressDescriptionID1)
        {
            OleDbConnection cn = new OleDbConnection(sConnection);
            // Four positional values: the reference followed by three numeric IDs, in the order
            // added below.
            string strSQL = "insert into OtherAddresses (internalref, companyid,addressid,addressdescriptionid) values( ?," +
                "?,?,?)";
            OleDbCommand cmdInsert = new OleDbCommand(strSQL, cn);
            cmdInsert.Parameters.AddWithValue("?", guid ?? "");
            // Each ID string is parsed by CosecId, so every one of them must be integer text.
            cmdInsert.Parameters.AddWithValue("?", CosecId(strCompanyid1));
            cmdInsert.Parameters.AddWithValue("?", CosecId(strAddressId1));
            cmdInsert.Parameters.AddWithValue("?", CosecId(strAddressDescriptionID1));

            if (cn.State != ConnectionState.Closed)
                cn.Close();

            cn.Open();
            try
            {
                cmdInsert.ExecuteNonQuery();

                cmdInsert.Parameters.Clear();
                cmdInsert.CommandText = "select * from otheraddresses";
                cmdInsert.ExecuteNonQuery();
            }
            finally
            {
                cn.Close();
            }
            return true;
        }

        //Converts a Cosec record ID passed as text to its numeric value
        private static int CosecId(string strId)
        {
            // int.Parse has no fallback: null throws ArgumentNullException, non-numeric text
            // FormatException, and values beyond the int range OverflowException. Callers
            // therefore receive an exception, not a default ID.
            return int.Parse(strId);
        }

        //Method to calculate company count for cosec export in relate+ to extcact data to CoSec
        public bool IsMaxCoRegistrationReached()
        {
            bool result = false;
            int intRegCount = 0;
            int intMaxReg = 0;
            OleDbConnection cn = new OleDbConnection(sConnection);

            // Counts only companies with both NonCoSec and NonClient false.
            string strSQL = "SELECT Count(ID) As NoCompaniesUsed FROM Companies WHERE NOT NonCoSec AND NOT NonClient";
            OleDbDataReader rdRecord = null;
            OleDbCommand cmdReader = new OleDbCommand(strSQL, cn);
            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            rdRecord = cmdReader.ExecuteReader();

            if (rdRecord.Read())
            {

                // Guards against a NULL count, leaving intRegCount at 0.
                if (rdRecord["NoCompaniesUsed"] != DBNull.Value)
                    intRegCount = Convert.ToInt32(rdRecord["NoCompaniesUsed"]);
            }

            rdRecord = null;
            // Only the first Registration row is read.
            strSQL = "SELECT NoCompanies FROM Registration";
            cmdReader = new OleDbCommand(strSQL, cn);

            if (cn.State != ConnectionState.Closed)
                cn.Close();
            cn.Open();
            rdRecord = cmdReader.ExecuteReader();

            if (rdRecord.Read())
            {

                // A NULL limit sets MaxCompanies to 0. With no Registration row, MaxCompanies
                // keeps its previous value and intMaxReg stays 0.
                if (rdRecord["NoCompanies"] != DBNull.Value)
                {
                    intMaxReg = Convert.ToInt32(rdRecord["NoCompanies"]);
                    MaxCompanies = intMaxReg;
                }
                else
                {
                    MaxCompanies = 0;
                }
            }
            // The limit is reached when used is at or above it. For example, 9 used of 10 gives
            // false and 10 of 10 gives true. A limit of 0, from NULL or no row, gives true for any
            // count.
            if (intRegCount < intMaxReg)
                result = false;
            else
                result = true;

            return result;
        }

    }
}
