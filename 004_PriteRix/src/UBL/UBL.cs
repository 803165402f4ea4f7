/*
 * Maps two UBL basic components for XmlSerializer. Each is an element whose text content is Text
 * and whose listID attribute is ListID, left out when null. The XmlRoot namespace applies when the
 * class is the serialized root.
 */
using System.Xml.Serialization;

namespace PriteRix.UBL
{
    [XmlRoot(ElementName = "InvoiceTypeCode", Namespace = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2")]
    public class InvoiceTypeCode
    {
        [XmlAttribute(AttributeName = "listID")]
        public string ListID { get; set; }
        /// <summary>
        /// XmlText makes Text the element's content rather than a child element.
        /// </summary>
        [XmlText]
        public string Text { get; set; }
    }

    [XmlRoot(ElementName = "DocumentCurrencyCode", Namespace = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2")]
    public class DocumentCurrencyCode
    {
        [XmlAttribute(AttributeName = "listID")]
        public string ListID { get; set; }
        [XmlText]
        public string Text { get; set; }
    }
}
