/*
 * Status codes run from 0 to 5, with DirCheck set apart at 9.
 */
namespace PriteRix.EfffSocObject
{
    public enum EfffStatus
    {
        Nothing,
        Processed,
        Error,
        ErrorAna,
        BadYear,
        BadPeriod,
        DirCheck = 9
    }
}
