/*
 * Saves each item in the given object's EDS collection as its own .eds file in the PathRcFull
 * folder.
 */
using EOSENVIRONMENTLib;
using System.IO;
using System.Windows.Forms;

namespace ExportListRc
{
    partial class ExportRc
    {
        private void ExportEDS(dynamic file, string filename)
        {
            foreach (dynamic eds in file.EDS)
            {
                // For example, filename "Report" and Isn 3 give "Report.3.eds".
                string filepath = string.Format(@"{0}.{1}.eds", filename, eds.Isn);
                eds.SaveToFile(Path.Combine(PathRcFull, filepath));
            }
        }
    }
}
