/*
 * Keeps one shared registry of Meeting objects indexed two ways, by Guid and by the meeting's Id
 * string. Add and the delete methods update both dictionaries together, so either key can find the
 * other. Callers reach the registry through Instance, which creates it on first access. Clean
 * prunes every entry whose Guid is missing from a list the caller supplies.
 */
using static CiscoTelepresencePlugin.CTPMeetings;
using System;
using System.Collections.Generic;

namespace CiscoTelepresencePlugin
{
    public class MeetingsButtons
    {
        public static MeetingsButtons _instance;

        /// <summary>
        /// Mirror indexes: each Add writes one entry here and one in _meetingId_dictionary, mapping
        /// the meeting's Id back to the same Guid.
        /// </summary>
        public Dictionary<Guid, Meeting> _guid_dictionary = new Dictionary<Guid, Meeting>();
        public Dictionary<string, Guid> _meetingId_dictionary = new Dictionary<string, Guid>();

        private MeetingsButtons() { }

        public static MeetingsButtons Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MeetingsButtons();
                }
                return _instance;
            }

        }

        /// <summary>
        /// Only stored here; it is not computed from either dictionary.
        /// </summary>
        public int ActiveCount { get; set; }

        public Dictionary<Guid, Meeting> Meetings
        {
            get
            {
                return _guid_dictionary;
            }
        }

        public int Count
        {
            get
            {
                return _guid_dictionary.Count;
            }
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate key, so a repeated guid or
        /// meeting Id raises an error to the caller.
        /// </summary>
        public void Add(Guid guid, Meeting meeting)
        {
            _guid_dictionary.Add(guid, meeting);
            _meetingId_dictionary.Add(meeting.Id, guid);
        }

        public void Clear()
        {
            _guid_dictionary.Clear();
            _meetingId_dictionary.Clear();
        }

        public void DeleteByGuid(Guid guid)
        {
            try
            {
                // The meeting is looked up first so its Id can be removed from the second index;
                // for an unknown guid both removals do nothing.
                Meeting m = GetMeetingByGuid(guid);
                if (m != null)
                {
                    _meetingId_dictionary.Remove(m.Id);
                }

                _guid_dictionary.Remove(guid);
            }
            catch
            {
            }
        }

        public void DeleteByMeetingId(string meetingId)
        {
            try
            {
                // An unknown meetingId yields Guid.Empty, so the next Remove targets Guid.Empty.
                Guid g = GetGuidByMeetingId(meetingId);
                _guid_dictionary.Remove(g);
                _meetingId_dictionary.Remove(meetingId);
            }
            catch
            {
            }
        }

        public void Clean(List<Guid> guids)
        {
            try
            {
                // Enumerates a snapshot because DeleteByGuid changes _guid_dictionary, and
                // changing a Dictionary during enumeration throws. Example: entries {A, B, C} with
                // guids [A] leaves only A.
                foreach (KeyValuePair<Guid, Meeting> kvp in new List<KeyValuePair<Guid, Meeting>>(_guid_dictionary))
                {
                    if (!guids.Contains(kvp.Key))
                    {
                        DeleteByGuid(kvp.Key);
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("CISCO TELNET:  Unable to scrub the list due to exception, this is not critical: " + e.Message);
            }
        }

        public Meeting GetMeetingByGuid(Guid guid)
        {
            Meeting m = null;
            _guid_dictionary.TryGetValue(guid, out m);

            return m;
        }

        public bool GuidExists(Guid guid)
        {
            if (!_guid_dictionary.ContainsKey(guid))
            {
                return false;
            }
            return true;
        }

        public Guid GetGuidByMeetingId(string meetingId)
        {
            Guid g = Guid.Empty;
            _meetingId_dictionary.TryGetValue(meetingId, out g);

            return g;
        }

        public bool MeetingIdExists(string meetingId)
        {
            if (!_meetingId_dictionary.ContainsKey(meetingId))
            {
                return false;
            }
            return true;
        }
    }
}
