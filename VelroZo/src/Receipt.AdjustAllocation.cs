/*
 * Reconciles a receipt's per-job allocations against the client's unallocated receipts and writes
 * the outcome to the database through one shared SqlCommand. Both grid methods read the shared
 * dblJobDataTable and add a BALANCE column to it. They pair job rows with receipt balances in a
 * two-pointer loop, collect each pairing in a result table, and then replay that table as journal,
 * WIP and allocation updates. The five-argument AdjustControlRecords adds gross, discount and
 * allocation per cost centre into tblCostCentreControl. UpdateReceiptAllocatedAmtInControl ends
 * each run by spreading a master control allocation over its control lines. Failures are stored in
 * ErrorMsg: the grid methods catch every exception, the helpers only SqlException.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	public partial class Receipt
	{
		/// <summary>
		/// Pairs each job row that still has an allocation with the client's unallocated receipts,
		/// in row and receipt order, then deletes and re-inserts the allocation rows and refreshes
		/// the control totals. When dblJobDataTable is null nothing happens; when it is empty only
		/// AdjustHeaderControlRecords runs with intJob, which is otherwise unused here.
		/// </summary>
		public void AdjustAllocationGrid(int intJob)
		{
			bool negative = false;
			DataTable tblResultTable = new System.Data.DataTable();
			// Receives one row per pairing. The object arrays added below must follow its column
			// order, because the replay loop reads the values back by name as DOCID, ADJID,
			// ALLOCATION, DISCOUNT, OLDALLOCATION, OLDDISCOUNT, WIPID, TRANTYPE and TRANDATE.
			tblResultTable = GetResultTable();
			try
			{
				// One command object serves every query and update below, so the calls must stay
				// sequential; the helpers shown here clear its parameters before each use.
				SqlCommand objSQlComm = new SqlCommand(" ", Connection); 

				if(dblJobDataTable == null)
				{
					return;
				}

				if(dblJobDataTable.Rows.Count == 0)
				{
					AdjustHeaderControlRecords(intJob);
					return;
				}

				DataTable tblUnallocated = new System.Data.DataTable();
				// Client and job are taken from the first row only and used for every row, so the
				// table is expected to hold a single client and job.
				int intClientID = SetIntegerValue(dblJobDataTable.Rows[0]["CLIENTID"]);
				int intJobID = SetIntegerValue(dblJobDataTable.Rows[0]["JOBID"]);

				// BALANCE starts as a copy of THISALLOC and is drawn down as receipts are paired.
				// The table must not already contain a BALANCE column, or the add throws and the
				// catch below ends the method.
				dblJobDataTable.Columns.Add("BALANCE", System.Type.GetType("System.Double"));
				foreach(DataRow dtrBalance in dblJobDataTable.Rows)
				{
					dtrBalance["BALANCE"] = dtrBalance["THISALLOC"];
				}

				// Receipts with BALANCEAMOUNT left to give; their balances are reduced in memory
				// as they are consumed.
				tblUnallocated = FetchUnallocatedReceipts(objSQlComm, intClientID, intParentClientID, intJobID);

				// A negative header amount switches to negative mode: document and adjustment ids
				// swap roles, paired amounts are recorded negated, and rows are written through
				// InsertToNegativeReceiptAllocation.
				if(GetHeaderAmount(intClientID, intJobID) >= 0)
					negative = false;
				else
					negative = true;

				int i = 0;
				int j = 0;
			
				double amount = 1;
				double dblDiscount = 0;
				double dblPrevAmount = 0;
				double dblPrevDiscount = 0;

				double dblNewAmount = 0;
				
				int intDocID = 0;
				int intAdjID = 0;
		
				int	intWIPID = 0;
				string strTranType = "";
				DateTime dtTranDate;
				DataRow dtr;
				double tot = 0;

				// tot is the sum of the non-null THISALLOC values; it falls by each paired amount,
				// and pairing stops once it reaches exactly zero.
				foreach(DataRow dtrx in dblJobDataTable.Rows)
				{
					dtr = dtrx;
					
					if(dtr["THISALLOC"] != System.DBNull.Value)
					{
						tot += SetDoubleValue(dtr["THISALLOC"].ToString());
					}
				}

				// -1 matches no job id, so the first AdjustControlRecords call below fetches the
				// header amount, and later calls, with intPrevJob equal to intJobID and zero
				// figures, add nothing.
				int intPrevJob = -1;
				j = 0;

				// i walks job rows and j walks receipts; j is never reset, so each receipt is
				// consumed once across the whole table. Example: balances 100 and 50 against
				// receipts 80 and 100 give pairings 80 (row 0, receipt 0), 20 (row 0, receipt 1)
				// and 50 (row 1, receipt 1), leaving receipt 1 with 30 and tot at 0.
				while(i < dblJobDataTable.Rows.Count)
				{
					if(SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) > 0)
					{
                        if (tot == 0)
                        {
							break;
                        }

						int intRowBefore = i;
						int intReceiptBefore = j;
						// Pairing continues while receipts remain with a non-negative balance; a
						// receipt with a negative BALANCEAMOUNT ends pairing for this row.
						while(j < tblUnallocated.Rows.Count 
							&& SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) >= 0)
						{
							if( !(i < dblJobDataTable.Rows.Count ))
								break;

							// If the row's balance fits in the receipt, the row is fully paid and
							// i moves on; otherwise the receipt is used up and j moves on, leaving
							// the row with a smaller balance for the next receipt.
							if(SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) <= SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]))
							{
								amount = SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]);
								dblJobDataTable.Rows[i]["BALANCE"] = SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) - amount;
								tblUnallocated.Rows[j]["BALANCEAMOUNT"] = SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) - amount;

								if(negative)
								{
									intDocID = SetIntegerValue(tblUnallocated.Rows[j]["JOURNALID"]);
									intAdjID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]); 

									amount = (-1) * amount;
								}
								else
								{
									intDocID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]);
									intAdjID = SetIntegerValue(tblUnallocated.Rows[j]["JOURNALID"]);
									amount = (1) * amount;
								}
								dblDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["DISCOUNT"]);
								dblPrevAmount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDTHISALLOC"]);
								dblPrevDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDDISCOUNT"]);
								intWIPID = SetIntegerValue(dblJobDataTable.Rows[i]["ID"]);

								strTranType = dblJobDataTable.Rows[i]["TRANTYPE"].ToString();
								dtTranDate = Convert.ToDateTime(dblJobDataTable.Rows[i]["TRANDATE"]);

                                // A zero amount means i has reached a row with nothing to pay.
                                // Leaving before the add records nothing, and the outer loop then
                                // sends that row to the else branch.
                                if (amount == 0)
                                {
									break;
                                };
								i++;
							}
							else
							{
								amount = SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]);
								dblJobDataTable.Rows[i]["BALANCE"] = SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) - amount;
								tblUnallocated.Rows[j]["BALANCEAMOUNT"] = SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) - amount;

								intDocID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]);
								intAdjID = SetIntegerValue(tblUnallocated.Rows[j]["JOURNALID"]);

								// A partial payment from a receipt carries no discount; the row's
								// DISCOUNT is recorded only with the pairing that clears the row.
								dblDiscount = 0;
								dblPrevAmount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDTHISALLOC"]);
								dblPrevDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDDISCOUNT"]);
								intWIPID = SetIntegerValue(dblJobDataTable.Rows[i]["ID"]);
								strTranType = dblJobDataTable.Rows[i]["TRANTYPE"].ToString();
								dtTranDate = Convert.ToDateTime(dblJobDataTable.Rows[i]["TRANDATE"]);

								j++;
							}

							tblResultTable.Rows.Add(new object[] {intDocID, intAdjID, amount, 
								dblDiscount, dblPrevAmount, dblPrevDiscount, intWIPID, strTranType, dtTranDate});
							tot = tot - amount;

							// When j has run past the last receipt, the row is advanced and
							// pairing ends. When the receipt now at j has a zero balance, the
							// inner loop ends and the outer loop resumes with the same i and j.
							if( (tblUnallocated.Rows.Count - 1) < j) 
							{
								i++;
								break;
							}
							else if(SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) == 0)
							{
								break;
							}
						}

						// A row that no receipt could be paired with is passed over.
						if(i == intRowBefore && j == intReceiptBefore)
						{
							// Without this step the outer loop would revisit the same row forever
							// when no receipt can be drawn on.
							i++;
						}
					}
					else
					{
						// Rows whose starting balance is not positive are written against this
						// receipt's own intID at their full THISALLOC, so a reduction to zero
						// still reaches the update loop below.
						dblNewAmount = SetDoubleValue(dblJobDataTable.Rows[i]["THISALLOC"]);
						if(negative)
						{
							intDocID = intID;
							intAdjID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]); 
						}
						else
						{
							intDocID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]);
							intAdjID = intID; 
						}
						dblDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["DISCOUNT"]);
						dblPrevAmount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDTHISALLOC"]);
						dblPrevDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDDISCOUNT"]);

						intWIPID = SetIntegerValue(dblJobDataTable.Rows[i]["ID"]);
						strTranType = dblJobDataTable.Rows[i]["TRANTYPE"].ToString();
						dtTranDate = Convert.ToDateTime(dblJobDataTable.Rows[i]["TRANDATE"]);
						i++;

						tblResultTable.Rows.Add(new object[] {intDocID, intAdjID, dblNewAmount, 
							dblDiscount, dblPrevAmount, dblPrevDiscount, intWIPID, strTranType, dtTranDate});
					}
				}

				// Replays each pairing in order, reading every value back from the result row
				// rather than from the loop variables above.
				foreach(DataRow dtrx in tblResultTable.Rows)
				{
					dtr = dtrx;

					intDocID = SetIntegerValue(dtr["DOCID"].ToString()); 
					intAdjID = SetIntegerValue(dtr["ADJID"].ToString()); 
					amount = SetDoubleValue(dtr["ALLOCATION"].ToString());			
					dblDiscount = SetDoubleValue(dtr["DISCOUNT"].ToString());		
					dblPrevAmount = SetDoubleValue(dtr["OLDALLOCATION"].ToString()); 
					dblPrevDiscount = SetDoubleValue(dtr["OLDDISCOUNT"].ToString()); 
					intWIPID = SetIntegerValue(dtr["WIPID"].ToString());
					strTranType = dtr["TRANTYPE"].ToString();
					dtTranDate = Convert.ToDateTime(dtr["TRANDATE"].ToString());

					AdjustControlRecords(0, 0, intClientID, intJobID, intPrevJob);
					intPrevJob = intJobID;

					//U P D A T E  J O U R N A L ~ ~ ~  ~  A L L O C A T I O N 

                    if (EnhancedLinkedClientFunction == "Yes")
                    {
                        // Journal allocation amounts are adjusted only when the linked-client
                        // setting is exactly "Yes" and the amount or discount differs from the
                        // stored previous values.
                        if (amount != dblPrevAmount || dblDiscount != dblPrevDiscount)
						{
                            // Both branches pass the previous amount and discount for the document
                            // journal. They differ only in the negative-mode call for the
                            // adjustment journal, which uses the two-argument overload with an
                            // empty type when the amount is zero.
                            if (amount == 0)
                            {
                                UpdateJournalAllocAmount(objSQlComm, dblPrevAmount, dblPrevDiscount, intDocID, strTranType.Trim());

                                if (negative)
                                    UpdateJournalAllocAmount(objSQlComm, intAdjID, "");
                            }
                            else
                            {
                                UpdateJournalAllocAmount(objSQlComm, dblPrevAmount, dblPrevDiscount, intDocID, strTranType.Trim());

                                if (negative)
                                    UpdateJournalAllocAmount(objSQlComm, dblPrevAmount, dblPrevDiscount, intAdjID, "");
                            }
						}
					}

					// Any existing allocation between the document and this receipt is removed
					// first, so the insert below replaces it instead of adding a second row.
					DeleteFromAllocation(objSQlComm, intDocID, intID, intClientID, intJobID);

					if(negative)
					{
						// The amount stored negated in negative mode is negated again here, so the
						// inserted value has the sign of the original pairing.
						InsertToNegativeReceiptAllocation(objSQlComm, intDocID, intAdjID, strTranType, dtTranDate, 
							(-1) * amount, dblDiscount, intClientID, intJobID); 
					}
					else
					{
						InsertToAllocation(objSQlComm, intDocID, strTranType, dtTranDate, (1) * amount, 
							dblDiscount, intClientID, intJobID); 
					}
				}

				tblResultTable.Dispose();
				tblUnallocated.Dispose();

				//U P D A T E   C O N T R O L  
 
				double dblTotalDiscount = GetDiscountTotal();

				// A discount total above zero is applied to this receipt's WIP entry; a zero or
				// negative total is left alone.
				if(dblTotalDiscount > 0)
				{
					UpdateWIPDiscAmount(objSQlComm, dblTotalDiscount, intID, intClientID, intJobID); 
				}
			
				// intDocID still holds the document of the last replayed row, or 0 when the result
				// table was empty, so only that journal's control lines are rebalanced.
				UpdateReceiptAllocatedAmtInControl(objSQlComm, intDocID);
			}
			catch (Exception error)
			{
				// Any failure stops processing where it occurs. Updates already executed are not
				// undone here, and only ErrorMsg records the failure.
				ErrorMsg = error.ToString();
			}
		}

		/// <summary>
		/// Reports whether the Bill row in WIP with this ID has a negative GrossAmount. When
		/// several rows match, the last one read decides, and no match gives false. The connection
		/// is closed, if open, and reopened first.
		/// </summary>
		private bool IsNegativeBill(SqlCommand objSQlComm, int intID)
		{
			objSQlComm.Parameters.Clear(); 
			try
			{
				if(objSQlComm.Connection.State == ConnectionState.Open)
				{
					objSQlComm.Connection.Close();
				}

				objSQlComm.Connection.Open();
				bool negative = false;
				string strSqlCommand ;
				strSqlCommand = "Select GrossAmount from WIP where TRANTYPE='Bill' AND ID = @ID ";


				objSQlComm.CommandText = strSqlCommand;
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)); 
				objSQlComm.Parameters["@ID"].Value = intID ;

				SqlDataReader objSQLDR = null; //A class used to read data from database.
				objSQLDR = objSQlComm.ExecuteReader(); //Execute the query and return the result.
				while (objSQLDR.Read())
				{
					if(SetDoubleValue(objSQLDR["GrossAmount"].ToString().Trim()) < 0)
						negative = true;
					else
						negative = false;
				}
				objSQLDR.Close();
				return negative;
			}
			catch (SqlException error)
			{ 
				// A false after an SqlException cannot be told from a positive bill without
				// checking ErrorMsg, and the passed command has been disposed.
				ErrorMsg = error.ToString();
				objSQlComm.Dispose();	
				return false;
			}
		}

		/// <summary>
		/// Same check for a Receipt row, but the connection is used as it stands, so it must
		/// already be open.
		/// </summary>
		private bool IsNegativeReceipt(SqlCommand objSQlComm, int intID)
		{
			objSQlComm.Parameters.Clear(); 
			try
			{
				bool isNegative = false;
				string strSqlCommand ;
				strSqlCommand = "Select GrossAmount from WIP where TRANTYPE='Receipt' AND ID = @ID ";


				objSQlComm.CommandText = strSqlCommand;
				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)); 
				objSQlComm.Parameters["@ID"].Value = intID ;

				SqlDataReader objSQLDR = null; //A class used to read data from database.
				objSQLDR = objSQlComm.ExecuteReader(); //Execute the query and return the result.
				while (objSQLDR.Read())
				{
					if(SetDoubleValue(objSQLDR["GrossAmount"].ToString().Trim()) < 0)
						isNegative = true;
					else
						isNegative = false;
				}
				objSQLDR.Close();
				return isNegative;
			}
			catch (SqlException error)
			{ 
				ErrorMsg = error.ToString();
				objSQlComm.Dispose();	
				return false;
			}
		}


		
		/// <summary>
		/// Like AdjustAllocationGrid, but it runs inside SaveTran, and each pairing with another
		/// receipt also updates WIP, journal, invoice control and receipt control figures. Every
		/// row with a positive balance restarts from the first receipt, and no running total limits
		/// the pairing.
		/// </summary>
		public void AdjustAllocationGrid1(int intJob)
		{
			bool negative = false;
			DataTable tblResultTable = new System.Data.DataTable();
			tblResultTable = GetResultTable();
			try
			{
				SqlCommand objSQlComm = new SqlCommand(" ", Connection); 
				// All statements join SaveTran, which must belong to Connection or executing the
				// command fails.
				objSQlComm.Transaction = SaveTran;

				if(dblJobDataTable == null)
				{
					return;
				}

				if(dblJobDataTable.Rows.Count == 0)
				{
					AdjustHeaderControlRecords(intJob);
					return;
				}

				DataTable tblUnallocated = new System.Data.DataTable();
				int intClientID = SetIntegerValue(dblJobDataTable.Rows[0]["CLIENTID"]);
				int intJobID = SetIntegerValue(dblJobDataTable.Rows[0]["JOBID"]);

				dblJobDataTable.Columns.Add("BALANCE", System.Type.GetType("System.Double"));
				foreach(DataRow dtrBalance in dblJobDataTable.Rows)
				{
					dtrBalance["BALANCE"] = dtrBalance["THISALLOC"];
				}

				tblUnallocated = FetchUnallocatedReceipts(objSQlComm, intClientID, intParentClientID, intJobID);

				if(GetHeaderAmount(intClientID, intJobID) >= 0)
					negative = false;
				else
					negative = true;

				int i = 0;
				int j = 0;
			
				double amount = 1;
				double dblDiscount = 0;
				double dblPrevAmount = 0;
				double dblPrevDiscount = 0;

				double dblNewAmount = 0;
				
				int intDocID = 0;
				int intAdjID = 0;
		
				int	intWIPID = 0;
				string strTranType = "";
				DateTime dtTranDate;
				DataRow dtr;

				int intPrevJob = -1;

				while(i < dblJobDataTable.Rows.Count)
				{
					if(SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) > 0)
					{
						// j restarts at 0 for each row, so receipts emptied by earlier rows are
						// passed again with their BALANCEAMOUNT now 0.
						j = 0;
						int intRowBefore = i;
						while(j < tblUnallocated.Rows.Count 
							&& SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) >= 0)
						{
							if( !(i < dblJobDataTable.Rows.Count ))
								break;

							// Lets the exit checks below advance the row only when this step has
							// not already done so.
							int intRowAtStep = i;

							if(SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) <= SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]))
							{
								amount = SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]);
								dblJobDataTable.Rows[i]["BALANCE"] = SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) - amount;
								tblUnallocated.Rows[j]["BALANCEAMOUNT"] = SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) - amount;

								if(negative)
								{
									intDocID = SetIntegerValue(tblUnallocated.Rows[j]["JOURNALID"]);
									intAdjID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]); 
								}
								else
								{
									intDocID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]);
									intAdjID = SetIntegerValue(tblUnallocated.Rows[j]["JOURNALID"]);
								}
								dblDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["DISCOUNT"]);
								dblPrevAmount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDTHISALLOC"]);
								dblPrevDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDDISCOUNT"]);
								intWIPID = SetIntegerValue(dblJobDataTable.Rows[i]["ID"]);

								strTranType = dblJobDataTable.Rows[i]["TRANTYPE"].ToString();
								dtTranDate = Convert.ToDateTime(dblJobDataTable.Rows[i]["TRANDATE"]);

								// A zero amount leaves before the add, so no pairing is recorded
								// for a row reached with nothing to pay.
								if(amount == 0)
								{
									break;
								};
								i++;
							}
							else
							{
								amount = SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]);
								dblJobDataTable.Rows[i]["BALANCE"] = SetDoubleValue(dblJobDataTable.Rows[i]["BALANCE"]) - amount;
								tblUnallocated.Rows[j]["BALANCEAMOUNT"] = SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) - amount;

								intDocID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]);
								intAdjID = SetIntegerValue(tblUnallocated.Rows[j]["JOURNALID"]);

								dblDiscount = 0;
								dblPrevAmount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDTHISALLOC"]);
								dblPrevDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDDISCOUNT"]);
								intWIPID = SetIntegerValue(dblJobDataTable.Rows[i]["ID"]);

								strTranType = dblJobDataTable.Rows[i]["TRANTYPE"].ToString();
								dtTranDate = Convert.ToDateTime(dblJobDataTable.Rows[i]["TRANDATE"]);
								j++;
							}

							tblResultTable.Rows.Add(new object[] {intDocID, intAdjID, amount, 
								dblDiscount, dblPrevAmount, dblPrevDiscount, intWIPID, strTranType, dtTranDate});
			

							// The row advances (unless this step already advanced it) and the inner
							// loop ends when the current receipt is exhausted or the end of the
							// receipt list is reached.
							if(tblUnallocated.Rows.Count - 1 > j)
							{
								if(SetDoubleValue(tblUnallocated.Rows[j]["BALANCEAMOUNT"]) == 0)
								{
									if(i == intRowAtStep)
										i++;
									break;
								}
							}
							else
							{
								if(i == intRowAtStep)
									i++;
								break;
							}
						}

						// A row that no receipt could be paired with is passed over.
						if(i == intRowBefore && j == 0)
						{
							i++;
						}
					}
					else
					{
						// In this version rows without a positive balance are always written
						// against intID, whatever the sign of the header.
						dblNewAmount = SetDoubleValue(dblJobDataTable.Rows[i]["THISALLOC"]);

						intDocID = SetIntegerValue(dblJobDataTable.Rows[i]["JOURNALID"]);
						intAdjID = intID; 

						dblDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["DISCOUNT"]);
						dblPrevAmount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDTHISALLOC"]);
						dblPrevDiscount = SetDoubleValue(dblJobDataTable.Rows[i]["OLDDISCOUNT"]);

						intWIPID = SetIntegerValue(dblJobDataTable.Rows[i]["ID"]);
						strTranType = dblJobDataTable.Rows[i]["TRANTYPE"].ToString();
						dtTranDate = Convert.ToDateTime(dblJobDataTable.Rows[i]["TRANDATE"]);
						i++;

						tblResultTable.Rows.Add(new object[] {intDocID, intAdjID, dblNewAmount, 
							dblDiscount, dblPrevAmount, dblPrevDiscount, intWIPID, strTranType, dtTranDate});
					}
				}

				int intDocTranID = 0;
				int intCostCentre = 0;

				foreach(DataRow dtrx in tblResultTable.Rows)
				{
					dtr = dtrx;

					intDocID = SetIntegerValue(dtr["DOCID"].ToString()); 
					intAdjID = SetIntegerValue(dtr["ADJID"].ToString()); 
					amount = SetDoubleValue(dtr["ALLOCATION"].ToString());			
					dblDiscount = SetDoubleValue(dtr["DISCOUNT"].ToString());		
					dblPrevAmount = SetDoubleValue(dtr["OLDALLOCATION"].ToString()); 
					dblPrevDiscount = SetDoubleValue(dtr["OLDDISCOUNT"].ToString()); 
					intWIPID = SetIntegerValue(dtr["WIPID"].ToString());
					strTranType = dtr["TRANTYPE"].ToString();
					dtTranDate = Convert.ToDateTime(dtr["TRANDATE"].ToString());

					// Rows paired with this receipt itself carry their discount into every update.
					// Rows paired with another receipt are written with discount 0 and also adjust
					// that receipt's WIP, journal, control and converted amount.
					if(intAdjID == intID)
					{
						//U P D A T E   W I P  
						//U P D A T E  W I P ~ ~ ~  ~  A L L O C A T I O N 

						UpdateWIPAllocAmount(objSQlComm, dblDiscount + amount, dblPrevDiscount + dblPrevAmount, 
							dblDiscount, dblPrevDiscount, intWIPID);			

						//U P D A T E  J O U R N A L ~ ~ ~  ~  A L L O C A T I O N 

						UpdateJournalAllocAmount(objSQlComm, intDocID, dblDiscount + amount, dblPrevDiscount + dblPrevAmount, 
							dblDiscount, dblPrevDiscount);			

						// Each journal allocation change is followed by the matching control
						// update, found through the document's master transaction and a cost
						// centre looked up with "B" for the document and "R" for the other
						// receipt.
						intDocTranID = GetMasterTranID(objSQlComm, intDocID);
						intCostCentre = GetWIPCostCentre(objSQlComm, intDocID,intClientID, intJobID, "B");

						UpdateInvoiceControl(objSQlComm, intDocTranID, intCostCentre, dblDiscount + amount, 
							dblPrevDiscount + dblPrevAmount, dblDiscount, dblPrevDiscount, "Sales Invoice"); 

						//U P D A T E   A L L O C A T I O N 

						DeleteFromAllocation(objSQlComm, intDocID, intID, intClientID, intJobID);
						// Delete then insert replaces this receipt's allocation to the document
						// with the new amount and discount.
						InsertToAllocation(objSQlComm, intDocID, strTranType, dtTranDate, amount, dblDiscount, intClientID, intJobID); 

						//U P D A T E   C O N T R O L  

						AdjustControlRecords(dblDiscount, amount, intClientID, intJobID, intPrevJob);
						intPrevJob = intJobID;
					}
					else
					{
						//U P D A T E   W I P  
						//U P D A T E  W I P ~ ~ ~  A L L O C A T I O N 

						UpdateWIP(objSQlComm, intAdjID, amount, intClientID, intJobID);

						UpdateWIPAllocAmount(objSQlComm, 0 + amount, dblPrevDiscount + dblPrevAmount, 
							0, dblPrevAmount, intWIPID);

						//U P D A T E  J O U R N A L ~ ~ ~  ~  A L L O C A T I O N 

						UpdateJournalAllocAmount(objSQlComm, intDocID, 0 + amount, dblPrevAmount + dblPrevDiscount,
							0, dblPrevDiscount);			

						intDocTranID = GetMasterTranID(objSQlComm, intDocID);
						intCostCentre = GetWIPCostCentre(objSQlComm, intDocID, intClientID, intJobID, "B");

						UpdateInvoiceControl(objSQlComm, intDocTranID, intCostCentre, 0 + amount, dblPrevAmount + dblPrevDiscount,
							0, dblPrevDiscount, "Sales Invoice"); 
						
						
						//U P D A T E  J O U R N A L ~ ~ ~  ~  A L L O C A T I O N 

						UpdateJournalAllocAmount(objSQlComm, intAdjID, amount, dblPrevAmount, 
							0, dblPrevDiscount);			

						intDocTranID = GetMasterTranID(objSQlComm, intAdjID);
						intCostCentre = GetWIPCostCentre(objSQlComm, intAdjID,intClientID, intJobID, "R");

						UpdatePreviousReceiptControl(objSQlComm, intDocTranID, intCostCentre, amount, dblPrevAmount, 
							0, dblPrevDiscount); 

						// An allocation between the document and the other receipt is updated in
						// place when present and inserted otherwise, so repeated runs do not
						// duplicate it.
						if(CheckAllocationExist(objSQlComm, intDocID, intAdjID, intClientID, intJobID))
						{
							UpdateAllocation(objSQlComm, intDocID, intAdjID, amount, 0, intClientID, intJobID);
						}
						else
						{
							InsertToAllocation(objSQlComm, intDocID, intAdjID, strTranType, dtTranDate, amount, 0, intClientID, intJobID ,negative);
						}

						RecalculateConvertedAmount(intAdjID);

						//U P D A T E   C O N T R O L  

						AdjustControlRecords(0, 0, intClientID, intJobID, intPrevJob);
						intPrevJob = intJobID;
					}
				}

				tblResultTable.Dispose();
				tblUnallocated.Dispose();

				//U P D A T E   C O N T R O L  
 
				double dblTotalDiscount = GetDiscountTotal();

				if(dblTotalDiscount > 0)
				{
					UpdateWIPDiscAmount(objSQlComm, dblTotalDiscount, intID, intClientID, intJobID); 
				}
			
				// As in the first version, only the journal of the last replayed document is
				// rebalanced.
				UpdateReceiptAllocatedAmtInControl(objSQlComm, intDocID);
			}
			catch (Exception error)
			{
				ErrorMsg = error.ToString();
			}
		}

		/// <summary>
		/// Spreads the allocated total of one journal's master control row across the control rows
		/// of the same transaction in proportion to their gross amounts. Returns true when all
		/// statements ran and false after an SqlException, with ErrorMsg set; other exceptions
		/// propagate.
		/// </summary>
		public bool UpdateReceiptAllocatedAmtInControl(SqlCommand objSQlComm, int intJournalID)
		{
			double totAllocation = 0;
			double totGross = 0;
			double grossAmount = 0;
			double ratio = 0;
			double allocAmount = 0;
			double totAlloc = 0;
			int intID = 0;

			objSQlComm.Parameters.Clear(); 
			try
			{
				objSQlComm.Parameters.Clear(); 

				string strSqlCommand  = "";
				// Both totals filter on the same ID and read that journal row under different
				// subtype and type conditions; a missing row or a null sum leaves the total at 0.
				strSqlCommand = "SELECT SUM(ALLOCAMOUNT) AS TOTALLOC FROM JOURNAL WHERE TRANSUBTYPE='Master Control' AND ID=@ID";

				objSQlComm.Parameters.Clear();  
				objSQlComm.CommandText = strSqlCommand;

				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)); 
				objSQlComm.Parameters["@ID"].Value = intJournalID;

				SqlDataReader objSQLDR = null; //A class used to read data from database.
				objSQLDR = objSQlComm.ExecuteReader(); //Execute the query and return the result.
				while (objSQLDR.Read())
				{
					if(objSQLDR["TOTALLOC"] != System.DBNull.Value)
					{
						totAllocation = SetDoubleValue(objSQLDR["TOTALLOC"].ToString());
					}
				}
				objSQLDR.Close();
				
				objSQlComm.Parameters.Clear(); 
				strSqlCommand = "SELECT SUM(GROSSAMOUNT) AS TOTGROSS FROM JOURNAL WHERE TRANTYPE IN('Sales Invoice', 'Fees Journal') AND ID=@ID";

				objSQlComm.Parameters.Clear();  
				objSQlComm.CommandText = strSqlCommand;

				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)); 
				objSQlComm.Parameters["@ID"].Value = intJournalID;

				objSQLDR = null; //A class used to read data from database.
				objSQLDR = objSQlComm.ExecuteReader(); //Execute the query and return the result.
				while (objSQLDR.Read())
				{
					if(objSQLDR["TOTGROSS"] != System.DBNull.Value)
					{
						totGross = SetDoubleValue(objSQLDR["TOTGROSS"].ToString());
					}

				}
				objSQLDR.Close();

				objSQlComm.Parameters.Clear(); 
				

				// ratio is the share of gross already allocated. A zero gross leaves it 0, which
				// gives every line but the last a share of 0 and the last the whole total.
				if(totGross != 0)  
					ratio = totAllocation / totGross;

				DataTable tblChild = new DataTable();
				tblChild.Columns.Add("ID", System.Type.GetType("System.Int32"));
				tblChild.Columns.Add("GrossAmount", System.Type.GetType("System.Double"));
				tblChild.Columns.Add("AllocAmount", System.Type.GetType("System.Double"));

				// Control rows are found through the TRANID of the invoice or fees journal with
				// this ID.
				strSqlCommand = "SELECT ID, GROSSAMOUNT FROM JOURNAL WHERE TRANSUBTYPE='Control' AND TRANTYPE IN('Sales Invoice', 'Fees Journal') AND TRANID IN(SELECT TRANID FROM JOURNAL WHERE ID=@ID AND TRANTYPE IN('Sales Invoice', 'Fees Journal')) ";

				objSQlComm.Parameters.Clear();  
				objSQlComm.CommandText = strSqlCommand;

				objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)); 
				objSQlComm.Parameters["@ID"].Value = intJournalID ;

				objSQLDR = null; //A class used to read data from database.
				objSQLDR = objSQlComm.ExecuteReader(); //Execute the query and return the result.
				int intCount = 0;
				while (objSQLDR.Read())
				{
					intID = SetIntegerValue(objSQLDR["ID"].ToString());
					// grossAmount is not reset per row, so a null GROSSAMOUNT keeps the previous
					// row's gross (0 for the first).
					if(objSQLDR["GROSSAMOUNT"] != System.DBNull.Value)
					{
						grossAmount = SetDoubleValue(objSQLDR["GROSSAMOUNT"].ToString());
					}

					DataRow dtrNew = tblChild.NewRow();
					dtrNew["ID"] = intID;
					dtrNew["GrossAmount"] = grossAmount;
					
					allocAmount = Round(grossAmount * ratio, 2);

					if(allocAmount > grossAmount)
						allocAmount = dblGrossAmount;

					dtrNew["AllocAmount"] = allocAmount ;

					tblChild.Rows.Add(dtrNew);

					intCount++;
				}

				objSQLDR.Close();

				objSQlComm.Parameters.Clear(); 

				//ADJUST THE DIFFERENCE
				int intLoop = 0;
				allocAmount = 0;
				// Every line but the last keeps its computed share and adds it to allocAmount; the
				// last takes totAllocation minus that sum, so the written lines add up to
				// totAllocation. Example: a total of 100 over three lines whose first two shares
				// are 33.33 gives the last 100 - 66.66 = 33.34. With no control rows nothing is
				// written.
				foreach(DataRow dtr in tblChild.Rows)
				{
					intLoop++;
					intID = SetIntegerValue(dtr["ID"].ToString());
					totAlloc = SetDoubleValue(dtr["AllocAmount"].ToString());

					// intCount is the number of rows read, so a single control row receives the
					// whole total.
					if(intCount == intLoop )
					{
						totAlloc = totAllocation - allocAmount;
					}
					else
					{
						allocAmount += totAlloc;
					}

					strSqlCommand = "UPDATE JOURNAL SET ALLOCAMOUNT = @ALLOCAMOUNT WHERE TRANSUBTYPE='Control' AND ID=@ID";

					objSQlComm.Parameters.Clear();  
					objSQlComm.CommandText = strSqlCommand;

					objSQlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int)); 
					objSQlComm.Parameters["@ID"].Value = intID;

					objSQlComm.Parameters.Add(new SqlParameter("@ALLOCAMOUNT", SqlDbType.Decimal)); 
					objSQlComm.Parameters["@ALLOCAMOUNT"].Value = totAlloc ;

					objSQlComm.ExecuteNonQuery(); //Execute the query.
				}

				return true;
			}
			catch (SqlException error)
			{ 
				ErrorMsg = error.ToString();
				return false;
			}
		}


		/// <summary>
		/// Builds per-cost-centre totals in tblCostCentreControl from every job row, and only when
		/// CostCentreSplit is on. A job's header amount is counted whenever its row follows a row
		/// of a different job, so rows of one job kept together count it once.
		/// </summary>
		public void AdjustControlRecords()
		{
			if(!CostCentreSplit)
				return;

			double dblHeaderAmount = 0;
			int intPrevJob = -1;

			foreach(DataRow dtr in dblJobDataTable.Rows)
			{
				double dblDiscount = 0;
				double dblAllocation = 0;
				int intCostCentre = 0;
				int intJob = 0;
				int intClient = 0;

				// ToString on DBNull gives an empty string, so null cells leave the zero defaults.
				if(dtr["CLIENTID"].ToString() != "")
					intClient = SetIntegerValue(dtr["CLIENTID"]);

				if(dtr["JOBID"].ToString() != "")
					intJob = SetIntegerValue(dtr["JOBID"]);

				if(dtr["DISCOUNT"].ToString() != "")
					dblDiscount = SetDoubleValue(dtr["DISCOUNT"]);

				if(dtr["THISALLOC"].ToString() != "")
					dblAllocation = SetDoubleValue(dtr["THISALLOC"]);

				intCostCentre = GetHeaderCostCentre(intClient, intJob);
				if(intPrevJob != intJob)
					dblHeaderAmount = GetHeaderAmount(intClient, intJob);
				else
					dblHeaderAmount = 0;
					
				intPrevJob = intJob;

				if(dblHeaderAmount != 0 || dblAllocation != 0)
				{
					// A cost centre not yet in the table gets a new row of cost centre, job,
					// gross, discount and allocation. An existing one has the figures added and
					// JOBID set to 0, so a merged row no longer names a single job.
					int intDataRow = GetDataIndex(tblCostCentreControl, intCostCentre);
					if(intDataRow < 0)
					{
						tblCostCentreControl.Rows.Add(new object[] {intCostCentre, intJob, 
							dblHeaderAmount, dblDiscount, dblAllocation}); 
					}
					else
					{
						tblCostCentreControl.Rows[intDataRow]["GROSS"] =
							SetDoubleValue(tblCostCentreControl.Rows[intDataRow]["GROSS"].ToString()) + dblHeaderAmount;

						tblCostCentreControl.Rows[intDataRow]["DISCOUNT"] =
							SetDoubleValue(tblCostCentreControl.Rows[intDataRow]["DISCOUNT"].ToString()) + dblDiscount;

						tblCostCentreControl.Rows[intDataRow]["ALLOCATION"] =
							SetDoubleValue(tblCostCentreControl.Rows[intDataRow]["ALLOCATION"].ToString()) + dblAllocation;

						tblCostCentreControl.Rows[intDataRow]["JOBID"] = 0;
					}
				}
			}
		}

		/// <summary>
		/// Adds one set of figures to tblCostCentreControl. Without CostCentreSplit the field
		/// intCostCentreID gives the cost centre; with it, the job header's cost centre does.
		/// Either falls back to intDefaultCostID when 0.
		/// </summary>
		public void AdjustControlRecords(double dblDiscount, double dblAllocation, int intClient, int intJob, int intPrevJob)
		{
			int intCostCentre = 0;

			if(!CostCentreSplit)
			{
				intCostCentre = intCostCentreID;
				if(intCostCentre == 0)
					intCostCentre = intDefaultCostID;
			}
			else
			{
				intCostCentre = GetHeaderCostCentre(intClient, intJob);

				if(intCostCentre == 0)
					intCostCentre = intDefaultCostID;
			}

			double dblHeaderAmount = 0;

			// The header amount is included only when intJob differs from intPrevJob, which lets
			// callers add it once rather than once per row.
			if(intPrevJob != intJob)
				dblHeaderAmount = GetHeaderAmount(intClient, intJob);
			else
				dblHeaderAmount = 0;

			// Nothing is recorded when header, allocation and discount are all zero, so repeated
			// calls with zero figures for the same job add nothing.
			if(dblHeaderAmount != 0 || dblAllocation != 0 || dblDiscount != 0)
			{
				int intDataRow = GetDataIndex(tblCostCentreControl, intCostCentre);
				if(intDataRow < 0)
				{
					tblCostCentreControl.Rows.Add(new object[] {intCostCentre, intJob, 
						dblHeaderAmount, dblDiscount, dblAllocation}); 
				}
				else
				{
					tblCostCentreControl.Rows[intDataRow]["GROSS"] =
						SetDoubleValue(tblCostCentreControl.Rows[intDataRow]["GROSS"].ToString()) + dblHeaderAmount;

					tblCostCentreControl.Rows[intDataRow]["DISCOUNT"] =
						SetDoubleValue(tblCostCentreControl.Rows[intDataRow]["DISCOUNT"].ToString()) + dblDiscount;

					tblCostCentreControl.Rows[intDataRow]["ALLOCATION"] =
						SetDoubleValue(tblCostCentreControl.Rows[intDataRow]["ALLOCATION"].ToString()) + dblAllocation;

					tblCostCentreControl.Rows[intDataRow]["JOBID"] = 0;
				}
			}
		}
	}
}
