using System.IO;
using System.Xml.Serialization;

namespace PriteRix.CodaObject.Serialize
{
    public static class SerializerXml
    {
        /// <summary>
        /// Reads an object of type T from its XML text.
        /// </summary>
        public static T Deserialize<T>(string xml)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
