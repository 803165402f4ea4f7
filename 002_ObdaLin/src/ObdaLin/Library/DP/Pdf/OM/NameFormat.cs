using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Pdf.OM
{
    /// <summary>
    /// Names the page files of a split. Get(3, false) gives "name_03.pdf" and Get(3, true)
    /// "name___00003_A.pdf", the two forms FormatTools.RemoveFileEnd recognises.
    /// </summary>
    public class NameFormat
    {
        public string Name { get; set; }

        public string Get(int index, bool longForm)
        {
            if (longForm)
                return Name + "___" + FormatTools.FormatInt(5, index) + "_A.pdf";

            return Name + "_" + FormatTools.FormatInt(2, index) + ".pdf";
        }
    }
}
