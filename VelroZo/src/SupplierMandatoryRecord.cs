using System;

namespace VelroZo
{
	/// <summary>
	/// Holds a supplier field name, its default value and whether it is mandatory, with the same
	/// shape as ClientMandatoryRecord and StaffMandatoryRecord.
	/// </summary>
	public class SupplierMandatoryRecord
	{
		private string field;
		public SupplierMandatoryRecord(string field_name, string default_value, Boolean _mandatory)
		{
			field = field_name;
			defaultValue = default_value;
			mandatory = _mandatory;
		}

		public string Field
		{
			get{return this.field;}
		}

		private string defaultValue;
		public string DefaultValue
		{
			get {return defaultValue;}
			set {defaultValue = value;}
		}

		private bool mandatory;
		public bool Mandatory
		{
			get {return mandatory;}
			set {mandatory = value;}
		}
	}
}
