using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace Zallano.Foundations.Common
{
    /// <summary>
    /// Provide the logic for serializing and deserializing a <see cref="Dictionary{TKey,TValue}"/>. <br/>
    /// This object as is serializable and you may add it into your own object of type <see cref="Dictionary{TKey,TValue}"/>
    /// </summary>
    [System.Serializable()]
    [XmlRoot("dictionary")]
    public class XmlSerializableDictionary<TKey, TValue>
        : Dictionary<TKey, TValue>, IXmlSerializable
    {
        #region Implementation of IXmlSerializable

        /// <summary>
        /// This must be implemente to satisfy the IXmlSerializable interface 
        /// even return null
        /// </summary>
        /// <returns></returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Populate the corrent empty Dictionary object from the xml based on the 
        /// supplied <see cref="XmlReader"/> object.<br/>
        /// The resposibility of providing XmlReader 
        /// can be accomplish via <see cref="Objects.XmlSerializableObject.LoadFromStream(System.Type, System.IO.Stream)"/>, 
        /// <see cref="Objects.XmlSerializableObject.LoadFromFile(System.Type, string)"/> or even LoadFromXmlText.
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueserializer = new XmlSerializer(typeof(TValue));

            // Checked before Read(), because after Read() the reader has moved off the element; an
            // empty <dictionary/> must return here or the loop would consume the parent's end tag.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each pass reads one item of the form <item><key>…</key><value>…</value></item>; the
            // loop stops at the dictionary's end tag.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");

                reader.ReadStartElement("key");
                TKey key = (TKey)keyserializer.Deserialize(reader);
                reader.ReadEndElement();

                reader.ReadStartElement("value");
                TValue value = (TValue)valueserializer.Deserialize(reader);
                reader.ReadEndElement();

                // Add throws on a duplicate key, so XML with a repeated key fails to load instead
                // of overwriting.
                this.Add(key, value);

                reader.ReadEndElement();
                // Skips whitespace between items so that the NodeType check sees the next element
                // or the end tag.
                reader.MoveToContent();
            }

            // Consumes the closing dictionary tag, leaving the reader positioned for the enclosing
            // serializer.
            reader.ReadEndElement();
        }

        /// <summary>
        /// Serialize all the content of the populate Dictionary<br/> 
        /// into the supplied <see cref="XmlWriter"/>
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keyserializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueserializer = new XmlSerializer(typeof(TValue));

            // Entries are written in dictionary enumeration order; ReadXml does not depend on that
            // order.
            foreach (TKey key in this.Keys)
            {
                writer.WriteStartElement("item");

                writer.WriteStartElement("key");
                // Each key and value gets its own root element from its serializer, nested inside
                // the key or value wrapper.
                keyserializer.Serialize(writer, key);
                writer.WriteEndElement();

                writer.WriteStartElement("value");
                TValue value = this[key];
                valueserializer.Serialize(writer, value);
                writer.WriteEndElement();

                writer.WriteEndElement();
            }
        }
        #endregion
    }
}
