/*
 * Classes that XmlSerializer maps to a Vouchers document. The root holds Voucher elements, each
 * with a code, names, a type, and Gross and Cost entries. Every entry carries a starting and an
 * ending position as ints, and the type also carries a list of Element code and name pairs.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace PriteRix
{
    public class VoucherPosition
    {
        [XmlElement]
        public int StartingPosition { get; set; }
        [XmlElement]
        public int EndingPosition { get; set; }

    }

    [XmlRootAttribute("Vouchers")]
    public class VouchersWBC
    {
        [XmlElement]
        public List<VoucherWBC> Voucher;
    }

    [XmlRootAttribute("Voucher")]
    public class VoucherWBC
    {
        [XmlElement]
        public string Code { get; set; }
        [XmlElement]
        public string Name { get; set; }
        [XmlElement]
        public string LongName { get; set; }
        [XmlElement]
        public VoucherWBCType Type { get; set; }
        [XmlElement]
        public VoucherPosition Gross { get; set; }
        [XmlElement]
        public VoucherPosition Cost { get; set; }
    }

    public class VoucherWBCType
    {
        [XmlElement]
        public int StartingPosition { get; set; }
        [XmlElement]
        public int EndingPosition { get; set; }

        /// <summary>
        /// Serialized as a List element that wraps one Element child per entry. The Voucher list,
        /// by contrast, repeats directly under the root with no wrapper.
        /// </summary>
        [XmlArrayAttribute("List"),
    XmlArrayItemAttribute("Element")]
        public List<VoucherWBCElement> List { get; set; }
    }

    public class VoucherWBCElement
    {
        [XmlElement]
        public string Code { get; set; }
        [XmlElement]
        public string Name { get; set; }
    }
}
