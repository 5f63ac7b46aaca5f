namespace VelroZo
{
	/// <summary>
	/// One row of invoice and credit-note numbering for clsSettings.InsertDataForInvoice: the ID of
	/// the Department, Office, Staff or CostCentre row, its sales/purchase prefixes and its
	/// standard/proforma counters.
	/// </summary>
	public class InvNoRecord
	{
		public int ID { get; set; }
		public string SInvPrefix { get; set; }
		public string PInvPrefix { get; set; }
		public string SCrNoPrefix { get; set; }
		public string PCrNoPrefix { get; set; }
		public int SStandInv { get; set; }
		public int SProfInv { get; set; }
		public int SStandCr { get; set; }
		public int SProfCr { get; set; }
	}
}
