/*
 * Holds one staff field's default value and whether it is mandatory. Only the field name is
 * read-only, set once by the constructor, while DefaultValue and Mandatory have setters.
 */
using System;

namespace VelroZo
{
	public class StaffMandatoryRecord
	{
		private string field;
        //Pass fields and default value
        public StaffMandatoryRecord(string field_name, string default_value, Boolean _mandatory)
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
