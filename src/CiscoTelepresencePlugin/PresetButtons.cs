/*
 * Keeps one shared in-memory map from a Guid to a Preset (position and name), reached through the
 * lazily created Instance. Callers add entries, look them up by Guid, name or position, rename
 * them, and prune any whose Guid is missing from a given list. Lookups by name or position return
 * the default Guid when nothing matches, and PresetExists treats that as absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CiscoTelepresencePlugin
{
    class PresetButtons
    {
        public static PresetButtons _instance;

        public Dictionary<Guid, Preset> _guid_dictionary = new Dictionary<Guid, Preset>();
        private PresetButtons()
        {
        }

        public static PresetButtons Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PresetButtons();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes through it affect every user of
        /// Instance.
        /// </summary>
        public Dictionary<Guid, Preset> Presets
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

        public void Add(Guid guid, int preset_pos, String preset_name)
        {
            // Dictionary.Add throws ArgumentException on a Guid already present; it is not caught
            // here.
            _guid_dictionary.Add(guid, new Preset(preset_pos, preset_name));
        }
        public void Clear()
        {
            _guid_dictionary.Clear();
        }

        public void DeleteByGuid(Guid guid)
        {
            try
            {
                _guid_dictionary.Remove(guid);            
            } catch
            {

            } 
        }

        public void DeleteByPosition(int pos)
        {
            try
            {
                // With no match, FirstOrDefault yields a pair keyed by the default Guid, and
                // Remove finds nothing. With several matches, only the first in enumeration order
                // goes.
                var entry = _guid_dictionary.FirstOrDefault(x => x.Value.Position == pos);
                _guid_dictionary.Remove(entry.Key);
            } catch
            {

            }
        }

        public void Clean(List<Guid> guids)
        {
            try
            {
                // ToList snapshots the keys so entries can be removed mid-loop; for example, {A,
                // B, C} cleaned with {A, C} leaves A and C.
                foreach (Guid key in _guid_dictionary.Keys.ToList())
                {
                    if (!guids.Contains(key))
                    {
                        DeleteByGuid(key);
                    }
                }
            } catch
            {

            }
        }

        public Preset GetPresetByGuid(Guid guid)
        {
            Preset preset;
            if (_guid_dictionary.TryGetValue(guid, out preset))
            {
                return preset;
            }
            return null;
        }

        public Boolean GuidExists(Guid guid)
        {
            if (!_guid_dictionary.ContainsKey(guid))
            {
                return false;
            }
            return true;
        }

        public Guid GetGuidByPreset(String preset)
        {
            Guid guid;
            // Returns the first match's key, or the default Guid when no preset has that name.
            var entry = _guid_dictionary.FirstOrDefault(x => x.Value.Name == preset);
            guid = entry.Key;
            return guid;
        }

        public Guid GetGuidByPosition(int pos)
        {
            Guid guid;
            var entry = _guid_dictionary.FirstOrDefault(x => x.Value.Position == pos);
            guid = entry.Key;
            return guid;
        }

        public Boolean PresetExists(String preset)
        {
            Guid guid;
            guid = GetGuidByPreset(preset);
            if (guid != Guid.Empty)
            {
                return true;
            }
            return false;
        }

        public Boolean PresetExists(int pos)
        {
            Guid guid;
            guid = GetGuidByPosition(pos);
            if (guid != Guid.Empty)
            {
                return true;
            }
            return false;
        }

        public void UpdatePresetName(Guid guid, String name)
        {
            try {
                // Preset is a reference type, so this edits the stored entry; an unknown Guid
                // throws KeyNotFoundException, which is swallowed.
                _guid_dictionary[guid].Name = name;
            } catch {

            }
        }
    }
}
