/*
 * Records and removes allocations between a purchase document and an adjusting entry, kept as rows
 * in the Allocation table and as AllocAmount/DiscAmount totals on Journal rows. Every method
 * shares the class fields sqlConn, sqlTran and sqlComm. When boolInTran is false, a method opens
 * its own connection and transaction, then commits and closes. When it is true, the method runs
 * its statements inside the transaction already set up and leaves commit and rollback to that
 * caller. Failure is signalled by returning false, with the exception text left in strErrMsg.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace VelroZo
{
	public partial class PurchaseAllocation
	{
		/// <summary>
		/// Deletes the Allocation row for the DocID/AdjID pair, then sets AllocAmount to 0 on the
		/// two Journal rows whose ID is DocID and AdjID. These rows are set to zero, not reduced by
		/// the deleted share: a document holding 300 across two allocations of 100 and 200 ends at
		/// 0 after either one is deleted.
		/// </summary>
		public bool DeleteAllocationDataOptimize(int DocID, string DocTranType, DateTime DocTranDate, 
			int AdjID, string AdjTranType,DateTime AdjTranDate,
			double AllocAmount, int SuspenseCostCentreID)
		{
			string sqlCommText ;
			
			SqlDataReader sqlRdr = null;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				// With no outer transaction, an already open connection is closed and reopened so
				// the new transaction starts on it, and sqlComm is replaced by a command bound to
				// it. With boolInTran true, the existing sqlComm must already carry a live
				// connection and transaction.
				if (! boolInTran)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}

				//Delete record in Allocation Table
				sqlCommText = "DELETE FROM Allocation WHERE DocID = @DocID AND AdjID = @AdjID ";
				sqlComm.CommandText = sqlCommText;
				// The command object is shared across statements and calls, so parameters left
				// over from an earlier statement are cleared before this statement's parameters
				// are added.
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters["@DocID"].Value = DocID;
				sqlComm.Parameters["@AdjID"].Value = AdjID;
				// A DELETE that matches no row affects zero rows without throwing, so the journal
				// resets below still run and the method returns true.
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				//Reset Journal AllocAmount
				sqlCommText = "UPDATE Journal SET AllocAmount = 0 ";
				sqlCommText = sqlCommText + "WHERE ID = @ID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = DocID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlComm.Parameters.Clear();
				sqlCommText = "UPDATE Journal SET AllocAmount = 0 ";
				sqlCommText = sqlCommText + "WHERE ID = @ID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = AdjID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				// Commit and close happen only when this method opened the transaction; under an
				// outer transaction the connection stays open for the caller's later statements.
				if (! boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (Exception ex)
			{
				// The full exception text is kept for the caller to show; the false return value
				// is the only other sign of failure.
				strErrMsg = ex.ToString();	
				if (! boolInTran)
				{
					// A committed or rolled-back SqlTransaction reports a null Connection, so this
					// check avoids a second rollback on a finished transaction.
					if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
					if (sqlRdr != null) sqlRdr.Close();
					if (sqlComm != null) sqlComm.Dispose();
					sqlConn.Close();
				}
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Deletes the pair's Allocation row, then clears allocation totals on each side. For the
		/// document and then the adjustment, it looks up the Journal row's TranID by (TranType, ID)
		/// and sets AllocAmount to 0 on that row. It does the same for every row of that TranID and
		/// TranType whose TranSubType is 'Master Control' or 'Control'. Example: document ID 55 of
		/// type "Purchase Invoice" with TranID 9 zeroes row 55 plus the control rows of transaction
		/// 9 of that type. The type strings are matched exactly as passed, with no label mapping.
		/// </summary>
		public bool DeleteAllocUpdateJournal(int DocID, string DocTranType, int AdjID, string AdjTranType)
		{
			string sqlCommText ;
	
			SqlDataReader sqlRdr = null;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				if (! boolInTran)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
				}

				//Delete record in Allocation Table
				sqlCommText = "DELETE FROM Allocation WHERE DocID = @DocID AND AdjID = @AdjID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
				sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
				sqlComm.Parameters["@DocID"].Value = DocID;
				sqlComm.Parameters["@AdjID"].Value = AdjID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlCommText = "SELECT TranID From Journal Where TranType=@TranType ";
				sqlCommText = sqlCommText + "AND ID = @ID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
				sqlComm.Parameters["@TranType"].Value = DocTranType;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = DocID;
				int intTranID = 0 ;
				// If no Journal row matches the type and ID, ExecuteScalar returns null and
				// ToString throws, so the call lands in the catch. It returns false there, and
				// when it owns the transaction the earlier delete is rolled back too.
				intTranID = System.Convert.ToInt32(sqlComm.ExecuteScalar().ToString());
				sqlComm.Parameters.Clear();

				//Reset Journal AllocAmount
				sqlCommText = "UPDATE Journal SET AllocAmount = 0 ";
				sqlCommText = sqlCommText + "WHERE ID = @ID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = DocID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlComm.Parameters.Clear();
				sqlCommText = "UPDATE Journal SET AllocAmount = 0 ";
				// This update is keyed by TranID and type rather than ID, so it reaches every
				// control line posted with the document, not only the row named by DocID.
				sqlCommText = sqlCommText + "WHERE TranID = @TranID and TranType=@TranType" +
					" and TranSubType IN('Master Control', 'Control') ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
				sqlComm.Parameters["@TranType"].Value = DocTranType;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				// The adjustment lookup repeats the document lookup with AdjTranType and AdjID.
				// intTranID is reused, so the later control-row update uses the adjustment's
				// transaction number.
				sqlCommText = "SELECT TranID From Journal Where TranType=@TranType ";
				sqlCommText = sqlCommText + "AND ID = @ID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
				sqlComm.Parameters["@TranType"].Value = AdjTranType;
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = AdjID;
				intTranID = 0 ;
				intTranID = System.Convert.ToInt32(sqlComm.ExecuteScalar().ToString());
				sqlComm.Parameters.Clear();

				//Reset Journal AllocAmount
				sqlCommText = "UPDATE Journal SET AllocAmount = 0 ";
				sqlCommText = sqlCommText + "WHERE ID = @ID ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				sqlComm.Parameters["@ID"].Value = AdjID;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				sqlComm.Parameters.Clear();
				sqlCommText = "UPDATE Journal SET AllocAmount = 0 ";
				sqlCommText = sqlCommText + "WHERE TranID = @TranID and TranType=@TranType" +
					" and TranSubType IN('Master Control', 'Control') ";
				sqlComm.CommandText = sqlCommText;
				sqlComm.Parameters.Clear();
				sqlComm.Parameters.Add(new SqlParameter("@TranID", SqlDbType.Int));
				sqlComm.Parameters["@TranID"].Value = intTranID;
				sqlComm.Parameters.Add(new SqlParameter("@TranType", SqlDbType.VarChar));
				sqlComm.Parameters["@TranType"].Value = AdjTranType;
				sqlComm.ExecuteNonQuery();
				sqlComm.Parameters.Clear();

				if (! boolInTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (Exception ex)
			{
				strErrMsg = ex.ToString();	
				if (! boolInTran)
				{
					if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
					if (sqlRdr != null) sqlRdr.Close();
					if (sqlComm != null) sqlComm.Dispose();
					sqlConn.Close();
				}
				Cursor.Current = Cursors.Default;
				return false;
			}
		}

		/// <summary>
		/// Records an allocation of AllocAmount (with DiscountAmount) from adjustment AdjID against
		/// document DocID. It first turns screen labels into stored type names. Payments, purchase
		/// journals and purchase credit notes go to their own InsertAllocationFor helpers. Any
		/// other adjustment type is handled here: the Allocation row is inserted or added to, and
		/// both Journal rows have their totals raised.
		/// </summary>
		public bool InsertAllocationData(int DocID, string DocTranType, DateTime DocTranDate, 
			int AdjID, string AdjTranType,DateTime AdjTranDate, double DiscountAmount, double AllocAmount,
			int PurchLedgerCont, int DiscountCont, 
			int SuspenseCostCentre, int VATControlID	)
		{
			string sqlCommText ;
			bool recExists = false ;	
			// boolOwnTran is read before boolInTran is set true below, so commit, rollback and the
			// finally block can still tell whether this call started the transaction. Meanwhile
			// boolInTran reads true for anything this method calls.
			bool boolOwnTran = ! boolInTran;

			SqlDataReader sqlRdr = null;
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				if (! boolInTran)
				{
					if (sqlConn.State == ConnectionState.Open)
					{
						sqlConn.Close();
					}
					sqlConn.Open();
					sqlTran = sqlConn.BeginTransaction();
					sqlComm = new SqlCommand();
					sqlComm.Connection = sqlConn;
					sqlComm.Transaction = sqlTran;
					boolInTran = true;
				}
				// Label mapping for the document: "Invoice" becomes "Purchase Invoice", and both
				// "Journal-Debit" and "Journal-Op. Bal (Dr.)" become "Purchase Journal". Any other
				// value passes through unchanged and is what gets stored as DocTranType on insert.
				if (DocTranType == "Invoice")
				{
					DocTranType = "Purchase Invoice";
				}
				else if (DocTranType == "Journal-Debit")
				{
					DocTranType = "Purchase Journal";
				}
				else if (DocTranType == "Journal-Op. Bal (Dr.)")
				{
					DocTranType = "Purchase Journal";
				}

				// The adjustment labels "Journal-Credit" and "Journal-Op. Bal (Cr.)" both become
				// "Purchase Journal", "Credit Note" becomes "Purchase Credit Note", and "Payment"
				// stays as it is. An unlisted label is kept unchanged and falls through to the
				// generic branch below.
				if (AdjTranType == "Credit Note")
				{
					AdjTranType = "Purchase Credit Note";
				}
				else if (AdjTranType == "Payment")
				{
					AdjTranType = "Payment";
				}
				else if (AdjTranType == "Journal-Credit")
				{
					AdjTranType = "Purchase Journal";
				}
				else if (AdjTranType == "Journal-Op. Bal (Cr.)")
				{
					AdjTranType = "Purchase Journal";
				}

				if (AdjTranType == "Payment")
				{
					// The helpers take their amounts in different orders: the payment helper
					// receives DiscountAmount before AllocAmount, the journal helper AllocAmount
					// before DiscountAmount, and the credit-note helper no discount at all.
					if (! InsertAllocationForPayment(DocID, AdjID, SuspenseCostCentre,DiscountCont,DiscountAmount, AllocAmount))
					{							
						// Under an outer transaction nothing is rolled back here; the caller gets
						// false and must roll back its own transaction.
						if (boolOwnTran)
						{
							sqlTran.Rollback();
							sqlComm.Dispose();
							sqlConn.Close();
						}
						Cursor.Current = Cursors.Default;
						return false;
					}
				}
				else if (AdjTranType == "Purchase Journal")
				{
					if (! InsertAllocationForJournal(DocID, AdjID, SuspenseCostCentre, VATControlID, AllocAmount, DiscountAmount))
					{							
						if (boolOwnTran)
						{
							sqlTran.Rollback();
							sqlComm.Dispose();
							sqlConn.Close();
						}
						Cursor.Current = Cursors.Default;
						return false;
					}
				}
				else if (AdjTranType == "Purchase Credit Note")
				{
					if (! InsertAllocationForCreditNote(DocID, AdjID, SuspenseCostCentre, VATControlID, AllocAmount))
					{							
						if (boolOwnTran)
						{
							sqlTran.Rollback();
							sqlComm.Dispose();
							sqlConn.Close();
						}
						Cursor.Current = Cursors.Default;
						return false;
					}
				}
				else
				{
					// Counts the existing Allocation rows for the pair to choose between update
					// and insert. The reader is closed before the next command runs, because the
					// connection cannot execute another command while a reader is open on it.
					sqlCommText = "SELECT Count(DocID) TotRec FROM Allocation  ";
					sqlCommText = sqlCommText + "WHERE DocID = @DocID AND AdjID = @AdjID ";
					sqlComm.CommandText = sqlCommText;
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
					sqlComm.Parameters["@DocID"].Value = DocID;
					sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
					sqlComm.Parameters["@AdjID"].Value = AdjID;
					sqlRdr = sqlComm.ExecuteReader();
					if (sqlRdr.Read())
					{
						if (sqlRdr["TotRec"] != System.DBNull.Value)
							if (System.Convert.ToInt32(sqlRdr["TotRec"]) > 0) recExists = true;
					}
					sqlRdr.Close();
					// An existing row has AllocAmount added to Amount, leaving ConvAmount and
					// ConvDiscount as they were. A new row sets ConvAmount to AllocAmount and
					// ConvDiscount to 0. Example: an existing Amount of 100 plus a new 40 gives
					// 140, and ConvAmount is unchanged.
					if (recExists)
					{
						sqlCommText = "UPDATE Allocation SET Amount = Amount + @Amount, ";
						sqlCommText = sqlCommText + "LastChangedBy = @LastChangedBy, LastChangedOn = @LastChangedOn ";
						sqlCommText = sqlCommText + "WHERE DocID = @DocID AND AdjID = @AdjID ";
						sqlComm.CommandText = sqlCommText;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@LastChangedOn", SqlDbType.DateTime));
						sqlComm.Parameters["@DocID"].Value = DocID;
						sqlComm.Parameters["@AdjID"].Value = AdjID;
						sqlComm.Parameters["@Amount"].Value = AllocAmount;
						sqlComm.Parameters["@LastChangedBy"].Value = intUserID;
						// DateTime.Today carries no time of day, so every change made on one date
						// gets the same timestamp.
						sqlComm.Parameters["@LastChangedOn"].Value = System.DateTime.Today;
						sqlComm.ExecuteNonQuery();
					}
					else
					{
						sqlCommText = "INSERT INTO Allocation (DocID, DocTranType, DocTranDate, AdjID, ";
						sqlCommText = sqlCommText + "AdjTranType, AdjTranDate, Amount, ConvDiscount, ConvAmount, CreatedBy, CreatedOn) ";
						sqlCommText = sqlCommText + "VALUES (@DocID, @DocTranType, @DocTranDate, @AdjID, ";
						sqlCommText = sqlCommText + "@AdjTranType, @AdjTranDate, @Amount, @ConvDiscount, @ConvAmount, @CreatedBy, @CreatedOn) ";
						sqlComm.CommandText = sqlCommText;
						sqlComm.Parameters.Clear();
						sqlComm.Parameters.Add(new SqlParameter("@DocID", SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@DocTranType", SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@DocTranDate", SqlDbType.DateTime));
						sqlComm.Parameters.Add(new SqlParameter("@AdjID", SqlDbType.Int));
						sqlComm.Parameters.Add(new SqlParameter("@AdjTranType", SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@AdjTranDate", SqlDbType.DateTime));
						sqlComm.Parameters.Add(new SqlParameter("@Amount", SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvDiscount", SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@ConvAmount", SqlDbType.Float));
						sqlComm.Parameters.Add(new SqlParameter("@CreatedBy", SqlDbType.VarChar));
						sqlComm.Parameters.Add(new SqlParameter("@CreatedOn", SqlDbType.DateTime));
						sqlComm.Parameters["@DocID"].Value = DocID;
						sqlComm.Parameters["@DocTranType"].Value = DocTranType;
						sqlComm.Parameters["@DocTranDate"].Value = DocTranDate;
						sqlComm.Parameters["@AdjID"].Value = AdjID;
						sqlComm.Parameters["@AdjTranType"].Value = AdjTranType;
						sqlComm.Parameters["@AdjTranDate"].Value = AdjTranDate;
						sqlComm.Parameters["@Amount"].Value = AllocAmount;
						sqlComm.Parameters["@ConvDiscount"].Value = 0;
						sqlComm.Parameters["@ConvAmount"].Value = AllocAmount;
						sqlComm.Parameters["@CreatedBy"].Value = intUserID;
						sqlComm.Parameters["@CreatedOn"].Value = System.DateTime.Today;
						sqlComm.ExecuteNonQuery();
					}

					//Update Document DiscAmount and AllocAmount
					sqlCommText = "UPDATE Journal SET DiscAmount = DiscAmount + @DiscAmount," ;
					sqlCommText = sqlCommText +
						"AllocAmount = AllocAmount + @AllocAmount ";
					sqlCommText = sqlCommText + "WHERE ID = @ID ";
					sqlComm.CommandText = sqlCommText;
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float)); 
					sqlComm.Parameters["@DiscAmount"].Value = DiscountAmount;
					sqlComm.Parameters.Add(new SqlParameter("@AllocAmount",   SqlDbType.Float));
					sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
					sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));       
					sqlComm.Parameters["@ID"].Value = DocID;
					sqlComm.ExecuteNonQuery();
					
					//Update Adjustment DiscAmount and AllocAmount
					sqlCommText = "UPDATE Journal SET DiscAmount = DiscAmount + @DiscAmount," ;
					sqlCommText = sqlCommText +
						"AllocAmount = AllocAmount + @AllocAmount ";
					sqlCommText = sqlCommText + "WHERE ID = @ID ";
					sqlComm.CommandText = sqlCommText;
					sqlComm.Parameters.Clear();
					sqlComm.Parameters.Add(new SqlParameter("@DiscAmount", SqlDbType.Float)); 
					sqlComm.Parameters["@DiscAmount"].Value = DiscountAmount;
					sqlComm.Parameters.Add(new SqlParameter("@AllocAmount",   SqlDbType.Float));
					sqlComm.Parameters["@AllocAmount"].Value = AllocAmount;
					sqlComm.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));       
					sqlComm.Parameters["@ID"].Value = AdjID;
					sqlComm.ExecuteNonQuery();
			
					sqlComm.Parameters.Clear();
				}
				// Committing only when boolOwnTran is true lets an outer caller group several
				// allocations into one transaction.
				if (boolOwnTran)
				{
					sqlTran.Commit();
					sqlComm.Dispose();
					sqlConn.Close();
				}
				Cursor.Current = Cursors.Default;
				return true;
			}
			catch (Exception ex)
			{
				strErrMsg = ex.ToString();	
				if (boolOwnTran)
				{
					if (sqlTran != null && sqlTran.Connection != null) sqlTran.Rollback();
					// The reader may already have been closed after the count query, so IsClosed
					// is checked before closing it again.
					if (sqlRdr != null && ! sqlRdr.IsClosed) sqlRdr.Close();
					if (sqlComm != null) sqlComm.Dispose();
					sqlConn.Close();
				}
				Cursor.Current = Cursors.Default;
				return false;
			}
			finally
			{
				// The flag is reset only when this call set it, so an outer transaction's
				// boolInTran stays true. This runs on every exit, including the early returns
				// after a failed helper and the catch path.
				if (boolOwnTran) boolInTran = false;
			}
		}

	}
}
