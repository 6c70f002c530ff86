/*
 * Defines one shared set of button elements for the plugin's interface and the fixed GUID strings
 * that identify them. Each element is built once, on first use of the class, from a GUID parsed
 * from one of the constants below, the Button element type, an optional label, an empty second
 * string and an image looked up by file name through UserInterface.Image. The constants are
 * public, so callers can compare a pressed element's GUID against them to decide what to do.
 * Several display-only elements share one identifier, so the identifier alone cannot tell those
 * apart.
 */
using Intel.CFC.Plugin;
using System;

namespace CiscoTelepresencePlugin
{
    /// <summary>
    /// Every member is static, so each element is a single process-wide instance. The fields are
    /// public and not readonly, so reassigning one changes what every later reader of that field
    /// gets.
    /// </summary>
    class Buttons
    {
        /// <summary>
        /// Initializers run in textual order when the type is first touched, yet they can name
        /// constants declared further down because const values are fixed at compile time. A
        /// malformed constant would make new Guid throw FormatException and fail the whole type
        /// initialization, so no button here would be usable. This is the only element built from
        /// EMPTY.
        /// </summary>
        public static PluginUIElement _blankButton = new PluginUIElement(new Guid(EMPTY), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("spacer.png"));
        /// <summary>
        /// This element, the meeting and calendar elements and _cameraCenterButton are all built
        /// from NOACTION, so a handler keyed on GUID treats a press on any of them the same way.
        /// </summary>
        public static PluginUIElement _loadingButton = new PluginUIElement(new Guid(NOACTION), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("Loading.png"));
        /// <summary>
        /// Only this element, _meetingNotActiveButton and _hangupButton carry a label from
        /// CTPStrings; the others pass string.Empty and are shown by image alone. This element and
        /// _meetingNotActiveButton are built from identical arguments but remain separate
        /// instances.
        /// </summary>
        public static PluginUIElement _noMeetingButton = new PluginUIElement(new Guid(NOACTION), UIElementType.Button, CTPStrings.MeetingNotAvailable, string.Empty, UserInterface.Image("CalendarGray.png"));
        public static PluginUIElement _meetingButton = new PluginUIElement(new Guid(NOACTION), UIElementType.Button,  string.Empty, string.Empty, UserInterface.Image("Calendar.png"));
        public static PluginUIElement _meetingNotActiveButton = new PluginUIElement(new Guid(NOACTION), UIElementType.Button, CTPStrings.MeetingNotAvailable, string.Empty, UserInterface.Image("CalendarGray.png"));
        public static PluginUIElement _hangupButton = new PluginUIElement(new Guid(HANGUP), UIElementType.Button, CTPStrings.EndButton, string.Empty, UserInterface.Image("phoneOnCall.png"));
        public static PluginUIElement _calendarGrayButton = new PluginUIElement(new Guid(NOACTION), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("CalendarGray.png"));
        /// <summary>
        /// Presenting and the microphone each have a pair of elements with distinct ids (PRESENT_ON
        /// and PRESENT_OFF, MIC_MUTE and MIC_UNMUTE), so the id of a pressed element reveals which
        /// one of the pair was on screen.
        /// </summary>
        public static PluginUIElement _presentOnButton = new PluginUIElement(new Guid(PRESENT_ON), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("PresentOn.png"));
        public static PluginUIElement _presentOffButton = new PluginUIElement(new Guid(PRESENT_OFF), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("PresentOff.png"));
        public static PluginUIElement _micMuteButton = new PluginUIElement(new Guid(MIC_MUTE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("mic-muted.png"));
        public static PluginUIElement _micUnmuteButton = new PluginUIElement(new Guid(MIC_UNMUTE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("mic.png"));
        public static PluginUIElement _volumeUpButton = new PluginUIElement(new Guid(VOLUME_UP), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("VolumeUp.png"));
        public static PluginUIElement _volumeDownButton = new PluginUIElement(new Guid(VOLUME_DOWN), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("VolumeDown.png"));
        /// <summary>
        /// Dialpad, go-back and camera-control elements take ids from the same 0000 group as call
        /// actions such as HANGUP and VOLUME_UP.
        /// </summary>
        public static PluginUIElement _dialpadButton = new PluginUIElement(new Guid(DIALPAD), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("dialpad.png"));
        public static PluginUIElement _gobackButton = new PluginUIElement(new Guid(GOBACK), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("go_back.png"));
        public static PluginUIElement _cameraControlButton = new PluginUIElement(new Guid(CAMERA_CONTROLS), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("camera_control.png"));
        public static PluginUIElement _cameraUpButton = new PluginUIElement(new Guid(CAMERA_UP), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("move_up.png"));
        public static PluginUIElement _cameraDownButton = new PluginUIElement(new Guid(CAMERA_DOWN), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("move_down.png"));
        public static PluginUIElement _cameraLeftButton = new PluginUIElement(new Guid(CAMERA_LEFT), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("move_left.png"));
        public static PluginUIElement _cameraRightButton = new PluginUIElement(new Guid(CAMERA_RIGHT), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("move_right.png"));
        public static PluginUIElement _cameraCenterButton = new PluginUIElement(new Guid(NOACTION), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("Camera.png"));
        /// <summary>
        /// Digit, star, pound, dial and backspace keys each get their own id, so the host can
        /// report which key was pressed without reading labels or images.
        /// </summary>
        public static PluginUIElement _zeroButton = new PluginUIElement(new Guid(ZERO), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("zero.png"));
        public static PluginUIElement _oneButton = new PluginUIElement(new Guid(ONE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("one.png"));
        public static PluginUIElement _twoButton = new PluginUIElement(new Guid(TWO), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("two.png"));
        public static PluginUIElement _threeButton = new PluginUIElement(new Guid(THREE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("three.png"));
        public static PluginUIElement _fourButton = new PluginUIElement(new Guid(FOUR), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("four.png"));
        public static PluginUIElement _fiveButton = new PluginUIElement(new Guid(FIVE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("five.png"));
        public static PluginUIElement _sixButton = new PluginUIElement(new Guid(SIX), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("six.png"));
        public static PluginUIElement _sevenButton = new PluginUIElement(new Guid(SEVEN), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("seven.png"));
        public static PluginUIElement _eightButton = new PluginUIElement(new Guid(EIGHT), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("eight.png"));
        public static PluginUIElement _nineButton = new PluginUIElement(new Guid(NINE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("nine.png"));
        public static PluginUIElement _starButton = new PluginUIElement(new Guid(STAR), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("star.png"));
        public static PluginUIElement _poundButton = new PluginUIElement(new Guid(POUND), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("pound.png"));
        /// <summary>
        /// This element uses the phoneIncomingCall.png image but carries the DIAL id, so code must
        /// tell it apart by id, not by picture.
        /// </summary>
        public static PluginUIElement _dialButton = new PluginUIElement(new Guid(DIAL), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("phoneIncomingCall.png"));
        public static PluginUIElement _backspaceButton = new PluginUIElement(new Guid(BACKSPACE), UIElementType.Button, string.Empty, string.Empty, UserInterface.Image("BackSpace.png"));

        /// <summary>
        /// All identifiers share the first three groups and differ only in the fourth and fifth.
        /// EMPTY and NOACTION fill their fifth group with nines and eights, which keeps them apart
        /// from the low numbered action ids.
        /// </summary>
        public const string EMPTY = "9a394b9b-53ce-4508-0000-999999999999";
        public const string NOACTION = "9a394b9b-53ce-4508-0000-999999999998";
        public const string HANGUP = "9a394b9b-53ce-4508-0000-000000000001";
        public const string VOLUME_UP = "9a394b9b-53ce-4508-0000-000000000002";
        public const string VOLUME_DOWN = "9a394b9b-53ce-4508-0000-000000000003";
        public const string MIC_MUTE = "9a394b9b-53ce-4508-0000-000000000004";
        public const string MIC_UNMUTE = "9a394b9b-53ce-4508-0000-000000000005";
        public const string PRESENT_ON = "9a394b9b-53ce-4508-0000-000000000006";
        public const string PRESENT_OFF = "9a394b9b-53ce-4508-0000-000000000007";
        public const string CAMERA_LEFT = "9a394b9b-53ce-4508-0000-000000000008";
        public const string CAMERA_RIGHT = "9a394b9b-53ce-4508-0000-000000000009";
        /// <summary>
        /// GUID text is hexadecimal, so the group 000000000010 parses as 0x10, not as ten. It still
        /// differs from the 000000000009 entry, and distinct strings are all that uniqueness needs.
        /// Any new id must keep its full string distinct, because two equal strings would give two
        /// elements the same GUID.
        /// </summary>
        public const string CAMERA_UP = "9a394b9b-53ce-4508-0000-000000000010";
        public const string CAMERA_DOWN = "9a394b9b-53ce-4508-0000-000000000011";
        public const string CAMERA_ZOOM_IN = "9a394b9b-53ce-4508-0000-000000000012";
        public const string CAMERA_ZOOM_OUT = "9a394b9b-53ce-4508-0000-000000000013";
        public const string DIALPAD = "9a394b9b-53ce-4508-0000-000000000014";
        public const string GOBACK = "9a394b9b-53ce-4508-0000-000000000015";
        public const string CAMERA_CONTROLS = "9a394b9b-53ce-4508-0000-000000000016";

        /// <summary>
        /// Keypad ids use 0001 as the fourth group, which keeps them from colliding with the 0000
        /// action ids even where the fifth groups match. For example, ZERO and ONE share their
        /// fifth group with EMPTY-free action ids such as HANGUP, differing only in 0001 versus
        /// 0000.
        /// </summary>
        public const string ZERO = "9a394b9b-53ce-4508-0001-000000000000";
        public const string ONE = "9a394b9b-53ce-4508-0001-000000000001";
        public const string TWO = "9a394b9b-53ce-4508-0001-000000000002";
        public const string THREE = "9a394b9b-53ce-4508-0001-000000000003";
        public const string FOUR = "9a394b9b-53ce-4508-0001-000000000004";
        public const string FIVE = "9a394b9b-53ce-4508-0001-000000000005";
        public const string SIX = "9a394b9b-53ce-4508-0001-000000000006";
        public const string SEVEN = "9a394b9b-53ce-4508-0001-000000000007";
        public const string EIGHT = "9a394b9b-53ce-4508-0001-000000000008";
        public const string NINE = "9a394b9b-53ce-4508-0001-000000000009";
        /// <summary>
        /// STAR, POUND, DIAL and BACKSPACE continue the 0001 numbering after NINE, with the same
        /// hexadecimal reading of their last group.
        /// </summary>
        public const string STAR = "9a394b9b-53ce-4508-0001-000000000010";
        public const string POUND = "9a394b9b-53ce-4508-0001-000000000011";
        public const string DIAL = "9a394b9b-53ce-4508-0001-000000000012";
        public const string BACKSPACE = "9a394b9b-53ce-4508-0001-000000000013";

    }
}
