using System.Collections.Generic;
using System.Xml.Serialization;

namespace PriteRix.UBL
{
    /// <summary>
    /// UBL 2 namespaces of the root documents and of the common aggregate (cac) and basic (cbc)
    /// components.
    /// </summary>
    public static class UblNs
    {
        public const string Invoice = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
        public const string CreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";
        public const string Cac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        public const string Cbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
    }

    /// <summary>
    /// Identifier with its optional schemeID attribute.
    /// </summary>
    public class ID
    {
        [XmlAttribute(AttributeName = "schemeID")]
        public string SchemeID { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// Amount with its currencyID attribute.
    /// </summary>
    public class Amount
    {
        [XmlAttribute(AttributeName = "currencyID")]
        public string CurrencyID { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    /// <summary>
    /// Quantity with its unitCode and unitCodeListID attributes.
    /// </summary>
    public class Quantity
    {
        [XmlAttribute(AttributeName = "unitCode")]
        public string UnitCode { get; set; }
        [XmlAttribute(AttributeName = "unitCodeListID")]
        public string UnitCodeListID { get; set; }
        [XmlText]
        public string Text { get; set; }
    }

    public class DocumentReference
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public ID ID { get; set; }
    }

    public class BillingReference
    {
        [XmlElement(Namespace = UblNs.Cac)]
        public DocumentReference InvoiceDocumentReference { get; set; }
    }

    /// <summary>
    /// Element read only by its text (codes, embedded binary objects); its attributes are not read.
    /// </summary>
    public class Code
    {
        [XmlText]
        public string Text { get; set; }
    }

    public class Attachment
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Code EmbeddedDocumentBinaryObject { get; set; }
    }

    public class AdditionalDocumentReference
    {
        [XmlElement(Namespace = UblNs.Cac)]
        public Attachment Attachment { get; set; }
    }

    public class Country
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Code IdentificationCode { get; set; }
    }

    public class PostalAddress
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public string StreetName { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string CityName { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string PostalZone { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public Country Country { get; set; }
    }

    public class PartyName
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Name { get; set; }
    }

    public class PartyTaxScheme
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public ID CompanyID { get; set; }
    }

    public class Party
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public ID EndpointID { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public PartyName PartyName { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public PostalAddress PostalAddress { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public PartyTaxScheme PartyTaxScheme { get; set; }
    }

    public class AccountingSupplierParty
    {
        [XmlElement(Namespace = UblNs.Cac)]
        public Party Party { get; set; }
    }

    public class AccountingCustomerParty
    {
        [XmlElement(Namespace = UblNs.Cac)]
        public Party Party { get; set; }
    }

    public class PaymentMeans
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public string PaymentDueDate { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string PaymentID { get; set; }
    }

    public class PaymentTerms
    {
    }

    public class TaxCategory
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public ID ID { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Name { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Percent { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string TaxExemptionReason { get; set; }
    }

    public class TaxSubtotal
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount TaxableAmount { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount TaxAmount { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public TaxCategory TaxCategory { get; set; }
    }

    public class TaxTotal
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount TaxAmount { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public List<TaxSubtotal> TaxSubtotal { get; set; } = new List<TaxSubtotal>();
    }

    public class LegalMonetaryTotal
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount TaxExclusiveAmount { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount TaxInclusiveAmount { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount AllowanceTotalAmount { get; set; }
    }

    public class AdditionalItemProperty
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Name { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Value { get; set; }
    }

    public class Item
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Description { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public TaxCategory ClassifiedTaxCategory { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public List<AdditionalItemProperty> AdditionalItemProperty { get; set; }
    }

    public class Price
    {
    }

    public class AllowanceCharge
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount Amount { get; set; }
    }

    /// <summary>
    /// Members shared by invoice and credit note lines.
    /// </summary>
    public class UblLine
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public ID ID { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Note { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public Amount LineExtensionAmount { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public AllowanceCharge AllowanceCharge { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public TaxTotal TaxTotal { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public Item Item { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public Price Price { get; set; }
    }

    public class InvoiceLine : UblLine
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Quantity InvoicedQuantity { get; set; }
    }

    public class CreditNoteLine : UblLine
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public Quantity CreditedQuantity { get; set; }
    }

    /// <summary>
    /// A line of DocumentUbl, taken from an invoice or a credit note line.
    /// </summary>
    public class DocumentUblLine : UblLine
    {
        public DocumentUblQuantity DocumentUblQuantity { get; set; }
    }

    /// <summary>
    /// Header members shared by Invoice and CreditNote.
    /// </summary>
    public class UblDocument
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public string UBLVersionID { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string CustomizationID { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string ProfileID { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public ID ID { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string IssueDate { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string Note { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public string TaxPointDate { get; set; }
        [XmlElement(Namespace = UblNs.Cbc)]
        public DocumentCurrencyCode DocumentCurrencyCode { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public AdditionalDocumentReference AdditionalDocumentReference { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public AccountingSupplierParty AccountingSupplierParty { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public AccountingCustomerParty AccountingCustomerParty { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public PaymentMeans PaymentMeans { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public PaymentTerms PaymentTerms { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public TaxTotal TaxTotal { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public LegalMonetaryTotal LegalMonetaryTotal { get; set; }
    }

    [XmlRoot(ElementName = "Invoice", Namespace = UblNs.Invoice)]
    public class Invoice : UblDocument
    {
        [XmlElement(Namespace = UblNs.Cbc)]
        public InvoiceTypeCode InvoiceTypeCode { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public DocumentReference OrderReference { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public List<InvoiceLine> InvoiceLine { get; set; }
    }

    [XmlRoot(ElementName = "CreditNote", Namespace = UblNs.CreditNote)]
    public class CreditNote : UblDocument
    {
        [XmlElement(ElementName = "CreditNoteTypeCode", Namespace = UblNs.Cbc)]
        public InvoiceTypeCode InvoiceTypeCode { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public BillingReference BillingReference { get; set; }
        [XmlElement(Namespace = UblNs.Cac)]
        public List<CreditNoteLine> CreditNoteLine { get; set; }
    }
}
