/*
 * Adds a selection flag to the SDK company that reads true only when folder information with a
 * non-empty Path is attached.
 */
using PriteRix;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.OM
{
    public class Company : ObdaLin.Connect.SDK.Client.OM.Company
    {
        protected bool isSelected = false;
        public FolderInformation Informations = null;

        public bool IsSelected
        {
            get
            {
                if (Informations == null)
                    return false;

                if(string.IsNullOrEmpty(Informations.Path))
                    return false;

                return isSelected;
            }
            // The stored flag is kept even while the getter reports false, so attaching a path
            // later brings it back.
            set
            {
                isSelected = value;
            }
        }
    }
}
