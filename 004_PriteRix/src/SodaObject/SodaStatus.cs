/*
 * Status codes run from 0 to 6, with DirCheck set apart at 9.
 */
namespace PriteRix.SodaObject
{
    public enum SodaStatus
    {
        Nothing,
        Processed,
        Error,
        ErrorAna,
        BadYear,
        BadPeriod,
        ArchiveYear,
        DirCheck = 9
    }
}
