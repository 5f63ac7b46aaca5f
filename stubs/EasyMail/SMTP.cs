// Stand-in for Quiksoft EasyMail .NET's SMTP component (not the vendor's code): the members that
// AlertManager calls. Connect checks that the server answers with its 220 greeting; Send hands the
// message to System.Net.Mail.SmtpClient. License.Key is kept as given: this stand-in neither makes
// nor checks keys.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Quiksoft.EasyMail.SMTP
{
    public static class License
    {
        public static string Key { get; set; }
    }

    public enum AuthMode { None = 0, Plain = 1 }

    public class SMTPServer
    {
        public string Name { get; set; }
        public int Port { get; set; } = 25;
        public string Account { get; set; } = "";
        public string Password { get; set; } = "";
        public AuthMode AuthMode { get; set; }
        public bool UseSSL { get; set; }
    }

    public class SMTPServerCollection : List<SMTPServer>
    {
        public SMTPServer Add(string strName, int intPort, string strAccount, string strPassword, AuthMode enmAuthMode)
        {
            SMTPServer objServer = new SMTPServer { Name = strName, Port = intPort, Account = strAccount ?? "", Password = strPassword ?? "", AuthMode = enmAuthMode };
            Add(objServer);
            return objServer;
        }
    }

    public class SMTPConnectionException : Exception
    {
        public SMTPConnectionException(string strMessage, Exception objInner) : base(strMessage, objInner) { }
    }

    public enum RecipientType { To = 0, CC = 1 }

    public class Address
    {
        public string Email { get; set; } = "";
        public string Name { get; set; } = "";
    }

    public class Recipient : Address
    {
        public RecipientType Type { get; set; }
    }

    public class RecipientCollection : List<Recipient>
    {
        public Recipient Add(string strEmail, string strName, RecipientType enmType)
        {
            Recipient objRecipient = new Recipient { Email = strEmail, Name = strName ?? "", Type = enmType };
            Add(objRecipient);
            return objRecipient;
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; } = "";
        public Address From { get; } = new Address();
        public RecipientCollection Recipients { get; } = new RecipientCollection();
        public List<string> BodyParts { get; } = new List<string>();
    }

    public class SMTP
    {
        private SMTPServer objConnected;

        public SMTPServerCollection SMTPServers { get; } = new SMTPServerCollection();

        /// <summary>Tries each server in turn and keeps the first that greets with 220.</summary>
        public void Connect()
        {
            Exception objLast = null;
            foreach (SMTPServer objServer in SMTPServers)
            {
                try
                {
                    // The vendor's component keeps its session open for Send; here the socket is
                    // closed once the greeting has been read and QUIT sent, and Send opens its own
                    // connection through SmtpClient.
                    using (TcpClient objClient = new TcpClient())
                    {
                        objClient.Connect(objServer.Name, objServer.Port);
                        objClient.ReceiveTimeout = 10000;
                        StreamReader objReader = new StreamReader(objClient.GetStream());
                        StreamWriter objWriter = new StreamWriter(objClient.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                        string strGreeting = objReader.ReadLine() ?? "";
                        objWriter.WriteLine("QUIT");
                        if (!strGreeting.StartsWith("220"))
                            throw new IOException("Unexpected greeting: " + strGreeting);
                    }
                    objConnected = objServer;
                    return;
                }
                catch (Exception ex)
                {
                    objLast = ex;
                }
            }
            throw new SMTPConnectionException(SMTPServers.Count == 0 ? "No SMTP server is set." : "Could not connect to the SMTP server: " + objLast.Message, objLast);
        }

        public void Disconnect()
        {
            objConnected = null;
        }

        /// <summary>Sends through the connected server (connecting first if needed).</summary>
        public void Send(EmailMessage objMessage)
        {
            if (objConnected == null) Connect();
            using (System.Net.Mail.MailMessage objMail = new System.Net.Mail.MailMessage())
            {
                objMail.From = new System.Net.Mail.MailAddress(objMessage.From.Email, objMessage.From.Name);
                foreach (Recipient objRecipient in objMessage.Recipients)
                {
                    System.Net.Mail.MailAddress objAddress = new System.Net.Mail.MailAddress(objRecipient.Email, objRecipient.Name);
                    if (objRecipient.Type == RecipientType.CC) objMail.CC.Add(objAddress);
                    else objMail.To.Add(objAddress);
                }
                objMail.Subject = objMessage.Subject;
                // The body parts become one plain-text body joined by line breaks, not separate
                // parts of the message.
                objMail.Body = string.Join("\r\n", objMessage.BodyParts);
                using (System.Net.Mail.SmtpClient objClient = new System.Net.Mail.SmtpClient(objConnected.Name, objConnected.Port))
                {
                    objClient.EnableSsl = objConnected.UseSSL;
                    // SmtpClient picks the authentication mechanism from those the server offers,
                    // so Plain here only means that the account and password are sent.
                    if (objConnected.AuthMode != AuthMode.None)
                        objClient.Credentials = new NetworkCredential(objConnected.Account, objConnected.Password);
                    objClient.Send(objMail);
                }
            }
        }
    }
}
