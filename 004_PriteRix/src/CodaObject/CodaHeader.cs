/*
 * Holds the header of one imported file: file identity, creation date, recipient, sequence parts,
 * sign and amount, account and bank reference, file paths, bookkeeping targets and the list of its
 * lines. Equals compares two headers over a fixed subset of these fields.
 */
using System;
using System.Collections.Generic;

namespace PriteRix.CodaObject
{
    public class CodaHeader
    {
        public string IdFile = string.Empty;

        public DateTime? DateCreation=null;

        public string NameRecipient = string.Empty;

        public string Sequence = string.Empty;
        public string SequenceLeft = string.Empty;
        public string SequenceRight = string.Empty;

        public string ISOCountry = string.Empty;

        public string Sign = string.Empty;
        public decimal Amount;

        public DateTime? Date = null;

        public string Name = string.Empty;
        public string Comment = string.Empty;

        public string BankReference = string.Empty;

        public string BusinessAccount = string.Empty;

        public string FilePath = string.Empty;

        public string PDFName = string.Empty;

        /// <summary>
        /// Starts as an empty list, so lines can be added without a null check.
        /// </summary>
        public IList<CodaLine> CodaLines = new List<CodaLine>();

        public string Journal = string.Empty;

        public string BookPeriod = string.Empty;

        public string Bookyear = string.Empty;

        public long DocNumber = -1;

        public bool IsTriodos = false;

        /// <summary>
        /// This overloads rather than overrides object.Equals, so it runs only when the argument is
        /// typed as CodaHeader, and GetHashCode is unchanged.
        /// </summary>
        public bool Equals(CodaHeader codaHeader)
        {
            if (codaHeader == null)
            {
                return false;
            }
            bool resultEquals;
            // Only the fields below take part. Sequence, FilePath, PDFName, CodaLines, Journal,
            // BookPeriod, Bookyear, DocNumber and IsTriodos are ignored, so headers that differ
            // only there compare equal. String == is ordinal and case-sensitive.
            resultEquals = this.IdFile == codaHeader.IdFile;
            resultEquals = resultEquals && this.NameRecipient == codaHeader.NameRecipient;
            // For nullable DateTime, two nulls are equal, and a null against a value is unequal.
            resultEquals = resultEquals && this.DateCreation == codaHeader.DateCreation;
            resultEquals = resultEquals && this.SequenceLeft == codaHeader.SequenceLeft;
            resultEquals = resultEquals && this.SequenceRight == codaHeader.SequenceRight;
            resultEquals = resultEquals && this.ISOCountry == codaHeader.ISOCountry;
            resultEquals = resultEquals && this.Sign == codaHeader.Sign;
            // decimal.Equals compares the numeric value, so 12.5m and 12.50m are equal.
            resultEquals = resultEquals && this.Amount.Equals(codaHeader.Amount);
            resultEquals = resultEquals && this.Date == codaHeader.Date;
            resultEquals = resultEquals && this.Name == codaHeader.Name;
            resultEquals = resultEquals && this.Comment == codaHeader.Comment;
            resultEquals = resultEquals && this.BankReference == codaHeader.BankReference;
            resultEquals = resultEquals && this.BusinessAccount == codaHeader.BusinessAccount;
            return resultEquals;
        }
    }
}
