/*
 * Fills a fixed 44-slot array of SupplierMandatoryRecord entries. Each slot pairs a supplier field
 * label with a default value and a flag saying whether that field must be filled. When
 * HasMandatoryData reports stored settings, the values and flags come from the SUPPLIERMANDATORY
 * table, and ID columns are turned into readable text through PopulateDescription and
 * GetVATCodeRate. Otherwise every slot gets an empty or zero value and a false flag. Both paths
 * write the same labels to the same indexes, so callers can read any slot by position either way.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.IO;

namespace VelroZo
{
    public partial class clsSettings
    {
        /// <summary>
        /// The caller must pass an array with at least 44 elements, because indexes 0 to 43 are
        /// written directly and a shorter array throws IndexOutOfRangeException. Nothing is
        /// returned; results reach the caller only through the array's slots, and a SqlException is
        /// reported through ErrorMsg rather than thrown.
        /// </summary>
        public void FetchSupplierMandatoryData(ref SupplierMandatoryRecord[] SupplierMandatoryRecords)
        {
            // The wait cursor is set before any database work. It is reset to Default only after
            // the reader loop finishes normally.
            Cursor.Current = Cursors.WaitCursor;

            // The branch only decides between stored settings and built-in defaults. Both branches
            // fill the same 44 labels at the same indexes.
            if (HasMandatoryData("SupplierMandatory"))
            {
                // These five IDs are declared outside the row loop and are not reset for each row.
                // If a row's column fails to parse, the ID keeps its value from an earlier row, or
                // 0 if no earlier row set it.
                int TypeID = 0;
                int Contact1ID = 0;
                int Position1ID = 0;
                int Contact2ID = 0;
                int Position2ID = 0;

                // The query reads every row with no filter. Each row rewrites all 44 slots, so
                // when the table holds several rows, the last row read decides the result.
                string strSQL = "SELECT * FROM SUPPLIERMANDATORY";
                SqlCommand cmd = new SqlCommand(strSQL, Connection);

                try
                {
                    // The custom format "0.00" always gives two decimal places, so 12.5 becomes
                    // "12.50" and 3 becomes "3.00". These strings match the "0.00" defaults used
                    // in the else branch.
                    string strDecimalPlaces = "0.00";

                    // The shared Connection is opened only when it is closed, so an already open
                    // connection is reused as it is.
                    if (Connection.State == ConnectionState.Closed)
                    {
                        Connection.Open();
                    }

                    SqlDataReader dr = null;
                    dr = cmd.ExecuteReader();

                    // When the table has no rows, the loop body never runs and the array keeps
                    // whatever the caller put in it. In that case no defaults are written.
                    while (dr.Read())
                    {
                        // These five columns are parsed with no local catch. A value int.Parse
                        // can't read, such as a NULL column, throws FormatException, and the catch
                        // below handles only SqlException, so that exception leaves the method.
                        int NominalID = int.Parse(dr["NominalID"].ToString());
                        int VATID = int.Parse(dr["VATID"].ToString());
                        int CurrencyID = int.Parse(dr["CurrencyID"].ToString());
                        int CreditTermsID = int.Parse(dr["CreditTermsID"].ToString());
                        int SettlementDays = int.Parse(dr["SettlementDays"].ToString());

                        // Unlike the five columns above, each optional ID is parsed in its own
                        // empty try/catch. A bad value in one column therefore does not stop the
                        // others from being read, and the failed ID keeps its previous value.
                        try
                        {
                            TypeID = int.Parse(dr["TypeID"].ToString());
                        }

                        catch
                        {
                        }

                        try
                        {
                            Contact1ID = int.Parse(dr["Contact1ID"].ToString());
                        }

                        catch
                        {
                        }

                        try
                        {
                            Position1ID = int.Parse(dr["Position1ID"].ToString());
                        }

                        catch
                        {
                        }

                        try
                        {
                            Contact2ID = int.Parse(dr["Contact2ID"].ToString());
                        }

                        catch
                        {
                        }

                        try
                        {
                            Position2ID = int.Parse(dr["Position2ID"].ToString());
                        }

                        catch
                        {
                        }

                        // Both amounts use double.Parse, which follows the current culture's
                        // number format, and neither has a local catch. A stored value of 2.5 in
                        // SettlementDisc later shows as "2.50".
                        double SettlementDisc = double.Parse(dr["SettlementDisc"].ToString());
                        double CreditLimit = double.Parse(dr["CreditLimit"].ToString());    

                        // Each ID is passed to PopulateDescription with the name of a lookup
                        // source, and the returned text is what the record shows. Contact1ID and
                        // Contact2ID both use the "Name" source, and Position1ID and Position2ID
                        // both use "Position".
                        string NominalDescription = PopulateDescription("NominalAnalysis", NominalID);
                        // VAT is the only ID resolved through GetVATCodeRate instead of
                        // PopulateDescription. Its text fills slot 37.
                        string VATCodeRate = GetVATCodeRate(VATID);
                        string CurrencyDescription = PopulateDescription("Currency", CurrencyID);
                        string CreditTermsDescription = PopulateDescription("CreditTerms", CreditTermsID);
                        string TypeDescription = PopulateDescription("SupplierType", TypeID);
                        string Contact1Description = PopulateDescription("Name", Contact1ID);
                        string Position1Description = PopulateDescription("Position", Position1ID);
                        string Contact2Description = PopulateDescription("Name", Contact2ID);
                        string Position2Description = PopulateDescription("Position", Position2ID);

                        // Slots 0 to 30 copy a text column unchanged. The flag is true only when
                        // the matching ...Mandatory column is exactly "Yes", so "yes", "Y" or a
                        // NULL value all give false.
                        SupplierMandatoryRecords[0] = new SupplierMandatoryRecord("Ref. No.", dr["RefNo"].ToString(), dr["RefNoMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[1] = new SupplierMandatoryRecord("File As", dr["FileAs"].ToString(), dr["FileAsMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[2] = new SupplierMandatoryRecord("Business Address1", dr["Addr11"].ToString(), dr["Addr11Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[3] = new SupplierMandatoryRecord("Business Address2", dr["Addr12"].ToString(), dr["Addr12Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[4] = new SupplierMandatoryRecord("Business Address3", dr["Addr13"].ToString(), dr["Addr13Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[5] = new SupplierMandatoryRecord("Business Address4", dr["Addr14"].ToString(), dr["Addr14Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[6] = new SupplierMandatoryRecord("Business City", dr["City1"].ToString(), dr["City1Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[7] = new SupplierMandatoryRecord("Business County", dr["County1"].ToString(), dr["County1Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[8] = new SupplierMandatoryRecord("Business Post Code", dr["PostCode1"].ToString(),dr["PostCode1Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[9] = new SupplierMandatoryRecord("Business Country", dr["Country1"].ToString(), dr["Country1Mandatory"].ToString() == "Yes");
                        // Slots 10 to 17 follow the same pattern as the business block, using the
                        // columns ending in 2 for the home address.
                        SupplierMandatoryRecords[10] = new SupplierMandatoryRecord("Home Address1", dr["Addr21"].ToString(), dr["Addr21Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[11] = new SupplierMandatoryRecord("Home Address2", dr["Addr22"].ToString(), dr["Addr22Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[12] = new SupplierMandatoryRecord("Home Address3", dr["Addr23"].ToString(), dr["Addr23Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[13] = new SupplierMandatoryRecord("Home Address4", dr["Addr24"].ToString(), dr["Addr24Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[14] = new SupplierMandatoryRecord("Home City", dr["City2"].ToString(), dr["City2Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[15] = new SupplierMandatoryRecord("Home County", dr["County2"].ToString(), dr["County2Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[16] = new SupplierMandatoryRecord("Home Post Code", dr["PostCode2"].ToString(), dr["PostCode2Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[17] = new SupplierMandatoryRecord("Home Country", dr["Country2"].ToString(), dr["Country2Mandatory"].ToString() == "Yes");
                        // Slots 18 to 25 use the columns ending in 3 for the other address.
                        SupplierMandatoryRecords[18] = new SupplierMandatoryRecord("Other Address1", dr["Addr31"].ToString(), dr["Addr31Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[19] = new SupplierMandatoryRecord("Other Address2", dr["Addr32"].ToString(), dr["Addr32Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[20] = new SupplierMandatoryRecord("Other Address3", dr["Addr33"].ToString(), dr["Addr33Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[21] = new SupplierMandatoryRecord("Other Address4", dr["Addr34"].ToString(), dr["Addr34Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[22] = new SupplierMandatoryRecord("Other City", dr["City3"].ToString(), dr["City3Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[23] = new SupplierMandatoryRecord("Other County", dr["County3"].ToString(), dr["County3Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[24] = new SupplierMandatoryRecord("Other Post Code", dr["PostCode3"].ToString(), dr["PostCode3Mandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[25] = new SupplierMandatoryRecord("Other Country", dr["Country3"].ToString(), dr["Country3Mandatory"].ToString() == "Yes");
                        // Slots 26 to 30 cover the contact channels. They follow the same pattern
                        // of a text column plus an exact "Yes" flag.
                        SupplierMandatoryRecords[26] = new SupplierMandatoryRecord("Phone", dr["Phone"].ToString(), dr["PhoneMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[27] = new SupplierMandatoryRecord("Mobile", dr["Mobile"].ToString(), dr["MobileMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[28] = new SupplierMandatoryRecord("Fax", dr["Fax"].ToString(), dr["FaxMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[29] = new SupplierMandatoryRecord("E-Mail", dr["EMail"].ToString(), dr["EMailMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[30] = new SupplierMandatoryRecord("Web", dr["Web"].ToString(), dr["WebMandatory"].ToString() == "Yes");
                        // From slot 31 on, the shown value is the looked-up description, not the
                        // stored ID. The flag columns carry the "ID" in their names, for example
                        // Contact1IDMandatory.
                        SupplierMandatoryRecords[31] = new SupplierMandatoryRecord("Contact1", Contact1Description, dr["Contact1IDMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[32] = new SupplierMandatoryRecord("Position1", Position1Description, dr["Position1IDMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[33] = new SupplierMandatoryRecord("Contact2", Contact2Description, dr["Contact2IDMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[34] = new SupplierMandatoryRecord("Position2", Position2Description, dr["Position2IDMandatory"].ToString() == "Yes");
                        // Supplier Type takes the description from TypeID. TypeID is one of the
                        // optional parses, so it may hold a value from an earlier row.
                        SupplierMandatoryRecords[35] = new SupplierMandatoryRecord("Supplier Type", TypeDescription, dr["TypeIDMandatory"].ToString() == "Yes");
                        // Slots 36 to 39 use the IDs parsed without a catch, so their descriptions
                        // always come from the current row.
                        SupplierMandatoryRecords[36] = new SupplierMandatoryRecord("Nominal Code", NominalDescription, dr["NominalIDMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[37] = new SupplierMandatoryRecord("VAT", VATCodeRate, dr["VATIDMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[38] = new SupplierMandatoryRecord("Currency", CurrencyDescription, dr["CurrencyIDMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[39] = new SupplierMandatoryRecord("Credit Terms", CreditTermsDescription, dr["CreditTermsIDMandatory"].ToString() == "Yes");
                        // Settlement Days is written with plain ToString, so 30 becomes "30". The
                        // two amounts after it use the two-decimal format.
                        SupplierMandatoryRecords[40] = new SupplierMandatoryRecord("Settlement Days", SettlementDays.ToString(), dr["SettlementDaysMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[41] = new SupplierMandatoryRecord("Settlement Discount", SettlementDisc.ToString(strDecimalPlaces), dr["SettlementDiscMandatory"].ToString() == "Yes");
                        SupplierMandatoryRecords[42] = new SupplierMandatoryRecord("Credit Limit", CreditLimit.ToString(strDecimalPlaces), dr["CreditLimitMandatory"].ToString() == "Yes");
                        // VAT Number is a free-text column copied as is. It is separate from the
                        // VAT rate text in slot 37.
                        SupplierMandatoryRecords[43] = new SupplierMandatoryRecord("VAT Number", dr["VATNumber"].ToString(), dr["VATNumberMandatory"].ToString() == "Yes");
                    }

                    // The reader is closed before the command is disposed.
                    dr.Close();

                    Cursor.Current = Cursors.Default;

                    cmd.Dispose();
                }

                catch(SqlException e)
                {
                    // The full exception text, including the stack trace, is stored in ErrorMsg
                    // and the method returns normally. Slots written before the failure keep their
                    // new values, and the others stay as the caller left them.
                    ErrorMsg = e.ToString();
                    cmd.Dispose();
                }
            }

            else
            {
                // The default path needs no database access. Every flag is false and every text
                // value is empty, so no field is mandatory.
                SupplierMandatoryRecords[0] = new SupplierMandatoryRecord("Ref. No.", "", false);
                SupplierMandatoryRecords[1] = new SupplierMandatoryRecord("File As", "", false);
                SupplierMandatoryRecords[2] = new SupplierMandatoryRecord("Business Address1", "", false);
                SupplierMandatoryRecords[3] = new SupplierMandatoryRecord("Business Address2", "", false);
                SupplierMandatoryRecords[4] = new SupplierMandatoryRecord("Business Address3", "", false);
                SupplierMandatoryRecords[5] = new SupplierMandatoryRecord("Business Address4", "", false);
                SupplierMandatoryRecords[6] = new SupplierMandatoryRecord("Business City", "", false);
                SupplierMandatoryRecords[7] = new SupplierMandatoryRecord("Business County", "", false);
                SupplierMandatoryRecords[8] = new SupplierMandatoryRecord("Business Post Code", "", false);
                SupplierMandatoryRecords[9] = new SupplierMandatoryRecord("Business Country", "", false);
                SupplierMandatoryRecords[10] = new SupplierMandatoryRecord("Home Address1", "", false);
                SupplierMandatoryRecords[11] = new SupplierMandatoryRecord("Home Address2", "", false);
                SupplierMandatoryRecords[12] = new SupplierMandatoryRecord("Home Address3", "", false);
                SupplierMandatoryRecords[13] = new SupplierMandatoryRecord("Home Address4", "", false);
                SupplierMandatoryRecords[14] = new SupplierMandatoryRecord("Home City", "", false);
                SupplierMandatoryRecords[15] = new SupplierMandatoryRecord("Home County", "", false);
                SupplierMandatoryRecords[16] = new SupplierMandatoryRecord("Home Post Code", "", false);
                SupplierMandatoryRecords[17] = new SupplierMandatoryRecord("Home Country", "", false);
                SupplierMandatoryRecords[18] = new SupplierMandatoryRecord("Other Address1", "", false);
                SupplierMandatoryRecords[19] = new SupplierMandatoryRecord("Other Address2", "", false);
                SupplierMandatoryRecords[20] = new SupplierMandatoryRecord("Other Address3", "", false);
                SupplierMandatoryRecords[21] = new SupplierMandatoryRecord("Other Address4", "", false);
                SupplierMandatoryRecords[22] = new SupplierMandatoryRecord("Other City", "", false);
                SupplierMandatoryRecords[23] = new SupplierMandatoryRecord("Other County", "", false);
                SupplierMandatoryRecords[24] = new SupplierMandatoryRecord("Other Post Code", "", false);
                SupplierMandatoryRecords[25] = new SupplierMandatoryRecord("Other Country", "", false);
                SupplierMandatoryRecords[26] = new SupplierMandatoryRecord("Phone", "", false);
                SupplierMandatoryRecords[27] = new SupplierMandatoryRecord("Mobile", "", false);
                SupplierMandatoryRecords[28] = new SupplierMandatoryRecord("Fax", "", false);
                SupplierMandatoryRecords[29] = new SupplierMandatoryRecord("E-Mail", "", false);
                SupplierMandatoryRecords[30] = new SupplierMandatoryRecord("Web", "", false);
                SupplierMandatoryRecords[31] = new SupplierMandatoryRecord("Contact1", "", false);
                SupplierMandatoryRecords[32] = new SupplierMandatoryRecord("Position1", "", false);
                SupplierMandatoryRecords[33] = new SupplierMandatoryRecord("Contact2", "", false);
                SupplierMandatoryRecords[34] = new SupplierMandatoryRecord("Position2", "", false);
                SupplierMandatoryRecords[35] = new SupplierMandatoryRecord("Supplier Type", "", false);
                SupplierMandatoryRecords[36] = new SupplierMandatoryRecord("Nominal Code", "", false);
                SupplierMandatoryRecords[37] = new SupplierMandatoryRecord("VAT", "", false);
                SupplierMandatoryRecords[38] = new SupplierMandatoryRecord("Currency", "", false);
                SupplierMandatoryRecords[39] = new SupplierMandatoryRecord("Credit Terms", "", false);
                // The three numeric slots default to "0" and "0.00" rather than empty text. This
                // matches what the database path gives for zero values once formatted.
                SupplierMandatoryRecords[40] = new SupplierMandatoryRecord("Settlement Days", "0", false);
                SupplierMandatoryRecords[41] = new SupplierMandatoryRecord("Settlement Discount", "0.00", false);
                SupplierMandatoryRecords[42] = new SupplierMandatoryRecord("Credit Limit", "0.00", false);
                SupplierMandatoryRecords[43] = new SupplierMandatoryRecord("VAT Number", "", false);
            }
        }
    }
}
