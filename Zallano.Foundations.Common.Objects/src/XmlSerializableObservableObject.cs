/*
 * Same XML save-and-load behavior as XmlSerializableObject, but built on
 * ObservableDisposableObject so instances also raise property-change notifications. Saves wrap the
 * write in the Serializing and Serialized events, with Serialized raised from a finally block, and
 * handler exceptions are swallowed. Dispose(true) clears the two serialization event lists here,
 * then the base clears the three property-change lists and suppresses finalization.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Zallano.Foundations.Common.Objects
{
    public class XmlSerializableObservableObject : ObservableDisposableObject, IXmlSerializable, IXmlSerializableAuto
    {
        #region Private methods

        /// <summary>
        /// A handler that throws ends delivery to later handlers in the list; the exception is
        /// discarded and the save continues.
        /// </summary>
        private void RaiseSerializingEvent()
        {
            if (Serializing != null)
            {
                try
                {
                    Serializing(this, new EventArgs());
                }
                catch { }
            }
        }

        /// <summary>
        /// Runs from finally blocks, so swallowing handler exceptions here keeps a throwing handler
        /// from replacing an exception raised by the write itself.
        /// </summary>
        private void RaiseSerializedEvent()
        {
            if (Serialized != null)
            {
                try
                {
                    Serialized(this, new EventArgs());
                }
                catch { }
            }
        }

        #endregion

        #region Protected methods

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Serializing != null) Serializing = null;
                if (Serialized != null) Serialized = null;
            }

            base.Dispose(disposing);
        }

        #endregion

        #region IXmlSerializable Members

        #region Save methods

        /// <summary>
        /// Serializes GetType(), so a subclass's public members are written and, without an XmlRoot
        /// attribute, the root element takes the subclass's name.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            RaiseSerializingEvent();
            try
            {
                var serializer = new XmlSerializer(GetType());

                using (Stream stream = new FileStream(fileName, FileMode.Create))
                    serializer.Serialize(stream, this);
            }
            finally
            {
                RaiseSerializedEvent();
            }
        }

        public string GenerateXmlText()
        {
            RaiseSerializingEvent();
            try
            {
                var serializer = new XmlSerializer(GetType());
                using (var writer = new StringWriter())
                {
                    serializer.Serialize(writer, this);
                    // Returned from inside try; RaiseSerializedEvent still runs before the caller
                    // receives the text.
                    return writer.ToString();
                }
            }
            finally
            {
                RaiseSerializedEvent();
            }
        }

        /// <summary>
        /// The caller keeps ownership of the stream; it is left open after writing.
        /// </summary>
        public void SaveToStream(Stream stream)
        {
            RaiseSerializingEvent();
            try
            {
                var serializer = new XmlSerializer(GetType());
                serializer.Serialize(stream, this);
            }
            finally
            {
                RaiseSerializedEvent();
            }
        }

        #endregion

        public event EventHandler Serializing;
        
        public event EventHandler Serialized;
        #endregion

        #region Load methods

        /// <summary>
        /// Static loaders matching IXmlSerializableAutoHelper; they build new objects and raise no
        /// events.
        /// </summary>
        public static T LoadFromFile<T>(string fileName)
        {
            return (T)LoadFromFile(typeof(T), fileName);
        }

        public static T LoadFromXmlText<T>(string xmlText)
        {
            return (T)LoadFromXmlText(typeof(T), xmlText);
        }

        public static T LoadFromStream<T>(Stream stream)
        {
            return (T)LoadFromStream(typeof(T), stream);
        }

        public static object LoadFromFile(Type objType, string fileName)
        {
            var serializer = new XmlSerializer(objType);

            // Opened for reading only, like the load in XmlSerializableObject.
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
        /// Reads from the stream's current position, so a stream that was just written must be
        /// rewound before loading from it.
        /// </summary>
        public static object LoadFromStream(Type objType, Stream stream)
        {
            var serializer = new XmlSerializer(objType);
            return serializer.Deserialize(stream);
        }

        #endregion
    }
}
