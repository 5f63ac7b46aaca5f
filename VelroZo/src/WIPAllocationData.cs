/*
 * Merges a table of allocation rows into the WIPAllocation table, then reports whether the chosen
 * client or job holds any allocations. The caller sets the public con and dtblInput fields before
 * calling Process1, which opens con if it is closed. Each input row is matched on its WIPID and
 * AdjID pair: a match gets the row's amount added to it, and a row with no match is inserted
 * whole. The first failing row stops the loop, stores the exception text in ErrorMsg and makes the
 * method return false.
 */
using System;
using System.Data;
using System.Data.SqlClient;
namespace VelroZo {
public class WIPAllocationData {
/// <summary>
/// Every command in Process1 runs on this one connection, which the caller supplies; this class
/// opens it when closed but never closes it.
/// </summary>
public SqlConnection con = null;
/// <summary>
/// Each row needs WIPID, AdjID and Amount, plus the other WIPAllocation columns when it has to be
/// inserted; a value that Convert cannot turn into the target type, such as DBNull, throws and is
/// caught below.
/// </summary>
public DataTable dtblInput = null;
/// <summary>
/// Only the catch block sets this, so a later successful call leaves an earlier error text in
/// place.
/// </summary>
public string ErrorMsg = "";
public WIPAllocationData() {
}
public bool Process1(int ClientID,int JobID) {
SqlDataReader dr = null;
string selectSql = "Select WA.WIPID,WA.WIPTranType,WA.WIPTranDate,WA.AdjID,WA.AdjTranType,WA.AdjTranDate,WA.Amount,";
                selectSql += "WA.StaffID,WA.CreatedBy,WA.CreatedOn,WA.LastChangedBy,WA.LastChangedOn ";
                selectSql += "from WIPAllocation WA, WIP W Where WA.WIPID=W.ID ";
                // A value of zero or less drops its filter: ClientID 5 with JobID 0 checks only
                // W.ClientID=5, and 0 with 0 checks for any allocation joined to a WIP row.
                if (ClientID > 0) selectSql += "and W.ClientID=@ClientID ";
                if (JobID > 0) selectSql += "and W.JobID=@JobID ";
                if (con.State == ConnectionState.Closed) con.Open();
                SqlCommand selectCmd = new SqlCommand(selectSql, con);
                selectCmd.CommandTimeout = 300;
                // Both parameters are bound whatever filters were appended, so the command text
                // alone decides which ones take effect.
                selectCmd.Parameters.Add(new SqlParameter("@ClientID", SqlDbType.Int));
                selectCmd.Parameters.Add(new SqlParameter("@JobID", SqlDbType.Int));
                selectCmd.Parameters["@ClientID"].Value = ClientID;
                selectCmd.Parameters["@JobID"].Value = JobID;

                // An empty input table returns false before anything is written, even when
                // matching allocations already exist.
                if (dtblInput.Rows.Count < 1) return false;

                foreach (DataRow dr1 in dtblInput.Rows) {
                    try
                    {

                        // The count decides between adding to an existing allocation and inserting
                        // a new one, so one WIPID and AdjID pair ends up as a single row per call.
                        string sqlSmt = "SELECT COUNT(*) AS TCNT FROM WIPALLOCATION WHERE WIPID=@WIPID AND ADJID=@ADJID";
                        SqlCommand selCmd = new SqlCommand(sqlSmt, con);

                        selCmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
                        selCmd.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                        int tcnt = 0;
                        selCmd.Parameters["@WIPID"].Value = Convert.ToInt32(dr1["WIPID"]);
                        selCmd.Parameters["@ADJID"].Value = Convert.ToInt32(dr1["ADJID"]);
                        // The reader must be closed before the next command runs on the same
                        // connection, which is why dr.Close follows at once.
                        dr = selCmd.ExecuteReader();
                        while (dr.Read()) tcnt = int.Parse(dr["TCNT"].ToString());
                        dr.Close();
                        // With a stored row of WIPID 10, AdjID 3 and Amount 20, an input row for
                        // the same pair with Amount 50 leaves 70 in the table; no other column of
                        // the stored row changes.
                        if (tcnt > 0) {
                            string updateSql1 = "UPDATE WIPALLOCATION SET AMOUNT=AMOUNT+@AMOUNT WHERE WIPID=@WIPID AND ADJID=@ADJID";
                            SqlCommand updateCmd1 = new SqlCommand(updateSql1, con);
                            updateCmd1.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
                            updateCmd1.Parameters.Add(new SqlParameter("@ADJID", SqlDbType.Int));
                            updateCmd1.Parameters.Add(new SqlParameter("@AMOUNT", SqlDbType.Decimal));
                            updateCmd1.Parameters["@WIPID"].Value = Convert.ToInt32(dr1["WIPID"]);
                            updateCmd1.Parameters["@ADJID"].Value = Convert.ToInt32(dr1["ADJID"]);
                            updateCmd1.Parameters["@AMOUNT"].Value = Convert.ToDecimal(dr1["AMOUNT"]);
                            updateCmd1.ExecuteNonQuery();
                        }
                        else {

                        // Only rows with no stored match reach this insert, which copies all
                        // twelve columns from the input row.
                        string strSQL = "";
                        strSQL =" INSERT INTO dbo.WIPAllocation (" +
                            "\t\t\t\tWIPID" +
                            "\t\t,\tWIPTranType" +
                            "\t\t,\tWIPTranDate" +
                            "\t\t,\tAdjID" +
                            "\t\t,\tAdjTranType" +
                            "\t\t,\tAdjTranDate" +
                            "\t\t,\tAmount" +
                            "\t\t,\tStaffID" +
                            "\t\t,\tCreatedBy" +
                            "\t\t,\tCreatedOn" +
                            "\t\t,\tLastChangedBy" +
                            "\t\t,\tLastChangedOn" +
                            "\t\t)" +
                            "\t\t" +
                            "\t\tVALUES (" +
                            "\t\t\t\t@WIPID" +
                            "\t\t,\t@WIPTranType" +
                            "\t\t,\t@WIPTranDate" +
                            "\t\t,\t@AdjID" +
                            "\t\t,\t@AdjTranType" +
                            "\t\t,\t@AdjTranDate" +
                            "\t\t,\t@Amount" +
                            "\t\t,\t@StaffID" +
                            "\t\t,\t@CreatedBy" +
                            "\t\t,\t@CreatedOn" +
                            "\t\t,\t@LastChangedBy" +
                            "\t\t,\t@LastChangedOn" +
                            "\t\t)";

                        SqlCommand insertCmd = new SqlCommand(strSQL, con );
                        // The size and source column arguments are not used to fill values here;
                        // each value is set explicitly from dr1 below.
                        insertCmd.Parameters.Add("@WIPID", SqlDbType.Int, 4, "WIPID");
                        insertCmd.Parameters.Add("@WIPTranType", SqlDbType.VarChar, 15, "WIPTranType");
                        insertCmd.Parameters.Add("@WIPTranDate", SqlDbType.DateTime, 8, "WIPTranDate");
                        insertCmd.Parameters.Add("@AdjID", SqlDbType.Int, 4, "AdjID");
                        insertCmd.Parameters.Add("@AdjTranType", SqlDbType.VarChar, 15, "AdjTranType");
                        insertCmd.Parameters.Add("@AdjTranDate", SqlDbType.DateTime, 8, "AdjTranDate");
                        insertCmd.Parameters.Add("@Amount", SqlDbType.Decimal, 9, "Amount");
                        insertCmd.Parameters.Add("@StaffID", SqlDbType.Int, 4, "StaffID");
                        insertCmd.Parameters.Add("@CreatedBy", SqlDbType.Int, 4, "CreatedBy");
                        insertCmd.Parameters.Add("@CreatedOn", SqlDbType.DateTime, 8, "CreatedOn");
                        insertCmd.Parameters.Add("@LastChangedBy", SqlDbType.Int, 4, "LastChangedBy");
                        insertCmd.Parameters.Add("@LastChangedOn", SqlDbType.DateTime, 8, "LastChangedOn");
                        insertCmd.Parameters["@WIPID"].Value = Convert.ToInt32( dr1[ "WIPID"]);
                        insertCmd.Parameters["@WIPTranType"].Value = Convert.ToString( dr1[ "WIPTranType"]);
                        insertCmd.Parameters["@WIPTranDate"].Value = Convert.ToDateTime( dr1[ "WIPTranDate"]);
                        insertCmd.Parameters["@AdjID"].Value = Convert.ToInt32( dr1[ "AdjID"]);
                        insertCmd.Parameters["@AdjTranType"].Value = Convert.ToString( dr1[ "AdjTranType"]);
                        insertCmd.Parameters["@AdjTranDate"].Value = Convert.ToDateTime( dr1[ "AdjTranDate"]);
                        insertCmd.Parameters["@Amount"].Value = Convert.ToDecimal( dr1[ "Amount"]);
                        insertCmd.Parameters["@StaffID"].Value = Convert.ToInt32( dr1[ "StaffID"]);
                        insertCmd.Parameters["@CreatedBy"].Value = Convert.ToInt32( dr1[ "CreatedBy"]);
                        insertCmd.Parameters["@CreatedOn"].Value = Convert.ToDateTime( dr1[ "CreatedOn"]);
                        insertCmd.Parameters["@LastChangedBy"].Value = Convert.ToInt32( dr1[ "LastChangedBy"]);
                        insertCmd.Parameters["@LastChangedOn"].Value = Convert.ToDateTime( dr1[ "LastChangedOn"]);
                        insertCmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception e) {
                        ErrorMsg = e.ToString();
                        return false;
                    }
                }
                // The filtered query reads the merged rows back: true when the client (and job)
                // now holds allocations in WIPAllocation.
                dr = selectCmd.ExecuteReader();
                // Read returns true when the filtered join yields at least one allocation row.
                bool boolFound = dr.Read();
                dr.Close();
		return boolFound;
	}
}
}
