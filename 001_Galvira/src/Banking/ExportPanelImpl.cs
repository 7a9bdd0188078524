/*
 * Places the export file in the app's documents folder and asks before overwriting an existing
 * file, then runs the base class's export to that path.
 */
using System.IO;

using Android.Content;

using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Util;

namespace Galvira.Banking
{
    class ExportPanelImpl : ExportPanel
    {
        //***********************************************************************
        // Constructor
        //***********************************************************************
        public ExportPanelImpl(Model aModel) : base(aModel)
        {
        }

        //***********************************************************************
        // Abstract Implemented
        //***********************************************************************
        protected override void Export(string sFileName)
        {
            // Only the final name part is kept, so a typed name such as sub/report.txt becomes
            // report.txt inside MyDocumentsPath.
            sFileName = Path.GetFileName(sFileName);
            string sFilePath = Path.Combine(App.Singleton.MyDocumentsPath, sFileName);
            if (File.Exists(sFilePath)) {
                string sConfirmMsg = Txt.Format("ExportPanel_ConfirmOverwriteFile", sFileName);
                // The export runs from the confirm callback, and the return below keeps it from
                // also running immediately.
                BotDialogs.Confirm(Activity, sConfirmMsg, delegate (object sender, DialogClickEventArgs e) {
                    ExportToPath(sFilePath);
                });
                return;
            }

            ExportToPath(sFilePath);
        }
    }
}
