/*
 * Holds one client field's default value and whether it is mandatory. The field name is fixed when
 * the object is constructed, while the default and the flag can be changed later.
 */
using System;

namespace VelroZo
{
	public class ClientMandatoryRecord
	{
		private string field;
        //Pass fields and default value
		public ClientMandatoryRecord(string field_name, string default_value, Boolean _mandatory)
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
