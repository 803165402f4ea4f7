/*
 * None, value zero and the default, keeps an unset flag apart from Yes and No.
 */
namespace PriteRix.CodaObject
{
    public enum MinimumApplicable
    {
        None,
        Yes,
        No
    }
}
