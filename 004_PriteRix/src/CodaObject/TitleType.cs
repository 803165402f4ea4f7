/*
 * Names the title types; None is zero and InternalCode is nine.
 */
namespace PriteRix.CodaObject
{
    public enum TitleType
    {
        None,
        SVM,
        ISIN,
        Telekurs,
        Sedol,
        Cedel,
        Euroclear,
        Wertpapier,
        EOE,
        InternalCode
    }
}
