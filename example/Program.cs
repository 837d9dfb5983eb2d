/*
 * Sets up a scan for mails, contacts, appointments, tasks and notes on one thread, prints one
 * console line for each event the reader raises, then runs ReadZipEML on the archive path and
 * output folder given as arguments. Each handler casts the object it receives to the item type
 * that event carries, so a handler on the wrong event would throw an InvalidCastException.
 */
using System;
using System.Collections;
using TORTEZA.MailExaminerCommon;
using TORTEZA.OLMReader;
using TORTEZA.SysMessagingItems;
using TORTEZA.SysReader2Helper;

namespace TORTEZA.OLMReader.Example
{
    /// <summary>
    /// Scans an .olm file into an output folder and prints one line per item found.
    /// Usage: Example.exe file.olm output-folder
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] p_arrArgs)
        {
            // Any argument count other than two prints the usage line and exits with code 2. Once
            // reading has started, the program returns 0.
            if (p_arrArgs.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe <file.olm> <output folder>");
                return 2;
            }

            ScanParams objScanParams = new ScanParams();
            objScanParams.m_iNumOfThreadsInPool = 1;
            // By the ScanParams contract, this list names the MailItemType kinds to report, and
            // all five are listed here.
            objScanParams.m_ObjScanObjectList = new ArrayList { MailItemType.EMAIL, MailItemType.Contact, MailItemType.Calender, MailItemType.Task, MailItemType.Note };

            ZipReader objReader = new ZipReader();
            objReader.m_objMailBox = new Mailbox("reader-1", "mailbox-1", "Sample");
            objReader.eFolder += p_obj => Console.WriteLine("folder      " + ((Folder)p_obj).m_folderPath);
            objReader.eMail += p_obj => Console.WriteLine("mail        " + ((Mail)p_obj).Subject + " <" + ((Mail)p_obj).SenderEmailAddress + ">");
            objReader.eAttachment += p_obj => Console.WriteLine("attachment  " + ((Attachment)p_obj).FileName);
            objReader.eContact += p_obj => Console.WriteLine("contact     " + ((ContactItem)p_obj).FirstName + " " + ((ContactItem)p_obj).LastName);
            // The recurrence text is appended only when IsRecurring is true. A recurring "Review"
            // prints as "appointment Review (" followed by its RecurrenceString and ")".
            objReader.eCalendar += p_obj => Console.WriteLine("appointment " + ((AppointmentItem)p_obj).Subject
                + (((AppointmentItem)p_obj).IsRecurring ? " (" + ((AppointmentItem)p_obj).RecurrenceString + ")" : ""));
            objReader.eTask += p_obj => Console.WriteLine("task        " + ((TaskItem)p_obj).Subject);
            objReader.eNote += p_obj => Console.WriteLine("note        " + ((NoteItem)p_obj).Subject);
            objReader.eGetMailBox += p_obj => Console.WriteLine("mailbox     " + ((Mailbox)p_obj).m_strMailboxName);
            objReader.ePecentage += p_iPercent => Console.WriteLine("progress    " + p_iPercent + "%");
            objReader.eStopProcess += () => Console.WriteLine("stopped");

            // Every handler is attached before this call, so any event raised while it runs is
            // printed.
            objReader.ReadZipEML(p_arrArgs[0], p_arrArgs[1], objScanParams);
            return 0;
        }
    }
}
