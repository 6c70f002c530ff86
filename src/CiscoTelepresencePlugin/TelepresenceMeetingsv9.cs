/*
 * Models the same booking structure as TelepresenceMeetingsv7, except that the bookings come from
 * a BookingListResult element under the XmlDoc root, and organizer and time fields carry explicit
 * element names equal to their property names. After deserialization, read-only helpers decide
 * whether a booking can be joined or listed right now, using the local clock, and build organizer
 * and time strings for display.
 */
using System;
using System.Collections.Generic;
using IntelUtils;
using System.Xml.Serialization;

namespace CiscoTelepresencePlugin
{
    public class TelepresenceMeetingsv9
    {
        // XML classes
        [XmlRoot("XmlDoc")]
        [Serializable]
        public class XmlDoc
        {
            [XmlElement("BookingListResult")]
            public cBookings Bookings { get; set; }
        }

        [Serializable]
        public class cBookings
        {
            /// <summary>
            /// Booking elements are read unwrapped, so every Booking child of BookingListResult
            /// becomes a list entry.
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

            // determine whether the meeting is currently joinable. This needs to be lenient -- returns true if within some number of minutes before start of meeting
			public bool isJoinable
            {
                get
                {
                    // Negative when the meeting lies ahead, so the absolute value below treats
                    // early and late arrivals alike.
                    TimeSpan startDelta = DateTime.Now.Subtract(Time.StartTime);
					// Passes inside StartTimeBuffer seconds of the start or strictly between start
					// and end, and only with status "OK"; e.g. buffer 600 and start 14:00 accept
					// 13:51 (540 s) but reject 13:49 (660 s).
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
					// Uses an inclusive one-hour margin around the start instead of the buffer,
					// e.g. start 14:00 lists from 13:00, and an in-progress meeting stays listed
					// until its end.
					if ((Math.Abs(startDelta.TotalHours) <= 1 || (DateTime.Now > Time.StartTime && DateTime.Now < Time.EndTime)) && BookingStatus == "OK")
                        return true;
                    else
                        return false;
                }
            }
        }

        [Serializable]
        public class cDialInfo
        {
            /// <summary>
            /// Calls is a wrapper element whose Call children fill the array.
            /// </summary>
            [XmlArray("Calls")]
            [XmlArrayItem("Call")]
            public cCall[] Calls { get; set; }
        }

        [Serializable]
        public class cOrganizer
        {
            [XmlElement("FirstName")]
            public string FirstName { get; set; }
            [XmlElement("LastName")]
            public string LastName { get; set; }
            public string FullName
            {
                get
                {
                    // Joins last then first name; Trim removes the stray space when one is absent,
                    // e.g. LastName null and FirstName "A" gives "A".
                    return (LastName + " " + FirstName).Trim();
                }
            }
        }

        [Serializable]
        public class cTime
        {
            [XmlElement("StartTime")]
            public DateTime StartTime { get; set; }
            [XmlElement("StartTimeBuffer")]
            public int StartTimeBuffer { get; set; }
            [XmlElement("EndTime")]
            public DateTime EndTime { get; set; }
            public string TimeString
            {
                get
                {
                    string ans = StartTime.ToString(@"MMM d h:mm tt");
                    TimeSpan duration = EndTime - StartTime;
                    // Below one hour the minutes are rounded to a whole number, e.g. 14:00 to
                    // 14:20 appends " (20 min)"; from one hour up it prints hours to one decimal,
                    // e.g. two hours appends " (2.0 hrs)".
                    if (duration.TotalHours < 1)
                        ans += " (" + duration.TotalMinutes.ToString("#") + " min)";
                    else
                        ans += " (" + duration.TotalHours.ToString("#.0") + " hrs)";
                    return ans;
                }
            }
        }

        [Serializable]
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
