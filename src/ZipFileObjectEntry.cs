/*
 * Serializable index record for one zip entry: where it sits in the archive, its own id, its
 * parent folder, and a table whose keys are the id strings of the items it holds.
 */
using System.Collections;
using TORTEZA.SysMessagingItems;


namespace TORTEZA.OLMReader
{
    [System.Serializable]
    public class ZipFileObjectEntry
    {
        public ZipFileObjectEntry() { }

        public ZipFileObjectEntry(ZipEntryOffset p_objOffset, object p_objId, FolderID p_objParentId, Hashtable p_objIdList)
        {
            this.m_objZipOffsetEntry = p_objOffset;
            this.m_objId = p_objId;
            this.m_objParentFolderId = p_objParentId;
            this.m_objIdList = p_objIdList;
        }
        public ZipEntryOffset m_objZipOffsetEntry;
        public object m_objId;
        public FolderID m_objParentFolderId;
        public Hashtable m_objIdList;
    }
}
