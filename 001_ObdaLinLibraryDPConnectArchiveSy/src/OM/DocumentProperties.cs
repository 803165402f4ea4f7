/*
 * Bundles the company, book year, period, journal, parsed file name, accounting data and folder
 * cache that Connect.Document reads when building a document.
 */
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using PriteRix;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.OM
{
    public class DocumentProperties
    {
        public Company company;
        public Bookyear bookYear;
        public Period period;
        public Journal journal;
        public NameInfo nameInfo;
        public AccountingInformation accounting_informations;

        public ConnectCache cache;
    }
}
