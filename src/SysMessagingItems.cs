/*
 * Defines the data model that the reader and the converters pass around: enums for folder kinds,
 * item kinds and recurrence, a chain of id classes, and item classes that only carry values. The
 * ids nest: MailboxID sits inside FolderID, and FolderID inside MailID and ItemID, which
 * AttachmentID wraps in turn. Each constructor builds its inner ids anew from plain strings, and
 * no class overrides equality, so matching ids have to compare their strings. ItemID flattens an
 * id into a '|'-joined string, and the factory method of each subclass parses that string back.
 * Recurrence holds four pattern objects, and RecurrencePattern says which one applies.
 */
using System;
using System.Collections;

namespace TORTEZA.SysMessagingItems
{
    #region Enums

    /// <summary>
    /// Kind of items a folder holds. The second name of a pair is an alias of the first, so a
    /// folder written under one name is matched under the other.
    /// </summary>
    public enum FolderType
    {
        /// <summary>
        /// The values are EMAIL 0, Contact 1, Appointment 2, IPF_Note 3 and IPF_Task 4, and each
        /// alias shares its partner's number.
        /// </summary>
        EMAIL,
        /// <summary>
        /// Enum.Parse accepts either name of a pair, but ToString on a shared value may return
        /// either name, so folder kinds should be compared by value, not by name.
        /// </summary>
        eMail = EMAIL,
        Contact,
        Appointment,
        Calendar = Appointment,
        IPF_Note,
        Notes = IPF_Note,
        IPF_Task,
        Task = IPF_Task
    }

    /// <summary>
    /// There is one value per item class. MailHeaderPropertiesMapping stamps mails with
    /// IPM_NOTE_MAIL.
    /// </summary>
    public enum IPMClassType { IPM_NOTE_MAIL, Contact, Appointment, IPC_Task, IPC_Note }

    /// <summary>
    /// The enum has its own type, separate from Priority, though it has the same names. Mail and
    /// TaskItem start at Normal (1) through property initializers, where a plain default would be
    /// Low (0).
    /// </summary>
    public enum Importance { Low, Normal, High }

    public enum Priority { Low, Normal, High }

    /// <summary>
    /// Task state. A task is not started until a completion date marks it complete.
    /// </summary>
    public enum Status { TaskStatus_NotStarted, TaskStatus_Complete }

    /// <summary>
    /// Meeting is 0, so it is the value of a new AppointmentItem until one is set. AllDayEvent is
    /// kept as a separate flag.
    /// </summary>
    public enum AppoinmentType { Meeting, AllDayEvent }

    /// <summary>
    /// Recurrence patterns of appointments and of tasks; all eight stay distinct.
    /// </summary>
    public enum RecType
    {
        /// <summary>
        /// Appointments use DAILY to YEARLY (0 to 3) and tasks use the four task values (4 to 7). A
        /// new Recurrence starts at DAILY.
        /// </summary>
        DAILY, WEEKLY, MONTHLY, YEARLY,
        IOM_RecType_Task_Daily, IOM_RecType_Task_Weekly, IOM_RecType_Task_Monthly, IOM_RecType_Task_Yearly
    }

    /// <summary>
    /// Type1 stands for an absolute (day of month) pattern, Type2 for a relative (week and day)
    /// one.
    /// </summary>
    public enum RecSubType
    {
        /// <summary>
        /// Absolute is 0, which makes it the default sub-type of a new Monthly or Yearly.
        /// </summary>
        Absolute,
        Type1 = Absolute,
        Relative,
        Type2 = Relative
    }

    public enum MoveRecurrence { IOM_Occurrence_NotSpecified, Standard }

    /// <summary>
    /// The first seven values follow System.DayOfWeek (Sunday 0 to Saturday 6), so those can be
    /// cast between the two. Allday (7), Weekdays (8) and WeekendDays (9) have no DayOfWeek
    /// counterpart.
    /// </summary>
    public enum WeekDays { Sunday, Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Allday, Weekdays, WeekendDays }

    /// <summary>
    /// First is 0 and Last is 4. Monthly.RepeatforUnit maps week number n (1 to 5) to the value n -
    /// 1.
    /// </summary>
    public enum Weeks { First, Second, Third, Fourth, Last }

    /// <summary>
    /// January is 0, so a DateTime.Month value (1 to 12) needs 1 taken off: month 3 becomes
    /// (Months)2, which is March.
    /// </summary>
    public enum Months { January, February, March, April, May, June, July, August, September, October, November, December }

    #endregion

    #region Mailbox and folder

    /// <summary>
    /// The class holds two plain id strings with no equality override, so two instances match only
    /// when their strings are compared.
    /// </summary>
    [Serializable]
    public class MailboxID
    {
        public string m_strReaderID;
        public string m_strMailboxID;

        public MailboxID(string p_strReaderID, string p_strMailboxID)
        {
            m_strReaderID = p_strReaderID;
            m_strMailboxID = p_strMailboxID;
        }
    }

    [Serializable]
    public class Mailbox
    {
        public MailboxID m_objMailboxID;
        public string m_strMailboxName;

        /// <summary>
        /// A new MailboxID is built from the strings, so a FolderID made from the same strings
        /// holds a separate but equal copy.
        /// </summary>
        public Mailbox(string p_strReaderID, string p_strMailboxID, string p_strMailboxName)
        {
            m_objMailboxID = new MailboxID(p_strReaderID, p_strMailboxID);
            m_strMailboxName = p_strMailboxName;
        }
    }

    [Serializable]
    public class FolderID
    {
        public MailboxID m_objMailboxId;
        public string m_strFolderID;
        public FolderType m_objFolderType;

        /// <summary>
        /// The FolderID builds its own MailboxID; it does not link to any Mailbox object.
        /// </summary>
        public FolderID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, FolderType p_objFolderType)
        {
            m_objMailboxId = new MailboxID(p_strReaderID, p_strMailboxID);
            m_strFolderID = p_strFolderID;
            m_objFolderType = p_objFolderType;
        }
    }

    /// <summary>
    /// One folder of the archive. The parent id is the mailbox id for a top-level folder.
    /// </summary>
    [Serializable]
    public class Folder
    {
        public FolderID m_objFolderID;
        public string m_strSourceName;
        public string m_strParentFolderID;
        public string m_strFolderName;
        /// <summary>
        /// The constructor sets neither the path nor the type. m_FolderType stays EMAIL (0) until
        /// it is assigned, and it is separate from m_objFolderID.m_objFolderType.
        /// </summary>
        public string m_folderPath;
        public FolderType m_FolderType;

        public Folder(FolderID p_objFolderID, string p_strSourceName, string p_strParentFolderID, string p_strFolderName)
        {
            m_objFolderID = p_objFolderID;
            m_strSourceName = p_strSourceName;
            m_strParentFolderID = p_strParentFolderID;
            m_strFolderName = p_strFolderName;
        }
    }

    #endregion

    #region Item ids

    [Serializable]
    public class MailID
    {
        public FolderID m_objFolderID;
        public string m_strMailID;

        /// <summary>
        /// This constructor leaves both m_objFolderID and m_strMailID null, so code that reads the
        /// nested folder id must allow for null.
        /// </summary>
        public MailID()
        {
        }

        public MailID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strMailID)
        {
            // Mail ids always carry FolderType.EMAIL, whatever folder they name.
            m_objFolderID = new FolderID(p_strReaderID, p_strMailboxID, p_strFolderID, FolderType.EMAIL);
            m_strMailID = p_strMailID;
        }
    }

    [Serializable]
    public class AttachmentID
    {
        public MailID m_objItemID;
        public string m_strAttachmentID;

        public AttachmentID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strMailID, string p_strAttachmentID)
        {
            // An attachment is identified by the full MailID of its mail plus its own id, five
            // strings in all.
            m_objItemID = new MailID(p_strReaderID, p_strMailboxID, p_strFolderID, p_strMailID);
            m_strAttachmentID = p_strAttachmentID;
        }
    }

    /// <summary>
    /// Id of a contact, appointment, task or note. GetUniqueID joins reader, mailbox, folder and
    /// item id with '|'; the Get...IDObject methods of the subclasses split such a string back.
    /// </summary>
    public abstract class ItemID
    {
        /// <summary>
        /// No part may contain '|'. If one did, the joined id would split into more than four
        /// pieces, and SplitUniqueID would throw.
        /// </summary>
        private const char ID_SEPARATOR = '|';
        public FolderID m_objFolderID;
        public string m_strItemID;

        /// <summary>
        /// The constructor is protected so that each subclass fixes the folder type, which the
        /// unique string itself does not carry.
        /// </summary>
        protected ItemID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strItemID, FolderType p_objFolderType)
        {
            m_objFolderID = new FolderID(p_strReaderID, p_strMailboxID, p_strFolderID, p_objFolderType);
            m_strItemID = p_strItemID;
        }

        public string GetUniqueID()
        {
            // ("r1","m1","f1","i1") gives "r1|m1|f1|i1". A null part becomes empty, as in
            // "r1||f1|i1", and splitting brings it back as "" rather than null.
            return string.Join(ID_SEPARATOR.ToString(), m_objFolderID.m_objMailboxId.m_strReaderID,
                m_objFolderID.m_objMailboxId.m_strMailboxID, m_objFolderID.m_strFolderID, m_strItemID);
        }

        /// <summary>
        /// Splits a unique id into reader, mailbox, folder and item id.
        /// </summary>
        protected static string[] SplitUniqueID(string p_strUniqueID)
        {
            // Splitting on a char keeps empty entries, so "r1||f1|i1" still yields four parts,
            // while "a|b|c" yields three and throws a FormatException.
            string[] l_arrParts = p_strUniqueID.Split(ID_SEPARATOR);
            if (l_arrParts.Length != 4)
                throw new FormatException("Not a unique item id: " + p_strUniqueID);
            return l_arrParts;
        }
    }

    public class ContactID : ItemID
    {
        public ContactID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strContactID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID, p_strContactID, FolderType.Contact)
        {
        }

        /// <summary>
        /// The folder type comes from this class, not from the string, so parsing a task's unique
        /// id here succeeds and labels it Contact.
        /// </summary>
        public static ContactID GetContactIDObject(string p_strUniqueID)
        {
            string[] l_arrParts = SplitUniqueID(p_strUniqueID);
            return new ContactID(l_arrParts[0], l_arrParts[1], l_arrParts[2], l_arrParts[3]);
        }
    }

    public class AppointmentID : ItemID
    {
        public AppointmentID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strAppointmentID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID, p_strAppointmentID, FolderType.Appointment)
        {
        }

        public static AppointmentID GetAppointmentIDObject(string p_strUniqueID)
        {
            string[] l_arrParts = SplitUniqueID(p_strUniqueID);
            return new AppointmentID(l_arrParts[0], l_arrParts[1], l_arrParts[2], l_arrParts[3]);
        }
    }

    public class TaskID : ItemID
    {
        /// <summary>
        /// IPF_Task shares its value with the alias Task.
        /// </summary>
        public TaskID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strTaskID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID, p_strTaskID, FolderType.IPF_Task)
        {
        }

        public static TaskID GetTaskIDObject(string p_strUniqueID)
        {
            string[] l_arrParts = SplitUniqueID(p_strUniqueID);
            return new TaskID(l_arrParts[0], l_arrParts[1], l_arrParts[2], l_arrParts[3]);
        }
    }

    public class NoteID : ItemID
    {
        /// <summary>
        /// IPF_Note shares its value with the alias Notes.
        /// </summary>
        public NoteID(string p_strReaderID, string p_strMailboxID, string p_strFolderID, string p_strNoteID)
            : base(p_strReaderID, p_strMailboxID, p_strFolderID, p_strNoteID, FolderType.IPF_Note)
        {
        }

        public static NoteID GetNoteIDObject(string p_strUniqueID)
        {
            string[] l_arrParts = SplitUniqueID(p_strUniqueID);
            return new NoteID(l_arrParts[0], l_arrParts[1], l_arrParts[2], l_arrParts[3]);
        }
    }

    #endregion

    #region Items

    public class Mail
    {
        public MailID m_objMailID;
        public IPMClassType m_objIPMClassType;
        public string m_strFolderPath;
        public string m_strEMLFilePath;
        public string Subject { get; set; }
        public string SenderName { get; set; }
        /// <summary>
        /// The address may be a ';'-joined list, and convertEmailItemToEml uses only its first
        /// entry.
        /// </summary>
        public string SenderEmailAddress { get; set; }
        /// <summary>
        /// To, CC and BCC hold ';'-joined addresses, the format that JoinAddresses produces and
        /// AddAddresses reads.
        /// </summary>
        public string To { get; set; }
        public string CC { get; set; }
        public string BCC { get; set; }
        /// <summary>
        /// DateTime.MinValue, the default, is read as unset when a mail is written to .eml.
        /// </summary>
        public DateTime SentOn { get; set; }
        public DateTime ReceivedDateTime { get; set; }
        public string InternetMessageID { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public Importance Importance { get; set; } = Importance.Normal;
        public bool UnRead { get; set; }
        /// <summary>
        /// The TORTEZA.SysMessagingItems.Attachment objects of the mail.
        /// </summary>
        public ArrayList Attachments { get; set; }
        public int Size { get; set; }
        public string TransportMessageHeader { get; set; }
        /// <summary>
        /// GetMD5Value returns this kind of value: 32 upper-case hex characters, or null on
        /// failure.
        /// </summary>
        public string MD5 { get; set; }
    }

    public class Attachment
    {
        public AttachmentID Attachment_ID { get; set; }
        public string FileName { get; set; }
        public string Extension { get; set; }
        /// <summary>
        /// MailHeaderPropertiesMapping sets this to the decoded byte length.
        /// </summary>
        public int FileSize { get; set; }
        /// <summary>
        /// When this is null, the attachment is left out of a written .eml.
        /// </summary>
        public byte[] AsArray { get; set; }
        public string ContentID { get; set; }
        public bool Hidden { get; set; }
        public bool IsEmbeded { get; set; }
        public Mail EmbeddedMessage { get; set; }
        public bool AttachmentContactPhoto { get; set; }
    }

    public class ContactItem
    {
        public ContactID Contact_ID { get; set; }
        public IPMClassType m_objIPMClassType;
        public string FoldePath { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MiddleName { get; set; }
        public string Title { get; set; }
        public string Suffix { get; set; }
        public string NickName { get; set; }
        public string Email1Address { get; set; }
        public string Email2Address { get; set; }
        public string Email3Address { get; set; }
        public string IMAddress { get; set; }
        /// <summary>
        /// Both dates stay DateTime.MinValue when they are never set.
        /// </summary>
        public DateTime Anniversary { get; set; }
        public DateTime Birthday { get; set; }
        public string Spouse { get; set; }
        public string Children { get; set; }
        public string Hobby { get; set; }
        public string Companies { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
        public string BusinessAddressStreet { get; set; }
        public string BusinessAddressCity { get; set; }
        public string BusinessAddressState { get; set; }
        public string BusinessAddressPostalCode { get; set; }
        public string BusinessAddressCountry { get; set; }
        public string BusinessTelephoneNumber { get; set; }
        public string Business2TelephoneNumber { get; set; }
        public string BusinessFaxNumber { get; set; }
        public string BusinessHomePage { get; set; }
        public string AssistantTelephoneNumber { get; set; }
        public string HomeAddressStreet { get; set; }
        public string HomeAddressCity { get; set; }
        public string HomeAddressState { get; set; }
        public string HomeAddressPostalCode { get; set; }
        public string HomeAddressCountry { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string Home2TelephoneNumber { get; set; }
        public string HomeFaxNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string PagerNumber { get; set; }
        public string PrimaryTelephoneNumber { get; set; }
        public string WebPage { get; set; }
        public string Body { get; set; }
        public string Categories { get; set; }
        public ArrayList Attachments { get; set; }
    }

    public class AppointmentItem
    {
        public AppointmentID Appointment_ID { get; set; }
        public IPMClassType m_objIPMClassType;
        public string FolderPath { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string Location { get; set; }
        public string Categories { get; set; }
        public string Organizer { get; set; }
        public string To { get; set; }
        /// <summary>
        /// The date filter of ObjectFilterOptions tests appointments by Start.
        /// </summary>
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string TimeZone { get; set; }
        public string StartTimeZone { get; set; }
        public string EndTimeZone { get; set; }
        public string StartTimeZoneOffset { get; set; }
        public string EndTimeZoneOffset { get; set; }
        public AppoinmentType AppoinmentType { get; set; }
        public bool AllDayEvent { get; set; }
        public int Sensitivity { get; set; }
        public int BusyStatus { get; set; }
        public int MeetingStatus { get; set; }
        public bool ReminderSet { get; set; }
        public int ReminderMinutesBeforeStart { get; set; }
        /// <summary>
        /// The example program prints RecurrenceString only when this is true.
        /// </summary>
        public bool IsRecurring { get; set; }
        public Recurrence RecurrenceObject { get; set; }
        public string RecurrenceString { get; set; }
    }

    public class TaskItem
    {
        public TaskID Task_ID { get; set; }
        public IPMClassType m_objIPMClassType;
        public string FolderPath { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public DateTime StartDate { get; set; }
        /// <summary>
        /// The date filter tests tasks by DueDate.
        /// </summary>
        public DateTime DueDate { get; set; }
        public DateTime DateCompleted { get; set; }
        public DateTime ReminderTime { get; set; }
        public bool Complete { get; set; }
        public Status Status { get; set; }
        public Importance Importance { get; set; } = Importance.Normal;
        public Priority Priority { get; set; } = Priority.Normal;
        public string Categories { get; set; }
        public bool IsRecurring { get; set; }
        public Recurrence ObjectRecurrence { get; set; }
    }

    public class NoteItem
    {
        public NoteID Note_ID { get; set; }
        public IPMClassType m_objIPMClassType;
        public string FolderPath { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public string HTMLBody { get; set; }
        public DateTime CreationTime { get; set; }
        public string Categories { get; set; }
    }

    #endregion

    #region Recurrence

    /// <summary>
    /// Recurrence of an appointment or task; only the part named by RecurrencePattern is set.
    /// </summary>
    public class Recurrence
    {
        /// <summary>
        /// The default is DAILY (0), so DailyRecurrence is the pattern read unless another value is
        /// set.
        /// </summary>
        public RecType RecurrencePattern { get; set; }
        public MoveRecurrence MoveRecurrence { get; set; }
        public DateTime RecurrenceStartDate { get; set; }
        public DateTime RecurrenceEndDate { get; set; }
        public int Duration { get; set; }
        public Daily DailyRecurrence { get; set; }
        public Weekly WeeklyRecurrence { get; set; }
        public Monthly MonthlyRecurrence { get; set; }
        public Yearly YearlyRecurrence { get; set; }
    }

    public class Daily
    {
        public int Interval { get; set; }
        public bool NoEndDate { get; set; }
        public int Occurrence { get; set; }
        public bool EveryWeekDay { get; set; }
    }

    public class Weekly
    {
        public int Interval { get; set; }
        public bool NoEndDate { get; set; }
        public int Occurrence { get; set; }
        /// <summary>
        /// Day numbers joined by ';', Sunday being 0: "1;3" is Monday and Wednesday.
        /// </summary>
        public string WeekDays { get; set; }
    }

    public class Monthly
    {
        /// <summary>
        /// Absolute patterns use DayOfMonth, and Relative ones use Week_Day.
        /// </summary>
        public RecSubType RecSubType { get; set; }
        public int Interval { get; set; }
        public bool NoEndDate { get; set; }
        public int Occurrence { get; set; }
        public string DayOfMonth { get; set; }
        /// <summary>
        /// "week.day" pairs joined by ';', week 1 to 5 (5 is the last week) and day 0 (Sunday)
        /// to 6: "2.1" is the second Monday.
        /// </summary>
        public string Week_Day { get; set; }

        /// <summary>
        /// The relative day that Week_Day names, e.g. "Second Monday"; several pairs are joined
        /// by ", ".
        /// </summary>
        public string RepeatforUnit
        {
            get
            {
                // A null or empty Week_Day gives an empty string, not null.
                if (string.IsNullOrEmpty(Week_Day))
                    return string.Empty;
                ArrayList l_objUnits = new ArrayList();
                // Empty entries are dropped, so "2.1;" or ";;" add nothing.
                foreach (string l_strPair in Week_Day.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] l_arrWeekDay = l_strPair.Split('.');
                    int iWeek, iDay;
                    string l_strUnit = string.Empty;
                    // A week outside 1 to 5, or one that is not numeric, is left out: "9.2" gives
                    // "Tuesday", and "3" alone gives "Third".
                    if (int.TryParse(l_arrWeekDay[0], out iWeek) && iWeek >= 1 && iWeek <= 5)
                        l_strUnit = ((Weeks)(iWeek - 1)).ToString() + " ";
                    // A day outside 0 to 6 is left out: "2.7" gives "Second".
                    if (l_arrWeekDay.Length > 1 && int.TryParse(l_arrWeekDay[1], out iDay) && iDay >= 0 && iDay <= 6)
                        l_strUnit += ((DayOfWeek)iDay).ToString();
                    // Trim removes the trailing space left when the day is missing. A pair with
                    // neither part valid still adds an empty entry, so "x;2.1" gives ", Second
                    // Monday".
                    l_objUnits.Add(l_strUnit.Trim());
                }
                // ToArray(typeof(string)) turns the ArrayList into a string[], the type that
                // string.Join needs.
                return string.Join(", ", (string[])l_objUnits.ToArray(typeof(string)));
            }
        }
    }

    public class Yearly
    {
        public RecSubType RecSubType { get; set; }
        public int Interval { get; set; }
        public bool NoEndDate { get; set; }
        public int Occurrence { get; set; }
        public string DayOfMonth { get; set; }
        /// <summary>
        /// Until they are set, the three enums hold January, First and Sunday, each being value 0.
        /// </summary>
        public Months MonthOfYearEnum { get; set; }
        public Weeks WeekEnum { get; set; }
        public WeekDays WeekDaysEnum { get; set; }

        /// <summary>
        /// The week of the month that a relative pattern names, e.g. "Second".
        /// </summary>
        public string RepeatforUnit
        {
            // The result is the enum name, "First" when WeekEnum was never set. Unlike Monthly,
            // there is no validation and no weekday part.
            get { return WeekEnum.ToString(); }
        }
    }

    #endregion
}
