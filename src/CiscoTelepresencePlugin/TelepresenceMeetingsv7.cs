/*
 * XML-serialization model for a bookings document: the XmlDoc root holds a Bookings element whose
 * Booking entries carry status, organizer, time window and dial-in calls. Unattributed properties
 * map to elements named after the property, XmlSerializer's default. The read-only properties are
 * not serialized; they judge joining and listing against the local clock and format display text.
 */
using System;
using System.Collections.Generic;
using IntelUtils;
using System.Xml.Serialization;

namespace CiscoTelepresencePlugin
{
    public class TelepresenceMeetingsv7
    {
        // XML classes
        [XmlRoot("XmlDoc")]
        [Serializable]
        public class XmlDoc
        {
            [XmlElement("Bookings")]
            public cBookings Bookings { get; set; }
        }

        [Serializable]
        public class cBookings
        {
            /// <summary>
            /// Booking elements repeat directly under Bookings with no wrapper element, and each
            /// becomes one list entry.
            /// </summary>
            [XmlElement("Booking")]
            public List<cBooking> Booking { get; set; }

            [XmlElement("LastUpdated")]
            public string LastUpdated { get; set; }
        }

        [Serializable]
        public class cBooking
        {
            [XmlElement("Id")]
            public string Id { get; set; }

            [XmlElement("Title")]
            public string Title { get; set; }

            [XmlElement("Agenda")]
            public string Agenda { get; set; }

            [XmlElement("BookingStatus")]
            public string BookingStatus { get; set; }

            public cOrganizer Organizer { get; set; }

            public cTime Time { get; set; }

            public cDialInfo DialInfo { get; set; }

            /// <summary>
            /// determine whether the meeting is currently joinable. This needs to be lenient -- returns true if within some number of minutes before start of meeting
            /// </summary>
            public bool isJoinable
            {
                get
                {
                    TimeSpan startDelta = DateTime.Now.Subtract(Time.StartTime);
                    // StartTimeBuffer is compared with seconds, and the absolute value covers both
                    // sides of the start; e.g. buffer 300 and start 10:00 make 9:56 joinable (240
                    // s) but not 9:54 (360 s). Any status other than exactly "OK" gives false.
                    if ((Math.Abs(startDelta.TotalSeconds) < Time.StartTimeBuffer || (DateTime.Now > Time.StartTime && DateTime.Now < Time.EndTime)) && BookingStatus == "OK")
                        return true;
                    else
                        return false;
                }
            }

            public bool ShowInList
            {
                get
                {
                    TimeSpan startDelta = DateTime.Now.Subtract(Time.StartTime);
                    // The window here is an inclusive hour on either side of start, e.g. with
                    // start 10:00 both 9:00 and 11:00 show, while 8:59 does not.
                    if ((Math.Abs(startDelta.TotalHours) <= 1 || (DateTime.Now > Time.StartTime && DateTime.Now < Time.EndTime)) && BookingStatus == "OK")
                        return true;
                    else
                        return false;
                }
            }
        }

        public class cDialInfo
        {
            /// <summary>
            /// Dial-in numbers are wrapped: one Calls element containing a Call element per entry.
            /// </summary>
            [XmlArray("Calls")]
            [XmlArrayItem("Call")]
            public cCall[] Calls { get; set; }
        }

        public class cOrganizer
        {
            public string FirstName { get; set; }
            public string LastName { get; set; }
            public string FullName
            {
                get
                {
                    // Last name comes first, and Trim drops the space when either part is missing,
                    // e.g. FirstName null with LastName "B" gives "B".
                    return (LastName + " " + FirstName).Trim();
                }
            }
        }

        public class cTime
        {
            public DateTime StartTime { get; set; }
            public int StartTimeBuffer { get; set; }
            public DateTime EndTime { get; set; }
            public string TimeString
            {
                get
                {
                    string ans = StartTime.ToString(@"MMM d h:mm tt");
                    TimeSpan duration = EndTime - StartTime;
                    // Under an hour shows whole minutes, e.g. 9:00 to 9:45 appends " (45 min)";
                    // otherwise one-decimal hours, e.g. 90 minutes appends " (1.5 hrs)".
                    if (duration.TotalHours < 1)
                        ans += " (" + duration.TotalMinutes.ToString("#") + " min)";
                    else
                        ans += " (" + duration.TotalHours.ToString("#.0") + " hrs)";
                    return ans;
                }
            }
        }

        public class cCall
        {
            [XmlElement("Number")]
            public string Number { get; set; }

            [XmlElement("Protocol")]
            public string Protocol { get; set; }

            [XmlElement("CallType")]
            public string CallType { get; set; }
        }
    }
}
