/*
 * Turns note and task XML stored in archive entries into NoteItem and TaskItem objects, working in
 * two passes. In the scan pass, createNote and CreateTasks read one entry's byte range, build an
 * item for each note or task element with a new GUID-based ID, and raise the found handler for it.
 * They also record each item's unique ID against its 1-based element position in a Hashtable,
 * which is stored through a ZipFileObjectEntry in m_objFolderWiseList under the folder ID. The
 * on-demand methods reopen the file, reread that same byte range, use the stored position to pick
 * the element again, and fill the caller's item through the same single-node parsers. Each method
 * honours m_bStopProcess and logs errors through m_objLogFile rather than throwing them.
 */
using System;
using System.Collections.Generic;

using System.Xml;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.Collections;

using TORTEZA.SysMessagingItems;
using System.Xml.Serialization;

using System.IO;

using TORTEZA.SysReader2Helper;


namespace TORTEZA.OLMReader
{
    public partial class ZipFile
    {
        /// <summary>
        /// Fills an existing NoteItem from one note element: creation time, a comma-joined category
        /// list, plain body, title and HTML body. Fields whose elements are absent keep their
        /// current values. Any exception is logged and ends parsing for this note, so fields set
        /// before the failure remain set.
        /// </summary>
        private void processSingleNote(XmlNode p_objNode, ref NoteItem p_oNote)
        {
            string SOURCE = "createNote";
            XmlElement noteRoot;
            XmlNodeList cateNode;

            try
            {
                noteRoot = (XmlElement)p_objNode;
                // An empty property means the element is absent or blank, so the date is set only
                // when there is text to convert.
                if (RetrieveProperties("OPFNoteCopyCreationDate", noteRoot) != "")
                    p_oNote.CreationTime = Convert.ToDateTime(readHeaderDateValues("OPFNoteCopyCreationDate", noteRoot));
                // Cloning gives a copy with no parent, so the absolute '//' path is evaluated
                // within this note's own subtree rather than across every note in the document.
                cateNode = noteRoot.Clone().SelectNodes("//OPFNoteCopyCategoryList//category");
                if (cateNode != null)
                {
                    for (int j = 0; j < cateNode.Count; j++)
                    {
                        if (cateNode[j].Attributes["OPFCategoryCopyName"].Value != null)
                        {
                            // Each name is followed by a comma, and the last comma is cut off
                            // afterwards; "Red" and "Blue" become "Red,Blue," and then "Red,Blue".
                            p_oNote.Categories += cateNode[j].Attributes["OPFCategoryCopyName"].Value;
                            p_oNote.Categories += ",";
                        }
                    }
                    if (p_oNote.Categories != null)
                        p_oNote.Categories = p_oNote.Categories.Remove(p_oNote.Categories.LastIndexOf(","));
                }

                // The XmlNodeList indexer returns null when no element has that tag, so each of
                // these checks skips a missing field instead of throwing.
                if (noteRoot.GetElementsByTagName("OPFNoteCopyNonHTMLText")[0] != null)
                    p_oNote.Body = noteRoot.GetElementsByTagName("OPFNoteCopyNonHTMLText")[0].InnerText;
                if (noteRoot.GetElementsByTagName("OPFNoteCopyTitle")[0] != null)
                    p_oNote.Subject = noteRoot.GetElementsByTagName("OPFNoteCopyTitle")[0].InnerText;
                if (noteRoot.GetElementsByTagName("OPFNoteCopyText")[0] != null)
                    p_oNote.HTMLBody = noteRoot.GetElementsByTagName("OPFNoteCopyText")[0].InnerText;
            }
            catch (Exception ex)
            {
                // Only logged; the caller still receives the item with whatever was filled before
                // the failure.
                m_objLogFile.LogError(CLASS_NAME, SOURCE, ex);
            }
            finally
            {
                noteRoot = null;
                cateNode = null;
            }
        }

        /// <summary>
        /// Rebuilds one note on request from the entry recorded by createNote. It opens its own
        /// read stream on FileName and rereads the same offsets, so the element order matches the
        /// scan. It then finds the note through the ID-to-position table and hands that element to
        /// processSingleNote. The stream is closed in finally on every path, including the early
        /// returns.
        /// </summary>
        private void createNoteOnDemand(ZipFileObjectEntry p_objZipFileEntry, NoteID p_oNoteId, ref NoteItem p_oNote)
        {
            string SOURCE = "createNote";
            string xmlString;
            XmlDocument doc;


            string dirName;
            string folderPath;

            XmlNodeList nodeList;
            FileStream fsZipFile = null;
            try
            {
                // Returns before the file is opened when processing has been stopped, leaving the
                // caller's note untouched.
                if (m_bStopProcess)
                    return;

                fsZipFile = new FileStream(FileName, FileMode.Open, FileAccess.Read);

                xmlString = readData(fsZipFile, p_objZipFileEntry.m_objZipOffsetEntry.StartOffset, p_objZipFileEntry.m_objZipOffsetEntry.EndOffset);
                // An empty read leaves the note untouched; the return still passes through
                // finally, which closes the stream.
                if (String.IsNullOrEmpty(xmlString))
                    return;
                
                doc = new XmlDocument();


                // Path.GetDirectoryName gives backslashes on Windows, so they are turned into '/'
                // before the prefix tests. For example, "Local\Notes" becomes "local/notes" and
                // then, after the replace and Trim, "notes". The whole path is lowercased only
                // when one of the two prefixes matches.
                dirName = Path.GetDirectoryName(p_objZipFileEntry.m_objZipOffsetEntry.FileName);
                if (dirName.Contains("\\"))
                    dirName = dirName.Replace("\\", "/");
                if (dirName.ToLower().StartsWith("local/"))
                    dirName = dirName.ToLower().Replace("local/"," ").Trim();
                if (dirName.ToLower().StartsWith("accounts/"))
                    dirName = dirName.ToLower().Replace("accounts/", " ").Trim();

                
                folderPath = dirName;
                if (folderPath.Contains("/"))
                    folderPath = folderPath.Replace("/", "\\");

                // The stored folder path takes the form \\ + mailbox name + \ + dirName + \, built
                // from dirName as it stands after the prefix stripping.
                folderPath = @"\\" + m_objMailbox.m_strMailboxName + @"\" + dirName + @"\";
                
                p_oNote.FolderPath = folderPath;
                folderPath = null;
                try
                {
                    // If the first parse fails, every "]>" is rewritten as "]/>" and parsing is
                    // tried once more. A second failure is only logged, and the lookup below then
                    // runs against whatever the document holds.
                    doc.LoadXml(xmlString);
                }
                catch
                {
                    try
                    {
                        xmlString = xmlString.Replace("]>", "]/>");
                        doc.LoadXml(xmlString);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Read Xml]", ex);
                    }
                }

                nodeList = doc.GetElementsByTagName("note");
                
                try
                {
                    p_oNote.Note_ID = p_oNoteId;
                    p_oNote.m_objIPMClassType = IPMClassType.IPC_Note;

                    
                    String ID = p_oNoteId.GetUniqueID();
                    // createNote stored 1-based positions, so the third note element (value 3) is
                    // nodeList[2]. An ID missing from the table yields null, and unboxing it to
                    // int throws, which the catch below logs.
                    int index = (int)p_objZipFileEntry.m_objIdList[ID];
                    XmlNode node = nodeList[index - 1];

                    processSingleNote(node, ref p_oNote);
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, SOURCE, ex);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, SOURCE, ex);
            }
            finally
            {
                if (fsZipFile != null)
                    fsZipFile.Close();

                xmlString = null;
                doc = null;
                dirName = null;
                folderPath = null;
                nodeList = null;
            }
        }

        
        /// <summary>
        /// Scans one note entry from the caller's open stream, whose ownership stays with the
        /// caller. The entry's folder is resolved through FindFolder, and every note element gets a
        /// fresh NoteID in that folder. Each note is filled by processSingleNote, its unique ID is
        /// mapped to its 1-based position, and noteFoundHandler is raised for it. Afterwards the
        /// entry and its ID table are registered in m_objFolderWiseList under the folder ID, with
        /// the entry's file name as the key in the note list.
        /// </summary>
        private void createNote(FileStream p_objZipFileStream, ZipEntryOffset p_oOffsetEntry)
        {
            string SOURCE = "createNote";
            string xmlString;
            XmlDocument doc;
            Hashtable objIDs;
            string dirName;
            FolderID parentFolder;
            FolderID folder = null;
            string tmpStr;
            XmlNodeList nodeList;
            string key;
            string localId;
            NoteID noteId;
            NoteItem note;
            ZipFileObjectEntry zipFileObj = null;
            string assignedKeyName;

            try
            {
                int i = 0;
                if (m_bStopProcess)
                    return;

                xmlString = readData(p_objZipFileStream, p_oOffsetEntry.StartOffset, p_oOffsetEntry.EndOffset);
                if (String.IsNullOrEmpty(xmlString))
                    return;
                
                doc = new XmlDocument();
                i = 0;
                objIDs = new Hashtable();
                
                dirName = Path.GetDirectoryName(p_oOffsetEntry.FileName);
                if (dirName.Contains("\\"))
                    dirName = dirName.Replace("\\", "/");
                if (dirName.ToLower().StartsWith("local/"))
                    dirName = dirName.ToLower().Replace("local/", " ").Trim();
                if (dirName.ToLower().StartsWith("accounts/"))
                    dirName = dirName.ToLower().Replace("accounts/", " ").Trim();

                // The folder is resolved as a note folder from the normalized directory name; its
                // m_strFolderID goes into every NoteID and also keys m_objFolderWiseList.
                parentFolder = FindFolder(dirName, ref folder, FolderType.IPF_Note);

                tmpStr = dirName;
                if (tmpStr.Contains("/"))
                    tmpStr = tmpStr.Replace("/", "\\");

                tmpStr = @"\\" + m_objMailbox.m_strMailboxName + @"\" + dirName + @"\";
                
                try
                {
                    doc.LoadXml(xmlString);
                }
                catch
                {
                    try
                    {
                        xmlString = xmlString.Replace("]>", "]/>");
                        doc.LoadXml(xmlString);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Read Xml]", ex);
                    }
                }

                nodeList = doc.GetElementsByTagName("note");

                // The loop checks the stop flag per note, so a stop mid-entry still registers the
                // entry with the IDs recorded so far.
                foreach (XmlNode node in nodeList)
                {
                    try
                    {
                        if (m_bStopProcess)
                        {
                            break;
                        }
                        // i is incremented before anything that can throw, so a note that fails
                        // still takes its position and later notes keep positions that match their
                        // element index.
                        i++;
                        key = p_oOffsetEntry.FileName + "_" + i;
                        // A fresh GUID per note makes every unique ID distinct, so objIDs.Add
                        // does not meet duplicate keys.
                        localId = Guid.NewGuid().ToString();
                        noteId = new NoteID(m_objMailbox.m_objMailboxID.m_strReaderID, 
                            m_objMailbox.m_objMailboxID.m_strMailboxID, parentFolder.m_strFolderID, localId);

                        note = new NoteItem();
                        note.Note_ID = noteId;
                        note.m_objIPMClassType = IPMClassType.IPC_Note;
                        note.FolderPath = tmpStr;

                        // The item is filled before its ID is recorded and before the handler is
                        // raised, so listeners receive a populated note.
                        processSingleNote(node, ref note);

                        assignedKeyName = noteId.GetUniqueID();
                        objIDs.Add(assignedKeyName, i);


                        if (noteFoundHandler != null)
                            noteFoundHandler(note); //announce that we've hit a note.
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Main Method]", ex);
                    }
                }

                // The entry and its ID table are registered even when no note was found or the XML
                // failed to load, in which case the table is empty.
                zipFileObj = new ZipFileObjectEntry(p_oOffsetEntry, null, parentFolder, objIDs);

                key = p_oOffsetEntry.FileName;

                // Adds the entry to the folder's existing ObjectList, or creates a note-typed list
                // for the folder the first time it is seen. Within a folder's list, entries are
                // keyed by file name.
                if (m_objFolderWiseList.ContainsKey(parentFolder.m_strFolderID))
                {
                    m_objFolderWiseList[parentFolder.m_strFolderID].m_objListNote.Add(key, zipFileObj);
                }
                else
                {
                    ObjectList objList = new ObjectList();
                    objList.folderType = FolderType.IPF_Note;
                    objList.m_objListNote.Add(key, zipFileObj);
                    m_objFolderWiseList.Add(parentFolder.m_strFolderID, objList);
                    objList = null;
                }
                zipFileObj = null;
                key = null;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, SOURCE, ex);
            }
            finally
            {
                xmlString = null;
                doc = null;
                objIDs = null;
                dirName = null;
                parentFolder = null;
                folder = null;
                tmpStr = null;
                nodeList = null;
                key = null;
                localId = null;
                noteId = null;
                note = null;
                assignedKeyName = null;
            }
        }

        /// <summary>
        /// Scans the task entry held in m_objTaskXML from the caller's open stream, in the same way
        /// createNote scans notes. Every task element gets a new TaskID in the folder resolved by
        /// FindFolder as a task folder. ProcessingSingleTaskNode fills each task, its unique ID is
        /// mapped to its 1-based position, and taskFoundHandler is raised for it. The entry is then
        /// registered in m_objFolderWiseList under the folder ID.
        /// </summary>
        private void CreateTasks(FileStream zipFile)
        {
            string SOURCE = "CreateTasks";
            FolderID folder = null;

            int i = 0;
            

            TaskID taskID = null;
            TaskItem theTask = null;
            Hashtable objIDs = new Hashtable();
            string argFileContents;

            XmlDocument doc = null;
            
            string dirName;
            FolderID parentFolder;
            
            string tmpStr;
            
            string key;
            
            string localId;
            ZipFileObjectEntry zipFileObj = null;
            string assignedKeyName;
            
            try
            {
                if (m_bStopProcess)
                    return;

                // The byte range comes from the shared m_objTaskXML field, so that field must
                // point at the task entry before this method runs.
                argFileContents = readData(zipFile, m_objTaskXML.StartOffset, m_objTaskXML.EndOffset);

                if (String.IsNullOrEmpty(argFileContents))
                    return;

                doc = new XmlDocument();
                try
                {
                    doc.LoadXml(argFileContents);
                }
                catch
                {
                    try
                    {
                        // This is the same single retry as the note path: every "]>" is rewritten
                        // as "]/>" and parsing is tried again. A second failure is logged, and the
                        // task loop then runs over whatever elements the document holds.
                        argFileContents = argFileContents.Replace("]>", "]/>");
                        doc.LoadXml(argFileContents);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Read Xml]", ex);
                    }
                }
                
                
                XmlNodeList nodeList = doc.GetElementsByTagName("task");

                dirName = Path.GetDirectoryName(m_objTaskXML.FileName);
                if (dirName.Contains("\\"))
                    dirName = dirName.Replace("\\", "/");
                if (dirName.ToLower().StartsWith("local/"))
                    dirName = dirName.ToLower().Replace("local/", " ").Trim();
                if (dirName.ToLower().StartsWith("accounts/"))
                    dirName = dirName.ToLower().Replace("accounts/", " ").Trim();

                parentFolder = FindFolder(dirName, ref folder, FolderType.IPF_Task);

                tmpStr = dirName;
                if (tmpStr.Contains("/"))
                    tmpStr = tmpStr.Replace("/", "\\");

                // Unlike the note path, this path uses the backslash form. For example,
                // "tasks/sub" becomes \\ + mailbox name + \tasks\sub\.
                tmpStr = @"\\" + m_objMailbox.m_strMailboxName + @"\" + tmpStr + @"\";

                foreach (XmlNode node in nodeList)
                {
                    try
                    {
                        if (m_bStopProcess)
                        {
                            break;
                        }
                        // As with notes, the position is claimed before parsing, so a failing task
                        // does not shift the numbers of later tasks.
                        i++;
                        key = m_objTaskXML.FileName + "_" + i;
                        localId = Guid.NewGuid().ToString();
                        taskID = new TaskID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, parentFolder.m_strFolderID, localId);
                        theTask = new TaskItem();
                        theTask.Task_ID = taskID;
                        theTask.m_objIPMClassType = IPMClassType.IPC_Task;
                        theTask.FolderPath = tmpStr;

                        ProcessingSingleTaskNode(node, ref theTask);
                        
                        assignedKeyName = taskID.GetUniqueID();
                        objIDs.Add(assignedKeyName, i);
                        
                        if (taskFoundHandler != null)
                            taskFoundHandler(theTask); //announce that we've hit a task.
                        
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Main Method]", ex);
                    }
                }
                // The entry is registered even after a stop or an empty task list. It goes into a
                // task-typed ObjectList, which is created when the folder has none yet.
                zipFileObj = new ZipFileObjectEntry(m_objTaskXML, null, parentFolder, objIDs);

                key = m_objTaskXML.FileName;

                if (m_objFolderWiseList.ContainsKey(parentFolder.m_strFolderID))
                {
                    m_objFolderWiseList[parentFolder.m_strFolderID].m_objListTask.Add(key, zipFileObj);
                }
                else
                {
                    ObjectList objList = new ObjectList();
                    objList.folderType = FolderType.IPF_Task;
                    objList.m_objListTask.Add(key, zipFileObj);
                    m_objFolderWiseList.Add(parentFolder.m_strFolderID, objList);
                    objList = null;
                }
                zipFileObj = null;
                key = null;
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, SOURCE, ex);
            }
            finally
            {
                folder = null;
                taskID = null;
                theTask = null;
                objIDs = null;
                argFileContents = null;
                doc = null;
                dirName = null;
                parentFolder = null;
                tmpStr = null;
                key = null;
                localId = null;
                zipFileObj = null;
                assignedKeyName = null;
            }
        }


        /// <summary>
        /// Rebuilds one task on request from an entry registered by CreateTasks. It opens its own
        /// read stream on FileName, rereads and parses the entry, and sets the task's ID, class and
        /// folder path. It then selects the element at the stored 1-based position and fills the
        /// task through ProcessingSingleTaskNode. The stream is closed in finally.
        /// </summary>
        private void CreateTaskOnDemand(ZipFileObjectEntry p_objZipFileEntry, TaskID p_objTaskId, ref TaskItem p_objTask)
        {
            string SOURCE = "CreateTaskOnDemand";
            int i = 0;

            FileStream fsZipFile = null;

            string argFileContents;

            XmlDocument doc = null;

            string dirName;
            string folderPath;
            
            try
            {
                if (m_bStopProcess)
                    return;

                fsZipFile = new FileStream(FileName, FileMode.Open, FileAccess.Read);

                argFileContents = readData(fsZipFile, p_objZipFileEntry.m_objZipOffsetEntry.StartOffset, p_objZipFileEntry.m_objZipOffsetEntry.EndOffset);
                if (String.IsNullOrEmpty(argFileContents))
                    return;
                
                doc = new XmlDocument();
                try
                {
                    doc.LoadXml(argFileContents);
                }
                catch
                {
                    try
                    {
                        argFileContents = argFileContents.Replace("]>", "]/>");
                        doc.LoadXml(argFileContents);
                    }
                    catch (Exception ex)
                    {
                        m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Read Xml]", ex);
                    }
                }
                
                XmlNodeList nodeList = doc.GetElementsByTagName("task");

                // Applies the same directory normalization as CreateTasks, so an on-demand task
                // gets the same backslash folder path as it did during the scan.
                dirName = Path.GetDirectoryName(p_objZipFileEntry.m_objZipOffsetEntry.FileName);
                if (dirName.Contains("\\"))
                    dirName = dirName.Replace("\\", "/");
                if (dirName.ToLower().StartsWith("local/"))
                    dirName = dirName.ToLower().Replace("local/", " ").Trim();
                if (dirName.ToLower().StartsWith("accounts/"))
                    dirName = dirName.ToLower().Replace("accounts/", " ").Trim();

                folderPath = dirName;
                if (folderPath.Contains("/"))
                    folderPath = folderPath.Replace("/", "\\");

                folderPath = @"\\" + m_objMailbox.m_strMailboxName + @"\" + folderPath + @"\";

                try
                {
                    i++;
                    p_objTask.Task_ID = p_objTaskId;
                    p_objTask.m_objIPMClassType = IPMClassType.IPC_Task;
                    p_objTask.FolderPath = folderPath;
                    folderPath = null;

                    string ID = p_objTaskId.GetUniqueID();
                    // The position lookup works as it does for notes: a stored value of 1 selects
                    // nodeList[0]. An unknown ID throws while unboxing, the exception is logged,
                    // and the task keeps only the ID, class and folder path set just above.
                    int index = (int)p_objZipFileEntry.m_objIdList[ID];
                    XmlNode node = nodeList[index - 1];


                    ProcessingSingleTaskNode(node, ref p_objTask);
                }
                catch (Exception ex)
                {
                    m_objLogFile.LogError(CLASS_NAME, SOURCE, ex);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, SOURCE + "[Main Method]", ex);
            }
            finally
            {
                if (fsZipFile != null)
                    fsZipFile.Close();
                
                fsZipFile = null;
                argFileContents = null;
                doc = null;
                dirName = null;
                folderPath = null;
            }
        }


        /// <summary>
        /// Fills a TaskItem from one task element: subject, plain and HTML bodies, dates, priority,
        /// reminder, categories and recurrence. Any exception outside the priority block is logged
        /// together with the subject read so far, and fields set before the failure are kept.
        /// </summary>
        private void ProcessingSingleTaskNode(XmlNode p_objTaskNode, ref TaskItem p_objTaskItem)
        {
            string SOURCE = "ProcessingSingleTaskNode";
            
            string subStr = "";
            string recurrenceTxt = String.Empty;
            
            XmlElement taskRoot;
            XmlNodeList cateNode;
            
            try
            {
                if (m_bStopProcess)
                    return;

                // The shared m_strTimeToReturn is reset for each task. Passed to the
                // three-argument readHeaderDateValues, "0.0" would give an offset of zero hours
                // and zero minutes.
                m_strTimeToReturn = "0.0";
                

                

                #region UnPacking Task Data

                    taskRoot = (XmlElement)p_objTaskNode;

                    #region Get Body

                        subStr = RetrieveProperties("OPFTaskCopyName", taskRoot);

                        p_objTaskItem.Subject = subStr;

                        p_objTaskItem.Body = RetrieveProperties("OPFTaskCopyNotePlain", taskRoot);
                        p_objTaskItem.HTMLBody = RetrieveProperties("OPFTaskCopyNote", taskRoot);

                    #endregion

                    #region Get Details

                        #region Dates

                        if (RetrieveProperties("OPFTaskCopyStartDateTime", taskRoot) != "")
                        {
                            // readHeaderDateValues already converts to local time.
                            p_objTaskItem.StartDate = Convert.ToDateTime(readHeaderDateValues("OPFTaskCopyStartDateTime", taskRoot));
                        }

                        // A completion date alone marks the task complete and sets its status to
                        // complete; no separate status field is read.
                        if (RetrieveProperties("OPFTaskCopyCompletedDateTime", taskRoot) != "")
                        {
                            p_objTaskItem.DateCompleted = Convert.ToDateTime(readHeaderDateValues("OPFTaskCopyCompletedDateTime", taskRoot));
                            p_objTaskItem.Complete = true;
                            p_objTaskItem.Status = TORTEZA.SysMessagingItems.Status.TaskStatus_Complete;
                        }

                        if (RetrieveProperties("OPFTaskCopyDueDateTime", taskRoot) != "")
                        {
                             p_objTaskItem.DueDate = Convert.ToDateTime(readHeaderDateValues("OPFTaskCopyDueDateTime", taskRoot));
                        }

                        #endregion

                        #region Priority

                        try
                        {
                            // An empty or non-numeric priority throws here and leaves Importance
                            // and Priority unchanged.
                            int i = Convert.ToInt32(RetrieveProperties("OPFTaskGetPriority", taskRoot));
                            // Only 2, 3 and 4 are mapped, to High, Normal and Low. Any other
                            // number leaves Importance and Priority as they were.
                            switch (i)
                            {
                                //High Importance Priority
                                case 2: p_objTaskItem.Importance = TORTEZA.SysMessagingItems.Importance.High;
                                        p_objTaskItem.Priority = TORTEZA.SysMessagingItems.Priority.High;                                    
                                        break;
                                //Normal Importance Priority
                                case 3: p_objTaskItem.Importance = TORTEZA.SysMessagingItems.Importance.Normal;
                                        p_objTaskItem.Priority = TORTEZA.SysMessagingItems.Priority.Normal;                                    
                                        break;
                                //Low Importance Priority
                                case 4: p_objTaskItem.Importance = TORTEZA.SysMessagingItems.Importance.Low;
                                        p_objTaskItem.Priority = TORTEZA.SysMessagingItems.Priority.Low;                                    
                                        break;
                            }
                        }
                        catch { }

                        #endregion

                        #region Reminder

                        if (RetrieveProperties("OPFTaskCopyReminderTime", taskRoot) != "")
                        {
                            p_objTaskItem.ReminderTime = Convert.ToDateTime(readHeaderDateValues("OPFTaskCopyReminderTime", taskRoot));
                        }

                        #endregion

                        #region Categories

                        string Categories = "";
                        // The cloned element confines the '//' search to this task. This first
                        // pass sets Categories to the first category only; the pass below replaces
                        // it whenever at least one name is collected.
                        cateNode = taskRoot.Clone().SelectNodes("//OPFTaskCopyCategoryList//category");
                        if (cateNode != null)
                        {
                            if (cateNode.Count > 0)
                            {
                                if (cateNode[0].Attributes["OPFCategoryCopyName"].Value != null)
                                {
                                    p_objTaskItem.Categories = cateNode[0].Attributes["OPFCategoryCopyName"].Value;
                                }
                            }
                        }

                        XmlNode tmpCategories = taskRoot.Clone().SelectSingleNode("//OPFTaskCopyCategoryList");
                        
                        if (tmpCategories != null)
                        {
                            // Every child of the category list that carries the name attribute is
                            // appended with a trailing comma, and TrimEnd removes it. "Home" and
                            // "Work" give "Home,Work," and then "Home,Work".
                            foreach (XmlNode tmpCategory in tmpCategories)
                            {
                                if (tmpCategory.Attributes["OPFCategoryCopyName"] != null)
                                    Categories = Categories + tmpCategory.Attributes["OPFCategoryCopyName"].Value + ",";
                            }
                        }
                        
                        // Concatenate all categories.
                        if (!string.IsNullOrEmpty(Categories))
                            p_objTaskItem.Categories = Categories.TrimEnd(',');

                        #endregion

                        #region Recurrence

                        if (taskRoot.GetElementsByTagName("OPFRecurrencePatternType")[0] != null)
                        {
                            recurrenceTxt = RetrieveProperties("OPFRecurrencePatternType", taskRoot);
                        }

                        // Any non-empty pattern type marks the task as recurring, even when the
                        // type matches none of the cases below. In that case no daily, weekly,
                        // monthly or yearly sub-object is attached, but the start date, end date
                        // and duration are still set.
                        if ((recurrenceTxt != "") && (recurrenceTxt != null))
                        {
                            Recurrence recurrence = new Recurrence();
                            RecProperties recProperties = new RecProperties();

                            string recurrenceTypeStr = RetrieveProperties("OPFRecurrencePatternType", taskRoot);

                            p_objTaskItem.IsRecurring = true;

                            recurrence.MoveRecurrence = MoveRecurrence.IOM_Occurrence_NotSpecified;

                            if (!String.IsNullOrEmpty(recurrenceTypeStr))
                            {
                                switch (recurrenceTypeStr)
                                {
                                    case ("OPFRecurrencePatternAbsoluteYearly"):
                                        {
                                            recurrence.RecurrencePattern = RecType.IOM_RecType_Task_Yearly;
                                            // getTaskRecurrence fills recProperties from the
                                            // element for the given pattern, and the matching
                                            // setter then copies those values into the
                                            // pattern-specific object. So recProperties must be
                                            // filled before the setter runs.
                                            getTaskRecurrence(taskRoot, ref recProperties, RecPattern.AbsoluteYearly);
                                            Yearly yearlyRecurrence = new Yearly();
                                            setAbsoluteYearlyRecurrence(recProperties, ref yearlyRecurrence);
                                            recurrence.YearlyRecurrence = yearlyRecurrence;
                                            yearlyRecurrence = null;
                                        }
                                        break;

                                    case ("OPFRecurrencePatternRelativeYearly"):
                                        {
                                            recurrence.RecurrencePattern = RecType.IOM_RecType_Task_Yearly;
                                            getTaskRecurrence(taskRoot, ref recProperties, RecPattern.RelativeYearly);
                                            Yearly yearlyRecurrence = new Yearly();
                                            setRelativeYearlyRecurrence(recProperties, ref yearlyRecurrence);
                                            recurrence.YearlyRecurrence = yearlyRecurrence;
                                            yearlyRecurrence = null;
                                        }
                                        break;
                                    case ("OPFRecurrencePatternDaily"):
                                        {
                                            recurrence.RecurrencePattern = RecType.IOM_RecType_Task_Daily;
                                            getTaskRecurrence(taskRoot, ref recProperties, RecPattern.Daily);
                                        }
                                        Daily dailyRecurrence = new Daily();
                                        setDailyRecurrence(recProperties, ref dailyRecurrence);
                                        recurrence.DailyRecurrence = dailyRecurrence;
                                        dailyRecurrence = null;
                                        break;
                                    case ("OPFRecurrencePatternWeekly"):
                                        recurrence.RecurrencePattern = RecType.IOM_RecType_Task_Weekly;
                                        getTaskRecurrence(taskRoot, ref recProperties, RecPattern.Weekly);
                                        Weekly weeklyRecurrence = new Weekly();
                                        setWeeklyRecurrence(recProperties, ref weeklyRecurrence);
                                        recurrence.WeeklyRecurrence = weeklyRecurrence;
                                        weeklyRecurrence = null;
                                        break;
                                    case ("OPFRecurrencePatternAbsoluteMonthly"):
                                        recurrence.RecurrencePattern = RecType.IOM_RecType_Task_Monthly;
                                        getTaskRecurrence(taskRoot, ref recProperties, RecPattern.AbsoluteMonthly);
                                        Monthly monthlyAbsRecurrence = new Monthly();
                                        setAbsoluteMonthlyRecurrence(recProperties, ref monthlyAbsRecurrence);
                                        recurrence.MonthlyRecurrence = monthlyAbsRecurrence;
                                        monthlyAbsRecurrence = null;
                                        break;
                                    case ("OPFRecurrencePatternRelativeMonthly"):
                                        recurrence.RecurrencePattern = RecType.IOM_RecType_Task_Monthly;
                                        getTaskRecurrence(taskRoot, ref recProperties, RecPattern.RelativeMonthly);
                                        Monthly monthlyRecurrence = new Monthly();
                                        setRelativeMonthlyRecurrence(recProperties, ref monthlyRecurrence);
                                        recurrence.MonthlyRecurrence = monthlyRecurrence;
                                        monthlyRecurrence = null;
                                        break;

                                }
                            }

                            recurrence.RecurrenceStartDate = Convert.ToDateTime(recProperties.StrStartDate);

                            // An end date is applied only when recProperties reports one and its
                            // text is not the "No End Date" marker.
                            if (!recProperties.BNoEndDate)
                            {
                                if(!recProperties.StrEndDate.Equals("No End Date"))
                                recurrence.RecurrenceEndDate = Convert.ToDateTime(recProperties.StrEndDate);
                            }

                            recurrence.Duration = recProperties.IntDuration;

                            p_objTaskItem.ObjectRecurrence = recurrence;
                            recurrence = null;
                        }

                        #endregion

                    #endregion
                #endregion
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, SOURCE + "Task -> Subject ::" + subStr, ex);
            }
            finally
            {
                subStr = null;
                recurrenceTxt = null;
                taskRoot = null;
                cateNode = null;
            }
        }

        #region GroupInformation

        /// <summary>
        /// Returns the inner text of the first descendant element with the given name. A missing
        /// element makes the indexer return null, the InnerText access throws, and the method logs
        /// the error and returns "".
        /// </summary>
        private string RetrieveGroupProperties(string p_PropertyName, XmlElement p_oDistListElement)
        {
            string output = null;
            string SOURCE = "RetrieveGroupProperties";
            try
            {
                output = p_oDistListElement.GetElementsByTagName(p_PropertyName)[0].InnerText;
            }
            catch (Exception ex)
            {
                output = "";
                m_objLogFile.LogError(CLASS_NAME, SOURCE, "RetrieveGroupProperties" + ex.Message);
            }
            SOURCE = null;
            return output;
        }

        /// <summary>
        /// Returns the value of the named attribute on the node, or "" when the attribute is
        /// missing (or the node has no attributes) and the access throws.
        /// </summary>
        private string RetrieveGroupMembers(string p_PropertyName, XmlNode p_oNode)
        {
            string output = null;
            try
            {
                output = p_oNode.Attributes[p_PropertyName].Value;
            }
            catch (Exception)
            {
                output = "";
            }
            return output;
        }

        #endregion

        #region Task Date Conversions
        /// <summary>
        /// Reads the first element with the given name, parses it as a date, converts it to local
        /// time and returns the result as a string in the current culture. A missing element or
        /// unparsable text returns DateTime.MinValue as a string instead of throwing, so callers
        /// check for an empty property first.
        /// </summary>
        private string readHeaderDateValues(string p_PropertyName, XmlElement p_oCalendarElement)
        {
            string output = null;
            DateTime creationTime=DateTime.MinValue;
            TimeZone oneTimeZone = TimeZone.CurrentTimeZone;
            try
            {
                output = p_oCalendarElement.GetElementsByTagName(p_PropertyName)[0].InnerText;

                creationTime = Convert.ToDateTime(output);
            }
            catch (Exception)
            {
                DateTime dt = DateTime.MinValue;
                output = dt.ToString();
                return output;
            }

            output = null;
            // TimeZone.ToLocalTime returns a value of Local kind unchanged. Any other value, such
            // as a date parsed without zone information, is treated as UTC and shifted by the
            // machine's offset.
            return oneTimeZone.ToLocalTime(creationTime).ToString();
        }

        /// <summary>
        /// Parses the named element as a date and adds an hours.minutes offset given as text. For
        /// "5.30", the parts "5" and "30" become a TimeSpan of 5 hours 30 minutes, and that is
        /// added to the date. The part after the dot is read as minutes as written, so "5.5" adds 5
        /// hours 5 minutes. An empty offset adds nothing. Each step is logged through LogError.
        /// </summary>
        private string readHeaderDateValues(string p_PropertyName, XmlElement p_oCalendarElement , string p_strTimeToReturn)
        {
            string output = null;
            double f_Days=0;
            TimeSpan timeZone = new TimeSpan(0, 0, 0);
            
            DateTime dt = DateTime.MinValue;
            
            m_objLogFile.LogError(CLASS_NAME, " === IN  readHeaderDateValues. ", "");

            try
            {
                output = p_oCalendarElement.GetElementsByTagName(p_PropertyName)[0].InnerText;
                
                m_objLogFile.LogError(CLASS_NAME, " === dateTime in xml file is :- " + output, "");

                dt = Convert.ToDateTime(output);

                m_objLogFile.LogError(CLASS_NAME, " === p_strTimeToReturn is  :- " + p_strTimeToReturn, "");
                
                if(!String.IsNullOrEmpty(p_strTimeToReturn))
                {
                    f_Days = Convert.ToDouble(p_strTimeToReturn);

                    m_objLogFile.LogError(CLASS_NAME, " === f_Days is  :- " + f_Days, "");

                    // Text with no dot, such as "5", splits into a single part, so reading the
                    // minutes throws. The catch then returns DateTime.MinValue as a string rather
                    // than the unshifted date.
                    string[] onlyTimeInNumber = p_strTimeToReturn.Split('.');
                   
                    m_objLogFile.LogError(CLASS_NAME, " === after Split timezhone value ", "");
                        
                    timeZone = new TimeSpan(Convert.ToInt32(onlyTimeInNumber[0]), Convert.ToInt32(onlyTimeInNumber[1]), 0);
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, " === readHeaderDateValues ", ex);
                
                DateTime ptTmpPostingDate = DateTime.MinValue;
                output = ptTmpPostingDate.ToString();
                
                return output;
            }
            
            m_objLogFile.LogError(CLASS_NAME, " === OUT  readHeaderDateValues. ", "");

            return (dt.Add(timeZone)).ToString();
        }
        #endregion

        /// <summary>
        /// Replaces special characters that the reader engine does not accept
        /// in names, leaving '/' as it is.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private string ReplaceSpecialChar(string text)
        {
            string SOURCE = "ReplaceSpecialChar";
            try
            {
                // Each character of f_invalid except '/' is replaced with '_'. If the loop throws,
                // the error is logged and the text is returned as replaced so far.
                foreach (char c in f_invalid)
                {
                    if (c != '/')
                        text = text.Replace(c, '_');
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, SOURCE , ex);
            }
            SOURCE = null;
            return text;
        }
    }
}
