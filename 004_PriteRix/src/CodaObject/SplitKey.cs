/*
 * Pairs a keyword with a scan direction for CodaLine.GetAmountSplit. ToRight reads the amount
 * after the keyword, otherwise before it, and the key must be uppercase to match.
 */
namespace PriteRix.CodaObject
{
    public class SplitKey
    {
        public string Key = string.Empty;

        public bool ToRight = true;

        public SplitKey(string key, bool toRight)
        {
            this.Key = key;
            this.ToRight = toRight;
        }
    }
}
