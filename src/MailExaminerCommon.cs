using System;
using System.Collections;

namespace TORTEZA.MailExaminerCommon
{
    /// <summary>
    /// SPLIT writes each mail as its own .eml file; Folder keeps the items in their folders.
    /// </summary>
    public enum Mode { SPLIT, Folder }

    /// <summary>
    /// Which attachments are read: all of them, none (ExcludeAll) or all but those whose extension
    /// appears in ExtToExclude (ExcludeSpecific).
    /// </summary>
    public class AttachFilterOptions
    {
        public bool ExcludeAll { get; set; }
        public bool ExcludeSpecific { get; set; }
        public string ExtToExclude { get; set; }
    }

    /// <summary>
    /// Date filter for mails (received date), appointments (start) and tasks (due date). An item
    /// passes when its date lies between m_dtFromDate and m_dtToDate, both included.
    /// </summary>
    public class ObjectFilterOptions
    {
        public bool bIsEmailFilter;
        public bool bIsCalFilter;
        public bool bIsTaskFilter;
        public DateTime m_dtFromDate = DateTime.MinValue;
        public DateTime m_dtToDate = DateTime.MaxValue;
    }

    /// <summary>
    /// Options for fetching items on demand. The defaults are Mode.SPLIT and no filters.
    /// </summary>
    public class GetParams
    {
        public Mode EnumMode { get; set; }
        public ObjectFilterOptions ObjectFilter { get; set; }
        public AttachFilterOptions AttachFilter { get; set; }
    }

    /// <summary>
    /// Options of a scan: m_ObjScanObjectList lists the TORTEZA.SysReader2Helper.MailItemType
    /// values to report.
    /// </summary>
    public class ScanParams
    {
        public int m_iNumOfThreadsInPool;
        public ArrayList m_ObjScanObjectList;
        public Mode m_objMode;
        public GetParams m_objGetParams;
    }
}
