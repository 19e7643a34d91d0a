/*
 * Contract for objects that save themselves as XML to a file, a string or a stream, announcing
 * each save through the Serializing and Serialized events.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Zallano.Foundations.Common.Objects
{
    public interface IXmlSerializable : IXmlSerializableAuto
    {
        #region Save methods

        void SaveToFile(string fileName);

        string GenerateXmlText();

        void SaveToStream(Stream stream);

        #endregion
        
        event EventHandler Serializing;
        event EventHandler Serialized;
        
    }
}
