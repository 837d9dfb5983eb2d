/*
 * Turns the appointments XML of a calendar folder into AppointmentItem objects, either all at once
 * with a position index or one at a time on demand. readCalendarProperties walks every
 * appointments/appointment node, gives each a new GUID-based AppointmentID, records that ID's
 * unique string against the node's 1-based position, and hands the item to calendarFoundHandler.
 * ReadCalendarPropertiesOnDemand expects such a position in p_oZipEntry.m_objIdList and uses it to
 * re-select one node from the same XML. Both paths fill the item through addCalendartoPSTExec and
 * then describe any recurrence in text through SetRecurrenceString and MapWeekDays.
 * addCalendartoPSTExec keeps the zone text and offset in the fields m_strZone and
 * m_strTimeToReturn, so these carry over from one appointment to the next. Errors are logged and
 * swallowed at several levels, so a bad appointment usually yields a partly filled item rather
 * than an exception.
 */
namespace TORTEZA.OLMReader
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Xml;
	using System.IO.Compression;
	using TORTEZA.Logger;
	using TORTEZA.MailExaminerCommon;
	using TORTEZA.SysMessagingItems;
	using System.Collections;
	using System.Diagnostics;
	using System.Runtime.InteropServices;
	
	/// <summary>
	/// Class to access the OLM file
	/// </summary>
	
	
	public partial class ZipFile
	{
		#region Read Calendar Properties
		/// <summary>
		/// Builds one AppointmentItem per appointment node and adds one entry to p_objIDList for
		/// each, keyed by the item's unique ID with the node's 1-based position as the value. Each
		/// item is passed to calendarFoundHandler as soon as it is filled, so callers see
		/// appointments one by one rather than as a returned list.
		/// </summary>
		private void readCalendarProperties(string xmlData, FolderID p_objFolderID, ref Hashtable p_objIDList, string p_strFolderPath)
		{
			string strMethodName = "readCalendarProperties";
			AppointmentID objAppntID = null;
			AppointmentItem appItem = null;
			
			XmlDocument oDoc = null;
			XmlNodeList nlAppointments = null;
			try
			{
				
				
				// Read data from xml file
					
				oDoc = new XmlDocument();
					
					
				// A load failure is only logged. The document then stays empty, so the selection
				// below finds no appointments and the loop does not run.
				try
				{
						
					oDoc.LoadXml(xmlData);
				}
				catch (Exception ex)
				{
					m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Load Xml]", ex);
				}
				
				
				nlAppointments = oDoc.SelectNodes("appointments/appointment");
				
				int i = 0;
				
				
				
				// The display path is rebuilt with backslashes under the mailbox name. For
				// example, mailbox "Box" and folder "Calendar/Work" give \\Box\Calendar\Work\ with
				// a trailing backslash. A null folder path throws here and is caught by the outer
				// handler.
				string strFldrPath = p_strFolderPath;
				if (strFldrPath.Contains("/"))
					strFldrPath = strFldrPath.Replace("/","\\");
				
				strFldrPath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" + strFldrPath + "\\";
				
				XmlElement xElement;
				string strZipEntryName ;
				string strMessageID;
				string strUID;
				foreach (XmlNode oNode in nlAppointments)
				{
					
					try
					{
						// The stop flag is checked once per appointment, so a stop request takes
						// effect between items, never inside one.
						if(m_bStopProcess)
						{	
							break;
						}
		
						xElement = (XmlElement)oNode;
						
						// The counter goes up before any step that can fail, so i always equals
						// the node's 1-based position even when earlier items threw.
						// ReadCalendarPropertiesOnDemand relies on that position to find the same
						// node again with index i - 1.
						i = i + 1;
						
						strZipEntryName = m_objCalendarXML.FileName + "_" + i;
						
						// Each appointment gets a new GUID, so its ID differs on every read of the
						// same XML. Only the position stored below ties the ID back to its node.
						strMessageID = Guid.NewGuid().ToString();
						objAppntID = new AppointmentID(m_objMailbox.m_objMailboxID.m_strReaderID, m_objMailbox.m_objMailboxID.m_strMailboxID, p_objFolderID.m_strFolderID, strMessageID);
						strMessageID = null;
						
						appItem = new AppointmentItem();
						
						appItem.m_objIPMClassType = IPMClassType.Appointment;
						appItem.Appointment_ID = objAppntID;
						appItem.FolderPath = strFldrPath;
		
		
						// The item is filled first, and only then is the recurrence text built,
						// because SetRecurrenceString reads the Start, End and RecurrenceObject
						// values that this call sets.
						addCalendartoPSTExec(xElement, ref appItem, m_objScanParams.m_objMode, p_strFolderPath);
						if (appItem.IsRecurring)
							SetRecurrenceString(ref appItem);
						
						xElement = null;
							
						strUID = objAppntID.GetUniqueID();
							
						// Hashtable.Add throws on a duplicate key. The per-item catch then logs
						// the error, and that appointment is never passed to calendarFoundHandler.
						p_objIDList.Add(strUID, i);
						
						
						strZipEntryName = null;
						

					// The handler runs only after the ID has been recorded, so any item a
					// subscriber receives can later be reloaded on demand by its ID.
					if( calendarFoundHandler != null && calendarFoundHandler.GetInvocationList().Length > 0)
							calendarFoundHandler.Invoke(appItem);
					}
					catch (Exception ex)
					{
						m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Error at iterating calendars::]", ex);
					}
				}
				
				strFldrPath = null;
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Error outside for loop] ::", ex);
				
			}
			finally
			{
				objAppntID = null;
				appItem = null;
				oDoc = null;
				nlAppointments = null;
				strMethodName = null;
			}
		}
		#endregion

		#region Set Appointment Recurrence
		/// <summary>
		/// Writes a readable description of the item's recurrence into RecurrenceString, for
		/// example "Occurs every 2 weeks on Monday,Wednesday effective &lt;start date&gt; from
		/// &lt;start time&gt; to &lt;end time&gt;". If RecurrenceObject is null, RecurrenceString
		/// is set to null. If the pattern matches none of the four cases, it is set to the
		/// pattern's enum name. If a sub-object such as DailyRecurrence is missing, the exception
		/// is logged and RecurrenceString is left unchanged.
		/// </summary>
		private void SetRecurrenceString(ref AppointmentItem p_objAppointmentItem)
		{
			string strMethodName = "readCalendarProperties";
			
			
			
			Recurrence recItem = null;
			string strRecPattern = null;
			DateTime dRecStartDate;
			DateTime dRecEndDate;
			Daily dailyRecur = null;
			Weekly weeklyRecur = null;
			Monthly monthlyRecur = null;
			Yearly yearlyRecur = null;
			
			string strTimings = null;
			
			try
			{
				if (p_objAppointmentItem.IsRecurring == true)
				{
					// The time range comes from the item's own Start and End, not from the
					// recurrence object. This is why the caller must fill those values before
					// calling here.
					strTimings = p_objAppointmentItem.Start.ToShortTimeString() + " to " + p_objAppointmentItem.End.ToShortTimeString();
					
					recItem = p_objAppointmentItem.RecurrenceObject;
					
					if (recItem != null)
					{
						dRecStartDate = recItem.RecurrenceStartDate;
						
						
						// The enum name is lowered before it is compared, so a pattern of DAILY
						// matches "daily". The unlowered name stays in strRecPattern as the
						// fallback text.
						strRecPattern = recItem.RecurrencePattern.ToString();
						
						if (strRecPattern.ToLower().Equals("daily"))
						{
							dailyRecur = recItem.DailyRecurrence;
							
							if (dailyRecur.NoEndDate == true)
							{
								
								if (dailyRecur.EveryWeekDay == true)
								{
									strRecPattern = "Occurs every weekday effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
								else
								{
									// Only an interval above 1 produces "every N days". An
									// interval of 0 or 1 both read as "every day".
									int iRecInterval = dailyRecur.Interval;
									
									if (iRecInterval > 1)
									{
										strRecPattern = "Occurs everey " + iRecInterval + "days effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
									}
									else
										strRecPattern = "Occurs everey day effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
							}
							else
							{
								dRecEndDate = recItem.RecurrenceEndDate;
								
								
								if (dailyRecur.EveryWeekDay == true)
								{
									strRecPattern = "Occurs every weekday effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
								else
								{
									int iRecInterval = dailyRecur.Interval;
									
									if (iRecInterval > 1)
									{
										strRecPattern = "Occurs everey " + iRecInterval + "days effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
									}
									else
										strRecPattern = "Occurs everey day effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
							}
						}
						else if (strRecPattern.ToLower().Equals("weekly"))
						{
							weeklyRecur = recItem.WeeklyRecurrence;
							
							int iRecInterval = weeklyRecur.Interval;
								
							string strWeekDays = weeklyRecur.WeekDays;
							if (weeklyRecur.NoEndDate == true)
							{
								// MapWeekDays turns the stored day numbers into names. For
								// example, "1;3" becomes "Monday,Wednesday". The end date is read
								// only in the bounded branches below, where it is used.
								MapWeekDays(ref strWeekDays);
								
								if (iRecInterval > 1)
								{
									strRecPattern = "Occurs every " + iRecInterval + " weeks on " + strWeekDays + " effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
								else
									strRecPattern = "Occurs every " + strWeekDays + " effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
							}
							else
							{
								dRecEndDate = recItem.RecurrenceEndDate;
								MapWeekDays(ref strWeekDays);
								if (iRecInterval > 1)
								{
									strRecPattern = "Occurs every " + iRecInterval + " weeks on " + strWeekDays + " effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
								else
									strRecPattern = "Occurs every " + strWeekDays + " effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
							}
						}
						else if (strRecPattern.ToLower().Equals("monthly"))
						{
							monthlyRecur = recItem.MonthlyRecurrence;
							
							RecSubType recSubType = monthlyRecur.RecSubType;
							

							int iRecInterval = monthlyRecur.Interval;
							if (monthlyRecur.NoEndDate == true)
							{
								// A subtype other than Absolute or Relative matches neither
								// branch, so the text stays as the enum name "MONTHLY".
								if (recSubType == RecSubType.Absolute)
								{
									strRecPattern = "Occurs day " + monthlyRecur.DayOfMonth + " of every " + iRecInterval + " months effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
								else if (recSubType == RecSubType.Relative)
								{
									strRecPattern = "Occurs the " + monthlyRecur.RepeatforUnit + " of every " + iRecInterval + " months effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
							}
							else
							{
								dRecEndDate = recItem.RecurrenceEndDate;
								if (recSubType == RecSubType.Absolute)
								{
									strRecPattern = "Occurs day " + monthlyRecur.DayOfMonth + " of every " + iRecInterval + " months effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
								else if (recSubType == RecSubType.Relative)
								{
									strRecPattern = "Occurs the " + monthlyRecur.RepeatforUnit + " of every " + iRecInterval + " months effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
							}
						}
						else if (strRecPattern.ToLower().Equals("yearly"))
						{
							yearlyRecur = recItem.YearlyRecurrence;
							
							int iRecInterval = yearlyRecur.Interval;
							
							RecSubType recSubType = yearlyRecur.RecSubType;
							
							// Only the month, the day or the weekday, and the dates appear in the
							// yearly text. The interval read above is not used in it.
							if (yearlyRecur.NoEndDate == true)
							{
								
								if (recSubType == RecSubType.Absolute)
								{
									strRecPattern = "Occurs every " + yearlyRecur.MonthOfYearEnum.ToString() + " " + yearlyRecur.DayOfMonth + " effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
								else
								{
									strRecPattern = "Occurs the " + yearlyRecur.RepeatforUnit + " " + yearlyRecur.WeekDaysEnum.ToString() + " of " + yearlyRecur.MonthOfYearEnum.ToString() + " effective " + dRecStartDate.ToShortDateString() + " from " + strTimings;
								}
							}
							else
							{
								dRecEndDate = recItem.RecurrenceEndDate;
								if (recSubType == RecSubType.Absolute)
								{
									strRecPattern = "Occurs every " + yearlyRecur.MonthOfYearEnum.ToString() + " " + yearlyRecur.DayOfMonth + " effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
								else
								{
									strRecPattern = "Occurs the " + yearlyRecur.RepeatforUnit + " " + yearlyRecur.WeekDaysEnum.ToString() + " of " + yearlyRecur.MonthOfYearEnum.ToString() + " effective " + dRecStartDate.ToShortDateString() + " until " + dRecEndDate.ToShortDateString() + " from " + strTimings;
								}
							}
						}
					}
					// This assignment is the last step, so any exception thrown while the text is
					// built leaves the previous RecurrenceString in place.
					p_objAppointmentItem.RecurrenceString = strRecPattern;
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
			}
			finally
			{
				recItem = null;
				strRecPattern = null;
				dailyRecur = null;
				weeklyRecur = null;
				monthlyRecur = null;
				yearlyRecur = null;
				strTimings = null;
			}
		}
		#endregion

		#region Map Weekdays
		/// <summary>
		/// Turns a semicolon-separated list of day numbers (0 = Sunday through 6 = Saturday) into
		/// comma-separated day names, writing the result back through the ref parameter. A null
		/// input throws at Trim, which is logged, and the value is left unchanged.
		/// </summary>
		private void MapWeekDays(ref string p_weekDays)
		{
			string strMethodName = "MapWeekDays";
			
			string[] arrDays = null;
			string strDays = string.Empty;
			
			
			try
			{
				p_weekDays = p_weekDays.Trim();
				
				// Only the whole string is trimmed, so a token with spaces around it, such as "
				// 3", matches no day.
				arrDays = p_weekDays.Split(';');
				foreach (string day in arrDays)
				{
					if (day.Equals("0"))
						strDays = strDays + "Sunday";
					else if (day.Equals("1"))
						strDays = strDays + "Monday";
					else if (day.Equals("2"))
						strDays = strDays + "Tuesday";
					else if (day.Equals("3"))
						strDays = strDays + "Wednesday";
					else if (day.Equals("4"))
						strDays = strDays + "Thursday";
					else if (day.Equals("5"))
						strDays = strDays + "Friday";
					else if (day.Equals("6"))
						strDays = strDays + "Saturday";
					
					// A comma is added after every token, even one that matched no day. Thus
					// "1;7;3" gives "Monday,,Wednesday". Only leading and trailing commas are
					// removed below.
					strDays = strDays + ",";
					
				}
				
				
				strDays = strDays.Trim(',');
				
				p_weekDays = strDays;
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName, ex);
			}
		}
		
		#endregion
		#region Read Calendar On Demand
		/// <summary>
		/// Reloads a single appointment into p_objAppointment by re-parsing the folder XML and
		/// picking the node whose 1-based position p_oZipEntry.m_objIdList holds for p_objID. The
		/// XML must list the appointments in the same order as when the position was recorded,
		/// because the lookup works by index.
		/// </summary>
		private void ReadCalendarPropertiesOnDemand(string xmlData, AppointmentID p_objID, ref AppointmentItem p_objAppointment, TORTEZA.MailExaminerCommon.Mode p_objMode, string p_strFolderPath, ZipFileObjectEntry p_oZipEntry)
		{
			string strMethodName = "ReadCalendarPropertiesOnDemand";
			
			XmlDocument oDoc = null;
			XmlNodeList nlAppointments = null;
			try
			{
				
				
				// A stop request leaves p_objAppointment exactly as the caller passed it in.
				if (m_bStopProcess)
					return;
				
				// Read data from xml file
				
				oDoc = new XmlDocument();
				
				
				try
				{
					
					oDoc.LoadXml(xmlData);
				}
				catch (Exception ex)
				{
					m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Read Xml]", ex);
				}
				
				
				nlAppointments = oDoc.SelectNodes("appointments/appointment");
				
				int i = 0;
				
				
				
				
				
				string strFldrPath = p_strFolderPath;
				if (strFldrPath.Contains("/"))
					strFldrPath = strFldrPath.Replace("/","\\");
				
				strFldrPath = "\\\\" + m_objMailbox.m_strMailboxName + "\\" + strFldrPath + "\\";
				
				string UID;
				
				
				try
				{
					
					UID = p_objID.GetUniqueID();
					
					// If the ID has no entry, the indexer returns null, and the unboxing cast
					// throws. The inner catch logs this and leaves the appointment unfilled.
					i = (int)p_oZipEntry.m_objIdList[UID];
					UID = null;
					
					XmlNode child = nlAppointments[i - 1];
					
					XmlElement xElement = (XmlElement)child;
					
					
					
					p_objAppointment.m_objIPMClassType = IPMClassType.Appointment;
					
					// Unlike readCalendarProperties, this path does not set Appointment_ID, so the
					// caller's item keeps whatever ID it already had. FolderPath is set after the
					// fill.
					addCalendartoPSTExec(xElement, ref p_objAppointment, p_objMode, p_strFolderPath);
					
					if (p_objAppointment.IsRecurring == true)
						SetRecurrenceString(ref p_objAppointment);
					p_objAppointment.FolderPath = strFldrPath;
					strFldrPath = null;
				}
				catch (Exception ex)
				{
					m_objLogFile.LogError(CLASS_NAME, strMethodName , ex);
				}
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME,strMethodName + "[Error outside for loop ::]", ex);
				
			} finally
			{
				oDoc = null;
				nlAppointments = null;
			}
		}
		#endregion
		#region Add Calendar to PST(Exec)
		/// <summary>
		/// Copies one appointment element's properties onto the item: time zone and offset, start
		/// and end, text fields, reminder, all-day flag, attendees, busy status, recurrence and
		/// categories. An exception in the main block is logged and ends the fill early, so the
		/// fields set before it stay filled. The directory step afterwards runs in its own try
		/// block. Entry and exit markers are written through LogError.
		/// </summary>
		private void addCalendartoPSTExec(XmlElement oCalendarElement, ref AppointmentItem p_objAppointmentItem, TORTEZA.MailExaminerCommon.Mode p_objMode, string p_strFolderPath)
		{
			m_objLogFile.LogError(CLASS_NAME," === IN addCalendartoPSTExec ", "");
			if(m_bStopProcess)
				return;
			string strMethodName = "addCalendartoPSTExec";
			
			string strTimeZone 	= null;
			string strStartTime 	= DateTime.MinValue.ToString();
			
			string strEndTime = null;
			
			
			try
			{
			try
			{
				// m_strZone and m_strTimeToReturn are fields. If this block throws, for example on
				// a zone text shorter than 10 characters, the offset from the previous appointment
				// is still in m_strTimeToReturn and is used for the dates below.
				m_strZone = RetrieveProperties("OPFCalendarEventCopyTimeZone", oCalendarElement);
				
				
				try
				{
					
					int i = -1;
					int j = -1;
					
					// The zone name is whatever follows the first ')'. For "(GMT-08:00) Pacific
					// Time" this is " Pacific Time", leading space included. Without both brackets
					// the name stays null.
					i = m_strZone.IndexOf("(");
					j = m_strZone.IndexOf(")");
					
					if (i != -1 && j != -1)
						strTimeZone = m_strZone.Substring(j + 1);
					
					
				}
				catch (Exception ex)
				{
					m_objLogFile.LogError(CLASS_NAME, strMethodName + "[While getting TimeZone string]", ex);
				}
				
				m_objLogFile.LogError(CLASS_NAME," === Timezhone is ---- " + strTimeZone, "");
				
				p_objAppointmentItem.TimeZone = strTimeZone;
				
				
				p_objAppointmentItem.EndTimeZone = strTimeZone;
				
				p_objAppointmentItem.StartTimeZone = strTimeZone;
				
				
				if (m_strZone.Contains("(UTC)")==true)
				{
					m_strTimeToReturn = "+00:00";
					m_objLogFile.LogError(CLASS_NAME," === contains UTC so  m_strTimeToReturn is +00:00.", "");
				}
				else
				{
					// The offset is read from fixed positions 4 to 9. For "(GMT-08:00) Pacific
					// Time" this gives "-08:00". Zone text containing "(UTC)" skips this step and
					// uses "+00:00".
					m_strTimeToReturn = m_strZone.Substring(4, 6);
					m_objLogFile.LogError(CLASS_NAME," === m_strTimeToReturn is :- "+m_strTimeToReturn, "");
				}
				
				// Continuing the example, "-08:00" becomes "-08.00", which is passed to
				// readHeaderDateValues. The item's offsets get "-0800", with the dot removed.
				m_strTimeToReturn = m_strTimeToReturn.Replace(':', '.');
				
				string strTimeToSet = m_strTimeToReturn.Replace(".", "");
				
				p_objAppointmentItem.StartTimeZoneOffset = strTimeToSet;
				p_objAppointmentItem.EndTimeZoneOffset = strTimeToSet;
				
			}
			
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName + "addCalendartoPSTExec(TimeZoneString) ::" + m_strZone, ex);
			}

			// strStartTime always starts as DateTime.MinValue text, so this branch always runs.
			if (strStartTime != null && strStartTime == DateTime.MinValue.ToString())
			{
				strStartTime = readHeaderDateValues("OPFCalendarEventCopyStartTime", oCalendarElement, m_strTimeToReturn);
			}
			m_objLogFile.LogError(CLASS_NAME," === IN  f_StrDateTimeTemp 1 is :- "+strStartTime, "");
			// Convert.ToDateTime returns DateTime.MinValue for null and throws for text it cannot
			// parse. An exception here skips every later property of this appointment.
			p_objAppointmentItem.Start	= Convert.ToDateTime(strStartTime);
			
			strEndTime = readHeaderDateValues("OPFCalendarEventCopyEndTime", oCalendarElement, m_strTimeToReturn);
			m_objLogFile.LogError(CLASS_NAME," === IN  EndTime 1 is :- "+strEndTime, "");
			p_objAppointmentItem.End = Convert.ToDateTime(strEndTime);
			
			
			p_objAppointmentItem.Subject				= RetrieveProperties("OPFCalendarEventCopySummary", oCalendarElement);
			
			p_objAppointmentItem.Body			= RetrieveProperties("OPFCalendarEventCopyDescriptionPlain", oCalendarElement);
			
			p_objAppointmentItem.Location			= RetrieveProperties("OPFCalendarEventCopyLocation", oCalendarElement);
			
			p_objAppointmentItem.Categories			= RetrieveProperties("OPFCalendarEventCopyCategoryList", oCalendarElement);
			
			
			//by default it is meeting
			p_objAppointmentItem.AppoinmentType		= AppoinmentType.Meeting;
			
			p_objAppointmentItem.Organizer			= RetrieveProperties("OPFCalendarEventCopyOrganizer", oCalendarElement);
			
			// A missing value converts to 0. Non-numeric text throws and ends the fill.
			p_objAppointmentItem.Sensitivity = Convert.ToInt32(RetrieveProperties("OPFCalendarEventGetIsPrivate", oCalendarElement));
			
			string strHasReminder = RetrieveProperties("OPFCalendarEventGetHasReminder", oCalendarElement);
			
			if (strHasReminder == "1")
			{
				strHasReminder = null;
				
				p_objAppointmentItem.ReminderSet = true;
				
				string strRem1 = RetrieveProperties("OPFCalendarEventCopyReminderDelta", oCalendarElement);
				
				if ((strRem1 != null) && (strRem1 != ""))
				{
					// The value is divided by 60 using integer division and then made positive.
					// For example, "-900" gives 15 minutes. A reminder flag other than "0" or "1"
					// leaves ReminderSet untouched.
					p_objAppointmentItem.ReminderMinutesBeforeStart = Math.Abs(Convert.ToInt32(strRem1) / 60);
					strRem1 = null;
				}
			}
			else if (strHasReminder == "0")
			{
				strHasReminder = null;
				
				p_objAppointmentItem.ReminderSet = false;
			}
			
			
			string strAllDayEvent = RetrieveProperties("OPFCalendarEventGetIsAllDayEvent", oCalendarElement);
			
			// Only "1" overrides the default Meeting type with AllDayEvent. Any other value leaves
			// the type as Meeting.
			if (strAllDayEvent == "0")
			{
				strAllDayEvent = null;
				
				p_objAppointmentItem.AllDayEvent = false;
			}
			else if (strAllDayEvent == "1")
			{
				strAllDayEvent = null;
				
				p_objAppointmentItem.AllDayEvent = true;
				
				p_objAppointmentItem.AppoinmentType = AppoinmentType.AllDayEvent;
			}
			
			
			// The element is cloned first, so the clone has no parent. This makes the "//" search
			// start at the clone and find only this appointment's attendees, not those of every
			// appointment in the document.
			XmlNodeList nodeList = oCalendarElement.Clone().SelectNodes("//OPFCalendarEventCopyAttendeeList//appointmentAttendee");
			string attendeesAddress = "";
			string attendeesname = "";
			string attendeestype = "";
			string attendeestatus = "";
			
			foreach (XmlNode child in nodeList)
			{
				if (child.Attributes["OPFCalendarAttendeeAddress"] != null)
				{
					attendeesAddress = attendeesAddress + RetrieveAttendee("OPFCalendarAttendeeAddress", child) + ";";
				}
				
				if (child.Attributes["OPFCalendarAttendeeName"] != null)
				{
					attendeesname = attendeesname + RetrieveAttendee("OPFCalendarAttendeeName", child) + ",";
				}
				
				if (child.Attributes["OPFCalendarAttendeeType"] != null)
				{
					attendeestype = attendeestype + RetrieveAttendee("OPFCalendarAttendeeType", child) + ",";
				}
				
				// MeetingStatus is overwritten for each attendee that has a status, so the last
				// such attendee in document order decides the value.
				if (child.Attributes["OPFCalendarAttendeeStatus"] != null)
				{
					attendeestatus = RetrieveAttendee("OPFCalendarAttendeeStatus", child);
					p_objAppointmentItem.MeetingStatus = Convert.ToInt32(attendeestatus);
				}
				
			}
			nodeList = null;
			
			// Only the semicolon-joined addresses reach the item, as its To field.
			attendeesAddress = attendeesAddress.TrimEnd(';');
			
			attendeesname = attendeesname.TrimEnd(',');
			attendeestype = attendeestype.TrimEnd(',');
			
			
			p_objAppointmentItem.To = attendeesAddress;
			
			attendeesAddress = null;
			attendeesname = null;
			attendeestype = null;
			p_objAppointmentItem.BusyStatus = Convert.ToInt32(RetrieveProperties("OPFCalendarEventCopyFreeBusyStatus", oCalendarElement));
			
			//Recurrence Properties.
			string isRecurring = string.Empty;
			// GetElementsByTagName returns an empty list when the element is absent, and indexing
			// it yields null. So a missing flag leaves the appointment non-recurring.
			if (oCalendarElement.GetElementsByTagName("OPFCalendarEventIsRecurring")[0] != null)
			{
				isRecurring = RetrieveProperties("OPFCalendarEventIsRecurring", oCalendarElement);
			}
			
			
			if (isRecurring == "1")
			{
				isRecurring = null;
				
				Recurrence objRecurrence = new Recurrence();
				p_objAppointmentItem.IsRecurring = true;
				
				RecProperties objRecProp = new RecProperties();
				
				// Each case sets the pattern and fills objRecProp through getRecurrence, then
				// copies the values into a matching Daily, Weekly, Monthly or Yearly object. An
				// unknown pattern type builds no sub-object, and the dates below are still parsed
				// from objRecProp.
				string strPatternType = RetrieveProperties("OPFRecurrencePatternType", oCalendarElement);
				
				objRecurrence.MoveRecurrence = MoveRecurrence.Standard;
				
				if (!string.IsNullOrEmpty(strPatternType))
				{
					switch (strPatternType)
					{
						case "OPFRecurrencePatternAbsoluteYearly":
							objRecurrence.RecurrencePattern = RecType.YEARLY;
							
							getRecurrence(oCalendarElement, ref objRecProp, RecPattern.AbsoluteYearly);
							
							
							Yearly oYearlyAbs = new Yearly();
							setAbsoluteYearlyRecurrence(objRecProp, ref oYearlyAbs);
							objRecurrence.YearlyRecurrence = oYearlyAbs;
							oYearlyAbs = null;
							
							break;
						case "OPFRecurrencePatternRelativeYearly":
							objRecurrence.RecurrencePattern = RecType.YEARLY;
							
							getRecurrence(oCalendarElement, ref objRecProp, RecPattern.RelativeYearly);
							
							
							Yearly oYearlyRel = new Yearly();
							setRelativeYearlyRecurrence(objRecProp, ref oYearlyRel);
							objRecurrence.YearlyRecurrence = oYearlyRel;
							oYearlyRel = null;
							
							break;
						case "OPFRecurrencePatternDaily":
							objRecurrence.RecurrencePattern = RecType.DAILY;
							getRecurrence(oCalendarElement, ref objRecProp, RecPattern.Daily);
							
							Daily oDaily = new Daily();
							
							setDailyRecurrence(objRecProp, ref oDaily);
							objRecurrence.DailyRecurrence = oDaily;
							oDaily = null;
							
							break;
						case "OPFRecurrencePatternAbsoluteMonthly":
							objRecurrence.RecurrencePattern = RecType.MONTHLY;
							
							getRecurrence(oCalendarElement, ref objRecProp, RecPattern.AbsoluteMonthly);
							
							Monthly oMonthlyAbs = new Monthly();
							
							setAbsoluteMonthlyRecurrence(objRecProp, ref oMonthlyAbs);
							objRecurrence.MonthlyRecurrence = oMonthlyAbs;
							oMonthlyAbs = null;
							
							break;
						case "OPFRecurrencePatternRelativeMonthly":
							objRecurrence.RecurrencePattern = RecType.MONTHLY;
							
							getRecurrence(oCalendarElement, ref objRecProp, RecPattern.RelativeMonthly);
							
							Monthly oMonthlyRel = new Monthly();
							
							setRelativeMonthlyRecurrence(objRecProp, ref oMonthlyRel);
							objRecurrence.MonthlyRecurrence = oMonthlyRel;
							oMonthlyRel = null;
							
							break;
						case "OPFRecurrencePatternWeekly":
							objRecurrence.RecurrencePattern = RecType.WEEKLY;
							
							getRecurrence(oCalendarElement, ref objRecProp, RecPattern.Weekly);
							
							Weekly oWeekly = new Weekly();
							
							setWeeklyRecurrence(objRecProp, ref oWeekly);
							objRecurrence.WeeklyRecurrence = oWeekly;
							oWeekly = null;
							
							break;
					}
					
				}
				
				strPatternType = null;
				
				// IsRecurring is already true at this point. If the start date fails to parse, the
				// item stays marked recurring but this call does not set a RecurrenceObject.
				objRecurrence.RecurrenceStartDate = DateTime.Parse(objRecProp.StrStartDate);
				
				// The end date is set only when the recurrence is bounded and the text is not the
				// marker "No End Date".
				if (!objRecProp.BNoEndDate)
				{
					if (!objRecProp.StrEndDate.Equals("No End Date"))
						objRecurrence.RecurrenceEndDate = DateTime.Parse(objRecProp.StrEndDate);
				}
				
				objRecurrence.Duration = objRecProp.IntDuration;
				p_objAppointmentItem.RecurrenceObject = objRecurrence;
				objRecurrence = null;
				
			}
			
			isRecurring = null;
			
			string strCategories = "";
			
			// This runs on a clone for the same reason as the attendee search. When named
			// categories are found, they replace the CategoryList text assigned earlier. For
			// example, two categories named A and B give "A,B".
			XmlNode objCategoryList = oCalendarElement.Clone().SelectSingleNode("//OPFCalendarEventCopyCategoryList");
			
			if (objCategoryList != null)
			{
				foreach (XmlNode objCategory in objCategoryList)
				{
					if (objCategory.Attributes["OPFCategoryCopyName"] != null)
					{
						strCategories = strCategories + objCategory.Attributes["OPFCategoryCopyName"].Value + ",";
					}
				}
			}
			
			if (!string.IsNullOrEmpty(strCategories))
			{
				p_objAppointmentItem.Categories = strCategories.TrimEnd(',');
				strCategories = null;
			}
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName, "addCalendartoPSTExec -> Error at iterating calendars::" + ex.Message + ex.StackTrace);
			}
			
			try
			{
				// A stop request here returns before the exit marker is logged.
				if (m_bStopProcess)
					return;
				string strFilePath = null;
				if (p_strFolderPath.Contains("/"))
					p_strFolderPath = p_strFolderPath.Replace("/","\\");
				
				
				
				// p_strFolderPath is a by-value parameter, so replacing it with m_sPathToSave
				// affects only this method. The save directory is created if it does not exist.
				p_strFolderPath = m_sPathToSave;
				
				if (! Directory.Exists(p_strFolderPath))
					Directory.CreateDirectory(p_strFolderPath);
				
				if (TORTEZA.MailExaminerCommon.Mode.Folder .Equals(p_objMode))
					File.Delete(strFilePath);
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Generate ICS File]", ex);
			}
			m_objLogFile.LogError(CLASS_NAME," === OUT addCalendartoPSTExec ", "");
		}
		#endregion
		#region "Set Weekly Recurrence Object"
		/// <summary>
		/// Copies the weekly values from p_objRecProp onto p_objWeekly. The trailing ';' is removed
		/// from the day list, so "1;3;" becomes "1;3", the form that MapWeekDays expects.
		/// </summary>
		private void setWeeklyRecurrence(RecProperties p_objRecProp, ref Weekly p_objWeekly)
		{
			string strMethodName = "setWeeklyRecurrence";
			try
			{
				
				
				p_objWeekly.Interval = p_objRecProp.IntInterval;
				
				p_objWeekly.NoEndDate = p_objRecProp.BNoEndDate;
				
				if (!string.IsNullOrEmpty(p_objRecProp.strWeekDaysNum))
				{
					// If the list has no ';', LastIndexOf returns -1 and Remove throws. The outer
					// catch logs this, and neither WeekDays nor Occurrence is set.
					int index = p_objRecProp.strWeekDaysNum.LastIndexOf(";");
					p_objRecProp.strWeekDaysNum = p_objRecProp.strWeekDaysNum.Remove(index, 1);
					p_objWeekly.WeekDays = p_objRecProp.strWeekDaysNum;
				}
				
				try
				{
					// A bad occurrence count is logged in its own catch, so the interval, end flag
					// and days that were already copied are kept.
					if (!string.IsNullOrEmpty(p_objRecProp.StrOccurrences))
						p_objWeekly.Occurrence = Int32.Parse(p_objRecProp.StrOccurrences);
				}
				catch (Exception ex)
				{
					m_objLogFile.LogError(CLASS_NAME, strMethodName + "[Set Occurrence]", ex);
				}
				
				
			}
			catch (Exception ex)
			{
				m_objLogFile.LogError(CLASS_NAME, strMethodName , ex);
			}
			strMethodName = null;
			
		}
		#endregion
	}
}
