/*
 * Xunit tests that write an OLM archive through OlmArchive, read it with the ZipReader inside
 * RecordingReader (or with a ZipFile directly), and check the items raised through events or
 * returned. Most tests follow one order. First a full scan records every folder, mail, attachment,
 * contact, appointment, task and note. Then the test copies the IDs it needs and clears the
 * recordings. Last, it calls one fetch method with those IDs and asserts only on what that call
 * raised or returned. IDs exist only after the scan, so this order cannot be changed; other tests
 * cover filters, stopping, serialization and per-folder counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using Xunit;

namespace TORTEZA.OLMReader.Tests
{
    /// <summary>
    /// One test a job, through ZipReader (or ZipFile where the job is ZipFile's).
    /// </summary>
    public class ZipReaderJobTests
    {
        /// <summary>
        /// The full archive's three mails must be raised in archive order, and each must produce
        /// exactly one .eml in the output folder. The first mail's .eml is then parsed with MimeKit
        /// to check that the addresses, both bodies and the attachment content came through the
        /// conversion.
        /// </summary>
        [Fact]
        public void ReadZipEML_ReportsEveryItemKindAndWritesOneEmlPerMail()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());

            Assert.Equal(new[] { "Quarterly report", "Lunch", "Re: Quarterly report" }, objScan.m_objMails.Select(p_objMail => p_objMail.Subject));
            Assert.Equal(3, Directory.GetFiles(objScan.m_strOutput, "*.eml").Length);
            MimeMessage objEml = MimeMessage.Load(objScan.m_objMails[0].m_strEMLFilePath);
            Assert.Equal("Quarterly report", objEml.Subject);
            Assert.Equal("alice@example.com", objEml.From.Mailboxes.Single().Address);
            Assert.Equal("bob@example.com", objEml.To.Mailboxes.Single().Address);
            Assert.Equal("cc@example.com", objEml.Cc.Mailboxes.Single().Address);
            // BCC is checked on the raised Mail object rather than on the loaded MimeMessage.
            Assert.Equal("bcc@example.com", objScan.m_objMails[0].BCC);
            Assert.Equal("Report attached", objEml.TextBody);
            Assert.Equal("<p>Report attached</p>", objEml.HtmlBody);
            MimePart objPart = objEml.Attachments.OfType<MimePart>().Single(p_objPart => p_objPart.FileName == "report.txt");
            using (MemoryStream objStream = new MemoryStream())
            {
                // DecodeTo removes the part's transfer encoding, so the comparison is against the
                // original attachment text, not its encoded form.
                objPart.Content.DecodeTo(objStream);
                Assert.Equal("report bytes", Encoding.UTF8.GetString(objStream.ToArray()));
            }

            // Attachments are recorded across all mails in the order raised. Index 1 is the
            // attached .eml, which arrives with its parsed EmbeddedMessage.
            Assert.Equal(new[] { "report.txt", "forward.eml" }, objScan.m_objAttachments.Select(p_objAttachment => p_objAttachment.FileName));
            Assert.Equal("Inner mail", objScan.m_objAttachments[1].EmbeddedMessage.Subject);
            Assert.Equal(new[] { "Carol", "Dan" }, objScan.m_objContacts.Select(p_objContact => p_objContact.FirstName));
            AppointmentItem objStandUp = objScan.m_objAppointments[0];
            // The expected string is built with the current culture's short date and time formats,
            // so the test passes under any culture. Start and End come from the item itself, so
            // only the wording, the days Monday and Wednesday, and the effective date of 4 March
            // 2024 are actually tested.
            Assert.Equal("Occurs every Monday,Wednesday effective " + new DateTime(2024, 3, 4).ToShortDateString() + " from "
                + objStandUp.Start.ToShortTimeString() + " to " + objStandUp.End.ToShortTimeString(), objStandUp.RecurrenceString);
            Assert.Equal("Budget review", objScan.m_objAppointments[1].Subject);
            Assert.Equal(new[] { "Send invoices", "File taxes" }, objScan.m_objTasks.Select(p_objTask => p_objTask.Subject));
            Assert.Equal(new[] { "Ideas", "Shopping" }, objScan.m_objNotes.Select(p_objNote => p_objNote.Subject));
            // A finished scan must end its progress reports at 100.
            Assert.Equal(100, objScan.m_objPercentages.Last());
        }

        /// <summary>
        /// A zero-byte archive must raise no folder, mail or progress event, and Scanned must not
        /// throw.
        /// </summary>
        [Fact]
        public void ReadZipEML_OnAnEmptyFileRaisesNoEvent()
        {
            string strPath = Path.Combine(OlmArchive.NewFolder(), "empty.olm");
            File.WriteAllBytes(strPath, new byte[0]);
            RecordingReader objScan = RecordingReader.Scanned(strPath);
            Assert.Empty(objScan.m_objFolders);
            Assert.Empty(objScan.m_objMails);
            Assert.Empty(objScan.m_objPercentages);
        }

        /// <summary>
        /// The eFolder handler calls StopProcess from inside the first folder event, so the stop is
        /// requested while the scan is still running. Exactly one stop event is expected. At most
        /// one mail may still slip through, and no contact or note may be raised. Progress must
        /// never reach 100.
        /// </summary>
        [Fact]
        public void StopProcess_DuringAScanEndsItAndRaisesEStopProcess()
        {
            RecordingReader objRecorder = new RecordingReader();
            objRecorder.m_objReader.eFolder += p_obj => objRecorder.m_objReader.StopProcess();
            // ReadZipEML is called directly instead of through Scanned so that the stopping
            // handler is attached before scanning starts.
            objRecorder.m_objReader.ReadZipEML(OlmArchive.Full().Write(), objRecorder.m_strOutput, OlmArchive.ScanAll());

            Assert.Equal(1, objRecorder.m_iStops);
            Assert.True(objRecorder.m_objMails.Count <= 1);
            Assert.Empty(objRecorder.m_objContacts);
            Assert.Empty(objRecorder.m_objNotes);
            Assert.DoesNotContain(100, objRecorder.m_objPercentages);
        }

        [Fact]
        public void GetAllMailBoxesAndGetAllFolders_ReportWhatTheScanFound()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            // The scanned paths are kept and the list is emptied, so every folder counted
            // afterwards was raised by GetAllFolders itself.
            List<string> objScanned = objScan.m_objFolders.Select(p_objFolder => p_objFolder.m_folderPath).ToList();
            objScan.m_objFolders.Clear();

            Assert.Equal(1u, objScan.m_objReader.GetAllMailBoxes());
            // Exactly one mailbox is raised, and it is the same instance the reader holds in
            // m_objMailBox.
            Assert.Same(objScan.m_objReader.m_objMailBox, objScan.m_objMailboxes.Single());
            // There are seven folders: Local, Inbox, Sent, address book, calendar, tasks and
            // notes. The same seven are counted in the folder-completion test below.
            Assert.Equal(7u, objScan.m_objReader.GetAllFolders(objScan.m_objReader.m_objMailBox.m_objMailboxID));
            // Both path lists are sorted before comparing, because the order of GetAllFolders is
            // not part of the contract.
            Assert.Equal(objScanned.OrderBy(p_str => p_str), objScan.m_objFolders.Select(p_objFolder => p_objFolder.m_folderPath).OrderBy(p_str => p_str));
            // A mailbox ID the reader does not know gives 0 and raises nothing.
            Assert.Equal(0u, objScan.m_objReader.GetAllFolders(new MailboxID("reader-1", "another")));
        }

        [Fact]
        public void GetFolderItems_RaisesTheItemsOfOneFolder()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            objScan.Clear();

            // Each call returns how many items it raised for that one folder: 2 Inbox mails, then
            // 2 appointments, then 2 notes.
            Assert.Equal(2u, objScan.m_objReader.GetFolderItems(objScan.FolderAt("\\Inbox\\")));
            // The order is fixed by subject length, descending, so "Quarterly report" (16
            // characters) comes before "Lunch" (5), whatever order the fetch used.
            Assert.Equal(new[] { "Quarterly report", "Lunch" }, objScan.m_objMails.Select(p_objMail => p_objMail.Subject).OrderByDescending(p_str => p_str.Length));
            Assert.Equal(2u, objScan.m_objReader.GetFolderItems(objScan.FolderAt("\\calendar\\")));
            Assert.Equal(2, objScan.m_objAppointments.Count);
            Assert.Equal(2u, objScan.m_objReader.GetFolderItems(objScan.FolderAt("\\notes\\")));
            Assert.Equal(new[] { "Ideas", "Shopping" }, objScan.m_objNotes.Select(p_objNote => p_objNote.Subject).OrderBy(p_str => p_str));

            objScan.Clear();
            // An e-mail filter from 2 March 2024 with no upper bound keeps only "Lunch" in the
            // Inbox, so the report mail has to be dated earlier.
            GetParams objFromSecond = OlmArchive.Filter(MailItemType.EMAIL, new DateTime(2024, 3, 2), DateTime.MaxValue);
            Assert.Equal(1u, objScan.m_objReader.GetFolderItems(objFromSecond, objScan.FolderAt("\\Inbox\\")));
            Assert.Equal("Lunch", objScan.m_objMails.Single().Subject);
        }

        [Fact]
        public void GetMailAndGetMailList_ReadMailsAgainWithAttachmentsAndTheirEml()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            // The IDs are read before Clear because clearing empties the recorded mails they come
            // from.
            MailID objReportID = objScan.MailWithSubject("Quarterly report").m_objMailID;
            MailID objLunchID = objScan.MailWithSubject("Lunch").m_objMailID;
            objScan.Clear();

            Mail objMail = objScan.m_objReader.GetMail(objReportID);
            Assert.Equal("alice@example.com", objMail.SenderEmailAddress);
            // Unlike the exclusion test at the end, GetMail without parameters loads attachment
            // bytes into AsArray and parses the attached .eml.
            Assert.Equal("report bytes", Encoding.UTF8.GetString(((Attachment)objMail.Attachments[0]).AsArray));
            Assert.Equal("Inner mail", ((Attachment)objMail.Attachments[1]).EmbeddedMessage.Subject);
            Assert.Equal("Quarterly report", MimeMessage.Load(objMail.m_strEMLFilePath).Subject);
            Assert.Contains("Subject: Quarterly report", objMail.TransportMessageHeader);
            // The size covers the whole message, so it must be larger than the header text alone.
            Assert.True(objMail.Size > objMail.TransportMessageHeader.Length);
            // MD5 must be the same for two fetches of one mail and must differ between two
            // different mails.
            Assert.Equal(objMail.MD5, objScan.m_objReader.GetMail(objReportID).MD5);
            Assert.NotEqual(objMail.MD5, objScan.m_objReader.GetMail(objLunchID).MD5);
            // With a filter that starts in 2025 the report mail falls outside the range, and
            // GetMail returns null instead of throwing.
            Assert.Null(objScan.m_objReader.GetMail(OlmArchive.Filter(MailItemType.EMAIL, new DateTime(2025, 1, 1), DateTime.MaxValue), objReportID));

            // GetMailList returns how many mails it raised, and each of them is recorded again.
            Assert.Equal(2u, objScan.m_objReader.GetMailList(new[] { objReportID, objLunchID }));
            Assert.Equal(2, objScan.m_objMails.Count);
        }

        [Fact]
        public void GetAttachmentAndGetAttachmentsFromAttachmentIds_ReadAttachmentsAgain()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            AttachmentID[] arrIDs = objScan.m_objAttachments.Select(p_objAttachment => p_objAttachment.Attachment_ID).ToArray();
            objScan.Clear();

            // Index 1 is forward.eml, the attachment that carries an embedded message.
            Attachment objEml = objScan.m_objReader.GetAttachment(arrIDs[1]);
            Assert.Equal("forward.eml", objEml.FileName);
            Assert.Equal("Inner mail", objEml.EmbeddedMessage.Subject);
            // The body is trimmed so that trailing line breaks do not affect the comparison.
            Assert.Equal("Inner body", objEml.EmbeddedMessage.Body.Trim());

            // Fetching by the ID array raises the attachments in the same order as the array.
            Assert.Equal(2u, objScan.m_objReader.GetAttachmentsFromAttachmentIds(arrIDs));
            Assert.Equal(new[] { "report.txt", "forward.eml" }, objScan.m_objAttachments.Select(p_objAttachment => p_objAttachment.FileName));
        }

        [Fact]
        public void GetCalendarAndGetCalendarList_ReadAppointmentsAgainThroughTheCalendarFilter()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            AppointmentID[] arrIDs = objScan.m_objAppointments.Select(p_objItem => p_objItem.Appointment_ID).ToArray();
            string strRecurrence = objScan.m_objAppointments[0].RecurrenceString;
            objScan.Clear();

            // A null GetParams is accepted here, and the recurrence text must match the one
            // produced during the scan.
            AppointmentItem objStandUp = objScan.m_objReader.GetCalendar(null, arrIDs[0]);
            Assert.Equal("Stand-up", objStandUp.Subject);
            Assert.Equal("Room 1", objStandUp.Location);
            Assert.Equal(strRecurrence, objStandUp.RecurrenceString);

            // A calendar filter from 10 March 2024 keeps only "Budget review" out of the two IDs.
            // The stand-up, which takes effect on 4 March, is left out.
            Assert.Equal(1u, objScan.m_objReader.GetCalendarList(OlmArchive.Filter(MailItemType.Calender, new DateTime(2024, 3, 10), DateTime.MaxValue), arrIDs));
            Assert.Equal("Budget review", objScan.m_objAppointments.Single().Subject);
        }

        [Fact]
        public void GetContactAndGetContactList_ReadContactsAgainAlsoByARebuiltID()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            ContactID[] arrIDs = objScan.m_objContacts.Select(p_objItem => p_objItem.Contact_ID).ToArray();
            objScan.Clear();

            // The ID is rebuilt from its unique string with GetContactIDObject, and it must still
            // find the same contact as the original ID object.
            ContactItem objDan = objScan.m_objReader.GetContact(ContactID.GetContactIDObject(arrIDs[1].GetUniqueID()));
            Assert.Equal("Dan", objDan.FirstName);
            Assert.Equal("dan@example.com", objDan.Email1Address);

            Assert.Equal(2u, objScan.m_objReader.GetContactList(arrIDs));
            Assert.Equal(new[] { "Carol", "Dan" }, objScan.m_objContacts.Select(p_objItem => p_objItem.FirstName));
        }

        [Fact]
        public void GetTaskAndGetTaskList_ReadTasksAgain()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            TaskID[] arrIDs = objScan.m_objTasks.Select(p_objItem => p_objItem.Task_ID).ToArray();
            objScan.Clear();

            // An empty GetParams applies no restriction, and index 1 is "File taxes", with high
            // importance.
            TaskItem objTask = objScan.m_objReader.GetTask(new GetParams(), arrIDs[1]);
            Assert.Equal("File taxes", objTask.Subject);
            Assert.Equal(TORTEZA.SysMessagingItems.Importance.High, objTask.Importance);

            Assert.Equal(2u, objScan.m_objReader.GetTaskList(new GetParams(), arrIDs));
            Assert.Equal(new[] { "Send invoices", "File taxes" }, objScan.m_objTasks.Select(p_objItem => p_objItem.Subject));
        }

        /// <summary>
        /// ZipFile is used without ZipReader, so the mailbox and the output folder have to be set
        /// before scan. Scanning only notes still returns true.
        /// </summary>
        [Fact]
        public void ZipFileGetNoteAndGetNoteList_ReadNotesAgain()
        {
            List<NoteItem> objNotes = new List<NoteItem>();
            ZipFile objZipFile = new ZipFile(OlmArchive.Full().Write());
            objZipFile.m_objMailbox = OlmArchive.NewMailbox();
            objZipFile.m_sPathToSave = OlmArchive.NewFolder();
            objZipFile.eNote += p_obj => objNotes.Add((NoteItem)p_obj);
            Assert.True(objZipFile.scan(OlmArchive.ScanParamsFor(MailItemType.Note)));
            // An archive path that does not exist makes scan return false instead of throwing.
            Assert.False(new ZipFile(Path.Combine(OlmArchive.NewFolder(), "missing.olm")).scan(OlmArchive.ScanAll()));
            NoteID[] arrIDs = objNotes.Select(p_objNote => p_objNote.Note_ID).ToArray();
            objNotes.Clear();

            // A null GetParams is accepted, and index 1 is "Shopping", whose body is "Text of
            // Shopping".
            NoteItem objShopping = objZipFile.getNote(null, arrIDs[1]);
            Assert.Equal("Shopping", objShopping.Subject);
            Assert.Equal("Text of Shopping", objShopping.Body);
            Assert.Equal(2u, objZipFile.getNoteList(null, arrIDs));
            Assert.Equal(new[] { "Ideas", "Shopping" }, objNotes.Select(p_objNote => p_objNote.Subject));
        }

        [Fact]
        public void SerializeThenDeSerialize_LetsANewReaderFetchTheItems()
        {
            string strArchive = OlmArchive.Full().Write();
            RecordingReader objScan = RecordingReader.Scanned(strArchive);
            string strState = Path.Combine(objScan.m_strOutput, "state.bin");
            Guid objReaderID = Guid.NewGuid();
            // Serialize writes the reader's state to a file and must report success. The reader ID
            // is passed by ref.
            Assert.True(objScan.m_objReader.Serialize(strState, ref objReaderID));

            RecordingReader objRestored = new RecordingReader();
            string strSource = null, strDest = null;
            Guid objRestoredID = Guid.Empty;
            // A new reader restores the state. It gets back the same reader ID and the source
            // archive path, and reports its own output folder as the destination.
            Assert.True(objRestored.m_objReader.DeSerialize(strState, objRestored.m_strOutput, ref strSource, ref strDest, ref objRestoredID));
            Assert.Equal(objReaderID, objRestoredID);
            Assert.Equal(strArchive, strSource);
            Assert.Equal(objRestored.m_strOutput, strDest);

            // IDs taken from the first reader's scan must also work on the restored reader, which
            // has never scanned anything itself.
            Assert.Equal("Lunch", objRestored.m_objReader.GetMail(objScan.MailWithSubject("Lunch").m_objMailID).Subject);
            Assert.Equal(2u, objRestored.m_objReader.GetFolderItems(objScan.FolderAt("\\notes\\")));
            Assert.Equal(new[] { "Ideas", "Shopping" }, objRestored.m_objNotes.Select(p_objNote => p_objNote.Subject).OrderBy(p_str => p_str));
        }

        [Fact]
        public void ZipFileEGetFolderCompletion_CountsTheItemsOfEachFolder()
        {
            Dictionary<string, string> objPaths = new Dictionary<string, string>();
            Dictionary<string, uint> objCounts = new Dictionary<string, uint>();
            ZipFile objZipFile = new ZipFile(OlmArchive.Full().Write());
            objZipFile.m_objMailbox = OlmArchive.NewMailbox();
            objZipFile.m_sPathToSave = OlmArchive.NewFolder();
            // Completion events carry only a folder ID, so this handler maps each ID to its path.
            // This relies on a folder's eFolder event arriving before its completion event.
            objZipFile.eFolder += p_obj => objPaths[((Folder)p_obj).m_objFolderID.m_strFolderID] = ((Folder)p_obj).m_folderPath;
            objZipFile.eGetFolderCompletion += p_obj => objCounts[objPaths[((ClsFolderCompletion)p_obj).m_objFolderID.m_strFolderID]] = ((ClsFolderCompletion)p_obj).m_uiFolderItemsCnt;
            objZipFile.scan(OlmArchive.ScanAll());

            // In C# source, "\\\\Box\\Local\\" is the path \\Box\Local\. The Local folder itself
            // holds no items, while Inbox holds 2 and Sent holds 1, the reply.
            Assert.Equal(0u, objCounts["\\\\Box\\Local\\"]);
            Assert.Equal(2u, objCounts["\\\\Box\\Local\\Inbox\\"]);
            Assert.Equal(1u, objCounts["\\\\Box\\Local\\Sent\\"]);
            Assert.Equal(2u, objCounts["\\\\Box\\address book\\"]);
            Assert.Equal(2u, objCounts["\\\\Box\\calendar\\"]);
            Assert.Equal(2u, objCounts["\\\\Box\\tasks\\"]);
            Assert.Equal(2u, objCounts["\\\\Box\\notes\\"]);
        }

        [Fact]
        public void AttachmentFilters_LeaveExcludedAttachmentsWithoutBytesInAScanAndOnDemand()
        {
            // Excluding the "txt" extension during the scan should leave report.txt without bytes.
            // forward.eml is still loaded, and both attachments are still raised.
            ScanParams objParams = OlmArchive.ScanAll();
            objParams.m_objGetParams = new GetParams();
            objParams.m_objGetParams.AttachFilter = new AttachFilterOptions();
            objParams.m_objGetParams.AttachFilter.ExcludeSpecific = true;
            objParams.m_objGetParams.AttachFilter.ExtToExclude = "txt";
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write(), objParams);
            Assert.Null(objScan.m_objAttachments[0].AsArray);
            Assert.NotNull(objScan.m_objAttachments[1].AsArray);

            // ExcludeAll on GetMail still lists both attachments of the report mail, but neither
            // of them carries bytes.
            GetParams objExcludeAll = new GetParams();
            objExcludeAll.AttachFilter = new AttachFilterOptions();
            objExcludeAll.AttachFilter.ExcludeAll = true;
            Mail objMail = objScan.m_objReader.GetMail(objExcludeAll, objScan.MailWithSubject("Quarterly report").m_objMailID);
            Assert.Equal(2, objMail.Attachments.Count);
            Assert.All(objMail.Attachments.Cast<Attachment>(), p_objAttachment => Assert.Null(p_objAttachment.AsArray));
        }
    }
}
