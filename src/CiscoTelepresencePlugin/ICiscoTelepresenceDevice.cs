/*
 * Declares the contract for a controllable telepresence endpoint: call state and readiness,
 * meeting and preset queries, dialing and hangup, camera, mute, presentation and volume commands,
 * plus a CommandComplete event alongside a public OnCommandComplete method taking
 * CommandEventArgs.
 */
using System;
using System.Collections.Generic;

namespace CiscoTelepresencePlugin
{
    enum CtpUi
    {
        main,
        dialpad,
        camera
    }
    public interface ICiscoTelepresenceDevice
    {
        bool InCall { get; set; }
        bool Ready { get; }
        event EventHandler CommandComplete;
        ICiscoTelepresenceDevice Clone();
        CTPMeetings GetMeetings();
        List<string> GetPresets();
        void DialNumber(string dialString);
        void Disconnect();
        void Hangup();
        /// <summary>
        /// Each of the four camera move methods uses camera 1 when the argument is omitted.
        /// </summary>
        void MoveCameraUp(int camera = 1);
        void MoveCameraDown(int camera = 1);
        void MoveCameraLeft(int camera = 1);
        void MoveCameraRight(int camera = 1);
        void SetMute(bool setMute);
        void SetPreset(int presetId);
        void SetPresent(bool set);
        void VolumeDown();
        void VolumeUp();
        void OnCommandComplete(CommandEventArgs e);
    }
}
