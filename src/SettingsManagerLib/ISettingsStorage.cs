/*
 * Declares storage that reads or writes a settings object of a given Type by config string.
 */
using System;

namespace SettingsManagerLib
{    
    interface ISettingsStorage
    {
        object ReadSettings(string ConfigString, Type settingsType);
        void WriteSettings(string ConfigString, object settingsObject, Type settingsType);
    }
}
