/*
 * Adapts the version-7 telnet device to version-9 command syntax. The constructor only swaps the
 * inherited command strings and step sizes, so every base method that uses them sends the
 * version-9 form. Preset parsing goes to the shared version-9 parser. GetMeetingsXML switches the
 * device to XML output, discards that reply, sends the bookings query and reads until the closing
 * XmlDoc tag. It then cuts the CLI text around the document and renames the result element. Clone
 * builds a new, unconnected device from the stored settings.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using System.Timers;

namespace CiscoTelepresencePlugin
{
    public class CiscoTelnet9 : CiscoTelnet7
    {
        public CiscoTelnet9(string hostname, string username, string password, int port = 23)
            : base(hostname, username, password, port)
        {
            GET_PRESETS = "xcommand Camera Preset List";

            HANGUP_COMMAND = "xcommand Call Disconnect";

            SET_PRESET = "xcommand Camera Preset Activate PresetId: {0}";

            // The {0} placeholder is filled in by string formatting, as in SET_PRESET.
            GET_CAMERA_STATUS = "xstatus Cameras Camera {0}";

            // Pan, tilt and zoom all move by the shared step of 300 per command.
            TILT_STEP = Ciscov9Common.PTZ_STEP;

            PAN_STEP = Ciscov9Common.PTZ_STEP;

            ZOOM_STEP = Ciscov9Common.PTZ_STEP;

        }

        public override List<string> ParsePresets(string strXML) {
            return Ciscov9Common.ParsePresetXmlState(strXML);
        }

        public override string GetMeetingsXML()
        {

            string inputXml = String.Empty;
            LogMsg("GetMeetings command called");
            if (Ready == false)
            {
                LogMsg("GetMeetings command couldn't start because tcpClientConnection is not ready");
            }
            else
            {
                try
                {
                    telnetClient.Send(SET_XML_OUT);
                    // Consumes the reply to the XML-output switch, so it does not end up in front
                    // of the bookings text read next.
                    telnetClient.Read();
                    telnetClient.Send(GET_BOOKINGS);
                    // Reads up to 20 times until "</XmlDoc" appears, without the closing ">". Text
                    // after it in the same read is kept and is cut by the second Replace below.
                    inputXml = telnetClient.getTextToPrompt("</XmlDoc", 20);
                 
                    // With Multiline, the pattern removes every full line before the first
                    // "<XmlDoc". For example, "OK\nxcommand ...\n<XmlDoc>" becomes "<XmlDoc>".
                    inputXml = Regex.Replace(inputXml, @"^(.*\n)*<XmlDoc", "<XmlDoc", RegexOptions.Multiline); //remove prompt cli garbage before xml
                    inputXml = Regex.Replace(inputXml, @"</XmlDoc>.*(.*[\n\s\w])*", "</XmlDoc>"); // remove >SystemUnit> after </XmlDoc> 

                    // Renames both the opening and the closing tag, so the document keeps matching
                    // element names.
                    inputXml = Regex.Replace(inputXml, @"BookingsListResult", "Bookings"); //normalize the result wrapper element to <Bookings>

                    
                }
                catch (Exception e)
                {
                    LogMsg("GetMeetings command failed due to exception:  " + e.Message);
                }
                LogMsg("GetMeetings Complete");
            }
            // Empty when the client is not ready. After an exception it holds whatever had been
            // assigned by then, which may be raw CLI text.
            return inputXml;

        }

        public override ICiscoTelepresenceDevice Clone()
        {
            // The port is stored as text, and Convert.ToInt32 throws if it is not a number.
            return new CiscoTelnet9(_settings["hostname"], _settings["username"], _settings["password"],
                Convert.ToInt32(_settings["port"]));
        }
    }
}
