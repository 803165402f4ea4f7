using System;

namespace PriteRix
{
    /// <summary>
    /// Where an imported document was posted: journal, document number, period and book year.
    /// </summary>
    public class WinbooksEntryInformation
    {
        public String Journal { get; set; }
        public String DocNr { get; set; }
        public String Period { get; set; }
        public String Bookyear { get; set; }
    }
}
