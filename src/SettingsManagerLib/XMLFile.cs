/*
 * Stores settings as an XML file. Reading deserializes the whole file. Writing serializes the
 * object, loads the text into an XmlDocument, and inserts a comment before each element that
 * IMySettings.getComments has text for. It then writes the document indented. An empty path makes
 * reading return null and writing do nothing.
 */
using System;
using System.IO;
using System.Xml;

namespace SettingsManagerLib
{
    public class XMLFile : ISettingsStorage
    {
        /// <summary>
        /// Set afresh on each write so that LoopNodes can create comment nodes in the same
        /// document.
        /// </summary>
        XmlDocument doc;
        #region ISettingsStorage Members

        object ISettingsStorage.ReadSettings(string ConfigFile, Type settingsType)
        {
            if (ConfigFile != String.Empty)
            {
                // A missing file or invalid XML throws to the caller; SettingsManager.Read handles
                // FileNotFoundException on its own.
                byte[] data = File.ReadAllBytes(ConfigFile);
                return ObjectToBytes.FromBytes(data, settingsType);
            }
            return null;
        }

        void ISettingsStorage.WriteSettings(string ConfigFile, object settingsObject, Type settingsType)
        {
            if (ConfigFile != String.Empty)
            {
                try
                {
              
                    string contents = String.Empty;
                    using (MemoryStream ms = ObjectToBytes.ToStream(settingsObject, settingsType))
                    {
                        // Rewinds the stream, which ToStream leaves at its end. Without this the
                        // text would be empty and LoadXml would throw.
                        ms.Position = 0;
                        string des = new StreamReader(ms).ReadToEnd();
                        if(des != null) contents = des;
                    }
                    
                    doc = new XmlDocument();
                    doc.LoadXml(contents);
                    // Select the root child nodes set
                    XmlNodeList rootNodes = doc.DocumentElement.ChildNodes;

                    // Iterate through the nodes inserting comments
                    LoopNodes(rootNodes, settingsObject);

                    // Create a string that contains the new XML contents
                    string newXmlContents = string.Empty;
                    using (StringWriter writer = new StringWriter())
                    {
                        using (XmlWriter xmlWriter = XmlWriter.Create(
                          writer, new XmlWriterSettings { Indent = true }))
                        {
                            doc.WriteTo(xmlWriter);
                            xmlWriter.Flush();
                            // Taken after Flush, so the builder holds the whole document.
                            newXmlContents = writer.GetStringBuilder().ToString();
                        }
                    }

                    // Save the XML file containing the comments
                    File.WriteAllText(ConfigFile, newXmlContents);
                }
                catch (Exception e)
                {
                    // Passed on, so the caller knows the settings were not saved.
                    throw new IOException("Unable to save the settings to " + ConfigFile + ": " + e.Message, e);
                }
            }
        }

        /// <summary>
        /// Walks depth first, children before the element itself. Comments are looked up by element
        /// name only, so every element with that name at any depth gets the same comment. The root
        /// element is never commented, since the walk starts at its children. Objects that are not
        /// IMySettings get no comments at all.
        /// </summary>
        void LoopNodes(XmlNodeList nodes, object settingsObject)
        {
            if (settingsObject is IMySettings)
            {
                IMySettings iMySettingsObject = (IMySettings)settingsObject;
                // Iterate through the nodes inserting comments
                foreach (XmlNode xmlNode in nodes)
                {
                    // Recurse down the tree first
                    LoopNodes(xmlNode.ChildNodes, settingsObject);

                    if (xmlNode is XmlElement)
                    {
                        XmlElement xmlElement = (XmlElement)xmlNode;

                        // If we have a comment for this node, insert it before the item
                        string strComment = iMySettingsObject.getComments(xmlElement.Name);
                        if (!string.IsNullOrEmpty(strComment))
                        {

                            XmlComment objComment = doc.CreateComment(strComment);
                            // Inserting before the current node leaves its following siblings next
                            // in the walk.
                            xmlNode.ParentNode.InsertBefore(objComment, xmlNode);
                        }
                    }
                }
            }
        }

        #endregion
    }
 }
