/*
 * Treatment outcomes; ToTreat is zero, so a default value reads as still to treat, and the Error
 * members run from three to eighteen.
 */
namespace PriteRix.CodaObject
{
    public enum TreatmentStatus
    {
        ToTreat,
        Treated,
        ToCheck,
        Error,
        ErrorJournal,
        ErrorNumDoc,
        ErrorPeriod,
        ErrorArchive,
        ErrorAnalytical,
        ErrorProcessedPath,
        ErrorMoveFile,
        ErrorConnect,
        ErrorCentralAccount,
        ErrorACT,
        ErrorACTCardLine,
        ErrorACTVoucherLine,
        ErrorBalanceJournal,
        ErrorEmpty,
        ErrorWaitingAccount,
        ToSkip,
        AlreadyTreated
    }
}
