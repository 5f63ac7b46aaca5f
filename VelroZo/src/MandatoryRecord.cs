/*
 * Holds one field with a default value and a mandatory flag. InsertDataToMandatory writes Field,
 * Default1 and the flag (as 'Y' or 'N') as one MANDATORYFIELDS row.
 */
using System;

namespace VelroZo
{
	public class MandatoryRecord
	{
		private string field;
        //Pass fields and default value
		public MandatoryRecord(string field, string default1, Boolean mandatory)
		{
			this.field = field;
			this.default1 = default1;
			this.mandatory = mandatory;
		}

		public string Field
		{
			get{return this.field;}
		}
		
		private string default1;
		public string Default1 
		{
			get {return this.default1;}
			set {this.default1 = value;}
		}

		private bool mandatory;
		public bool Mandatory  
		{
			get {return this.mandatory;}
			set {this.mandatory = value;}
		}
	}
}
