/*
 * Names the split levels; Global is zero, so it is the default.
 */
namespace PriteRix.EfffSocObject
{
    public enum EfffSplit
    {
        Global,
        DetailReference,
        DetailContract,
        DetailINSS,
        DetailSection
    }
}
