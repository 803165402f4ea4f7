using System;

namespace PriteRix
{
    /// <summary>
    /// A COT row still to synchronise with Connect (GetCOTToSynchronize).
    /// </summary>
    public class COTToTreat
    {
        public WinbooksEntryInformation EntryInformation { get; set; } = new WinbooksEntryInformation();
        public bool ToDelete { get; set; }
        public bool ToUpdate { get; set; }
        public String DocID { get; set; }
        public String Path { get; set; }
    }
}
