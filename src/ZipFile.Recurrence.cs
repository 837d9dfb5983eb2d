/*
 * Reads recurrence data for calendar events and tasks out of XML elements into a RecProperties
 * object, then copies that object onto Daily, Monthly or Yearly recurrence objects. getRecurrence
 * and getTaskRecurrence pull child-element text through RetrieveProperties and fill the start and
 * end dates, interval, occurrences, duration, month, day of month, week and day fields. The
 * set*Recurrence methods read those fields back, turning month, week and day strings into enum
 * values through setMonthValue, setWeekValue and setDayValue. Failures are logged through
 * m_objLogFile and not rethrown, so targets can be left partly filled. SplittingXMLContent
 * separately cuts one concatenated contacts XML string into per-contact fragments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Linq;
using System.Text.RegularExpressions;
using TORTEZA.Logger;
using MailBee;
using MailBee.Mime;
using TORTEZA.SysMessagingItems;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace TORTEZA.OLMReader
{
    /// <summary>
    /// Class to read .zip.
    /// </summary>
    public partial class ZipFile
    {
        #region private methods


        /// <summary>
        /// Provides the Recurrence Details for the Recurring Events (Daily) since in .olm Daily is not category.
        /// </summary>
        /// <param name="p_objRecProp">Recurrence Structure Class</param>
        /// <param name="p_objDaily">An Object of TORTEZA.SysMessagingItems.Daily Class</param>
        private void setDailyRecurrence(RecProperties p_objRecProp, ref Daily p_objDaily)
        {
            // The constant only labels log entries. The parse step below is wrapped in its own
            // try, so a bad occurrence count does not undo the interval and end flag already
            // copied.
            const string METHOD_NAME = "setDailyRecurrence";
            try
            {
                // Interval and NoEndDate are copied as they are, with no default or range check
                // here. getRecurrence sets IntInterval only when the interval element is present.
                p_objDaily.Interval = p_objRecProp.IntInterval;
                p_objDaily.NoEndDate = p_objRecProp.BNoEndDate;
                try
                {
                    // getRecurrence fills StrOccurrences only when the series has an end, so a
                    // series with no end skips this step and Occurrence keeps its old value.
                    if (!string.IsNullOrEmpty(p_objRecProp.StrOccurrences))
                        p_objDaily.Occurrence = int.Parse(p_objRecProp.StrOccurrences);
                }
                catch (Exception objException)
                {
                    // Logs only; the method returns normally and the caller cannot tell that
                    // parsing failed.
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objException);
                }                
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
        }


        /// <summary>
        /// This Method will set relative monthly recurrence properties.
        /// </summary>
        /// <param name="p_objRecProp">Recurrence Structure Class</param>
        /// <param name="p_objMonthly">An Object of TORTEZA.SysMessagingItems.Monthly Class</param>
        private void setRelativeMonthlyRecurrence(RecProperties p_objRecProp, ref Monthly p_objMonthly)
        {
            const string METHOD_NAME = "setRelativeMonthlyRecurrence";
            try
            {
                // Relative means "nth weekday of the month", built from the week.day pairs
                // collected by the non-weekly branch of getRecurrence.
                p_objMonthly.RecSubType = RecSubType.Relative;
                p_objMonthly.Interval = p_objRecProp.IntInterval;
                p_objMonthly.NoEndDate = p_objRecProp.BNoEndDate;
                // strWeek_day holds entries of the form "week.day;", for example "2.1;2.3;" for
                // the second Monday and second Wednesday.
                if (!string.IsNullOrEmpty(p_objRecProp.strWeek_day))
                {
                    // This strips the trailing separator, so "2.1;2.3;" becomes "2.1;2.3". If the
                    // string has no ';', LastIndexOf gives -1 and Remove throws
                    // ArgumentOutOfRangeException, which the outer catch logs, and the occurrence
                    // step is skipped.
                    int index = p_objRecProp.strWeek_day.LastIndexOf(";");
                    // The trimmed value is written back into p_objRecProp itself before being
                    // copied, so the RecProperties object no longer ends in ';' after this call.
                    p_objRecProp.strWeek_day = p_objRecProp.strWeek_day.Remove(index, 1);
                    p_objMonthly.Week_Day = p_objRecProp.strWeek_day;
                }
                // Runs only if the week/day trimming above did not throw, because that failure
                // jumps straight to the outer catch.
                try
                {
                    if (!string.IsNullOrEmpty(p_objRecProp.StrOccurrences))
                        p_objMonthly.Occurrence = int.Parse(p_objRecProp.StrOccurrences);
                }
                catch (Exception objException)
                {
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objException);
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }

        }


        /// <summary>
        /// This Method will set Absolute month recurrence properties.
        /// </summary>
        /// <param name="p_objRecProp">Recurrence Structure Class</param>
        /// <param name="p_objMonthly">An Object of TORTEZA.SysMessagingItems.Monthly Class</param>
        private void setAbsoluteMonthlyRecurrence(RecProperties p_objRecProp, ref Monthly p_objMonthly)
        {
            const string METHOD_NAME = "setAbsoluteMonthlyRecurrence";
            try
            {
                // Absolute means a fixed day number in the month, taken from StrDayOfMonth and not
                // from the weekday fields.
                p_objMonthly.RecSubType = RecSubType.Absolute;
                // DayOfMonth is passed on as the raw string read from the XML, with no parsing or
                // check that it lies in 1 to 31.
                p_objMonthly.DayOfMonth = p_objRecProp.StrDayOfMonth;
                p_objMonthly.Interval = p_objRecProp.IntInterval;
                p_objMonthly.NoEndDate = p_objRecProp.BNoEndDate;
                try
                {
                    if (!string.IsNullOrEmpty(p_objRecProp.StrOccurrences))
                        p_objMonthly.Occurrence = int.Parse(p_objRecProp.StrOccurrences);
                }
                catch (Exception objException)
                {
                    // The bracketed suffixes tell the two failure points apart in the log, since
                    // both use the same method name.
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[While parsing Occurrence]", objException);
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main Method]", objEx);
            }
        }


        /// <summary>
        /// This Method will set Relative Yearly Recurrence.
        /// </summary>
        /// <param name="p_objRecProp">Recurrence Structure Class</param>
        /// <param name="p_objYearly">An Object of TORTEZA.SysMessagingItems.Yearly Class</param>
        private void setRelativeYearlyRecurrence(RecProperties p_objRecProp, ref Yearly p_objYearly)
        {
            const string METHOD_NAME = "setRelativeYearlyRecurrence";
            try
            {
                // default(Months) and default(Weeks) remain if the matching string fits no case in
                // the helpers. The weekday falls back to Monday for the same reason.
                Months monthEnum = default(Months);
                Weeks weekEnum = default(Weeks);
                WeekDays weekDaysEnum = WeekDays.Monday;
                p_objYearly.RecSubType = RecSubType.Relative;
                // setMonthValue lowercases its input, so a null StrMonth throws inside that
                // helper. It is logged there and monthEnum keeps its default while this method
                // carries on.
                setMonthValue(p_objRecProp.StrMonth, ref monthEnum);
                p_objYearly.MonthOfYearEnum = monthEnum;
                // StrWeek is expected as "1" to "5", where "5" maps to Weeks.Last. Any other
                // value, such as "6", leaves weekEnum at its default.
                setWeekValue(p_objRecProp.StrWeek, ref weekEnum);
                p_objYearly.WeekEnum = weekEnum;
                // For non-weekly patterns StrWeekDays holds one name, such as "Tuesday", or one of
                // "weekdays", "weekenddays", "allDays". setDayValue lowercases it, so "allDays"
                // matches the "alldays" case.
                setDayValue(p_objRecProp.StrWeekDays, ref weekDaysEnum);
                p_objYearly.WeekDaysEnum = weekDaysEnum;
                // Interval and end flag are set after the enum lookups. A lookup failure is logged
                // inside its helper and does not stop these assignments.
                p_objYearly.Interval = p_objRecProp.IntInterval;
                p_objYearly.NoEndDate = p_objRecProp.BNoEndDate;
                try
                {
                    if (!string.IsNullOrEmpty(p_objRecProp.StrOccurrences))
                        p_objYearly.Occurrence = int.Parse(p_objRecProp.StrOccurrences);
                }
                catch (Exception objException)
                {
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[While parsing Occurrence]", objException);
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[Main Method]", objEx);
            }

        }


        /// <summary>
        /// This Method will set Abolute Yearly recurrence properties.
        /// </summary>
        /// <param name="p_objRecProp"></param>
        /// <param name="p_objYearly"></param>
        private void setAbsoluteYearlyRecurrence(RecProperties p_objRecProp, ref Yearly p_objYearly)
        {
            const string METHOD_NAME = "setAbsoluteYearlyRecurrence";
            try
            {
                // Unlike the relative form, only the month and day number are used here. Week and
                // weekday fields are ignored.
                p_objYearly.RecSubType = RecSubType.Absolute;
                Months monthEnum = default(Months);
                setMonthValue(p_objRecProp.StrMonth, ref monthEnum);
                p_objYearly.MonthOfYearEnum = monthEnum;
                // The day number is copied as the raw string, as in the absolute monthly case.
                p_objYearly.DayOfMonth = p_objRecProp.StrDayOfMonth;
                p_objYearly.Interval = p_objRecProp.IntInterval;
                p_objYearly.NoEndDate = p_objRecProp.BNoEndDate;
                try
                {
                    if (!string.IsNullOrEmpty(p_objRecProp.StrOccurrences))
                        p_objYearly.Occurrence = int.Parse(p_objRecProp.StrOccurrences);
                }
                catch (Exception objException)
                {
                    // Only the exception message is logged here, while the other methods pass the
                    // whole exception object.
                    m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "[While parsing Occurrence]", objException.Message);
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "Main Method", objEx.Message);
            }
        }


        /// <summary>
        /// This Method sets the Day of the week in Integer.
        /// </summary>
        /// <param name="p_strDay"></param>
        /// <param name="p_objWeekDay"></param>
        private void setDayValue(string p_strDay, ref WeekDays p_objWeekDay)
        {
            const string METHOD_NAME = "setDayValue";
            try
            {
                // ToLower makes the match case-insensitive, so "Monday" from DayOfWeek.ToString()
                // and "weekdays" both match. A string that fits no case leaves p_objWeekDay
                // unchanged, and a null string throws NullReferenceException, which is logged
                // below.
                switch (p_strDay.ToLower())
                {
                    case "sunday":
                        p_objWeekDay = WeekDays.Sunday;
                        break;
                    case "monday":
                        p_objWeekDay = WeekDays.Monday;
                        break;
                    case "tuesday":
                        p_objWeekDay = WeekDays.Tuesday;
                        break;
                    case "wednesday":
                        p_objWeekDay = WeekDays.Wednesday;
                        break;
                    case "thursday":
                        p_objWeekDay = WeekDays.Thursday;
                        break;
                    case "friday":
                        p_objWeekDay = WeekDays.Friday;
                        break;
                    case "saturday":
                        p_objWeekDay = WeekDays.Saturday;
                        break;
                    case "alldays":
                        p_objWeekDay = WeekDays.Allday;
                        break;
                    case "weekdays":
                        p_objWeekDay = WeekDays.Weekdays;
                        break;
                    case "weekenddays":
                        p_objWeekDay = WeekDays.WeekendDays;
                        break;
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
        }


        /// <summary>
        /// This Method sets the Value of Week
        /// </summary>
        /// <param name="p_strWeek"></param>
        /// <param name="p_objWeek"></param>
        private void setWeekValue(string p_strWeek, ref Weeks p_objWeek)
        {
            const string METHOD_NAME = "setWeekValue";
            try
            {
                // No ToLower is applied, and switching on a null string simply matches no case, so
                // null or unknown values leave p_objWeek as it was without logging anything.
                switch (p_strWeek)
                {
                    case "1":
                        p_objWeek = Weeks.First;
                        break;
                    case "2":
                        p_objWeek = Weeks.Second;
                        break;
                    case "3":
                        p_objWeek = Weeks.Third;
                        break;
                    case "4":
                        p_objWeek = Weeks.Fourth;
                        break;
                    case "5":
                        p_objWeek = Weeks.Last;
                        break;
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
        }

        
        /// <summary>
        /// This Method sets the value of month.
        /// </summary>
        /// <param name="p_strMonth"></param>
        /// <param name="p_objMonth"></param>
        private void setMonthValue(string p_strMonth, ref Months p_objMonth)
        {
            const string METHOD_NAME = "setMonthValue";
            try
            {
                // Lowercasing has no effect on the expected digit strings but makes a null month
                // throw, which the catch below logs. Padded forms such as "01" match nothing and
                // leave p_objMonth unchanged.
                switch (p_strMonth.ToLower())
                {
                    case "1":
                        p_objMonth = Months.January;
                        break;
                    case "2":
                        p_objMonth = Months.February;
                        break;
                    case "3":
                        p_objMonth = Months.March;
                        break;
                    case "4":
                        p_objMonth = Months.April;
                        break;
                    case "5":
                        p_objMonth = Months.May;
                        break;
                    case "6":
                        p_objMonth = Months.June;
                        break;
                    case "7":
                        p_objMonth = Months.July;
                        break;
                    case "8":
                        p_objMonth = Months.August;
                        break;
                    case "9":
                        p_objMonth = Months.September;
                        break;
                    case "10":
                        p_objMonth = Months.October;
                        break;
                    case "11":
                        p_objMonth = Months.November;
                        break;
                    case "12":
                        p_objMonth = Months.December;
                        break;
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
        }


        /// <summary>
        /// This Method provides recurrence details for tasks.
        /// </summary>
        /// <param name="p_objXMLElement">The xml Element which holds the Recurring Event.</param>
        /// <param name="p_objCalProp">Recurrence Structure Class</param>
        /// <param name="p_strRecPattern">Recurring Pattern</param>
        private void getTaskRecurrence(XmlElement p_objXMLElement, ref RecProperties p_objCalProp, string p_strRecPattern)
        {
            // The log label is "getRecurrence", so errors from task recurrence appear under the
            // same name as calendar recurrence.
            const string METHOD_NAME = "getRecurrence";
            // TimeZone.ToLocalTime treats a parsed value as UTC unless it is already marked local,
            // and then shifts it to the machine's zone. This is the main difference from
            // getRecurrence, which keeps parsed dates as they are.
            TimeZone oTimeZone = TimeZone.CurrentTimeZone;
            string strIsNoEnd = null;
            string strOccurences = null;
            string strInterval = null;
            string strMonth = null;
            string strDayOfMonth = null;
            string strWeek = null;
            string strValue = "";
            try
            {
                // The start date is stored as a culture-formatted string. Convert.ToDateTime of
                // null yields DateTime.MinValue, while an unparsable string throws and skips every
                // field set after this point.
                p_objCalProp.StrStartDate = (oTimeZone.ToLocalTime(System.Convert.ToDateTime(readHeaderDateValues("OPFRecurrenceCopyStartDate", p_objXMLElement, m_strTimeToReturn)))).ToString();
                strIsNoEnd = RetrieveProperties("OPFRecurrenceIsNoEnd", p_objXMLElement);
                // An OPFRecurrenceIsNoEnd value of exactly "1" marks an endless series. Any other
                // text, including a missing element (""), is treated as a series with an end.
                if (strIsNoEnd == "1")
                {
                    // The end date field gets literal text here, not a date, so code reading
                    // StrEndDate must check BNoEndDate first.
                    p_objCalProp.StrEndDate = "No End Date";
                    p_objCalProp.BNoEndDate = true;
                }
                else
                {
                    p_objCalProp.StrEndDate = (oTimeZone.ToLocalTime(System.Convert.ToDateTime(readHeaderDateValues("OPFRecurrenceCopyEndDate", p_objXMLElement, m_strTimeToReturn)))).ToString();
                    // The occurrence count is read only on this branch. RetrieveProperties returns
                    // "" when the element is missing, so the field keeps its previous value in
                    // that case.
                    strOccurences = RetrieveProperties("OPFRecurrenceGetOccurenceCount", p_objXMLElement);
                    if (strOccurences != "")
                        p_objCalProp.StrOccurrences = strOccurences;
                }
                // Convert.ToInt32 throws on non-numeric text. The catch at the end then leaves
                // duration, month, week and day fields unfilled.
                strInterval = RetrieveProperties("OPFRecurrencePatternInterval", p_objXMLElement);

                if (strInterval != "")
                    p_objCalProp.IntInterval = Convert.ToInt32(strInterval);

                int intDuration = 0;
                // The task's duration runs from the event start time to the task due date/time,
                // both shifted to local time before subtraction.
                DateTime objSDate = oTimeZone.ToLocalTime(System.Convert.ToDateTime(readHeaderDateValues("OPFCalendarEventCopyStartTime", p_objXMLElement, m_strTimeToReturn)));
                DateTime objEDate = oTimeZone.ToLocalTime(System.Convert.ToDateTime(readHeaderDateValues("OPFTaskCopyDueDateTime", p_objXMLElement, m_strTimeToReturn)));
                // For example, a start of 09:00 and a due time of 10:30 give 90 minutes. A due
                // time earlier in the clock day is wrapped by calculateTimeDuration.
                calculateTimeDuration(objSDate, objEDate, out intDuration);
                p_objCalProp.IntDuration = intDuration;

                // Month, day-of-month and week are each copied only when their element exists, so
                // absent values leave the earlier contents of p_objCalProp in place.
                strMonth = RetrieveProperties("OPFRecurrencePatternMonth", p_objXMLElement);
                if (strMonth != "")
                    p_objCalProp.StrMonth = strMonth;

                strDayOfMonth = RetrieveProperties("OPFRecurrencePatternDayOfMonth", p_objXMLElement);
                if (strDayOfMonth != "")
                    p_objCalProp.StrDayOfMonth = strDayOfMonth;

                strWeek = RetrieveProperties("OPFRecurrencePatternWeek", p_objXMLElement);
                if (strWeek != "")
                    p_objCalProp.StrWeek = strWeek;

                // Weekly recurrences collect every selected day, while other patterns keep a
                // single day name plus week.day pairs for the relative monthly form.
                if (p_strRecPattern == RecPattern.Weekly)// for weekly
                {
                    strValue = RetrieveProperties("monday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        // String plus enum appends the enum's name with no separator, so Monday
                        // and Wednesday give "MondayWednesday". strWeekDaysNum gets "1;3;" using
                        // DayOfWeek numbering, where Sunday is 0.
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Monday;
                        p_objCalProp.strWeekDaysNum += "1;";
                    }
                    strValue = RetrieveProperties("tuesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Tuesday;
                        p_objCalProp.strWeekDaysNum += "2;";
                    }
                    strValue = RetrieveProperties("wednesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Wednesday;
                        p_objCalProp.strWeekDaysNum += "3;";
                    }
                    strValue = RetrieveProperties("thursday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Thursday;
                        p_objCalProp.strWeekDaysNum += "4;";
                    }
                    strValue = RetrieveProperties("friday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Friday;
                        p_objCalProp.strWeekDaysNum += "5;";
                    }
                    strValue = RetrieveProperties("saturday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Saturday;
                        p_objCalProp.strWeekDaysNum += "6;";
                    }
                    strValue = RetrieveProperties("sunday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Sunday;
                        // Sunday is checked last even though it is numbered 0, so Monday and
                        // Sunday together give "1;0;".
                        p_objCalProp.strWeekDaysNum += "0;";
                    }
                }
                else //for Other than weekly
                {
                    // In this branch StrWeekDays is overwritten, not appended, so when several
                    // days are flagged the last one checked (Sunday, if set) is kept.
                    strValue = RetrieveProperties("monday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Monday.ToString();
                        // Each flagged day adds "week.day;", so week "2" with Tuesday adds "2.2;".
                        // If no week element was found, strWeek is "" and the entry becomes ".2;".
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".1;";
                    }
                    strValue = RetrieveProperties("tuesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Tuesday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".2;";
                    }
                    strValue = RetrieveProperties("wednesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Wednesday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".3;";
                    }
                    strValue = RetrieveProperties("thursday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Thursday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".4;";
                    }
                    strValue = RetrieveProperties("friday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Friday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".5;";
                    }
                    strValue = RetrieveProperties("saturday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Saturday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".6;";
                    }
                    strValue = RetrieveProperties("sunday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Sunday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".0;";
                    }
                }
                // These three checks run after the day branches and overwrite StrWeekDays. They
                // are checked in this order, so "allDays" wins if more than one is flagged.
                strValue = RetrieveProperties("weekdays", p_objXMLElement);
                if (strValue == "1")
                    p_objCalProp.StrWeekDays = "weekdays";
                strValue = RetrieveProperties("weekenddays", p_objXMLElement);
                if (strValue == "1")
                    p_objCalProp.StrWeekDays = "weekenddays";
                // The tag name is camel-cased here, and GetElementsByTagName matches names
                // case-sensitively, so only an element spelled exactly "allDays" is found.
                strValue = RetrieveProperties("allDays", p_objXMLElement);
                if (strValue == "1")
                    p_objCalProp.StrWeekDays = "allDays";
            }
            catch (Exception objEx)
            {
                // Any failure leaves p_objCalProp holding whatever was assigned before the throw.
                // Callers receive no signal beyond the log entry.
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
            finally
            {
                strIsNoEnd = null;
                strOccurences = null;
                strInterval = null;
                strMonth = null;
                strDayOfMonth = null;
                strWeek = null;
                strValue = null;
            }
           
        }


        /// <summary>
        /// This Method Provides Recurrence Details
        /// </summary>
        /// <param name="p_objXMLElement">The xml Element which holds the Recurring Event</param>
        /// <param name="p_objCalProp">Recurrence Structure Class</param>
        /// <param name="p_strRecPattern">Recurring Pattern</param>
        private void getRecurrence(XmlElement p_objXMLElement, ref RecProperties p_objCalProp, string p_strRecPattern)
        {
            const string METHOD_NAME = "getRecurrence";
            string strIsNoEnd =  null;
            string strOccurences = null;
            string strInterval = null;
            string strMonth = null;
            string strDayOfMonth = null;
            string strWeek = null;
            string strValue = "";

            try
            {
                // DateTime.Parse uses the current culture and throws on null or unparsable text.
                // The catch below then leaves the remaining fields unset.
                p_objCalProp.StrStartDate = (DateTime.Parse(readHeaderDateValues("OPFRecurrenceCopyStartDate", p_objXMLElement, m_strTimeToReturn))).ToString();
                strIsNoEnd = RetrieveProperties("OPFRecurrenceIsNoEnd", p_objXMLElement);
                if (strIsNoEnd == "1")
                {
                    p_objCalProp.StrEndDate = "No End Date";
                    p_objCalProp.BNoEndDate = true;
                }
                else
                {
                    // As in the task version, the end date and occurrence count are read only for
                    // a series that has an end.
                    p_objCalProp.StrEndDate = (DateTime.Parse(readHeaderDateValues("OPFRecurrenceCopyEndDate", p_objXMLElement, m_strTimeToReturn))).ToString();
                    strOccurences = RetrieveProperties("OPFRecurrenceGetOccurenceCount", p_objXMLElement);
                    if (strOccurences != "")
                        p_objCalProp.StrOccurrences = strOccurences;
                }
                strInterval = RetrieveProperties("OPFRecurrencePatternInterval", p_objXMLElement);

                if (strInterval != "")
                    p_objCalProp.IntInterval = Convert.ToInt32(strInterval);

                int intDuration = 0;
                // Event duration uses the event's own start and end times, with no time zone
                // shift, unlike the task version, which uses the due date.
                DateTime objSDate = DateTime.Parse(readHeaderDateValues("OPFCalendarEventCopyStartTime", p_objXMLElement, m_strTimeToReturn));
                DateTime objEDate = DateTime.Parse(readHeaderDateValues("OPFCalendarEventCopyEndTime", p_objXMLElement, m_strTimeToReturn));

                // For example, 14:00 to 15:15 gives 75 minutes. An end time earlier than the start
                // is wrapped to the next day by calculateTimeDuration.
                calculateTimeDuration(objSDate, objEDate, out intDuration);
                p_objCalProp.IntDuration = intDuration;

                strMonth = RetrieveProperties("OPFRecurrencePatternMonth", p_objXMLElement);
                if (strMonth != "")
                    p_objCalProp.StrMonth = strMonth;

                strDayOfMonth = RetrieveProperties("OPFRecurrencePatternDayOfMonth", p_objXMLElement);
                if (strDayOfMonth != "")
                    p_objCalProp.StrDayOfMonth = strDayOfMonth;

                strWeek = RetrieveProperties("OPFRecurrencePatternWeek", p_objXMLElement);
                if (strWeek != "")
                    p_objCalProp.StrWeek = strWeek;

                // The day-flag logic matches getTaskRecurrence: weekly patterns accumulate names
                // and numbers, while other patterns keep one name plus "week.day;" pairs.
                if (p_strRecPattern == RecPattern.Weekly)// for weekly
                {
                    strValue = RetrieveProperties("monday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Monday;
                        p_objCalProp.strWeekDaysNum += "1;";
                    }
                    strValue = RetrieveProperties("tuesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Tuesday;
                        p_objCalProp.strWeekDaysNum += "2;";
                    }
                    strValue = RetrieveProperties("wednesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Wednesday;
                        p_objCalProp.strWeekDaysNum += "3;";
                    }
                    strValue = RetrieveProperties("thursday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Thursday;
                        p_objCalProp.strWeekDaysNum += "4;";
                    }
                    strValue = RetrieveProperties("friday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Friday;
                        p_objCalProp.strWeekDaysNum += "5;";
                    }
                    strValue = RetrieveProperties("saturday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Saturday;
                        p_objCalProp.strWeekDaysNum += "6;";
                    }
                    strValue = RetrieveProperties("sunday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = p_objCalProp.StrWeekDays + DayOfWeek.Sunday;
                        p_objCalProp.strWeekDaysNum += "0;";
                    }
                }
                else //for Other than weekly
                {
                    strValue = RetrieveProperties("monday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Monday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".1;";
                    }
                    strValue = RetrieveProperties("tuesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Tuesday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".2;";
                    }
                    strValue = RetrieveProperties("wednesday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Wednesday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".3;";
                    }
                    strValue = RetrieveProperties("thursday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Thursday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".4;";
                    }
                    strValue = RetrieveProperties("friday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Friday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".5;";
                    }
                    strValue = RetrieveProperties("saturday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Saturday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".6;";
                    }
                    strValue = RetrieveProperties("sunday", p_objXMLElement);
                    if (strValue == "1")
                    {
                        p_objCalProp.StrWeekDays = DayOfWeek.Sunday.ToString();
                        p_objCalProp.strWeek_day = p_objCalProp.strWeek_day + strWeek + ".0;";
                    }
                }
                // The overrides run for both weekly and non-weekly patterns, so a weekly series
                // flagged "weekdays" ends with StrWeekDays set to "weekdays" while strWeekDaysNum
                // keeps its collected numbers.
                strValue = RetrieveProperties("weekdays", p_objXMLElement);
                if (strValue == "1")
                    p_objCalProp.StrWeekDays = "weekdays";
                strValue = RetrieveProperties("weekenddays", p_objXMLElement);
                if (strValue == "1")
                    p_objCalProp.StrWeekDays = "weekenddays";
                strValue = RetrieveProperties("allDays", p_objXMLElement);
                if (strValue == "1")
                    p_objCalProp.StrWeekDays = "allDays";
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
            finally
            {
                strIsNoEnd = null;
                strOccurences = null;
                strInterval = null;
                strMonth = null;
                strDayOfMonth = null;
                strWeek = null;
                strValue = null;
            }
        }


        /// <summary>
        /// Calculates the time presist between start and end date.
        /// </summary>
        /// <param name="StartDate">Event start date</param>
        /// <param name="EndDate">Event End date</param>
        /// <param name="Duration">Time duration.</param>
        private void calculateTimeDuration(DateTime StartDate, DateTime EndDate, out int Duration)
        {
            // The out parameter is assigned first so it has a value of 0 even if the subtraction
            // or conversion throws.
            Duration = 0;
            const string METHOD_NAME = "calculateTimeDuration";
            try
            {
                // Subtract keeps the sign, so an end earlier than the start gives a negative span.
                TimeSpan objTimePiece = EndDate.Subtract(StartDate);
                // Convert.ToInt32 rounds fractional minutes to the nearest integer, with halves
                // going to the even number, so 90.5 becomes 90. A span beyond int range throws
                // OverflowException and Duration stays 0.
                Duration = Convert.ToInt32(objTimePiece.TotalMinutes);
                //If event time span is day (12:00 - 12:00 AM, below code used for overriding -ve value
                if (Duration < 0)
                {
                    // A negative gap is read as running past midnight. Start 23:00 and end 01:00
                    // on the same date give -1320, then 1440 - 1320 = 120 minutes. A gap more
                    // negative than -1440 still yields a negative result, for example -2000
                    // becomes -560.
                    Duration = Math.Abs(Duration);
                    Duration = 1440 - Duration;
                }
            }
            catch (Exception objEx)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME, objEx);
            }
        }


        /// <summary>
        /// Retrieve the properties for the PID and Entry ID (given in the function)
        /// </summary>
        /// <param name="p_PropertyName">PR_ACCESS, PR_ACCESS_LEVEL, PR_ACCOUNT etc.</param>
        /// <param name="p_oCalendarElement">Last Node of the complete XML</param>
        /// <returns>The properties for the Entry ID</returns>
        private string RetrieveProperties(string p_PropertyName, XmlElement p_oCalendarElement)
        {
            // Returns "" both when the element is missing and when the lookup fails, so callers
            // compare against "" and cannot tell the two cases apart.
            string strProperty = "";
      
            try
            {
                // GetElementsByTagName searches all descendants, not only direct children, and
                // matches names case-sensitively. The first match in document order is used, and
                // the NodeList indexer gives null when there is none.
                if (p_oCalendarElement.GetElementsByTagName(p_PropertyName)[0] != null)
                {
                    strProperty = p_oCalendarElement.GetElementsByTagName(p_PropertyName)[0].InnerText;
                }
            }
            catch (Exception)
            {
                // A null p_oCalendarElement throws here and is turned into "", so every field read
                // from it looks absent.
                strProperty = "";
            }

            return strProperty;

        }


        /// <summary>
        /// Retrieve attendee properties.
        /// </summary>
        /// <param name="p_PropertyName">PR_ACCESS, PR_ACCESS_LEVEL, PR_ACCOUNT etc.</param>
        /// <param name="p_oNode">Attendee Node</param>
        /// <returns>The attendee properties.</returns>
        private string RetrieveAttendee(string p_PropertyName, XmlNode p_oNode)
        {
            string strProperty = "";
            try
            {
                // The attribute indexer returns null for a missing name, and Attributes is null
                // for non-element nodes. Both lead to an exception that the catch turns into "".
                strProperty = p_oNode.Attributes[p_PropertyName].Value;
            }
            catch (Exception)
            {
                strProperty = "";
            }

            return strProperty;
        }


        /// <summary>
        /// Splits the concatenated Extracted .OLM data of .xml format.
        /// </summary>
        /// <param name="p_strXmlData">Passes the complete content from the stream to be splited.</param>
        /// <param name="sContactNodes">Out parameter to hold the array of xmlContents</param>
        private void SplittingXMLContent(string p_strXmlData, ref ArrayList sContactNodes)
        {
            const string METHOD_NAME = "SplittingXMLContent";
            string[] sData = null;
            Regex Splitter = null;

            try
            {
                int nEmbStart;
                // IndexOf is case-sensitive and needs the trailing space, so "<contacts>" is not
                // matched. If no "<contact " exists, the index is -1 and Substring throws before
                // sContactNodes is replaced, so the caller's list is left as it was.
                nEmbStart = p_strXmlData.IndexOf("<contact ");
                // Everything before the first contact, such as an XML declaration or an opening
                // wrapper, is dropped.
                p_strXmlData = p_strXmlData.Substring(nEmbStart);
                // Closing wrapper tags are removed in both casings so they do not stick to the
                // last contact fragment.
                p_strXmlData = p_strXmlData.Replace("</contacts>", string.Empty).Replace("</Contacts>", string.Empty);
                // The capture group makes Split keep each "<contact " delimiter as its own array
                // item. This split ignores case, unlike the IndexOf above.
                Splitter = new Regex("(<contact )", RegexOptions.IgnoreCase);
                // Because the text now starts with the delimiter, "<contact a/><contact b/>"
                // splits into "", "<contact ", "a/>", "<contact ", "b/>".
                sData = Splitter.Split(p_strXmlData);
                bool bAdded;
                bAdded = true;
                // The caller's list is replaced only at this point, after the trimming steps have
                // succeeded.
                sContactNodes = new ArrayList();
                int inResults = 0;
                // Non-empty items alternate between a delimiter and its body. bAdded tracks which
                // kind is expected next, and inResults points at the fragment still being
                // completed.
                foreach (string sResult in sData)
                {
                    try
                    {
                        // Skips the leading empty item that Split produces before the first
                        // delimiter.
                        if (sResult == string.Empty)
                            continue;
                        if (bAdded == true)
                        {
                            // A delimiter starts a new fragment, such as "<contact ".
                            sContactNodes.Add(sResult);
                            bAdded = false;
                        }
                        else
                        {
                            // The body is appended to the pending delimiter, turning "<contact "
                            // into "<contact a/>", and the index moves on to the next fragment.
                            sContactNodes[inResults] += sResult;
                            inResults++;
                            bAdded = true;
                        }
                    }
                    catch (Exception splitException)
                    {
                        // A failure on one item is logged and the loop continues with the rest.
                        m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "Exception in modifying the XML:", splitException);
                    }
                }
            }
            catch (Exception ex)
            {
                m_objLogFile.LogError(CLASS_NAME, METHOD_NAME + "Exception in modifying the XML:", ex);
            }
            finally
            {
                sData = null;
                Splitter = null;
            }
        }

        #endregion
    }
}
