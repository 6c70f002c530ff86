#region description
/// Creates the UI
#endregion

#region usings
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.CFC.Plugin;

#endregion

namespace CiscoTelepresencePlugin
{
    /// <summary>
    /// Every read of UI builds a new PluginUI for the selected screen from the current
    /// MeetingsButtons and PresetButtons state, so nothing is cached between reads.
    /// </summary>
    class UserInterface
    {
        /// <summary>
        /// Starts at the enum's default value; any value outside the three handled cases shows the
        /// main screen.
        /// </summary>
        private CtpUi _ui;
        private PluginInfo _pluginInfo;

        /// <summary>
        /// The initializer runs before the constructor body, which then assigns defaultIcon; Image
        /// returns null instead of throwing when the resource cannot be loaded.
        /// </summary>
        byte[] _icon = Image("intel_skype_plugin_icon.png");

        public PluginUI UI
        {
            get
            {
                switch (_ui)
                {
                    case CtpUi.main:
                        return DefaultUI();
                    case CtpUi.dialpad:
                        return DialerUI();
                    case CtpUi.camera:
                        return CameraUI();
                    default:
                        return DefaultUI();
                }
            }

        }

        /// <summary>
        /// Read only by DialerUI, which shows it in the group description.
        /// </summary>
        public string DialNumber { get; set; } = "";

        public UserInterface(PluginInfo pluginInfo, byte[] defaultIcon)
        {
            _pluginInfo = pluginInfo;
            _icon = defaultIcon;
        }

        public void SetUI(CtpUi Ui) // change the displayed menu
        {
            _ui = Ui;
        }

        /// <summary>
        /// A 4x4 grid of sixteen blank buttons under the plugin's own name and description.
        /// </summary>
        PluginUI BlankPluginUI
        {
            get
            {
                return new PluginUI
                {
                    pluginInfo = _pluginInfo,
                    Groups = new List<PluginUIElementGroup>()
                {
                    new PluginUIElementGroup()
                    {
                        GroupName = _pluginInfo.Name,
                        Description = _pluginInfo.Description,
                        ImageBytes = _icon,
                        UIElements = new List<PluginUIElement>()
                        {
                            Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,
                            Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,
                            Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,
                            Buttons._blankButton,Buttons._blankButton,Buttons._blankButton,Buttons._blankButton
                        }
                    }

                }
                };
            }

        }

        /// <summary>
        /// The sixteen elements form a 4x4 grid read row by row; the first three slots of the top
        /// row are then overwritten with meeting buttons.
        /// </summary>
        PluginUI DefaultUI()
        {
            PluginUI UI = new PluginUI
            {
                pluginInfo = _pluginInfo,
                Groups = new List<PluginUIElementGroup>()
                {
                    new PluginUIElementGroup()
                    {
                        GroupName = _pluginInfo.Name,
                        Description = CTPStrings.CameraControls,
                        ImageBytes = _icon,
                        IndicatorCount = MeetingsButtons.Instance.ActiveCount,
                        UIElements = new List<PluginUIElement>()
                        {
                            Buttons._noMeetingButton, Buttons._blankButton,     Buttons._blankButton,       Buttons._micMuteButton,
                            Buttons._blankButton,     Buttons._blankButton,     Buttons._blankButton,       Buttons._micUnmuteButton,
                            Buttons._presentOnButton, Buttons._presentOffButton,Buttons._blankButton,       Buttons._volumeUpButton,
                            Buttons._hangupButton,    Buttons._dialpadButton,   Buttons._cameraControlButton,  Buttons._volumeDownButton
                        }
                    },

                }
            };

            // Add the meeting butons, if there are any
            if (MeetingsButtons.Instance.Count > 0)
            {
                // x counts the meeting buttons placed and is also their slot index in the top row.
                int x = 0;
                // The key of each pair becomes the button id; ordering by Order keeps the sequence
                // assigned in CTPMeetings, which follows start time.
                foreach (var m in from m in MeetingsButtons.Instance.Meetings orderby m.Value.Order select m)
                {
                    if (x == 3)
                        break; // no bigger than 3

                    CTPMeetings.Meeting meeting = m.Value;
                    // A meeting that is not joinable still gets a button, but with the NOACTION id
                    // and the inactive image instead of its own key.
                    Guid id = new Guid(Buttons.NOACTION);
                    byte[] image = Buttons._meetingNotActiveButton.ImageBytes;
                    if (meeting.isJoinable)
                    {
                        id = m.Key;
                        image = Buttons._meetingButton.ImageBytes;
                    }

                    // Replaces slot x (0 to 2); with two meetings, slots 0 and 1 change and slot 2
                    // stays blank, and with none the no-meeting button in slot 0 remains.
                    UI.Groups[0].UIElements[x] = new PluginUIElement(id, UIElementType.Button, meeting.Title, string.Empty, image);
                    x++;
                }
            }


            return UI;
        }

        /// <summary>
        /// Keypad screen; the header is rebuilt from DialNumber on each read, so a number changed
        /// elsewhere appears the next time UI is read.
        /// </summary>
        PluginUI DialerUI()
        {
            PluginUI UI = new PluginUI
            {
                pluginInfo = _pluginInfo,
                Groups = new List<PluginUIElementGroup>()
                {
                    new PluginUIElementGroup()
                    {
                        GroupName = _pluginInfo.Name,
                        Description = "Dial Number: " + DialNumber,
                        ImageBytes = _icon,
                        IndicatorCount = MeetingsButtons.Instance.ActiveCount,
                        UIElements = new List<PluginUIElement>()
                        {
                            Buttons._dialButton, Buttons._oneButton, Buttons._twoButton, Buttons._threeButton,
                            Buttons._backspaceButton, Buttons._fourButton, Buttons._fiveButton,Buttons._sixButton,
                            Buttons._blankButton, Buttons._sevenButton, Buttons._eightButton, Buttons._nineButton,
                            Buttons._gobackButton, Buttons._starButton, Buttons._zeroButton, Buttons._poundButton
                        }
                    },

                }
            };
            return UI;
        }

        /// <summary>
        /// A direction pad around a center button, with the back button in the bottom-left slot and
        /// the right column left free for presets.
        /// </summary>
        PluginUI CameraUI()
        {
            PluginUI UI = new PluginUI
            {
                pluginInfo = _pluginInfo,
                Groups = new List<PluginUIElementGroup>()
                {
                    new PluginUIElementGroup()
                    {
                        GroupName = _pluginInfo.Name,
                        Description = "Camera Control",
                        ImageBytes = _icon,
                        IndicatorCount = MeetingsButtons.Instance.ActiveCount,
                        UIElements = new List<PluginUIElement>()
                        {
                            Buttons._blankButton, Buttons._cameraUpButton, Buttons._blankButton, Buttons._blankButton,
                            Buttons._cameraLeftButton,Buttons._cameraCenterButton,Buttons._cameraRightButton,Buttons._blankButton,
                            Buttons._blankButton, Buttons._cameraDownButton, Buttons._blankButton, Buttons._blankButton,
                            Buttons._gobackButton, Buttons._blankButton, Buttons._blankButton, Buttons._blankButton
                        }
                    },

                }
            };

            // Add the Preset butons, if there are any
            if (PresetButtons.Instance.Count > 0)
            {
                // Presets fill the rightmost column: x starts at 3 and steps by one row of 4,
                // giving slots 3, 7, 11 and 15, which are otherwise blank.
                int x = 3;
                int row = 4;
                int count = 0;
                foreach (var m in PresetButtons.Instance.Presets)
                {
                    // At most four presets fit; any beyond the fourth in the enumeration order of
                    // Presets are left off.
                    if (count == 4)
                    {
                        break; // no bigger than 4
                    }

                    // The key becomes the button id, and the label spans two lines, e.g. Position
                    // 2 and Name "Desk" give "Preset 2:\nDesk"; the image is reloaded for each
                    // preset.
                    UI.Groups[0].UIElements[x] = new PluginUIElement(m.Key, UIElementType.Button, "Preset " + m.Value.Position + ":\n" + m.Value.Name, string.Empty, Image("video-enabled.png"));
                    count++;
                    x += row;
                }

            }

            return UI;
        }


        /// <summary>
        /// Loads an image from this assembly's images folder through a relative component URI; on
        /// failure it logs the exception and returns null, so callers receive null rather than an
        /// exception.
        /// </summary>
        public static byte[] Image(string file)
        {
            byte[] data = null;
            try
            {
                data = CFCPlugin.ResourceToBytes(new Uri($@"/CiscoTelepresencePlugin;component/images/{file}", UriKind.Relative));
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Unable to load image \"{file}\": " + ex);
            }
            return data;
        }
    }
}
