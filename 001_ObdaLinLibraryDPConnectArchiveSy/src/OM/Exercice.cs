/*
 * Plain holder pairing a year number with a path string.
 */
namespace ObdaLin.Library.DP.Connect.ArchiveSync.OM
{
    public class Exercice
    {
        public string Path;
        public int Year;
    }
}
