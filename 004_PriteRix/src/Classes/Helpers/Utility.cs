using System.IO;
using System.Xml.Serialization;

namespace PriteRix.Classes.Helpers
{
    public static class Utility
    {
        /// <summary>
        /// Deep copy through XML serialization, so the type needs no [Serializable] attribute; only
        /// its public read/write members are copied.
        /// </summary>
        public static object CloneObject(object source)
        {
            XmlSerializer serializer = new XmlSerializer(source.GetType());
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, source);
                stream.Position = 0;
                return serializer.Deserialize(stream);
            }
        }
    }
}
