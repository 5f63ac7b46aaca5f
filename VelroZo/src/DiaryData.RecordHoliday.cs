/*
 * Holds one holiday entry, nested in DiaryData, as three strings for description, date and
 * country, each exposed through a plain get/set property over a field that starts empty.
 */
#region

using System.Windows.Forms;
using DevExpress.XtraEditors;

#endregion

namespace VelroZo
{
    public partial class DiaryData
    {
        public class RecordHoliday
        {
            private string strHolidayDesc = "";
            private string strHolidayDate = "";
            private string strCountryDesc = "";

            /// <summary>
            /// Stores all three arguments unchanged, two through their properties and the country
            /// directly in its field, so a null argument replaces the empty default.
            /// </summary>
            public RecordHoliday(string strHolidayDesc, string strHolidayDate, string strCountryDesc)
            {
                HolidayDescription = strHolidayDesc;
                HolidayDate = strHolidayDate;
                this.strCountryDesc = strCountryDesc;
            }

            public string HolidayDescription
            {
                get { return strHolidayDesc; }
                set { strHolidayDesc = value; }
            }

            /// <summary>
            /// The date is kept as text with no parsing or format check.
            /// </summary>
            public string HolidayDate
            {
                get { return strHolidayDate; }
                set { strHolidayDate = value; }
            }

            public string CountryDesc
            {
                get { return strCountryDesc; }
                set { strCountryDesc = value; }
            }
        }
    }
}
