/*
 * Defines a settings contract: save and validity checks, per-key comments, and a handler matching
 * SettingsChangedEvent's signature.
 */
using System;

namespace SettingsManagerLib
{
    public delegate void SettingsChangedEvent(object sender, EventArgs e);

    interface IMySettings
    {
        bool shouldSaveSettings();
        void SettingsChangedHandler(object sender, EventArgs e);
        bool isValidSettings();
        string getComments(string key);
    }
}
