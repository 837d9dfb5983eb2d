using System;
using System.IO;

namespace TORTEZA.MemoryMappedFiles
{
    /// <summary>
    /// Read-only access to a file by offset, for the threads that search the archive.
    /// </summary>
    public class CFile : IDisposable
    {
        private string m_strFilePath;
        private FileStream m_objFileStream;

        public CFile(string p_strFilePath)
        {
            m_strFilePath = p_strFilePath;
        }

        /// <summary>
        /// Opens the file for reading, shared with other readers. False when it can't be opened.
        /// </summary>
        public bool OpenFile()
        {
            try
            {
                m_objFileStream = new FileStream(m_strFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Gives up to p_uiCount bytes from p_ulOffset, fewer near the end of the file. False when
        /// the offset lies at or past the end, or the file is not open.
        /// </summary>
        public bool ReadData(out byte[] p_bytData, ulong p_ulOffset, uint p_uiCount)
        {
            p_bytData = null;
            if (m_objFileStream == null || p_ulOffset >= (ulong)m_objFileStream.Length)
                return false;
            long lCount = Math.Min((long)p_uiCount, m_objFileStream.Length - (long)p_ulOffset);
            byte[] l_bytData = new byte[lCount];
            m_objFileStream.Position = (long)p_ulOffset;
            int iRead = 0;
            while (iRead < lCount)
            {
                int iChunk = m_objFileStream.Read(l_bytData, iRead, (int)lCount - iRead);
                if (iChunk <= 0)
                    break;
                iRead += iChunk;
            }
            if (iRead < lCount)
                Array.Resize(ref l_bytData, iRead);
            p_bytData = l_bytData;
            return true;
        }

        public void Dispose()
        {
            if (m_objFileStream != null)
                m_objFileStream.Dispose();
            m_objFileStream = null;
        }
    }
}
