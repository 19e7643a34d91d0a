/*
 * Extension methods that serialize any IXmlSerializableAuto object with XmlSerializer, plus static
 * loaders that rebuild an object of a given type from a file, string or stream. Each call builds a
 * serializer for the object's runtime type, so members declared on derived types are written too;
 * the generic loaders only cast the result of their Type-based counterparts.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Zallano.Foundations.Common.Objects
{
    public static class IXmlSerializableAutoHelper
    {
        #region Save methods

        public static void SaveToFile(this IXmlSerializableAuto serializableObj, string fileName)
        {
            var serializer = new XmlSerializer(serializableObj.GetType());

            // FileMode.Create overwrites an existing file, so saving to the same name replaces its
            // contents.
            using (Stream stream = new FileStream(fileName, FileMode.Create))
                serializer.Serialize(stream, serializableObj);
        }

        public static string GenerateXmlText(this IXmlSerializableAuto serializableObj)
        {
            var serializer = new XmlSerializer(serializableObj.GetType());
            using (var writer = new StringWriter())
            {
                serializer.Serialize(writer, serializableObj);
                // Read after Serialize finishes so the returned text holds the whole document.
                return writer.ToString();
            }
        }

        /// <summary>
        /// The stream is written from its current position and left open; the caller owns and
        /// disposes it.
        /// </summary>
        public static void SaveToStream(this IXmlSerializableAuto serializableObj, Stream stream)
        {
            var serializer = new XmlSerializer(serializableObj.GetType());
            serializer.Serialize(stream, serializableObj);
        }

        #endregion

        #region Load methods

        public static T LoadFromFile<T>(string fileName)
        {
            return (T) LoadFromFile(typeof (T), fileName);
        }

        public static T LoadFromXmlText<T>(string xmlText)
        {
            return (T) LoadFromXmlText(typeof (T), xmlText);
        }

        public static T LoadFromStream<T>(Stream stream)
        {
            return (T) LoadFromStream(typeof (T), stream);
        }

        public static object LoadFromFile(Type objType, string fileName)
        {
            var serializer = new XmlSerializer(objType);

            // Opened for reading only, so read-only files load too.
            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return serializer.Deserialize(stream);
        }

        public static object LoadFromXmlText(Type objType, string xmlText)
        {
            var serializer = new XmlSerializer(objType);
            using (var reader = new StringReader(xmlText))
                return serializer.Deserialize(reader);
        }

        /// <summary>
        /// Reads from the stream's current position and leaves the stream open for the caller to
        /// close.
        /// </summary>
        public static object LoadFromStream(Type objType, Stream stream)
        {
            var serializer = new XmlSerializer(objType);
            return serializer.Deserialize(stream);
        }

        #endregion
    }
}
