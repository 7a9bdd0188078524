using System;
using System.IO;
using Android.Content;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Util;

namespace Galvira.Forms
{
    /// <summary>
    /// The name of a file the form saves. SaveFile writes it into the documents folder, after the
    /// user has confirmed overwriting a file of that name.
    /// </summary>
    public class FormFileSaveComponent : FormTextComponentImpl
    {
        public FormFileSaveComponent(FormPanelImpl aForm, EditText aEditText) : base(aForm, aEditText)
        {
        }

        /// <summary>
        /// The extension given to a file name that has none ("csv" or ".csv").
        /// </summary>
        public string DefaultFileNameExtension { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Saves the file: fnSave writes it to the path it gets and tells whether it did; fnDone
        /// follows a save that succeeded.
        /// </summary>
        public void SaveFile(Func<string, bool> fnSave, Action fnDone = null)
        {
            // Only the name counts, so the file always lands in the documents folder.
            string sFileName = Path.GetFileName(Text ?? "");
            if (!Path.HasExtension(sFileName) && !String.IsNullOrEmpty(DefaultFileNameExtension))
                sFileName += "." + DefaultFileNameExtension.TrimStart('.');
            string sFilePath = Path.Combine(App.Singleton.MyDocumentsPath, sFileName);

            Action fnSaveFile = () =>
            {
                if (fnSave(sFilePath))
                    fnDone?.Invoke();
            };
            if (File.Exists(sFilePath))
                BotDialogs.Confirm(Form.Activity, Txt.Format("ExportPanel_ConfirmOverwriteFile", sFileName), (a, e) => fnSaveFile());
            else
                fnSaveFile();
        }
    }
}
