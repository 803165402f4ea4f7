/*
 * Maps a UBL invoice or credit note onto one common DocumentUbl shape, so later code can handle
 * both kinds through the same properties. Each constructor copies the header fields straight
 * across and builds a DocumentUblReference from the document it points to. It then walks the
 * source lines in order and turns each into a DocumentUblLine whose quantity sits in a
 * DocumentUblQuantity. The two paths differ in where the reference ID comes from, and only the
 * invoice path fills in a tax subtotal for lines that have none.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PriteRix.CodaObject;


namespace PriteRix.UBL
{
    /// <summary>
    /// Holds the ID of the document this one refers to: the order for an invoice, or the billed
    /// invoice for a credit note.
    /// </summary>
    public class DocumentUblReference
    {
        public ID ID { get; set; } //BT-25
    }

    /// <summary>
    /// Gives invoiced and credited quantities one shared type, holding the quantity text and its
    /// unit code fields.
    /// </summary>
    public class DocumentUblQuantity
    {
        public string UnitCode { get; set; }//: BT-130
        public string UnitCodeListID { get; set; }//: BT-130
        public string Text { get; set; }//: BT-129
    }

    public class DocumentUbl
    {
        public string UBLVersionID { get; set; }
        public string CustomizationID { get; set; }//: BT-24
        public string ProfileID { get; set; }//: BT-23
        public ID ID { get; set; }//: BT-1
        public string IssueDate { get; set; }//: BT-2
        public InvoiceTypeCode InvoiceTypeCode { get; set; }//: BT-3
        public string Note { get; set; }//: BT-22
        public string TaxPointDate { get; set; }//: BT-7
        public DocumentCurrencyCode DocumentCurrencyCode { get; set; }//: BT-5
        public DocumentUblReference DocumentUblReference { get; set; }
        public AdditionalDocumentReference AdditionalDocumentReference { get; set; }
        public AccountingSupplierParty AccountingSupplierParty { get; set; }
        public AccountingCustomerParty AccountingCustomerParty { get; set; }
        public PaymentMeans PaymentMeans { get; set; }
        public PaymentTerms PaymentTerms { get; set; }
        public TaxTotal TaxTotal { get; set; }
        public LegalMonetaryTotal LegalMonetaryTotal { get; set; }
        public List<DocumentUblLine> DocumentUblLine { get; set; }

        /// <summary>
        /// Leaves every property null, including the line list, so the caller must fill them.
        /// </summary>
        public DocumentUbl() { }
        /// <summary>
        /// Reads myDoc.OrderReference.ID and enumerates myDoc.InvoiceLine, so myDoc, its
        /// OrderReference and its line collection must be non-null or a NullReferenceException is
        /// thrown.
        /// </summary>
        public DocumentUbl(Invoice myDoc)
        {
            this.UBLVersionID = myDoc.UBLVersionID;
            this.CustomizationID = myDoc.CustomizationID;
            this.ProfileID = myDoc.ProfileID;
            this.ID = myDoc.ID;
            this.IssueDate = myDoc.IssueDate;
            this.InvoiceTypeCode = myDoc.InvoiceTypeCode;
            this.Note = myDoc.Note;
            this.TaxPointDate = myDoc.TaxPointDate;
            this.DocumentCurrencyCode = myDoc.DocumentCurrencyCode;

            this.DocumentUblReference = new DocumentUblReference();
            this.DocumentUblReference.ID = myDoc.OrderReference.ID;

            this.AdditionalDocumentReference = myDoc.AdditionalDocumentReference;
            this.AccountingSupplierParty = myDoc.AccountingSupplierParty;
            this.AccountingCustomerParty = myDoc.AccountingCustomerParty;
            this.PaymentMeans = myDoc.PaymentMeans;
            this.PaymentTerms = myDoc.PaymentTerms;
            this.TaxTotal = myDoc.TaxTotal;

            this.LegalMonetaryTotal = myDoc.LegalMonetaryTotal;

            this.DocumentUblLine = new List<DocumentUblLine>();
            this.DocumentUblLine.Clear();
            DocumentUblLine dLine;

            // Each invoice line yields exactly one DocumentUblLine, in source order. An empty
            // InvoiceLine collection gives an empty list, not null.
            foreach (InvoiceLine invoiceLine in myDoc.InvoiceLine)
            {
                dLine = new DocumentUblLine();
                dLine.AllowanceCharge = invoiceLine.AllowanceCharge;

                // InvoicedQuantity is copied field by field into a new DocumentUblQuantity because
                // the two are different types.
                dLine.DocumentUblQuantity = new DocumentUblQuantity();
                dLine.DocumentUblQuantity.Text = invoiceLine.InvoicedQuantity.Text;
                dLine.DocumentUblQuantity.UnitCode = invoiceLine.InvoicedQuantity.UnitCode;
                dLine.DocumentUblQuantity.UnitCodeListID = invoiceLine.InvoicedQuantity.UnitCodeListID;

                dLine.ID = invoiceLine.ID;
                dLine.Item = invoiceLine.Item;
                dLine.LineExtensionAmount = invoiceLine.LineExtensionAmount;
                dLine.Note = invoiceLine.Note;
                dLine.Price = invoiceLine.Price;
                dLine.TaxTotal = invoiceLine.TaxTotal;

                // A line whose TaxTotal has no subtotals gets one built from the item's
                // ClassifiedTaxCategory, so every mapped invoice line carries at least one tax
                // category. For example, a line with zero subtotals and a category with Percent 21
                // ends with one subtotal at Percent 21. Only the category is set on the new
                // subtotal. This step needs TaxTotal, TaxSubtotal and Item.ClassifiedTaxCategory
                // to be non-null.
                if (dLine.TaxTotal.TaxSubtotal.Count == 0)
                {
                    TaxSubtotal taxSubtotal = new TaxSubtotal();
                    taxSubtotal.TaxCategory = new TaxCategory();
                    taxSubtotal.TaxCategory.ID = invoiceLine.Item.ClassifiedTaxCategory.ID;
                    taxSubtotal.TaxCategory.Name = invoiceLine.Item.ClassifiedTaxCategory.Name;
                    taxSubtotal.TaxCategory.Percent = invoiceLine.Item.ClassifiedTaxCategory.Percent;
                    dLine.TaxTotal.TaxSubtotal.Add(taxSubtotal);
                }

                this.DocumentUblLine.Add(dLine);
                dLine = null;
            }
        }


        /// <summary>
        /// Mirrors the invoice constructor but takes the reference ID from
        /// BillingReference.InvoiceDocumentReference. That chain, like myDoc and CreditNoteLine,
        /// must be non-null.
        /// </summary>
        public DocumentUbl(CreditNote myDoc)
        {
            this.UBLVersionID = myDoc.UBLVersionID;
            this.CustomizationID = myDoc.CustomizationID;
            this.ProfileID = myDoc.ProfileID;
            this.ID = myDoc.ID;
            this.IssueDate = myDoc.IssueDate;
            this.InvoiceTypeCode = myDoc.InvoiceTypeCode;
            this.Note = myDoc.Note;
            this.TaxPointDate = myDoc.TaxPointDate;
            this.DocumentCurrencyCode = myDoc.DocumentCurrencyCode;

            this.DocumentUblReference = new DocumentUblReference();
            this.DocumentUblReference.ID = myDoc.BillingReference.InvoiceDocumentReference.ID;

            this.AdditionalDocumentReference = myDoc.AdditionalDocumentReference;
            this.AccountingSupplierParty = myDoc.AccountingSupplierParty;
            this.AccountingCustomerParty = myDoc.AccountingCustomerParty;
            this.PaymentMeans = myDoc.PaymentMeans;
            this.PaymentTerms = myDoc.PaymentTerms;
            this.TaxTotal = myDoc.TaxTotal;

            this.LegalMonetaryTotal = myDoc.LegalMonetaryTotal;

            this.DocumentUblLine = new List<DocumentUblLine>();
            this.DocumentUblLine.Clear();
            DocumentUblLine invoiceLineData;

            // CreditedQuantity maps into the same quantity type. Unlike the invoice path, no
            // fallback subtotal is added, so a credit note line with an empty TaxSubtotal stays
            // empty.
            foreach (CreditNoteLine invoiceLine in myDoc.CreditNoteLine)
            {
                invoiceLineData = new DocumentUblLine();
                invoiceLineData.AllowanceCharge = invoiceLine.AllowanceCharge;

                invoiceLineData.DocumentUblQuantity = new DocumentUblQuantity();
                invoiceLineData.DocumentUblQuantity.Text = invoiceLine.CreditedQuantity.Text;
                invoiceLineData.DocumentUblQuantity.UnitCode = invoiceLine.CreditedQuantity.UnitCode;
                invoiceLineData.DocumentUblQuantity.UnitCodeListID = invoiceLine.CreditedQuantity.UnitCodeListID;

                invoiceLineData.ID = invoiceLine.ID;
                invoiceLineData.Item = invoiceLine.Item;
                invoiceLineData.LineExtensionAmount = invoiceLine.LineExtensionAmount;
                invoiceLineData.Note = invoiceLine.Note;
                invoiceLineData.Price = invoiceLine.Price;
                invoiceLineData.TaxTotal = invoiceLine.TaxTotal;

                this.DocumentUblLine.Add(invoiceLineData);
                invoiceLineData = null;
            }
        }       
    }
}
