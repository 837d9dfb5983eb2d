using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;

namespace TORTEZA.SysReader2Helper
{
    /// <summary>
    /// Item kinds of a scan. MIT_CALENDAR and MIT_TASK are aliases of Calender and Task.
    /// </summary>
    public enum MailItemType
    {
        EMAIL,
        Contact,
        Note,
        Calender,
        MIT_CALENDAR = Calender,
        Task,
        MIT_TASK = Task
    }

    /// <summary>
    /// The item kinds a scan reports.
    /// </summary>
    [Serializable]
    public class scanObject
    {
        public bool m_bMail;
        public bool m_bContact;
        public bool m_bCalendar;
        public bool m_bTask;
        public bool m_bNote;
    }

    /// <summary>
    /// The byte range [m_lStartChunk, m_lEndChunk) one scanning thread searches, and the event it
    /// sets when done.
    /// </summary>
    public class ThreadParams
    {
        public int m_iThreadContext;
        public long m_lTotalFileSize;
        public long m_lStartChunk;
        public long m_lEndChunk;
        public ManualResetEvent m_doneEvent;
    }

    /// <summary>
    /// Number of items a scan found in one folder.
    /// </summary>
    public class ClsFolderCompletion
    {
        public FolderID m_objFolderID;
        public uint m_uiFolderItemsCnt;
    }

    /// <summary>
    /// A serializable dictionary whose enumerator yields KeyValuePair values.
    /// </summary>
    [Serializable]
    public class LeafNodeDictionary<K, V>
    {
        private Dictionary<K, V> m_objDictionary = new Dictionary<K, V>();

        public int Count
        {
            get { return m_objDictionary.Count; }
        }

        public V this[K p_objKey]
        {
            get { return m_objDictionary[p_objKey]; }
        }

        public void Add(K p_objKey, V p_objValue)
        {
            m_objDictionary.Add(p_objKey, p_objValue);
        }

        public bool ContainsKey(K p_objKey)
        {
            return m_objDictionary.ContainsKey(p_objKey);
        }

        public SysToolsDictEnum<K, V> GetEnumerator()
        {
            return new SysToolsDictEnum<K, V>(m_objDictionary);
        }
    }

    /// <summary>
    /// Enumerator of a LeafNodeDictionary: Reset, then MoveNext and Current.
    /// </summary>
    public class SysToolsDictEnum<K, V>
    {
        private Dictionary<K, V> m_objDictionary;
        private IEnumerator<KeyValuePair<K, V>> m_objEnumerator;

        internal SysToolsDictEnum(Dictionary<K, V> p_objDictionary)
        {
            m_objDictionary = p_objDictionary;
            Reset();
        }

        public KeyValuePair<K, V> Current
        {
            get { return m_objEnumerator.Current; }
        }

        public void Reset()
        {
            m_objEnumerator = m_objDictionary.GetEnumerator();
        }

        public bool MoveNext()
        {
            return m_objEnumerator.MoveNext();
        }
    }

    public class SysReader2CommanMethods
    {
        /// <summary>
        /// Creates p_objScanObject with the flag of each MailItemType listed in p_objScanList set.
        /// </summary>
        public void GetScanObject(ArrayList p_objScanList, ref scanObject p_objScanObject)
        {
            p_objScanObject = new scanObject();
            if (p_objScanList == null)
                return;
            foreach (MailItemType l_objItemType in p_objScanList)
            {
                switch (l_objItemType)
                {
                    case MailItemType.EMAIL: p_objScanObject.m_bMail = true; break;
                    case MailItemType.Contact: p_objScanObject.m_bContact = true; break;
                    case MailItemType.Calender: p_objScanObject.m_bCalendar = true; break;
                    case MailItemType.Task: p_objScanObject.m_bTask = true; break;
                    case MailItemType.Note: p_objScanObject.m_bNote = true; break;
                }
            }
        }

        /// <summary>
        /// Sets p_bIsMatching to true when the item's date (mail: ReceivedDateTime, appointment:
        /// Start, task: DueDate) lies in the date range of the filter, both ends included.
        /// </summary>
        public void applyFilter(ref bool p_bIsMatching, GetParams p_objGetParams, object p_objItem, MailItemType p_objItemType)
        {
            p_bIsMatching = false;
            if (p_objGetParams == null || p_objGetParams.ObjectFilter == null || p_objItem == null)
                return;
            DateTime l_dtItemDate;
            switch (p_objItemType)
            {
                case MailItemType.EMAIL: l_dtItemDate = ((Mail)p_objItem).ReceivedDateTime; break;
                case MailItemType.Calender: l_dtItemDate = ((AppointmentItem)p_objItem).Start; break;
                case MailItemType.Task: l_dtItemDate = ((TaskItem)p_objItem).DueDate; break;
                default: return;
            }
            p_bIsMatching = l_dtItemDate >= p_objGetParams.ObjectFilter.m_dtFromDate
                            && l_dtItemDate <= p_objGetParams.ObjectFilter.m_dtToDate;
        }
    }
}
