/*
 * Holds the step constants and the preset parser shared by the version-9 devices. The parser
 * returns the Name text of each Preset element, in document order.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace CiscoTelepresencePlugin
{
    public class Ciscov9Common
    {
        public const int PTZ_STEP = 300;
        public const int VOLUME_STEP = 2;

        public static List<string> ParsePresetXmlState(string inputXml)
        {
            List<string> presets = new List<string>();
            XmlDocument doc = new XmlDocument();

            try
            {
                doc.LoadXml(inputXml);

                XmlNodeList nodes = doc.GetElementsByTagName("Preset");

                presets.Clear();
                foreach (XmlNode node in nodes)
                {
                    // A Preset without a Name child makes node["Name"] null. The resulting
                    // exception ends the loop, and the names collected up to then are still
                    // returned.
                    presets.Add(node["Name"].InnerText);

                }
                Console.WriteLine("The presets were parsed successfully!");
            }
            catch (Exception e)
            {
                // Malformed XML fails in LoadXml before any name is added, so the result is an
                // empty list. Errors are only printed, never thrown.
                Console.WriteLine("The presets could not be parsed: " + e.Message);
            }

            return presets;
        }
    }
}
