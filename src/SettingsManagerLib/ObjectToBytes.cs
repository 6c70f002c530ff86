/*
 * Converts objects to and from XML with XmlSerializer, through a MemoryStream or a byte array. The
 * same type must be given for both directions.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.IO;

namespace SettingsManagerLib {
    public static class ObjectToBytes {
        public static MemoryStream ToStream(object o, Type objType)
        {
            XmlSerializer serializer = new XmlSerializer(objType);
            var ms = new MemoryStream();
            serializer.Serialize(ms, o);
            // The stream is left at its end, so readers must rewind it first, as XMLFile does.
            return ms;
        }
        public static object FromStream(MemoryStream data, Type objType)
        {
            var serializer = new XmlSerializer(objType);
            // Deserializes from the stream's current position.
            return serializer.Deserialize(data);
        }

        public static byte[] ToBytes(object o, Type objType)
        {
            using(var ms = ToStream(o, objType)){
                return ms.ToArray();
            }
        }

        public static object FromBytes(byte[] data, Type objType)
        {
            using (var ms = new MemoryStream(data))
            {
                return FromStream(ms, objType);
            }
        }
    }
}
