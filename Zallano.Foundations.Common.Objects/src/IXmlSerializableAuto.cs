namespace Zallano.Foundations.Common.Objects
{
    /// <summary>
    /// Marks a type whose public members are saved and loaded by XmlSerializer without further
    /// code; IXmlSerializableAutoHelper hangs its save extension methods on it.
    /// </summary>
    public interface IXmlSerializableAuto
    {
    }
}
