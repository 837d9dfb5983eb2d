/*
 * Converts between Mail objects and .eml files with MimeKit, and hashes a mail's header fields and
 * text body. convertEmailItemToEml builds a MimeMessage from the mail's fields and writes it out.
 * MailHeaderPropertiesMapping loads a file and writes the results into the public m_objMail field,
 * which lives on between calls, so one instance used for several files keeps filling the same
 * Mail. Recipient lists move in both directions as ';'-joined address strings, which lets a
 * written file map back into the same format. Each public method catches its exceptions and logs
 * them through one static logger, then gives back false, null or nothing.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MimeKit;
using TORTEZA.Logger;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.MessagingHelper
{
    /// <summary>
    /// Converts between Mail items and RFC 822 .eml files, on MimeKit.
    /// </summary>
    public class MailManipulator
    {
        /// <summary>
        /// This is the prefix of every logged line, as in "MailManipulator.GetMD5Value: " followed
        /// by the exception text.
        /// </summary>
        private const string CLASS_NAME = "MailManipulator";
        /// <summary>
        /// The logger is static, so every instance appends to TORTEZA.OLMReader.log in the temp
        /// folder, and a failure inside logging is swallowed there.
        /// </summary>
        private static ExceptionLogger m_objLogFile = new ExceptionLogger("TORTEZA.OLMReader");

        /// <summary>
        /// The mail that MailHeaderPropertiesMapping fills; a new one is made when it is null.
        /// </summary>
        public Mail m_objMail;

        #region Mail to eml
        /// <summary>
        /// Writes the mail (addresses, subject, date, message id, text and HTML body, and the bytes
        /// of each attachment) to p_strEmlPath, creating p_strSaveDir first when it is missing.
        /// </summary>
        public void convertEmailItemToEml(ref Mail p_objMail, string p_strEmlPath, string p_strSaveDir)
        {
            const string METHOD_NAME = "convertEmailItemToEml";
            // An exception is logged and not rethrown, so the caller gets no signal that the file
            // was not written.
            try
            {
                // The folder is created first because writing to a path inside a missing directory
                // would throw. The .eml path itself is not checked to lie inside p_strSaveDir.
                if (!Directory.Exists(p_strSaveDir))
                    Directory.CreateDirectory(p_strSaveDir);

                MimeMessage objMessage = new MimeMessage();
                // The sender field can hold several ';'-joined addresses, and only the first is
                // used. "a@x;b@y" becomes a From of a@x under SenderName.
                if (!string.IsNullOrEmpty(p_objMail.SenderEmailAddress))
                    objMessage.From.Add(new MailboxAddress(p_objMail.SenderName, p_objMail.SenderEmailAddress.Split(';')[0]));
                AddAddresses(objMessage.To, p_objMail.To);
                AddAddresses(objMessage.Cc, p_objMail.CC);
                AddAddresses(objMessage.Bcc, p_objMail.BCC);
                objMessage.Subject = p_objMail.Subject ?? string.Empty;
                // DateTime.MinValue counts as unset. SentOn wins, ReceivedDateTime is the
                // fallback, and when both are unset the message's Date is left untouched.
                DateTime dtDate = p_objMail.SentOn != DateTime.MinValue ? p_objMail.SentOn : p_objMail.ReceivedDateTime;
                if (dtDate != DateTime.MinValue)
                    objMessage.Date = dtDate;
                // Angle brackets are trimmed, so "<id@host>" and "id@host" give the same
                // Message-Id.
                if (!string.IsNullOrEmpty(p_objMail.InternetMessageID))
                    objMessage.MessageId = p_objMail.InternetMessageID.Trim('<', '>');

                // BodyBuilder combines the text body, the HTML body and the attachments into one
                // MIME body, and a null TextBody or HtmlBody adds no part for itself.
                BodyBuilder objBody = new BodyBuilder();
                objBody.TextBody = p_objMail.Body;
                objBody.HtmlBody = p_objMail.HTMLBody;
                if (p_objMail.Attachments != null)
                {
                    // Each entry must be an Attachment, because the foreach casts it; any other
                    // object throws, and the exception is caught and logged below.
                    foreach (Attachment objAttachment in p_objMail.Attachments)
                    {
                        // Attachments whose bytes were never loaded are skipped, so the file can
                        // hold fewer attachments than the Mail lists.
                        if (objAttachment.AsArray != null)
                            objBody.Attachments.Add(objAttachment.FileName, objAttachment.AsArray);
                    }
                }
                objMessage.Body = objBody.ToMessageBody();
                // This creates the file, or overwrites it if it already exists.
                objMessage.WriteTo(p_strEmlPath);
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }
        }

        /// <summary>
        /// Adds each address of a ';'-joined list.
        /// </summary>
        private static void AddAddresses(InternetAddressList p_objList, string p_strAddresses)
        {
            // A null or empty list adds no addresses, which leaves that header empty.
            if (string.IsNullOrEmpty(p_strAddresses))
                return;
            foreach (string strAddress in p_strAddresses.Split(';'))
            {
                // Blank entries, such as the middle of "a@x;;b@y" or a trailing ';', are skipped.
                // Each address is added with an empty display name.
                if (strAddress.Trim().Length > 0)
                    p_objList.Add(new MailboxAddress(string.Empty, strAddress.Trim()));
            }
        }
        #endregion

        #region MD5
        /// <summary>
        /// Hex MD5 of the mail's headers and body text, equal for equal mails.
        /// </summary>
        public string GetMD5Value(Mail p_objMail)
        {
            const string METHOD_NAME = "GetMD5Value";
            try
            {
                // string.Join turns null fields into empty text. The "o" format renders an unset
                // date as "0001-01-01T00:00:00.0000000". The sender name, HTML body and
                // attachments are not part of the hash, so mails that differ only in those give
                // equal values.
                string strContent = string.Join("\n", p_objMail.Subject, p_objMail.SenderEmailAddress, p_objMail.To,
                    p_objMail.CC, p_objMail.BCC, p_objMail.SentOn.ToString("o"), p_objMail.ReceivedDateTime.ToString("o"),
                    p_objMail.InternetMessageID, p_objMail.Body);
                using (MD5 objMD5 = MD5.Create())
                {
                    byte[] bytHash = objMD5.ComputeHash(Encoding.UTF8.GetBytes(strContent));
                    // The 16 hash bytes come out of BitConverter as "AB-CD-…", and removing the
                    // dashes leaves 32 upper-case hex characters.
                    return BitConverter.ToString(bytHash).Replace("-", string.Empty);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
                // The method returns null on any failure, for example when p_objMail is null.
                return null;
            }
        }
        #endregion

        #region eml to Mail
        /// <summary>
        /// Reads the .eml at p_strEmlPath into m_objMail: subject, sender, recipients, dates,
        /// bodies, message id and, unless ExcludeAll is set, its attachments. False when the file
        /// is missing or can't be parsed.
        /// </summary>
        public bool MailHeaderPropertiesMapping(string p_strEmlPath, string p_strFolderPath, string p_strSaveDir, AttachFilterOptions p_objAttachFilter)
        {
            const string METHOD_NAME = "MailHeaderPropertiesMapping";
            try
            {
                // A missing file returns false before m_objMail is created or changed.
                if (string.IsNullOrEmpty(p_strEmlPath) || !File.Exists(p_strEmlPath))
                    return false;
                MimeMessage objMessage = MimeMessage.Load(p_strEmlPath);
                // An existing Mail is reused. The fields set below are overwritten, and the
                // others, such as Importance, UnRead and m_objMailID, keep the values they had.
                if (m_objMail == null)
                    m_objMail = new Mail();

                m_objMail.m_objIPMClassType = IPMClassType.IPM_NOTE_MAIL;
                m_objMail.m_strFolderPath = p_strFolderPath;
                m_objMail.Subject = objMessage.Subject;
                // Only the first From mailbox is read, and a message with no From leaves both
                // sender fields as they were.
                MailboxAddress objFrom = objMessage.From.Mailboxes.FirstOrDefault();
                if (objFrom != null)
                {
                    m_objMail.SenderName = objFrom.Name;
                    m_objMail.SenderEmailAddress = objFrom.Address;
                }
                m_objMail.To = JoinAddresses(objMessage.To);
                m_objMail.CC = JoinAddresses(objMessage.Cc);
                m_objMail.BCC = JoinAddresses(objMessage.Bcc);
                // Both dates come from the single Date header, converted to local time, so SentOn
                // and ReceivedDateTime always end up equal here.
                m_objMail.SentOn = objMessage.Date.LocalDateTime;
                m_objMail.ReceivedDateTime = objMessage.Date.LocalDateTime;
                m_objMail.InternetMessageID = objMessage.MessageId;
                m_objMail.Body = objMessage.TextBody;
                m_objMail.HTMLBody = objMessage.HtmlBody;

                // A null filter means attachments are read. When ExcludeAll is set, the
                // Attachments list is not touched.
                if (p_objAttachFilter == null || !p_objAttachFilter.ExcludeAll)
                {
                    // A new list is made each time, so attachments from an earlier file mapped
                    // into the same Mail do not carry over.
                    m_objMail.Attachments = new ArrayList();
                    foreach (MimeEntity objEntity in objMessage.Attachments)
                    {
                        Attachment objAttachment = new Attachment();
                        using (MemoryStream objStream = new MemoryStream())
                        {
                            // MimeKit lists attachments as MessagePart or MimePart. An attached
                            // message is written out whole and takes its Content-Disposition file
                            // name, or "message.eml" when it has none.
                            if (objEntity is MessagePart)
                            {
                                ((MessagePart)objEntity).Message.WriteTo(objStream);
                                objAttachment.FileName = objEntity.ContentDisposition != null && objEntity.ContentDisposition.FileName != null
                                    ? objEntity.ContentDisposition.FileName : "message.eml";
                            }
                            else
                            {
                                ((MimePart)objEntity).Content.DecodeTo(objStream);
                                // DecodeTo has already removed the transfer encoding, such as
                                // base64, so AsArray holds the raw bytes. FileName can be null,
                                // and then Path.GetExtension below returns null.
                                objAttachment.FileName = ((MimePart)objEntity).FileName;
                            }
                            objAttachment.AsArray = objStream.ToArray();
                        }
                        // FileSize is the decoded byte count, not the encoded size in the file.
                        objAttachment.FileSize = objAttachment.AsArray.Length;
                        objAttachment.Extension = Path.GetExtension(objAttachment.FileName);
                        objAttachment.ContentID = objEntity.ContentId;
                        m_objMail.Attachments.Add(objAttachment);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                // After a failure m_objMail can be partly filled, since its fields are assigned
                // one by one before the error.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
                return false;
            }
        }

        private static string JoinAddresses(InternetAddressList p_objList)
        {
            // Display names are dropped. Two mailboxes give "a@x;b@y", and an empty list gives an
            // empty string.
            return string.Join(";", p_objList.Mailboxes.Select(objMailbox => objMailbox.Address));
        }
        #endregion
    }
}
