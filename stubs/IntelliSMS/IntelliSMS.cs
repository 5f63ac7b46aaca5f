// Stand-in for the IntelliSMS .NET SDK's IntelliSMS class (not the vendor's code): SendMessage posts
// the message as form fields (username, password, to, from, text) to PrimaryGateway, which the
// caller takes from a setting, and returns the gateway's reply (its message id).
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace IntelliSoftware
{
    public class IntelliSMS
    {
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public string PrimaryGateway { get; set; } = "";

        public string SendMessage(string strTo, string strText, string strFrom)
        {
            if (string.IsNullOrEmpty(PrimaryGateway))
                throw new InvalidOperationException("No SMS gateway address is set.");
            NameValueCollection objValues = new NameValueCollection();
            objValues["username"] = Username;
            objValues["password"] = Password;
            objValues["to"] = strTo;
            objValues["from"] = strFrom ?? "";
            objValues["text"] = strText;
            using (WebClient objClient = new WebClient())
            {
                byte[] arrReply = objClient.UploadValues(PrimaryGateway, "POST", objValues);
                return Encoding.UTF8.GetString(arrReply).Trim();
            }
        }
    }
}
