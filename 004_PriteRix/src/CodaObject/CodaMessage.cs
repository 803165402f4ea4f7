/*
 * Describes message data as classes for XmlSerializer. CodaMessage holds the many optional fields
 * one message can carry, with Terminal and CodaMessageDetail nested as child elements.
 * XmlSerializer pairs each public bool ShouldSerializeX() method with property X by name and
 * leaves the element out when it returns false. Nullable numbers and dates use this to drop unset
 * values, and enum properties use it to drop their None member. String properties have no such
 * method and are left out only when null.
 */
using System;
using System.Xml.Serialization;

namespace PriteRix.CodaObject
{
    public class CodaMessage
    {
        /// <summary>
        /// These two carry no attribute but are still written as elements, since XmlSerializer
        /// writes public read/write properties by default. IsVCS is written even when false.
        /// </summary>
        public bool IsVCS { get; set; }
        public string VCS { get; set; }

        [XmlElement]
        public decimal? AmountGross { get; set; }
        /// <summary>
        /// Without this method, a null AmountGross would be written as an empty element marked
        /// xsi:nil. Returning HasValue leaves it out instead.
        /// </summary>
        public Boolean ShouldSerializeAmountGross()
        {
            return AmountGross.HasValue;
        }

        [XmlElement]
        public decimal? AmountGrossCurr { get; set; }
        public Boolean ShouldSerializeAmountGrossCurr()
        {
            return AmountGross.HasValue;
        }

        /// <summary>
        /// An empty string still produces an empty element here; only null is left out.
        /// </summary>
        [XmlElement]
        public string Currency { get; set; }

        [XmlElement]
        public decimal? Rate { get; set; }
        public Boolean ShouldSerializeRate()
        {
            return Rate.HasValue;
        }

        [XmlElement]
        public string ISOCountry { get; set; }

        [XmlElement]
        public decimal? AmountExchange { get; set; }
        public Boolean ShouldSerializeAmountExchange()
        {
            return AmountExchange.HasValue;
        }

        [XmlElement]
        public decimal? AmountForPourcentage { get; set; }
        public Boolean ShouldSerializeAmountForPourcentage()
        {
            return AmountForPourcentage.HasValue;
        }

        /// <summary>
        /// An enum property always holds some member, so None acts as the absent marker, which this
        /// method hides.
        /// </summary>
        [XmlElement]
        public MinimumApplicable IsMinimum { get; set; }
        public Boolean ShouldSerializeIsMinimum()
        {
            return IsMinimum != MinimumApplicable.None;
        }

        [XmlElement]
        public decimal? AmountExchangeEUR { get; set; }
        public Boolean ShouldSerializeAmountExchangeEUR()
        {
            return AmountExchangeEUR.HasValue;
        }

        [XmlElement]
        public string DirectDebitNumber { get; set; }

        /// <summary>
        /// DateTime values are written in xs:dateTime form, so the time part goes out with the
        /// date.
        /// </summary>
        [XmlElement]
        public DateTime? DatePivot { get; set; }
        public Boolean ShouldSerializeDatePivot()
        {
            return DatePivot.HasValue;
        }

        [XmlElement]
        public string CommunicationArea { get; set; }

        [XmlElement]
        public DirectDebitStatus DirectDebitStatus { get; set; }
        /// <summary>
        /// The property shares its type's name. Inside this method DirectDebitStatus.None still
        /// binds to the enum member, because C# resolves the name to the type when a property and
        /// its type are named alike.
        /// </summary>
        public Boolean ShouldSerializeDirectDebitStatus()
        {
            return DirectDebitStatus != DirectDebitStatus.None;
        }

        [XmlElement]
        public string CreditorNumber { get; set; }

        [XmlElement]
        public decimal? AmountBase { get; set; }
        public Boolean ShouldSerializeAmountBase()
        {
            return AmountBase.HasValue;
        }

        [XmlElement]
        public DateTime? DateBegin { get; set; }
        public Boolean ShouldSerializeDateBegin()
        {
            return DateBegin.HasValue;
        }

        [XmlElement]
        public DateTime? DateEnd { get; set; }
        public Boolean ShouldSerializeDateEnd()
        {
            return DateEnd.HasValue;
        }

        [XmlElement]
        public CreditCard CreditCard { get; set; }
        /// <summary>
        /// This follows the same pattern: the CreditCard property's type is also named CreditCard,
        /// so CreditCard.None refers to the enum member.
        /// </summary>
        public Boolean ShouldSerializeCreditCard()
        {
            return CreditCard != CreditCard.None;
        }

        [XmlElement]
        public string POSNumber { get; set; }

        [XmlElement]
        public string PeriodNumber { get; set; }

        [XmlElement]
        public string SequenceNumberFirstOperation { get; set; }

        [XmlElement]
        public DateTime? DateFirstOperation { get; set; }
        public Boolean ShouldSerializeDateFirstOperation()
        {
            return DateFirstOperation.HasValue;
        }

        [XmlElement]
        public string SequenceNumberLastOperation { get; set; }

        [XmlElement]
        public DateTime? DateLastOperation { get; set; }
        public Boolean ShouldSerializeDateLastOperation()
        {
            return DateLastOperation.HasValue;
        }

        [XmlElement]
        public OperationType OperationType { get; set; }
        /// <summary>
        /// OperationType is likewise both the property name and its type name.
        /// </summary>
        public Boolean ShouldSerializeOperationType()
        {
            return OperationType != OperationType.None;
        }

        /// <summary>
        /// Written as a nested Terminal element with Number, Name and Locality children.
        /// </summary>
        [XmlElement]
        public Terminal Terminal { get; set; }
        /// <summary>
        /// XmlSerializer already leaves out a null object property, so this method states that rule
        /// alongside the others.
        /// </summary>
        public Boolean ShouldSerializeTerminal()
        {
            return Terminal != null;
        }

        [XmlElement]
        public string PAN { get; set; }

        [XmlElement]
        public string SequenceNumberOperation { get; set; }

        [XmlElement]
        public DateTime? DateTimeOperation { get; set; }
        public Boolean ShouldSerializeDateTimeOperation()
        {
            return DateTimeOperation.HasValue;
        }

        [XmlElement]
        public decimal? AmountInitial { get; set; }
        public Boolean ShouldSerializeAmountInitial()
        {
            return AmountInitial.HasValue;
        }

        [XmlElement]
        public decimal? Volume { get; set; }
        public Boolean ShouldSerializeVolume()
        {
            return Volume.HasValue;
        }

        [XmlElement]
        public ProductCode ProductCode { get; set; }
        public Boolean ShouldSerializeProductCode()
        {
            return ProductCode != ProductCode.None;
        }

        [XmlElement]
        public decimal? UnitPrice { get; set; }
        public Boolean ShouldSerializeUnitPrice()
        {
            return UnitPrice.HasValue;
        }

        [XmlElement]
        public string ReferenceOperation { get; set; }

        [XmlElement]
        public DateTime? DateTimePayment { get; set; }
        public Boolean ShouldSerializeDateTimePayment()
        {
            return DateTimePayment.HasValue;
        }

        [XmlElement]
        public DateTime? DateValidate { get; set; }
        public Boolean ShouldSerializeDateValidate()
        {
            return DateValidate.HasValue;
        }

        [XmlElement]
        public string SequenceNumberValidate { get; set; }

        [XmlElement]
        public string Communication { get; set; }

        [XmlElement]
        public decimal? AmountEffect { get; set; }
        public Boolean ShouldSerializeAmountEffect()
        {
            return AmountEffect.HasValue;
        }

        [XmlElement]
        public DateTime? DateOfPaymentEffect { get; set; }
        public Boolean ShouldSerializeDateOfPaymentEffect()
        {
            return DateOfPaymentEffect.HasValue;
        }

        [XmlElement]
        public DateTime? DateOfPayment { get; set; }
        public Boolean ShouldSerializeDateOfPayment()
        {
            return DateOfPayment.HasValue;
        }

        [XmlElement]
        public DateTime? DateDeliveryEffect { get; set; }
        public Boolean ShouldSerializeDateDeliveryEffect()
        {
            return DateDeliveryEffect.HasValue;
        }

        [XmlElement]
        public string CompanyNumber { get; set; }

        [XmlElement]
        public string EffectNumber { get; set; }

        /// <summary>
        /// Days is a short?, so only values from -32768 to 32767 can be held.
        /// </summary>
        [XmlElement]
        public short? Days { get; set; }
        public Boolean ShouldSerializeDays()
        {
            return Days.HasValue;
        }

        [XmlElement]
        public decimal? AmountToCalculate { get; set; }
        public Boolean ShouldSerializeAmountToCalculate()
        {
            return AmountToCalculate.HasValue;
        }

        [XmlElement]
        public string GuaranteeNumber { get; set; }

        [XmlElement]
        public string InvoiceNumber { get; set; }

        [XmlElement]
        public string IdentificationNumber { get; set; }

        /// <summary>
        /// This Date and CodaMessageDetail.Date are separate elements at different levels, each
        /// with its own ShouldSerializeDate.
        /// </summary>
        [XmlElement]
        public DateTime? Date { get; set; }
        public Boolean ShouldSerializeDate()
        {
            return Date.HasValue;
        }

        [XmlElement]
        public string CreditBankNumber { get; set; }

        [XmlElement]
        public string CreditBankNumberExpansion { get; set; }

        [XmlElement]
        public decimal? CreditBalanceOld { get; set; }
        public Boolean ShouldSerializeCreditBalanceOld()
        {
            return CreditBalanceOld.HasValue;
        }

        [XmlElement]
        public decimal? CreditBalanceNew { get; set; }
        public Boolean ShouldSerializeCreditBalanceNew()
        {
            return CreditBalanceNew.HasValue;
        }

        [XmlElement]
        public decimal? RateInterest { get; set; }
        public Boolean ShouldSerializeRateInterest()
        {
            return RateInterest.HasValue;
        }

        [XmlElement]
        public decimal? Amount { get; set; }
        public Boolean ShouldSerializeAmount()
        {
            return Amount.HasValue;
        }

        [XmlElement]
        public string DepositNumber { get; set; }

        [XmlElement]
        public decimal? AmountDeposit { get; set; }
        public Boolean ShouldSerializeAmountDeposit()
        {
            return AmountDeposit.HasValue;
        }

        [XmlElement]
        public decimal? AmountInterest { get; set; }
        public Boolean ShouldSerializeAmountInterest()
        {
            return AmountInterest.HasValue;
        }

        [XmlElement]
        public DateTime? DateSettlement { get; set; }
        public Boolean ShouldSerializeDateSettlement()
        {
            return DateSettlement.HasValue;
        }

        [XmlElement]
        public DirectDebitType DirectDebitType { get; set; }
        public Boolean ShouldSerializeDirectDebitType()
        {
            return DirectDebitType != DirectDebitType.None;
        }

        [XmlElement]
        public DirectDebitSchema DirectDebitSchema { get; set; }
        public Boolean ShouldSerializeDirectDebitShema()
        {
            return DirectDebitSchema != DirectDebitSchema.None;
        }

        [XmlElement]
        public DirectDebitEuropeStatus DirectDebitEuropeStatus { get; set; }
        public Boolean ShouldSerializeDirectDebitEuropeStatus()
        {
            return DirectDebitEuropeStatus != DirectDebitEuropeStatus.None;
        }

        [XmlElement]
        public string MandateNumber { get; set; }

        /// <summary>
        /// The property name differs from its enum type, so the element is named TransactionType
        /// and its text is the CodeTransactionType member name.
        /// </summary>
        [XmlElement]
        public CodeTransactionType TransactionType { get; set; }
        public Boolean ShouldSerializeTransactionType()
        {
            return TransactionType != CodeTransactionType.None;
        }

        [XmlElement]
        public string ReasonCode { get; set; }

        /// <summary>
        /// The child element takes the property's name. The XmlRoot on CodaMessageDetail does not
        /// rename it when it is nested here.
        /// </summary>
        [XmlElement]
        public CodaMessageDetail CodaMessageDetail { get; set; }
        public Boolean ShouldSerializeCodaMessageDetail()
        {
            return CodaMessageDetail != null;
        }

        /// <summary>
        /// These trailing string fields are plain text elements, written whenever they are
        /// non-null.
        /// </summary>
        [XmlElement]
        public string FamilyOperationCode { get; set; }

        [XmlElement]
        public string FamilyOperationName { get; set; }

        [XmlElement]
        public string CustomerReference { get; set; }

        [XmlElement]
        public string CompensationReference { get; set; }

        [XmlElement]
        public string BankReference { get; set; }

        [XmlElement]
        public string BIC { get; set; }

        [XmlElement]
        public string IBAN { get; set; }

        [XmlElement]
        public string Message { get; set; }

        [XmlElement]
        public string CardMessage { get; set; }
    }

    /// <summary>
    /// XmlRoot sets the element name only when a Terminal is serialized on its own as the document
    /// root. It has no ShouldSerialize methods, so its null strings are simply left out.
    /// </summary>
    [XmlRoot("Terminal")]
    public class Terminal
    {
        [XmlElement]
        public string Number { get; set; }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public string Locality { get; set; }
    }

    /// <summary>
    /// Holds counterparty, bank comment, cash, collection and securities fields for one message.
    /// Like CodaMessage, it leaves out null numbers and dates, and None enum values, through its
    /// own ShouldSerialize methods.
    /// </summary>
    [XmlRoot("CodaMessageDetail")]
    public class CodaMessageDetail
    {
        [XmlElement]
        public string CounterpartyName { get; set; }

        [XmlElement]
        public string CounterpartyStreet { get; set; }

        [XmlElement]
        public string CounterpartyTown { get; set; }

        [XmlElement]
        public string CounterpartyId { get; set; }

        [XmlElement]
        public string BankComment1 { get; set; }

        [XmlElement]
        public string BankComment2 { get; set; }

        [XmlElement]
        public string BankComment3 { get; set; }

        [XmlElement]
        public string BankComment4 { get; set; }

        [XmlElement]
        public string CounterpartyBank1 { get; set; }

        [XmlElement]
        public string CounterpartyBank2 { get; set; }

        [XmlElement]
        public string CounterpartyBank3 { get; set; }

        [XmlElement]
        public string CounterpartyBank4 { get; set; }

        [XmlElement]
        public string CorrespondentInfo1 { get; set; }

        [XmlElement]
        public string CorrespondentInfo2 { get; set; }

        [XmlElement]
        public string CorrespondentInfo3 { get; set; }

        [XmlElement]
        public string CorrespondentInfo4 { get; set; }

        [XmlElement]
        public string WordingDetail { get; set; }

        [XmlElement]
        public string Currency { get; set; }

        [XmlElement]
        public decimal? Amount { get; set; }
        public Boolean ShouldSerializeAmount()
        {
            return Amount.HasValue;
        }

        /// <summary>
        /// The sign is held in a separate enum and left out when it is None.
        /// </summary>
        [XmlElement]
        public AmountSign AmountSign { get; set; }
        public Boolean ShouldSerializeAmountSign()
        {
            return AmountSign != AmountSign.None;
        }

        [XmlElement]
        public string Section { get; set; }

        [XmlElement]
        public int? NotesCount { get; set; }
        public Boolean ShouldSerializeNotesCount()
        {
            return NotesCount.HasValue;
        }

        [XmlElement]
        public string NotesDenomination { get; set; }

        [XmlElement]
        public decimal? AmountTot { get; set; }
        public Boolean ShouldSerializeAmountTot()
        {
            return AmountTot.HasValue;
        }

        [XmlElement]
        public string CreditorName { get; set; }

        [XmlElement]
        public string CreditorId { get; set; }
        [XmlElement]
        public string DebtorName { get; set; }

        [XmlElement]
        public string DebtorId { get; set; }

        [XmlElement]
        public string OrderNumber { get; set; }

        [XmlElement]
        public string ReferenceNumber { get; set; }

        [XmlElement]
        public string ReferenceCustomer { get; set; }

        [XmlElement]
        public TitleType TitleType { get; set; }
        public Boolean ShouldSerializeTitleType()
        {
            return TitleType != TitleType.None;
        }

        [XmlElement]
        public string TitleCode { get; set; }

        [XmlElement]
        public AccountingMode AccountingMode { get; set; }
        public Boolean ShouldSerializeAccountingMode()
        {
            return AccountingMode != AccountingMode.None;
        }

        [XmlElement]
        public decimal? Number { get; set; }
        public Boolean ShouldSerializeNumber()
        {
            return Number.HasValue;
        }

        [XmlElement]
        public string CurrencyIssuing { get; set; }

        [XmlElement]
        public string TitleCount { get; set; }

        [XmlElement]
        public string CurrencyQuotation { get; set; }

        [XmlElement]
        public decimal? MarketPrice { get; set; }
        public Boolean ShouldSerializeMarketPrice()
        {
            return MarketPrice.HasValue;
        }

        /// <summary>
        /// This Rate is independent of CodaMessage.Rate, and each is written only when it has a
        /// value.
        /// </summary>
        [XmlElement]
        public decimal? Rate { get; set; }
        public Boolean ShouldSerializeRate()
        {
            return Rate.HasValue;
        }

        [XmlElement]
        public string TitleName { get; set; }

        [XmlElement]
        public string SlipNumber { get; set; }

        [XmlElement]
        public string CouponNumberLink { get; set; }

        [XmlElement]
        public DateTime? DateCoupon { get; set; }
        public Boolean ShouldSerializeDateCoupon()
        {
            return DateCoupon.HasValue;
        }

        [XmlElement]
        public string Country { get; set; }

        [XmlElement]
        public DateTime? Date { get; set; }
        public Boolean ShouldSerializeDate()
        {
            return Date.HasValue;
        }

        [XmlElement]
        public string OperationName { get; set; }

        [XmlElement]
        public decimal? AmountNominal { get; set; }
        public Boolean ShouldSerializeAmountNominal()
        {
            return AmountNominal.HasValue;
        }

        [XmlElement]
        public decimal? AmountCoupon { get; set; }
        public Boolean ShouldSerializeAmountCoupon()
        {
            return AmountCoupon.HasValue;
        }

        /// <summary>
        /// AmountType follows the None-means-absent rule, like the other enums in this class.
        /// </summary>
        [XmlElement]
        public AmountType AmountType { get; set; }
        public Boolean ShouldSerializeAmountType()
        {
            return AmountType != AmountType.None;
        }

        [XmlElement]
        public decimal? ForeignTax { get; set; }
        public Boolean ShouldSerializeForeignTax()
        {
            return ForeignTax.HasValue;
        }

        /// <summary>
        /// Like the other strings, this is written only when it is non-null.
        /// </summary>
        [XmlElement]
        public string CouponNumberPaid { get; set; }
    }
}
