using System;
using System.IO;
using Android.App;
using Galvira.BotUtil;

namespace Galvira.Forms
{
    /// <summary>
    /// The file the user picked in a FormFilePickerDialog.
    /// </summary>
    public class FormFilePickerEventArgs : EventArgs
    {
        public FormFilePickerEventArgs(string sFilePath)
        {
            FilePath = sFilePath;
        }

        public string FilePath { get; private set; }
    }

    /// <summary>
    /// Lets the user pick one of the given files (shown by name) in a dialog.
    /// </summary>
    public class FormFilePickerDialog
    {
        private Activity m_aActivity;
        private string[] m_vsFilePaths;

        public FormFilePickerDialog(Activity aActivity, string[] vsFilePaths)
        {
            m_aActivity = aActivity;
            m_vsFilePaths = vsFilePaths;
        }

        public event EventHandler<FormFilePickerEventArgs> FileSelected;

        public void ShowPicker(string sTitle)
        {
            string[] vsFileNames = Array.ConvertAll(m_vsFilePaths, s => Path.GetFileName(s));
            BotDialogs.Choose(m_aActivity, sTitle, vsFileNames, (a, e) =>
            {
                FileSelected?.Invoke(this, new FormFilePickerEventArgs(m_vsFilePaths[e.Which]));
            });
        }
    }
}
