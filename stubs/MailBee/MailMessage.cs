// Stand-in for MailBee.NET's MailBee.Mime namespace, a commercial library that no package
// registry serves. It holds only the members this project calls and does their work on MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MimeKit;

namespace MailBee.Mime
{
    public class EmailAddress
    {
        public string Email { get; set; }
        public string DisplayName { get; set; }
    }

    public class EmailAddressCollection
    {
        internal readonly List<string> m_objAddresses = new List<string>();

        /// <summary>
        /// Adds each address of a ';'-joined list; "" adds nothing.
        /// </summary>
        public void Add(string p_strAddresses)
        {
            if (p_strAddresses == null)
                return;
            foreach (string strAddress in p_strAddresses.Split(';'))
            {
                if (strAddress.Trim().Length > 0)
                    m_objAddresses.Add(strAddress.Trim());
            }
        }

        internal void CopyTo(InternetAddressList p_objList)
        {
            foreach (string strAddress in m_objAddresses)
                p_objList.Add(new MailboxAddress(string.Empty, strAddress));
        }
    }

    public class AttachmentCollection
    {
        internal readonly List<MimePart> m_objParts = new List<MimePart>();

        /// <summary>
        /// Reads the file at once, so it may be deleted right after.
        /// </summary>
        public void Add(string p_strFilePath)
        {
            MimePart objPart = new MimePart(MimeTypes.GetMimeType(p_strFilePath));
            objPart.Content = new MimeContent(new MemoryStream(File.ReadAllBytes(p_strFilePath)));
            objPart.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
            objPart.ContentTransferEncoding = ContentEncoding.Base64;
            objPart.FileName = p_strFilePath.Substring(p_strFilePath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
            m_objParts.Add(objPart);
        }
    }

    public class MailMessage : IDisposable
    {
        public EmailAddress From { get; } = new EmailAddress();
        public EmailAddressCollection To { get; } = new EmailAddressCollection();
        public EmailAddressCollection Cc { get; } = new EmailAddressCollection();
        public EmailAddressCollection Bcc { get; } = new EmailAddressCollection();
        public AttachmentCollection Attachments { get; } = new AttachmentCollection();
        public string Subject { get; set; }
        public string MessageID { get; set; }
        public string BodyPlainText { get; set; }
        public string BodyHtmlText { get; set; }
        public DateTime Date { get; set; }
        public DateTime DateSent { get; set; }

        /// <summary>
        /// Byte length of the message as SaveMessage writes it.
        /// </summary>
        public int Size
        {
            get { return GetMessageBytes().Length; }
        }

        /// <summary>
        /// The header block of the message as saved, up to the blank line.
        /// </summary>
        public string RawHeader
        {
            get
            {
                string strMessage = Encoding.UTF8.GetString(GetMessageBytes());
                int iEnd = strMessage.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                return iEnd < 0 ? strMessage : strMessage.Substring(0, iEnd + 2);
            }
        }

        public void SaveMessage(string p_strFilePath)
        {
            File.WriteAllBytes(p_strFilePath, GetMessageBytes());
        }

        public void Dispose()
        {
        }

        private byte[] GetMessageBytes()
        {
            MimeMessage objMessage = new MimeMessage();
            if (!string.IsNullOrEmpty(From.Email))
                objMessage.From.Add(new MailboxAddress(From.DisplayName, From.Email));
            To.CopyTo(objMessage.To);
            Cc.CopyTo(objMessage.Cc);
            Bcc.CopyTo(objMessage.Bcc);
            objMessage.Subject = Subject ?? string.Empty;
            DateTime dtDate = Date != DateTime.MinValue ? Date : DateSent;
            if (dtDate != DateTime.MinValue)
                objMessage.Date = dtDate;
            if (!string.IsNullOrEmpty(MessageID))
                objMessage.MessageId = MessageID.Trim('<', '>');
            BodyBuilder objBody = new BodyBuilder();
            objBody.TextBody = BodyPlainText;
            objBody.HtmlBody = BodyHtmlText;
            foreach (MimePart objPart in Attachments.m_objParts)
                objBody.Attachments.Add(objPart);
            objMessage.Body = objBody.ToMessageBody();
            using (MemoryStream objStream = new MemoryStream())
            {
                FormatOptions objOptions = FormatOptions.Default.Clone();
                objOptions.NewLineFormat = NewLineFormat.Dos;
                objMessage.WriteTo(objOptions, objStream);
                return objStream.ToArray();
            }
        }
    }
}
