/*
 * Pairs a header with a TreatmentStatus and optional Info text. The two-argument constructor
 * leaves Info null, and both constructors store the given header reference, so later changes to
 * that header show through.
 */
using System;

namespace PriteRix.CodaObject
{
    public class CodaHeaderStatus
    {
        public CodaHeader CodaHeader;

        public TreatmentStatus Status;

        public string Info;

        public CodaHeaderStatus(CodaHeader codaHeader, TreatmentStatus status)
        {
            this.CodaHeader = codaHeader;
            this.Status = status;
        }

        public CodaHeaderStatus(CodaHeader codaHeader, TreatmentStatus status, String info)
        {
            this.CodaHeader = codaHeader;
            this.Status = status;
            this.Info = info;
        }
    }
}
