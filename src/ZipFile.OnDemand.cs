/*
 * Reads single items out of an already indexed ZIP-based mailbox file on demand, and writes that
 * index to disk. Public getters look up an ID in shared dictionaries (m_objFolderWiseList per
 * folder, m_objAttachmentsList for attachments), build the item through entry-specific readers,
 * and optionally run it through the filter in GetParams. The list methods loop over ID arrays,
 * pass each found item to the matching found-handler delegate and return a count. Every public
 * method first checks m_bStopProcess so a stop request ends work early. Serialize writes the
 * reader ID, file names and all index dictionaries in a fixed order to a binary file.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization.Formatters.Binary;

using TORTEZA.MailExaminerCommon;
using TORTEZA.SysReader2Helper;
using TORTEZA.SysMessagingItems;
using TORTEZA.Logger;

namespace TORTEZA.OLMReader
{
    public partial class ZipFile
    {
        #region Init ZipLocalHeader

        /// <summary>
        /// Parses the fixed 30-byte ZIP local file header at p_objZipEntry.StartOffset, reads the
        /// entry's file name, and moves both StartOffset values past the header to where the
        /// entry's data begins. Both arguments are passed by ref so the caller sees the parsed
        /// fields and the moved offset. Errors are logged and not rethrown, so on failure the
        /// caller keeps whatever fields were set before the fault.
        /// </summary>
        private void init_ZipLocalHeader(ref ZipEntryOffset p_objZipEntry, ref ZipLocalHeader p_objHeader)
        {
            string sModule = "initZipLocalHeader";

            byte[] bytesFromStreamReader = null;
            byte[] blob_String = null;

            FileStream fs = null;
            BinaryReader streamReader = null;
            int bytesRead = 0;
            try
            {
                //Reinitialize
                p_objHeader.Signature = ZIP_CONSTANT.ZIP_LOCAL_HEADER;

                // Each call opens its own read-only FileStream on FileName, so calls don't share a
                // file position.
                fs = new FileStream(FileName, FileMode.Open, FileAccess.Read);
                fs.Position = p_objZipEntry.StartOffset;
                streamReader = new BinaryReader(fs);
                // A ZIP local header's fixed part is 30 bytes: signature 4, version 2, flags 2,
                // method 2, time 2, date 2, CRC-32 4, two sizes 4 each, and two lengths 2 each. If
                // fewer bytes remain, BitConverter throws and the inner catch logs it.
                bytesFromStreamReader = streamReader.ReadBytes(30);
                try
                {
                    // bytesRead is the offset into the 30-byte buffer, not a count of bytes from
                    // the stream; each field advances it by its width.
                    bytesRead = 0;
                    p_objHeader.Signature = BitConverter.ToInt32(bytesFromStreamReader, bytesRead); //sig
                    bytesRead += 4;

                    p_objHeader.Version = BitConverter.ToInt16(bytesFromStreamReader, bytesRead); //version
                    bytesRead += 2;

                    p_objHeader.GenPurposeFlag = BitConverter.ToInt16(bytesFromStreamReader, bytesRead); //flags
                    bytesRead += 2;

                    p_objHeader.CompressionMethod = BitConverter.ToInt16(bytesFromStreamReader, bytesRead); //compression
                    bytesRead += 2;

                    p_objHeader.LastModFileTime = BitConverter.ToInt16(bytesFromStreamReader, bytesRead); //File time
                    bytesRead += 2;

                    p_objHeader.LastModFileDate = BitConverter.ToInt16(bytesFromStreamReader, bytesRead); //File date
                    bytesRead += 2;

                    p_objHeader.Crc = BitConverter.ToInt32(bytesFromStreamReader, bytesRead); //CRC
                    bytesRead += 4;

                    p_objHeader.CompressedSize = BitConverter.ToInt32(bytesFromStreamReader, bytesRead);
                    bytesRead += 4;

                    p_objHeader.UncompressedSize = BitConverter.ToInt32(bytesFromStreamReader, bytesRead);
                    bytesRead += 4;

                    p_objHeader.FileNameLength = BitConverter.ToInt16(bytesFromStreamReader, bytesRead);
                    bytesRead += 2;

                    // Extra field length is the last field, at offset 28, so no further increment
                    // is needed.
                    p_objHeader.ExtraFieldLength = BitConverter.ToInt16(bytesFromStreamReader, bytesRead);
                    try
                    {
                        // The file name comes straight after the 30 fixed bytes, so the reader is
                        // already positioned on it.
                        blob_String = streamReader.ReadBytes(p_objHeader.FileNameLength);
                        p_objZipEntry.int_compressed = p_objHeader.CompressedSize;
                        p_objZipEntry.int_uncompressed = p_objHeader.UncompressedSize;
                        // The name is always decoded as UTF-8, whatever the general-purpose flag
                        // says.
                        p_objZipEntry.FileName = System.Text.Encoding.UTF8.GetString(blob_String);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, sModule, ex);
                    }
                    finally
                    {
                        blob_String = null;
                    }
                    if (p_objHeader.ExtraFieldLength > 0)
                    {
                        // Skips the extra field so the stream position lands on the first byte of
                        // entry data.
                        streamReader.BaseStream.Position += p_objHeader.ExtraFieldLength;
                    }
                    // Example: StartOffset 1000, name length 10, extra length 28 gives a data
                    // start of 1000 + 30 + 10 + 28 = 1068. Both the header and the entry are set
                    // to this value.
                    p_objHeader.StartOffset = fs.Position;
                    p_objZipEntry.StartOffset = fs.Position;
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, sModule, ex);
                }
                finally
                {
                    // The stream is closed in finally, so it is released on both the success and
                    // the error path.
                    if (fs != null)
                        fs.Close();
                    fs = null;
                    streamReader = null;
                    bytesFromStreamReader = null;
                    sModule = null;
                    blob_String = null;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, sModule, ex);
            }
        }
        #endregion

        #region Read MailObject

        /// <summary>
        /// Finds the ZIP entry for a mail by first looking up the folder ID and then the mail ID in
        /// that folder's mail list. It reads the mail with ReadMail2 and stamps the requested
        /// MailID on the result. Returns null when processing is stopped, when either key is
        /// missing, or when an exception is logged.
        /// </summary>
        private Mail processMail(GetParams p_objGetParams, MailID p_objMailId)
        {
            string sModule = "processMail";
            Mail objEmail = null;
            ZipFileObjectEntry objZipEntry = null;
            try
            {
                if (m_bStopProcess)
                {
                    return null;
                }

                // Both ContainsKey checks come before the indexers, so an unknown folder or mail
                // ID yields null and does not throw.
                if (m_objFolderWiseList.ContainsKey(p_objMailId.m_objFolderID.m_strFolderID))
                {
                    if (m_objFolderWiseList[p_objMailId.m_objFolderID.m_strFolderID].m_objMailList.ContainsKey(p_objMailId.m_strMailID))
                    {
                        objZipEntry = m_objFolderWiseList[p_objMailId.m_objFolderID.m_strFolderID].m_objMailList[p_objMailId.m_strMailID];
                        objEmail = ReadMail2(objZipEntry, p_objGetParams);
                        objZipEntry = null;
                        // The caller's MailID is assigned after reading, so the returned Mail
                        // carries the ID it was requested by.
                        objEmail.m_objMailID = p_objMailId;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, sModule, ex);
            }
            finally
            {
                objZipEntry = null;
            }
            return objEmail;
        }

        public Mail GetMail(MailID p_objMailID)
        {
            // Passes null GetParams, so the mail is read with whatever defaults ReadMail2 applies
            // when no parameters are given.
            Mail objMail = processMail(null, p_objMailID);
            return objMail;
        }
        #endregion

        #region Read MailObject With GetParams

        public Mail GetMail(GetParams p_objGetParams, MailID p_objMailId)
        {
            Mail objEmail = processMail(p_objGetParams, p_objMailId);
            return objEmail;
        }

        #endregion

        #region Read MailObjectCollection

        /// <summary>
        /// Reads each listed mail, hands every non-null result to mailFoundHandler when one is set,
        /// and returns how many mails were found. Unlike the note, calendar, contact and task
        /// lists, the count goes up even when no handler is attached.
        /// </summary>
        public uint GetMailList(MailID[] p_objMailId)
        {
            string strMod = "GetMailList";
            Mail objMail = null;
            uint mailcount = 0;
            try
            {
                if (m_bStopProcess == true)
                    return mailcount;

                foreach (MailID objMailID in p_objMailId)
                {
                    // Each ID has its own try block, so a failure on one mail is logged and the
                    // loop moves on to the next.
                    try
                    {
                        // The stop flag is checked again on each pass, so a stop request arriving
                        // mid-list ends the loop after the current mail.
                        if (m_bStopProcess == true)
                            break;

                        objMail = null;
                        objMail = processMail(null, objMailID);
                        if (objMail != null)
                        {
                            if (mailFoundHandler != null)
                            {
                                mailFoundHandler(objMail);
                            }
                            mailcount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, strMod, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            strMod = null;
            return mailcount;
        }

        /// <summary>
        /// Same flow as the other overload, but passes GetParams through to processMail so each
        /// mail is read with the caller's options. A null array throws at the foreach and is logged
        /// by the outer catch, giving 0.
        /// </summary>
        public uint GetMailList(GetParams p_objGetParams, MailID[] p_objMailId)
        {

            string strMod = "GetMailList";
            m_objLogFile.LogDebug("In: GetMailList with GetParams object");
            uint mailcount = 0;
            Mail objMail = null;
            try
            {
                if (m_bStopProcess == true)
                    return mailcount;

                foreach (MailID objMailID in p_objMailId)
                {
                    try
                    {
                        if (m_bStopProcess == true)
                            break;

                        objMail = null;
                        objMail = processMail(p_objGetParams, objMailID);
                        if (objMail != null)
                        {
                            if (mailFoundHandler != null)
                            {
                                mailFoundHandler(objMail);
                            }
                            mailcount++;
                        }
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, strMod + "[foreach mail id]", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            finally
            {
                objMail = null;
                strMod = null;
            }
            return mailcount;
        }
        #endregion

        #region Get Attachment

        /// <summary>
        /// Looks up an attachment entry by ID, reads it into a new Attachment, and expands it
        /// further when it is an .eml or .msg file. Returns null if stopped or if the ID is
        /// unknown.
        /// </summary>
        public Attachment GetAttachment(AttachmentID p_objAttachmentId)
        {
            string strMod = "GetAttachment";
            Attachment objAttachment = null;
            AttachmentEntry objAttachmentEntry = null;
            try
            {
                if (m_bStopProcess == true)
                    return null;

                if (m_objAttachmentsList.ContainsKey(p_objAttachmentId.m_strAttachmentID))
                {
                    objAttachmentEntry = m_objAttachmentsList[p_objAttachmentId.m_strAttachmentID];
                    objAttachment = new Attachment();
                    // The third argument is null, so ReadAttachment gets no extra parameters here.
                    ReadAttachment(objAttachmentEntry, ref objAttachment, null);
                    try
                    {
                        // The extension comparison is case-insensitive through ToLower. The
                        // entry's folder path is passed so embedded content can be placed relative
                        // to it.
                        if (objAttachment.Extension.ToLower().Equals(".eml") || objAttachment.Extension.ToLower().Equals(".msg"))
                        {
                            processEmbeddedAttachment(ref objAttachment, objAttachmentEntry.m_sFolderPath);
                        }
                    }
                    catch (Exception) { }

                    // The requested ID is stamped on the result after reading, so callers can
                    // match results to the IDs they asked for.
                    objAttachment.Attachment_ID = p_objAttachmentId;
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            finally
            {
                objAttachmentEntry = null;
                strMod = null;
            }
            return objAttachment;
        }

        /// <summary>
        /// Calls GetAttachment for each ID, passes non-null results to attachmentFoundHandler if
        /// one is set, and counts them. There is no per-item try, but GetAttachment catches its own
        /// exceptions, so a bad ID only yields null.
        /// </summary>
        public uint GetAttachmentsFromAttachmentIds(AttachmentID[] p_objAttachmentId)
        {
            string strMod = "GetAttachmentsFromAttachmentIds";
            uint iCount = 0;
            Attachment objAttachment = null;
            try
            {
                if (m_bStopProcess == true)
                    return iCount;

                foreach (AttachmentID attachmentId in p_objAttachmentId)
                {
                    if (m_bStopProcess == true)
                        break;

                    objAttachment = GetAttachment(attachmentId);
                    if (objAttachment != null)
                    {
                        if (attachmentFoundHandler != null)
                            attachmentFoundHandler(objAttachment);
                        iCount++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main Method]", ex);
            }
            finally
            {
                objAttachment = null;
                strMod = null;
            }
            return iCount;
        }
        #endregion

        #region Get Calendar

        /// <summary>
        /// Searches the folder's calendar entries for one whose m_objIdList contains the
        /// appointment's unique ID, builds the AppointmentItem from it, and optionally filters it.
        /// </summary>
        public AppointmentItem GetCalendar(GetParams p_objGetParams, AppointmentID p_objAppointmentId)
        {
            string strMod = "GetCalendar";
            AppointmentItem objCalendar = null;
            ZipFileObjectEntry objZipEntry = null;

            try
            {
                if (m_bStopProcess == true)
                    return null;

                // GetUniqueID gives the key used in each entry's m_objIdList; one ZIP entry can
                // list several IDs.
                string strUniqueId = p_objAppointmentId.GetUniqueID();

                if (m_objFolderWiseList.ContainsKey(p_objAppointmentId.m_objFolderID.m_strFolderID))
                {
                    SysToolsDictEnum<string, ZipFileObjectEntry> objEnumerator = m_objFolderWiseList[p_objAppointmentId.m_objFolderID.m_strFolderID].m_objListCalendar.GetEnumerator();
                    objEnumerator.Reset();
                    // This loop has no break, so every matching entry is processed and the last
                    // match decides the returned value. A later match can therefore replace, or
                    // reset to null, an earlier result.
                    while (objEnumerator.MoveNext() && (m_bStopProcess == false))
                    {
                        KeyValuePair<string, ZipFileObjectEntry> pair = objEnumerator.Current;
                        objZipEntry = pair.Value;
                        if (objZipEntry.m_objIdList.ContainsKey(strUniqueId) == true)
                        {
                            objCalendar = new AppointmentItem();
                            // With no GetParams the calendar is built in Mode.SPLIT; otherwise the
                            // caller's EnumMode is used.
                            CreateCalendarOnDemand(objZipEntry, p_objAppointmentId, ref objCalendar, p_objGetParams != null ? p_objGetParams.EnumMode : Mode.SPLIT);
                            // The filter runs only when a calendar filter is enabled. applyFilter
                            // sets bIsOut to true when the item passes; otherwise the item is
                            // discarded as null.
                            if (p_objGetParams != null && p_objGetParams.ObjectFilter != null && p_objGetParams.ObjectFilter.bIsCalFilter == true)
                            {
                                bool bIsOut = false;
                                SysReader2CommanMethods objRead2 = new SysReader2CommanMethods();
                                objRead2.applyFilter(ref bIsOut, p_objGetParams, objCalendar, MailItemType.MIT_CALENDAR);
                                objRead2 = null;
                                if (!bIsOut)
                                    objCalendar = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Mail method]", ex);
            }
            strMod = null;
            return objCalendar;
        }
        #endregion

        #region Get Contact

        /// <summary>
        /// Finds the first contact entry in the folder whose m_objIdList holds the contact's unique
        /// ID, builds the ContactItem from it and stamps the requested ID. No GetParams filter is
        /// applied to contacts.
        /// </summary>
        public ContactItem GetContactObject(ContactID p_objContactID)
        {
            string strMod = "GetContactObject";
            ContactItem objContact = null;
            ZipFileObjectEntry objZipEntry = null;
            string strUniqueId = null;
            try
            {
                if (m_bStopProcess == true)
                    return null;

                strUniqueId = p_objContactID.GetUniqueID();

                if (m_objFolderWiseList.ContainsKey(p_objContactID.m_objFolderID.m_strFolderID))
                {
                    SysToolsDictEnum<string, ZipFileObjectEntry> objEnumerator = m_objFolderWiseList[p_objContactID.m_objFolderID.m_strFolderID].m_objListContact.GetEnumerator();
                    objEnumerator.Reset();
                    while (objEnumerator.MoveNext() && (m_bStopProcess == false))
                    {
                        KeyValuePair<string, ZipFileObjectEntry> pair = objEnumerator.Current;
                        objZipEntry = pair.Value;
                        if (objZipEntry.m_objIdList.ContainsKey(strUniqueId) == true)
                        {
                            objContact = new ContactItem();
                            CreateContactOnDemand(objZipEntry, p_objContactID, ref objContact);
                            objContact.Contact_ID = p_objContactID;
                            // Stops at the first match, so duplicate IDs across entries resolve to
                            // the earliest entry in enumeration order.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main Method]", ex);
            }
            strMod = null;
            return objContact;
        }
        #endregion

        #region Get Task

        /// <summary>
        /// Same lookup as for contacts, over the folder's task list, followed by the optional task
        /// filter from GetParams.
        /// </summary>
        public TaskItem GetTaskObject(GetParams p_objGetParams, TaskID p_objTaskID)
        {
            string strMod = "GetTaskObject";
            TaskItem objTask = null;
            ZipFileObjectEntry objZipEntry = null;
            try
            {
                if (m_bStopProcess == true)
                    return null;

                string strUniqueId = p_objTaskID.GetUniqueID();

                if (m_objFolderWiseList.ContainsKey(p_objTaskID.m_objFolderID.m_strFolderID))
                {
                    SysToolsDictEnum<string, ZipFileObjectEntry> objEnumerator = m_objFolderWiseList[p_objTaskID.m_objFolderID.m_strFolderID].m_objListTask.GetEnumerator();
                    objEnumerator.Reset();
                    while (objEnumerator.MoveNext() && (m_bStopProcess == false))
                    {
                        KeyValuePair<string, ZipFileObjectEntry> pair = objEnumerator.Current;
                        objZipEntry = pair.Value;
                        if (objZipEntry.m_objIdList.ContainsKey(strUniqueId) == true)
                        {
                            objTask = new TaskItem();
                            CreateTaskOnDemand(objZipEntry, p_objTaskID, ref objTask);
                            objTask.Task_ID = p_objTaskID;
                            // Only tasks are filtered here, and only when bIsTaskFilter is set; a
                            // task that fails the filter is returned as null.
                            if (p_objGetParams != null && p_objGetParams.ObjectFilter != null && p_objGetParams.ObjectFilter.bIsTaskFilter == true)
                            {
                                bool bIsOut = false;
                                SysReader2CommanMethods objRead2 = new SysReader2CommanMethods();
                                objRead2.applyFilter(ref bIsOut, p_objGetParams, objTask, MailItemType.MIT_TASK);
                                objRead2 = null;
                                if (!bIsOut)
                                    objTask = null;
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            strMod = null;
            return objTask;
        }

        #endregion

        #region Get Note

        /// <summary>
        /// Reads each note through getNote and passes non-null results to noteFoundHandler. A note
        /// is counted only when a handler is attached, so without one the result is 0. The stop
        /// flag is checked inside getNote, which returns null once it is set.
        /// </summary>
        public uint getNoteList(GetParams p_objGetParams, NoteID[] p_objNoteID)
        {
            string strMod = "getNoteList";
            uint count = 0;
            NoteItem objNote = null;
            try
            {
                foreach (NoteID objNoteId in p_objNoteID)
                {
                    objNote = getNote(p_objGetParams, objNoteId);
                    if ((noteFoundHandler != null) && (objNote != null))
                    {
                        noteFoundHandler(objNote);
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod, ex);
            }
            finally
            {
                objNote = null;
            }
            return count;
        }

        /// <summary>
        /// Finds the first note entry in the folder whose m_objIdList holds the note's unique ID
        /// and builds the NoteItem from it. p_objGetParams is accepted but not used in this method.
        /// </summary>
        public NoteItem getNote(GetParams p_objGetParams, NoteID p_objNoteID)
        {
            string strMod = "getNote";
            NoteItem objNoteItem = null;
            ZipFileObjectEntry objZipEntry = null;
            try
            {
                if (m_bStopProcess == true)
                    return null;

                string strUniqueId = p_objNoteID.GetUniqueID();

                if (m_objFolderWiseList.ContainsKey(p_objNoteID.m_objFolderID.m_strFolderID))
                {
                    SysToolsDictEnum<string, ZipFileObjectEntry> objEnumerator = m_objFolderWiseList[p_objNoteID.m_objFolderID.m_strFolderID].m_objListNote.GetEnumerator();
                    objEnumerator.Reset();

                    while (objEnumerator.MoveNext() && (m_bStopProcess == false))
                    {
                        KeyValuePair<string, ZipFileObjectEntry> pair = objEnumerator.Current;
                        objZipEntry = pair.Value;
                        if (objZipEntry.m_objIdList.ContainsKey(strUniqueId) == true)
                        {
                            objNoteItem = new NoteItem();
                            createNoteOnDemand(objZipEntry, p_objNoteID, ref objNoteItem);
                            objNoteItem.Note_ID = p_objNoteID;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            return objNoteItem;
        }
        #endregion

        #region Get CalendarList
        /// <summary>
        /// Calls GetCalendar for each ID and counts only results that were passed to
        /// calendarFoundHandler. A filtered-out or missing appointment is null and is not counted.
        /// </summary>
        public uint GetCalendarList(GetParams p_objGetParams, AppointmentID[] p_objCalenaderID)
        {
            string strMod = "GetCalendarList";
            uint count = 0;
            AppointmentItem objAppointment = null;
            try
            {
                foreach (AppointmentID objAppointmentId in p_objCalenaderID)
                {
                    objAppointment = GetCalendar(p_objGetParams, objAppointmentId);
                    if ((calendarFoundHandler != null) && (objAppointment != null))
                    {
                        calendarFoundHandler(objAppointment);
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            finally
            {
                objAppointment = null;
            }
            return count;
        }

        /// <summary>
        /// Calls GetContactObject for each ID; as with notes, the count rises only when
        /// contactFoundHandler is set and the contact was found.
        /// </summary>
        public uint GetContactList(ContactID[] p_objContactID)
        {
            string strMod = "GetContactList";
            uint count = 0;
            ContactItem objContact = null;
            try
            {
                foreach (ContactID objContactId in p_objContactID)
                {
                    objContact = GetContactObject(objContactId);
                    if ((contactFoundHandler != null) && (objContact != null))
                    {
                        contactFoundHandler(objContact);
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            finally
            {
                objContact = null;
            }
            return count;
        }

        /// <summary>
        /// Calls GetTaskObject with the shared GetParams for each ID, so the same task filter
        /// applies to every item. It counts only results delivered to taskFoundHandler.
        /// </summary>
        public uint GetTaskList(GetParams p_objGetParams, TaskID[] p_objTaskId)
        {
            string strMod = "GetTaskList";
            uint count = 0;
            TaskItem objTask = null;
            try
            {
                foreach (TaskID tId in p_objTaskId)
                {
                    objTask = GetTaskObject(p_objGetParams, tId);
                    if ((taskFoundHandler != null) && (objTask != null))
                    {
                        taskFoundHandler(objTask);
                        count++;
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strMod + "[Main method]", ex);
            }
            finally
            {
                objTask = null;
            }
            return count;
        }
        #endregion

        #region Serialise
        /// <summary>
        /// Writes the reader state to p_strSerialiseFilePath with BinaryFormatter, as eight objects
        /// one after another. Returns true once all are written and false if stopped, if no save
        /// path is set, or on any logged exception.
        /// </summary>
        public bool Serialize(string p_strSerialiseFilePath, ref Guid p_oReaderId)
        {
            string strModule = "Serialize";
            Stream streamWrite = null;
            BinaryFormatter binaryWrite = null;
            string strExtractPath = null;
            try
            {
                if (m_bStopProcess == true)
                    return false;

                binaryWrite = new BinaryFormatter();
                // m_sPathToSave is used here only as a precondition: when it is null or empty,
                // nothing is written.
                strExtractPath = m_sPathToSave;
                if (string.IsNullOrEmpty(strExtractPath))
                    return false;

                // The output goes to the caller's path, not to m_sPathToSave, which is stored
                // inside the file instead.
                strExtractPath = p_strSerialiseFilePath;
                // FileMode.Create replaces any existing file at this path.
                streamWrite = File.Open(strExtractPath, FileMode.Create);
                // The write order (reader ID, FileName, save path, folder list, attachments,
                // folder-wise index, scan object, mailbox) is the file's format. Reading it back
                // must deserialize in the same order.
                binaryWrite.Serialize(streamWrite, p_oReaderId);
                binaryWrite.Serialize(streamWrite, this.FileName);
                binaryWrite.Serialize(streamWrite, m_sPathToSave);
                binaryWrite.Serialize(streamWrite, m_objFolderList);
                binaryWrite.Serialize(streamWrite, m_objAttachmentsList);
                binaryWrite.Serialize(streamWrite, m_objFolderWiseList);
                binaryWrite.Serialize(streamWrite, m_objScanObject);
                binaryWrite.Serialize(streamWrite, m_objMailbox);
                return true;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, strModule, ex);
                return false;
            }
            finally
            {
                if (streamWrite != null)
                    streamWrite.Close();
                streamWrite = null;
                binaryWrite = null;
                strExtractPath = null;
                strModule = null;
            }
        }
        #endregion
    }
}
