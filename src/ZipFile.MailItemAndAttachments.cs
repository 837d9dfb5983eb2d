/*
 * Turns one email's XML description from the archive into a MailBee MailMessage and a matching
 * Mail item, and loads the archive entries that hold its attachments. createMailItem copies
 * header, address, subject and body values into both objects. It then calls getMailAttachments to
 * index the email's attachment elements by URL in m_objEmailAttachmentEntries, and walks
 * m_objAttachmentEntries, where addAttachment matches each archive entry against that index and
 * readAttachmentBytes copies the entry's bytes by offset. Matching entries become Attachment
 * items: eml and msg ones are parsed into embedded mails by processEmbeddedAttachment, and each is
 * recorded in m_objAttachmentsList so ReadAttachment can later reread its bytes from the archive
 * file. Shared fields such as m_strCurrentEMLPath, m_objEmailAttachmentEntries, m_objAttachProp
 * and objAttachTemp carry state between these calls, so getMailAttachments must run before
 * addAttachment for the same email.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TORTEZA.Logger;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using MailBee.Mime;
using TORTEZA.MailExaminerCommon;
using TORTEZA.MessagingHelper;
using Attachment = TORTEZA.SysMessagingItems.Attachment;

namespace TORTEZA.OLMReader
{
    public partial class ZipFile
    {
        #region private Methods

        /// <summary>
        /// Saves an embedded eml or msg attachment to disk, parses it into a mail
        /// and sets that mail as the embedded message of the attachment
        /// </summary>
        /// <param name="p_oAttachment"></param>
        /// <param name="p_strFolderPath"></param>
        private void processEmbeddedAttachment(ref Attachment p_oAttachment, string p_strFolderPath)
        {
            string strEmlPath = null;
            char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
            MailManipulator objManipulator = null;

            try
            {
                // The flag is set before any check, so the attachment counts as embedded even when
                // an early return below leaves it without a parsed message.
                p_oAttachment.IsEmbeded = true;
                //First save the attachment in m_sPathToSave then get the mail item from it
                try
                {
                    // A return inside this inner try leaves the whole method, after the outer
                    // finally runs. So no mail is built when processing is stopped or the
                    // attachment carries no bytes (null or zero length).
                    if (m_bStopProcess == true)
                        return;
                    if (p_oAttachment.AsArray == null) return;
                    if (p_oAttachment.AsArray.Length == 0) return;
                    if (p_oAttachment.Extension.ToLower().Equals(".msg"))
                    {
                        p_oAttachment.FileName.Replace(".msg", ".eml");
                    }
                    // Each character that is not allowed in a file name is replaced by an
                    // underscore. For example, on Windows "Re: a/b.eml" becomes "Re_ a_b.eml", so
                    // the name can be joined onto m_sPathToSave without forming a subfolder or an
                    // illegal path.
                    string sFileName = p_oAttachment.FileName;
                    foreach (char c in invalidFileNameChars)
                    {
                        sFileName = sFileName.Replace(c, '_');
                    }
                    // The file goes directly under m_sPathToSave. WriteAllBytes replaces an
                    // existing file of the same name, and the file is deleted again once it has
                    // been parsed below.
                    strEmlPath = m_sPathToSave + "\\" + sFileName;
                    sFileName = null;
                    System.IO.File.WriteAllBytes(strEmlPath, p_oAttachment.AsArray);
                }
                catch (Exception ex) { }

                //After saving the file, create the mail from it
                objManipulator = new MailManipulator();
                // The mail starts with an empty MailID, which is replaced at the assignment
                // further down before the mapping runs.
                objManipulator.m_objMail = new TORTEZA.SysMessagingItems.Mail();
                objManipulator.m_objMail.m_objMailID = new MailID();
                string strMessageID = System.Guid.NewGuid().ToString();
                // The embedded mail takes the reader, mailbox and folder ids of the attachment's
                // parent item. A new GUID becomes its own mail id, so it sits in the parent's
                // folder under an id distinct from the parent.
                MailID objMailId = new MailID(p_oAttachment.Attachment_ID.m_objItemID.m_objFolderID.m_objMailboxId.m_strReaderID,
                    p_oAttachment.Attachment_ID.m_objItemID.m_objFolderID.m_objMailboxId.m_strMailboxID,
                    p_oAttachment.Attachment_ID.m_objItemID.m_objFolderID.m_strFolderID,                
                    strMessageID);
                AttachFilterOptions objAttachFilterOption = new AttachFilterOptions();
                objAttachFilterOption.ExcludeAll = false;
                objManipulator.m_objMail.m_objMailID = objMailId;
                objMailId = null;
                strMessageID = null;
                // The mapping reads the saved file from strEmlPath. The parsed mail is attached as
                // EmbeddedMessage only when the mapping returns true; otherwise the attachment
                // stays flagged as embedded with no message.
                bool bFlag = objManipulator.MailHeaderPropertiesMapping(strEmlPath, p_strFolderPath, m_sPathToSave, objAttachFilterOption);
                if (bFlag)
                    p_oAttachment.EmbeddedMessage = objManipulator.m_objMail;
                try
                {
                    // The saved file is removed whether or not the mapping succeeded, and a failed
                    // delete is ignored so the attachment is still returned.
                    System.IO.File.Delete(strEmlPath);
                }
                catch (Exception ex) { }
            }
            catch (Exception ex) { }
            finally
            {
                strEmlPath = null;
                invalidFileNameChars = null;
                objManipulator = null;
            }
        }

        /// <summary>
        /// Builds a MailBee MailMessage from the first email element of the XML and writes the same
        /// values into p_objEmailItem. Each field is read in its own guarded block, so a bad value
        /// is logged and the remaining fields still load. The MailMessage is returned even when the
        /// main block fails, holding whatever was set before the failure.
        /// </summary>
        private MailMessage createMailItem(XmlDocument p_objXmlDoc, string p_strFolder, System.IO.FileStream p_objZipFileStream, ref Mail p_objEmailItem, ref System.Collections.ArrayList p_objAttachmentPath, MailID p_objMailId, Mode p_objMode)
        {
            string strMethodName = "createMailItem";
            // When the document has no email element, the indexer returns null and objXmlElement
            // is null. The first lookup below then throws, the outer catch logs it, and an empty
            // MailMessage is returned.
            XmlNode objXmlNode = p_objXmlDoc.GetElementsByTagName("email")[0];
            XmlElement objXmlElement = (XmlElement)objXmlNode;
            Attachment oAttachment = null;
            AttachmentID objAttachId = null;

            DateTime f_objDate = DateTime.MinValue;
            string f_strSenderEmailAddress = "";
            string f_strSenderName = "";
            string f_strUniqueID = string.Empty;
            string f_strTempEMLFilePath = string.Empty;
            string f_strTempEMLPath = null;
            MailMessage emailMessage = new MailMessage();
            int intPriority = 0;
            try
            {
                //Get and Set Priority
                if (objXmlElement.GetElementsByTagName("OPFMessageGetPriority")[0] != null)
                {
                    try
                    {
                        // Priority values map 2 to Low, 3 to Normal and 4 to High. Any other
                        // number, such as 1 or 5, leaves Importance as it was, and non-numeric
                        // text throws FormatException, which is logged.
                        intPriority = System.Convert.ToInt32(objXmlElement.GetElementsByTagName("OPFMessageGetPriority")[0].InnerText);
                        if (intPriority == 2)
                            p_objEmailItem.Importance = TORTEZA.SysMessagingItems.Importance.Low;
                        else if (intPriority == 3)
                            p_objEmailItem.Importance = TORTEZA.SysMessagingItems.Importance.Normal;
                        else if (intPriority == 4)
                            p_objEmailItem.Importance = TORTEZA.SysMessagingItems.Importance.High;
                    }
                    catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[OPFMessageGetPriority]:Set Eml MessageID", ex); }
                }
                //Isread
                if (objXmlElement.GetElementsByTagName("OPFMessageGetIsRead")[0] != null)
                {

                    try
                    {
                        // Only the value 1 marks the mail as read. Every other integer, such as 0,
                        // marks it unread, and text that does not parse leaves UnRead unchanged
                        // and is logged.
                        if (System.Convert.ToInt32(objXmlElement.GetElementsByTagName("OPFMessageGetIsRead")[0].InnerText) == 1)
                        {
                            p_objEmailItem.UnRead = false;
                        }
                        else
                        {
                            p_objEmailItem.UnRead = true;
                        }
                    }
                    catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[OPFMessageGetPriority]:Set Eml MessageID", ex); }
                }
                //Set Email MessageID
                if (objXmlElement.GetElementsByTagName("OPFMessageCopyMessageID")[0] != null)
                {
                    try
                    {
                        // The same message id text goes to both the MailBee message and the Mail
                        // item.
                        emailMessage.MessageID = objXmlElement.GetElementsByTagName("OPFMessageCopyMessageID")[0].InnerText;
                        p_objEmailItem.InternetMessageID = objXmlElement.GetElementsByTagName("OPFMessageCopyMessageID")[0].InnerText;
                    }
                    catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[OPFMessageCopyMessageID]:Set Eml MessageID", ex); }
                }

               

                //Set SentItem Date
                try
                {
                    if (objXmlElement.GetElementsByTagName("OPFMessageCopySentTime")[0] != null)
                    {
                        m_objLogFile.LogDebug("before f_objDate");
                        // The sent time is read through readHeaderDateValues and converted three
                        // times, once for each target. f_objDate keeps the first result so the
                        // received-time step below can fall back on it.
                        f_objDate = System.Convert.ToDateTime(this.readHeaderDateValues("OPFMessageCopySentTime",objXmlElement));
                        m_objLogFile.LogDebug("After f_objDate" + f_objDate.Date);
                        p_objEmailItem.SentOn = Convert.ToDateTime(this.readHeaderDateValues("OPFMessageCopySentTime", objXmlElement));
                        m_objLogFile.LogDebug("After Assign Senton" + f_objDate.Date);
                        emailMessage.DateSent = Convert.ToDateTime(this.readHeaderDateValues("OPFMessageCopySentTime", objXmlElement));
                        m_objLogFile.LogDebug("After Assign DateSent" + f_objDate.Date);
                    }

                }
                catch (Exception ex)
                {
                    m_objLogFile.LogDebug("Inside catch" + f_objDate.Date);
                    m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Sent Time]", ex);
                }

                //Set Received Time
                try
                {
                    if (objXmlElement.GetElementsByTagName("OPFMessageCopyReceivedTime")[0] != null)
                    {
                        // f_objDate is still MinValue only when there was no sent element or its
                        // value failed to convert. In that case it takes the received time, which
                        // then also serves as SentOn below when the sent element is absent.
                        if (f_objDate == DateTime.MinValue)
                        {
                            f_objDate = System.Convert.ToDateTime(this.readHeaderDateValues("OPFMessageCopyReceivedTime",objXmlElement));
                        }
                        p_objEmailItem.ReceivedDateTime = Convert.ToDateTime(this.readHeaderDateValues("OPFMessageCopyReceivedTime", objXmlElement));
                        emailMessage.Date = Convert.ToDateTime(this.readHeaderDateValues("OPFMessageCopyReceivedTime", objXmlElement));
                    }
                    else
                    {
                        // Without a received element, the received date falls back to the sent
                        // time. When neither element exists, it becomes DateTime.MinValue.
                        p_objEmailItem.ReceivedDateTime = f_objDate;
                        emailMessage.Date = f_objDate;

                    }
                }
                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Received Time]", ex); }

                //If SentitemTime is not there than set it as received time
                if (objXmlElement.GetElementsByTagName("OPFMessageCopySentTime")[0] == null)
                {
                    // Example: with only a received time of 10:00, f_objDate was set to 10:00
                    // above, so SentOn also becomes 10:00. If the sent element exists but failed
                    // to convert, this step is skipped and SentOn stays unset.
                    p_objEmailItem.SentOn = f_objDate;
                }

                //Email Address
                XmlNodeList objEmailList = objXmlElement.SelectNodes("//OPFMessageCopyFromAddresses//emailAddress");
                // An XPath that starts with "//" searches the whole owner document from its root,
                // not just objXmlElement. Matching addresses anywhere in the document are
                // therefore collected.
                foreach (XmlNode objFromXmlEmailAddress in objEmailList)
                {
                    try
                    {
                        // Addresses are joined with ";", which is added before every element after
                        // the first non-empty one. For example, a@x and b@y give "a@x;b@y". The
                        // sender name is taken from the last element that has a name attribute.
                        if (f_strSenderEmailAddress != "") f_strSenderEmailAddress += ";";
                        if (objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"] != null)
                            f_strSenderEmailAddress += objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"].Value;
                        if (objFromXmlEmailAddress.Attributes["OPFContactEmailAddressName"] != null)
                            f_strSenderName = objFromXmlEmailAddress.Attributes["OPFContactEmailAddressName"].Value;
                    }
                    catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[From Email address]", ex); }

                }
                if ((f_strSenderEmailAddress != null) || f_strSenderEmailAddress != "")
                {
                    p_objEmailItem.SenderEmailAddress = f_strSenderEmailAddress;
                    emailMessage.From.Email = f_strSenderEmailAddress;
                }
                if ((f_strSenderEmailAddress != null) || f_strSenderEmailAddress != "")
                {
                    p_objEmailItem.SenderName = f_strSenderName;
                    emailMessage.From.DisplayName = f_strSenderName;
                }

                //get copy to address
                try
                {
                    objEmailList = objXmlElement.SelectNodes("//OPFMessageCopyToAddresses//emailAddress");
                }
                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[copy to Email address]", ex); }
                // The same accumulator is reused for each address list, so it is reset before the
                // To addresses are gathered.
                f_strSenderEmailAddress = "";
                foreach (XmlNode objFromXmlEmailAddress in objEmailList)
                {
                    try
                    {
                        if (f_strSenderEmailAddress != "") f_strSenderEmailAddress += ";";
                        if (objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"] != null)
                        {
                            f_strSenderEmailAddress += objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"].Value;
                        }
                    }
                    catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[email address address]", ex); }
                }
                if ((f_strSenderEmailAddress != null) || f_strSenderEmailAddress != "")
                {
                    p_objEmailItem.To = f_strSenderEmailAddress;
                    // The whole ";"-joined string is passed to To.Add in a single call, while the
                    // Mail item stores the same string in To.
                    emailMessage.To.Add(f_strSenderEmailAddress);
                }

                //get cc
                try
                {
                    objEmailList = objXmlElement.SelectNodes("//OPFMessageCopyCCAddresses//emailAddress");
                }
                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[CC email address]", ex); }
                // The accumulator is reset again so the CC list does not carry the To addresses.
                f_strSenderEmailAddress = "";
                foreach (XmlNode objFromXmlEmailAddress in objEmailList)
                {
                    try
                    {
                        if (f_strSenderEmailAddress != "") f_strSenderEmailAddress += ";";
                        if (objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"] != null)
                        {
                            f_strSenderEmailAddress += objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"].Value;
                        }
                    }
                    catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Contact email address]", ex); }
                }
                if ((f_strSenderEmailAddress != null) || f_strSenderEmailAddress != "")
                {
                    p_objEmailItem.CC = f_strSenderEmailAddress;
                    emailMessage.Cc.Add(f_strSenderEmailAddress);
                }
                //Subject
                try
                {
                    // The subject text is copied unchanged to both objects, and a missing element
                    // leaves both subjects unset.
                    if (objXmlElement.GetElementsByTagName("OPFMessageCopySubject")[0] != null)
                    {
                        emailMessage.Subject = objXmlElement.GetElementsByTagName("OPFMessageCopySubject")[0].InnerText;
                        p_objEmailItem.Subject = objXmlElement.GetElementsByTagName("OPFMessageCopySubject")[0].InnerText;
                    }
                }
                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Subject]", ex); }
                //BCC
                try
                {
                    // The BCC lookup, the join and the assignment share one guarded block, so a
                    // failure anywhere in it only skips BCC.
                    objEmailList = objXmlElement.SelectNodes("//OPFMessageCopyBCCAddresses//emailAddress");
                    f_strSenderEmailAddress = "";
                    foreach (XmlNode objFromXmlEmailAddress in objEmailList)
                    {
                        try
                        {
                            if (f_strSenderEmailAddress != "") f_strSenderEmailAddress += ";";
                            if (objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"] != null)
                            {
                                f_strSenderEmailAddress += objFromXmlEmailAddress.Attributes["OPFContactEmailAddressAddress"].Value;
                            }
                        }
                        catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Contact email address]", ex); }
                    }
                    if ((f_strSenderEmailAddress != null) || f_strSenderEmailAddress != "")
                    {
                        p_objEmailItem.BCC = f_strSenderEmailAddress;
                        emailMessage.Bcc.Add(f_strSenderEmailAddress);
                    }
                }
                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[BCC]", ex); }
                //Body
                try
                {
                    // The plain text body is stored in BodyPlainText and in Body. The HTML body
                    // below is added on top of it, not in place of it.
                    if (objXmlElement.GetElementsByTagName("OPFMessageCopyBody")[0] != null)
                    {
                        emailMessage.BodyPlainText = objXmlElement.GetElementsByTagName("OPFMessageCopyBody")[0].InnerText;
                        p_objEmailItem.Body = objXmlElement.GetElementsByTagName("OPFMessageCopyBody")[0].InnerText;
                    }
                }
                catch (Exception ex) { m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Body]", ex); }
                if (objXmlElement.GetElementsByTagName("OPFMessageGetHasHTML")[0] != null)
                {
                    // The HTML body is taken only when the flag text is exactly "1" or "1E0". Any
                    // other value, such as "0" or "true", leaves the HTML body empty even when an
                    // HTML element is present.
                    if (objXmlElement.GetElementsByTagName("OPFMessageGetHasHTML")[0].InnerText.Equals("1") ||
                        objXmlElement.GetElementsByTagName("OPFMessageGetHasHTML")[0].InnerText.Equals("1E0"))
                    {
                        if (objXmlElement.GetElementsByTagName("OPFMessageCopyHTMLBody")[0] != null)
                        {
                            emailMessage.BodyHtmlText = objXmlElement.GetElementsByTagName("OPFMessageCopyHTMLBody")[0].InnerText;
                            p_objEmailItem.HTMLBody = objXmlElement.GetElementsByTagName("OPFMessageCopyHTMLBody")[0].InnerText;
                        }
                    }
                }

                int intAttachcount = 0;
                // This builds the path m_sPathToSave\TempEML\<guid>.eml, which identifies the
                // email. Storing it in m_strCurrentEMLPath before getMailAttachments lets
                // addAttachment match only the entries recorded for this email, because the fresh
                // GUID never equals a path recorded for an earlier email.
                f_strTempEMLPath = m_sPathToSave + "\\" + "TempEML";
                f_strUniqueID = Guid.NewGuid().ToString();
                f_strTempEMLFilePath = f_strTempEMLPath + "\\" + f_strUniqueID + ".eml";
                m_strCurrentEMLPath = f_strTempEMLFilePath;
                // getMailAttachments rebuilds m_objEmailAttachmentEntries for this email. It
                // returns true only when the document lists at least one attachment element, so an
                // email without attachments skips the entry walk below.
                m_bAttachmentPending = this.getMailAttachments(p_objXmlDoc, f_strTempEMLFilePath, out intAttachcount, ref p_objAttachmentPath);
                string strMessage = string.Empty;

                //Without pending attachments only report a collected error
                //else create attachment items
                if (false == m_bAttachmentPending)
                {
                    if (strMessage != string.Empty)
                    {
                        m_intErrorCount++;
                        m_objLogFile.LogDebug("---------------------------------------------------------------");
                        throw new Exception(f_strTempEMLFilePath + "            " + strMessage);
                    }
                }
                else
                {
                    // This list collects the offset entries that addAttachment matches, so they
                    // can be removed from m_objAttachmentEntries once the walk ends.
                    this.objAttachTemp = new ArrayList();
                    //For each attachment item associate attachment names to it
                    foreach (ZipEntryOffset objOffsetEntry in m_objAttachmentEntries.Keys)
                    {
                        byte[] data = null;
                        AttachmentEntry oAttachEntry = null;
                        string ContentID = null;
                        string strAttachmentKey = null;
                        try
                        {
                            // On a true result, m_objAttachProp has been refilled for this entry,
                            // and data and ContentID hold the bytes and content id when the
                            // entry's recorded email path matched. Otherwise data and ContentID
                            // stay null.
                            bool bFlag = this.addAttachment(p_objZipFileStream, objOffsetEntry.FileName, objOffsetEntry, ref data, ref ContentID);
                            if (true == bFlag)
                            {
                                // Each attachment gets a new GUID id. The reader and mailbox parts
                                // come from m_objMailbox, while the folder and mail ids come from
                                // p_objMailId.
                                string strAttachmentId = System.Guid.NewGuid().ToString();
                                oAttachment = new Attachment();
                                oAttachment.AsArray = data;
                                data = null;
                                objAttachId = new AttachmentID(m_objMailbox.m_objMailboxID.m_strReaderID,
                                    m_objMailbox.m_objMailboxID.m_strMailboxID,
                                    p_objMailId.m_objFolderID.m_strFolderID,
                                    p_objMailId.m_strMailID,
                                    strAttachmentId);
                                oAttachment.Attachment_ID = objAttachId;
                                oAttachment.FileName = this.m_objAttachProp.StrFileName;
                                // The length is a long taken from the offset difference and is
                                // cast to int here. It is 0 when addAttachment did not fill the
                                // offsets.
                                oAttachment.FileSize = (int)this.m_objAttachProp.LngFileLength;
                                // Attachments that carry a content id are marked hidden, because
                                // they are referenced from the HTML body rather than shown as
                                // separate files.
                                if (!string.IsNullOrEmpty(ContentID))
                                {
                                    oAttachment.ContentID = ContentID;
                                    oAttachment.Hidden = true;
                                }
                                try
                                {
                                    // The extension comes from the first recorded file name and is
                                    // compared case-insensitively. ".EML" and ".Msg" files are
                                    // therefore parsed as embedded mails, and all others are
                                    // flagged as not embedded.
                                    oAttachment.Extension = Path.GetExtension(this.m_objAttachProp.StrFileName);
                                    if (oAttachment.Extension.ToLower().Equals(".eml")
                                        || oAttachment.Extension.ToLower().Equals(".msg"))
                                    {
                                        this.processEmbeddedAttachment(ref oAttachment, p_objEmailItem.m_strFolderPath);
                                    }
                                    else
                                    oAttachment.IsEmbeded = false;
                                }
                                catch (Exception ex)
                                {
                                }
                                finally
                                {
                                }
                                // The recorded entry keeps the archive offsets, the id, the name
                                // and the folder path, keyed by attachment id. ReadAttachment can
                                // then reread the bytes from the archive later without this item
                                // keeping them.
                                oAttachEntry = new AttachmentEntry(objOffsetEntry, objAttachId, this.m_objAttachProp.StrFileName, p_objEmailItem.m_strFolderPath);
                                oAttachEntry.m_sContentID = ContentID;
                                if (!m_objAttachmentsList.ContainsKey(objAttachId.m_strAttachmentID))
                                    m_objAttachmentsList.Add(objAttachId.m_strAttachmentID, oAttachEntry);

                                else {
                                    //A duplicate key is only logged, the existing entry is kept
                                    m_objLogFile.LogDebug("****Duplicate entry found***** Key: " + strAttachmentKey);
                                }
                                oAttachEntry = null;
                                //Raise Event to search Attachment
                                if (this.attachmentFoundHandler != null) this.attachmentFoundHandler(oAttachment);
                                // The attachment list is created only when the first attachment
                                // arrives, so a mail without matched entries keeps a null list.
                                if (p_objEmailItem.Attachments == null) p_objEmailItem.Attachments = new ArrayList();
                                p_objEmailItem.Attachments.Add(oAttachment);
                                oAttachment = null;
                            }
                            if (strMessage != string.Empty)
                            {
                                m_intErrorCount++;
                                m_objLogFile.LogDebug("---------------------------------------------------------------");
                                throw new Exception(f_strTempEMLFilePath + "            " + strMessage);
                            }
                        }
                        catch (Exception ex)
                        {
                            m_objLogFile.LogError(CLASS_NAME, strMethodName + "[ForEach:In createMailItem--While getting Attachments]", ex);
                        }
                        finally
                        {
                            // The per-entry locals are cleared whether the entry succeeded or
                            // failed, so nothing carries over to the next entry.
                            data = null;
                            oAttachEntry = null;
                            strAttachmentKey = null;
                        }
                    }

                    //Remove items for which we are not able to get attachmnet Offset
                    if (objAttachTemp.Count > 0)
                    {
                        // Removal waits until after the foreach, because changing
                        // m_objAttachmentEntries while enumerating its Keys invalidates the
                        // enumerator in the standard .NET collections. Removing the matched
                        // entries also keeps later emails from scanning them again.
                        for (int i = 0; i < objAttachTemp.Count; i++)
                        {
                            if (m_objAttachmentEntries.Contains(objAttachTemp[i]))
                            {
                                m_objAttachmentEntries.Remove(objAttachTemp[i]);
                            }
                        }
                    }


                }

                f_strSenderEmailAddress = null;
                f_strSenderName = null;
                f_strUniqueID = null;
                f_strTempEMLPath = null;
                f_strTempEMLFilePath = null;

            }
            catch (Exception ex)
            {
                // Any failure not caught by a field's own block ends the method here, and
                // emailMessage is still returned with the fields set so far.
                m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Main method]", ex);
            }
            finally
            {
                objXmlNode = null;
                objXmlElement = null;
                oAttachment = null;
                objAttachId = null;
            }
            strMethodName = null;
            return emailMessage;
        }

        /// <summary>
        /// Saves the eml.
        /// </summary>
        /// <param name="f_objMail">The f_obj mail.</param>
        /// <param name="p_strDestFolderPath">The p_str dest folder path.</param>
        /// <param name="p_strEmlPath">The p_str eml path.</param>
        /// <param name="p_strXmlFileName">Name of the p_str XML file.</param>
        /// <param name="p_bEmlExist">if set to <c>true</c> [p_b eml exist].</param>
        private void SaveEML(MailMessage f_objMail, string p_strDestFolderPath, ref string p_strEmlPath, string p_strXmlFileName, ref bool p_bEmlExist)
        {
            // The label written to the log is this string rather than the method's own name, so
            // search the logs for this label when tracing this method.
            string strMethodName = "getMimeFromChilkat";
            string strEmlFilePath = string.Empty;

            try
            {

                // The target folder is m_sPathToSave, which is created when it does not yet exist.
                strEmlFilePath = this.m_sPathToSave;
                if (!Directory.Exists(strEmlFilePath))
                    Directory.CreateDirectory(strEmlFilePath);
                // The incoming name is replaced with a new GUID, so the file is always named
                // <guid>.eml. The caller's own variable is unchanged because the parameter is
                // passed by value.
                p_strXmlFileName = System.Guid.NewGuid().ToString();
                strEmlFilePath = strEmlFilePath + "\\" + p_strXmlFileName + ".eml";
                // An existing file at that path is kept, not overwritten, and p_bEmlExist reports
                // it. In either case p_strEmlPath receives the path.
                if (System.IO.File.Exists(strEmlFilePath))
                    p_bEmlExist = true;
                else
                {
                    p_bEmlExist = false;
                    f_objMail.SaveMessage(strEmlFilePath);
                }
                // If creating the folder or saving throws, this assignment is skipped and
                // p_strEmlPath keeps the caller's value.
                p_strEmlPath = strEmlFilePath;
                strEmlFilePath = null;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);

            }
            strMethodName = null;

        }

        /// <summary>
        /// Gets the mail attachments.
        /// </summary>
        /// <param name="p_objXmlDoc">The p_obj XML doc.</param>
        /// <param name="f_strEmailPath">The f_str email path.</param>
        /// <param name="f_intAttachCount">The f_int attach count.</param>
        /// <returns></returns>
        private bool getMailAttachments(XmlDocument p_objXmlDoc, string f_strEmailPath, out int f_intAttachCount, ref System.Collections.ArrayList p_objAttachmentPath)
        {

            // The method returns true only when processing is not stopped and the document has at
            // least one attachment element. It returns false otherwise, and also when an exception
            // escapes before the loop finishes.
            string strMethodName = "getMailAttachments";
            f_intAttachCount = 0;
            XmlNodeList attachmentList = null;
            AttachmentObject attachProp = null;
            string strContentID = null;

            try
            {
                if (this.m_bStopProcess == true)
                    return false;

                // The index is rebuilt for each email, so addAttachment sees only the current
                // email's URLs. ListDictionary does linear lookups, which is cheap for the few
                // attachments one email has.
                m_objEmailAttachmentEntries = new System.Collections.Specialized.ListDictionary();
                // The leading "//" searches the whole document for attachment elements nested
                // anywhere under an attachment list.
                attachmentList = p_objXmlDoc.SelectNodes("//OPFMessageCopyAttachmentList//messageAttachment");
                // The count is set before the loop and covers every element, including those
                // skipped for lacking a URL.
                f_intAttachCount = attachmentList.Count;
                if (attachmentList.Count > 0)
                {

                    //Record each attachment entry of the email
                    foreach (XmlNode entry in attachmentList)
                    {
                        try
                        {
                            string fileName = null;
                            string sFilePath = null;
                            string fileExtension = null;
                            strContentID = null;
                            if (entry.Attributes["OPFAttachmentURL"] != null)
                            {
                                // The URL is the index key, and addAttachment compares it with the
                                // archive entry's FileName. It is also appended to the caller's
                                // path list when one was given.
                                sFilePath = entry.Attributes["OPFAttachmentURL"].Value;
                                if (p_objAttachmentPath != null)
                                    p_objAttachmentPath.Add(sFilePath);
                            }
                            else
                            {
                                // An attachment element without a URL is skipped; later elements
                                // are still recorded.
                                continue;
                            }
                            if (entry.Attributes["OPFAttachmentName"] != null)
                                fileName = entry.Attributes["OPFAttachmentName"].Value;
                            if (entry.Attributes["OPFAttachmentContentExtension"] != null)
                            {
                                fileExtension = entry.Attributes["OPFAttachmentContentExtension"].Value;
                            }
                            //Store the content ID of each attachment, it is later matched
                            //against the cid references of html bodies
                            if (entry.Attributes["OPFAttachmentContentID"] != null)
                            {
                                strContentID = entry.Attributes["OPFAttachmentContentID"].Value;
                            }
                            // A URL that is listed twice reuses its object, and the second name
                            // and path are appended. For example, names "a.png" then "b.png" give
                            // f_objFileNames [a.png, b.png], and addAttachment uses "a.png". The
                            // extension and content id are overwritten by the later element.
                            if (!this.m_objEmailAttachmentEntries.Contains(sFilePath))
                                attachProp = new AttachmentObject();
                            else
                                attachProp = (AttachmentObject)this.m_objEmailAttachmentEntries[sFilePath];

                            attachProp.f_objFileNames.Add(fileName);
                            attachProp.f_objsEmailPaths.Add(f_strEmailPath);
                            attachProp.f_sFileExtension = fileExtension;
                            attachProp.f_sContentID = strContentID;
                            try
                            {
                                // The index entry is added on the first sighting of a URL and
                                // replaced on later ones; the replacement is the same object that
                                // was just updated.
                                if (!this.m_objEmailAttachmentEntries.Contains(sFilePath))
                                {
                                    this.m_objEmailAttachmentEntries.Add(sFilePath, attachProp);
                                }
                                else
                                {
                                    this.m_objEmailAttachmentEntries[sFilePath] = attachProp;
                                }
                            }
                            catch (Exception ex)
                            {
                                m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
                            }

                            fileName = null;
                            sFilePath = null;
                        }
                        catch (Exception ex)
                        {
                            m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
                        }
                    }

                    // True is returned once the list is non-empty, even if every element was
                    // skipped for lacking a URL.
                    return true;
                }


            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
            }
            finally
            {
                strMethodName = null;
                attachmentList = null;
                attachProp = null;
            }
            return false;

        }


        /// <summary>
        /// Reads the attachment bytes.
        /// </summary>
        /// <param name="p_objZipFileStream">The p_obj zip file stream.</param>
        /// <param name="p_objOffsetEntry">The p_obj offset entry.</param>
        /// <param name="p_objData">The p_obj data.</param>
        private void readAttachmentBytes(System.IO.FileStream p_objZipFileStream, ZipEntryOffset p_objOffsetEntry, ref byte[] p_objData)
        {
            string strMethodName = "readAttachmentBytes";
            long buffer = 8192;
            long f_lngStart = p_objOffsetEntry.StartOffset;

            // The end offset is exclusive. For example, start 1000 and end 1500 give 500 bytes,
            // read from position 1000 through 1499.
            long f_lngLength = p_objOffsetEntry.EndOffset - p_objOffsetEntry.StartOffset;

            try
            {
                if (f_lngLength > buffer) { }
                else
                {
                    buffer = f_lngLength;
                }
                // The read is rejected when the start or length is negative, when the length
                // exceeds int.MaxValue (the array size and Read count are int), or when the range
                // runs past the end of the stream. For example, stream length 2000, start 1800 and
                // length 500 fail because 500 > 200. The exception is logged and p_objData is left
                // unchanged.
                if (f_lngStart < 0 || f_lngLength < 0 || f_lngLength > int.MaxValue
                    || f_lngStart > p_objZipFileStream.Length
                    || f_lngLength > p_objZipFileStream.Length - f_lngStart)
                {
                    throw new InvalidDataException("Attachment entry offsets lie outside the archive: " + p_objOffsetEntry.FileName);
                }
                // Seeking moves the shared stream's position, so both callers save Position before
                // the call and restore it afterwards.
                p_objZipFileStream.Seek(f_lngStart, SeekOrigin.Begin);
                p_objData = new byte[f_lngLength];
                p_objZipFileStream.Read(p_objData, 0, (int)f_lngLength);
            }

            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMethodName + "[addAttachment:ReadAllBytes ] ", ex);
            }
            finally
            {
            }
        }

        /// <summary>
        /// Fills the attachment properties for the given archive entry and reads its bytes
        /// when the entry belongs to an attachment of the current email
        /// </summary>
        /// <param name="p_objZipFileStream">The archive stream.</param>
        /// <param name="p_strFileName">The entry file name.</param>
        /// <param name="p_objOffsetEntry">The entry offsets.</param>
        /// <param name="p_objData">The attachment bytes.</param>
        /// <param name="ContentID">The content ID of the attachment.</param>
        /// <returns>
        /// 	<c>true</c> if the entry is an attachment of the email; otherwise, <c>false</c>.
        /// </returns>
        private bool addAttachment(System.IO.FileStream p_objZipFileStream, string p_strFileName, ZipEntryOffset p_objOffsetEntry, ref byte[] p_objData, ref string ContentID)
        {
            string strMethodName = "addAttachment";


            // ContentID is cleared first, so the caller sees null for entries that are not indexed
            // or whose email path does not match.
            ContentID = null;
            try
            {
                // m_objAttachProp is replaced on every call, including for entries that do not
                // match. createMailItem reads its StrFileName and LngFileLength right after a true
                // return.
                m_objAttachProp = new AttachmentProperties();
                //Get File name from Email Attachment Object
                if (m_objEmailAttachmentEntries.Contains(p_strFileName))
                {
                    try
                    {
                        AttachmentObject f_objAttachmentEntry = (AttachmentObject)m_objEmailAttachmentEntries[p_strFileName];
                        string f_sFileName = f_objAttachmentEntry.f_objFileNames[0].ToString();
                        m_objAttachProp.StrFileName = f_sFileName;
                        m_objAttachProp.StrRawFilePath = p_strFileName;

                        //if current path is equals to as attachment object eml path
                        if (f_objAttachmentEntry.f_objsEmailPaths[0].ToString() == m_strCurrentEMLPath)
                        {

                            ContentID = f_objAttachmentEntry.f_sContentID;
                            m_objAttachProp.LngFileLength = p_objOffsetEntry.EndOffset - p_objOffsetEntry.StartOffset;
                            m_objAttachProp.LngStartOffset = p_objOffsetEntry.StartOffset;
                            m_objAttachProp.LngEndOffset = p_objOffsetEntry.EndOffset;
                            //get current position
                            long lngPos = p_objZipFileStream.Position;
                            // Bytes are read when no filter is set, or when neither ExcludeAll nor
                            // ExcludeSpecific is set. With ExcludeSpecific, bytes are read unless
                            // ExtToExclude contains the extension as a case-insensitive substring;
                            // for example, ".png;.jpg" excludes ".JPG". With only ExcludeAll set,
                            // nothing is read and p_objData stays null.
                            if (m_objScanParams != null && m_objScanParams.m_objGetParams != null && m_objScanParams.m_objGetParams.AttachFilter != null)
                            {
                                if (m_objScanParams.m_objGetParams.AttachFilter.ExcludeAll == false && m_objScanParams.m_objGetParams.AttachFilter.ExcludeSpecific == false) this.readAttachmentBytes(p_objZipFileStream, p_objOffsetEntry, ref p_objData);
                                if (m_objScanParams.m_objGetParams.AttachFilter.ExcludeSpecific == true)
                                {
                                    if (m_objScanParams.m_objGetParams.AttachFilter.ExtToExclude.ToLower().Contains(f_objAttachmentEntry.f_sFileExtension.ToLower()) == false)
                                        this.readAttachmentBytes(p_objZipFileStream, p_objOffsetEntry, ref p_objData);
                                }
                            }
                            else this.readAttachmentBytes(p_objZipFileStream, p_objOffsetEntry, ref p_objData);
                            p_objZipFileStream.Position = lngPos;
                            // The entry is queued for removal even when the filter skipped its
                            // bytes, because it has still been claimed by this email.
                            objAttachTemp.Add(p_objOffsetEntry);
                        }
                        f_sFileName = null;
                        f_objAttachmentEntry = null;
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
                    }
                    finally
                    {
                        GC.Collect();
                    }

                    // True is returned for every indexed entry, even when the block above threw
                    // and was logged.
                    return true;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
            }
            finally
            {
                strMethodName = null;
            }
            // False is returned when the entry name is not indexed or when an exception escaped
            // the outer block.
            return false;
        }

        /// <summary>
        /// Refills p_objAttachment from an AttachmentEntry that createMailItem recorded. It opens
        /// the archive file named by FileName for reading and copies the id, name, content id, size
        /// and extension. Bytes are then read by the stored offsets under the same filter rules as
        /// addAttachment, with p_oGetParams taking the place of the scan parameters. Errors are
        /// logged and can leave the attachment partly filled.
        /// </summary>
        private void ReadAttachment(AttachmentEntry p_objZipFileEntry, ref TORTEZA.SysMessagingItems.Attachment p_objAttachment, GetParams p_oGetParams)
        {
            string strMethodName = "ReadAttachment";
            System.IO.FileStream f_objZipFileStream = null;
            byte[] f_objData = null;
            try
            {
                // When processing has been stopped, the method returns before opening the file,
                // and the attachment is left untouched.
                if (this.m_bStopProcess == true)
                    return;
                // Each call opens its own read-only stream on the archive, separate from the
                // stream used during scanning. The stream is closed in the inner finally.
                f_objZipFileStream = new System.IO.FileStream(this.FileName, System.IO.FileMode.Open, System.IO.FileAccess.Read);


                m_objAttachProp = new AttachmentProperties();
                try
                {
                    m_objAttachProp.StrRawFilePath = p_objZipFileEntry.m_objOffsetEntry.FileName;

                    p_objAttachment.Attachment_ID = p_objZipFileEntry.m_objId;
                    p_objAttachment.FileName = p_objZipFileEntry.m_strFileName;
                    // As during scanning, an attachment with a content id is marked hidden.
                    if (!string.IsNullOrEmpty(p_objZipFileEntry.m_sContentID))
                    {
                        p_objAttachment.ContentID =p_objZipFileEntry.m_sContentID ;
                        p_objAttachment.Hidden = true;
                    }
                    m_objAttachProp.LngFileLength = p_objZipFileEntry.m_objOffsetEntry.EndOffset - p_objZipFileEntry.m_objOffsetEntry.StartOffset;
                    try
                    {
                        // The size is the offset difference cast to int, and the extension comes
                        // from the recorded name. A failure in either is ignored, so the read
                        // below still runs.
                        p_objAttachment.FileSize = (int)(p_objZipFileEntry.m_objOffsetEntry.EndOffset - p_objZipFileEntry.m_objOffsetEntry.StartOffset);
                        p_objAttachment.Extension = Path.GetExtension(p_objZipFileEntry.m_strFileName);
                    }
                    catch (Exception ex)
                    {
                    }
                    m_objAttachProp.LngStartOffset = p_objZipFileEntry.m_objOffsetEntry.StartOffset;
                    m_objAttachProp.LngEndOffset = p_objZipFileEntry.m_objOffsetEntry.EndOffset;
                    // The stream has just been opened, so the saved position is 0. It is restored
                    // after the read, before the stream is closed.
                    long lngPos = f_objZipFileStream.Position;
                    if (p_oGetParams != null && p_oGetParams .AttachFilter !=null)
                    {
                        if (p_oGetParams .AttachFilter.ExcludeAll == false && p_oGetParams .AttachFilter.ExcludeSpecific == false) 
                            this.readAttachmentBytes(f_objZipFileStream, p_objZipFileEntry.m_objOffsetEntry , ref f_objData);
                        if (p_oGetParams.AttachFilter.ExcludeSpecific == true)
                        {
                            // The exclusion test uses the extension set above, with the same
                            // case-insensitive substring match as in addAttachment.
                            if (p_oGetParams .AttachFilter.ExtToExclude.ToLower().Contains(p_objAttachment.Extension .ToLower()) == false)
                                this.readAttachmentBytes(f_objZipFileStream, p_objZipFileEntry.m_objOffsetEntry , ref f_objData);
                        }
                    }
                    else this.readAttachmentBytes(f_objZipFileStream, p_objZipFileEntry.m_objOffsetEntry , ref f_objData);
                    // AsArray becomes null when the filter excluded the bytes or the read failed,
                    // which replaces any bytes the attachment held before.
                    p_objAttachment.AsArray = f_objData;
                    f_objData = null;
                    f_objZipFileStream.Position = lngPos;
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
                }
                finally
                {
                    // The stream is closed here whether the read succeeded or not, so no file
                    // handle is left open on the archive.
                    if (f_objZipFileStream != null) f_objZipFileStream.Close();
                    f_objZipFileStream = null;
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
            }
            finally
            {
                f_objZipFileStream = null;
            }
            strMethodName = null;
        }
        /// <summary>
        /// Adds the attachment EML mail.
        /// </summary>
        /// <param name="p_objAttachObject">The p_obj attach object.</param>
        /// <param name="p_intCount">The p_int count.</param>
        /// <param name="p_strFilePath">The p_str file path.</param>
        private void addAttachmentEMLMail(AttachmentObject p_objAttachObject, int p_intCount, string p_strFilePath)
        {
            string strMethodName = "addAttachmentEMLMail";
            try
            {
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
            }
            strMethodName = null;
        }
        #endregion private methods
    }

}
