/*
 * Two enums whose first members, None and NoType, are zero and the default.
 */
namespace PriteRix
{
    public enum ErrorType
    {
        None,
        Error,
        Warning
    }

    public enum ResultType
    {
        NoType,
        Invoice,
        Coda,
        Backup,
        BackupView,
        Soda,
        EfffSoc
    }
}
