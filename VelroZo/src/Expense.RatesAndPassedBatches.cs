/*
 * Reads and checks expense transactions in the WIP table. It lists expense rows that are not yet
 * passed, or passed but unallocated, and checks whether the logged-on user may pass a transaction
 * or batch. It also adds surcharges from WIPAnalysis to rate amounts, and counts a batch's rows
 * and clients. Most methods use the shared Connection: they open it if it is closed, leave it open
 * on success and close it on a SqlException, storing the message in strErrMsg and returning a
 * fallback value. Several methods read instance state the caller must set first, such as
 * intLogonUser, dtTranDate, dblGrossAmount, intID, intStaffID, intBatchID and intYrPrefix.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class Expense
	{

		#region Methods
		//-----------------------------------------------------------------------------------
		public DataTable FetchPassedExpenses(string strCriteria, bool boolFrom, bool boolTo, DateTime FromDate, DateTime ToDate, bool PassTime)
		{
			// With PassTime true, the query selects current-year expense rows not yet passed.
			// Otherwise it selects passed rows with no WIPALLOCATION entry, where the left join
			// leaves WA.WIPID null. Both exclude rows with a non-empty TRANSUBTYPE. strCriteria is
			// appended after the WHERE clause as given, so it must continue that clause (for
			// example starting with AND) and may use @FROMDATE and @TODATE. Returns null on a
			// SqlException.
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			DataTable dtbl = new DataTable();

			string strSelect = "";

			if (PassTime)
			{
				strSelect = "select T.*, S.CODE AS STAFFCODE, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE " +
				" FROM WIP T LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
				"LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
				"LEFT JOIN NAME N ON  C.NAMEID = N.ID WHERE T.TRANTYPE = 'Expense' AND T.YEARFLAG = 'C' AND T.PASSED = 'No' AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') ";
			}
			else
			{
				strSelect = "select T.*, S.CODE AS STAFFCODE, C.CODE AS CLIENTCODE, N.NAME, J.CODE AS JOBCODE, W.CODE AS WIPDrCODE, W.DESCRIPTION AS WIPDrDESC, A.CODE AS ACTIVITYCODE, WA.WIPID " +
				" FROM WIP T LEFT OUTER JOIN STAFF S ON  T.StaffID = S.ID LEFT OUTER JOIN CLIENT C ON  T.CLIENTID = C.ID " +
				"LEFT OUTER JOIN JOB J ON  T.JOBID = J.ID LEFT OUTER JOIN WIPANALYSIS W ON  T.WIPDrID = W.ID LEFT OUTER JOIN ACTIVITY A ON  T.ACTIVITYID = A.ID " +
				"LEFT JOIN NAME N ON  C.NAMEID = N.ID LEFT OUTER JOIN WIPALLOCATION WA ON  T.ID = WA.WIPID WHERE T.TRANTYPE = 'Expense' AND T.YEARFLAG = 'C' AND T.PASSED = 'Yes' AND WA.WIPID is null AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') ";
			}

			strSelect = strSelect + strCriteria;

			SqlCommand cmd = new SqlCommand(strSelect, Connection);
			SqlDataReader rdr = null;
			cmd.Parameters.Clear();
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}

				// Each date parameter is added only when its flag is set, so criteria naming
				// @FROMDATE while boolFrom is false make SQL Server report an undeclared variable,
				// and the method returns null.
				if (boolFrom)
				{
					cmd.Parameters.Add(new SqlParameter("@FROMDATE", SqlDbType.DateTime));
					cmd.Parameters["@FROMDATE"].Value = FromDate;
				}
				if (boolTo)
				{
					cmd.Parameters.Add(new SqlParameter("@TODATE", SqlDbType.DateTime));
					cmd.Parameters["@TODATE"].Value = ToDate;
				}

				rdr = cmd.ExecuteReader();

				// Columns are declared in the same order as the values given to Rows.Add below.
				// Rows.Add maps values by position, so adding or moving a column here needs the
				// same change there.
				dtbl.Columns.Add("ID", Type.GetType("System.String"));
				dtbl.Columns.Add("BatchID", Type.GetType("System.String"));
				dtbl.Columns.Add("BatchNo", Type.GetType("System.String"));
				dtbl.Columns.Add("YrPrefix", Type.GetType("System.String"));
				dtbl.Columns.Add("StaffID", Type.GetType("System.String"));
				dtbl.Columns.Add("StaffCode", Type.GetType("System.String"));
				dtbl.Columns.Add("PostDate", Type.GetType("System.DateTime"));
				dtbl.Columns.Add("RefNo", Type.GetType("System.String"));
				dtbl.Columns.Add("AccUnits", Type.GetType("System.String"));
				dtbl.Columns.Add("BatchTotal", Type.GetType("System.String"));
				dtbl.Columns.Add("CheckTotal", Type.GetType("System.String"));
				dtbl.Columns.Add("Narration", Type.GetType("System.String"));
				dtbl.Columns.Add("TranDate", Type.GetType("System.DateTime"));
				dtbl.Columns.Add("ClientCode", Type.GetType("System.String"));
				dtbl.Columns.Add("JobCode", Type.GetType("System.String"));
				dtbl.Columns.Add("WIPDrCode", Type.GetType("System.String"));
				dtbl.Columns.Add("WIPDrDesc", Type.GetType("System.String"));
				dtbl.Columns.Add("Units", Type.GetType("System.Double"));
				dtbl.Columns.Add("RateID", Type.GetType("System.String"));
				dtbl.Columns.Add("Rate", Type.GetType("System.Double"));
				dtbl.Columns.Add("NetAmount", Type.GetType("System.Double"));
				dtbl.Columns.Add("GrossAmount", Type.GetType("System.Double"));
				dtbl.Columns.Add("MarkupAmount", Type.GetType("System.Double"));
				dtbl.Columns.Add("VATCode", Type.GetType("System.String"));
				dtbl.Columns.Add("VATRate", Type.GetType("System.Double"));
				dtbl.Columns.Add("VATAmount", Type.GetType("System.Double"));
				dtbl.Columns.Add("Passed", Type.GetType("System.Boolean"));
				dtbl.Columns.Add("CreatedBy", Type.GetType("System.String"));
				dtbl.Columns.Add("CreatedOn", Type.GetType("System.String"));
				dtbl.Columns.Add("LastChangedBy", Type.GetType("System.String"));
				dtbl.Columns.Add("LastChangedOn", Type.GetType("System.String"));
				dtbl.Columns.Add("Name", Type.GetType("System.String"));

				while (rdr.Read())
				{
					// Convert.ToDateTime(null) gives DateTime.MinValue. A NULL date reads as an
					// empty string, so it becomes MinValue instead of failing to parse.
					DateTime dtPostDate = Convert.ToDateTime(null);
					if (rdr["POSTDATE"].ToString().Length > 0) dtPostDate = Convert.ToDateTime(rdr["POSTDATE"].ToString());

					DateTime dtTrandate = Convert.ToDateTime(null);
					if (rdr["TranDate"].ToString().Length > 0) dtTrandate = Convert.ToDateTime(rdr["TranDate"].ToString());

					DateTime dtCreatedOn = Convert.ToDateTime(null);
					if (rdr["CreatedOn"].ToString().Length > 0) dtCreatedOn = Convert.ToDateTime(rdr["CreatedOn"].ToString());

					DateTime dtLastChangedOn = Convert.ToDateTime(null);
					if (rdr["LastChangedOn"].ToString().Length > 0) dtLastChangedOn = Convert.ToDateTime(rdr["LastChangedOn"].ToString());

					bool boolPassed;
					// The database stores Passed as text; only the exact value "Yes" maps to true,
					// and anything else, including NULL, maps to false.
					if (rdr["Passed"].ToString() == "Yes")
					{
						boolPassed = true;
					}
					else
					{
						boolPassed = false;
					}

					// When a VAT code is present, the display value becomes the code, the rate
					// formatted with "n", and a percent sign. For example, code "S" with rate 17.5
					// gives "S 17.50%" under a culture that uses a dot for decimals. The numeric
					// VATRate column still gets the raw rate.
					string strVat = rdr["VATCode"].ToString();
					double dblVatRate = Convert.ToDouble(rdr["VATRate"]);
					if (rdr["VATCode"].ToString() != "")
					{
						strVat = rdr["VATCode"].ToString() + " " + dblVatRate.ToString("n") + "%";
					}

					// Numeric values are converted through their string form, so they are parsed
					// with the current culture.
					dtbl.Rows.Add(rdr["ID"].ToString(), rdr["BatchID"].ToString(), rdr["BatchNo"].ToString(), rdr["YrPrefix"].ToString(), rdr["StaffID"].ToString(),
						rdr["StaffCode"].ToString(), dtPostDate, rdr["RefNo"].ToString(), rdr["AccUnits"].ToString(), rdr["BatchTotal"].ToString(),
						rdr["CheckTotal"].ToString(), rdr["Narration"].ToString(), dtTrandate, rdr["ClientCode"].ToString(), rdr["JobCode"].ToString(),
						rdr["WIPDrCode"].ToString(), rdr["WIPDrDesc"].ToString(), Convert.ToDouble(rdr["Units"].ToString()), rdr["RateID"].ToString(),
						Convert.ToDouble(rdr["Rate"].ToString()), Convert.ToDouble(rdr["NetAmount"].ToString()), Convert.ToDouble(rdr["GrossAmount"].ToString()),
						Convert.ToDouble(rdr["MarkupAmount"].ToString()), strVat, Convert.ToDouble(rdr["VATRate"].ToString()), Convert.ToDouble(rdr["VATAmount"].ToString()),
						boolPassed, rdr["CreatedBy"].ToString(), dtCreatedOn, rdr["LastChangedBy"].ToString(), dtLastChangedOn, rdr["Name"].ToString());

				}
				// Only the reader and command are released here; the shared Connection stays open
				// for the next call.
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return dtbl;
			}
			catch (SqlException ex)
			{
				// Closing the connection here is safe for later calls, because every method that
				// uses Connection reopens it when its State is Closed.
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				if (rdr != null) rdr.Close();
				cmd.Dispose();
				return null;
			}
		}
		//-----------------------------------------------------------------------------------
		//--------------------------------------------------------------------
		public int CanStaffPass(int WIPID, string strType)
		{
			// Returns the WIP row's ID when that row's staff member is the logged-on user, or has
			// them as partner or manager; otherwise returns 0. For "Direct" the staff member comes
			// from the row's STAFFID, and for any other type from CREATEDBY. A non-zero result
			// means the user may pass, and the number is just T.ID echoed back. A SqlException
			// also yields 0.
			int intCanPass = 0;
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string strSelect = "";
			if (strType == "Direct")
			{
				strSelect = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T " +
				"LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID " +
				"WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) OR (S.MANAGERID = @LOGONID)) and T.ID = @WIPID";
			}
			else
			{
				strSelect = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T " +
				"LEFT OUTER JOIN STAFF S ON  T.CREATEDBY  = S.ID " +
				"WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) OR (S.MANAGERID = @LOGONID)) and T.ID = @WIPID";
			}

			SqlCommand cmd = new SqlCommand(strSelect, Connection);
			cmd.Parameters.Add(new SqlParameter("@WIPID", SqlDbType.Int));
			cmd.Parameters["@WIPID"].Value = WIPID;
			cmd.Parameters.Add(new SqlParameter("@LOGONID", SqlDbType.Int));
			cmd.Parameters["@LOGONID"].Value = intLogonUser;


			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataReader rdr = null;

				rdr = cmd.ExecuteReader();

				while (rdr.Read())
				{
					// If several rows match, the last one read sets the result; the empty-string
					// test turns a NULL ID into 0.
					if (rdr["ID"].ToString() == "")
						intCanPass = 0;
					else
						intCanPass = Convert.ToInt32(rdr["ID"]);
				}
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return intCanPass;
			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				cmd.Dispose();
				return 0; ;
			}
		}
		//-------------------------------------------------------------------------------

		public double CalculateRateAmount(int intWIPID, double dblRateAmt)
		{
			// The surcharge percent is reset first, so a zero rate, a zero WIP analysis ID or a
			// missing analysis row all leave dblSurchargePercent at 0.
			dblSurchargePercent = 0;

			// A zero rate returns 0 at once, without a query.
			if (dblRateAmt == 0)
				return 0;

			SqlCommand cmd = null;
			SqlDataReader rdr = null;

			string strSelect;
			double dblSurcharge = 0;
			double dblAmt = 0;
			try
			{
				cmd = new SqlCommand();
				cmd.Connection = Connection;
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				// A WIP analysis ID of 0 skips the lookup, so the surcharge stays 0 and the rate
				// is only rounded.
				if (intWIPID != 0)
				{
					strSelect = "SELECT ReviewDate, SurchargeBefore, SurchargeAfter ";
					strSelect = strSelect + "FROM WIPAnalysis WHERE ID = @ID ";
					cmd.Parameters.Clear();
					cmd.CommandText = strSelect;
					cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					cmd.Parameters["@ID"].Value = intWIPID;
					rdr = cmd.ExecuteReader();
					if (rdr.Read())
					{
						// With no ReviewDate, SurchargeBefore applies. Otherwise SurchargeAfter
						// applies only when the instance field dtTranDate is strictly later than
						// ReviewDate. A transaction dated exactly on the review date still gets
						// SurchargeBefore.
						if (rdr["ReviewDate"].ToString() == "")
							dblSurcharge = Convert.ToDouble(rdr["SurchargeBefore"]);
						else
						{
							if (dtTranDate > Convert.ToDateTime(rdr["ReviewDate"].ToString()))
							{
								dblSurcharge = Convert.ToDouble(rdr["SurchargeAfter"]);
							}
							else
							{
								dblSurcharge = Convert.ToDouble(rdr["SurchargeBefore"]);
							}

						}
					}
					rdr.Close();
				}
				cmd.Dispose();

				//CAPTURE THE SURCHARGE PERCENT.  
				dblSurchargePercent = dblSurcharge;

				// The surcharge is a percentage of the rate. For example, a rate of 80 with a
				// surcharge of 12.5 adds 80 × 12.5 × 0.01 = 10, giving 90.
				dblAmt = dblRateAmt * dblSurcharge * 0.01;
				dblRateAmt = dblRateAmt + dblAmt;
				// Formatting with "f" and parsing back rounds to two decimals, for example 33.333
				// becomes 33.33.
				dblRateAmt = Convert.ToDouble(dblRateAmt.ToString("f"));

				return dblRateAmt;
			}
			catch (SqlException e)
			{
				// Every call that can throw comes before the surcharge is applied, so the caller
				// gets back the input rate unchanged, and dblSurchargePercent stays at the 0 set
				// on entry.
				strErrMsg = e.Message;
				if (rdr != null && !rdr.IsClosed)
				{
					rdr.Close();
				}
				Connection.Close();
				cmd.Dispose();
				return dblRateAmt;
			}
		}
		//-------------------------------------------------------------------------------
		public double GetDefaultMarkupPercent(int intWIPID)
		{
			// Uses its own connection built from ConnStr inside a using block, so the shared
			// Connection is not touched and this connection is closed on exit. Returns the
			// analysis row's MarkupPercent, or 0 when there is no row, the value is NULL, or any
			// exception occurs, since the empty catch takes all exceptions.
			double dblMarkup = 0;
			using (SqlConnection Conn = new SqlConnection(ConnStr))
			{
				try
				{
					Conn.Open();
					string strSelect = "SELECT MarkupPercent FROM WIPAnalysis WHERE ID = @ID ";
					SqlCommand cmd = new SqlCommand(strSelect, Conn);
					cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					cmd.Parameters["@ID"].Value = intWIPID;
					SqlDataReader rdr = cmd.ExecuteReader();
					if (rdr.Read())
					{
						if ((rdr["MarkupPercent"] != System.DBNull.Value)) dblMarkup = Convert.ToDouble(rdr["MarkupPercent"]);
					}
					rdr.Dispose();
					return dblMarkup;
				}
				catch { }
				return dblMarkup;
			}
		}
		//-------------------------------------------------------------------------------
		public double CalculateRateAmount(int intWIPID, double dblRateAmt, bool Internal)
		{

			// Outlay items skip the zero-rate shortcut, so the surcharge share of dblGrossAmount
			// is still worked out for them. On that early return, dblSurchargePercent and
			// dblSurchargeAmount keep their earlier values, unlike the two-argument overload,
			// which resets the percent.
			bool boolIsOutlay;

			boolIsOutlay = IsWIPOutlay(intWIPID);

			if (!boolIsOutlay)
			{
				if (dblRateAmt == 0)
					return 0;
			}

			SqlCommand cmd = null;
			SqlDataReader rdr = null;

			string strSelect;
			double dblSurcharge = 0;
			double dblAmt = 0;
			try
			{
				cmd = new SqlCommand();
				cmd.Connection = Connection;
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				if (intWIPID != 0)
				{
					strSelect = "SELECT ReviewDate, SurchargeBefore, SurchargeAfter ";
					strSelect = strSelect + "FROM WIPAnalysis WHERE ID = @ID ";
					cmd.Parameters.Clear();
					cmd.CommandText = strSelect;
					cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
					cmd.Parameters["@ID"].Value = intWIPID;
					rdr = cmd.ExecuteReader();
					if (rdr.Read())
					{
						// The surcharge is chosen the same way as in the two-argument overload:
						// SurchargeAfter only when dtTranDate is later than a non-empty
						// ReviewDate.
						if (rdr["ReviewDate"].ToString() == "")
							dblSurcharge = Convert.ToDouble(rdr["SurchargeBefore"]);
						else
						{
							if (dtTranDate > Convert.ToDateTime(rdr["ReviewDate"].ToString()))
							{
								dblSurcharge = Convert.ToDouble(rdr["SurchargeAfter"]);
							}
							else
							{
								dblSurcharge = Convert.ToDouble(rdr["SurchargeBefore"]);
							}

						}
					}
					rdr.Close();
				}
				cmd.Dispose();

				//CAPTURE THE SURCHARGE PERCENT.  
				dblSurchargePercent = dblSurcharge;

				// For an outlay the rate is returned with no surcharge added, only rounded; other
				// items have the surcharge added as in the two-argument overload.
				if (boolIsOutlay) //Outlay
				{
					// In both branches, dblSurchargeAmount is the surcharge already inside
					// dblGrossAmount: gross minus gross × 100 / (100 + surcharge). For example, a
					// gross of 112.50 with 12.5% gives 112.50 × 100 / 112.5 = 100, so the
					// surcharge is 12.50.
					dblSurchargeAmount = (dblGrossAmount * 100) / (100 + dblSurcharge);
					dblSurchargeAmount = dblGrossAmount - dblSurchargeAmount;

					dblSurchargeAmount = Convert.ToDouble(dblSurchargeAmount.ToString("f"));
				}
				else
				{
					dblAmt = dblRateAmt * dblSurcharge * 0.01;
					dblRateAmt = dblRateAmt + dblAmt;

					dblSurchargeAmount = (dblGrossAmount * 100) / (100 + dblSurcharge);
					dblSurchargeAmount = dblGrossAmount - dblSurchargeAmount;

					dblSurchargeAmount = Convert.ToDouble(dblSurchargeAmount.ToString("f"));
				}

				// When the surcharge amount rounds to 0, for example with a gross of 0 or a 0%
				// surcharge, the stored percent is cleared to match it.
				if (dblSurchargeAmount == 0) dblSurchargePercent = 0;

				dblRateAmt = Convert.ToDouble(dblRateAmt.ToString("f"));
				return dblRateAmt;
			}
			catch (SqlException e)
			{
				// Exceptions can only come from the lookup, before any surcharge is added, so the
				// input rate is returned unchanged and dblSurchargeAmount keeps its earlier value.
				strErrMsg = e.Message;
				if (rdr != null && !rdr.IsClosed)
				{
					rdr.Close();
				}
				Connection.Close();
				cmd.Dispose();
				return dblRateAmt;
			}
		}
		//-------------------------------------------------------------------------------
		public double GetOriginalRateAmount()
		{
			// Reads ORIGINALRATE for the WIP row in the instance field intID. Returns 0 when there
			// is no row, the value is NULL, or a SqlException occurs.
			double dblAmt = 0;
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string strSelect = "SELECT  ORIGINALRATE FROM WIP WHERE ID = @ID ";
			SqlCommand cmd = new SqlCommand(strSelect, Connection);
			cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmd.Parameters["@ID"].Value = intID;

			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataReader rdr = null;

				rdr = cmd.ExecuteReader();

				while (rdr.Read())
				{
					if (rdr["ORIGINALRATE"].ToString() != "")
					{
						dblAmt = Convert.ToDouble(rdr["ORIGINALRATE"].ToString());
					}
				}
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return dblAmt;
			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				cmd.Dispose();
				return dblAmt; ;
			}
		}
		//-------------------------------------------------------------------------------
		public double GetRateAmout(bool boolPreviousRate)
		{
			// Only the previous-rate case queries the database; otherwise the in-memory dblRate is
			// returned as it stands.
			if (boolPreviousRate)
			{
				return GetOriginalRateAmount();
			}
			else
				return dblRate;
		}
		//-------------------------------------------------------------------------------
		public int CanStaffPass(int intStaff, int intBatch, int intYear)
		{
			// Checks a whole batch. Returns the ID of a current-year expense row in batch intBatch
			// and year intYear whose staff member is the logged-on user, or has them as partner or
			// manager; returns 0 when none matches.
			int intCanPass = 0;
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string strSelect = "";
			if (intStaff != 0)
			{
				// With a staff ID, rows are matched on STAFFID. The S.ID IS NULL case also lets
				// through rows whose STAFFID has no STAFF record.
				strSelect = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T " +
				"LEFT OUTER JOIN STAFF S ON  T.STAFFID = S.ID " +
				"WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) OR (S.MANAGERID = @LOGONID) OR (S.ID is null)) AND T.BATCHID = @BATCHID AND T.TRANTYPE = 'EXPENSE' AND T.STAFFID = @STAFFID AND T.YRPREFIX = @YRPREFIX AND YEARFLAG = 'C'";

			}
			else
			{
				// Staff ID 0 selects rows with STAFFID 0 and checks permission through CREATEDBY
				// instead.
				strSelect = "select T.ID, T.WIPDrID, T.STAFFID, S.CODE AS STAFFCODE FROM WIP T " +
				"LEFT OUTER JOIN STAFF S ON  T.CREATEDBY = S.ID " +
				"WHERE ((S.ID = @LOGONID) OR (S.PARTNERID = @LOGONID) OR (S.MANAGERID = @LOGONID)) AND T.BATCHID = @BATCHID AND T.TRANTYPE = 'EXPENSE' AND T.STAFFID = 0 AND T.YRPREFIX = @YRPREFIX AND YEARFLAG = 'C'";
			}

			SqlCommand cmd = new SqlCommand(strSelect, Connection);
			cmd.Parameters.Add(new SqlParameter("@LOGONID", SqlDbType.Int));
			cmd.Parameters["@LOGONID"].Value = intLogonUser;
			cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			cmd.Parameters["@BATCHID"].Value = intBatch;
			// @STAFFID is added in both cases, though only the staff query uses it; SQL Server
			// ignores a parameter the text does not reference.
			cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
			cmd.Parameters["@STAFFID"].Value = intStaff;
			cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			cmd.Parameters["@YRPREFIX"].Value = intYear;


			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataReader rdr = null;

				rdr = cmd.ExecuteReader();

				while (rdr.Read())
				{
					if (rdr["ID"].ToString() == "")
						intCanPass = 0;
					else
						intCanPass = Convert.ToInt32(rdr["ID"]);
				}
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return intCanPass;
			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				cmd.Dispose();
				return 0; ;
			}
		}
		//-------------------------------------------------------------------------------
		public bool GetPassed(bool Pass, int intStaff, int intBatch, int intYear, string ExpType)
		{
			// With Pass true, returns true if any matching batch row still has HEADERPASSED 'No';
			// with Pass false, true if any has 'Yes'. "Direct" limits rows to intStaff, and other
			// types look at rows with STAFFID 0. Returns false on a SqlException.
			bool blPass = false;
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string strSelect = "";
			if (Pass)
			{
				if (ExpType == "Direct")
				{
					strSelect = "SELECT HEADERPASSED FROM WIP WHERE STAFFID = @STAFFID AND HEADERPASSED = 'No'  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
				}
				else
				{
					strSelect = "SELECT HEADERPASSED FROM WIP WHERE STAFFID = 0 AND HEADERPASSED = 'No'  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
				}

			}
			else
			{
				if (ExpType == "Direct")
				{
					strSelect = "SELECT HEADERPASSED FROM WIP WHERE STAFFID = @STAFFID AND HEADERPASSED = 'Yes'  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
				}
				else
				{
					strSelect = "SELECT HEADERPASSED FROM WIP WHERE STAFFID = 0  AND HEADERPASSED = 'Yes'  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
				}

			}

			SqlCommand cmd = new SqlCommand(strSelect, Connection);
			// @STAFFID is added only for "Direct", the only case whose query text refers to it.
			if (ExpType == "Direct")
			{
				cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
				cmd.Parameters["@STAFFID"].Value = intStaff;
			}
			cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			cmd.Parameters["@BATCHID"].Value = intBatch;
			cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			cmd.Parameters["@YRPREFIX"].Value = intYear;
			cmd.Parameters.Add(new SqlParameter("@TRANTYPE", SqlDbType.VarChar));
			cmd.Parameters["@TRANTYPE"].Value = "Expense";


			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataReader rdr = null;

				rdr = cmd.ExecuteReader();

				// Only the existence of a row matters; its value is not read.
				while (rdr.Read())
				{
					blPass = true;
				}
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return blPass;
			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				cmd.Dispose();
				return blPass; ;
			}
		}
		//-------------------------------------------------------------------------------
		public int GetBatchRecord(string ExpType)
		{
			// Counts current-year expense rows with no subtype, in the batch and year held in
			// intBatchID and intYrPrefix. "Direct" counts the rows of intStaffID, and other types
			// count rows with STAFFID 0. The count reads these instance fields rather than
			// arguments, so they must be set first.
			int intRecordCount = 0;
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string strSelect = "SELECT  Count(*) AS TOTREC FROM WIP WHERE STAFFID = @STAFFID  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
			if (ExpType == "Direct")
			{
				strSelect = "SELECT Count(*) AS TOTREC FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX " +
				" AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}
			else
			{
				strSelect = "SELECT Count(*) AS TOTREC FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = 0 AND YRPREFIX = @YRPREFIX " +
				" AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}

			SqlCommand cmd = new SqlCommand(strSelect, Connection);

			if (ExpType == "Direct")
			{
				cmd.Parameters.Add(new SqlParameter("@STAFFID", SqlDbType.Int));
				cmd.Parameters["@STAFFID"].Value = intStaffID;
			}

			cmd.Parameters.Add(new SqlParameter("@BATCHID", SqlDbType.Int));
			cmd.Parameters["@BATCHID"].Value = intBatchID;
			cmd.Parameters.Add(new SqlParameter("@YRPREFIX", SqlDbType.Int));
			cmd.Parameters["@YRPREFIX"].Value = intYrPrefix;


			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				SqlDataReader rdr = null;

				rdr = cmd.ExecuteReader();

				// COUNT(*) returns exactly one row, so this loop runs once; 0 is returned only for
				// an empty batch or after a SqlException.
				while (rdr.Read())
				{
					if (rdr["TOTREC"].ToString() == "")
					{
						intRecordCount = 0;
					}
					else
					{
						intRecordCount = Convert.ToInt32(rdr["TOTREC"].ToString());
					}
				}
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return intRecordCount;
			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				cmd.Dispose();
				return intRecordCount;
			}
		}
		//-------------------------------------------------------------------------------
		public DataTable GetBatchClientRecord(string ExpType)
		{
			// Returns the CLIENTID of each row that GetBatchRecord would count, one per row, so a
			// client can appear more than once. On a SqlException it returns the table (empty or
			// partly filled) instead of null.
			DataTable dtbl = new DataTable();

			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			string strSelect = "SELECT  CLIENTID FROM WIP WHERE STAFFID = @STAFFID  AND BATCHID = @BATCHID AND YRPREFIX = @YRPREFIX AND TRANTYPE = @TRANTYPE AND YEARFLAG = 'C'";
			if (ExpType == "Direct")
			{
				strSelect = "SELECT CLIENTID FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = @STAFFID AND YRPREFIX = @YRPREFIX " +
				" AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}
			else
			{
				strSelect = "SELECT CLIENTID FROM WIP WHERE TRANTYPE = 'Expense' AND BATCHID = @BATCHID AND STAFFID = 0 AND YRPREFIX = @YRPREFIX " +
				" AND (TRANSUBTYPE IS NULL OR TRANSUBTYPE = '') AND YEARFLAG = 'C'";
			}

			#region Connection
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				#endregion

				// Fill is given a connection that is already open, so it leaves the connection
				// open afterwards.
				SqlDataAdapter adapter = new SqlDataAdapter(strSelect, Connection);
				adapter.SelectCommand.Parameters.Clear();
				if (ExpType == "Direct")
				{
					adapter.SelectCommand.Parameters.Add("@STAFFID", SqlDbType.Int);
					adapter.SelectCommand.Parameters["@STAFFID"].Value = intStaffID;
				}
				adapter.SelectCommand.Parameters.Add("@BATCHID", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@BATCHID"].Value = intBatchID;
				adapter.SelectCommand.Parameters.Add("@YRPREFIX", SqlDbType.Int);
				adapter.SelectCommand.Parameters["@YRPREFIX"].Value = intYrPrefix;
				adapter.Fill(dtbl);
				return dtbl;

			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				return dtbl;
			}
		}
		//-------------------------------------------------------------------------------

		public DataTable FetchExpenseBatches(bool PassTime)
		{
			// Lists the distinct batch numbers of current-year InDirect expenses whose header is
			// not yet passed (PassTime true) or already passed. Unlike FetchPassedExpenses, there
			// is no TRANSUBTYPE filter. Returns null on a SqlException.
			Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			DataTable dtbl = new DataTable();

			string strSelect = "";
			if (PassTime)
			{
				strSelect = "SELECT DISTINCT(BATCHNO) FROM WIP WHERE TRANTYPE = 'Expense' AND EXPENSETYPE = 'InDirect' AND YEARFLAG = 'C' AND HEADERPASSED = 'No'";
			}
			else
			{
				strSelect = "SELECT DISTINCT(BATCHNO) FROM WIP WHERE TRANTYPE = 'Expense' AND EXPENSETYPE = 'InDirect' AND YEARFLAG = 'C' AND HEADERPASSED = 'Yes'";
			}


			SqlCommand cmd = new SqlCommand(strSelect, Connection);
			SqlDataReader rdr = null;
			cmd.Parameters.Clear();
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				rdr = cmd.ExecuteReader();

				dtbl.Columns.Add("BatchNo", Type.GetType("System.String"));

				while (rdr.Read())
				{

					// The query's result column is named BATCHNO; the lookup by "BatchNo" still
					// finds it because the reader falls back to a match that ignores case.
					dtbl.Rows.Add(rdr["BatchNo"].ToString());
				}
				rdr.Close();
				cmd.Dispose();
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				return dtbl;
			}
			catch (SqlException ex)
			{
				Cursor.Current = System.Windows.Forms.Cursors.Default;
				strErrMsg = ex.Message;
				Connection.Close();
				if (rdr != null) rdr.Close();
				cmd.Dispose();
				return null;
			}
		}
		//-------------------------------------------------------------------------------

		#endregion 

	}
}
