/*
 * Pairs an EfffHeader with its TreatmentStatus and optional Info text, held in public fields.
 */
namespace PriteRix.EfffSocObject
{
    public class EfffHeaderStatus
    {
        public EfffHeader EfffHeader;
        public CodaObject.TreatmentStatus Status;
        public string Info;

        /// <summary>
        /// Leaves Info null; use the three-argument constructor to attach text.
        /// </summary>
        public EfffHeaderStatus(EfffHeader efffHeader, CodaObject.TreatmentStatus status)
        {
            EfffHeader = efffHeader;
            Status = status;
        }
        public EfffHeaderStatus(EfffHeader efffHeader, CodaObject.TreatmentStatus status, string info)
        {
            EfffHeader = efffHeader;
            Status = status;
            Info = info;
        }
    }
}
