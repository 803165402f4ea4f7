// Stands in for the UI helper library: file selection dialogs.
using System.IO;
using System.Windows.Forms;

namespace ObdaLin.Library.DP.UIHelper.Tools
{
    public class FSSelector
    {
        /// <summary>
        /// Returns the chosen file with '\' separators, as the callers' path helpers expect, or ""
        /// when the dialog is cancelled.
        /// </summary>
        public static string GetOpenFile(IWin32Window owner, string filter, string title)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = filter;
                dialog.Title = title;
                if (dialog.ShowDialog(owner) != DialogResult.OK)
                    return "";
                return dialog.FileName.Replace(Path.DirectorySeparatorChar, '\\');
            }
        }
    }
}
