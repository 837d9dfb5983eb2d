/*
 * Finds and splits the ZIP entries of an .olm archive by scanning the file in parallel, then
 * reports how many items each folder holds. scan reads the first local header's version bytes,
 * starts one consumer thread and queues one pool worker per byte range of the file. Each worker
 * searches its range for local file header signatures and pushes a start/end offset pair for every
 * entry into m_objQueue, which is guarded by a lock on itself. After every worker's done event
 * fires, scan clears m_breadQueue, wakes the consumer and waits for it to finish. It then raises
 * the folder completion event with an item count for each collected folder.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using TORTEZA.SysMessagingItems;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysReader2Helper;
using TORTEZA.Logger;
using TORTEZA.MemoryMappedFiles;
using System.Collections.Generic;


namespace TORTEZA.OLMReader
{
    /// <summary>
    /// This is a main class that has methods to parse and read
    /// Mac Outlook .olm files.
    /// </summary>
    public partial class ZipFile
    {
        #region Declaration

        //Dll import
        [DllImport("PrinoVexZipLib.dll", EntryPoint = "uncompress", ExactSpelling = true, CharSet = CharSet.Ansi)]
        public static extern int uncompress(byte[] dest, ref int destLen, byte[] source, int sourceLen);

        /// <summary>
        /// 104,857,600 bytes is 100 × 1024 × 1024. A file of exactly this size or smaller is
        /// scanned by one worker, because the comparison in scan uses &gt;=.
        /// </summary>
        public const int INT_MIN_SIZE_FOR_THREADING = 104857600;

        #endregion

        #region Events

        /// <summary>
        /// Static and used without a null check in every catch block and in scan's progress
        /// messages, so it must be assigned before scan is called.
        /// </summary>
        public static Logger.ExceptionLogger m_objLogFile = null;
        public string CLASS_NAME = "ZipFile Class";

        /// <summary>
        /// These delegates hold the subscribers added through the event accessors below. The class
        /// invokes them directly, as scan does with folderItemsCompletionHandler after checking it
        /// for null.
        /// </summary>
        private MailFoundDel mailFoundHandler;
        private FolderFoundDel folderFoundHandler;
        private AttachmentFoundDel attachmentFoundHandler;
        private CalendarFoundDel calendarFoundHandler;
        private ContactFoundDel contactFoundHandler;
        private TaskFoundDel taskFoundHandler;
        private NoteFoundDel noteFoundHandler;
        private JournalFoundDel journalFoundHandler;
        private UpdatePercentage progressUpdate;
        private MailboxFound mailboxFoundHandler;
        private FolderItemsCompletion folderItemsCompletionHandler;

        /// <summary>
        /// The custom add and remove accessors only combine or remove the handler on the private
        /// delegate field. An event with no subscribers leaves that field null.
        /// </summary>
        public event MailFoundDel eMail
        {
            add { mailFoundHandler += value; }
            remove { mailFoundHandler -= value; }
        }
        public event FolderFoundDel eFolder
        {
            add { folderFoundHandler += value; }
            remove { folderFoundHandler -= value; }
        }
        public event AttachmentFoundDel eAttachment
        {
            add { attachmentFoundHandler += value; }
            remove { attachmentFoundHandler -= value; }
        }
        public event CalendarFoundDel eCalendar
        {
            add { calendarFoundHandler += value; }
            remove { calendarFoundHandler -= value; }
        }
        public event ContactFoundDel eContact
        {
            add { contactFoundHandler += value; }
            remove { contactFoundHandler -= value; }
        }
        public event TaskFoundDel eTask
        {
            add { taskFoundHandler += value; }
            remove { taskFoundHandler -= value; }
        }
        public event NoteFoundDel eNote
        {
            add { noteFoundHandler += value; }
            remove { noteFoundHandler -= value; }
        }
        public event JournalFoundDel eJournal
        {
            add { journalFoundHandler += value; }
            remove { journalFoundHandler -= value; }
        }
        public event UpdatePercentage ePecentage
        {
            add { progressUpdate += value; }
            remove { progressUpdate -= value; }
        }
        public event MailboxFound eGetMailBox
        {
            add { mailboxFoundHandler += value; }
            remove { mailboxFoundHandler -= value; }
        }
        public event FolderItemsCompletion eGetFolderCompletion
        {
            add { folderItemsCompletionHandler += value; }
            remove { folderItemsCompletionHandler -= value; }
        }
        /// <summary>
        /// Shared wake-up signal for the consumer. Each enqueue sets it, every worker sets it when
        /// it finishes, and scan sets it once more after clearing m_breadQueue. It is a
        /// manual-reset event, so it stays signalled until it is reset.
        /// </summary>
        ManualResetEvent m_objDequeueWaitEvent = new ManualResetEvent(false);
        #endregion

        #region Properties
        internal string m_sPathToSave = string.Empty;
        internal string folderPath = string.Empty;
        internal string m_strCurrentEMLPath = string.Empty;
        public string FileName = string.Empty;
        internal string CurrentMBoxPath = string.Empty;
        private string[] f_strMarkers;
        public ListDictionary m_objAttachmentEntries;
        public ListDictionary m_objEmailAttachmentEntries;
        public ArrayList objAttachTemp = null;
        private AttachmentProperties m_objAttachProp = null;
        /// <summary>
        /// Stays true while workers may still enqueue offsets. scan sets it to false only after all
        /// done events have fired, and only then signals the consumer a final time.
        /// </summary>
        private bool m_breadQueue = true;
        internal bool m_bAttachmentPending = false;
        internal bool m_ObjIsSingleMode = true;
        private int m_intExitContext = 0;
        public Mailbox m_objMailbox = null;
        internal ZipEntryOffset m_objContactXML;
        internal ZipEntryOffset m_objCalendarXML;
        internal ZipEntryOffset m_objTaskXML;
        internal ZipEntryOffset m_objNoteXML;
        /// <summary>
        /// FIFO of ZipEntryOffset objects shared by every worker thread and the consumer. Each
        /// enqueue takes lock(m_objQueue) before touching it.
        /// </summary>
        private Queue m_objQueue = new Queue();
        private object m_objCurrentPercent = 0;
        private ManualResetEvent m_objSingleEvent = null;
        private ManualResetEvent m_objDequeueEvent = null;
        private string m_strZone = "";
        private string m_strTimeToReturn = "00.00";
        public static int m_intErrorCount;
        /// <summary>
        /// Checked at every byte by the worker loops, so setting it stops all chunk scans early.
        /// scan also returns false when it is set, even after a complete run.
        /// </summary>
        public bool m_bStopProcess = false;
        public int m_intPercentageCnt = 80;
        private char[] f_invalid = Path.GetInvalidFileNameChars();
        private LeafNodeDictionary<string, Folder> m_objFolderList;
        private LeafNodeDictionary<string, AttachmentEntry> m_objAttachmentsList;
        private LeafNodeDictionary<string, ObjectList> m_objFolderWiseList;
        public ScanParams m_objScanParams = null;
        /// <summary>
        /// One entry per worker, indexed by the thread context number. Each holds that worker's
        /// byte range and the done event that scan waits on.
        /// </summary>
        private ThreadParams[] m_objThreadParams = null;
        private scanObject m_objScanObject = null;
        /// <summary>
        /// The two bytes that follow the first local header signature at file offset 0. It stays
        /// null when the file does not start with that signature or cannot be read.
        /// </summary>
        private byte[] m_BytArrExtractVer = null;
        private bool bFirstTime = true;
        #endregion



        #region Constructor
        /// <summary>
        /// This method is constructor for the zipfile 
        /// class.
        /// </summary>
        /// <param name="p_strFileName">filename</param>

        public ZipFile(string p_strFileName)
        {
            // The constructor only stores the path. The file is opened later, by readFirstPKHeader
            // and by each worker opening its own CFile.
            FileName = p_strFileName;
            //init private variables.
            m_objAttachmentEntries =
                   new ListDictionary();
            m_objEmailAttachmentEntries = new ListDictionary();
            m_objFolderList = new LeafNodeDictionary<string, Folder>();
            m_objAttachmentsList = new LeafNodeDictionary<string, AttachmentEntry>();
            m_objFolderWiseList = new LeafNodeDictionary<string, ObjectList>();
        }

        #endregion

        #region Methods

        #region Parser Methods

        /// <summary>
        /// This method is used to check if input 
        /// is valid data file and to parse the file.
        /// </summary>
        /// <returns>true if successful</returns>
        
        public  bool scan(ScanParams p_objScanParams)
        {
            string METHOD_NAME = "scan";
            FileInfo oFileInfo = null;
            SysReader2CommanMethods objSysReader2CommanMethods = null;

            try
            {
                // The parameters are kept in a field, and the thread count is adjusted in place on
                // the caller's object below.
                m_objScanParams = p_objScanParams;
                oFileInfo = new FileInfo(FileName);
                long lFileSize;
                lFileSize = oFileInfo.Length;
                objSysReader2CommanMethods = new SysReader2CommanMethods();
                // An empty file returns false before any thread or event is created.
                if (lFileSize <= 0)
                {
                    return false;
                }

                // A zero or negative thread count is forced to 1, so the division into chunks
                // below never divides by zero.
                if (p_objScanParams.m_iNumOfThreadsInPool <= 0)

                {

                    p_objScanParams.m_iNumOfThreadsInPool = 1;

                }
                // For Less than 100 mb we are using single thread 
                // for greater than 100 mb we are using multiple thread based on processor

                if (INT_MIN_SIZE_FOR_THREADING >= lFileSize)

                {

                    // The caller's thread count is ignored for small files: a 50,000,000-byte file
                    // is scanned as a single chunk from 0 to 50,000,000.
                    p_objScanParams.m_iNumOfThreadsInPool = 1;

                }
                
                //Init scanobject
                objSysReader2CommanMethods.GetScanObject(
                    p_objScanParams.m_ObjScanObjectList, ref m_objScanObject);

                // event to wait for dequeue method.
                m_objDequeueEvent = new ManualResetEvent(false);

                // This runs synchronously before any worker is queued, so m_BytArrExtractVer is
                // already set, or left null, when the chunk scans begin.
                readFirstPKHeader(); // To check the version number of .olm file.
                // The consumer starts before the producers so that it is already waiting on
                // m_objDequeueWaitEvent when the first offsets arrive.
                Thread oDEQueueThread = new Thread(DeQueueFileEntry);
                oDEQueueThread.Start();

                // Each worker gets an equal span of the file. For example, 300,000,000 bytes with
                // 3 threads gives 100,000,000 per worker, so the ranges are [0,100,000,000),
                // [100,000,000,200,000,000) and [200,000,000,300,000,000).
                long lThreadSize = lFileSize / p_objScanParams.m_iNumOfThreadsInPool;
                long lWorkingFileSize = 0;
                m_objThreadParams = new ThreadParams[p_objScanParams.m_iNumOfThreadsInPool];


                for (int l = 0; l < p_objScanParams.m_iNumOfThreadsInPool; l++)
                {
                    m_objThreadParams[l] = new ThreadParams();
                    m_objThreadParams[l].m_iThreadContext = l;
                    m_objThreadParams[l].m_lTotalFileSize = lFileSize;
                    m_objThreadParams[l].m_lStartChunk = lWorkingFileSize;
                    m_objThreadParams[l].m_lEndChunk = lWorkingFileSize + lThreadSize;
                    // The done event starts unsignalled, and the worker sets it in its finally
                    // block.
                    m_objThreadParams[l].m_doneEvent = new ManualResetEvent(false);
                    lWorkingFileSize = lWorkingFileSize + lThreadSize;
                    // Each range is scanned on a ThreadPool thread, so scan's only way to know a
                    // worker has finished is its done event.
                    ThreadPool.QueueUserWorkItem(
                        new WaitCallback(ThreadProcSearchMails),
                        m_objThreadParams[l]);
                }

                // scan waits for the events in array order, but it continues only after all of
                // them are signalled, whatever order the workers finish in.
                foreach (ThreadParams j in m_objThreadParams)
                {
                    j.m_doneEvent.WaitOne();
                }
                // Every worker has signalled its done event by now, so no more offsets will be
                // enqueued. Clearing m_breadQueue and then setting the wait event lets the
                // consumer wake, empty what remains and finish. The scan then blocks until the
                // consumer signals m_objDequeueEvent.
                m_objLogFile.LogInformation("Scan:enqueue entries completed.\n");
                m_breadQueue = false;
                m_objDequeueWaitEvent.Set();
                m_objDequeueEvent.WaitOne();
                m_objLogFile.LogInformation("Scan:Dequeue entries completed.\n");

                try
                {
                    // Runs after the consumer has finished, so m_objFolderWiseList is no longer
                    // changing while it is walked here.
                    if (m_objFolderWiseList!=null && m_objFolderWiseList.Count > 0)
                    {
                        ObjectList objObjectList = null;
                        ClsFolderCompletion objClsFolderCompleted = null;
                        FolderID objFolderID = null;
                        int lCountItems = 0;
                        var objDictEnum= m_objFolderWiseList.GetEnumerator();
                        objDictEnum.Reset();
                        while (objDictEnum.MoveNext())
                        {
                            // The count is reset for each folder, so a folder whose count throws
                            // reports 0 rather than the previous folder's value.
                            lCountItems = 0;
                            var objNodeItem = objDictEnum.Current;
                            objObjectList = objNodeItem.Value;
                            objClsFolderCompleted = new ClsFolderCompletion();
                            // A key with a null ObjectList is skipped, and no completion event is
                            // raised for it.
                            if (objObjectList==null)
                            {
                                continue;
                            }
                            // m_objMailbox must be set by this point. If it is null, the exception
                            // is caught by the outer handler and no later folders are reported.
                            objFolderID = new FolderID(m_objMailbox.m_objMailboxID.m_strReaderID,
                                                                   m_objMailbox.m_objMailboxID.m_strMailboxID,
                                                                   objNodeItem.Key, objObjectList.folderType);
                            objClsFolderCompleted.m_objFolderID = objFolderID;

                            try
                            {
                                // Folder types without a case here report a count of 0.
                                switch (objObjectList.folderType)
                                {
                                    case FolderType.eMail:
                                        // Mail folders count their list entries directly, while
                                        // the other types sum the ID lists of their entries
                                        // through GetElementCount.
                                        if (objObjectList.m_objMailList != null)
                                            lCountItems = objObjectList.m_objMailList.Count;
                                        break;
                                    case FolderType.Contact:
                                        lCountItems = GetElementCount(objObjectList.m_objListContact);
                                        break;
                                    case FolderType.Calendar:
                                        lCountItems = GetElementCount(objObjectList.m_objListCalendar);
                                        break;
                                    case FolderType.Notes:
                                        lCountItems = GetElementCount(objObjectList.m_objListNote);
                                        break;
                                    case FolderType.Task:
                                        lCountItems = GetElementCount(objObjectList.m_objListTask);
                                        break;
                                }
                            }
                            catch (Exception ex)
                            {
                                
                            }
                            // The count is never negative, because it is either 0 or a sum of
                            // collection counts, so the cast to uint keeps its value.
                            objClsFolderCompleted.m_uiFolderItemsCnt = (uint) lCountItems; 
                            // Raised once per non-null folder, in the order the dictionary
                            // enumerates its keys.
                            if (folderItemsCompletionHandler != null)
                                folderItemsCompletionHandler(objClsFolderCompleted);
                        }
                        objObjectList = null;
                        objClsFolderCompleted = null;
                        objFolderID = null;
                    }

                }
                catch (Exception ex)
                {

                }
            }
            catch (Exception ex)
            {
                // Any exception during setup, threading or waiting is logged, and scan returns
                // false. The finally block still runs before the method returns.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
                return false;
            }
            finally
            {
                oFileInfo = null;
                METHOD_NAME = null;
            }
            // A run stopped through m_bStopProcess is reported as a failure even though the folder
            // counts were already raised.
            if (m_bStopProcess)
                return false;

            return true;
        }

        /// <summary>
        /// Adds up the sizes of every entry's m_objIdList in the dictionary. For example, entries
        /// holding 3, 0 and 5 IDs give 8.
        /// </summary>
        private int GetElementCount(LeafNodeDictionary<string, ZipFileObjectEntry>
            leafNodeDictionary)
        {
            int lCount = 0;


            ZipFileObjectEntry objZipFileObjectEntry = null;

            try
            {
                var objDictEnum = leafNodeDictionary.GetEnumerator();
                objDictEnum.Reset();
                while (objDictEnum.MoveNext())
                {
                    objZipFileObjectEntry = objDictEnum.Current.Value;
                    if (objZipFileObjectEntry==null)
                    {
                        continue;
                    }
                    // Null entries and null or empty ID lists add nothing to the total.
                    if (objZipFileObjectEntry.m_objIdList != null &&
                        objZipFileObjectEntry.m_objIdList.Count > 0)
                        lCount = lCount + objZipFileObjectEntry.m_objIdList.Count;
                }

            }
            catch (Exception ex)
            {
            }
            // When an exception occurs, including a null dictionary, the total gathered so far is
            // returned, which is 0 for a null dictionary.
            return lCount;

        }
        /// <summary>
        /// Reads the start of the file once so that the workers can compare headers against its
        /// version bytes.
        /// </summary>
        private void readFirstPKHeader()
        {
            const string METHOD_NAME = "readFirstPKHeader";
            CFile objCFile = null;
            byte[] bytMailData = null;
            int iIndex = 0;
            try
            {
                objCFile = new CFile(FileName);
                if (!objCFile.OpenFile())
                    return;
                // Only the first 8 bytes at offset 0 are read. These are enough for the 4-byte
                // signature and the 2 bytes after it.
                objCFile.ReadData(out bytMailData, 0, 8);
                // 50 4B 03 04 is the ZIP local file header signature "PK\3\4". If the file does
                // not start with it, the version bytes are left null.
                if (bytMailData[iIndex] == 0x50 &&
                    bytMailData[iIndex + 1] == 0x4B && bytMailData[iIndex + 2] == 0x03
                    && bytMailData[iIndex + 3] == 0x04)
                {
                    // Bytes 4 and 5 of a ZIP local header hold the version needed to extract,
                    // stored as two bytes exactly as read.
                    m_BytArrExtractVer = new byte[2];
                    m_BytArrExtractVer[0] = bytMailData[iIndex + 4];
                    m_BytArrExtractVer[1] = bytMailData[iIndex + 5];
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so scan continues even when the version
                // could not be read.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ex);
            }
            finally
            {
                if (objCFile != null)
                    objCFile.Dispose();
                objCFile = null;
            }
        }
        /// <summary>
        /// This method scans a chunk of the file for zip 
        /// entry headers and queues the entry offsets.
        /// </summary>
        /// <param name="p_objThreadParams">object containing thread 
        /// params </param>

        private  void ThreadProcSearchMails(object p_objThreadParams)
        {
            // Scans one byte range for header signatures and queues each entry as [start of its
            // header, start of the next header). An entry still open at the end of the range is
            // finished in a second pass.
            string METHOD_NAME = "ThreadProcSearchMails";
            ThreadParams oThreadParams = (ThreadParams)p_objThreadParams;
            CFile objCFile = null;
            // The scan position is an absolute file offset, and it moves forward in step with the
            // buffer index i.
            long lCurrentChunk = oThreadParams.m_lStartChunk;
            
            byte[] bytMailData = null;
            // Each read takes 1 MiB (1,048,576 bytes) from the current offset.
            int bufferSize = 1024 * 1024;
            bool bisZipEntryStarted = false;
            bool bisZipEntryEnded = false;
            // -1 marks that no entry start has been recorded yet. The trailing pass below runs
            // only when a start exists but no end has been found.
            long lZipEntryOffset = -1;
            long lZipEntryEndOffset = -1;
            ZipEntryOffset objZipEntryOffset = null;
            try
            {
                objCFile = new CFile(FileName);
                if (!objCFile.OpenFile())
                    return;

                // Continues while at least six bytes remain before the chunk end, which is the
                // width of the widest header check.
                while (((lCurrentChunk + 6 <= oThreadParams.m_lEndChunk))
                       && !m_bStopProcess)
                {
                    // Stepping back 5 bytes cancels the 5 added when the previous buffer stopped.
                    // A buffer read at P stops at i = 1,048,570, leaves lCurrentChunk at P +
                    // 1,048,575 and rereads from P + 1,048,570. A worker whose range starts after
                    // offset 5 also begins 5 bytes before that range.
                    if (lCurrentChunk - 5 > 0)
                        lCurrentChunk = lCurrentChunk - 5;
                    // A failed read ends the main scan for this range, and the trailing pass still
                    // runs if an entry is open.
                    if (objCFile.ReadData(out bytMailData, (ulong)lCurrentChunk,
                        (uint)bufferSize))
                    {
                        for (int i = 0; i < bytMailData.Length;
                            i++, lCurrentChunk++)
                        {
                            bool bisPkMarkerFound = false;
                            bool bisPkSignatureFound = false;
                            // The loop stops 6 bytes short of the buffer end because the marker
                            // check reads up to index + 5. Adding 5, with the 5-byte step back
                            // above, starts the next read at the first offset not checked here.
                            // It also stops at the chunk end, because the next worker queues the
                            // entries from there.
                            if ((i + 6 >= bytMailData.Length) || m_bStopProcess
                                || lCurrentChunk >= oThreadParams.m_lEndChunk)
                            {
                                lCurrentChunk += 5;
                                break;
                            }
                            // IsPKMarkerFound decides whether a header starts at index i. The
                            // buffer, the index and the file offset are passed by reference.
                            bisPkMarkerFound = IsPKMarkerFound(
                                ref bytMailData, ref i,
                                ref bisPkSignatureFound, ref lCurrentChunk);

                            // A header found while an entry is open closes that entry and, at the
                            // same offset, opens the next one.
                            if (bisZipEntryStarted == true &&
                                !bisZipEntryEnded
                                && bisPkMarkerFound == true && bisPkSignatureFound)
                            {
                                
                                // The end offset is the byte just before the new header. The check
                                // below requires it to lie after the start, so a header seen again
                                // at the entry's own start offset is not queued.
                                lZipEntryEndOffset = lCurrentChunk - 1;
                                if (lZipEntryOffset < lZipEntryEndOffset)
                                {
                                    // The stored end is the offset of the next header, not the
                                    // last byte, so an entry from 1,000 to a header at 5,000
                                    // covers bytes 1,000 to 4,999.
                                    objZipEntryOffset = new ZipEntryOffset(lZipEntryOffset, lCurrentChunk);
                                    objZipEntryOffset.isValidPK = bisPkMarkerFound;
                                    // The enqueue and the wake-up signal happen under the same
                                    // lock that protects the queue.
                                    lock (m_objQueue)
                                    {
                                        m_objQueue.Enqueue(objZipEntryOffset);
                                        objZipEntryOffset = null;
                                        m_objDequeueWaitEvent.Set();
                                    }
                                }

                                // The new entry starts at the header just found, whether or not
                                // the previous one was queued.
                                bisZipEntryStarted = true;
                                bisZipEntryEnded = false;
                                lZipEntryOffset = lCurrentChunk;
                                lZipEntryEndOffset = -1;
                            }
                            else
                            {
                                bisPkMarkerFound = IsPKMarkerFound(
                                ref bytMailData, ref i, ref bisPkSignatureFound, ref lCurrentChunk);
                                // The first header found in the range opens the first entry but
                                // queues nothing, since no end has been found yet.
                                if (bisZipEntryStarted == false &&
                                          !bisZipEntryEnded
                                          && bisPkMarkerFound == true && bisPkSignatureFound)
                                {
                                    bisZipEntryStarted = true;
                                    lZipEntryOffset = lCurrentChunk;
                                    bisZipEntryEnded = false;
                                    lZipEntryEndOffset = -1;
                                }
                            }
                        }
                    }
                    else
                        break;
                }


                // After the main scan, one entry may still be open with no closing header inside
                // this chunk. The region from its start is read again, up to one buffer past the
                // chunk end, to find its closing header; the entries after that header belong to
                // the next worker.
                if (lZipEntryOffset >= 0
                    && lZipEntryOffset < oThreadParams.m_lTotalFileSize
                    && lZipEntryEndOffset == -1
                    && bisZipEntryStarted)
                {
                    // The second pass rereads from the open entry's start, after the 5-byte step
                    // back, so that the opening header is seen again first.
                    lCurrentChunk = lZipEntryOffset;
                    
                    bisZipEntryEnded = false;
                    // Set once the open entry has been queued. It ends the rereading loop and
                    // prevents the end-of-file fallback below.
                    bool bisCheckZipName = false;
                    while (((lCurrentChunk + 6 <= oThreadParams.m_lEndChunk))
                        && !m_bStopProcess && (!bisCheckZipName))
                    {
                        if (lCurrentChunk - 5 > 0)
                            lCurrentChunk = lCurrentChunk - 5;
                        if (objCFile.ReadData(out bytMailData, (ulong)lCurrentChunk,
                            (uint)bufferSize))
                        {
                            for (int i = 0; i < bytMailData.Length;
                                i++, lCurrentChunk++)
                            {
                                bool bisPkMarkerFound = false;
                                bool bisPkSignatureFound = false;

                                // Unlike the main loop, this pass does not stop at the chunk end
                                // inside a buffer, which lets it find a closing header that lies
                                // past the boundary.
                                if ((i + 6 >= bytMailData.Length) || m_bStopProcess)
                                {
                                    lCurrentChunk += 5;
                                    break;
                                }

                                bisPkMarkerFound = IsPKMarkerFound(
                                    ref bytMailData, ref i,
                                     ref bisPkSignatureFound, ref lCurrentChunk);

                                if (bisZipEntryStarted == true &&
                                    !bisZipEntryEnded
                                    && bisPkMarkerFound == true && bisPkSignatureFound)
                                {

                                    // When the entry's own opening header is met again, the end is
                                    // start - 1. That is not after the start, so nothing is queued
                                    // and the same start is kept.
                                    lZipEntryEndOffset = lCurrentChunk - 1;
                                    if (lZipEntryOffset < lZipEntryEndOffset)
                                    {
                                        objZipEntryOffset = new ZipEntryOffset(lZipEntryOffset, lCurrentChunk);
                                        objZipEntryOffset.isValidPK = bisPkMarkerFound;
                                        lock (m_objQueue)
                                        {
                                            m_objQueue.Enqueue(objZipEntryOffset);
                                            objZipEntryOffset = null;
                                            m_objDequeueWaitEvent.Set();
                                        }
                                        // The open entry is queued; the next worker queues the rest.
                                        bisCheckZipName = true;
                                        break;
                                    }

                                    bisZipEntryStarted = true;
                                    bisZipEntryEnded = false;
                                    lZipEntryOffset = lCurrentChunk;
                                    lZipEntryEndOffset = -1;
                                }
                                else
                                {
                                    bisPkMarkerFound = IsPKMarkerFound(
                                    ref bytMailData, ref i, ref bisPkSignatureFound, ref lCurrentChunk);
                                    if (bisZipEntryStarted == false && bisPkMarkerFound != false && bisPkSignatureFound)
                                    {
                                        bisZipEntryStarted = true;
                                        lZipEntryOffset = lCurrentChunk;
                                        
                                        bisZipEntryEnded = false;
                                        lZipEntryEndOffset = -1;
                                    }
                                }
                            }
                        }
                        else
                            break;
                    }

                    // When no closing header was found, the open entry is queued as running to the
                    // end of the file, for example [290,000,000, 300,000,000) for the last entry
                    // of a 300,000,000-byte file.
                    if (lZipEntryOffset < oThreadParams.m_lTotalFileSize && !bisCheckZipName)
                    {
                        objZipEntryOffset = new ZipEntryOffset(lZipEntryOffset, oThreadParams.m_lTotalFileSize);
                        // The fallback entry is marked as a valid header even though no closing
                        // header was matched.
                        objZipEntryOffset.isValidPK = true;
                        lock (m_objQueue)
                        {
                            m_objQueue.Enqueue(objZipEntryOffset);
                            objZipEntryOffset = null;
                            m_objDequeueWaitEvent.Set();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Exceptions are logged and not rethrown, because a throw on a pool thread would
                // never reach scan.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME,ex);
            }
            finally
            {
                if(objCFile!=null)
                    objCFile.Dispose();
                objCFile = null;
                bytMailData = null;
                objZipEntryOffset = null;
                METHOD_NAME = null;
                // Setting the done event in finally ensures that scan's WaitOne returns even after
                // an exception or the early return when OpenFile fails.
                oThreadParams.m_doneEvent.Set();
                // Waking the consumer here makes it check the queue again after each worker ends,
                // including workers that queued nothing.
                m_objDequeueWaitEvent.Set();
            }
        }

        /// <summary>
        /// Requires six readable bytes from the index and a non-null m_BytArrExtractVer. It matches
        /// the local header signature followed by the same two version bytes that the file's first
        /// header holds.
        /// </summary>
        private bool IsPKMarkerAndVersionFound(ref byte[] p_bytMailData, ref int p_iIndex)
        {
            if (p_bytMailData[p_iIndex] == 0x50 && p_bytMailData[p_iIndex + 1] == 0x4B && p_bytMailData[p_iIndex + 2] == 0x03 &&
                p_bytMailData[p_iIndex + 3] == 0x04 && p_bytMailData[p_iIndex + 4] == m_BytArrExtractVer[0] && p_bytMailData[p_iIndex + 5] == m_BytArrExtractVer[1])
                return true;
            else
                return false;
        }

        #endregion

        #endregion
    }
}
