using EOSENVIRONMENTLib;
using System.IO;
using System.Windows.Forms;

namespace ExportListRc
{
    partial class ExportRc
    {
        private void ExportEDS(dynamic file, string filename)
        {
            foreach (dynamic rc in file.EDS)
            {
                string filepath = string.Format(@"{0}.{1}.eds", filename, rc.Isn);
                rc.SaveToFile(Path.Combine(PathRcFull, filepath));
            }
        }
    }
}
