/*
 * Gives each value of Buttons a second name. Each constant here is bound at compile time to the
 * Buttons constant beside it, so the two names always hold the same string and either one can
 * serve as a case label in a switch.
 */
namespace CiscoTelepresencePlugin
{
    /// <summary>
    /// The button ids that UIElementEvent switches on, under the names it uses for the ids of Buttons.
    /// </summary>
    public partial class CTPStrings
    {
        /// <summary>
        /// These are const fields, so a change to a Buttons value reaches these names only when
        /// this code is compiled again.
        /// </summary>
        public const string endCall = Buttons.HANGUP;
        public const string dialPadGUID = Buttons.DIALPAD;
        public const string cameraGUID = Buttons.CAMERA_CONTROLS;
        public const string backGUID = Buttons.GOBACK;
        public const string startCall = Buttons.DIAL;
        public const string camUpGUID = Buttons.CAMERA_UP;
        public const string camDownGUID = Buttons.CAMERA_DOWN;
        public const string camLeftGUID = Buttons.CAMERA_LEFT;
        public const string camRightGUID = Buttons.CAMERA_RIGHT;
        public const string volumeUpGUID = Buttons.VOLUME_UP;
        public const string volumeDownGUID = Buttons.VOLUME_DOWN;
        public const string muteMicGUID = Buttons.MIC_MUTE;
        public const string unmuteMicGUID = Buttons.MIC_UNMUTE;
        public const string presentHubGUID = Buttons.PRESENT_ON;
        public const string unPresentHubGUID = Buttons.PRESENT_OFF;
        /// <summary>
        /// The dial pad keys come last: the ten digits, then star, pound and backspace, each under
        /// its own name.
        /// </summary>
        public const string dial0GUID = Buttons.ZERO;
        public const string dial1GUID = Buttons.ONE;
        public const string dial2GUID = Buttons.TWO;
        public const string dial3GUID = Buttons.THREE;
        public const string dial4GUID = Buttons.FOUR;
        public const string dial5GUID = Buttons.FIVE;
        public const string dial6GUID = Buttons.SIX;
        public const string dial7GUID = Buttons.SEVEN;
        public const string dial8GUID = Buttons.EIGHT;
        public const string dial9GUID = Buttons.NINE;
        public const string dialStarGUID = Buttons.STAR;
        public const string dialPoundGUID = Buttons.POUND;
        public const string dialBackGUID = Buttons.BACKSPACE;
    }
}
