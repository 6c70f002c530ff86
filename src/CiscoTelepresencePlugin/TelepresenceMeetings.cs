#region Description
/// TelepresenceMeetings deals with the Cisco Telepresence Meetings API
/// Each piece of meeting data maps to an object in a list of meeting objects.
#endregion
#region usings
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
#endregion

namespace CiscoTelepresencePlugin
{
    /// <summary>
    /// Wraps a list of Meeting objects; Count, the Meetings property and enumeration all read the
    /// same backing list that the constructors and Add fill.
    /// </summary>
    public class CTPMeetings : IEnumerable
    {
        /// <summary>
        /// Flattened view of one booking for display; when built by the XML constructor its times
        /// are already local, because Load converts them.
        /// </summary>
        public class Meeting
        {
            public string Id { get; set; }
            public string Title { get; set; }

            public DateTime StartTime { get; set; }
            public int StartTimeBuffer { get; set; } // seconds only

            public DateTime EndTime { get; set; }
            public int EndTimeBuffer { get; set; } // seconds only

            public string DialInfo { get; set; }

            public int Order { get; set; }

            /// <summary>
            /// The window is measured as the absolute distance from StartTime only, so with 120 a
            /// meeting starting at 10:00 is listed from 8:00 through 12:00, whatever its EndTime.
            /// </summary>
            public int ShowMeetingBuffer { get; set; } = 120; // the amount of time to show the meeting (before and after, in minutes) 

            /// <summary>
            /// True when now is less than StartTimeBuffer seconds from StartTime (before or after),
            /// or strictly between StartTime and EndTime, and only if DialInfo is non-empty; e.g.
            /// buffer 300 and start 10:00 make it joinable just after 9:55:00, while a zero buffer
            /// leaves only the in-meeting span.
            /// </summary>
            public bool isJoinable // should the join button be active
            {
                get
                {
                    if (Math.Abs(DateTime.Now.Subtract(StartTime).TotalSeconds) < StartTimeBuffer || (DateTime.Now > StartTime && DateTime.Now < EndTime))
                        if (!string.IsNullOrEmpty(DialInfo))
                            {
                                return true;
                            }
                    return false;
                }
            }
            /// <summary>
            /// Only the start time is checked, so a meeting longer than ShowMeetingBuffer minutes
            /// stops being listed while it is still running.
            /// </summary>
            public bool ShowInList // Should the Meeting be shown in the list
            {
                get
                {
                    if (Math.Abs(DateTime.Now.Subtract(StartTime).TotalMinutes) <= ShowMeetingBuffer)
                    {
                        return true;
                    }
                    return false;
                }
            }

            /// <summary>
            /// Builds a new Meeting on every read, with default values: null strings,
            /// DateTime.MinValue times, and ShowMeetingBuffer 120.
            /// </summary>
            public Meeting Empty
            {
                get
                {
                    return new Meeting();
                }
            }
        }

        /// <summary>
        /// Returns the backing list itself rather than a copy, so changes made through it show up
        /// in Count and enumeration.
        /// </summary>
        public List<Meeting> Meetings
        {
            get { return _meetings; }
        }

        public int Count
        {
            get
            {
                return _meetings.Count;
            }
        }

        /// <summary>
        /// This initializer runs before every constructor body; the list and parameterless
        /// constructors then replace it.
        /// </summary>
        private List<Meeting> _meetings = new List<Meeting>();

        /// <summary>
        /// Load has already dropped ended bookings and sorted the rest by start time; only bookings
        /// whose status is exactly "OK" are copied in.
        /// </summary>
        public CTPMeetings(string xml) // parses the xml from Telepresence Meetings API
        {
            TelepresenceMeetings ctpm = new TelepresenceMeetings();
            ctpm.Load(xml);
            // If Load failed, Bookings is null and the list stays empty.
            for (int i = 0; i < (ctpm.MeetingList.Bookings?.Booking?.Count ?? 0); i++)
            {
                Meeting m = new Meeting();
                var cb = ctpm.MeetingList.Bookings.Booking[i];
                if (cb.BookingStatus == "OK")
                {
                    // Order is the index among all remaining bookings, not only the OK ones, so
                    // for [OK, cancelled, OK] the kept meetings get Order 0 and 2;
                    // UserInterface.DefaultUI sorts by it.
                    m.Order = i;
                    m.Id = cb.Id;
                    m.Title = cb.Title;
                    m.StartTime = cb.Time.StartTime;
                    m.StartTimeBuffer = cb.Time.StartTimeBuffer;
                    m.EndTime = cb.Time.EndTime;
                    // The XML has no end buffer, so it is always zero here.
                    m.EndTimeBuffer = 0;
                    // In C#, comparing a null int? with > gives false, so a missing DialInfo or
                    // Calls element skips this branch and leaves DialInfo null.
                    if (cb.DialInfo?.Calls?.Length > 0)
                    {
                        // Only the first call's number is used as the dial string; a booking with
                        // no call is listed without one.
                        m.DialInfo = cb.DialInfo.Calls[0].Number;

                    }

                    _meetings.Add(m);
                }
            }
        }

        /// <summary>
        /// Stores the caller's list by reference, so later Add calls also change the list the
        /// caller holds.
        /// </summary>
        public CTPMeetings(List<Meeting> MeetingList)
        {
            _meetings = MeetingList;
        }

        public CTPMeetings()
        {
            _meetings = new List<Meeting>();
        }

        public void Add(Meeting m)
        {
            _meetings.Add(m);

        }

        /// <summary>
        /// The enumerator is non-generic, so items come back typed as object.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return ((IEnumerable)Meetings).GetEnumerator();
        }
    }

    /// <summary>
    /// Deserializes the API XML into an XmlDoc; MeetingList starts as an empty XmlDoc whose
    /// Bookings is null and is replaced only when Load completes.
    /// </summary>
    public class TelepresenceMeetings
    {
        public TelepresenceMeetings()
        {
            MeetingList = new XmlDoc();
        }

        public XmlDoc MeetingList { get; set; }

        /// <summary>
        /// Order of steps: deserialize, convert times to local, drop ended bookings, then sort; the
        /// assignment to MeetingList comes last, so any exception leaves the previous value in
        /// place.
        /// </summary>
        public void Load(string xml)
        {
            try
            {
                // A null xml makes GetBytes throw, which lands in the catch below.
                using (var stream = new System.IO.MemoryStream(Encoding.UTF8.GetBytes(xml)))
                {
                    XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlDoc));
                    // DTDs are prohibited and no resolver is set, so a document containing a
                    // DOCTYPE makes the reader throw and no external entities are loaded.
                    var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                    XmlDoc result;
                    using (var reader = XmlReader.Create(stream, settings))
                    {
                        result = (XmlDoc)xmlSerializer.Deserialize(reader);
                    }
                    // A missing Bookings or Time element makes this loop throw a
                    // NullReferenceException, which is handled by the catch.
                    foreach (cBooking b in result.Bookings.Booking)
                    {
                        // ToLocalTime also treats values whose Kind is Unspecified as UTC, so
                        // timestamps without a zone suffix are shifted too.
                        b.Time.StartTime = b.Time.StartTime.ToLocalTime(); // the XML Returns UTC, so convert to Local time.
                        b.Time.EndTime = b.Time.EndTime.ToLocalTime();
                    }

                    // The comparison uses local now, so it has to follow the conversion above; a
                    // booking ending exactly now is kept.
                    result.Bookings.Booking.RemoveAll(item => item.Time.EndTime < DateTime.Now);
                    // List.Sort is not stable, so bookings with equal start times can come out in
                    // either order, which decides their Order values in CTPMeetings.
                    result.Bookings.Booking.Sort(CompareBookingByStartTime);
                    MeetingList = result;
                }

            }
            catch (Exception ex)
            {
                // The exception is not rethrown; the caller only sees that MeetingList.Bookings is
                // still null.
                Console.WriteLine("TelepresnceMeeting was unable to serialize due to an exception: " + ex.Message);
                Console.WriteLine("***********XML******************\n" + xml + "************************");
                return;
            }
        }

        /// <summary>
        /// Ascending by start time; both bookings need a non-null Time, which the conversion loop
        /// in Load has already required.
        /// </summary>
        static int CompareBookingByStartTime(cBooking x, cBooking y)
        {
            return x.Time.StartTime.CompareTo(y.Time.StartTime);
        }
    }

    /// <summary>
    /// XmlSerializer expects the root element to be named XmlDoc and throws on any other root name.
    /// </summary>
    [Serializable]
    [XmlRoot("XmlDoc")]
    public class XmlDoc
    {
        [XmlElement("Bookings")]
        public cBookings Bookings { get; set; }
    }

    [Serializable]
    public class cBookings
    {
        /// <summary>
        /// Repeated Booking elements sitting directly under Bookings, without a wrapper element,
        /// are collected into this list.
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

        /// <summary>
        /// Without attributes these three properties map to child elements named after the
        /// properties: Organizer, Time and DialInfo.
        /// </summary>
        public cOrganizer Organizer { get; set; }

        public cTime Time { get; set; }

        public cDialInfo DialInfo { get; set; }

        /// <summary>
        /// Uses the same time window as Meeting.isJoinable, but requires BookingStatus "OK" instead
        /// of a dial string.
        /// </summary>
        public bool isJoinable // should the join button be active
        {
            get
            {

                if (Math.Abs(DateTime.Now.Subtract(Time.StartTime).TotalSeconds) < Time.StartTimeBuffer || (DateTime.Now > Time.StartTime && DateTime.Now < Time.EndTime))
                    if (BookingStatus == "OK")
                    {
                        return true;
                    }
                return false;
            }
        }
        /// <summary>
        /// Lists an OK booking from one hour before to one hour after its start, and for the whole
        /// span until EndTime; e.g. 10:00 to 13:00 is listed from 9:00 until just before 13:00.
        /// </summary>
        public bool ShowInList // Should the Meeting be shown in the list
        {
            get
            {
                if (Math.Abs(DateTime.Now.Subtract(Time.StartTime).TotalHours) <= 1 || (DateTime.Now > Time.StartTime && DateTime.Now < Time.EndTime))
                {
                    if (BookingStatus == "OK")
                    {
                        return true;
                    }

                }
                return false;
            }
        }


    }

    /// <summary>
    /// Maps a Calls wrapper element whose children are Call elements onto this array.
    /// </summary>
    public class cDialInfo
    {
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
                // Last name comes first; Trim removes the separating space when one part is null
                // or empty, so "John" with no last name gives "John".
                return (LastName + " " + FirstName).Trim();
            }
        }
    }

    public class cTime
    {

        public DateTime StartTime { get; set; }
        public int StartTimeBuffer { get; set; }  // seconds

        public DateTime EndTime { get; set; }

        /// <summary>
        /// Under an hour, the duration is shown in whole minutes, otherwise in hours with one
        /// decimal; e.g. 9:00 to 9:30 gives "Mar 5 9:00 AM (30 min)", and 9:00 to 10:30 gives "(1.5
        /// hrs)"; a zero duration prints " ( min)" because "#" drops a lone zero.
        /// </summary>
        public string TimeString
        {
            get
            {
                // The month name and the AM/PM designator follow the current culture.
                string timestring = StartTime.ToString("MMM d h:mm tt");
                TimeSpan tsDuration = EndTime - StartTime;
                if (tsDuration.TotalHours < 1)
                {
                    timestring += " (" + tsDuration.TotalMinutes.ToString("#") + " min)";
                }
                else
                {
                    timestring += " (" + tsDuration.TotalHours.ToString("#.0") + " hrs)";
                }
                return timestring;
            }
        }
    }

    /// <summary>
    /// Protocol and CallType are deserialized, but CTPMeetings copies only Number.
    /// </summary>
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
