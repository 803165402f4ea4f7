/*
 * Mutable flag, passed by reference, that a caller sets to stop Connect.Document.List between
 * pages.
 */
namespace ObdaLin.Library.DP.Connect.ArchiveSync.Tools
{
    public class Cancel
    {
        public bool Value = false;
    }
}
