using System;
using System.Data;
using System.Data.SqlClient;

namespace VelroZo
{
	/// <summary>
	/// One payment made out of a client bank account (table ClientPayments), by ID. Connection must
	/// be set (the receipt deletion passes an open one); the caller adjusts the bank balance.
	/// </summary>
	public class ClientPayments
	{
		private string strErrMsg = "";

		public SqlConnection Connection { get; set; }
		public int ID { get; set; }
		public string ErrorMsg
		{
			get { return strErrMsg; }
			set { strErrMsg = value; }
		}

		/// <summary>
		/// Deletes the ClientPayments row with this ID; returns false with ErrorMsg set on a
		/// SqlException.
		/// </summary>
		public bool DeleteClientPayments()
		{
			SqlCommand objCommand = new SqlCommand("DELETE FROM ClientPayments WHERE ID = @ID", Connection);
			try
			{
				if (Connection.State == ConnectionState.Closed)
				{
					Connection.Open();
				}
				objCommand.Parameters.Add(new SqlParameter("@ID", SqlDbType.Int));
				objCommand.Parameters["@ID"].Value = ID;
				objCommand.ExecuteNonQuery();
				objCommand.Dispose();
				return true;
			}
			catch (SqlException ex)
			{
				strErrMsg = ex.Message;
				objCommand.Dispose();
				return false;
			}
		}
	}
}
