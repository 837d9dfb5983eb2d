/*
 * Reads entries out of a ZIP-based mail archive and turns them into mail, folder, calendar, task,
 * contact and note items. IsPKMarkerFound and checkValidPK decide whether a byte position holds a
 * local file header worth keeping. DeQueueFileEntry is a consumer loop that takes queued
 * ZipEntryOffset records and passes them to Read_FileEntry, which dispatches on the entry name.
 * ReadMail indexes each message while scanning. ReadMail2 later rebuilds one message with its
 * attachments. Both parse through GetXmlData, which leaves the message's folder path in the shared
 * folderPath field that createMailItem is then given, so GetXmlData must run first on each
 * message.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Text;

using MailBee.Mime;
using TORTEZA.SysMessagingItems;
using TORTEZA.MessagingHelper;
using TORTEZA.SysReader2Helper;
using TORTEZA.Logger;
using TORTEZA.MailExaminerCommon;


namespace TORTEZA.OLMReader
{
    #region ZipFile Class

    /// <summary>
    /// Zip file implementation.
    /// </summary>
    public partial class ZipFile
    {
       #region IsPKMarkerFound
       //Function to identify valid header (zip data)
       private bool IsPKMarkerFound(ref byte[] p_bytMailData, ref int p_iIndex, ref bool isPkFound, ref long p_lOffset)
       {

           // Cleared first so a caller that reuses the flag never sees a value left over from an
           // earlier position.
           isPkFound = false;

           try
           {
               // Matches the four-byte ZIP local file header signature "PK\x03\x04" at p_iIndex.
               // If fewer than four bytes remain, the index read throws, the catch logs it and the
               // method returns false.
               if ((p_bytMailData[p_iIndex] == 0x50) && (p_bytMailData[p_iIndex + 1] == 0x4B) &&
                   (p_bytMailData[p_iIndex + 2] == 0x03) && (p_bytMailData[p_iIndex + 3] == 0x04))
               {
                   // isPkFound reports only that the signature bytes matched. The return value
                   // also depends on the version check or the name check below, so a caller can
                   // see isPkFound true while the result is false.
                   isPkFound = true;
                   // Bytes 4 and 5 of the header are compared with m_BytArrExtractVer. A match is
                   // accepted at once without reading the entry name.
                   if ((p_bytMailData[p_iIndex + 4] == m_BytArrExtractVer[0]) &&
                       (p_bytMailData[p_iIndex + 5] == m_BytArrExtractVer[1]))
                       return true;

                   // When the version does not match, the header is checked again by entry name.
                   // That check reopens the archive at p_lOffset, not at p_iIndex, so the caller
                   // must keep both pointing at the same header.
                   return checkValidPK(ref p_bytMailData, ref p_iIndex, ref p_lOffset);
               }
           }
           catch (Exception ee)
           {
               // Errors are logged and the method falls through to return false.
               m_objLogFile.LogError(" ", "IsPKMarkerFound()", ee.ToString());
           }

           // Reached when the signature does not match or when checking it threw.
           return false;
       }
       #endregion

       #region checkValidPK
       //Function to check if identified header is a PK header
       private bool checkValidPK(ref byte[] p_bytMailData, ref int p_iIndex, ref long p_lOffset)
       {
           // Result stays false unless the entry name read from the archive matches one of the
           // known name patterns.
           string l_strFileName = null, l_strHeaderFileName = null;
           bool boolRes = false;
           try
           {
               // The name is read from the archive file on disk at p_lOffset, not from the
               // in-memory buffer. A null name (read failure) passes through Path.GetFileName as
               // null and fails the empty test below.
               l_strFileName = init_ZipLocalHeader((int)p_lOffset);

               l_strHeaderFileName = System.IO.Path.GetFileName(l_strFileName);
               if (!string.IsNullOrEmpty(l_strHeaderFileName))
               {
                   // Because && binds tighter than ||, the trailing-slash exclusion applies only
                   // to the attachments test. For example, a name "com.microsoft.__Attachments/"
                   // is rejected, while any name starting with "message" is accepted whatever it
                   // ends with.
                   if (l_strHeaderFileName.StartsWith("__message_attachment__") ||
                      l_strHeaderFileName.StartsWith("message") ||
                      l_strHeaderFileName.Contains("com.microsoft.__Attachments") && !l_strHeaderFileName.EndsWith("/") ||
                      l_strHeaderFileName.Contains("Notes.xml") || l_strHeaderFileName.Contains("Contacts.xml") ||
                      l_strHeaderFileName.Contains("Calendar.xml") || l_strHeaderFileName.Contains("Tasks.xml") ||
                      l_strHeaderFileName.StartsWith("com.microsoft.__Messages"))
                   {
                       boolRes = true;

                   }
               }

           }
           catch (Exception ee)
           {
               m_objLogFile.LogError(CLASS_NAME, " ---> checkValidPK ", ee);
           }

           return boolRes;
       }
       #endregion

       #region init_ZipLocalHeader
       //Function to identify the file name from the PK header using offset 
       private string init_ZipLocalHeader(int startOffset)
       {
           // Opens a separate read-only FileStream on the archive for each call, so it does not
           // move the position of any stream the caller is holding.
           string METHOD_NAME = "initZipLocalHeader";
           byte[] tempArray = null;
           byte[] fileNameArray = null;
           FileStream tempInputStream = null;
           BinaryReader brTempReader = null;
           string fileName = null;
           int currentPosition;
           int iFileNameLength = 0;
           try
           {
               tempInputStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);

               tempInputStream.Position = startOffset;

               brTempReader = new BinaryReader(tempInputStream);
               // The fixed part of a local header is 30 bytes, so the entry name starts right
               // after these bytes and no seek is needed before reading it.
               tempArray = brTempReader.ReadBytes(30);

               try
               {
                   currentPosition = 26;
                   // The file name length is the little-endian 2-byte field at offset 26. It is
                   // read as signed Int16, so a length above 32767 comes out negative, the
                   // read below throws, and null is returned.
                   iFileNameLength = System.BitConverter.ToInt16(tempArray, currentPosition);
                   currentPosition += 2;
                   System.BitConverter.ToInt16(tempArray, currentPosition);
                   try
                   {
                       // Example: a length field of 0x0014 reads as 20, and the next 20 bytes are
                       // decoded as UTF-8 to give the entry name.
                       fileNameArray = brTempReader.ReadBytes(iFileNameLength);
                       fileName = Encoding.UTF8.GetString(fileNameArray);
                   }
                   catch (Exception ee)
                   {
                       m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ee);
                   }
                   finally
                   {
                       fileNameArray = null;
                   }
               }
               catch (Exception ee)
               {
                   m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ee);
               }
               finally
               {
                   // The stream is closed in the inner finally, so it is released even when
                   // reading the name fails.
                   if (tempInputStream != null)
                       tempInputStream.Close();
                   tempInputStream = null;
                   brTempReader = null;
                   tempArray = null;
                   METHOD_NAME = null;
                   fileNameArray = null;
               }
           }
           catch (Exception ee)
           {
               m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ee);
           }
           // Returns null whenever opening, seeking or reading failed. Callers treat null as "not
           // a wanted entry".
           return fileName;

       }
       #endregion
        #region dequeue offset
       //Thread for Dequeue operation
       private void DeQueueFileEntry()
       {
           // Runs as the consumer of m_objQueue. Every entry is read through the one FileStream
           // opened here, and Read_FileEntry and its callees seek that stream as needed.
           string METHOD_NAME = "DeQueueFileEntry";
           FileStream l_objZipFileStream = null;
           ZipEntryOffset l_objOffsetEntry = null;
           try
           {
               l_objZipFileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);
               // The first loop runs while m_breadQueue stays true, waiting when the queue is
               // empty. Once the flag is cleared, the second loop below drains whatever is still
               // queued.
               while (m_breadQueue)
               {
                   try
                   {
                       if (m_bStopProcess)
                       {
                           break;
                       }

                       // The queue is a non-generic collection whose items are cast to
                       // ZipEntryOffset. Entries whose isValidPK is false are dequeued and dropped
                       // without being read.
                       if (m_objQueue != null && m_objQueue.Count > 0)
                       {
                           l_objOffsetEntry = null;
                           l_objOffsetEntry = (ZipEntryOffset)m_objQueue.Dequeue();

                           if (l_objOffsetEntry != null)
                           {
                               if (l_objOffsetEntry.isValidPK)
                               {
                                   Read_FileEntry(l_objZipFileStream, l_objOffsetEntry);
                                   // Progress is how far through the archive this entry ends. For
                                   // example, EndOffset 5,000 in a 20,000-byte file gives 0.25,
                                   // which reports 25. A result of 0 or above 100 is not reported.
                                   float l_flPr = (float)l_objOffsetEntry.EndOffset / l_objZipFileStream.Length;
                                   int l_iProgress = (int)(l_flPr * 100);
                                   if (l_iProgress > 0 && l_iProgress <= 100)
                                   {
                                       if (progressUpdate != null)
                                           progressUpdate(l_iProgress);
                                   }
                                   l_objOffsetEntry = null;
                               }
                           }
                           l_objOffsetEntry = null;
                       }
                       else
                       {
                           // Blocks until a producer signals that more entries are queued. The
                           // event is then reset so the next empty queue blocks again.
                           m_objDequeueWaitEvent.WaitOne();
                           m_objDequeueWaitEvent.Reset();
                       }
                   }
                   catch (Exception ee)
                   {
                       m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[1st while loop] :: ", ee);
                       if (l_objOffsetEntry.FileName != null)
                           m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, "File Name::" + l_objOffsetEntry.FileName);

                   }


               }
               // Drain phase: no waiting here. It stops when the queue is empty or when
               // m_bStopProcess is set.
               if (m_objQueue != null && m_objQueue.Count > 0)
               {
                   while (m_objQueue.Count > 0)
                   {
                       try
                       {
                           if (m_bStopProcess)
                           {
                               break;
                           }
                           l_objOffsetEntry = null;
                           l_objOffsetEntry = (ZipEntryOffset)m_objQueue.Dequeue();
                           if (l_objOffsetEntry != null)
                           {
                               if (l_objOffsetEntry.isValidPK)
                               {
                                   Read_FileEntry(l_objZipFileStream, l_objOffsetEntry);
                                   float l_flPr = (float)l_objOffsetEntry.EndOffset / l_objZipFileStream.Length;
                                   int l_iProgress = (int)(l_flPr * 100);
                                   if (l_iProgress > 0 && l_iProgress <= 100)
                                   {
                                       if (progressUpdate != null)
                                           progressUpdate(l_iProgress);
                                   }
                                   l_objOffsetEntry = null;
                               }
                           }
                           l_objOffsetEntry = null;
                       }
                       catch (Exception ee)
                       {
                           m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[2nd while loop]", ee);
                           if (l_objOffsetEntry.FileName != null)
                               m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, "File Name::" + l_objOffsetEntry.FileName);
                       }
                   }

               }
               m_objLogFile.LogInformation("-------------- Migration Stop Time ----------- ::" + System.DateTime.Now.ToString());


           }
           catch (Exception ee)
           {
               m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main Method]", ee);
           }
           finally
           {
               // A final 100 is reported unless processing was stopped, including when the main
               // body ended with a logged exception.
               if (progressUpdate != null)
                   if (!m_bStopProcess)
                       progressUpdate(100);

               if (l_objZipFileStream != null)
                   l_objZipFileStream.Close();
               l_objZipFileStream = null;
               l_objOffsetEntry = null;
               METHOD_NAME = null;
               // m_objDequeueEvent signals that this consumer has finished. It is set in finally,
               // so waiters are released on error too.
               m_objDequeueEvent.Set();
               // Left reset so a later run of this loop starts by waiting rather than passing
               // straight through.
               m_objDequeueWaitEvent.Reset();

           }
       }

       #endregion

        #region SetLocalHeader
        //Function to initialize currect Zip Local Header
        private void SetLocalHeader(ref ZipEntryOffset p_objOffsetEntry)
        {
            string METHOD_NAME = "SetLocalHeader";
            ZipLocalHeader l_objZipLocalHeader = null;
            try
            {
                // The ZipLocalHeader instance lives only for this call. Any exception from the
                // overload is logged and swallowed, so Read_FileEntry goes on to use the entry as
                // it is.
                l_objZipLocalHeader = new ZipLocalHeader();

                init_ZipLocalHeader(ref p_objOffsetEntry, ref l_objZipLocalHeader);
            }
            catch (Exception ee)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ SetLocalHeader]", ee);
            }
            finally
            {
                l_objZipLocalHeader = null;
            }
        }
        #endregion

        #region Read_FileEntry
        /// <summary>
        /// Reads the file entry
        /// </summary>
        /// <param name="p_objZipFileStream"></param>
        /// <param name="p_objOffsetEntry"></param>
        private void Read_FileEntry(FileStream p_objZipFileStream, ZipEntryOffset p_objOffsetEntry)
        {
            string METHOD_NAME = "Read_FileEntry";
            string l_strFileName = null;
            try
            {
                // Checked before any work so a stop request skips the entry entirely.
                if (m_bStopProcess)
                    return;

                if (p_objOffsetEntry != null)
                {
                    try
                    {
                        SetLocalHeader(ref p_objOffsetEntry);

                        // ReplaceSpecialChar is applied only to the copy used for the message
                        // test. The branches below test the unmodified FileName.
                        l_strFileName = ReplaceSpecialChar(p_objOffsetEntry.FileName);

                        // Only the last path segment is tested here, so a message entry is
                        // recognised by its own name wherever its folder sits.
                        if (Path.GetFileName(l_strFileName).StartsWith("__message_attachment__") || Path.GetFileName(l_strFileName).StartsWith("message"))
                        {
                            try
                            {
                                if (m_objScanObject.m_bMail)
                                    ReadMail(p_objZipFileStream, p_objOffsetEntry);
                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ In __message_attachment__]", ee);
                            }
                        }


                        else if (p_objOffsetEntry.FileName.Contains("com.microsoft.__Attachments") && (!p_objOffsetEntry.FileName.EndsWith("/")))
                        {
                            try
                            {

                                // Attachment entries are not read now. They are recorded against
                                // their file name so a later read of the owning message can find
                                // them.
                                if (m_objScanObject.m_bMail)
                                    m_objAttachmentEntries.Add(p_objOffsetEntry, p_objOffsetEntry.FileName);
                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ In com.microsoft.__Attachments]", ee);
                            }
                        }

                        else if (p_objOffsetEntry.FileName.Contains("Calendar.xml"))
                        {
                            try
                            {
                                if (m_objScanObject.m_bCalendar)
                                {
                                    // Calendar, task and contact entries pass their entry through
                                    // a field rather than a parameter. The field is set before the
                                    // Create call and cleared after it, so the Create methods only
                                    // see it during this call.
                                    m_objCalendarXML = p_objOffsetEntry;
                                    CreateCalendars(p_objZipFileStream);
                                    m_objCalendarXML = null;
                                }
                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ In Calendar.xml]", ee);
                            }
                        }
                        else if (p_objOffsetEntry.FileName.Contains("Tasks.xml"))
                        {
                            try
                            {

                                if (m_objScanObject.m_bTask)
                                {
                                    m_objTaskXML = p_objOffsetEntry;
                                    CreateTasks(p_objZipFileStream);
                                    m_objTaskXML = null;
                                }
                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ In Tasks.xml]", ee);
                            }
                        }
                        else if (p_objOffsetEntry.FileName.Contains("Contacts.xml"))
                        {
                            try
                            {
                                if (m_objScanObject.m_bContact)
                                {
                                    m_objContactXML = p_objOffsetEntry;
                                    CreateContacts(p_objZipFileStream);
                                    m_objContactXML = null;
                                }
                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ In Contacts.xml]", ee);
                            }
                        }
                        else if (p_objOffsetEntry.FileName.Contains("Notes.xml"))
                        {
                            try
                            {
                                // Branches are tried in order and the first Contains match wins.
                                // For example, a name under "com.microsoft.__Attachments" that
                                // also contains "Calendar.xml" is stored as an attachment and
                                // never parsed as a calendar.
                                if (m_objScanObject.m_bNote)
                                {
                                    createNote(p_objZipFileStream, p_objOffsetEntry);
                                }

                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[ In Notes.xml]", ee);
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        // Failures on attachment entries are not logged at this level; failures on
                        // other entries are logged with the entry name.
                        if (!p_objOffsetEntry.FileName.Contains("com.microsoft.__Attachments"))
                        {
                            m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Searching for object type]", ee + p_objOffsetEntry.FileName);
                        }
                    }
                }
                p_objZipFileStream = null;
                p_objOffsetEntry = null;
                l_strFileName = null;
            }
            catch (Exception ee)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main Method]", ee);
            }
            METHOD_NAME = null;
            l_strFileName = null;
        }
        #endregion

        #region GetXmlData
        private bool GetXmlData(FileStream p_objZipFileStream, ZipEntryOffset p_oOffsetEntry,
            ref XmlDocument p_oXmlDoc, ref string p_sFolderPath)
        {
            // Returns true only when the entry's bytes load as XML and the folder path can be
            // derived from the entry name. On true, the folder path is written both to
            // p_sFolderPath and to the folderPath field.
            string METHOD_NAME = "GetXmlData";
            string sXmlData = string.Empty;
            BinaryReader br = null;
            byte[] b = null;
            bool bRet = false;
            try
            {
                if (m_bStopProcess)
                    return false;
                // Reads the raw bytes between StartOffset and EndOffset. The length is cast to
                // int, so a range above int.MaxValue bytes does not fit.
                p_objZipFileStream.Seek(p_oOffsetEntry.StartOffset, SeekOrigin.Begin);
                br = new BinaryReader(p_objZipFileStream);
                b = br.ReadBytes((int)(p_oOffsetEntry.EndOffset - p_oOffsetEntry.StartOffset));


                // A compressed size below the uncompressed size is treated as deflated data and
                // inflated. Zero, equal or larger compressed sizes are decoded as stored bytes.
                if (p_oOffsetEntry.int_compressed > 0)
                {
                    if (p_oOffsetEntry.int_compressed < p_oOffsetEntry.int_uncompressed)
                    {
                        // deflate cannot expand data by more than 1032:1
                        if (p_oOffsetEntry.int_uncompressed > (long)b.Length * 1032)
                        {
                            m_intErrorCount++;
                            m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Uncompressed size]", "File Name::" + p_oOffsetEntry.FileName);
                            return false;
                        }

                        // The output buffer is sized from the declared uncompressed size, and
                        // destlen tells uncompress how much room it has.
                        byte[] dest = new byte[p_oOffsetEntry.int_uncompressed];
                        int destlen = dest.Length;

                        uncompress(dest, ref destlen, b, b.Length);
                        sXmlData = Encoding.UTF8.GetString(dest);

                        b = null;
                        dest = null;
                    }
                    else
                    {
                        // Reached when the compressed size is not smaller than the uncompressed
                        // size, so the bytes are taken as they are.
                        sXmlData = Encoding.UTF8.GetString(b);
                    }

                }
                else
                    sXmlData = Encoding.UTF8.GetString(b);

                // Up to three loads are tried, each on a more altered string. The first one that
                // parses wins, and only the third failure returns false.
                try
                {
                    p_oXmlDoc.LoadXml(sXmlData);
                }
                catch (Exception ee)
                {
                    try
                    {
                        // As for notes and tasks, only the retry turns every "]>" into "]/>".
                        sXmlData = sXmlData.Replace("]>", "]/>");
                        p_oXmlDoc.LoadXml(sXmlData);
                    }
                    catch (Exception e)
                    {
                        try
                        {
                            // The last attempt strips the ZIP central directory signature followed
                            // by '-' from the text before loading again.
                            sXmlData = sXmlData.Replace("PK\x01\x02-", "");
                            p_oXmlDoc.LoadXml(sXmlData);
                        }
                        catch (Exception exp)
                        {
                            m_intErrorCount++;
                            m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Load XML]", e);
                            bRet = false;
                            return bRet;
                        }
                    }

                }
                bRet = true;

                // Everything before the "com.microsoft.__Messages" marker is kept as the archive
                // prefix. If the marker is missing, IndexOf gives -1, Substring throws, and the
                // catch returns false.
                string strArchivePrefix = p_oOffsetEntry.FileName.Substring(0, p_oOffsetEntry.FileName.IndexOf(@"com.microsoft.__Messages"));
                // The marker is 24 characters, so +25 skips it and the separator after it. For
                // example, "A/com.microsoft.__Messages/Inbox/message_1.xml" leaves
                // "Inbox/message_1.xml", whose directory is "Inbox".
                folderPath = Path.GetDirectoryName(ReplaceSpecialChar(p_oOffsetEntry.FileName).Substring(p_oOffsetEntry.FileName.IndexOf(@"com.microsoft.__Messages") + 25, p_oOffsetEntry.FileName.Length - (p_oOffsetEntry.FileName.IndexOf(@"com.microsoft.__Messages") + 25)));

                folderPath = strArchivePrefix + folderPath;
                // With the example above, the result is "A/" + "Inbox" = "A/Inbox".
                p_sFolderPath = folderPath;
                bRet = true;
            }
            catch (Exception ee)
            {
                // bRet may already be true from the XML load, so it is set back to false here when
                // the folder path step fails.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Load XML]", ee);
                bRet = false;
            }
            finally
            {
                sXmlData = null;
                br = null;
                b = null;
            }
            return bRet;
        }
        #endregion

        #region ReadMail
        /// <summary>
        ///  Read Email item.
        /// </summary>
        /// <param name="p_objOffsetEntry"></param>
        public void ReadMail(FileStream p_objZipFileStream, ZipEntryOffset p_oOffsetEntry)
        {
            string METHOD_NAME = "ReadMail";
            XmlDocument l_oXmlDoc = new XmlDocument();
            MailID l_objMailID = null;
            ZipFileObjectEntry l_oZipFileObjectEntry = null;
            Mail l_oMail = new Mail();
            ObjectList l_objList = null;
            string l_sFolderPath = null;
            FolderID l_objParentPathID = null, l_objFolderID = null;
            string l_strUniqueID = null;

            ArrayList l_objAttachmentPaths = null;
            MailMessage l_oMailMessage = null;
            MailManipulator l_objMailManipulator = null;
            try
            {
                // Called from Read_FileEntry during the scan. It records where the message lives
                // and raises mailFoundHandler, but keeps nothing of the parsed body after it
                // returns.
                if (m_bStopProcess)
                    return;

                // This call also sets the shared folderPath field that createMailItem receives
                // below.
                bool bReadEmail = GetXmlData(p_objZipFileStream, p_oOffsetEntry, ref l_oXmlDoc, ref l_sFolderPath);
                if (!bReadEmail)
                    return;

                l_oMail.m_objIPMClassType = IPMClassType.IPM_NOTE_MAIL;
                l_oMailMessage = new MailBee.Mime.MailMessage();

                l_objAttachmentPaths = new ArrayList();

                // FindFolder splits paths on '/', so any backslashes are turned into '/' first.
                if (l_sFolderPath.Contains("\\"))
                    l_sFolderPath = l_sFolderPath.Replace("\\", "/");

                // Creates the folder and any missing parents if the path is new. A null result
                // makes the MailID line below throw into the outer catch.
                l_objFolderID = FindFolder(l_sFolderPath, ref l_objParentPathID, FolderType.EMAIL);
                // Each call makes a new GUID, so the same message scanned twice gets two different
                // ids.
                l_strUniqueID = Guid.NewGuid().ToString();
                l_objMailID = new MailID(m_objMailbox.m_objMailboxID.m_strReaderID,
                                         m_objMailbox.m_objMailboxID.m_strMailboxID,
                                         l_objFolderID.m_strFolderID, l_strUniqueID);
                l_strUniqueID = null;
                l_oMail.m_objMailID = l_objMailID;

                // Display path form: for mailbox "Box" and folderPath "A\Inbox" this gives
                // "\\Box\A\Inbox\".
                l_oMail.m_strFolderPath = "\\\\" + m_objMailbox.m_strMailboxName +
                                          "\\" + folderPath + "\\";

                // createMailItem receives the folderPath field set by GetXmlData, not
                // l_sFolderPath.
                l_oMailMessage = createMailItem(l_oXmlDoc, folderPath, p_objZipFileStream, ref l_oMail, ref l_objAttachmentPaths
                    ,
                                                l_objMailID,

                                               m_objScanParams.m_objMode);
                l_objMailManipulator = new MailManipulator();
                
                    // The MD5 is taken after createMailItem has filled the mail item.
                    if (l_oMail != null)
                        l_oMail.MD5 = l_objMailManipulator.GetMD5Value(l_oMail);

                l_objAttachmentPaths = null;

                string l_strFileName = null;

                // Each EML file gets a GUID name under m_sPathToSave, so repeated runs do not
                // overwrite each other.
                l_strFileName = m_sPathToSave + "\\" + Guid.NewGuid().ToString() + ".eml";
                l_oMail.Size = l_oMailMessage.Size;
                l_oMail.TransportMessageHeader = l_oMailMessage.RawHeader;
                m_objScanParams.m_objMode = Mode.SPLIT;
                if (m_objScanParams.m_objMode.Equals(Mode.SPLIT))
                {
                    l_objMailManipulator.convertEmailItemToEml(ref l_oMail, l_strFileName, m_sPathToSave);
                    l_oMail.m_strEMLFilePath = l_strFileName;
                }
                // Keeps the offset record, not the parsed mail, so ReadMail2 can re-read the
                // message from the archive later.
                l_oZipFileObjectEntry = new ZipFileObjectEntry(p_oOffsetEntry, l_oMail.m_objMailID, l_objFolderID, null);

                // Messages are grouped by folder id. The first message in a folder creates its
                // ObjectList, marked as an email folder.
                if (m_objFolderWiseList.ContainsKey(l_objFolderID.m_strFolderID))
                {
                    m_objFolderWiseList[l_objFolderID.m_strFolderID].m_objMailList.Add(l_objMailID.m_strMailID, l_oZipFileObjectEntry);
                }
                else
                {
                    l_objList = new ObjectList();
                    l_objList.folderType = FolderType.EMAIL;
                    l_objList.m_objMailList.Add(l_objMailID.m_strMailID, l_oZipFileObjectEntry);
                    m_objFolderWiseList.Add(l_objFolderID.m_strFolderID, l_objList);
                    l_objList = null;
                }
                // The handler is raised only after the entry has been registered in
                // m_objFolderWiseList.
                if (mailFoundHandler != null)
                    mailFoundHandler(l_oMail);
            }
            catch (Exception ee)
            {
                m_intErrorCount++;
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main method]", ee);
            }
            finally
            {
                // The MailMessage is disposed on every path, and the shared folderPath field is
                // cleared, so the next message starts without a leftover path.
                if (l_oMailMessage != null)
                {
                    l_oMailMessage.Dispose();
                }

                l_oXmlDoc = null;
                l_objMailID = null;
                l_oZipFileObjectEntry = null;
                p_objZipFileStream = null;
                l_objParentPathID = null;
                METHOD_NAME = null;
                l_sFolderPath = null;
                l_oMail.HTMLBody = null;
                l_oMail.Attachments = null;
                l_oMail = null;
                folderPath = null;

                l_oMailMessage = null;
                l_objFolderID = null;
                l_objMailManipulator = null;
            }
        }
        #endregion

        #region ReadMail2
        /// <summary>
        /// Read Email item.
        /// </summary>
        /// <param name="p_oMail"></param>
        /// <returns></returns>
        private Mail ReadMail2(ZipFileObjectEntry p_objZipFileObject, GetParams p_oGetParams)
        {
            string METHOD_NAME = "ReadMail2";
            string l_sFolderPath = string.Empty;
            XmlDocument l_oXmlDoc = new XmlDocument();
            FileStream l_objZipFileStream = null;
            ArrayList l_oAttachmentPathList = null;
            FileStream l_objAttachmentStream = null;
            AttachmentEntry l_oAttachmentEntry = null;
            TORTEZA.SysMessagingItems.Attachment l_oAttachment = null;
            Mail l_oMail = new Mail();
            char[] c = null;
            MailMessage l_oMailMessage = null;
            string saveEMLPath = null;
            try
            {
                // Rebuilds one message from its stored offset entry. It returns null when stopped,
                // when the XML cannot be read, or when a filter rejects the mail. After any other
                // exception, the partly built mail is still returned.
                if (m_bStopProcess)
                    return null;

                // Opens its own read-only stream, so it does not share a position with the scan's
                // stream.
                l_objZipFileStream = new FileStream(FileName, FileMode.Open, FileAccess.Read);

                string l_strFolderPath = null;
                bool bReadEmail = GetXmlData(l_objZipFileStream, p_objZipFileObject.m_objZipOffsetEntry, ref l_oXmlDoc, ref l_strFolderPath);
                if (!bReadEmail)
                    return null;

                l_oMail.m_objIPMClassType = IPMClassType.IPM_NOTE_MAIL;
                l_oMail.Attachments = new ArrayList();
                l_oMailMessage = new MailBee.Mime.MailMessage();

                l_oAttachmentPathList = new ArrayList();

                // SPLIT is the default when no parameters are given. Otherwise the caller's
                // EnumMode decides whether files are written.
                Mode l_eMode = Mode.SPLIT;
                if (p_oGetParams != null)
                    l_eMode = p_oGetParams.EnumMode;

                // Uses the folder path returned by GetXmlData for this entry, in the same
                // "\\mailbox\path\" form used by ReadMail.
                l_oMail.m_strFolderPath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" + l_strFolderPath + "\\";


                // createMailItem fills l_oAttachmentPathList with the archive names of this
                // message's attachments, and those names drive the loop below.
                l_oMailMessage = createMailItem(l_oXmlDoc, folderPath, l_objZipFileStream, ref l_oMail, ref l_oAttachmentPathList,
                    (MailID)p_objZipFileObject.m_objId,

                    l_eMode);
                // The filter is applied before any attachment is read, so rejected mails cost no
                // attachment I/O.
                if (p_oGetParams != null && p_oGetParams.ObjectFilter != null)
                {
                    if (p_oGetParams.ObjectFilter.bIsEmailFilter)
                    {
                        bool bIsMatching = false;
                        SysReader2CommanMethods scm = new SysReader2CommanMethods();
                        scm.applyFilter(ref bIsMatching, p_oGetParams, l_oMail, MailItemType.EMAIL);
                        scm = null;
                        if (!bIsMatching)
                        {
                            l_oMail = null;
                            return null;
                        }
                    }
                }

                if (m_bStopProcess)
                    return null;

                // For each attachment name, m_objAttachmentsList is scanned until an entry with
                // the same archive file name is found. The break after handling it stops the scan
                // at the first match, and a name with no match is skipped.
                foreach (string strAttachName in l_oAttachmentPathList)
                {
                    try
                    {
                        #region find the attachment entry
                        // Reset rewinds the enumerator before the scan, so every attachment name
                        // is compared against the whole list from the start.
                        SysToolsDictEnum<string, AttachmentEntry> l_objAttachmentEnum = m_objAttachmentsList.GetEnumerator();
                        l_objAttachmentEnum.Reset();
                        while (l_objAttachmentEnum.MoveNext())
                        {
                            KeyValuePair<string, AttachmentEntry> item = l_objAttachmentEnum.Current;
                            l_oAttachmentEntry = item.Value;

                            if (l_oAttachmentEntry.m_objOffsetEntry.FileName.Equals(strAttachName))
                            {

                                l_oAttachment = new TORTEZA.SysMessagingItems.Attachment();

                                ReadAttachment(l_oAttachmentEntry, ref l_oAttachment, p_oGetParams);

                                #region readAttchmentsOfEmbeddedEmailsAndMails
                                
                                try
                                {
                                    // Attachments with an .eml or .msg extension are themselves
                                    // messages and are processed further. Failures in that step
                                    // are ignored and the attachment is still added.
                                    if (l_oAttachment.Extension.ToLower().Equals(".eml") || l_oAttachment.Extension.ToLower().Equals(".msg"))
                                    {
                                        processEmbeddedAttachment(ref l_oAttachment, l_oMail.m_strFolderPath);
                                    }
                                }
                                catch (Exception ee1)
                                {


                                }
                                #endregion
                                // The attachment takes the id of its AttachmentEntry, so it can be
                                // matched back to that entry.
                                l_oAttachment.Attachment_ID = l_oAttachmentEntry.m_objId;
                                l_oMail.Attachments.Add(l_oAttachment);
                                saveEMLPath = null;
                                try
                                {
                                    if (l_eMode.Equals(Mode.SPLIT))
                                    {
                                        if (l_oAttachment.AsArray != null)
                                        {
                                            saveEMLPath = m_sPathToSave;
                                            string l_strAttachmentName = l_oAttachmentEntry.m_strFileName;

                                            // Each invalid file name character is replaced with
                                            // '_'. For example, "a:b?.txt" becomes "a_b_.txt".
                                            c = Path.GetInvalidFileNameChars();
                                            foreach (char invalidChar in c)
                                            {
                                                l_strAttachmentName = l_strAttachmentName.Replace(invalidChar, '_');
                                            }

                                            saveEMLPath = saveEMLPath + "\\" + l_strAttachmentName;

                                            // FileMode.Create overwrites an existing file of the
                                            // same name in m_sPathToSave.
                                            l_objAttachmentStream = new FileStream(saveEMLPath, FileMode.Create);

                                            l_objAttachmentStream.Write(l_oAttachment.AsArray, 0, l_oAttachment.AsArray.Length);
                                            l_objAttachmentStream.Close();
                                            // The file is added to the MailMessage while it exists
                                            // on disk and is deleted straight after.
                                            l_oMailMessage.Attachments.Add(saveEMLPath);

                                            #region delete attchament file
                                            try
                                            {
                                                File.Delete(saveEMLPath);
                                            }
                                            catch (Exception ee1)
                                            {
                                                File.Delete(saveEMLPath);
                                            }
                                            #endregion
                                            l_strAttachmentName = null;
                                        }
                                    }
                                }
                                catch (Exception ee)
                                {
                                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Adding attachment ]" + saveEMLPath, ee);
                                }
                                saveEMLPath = null;
                                break;
                            }
                        }
                        #endregion
                    }
                    catch (Exception ee2)
                    {
                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[For Loop]", ee2);
                    }
                    finally
                    {
                        if (l_objAttachmentStream != null)
                            l_objAttachmentStream.Close();
                        l_objAttachmentStream = null;
                        l_oAttachmentEntry = null;
                        l_oAttachmentPathList = null;

                    }
                }

                MailManipulator l_objMailManipulator = new MailManipulator();
                // In SPLIT mode the mail is written to a new GUID-named EML file, and its size and
                // header come from the MailMessage built here.
                if (l_eMode.Equals(Mode.SPLIT))
                {
                    string l_strEMLFilePath = null;
                    l_strEMLFilePath = m_sPathToSave + "\\" + Guid.NewGuid().ToString() + ".eml";
                    l_oMail.m_strEMLFilePath = l_strEMLFilePath;
                    l_objMailManipulator.convertEmailItemToEml(ref l_oMail, l_strEMLFilePath, m_sPathToSave);
                    l_oMail.Size = l_oMailMessage.Size;
                    l_oMail.TransportMessageHeader = l_oMailMessage.RawHeader;
                    l_strEMLFilePath = null;
                }
                folderPath = null;
                // The MD5 is computed last, after attachments and EML fields have been set.
                if (l_oMail != null)
                    l_oMail.MD5 = l_objMailManipulator.GetMD5Value(l_oMail);
                l_objMailManipulator = null;
            }
            catch (Exception ee)
            {
                m_intErrorCount++;
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ee);

            }
            finally
            {
                // The archive stream and the MailMessage are released on every path.
                if (l_objZipFileStream != null)
                    l_objZipFileStream.Close();
                if (l_oMailMessage != null)
                    l_oMailMessage.Dispose();

                l_oMailMessage = null;
                l_objZipFileStream = null;
                l_sFolderPath = null;
                l_oXmlDoc = null;
                c = null;
                l_oAttachmentPathList = null;
                l_objAttachmentStream = null;
                l_oAttachmentEntry = null;
                l_oAttachment = null;
                METHOD_NAME = null;
            }
            // Reaches here with null for the early exits and the filter miss. After a logged
            // exception it returns the mail as far as it was built.
            return l_oMail;
        }
        #endregion

        #region FolderFound
        //Function to set  new found folders in folder list
        private FolderID FindFolder(string p_strFolderPath, ref FolderID p_objParentFolderID, FolderType p_objFolderType)
        {
            string METHOD_NAME = "FolderFound";
            FolderID l_objFolderID = null;
            bool isPreExisted = false;
            Folder l_objFolder = null;
            try
            {
                // An empty or null path returns null at once. The recursion below relies on this
                // to stop at the top-level folder.
                if (!string.IsNullOrEmpty(p_strFolderPath))
                {
                    #region code to chk if duplicate folders
                    try
                    {
                        // Existing folders are found by comparing display paths. For mailbox "Box"
                        // and path "Inbox/Sub", the string compared is "\\Box\Inbox\Sub\".
                        SysToolsDictEnum<string, Folder> l_objFolderEnum = m_objFolderList.GetEnumerator();
                        l_objFolderEnum.Reset();
                        while (l_objFolderEnum.MoveNext())
                        {
                            try
                            {
                                KeyValuePair<string, Folder> item = l_objFolderEnum.Current;
                                Folder l_objTempFolderID = item.Value;
                                string l_strFolderPath = p_strFolderPath;
                                if (l_strFolderPath.Contains(@"/"))
                                    l_strFolderPath = l_strFolderPath.Replace(@"/", "\\");

                                l_strFolderPath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" +
                                                  l_strFolderPath + "\\";

                                if (l_objTempFolderID.m_folderPath.Equals(l_strFolderPath))
                                {
                                    isPreExisted = true;
                                    l_objFolderID = l_objTempFolderID.m_objFolderID;
                                    break;
                                }
                            }
                            catch (Exception ee)
                            {
                                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Inside While loop]", ee);
                            }
                        }
                    }
                    catch (Exception ee)
                    {
                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Outside while loop]", ee);
                    }

                    #endregion

                    #region  If not pre existing

                    // The parent is the part before the last '/'. For example, "Inbox/Sub" has
                    // parent "Inbox", and "Inbox" has none, so the parent is null.
                    if (!isPreExisted)
                    {
                        int lastindex = -1;
                        string l_strParentPath = null;
                        if (p_strFolderPath.Contains("/"))
                            lastindex = p_strFolderPath.LastIndexOf("/");
                        if (lastindex != -1)
                            l_strParentPath = p_strFolderPath.Substring(0, (lastindex));


                        // Parents are resolved or created first, so for "Inbox/Sub" the "Inbox"
                        // folder exists and has been announced before "Sub" is created.
                        FolderID parentFolderID = FindFolder(l_strParentPath, ref p_objParentFolderID, p_objFolderType);
                        p_objParentFolderID = parentFolderID;
                        // Each new folder gets a GUID id. The lookup above is what keeps the same
                        // path from being created twice.
                        string sTempFolderID = Guid.NewGuid().ToString();
                        l_objFolderID = new FolderID(
                                                m_objMailbox.m_objMailboxID.m_strReaderID,
                                                m_objMailbox.m_objMailboxID.m_strMailboxID, sTempFolderID, p_objFolderType);


                        int index = -1;
                        string l_strFolderName = null;
                        try
                        {
                            index = p_strFolderPath.LastIndexOf("/");
                            if (index != -1)
                            {
                                l_strFolderName = p_strFolderPath.Substring(index + 1);
                            }
                            else
                            {
                                l_strFolderName = p_strFolderPath;
                            }
                        }
                        catch (Exception ee)
                        {
                            m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Folder name and path]", ee);
                        }

                        // A top-level folder, which has no parent id, takes the mailbox id as its
                        // parent. Folders below it take their parent's folder id.
                        if (parentFolderID == null)
                            l_objFolder = new Folder(l_objFolderID, Path.GetFileNameWithoutExtension(
                                                                    FileName), m_objMailbox.m_objMailboxID.m_strMailboxID,
                                                   l_strFolderName);
                        else
                        {

                            l_objFolder = new Folder(
                                l_objFolderID,
                                Path.GetFileNameWithoutExtension(FileName),
                                parentFolderID.m_strFolderID, l_strFolderName);
                        }


                        string strFolderPath = p_strFolderPath;
                        if (strFolderPath.Contains(@"/"))
                            strFolderPath = strFolderPath.Replace(@"/", "\\");

                        // Stored with backslash separators, in the same form the duplicate check
                        // compares against.
                        l_objFolder.m_folderPath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" +
                                                   strFolderPath + "\\";
                        l_objFolder.m_FolderType = p_objFolderType;

                        // The list key joins reader id, mailbox id and folder id with no separator
                        // between them.
                        string l_strUniqueID = l_objFolderID.m_objMailboxId.m_strReaderID +
                                               l_objFolderID.m_objMailboxId.m_strMailboxID +
                                               l_objFolderID.m_strFolderID;

                        m_objFolderList.Add(l_strUniqueID, l_objFolder);

                        // Gives the folder an empty ObjectList of its type, so ReadMail can add
                        // messages under this folder id.
                        if (!m_objFolderWiseList.ContainsKey(l_objFolder.m_objFolderID.m_strFolderID))
                        {
                            ObjectList l_objList = null;
                            l_objList = new ObjectList();
                            l_objList.folderType = p_objFolderType;
                            m_objFolderWiseList.Add(l_objFolder.m_objFolderID.m_strFolderID, l_objList);
                            l_objList = null;
                        }

                        // Raised only for newly created folders, once each, parents before
                        // children.
                        if (folderFoundHandler != null)
                            folderFoundHandler(l_objFolder);

                    }
                    #endregion

                }
            }
            catch (Exception ee)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main Method]", ee);
            }
            // Returns the existing or new folder id, or null for an empty path or a failure before
            // the id was created.
            return l_objFolderID;
        }
       #endregion
        #region readData
        private string readData(FileStream p_objZipFileStream, long p_LStartOffset, long p_LEndOffset)
        {
            // Reads the bytes between the two offsets and decodes them as UTF-8, with no
            // decompression.
            string METHOD_NAME = "readData";
            string l_strBuffer = null;
            BinaryReader br = null;
            byte[] b = null;
            try
            {
                p_objZipFileStream.Seek(p_LStartOffset, SeekOrigin.Begin);
                br = new BinaryReader(p_objZipFileStream);
                // The length is cast to int. If the end offset lies past the end of the file,
                // ReadBytes returns fewer bytes.
                b = br.ReadBytes((int)(p_LEndOffset - p_LStartOffset));

                l_strBuffer = Encoding.UTF8.GetString(b);


            }
            catch (Exception ee)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, ee);
            }
            // Returns null if seeking or reading failed.
            return l_strBuffer;
        }
        #endregion
    }
    #endregion 
}
