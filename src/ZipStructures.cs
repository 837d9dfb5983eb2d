using System;
using System.Collections;
using System.IO;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using System.Runtime.InteropServices;

namespace TORTEZA.OLMReader
{
    #region ZipFileEntry structures
    [Serializable()]
    public class ZipFileEntry
    {        
        public string FileName;//Local file name
        public float CompressRatio;//Compression ratio
        public byte[] FileData;//File contents
        public ZipLocalHeader Header;//File head information
        public ZipCentralHeader CentralHeader;//Central catalog information

        public Boolean FileTooLarge;

        public long FilePosition;
    }

    [Serializable()]
    public class ZipLocalHeader
    {
        public int Signature;
        public short Version;//ZIP decompression version number
        public short GenPurposeFlag;//Bit flag, this does not write a record of matching encryption
        public short CompressionMethod;//Compression method
        public short LastModFileTime;//Record last modified using DOS format : time
        public short LastModFileDate;//Record last modified using DOS format : date
        public int Crc;//CRC-32 checksum of the uncompressed data record
        /// <summary>
        /// Both sizes are signed 32-bit, so entries of 2 GB or more read as negative; FileTooLarge
        /// on ZipFileEntry exists to flag such entries.
        /// </summary>
        public int CompressedSize;//The compressed size of data record
        public int UncompressedSize;//Before the compression data logging size
        public short FileNameLength;//File name length
        public short ExtraFieldLength;//Expanding fields length
        /// <summary>
        /// StartOffset and EndOffset are not read from the ZIP local header; they hold the byte
        /// range to extract, set by the reader.
        /// </summary>
        public long StartOffset; // start extract offset
        public long EndOffset; // end extract offset
    }

    [Serializable()]
    public class ZipCentralHeader
    {
        public int Signature;//0x02014b50
        public short VersionMade;//This version of the compiler ZIP specification
        public short VersionExtract;//Decompression to achieve the minimum version of the client ZIP Format
        public short GenPurposeBitFlag;//Bit flag, this does not write a record of matching encryption
        public short CompressionMethod;//Compression method
        public short LastModFileTime;//Record last modified using DOS format : time
        public short LastModFileDate;//Record last modified using DOS format : date
        public int Crc;//CRC-32 checksum of the uncompressed data record
        public int CompressedSize;//The compressed size of data record
        public int UncompressedSize;//Before the compression data logging size
        public short FileNameLength;//File name length
        public short ExtraFieldLength;//Expanding fields length
        public short FileCommentLength;//Documentation Fields length
        public short StartDiskNumber;//This zip file is being loaded
        public short InternalFileAttribute;//Internal file attribute field
        public int ExternalFileAttribute;//Extended file attribute field
        /// <summary>
        /// Offset is relative to the start of the archive, so seeking to it must not add any other
        /// base.
        /// </summary>
        public int OffSetLocalHeader;//Local file header relative offset
        public string FileName;//file name
    }

    [Serializable()]
    public class ZipEntryOffset
    {
        public long StartOffset;
        public long EndOffset;
        public string FileName;
        public bool isValidPK;
        public int int_compressed;
        public int int_uncompressed;

        /// <summary>
        /// Counters and isValidPK always start cleared; callers set them only after checking the
        /// entry's "PK" signature.
        /// </summary>
        public ZipEntryOffset(long p_oStartOffset, long p_oEndOffset)
        {
            isValidPK = false;
            int_compressed = 0;
            int_uncompressed = 0;

            StartOffset = p_oStartOffset;
            EndOffset = p_oEndOffset;
        }

        /// <summary>
        /// Same as the two-offset form but also records the entry name, which stays null in the
        /// other constructor.
        /// </summary>
        public ZipEntryOffset(string p_sfileName, long p_oStartOffset, long p_oEndOffset)
        {
            isValidPK = false;
            int_compressed = 0;
            int_uncompressed = 0;

            FileName = p_sfileName;
            StartOffset = p_oStartOffset;
            EndOffset = p_oEndOffset;
        }
    }

    public class ZIP_CONSTANT
    {
        /// <summary>
        /// Signatures are stored little-endian, so the bytes "PK\x03\x04" read as an Int32 give
        /// this value.
        /// </summary>
        public const int ZIP_LOCAL_HEADER = 0x04034b50; // 67324752;
        public const int ZIP_CENTRAL_HEADER = 0x02014b50; // 33639248;
        /// <summary>
        /// Kept as uint because a data descriptor signature is compared against unsigned reads;
        /// mixing it with the int constants needs a cast.
        /// </summary>
        public const uint ZIP_SPLIT_HEADER = 0x08074B50; // 134695760;
    }

    /// <summary>
    /// Field order and the 260 and 80 character sizes must match the native SHFILEINFO layout, or
    /// SHGetFileInfo writes past the marshalled strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct SHFILEINFO
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    internal class Win32
    {
        /// <summary>
        /// cbSizeFileInfo should be Marshal.SizeOf(typeof(SHFILEINFO)); CharSet.Auto picks the
        /// Unicode entry point on current Windows.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr SHGetFileInfo(string pszPath, uint dwFileAttributes, ref SHFILEINFO psfi, uint cbSizeFileInfo, uint uFlags);
    }

	/// <summary>
	/// Groups every mail, file name and path that shares one attachment; the three ArrayLists are
	/// meant to be kept in step by index.
	/// </summary>
	internal class AttachmentObject
    {
        internal ArrayList f_objMailObjects;
        internal ArrayList f_objFileNames;
        internal ArrayList f_objsEmailPaths;
        internal String f_sFileExtension;
        internal String f_sContentID;

        internal AttachmentObject()
        {
			f_objMailObjects = new ArrayList();
			f_objFileNames = new ArrayList();
			f_objsEmailPaths = new ArrayList();
			// Extension and content ID stay null until an attachment is seen, so readers must
			// check for null before use.
			f_sFileExtension = null;
			f_sContentID = null;
		}
	}

    [Serializable()]
    public class ObjectList
    {
        public TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry> m_objMailList;
        public TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry> m_objListCalendar;
        public TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry> m_objListContact;
        public TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry> m_objListTask;
        public TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry> m_objListNote;
        public FolderType folderType;

        /// <summary>
        /// All five dictionaries are always created here, so each list is empty rather than null
        /// for a new folder.
        /// </summary>
        public ObjectList()
        {
            m_objMailList = null;
            m_objListCalendar = null;
            m_objListContact = null;
            m_objListTask = null;
            m_objListNote = null;

            m_objMailList = new TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry>();
            m_objListCalendar = new TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry>();
            m_objListContact = new TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry>();
            m_objListTask = new TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry>();
            m_objListNote = new TORTEZA.SysReader2Helper.LeafNodeDictionary<string, ZipFileObjectEntry>();
        }

    }

    /// <summary>
    /// Pairs one archive stream with one entry for a worker; the stream is shared, so reads through
    /// it need the caller to serialise seeks.
    /// </summary>
    internal class QueueObject
    {
        internal FileStream f_objZipFile;
        internal ZipFileEntry f_objZipFileEntry;

        internal QueueObject(System.IO.FileStream p_zipFile, ZipFileEntry p_zipFileEntry)
        {
            f_objZipFile = p_zipFile;
            f_objZipFileEntry = p_zipFileEntry;
        }
    }

    public class ThreadData
    {
        internal int f_intThreadCnt;
        internal long StartOffset;
        /// <summary>
        /// Size of the byte range this thread scans, starting at StartOffset; e.g. start 1000 and
        /// size 500 cover bytes 1000 to 1499.
        /// </summary>
        internal long f_size;
        internal FileStream f_objFileStream;
        internal string f_strOLMFilePath;
        internal string f_strPathToSave;
        internal string f_strRootFolder;
        /// <summary>
        /// f_objFileStream is not set here; each thread opens or is given its own stream so
        /// parallel workers do not share a file position.
        /// </summary>
        internal ThreadData(long p_startOffset, long p_intSize, string p_strOLMFilePath,string pathToSave, string rootFolder, int threadCnt)
        {
            StartOffset = p_startOffset;
            f_size = p_intSize;
            f_strOLMFilePath = p_strOLMFilePath;
            f_strPathToSave = pathToSave;
            f_intThreadCnt = threadCnt;
            f_strRootFolder = rootFolder;
        }
    }
    #endregion ZipFileEntry structures
}
