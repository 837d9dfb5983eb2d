/*
 * Builds the test inputs for the reader. OlmArchive collects named entries in order, and Write
 * lays them out as ZIP local headers, each followed by its data. Its static helpers produce the
 * item XML for mails, contacts, appointments, tasks and notes, plus the ScanParams, GetParams and
 * Mailbox a scan needs. RecordingReader wraps a ZipReader, attaches a handler to each of its
 * events and keeps every raised object in a list. A test therefore runs ReadZipEML once through
 * Scanned, inspects the lists, and can then call the fetch methods on m_objReader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;

namespace TORTEZA.OLMReader.Tests
{
    /// <summary>
    /// Writes small .olm archives: ZIP local headers carrying the sizes, stored or raw-deflated
    /// data, and a last entry that no job reads.
    /// </summary>
    internal class OlmArchive
    {
        /// <summary>
        /// Entry-name prefix under which the mail XML sits; every message path and attachment path
        /// in these tests is built from it.
        /// </summary>
        public const string MESSAGES = "Local/com.microsoft.__Messages/";
        public const string INBOX_ATTACHMENTS = MESSAGES + "Inbox/com.microsoft.__Attachments/";
        /// <summary>
        /// Entries in the order they will be written, with m_objDeflate kept in step at the same
        /// index; Add appends to both lists together so the indices never drift apart.
        /// </summary>
        private readonly List<KeyValuePair<string, byte[]>> m_objEntries = new List<KeyValuePair<string, byte[]>>();
        private readonly List<bool> m_objDeflate = new List<bool>();

        /// <summary>
        /// Text entries are stored as UTF-8 bytes, so the uncompressed size written later is the
        /// byte count, not the character count.
        /// </summary>
        public OlmArchive Add(string p_strName, string p_strText, bool p_bDeflate = false)
        {
            return Add(p_strName, Encoding.UTF8.GetBytes(p_strText), p_bDeflate);
        }

        public OlmArchive Add(string p_strName, byte[] p_bytData, bool p_bDeflate = false)
        {
            m_objEntries.Add(new KeyValuePair<string, byte[]>(p_strName, p_bytData));
            m_objDeflate.Add(p_bDeflate);
            // Returning this lets a test chain Add calls and end the chain with Write.
            return this;
        }

        /// <summary>
        /// Writes the entries into a new folder and returns the archive's path. With
        /// p_bClosingEntry a Categories.xml entry ends the file.
        /// </summary>
        public string Write(bool p_bClosingEntry = true)
        {
            // The closing entry is appended to the entry list itself, so calling Write twice on
            // one archive would add it twice.
            if (p_bClosingEntry)
                Add("Categories.xml", "<categories/>");
            // Each call writes into a new GUID-named folder under the temp path, so archives from
            // different tests never overwrite each other.
            string strPath = Path.Combine(NewFolder(), "test.olm");
            using (BinaryWriter objWriter = new BinaryWriter(File.Create(strPath)))
            {
                for (int i = 0; i < m_objEntries.Count; i++)
                {
                    // Only local headers followed by their data are written; no central directory
                    // follows the last entry.
                    byte[] bytName = Encoding.UTF8.GetBytes(m_objEntries[i].Key);
                    byte[] bytData = m_objDeflate[i] ? Deflate(m_objEntries[i].Value) : m_objEntries[i].Value;
                    // Local header signature, then 2-byte version 20, 2-byte flags 0 and 2-byte
                    // method (8 for deflate, 0 for stored).
                    objWriter.Write(0x04034b50);
                    objWriter.Write((short)20);
                    objWriter.Write((short)0);
                    objWriter.Write((short)(m_objDeflate[i] ? 8 : 0));
                    // A single int of zero covers both the 2-byte modification time and the 2-byte
                    // date, and the next zero fills the CRC field.
                    objWriter.Write(0);
                    objWriter.Write(0);
                    // Compressed size is the length actually written, while uncompressed size is
                    // the original length; for a stored entry both are equal. Header size is
                    // 4+2+2+2+4+4+4+4+2+2 = 30 bytes, which ScanRuleTests relies on when placing
                    // an entry at an exact offset.
                    objWriter.Write(bytData.Length);
                    objWriter.Write(m_objEntries[i].Value.Length);
                    objWriter.Write((short)bytName.Length);
                    // Extra-field length is zero, so the name bytes are followed directly by the
                    // data.
                    objWriter.Write((short)0);
                    objWriter.Write(bytName);
                    objWriter.Write(bytData);
                }
            }
            return strPath;
        }

        public static string NewFolder()
        {
            string strFolder = Path.Combine(Path.GetTempPath(), "olmtests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(strFolder);
            return strFolder;
        }

        private static byte[] Deflate(byte[] p_bytData)
        {
            using (MemoryStream objOut = new MemoryStream())
            {
                // The DeflateStream must be disposed before ToArray so its final block is flushed
                // into objOut. DeflateStream writes raw deflate with no zlib header, which matches
                // ZIP method 8.
                using (DeflateStream objDeflate = new DeflateStream(objOut, CompressionMode.Compress))
                    objDeflate.Write(p_bytData, 0, p_bytData.Length);
                return objOut.ToArray();
            }
        }

        #region item xml

        /// <summary>
        /// Values are concatenated into the XML without escaping, so a caller can pass markup such
        /// as a CDATA section as the body. Sent and received time both take p_strSent. Each call
        /// gets a fresh GUID Message-ID, so two mails built with the same arguments still differ.
        /// </summary>
        public static string Mail(string p_strSubject, string p_strFrom, string p_strTo, string p_strSent, string p_strBody, params string[] p_arrAttachmentUrls)
        {
            StringBuilder objXml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><emails><email>");
            objXml.Append("<OPFMessageCopySubject>" + p_strSubject + "</OPFMessageCopySubject>");
            objXml.Append("<OPFMessageCopyFromAddresses><emailAddress OPFContactEmailAddressAddress=\"" + p_strFrom + "\" OPFContactEmailAddressName=\"Sender\"/></OPFMessageCopyFromAddresses>");
            objXml.Append("<OPFMessageCopyToAddresses><emailAddress OPFContactEmailAddressAddress=\"" + p_strTo + "\"/></OPFMessageCopyToAddresses>");
            objXml.Append("<OPFMessageCopyCCAddresses><emailAddress OPFContactEmailAddressAddress=\"cc@example.com\"/></OPFMessageCopyCCAddresses>");
            objXml.Append("<OPFMessageCopyBCCAddresses><emailAddress OPFContactEmailAddressAddress=\"bcc@example.com\" OPFContactEmailAddressName=\"Blind\"/></OPFMessageCopyBCCAddresses>");
            objXml.Append("<OPFMessageCopySentTime>" + p_strSent + "</OPFMessageCopySentTime><OPFMessageCopyReceivedTime>" + p_strSent + "</OPFMessageCopyReceivedTime>");
            objXml.Append("<OPFMessageCopyMessageID>&lt;" + Guid.NewGuid() + "@example.com&gt;</OPFMessageCopyMessageID>");
            objXml.Append("<OPFMessageCopyBody>" + p_strBody + "</OPFMessageCopyBody>");
            // The HTML body wraps the same text in an escaped <p> element, so after XML parsing it
            // reads as real HTML.
            objXml.Append("<OPFMessageGetHasHTML>1</OPFMessageGetHasHTML><OPFMessageCopyHTMLBody>&lt;p&gt;" + p_strBody + "&lt;/p&gt;</OPFMessageCopyHTMLBody>");
            objXml.Append("<OPFMessageCopyAttachmentList>");
            // Each URL yields its file name and its extension without the dot; for example,
            // ".../report.txt" gives name "report.txt" and extension "txt". The URL must match an
            // attachment entry's name for the reader to pair them.
            foreach (string strUrl in p_arrAttachmentUrls)
                objXml.Append("<messageAttachment OPFAttachmentURL=\"" + strUrl + "\" OPFAttachmentName=\"" + Path.GetFileName(strUrl)
                    + "\" OPFAttachmentContentExtension=\"" + Path.GetExtension(strUrl).TrimStart('.') + "\"/>");
            return objXml.Append("</OPFMessageCopyAttachmentList></email></emails>").ToString();
        }

        public static string Contacts(params string[] p_arrFirstNames)
        {
            StringBuilder objXml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><contacts>");
            foreach (string strName in p_arrFirstNames)
                objXml.Append("<contact><OPFContactCopyFirstName>" + strName + "</OPFContactCopyFirstName><OPFContactCopyLastName>Doe</OPFContactCopyLastName>"
                    + "<OPFContactCopyDefaultEmailAddress><contactEmailAddress OPFContactEmailAddressAddress=\"" + strName.ToLower() + "@example.com\"/></OPFContactCopyDefaultEmailAddress></contact>");
            return objXml.Append("</contacts>").ToString();
        }

        /// <summary>
        /// An appointment; p_strRecurrence holds the recurrence elements, if any.
        /// </summary>
        public static string Appointment(string p_strSubject, string p_strStart, string p_strRecurrence = "")
        {
            // The end time comes from replacing "T10:" with "T11:", so a 10:00 start ends at 11:00
            // the same day; any other start hour leaves end equal to start.
            return "<appointment><OPFCalendarEventCopySummary>" + p_strSubject + "</OPFCalendarEventCopySummary>"
                + "<OPFCalendarEventCopyStartTime>" + p_strStart + "</OPFCalendarEventCopyStartTime>"
                + "<OPFCalendarEventCopyEndTime>" + p_strStart.Replace("T10:", "T11:") + "</OPFCalendarEventCopyEndTime>"
                + "<OPFCalendarEventCopyTimeZone>(UTC) Coordinated Universal Time</OPFCalendarEventCopyTimeZone>"
                + "<OPFCalendarEventCopyLocation>Room 1</OPFCalendarEventCopyLocation><OPFCalendarEventGetIsPrivate>0</OPFCalendarEventGetIsPrivate>"
                + "<OPFCalendarEventGetIsAllDayEvent>0</OPFCalendarEventGetIsAllDayEvent><OPFCalendarEventCopyFreeBusyStatus>2</OPFCalendarEventCopyFreeBusyStatus>"
                + (p_strRecurrence.Length > 0 ? "<OPFCalendarEventIsRecurring>1</OPFCalendarEventIsRecurring>" + p_strRecurrence : "")
                + "</appointment>";
        }

        public static string Calendar(params string[] p_arrAppointments)
        {
            // Appointment returns bare elements; only this wrapper adds the XML declaration and
            // the appointments root.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><appointments>" + string.Concat(p_arrAppointments) + "</appointments>";
        }

        /// <summary>
        /// Recurrence elements: pattern type without its "OPFRecurrencePattern" prefix, then
        /// further elements such as "&lt;monday&gt;1&lt;/monday&gt;".
        /// </summary>
        public static string Recurrence(string p_strPattern, string p_strStart, string p_strMore)
        {
            // The pattern name is prefixed here, so "Weekly" becomes "OPFRecurrencePatternWeekly".
            return "<OPFRecurrencePatternType>OPFRecurrencePattern" + p_strPattern + "</OPFRecurrencePatternType>"
                + "<OPFRecurrenceCopyStartDate>" + p_strStart + "</OPFRecurrenceCopyStartDate>" + p_strMore;
        }

        public static string Tasks(params string[] p_arrSubjects)
        {
            StringBuilder objXml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><tasks>");
            // Every task has the same due time, 2024-03-08T17:00:00, and priority 2; only the
            // subject varies.
            foreach (string strSubject in p_arrSubjects)
                objXml.Append("<task><OPFTaskCopyName>" + strSubject + "</OPFTaskCopyName><OPFTaskCopyDueDateTime>2024-03-08T17:00:00</OPFTaskCopyDueDateTime>"
                    + "<OPFTaskGetPriority>2</OPFTaskGetPriority></task>");
            return objXml.Append("</tasks>").ToString();
        }

        public static string Notes(params string[] p_arrTitles)
        {
            StringBuilder objXml = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><notes>");
            // Each note's text is "Text of " plus its title, so the title alone identifies a note
            // in assertions.
            foreach (string strTitle in p_arrTitles)
                objXml.Append("<note><OPFNoteCopyTitle>" + strTitle + "</OPFNoteCopyTitle><OPFNoteCopyNonHTMLText>Text of " + strTitle + "</OPFNoteCopyNonHTMLText></note>");
            return objXml.Append("</notes>").ToString();
        }

        /// <summary>
        /// An archive of every kind: Inbox with two mails (the first with a text and an .eml
        /// attachment, deflated), Sent with one stored mail, two contacts, a weekly and a plain
        /// appointment, two tasks and two notes.
        /// </summary>
        public static OlmArchive Full()
        {
            // The inner message is a minimal RFC 822 text with CRLF line ends, stored as the
            // forward.eml attachment.
            string strEml = "From: inner@example.com\r\nTo: bob@example.com\r\nSubject: Inner mail\r\n\r\nInner body\r\n";
            // The two attachment entries come before the Inbox message that lists them by URL.
            // Only that first message is deflated (true as the third argument); everything else is
            // stored.
            return new OlmArchive()
                .Add(INBOX_ATTACHMENTS + "report.txt", "report bytes")
                .Add(INBOX_ATTACHMENTS + "forward.eml", strEml)
                .Add(MESSAGES + "Inbox/message_00001.xml", Mail("Quarterly report", "alice@example.com", "bob@example.com", "2024-03-01T09:30:00", "Report attached",
                    INBOX_ATTACHMENTS + "report.txt", INBOX_ATTACHMENTS + "forward.eml"), true)
                .Add(MESSAGES + "Inbox/message_00002.xml", Mail("Lunch", "carol@example.com", "bob@example.com", "2024-03-02T12:00:00", "Noon?"))
                .Add(MESSAGES + "Sent/message_00003.xml", Mail("Re: Quarterly report", "bob@example.com", "alice@example.com", "2024-03-03T08:00:00", "Thanks"))
                .Add("Local/Address Book/Contacts.xml", Contacts("Carol", "Dan"))
                .Add("Local/Calendar/Calendar.xml", Calendar(
                    Appointment("Stand-up", "2024-03-04T10:00:00", Recurrence("Weekly", "2024-03-04T10:00:00",
                        "<OPFRecurrenceIsNoEnd>1</OPFRecurrenceIsNoEnd><OPFRecurrencePatternInterval>1</OPFRecurrencePatternInterval><monday>1</monday><wednesday>1</wednesday>")),
                    Appointment("Budget review", "2024-03-12T10:00:00")))
                .Add("Local/Tasks/Tasks.xml", Tasks("Send invoices", "File taxes"))
                .Add("Local/Notes/Notes.xml", Notes("Ideas", "Shopping"));
        }

        #endregion

        /// <summary>
        /// The types go into an ArrayList that GetScanObject walks to set one scanObject flag per
        /// listed kind. A single worker thread is the default; tests that want more raise
        /// m_iNumOfThreadsInPool afterwards.
        /// </summary>
        public static ScanParams ScanParamsFor(params MailItemType[] p_arrTypes)
        {
            ScanParams objParams = new ScanParams();
            objParams.m_iNumOfThreadsInPool = 1;
            objParams.m_ObjScanObjectList = new ArrayList(p_arrTypes);
            return objParams;
        }

        public static ScanParams ScanAll()
        {
            return ScanParamsFor(MailItemType.EMAIL, MailItemType.Contact, MailItemType.Calender, MailItemType.Task, MailItemType.Note);
        }

        /// <summary>
        /// GetParams whose ObjectFilter keeps items of p_objType dated from p_dtFrom to p_dtTo.
        /// </summary>
        public static GetParams Filter(MailItemType p_objType, DateTime p_dtFrom, DateTime p_dtTo)
        {
            ObjectFilterOptions objFilter = new ObjectFilterOptions();
            // Only the flag of the given kind is set. For Contact or Note no flag is set, and
            // applyFilter returns false for those kinds in any case.
            objFilter.bIsEmailFilter = p_objType == MailItemType.EMAIL;
            objFilter.bIsCalFilter = p_objType == MailItemType.Calender;
            objFilter.bIsTaskFilter = p_objType == MailItemType.Task;
            // Both ends are inclusive in applyFilter, so from == to keeps only items dated exactly
            // at that instant.
            objFilter.m_dtFromDate = p_dtFrom;
            objFilter.m_dtToDate = p_dtTo;
            GetParams objParams = new GetParams();
            objParams.ObjectFilter = objFilter;
            return objParams;
        }

        public static Mailbox NewMailbox()
        {
            // Tests expect folder paths to begin with \\Box\ and the top folder's parent ID to be
            // "mailbox-1", both taken from this mailbox.
            return new Mailbox("reader-1", "mailbox-1", "Box");
        }
    }

    /// <summary>
    /// A ZipReader with every event recorded, as the library's caller joins it.
    /// </summary>
    internal class RecordingReader
    {
        /// <summary>
        /// The reader is created together with the recorder, and the constructor attaches every
        /// handler before any scan can raise events.
        /// </summary>
        public readonly ZipReader m_objReader = new ZipReader();
        public readonly List<Folder> m_objFolders = new List<Folder>();
        public readonly List<Mail> m_objMails = new List<Mail>();
        public readonly List<Attachment> m_objAttachments = new List<Attachment>();
        public readonly List<ContactItem> m_objContacts = new List<ContactItem>();
        public readonly List<AppointmentItem> m_objAppointments = new List<AppointmentItem>();
        public readonly List<TaskItem> m_objTasks = new List<TaskItem>();
        public readonly List<NoteItem> m_objNotes = new List<NoteItem>();
        /// <summary>
        /// Progress values and the stop count are not touched by Clear, so they accumulate over the
        /// recorder's whole life.
        /// </summary>
        public readonly List<int> m_objPercentages = new List<int>();
        public readonly List<object> m_objMailboxes = new List<object>();
        public int m_iStops;
        /// <summary>
        /// A fresh temp folder per recorder is passed to ReadZipEML as the output folder, so a test
        /// can list the .eml files one scan wrote there.
        /// </summary>
        public string m_strOutput = OlmArchive.NewFolder();

        public RecordingReader()
        {
            // The mailbox must be set before ReadZipEML runs; its name and ID become the root of
            // every folder path and parent chain.
            m_objReader.m_objMailBox = OlmArchive.NewMailbox();
            m_objReader.eFolder += p_obj => m_objFolders.Add((Folder)p_obj);
            m_objReader.eMail += p_obj => m_objMails.Add((Mail)p_obj);
            m_objReader.eAttachment += p_obj => m_objAttachments.Add((Attachment)p_obj);
            m_objReader.eContact += p_obj => m_objContacts.Add((ContactItem)p_obj);
            m_objReader.eCalendar += p_obj => m_objAppointments.Add((AppointmentItem)p_obj);
            m_objReader.eTask += p_obj => m_objTasks.Add((TaskItem)p_obj);
            m_objReader.eNote += p_obj => m_objNotes.Add((NoteItem)p_obj);
            m_objReader.ePecentage += p_iPercent => m_objPercentages.Add(p_iPercent);
            m_objReader.eGetMailBox += p_obj => m_objMailboxes.Add(p_obj);
            m_objReader.eStopProcess += () => m_iStops++;
        }

        /// <summary>
        /// With no params the scan covers all five item kinds through ScanAll.
        /// </summary>
        public static RecordingReader Scanned(string p_strArchive, ScanParams p_objParams = null)
        {
            RecordingReader objRecorder = new RecordingReader();
            objRecorder.m_objReader.ReadZipEML(p_strArchive, objRecorder.m_strOutput, p_objParams ?? OlmArchive.ScanAll());
            return objRecorder;
        }

        public FolderID FolderAt(string p_strPathEnd)
        {
            // Matches by the end of the folder path, so a suffix such as "\\notes\\" picks the
            // first folder whose path ends that way; Find gives null when none matches.
            return m_objFolders.Find(p_objFolder => p_objFolder.m_folderPath.EndsWith(p_strPathEnd)).m_objFolderID;
        }

        public Mail MailWithSubject(string p_strSubject)
        {
            // Gives the first recorded mail with that exact subject, or null.
            return m_objMails.Find(p_objMail => p_objMail.Subject == p_strSubject);
        }

        /// <summary>
        /// Clears the items recorded (the folders stay), so only the items of the next call remain.
        /// </summary>
        public void Clear()
        {
            // Folders, percentages and m_iStops are kept, so FolderAt still works after Clear and
            // the stop count is not reset.
            m_objMails.Clear(); m_objAttachments.Clear(); m_objContacts.Clear();
            m_objAppointments.Clear(); m_objTasks.Clear(); m_objNotes.Clear(); m_objMailboxes.Clear();
        }
    }
}
