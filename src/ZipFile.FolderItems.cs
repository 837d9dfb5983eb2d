/*
 * Walks an in-memory index of a zipped mailbox archive and hands each item it builds to subscriber
 * callbacks, returning how many it reported. GetFolderItems wraps ProcessFolderItem, which looks
 * up one folder in m_objFolderWiseList and, for each item kind switched on in m_objScanObject,
 * builds mails, contacts, appointments, tasks and notes in that order. DeSerialize fills the index
 * fields (folder list, attachments, folder-wise lists, scan settings, mailbox) from a binary file,
 * and the enumeration methods read those same fields, so they need to be populated first.
 * ProcessFolderItem checks m_bStopProcess between zip entries. Exceptions are logged through the
 * shared logger and turned into a partial count.
 */
using System.Collections.Generic;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using TORTEZA.Logger;

namespace TORTEZA.OLMReader
{
    public partial class ZipFile
    {
        #region declaration
        /// <summary>
        /// Callback signatures for the item, folder and mailbox events; each passes the found
        /// object as a plain object, so a subscriber has to cast it to the concrete item type it
        /// expects.
        /// </summary>
        public delegate void AttachmentFoundDel(object p_obj);
        public delegate void CalendarFoundDel(object p_obj);
        public delegate void ContactFoundDel(object p_obj);
        public delegate void FolderFoundDel(object p_obj);
        public delegate void FolderItemsCompletion(object p_oFlderCompletion);
        public delegate void JournalFoundDel(object p_obj);
        public delegate void MailFoundDel(object p_obj);
        public delegate void MailboxFound(object p_objMailbox);
        public delegate void NoteFoundDel(object p_obj);
        public delegate void TaskFoundDel(object p_obj);
        /// <summary>
        /// Progress callback that receives an int rather than an object.
        /// </summary>
        public delegate void UpdatePercentage(int p_iPercentatge);

        /// <summary>
        /// Runs once per type, before first use, so every ZipFile instance shares one logger and
        /// one error counter.
        /// </summary>
        static ZipFile()
        {
            m_objLogFile = new ExceptionLogger("TORTEZA.OLMReader");
            m_intErrorCount = 0;
        }
        #endregion

        #region ProcessMails
        /// <summary>
        /// Returns the number of items counted for one folder, but the counting rule differs by
        /// kind: mails count when built even with no handler, contacts and appointments count
        /// before their handler runs, tasks only after it returns, and notes only when a handler is
        /// attached.
        /// </summary>
        private uint ProcessFolderItem(TORTEZA.MailExaminerCommon.GetParams p_objGetParams, FolderID p_objFolderIds)
        {
            string METHOD_NAME = "GetFolderItems";
            Mail objMail = null;
            uint uiItemCount = 0;
            AppointmentItem objAppointment = null;
            ContactItem objContact = null;
            TaskItem objTask = null;
            NoteItem objNote = null;
            ZipFileObjectEntry objZipEntry = null;

            try
            {
                // A folder id missing from the index yields 0 and no callbacks at all.
                if (m_objFolderWiseList.ContainsKey(p_objFolderIds.m_strFolderID))
                {
                    #region read mails
                    // Each kind is gated twice, by its scan flag and by a non-empty list, so an
                    // unchecked kind is never read even if the archive holds it.
                    if (m_objScanObject.m_bMail)
                    {
                        if (m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objMailList.Count > 0)
                        {
                            SysToolsDictEnum<string, ZipFileObjectEntry> enmMailID = m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objMailList.GetEnumerator();
                            enmMailID.Reset();
                            // The stop flag is tested only before each zip entry, so an entry
                            // already started finishes before a stop takes effect.
                            while (enmMailID.MoveNext() && !m_bStopProcess)
                            {
                                objZipEntry = enmMailID.Current.Value;
                                objMail = null;
                                // The returned mail may be null; the next block relies on that
                                // being caught rather than checked.
                                objMail = ReadMail2(objZipEntry, p_objGetParams);
                                // If objMail is null or the entry's m_objId is not a MailID, the
                                // exception is swallowed here and the id assignment is simply
                                // skipped.
                                try
                                {
                                    objMail.m_objMailID = (MailID)objZipEntry.m_objId;
                                }
                                catch (System.Exception){}
                                objZipEntry = null;
                                // Only non-null mails are counted, and they are counted whether or
                                // not mailFoundHandler is set.
                                if (objMail != null)
                                {
                                    if (mailFoundHandler != null)
                                        mailFoundHandler(objMail);
                                    uiItemCount++;
                                }
                            }
                        }
                    }
                    #endregion

                    #region read contact
                    if (m_objScanObject.m_bContact)
                    {
                        if (m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListContact.Count > 0)
                        {
                            SysToolsDictEnum<string, ZipFileObjectEntry> enmContactID = m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListContact.GetEnumerator();
                            enmContactID.Reset();
                            while (enmContactID.MoveNext() && !m_bStopProcess)
                            {
                                objZipEntry = enmContactID.Current.Value;
                                // One zip entry can carry several contacts, each keyed by an id
                                // string in m_objIdList; Hashtable key order is unspecified, so
                                // callbacks within an entry arrive in no fixed order.
                                foreach (string strContactInfo in objZipEntry.m_objIdList.Keys)
                                {
                                    // A per-id try keeps one unreadable contact from aborting the
                                    // rest of the entry; the stop flag is not checked inside this
                                    // loop.
                                    try
                                    {
                                        ContactID objContactID = ContactID.GetContactIDObject(strContactInfo);
                                        objContact = new ContactItem();
                                        CreateContactOnDemand(objZipEntry, objContactID, ref objContact);
                                        objContact.Contact_ID = objContactID;
                                        // Counting happens before the callback, so a contact whose
                                        // handler throws is still included in the returned total.
                                        uiItemCount++;
                                        if (contactFoundHandler != null)
                                            contactFoundHandler(objContact);
                                    }
                                    catch (System.Exception exp)
                                    {
                                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[foreach contact id]", exp);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region read calendar
                    if (m_objScanObject.m_bCalendar)
                    {
                        if (m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListCalendar.Count > 0)
                        {
                            SysToolsDictEnum<string, ZipFileObjectEntry> enmAppointmentID = m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListCalendar.GetEnumerator();
                            enmAppointmentID.Reset();
                            while (enmAppointmentID.MoveNext() && !m_bStopProcess)
                            {
                                objZipEntry = enmAppointmentID.Current.Value;
                                foreach (string strAppointmentID in objZipEntry.m_objIdList.Keys)
                                {
                                    try
                                    {
                                        AppointmentID objAppId = AppointmentID.GetAppointmentIDObject(strAppointmentID);
                                        objAppointment = new AppointmentItem();
                                        // When no parameters are given, appointments are built in
                                        // SPLIT mode; the public single-argument overload always
                                        // passes an object, so this fallback only applies when a
                                        // caller passes null.
                                        CreateCalendarOnDemand(objZipEntry, objAppId, ref objAppointment, p_objGetParams != null ? p_objGetParams.EnumMode : TORTEZA.MailExaminerCommon.Mode.SPLIT);
                                        objAppointment.Appointment_ID = objAppId;
                                        // Inner try separates filter and handler failures, logged
                                        // under the bare method name, from id parsing or building
                                        // failures, which reach the outer catch with the "[For
                                        // each Appointment id]" tag.
                                        try
                                        {
                                            // Filtering runs only when a filter object exists and
                                            // its calendar flag is set; otherwise every built
                                            // appointment is reported and counted.
                                            if (p_objGetParams != null && p_objGetParams.ObjectFilter != null && p_objGetParams.ObjectFilter.bIsCalFilter == true)
                                            {
                                                bool filterResult = false;
                                                SysReader2CommanMethods objApplyFilter = new SysReader2CommanMethods();
                                                // applyFilter writes its verdict into filterResult
                                                // by reference; it starts false, so an appointment
                                                // is dropped and left uncounted unless the filter
                                                // explicitly passes it.
                                                objApplyFilter.applyFilter(ref filterResult, p_objGetParams, objAppointment, MailItemType.Calender);
                                                objApplyFilter = null;
                                                if (filterResult)
                                                {
                                                    uiItemCount++;
                                                    if (calendarFoundHandler != null)
                                                        calendarFoundHandler(objAppointment);
                                                }
                                            }
                                            else
                                            {
                                                uiItemCount++;
                                                if (calendarFoundHandler != null)
                                                    calendarFoundHandler(objAppointment);
                                            }
                                        }
                                        catch (System.Exception exp)
                                        {
                                            m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, exp);
                                        }
                                    }
                                    catch (System.Exception exp)
                                    {
                                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[For each Appointment id]", exp);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region read tasks
                    if (m_objScanObject.m_bTask)
                    {
                        if (m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListTask.Count > 0)
                        {
                            SysToolsDictEnum<string, ZipFileObjectEntry> enmTaskID = m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListTask.GetEnumerator();
                            enmTaskID.Reset();
                            while (enmTaskID.MoveNext() && !m_bStopProcess)
                            {
                                objZipEntry = enmTaskID.Current.Value;
                                foreach (string strTaskID in objZipEntry.m_objIdList.Keys)
                                {
                                    try
                                    {
                                        TaskID objTaskId = TaskID.GetTaskIDObject(strTaskID);
                                        objTask = new TaskItem();
                                        CreateTaskOnDemand(objZipEntry, objTaskId, ref objTask);
                                        objTask.Task_ID = objTaskId;
                                        try
                                        {
                                            // Same filter gate as calendars but keyed on
                                            // bIsTaskFilter and MailItemType.Task.
                                            if (p_objGetParams != null && p_objGetParams.ObjectFilter != null && p_objGetParams.ObjectFilter.bIsTaskFilter == true)
                                            {
                                                bool filterResult = false;
                                                SysReader2CommanMethods objApplyFilter = new SysReader2CommanMethods();
                                                objApplyFilter.applyFilter(ref filterResult, p_objGetParams, objTask, MailItemType.Task);
                                                objApplyFilter = null;
                                                if (filterResult)
                                                {
                                                    // Here the handler runs before the increment, so a
                                                    // task whose handler throws is logged and left out
                                                    // of the count.
                                                    if (taskFoundHandler != null)
                                                        taskFoundHandler(objTask);
                                                    uiItemCount++;
                                                }
                                            }
                                            else
                                            {
                                                if (taskFoundHandler != null)
                                                    taskFoundHandler(objTask);
                                                uiItemCount++;
                                            }
                                        }
                                        catch (System.Exception exp)
                                        {
                                            m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, exp);
                                        }
                                    }
                                    catch (System.Exception exp)
                                    {
                                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[foreach task id]", exp);
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    #region read notes
                    if (m_objScanObject.m_bNote)
                    {
                        if (m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListNote.Count > 0)
                        {
                            SysToolsDictEnum<string, ZipFileObjectEntry> enmNoteID = m_objFolderWiseList[p_objFolderIds.m_strFolderID].m_objListNote.GetEnumerator();
                            enmNoteID.Reset();
                            while (enmNoteID.MoveNext() && !m_bStopProcess)
                            {
                                objZipEntry = enmNoteID.Current.Value;
                                foreach (string strNoteID in objZipEntry.m_objIdList.Keys)
                                {
                                    try
                                    {
                                        NoteID objNoteId = NoteID.GetNoteIDObject(strNoteID);
                                        objNote = new NoteItem();
                                        // The note is passed by ref, so the builder can replace
                                        // it; the null check below covers that case.
                                        createNoteOnDemand(objZipEntry, objNoteId, ref objNote);
                                        objNote.Note_ID = objNoteId;

                                        // Notes are delivered and counted only when a handler is
                                        // attached, so with no subscriber this section always adds
                                        // 0 even if notes exist.
                                        if (noteFoundHandler != null && objNote != null)
                                        {
                                            noteFoundHandler(objNote);
                                            uiItemCount++;
                                        }
                                    }
                                    catch (System.Exception exp)
                                    {
                                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[foreach task id]", exp);
                                    }
                                }
                            }
                        }
                    }
                    #endregion
                }
            }
            catch (System.Exception exp)
            {
                // A failure outside the per-id tries, such as reading a list, ends processing of
                // the folder; the count accumulated so far is still returned after the finally
                // block.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[main method]", exp);
            }
            finally
            {
                objMail = null;
                objAppointment = null;  
                objContact = null;  
                objTask = null; 
                objZipEntry = null;
                METHOD_NAME = null;
            }
            return uiItemCount;
        }

        /// <summary>
        /// function to read the emails
        /// it get the emails according to the folder id
        /// </summary>
        /// <param name="p_objFolderIds"></param>
        public uint GetFolderItems(FolderID p_objFolderIds)
        {
            // Passes a freshly constructed GetParams instead of null, so the calendar mode comes
            // from that object's EnumMode and any filtering depends on its default ObjectFilter.
            uint uiItemCount = 0;
            uiItemCount = ProcessFolderItem(new TORTEZA.MailExaminerCommon.GetParams(), p_objFolderIds);
            return uiItemCount;
        }

        /// <summary>
        /// Lets the caller supply filters and calendar mode; null is accepted and falls back to no
        /// filtering and SPLIT mode inside ProcessFolderItem.
        /// </summary>
        public uint GetFolderItems(TORTEZA.MailExaminerCommon.GetParams p_objGetParams,FolderID p_objFolderIds)
        {
            string METHOD_NAME = "GetFolderItems";
            uint uiItemCount = 0;
            try
            {
                uiItemCount = ProcessFolderItem(p_objGetParams, p_objFolderIds);
            }
            catch (System.Exception exp)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[main method]", exp);
            }
            finally
            {
                METHOD_NAME = null;
            }
            return uiItemCount;
        }


        /// <summary>
        /// will deserialize the file.
        /// i.e. will create import container.
        /// </summary>
        /// <param name="p_strDeSerialiseFilePath"></param>
        public bool DeSerialize(string p_strDeSerialiseFilePath,ref string p_sSrcPath,ref string p_sDestPath,ref System.Guid p_oReaderId)
        {
            string METHOD_NAME = "DeSerialize";
            System.IO.FileStream fs = null;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = null;
            string strFilePath = null;
            string strDestPathToSave = null;
            try
            {
                if (m_bStopProcess)
                    return false;

                bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                strFilePath = p_strDeSerialiseFilePath;
                if (!System.IO.File.Exists(strFilePath))
                    return false;

                // The index fields are cleared before reading, so a failure partway through leaves
                // them null or only partly restored, and the enumeration methods will then log
                // errors or report nothing.
                m_objFolderList = null;
                m_objAttachmentsList = null;
                m_objFolderWiseList = null;
                m_objScanObject = null;
                // Open the file containing the data that you want to deserialize.
                fs = System.IO.File.Open(strFilePath, System.IO.FileMode.Open);

                // The reads must follow the exact order the objects were written: reader Guid,
                // archive file name, destination path, folder list, attachments, folder-wise
                // lists, scan settings, mailbox; each cast fails if the order differs.
                p_oReaderId = (System.Guid)bf.Deserialize(fs);
                FileName = (string)bf.Deserialize(fs);
                p_sSrcPath = FileName;
                strDestPathToSave = (string)bf.Deserialize(fs);
                m_objFolderList = (LeafNodeDictionary<string, Folder>)bf.Deserialize(fs);
                m_objAttachmentsList = (LeafNodeDictionary<string, AttachmentEntry>)bf.Deserialize(fs);
                m_objFolderWiseList = (LeafNodeDictionary<string, ObjectList>)bf.Deserialize(fs);
                m_objScanObject = (scanObject)bf.Deserialize(fs);
                m_objMailbox = (Mailbox)bf.Deserialize(fs);

                // A destination already set on this instance wins over the stored one; for example
                // an empty m_sPathToSave is replaced by the saved path, while a non-empty one is
                // kept and returned unchanged.
                if (string.IsNullOrEmpty(m_sPathToSave))
                    m_sPathToSave = strDestPathToSave;

                p_sDestPath = m_sPathToSave;

                return true;
            }
            catch (System.Exception exp)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, exp);
                return false;
            }
            finally
            {
                // Closes the stream on success and on failure; the early returns happen before the
                // file is opened, so fs is still null there.
                if (fs != null) fs.Close();
                fs = null;
                bf = null;
                strFilePath = null;
                strDestPathToSave = null;
            }
        }
        #endregion

        #region all mailbox
        /// <summary>
        /// function to get all the mailboxes
        /// </summary>
        public uint GetAllMailBoxes()
        {
            string METHOD_NAME = "GetAllMailBoxes";
            uint uiFolderCount = 0;
            try
            {
                uiFolderCount ++;
                if (mailboxFoundHandler != null)
                    mailboxFoundHandler(m_objMailbox);
            }
            catch (System.Exception exp)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, exp);
            }
            METHOD_NAME = null;
            return uiFolderCount;
        }
        #endregion

        #region all folders
        /// <summary>
        /// function to get all the folders
        /// </summary>
        public uint GetAllFolders(MailboxID p_objMailBoxId)
        {
            string METHOD_NAME = "GetAllFolders";
            uint uiFolderCount = 0;
            try
            {
                SysToolsDictEnum<string, Folder> enmFolderID = m_objFolderList.GetEnumerator();
                enmFolderID.Reset();
                while (enmFolderID.MoveNext())
                {
                    System.Collections.Generic.KeyValuePair<string, Folder> objCurPair = enmFolderID.Current;
                    Folder objFolder = objCurPair.Value;
                    // A null id anywhere in this chain, or a null p_objMailBoxId, throws on the
                    // first folder checked, ending the scan and returning the count reached so
                    // far.
                    if (objFolder.m_objFolderID.m_objMailboxId.m_strMailboxID.Equals(p_objMailBoxId.m_strMailboxID))
                    {
                        uiFolderCount++;
                        if (folderFoundHandler != null)
                            folderFoundHandler(objFolder);
                    }
                }
            }
            catch (System.Exception exp)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME , exp);
            }
            METHOD_NAME = null;
            return uiFolderCount;
        }
        #endregion
    }
}
