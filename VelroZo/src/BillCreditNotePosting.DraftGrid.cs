/*
 * Builds and runs one SQL query that loads master journal rows with their client, job, period,
 * analysis and staff details, and returns them as a DataTable for a draft/approval grid. The WHERE
 * clause is assembled step by step from the caller's transaction-type list, year choice,
 * "My"/"All" scope and four status flags. The class's strDraftBilling field decides how the
 * ColorCode column is computed. When a scope is chosen but no status flag is "Yes", an empty table
 * with the grid's columns is returned without touching the database. Otherwise the query runs on
 * the shared Connection, which is opened if closed and closed afterwards.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo {
	public partial class BillCreditNotePosting {

		/// <summary>
		/// Returns one of three things: the filled table, an empty typed table when the "My" or
		/// "All" scope has no status flag set to "Yes", or null on a SqlException, with the message
		/// left in ErrorMsg. Flags are compared to the exact strings "Yes", "My" and "All", so any
		/// other value counts as off. intStaffID is used only in the "My" scope.
		/// </summary>
		public DataTable FetchDraftGridData(string strTranType, bool boolStandAlone, string TransactionYear, string strBillByFilterData,
			string strDraftFilterData, string strReviewFilterData, string strApproveFilterData, string strSignOffFilterData, int intStaffID) {
			string LS_Sql;
			DataTable LO_DT = null;
			SqlCommand LO_Cmd = new SqlCommand();
			SqlDataAdapter LO_DA = new SqlDataAdapter();
			string[] LA_TranTypes = null;

			Cursor.Current = Cursors.WaitCursor;
			// The select list is built across several lines. PeriodDesc shows "Previous Year" for
			// rows with YearFlag 'L' instead of the period table's description.
			LS_Sql ="Select J.ID, J.TranID,J.DocNO,J.RefNO,J.TranDate,J.PeriodNo,PeriodDesc=CASE WHEN  J.YearFlag='L' THEN 'Previous Year' ELSE PD.PeriodDesc END,J.TranType,";
			LS_Sql +="J.Purpose, J.ClientID,J.JobID,J.NominalID,J.AnalysisID,NA.Description as Analysis,";
			LS_Sql +="J.NetAmount,J.VATAmount,J.GrossAmount, J.VATCode,J.VATRate,J.Narration,";
			LS_Sql +="J.ProformaBill,J.IgnoreWIP,CL.NameID, NM.Name as ClientName, JB.Name As JobName,";
			LS_Sql +="J.AllocAmount, J.Purpose, CL.Code as ClientCode, JB.Code as JobCode, J.YearFlag,J.ReviewedByID,J.ApprovedByID,J.SignOffByID,";
			LS_Sql +="S.Name as CreatedBy, J.CreatedOn, S1.Name as LastChangedBy, J.LastChangedOn,S2.Name as Partner,";
			// A null or empty CurrentStatus is reported as 'Signed Off', so rows without a
			// workflow status read as finished.
			LS_Sql +="CurrentStatus=CASE WHEN  J.CurrentStatus is null or J.CurrentStatus='' THEN 'Signed Off' ELSE J.CurrentStatus END,S3.Code as DraftStaff, ";
			LS_Sql +="J.DraftDate,S4.Code as ReviewStaff,J.ReviewDate,S5.Code as ApproveStaff,J.ApproveDate,S6.Code as SignOffStaff,J.SignOffDate,J.PartnerID,J.ManagerID,J.LeadStaffID,J.OriginalDate,  ";

			// ColorCode depends on the strDraftBilling field. With "No", every row is 'Approved'.
			// With "Yes", only signed-off or status-less rows are 'Approved' and all others are
			// 'Draft'.
			if(strDraftBilling == "No")
				LS_Sql+="ColorCode='Approved' ";
						
			if(strDraftBilling == "Yes")
				LS_Sql+="ColorCode=CASE WHEN J.CurrentStatus='Signed Off' or J.CurrentStatus is null or J.CurrentStatus='' THEN 'Approved' ELSE 'Draft' END ";

			// Client and Name are inner joins, so journals without a matching client or name row
			// are dropped. The other lookups are outer joins and may yield nulls.
			LS_Sql+="From Journal J ";
			LS_Sql+="Inner Join Client CL ON J.ClientID = CL.ID ";
			LS_Sql+="Inner Join Name NM ON (NM.ID = CL.NameID) ";
			LS_Sql+="Left Outer Join PeriodsDate PD ON J.PeriodNo = PD.PeriodNo ";
			LS_Sql+="Left Outer Join NominalAnalysis NA ON (NA.ID = J.AnalysisID) ";
			LS_Sql+="Left Outer Join Job JB ON J.JobID = JB.ID ";
			LS_Sql+="Left Outer Join Staff S ON S.ID = J.CreatedBy ";
			LS_Sql+="Left Outer Join Staff S1 ON S1.ID = J.LastChangedBy ";
			LS_Sql+="Left Outer Join Staff S2 ON S2.ID = CL.PartnerID ";
			// Staff is joined seven times under different aliases, one per role: creator, last
			// changer, client partner, drafter, reviewer, approver and sign-off. Each join
			// supplies its own name or code column.
			LS_Sql+="Left  Join Staff S3 ON S3.ID = J.DraftedByID ";
			LS_Sql+="Left  Join Staff S4 ON S4.ID = J.ReviewedByID ";
			LS_Sql+="Left  Join Staff S5 ON S5.ID = J.ApprovedByID ";
			LS_Sql+="Left  Join Staff S6 ON S6.ID = J.SignOffByID ";

			// Stand-alone mode ignores strTranType and TransactionYear and uses a fixed set: sales
			// credit notes, receipts, and fee journals whose purpose is a write-off or rounding
			// credit. It keeps only rows whose NetAmount differs from AllocAmount. Each branch
			// ends with "AND " so the sub-type condition below can follow.
			if (boolStandAlone) {
				LS_Sql += "Where (J.TranType IN ('Sales Credit Note', 'Receipt') or (J.TranType='Fees Journal' ";
				LS_Sql += "AND J.PURPOSE IN('Write-Off Bad Debts', 'Rounding Credit'))) ";
				LS_Sql += "AND J.NetAmount<>J.AllocAmount AND ";
			} else {
				// strTranType arrives as text with entries separated by ',' (quote, comma, quote),
				// and each entry becomes its own parameter. For example, "Sales Invoice','Fees
				// Journal" yields @TranType0 and @TranType1, giving "IN (@TranType0,@TranType1)".
				// A null string becomes "", which gives one parameter with an empty value.
				LA_TranTypes = (strTranType ?? "").Split(new string[] {"','"}, StringSplitOptions.None);
				string LS_Params = "";
				for (int LI_Idx = 0; LI_Idx < LA_TranTypes.Length; LI_Idx++)
					LS_Params += (LI_Idx > 0 ? "," : "") + "@TranType" + LI_Idx;
				LS_Sql = LS_Sql + "Where J.TranType IN (" + LS_Params + ") AND ";
			}

			// Only 'Master Control' sub-type rows are loaded, in either mode.
			LS_Sql+="J.TranSubTYpe = 'Master Control' ";

			// The year filter applies only outside stand-alone mode. Any TransactionYear other
			// than the two listed strings loads both years.
			if (!boolStandAlone) {
				if(TransactionYear == "Current Year Transactions")
					LS_Sql+="AND J.YearFlag = 'C' ";
				else if (TransactionYear == "Previous Year Transactions") 							
					LS_Sql+="AND J.YearFlag = 'L' ";
			}

			// In "My" scope a row must involve the staff member in one of seven roles and also be
			// in one of the selected statuses. The outer "((" opened here is closed by the "))"
			// appended after the status clauses.
			if(strBillByFilterData == "My") {
				if(strDraftFilterData =="Yes" || strApproveFilterData == "Yes" || strReviewFilterData == "Yes" || strSignOffFilterData == "Yes") {
					// intStaffID is an int, so it is written into the text as digits; for example,
					// 42 gives "J.PartnerID=42 OR J.ManagerID=42 ...".
					LS_Sql+="AND ((J.PartnerID=" + intStaffID + " OR J.ManagerID=" + intStaffID + " OR J.LeadStaffID=" + intStaffID + " OR J.DraftedByID=" + intStaffID + " OR J.ReviewedByID=" + intStaffID + 
						" OR J.ApprovedByID=" + intStaffID + " OR J.SignOffByID=" + intStaffID + ") AND ";

					// The first selected status opens the inner parenthesis and each later one is
					// joined with OR. For example, with only Review and Sign Off set, the text
					// becomes "(J.CurrentStatus ='Reviewed' OR J.CurrentStatus ='Signed Off' "
					// before the closing "))".
					if(strDraftFilterData == "Yes")
						LS_Sql+="(J.CurrentStatus ='Drafted'";

					if(strReviewFilterData == "Yes") {
						if(strDraftFilterData == "Yes")
							LS_Sql+="OR J.CurrentStatus ='Reviewed' ";
						else
							LS_Sql+="(J.CurrentStatus ='Reviewed' ";
					}

					if(strApproveFilterData == "Yes") {
						if(strDraftFilterData == "Yes" || strReviewFilterData == "Yes")
							LS_Sql+="OR J.CurrentStatus ='Approved' ";
						else
							LS_Sql+="(J.CurrentStatus ='Approved' ";
					}

					if(strSignOffFilterData == "Yes") {
						if(strDraftFilterData == "Yes" || strReviewFilterData == "Yes" || strApproveFilterData == "Yes")
							LS_Sql+="OR J.CurrentStatus ='Signed Off' ";
						else
							LS_Sql+="(J.CurrentStatus ='Signed Off' ";
					}

					// If the text still ends with "AND (", those five characters are cut.
					// Otherwise the parentheses opened above are closed.
					if (LS_Sql.EndsWith("AND ("))  {
						LS_Sql = LS_Sql.Remove(LS_Sql.LastIndexOf("AND ("),5);
						} else
							LS_Sql +="))";
						} else {
							//create an empty datatable 
							LO_DT = new DataTable();

							// In "My" scope with no status flag set, the method returns an empty
							// table with the same 45 column definitions used for query results,
							// and the connection is not opened.
							LO_DT.Columns.Add("ID",typeof(System.Int32));
							LO_DT.Columns.Add("TRANID",typeof(System.Int32));
							LO_DT.Columns.Add("DOCNO",typeof(System.String));
							LO_DT.Columns.Add("RefNo",typeof(System.String));
							LO_DT.Columns.Add("TranDate",typeof(System.DateTime));
							LO_DT.Columns.Add("PeriodNo",typeof(System.Int32));
							LO_DT.Columns.Add("PeriodDesc",typeof(System.String));
							LO_DT.Columns.Add("TranType",typeof(System.String));
							LO_DT.Columns.Add("Purpose",typeof(System.String));
							LO_DT.Columns.Add("ClientID",typeof(System.Int32));
							LO_DT.Columns.Add("ClientCode",typeof(System.String));
							LO_DT.Columns.Add("ClientName",typeof(System.String));
							LO_DT.Columns.Add("JobID",typeof(System.Int32));
							LO_DT.Columns.Add("JobCode",typeof(System.String));
							LO_DT.Columns.Add("JobName",typeof(System.String));
							LO_DT.Columns.Add("NominalID",typeof(System.Int32));
							LO_DT.Columns.Add("AnalysisID",typeof(System.Int32));
							LO_DT.Columns.Add("NetAmount",typeof(System.Double));
							LO_DT.Columns.Add("VATAmount",typeof(System.Double));
							LO_DT.Columns.Add("GrossAmount",typeof(System.Double));
							LO_DT.Columns.Add("Analysis",typeof(System.String));
							LO_DT.Columns.Add("VATCode",typeof(System.String));
							LO_DT.Columns.Add("VATRate",typeof(System.Double));
							LO_DT.Columns.Add("Narration",typeof(System.String));
							LO_DT.Columns.Add("ProformaBill",typeof(System.String));
							LO_DT.Columns.Add("IgnoreWIP",typeof(System.String));
							LO_DT.Columns.Add("YearFlag",typeof(System.String));
							LO_DT.Columns.Add("Partner",typeof(System.String));
							LO_DT.Columns.Add("ReviewedByID",typeof(System.Int32));
							LO_DT.Columns.Add("ApprovedByID",typeof(System.Int32));
							LO_DT.Columns.Add("SignOffByID",typeof(System.Int32));
							LO_DT.Columns.Add("CurrentStatus",typeof(System.String));
							LO_DT.Columns.Add("DraftedBy",typeof(System.String));
							LO_DT.Columns.Add("DraftDate", typeof(System.DateTime));
							LO_DT.Columns.Add("ReviewedBy",typeof(System.String));
							LO_DT.Columns.Add("ReviewDate", typeof(System.DateTime));
							LO_DT.Columns.Add("ApprovedBy",typeof(System.String));
							LO_DT.Columns.Add("ApproveDate", typeof(System.DateTime));
							LO_DT.Columns.Add("SignedOffBy",typeof(System.String));
							LO_DT.Columns.Add("SignOffDate", typeof(System.DateTime));
							LO_DT.Columns.Add("PartnerID",typeof(System.Int32));
							LO_DT.Columns.Add("ManagerID",typeof(System.Int32));
							LO_DT.Columns.Add("LeadStaffID",typeof(System.Int32));
							LO_DT.Columns.Add("ColorCode",typeof(System.String));
							LO_DT.Columns.Add("OriginalDate", typeof(System.DateTime));

							// Only the adapter is disposed on this path, and the wait cursor is
							// reset before returning.
							LO_DA.Dispose();
							LO_DA = null;

							Cursor.Current = Cursors.Default;
							return LO_DT;
						}
			}
		
			// "All" scope builds the same status OR-list as "My" but without the staff-role
			// condition, so it needs only one opening and one closing parenthesis. If
			// strBillByFilterData is neither "My" nor "All", no status filter is added.
			if(strBillByFilterData == "All") {
				if(strDraftFilterData =="Yes" || strApproveFilterData == "Yes" || strReviewFilterData == "Yes" || strSignOffFilterData == "Yes") {
					LS_Sql+="AND (";
					
					if(strDraftFilterData == "Yes")
						LS_Sql+="J.CurrentStatus ='Drafted'";

					if(strReviewFilterData == "Yes") {
						if(strDraftFilterData == "Yes")
							LS_Sql+="OR J.CurrentStatus ='Reviewed' ";
						else
							LS_Sql+="J.CurrentStatus ='Reviewed' ";
					}

					if(strApproveFilterData == "Yes") {
						if(strDraftFilterData == "Yes" || strReviewFilterData == "Yes")
							LS_Sql+="OR J.CurrentStatus ='Approved' ";
						else
							LS_Sql+="J.CurrentStatus ='Approved' ";
					}

					if(strSignOffFilterData == "Yes") {
						if(strDraftFilterData == "Yes" || strReviewFilterData == "Yes" || strApproveFilterData == "Yes")
							LS_Sql+="OR J.CurrentStatus ='Signed Off' ";
						else
							LS_Sql+="J.CurrentStatus ='Signed Off' ";
					}

					if (LS_Sql.EndsWith("AND (")) {
						LS_Sql = LS_Sql.Remove(LS_Sql.LastIndexOf("AND ("),5);
					} else
						LS_Sql +=")";
				} else {
					//create an empty datatable 
					LO_DT = new DataTable();

					// Same empty-table return as in the "My" branch when no status flag is set.
					LO_DT.Columns.Add("ID",typeof(System.Int32));
					LO_DT.Columns.Add("TRANID",typeof(System.Int32));
					LO_DT.Columns.Add("DOCNO",typeof(System.String));
					LO_DT.Columns.Add("RefNo",typeof(System.String));
					LO_DT.Columns.Add("TranDate",typeof(System.DateTime));
					LO_DT.Columns.Add("PeriodNo",typeof(System.Int32));
					LO_DT.Columns.Add("PeriodDesc",typeof(System.String));
					LO_DT.Columns.Add("TranType",typeof(System.String));
					LO_DT.Columns.Add("Purpose",typeof(System.String));
					LO_DT.Columns.Add("ClientID",typeof(System.Int32));
					LO_DT.Columns.Add("ClientCode",typeof(System.String));
					LO_DT.Columns.Add("ClientName",typeof(System.String));
					LO_DT.Columns.Add("JobID",typeof(System.Int32));
					LO_DT.Columns.Add("JobCode",typeof(System.String));
					LO_DT.Columns.Add("JobName",typeof(System.String));
					LO_DT.Columns.Add("NominalID",typeof(System.Int32));
					LO_DT.Columns.Add("AnalysisID",typeof(System.Int32));
					LO_DT.Columns.Add("NetAmount",typeof(System.Double));
					LO_DT.Columns.Add("VATAmount",typeof(System.Double));
					LO_DT.Columns.Add("GrossAmount",typeof(System.Double));
					LO_DT.Columns.Add("Analysis",typeof(System.String));
					LO_DT.Columns.Add("VATCode",typeof(System.String));
					LO_DT.Columns.Add("VATRate",typeof(System.Double));
					LO_DT.Columns.Add("Narration",typeof(System.String));
					LO_DT.Columns.Add("ProformaBill",typeof(System.String));
					LO_DT.Columns.Add("IgnoreWIP",typeof(System.String));
					LO_DT.Columns.Add("YearFlag",typeof(System.String));
					LO_DT.Columns.Add("Partner",typeof(System.String));
					LO_DT.Columns.Add("ReviewedByID",typeof(System.Int32));
					LO_DT.Columns.Add("ApprovedByID",typeof(System.Int32));
					LO_DT.Columns.Add("SignOffByID",typeof(System.Int32));
					LO_DT.Columns.Add("CurrentStatus",typeof(System.String));
					LO_DT.Columns.Add("DraftedBy",typeof(System.String));
					LO_DT.Columns.Add("DraftDate", typeof(System.DateTime));
					LO_DT.Columns.Add("ReviewedBy",typeof(System.String));
					LO_DT.Columns.Add("ReviewDate", typeof(System.DateTime));
					LO_DT.Columns.Add("ApprovedBy",typeof(System.String));
					LO_DT.Columns.Add("ApproveDate", typeof(System.DateTime));
					LO_DT.Columns.Add("SignedOffBy",typeof(System.String));
					LO_DT.Columns.Add("SignOffDate", typeof(System.DateTime));
					LO_DT.Columns.Add("PartnerID",typeof(System.Int32));
					LO_DT.Columns.Add("ManagerID",typeof(System.Int32));
					LO_DT.Columns.Add("LeadStaffID",typeof(System.Int32));
					LO_DT.Columns.Add("ColorCode",typeof(System.String));
					LO_DT.Columns.Add("OriginalDate", typeof(System.DateTime));

					LO_DA.Dispose();
					LO_DA = null;

					Cursor.Current = Cursors.Default;
					return LO_DT;
				}
			}
			try {
				// Columns are declared before Fill with fixed types, so a filled result has the
				// same column definitions as the empty tables returned above. Fill places values
				// into matching columns by name.
				LO_DT = new DataTable();
				LO_Cmd.Connection = this.Connection;
				LO_Cmd.CommandText = LS_Sql;

				// The shared Connection is opened only when it is closed, and it is closed again
				// on both exit paths below.
				if(this.Connection.State == ConnectionState.Closed) {
					this.Connection.Open();
				}

				//add colume for datatable to DataAdpeter binds data dynamicaly
				LO_DT.Columns.Add("ID",typeof(System.Int32));
				LO_DT.Columns.Add("TRANID",typeof(System.Int32));
				LO_DT.Columns.Add("DOCNO",typeof(System.String));
				LO_DT.Columns.Add("RefNo",typeof(System.String));
				LO_DT.Columns.Add("TranDate",typeof(System.DateTime));
				LO_DT.Columns.Add("PeriodNo",typeof(System.Int32));
				LO_DT.Columns.Add("PeriodDesc",typeof(System.String));
				LO_DT.Columns.Add("TranType",typeof(System.String));
				LO_DT.Columns.Add("Purpose",typeof(System.String));
				LO_DT.Columns.Add("ClientID",typeof(System.Int32));
				LO_DT.Columns.Add("ClientCode",typeof(System.String));
				LO_DT.Columns.Add("ClientName",typeof(System.String));
				LO_DT.Columns.Add("JobID",typeof(System.Int32));
				LO_DT.Columns.Add("JobCode",typeof(System.String));
				LO_DT.Columns.Add("JobName",typeof(System.String));
				LO_DT.Columns.Add("NominalID",typeof(System.Int32));
				LO_DT.Columns.Add("AnalysisID",typeof(System.Int32));
				LO_DT.Columns.Add("NetAmount",typeof(System.Double));
				LO_DT.Columns.Add("VATAmount",typeof(System.Double));
				LO_DT.Columns.Add("GrossAmount",typeof(System.Double));
				LO_DT.Columns.Add("Analysis",typeof(System.String));
				LO_DT.Columns.Add("VATCode",typeof(System.String));
				LO_DT.Columns.Add("VATRate",typeof(System.Double));
				LO_DT.Columns.Add("Narration",typeof(System.String));
				LO_DT.Columns.Add("ProformaBill",typeof(System.String));
				LO_DT.Columns.Add("IgnoreWIP",typeof(System.String));
				LO_DT.Columns.Add("YearFlag",typeof(System.String));
				LO_DT.Columns.Add("Partner",typeof(System.String));
				LO_DT.Columns.Add("ReviewedByID",typeof(System.Int32));
				LO_DT.Columns.Add("ApprovedByID",typeof(System.Int32));
				LO_DT.Columns.Add("SignOffByID",typeof(System.Int32));
				LO_DT.Columns.Add("CurrentStatus",typeof(System.String));
				LO_DT.Columns.Add("DraftedBy",typeof(System.String));
				LO_DT.Columns.Add("DraftDate", typeof(System.DateTime));
				LO_DT.Columns.Add("ReviewedBy",typeof(System.String));
				LO_DT.Columns.Add("ReviewDate", typeof(System.DateTime));
				LO_DT.Columns.Add("ApprovedBy",typeof(System.String));
				LO_DT.Columns.Add("ApproveDate", typeof(System.DateTime));
				LO_DT.Columns.Add("SignedOffBy",typeof(System.String));
				LO_DT.Columns.Add("SignOffDate", typeof(System.DateTime));
				LO_DT.Columns.Add("PartnerID",typeof(System.Int32));
				LO_DT.Columns.Add("ManagerID",typeof(System.Int32));
				LO_DT.Columns.Add("LeadStaffID",typeof(System.Int32));
				LO_DT.Columns.Add("ColorCode",typeof(System.String));
				LO_DT.Columns.Add("OriginalDate", typeof(System.DateTime));

				// The adapter gets its own new SqlCommand; LO_Cmd only has its text and connection
				// set. Type parameters are bound only when LA_TranTypes was filled, which happens
				// outside stand-alone mode, and their names match the @TranType placeholders
				// generated earlier.
				LO_DA.SelectCommand = new SqlCommand(LS_Sql, this.Connection);
				if (LA_TranTypes != null) {
					for (int LI_Idx = 0; LI_Idx < LA_TranTypes.Length; LI_Idx++)
						LO_DA.SelectCommand.Parameters.AddWithValue("@TranType" + LI_Idx, LA_TranTypes[LI_Idx]);
				}
				LO_DA.Fill(LO_DT);
			
				// After the fill, rows with AnalysisID 0 have their Analysis text replaced with
				// "Split Analysis". Rows with a null AnalysisID do not match this filter.
				foreach (DataRow LO_DRow in LO_DT.Select("AnalysisID=0")){
					LO_DRow["Analysis"]="Split Analysis";
				}
				LO_DA.Dispose();
				LO_Cmd.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return LO_DT;
			} catch(SqlException SQLErr) {
				// On a database error the full exception text is kept in ErrorMsg and null is
				// returned. Callers must therefore tell null (failure) apart from an empty table
				// (no matches).
				ErrorMsg=SQLErr.ToString();
				LO_DA.Dispose();
				LO_Cmd.Dispose();
				this.Connection.Close();
				Cursor.Current = Cursors.Default;
				return null;
			} finally {
			}
		}
	}
}
