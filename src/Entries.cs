/*
 * Declares plain containers for mail, attachment, contact, calendar, task and recurrence data,
 * plus classes that hold fixed strings for recurrence patterns, statuses and importance levels.
 * The containers have no behaviour beyond their constructors. Those constructors give each listed
 * string field string.Empty, so a new object is blank rather than null. The exceptions are the
 * fields left at their defaults, noted where they occur. The constant classes fill their public
 * static fields in static constructors, which the runtime runs once, before the first access to
 * any member.
 */
namespace TORTEZA.OLMReader
{
  using System;
  using System.Collections;

  using TORTEZA.SysMessagingItems;
  using TORTEZA.Logger;
  using MessagingHelper;

  /// <summary>
  /// The Serializable attribute lets runtime serializers write this object, but binary
  /// serialization also needs ZipEntryOffset and AttachmentID to be serializable, or it fails at
  /// run time.
  /// </summary>
  [Serializable]
  internal class AttachmentEntry
  {
    public ZipEntryOffset m_objOffsetEntry;
    public AttachmentID m_objId;
    public string m_strFileName;
    public string m_sFolderPath;
    /// <summary>
    /// Neither constructor sets the content ID, so it stays null unless a caller assigns it after
    /// construction.
    /// </summary>
    public string m_sContentID;

    /// <summary>
    /// Every field stays at its default (null) here; callers that use this constructor must fill
    /// the fields themselves before reading them.
    /// </summary>
    public AttachmentEntry()
    {
      // Default constructor to be compliant with .Net methodology
    }

    /// <summary>
    /// Only the references are stored; no argument is checked, so a null file name or folder path
    /// passes through unchanged.
    /// </summary>
    public AttachmentEntry ( ZipEntryOffset p_oOffsetEntry, AttachmentID p_objId,
      string p_strFileName, string p_sFolderPath )
    {
      /// Saves the given values into the members variables
      m_objOffsetEntry = p_oOffsetEntry;
      m_objId = p_objId;
      m_strFileName = p_strFileName;
      m_sFolderPath = p_sFolderPath;
    }
  }

  public class MailProperties
  {
    public string StrSubject;
    public string StrSenderName;
    public string StrSenderEmailAddr;
    public string StrTo;
    public string StrCC;
    public string StrBcc;
	  public string StrFileName;
	  public string StrFolderPath;
    /// <summary>
    /// The constructor does not touch the two DateTime fields, so they start at DateTime.MinValue,
    /// not at the current time.
    /// </summary>
    public DateTime ObjReceivedTime;
    public DateTime ObjSentTime;
    /// <summary>
    /// Start and end offsets are both 0 after construction; nothing here checks that the end is at
    /// or after the start.
    /// </summary>
    public long LngStartOffset;
    public long LngEndOffset;
    public int IntAttachCount;
    /// <summary>
    /// This flag is an int rather than a bool and starts at 0.
    /// </summary>
    public int IntIsAttachment;
    /// <summary>
    /// The list starts null, so a caller must create the ArrayList before adding to it, or Add
    /// throws NullReferenceException; the list is untyped, so readers must cast each element.
    /// </summary>
    public ArrayList ObjArrayAttachments;

    public MailProperties()
    {
      /// Initializes the strings to Empty,
      /// AttachmentCount to 0,
      /// IsAttachment to 0,
      /// LngStartOffset to 0,
      /// LngEndOffset to 0 and
      /// Array of Attachments to null
      StrSubject = string.Empty;
      StrSenderName = string.Empty;
      StrSenderEmailAddr = string.Empty;
      StrTo = string.Empty;
      StrCC = string.Empty;
      StrBcc = string.Empty;
      StrFileName = string.Empty;
      StrFolderPath = string.Empty;
      LngStartOffset = 0;
      LngEndOffset = 0;
      IntAttachCount = 0;
      IntIsAttachment = 0;
      ObjArrayAttachments = null;
    }
  }

  /// <summary>
  /// Two null/empty conventions apply here: StrFileName and StrRawFilePath start empty, while
  /// FilePath, Data and the zip entry start null, so a null check on those shows that they were
  /// never set.
  /// </summary>
  public class AttachmentProperties
  {
    public string StrFileName;
    public string StrRawFilePath;
    public long LngStartOffset;
    public long LngEndOffset;
    /// <summary>
    /// The length starts at 0 and is stored apart from the two offsets; nothing here keeps it equal
    /// to their difference.
    /// </summary>
    public long LngFileLength;
    public string FilePath;
	  public Byte[] Data;
    /// <summary>
    /// The constructor does not assign this field, so it stays null until set.
    /// </summary>
    public ZipFileEntry m_objZipFileEntry;

    public AttachmentProperties()
    {
      /// Initializes the Strings to Empty,
      /// Offsets to 0
      StrFileName = string.Empty;
      StrRawFilePath = string.Empty;
      LngStartOffset = 0;
      LngEndOffset = 0;
      LngFileLength = 0;
      FilePath = null;
	    Data = null;
    }
  }

  /// <summary>
  /// Every field is a string and every one starts empty, so a new contact has no null fields;
  /// phone, date and address values are kept as raw text, with no parsing.
  /// </summary>
  public class ContactProperties
  {
    public string StrFirstName;
    public string StrLastName;
    public string StrMiddleName;
    public string StrTitle;
    public string StrEmailAddress1;
    public string StrEmailAddress2;
    public string StrEmailAddress3;
    public string StrAnniversary;
    public string StrAssistant;
    public string StrBirthday;
    public string StrInterests;
    public string StrNickName;
    public string StrPager;
    public string StrNotesPlain;
    public string StrCategory;
    public string StrSpousesName;
    public string StrChildren;
    public string StrIMEmailAddress;
    public string StrNameSuffix;
    public string StrBusinessTitle;
    public string StrBusinessCity;
    public string StrBusinessState;
    public string StrBusinessCountry;
    public string StrBusinessCompany;
    public string StrBusinessDept;
    public string StrBusinessFax;
    public string StrBusinessHome;
    public string StrBusinessPhone;
    public string StrBusinessPhone2;
    public string StrBusinessStreetAddr;
    public string StrBusinessZip;
    public string StrCellPhone;
    public string StrHomeCity;
    public string StrHomeState;
    public string StrHomeCountry;
    public string StrHomeFax;
    public string StrHomePhone;
    public string StrHomePhone1;
    public string StrHomePhone2;
    public string StrHomeStreetAddr;
    public string StrHomeZip;
    public string StrHomeWebPage;
    public string StrCustomPhone;
    public string StrPrimaryPhone;

    public ContactProperties()
    {
      /// Initializes the Strings to Empty
      StrFirstName = string.Empty;
      StrLastName = string.Empty;
      StrMiddleName = string.Empty;
      StrTitle = string.Empty;
      StrEmailAddress1 = string.Empty;
      StrEmailAddress2 = string.Empty;
      StrEmailAddress3 = string.Empty;
      StrAnniversary = string.Empty;
      StrAssistant = string.Empty;
      StrBirthday = string.Empty;
      StrInterests = string.Empty;
      StrNickName = string.Empty;
      StrPager = string.Empty;
      StrNotesPlain = string.Empty;
      StrCategory = string.Empty;
      StrSpousesName = string.Empty;
      StrChildren = string.Empty;
      StrIMEmailAddress = string.Empty;
      StrNameSuffix = string.Empty;
      StrBusinessTitle = string.Empty;
      StrBusinessCity = string.Empty;
      StrBusinessState = string.Empty;
      StrBusinessCountry = string.Empty;
      StrBusinessCompany = string.Empty;
      StrBusinessDept = string.Empty;
      StrBusinessFax = string.Empty;
      StrBusinessHome = string.Empty;
      StrBusinessPhone = string.Empty;
      StrBusinessPhone2 = string.Empty;
      StrBusinessStreetAddr = string.Empty;
      StrBusinessZip = string.Empty;
      StrCellPhone = string.Empty;
      StrHomeCity = string.Empty;
      StrHomeState = string.Empty;
      StrHomeCountry = string.Empty;
      StrHomeFax = string.Empty;
      StrHomePhone = string.Empty;
      StrHomePhone1 = string.Empty;
      StrHomePhone2 = string.Empty;
      StrHomeStreetAddr = string.Empty;
      StrHomeZip = string.Empty;
      StrHomeWebPage = string.Empty;
      StrCustomPhone = string.Empty;
      StrPrimaryPhone = string.Empty;
    }
  }

  /// <summary>
  /// Dates, times and even the recurring flag are held as text, while reminder, all-day and
  /// no-end-date are real bools that start false, and duration and interval start at 0.
  /// </summary>
  public class CalendarProperties
  {
    public string StrRecStartDate;
    public string StrRecEndDate;
    public string StrCalStartTime;
    public string StrCalEndTime;
    public string StrSummary;
    public string StrDescPlainBody;
    public string StrLocation;
    public string StrCategoryList;
    public string StrSensitivity;
    public string StrAttendeeAddr;
    public string StrAttendeeName;
    public string StrAttendeeType;
    public string StrTimeZone;
    public string StrIsRecurring;
    public string StrDays;
    public string StrRecPattern;
    public string StrMonth;
    public string StrDayOfMonth;
    public string StrWeek;
    public string StrOccurrences;
    public string StrReminderMinB4Start;
    public string StrBusyStatus;
    public bool BReminderSet;
    public bool BAllDayEvent;
    public bool BNoEndDate;
    /// <summary>
    /// Both ints start at 0; a reader cannot tell a real zero from a value that was never set.
    /// </summary>
    public int IntDuration;
    public int IntInterval;

    public CalendarProperties()
    {
      StrRecStartDate = string.Empty;
      StrRecEndDate = string.Empty;
      StrCalStartTime = string.Empty;
      StrCalEndTime = string.Empty;
      StrSummary = string.Empty;
      StrDescPlainBody = string.Empty;
      StrLocation = string.Empty;
      StrCategoryList = string.Empty;
      StrSensitivity = string.Empty;
      StrAttendeeAddr = string.Empty;
      StrAttendeeName = string.Empty;
      StrAttendeeType = string.Empty;
      StrTimeZone = string.Empty;
      StrIsRecurring = string.Empty;
      StrDays = string.Empty;
      StrRecPattern = string.Empty;
      StrMonth = string.Empty;
      StrDayOfMonth = string.Empty;
      StrWeek = string.Empty;
      StrOccurrences = string.Empty;
      StrReminderMinB4Start = string.Empty;
      StrBusyStatus = string.Empty;
      BReminderSet = false;
      BAllDayEvent = false;
      BNoEndDate = false;
      IntDuration = 0;
      IntInterval = 0;
    }
  }

  /// <summary>
  /// Unlike CalendarProperties and RecProperties, this type keeps no-end-date, duration and
  /// interval as strings, so copying between them needs explicit conversion (for example
  /// bool.ToString gives "True", and int.Parse("") throws FormatException).
  /// </summary>
  public class TaskProperties
  {
    public string StrTaskName;
    public string StrNotePlain;
    public string StrNote;
    public string StrStartDate;
    public string StrCompletedDate;
    public string StrDueDate;
    public string StrStatus;
    public string StrPriority;
    public string StrReminder;
    public string StrAttendeeAddr;
    public string StrDays;
    public string StrRecPattern;
    public string StrMonth;
    public string StrDayOfMonth;
    public string StrWeek;
    public string StrRecStartDate;
    public string StrRecEndDate;
    public string StrCategory;
    public string StrNoEndDate;
    public string StrOccurrence;
    public string StrDuration;
    public string StrInterval;

    public TaskProperties()
    {
      StrTaskName = string.Empty;
      StrNotePlain = string.Empty;
      StrNote = string.Empty;
      StrStartDate = string.Empty;
      StrCompletedDate = string.Empty;
      StrDueDate = string.Empty;
      StrStatus = string.Empty;
      StrPriority = string.Empty;
      StrReminder = string.Empty;
      StrAttendeeAddr = string.Empty;
      StrDays = string.Empty;
      StrRecPattern = string.Empty;
      StrMonth = string.Empty;
      StrDayOfMonth = string.Empty;
      StrWeek = string.Empty;
      StrRecStartDate = string.Empty;
      StrRecEndDate = string.Empty;
      StrCategory = string.Empty;
      StrNoEndDate = string.Empty;
      StrOccurrence = string.Empty;
      StrDuration = string.Empty;
      StrInterval = string.Empty;
    }
  }

  /// <summary>
  /// The pattern names are mutable public statics rather than constants, so any assignment changes
  /// them for the whole process; string comparison with == is case-sensitive, so "absolute yearly"
  /// does not match AbsoluteYearly.
  /// </summary>
  public class RecPattern
  {
    static public string AbsoluteYearly;
    static public string RelativeYearly;
    static public string AbsoluteMonthly;
    static public string RelativeMonthly;
    static public string Weekly;
    static public string Daily;
    static RecPattern() // Sets the values for RecPattern members
    {
      AbsoluteYearly = "Absolute Yearly";
      RelativeYearly = "Relative Yearly";
      AbsoluteMonthly = "Absolute Monthly";
      RelativeMonthly = "Relative Monthly";
      Weekly = "Weekly";
      Daily = "Daily";
    }
  }

  /// <summary>
  /// Recurrence details mirror the calendar fields, with start and end dates as text, a real bool
  /// for no-end-date and ints for duration and interval, all blank, false or zero after
  /// construction.
  /// </summary>
  public class RecProperties
  {
    public string StrStartDate;
    public string StrEndDate;
    public string StrMonth;
    public string StrDayOfMonth;
    public string StrWeek;
    public string StrWeekDays;
    public string strWeekDaysNum;
    public string StrOccurrences;
    public string strWeek_day;
    public bool BNoEndDate;
    public int IntDuration;
    public int IntInterval;

    //Initializes the members' values
    public RecProperties()
    {
      StrStartDate = string.Empty;
      StrEndDate = string.Empty;
      StrMonth = string.Empty;
      StrDayOfMonth = string.Empty;
      StrWeek = string.Empty;
      StrWeekDays = string.Empty;
      strWeekDaysNum = string.Empty;
      StrOccurrences = string.Empty;
      strWeek_day = string.Empty;
      BNoEndDate = false;
      IntDuration = 0;
      IntInterval = 0;
    }
  }

  /// <summary>
  /// The text differs from some field names: StrCompleted holds "Complete" and StrOutOfOffice holds
  /// "OutOfOffice" with no spaces, so comparisons must use these exact values.
  /// </summary>
  public class Status
  {
    static public string StrCompleted;
    static public string StrFree;
    static public string StrTentative;
    static public string StrBusy;
    static public string StrOutOfOffice;
    static Status() // Sets the values for the Status members
    {
      StrCompleted = "Complete";
      StrFree = "Free";
      StrTentative = "Tentative";
      StrBusy = "Busy";
      StrOutOfOffice = "OutOfOffice";
    }
  }

  /// <summary>
  /// The three importance strings are set once by the static constructor and stay as assigned
  /// unless a caller overwrites these public fields.
  /// </summary>
  public class Importance
  {
    static public string StrHigh;
    static public string StrNormal;
    static public string StrLow;
    static Importance() // Sets the values for Importance members
    {
      StrHigh = "High";
      StrNormal = "Normal";
      StrLow = "Low";
    }
  }

  internal class Messages
  {
  }
}
