/*
 * Maps one row of the SQL Server Workflow table onto properties and moves it to and from the
 * database with ADO.NET. A caller assigns Connection and usually UserID, sets the properties, and
 * then calls InsertData, UpdateData, FetchData or DeleteData. WorkflowID is the key that the last
 * three use and that InsertData fills in. These four methods share one connection and return a
 * bool, putting exception text in ErrorMsg and showing a wait cursor while they run. An unset date
 * is held as DateTime.MinValue, the value of Convert.ToDateTime(null), and is sent to the database
 * as NULL. FetchDataForOutlookSync returns a staff member's workflows shaped as calendar rows, and
 * IsAppointmentExist counts rows that carry a given OutlookID.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Windows.Forms;

namespace VelroZo
{
	/// <summary>
	/// Each property mirrors one column of Workflow. The column names differ for DedlineDate
	/// (DeadlineDate), Year (WorkFlowYear) and Budget (TotBudget).
	/// </summary>
	public class Workflow
	{
	  
		private int	intWorkflowID;
		private int	intClientID;
        private string strStaffIdList;
		private string strResourceID;
		private DateTime dtStartDate;
		private DateTime dtFinishDate;
		private DateTime dtActualStartDate;
		private DateTime dtActualFinishDate;
		private DateTime dtDedlineDate;
		private int	intWorkflowTypeID;
		private string strDetails;
		private int	intPartnerID;
		private int	intManagerID;
		private int	intLeadStaffID;
		private int	intPriority;
		private int	intDraft;
		private int	intOffSite;
		private int	intStageDates;
		private int	intStageBudgets;
		private string strYear;
		private int	intJOBID;
        private string strViewType;
		private double dblBudget;
        private string strNotes;
        private string strGradeIdList;

		/// <summary>
		/// Held on the instance so every data method uses the same connection object. sqlComm is
		/// replaced by a new command at the start of each call.
		/// </summary>
		SqlConnection sqlConn;
		SqlCommand sqlComm;
		/// <summary>
		/// Set only by UpdateData and DeleteData, which begin a transaction and then commit or roll
		/// it back inside the same call.
		/// </summary>
		SqlTransaction sqlTran;

        private int intOutlookID;
        private int intUserID;
        private string strErrMsg;
        /// <summary>
        /// Backs the OutlookID property. None of the insert, update or fetch statements include an
        /// OutlookID column, so this value travels only in memory.
        /// </summary>
        private int intOutlookIdValue;

		public Workflow()
		{
			// Runs Initialize so that every string starts as "" and every date as the MinValue
			// sentinel before any property is read or written.
			Initialize();
		}
		
		
		/// <summary>
		/// Sets every date to Convert.ToDateTime(null), which is DateTime.MinValue. Insert and
		/// Update compare against that exact value to send NULL. The connection is reset to null,
		/// so Connection must be assigned before any data call, because each call dereferences it.
		/// </summary>
		private void Initialize()
		{
			WorkflowID = 0;
			ClientID=0;
			WorkflowTypeID=0;
			StartDate = Convert.ToDateTime(null);
			FinishDate  = Convert.ToDateTime(null);
        	ActualStartDate = Convert.ToDateTime(null);
			ActualFinishDate = Convert.ToDateTime(null);
			DedlineDate = Convert.ToDateTime(null);
			StaffIDList = "";
			GradeIDList = "";
			ResourceID  = "";
			Details="";
			Year="";
			PartnerID = 0;
			JOBID = 0;
			ManagerID = 0;
			LeadStaffID = 0;
			Priority = 0;
			Draft = 0;
			OffSite = 0;
			StageDates = 0;
			StageBudgets = 0;
			ViewType="";
			Budget = 0;
            Notes = "";
			sqlConn = null;
			sqlComm = null;
			sqlTran = null;
            intOutlookID = 0;
            intUserID = 0;
            ErrorMsg = "";

		}

		private bool Validate()
		{

				return true;
		}

		public bool InsertData()
		{
			string strSql;
			SqlDataReader sqlDataReader = null;

			Cursor.Current = Cursors.WaitCursor;
			try
			{
				// Closing first lets Open be called safely on a connection that the caller or an
				// earlier method left open. Open on an already open SqlConnection throws
				// InvalidOperationException.
				if (this.Connection.State == ConnectionState.Open) 
				{
					this.Connection.Close();
				}
				this.Connection.Open();
				sqlComm = new SqlCommand();
				sqlComm.Connection = this.Connection;
				
				strSql = "";
                strSql += "INSERT INTO Workflow (StaffIDList,GradeIDList, ResourceID, StartDate, ";
				 strSql += "FinishDate, ClientID,  WorkFlowTypeID,  ";
				strSql += "Details,  DeadlineDate, Priority, Draft,OffSite,StageDates,StageBudgets,PartnerID, ManagerID, LeadStaffID, WorkFlowYear, JOBID, ViewType, TotBudget,";
				strSql += "ActualStartDate, ActualFinishDate,CreatedBy,CreatedOn,LastChangedBy,LastChangedOn) ";

                strSql += "Values(@StaffIDList,@GradeIDList, @ResourceID, @StartDate, ";
				 strSql += "@FinishDate, @ClientID,  @WorkFlowTypeID,  ";
				strSql += "@Details,  @DeadlineDate, @Priority, @Draft,@OffSite,@StageDates,@StageBudgets, @PartnerID, @ManagerID, @LeadStaffID, @WorkFlowYear, @JOBID, @ViewType, @TotBudget,";
				strSql += "@ActualStartDate, @ActualFinishDate,@CreatedBy,@CreatedOn,@LastChangedBy,@LastChangedOn) ";
				// This SELECT sits in the same batch as the INSERT. The reader therefore gets one
				// row whose column ID holds the identity value generated in this session.
				strSql += "SELECT @@IDENTITY AS ID";

				sqlComm.CommandText = strSql;

				sqlComm.Parameters.Add(new SqlParameter("@StaffIDList", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@StaffIDList"].Value = StaffIDList;

                sqlComm.Parameters.Add(new SqlParameter("@GradeIDList", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@GradeIDList"].Value = GradeIDList;

				sqlComm.Parameters.Add(new SqlParameter("@ResourceID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@ResourceID"].Value = this.ResourceID;


				sqlComm.Parameters.Add(new SqlParameter("@StartDate", System.Data.SqlDbType.DateTime));
				// A StartDate never assigned stays at DateTime.MinValue and is stored as NULL. Any
				// other value, including a real date at midnight, is sent as is. The same test is
				// repeated for every date column below.
				if(StartDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@StartDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@StartDate"].Value = this.StartDate;
				}


				sqlComm.Parameters.Add(new SqlParameter("@FinishDate", System.Data.SqlDbType.DateTime));
				if(FinishDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@FinishDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@FinishDate"].Value = this.FinishDate;
				}

	
				sqlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ClientID"].Value = this.ClientID;

				sqlComm.Parameters.Add(new SqlParameter("@WorkFlowTypeID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@WorkFlowTypeID"].Value = this.WorkflowTypeID;


				sqlComm.Parameters.Add(new SqlParameter("@Details", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Details"].Value = this.Details;


				sqlComm.Parameters.Add(new SqlParameter("@DeadlineDate", System.Data.SqlDbType.DateTime));
				if(DedlineDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@DeadlineDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@DeadlineDate"].Value = this.DedlineDate;
				}

				sqlComm.Parameters.Add(new SqlParameter("@Priority", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@Priority"].Value = this.Priority;

				sqlComm.Parameters.Add(new SqlParameter("@Draft", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@Draft"].Value = this.Draft;

				sqlComm.Parameters.Add(new SqlParameter("@OffSite", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@OffSite"].Value = this.OffSite;

				sqlComm.Parameters.Add(new SqlParameter("@StageDates", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@StageDates"].Value = this.StageDates;

				sqlComm.Parameters.Add(new SqlParameter("@StageBudgets", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@StageBudgets"].Value = this.StageBudgets;

				sqlComm.Parameters.Add(new SqlParameter("@PartnerID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@PartnerID"].Value = this.PartnerID;

				sqlComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@JOBID"].Value = this.JOBID;

				sqlComm.Parameters.Add(new SqlParameter("@ManagerID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ManagerID"].Value = this.ManagerID;

				sqlComm.Parameters.Add(new SqlParameter("@LeadStaffID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@LeadStaffID"].Value = this.LeadStaffID;

				sqlComm.Parameters.Add(new SqlParameter("@WorkFlowYear", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@WorkFlowYear"].Value = this.Year;

				sqlComm.Parameters.Add(new SqlParameter("@ViewType", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@ViewType"].Value = this.ViewType;

				// SqlDbType.Float corresponds to a .NET double, so Budget is passed without
				// conversion.
				sqlComm.Parameters.Add(new SqlParameter("@TotBudget", System.Data.SqlDbType.Float));
				sqlComm.Parameters["@TotBudget"].Value = this.Budget;

				sqlComm.Parameters.Add(new SqlParameter("@ActualStartDate", System.Data.SqlDbType.DateTime));
				if(ActualStartDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@ActualStartDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@ActualStartDate"].Value = this.ActualStartDate;
				}

				sqlComm.Parameters.Add(new SqlParameter("@ActualFinishDate", System.Data.SqlDbType.DateTime));
				if(ActualFinishDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@ActualFinishDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@ActualFinishDate"].Value = this.ActualFinishDate;
				}

				// Both the creator and the last changer are UserID, which is 0 if the caller never
				// set it. CreatedOn and LastChangedOn each take their own DateTime.Now, so they
				// can differ by a few ticks.
				sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@CreatedBy"].Value = this.UserID;

				sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", System.Data.SqlDbType.DateTime));
				sqlComm.Parameters["@CreatedOn"].Value = DateTime.Now;

				
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@LastChangedBy"].Value = this.UserID;

				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;

				// ExecuteReader is used rather than ExecuteNonQuery because the batch ends with a
				// SELECT that returns the new ID.
				sqlDataReader = sqlComm.ExecuteReader();
				//get the newly added id	
				if (sqlDataReader.Read())
					WorkflowID = Convert.ToInt32(sqlDataReader["ID"]);

				// The reader must be closed before the connection is closed or the command is
				// reused.
				sqlDataReader.Close();
				sqlComm.Dispose();
				this.Connection.Close();

				
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (Exception e1)
			{
				// The catch stores e.ToString(), which holds the exception type, message and stack
				// trace, not just the message.
				strErrMsg = e1.ToString();
				if (sqlDataReader != null && !sqlDataReader.IsClosed)
				{ 
					sqlDataReader.Close();
				}
				sqlComm.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
		}
		
		/// <summary>
		/// Rewrites every editable column of the row whose ID equals WorkflowID, inside a
		/// transaction on the shared connection. CreatedBy and CreatedOn are left untouched. If no
		/// row matches, zero rows change and the method still returns true.
		/// </summary>
		public bool UpdateData() 
		{
			Cursor.Current = Cursors.WaitCursor;
			try
			{


				// Unlike InsertData, an already open connection is reused here rather than closed
				// and reopened.
				if (this.Connection.State == ConnectionState.Closed) 
				{
					this.Connection.Open();
				}

				// sqlConn is the same field that the Connection property returns, so the
				// transaction belongs to the connection that was just opened.
				sqlTran = sqlConn.BeginTransaction();		

				sqlComm = new SqlCommand();
				sqlComm.Connection = this.Connection;
				// A SqlCommand run on a connection with an open transaction must be enlisted in
				// that transaction, or execution throws.
				sqlComm.Transaction = sqlTran;
				
				string sql = "";
				sql += "UPDATE Workflow set StaffIDList =@StaffIDList,GradeIDList =@GradeIDList, ResourceID=@ResourceID, StartDate=@StartDate, ";
				sql += "FinishDate=@FinishDate, ClientID=@ClientID, WorkFlowTypeID=@WorkFlowTypeID,  ";
				sql += "Details=@Details,  DeadlineDate=@DeadlineDate, Priority=@Priority, Draft=@Draft,OffSite=@OffSite,StageDates=@StageDates,StageBudgets=@StageBudgets,PartnerID=@PartnerID, JOBID=@JOBID, ViewType = @ViewType, ";
				sql += "ManagerID=@ManagerID, LeadStaffID=@LeadStaffID, WorkFlowYear=@WorkFlowYear, TotBudget = @TotBudget, ActualStartDate=@ActualStartDate, ActualFinishDate=@ActualFinishDate,LastChangedBy=@LastChangedBy,LastChangedOn=@LastChangedOn ";
				// The key comes from WorkflowID. It must hold the ID of an existing row, either
				// from InsertData or set by the caller before FetchData.
				sql += "WHERE ID = @ID ";
				
				sqlComm.CommandText = sql;

				sqlComm.Parameters.Add(new SqlParameter("@StaffIDList", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@StaffIDList"].Value = this.StaffIDList;

                sqlComm.Parameters.Add(new SqlParameter("@GradeIDList", System.Data.SqlDbType.VarChar));
                sqlComm.Parameters["@GradeIDList"].Value = this.GradeIDList;

				sqlComm.Parameters.Add(new SqlParameter("@ResourceID", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@ResourceID"].Value = this.ResourceID;


				sqlComm.Parameters.Add(new SqlParameter("@StartDate", System.Data.SqlDbType.DateTime));
				if(StartDate == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@StartDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@StartDate"].Value = this.StartDate;
				}


				sqlComm.Parameters.Add(new SqlParameter("@FinishDate", System.Data.SqlDbType.DateTime));
				if(FinishDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@FinishDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@FinishDate"].Value = this.FinishDate;
				}

	
				sqlComm.Parameters.Add(new SqlParameter("@ClientID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ClientID"].Value = this.ClientID;

				sqlComm.Parameters.Add(new SqlParameter("@WorkFlowTypeID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@WorkFlowTypeID"].Value = this.WorkflowTypeID;


				sqlComm.Parameters.Add(new SqlParameter("@Details", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@Details"].Value = this.Details;

				sqlComm.Parameters.Add(new SqlParameter("@DeadlineDate", System.Data.SqlDbType.DateTime));
				if(DedlineDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@DeadlineDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@DeadlineDate"].Value = this.DedlineDate;
				}

				sqlComm.Parameters.Add(new SqlParameter("@Priority", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@Priority"].Value = this.Priority;

				sqlComm.Parameters.Add(new SqlParameter("@Draft", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@Draft"].Value = this.Draft;

				sqlComm.Parameters.Add(new SqlParameter("@OffSite", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@OffSite"].Value = this.OffSite;

				sqlComm.Parameters.Add(new SqlParameter("@StageDates", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@StageDates"].Value = this.StageDates;

				sqlComm.Parameters.Add(new SqlParameter("@StageBudgets", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@StageBudgets"].Value = this.StageBudgets;

				sqlComm.Parameters.Add(new SqlParameter("@PartnerID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@PartnerID"].Value = this.PartnerID;

				sqlComm.Parameters.Add(new SqlParameter("@JOBID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@JOBID"].Value = this.JOBID;

				sqlComm.Parameters.Add(new SqlParameter("@ManagerID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ManagerID"].Value = this.ManagerID;

				sqlComm.Parameters.Add(new SqlParameter("@LeadStaffID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@LeadStaffID"].Value = this.LeadStaffID;

				sqlComm.Parameters.Add(new SqlParameter("@WorkFlowYear", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@WorkFlowYear"].Value = this.Year;

				sqlComm.Parameters.Add(new SqlParameter("@ViewType", System.Data.SqlDbType.VarChar));
				sqlComm.Parameters["@ViewType"].Value = this.ViewType;

				sqlComm.Parameters.Add(new SqlParameter("@TotBudget", System.Data.SqlDbType.Float));
				sqlComm.Parameters["@TotBudget"].Value = this.Budget;

				sqlComm.Parameters.Add(new SqlParameter("@ActualStartDate", System.Data.SqlDbType.DateTime));
				if(ActualStartDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@ActualStartDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@ActualStartDate"].Value = this.ActualStartDate;
				}

				sqlComm.Parameters.Add(new SqlParameter("@ActualFinishDate", System.Data.SqlDbType.DateTime));
				if(ActualFinishDate  == Convert.ToDateTime(null))
				{
					sqlComm.Parameters["@ActualFinishDate"].Value = System.DBNull.Value;
				}
				else
				{
					sqlComm.Parameters["@ActualFinishDate"].Value = this.ActualFinishDate;
				}

				
				sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@LastChangedBy"].Value = this.UserID;

				sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", System.Data.SqlDbType.DateTime));
				sqlComm.Parameters["@LastChangedOn"].Value = DateTime.Now;



				sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = this.WorkflowID;

				sqlComm.ExecuteNonQuery();
				// Commit happens only after the UPDATE succeeds. Any exception before this point
				// jumps to the catch, which rolls back.
				sqlTran.Commit();

				sqlComm.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return true;

			}
			catch (Exception e)
			{
				strErrMsg = e.ToString();
				// Rollback undoes the uncommitted UPDATE before the connection is closed.
				sqlTran.Rollback();
				sqlComm.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}

		}

		/// <summary>
		/// Loads the row whose ID equals WorkflowID into the properties and returns true. If no row
		/// matches, it returns false and sets ErrorMsg to "No Record Found". Only SqlException is
		/// caught, so a conversion failure while reading a column propagates to the caller.
		/// </summary>
		public bool FetchData()
		{
			string strSql;
			SqlDataReader sqlDataReader = null;
			
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				sqlComm.Connection = this.Connection;
			
				// Select * means the table must include Notes and GradeIDList. Both are read below
				// even though neither InsertData nor UpdateData writes Notes.
				strSql = "Select * from Workflow WHERE ID = @ID";
				sqlComm.CommandText = strSql;
			
				sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = this.WorkflowID;

				if (this.Connection.State == ConnectionState.Closed) 
				{
					this.Connection.Open();
				}
				sqlDataReader = sqlComm.ExecuteReader();
				
				if (sqlDataReader.Read()) 
				{
					this.ClientID = Convert.ToInt32(sqlDataReader["ClientID"]);
					this.WorkflowTypeID = Convert.ToInt32(sqlDataReader["WorkflowTypeID"]);

					// A NULL date column is skipped, so the property keeps its previous value. On
					// a fresh object that value is the MinValue sentinel, which round-trips back
					// to NULL on the next save.
					if(sqlDataReader["StartDate"] != System.DBNull.Value)
						this.StartDate = Convert.ToDateTime(sqlDataReader["StartDate"]);

					if(sqlDataReader["FinishDate"] != System.DBNull.Value)
						this.FinishDate = Convert.ToDateTime(sqlDataReader["FinishDate"]);

					if(sqlDataReader["DeadlineDate"] != System.DBNull.Value)
						this.DedlineDate = Convert.ToDateTime(sqlDataReader["DeadlineDate"]);

					this.StaffIDList = sqlDataReader ["StaffIDList"].ToString();
					this.ResourceID = sqlDataReader ["ResourceID"].ToString();
					this.Details = sqlDataReader ["Details"].ToString();
 
					// These integer columns go through ToString first. A NULL column becomes "",
					// and Convert.ToInt32("") throws FormatException, which is not a SqlException
					// and so is not caught here.
					this.Priority = Convert.ToInt32(sqlDataReader["Priority"].ToString());
					this.Draft = Convert.ToInt32(sqlDataReader["Draft"].ToString());
					this.OffSite = Convert.ToInt32(sqlDataReader["OffSite"].ToString());
					this.StageDates = Convert.ToInt32(sqlDataReader["StageDates"].ToString());
					this.StageBudgets = Convert.ToInt32(sqlDataReader["StageBudgets"].ToString());
					this.PartnerID = Convert.ToInt32(sqlDataReader["PartnerID"].ToString());
					this.JOBID = Convert.ToInt32(sqlDataReader["JOBID"].ToString());
					this.ManagerID = Convert.ToInt32(sqlDataReader["ManagerID"].ToString());
					this.LeadStaffID = Convert.ToInt32(sqlDataReader["LeadStaffID"].ToString());
					this.Year = sqlDataReader ["WorkFlowYear"].ToString();
					this.ViewType = sqlDataReader["ViewType"].ToString();
					this.Budget = Convert.ToDouble(sqlDataReader["TotBudget"].ToString());
                    this.Notes = sqlDataReader["Notes"].ToString();
                    // Assigns the backing field directly, which has the same effect as setting
                    // GradeIDList.
                    this.strGradeIdList = sqlDataReader["GradeIDList"].ToString();


					if(sqlDataReader["ActualStartDate"] != System.DBNull.Value)
						this.ActualStartDate = Convert.ToDateTime(sqlDataReader["ActualStartDate"]);

					if(sqlDataReader["ActualFinishDate"] != System.DBNull.Value)
						this.ActualFinishDate = Convert.ToDateTime(sqlDataReader["ActualFinishDate"]);

					sqlDataReader.Close();
					sqlComm.Dispose();
					this.Connection.Close();
					Cursor.Current = Cursors.Default;
					return true;
				}
				else 
				{
					sqlDataReader.Close();
					sqlComm.Dispose();
					this.Connection.Close();
					// A missing row is reported through ErrorMsg and a false return, not through
					// an exception.
					this.ErrorMsg = "No Record Found";
					Cursor.Current = Cursors.Default;
					return false;
				}
				
			}
			catch (SqlException e)
			{
				this.ErrorMsg = e.ToString();
				sqlComm.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				
			}
		
			
		}

		/// <summary>
		/// Deletes the row whose ID equals WorkflowID inside a transaction on the shared
		/// connection. As with UpdateData, it returns true even when no row matched.
		/// </summary>
		public bool DeleteData()
		{
				
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				sqlComm = new SqlCommand();
				if (this.Connection.State == ConnectionState.Closed) 
				{
					this.Connection.Open();
				}

				// The transaction is begun only after the connection is confirmed open, because
				// BeginTransaction requires an open connection.
				sqlTran = sqlConn.BeginTransaction();				

				sqlComm.Connection = this.Connection;
				sqlComm.Transaction = sqlTran;

				string sql = "DELETE FROM Workflow WHERE ID = @ID";
				sqlComm.CommandText = sql;

				sqlComm.Parameters.Add(new SqlParameter("@ID", System.Data.SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = this.WorkflowID;
				sqlComm.ExecuteNonQuery();
				// Parameters are cleared before the command is disposed. No further statement is
				// run with this command.
				sqlComm.Parameters.Clear();
				
				sqlTran.Commit();
				sqlComm.Dispose();
				this.Connection.Close();

				Cursor.Current = Cursors.Default;
				return true;

			}
			catch (SqlException e)
			{
				// Rolls back the uncommitted delete, then records the full exception text.
				sqlTran.Rollback();
				this.ErrorMsg = e.ToString();
				sqlComm.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				
			}
		}
		
		/// <summary>
		/// Key used by UpdateData, FetchData and DeleteData, and filled by InsertData from the
		/// identity value.
		/// </summary>
		public int WorkflowID
		{
			get 
			{
				return intWorkflowID;
			}
			set 
			{
				 intWorkflowID = value;
			}
		}
        /// <summary>
        /// Used only in memory and by callers. It is not persisted by the CRUD methods in this
        /// class.
        /// </summary>
        public int OutlookID
        {
            get
            {
                return intOutlookIdValue;
            }
            set
            {
                intOutlookIdValue = value;
            }
        }
		public int ClientID
		{
			get 
			{
				return intClientID;
			}
			set 
			{
				 intClientID = value;
			}
		}

		

		

		public int  WorkflowTypeID
		{
			get 
			{
				return intWorkflowTypeID;
			}
			set 
			{
				 intWorkflowTypeID = value;
			}
		}

		public DateTime ActualStartDate
		{
			get 
			{
				return dtActualStartDate;
			}
			set 
			{
				dtActualStartDate = value;
			}
		}

		public DateTime ActualFinishDate
		{
			get 
			{
				return dtActualFinishDate;
			}
			set 
			{
				dtActualFinishDate = value;
			}
		}

		
		
		public DateTime StartDate
		{
			get 
			{
				return dtStartDate;
			}
			set 
			{
				dtStartDate = value;
			}
		}

		public DateTime FinishDate
		{
			get 
			{
				return dtFinishDate;
			}
			set 
			{
				dtFinishDate = value;
			}
		}

		/// <summary>
		/// Maps to the DeadlineDate column. MinValue here means no deadline and is written as NULL.
		/// </summary>
		public DateTime DedlineDate
		{
			get 
			{
				return dtDedlineDate;
			}
			set 
			{
				dtDedlineDate = value;
			}
		}

		/// <summary>
		/// Stored as a plain varchar. No parsing or validation of the list happens in this class.
		/// </summary>
		public string StaffIDList
		{
			get 
			{
				return strStaffIdList;
			}
			set 
			{
				 strStaffIdList = value;
			}
		}

        public string GradeIDList
        {
            get
            {
                return strGradeIdList;
            }
            set
            {
                strGradeIdList = value;
            }
        }

		public string ResourceID
		{
			get 
			{
				return strResourceID;
			}
			set 
			{
				strResourceID = value;
			}
		}

		public string Details
		{
			get 
			{
				return strDetails;
			}
			set 
			{
				strDetails = value;
			}
		}

		public string ViewType
		{
			get 
			{
				return strViewType;
			}
			set 
			{
				strViewType = value;
			}
		}

        public string Notes
        {
            get
            {
                return strNotes;
            }
            set
            {
                strNotes = value;
            }
        }

		public int PartnerID
		{
			get 
			{
				return intPartnerID;
			}
			set 
			{
				 intPartnerID = value;
			}
		}

		public int JOBID
		{
			get 
			{
				return intJOBID;
			}
			set 
			{
				 intJOBID = value;
			}
		}

		public int  ManagerID
		{
			get 
			{
				return intManagerID;
			}
			set 
			{
				intManagerID = value;
			}
		}

		public int  LeadStaffID
		{
			get 
			{
				return intLeadStaffID;
			}
			set 
			{
				intLeadStaffID = value;
			}
		}

		public int  Priority
		{
			get 
			{
				return intPriority;
			}
			set 
			{
				intPriority = value;
			}
		}

		public int  Draft
		{
			get 
			{
				return intDraft;
			}
			set 
			{
				intDraft = value;
			}
		}

		public int  OffSite
		{
			get 
			{
				return intOffSite;
			}
			set 
			{
				intOffSite = value;
			}
		}

		public int  StageDates
		{
			get 
			{
				return intStageDates;
			}
			set 
			{
				intStageDates = value;
			}
		}
  
		public int  StageBudgets
		{
			get 
			{
				return intStageBudgets;
			}
			set 
			{
				intStageBudgets = value;
			}
		}

		
		/// <summary>
		/// Persisted as the TotBudget float column.
		/// </summary>
		public double Budget
		{
			get 
			{
				return dblBudget;
			}
			set 
			{
				dblBudget = value;
			}
		}

		/// <summary>
		/// Persisted as the WorkFlowYear varchar column. It is a string, not an integer.
		/// </summary>
		public string Year
		{
			get 
			{
				return strYear;
			}
			set 
			{
				strYear = value;
			}
		}

		/// <summary>
		/// Written into CreatedBy by InsertData and into LastChangedBy by InsertData and
		/// UpdateData.
		/// </summary>
		public int UserID
		{
			get 
			{
				return intUserID;
			}
			set 
			{
				 intUserID = value;
			}
		}

		/// <summary>
		/// Supplied by the caller. Every data method reads its State and opens it as needed, so it
		/// must be assigned before the first call.
		/// </summary>
		public SqlConnection Connection
		{
			get 
			{
				return sqlConn;
			}
			set 
			{
				sqlConn = value;
			}
		}

		/// <summary>
		/// Holds the text of the most recent failure. Successful calls do not clear it, so a stale
		/// message can remain after a later success.
		/// </summary>
		public string ErrorMsg
		{
			get 
			{
				return this.strErrMsg;
			}
			set 
			{
				this.strErrMsg = value;
			}
		}
        /// <summary>
        /// Returns true only for 0001-01-01 00:00:00, ignoring milliseconds, which matches
        /// DateTime.MinValue as produced by Convert.ToDateTime(null). For example, MinValue plus
        /// 500 ms still counts as blank.
        /// </summary>
        private Boolean IsBlankDate(DateTime dt)
        {
            if (dt.Year == 1 && dt.Month == 1 && dt.Day == 1 && dt.Hour == 0 && dt.Minute == 0 && dt.Second == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a SQL query only when strTaskType is "Workflow". For any other value the command
        /// text stays empty, Fill throws, and the catch returns an empty table. It selects
        /// workflows that have at least one WorkflowTask for intStaffID, and each row's date is
        /// rebuilt with a fixed time of day.
        /// </summary>
        public DataTable  FetchDataForOutlookSync(int intStaffID,string strTaskType,int intStartHour, int intStartMinute,int intEndHour,int intEndMinute,DateTime dtFromDate,DateTime dtToDate)
        {
            SqlCommand sqlComm = new SqlCommand();
            string strSql ="";
            sqlComm.Connection = this.Connection;
            if(strTaskType == "Workflow")
            {
                strSql += "SELECT W.ID as ID,W.OutlookID, W.ClientID,N.Name as ClientName, W.Details  as Subject,W.Notes, ";
                // Convert with style 101 keeps only the date part of StartDate, and DateAdd(hour,
                // ...) adds StartHour. DateAdd(minute, @StartMinute, 0) is a time offset from the
                // base date, so adding it adds the minutes. For example, a StartDate at 14:37 with
                // StartHour 9 and StartMinute 30 yields 09:30 on the same day.
                strSql += "Priority as TaskPriority, DateAdd(hour,@StartHour,convert(Datetime,Convert(varchar(10),W.StartDate,101)))+DateAdd(minute,@StartMinute,0) as Start, ";
                strSql += "DateAdd(hour,@EndHour,convert(Datetime,Convert(varchar(10),W.FinishDate,101)))+DateAdd(minute,@EndMinute,0) as EndDate,  ";
                // These are constant literal values returned on every row. They are not read from
                // any table.
                strSql += "'Yes' as AllDay,4 as Label, ";
                strSql += "0 as Type,0 as EventType,W.LastChangedOn ";
                strSql += "FROM Workflow W  ";
                strSql += "Left join Client C on W.ClientID=C.ID ";
                // The subquery limits results to workflows where this staff member has at least
                // one task row. The left joins keep a workflow even when it has no client or name
                // match, in which case ClientName is NULL.
                strSql += "Left join Name N on C.NameID=N.ID  Where (W.ID in (select distinct WT.WorkflowID from  WorkflowTask WT where WT.StaffID=@StaffID))";
                // Both date bounds filter on StartDate only. A blank bound, as tested by
                // IsBlankDate, leaves that side of the range open.
                if(!IsBlankDate(dtFromDate))
                    strSql  += " AND W.STARTDATE >= @FROMDATE ";
                if(!IsBlankDate(dtToDate))
                    strSql  += " AND W.STARTDATE <= @TODATE ";
                // Each parameter is added under the same condition as its clause, so every
                // placeholder in the SQL has a value.
                if (!IsBlankDate(dtFromDate))
                {
                    sqlComm.Parameters.Add(new SqlParameter("@FROMDATE",System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters["@FROMDATE"].Value = dtFromDate;
                }

                if (!IsBlankDate(dtToDate))
                {
                    sqlComm.Parameters.Add(new SqlParameter("@TODATE", System.Data.SqlDbType.DateTime));
                    sqlComm.Parameters["@TODATE"].Value = dtToDate;
                }

                sqlComm.Parameters.Add(new SqlParameter("@StartHour", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@StartHour"].Value = intStartHour;
                sqlComm.Parameters.Add(new SqlParameter("@StartMinute", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@StartMinute"].Value = intStartMinute;
                sqlComm.Parameters.Add(new SqlParameter("@EndHour", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@EndHour"].Value = intEndHour;
                sqlComm.Parameters.Add(new SqlParameter("@EndMinute", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@EndMinute"].Value = intEndMinute;

                sqlComm.Parameters.Add(new SqlParameter("@StaffID", System.Data.SqlDbType.Int));
                sqlComm.Parameters["@StaffID"].Value = intStaffID;
            }
            // Closes and reopens so Open cannot fail on an already open connection. The connection
            // is still open when the method returns.
            if (this.Connection.State == ConnectionState.Open)
                this.Connection.Close();
            this.Connection.Open();
            sqlComm.CommandText = strSql;
            DataTable  dtCalendar = new DataTable ();
            // Fill on a connection that is already open leaves it open afterwards, so this call
            // does not close the connection.
            SqlDataAdapter sqlDA = new SqlDataAdapter(sqlComm);
            try
            {
                sqlDA.Fill(dtCalendar);
                sqlDA.Dispose();
                sqlComm.Dispose();
                Cursor.Current = Cursors.Default;
                return dtCalendar;
            }
            catch
            {
                // Any exception, including the empty command text for other task types, yields a
                // table with no rows and leaves ErrorMsg unchanged.
                return dtCalendar;
            }
        }

        /// <summary>
        /// Returns true when at least one Workflow row has OutlookID equal to the parsed number.
        /// Input that is non-numeric, null or "0" parses to 0 and returns false without querying.
        /// For example, "123" checks OutlookID 123, while "abc" returns false at once.
        /// </summary>
        public bool IsAppointmentExist(string strMileage)
        {
            bool isExist = false;
            int intMileage = 0;
            int intRecCount = 0;
            try
            {
                intMileage = Convert.ToInt32(strMileage);
            }
            catch
            {
                intMileage = 0;
            }
            if(intMileage == 0) return false;
                // COUNT(*) always returns exactly one row, so Read succeeds whenever the query
                // runs.
                string strSql = "SELECT Count(*) as RecCount From Workflow where OutlookID = @OutlookID";
            SqlCommand sqlComm = new SqlCommand(strSql, this.Connection);
            sqlComm.Parameters.Add(new SqlParameter("@OutlookID", System.Data.SqlDbType.Int));
            sqlComm.Parameters["@OutlookID"].Value = intMileage;
            SqlDataReader oDR = null;
            try
            {
                // The connection is opened only if it is closed, and it is not closed on the
                // success path.
                if (this.Connection.State == ConnectionState.Closed)
                {
                    this.Connection.Open();
                }
                oDR = sqlComm.ExecuteReader();
                if (oDR.Read())
                    intRecCount = Convert.ToInt32(oDR["RecCount"]);
                
                if (intRecCount > 0)
                    isExist = true;
                oDR.Close();
                sqlComm.Dispose();
            }
            catch (SqlException e)
            {
                // Stores only e.Message, unlike the CRUD methods, which store the full exception
                // text. The method then returns false.
                this.ErrorMsg = e.Message;
                this.Connection.Close();
                if (oDR != null)
                    oDR.Close();
                sqlComm.Dispose();
                
            }
            return isExist;
        }
    }
}
