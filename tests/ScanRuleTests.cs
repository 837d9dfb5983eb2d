/*
 * xUnit tests that build small archives with OlmArchive, run them through RecordingReader.Scanned,
 * and then assert on the objects the reader raised or returns from its fetch methods. Each test
 * writes its archive into a new temp folder. Several tests depend on the exact byte layout
 * OlmArchive produces (30-byte local headers, entry order) or on the local time zone, so changing
 * the helpers can shift what a test actually checks.
 */
using System;
using System.IO;
using System.Linq;
using TORTEZA.MailExaminerCommon;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;
using Xunit;

namespace TORTEZA.OLMReader.Tests
{
    /// <summary>
    /// The rules the jobs rest on: entry boundaries, folder paths, attachment ownership,
    /// recurrence descriptions, filter edges, the stop flag and XML that fails to parse.
    /// </summary>
    public class ScanRuleTests
    {
        /// <summary>
        /// Recurrence element meaning the series has no end date; with it the expected description
        /// has no "until" part.
        /// </summary>
        private const string NO_END = "<OPFRecurrenceIsNoEnd>1</OPFRecurrenceIsNoEnd>";

        [Fact]
        public void TheLastEntryRunsToTheEndOfTheFile()
        {
            // Write(false) leaves out the closing entry, so the Notes entry is the final bytes of
            // the file with no header after it.
            string strArchive = new OlmArchive()
                .Add("Local/Tasks/Tasks.xml", OlmArchive.Tasks("Plan"))
                .Add("Local/Notes/Notes.xml", OlmArchive.Notes("Last one"))
                .Write(false);
            RecordingReader objScan = RecordingReader.Scanned(strArchive);
            Assert.Equal("Plan", objScan.m_objTasks.Single().Subject);
            Assert.Equal("Last one", objScan.m_objNotes.Single().Subject);
        }

        [Fact]
        public void AScanWithSeveralThreadsRaisesEachMailOnceAcrossTheChunkBoundary()
        {
            // Two stored fillers put the ten mails around the middle of an archive just over the
            // threading size, where two workers' chunks meet.
            OlmArchive objArchive = new OlmArchive().Add("Local/filler_1.bin", new byte[ZipFile.INT_MIN_SIZE_FOR_THREADING / 2]);
            // Subjects "Mail 1" to "Mail 10"; Substring(5) takes the number after "Mail ", giving
            // entry names message_1.xml to message_10.xml.
            string[] arrSubjects = Enumerable.Range(1, 10).Select(p_iMail => "Mail " + p_iMail).ToArray();
            foreach (string strSubject in arrSubjects)
                objArchive.Add(OlmArchive.MESSAGES + "Inbox/message_" + strSubject.Substring(5) + ".xml",
                    OlmArchive.Mail(strSubject, "a@example.com", "b@example.com", "2024-03-01T09:30:00", "Body"));
            // Write() also appends the closing entry after the second filler.
            string strArchive = objArchive.Add("Local/filler_2.bin", new byte[ZipFile.INT_MIN_SIZE_FOR_THREADING / 2]).Write();
            try
            {
                ScanParams objParams = OlmArchive.ScanParamsFor(MailItemType.EMAIL);
                objParams.m_iNumOfThreadsInPool = 2;
                RecordingReader objScan = RecordingReader.Scanned(strArchive, objParams);

                // Both sides are sorted, so the order in which the two workers raise mails does
                // not matter, but a mail raised twice or missed makes the sequences differ.
                Assert.Equal(arrSubjects.OrderBy(p_strSubject => p_strSubject), objScan.m_objMails.Select(p_objMail => p_objMail.Subject).OrderBy(p_strSubject => p_strSubject));
            }
            finally
            {
                // Only the archive's folder is removed; the filler entries make this archive
                // large.
                Directory.Delete(Path.GetDirectoryName(strArchive), true);
            }
        }

        [Fact]
        public void AHeaderStartingSixBytesBeforeTheEndOfAReadIsFound()
        {
            // The filler's header, name and data end where the mail's header starts: 6 bytes
            // before the end of the first 1 MiB read.
            const string FILLER = "Local/filler.bin";
            // With FILLER 16 characters long, the filler data is 1048576 - 6 - 30 - 16 = 1048524
            // bytes. Its 30-byte header, 16-byte name and data then occupy 1048570 bytes, so the
            // mail's header starts at offset 1048570 and its 4-byte signature lies inside the last
            // 6 bytes before 1048576.
            string strArchive = new OlmArchive()
                .Add(FILLER, new byte[1024 * 1024 - 6 - 30 - FILLER.Length])
                .Add(OlmArchive.MESSAGES + "Inbox/message_1.xml", OlmArchive.Mail("At the edge", "a@example.com", "b@example.com", "2024-03-01T09:30:00", "Body"))
                .Write();
            Assert.Equal("At the edge", RecordingReader.Scanned(strArchive).m_objMails.Single().Subject);
        }

        [Fact]
        public void ItemXmlIsReadAsWritten()
        {
            // The first four bytes are a PNG signature followed by three arbitrary bytes; the test
            // only checks that the same bytes come back.
            byte[] bytPhoto = { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 };
            string strArchive = new OlmArchive()
                .Add(OlmArchive.MESSAGES + "Inbox/message_1.xml", OlmArchive.Mail("Data", "a@example.com", "b@example.com", "2024-03-01T09:30:00", "<![CDATA[if (a[i]> 0 && b < 1)]]>"))
                .Add("Local/Address Book/Contacts.xml", "<contacts><contact><OPFContactCopyFirstName>Erin</OPFContactCopyFirstName><OPFContactCopyTitle>Lead [ops]></OPFContactCopyTitle>"
                    + "<OPFContactCopyContactImage>1</OPFContactCopyContactImage><OPFContactAddPicture>" + Convert.ToBase64String(bytPhoto) + "</OPFContactAddPicture></contact></contacts>")
                .Add("Local/Tasks/Tasks.xml", "<tasks><task><OPFTaskCopyName>No priority</OPFTaskCopyName><OPFTaskCopyDueDateTime>2024-03-08T17:00:00</OPFTaskCopyDueDateTime>"
                    + "<OPFTaskCopyReminderTime>2024-03-08T16:00:00</OPFTaskCopyReminderTime></task></tasks>")
                .Write();
            RecordingReader objScan = RecordingReader.Scanned(strArchive);

            Assert.Equal("if (a[i]> 0 && b < 1)", objScan.m_objMails.Single().Body);
            ContactItem objContact = objScan.m_objContacts.Single();
            Assert.Equal("Lead [ops]>", objContact.Title);
            // The base64 in OPFContactAddPicture comes back decoded as the contact's first
            // attachment.
            Assert.Equal(bytPhoto, ((Attachment)objContact.Attachments[0]).AsArray);
            // Dates are UTC in the XML and converted to local time once (the tests run in New
            // York time, see olm.runsettings).
            TaskItem objTask = objScan.m_objTasks.Single();
            Assert.Equal(TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(2024, 3, 8, 17, 0, 0)), objTask.DueDate);
            Assert.Equal(TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(2024, 3, 8, 16, 0, 0)), objTask.ReminderTime);
        }

        [Fact]
        public void AMailsFolderChainComesFromItsEntryName()
        {
            string strArchive = new OlmArchive()
                .Add("Accounts/Work/com.microsoft.__Messages/Inbox/Projects/message_1.xml",
                    OlmArchive.Mail("Plan", "a@example.com", "b@example.com", "2024-03-01T09:30:00", "Body"))
                .Write();
            RecordingReader objScan = RecordingReader.Scanned(strArchive);

            // One folder is raised per path segment, Accounts, Work, Inbox and Projects, each
            // under the mailbox name Box; com.microsoft.__Messages gives no folder of its own.
            Assert.Equal(new[] { "\\\\Box\\Accounts\\", "\\\\Box\\Accounts\\Work\\", "\\\\Box\\Accounts\\Work\\Inbox\\", "\\\\Box\\Accounts\\Work\\Inbox\\Projects\\" },
                objScan.m_objFolders.Select(p_objFolder => p_objFolder.m_folderPath));
            Assert.Equal("mailbox-1", objScan.m_objFolders[0].m_strParentFolderID);
            // Parent links chain each folder to the one before it, and the top folder to the
            // mailbox ID.
            Assert.Equal(objScan.m_objFolders[2].m_objFolderID.m_strFolderID, objScan.m_objFolders[3].m_strParentFolderID);
            Assert.Equal("Projects", objScan.m_objFolders[3].m_strFolderName);
            Mail objMail = objScan.m_objMails.Single();
            Assert.Equal(objScan.m_objFolders[3].m_objFolderID.m_strFolderID, objMail.m_objMailID.m_objFolderID.m_strFolderID);
            // The mail's own folder path keeps the entry's forward slashes, unlike the backslash
            // paths of the folders.
            Assert.Equal("\\\\Box\\Accounts/Work/Inbox/Projects\\", objMail.m_strFolderPath);
        }

        [Fact]
        public void AnAttachmentBelongsToTheMailListingItsEntryName()
        {
            // orphan.txt is listed by no mail, so it is expected not to be raised at all.
            string strArchive = new OlmArchive()
                .Add(OlmArchive.INBOX_ATTACHMENTS + "listed.txt", "listed")
                .Add(OlmArchive.INBOX_ATTACHMENTS + "orphan.txt", "orphan")
                .Add(OlmArchive.MESSAGES + "Inbox/message_1.xml", OlmArchive.Mail("First", "a@example.com", "b@example.com", "2024-03-01T09:30:00", "No attachment"))
                .Add(OlmArchive.MESSAGES + "Inbox/message_2.xml", OlmArchive.Mail("Second", "a@example.com", "b@example.com", "2024-03-01T09:30:00", "One attachment",
                    OlmArchive.INBOX_ATTACHMENTS + "listed.txt"))
                .Write();
            RecordingReader objScan = RecordingReader.Scanned(strArchive);

            Attachment objAttachment = objScan.m_objAttachments.Single();
            Assert.Equal("listed.txt", objAttachment.FileName);
            // The single attachment carries the ID of the mail that lists its URL, not that of the
            // mail written just before it.
            Assert.Equal(objScan.MailWithSubject("Second").m_objMailID.m_strMailID, objAttachment.Attachment_ID.m_objItemID.m_strMailID);
            // A mail that lists no attachment comes back from GetMail with an empty attachment
            // list.
            Assert.Empty(objScan.m_objReader.GetMail(objScan.MailWithSubject("First").m_objMailID).Attachments);
        }

        /// <summary>
        /// Each row gives the pattern name, its elements and the expected text with {start} and
        /// {end} placeholders. The texts reproduce the reader's output character for character,
        /// spacing and spelling included.
        /// </summary>
        [Theory]
        [InlineData("Daily", "<OPFRecurrenceIsNoEnd>0</OPFRecurrenceIsNoEnd><OPFRecurrenceCopyEndDate>2024-03-31T10:00:00</OPFRecurrenceCopyEndDate><OPFRecurrencePatternInterval>2</OPFRecurrencePatternInterval>",
            "Occurs everey 2days effective {start} until {end} from ")]
        [InlineData("AbsoluteMonthly", NO_END + "<OPFRecurrencePatternInterval>2</OPFRecurrencePatternInterval><OPFRecurrencePatternDayOfMonth>15</OPFRecurrencePatternDayOfMonth>",
            "Occurs day 15 of every 2 months effective {start} from ")]
        [InlineData("RelativeMonthly", NO_END + "<OPFRecurrencePatternInterval>1</OPFRecurrencePatternInterval><OPFRecurrencePatternWeek>2</OPFRecurrencePatternWeek><monday>1</monday>",
            "Occurs the Second Monday of every 1 months effective {start} from ")]
        [InlineData("AbsoluteYearly", NO_END + "<OPFRecurrencePatternMonth>3</OPFRecurrencePatternMonth><OPFRecurrencePatternDayOfMonth>15</OPFRecurrencePatternDayOfMonth>",
            "Occurs every March 15 effective {start} from ")]
        [InlineData("RelativeYearly", NO_END + "<OPFRecurrencePatternMonth>3</OPFRecurrencePatternMonth><OPFRecurrencePatternWeek>5</OPFRecurrencePatternWeek><friday>1</friday>",
            "Occurs the Last Friday of March effective {start} from ")]
        [InlineData("RelativeYearly", NO_END + "<OPFRecurrencePatternMonth>3</OPFRecurrencePatternMonth><OPFRecurrencePatternWeek>1</OPFRecurrencePatternWeek><allDays>1</allDays>",
            "Occurs the First Allday of March effective {start} from ")]
        public void ARecurringAppointmentGetsTheDescriptionOfItsPattern(string p_strPattern, string p_strElements, string p_strExpected)
        {
            string strArchive = new OlmArchive()
                .Add("Local/Calendar/Calendar.xml", OlmArchive.Calendar(OlmArchive.Appointment("Recurring", "2024-03-04T10:00:00",
                    OlmArchive.Recurrence(p_strPattern, "2024-03-04T10:00:00", p_strElements))))
                .Write();
            AppointmentItem objAppointment = RecordingReader.Scanned(strArchive).m_objAppointments.Single();

            // Short dates use the current culture, so expected and actual text stay equal whatever
            // the culture.
            string strExpected = p_strExpected.Replace("{start}", new DateTime(2024, 3, 4).ToShortDateString())
                .Replace("{end}", new DateTime(2024, 3, 31).ToShortDateString());
            // The appointment's own start and end times (10:00 to 11:00 from
            // OlmArchive.Appointment) are appended after "from", in the short time format.
            Assert.Equal(strExpected + objAppointment.Start.ToShortTimeString() + " to " + objAppointment.End.ToShortTimeString(), objAppointment.RecurrenceString);
        }

        [Fact]
        public void AFilterKeepsItemsDatedOnEitherEdgeOfItsRange()
        {
            // A first scan yields the task's ID and due date as the reader converted them, so the
            // edges below use exactly that value.
            RecordingReader objScan = RecordingReader.Scanned(new OlmArchive().Add("Local/Tasks/Tasks.xml", OlmArchive.Tasks("Due")).Write());
            TaskID objID = objScan.m_objTasks.Single().Task_ID;
            DateTime dtDue = objScan.m_objTasks.Single().DueDate;

            Func<DateTime, DateTime, TaskItem> GetFiltered = (p_dtFrom, p_dtTo) =>
                objScan.m_objReader.GetTask(OlmArchive.Filter(MailItemType.Task, p_dtFrom, p_dtTo), objID);
            // A range of one instant equal to the due date keeps the task, because both ends are
            // inclusive.
            Assert.NotNull(GetFiltered(dtDue, dtDue));
            // A range starting one second after the due date, or ending one second before it,
            // yields null from GetTask.
            Assert.Null(GetFiltered(dtDue.AddSeconds(1), DateTime.MaxValue));
            Assert.Null(GetFiltered(DateTime.MinValue, dtDue.AddSeconds(-1)));
        }

        [Fact]
        public void AfterStopProcessFetchesGiveNullAndRaiseEStopProcessUntilReset()
        {
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write());
            MailID objID = objScan.MailWithSubject("Lunch").m_objMailID;

            // After StopProcess each fetch returns null and raises eStopProcess once, so two
            // fetches give a count of 2.
            objScan.m_objReader.StopProcess();
            Assert.Null(objScan.m_objReader.GetMail(objID));
            Assert.Null(objScan.m_objReader.GetMail(objID));
            Assert.Equal(2, objScan.m_iStops);

            // Reset clears the stop, so the same ID fetches the mail again and no further stop
            // event is counted.
            objScan.m_objReader.Reset();
            Assert.Equal("Lunch", objScan.m_objReader.GetMail(objID).Subject);
            Assert.Equal(2, objScan.m_iStops);
        }

        [Fact]
        public void AMailWhoseXmlFailsToParseIsSkippedAndLogged()
        {
            // The reader logs into this file under the temp path, which is shared by every run, so
            // only text appended after the current length is examined.
            string strLog = Path.Combine(Path.GetTempPath(), "TORTEZA.OLMReader.log");
            string strArchive = new OlmArchive()
                .Add(OlmArchive.MESSAGES + "Inbox/message_1.xml", "<emails><email><OPFMessageCopySubject>Broken</OPFMessageCopySubject>")
                .Add(OlmArchive.MESSAGES + "Inbox/message_2.xml", OlmArchive.Mail("Fine", "a@example.com", "b@example.com", "2024-03-01T09:30:00", "Body"))
                .Write();
            long lLogLength = File.Exists(strLog) ? new FileInfo(strLog).Length : 0;
            RecordingReader objScan = RecordingReader.Scanned(strArchive);

            Assert.Equal("Fine", objScan.m_objMails.Single().Subject);
            // FileShare.ReadWrite lets the log be opened while another handle may still have it
            // open for writing.
            using (FileStream objLog = new FileStream(strLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                objLog.Position = lLogLength;
                Assert.Contains("GetXmlData[Load XML]: System.Xml.XmlException", new StreamReader(objLog).ReadToEnd());
            }
        }

        [Fact]
        public void AScanReportsOnlyTheListedItemKinds()
        {
            // Only contacts and notes are listed, out of the Full archive's five kinds.
            RecordingReader objScan = RecordingReader.Scanned(OlmArchive.Full().Write(), OlmArchive.ScanParamsFor(MailItemType.Contact, MailItemType.Note));

            Assert.Equal(2, objScan.m_objContacts.Count);
            Assert.Equal(2, objScan.m_objNotes.Count);
            Assert.Empty(objScan.m_objMails);
            Assert.Empty(objScan.m_objAttachments);
            Assert.Empty(objScan.m_objAppointments);
            Assert.Empty(objScan.m_objTasks);
            // No mail is scanned, so no .eml file appears in the recorder's output folder.
            Assert.Empty(Directory.GetFiles(objScan.m_strOutput, "*.eml"));

            objScan.Clear();
            // After Clear, GetFolderItems on the notes folder returns its count of 2 and raises
            // both notes again, which refills m_objNotes.
            Assert.Equal(2u, objScan.m_objReader.GetFolderItems(objScan.FolderAt("\\notes\\")));
            Assert.Equal(2, objScan.m_objNotes.Count);
        }
    }
}
