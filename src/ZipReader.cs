using System;
using System.IO;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.Logger;

namespace TORTEZA.OLMReader
{
    /// <summary>
    /// This is wrapper class for ZipFile.cs. This class delecare all the methods and
    /// events exposed to user for getting the data from zip file
    /// </summary>
    public class ZipReader
    {
        #region eventdeclaration

        /// <summary>
        /// A delegate declaration that will be raised when a Mail has been found.
        /// </summary>
        public delegate void MailFoundDel(object p_obj);


        /// <summary>
        /// An event raised when Mail has found.
        /// </summary>
        public event MailFoundDel eMail;

        /// <summary>
        /// A delegate declaration that will be raised when a folder has been found.
        /// </summary>
        public delegate void FolderFoundDel(object p_obj);

        /// <summary>
        /// An event raised when folder has found.
        /// </summary>
        public event FolderFoundDel eFolder;

        /// <summary>
        /// A delegate declaration that will be raised when a attachment has been found.
        /// </summary>
        public delegate void AttachmentFoundDel(object p_obj);

        /// <summary>
        /// An event raised when attachment has found.
        /// </summary>
        public event AttachmentFoundDel eAttachment;

        /// <summary>
        /// A delegate declaration that will be raised when a calendar has been found.
        /// </summary>
        public delegate void CalendarFoundDel(object p_obj);

        /// <summary>
        /// An event raised when calendat has found.
        /// </summary>
        public event CalendarFoundDel eCalendar;

        /// <summary>
        /// A delegate declaration that will be raised when a contact has been found.
        /// </summary>
        public delegate void ContactFoundDel(object p_obj);

        /// <summary>
        /// An event raised when contact has found.
        /// </summary>
        public event ContactFoundDel eContact;

        /// <summary>
        /// A delegate declaration that will be raised when a Task has been found.
        /// </summary>
        public delegate void TaskFoundDel(object p_obj);

        /// <summary>
        /// An event raised when Task has found.
        /// </summary>
        public event TaskFoundDel eTask;

        /// <summary>
        /// A delegate declaration that will be raised when a Note has been found.
        /// </summary>
        public delegate void NoteFoundDel(object p_obj);

        /// <summary>
        /// An event raised when eNote has found.
        /// </summary>
        public event NoteFoundDel eNote;

        /// <summary>
        /// A delegate declaration that will be raised when a percentage has been found.
        /// </summary>
        public delegate void UpdatePercentage(int p_iPercentatge);
        /// <summary>
        /// An event raised when percentage has found.
        /// </summary>
        public event UpdatePercentage ePecentage;

        /// <summary>
        /// A delegate declaration that will be raised when a mailbox has been found.
        /// </summary>
        public delegate void MailboxFound(object p_objMailbox);

        /// <summary>
        /// An event raised when mailbox has found.
        /// </summary>
        public event MailboxFound eGetMailBox;

        /// <summary>
        /// Raised after an operation once ZipFile reports that processing was stopped.
        /// </summary>
        public delegate void stopProcessDel();
        public event stopProcessDel eStopProcess;
        #endregion

        #region privateVariables

        /// <summary>
        ///  Define a variable of type ExceptionLogger.
        /// </summary>
        public static ExceptionLogger m_objLogFile
            = new ExceptionLogger("TORTEZA.OLMReader");

        /// <summary>
        /// Set once in the constructor and written into every log entry.
        /// </summary>
        public string CLASS_NAME;
        public string METHOD_NAME;

        /// <summary>
        /// Define a variable of type String
        /// </summary>
        public string m_strMailboxID;

        /// <summary>
        /// Define a variable to store objMailBox
        /// </summary>
        public SysMessagingItems.Mailbox m_objMailBox;

        /// <summary>
        /// Define a object variable to store ZipFile class information.
        /// </summary>
        private ZipFile m_objZipFile;

        #endregion

        #region public methods

        /// <summary>
        /// This method iterate the zip file and retrive the required data from
        /// zip file.
        /// </summary>
        /// <param name="p_strFileName">Required File name which needs to be
        /// read.</param>
        /// <param name="p_strDestEMLPath">Destination location where the scan
        /// emails will be stored</param>
        public void ReadZipEML(string p_strFileName, string p_strDestEMLPath, ScanParams p_objScanParams)
        {
            // METHOD_NAME is an instance field that goes into log entries. Two calls running at
            // once on the same reader would overwrite each other's name.
            METHOD_NAME = "ReadZipEML";
            m_objZipFile = new ZipFile(p_strFileName);

            // The mailbox is handed over before the scan starts, so ZipFile has it while it
            // reports items.
            m_objZipFile.m_objMailbox = m_objMailBox;

            //Register the events of the ZipFile class.
            m_objZipFile.eMail -= new ZipFile.MailFoundDel(this.MailFound);
            // Each event gets a -= before its +=. This keeps exactly one subscription per handler.
            // On a ZipFile just created the removal does nothing.
            m_objZipFile.eMail += new ZipFile.MailFoundDel(this.MailFound);

            m_objZipFile.eFolder -= new ZipFile.FolderFoundDel(this.FolderFound);
            m_objZipFile.eFolder += new ZipFile.FolderFoundDel(this.FolderFound);

            m_objZipFile.eAttachment -= new
                ZipFile.AttachmentFoundDel(this.AttachmentFound);
            m_objZipFile.eAttachment +=
                new ZipFile.AttachmentFoundDel(AttachmentFound);

            m_objZipFile.eCalendar -= new ZipFile.CalendarFoundDel(this.CalendarFound);
            m_objZipFile.eCalendar += new ZipFile.CalendarFoundDel(this.CalendarFound);

            m_objZipFile.eContact -= new ZipFile.ContactFoundDel(this.ContactFound);
            m_objZipFile.eContact += new ZipFile.ContactFoundDel(this.ContactFound);

            m_objZipFile.eTask -= new ZipFile.TaskFoundDel(this.TaskFound);
            m_objZipFile.eTask += new ZipFile.TaskFoundDel(this.TaskFound);

            m_objZipFile.eNote -= new ZipFile.NoteFoundDel(this.NoteFound);
            m_objZipFile.eNote += new ZipFile.NoteFoundDel(this.NoteFound);

            m_objZipFile.ePecentage -= new ZipFile.UpdatePercentage(this.UpdatePercentageMethod);
            m_objZipFile.ePecentage += new ZipFile.UpdatePercentage(this.UpdatePercentageMethod);

            m_objZipFile.eGetMailBox -= new ZipFile.MailboxFound(this.GetMailBoxMethod);
            m_objZipFile.eGetMailBox += new ZipFile.MailboxFound(this.GetMailBoxMethod);

            // The save path must be set before scan runs, because the scan writes the found items
            // there.
            m_objZipFile.m_sPathToSave = p_strDestEMLPath;

            bool bRetVal = m_objZipFile.scan(p_objScanParams);

            // The stop flag lives on ZipFile. It is set by StopProcess, possibly from another
            // thread while scan runs.
            if (m_objZipFile.m_bStopProcess)
            {
                // The flag is cleared before eStopProcess is raised, so the next scan does not
                // start out already stopped. The Get methods below do not clear it, so each later
                // call raises eStopProcess again until Reset is called.
                m_objZipFile.m_bStopProcess = false;
                if (eStopProcess != null)
                    eStopProcess();
            }

            // Cleared so a later log entry is not tagged with this method's name.
            METHOD_NAME = null;
        }


        /// <summary>
        /// This needs m_objZipFile to exist, created by ReadZipEML or DeSerialize. The constructor
        /// leaves it null.
        /// </summary>
        public void Reset()
        {
            m_objZipFile.m_bStopProcess = false;
        }
        /// <summary>
        /// This only sets the flag; the work stops when ZipFile next reads it. It has the same
        /// precondition as Reset: ReadZipEML or DeSerialize must have run first.
        /// </summary>
        public void StopProcess()
        {
            m_objZipFile.m_bStopProcess = true;
        }

        /// <summary>
        /// calls the mail found
        /// </summary>
        /// <param name="p_obj"></param>
        private void MailFound(object p_obj)
        {
            // Listener exceptions are swallowed here, so a failing handler does not abort the scan
            // that raised the event. These exceptions are not logged.
            try
            {
                if (eMail != null)
                    eMail(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the folder found
        /// </summary>
        /// <param name="p_obj"></param>
        private void FolderFound(object p_obj)
        {
            try
            {
                if (eFolder != null)
                    eFolder(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the attachment found
        /// </summary>
        /// <param name="p_obj"></param>
        private void AttachmentFound(object p_obj)
        {
            try
            {
                if (eAttachment != null)
                    eAttachment(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the calendar found
        /// </summary>
        /// <param name="p_obj"></param>
        private void CalendarFound(object p_obj)
        {
            try
            {
                if (eCalendar != null)
                    eCalendar(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the contact found
        /// </summary>
        /// <param name="p_obj"></param>
        private void ContactFound(object p_obj)
        {
            try
            {
                if (eContact != null)
                    eContact(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the task found
        /// </summary>
        /// <param name="p_obj"></param>
        private void TaskFound(object p_obj)
        {
            try
            {
                if (eTask != null)
                    eTask(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the note found
        /// </summary>
        /// <param name="p_obj"></param>
        private void NoteFound(object p_obj)
        {
            try
            {
                if (eNote != null)
                    eNote(p_obj);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }

        /// <summary>
        /// calls the percentage found
        /// </summary>
        /// <param name="p_intPercent"></param>
        private void UpdatePercentageMethod(int p_intPercent)
        {
            try
            {
                if (ePecentage != null)
                    ePecentage(p_intPercent);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
            
        }

        /// <summary>
        /// Forwards the mailbox reported by ZipFile. Handler errors are swallowed as in the other
        /// forwarders.
        /// </summary>
        private void GetMailBoxMethod(object p_objMailbox)
        {
            try
            {
                if (eGetMailBox != null)
                    eGetMailBox(p_objMailbox);
            }
            catch (Exception)
            {
                //In case of an error do not do any thing as this should not crash main app.
            }
        }


        /// <summary>
        /// This method will takes mail id as input parameters and
        /// returns corresponding mail object
        /// </summary>
        /// <param name="p_objMailID">which Mail Object needs to be
        /// returned</param>
        /// <returns>This method will return the required Mail object</returns>
        public Mail GetMail(MailID p_objMailID)
        {
            METHOD_NAME = "GetMail";
            Mail objMail = null;
            try
            {
                // Any exception from ZipFile is logged and the method returns null. Callers must
                // treat null as "not found or failed".
                objMail = m_objZipFile.GetMail(p_objMailID);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return objMail;
        }

        /// <summary>
        /// This method will takes mail id as input parameters and
        /// returns corresponding mail object
        /// </summary>
        /// <param name="p_objMailId">which Mail Object needs to be
        /// returned</param>
        /// <returns>This method will return the required Mail object</returns>
        public Mail GetMail(GetParams p_objGetParams, MailID p_objMailId)
        {
            // This overload does not set METHOD_NAME. Its log entries carry whatever name the
            // field holds at that moment.
            Mail objMail = null;
            try
            {
                objMail = m_objZipFile.GetMail(p_objGetParams, p_objMailId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            return objMail;
        }

        /// <summary>
        /// This method will takes list of mail ids as input parameters and
        /// fetches the corresponding mail objects
        /// </summary>
        /// <param name="p_objMailId">which Mail Objects need to be
        /// fetched</param>
        /// <returns>This method will return the value reported by the zip file</returns>
        public uint GetMailList(MailID[] p_objMailId)
        {
            METHOD_NAME = "GetMailList";
            // It stays 0 when ZipFile throws, so callers cannot tell a failure from a zero
            // returned by ZipFile.
            uint retValue = 0;
            
            try
            {
                retValue = m_objZipFile.GetMailList(p_objMailId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return retValue;
        }
        /// <summary>
        /// This method will takes list of mail ids as input parameters and
        /// fetches the corresponding mail objects
        /// </summary>
        /// <param name="p_objMailId">which Mail Objects need to be
        /// fetched</param>
        /// <returns>This method will return the value reported by the zip file</returns>
        public uint GetMailList(GetParams p_objGetParams,MailID[] p_objMailId)
        {
            // This overload does not set METHOD_NAME. Its log entries carry whatever name the
            // field holds at that moment.
            uint retValue = 0;
            try
            {
                retValue = m_objZipFile.GetMailList(p_objGetParams,p_objMailId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method will takes attachment id as input parameters and
        /// returns corresponding attachment object
        /// </summary>
        /// <param name="p_objAttachmentId">which attachment object to be needed
        /// for return</param>
        /// <returns>this method will return the required attachment
        /// object</returns>
        public Attachment GetAttachment(AttachmentID p_objAttachmentId)
        {
            METHOD_NAME = "GetAttachment";
            Attachment objAttachment = null;
            try
            {
                objAttachment = m_objZipFile.GetAttachment(p_objAttachmentId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return objAttachment;
        }




        /// <summary>
        /// Forwards to ZipFile. On any exception it logs and returns null, and it raises
        /// eStopProcess if the stop flag is set.
        /// </summary>
        public AppointmentItem GetCalendar(MailExaminerCommon.GetParams p_objGetParams,AppointmentID p_objAppointmentId)
        {
            METHOD_NAME = "GetCalendar";
            AppointmentItem objAppItem = null;
            try
            {
                objAppItem = m_objZipFile.GetCalendar(p_objGetParams, p_objAppointmentId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return objAppItem;
        }


        /// <summary>
        /// Forwards to ZipFile.GetContactObject. It returns null on an exception.
        /// </summary>
        public ContactItem GetContact(ContactID p_objContactId)
        {
            METHOD_NAME = "GetContact";
            ContactItem objConItem = null;
            try
            {
                objConItem = m_objZipFile.GetContactObject(p_objContactId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return objConItem;
        }


        /// <summary>
        /// Forwards to ZipFile.GetTaskObject. It returns null on an exception.
        /// </summary>
        public TaskItem GetTask(MailExaminerCommon.GetParams p_objGetParams, TaskID p_objTaskId)
        {
            METHOD_NAME = "GetTask";
            TaskItem objTaskItem = null;
            try
            {
                objTaskItem = m_objZipFile.GetTaskObject(p_objGetParams, p_objTaskId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return objTaskItem;
        }
        

        /// <summary>
        ///  This method will takes list of attachment id as input parameters and
        ///     fetches the corresponding attachment objects
        /// </summary>
        /// <param name="p_objAttachmentId">which attachment objects need to be
        /// fetched</param>
        /// <returns>this method will return the value reported by the zip
        /// file</returns>
        public uint GetAttachmentsFromAttachmentIds(AttachmentID[] p_objAttachmentId)
        {
            METHOD_NAME = "GetAttachmentsFromAttachmentIds";
            // It stays 0 when ZipFile throws.
            uint retValue = 0;

            try
            {
                retValue = m_objZipFile.GetAttachmentsFromAttachmentIds(p_objAttachmentId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return retValue;
        }

        /// <summary>
        ///  This method will takes list of calendar id as input parameters and
        ///     fetches the corresponding calendar objects
        /// </summary>
        /// <param name="p_objCalenaderID">which calendar objects need to be
        /// fetched</param>
        /// <returns>this method will return the value reported by the zip
        /// file</returns>
        public uint GetCalendarList(MailExaminerCommon.GetParams p_objGetParams, AppointmentID[] p_objCalenaderID)
        {
            METHOD_NAME = "GetCalendarList";
            uint retValue = 0;

            try
            {
                retValue = m_objZipFile.GetCalendarList(p_objGetParams, p_objCalenaderID);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return retValue;
        }

        /// <summary>
        ///  This method will takes list of contact id as input parameters and
        ///     fetches the corresponding contact objects
        /// </summary>
        /// <param name="p_objContactID">which contact objects need to be
        /// fetched</param>
        /// <returns>this method will return the value reported by the zip
        /// file</returns>
        public uint GetContactList(ContactID[] p_objContactID)
        {
            METHOD_NAME = "GetContactList";
            uint retValue = 0;
            
            try
            {
                retValue = m_objZipFile.GetContactList(p_objContactID);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return retValue;
        }

        /// <summary>
        ///  This method will takes list of task id as input parameters and
        ///     fetches the corresponding task objects
        /// </summary>
        /// <param name="p_objTaskId">which task objects need to be
        /// fetched</param>
        /// <returns>this method will return the value reported by the zip
        /// file</returns>
        public uint GetTaskList(MailExaminerCommon.GetParams p_objGetParams, TaskID[] p_objTaskId)
        {
            METHOD_NAME = "GetTaskList";
            uint retValue = 0;
            
            try
            {
                retValue= m_objZipFile.GetTaskList(p_objGetParams, p_objTaskId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return retValue;
        }
        



        /// <summary>
        /// Folder Items
        /// </summary>
        /// <param name="p_objFolderIds">Folder whose items are
        /// fetched</param>
        /// <returns>This method will return the value reported by the zip file</returns>
        public uint GetFolderItems(FolderID p_objFolderIds)
        {
            METHOD_NAME = "GetFolderItems";
            uint retValue = 0;
            
            try
            {
                retValue = m_objZipFile.GetFolderItems(p_objFolderIds);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;
            return retValue;
        }

        /// <summary>
        /// Folder Items
        /// </summary>
        /// <param name="p_objFolderIds">Folder whose items are
        /// fetched</param>
        /// <returns>This method will return the value reported by the zip file</returns>
        public uint GetFolderItems(MailExaminerCommon.GetParams p_objGetParams,FolderID p_objFolderIds)
        {
            // This overload does not set METHOD_NAME. Its log entries carry whatever name the
            // field holds at that moment.
            uint retValue = 0;
            try
            {
                retValue = m_objZipFile.GetFolderItems(p_objGetParams,p_objFolderIds);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method is used to serialise the Reader object.
        /// </summary>
        /// <param name="p_strSerialiseFilePath">File to be used for
        /// Serialisation</param>
        /// <param name="p_oReaderId">Zip reader ID to be used for
        /// Serialisation</param>
        /// <returns>Return true if successful,
        /// false otherwise</returns>
        public bool Serialize(string p_strSerialiseFilePath,
            ref Guid p_oReaderId)
        {
            METHOD_NAME = "Serialize";
            // It stays false if ZipFile throws, so an exception and a failed save both give false.
            bool bRetVal = false;

            try
            {
                // ZipFile may update p_oReaderId through ref.
                bRetVal = m_objZipFile.Serialize(p_strSerialiseFilePath,
                    ref p_oReaderId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;

            return bRetVal;
        }

        /// <summary>
        /// This method is used to de-serialise the Reader object.
        /// </summary>
        /// <param name="p_strDeSerialiseFilePath">the folder path which is
        /// saved in the serialise file</param>
        /// <param name="p_strDestPath">This string variable contains the
        /// path where the items are saved</param>
        /// <param name="p_sSrcPath">This string variable contains the source
        /// temporary path</param>
        /// <param name="p_sDestPath">This string variable contains the
        /// destination path</param>
        /// <param name="p_oReaderId">Reader object</param>
        /// <returns>Return true if successful,
        /// false otherwise</returns>
        public bool DeSerialize(string p_strDeSerialiseFilePath,
            string p_strDestPath, ref string p_sSrcPath,
            ref string p_sDestPath, ref Guid p_oReaderId)
        {
            METHOD_NAME = "DeSerialize";
            bool bRetVal = false;

            try
            {
                // A new ZipFile is created with a null file name. The handlers and the save path
                // are attached before DeSerialize runs, so any events it raises reach the
                // listeners.
                m_objZipFile = new ZipFile(null);

                //Register the events of the ZipFile class.
                m_objZipFile.eMail -= new ZipFile.MailFoundDel(this.MailFound);
                m_objZipFile.eMail += new ZipFile.MailFoundDel(this.MailFound);

                m_objZipFile.eFolder -= new ZipFile.FolderFoundDel(this.FolderFound);
                m_objZipFile.eFolder += new ZipFile.FolderFoundDel(this.FolderFound);

                m_objZipFile.eAttachment -= new
                    ZipFile.AttachmentFoundDel(this.AttachmentFound);
                m_objZipFile.eAttachment +=
                    new ZipFile.AttachmentFoundDel(AttachmentFound);

                m_objZipFile.eCalendar -= new ZipFile.CalendarFoundDel(this.CalendarFound);
                m_objZipFile.eCalendar += new ZipFile.CalendarFoundDel(this.CalendarFound);

                m_objZipFile.eContact -= new ZipFile.ContactFoundDel(this.ContactFound);
                m_objZipFile.eContact += new ZipFile.ContactFoundDel(this.ContactFound);

                m_objZipFile.eTask -= new ZipFile.TaskFoundDel(this.TaskFound);
                m_objZipFile.eTask += new ZipFile.TaskFoundDel(this.TaskFound);

                m_objZipFile.eNote -= new ZipFile.NoteFoundDel(this.NoteFound);
                m_objZipFile.eNote += new ZipFile.NoteFoundDel(this.NoteFound);

                m_objZipFile.ePecentage -= new ZipFile.UpdatePercentage(this.UpdatePercentageMethod);
                m_objZipFile.ePecentage += new ZipFile.UpdatePercentage(this.UpdatePercentageMethod);

                m_objZipFile.eGetMailBox -= new ZipFile.MailboxFound(this.GetMailBoxMethod);
                m_objZipFile.eGetMailBox += new ZipFile.MailboxFound(this.GetMailBoxMethod);

                // This must be set before DeSerialize, like the save path in ReadZipEML.
                m_objZipFile.m_sPathToSave = p_strDestPath;

                // p_sSrcPath, p_sDestPath and p_oReaderId are filled through ref by ZipFile.
                bRetVal = m_objZipFile.DeSerialize(
                    p_strDeSerialiseFilePath, ref p_sSrcPath,
                    ref p_sDestPath, ref p_oReaderId);
                if (m_objZipFile.m_bStopProcess)
                {
                    if (eStopProcess != null)
                        eStopProcess();
                }
                
            }
            catch (System.Exception ex)
            {
                // When an exception is thrown, m_objZipFile still holds the new ZipFile whatever
                // its state. The earlier one is not restored.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            METHOD_NAME = null;

            return bRetVal;
        }

        /// <summary>
        /// There is no stop check and METHOD_NAME is not set. It returns 0 on an exception.
        /// </summary>
        public uint GetAllMailBoxes()
        {
            uint retValue = 0;
            try
            {
                retValue = m_objZipFile.GetAllMailBoxes();
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            return retValue;
        }

        /// <summary>
        /// There is no stop check and METHOD_NAME is not set. It returns 0 on an exception.
        /// </summary>
        public uint GetAllFolders(MailboxID p_objMailBoxId)
        {
            uint retValue = 0;
            try
            {
                retValue = m_objZipFile.GetAllFolders(p_objMailBoxId);
            }
            catch (System.Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }

            return retValue;
        }
        #endregion

        /// <summary>
        /// Constructor of the ZipReader High level class.
        /// </summary>
        public ZipReader()
        {
            // m_objZipFile stays null until ReadZipEML or DeSerialize creates it. Every other
            // public method depends on it.
            CLASS_NAME = "ZipReader Class";
            METHOD_NAME = String.Empty;

            m_strMailboxID = String.Empty;
            m_objMailBox = null;
            m_objZipFile = null;
        }
    }
}
