/*
 * Disposable base class whose instances save themselves as XML and whose static methods load them
 * back. Each save raises Serializing, writes the object with an XmlSerializer built for its
 * runtime type, then raises Serialized in a finally block, so Serialized fires even when writing
 * throws. Exceptions from either event's handlers are caught and discarded, so handlers cannot
 * stop a save. Dispose(true) drops both event lists, then the base suppresses finalization.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Zallano.Foundations.Common.Objects
{
    public class XmlSerializableObject : DisposableObject, IXmlSerializable, IXmlSerializableAuto
    {
        #region Private methods

        /// <summary>
        /// Any exception a Serializing handler throws stops the remaining handlers in the
        /// invocation list, is caught here and is discarded.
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
        /// Through a reference of this type, this instance method is chosen over the
        /// IXmlSerializableAutoHelper extension of the same name, so the events fire; the extension
        /// raises none.
        /// </summary>
        public void SaveToFile(string fileName)
        {
            RaiseSerializingEvent();
            try
            {
                var serializer = new XmlSerializer(GetType());

                // FileMode.Create replaces any existing file of that name.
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
                    // The text is taken before the finally block runs, so Serialized handlers fire
                    // before the caller gets the string.
                    return writer.ToString();
                }
            }
            finally
            {
                RaiseSerializedEvent();
            }
        }

        /// <summary>
        /// Writes at the stream's current position and leaves the stream open for the caller.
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
        /// Same loaders as IXmlSerializableAutoHelper; loading raises no events.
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

            using (Stream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                return serializer.Deserialize(stream);
        }

        public static object LoadFromXmlText(Type objType, string xmlText)
        {
            var serializer = new XmlSerializer(objType);
            using (var reader = new StringReader(xmlText))
                return serializer.Deserialize(reader);
        }

        public static object LoadFromStream(Type objType, Stream stream)
        {
            var serializer = new XmlSerializer(objType);
            return serializer.Deserialize(stream);
        }

        #endregion
    }
}
