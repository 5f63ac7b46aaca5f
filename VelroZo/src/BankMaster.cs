/*
 * Holds one bank record's fields in memory and reads or writes them in the BankMaster table over a
 * SqlConnection that the caller hands in through Connection. A caller sets properties such as ID,
 * BankCode, CurrencyID or UserID and then calls one method. FetchData loads a row by ID and
 * FetchGridData returns a list as a DataTable. InsertData, UpdateData, DeleteBank and the two
 * balance methods each run a single statement inside their own local transaction. IsDuplicate and
 * IsTransactionExists run COUNT queries that say whether the code is taken or whether other tables
 * refer to the bank. Most methods catch SqlException and report it through a false or empty
 * result, with the text in ErrorMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Summary description for BankMaster.
	/// </summary>
	///
	
	public class BankMaster
	{
	
		/// <summary>
		/// Set and read only by FetchData; it is replaced on every call.
		/// </summary>
		SqlDataReader		oReader;
		/// <summary>
		/// The caller supplies this through Connection. Each database method closes it if it is
		/// open, then opens it again for its own work.
		/// </summary>
		SqlConnection		sqlConn;
		/// <summary>
		/// Built up by FetchGridData, which picks one of two query shapes.
		/// </summary>
		string 				strSQL;
		/// <summary>
		/// Shared by the write methods. Each call replaces it with a new command, so it only ever
		/// holds the command of the most recent call.
		/// </summary>
		SqlCommand			sqlComm;
		/// <summary>
		/// Holds the transaction of the most recent write call. It is null until the first write.
		/// </summary>
		SqlTransaction		sqlTran;
		/// <summary>
		/// Backing field for ErrorMsg. It is written on failure and never cleared by a later
		/// success, so read it only after a false or empty result.
		/// </summary>
		string 				strErrMsg;

		//-----------------------------------------------------
		//  Member Variable Declaration
		
		private int		intID;
		private string 	strBankCode;
		/// <summary>
		/// IsDuplicate compares this against the exact string "Edit". Any other value, including
		/// "", takes the insert path.
		/// </summary>
		private string	strMode;
		private string	strBankName;
		/// <summary>
		/// Only InsertData and UpdatBalance write this value to the table. UpdateData leaves the
		/// Balance column alone.
		/// </summary>
		private double	dblBalance;
		private int		intUserID;
		/// <summary>
		/// When greater than zero, FetchGridData switches to the client-linked query.
		/// InitDatabaseFields does not reset it, so a value set earlier still applies after a
		/// reset.
		/// </summary>
		private int		intClientID;
		private int		intCurrency;
		

		/// <summary>
		/// Resets the record fields to zero or "". ClientID, Connection and ErrorMsg keep their
		/// current values.
		/// </summary>
		public void InitDatabaseFields()
		{
			intID			=0;
			strBankCode		="";
			strBankName		="";
			dblBalance		=0;
			intUserID		=0;
			strMode			="";
			intCurrency		= 0;
		}

		//-----------------------------
		//  Properties
		//-----------------------------
		
		public int ID{set{intID=value;} get{return intID;}}
		public string BankCode{set{strBankCode=value;} get{return strBankCode;}}
		public string BankName{set{strBankName=value;} get{return strBankName;}}
		public double Balance{set{dblBalance=value;} get{return dblBalance;}}
		public int UserID{set{intUserID=value;} get{return intUserID;}}
		public int ClientID{set{intClientID=value;} get{return intClientID;}}
		public string Mode{set{strMode=value;} get{return strMode;}}
		public string ErrorMsg{set{strErrMsg=value;} get{return strErrMsg;}}
		/// <summary>
		/// This must be assigned before any database method runs. The class opens and closes the
		/// connection but never creates or disposes it.
		/// </summary>
		public SqlConnection Connection{set{sqlConn=value;} get{return sqlConn;}}
		public int CurrencyID{set {intCurrency=value;} get{return intCurrency;}}

		/// <summary>
		/// sqlTran starts as null so that the rollback guard in InsertData can tell no transaction
		/// has begun yet.
		/// </summary>
		public BankMaster()
		{
			sqlTran=null;
			
			InitDatabaseFields();
		}

		/// <summary>
		/// Adds a parameter typed SqlDbType.Char under the given name and sets its value from
		/// strValue. strValue must not be null, because its Length is read.
		/// </summary>
		private void AddCharParameter(SqlCommand objCmd,string strParameterName,string strValue)
		{
			strValue.Trim();
			
			objCmd.Parameters.Add ( new SqlParameter(strParameterName ,SqlDbType.Char));
			objCmd.Parameters [strParameterName].Value = (strValue.Length >0)?strValue :"";
		}

		/// <summary>
		/// Adds an Int parameter under the given name and assigns its value in two steps. The same
		/// pattern is used by the other helpers.
		/// </summary>
		private void AddIntParameter(SqlCommand objCmd,string strParameterName,int iValue)
		{
			objCmd.Parameters.Add ( new SqlParameter(strParameterName ,SqlDbType.Int));
			objCmd.Parameters [strParameterName].Value = iValue;
		}

		/// <summary>
		/// SqlDbType.Float is SQL Server's 8-byte float, which matches a .NET double.
		/// </summary>
		private void AddDblParameter(SqlCommand objCmd,string strParameterName,double dblValue)
		{	
			objCmd.Parameters.Add ( new SqlParameter(strParameterName ,SqlDbType.Float));
			objCmd.Parameters [strParameterName].Value = dblValue;
		}
		//*******************************************************
		//   Data Base Manipulations
		//*******************************************************

		public bool FetchData()
		{
			//--------------------------------
			//  Data Fetching
			//--------------------------------
			try
			{
				// The connection is closed first because SqlConnection.Open throws
				// InvalidOperationException on a connection that is already open.
				if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				sqlComm=new SqlCommand();
				sqlComm.Connection = sqlConn;
				
				sqlComm.CommandText="SELECT BM.BankCode,BM.BankName,BM.CurrencyID FROM BankMaster BM where ID=@ID";

				sqlComm.Parameters.Add ( new SqlParameter("@ID",SqlDbType.Int));
				sqlComm.Parameters ["@ID"].Value = ID;

				oReader=sqlComm.ExecuteReader();

				// If no row has this ID, the fields keep their previous values and the method
				// still returns true.
				if (oReader.Read())
				{
					BankCode 	= oReader["BankCode"].ToString ();
					BankName 	= oReader["BankName"].ToString ();
					// CurrencyID is reset first, so a NULL column leaves it at 0.
					// DBNull.ToString() gives "", and Convert.ToInt32("") throws FormatException,
					// which the empty catch swallows.
					CurrencyID	= 0;
					try
					{
						CurrencyID	= Convert.ToInt32(oReader["CurrencyID"].ToString ());
					}
					catch{}
				}
				oReader.Close ();
				sqlConn.Close();
				sqlComm.Dispose ();

				return true;
			}
			catch(SqlException SqlEx)
			{
				// Only SqlException is handled here. Any other exception leaves the method with
				// the connection still open.
				ErrorMsg = SqlEx.Message.ToString();;
				sqlConn.Close();
				sqlComm.Dispose ();
				return false;
			}
			finally
			{

			}
		}//End of FetchData
	

		
		public DataTable FetchGridData()
		{
			DataTable MyDataTable;
			MyDataTable = new DataTable();

			SqlDataAdapter MyDataAdapter;
			MyDataAdapter = new SqlDataAdapter();

			// With a client set, the query returns only banks linked through ClientBankLink and
			// adds the ClientID column. Without a client, it returns all banks and includes
			// Balance.
			if (ClientID>0)
			{
				strSQL  = "SELECT CBL.ClientID as ClientID,BM.ID, BM.ID as BankID, BM.BankCode,BM.BankName, ";
				strSQL += "CURR.Code as CurrCode,CURR.Description as CurrDesc,CURR.CurrencySymbol ";
				strSQL += "FROM BankMaster BM ";
				strSQL += "INNER Join ClientBankLink CBL on BM.ID=CBL.BankID ";
				// Because this is a LEFT join, a bank with no matching currency still appears,
				// with NULL CurrCode, CurrDesc and CurrencySymbol.
				strSQL += "LEFT Join Currency CURR on CURR.ID=BM.CurrencyID ";
				strSQL += "where ClientID=@ClientID ";
			}
			else
			{
				strSQL  = "SELECT BM.ID, BM.ID as BankID, BM.BankCode,BM.BankName,BM.Balance, ";
				strSQL += "CURR.Code as CurrCode,CURR.Description as CurrDesc,CURR.CurrencySymbol ";
				strSQL += "FROM BankMaster BM ";
				strSQL += "LEFT Join Currency CURR on CURR.ID=BM.CurrencyID ";
			}

			// The connection is left closed so that SqlDataAdapter.Fill opens it itself and closes
			// it again afterwards.
			if(sqlConn.State != ConnectionState.Closed)
			{sqlConn.Close();}

			MyDataAdapter.SelectCommand  =  new SqlCommand(strSQL, sqlConn);
			if (ClientID>0)
			{
				MyDataAdapter.SelectCommand.Parameters.Add ( new SqlParameter("@ClientID",SqlDbType.Int));
				MyDataAdapter.SelectCommand.Parameters["@ClientID"].Value = ClientID;
			}
			try
			{
				// On a SqlException the caller gets back the table as it stands, possibly empty,
				// and ErrorMsg holds the message.
				MyDataAdapter.Fill(MyDataTable);
			}
			catch(SqlException SqlEx)
			{
				ErrorMsg = SqlEx.Message.ToString();;
			}
			finally
			{
				sqlConn.Close();
				MyDataAdapter.Dispose();
			}
			
			return MyDataTable;
		}//End of FetchGridData



		/// <summary>
		/// Inserts a new row from the current fields. The database-generated ID is not read back,
		/// so the ID property stays as it was.
		/// </summary>
		public bool InsertData()
		{
			//-------------------------------
			//  Insertion of New Data
			//-------------------------------
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				//start a local transaction
				sqlTran = sqlConn.BeginTransaction ();
				
				sqlComm=new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
				sqlComm.CommandText="INSERT INTO BankMaster(BankCode,BankName,Balance,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn,CurrencyID) ";
				sqlComm.CommandText+="VALUES(@BankCode,@BankName,@Balance,@CreatedBy,@CreatedOn,@LastChangedBy,@LastChangedOn,@CurrencyID) ";

				AddCharParameter(sqlComm,"@BankCode",BankCode);
				AddCharParameter(sqlComm,"@BankName",BankName);
				AddDblParameter(sqlComm,"@Balance",Balance);

				// UserID is written to both CreatedBy and LastChangedBy, so a new row starts out
				// recorded as last changed by its creator.
				sqlComm.Parameters.Add ( new SqlParameter("@CreatedBy",SqlDbType.Int));
				sqlComm.Parameters.Add ( new SqlParameter("@CreatedOn",SqlDbType.DateTime));
				sqlComm.Parameters.Add ( new SqlParameter("@LastChangedBy",SqlDbType.Int));
				sqlComm.Parameters.Add ( new SqlParameter("@LastChangedOn",SqlDbType.DateTime));
				sqlComm.Parameters.Add ( new SqlParameter("@CurrencyID",SqlDbType.Int));


				sqlComm.Parameters ["@CreatedBy"].Value = UserID;
				// DateTime.Now is read separately for each column, so CreatedOn and LastChangedOn
				// can differ by a few ticks.
				sqlComm.Parameters ["@CreatedOn"].Value = System.DateTime.Now;
				sqlComm.Parameters ["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters ["@LastChangedOn"].Value = System.DateTime.Now;
				sqlComm.Parameters ["@CurrencyID"].Value = CurrencyID;

				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();
				
				sqlTran.Commit();
				sqlConn.Close();
				sqlComm.Dispose();
				sqlTran.Dispose();
				
				return true;
			}
			catch(SqlException ex)
			{
				ErrorMsg = ex.Message;
				// sqlTran.Connection becomes null once a transaction has been committed or rolled
				// back. That guard keeps a transaction left over from an earlier call from being
				// rolled back a second time, and it also covers the case where sqlTran is still
				// null.
				if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
				if (sqlComm != null) sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{
				
			}
		}//End of InsertData


		/// <summary>
		/// Writes the code, name, currency and last-change stamp for the row with this ID. The
		/// Balance and Created columns are not touched.
		/// </summary>
		public bool UpdateData()
		{
			//--------------------------
			//  Updation of Data
			//--------------------------
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				//start a local transaction
				sqlTran = sqlConn.BeginTransaction ();
				
				sqlComm=new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
				sqlComm.CommandText="UPDATE BankMaster Set BankCode=@BankCode,BankName=@BankName,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn,CurrencyID=@CurrencyID Where ID = @ID";

				AddIntParameter(sqlComm,"@ID",ID);
				AddCharParameter(sqlComm,"@BankCode",BankCode);
				AddCharParameter(sqlComm,"@BankName",BankName);
				
				
				sqlComm.Parameters.Add ( new SqlParameter("@LastChangedBy",SqlDbType.Int));
				sqlComm.Parameters.Add ( new SqlParameter("@LastChangedOn",SqlDbType.DateTime));
				sqlComm.Parameters.Add ( new SqlParameter("@CurrencyID",SqlDbType.Int));

				sqlComm.Parameters ["@LastChangedBy"].Value = UserID;
				sqlComm.Parameters ["@LastChangedOn"].Value = System.DateTime.Now;
				sqlComm.Parameters ["@CurrencyID"].Value = CurrencyID;

				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				
				sqlConn.Close();
				sqlComm.Dispose ();

				return true;
			}
			catch(SqlException SqlEx)
			{
				ErrorMsg = SqlEx.Message.ToString();;
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{
				
			}
		}//End of UpdateData

		/// <summary>
		/// Deletes the row with this ID. Deleting an ID that does not exist affects zero rows and
		/// still returns true.
		/// </summary>
		public bool DeleteBank()
		{
			//-------------------------------------
			// Delete the Record
			//-------------------------------------
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				//start a local transaction
				sqlTran = sqlConn.BeginTransaction ();
				
				sqlComm=new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
				sqlComm.CommandText="DELETE FROM BankMaster WHERE ID = @ID";
				
				AddIntParameter(sqlComm,"@ID",ID);
								
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				
				sqlConn.Close();
				sqlComm.Dispose ();
				
				return true;
			}
			catch(Exception Ex)
			{
				// Unlike the other methods, this catches any exception and stores its full
				// ToString() text, including the stack trace.
				strErrMsg=Ex.ToString();
				sqlTran.Rollback();
				sqlConn.Close();
				sqlComm.Dispose ();
				return false;
			}
		}//End of DeleteBank

		/// <summary>
		/// Overwrites the stored balance of row ID with the in-memory Balance, replacing it rather
		/// than adjusting it.
		/// </summary>
		public bool UpdatBalance()
		{
			//-------------------------------------
			// update the Balance in Bank Master
			//-------------------------------------
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				//start a local transaction
				sqlTran = sqlConn.BeginTransaction ();
				
				sqlComm=new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
				sqlComm.CommandText="UPDATE BankMaster Set Balance=@Balance Where ID=@ID";

				AddIntParameter(sqlComm,"@ID",ID);
				AddDblParameter(sqlComm,"@Balance",Balance);	
				
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				
				sqlConn.Close();
				sqlComm.Dispose ();
				
				return true;
			}
			catch(SqlException SqlEx)
			{
				ErrorMsg = SqlEx.Message.ToString();;
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{
				
			}
		}//End of UpdatBalance

		/// <summary>
		/// Adjusts the stored balance of intBankID in SQL itself, so no prior read is needed. For
		/// example, with a balance of 500 and dblAmount 120, true gives 620 and false gives 380.
		/// This method does not use the ID or Balance properties.
		/// </summary>
		public bool UpdateBalance(bool boolPositive,int intBankID,double dblAmount)
		{
			//-------------------------------------
			// update the Balance in Bank Master
			//-------------------------------------
			try
			{
				if (sqlConn.State == System.Data.ConnectionState.Open) sqlConn.Close();
				sqlConn.Open();

				//start a local transaction
				sqlTran = sqlConn.BeginTransaction ();
				
				sqlComm=new SqlCommand();
				sqlComm.Transaction = sqlTran;
				sqlComm.Connection = sqlConn;
				if (boolPositive)
					sqlComm.CommandText="UPDATE BankMaster Set Balance=Balance+@Balance Where ID=@ID";
				else
					sqlComm.CommandText="UPDATE BankMaster Set Balance=Balance-@Balance Where ID=@ID";

				AddIntParameter(sqlComm,"@ID",intBankID);
				AddDblParameter(sqlComm,"@Balance",dblAmount);	
				
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlTran.Commit();
				
				sqlConn.Close();
				sqlComm.Dispose ();
				
				return true;
			}
			catch(SqlException SqlEx)
			{
				ErrorMsg = SqlEx.Message.ToString();;
				sqlTran.Rollback();
				sqlComm.Dispose();
				sqlConn.Close();
				return false;
			}
			finally
			{
				
			}
		}//End of UpdateBalance

		/// <summary>
		/// Counts the rows that already use BankCode. In "Edit" mode the row with the current ID is
		/// left out, so a record being saved under its own code is not counted against itself.
		/// </summary>
		public bool IsDuplicate()
		{
			//-------------------------------
			//  Checking for duplication
			//-------------------------------
			if(sqlConn.State != ConnectionState.Closed)
			{sqlConn.Close();}

			string strTempSQL ;

			if ( strMode == "Edit"  )
			{
				strTempSQL="Select Count(*) as Cnt from BankMaster where BankCode=@BankCode and ID<>@ID";
			}
			else
			{
				strTempSQL="Select Count(*) as Cnt from BankMaster where BankCode=@BankCode ";
			}

			SqlCommand aCmd = new SqlCommand();
			aCmd.CommandText = strTempSQL;
			aCmd.Connection = sqlConn;


			AddCharParameter(aCmd,"@BankCode",				BankCode);
			// @ID is added in both modes, but only the Edit query refers to it.
			AddIntParameter(aCmd,"@ID",						ID);
			
			
			try
			{
				aCmd.Connection.Open ();
				SqlDataReader dr = null;
				dr = aCmd.ExecuteReader ();

				if(dr != null)
				{
					while(dr.Read ())
					{
						// COUNT(*) always returns one row. For example, a Cnt of 1 gives true and
						// a Cnt of 0 gives false.
						return (Convert.ToInt32 (dr["CNT"].ToString ())>=1);
					}

					dr.Close ();
					return true;
				}
			}
			catch(SqlException err)
			{
				// The wait cursor is reset here because the caller's dialog may be showing an
				// error next.
				Cursor.Current=Cursors.Default;
				ErrorMsg = err.Message;
				aCmd.Dispose ();
				return false;
			}
			finally
			{
				aCmd.Dispose ();
			}
			return false;
		}//End of IsDuplicate

		/// <summary>
		/// Reports whether any other table refers to bank ID. It checks ClientBankLink,
		/// ClientReceipt, ClientPayments, ClientTransfers.FromBankID and ClientTransfers.ToBankID
		/// in that order, and returns true at the first count of 1 or more. One command object is
		/// reused for every query.
		/// </summary>
		public bool IsTransactionExists()
		{
			//-------------------------------------
			//  Checking for transaction completion
			//-------------------------------------
			if(sqlConn.State != ConnectionState.Closed)
			{sqlConn.Close();}
			bool boolResult = false;
			string strTempSQL = "";


			// This is the first of the five COUNT queries. Each later query runs only when the one
			// before it found no rows.
			strTempSQL="Select Count(*) as Cnt from ClientBankLink where BankID=@BankID ";

			SqlCommand aCmd = new SqlCommand();
			aCmd.CommandText = strTempSQL;
			aCmd.Connection = sqlConn;

			AddIntParameter(aCmd,"@BankID",ID);
			
			try
			{
				aCmd.Connection.Open ();
				SqlDataReader dr = null;
				dr = aCmd.ExecuteReader ();

				if(dr != null)
				{
					while(dr.Read ())
					{
						boolResult = (Convert.ToInt32 (dr["CNT"].ToString ())>=1);
					}

					dr.Close ();
				}
			}
			catch(SqlException err)
			{
				Cursor.Current=Cursors.Default;
				ErrorMsg = err.Message;
				aCmd.Dispose ();
				return false;
			}
			if (boolResult)
				return true; // exist
			else
			{
				//-------------------------------------
				//  Checking for transaction completion
				//-------------------------------------
				if(sqlConn.State != ConnectionState.Closed)
				{sqlConn.Close();}


				strTempSQL="Select Count(*) as Cnt from ClientReceipt where BankID=@BankID ";

				aCmd.CommandText = strTempSQL;
				aCmd.Connection = sqlConn;

				// The parameters are cleared before @BankID is added again, so the reused command
				// carries a single @BankID value.
				aCmd.Parameters.Clear();
				AddIntParameter(aCmd,"@BankID",ID);
			
				try
				{
					aCmd.Connection.Open ();
					SqlDataReader dr = null;
					dr = aCmd.ExecuteReader ();

					if(dr != null)
					{
						while(dr.Read ())
						{
							boolResult = (Convert.ToInt32 (dr["CNT"].ToString ())>=1);
						}

						dr.Close ();
					}
				}
				catch(SqlException err)
				{
					Cursor.Current=Cursors.Default;
					ErrorMsg = err.Message;
					aCmd.Dispose ();
					return false;
				}
				if (boolResult)
					return true; // exist
				else
				{
					//-------------------------------------
					//  Checking for transaction completion
					//-------------------------------------
					if(sqlConn.State != ConnectionState.Closed)
					{sqlConn.Close();}


					// This query runs only when neither ClientBankLink nor ClientReceipt refers to
					// the bank.
					strTempSQL="Select Count(*) as Cnt from ClientPayments where BankID=@BankID ";

					aCmd.CommandText = strTempSQL;
					aCmd.Connection = sqlConn;

					aCmd.Parameters.Clear();
					AddIntParameter(aCmd,"@BankID",ID);
			
					try
					{
						aCmd.Connection.Open ();
						SqlDataReader dr = null;
						dr = aCmd.ExecuteReader ();

						if(dr != null)
						{
							while(dr.Read ())
							{
								boolResult = (Convert.ToInt32 (dr["CNT"].ToString ())>=1);
							}

							dr.Close ();
						}
					}
					catch(SqlException err)
					{
						Cursor.Current=Cursors.Default;
						ErrorMsg = err.Message;
						aCmd.Dispose ();
						return false;
					}
					if (boolResult)
						return true; // exist
					else
					{
						//-------------------------------------
						//  Checking for transaction completion
						//-------------------------------------
						if(sqlConn.State != ConnectionState.Closed)
						{sqlConn.Close();}


						// Checks transfers where the bank is the source; the next step checks
						// transfers where the bank is the destination.
						strTempSQL="Select Count(*) as Cnt from ClientTransfers where FromBankID=@BankID ";

						aCmd.CommandText = strTempSQL;
						aCmd.Connection = sqlConn;

						aCmd.Parameters.Clear();
						AddIntParameter(aCmd,"@BankID",ID);
			
						try
						{
							aCmd.Connection.Open ();
							SqlDataReader dr = null;
							dr = aCmd.ExecuteReader ();

							if(dr != null)
							{
								while(dr.Read ())
								{
									boolResult = (Convert.ToInt32 (dr["CNT"].ToString ())>=1);
								}

								dr.Close ();
							}
						}
						catch(SqlException err)
						{
							Cursor.Current=Cursors.Default;
							ErrorMsg = err.Message;
							aCmd.Dispose ();
							return false;
						}
						if (boolResult)
							return true; // exist
						else
						{
							//-------------------------------------
							//  Checking for transaction completion
							//-------------------------------------
							
							strTempSQL="Select Count(*) as Cnt from ClientTransfers where ToBankID=@BankID ";

							if(sqlConn.State != ConnectionState.Closed)
							{sqlConn.Close();}

							aCmd.CommandText = strTempSQL;
							aCmd.Connection = sqlConn;

							aCmd.Parameters.Clear();
							AddIntParameter(aCmd,"@BankID",ID);
			
							try
							{
								aCmd.Connection.Open ();
								SqlDataReader dr = null;
								dr = aCmd.ExecuteReader ();

								if(dr != null)
								{
									while(dr.Read ())
									{
										boolResult = (Convert.ToInt32 (dr["CNT"].ToString ())>=1);
									}

									dr.Close ();
								}
							}
							catch(SqlException err)
							{
								Cursor.Current=Cursors.Default;
								ErrorMsg = err.Message;
								aCmd.Dispose ();
								return false;
							}
							finally
							{
								// This finally block exists only on the last query. Earlier
								// queries that return true do so without explicitly closing the
								// connection here.
								if(sqlConn.State != ConnectionState.Closed)
								{sqlConn.Close();}

								aCmd.Dispose ();
							}

							// This is reached only after all five counts are zero or the last
							// count decides the result, so false means no table checked here
							// refers to the bank.
							return boolResult;

						}
					}
				}
			}
		}//End of IsTransactionExists

		

	}
}
