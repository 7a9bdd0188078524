/*
 * Shows local files in an Android Spinner so the user can pick one for the form. _UpdateItems
 * gathers files from the public Downloads and Documents folders, sorts them by name, filters them
 * by the excluded and allowed extensions and builds a new FormSelectorAdapter. It runs at
 * construction and again whenever the extension lists change. The selected spinner position is
 * mapped to a path through the adapter, and each spinner selection raises the file-selected event.
 */
using System;
using System.Linq;
using System.Diagnostics;
using Galvira.Util;
using System.IO;
using Android.Widget;
using Android.OS;
using System.Collections.Generic;
using Android.Views;

namespace Galvira.Forms
{
    /// <summary>
    /// A component that selects a file from the phone to attach to the
    /// form.
    /// </summary>
    public class FormFilePickerComponentImpl: FormFilePickerComponent
    {
        Spinner m_aSpinner;
        FormSelectorAdapter m_aAdapter;

        /// <summary>
        /// The folder paths are looked up once and then reused by every instance of the component.
        /// </summary>
        static string g_sDownloadPath;
        static string g_sDocumentsPath;

        public FormFilePickerComponentImpl
        (
            FormPanelImpl aForm,
            Spinner aSpinner
        )
            : base (aForm)
        {
            m_aSpinner = aSpinner;
            // The selection handler is attached before the first adapter is built.
            m_aSpinner.ItemSelected += Spinner_ItemSelected;
            _UpdateItems ();
        }

        protected override string GetText ()
        {
            var sPath = m_aAdapter.GetText (m_aSpinner.SelectedItemPosition);
            // A blank entry reads as no file, returned as null.
            return String.IsNullOrEmpty (sPath) ? null : sPath;
        }

        protected override void SetText (string sText)
        {
            if (String.IsNullOrEmpty (sText)) {
                m_aSpinner.SetSelection (-1);
            }

            // Paths are matched ignoring case.
            var nPosition = m_aAdapter.FindText (sText, StringComparison.OrdinalIgnoreCase);
            m_aSpinner.SetSelection (nPosition);
        }

        protected override void OnMandatoryChanged (EventArgs e)
        {
            base.OnMandatoryChanged (e);

            if (m_aAdapter != null) {
                // The adapter was handed this component, so it is told to redraw its rows after
                // the mandatory flag changes.
                m_aAdapter.NotifyDataSetChanged ();
            }
        }

        protected override void OnEnabledChanged (EventArgs e)
        {
            m_aSpinner.Enabled = EffectiveEnabled;
            base.OnEnabledChanged (e);
        }

        protected override void OnAllowedFileTypesChanged (EventArgs e)
        {
            base.OnAllowedFileTypesChanged (e);
            // The file list depends on the extension lists, so it is rebuilt when they change.
            _UpdateItems ();
        }

        private void Spinner_ItemSelected
        (
            object sender,
            EventArgs e
        )
        {
            OnFileSelected (EventArgs.Empty);
        }

        private void _UpdateItems ()
        {
            var vsFileList = new List<String> ();

            String sDownloadPath;
            // Each folder is read in its own try block, so a failure in one, such as missing
            // storage access, still lets the other folder's files be listed. Errors only leave the
            // list shorter.
            try {
                sDownloadPath = _GetMyDownloadPath ();
                if (Directory.Exists (sDownloadPath)) {
                    var vsPaths = Directory.GetFiles (sDownloadPath);
                    if (vsPaths != null) {
                        vsFileList.AddRange (vsPaths);
                    }
                }
            }
            catch {
            }

            String sDocumentsPath;
            try {
                sDocumentsPath = _GetMyDocumentsPath ();
                if (Directory.Exists (sDocumentsPath)) {
                    var vsPaths = Directory.GetFiles (sDocumentsPath);
                    if (vsPaths != null) {
                        vsFileList.AddRange (vsPaths);
                    }
                }
            }
            catch {
            }

            // Sorting on the file name alone, ignoring case, interleaves the files of both folders
            // alphabetically.
            vsFileList.Sort
            (
                (lhs, rhs) =>
                    String.Compare (Path.GetFileName (lhs), Path.GetFileName (rhs), StringComparison.OrdinalIgnoreCase)
            );

            var vsActualList = new List<String> ();

            foreach (var sPath in vsFileList) {
                bool fExcluded = false;

                // Excluded extensions win, and with no allowed list every non-excluded file is
                // kept. For example, with allowed {"csv"}, "a.CSV" is kept because the comparison
                // ignores case, while "b.txt" is dropped.
                if (ExcludeFileTypes != null) {
                    foreach (var sFileType in ExcludeFileTypes) {
                        if (String.Compare (Path.GetExtension (sPath), "." + sFileType, StringComparison.OrdinalIgnoreCase) == 0) {
                            fExcluded = true;
                            break;
                        }
                    }
                }

                if (fExcluded) {
                    continue;
                }

                if (AllowedFileTypes != null) {
                    foreach (var sFileType in AllowedFileTypes) {
                        if (String.Compare (Path.GetExtension (sPath), "." + sFileType, StringComparison.OrdinalIgnoreCase) == 0) {
                            vsActualList.Add (sPath);
                            break;
                        }
                    }
                }
                else {
                    vsActualList.Add (sPath);
                }
            }

            // A fresh adapter replaces the old one on every rebuild.
            m_aAdapter = new FormSelectorAdapter (Form.Activity, Form.Inflater, this, vsActualList.ToArray (), true);
            m_aSpinner.Adapter = m_aAdapter;
        }

        private String _GetMyDownloadPath ()
        {
            if (g_sDownloadPath == null) {
                var aPath = Android.OS.Environment.GetExternalStoragePublicDirectory
                    (Android.OS.Environment.DirectoryDownloads);
                g_sDownloadPath = aPath.Path;
            }

            return g_sDownloadPath;
        }

        private String _GetMyDocumentsPath ()
        {
            if (g_sDocumentsPath == null) {
                // The Documents directory constant exists only from KitKat on, so older versions
                // use a Documents folder under the external storage root.
                if (Build.VERSION.SdkInt < BuildVersionCodes.Kitkat) {
                    var aPath = Android.OS.Environment.ExternalStorageDirectory;
                    g_sDocumentsPath = Path.Combine (aPath.Path, "Documents");
                }
                else {
                    var aPath = Android.OS.Environment.GetExternalStoragePublicDirectory
                        (Android.OS.Environment.DirectoryDocuments);
                    g_sDocumentsPath = aPath.Path;
                }
            }

            return g_sDocumentsPath;
        }
    }
}
