/*
 * Describes the layout of a backup XML document as nested classes for XmlSerializer. Backup is the
 * outer element, and Root holds the licence, folder, company information, folder settings, book
 * years and document settings. The settings branch out into accounting, report, VAT, reminder and
 * cost-accounting groups. Fields marked XmlAttribute map to attributes, and other public fields
 * map to child elements named exactly after the field, so renaming a field changes the XML it
 * reads and writes. All leaf values, including flags, rates and amounts, are plain strings, so
 * serialization does no parsing or checking of them.
 */
using System.Xml.Serialization;

namespace PriteRix
{
    /// <summary>
    /// Holds no data of its own; it only groups the nested types, which are referenced as
    /// Signature.Backup, Signature.Root and so on.
    /// </summary>
    public class Signature
    {
        public Signature()
        {
        }

        /// <summary>
        /// Serialized on its own, this class becomes a Backup element carrying these six
        /// attributes, e.g. &lt;Backup XmlVersion="..." MD5="..."&gt;&lt;Root
        /// .../&gt;&lt;/Backup&gt;.
        /// </summary>
        public class Backup
        {
            [XmlAttribute] public string XmlVersion;
            [XmlAttribute] public string Note;
            [XmlAttribute] public string Subject;
            [XmlAttribute] public string DateTime;
            /// <summary>
            /// MD5 and DateTime are kept as text exactly as read; nothing here computes or checks
            /// them.
            /// </summary>
            [XmlAttribute] public string MD5;
            [XmlAttribute] public string DataFile;

            public Root Root;
        }

        public class Root
        {
            [XmlAttribute] public string Code;
            [XmlAttribute] public string Id;

            /// <summary>
            /// XmlSerializer leaves out reference fields that are null when writing, and they stay
            /// null on reading when the element is absent.
            /// </summary>
            public Licence Licence;
            public Folder Folder;
            public Information Information;
            public FolderSettings FolderSettings;

            public Period Period;
            public Documents Documents;
        }

        public class Licence
        {
            [XmlAttribute] public string Code;
            [XmlAttribute] public string Id;
        }

        public class Folder
        {
            [XmlAttribute] public string Code;
            [XmlAttribute] public string Id;
            [XmlAttribute] public string Name;
        }

        public class Information
        {
            public string ShortName;
            public string FullName;
            public string VatNumber;
            public string Address1;
            public string Address2;
            public string Zip;
            public string Town;
            public string Country;
            public string IsNpo;
            public string SocietyType;
            public string Language;
            public string Legislation;
            public string Currency;
            public string IsArchive;
            public string WBCFileRevision;
        }

        public class FolderSettings
        {
            public AccountingSettings AccountingSettings;

            public string UseLanguages;
            public string AlternativeLanguage;
            public ReportSettings ReportSettings;
            public VatSettings VatSettings;
            public ReminderSettings ReminderSettings;
            public CostAccountingSettings CostAccountingSettings;
        }

        public class AccountingSettings
        {
            public string UseCostAccounting;
            public string UseVat;
            public string UseCurrencies;
            public string UseDiscounts;
            public string UseDiscountsInSuppliersForm;
            public string DiscountPercentage;
            public string ShowAddInvoiceToBeApproved;
            public string ManageHiddenReference;

            /// <summary>
            /// Nested as its own element, giving
            /// &lt;CodeGLAccount&gt;&lt;Masks&gt;...&lt;/Masks&gt;&lt;/CodeGLAccount&gt; inside
            /// AccountingSettings.
            /// </summary>
            public CodeGLAccount CodeGLAccount;

            public string UseDisallowedExpense;

            public PurchasesSettings PurchasesSettings;
            public SalesSettings SalesSettings;
        }

        public class ReportSettings
        {
            public string DateToday;
            public string SpecificDate;
            public string AskDateBeforePrint;
            public string PrintShortFolderName;
            public string SummarizedPrint;
        }

        public class VatSettings
        {
            public string CompanyName;
            public string CompanyPhone;
            public string Email;
            public string PeriodicityQuarterly;
            public string VCSAdmin;
            public string DefaultLanguage;

            public Representative Representative;
        }

        public class ReminderSettings
        {
            /// <summary>
            /// Each Use... flag is paired with the value it enables, e.g. UseInterestMin with
            /// InterestMin and UseCostMax with CostMax. The pairs are independent strings, and
            /// nothing here keeps them consistent.
            /// </summary>
            public string MaxLevel;
            public string MinDue;
            public string UseDaysBetween;
            public string DaysBetween;
            public string Historic;

            public string UseInterest;
            public string InterestLevel;
            public string InterestRate;
            public string IsInterestInDay;
            public string UseInterestMin;
            public string InterestMin;
            public string UseInterestMax;
            public string InterestMax;

            public string UseCost;
            public string CostLevel;
            public string UseCostFixed;
            public string CostFixed;
            public string IsCostByInvoice;
            public string CostVariableRate;
            public string UseCostMin;
            public string CostMin;
            public string UseCostMax;
            public string CostMax;

            public string BlankCopy;

            public MessageMail MessageMail;
        }

        public class CodeGLAccount
        {
            public string Masks;
        }

        public class PurchasesSettings
        {
            /// <summary>
            /// These spellings are also the element names; changing them would stop existing files
            /// from filling these fields.
            /// </summary>
            public string UseMultiDeductibiltyRate;
            public string DeductibiltyRate;

            public string NonDeductableAccount;

            /// <summary>
            /// The Guid fields hold identifiers as text; they are never parsed into Guid values
            /// here.
            /// </summary>
            public string DefaultNationalVatGuid;
            public string DefaultIntracomVatGuid;
            public string DefaultExtracomVatGuid;
        }

        public class SalesSettings
        {
            public string DefaultPayCodeGuid;
            public string DefaultGLAccountGuid;

            public string DefaultNationalVatGuid;
            public string DefaultIntracomVatGuid;
            public string DefaultExtracomVatGuid;
        }

        public class Representative
        {
            public string CompanyName;
            public string CompanyPhone;
            public string VatNumber;
            public string Address1;
            public string Zip;
            public string Town;
            public string Country;
            public string Email;
        }

        public class MessageMail
        {
            /// <summary>
            /// XmlElement on the list writes each Body directly under MessageMail with no wrapper
            /// element, e.g. &lt;MessageMail&gt;&lt;Body
            /// Language="..."&gt;text&lt;/Body&gt;&lt;Body
            /// ...&gt;...&lt;/Body&gt;&lt;/MessageMail&gt;. The list has no setter, so
            /// XmlSerializer adds to the existing instance when reading.
            /// </summary>
            [System.Xml.Serialization.XmlElement("Body")]
            public System.Collections.Generic.List<Body> Bodies { get; } = new System.Collections.Generic.List<Body>();
        }

        public class Body
        {
            /// <summary>
            /// Language becomes an attribute and Value becomes the element's text content, so each
            /// Body carries its language alongside its text.
            /// </summary>
            [System.Xml.Serialization.XmlAttribute] public string Language;

            [System.Xml.Serialization.XmlText] public string Value { get; set; }
        }

        public class CostAccountingSettings
        {
            public string IsInputImmediately;
            public string IsInputPerLineForCashbookAndPrincipal;
            public string DifferenceOfCostAccountingAndGLAccount;
            public string CommentOfInvoices;
            public string CommentOfCashbookAndPrincipal;
        }

        public class Period
        {
            public Accounting Accounting;
        }

        public class Accounting
        {
            /// <summary>
            /// Uses the same pattern as MessageMail: repeated BookYear elements sit directly inside
            /// Accounting in list order, and the get-only list is filled in place on reading.
            /// </summary>
            [System.Xml.Serialization.XmlElement("BookYear")]
            public System.Collections.Generic.List<BookYear> BookYears { get; } =
                new System.Collections.Generic.List<BookYear>();
        }

        public class BookYear
        {
            /// <summary>
            /// Number and the Is...Closed flags are strings, so whether a year is closed depends on
            /// whatever text the file holds.
            /// </summary>
            public string Number;
            public string Name;
            public string IsSalesClosed;
            public string IsPurchaseClosed;
            public string IsCashbookClosed;
            public string IsMiscellaneousOperationClosed;
        }

        public class Documents
        {
            public string ScanDbk;
            public string ScanWait;
        }
    }
}
