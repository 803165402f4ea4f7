/*
 * Names the operation types; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum OperationType
    {
        None,
        Cumul, 
        Withdrawal,
        Concurrent,
        Retailing,
        Teledate,
        Energy
    }
}
