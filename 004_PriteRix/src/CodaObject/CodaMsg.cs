namespace PriteRix.CodaObject
{
    /// <summary>
    /// Labels of a CODA line's free text, by their message number in Coda.MsgT.
    /// </summary>
    public enum CodaMsg
    {
        CustomerReference = 10,
        CompensationReference = 20,
        Communication = 30
    }
}
