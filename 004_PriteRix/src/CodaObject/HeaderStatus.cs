/*
 * Values start at 100, so ToTreat is 101 and BadFormat 105.
 */
namespace PriteRix.CodaObject
{
    public enum HeaderStatus
    {
        NotFound = 100,
        ToTreat,
        Finished,
        FileNotFound,
        ErrorFileInfo,
        BadFormat
    }
}
