/*
 * Names the product codes; None is zero and the default, and Others is twelve.
 */
namespace PriteRix.CodaObject
{
    public enum ProductCode
    {
        None,
        Premium,
        Eurosuper,
        Diesel,
        LPG,
        Premium98,
        Regular,
        Heating,
        Lubricants,
        Petroleum,
        Premium99,
        Avgas,
        Others
    }
}
