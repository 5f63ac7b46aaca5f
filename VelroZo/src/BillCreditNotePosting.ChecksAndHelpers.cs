/*
 * Recomputes per-job fee balances for a client and runs the checks and lookups used when posting
 * or changing a sales credit note. The fee balance path stages signed amounts from WIP and Journal
 * into a scratch table named after the client, sums them per job in a second scratch table, and
 * writes the totals into Job. The deletion and edit checks copy WIP rows into a table named after
 * the journal, back out that journal's WIPAllocation amounts, then count rows whose allocated
 * amount exceeds net. Most methods open their own connection from this.Connection's string, but
 * GetBillCurrentStatus and GetVATDate run on the shared Connection and leave it open after a
 * successful read.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{	
  public partial class BillCreditNotePosting	
	{
		/// <summary>
		/// Signs used: bills and sales credit notes add GrossAmount, receipts subtract GrossAmount
		/// plus AllocDisc, and fees journal debits add while credits subtract. For example, a job
		/// with a 1000 bill and a 600 receipt carrying 10 discount stages rows 1000 and -610, so
		/// its balance is 390.
		/// </summary>
		public void UpdateClientJobFeesBalance(int intClientID)
		{
			SqlConnection cnn=new SqlConnection(this.Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand("",cnn);
			cmd.Parameters.Clear();
			if (cnn.State == ConnectionState.Closed)
				cnn.Open();
			string mySql=String.Empty;

			// The scratch table name carries the client ID, so two runs for the same client use
			// the same table.
			string strCTemp = "Temp_CFees"+intClientID.ToString();

			//Drop Table Temp_CFees if it has been created 
			try{
				// The drop sits in an empty catch so that a missing table, the usual case, is
				// ignored.
				mySql="DROP TABLE "+strCTemp;
				cmd.CommandText=mySql;
				cmd.ExecuteNonQuery();
			}catch{}
              	
			mySql="CREATE TABLE "+strCTemp+" (JobID int, Amount numeric(16,2)) " ;
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();
			
			mySql="INSERT INTO "+strCTemp+" SELECT JobID, SUM(GrossAmount) FROM WIP ";
			mySql+="WHERE TranType IN ('Bill','Sales Credit Note') AND TranSubType = 'Bills Raised' ";
			// With draft billing on, only bill rows whose SignedOff is 'Yes', null or blank count
			// toward the balance.
			if(strDraftBilling=="Yes")
				mySql+="And (WIP.SignedOff='Yes' or WIP.SignedOff is null or WIP.SignedOff='') ";
			mySql+="and ClientID = "+intClientID.ToString()+" GROUP BY JobID ";
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();

			// Receipts reduce the balance by both the cash and the discount allowed, and JobID > 0
			// leaves out receipts not tied to a job.
			mySql="INSERT INTO "+strCTemp+" SELECT JobID, SUM(-GrossAmount-AllocDisc) FROM WIP ";
			mySql+="WHERE TranType = 'Receipt' ";
			mySql+="AND JobID > 0 and ClientID = "+intClientID.ToString()+" GROUP BY JobID ";
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();

			mySql="INSERT INTO "+strCTemp+" SELECT JobID, SUM(GrossAmount) FROM Journal ";
			mySql+="WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
			mySql+="AND Debit <> 0 and ClientID = "+intClientID.ToString()+" GROUP BY JobID ";
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();

			mySql="INSERT INTO "+strCTemp+" SELECT JobID, SUM(-GrossAmount) FROM Journal ";
			mySql+="WHERE TranType In ('Fees Journal','Currency Adjustment') AND TranSubType = 'Master Control' ";
			mySql+="AND Credit <> 0 and ClientID = "+intClientID.ToString()+" GROUP BY JobID ";
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();

			string strBalTemp="Temp_Balance"+intClientID.ToString();
			//Drop Table Temp_Balance if it has been created 
			try{
				mySql="DROP TABLE "+strBalTemp;
				cmd.CommandText=mySql;
				cmd.ExecuteNonQuery();
			}catch{}

			mySql="CREATE TABLE "+strBalTemp+" (JobID int, Amount numeric(16,2)) " ;
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();

			// Each source can add one row per job, so this second GROUP BY collapses up to four
			// rows into one total per job.
			mySql="INSERT INTO "+strBalTemp+" SELECT JobID, SUM(Amount) FROM "+strCTemp+" GROUP BY JobID ";
			cmd.CommandText =mySql;
			cmd.ExecuteNonQuery();
			
			//Drop Table Temp_CFees if it has been created 
			try{
				mySql="DROP TABLE "+strCTemp;
				cmd.CommandText=mySql;
				cmd.ExecuteNonQuery();
			}catch{}


			// The update is an inner join to the totals table, so a job with no staged rows keeps
			// its previous FeesBalance.
			mySql="UPDATE Job SET Job.FeesBalance = "+strBalTemp+".Amount ";
			mySql+="FROM Job, "+strBalTemp+" ";
            mySql+="WHERE Job.ID = "+strBalTemp+".JobID and Job.ClientID = "+intClientID.ToString()+" ";

			cmd.CommandText=mySql;
			cmd.ExecuteNonQuery();

			//Drop Table Temp_Balance if it has been created 
			try{
				mySql="DROP TABLE "+strBalTemp;
				cmd.CommandText=mySql;
				cmd.ExecuteNonQuery();
			}catch{}
			cnn.Close();
			cnn.Dispose();
			cmd.Dispose();
			cmd.Cancel();
		}

		/// <summary>
		/// Rounds half away from zero to intDigit places. For example, 2.345 with 2 digits scales
		/// to 234.5, and floor(234.5 + 0.5) gives 235, so the result is 2.35. For -2.345 the sign
		/// is put back, giving -2.35.
		/// </summary>
		private double Round(double dblVal,int intDigit)
		{
			//Round by 2 digit
			double dblTemp= Convert.ToDouble(Convert.ToString(dblVal * Math.Pow(10,intDigit)));
			double dblRes = Math.Sign(dblTemp)*Math.Floor(Math.Abs(dblTemp)+0.5);
			double dblRes2 =(dblRes/(Math.Pow(10,intDigit)));
			return dblRes2;
		}


		/// <summary>
		/// Returns the rate of the first row whose StartDate to FinishDate range contains dt. It
		/// returns 0 when no range matches or when a SqlException occurs, after showing a message
		/// box.
		/// </summary>
		private double GetCurrencyRate(int intCurrencyID, DateTime dt)
		{

			double dblRate = 0;
			string strSql = "SELECT RATE FROM CURRENCYRATE Where CURRENCYID = @CURRID AND STARTDATE <= @DT AND FINISHDATE >= @DT";
				SqlConnection cnn=new SqlConnection(this.Connection.ConnectionString);
				SqlCommand cmd = new SqlCommand(strSql,cnn);
			try
			{
				if(cnn.State==ConnectionState.Closed)
				{
					cnn.Open();
				}
				cmd.Parameters.Add(new SqlParameter("@CURRID", SqlDbType.Int));
				cmd.Parameters["@CURRID"].Value = intCurrencyID;
				cmd.Parameters.Add(new SqlParameter("@DT", SqlDbType.DateTime));
				cmd.Parameters["@DT"].Value = dt;
				SqlDataReader myReader;
				myReader = cmd.ExecuteReader();

				if(myReader.Read())
				{
					// The rate goes through its string form and is parsed as a double.
					dblRate = Convert.ToDouble(myReader["RATE"].ToString());
				}
				myReader.Close();
				cnn.Close();
				cnn.Dispose();
				cmd.Dispose();
				return dblRate;
			}
			catch(SqlException ex)
			{
				cnn.Close();
				cnn.Dispose();
				MessageBox.Show("Read Currency Rate" ,ex.Message);
				return dblRate;
			}
		}

		/// <summary>
		/// Returns 0 when the client is missing, when its CurrencyID is null (read as an empty
		/// string), or on a SqlException, whose message goes to strErrMsg. If several rows came
		/// back, the last one would win.
		/// </summary>
		private int ClientCurrencyID(int intClientID) 
		{ 
      			Cursor.Current = Cursors.WaitCursor;
			int intCurrenctID = 0;
			string strSql = "Select CurrencyID from Client where ID=@ID ";
			SqlConnection cnn = new SqlConnection(this.Connection.ConnectionString);
			SqlCommand cmd = new SqlCommand(strSql,cnn);
			cmd.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
			cmd.Parameters["@ID"].Value = intClientID;

			SqlDataReader myReader = null;

			try
			{
				if(cnn.State==ConnectionState.Closed)
				{
					cnn.Open();
				}
				myReader = cmd.ExecuteReader();
				while(myReader.Read())
				{
					if (myReader["CurrencyID"].ToString() != "") intCurrenctID=Convert.ToInt32(myReader["CurrencyID"].ToString());
				}
				myReader.Close();
				cnn.Close();
				cnn.Dispose();
				cmd.Dispose();
        				Cursor.Current = Cursors.Default;
				return intCurrenctID;
			}
			catch(SqlException ex)
			{
				Cursor.Current = Cursors.Default;
				strErrMsg=ex.Message;
				cnn.Close();
				cnn.Dispose();
				if (myReader != null) myReader.Close();
				cmd.Dispose();
				return intCurrenctID;
			}
		}


		/// <summary>
		/// Finds each job touched by this sales credit note journal and, for that job, checks
		/// whether any time, expense or journal WIP row would still be over-allocated once this
		/// journal's allocations are taken off. One such row makes the result false and stops the
		/// loop. A journal with no sales credit note rows is deletable.
		/// </summary>
		public bool IsDeleteable(int intJournalID)
		{
			bool blnDeleteable=true;
			SqlConnection cnn=new SqlConnection(this.Connection.ConnectionString);
			if(cnn.State!=ConnectionState.Closed)cnn.Close();
			cnn.Open();

			string strSql;
			// GROUP BY JobID yields one row per job, so each job is checked once.
			strSql="Select JobID from WIP where TranType='Sales Credit Note' and JournalID="+intJournalID+" group by JobID ";
			SqlCommand cmd=new SqlCommand(strSql,cnn);
			SqlDataReader myReader=cmd.ExecuteReader();
			int intJobID=0;
			string strTemp="";

			while(myReader.Read())
			{
				intJobID=0;
				intJobID=SetIntegerValue(myReader["JobID"]);
				// A second connection is needed because cnn is still busy with the open myReader,
				// and a connection without multiple active result sets cannot run another command
				// meanwhile.
				SqlConnection cnn1=new SqlConnection(this.Connection.ConnectionString);
				if(cnn1.State!=ConnectionState.Closed)cnn1.Close();
				cnn1.Open();
				SqlCommand cmd1=new SqlCommand("",cnn1);
				//Drop Temp Table if it is there 
				string strTempSch="TempWip"+intJournalID.ToString();
				try
				{
					strTemp= "DROP TABLE "+strTempSch.Trim();
					cmd1.CommandText=strTemp;
					cmd1.ExecuteNonQuery();
				}
				catch
				{
				}
				//Create Temp Table with Wip Data for Job 
				strTemp= "select ID,TranDate,TranType,ClientID,JobID,NetAmount,AllocAmount into "+strTempSch.Trim()+" from wip where trantype in ('time','expense','journal') and jobid="+intJobID.ToString();
				cmd1.CommandText=strTemp;
				cmd1.ExecuteNonQuery();
				//update temp wip table 'AllocAmount' with existing allocation for that wip data 
				strTemp="update "+strTempSch.Trim()+" set "+strTempSch.Trim()+".allocamount = "+strTempSch.Trim()+".allocamount - wipallocation.amount from "+strTempSch.Trim()+", wipallocation "
					+"where "+strTempSch.Trim()+".id = wipallocation.wipid and wipallocation.adjid = "+intJournalID.ToString();
				cmd1.CommandText=strTemp;
				cmd1.ExecuteNonQuery();
				//Select All wip for the Job where allocAmount>NetAmount 
				strTemp="select Count(*) as CNT from "+strTempSch.Trim()+" where abs(allocamount) > abs(netamount) ";
				cmd1.CommandText=strTemp;
				SqlDataReader reader=cmd1.ExecuteReader();
				if(reader.Read())
				{
					if(SetIntegerValue(reader["CNT"].ToString())>0)
					{
						blnDeleteable=false;
						reader.Close();
						cnn1.Close();
						cmd1.Dispose();
						// Leaving early skips the drop below, and the table left behind is removed
						// by the drop at the start of the next check for this journal.
						break;
					}
				}
				reader.Close();
				cnn1.Close();
				cmd1.Dispose();
				//Drop Temp Table 
				try
				{
					strTemp="DROP TABLE "+strTempSch.Trim();
					// The connection was closed to release the reader, so it is reopened just for
					// the drop.
					cnn1.Open();
					cmd1.CommandText=strTemp;
					cmd1.Connection=cnn1;
					cmd1.ExecuteNonQuery();
					cnn1.Close();
				}
				catch{}
				cnn1.Dispose();
			}
			myReader.Close();
			cnn.Close();
			cnn.Dispose();
			cmd.Dispose();
			return blnDeleteable;

		}

		/// <summary>
		/// Same test as IsDeleteable, but for a single WIP row. After this journal's allocations
		/// are backed out, dblAllocAmt is subtracted once more before the over-allocation count.
		/// For example, an allocation of 500 with 200 from this journal and dblAllocAmt 100 leaves
		/// 200, which is then compared with NetAmount.
		/// </summary>
		public bool IsEditable (int intJournalID,int intWIPID,double dblAllocAmt)
		{
  			
  			bool blnEditable=true;
  			string strSql="";
					SqlConnection cnn=new SqlConnection(this.Connection.ConnectionString);
					if(cnn.State!=ConnectionState.Closed)cnn.Close();
					cnn.Open();
					SqlCommand cmd=new SqlCommand("",cnn);
          			// The timeout is 300 seconds, so the scratch-table statements can run for up
          			// to five minutes.
          			cmd.CommandTimeout = 300;
					//Create Temp Table with Wip Data for Job 
					string strTempSch="TempWip"+intJournalID.ToString();
  
					//Drop Temp Table if it is there 
					try
					{
						strSql= "DROP TABLE "+strTempSch.Trim();
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
					}
					catch
					{
					}
  

					// SELECT INTO creates the scratch table with the shape of the selected WIP
					// columns.
					strSql= "select ID,TranDate,TranType,ClientID,JobID,NetAmount,AllocAmount into "+strTempSch.Trim()+" from wip where ID="+intWIPID.ToString();
					cmd.CommandText=strSql;
					cmd.ExecuteNonQuery();
  

					//update temp wip table 'AllocAmount' with existing allocation for that wip data 
					strSql="update "+strTempSch.Trim()+" set "+strTempSch.Trim()+".allocamount = "+strTempSch.Trim()+".allocamount - wipallocation.amount from "+strTempSch.Trim()+", wipallocation "
							+"where "+strTempSch.Trim()+".id = wipallocation.wipid and wipallocation.adjid = "+intJournalID.ToString();
					cmd.CommandText=strSql;
					cmd.ExecuteNonQuery();

					//Deallocate that amount  
					strSql="update "+strTempSch.Trim()+" set "+strTempSch.Trim()+".allocamount =  "+strTempSch.Trim()+".allocamount - @allocamount from "+strTempSch.Trim()+", wipallocation "
						+"where "+strTempSch.Trim()+".id = wipallocation.wipid and wipallocation.adjid = "+intJournalID.ToString();
					cmd.CommandText=strSql;
					cmd.Parameters.Add(new SqlParameter("@allocamount", SqlDbType.Decimal));
					cmd.Parameters["@allocamount"].Value = dblAllocAmt;
					cmd.ExecuteNonQuery();
  
  
					//Select All wip for the Job where allocAmount>NetAmount 
					strSql="select Count(*) as CNT from "+strTempSch.Trim()+" where abs(allocamount) > abs(netamount) ";
					cmd.CommandText=strSql;
					SqlDataReader reader=cmd.ExecuteReader();
					if(reader.Read())
					{
						if(SetIntegerValue(reader["CNT"].ToString())>0)
						{
							blnEditable=false;
						}
					}
					reader.Close();
					cnn.Close();
					cmd.Dispose();
					//Drop Temp Table 
					try
					{
						strSql="DROP TABLE "+strTempSch.Trim();
						cnn.Open();
						// The @allocamount parameter is cleared before the drop, which takes no
						// parameters.
						cmd.Parameters.Clear();
						cmd.CommandText=strSql;
						cmd.ExecuteNonQuery();
						cnn.Close();
						
					}
					catch 
					{
					}
					cnn.Dispose();
					return blnEditable;
  
		}
    #region All Private Functions

		/// <summary>
		/// Reads the status of the Master Control row for the intTranID field. It returns the first
		/// match trimmed, or "" when nothing matches or a SqlException occurs, in which case the
		/// full exception text goes to ErrorMsg.
		/// </summary>
		public string GetBillCurrentStatus()
		{
			string strTranStatus = "";
			string strSql = "";

			strSql= "SELECT CurrentStatus  FROM JOURNAL WHERE TRANTYPE='Sales Credit Note' AND TRANSUBTYPE='Master Control' ";
			strSql+= "AND TRANID = @TRANID ";
			// The shared Connection is opened here if needed and left open afterwards.
			if (Connection.State == ConnectionState.Closed)
			{
				Connection.Open();
			}
			SqlCommand myCommand = new SqlCommand(strSql, this.Connection);

			try
			{
				SqlDataReader myReader = null;
				myCommand.Parameters.Add(new SqlParameter("@TRANID", SqlDbType.Int));
				myCommand.Parameters["@TRANID"].Value = intTranID;
				myReader = myCommand.ExecuteReader();

				while(myReader.Read()) 
				{
					strTranStatus=myReader["CurrentStatus"].ToString().Trim();
					break;
				}
				myReader.Close();
				myCommand.Dispose();
				return strTranStatus;
			}
			catch (SqlException ex)
			{
        				Cursor.Current = Cursors.Default;
				ErrorMsg=ex.ToString();
				myCommand.Dispose();
				return "";
			}
		}

    		/// <summary>
    		/// Lenient converters used on database values: any value Convert cannot handle, such as
    		/// DBNull or non-numeric text, gives 0.
    		/// </summary>
    		private double SetDoubleValue(object Val)
    		{
        			double value = 0;             
        			try
        			{
            				value = Convert.ToDouble(Val);
        			}
        			catch
        			{
        			}
        			return value;
    		}

    		private DateTime SetDateTimeValue(object Val)
    		{
    			// This is DateTime.MinValue, the fallback when Val cannot be converted.
    			DateTime value = new DateTime(1, 1, 1);
    			try
    			{
    				value = Convert.ToDateTime(Val);
    			}
    			catch
    			{
    			}
    			return value;
    		}

    		/// <summary>
    		/// SetIntegerValue returns 0 for input Convert.ToInt32 rejects. Fractional values are
    		/// rounded by Convert rather than truncated.
    		/// </summary>
    		private int SetIntegerValue(object Val)
    		{
    			int value = 0;
    			try
    			{
    				value = Convert.ToInt32(Val);
    			}
    			catch
    			{
    			}
    			return value;
    		}

    		/// <summary>
    		/// Uses the ID field as the journal ID. It returns true when any WIPAllocation row
    		/// points at an Accrued WIP sales credit note line of that journal, and false on a
    		/// SqlException, whose text goes to ErrorMsg.
    		/// </summary>
    		public bool IsAccruedWIPAllocated()
    		{
    			int intCount=0;                            
    			string mySql="";
			mySql="Select Count(WIPID) as TCNT from WIPAllocation where WIPID in(Select ID from WIP where TranType='Sales Credit Note'  ";
			mySql+="and TranSubType='Accrued WIP' and JournalID=@JOURNALID) ";

			SqlConnection cnn=new SqlConnection(this.Connection.ConnectionString);

    			if (cnn.State == ConnectionState.Closed)
    				cnn.Open();

    			SqlCommand myCommand = new SqlCommand(mySql, cnn);

    			try
    			{
    				SqlDataReader myReader = null;
				myCommand.Parameters.Add(new SqlParameter("@JOURNALID", SqlDbType.Int));
				myCommand.Parameters["@JOURNALID"].Value = ID;


    				myReader = myCommand.ExecuteReader();

    				while(myReader.Read()) 
    				{
						// COUNT returns a number even when nothing matches, so intCount is 0 for
						// an empty match.
						if (myReader["TCNT"]== System.DBNull.Value) intCount=0;
						else
    							intCount = int.Parse(myReader["TCNT"].ToString());
    				}
    				myReader.Close();
    				myCommand.Dispose();
    				myCommand = null;
    				cnn.Close();
    				cnn.Dispose();

    				if (intCount>0) return true;

    				return false;
    			}
    			catch (SqlException ex)
    			{
    				ErrorMsg=ex.ToString();
				myCommand.Dispose();
				myCommand = null;
				cnn.Close();
				cnn.Dispose();
				return false;

    			}
    		}


		
		/// <summary>
		/// Convert.ToDateTime(null) gives DateTime.MinValue, which is returned when no non-null
		/// VatDate exists for TranID or a SqlException occurs. If several rows match, the last one
		/// read wins.
		/// </summary>
		public DateTime GetVATDate(int TranID)
		{
			DateTime strVatDate=Convert.ToDateTime(null);
			Cursor.Current = Cursors.WaitCursor;

			string strSql="select VatDate from Journal where TranID=@TranID and TranType='Sales Credit Note' and VatDate is not null ";
			SqlCommand myCommand=new SqlCommand(strSql,this.Connection);
			myCommand.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
			myCommand.Parameters["@TranID"].Value = TranID;

    			try
			{
        				if(this.Connection.State==ConnectionState.Closed)
        				{
            					this.Connection.Open();
        				}

				SqlDataReader myDR=null;
				myDR =  myCommand.ExecuteReader();

				while(myDR.Read())
				{
					// The date goes through its string form before parsing, so it depends on the
					// current culture's date format round-tripping.
					strVatDate=Convert.ToDateTime(myDR["VATDate"].ToString());
				}
				myDR.Close();
				myCommand.Dispose();
            				Cursor.Current = Cursors.Default;
				return strVatDate;
			}
			catch (SqlException ex)
			{
            				Cursor.Current = Cursors.Default;
				strErrMsg=ex.Message;
					// Only the error path closes the shared Connection. A successful read leaves
					// it open for the caller's next command.
					this.Connection.Close();
				myCommand.Dispose();
				return strVatDate;
			}


		}

		/// <summary>
		/// Builds the same allocation-adjusted WIP snapshot as IsEditable, but for the whole client
		/// at once, and returns it as a DataSet that does not depend on the scratch table, which is
		/// dropped before returning.
		/// </summary>
		public DataSet FillDataforEditableCheck(int intJournalID,int intClientID)
		{
			string mySql = "";


			SqlConnection cnn=new SqlConnection(this.Connection.ConnectionString);
			if(cnn.State!=ConnectionState.Closed)cnn.Close();
			cnn.Open();
			SqlCommand myCommand = new SqlCommand("",cnn);
  			myCommand.CommandTimeout = 300;

			//Create Temp Table with Wip Data for Job 
			string strTempSch="TempWip"+intJournalID.ToString();

			//Drop Temp Table if it is there 
			try
			{
				mySql= "DROP TABLE "+strTempSch.Trim();
				myCommand.CommandText=mySql;
				myCommand.ExecuteNonQuery();
			}
			catch
			{
			}

			
			//Create Temp Table with Wip Data for Job 
			mySql="select ID,TranDate,TranType,ClientID,JobID,NetAmount,AllocAmount into "+strTempSch.Trim()+" from wip where clientid>0 "
				+"and (TranType in ('Time','Expense','Journal') and ClientID="+intClientID+")"
				+" or ((TranType in ('Bill','Sales Credit Note') and TranSubType='Accrued WIP') and ParentClientID="+intClientID+")";
			// AND binds before OR, so the query takes either time, expense and journal rows for
			// the client with ClientID > 0, or accrued-WIP bills and credit notes whose
			// ParentClientID is the client.
			myCommand.CommandText=mySql;
			myCommand.ExecuteNonQuery();

			//update temp wip table 'AllocAmount' with existing allocation for that wip data 
			mySql="update "+strTempSch.Trim()+" set "+strTempSch.Trim()+".allocamount = "+strTempSch.Trim()+".allocamount - wipallocation.amount from "+strTempSch.Trim()+", wipallocation "
				+"where "+strTempSch.Trim()+".id = wipallocation.wipid and wipallocation.adjid = "+intJournalID.ToString();
			myCommand.CommandText=mySql;
			myCommand.ExecuteNonQuery();

			DataSet ds = new DataSet(); 
			mySql="select ID,TranDate,TranType,ClientID,JobID,NetAmount,AllocAmount from "+strTempSch.Trim()+"";
			SqlDataAdapter myCmd = new SqlDataAdapter(mySql,cnn);
			// Fill copies the rows into memory, so the DataSet stays usable after the table is
			// dropped and the connection is disposed.
			myCmd.Fill(ds);
			myCmd.Dispose();
			
			cnn.Close();
			myCommand.Dispose();
			//Drop Temp Table 
			try
			{
				mySql="DROP TABLE "+strTempSch.Trim();
				cnn.Open();
				myCommand.Parameters.Clear();
				myCommand.CommandText=mySql;
				myCommand.ExecuteNonQuery();
				cnn.Close();
			}
			catch 
			{

			}
			cnn.Dispose();
			return ds;

		}


		#endregion
	}
}
