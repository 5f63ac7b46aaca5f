/*
 * Generates document numbers for sales invoices and credit notes, plus draft bill numbers, using
 * numbering settings stored in the database. FetchData loads the global settings, ValidateClient
 * or ValidateJob can check that the record has the id the numbering level needs, and
 * GenerateInvoiceNumber then calls ProcessTable. ProcessTable reads the prefixes and counters for
 * the chosen level and combines them with the highest number already in the Journal table. In
 * per-kind mode it writes the next counter back, and the result is read from InvoiceNumber or, on
 * failure, ErrorMsg. Every query reuses the shared connection, command, reader and SQL fields,
 * closing and reopening the connection each time, so Connection must be set first and calls must
 * not overlap.
 */
using System;
using System.Data.SqlClient;

namespace VelroZo
{
	public class InvoiceGen
	{
		/// <summary>
		/// Reader, connection, SQL text, command and transaction are shared by every query method;
		/// each call overwrites them.
		/// </summary>
		private SqlDataReader objReader;
		private SqlConnection objConnection;
		private string strSQL;
		private SqlCommand objCommand;
		private SqlTransaction objTransaction;
		/// <summary>
		/// intID is the key of the row whose counters are read and updated: the department, partner
		/// or office id taken from the client, or CostCentreID.
		/// </summary>
		private int intID,intCostCentreID,intClientID;
		private bool boolAutoInvoice;
		private bool boolIsInvoice;
		private bool boolIsStandard;
		/// <summary>
		/// Numbering level; the code acts on "Overall", "Department", "Partner", "Office" and
		/// "CostCentre", and any other value is treated as unsupported by GenerateInvoiceNumber.
		/// </summary>
		private string strInvoiceType;
		/// <summary>
		/// strInvPrefix starts as the standard invoice prefix but ProcessTable overwrites it with
		/// the prefix for whichever document kind is being numbered.
		/// </summary>
		private string strInvPrefix,strPInvPrefix,strSCrPrefix,strPCrPrefix;
		/// <summary>
		/// Starting numbers; ProcessTable uses each as a floor, so the generated number is never
		/// below it.
		/// </summary>
		private int intSStandInvNo,intSProfInvNo,intSStandCrNo,intSProfCrNo;
		/// <summary>
		/// Stored next-number counters, read in ProcessTable and advanced through the private
		/// UpdateData after each per-kind number.
		/// </summary>
		private int intLSStandInvNo,intLSProfInvNo,intLSStandCrNo,intLSProfCrNo;
		/// <summary>
		/// strPrefixDigit is a numeric string giving the zero-padding width of the number part,
		/// e.g. "4" turns 42 into 0042.
		/// </summary>
		private string strInvoiceNumber,strOldInvoiceNumber,strPrefixDigit;
		private string strErrMsg;
		private bool boolUseSameSequence,boolUseInvoiceGenSuffix;

		/// <summary>
		/// Resets the numbering state to defaults; strPrefixDigit is not touched here and stays
		/// unset until FetchData or the property assigns it.
		/// </summary>
		private void Init()
		{
			intID = 0;
			intCostCentreID = 0;
			intClientID = 0;
			boolAutoInvoice = false;
			boolIsInvoice = false;
			boolIsStandard= false;
			boolUseSameSequence = false;
			boolUseInvoiceGenSuffix = false;
			strInvoiceType = "";
			strInvPrefix = "";strPInvPrefix = "";strSCrPrefix = "";strPCrPrefix = "";
			intSStandInvNo = 0; intSProfInvNo = 0; intSStandCrNo = 0; intSProfCrNo = 0; 
			intLSStandInvNo = 0; intLSProfInvNo = 0; intLSStandCrNo = 0; intLSProfCrNo = 0; 
			strInvoiceNumber = "";
			strOldInvoiceNumber = "";
			strErrMsg = "";
		}

		public bool AutoInvoice
		{
			get { return boolAutoInvoice; }
			set {boolAutoInvoice = value;}
		}
		public bool UseSameSequence
		{
			get { return boolUseSameSequence; }
			set {boolUseSameSequence = value;}
		}
		public bool UseInvoiceGenSuffix
		{
			get { return boolUseInvoiceGenSuffix; }
			set {boolUseInvoiceGenSuffix = value;}
		}
		public string  InvoiceType
		{
			get { return strInvoiceType; }
			set {strInvoiceType = value;}
		}
		public int CostCentreID
		{
			get { return intCostCentreID; }
			set {intCostCentreID = value;}
		}
		public string InvPrefix
		{
			get { return strInvPrefix; }
			set {strInvPrefix = value;}
		}
		public string PInvPrefix
		{
			get { return strPInvPrefix; }
			set {strPInvPrefix = value;}
		}
		public string SCrPrefix
		{
			get { return strSCrPrefix; }
			set {strSCrPrefix = value;}
		}
		public string PCrPrefix
		{
			get { return strPCrPrefix; }
			set {strPCrPrefix = value;}
		}
		public int SStandInvNo
		{
			get { return intSStandInvNo; }
			set {intSStandInvNo = value;}
		}
		public int SProfInvNo
		{
			get { return intSProfInvNo; }
			set {intSProfInvNo = value;}
		}
		public int SStandCrNo
		{
			get { return intSStandCrNo; }
			set {intSStandCrNo = value;}
		}
		public int SProfCrNo
		{
			get { return intSProfCrNo; }
			set {intSProfCrNo = value;}
		}
		public int ClientID
		{
			get { return intClientID; }
			set {intClientID = value;}
		}
		public string  InvoiceNumber
		{
			get { return strInvoiceNumber; }
			set {strInvoiceNumber = value;}
		}
		public string OldInvoiceNumber
		{
			get { return strOldInvoiceNumber; }
			set {strOldInvoiceNumber = value;}
		}
		public string PrefixDigit
		{
			get { return strPrefixDigit; }
			set {strPrefixDigit = value;}
		}
		public string ErrorMsg
		{
			get { return strErrMsg; }
			set {strErrMsg = value;}
		}
		/// <summary>
		/// Existing document number passed to the three-argument GenerateInvoiceNumber; when
		/// non-empty ProcessTable may return it unchanged instead of generating a new one.
		/// </summary>
		string strTempExitingDocNo = "";


		public InvoiceGen()
		{
			objTransaction = null;
			Init();
		}
		/// <summary>
		/// Must be assigned before any database method runs; each of them closes this connection if
		/// it is open and then opens it again.
		/// </summary>
		public SqlConnection Connection
		{
			set{objConnection = value;}
			get{return objConnection;}
		}
		/// <summary>
		/// Adds a VarChar parameter; a null or zero-length value is sent as DBNull, any other value
		/// as passed.
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd, string strParameterName, string strValue)
		{
			if(strValue == null)
			{
				objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = System.Convert.DBNull;
			}
			else
			{
				strValue.Trim();
				objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.VarChar));
				objCmd.Parameters[strParameterName].Value = strValue.Length > 0 ? strValue :System.Convert.DBNull;
			}
		}
		private void AddIntParameter(SqlCommand objCmd, string strParameterName, int intValue)
		{		
			objCmd.Parameters.Add(new SqlParameter(strParameterName,System.Data.SqlDbType.Int));
			objCmd.Parameters[strParameterName].Value = intValue;
		}

/// <summary>
/// Loads the numbering settings from the first row of Settings into the fields. When no row exists
/// the fields keep their values and the method still returns true.
/// </summary>
public bool FetchData()
{
			strSQL = "SELECT AutoInvoice, InvoiceType, SInvPrefix, PInvPrefix, SCrNoPrefix, PCrNoPrefix, SStandInvNo, SProfInvNo, SStandCrNo, SProfCrNo, PrefixDigit,SameSequenceForBillCRN,UseInvoiceGenSuffix FROM Settings";
			
			try{
				// Closing first lets Open succeed whatever state an earlier call left the
				// connection in.
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					// Only the exact text "Yes" switches a flag on; any other value, including
					// NULL, leaves it off.
					if(objReader["AutoInvoice"].ToString() == "Yes")
						boolAutoInvoice = true;
					else
						boolAutoInvoice = false;

					strInvoiceType = objReader["InvoiceType"].ToString();
					strInvPrefix = objReader["SInvPrefix"].ToString();
					strPInvPrefix = objReader["PInvPrefix"].ToString();
					strSCrPrefix = objReader["SCrNoPrefix"].ToString();
					strPCrPrefix = objReader["PCrNoPrefix"].ToString();
					strPrefixDigit = objReader["PrefixDigit"].ToString();
					// An empty PrefixDigit becomes "0", which makes PadLeft a no-op, so numbers
					// are unpadded.
					if(strPrefixDigit == "")
						strPrefixDigit = "0";

					// A NULL column reads as an empty string, so these checks leave the previous
					// number in place rather than failing in Convert.ToInt32.
					if(objReader["SStandInvNo"].ToString().Length > 0)
						intSStandInvNo = Convert.ToInt32(objReader["SStandInvNo"].ToString());
					if(objReader["SProfInvNo"].ToString().Length > 0)
						intSProfInvNo = Convert.ToInt32(objReader["SProfInvNo"].ToString());
					if(objReader["SStandCrNo"].ToString().Length > 0)
						intSStandCrNo = Convert.ToInt32(objReader["SStandCrNo"].ToString());
					if(objReader["SProfCrNo"].ToString().Length > 0)
						intSProfCrNo = Convert.ToInt32(objReader["SProfCrNo"].ToString());

					if(objReader["SameSequenceForBillCRN"].ToString() == "Yes")
						boolUseSameSequence = true;
					else
						boolUseSameSequence = false;
					if(objReader["UseInvoiceGenSuffix"].ToString() == "Yes")
						boolUseInvoiceGenSuffix = true;
					else
						boolUseInvoiceGenSuffix = false;
					objReader.Close();
				}
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				// Any failure, such as a non-numeric counter column, stores the full exception
				// text in ErrorMsg and returns false.
				strErrMsg = e.ToString();
				return false;
			}	
}
		/// <summary>
		/// Passes unless auto-invoicing is on and the level is Department, Partner or Office; those
		/// levels need the client's matching id column to be positive, because ProcessTable keys
		/// the counter row by it.
		/// </summary>
		public bool ValidateClient(int intClient)
		{
			if(boolAutoInvoice)
			{
				if(strInvoiceType == "Overall")
					return true;
				if(strInvoiceType == "Department")
					return CheckClient("DeptID",intClient);
				if(strInvoiceType == "Partner")
					return  CheckClient("PartnerID",intClient);
				if(strInvoiceType == "Office")
					return  CheckClient("OfficeID",intClient);
			}
			return true;
		}
		/// <summary>
		/// Only the CostCentre level is checked against the job; every other level, or
		/// auto-invoicing off, passes.
		/// </summary>
		public bool ValidateJob(int intJob)
		{
			if(boolAutoInvoice)
			{
				if(strInvoiceType == "Overall")
					return true;
				if(strInvoiceType == "CostCentre")
					return  CheckJob("CostCentreID",intJob);
			}
			return true;
		}
		/// <summary>
		/// Reads one id column from the client row. A missing row, NULL, non-numeric or value below
		/// 1 returns false with a message in ErrorMsg. The column name is joined into the SQL text
		/// and comes from ValidateClient's fixed names.
		/// </summary>
		private bool CheckClient(string strFieldName,int intClntID)
		{
			try{
				intID = 0;
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				strSQL =  "SELECT " + strFieldName + " FROM CLIENT Where ID = @ID";
				objCommand = new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@ID",intClntID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					try{
						// NULL reads as an empty string, which Convert.ToInt32 rejects; the catch
						// turns that into 0 so it fails the check below.
						intID = Convert.ToInt32(objReader[strFieldName].ToString());
					}
					catch
					{
						intID = 0;
					}
					if(intID < 1)
					{
						if(strFieldName == "DeptID") strErrMsg = "No Department has been define for this Client";
						if(strFieldName == "PartnerID") strErrMsg = "No Partner has been define for this Client";
						if(strFieldName == "OfficeID") strErrMsg = "No Office has been define for this Client";
						objReader.Close();
						objCommand.Dispose();
						return false;
					}
					return true;
				}
				strErrMsg = "No record found for this Client";
				objReader.Close();
				objCommand.Dispose();
				return false;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}		
		}
		/// <summary>
		/// Same pattern as CheckClient, reading one id column from the JOB row for the given job
		/// id.
		/// </summary>
		private bool CheckJob(string strFieldName,int intJobID)
		{
			try{
				intID = 0;
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				strSQL =  "SELECT " + strFieldName + " FROM JOB Where ID = @ID";
				objCommand = new SqlCommand(strSQL,objConnection);
				AddIntParameter(objCommand,"@ID",intJobID);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					try{
						intID = Convert.ToInt32(objReader[strFieldName].ToString());
					}
					catch
					{
						intID = 0;
					}
					if(intID < 1)
					{
						if(strFieldName == "CostCentreID") strErrMsg = "No Cost Centre has been define for this Client";
						objReader.Close();
						objCommand.Dispose();
						return false;
					}
					return true;
				}
				strErrMsg = "No record found for this Job";
				objReader.Close();
				objCommand.Dispose();
				return false;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}		
		}
		/// <summary>
		/// Numbers a new document of the kind chosen by IsInvoice (invoice or credit note) and
		/// IsStandard (S or P prefix columns). The level picks the counter table and the client
		/// column that keys it: Overall uses the Settings row, Department the client's DeptID,
		/// Partner a Staff row via PartnerID, Office via OfficeID, and CostCentre the CostCentreID
		/// property.
		/// </summary>
		public bool GenerateInvoiceNumber(bool IsInvoice,bool IsStandard)
		{
			boolIsInvoice = IsInvoice;
			boolIsStandard = IsStandard;
			// Clearing this stops ProcessTable from returning a number remembered from an earlier
			// three-argument call; OldInvoiceNumber is left as it is and still takes part in the
			// same-sequence comparison.
			strTempExitingDocNo = "";
			if(boolAutoInvoice)
			{
				if(strInvoiceType == "Overall")
					return  ProcessTable("Settings","");
				if(strInvoiceType == "Department")
					return  ProcessTable("Department","DeptID");
				if(strInvoiceType == "Partner")
					return  ProcessTable("Staff","PartnerID");
				if(strInvoiceType == "Office")
					return  ProcessTable("Office","OfficeID");
				if(strInvoiceType == "CostCentre")
					return  ProcessTable("CostCentre","CostCentreID");
			}
			// Reached when auto-invoicing is off or the level is not one of the five names above.
			strInvoiceNumber = "";
			strErrMsg = "System is not in AutoInvoice Mode";
			return false;
		}
		/// <summary>
		/// Same dispatch as the two-argument overload, but the existing number is both a candidate
		/// for reuse in ProcessTable and the value compared as OldInvoiceNumber.
		/// </summary>
		public bool GenerateInvoiceNumber(bool IsInvoice,bool IsStandard,string strExitingDocNo)
		{
			boolIsInvoice = IsInvoice;
			boolIsStandard = IsStandard;
			strTempExitingDocNo = strExitingDocNo;
			strOldInvoiceNumber = strExitingDocNo;
			if(boolAutoInvoice)
			{
				if(strInvoiceType == "Overall")
					return  ProcessTable("Settings","");
				if(strInvoiceType == "Department")
					return  ProcessTable("Department","DeptID");
				if(strInvoiceType == "Partner")
					return  ProcessTable("Staff","PartnerID");
				if(strInvoiceType == "Office")
					return  ProcessTable("Office","OfficeID");
				if(strInvoiceType == "CostCentre")
					return  ProcessTable("CostCentre","CostCentreID");
			}
			strInvoiceNumber = "";
			strErrMsg = "System is not in AutoInvoice Mode";
			return false;
		}
		/// <summary>
		/// Builds the next draft number from journal sales invoices and credit notes whose DocNo
		/// starts with "DRAFT/". For example, the highest is DRAFT/0041, so SUBSTRING from
		/// character 7 gives 41 and the result is DRAFT/0042. With no rows the result is
		/// DRAFT/0001. No counter is stored and AutoInvoice is not consulted.
		/// </summary>
		public bool GenerateDraftBillNumber()
		{
			int intMaxNo = 0;
			// "DRAFT/" is six characters, hence LEFT(DocNo, 6) and the number starting at position
			// 7.
			strSQL = "SELECT top 1 CAST(SUBSTRING(DocNo,7,20) AS int) as MaxDocNo " + 
						"FROM Journal WHERE LEFT(DocNo, 6)= @InvPrefix " +
						" and (TranType = 'Sales Invoice' or TranType = 'Sales Credit Note') " +
						" Order By CAST(SUBSTRING(DocNo,7,20) AS int) Desc ";
			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Add(new SqlParameter("@InvPrefix",System.Data.SqlDbType.VarChar));
				objCommand.Parameters["@InvPrefix"].Value = "DRAFT/";
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					try{
						// A NULL result reads as an empty string, which fails conversion and is
						// treated as 0.
						intMaxNo = Convert.ToInt32(objReader["MaxDocNo"].ToString());
					}
					catch
					{
						intMaxNo = 0;
					}
				}
				objReader.Close();
				objCommand.Dispose();

				intMaxNo = intMaxNo + 1;


			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}	
			// PadLeft only widens, so numbers with more than four digits appear in full.
			strInvoiceNumber = "DRAFT/" + intMaxNo.ToString().PadLeft(4,'0');
			return true;
		}


		/// <summary>
		/// Resolves the counter row (intID), reads prefixes and counters from it, then either
		/// reuses the existing number or builds a new one. In same-sequence mode the number comes
		/// from a journal search over both kinds and nothing is stored. Otherwise it is the maximum
		/// of starting number, stored counter and journal search for that transaction type, and the
		/// next value is written back.
		/// </summary>
		private bool ProcessTable(string strTableName,string strFieldName)
		{
			try
			{
				intID = 0;

				int intDocPrefixDigit = 0;
				try{
				// A PrefixDigit that is not a whole number leaves the padding width at 0.
				intDocPrefixDigit = Convert.ToInt32(strPrefixDigit);
				}
				catch
				{}

				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				// The CostCentre level skips the client lookup and uses the CostCentreID property
				// directly as the row key.
				if(strTableName != "CostCentre")
				{
					if(strFieldName.Length > 0)
					{
						if(strTableName == "CostCentre")
							strSQL =  "SELECT " + strFieldName + " FROM JOB Where ID = @ID";
						else
							strSQL =  "SELECT " + strFieldName + " FROM CLIENT Where ID = @ID";
						objCommand = new SqlCommand(strSQL,objConnection);
						// The lookup is keyed by the ClientID property. If no client row exists,
						// intID stays 0 and the counter query below is keyed by 0.
						AddIntParameter(objCommand,"@ID",intClientID);
						objReader = objCommand.ExecuteReader();
						if(objReader.Read())
						{
							try{
								intID = Convert.ToInt32(objReader[strFieldName].ToString());
							}
							catch
							{
								intID = 0;
							}
							if(intID < 1)
							{
								if(strTableName == "CostCentre")
									strErrMsg = "There is no " + strFieldName + " for this Job";
								else
									strErrMsg = "There is no " + strFieldName + " for this Client";
								objReader.Close();
								objCommand.Dispose();
								return false;
							}
						}
						objReader.Close();
						objCommand.Dispose();
					}
				}
				else
					intID = intCostCentreID;
				// Settings is read without a WHERE clause, so its first returned row supplies the
				// values; other tables are read by intID.
				if(strTableName != "Settings")
					strSQL = "SELECT SInvPrefix, PInvPrefix, SCrNoPrefix, PCrNoPrefix, SStandInvNo, SProfInvNo, SStandCrNo, SProfCrNo, LSStandInvNo, LSProfInvNo, LSStandCrNo, LSProfCrNo "+
						"FROM " + strTableName + " Where ID = @ID";					
				else
					strSQL = "SELECT SInvPrefix, PInvPrefix, SCrNoPrefix, PCrNoPrefix, SStandInvNo, SProfInvNo, SStandCrNo, SProfCrNo, LSStandInvNo, LSProfInvNo, LSStandCrNo, LSProfCrNo "+
						"FROM " + strTableName;

				objCommand = new SqlCommand(strSQL,objConnection);
				if(strTableName != "Settings")
					AddIntParameter(objCommand,"@ID",intID);
											
				objReader = objCommand.ExecuteReader();
				string  strExisting,strPExisting;
				strExisting = "";strPExisting = "";
				// When no counter row is found, the prefixes and numbers keep their earlier values
				// from FetchData or a previous call, and both comparison strings stay empty.
				if(objReader.Read())
				{		
					// Exactly one of these four checks matches and sets strInvPrefix to the prefix
					// for the requested document kind.
					if(boolIsInvoice && boolIsStandard)
					{
						strInvPrefix = objReader["SInvPrefix"].ToString();
					}
					if(boolIsInvoice && !boolIsStandard)
					{
						strInvPrefix = objReader["PInvPrefix"].ToString();
					}
					if(!boolIsInvoice && boolIsStandard)
					{
						strInvPrefix = objReader["SCrNoPrefix"].ToString();
					}
					if(!boolIsInvoice && !boolIsStandard)
					{
						strInvPrefix = objReader["PCrNoPrefix"].ToString();
					}
					// Empty (NULL) columns leave the previous value, as in FetchData.
					if(objReader["SStandInvNo"].ToString().Length > 0)
						intSStandInvNo = Convert.ToInt32(objReader["SStandInvNo"].ToString());
					if(objReader["SProfInvNo"].ToString().Length > 0)
						intSProfInvNo = Convert.ToInt32(objReader["SProfInvNo"].ToString());
					if(objReader["SStandCrNo"].ToString().Length > 0)
						intSStandCrNo = Convert.ToInt32(objReader["SStandCrNo"].ToString());
					if(objReader["SProfCrNo"].ToString().Length > 0)
						intSProfCrNo = Convert.ToInt32(objReader["SProfCrNo"].ToString());
					if(objReader["LSStandInvNo"].ToString().Length > 0)
						intLSStandInvNo = Convert.ToInt32(objReader["LSStandInvNo"].ToString());
					if(objReader["LSProfInvNo"].ToString().Length > 0)
						intLSProfInvNo = Convert.ToInt32(objReader["LSProfInvNo"].ToString());
					if(objReader["LSStandCrNo"].ToString().Length > 0)
						intLSStandCrNo = Convert.ToInt32(objReader["LSStandCrNo"].ToString());
					if(objReader["LSProfCrNo"].ToString().Length > 0)
						intLSProfCrNo = Convert.ToInt32(objReader["LSProfCrNo"].ToString());

					// The S and P prefixes for the same document kind (invoice or credit note),
					// compared below to decide whether an existing number can be reused.
					if(boolIsInvoice)
					{
					strExisting = objReader["SInvPrefix"].ToString();
					strPExisting = objReader["PInvPrefix"].ToString();
					}
					else
					{
					strExisting = objReader["SCrNoPrefix"].ToString();		
					strPExisting = objReader["PCrNoPrefix"].ToString();
					}					
				}
				objReader.Close();
				objCommand.Dispose();
				// An existing number is returned unchanged only if one was given, the S and P
				// prefixes for this kind are equal after trimming, and it is not a draft number.
				// For example, with both prefixes "INV", "INV0012" is kept, while "DRAFT/0003"
				// gets a fresh number. No counter is written.
				if(strTempExitingDocNo != "")
				{
					if(strExisting.Trim() == strPExisting.Trim())
					{
						if(strTempExitingDocNo.IndexOf("DRAFT/") < 0)
						{
							InvoiceNumber = strTempExitingDocNo;
							return true;
						}
					}
				}
				int intTempNo = 0, intMaxNo = 0;
				string strTransType = "";

				// Every table ProcessTable is called with is in this list, so the branch runs
				// whenever UseSameSequence is on. It uses the search across both invoices and
				// credit notes, so the two share one run of numbers.
				if(boolUseSameSequence)
					if(strTableName == "Settings" || strTableName == "CostCentre" || strTableName == "Office"
						|| strTableName == "Department" || strTableName == "Staff")
					{
						if(boolIsInvoice && boolIsStandard)
						{
							strTransType = strInvPrefix;
							intMaxNo = SearchJournalForMaxNumber(strTransType);
							// The single-argument search returns highest+1, or 1 when nothing
							// matches, so a result above 1 means the journal already holds a
							// number with this prefix.
							if(intMaxNo > 1)
							{
								// If the old number equals the highest journal number, it is kept.
								// For example, with prefix INV, width 4 and highest INV0041, the
								// search gives 42, so "INV0041" is reused; otherwise the result is
								// INV0042.
								if(strOldInvoiceNumber.Trim() == strTransType + (intMaxNo -1).ToString().PadLeft(intDocPrefixDigit,'0'))
								{
									strInvoiceNumber = strOldInvoiceNumber.Trim();
								}
								else
								{
									// The starting number is a floor: a search result of 42 with
									// SStandInvNo 100 gives 100.
									intMaxNo = Math.Max(intMaxNo,intSStandInvNo);
									if(boolUseInvoiceGenSuffix) 
										strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
									else
										strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');
								}
							}
							else
							{
								intMaxNo = Math.Max(intMaxNo,intSStandInvNo);
								if(boolUseInvoiceGenSuffix) 
									strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
								else
									strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');								
							}
						}
						// P-prefix invoices get no reuse check; the number is always the search
						// result raised to at least SProfInvNo.
						if(boolIsInvoice && !boolIsStandard)
						{
							strTransType = strInvPrefix;
							intMaxNo = SearchJournalForMaxNumber(strTransType);
							intMaxNo = Math.Max(intMaxNo,intSProfInvNo);
							if(boolUseInvoiceGenSuffix) 
								strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
							else
								strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');	
						}
						if(!boolIsInvoice && boolIsStandard)
						{
							strTransType = strInvPrefix;
							intMaxNo = SearchJournalForMaxNumber(strTransType);
							if(intMaxNo > 1)
							{
								if(strOldInvoiceNumber.Trim() == strTransType + (intMaxNo -1).ToString().PadLeft(intDocPrefixDigit,'0'))
								{
									strInvoiceNumber = strOldInvoiceNumber.Trim();
								}
								else
								{
									intMaxNo = Math.Max(intMaxNo,intSStandCrNo);
									if(boolUseInvoiceGenSuffix) 
										strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
									else
										strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');	
								}
							}
							else
							{
								intMaxNo = Math.Max(intMaxNo,intSStandCrNo);
								if(boolUseInvoiceGenSuffix) 
									strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
								else
									strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');	
							}
						}
						if(!boolIsInvoice && !boolIsStandard)
						{
							strTransType = strInvPrefix;
							intMaxNo = SearchJournalForMaxNumber(strTransType);
							intMaxNo = Math.Max(intMaxNo,intSProfCrNo);
							if(boolUseInvoiceGenSuffix) 
								strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
							else
								strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');	
						}
						// Same-sequence numbers are derived from the journal each time, and no
						// counter is written back.
						return true;
					}
				// Per-kind path. For example, SStandInvNo 1, LSStandInvNo 50 and highest journal
				// invoice INV0057 (search gives 58) yield 58, so "INV0058" at width 4, and
				// LSStandInvNo becomes 59.
				if(boolIsInvoice && boolIsStandard)
				{
					intMaxNo = Math.Max(intSStandInvNo, intLSStandInvNo);
					strTransType = strInvPrefix;
					intTempNo = SearchJournalForMaxNumber(strTransType,"Sales Invoice");	
					intMaxNo = Math.Max(intMaxNo, intTempNo);
					if(boolUseInvoiceGenSuffix) 
						strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
					else
						strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');
					// The result of the counter write is returned; if it fails, InvoiceNumber is
					// already set but the method returns false with ErrorMsg filled.
					return UpdateData(strTableName,"LSStandInvNo",intMaxNo + 1,intID);
				}
				if(boolIsInvoice && !boolIsStandard)
				{
					intMaxNo = Math.Max(intSProfInvNo, intLSProfInvNo);	
					strTransType = strInvPrefix;
					intTempNo = SearchJournalForMaxNumber(strTransType,"Sales Invoice");	
					intMaxNo = Math.Max(intMaxNo, intTempNo);
					if(boolUseInvoiceGenSuffix) 
						strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
					else
						strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');
					return UpdateData(strTableName,"LSProfInvNo",intMaxNo + 1,intID);
				}
				// Credit notes search only "Sales Credit Note" rows, so invoices and credit notes
				// sharing a prefix still count separately here.
				if(!boolIsInvoice && boolIsStandard)
				{
					intMaxNo = Math.Max(intSStandCrNo, intLSStandCrNo);
					strTransType = strInvPrefix;
					intTempNo = SearchJournalForMaxNumber(strTransType,"Sales Credit Note");	
					intMaxNo = Math.Max(intMaxNo, intTempNo);
					if(boolUseInvoiceGenSuffix) 
						strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
					else
						strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');
					return UpdateData(strTableName,"LSStandCrNo",intMaxNo + 1,intID);
				}
				if(!boolIsInvoice && !boolIsStandard)
				{
					intMaxNo = Math.Max(intSProfCrNo, intLSProfCrNo);
					strTransType = strInvPrefix;
					intTempNo = SearchJournalForMaxNumber(strTransType,"Sales Credit Note");	
					intMaxNo = Math.Max(intMaxNo, intTempNo);
					if(boolUseInvoiceGenSuffix) 
						strInvoiceNumber = intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0') + strTransType;
					else
						strInvoiceNumber = strTransType + intMaxNo.ToString().PadLeft(intDocPrefixDigit,'0');

					return UpdateData(strTableName,"LSProfCrNo",intMaxNo + 1,intID);
				}
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				return false;
			}	
		}
		/// <summary>
		/// Returns one more than the highest numeric part of a journal DocNo with this prefix, or
		/// suffix in suffix mode, and this transaction type; it returns 0 when nothing matches.
		/// Prefix mode with "INV" (length 3) reads from character 4, so "INV0057" gives 57 and then
		/// 58. Suffix mode cuts the last 3 characters, so "0057INV" gives the same result.
		/// </summary>
		private int SearchJournalForMaxNumber (string strInvPrefix,string strTranType)
		{
			int intLen = strInvPrefix.Length;
			int intTempNo = 0;
			if(boolUseInvoiceGenSuffix)
			{	
				strSQL = "SELECT top 1 CAST(SUBSTRING(DocNo,1,len(DocNo)-" + intLen.ToString() + ") AS int) as MaxDocNo " +
					"FROM Journal WHERE right(DocNo, " + intLen.ToString() + ")= @InvPrefix " +
					"AND ISNUMERIC(SUBSTRING(DocNo,1,len(DocNo)-" + intLen.ToString() + "))<>0 " +
					" and TranType = @TranType " + 
					"Order By CAST(SUBSTRING(DocNo,1,len(DocNo)-" + intLen.ToString() + ") AS int) Desc ";
			}
			else
			{
				// ISNUMERIC restricts the rows so the CAST is only applied to number parts the
				// server accepts as numeric.
				strSQL = "SELECT top 1 CAST(SUBSTRING(DocNo," + (intLen + 1).ToString() + ",20) AS int) as MaxDocNo " + 
					" FROM Journal WHERE LEFT(DocNo, " + intLen.ToString() + ")= @InvPrefix " +
					" AND ISNUMERIC(SUBSTRING(DocNo," + (intLen + 1).ToString() + ",20))<>0 " +
					" and TranType = @TranType " + 
					" Order By CAST(SUBSTRING(DocNo," + (intLen + 1).ToString() + ",20) AS int) Desc ";

			}

			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Add(new SqlParameter("@InvPrefix",System.Data.SqlDbType.VarChar));
				objCommand.Parameters["@InvPrefix"].Value = strInvPrefix;
				// Callers pass "Sales Invoice" or "Sales Credit Note".
				AddCharParameter(objCommand,"@TranType",strTranType);
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					try{
						intTempNo = Convert.ToInt32(objReader["MaxDocNo"].ToString());
					}
					catch
					{
						intTempNo = 0;
					}
					objReader.Close();
				}
				objCommand.Dispose();	
				// Only a positive result is incremented, so an empty search yields 0 and the
				// caller's Math.Max falls back to the stored counter or starting number.
				if(intTempNo > 0)				
					intTempNo++;

				return intTempNo;
			}
			catch(Exception e)
			{
				// On error the message is recorded but a number is still returned, normally 0, and
				// the caller carries on with it.
				strErrMsg = e.ToString();
				return intTempNo;
			}		
		}
		/// <summary>
		/// Same search as above, but over both sales invoices and credit notes. Because 0 is also
		/// incremented, no match returns 1, and INV0041 returns 42.
		/// </summary>
		private int SearchJournalForMaxNumber (string strInvPrefix)
		{
			int intLen = strInvPrefix.Length;
			int intTempNo = 0;
			if(boolUseInvoiceGenSuffix)
			{	
				strSQL = "SELECT top 1 CAST(SUBSTRING(DocNo,1,len(DocNo)-" + intLen.ToString() + ") AS int) as MaxDocNo " +
					"FROM Journal WHERE right(DocNo, " + intLen.ToString() + ")= @InvPrefix " +
					"AND ISNUMERIC(SUBSTRING(DocNo,1,len(DocNo)-" + intLen.ToString() + "))<>0 and (TranType = 'Sales Invoice' or TranType = 'Sales Credit Note') " +
					"Order By CAST(SUBSTRING(DocNo,1,len(DocNo)-" + intLen.ToString() + ") AS int) Desc ";
			}
			else
			{
				strSQL = "SELECT top 1 CAST(SUBSTRING(DocNo," + (intLen + 1).ToString() + ",20) AS int) as MaxDocNo " + 
					"FROM Journal WHERE LEFT(DocNo, " + intLen.ToString() + ")= @InvPrefix " +
					"AND ISNUMERIC(SUBSTRING(DocNo," + (intLen + 1).ToString() + ",20))<>0 " +
					"and (TranType = 'Sales Invoice' or TranType = 'Sales Credit Note') " +
					"Order By CAST(SUBSTRING(DocNo," + (intLen + 1).ToString() + ",20) AS int) Desc ";

			}

			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objCommand = new SqlCommand(strSQL,objConnection);
				objCommand.Parameters.Add(new SqlParameter("@InvPrefix",System.Data.SqlDbType.VarChar));
				objCommand.Parameters["@InvPrefix"].Value = strInvPrefix;
				objReader = objCommand.ExecuteReader();
				if(objReader.Read())
				{
					try{
						intTempNo = Convert.ToInt32(objReader["MaxDocNo"].ToString());
					}
					catch
					{
						intTempNo = 0;
					}
					objReader.Close();
				}
				objCommand.Dispose();	
				if(intTempNo >= 0)				
					intTempNo++;

				return intTempNo;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				return intTempNo;
			}		
		}
		/// <summary>
		/// Writes one integer counter column inside its own transaction, keyed by ID except for
		/// Settings, where every row is updated. Table and column names are joined into the SQL
		/// from ProcessTable's fixed values.
		/// </summary>
		private bool UpdateData(string strTableName,string strFieldName,int intFieldValue,int intID)
		{
			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				if(strTableName != "Settings")
					objCommand.CommandText = "UPDATE " + strTableName + " Set " + strFieldName + " = @FieldName Where ID = @ID";
				else
					objCommand.CommandText = "UPDATE Settings Set " + strFieldName + " = @FieldName";
				if(strTableName != "Settings")
					AddIntParameter(objCommand,"@ID",intID);
				AddIntParameter(objCommand,"@FieldName",intFieldValue);
				objCommand.ExecuteNonQuery();
				// The parameters are cleared before commit so the command object holds none when
				// disposed.
				objCommand.Parameters.Clear();
				objTransaction.Commit();			
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				// Any failure after the transaction began rolls it back, leaving the counter
				// unchanged.
				objTransaction.Rollback();
				objCommand.Dispose();			
				return false;
			}	
		}

/// <summary>
/// Saves the four prefix properties and four starting numbers to every Settings row in one
/// transaction; null or empty prefixes become NULL. Stored counters, AutoInvoice, InvoiceType,
/// PrefixDigit and the two Yes/No flags are not written.
/// </summary>
public bool UpdateData()
{
			try
			{
				if(objConnection.State == System.Data.ConnectionState.Open) objConnection.Close();
				objConnection.Open();
				objTransaction = objConnection.BeginTransaction();
				objCommand = new SqlCommand();
				objCommand.Transaction = objTransaction;
				objCommand.Connection = objConnection;
				objCommand.CommandText = "UPDATE Settings Set " + 
					"SInvPrefix = @SInvPrefix," +
					"PInvPrefix = @PInvPrefix," +
					"SCrNoPrefix = @SCrNoPrefix," +
					"PCrNoPrefix = @PCrNoPrefix, " +
					"SStandInvNo = @SStandInvNo, " +
					"SProfInvNo = @SProfInvNo, " +
					"SStandCrNo = @SStandCrNo, " +
					"SProfCrNo = @SProfCrNo ";
				AddCharParameter(objCommand,"@SInvPrefix",strInvPrefix);
				AddCharParameter(objCommand,"@PInvPrefix",strPInvPrefix);
				AddCharParameter(objCommand,"@SCrNoPrefix",strSCrPrefix);
				AddCharParameter(objCommand,"@PCrNoPrefix",strPCrPrefix);
				AddIntParameter(objCommand,"@SStandInvNo",intSStandInvNo);
				AddIntParameter(objCommand,"@SProfInvNo",intSProfInvNo);
				AddIntParameter(objCommand,"@SStandCrNo",intSStandCrNo);
				AddIntParameter(objCommand,"@SProfCrNo",intSProfCrNo);
				objCommand.ExecuteNonQuery();
				objCommand.Parameters.Clear();
				objTransaction.Commit();			
				objCommand.Dispose();
				return true;
			}
			catch(Exception e)
			{
				strErrMsg = e.ToString();
				// Rollback undoes the partial update, so the Settings row keeps its previous
				// values on failure.
				objTransaction.Rollback();
				objCommand.Dispose();			
				return false;
			}	
}

	}
}
