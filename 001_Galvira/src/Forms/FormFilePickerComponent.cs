/*
 * Holds the shared logic of a form component that picks a local file. The chosen path is read and
 * written through FilePath, which maps onto the subclass's GetText and SetText. Allowed and
 * excluded extensions decide which files may be offered, and changing either list raises
 * AllowedFileTypesChanged and revalidates the form. Validate adds a check that a chosen path still
 * exists. ShouldIncludeFile applies the extension lists, with excludes taking precedence.
 */
using System;
using Galvira.Util;
using System.IO;
using Android.Widget;
using Android.OS;

namespace Galvira.Forms
{
    /// <summary>
    /// A component that allows the user to select a file on the local
    /// device.
    /// </summary>
    public abstract class FormFilePickerComponent: FormComponentImpl
    {
        string[] m_vAllowedFileTypes;
        string[] m_vExcludeFileTypes;

        public event EventHandler FileSelected;
        public event EventHandler AllowedFileTypesChanged;

        public FormFilePickerComponent (FormPanelImpl aPanel)
            : base (aPanel)
        {
        }

        /// <summary>
        /// What kind of file is picked, e.g. "statement file", for the picker's texts.
        /// </summary>
        public string FileTypeName { get; set; }

        /// <summary>
        /// The picked file is read once and then not needed any more.
        /// </summary>
        public bool Temporary { get; set; }

        public string FilePath
        {
            set
            {
                SetText (value);
            }
            get
            {
                return GetText ();
            }
        }

        public string[] AllowedFileTypes
        {
            get
            {
                return m_vAllowedFileTypes;
            }
            
            set
            {
                // The arrays are compared by reference, so assigning a new array with the same
                // entries still counts as a change.
                if (m_vAllowedFileTypes != value) {
                    m_vAllowedFileTypes = value;
                    OnAllowedFileTypesChanged (EventArgs.Empty);
                    Form.FormRevalidateComponents ();
                }
            }
        }

        public string[] ExcludeFileTypes
        {
            get
            {
                return m_vExcludeFileTypes;
            }
            
            set
            {
                if (m_vExcludeFileTypes != value) {
                    m_vExcludeFileTypes = value;
                    // Changing the excluded types raises the same AllowedFileTypesChanged event as
                    // changing the allowed ones.
                    OnAllowedFileTypesChanged (EventArgs.Empty);
                    Form.FormRevalidateComponents ();
                }
            }
        }

        public override bool Validate ()
        {
            if (! base.Validate ()) {
                return false;
            }

            var sPath = FilePath;
            // An empty path passes here; a set path must name a file that exists at validation
            // time.
            if (! String.IsNullOrEmpty (sPath) && ! File.Exists (sPath)) {
                ErrorText = Txt.Get ("FormFilePickerComponent_FileNotFound");
                return false;
            }

            return true;
        }

        protected virtual void OnFileSelected (EventArgs e)
        {
            // The form is revalidated before listeners see the selection.
            Form.FormRevalidateComponents ();

            if (FileSelected != null) {
                FileSelected (this, e);
            }
        }

        protected virtual void OnAllowedFileTypesChanged (EventArgs e)
        {
            if (AllowedFileTypesChanged != null) {
                AllowedFileTypesChanged (this, e);
            }
        }

        /// <summary>
        /// The comparison is ordinal and ignores case by default, so "PDF" and "pdf" match;
        /// subclasses can override it.
        /// </summary>
        protected virtual int CompareFileNameParts (String sLeft, String sRight)
        {
            return String.Compare (sLeft, sRight, StringComparison.OrdinalIgnoreCase);
        }

        protected bool EqualFileNameParts (String sLeft, String sRight)
        {
            return CompareFileNameParts (sLeft, sRight) == 0;
        }

        protected bool ShouldIncludeFile (String sFileName)
        {
            Func<string, string[], bool> fnIsExtensionInList = (sPart, vsCandidates) => {
                bool fExists = false;
                foreach (var sCandidate in vsCandidates) {
                    if (EqualFileNameParts (sPart, sCandidate)) {
                        fExists = true;
                        break;
                    }
                }

                return fExists;
            };

            var sExtension = Path.GetExtension (sFileName);
            // Drops the leading dot so the extension matches list entries written without one. For
            // example, "Report.PDF" yields "PDF", which equals "pdf".
            var sExtension2 = sExtension.Length > 0 ? sExtension.Substring (1) : sExtension;

            var fInclude = false;

            var vsExcludes = ExcludeFileTypes;
            // An excluded extension is never included, even if it is also allowed. When there is
            // no allowed list, any other file is included.
            var fExclude = vsExcludes != null && fnIsExtensionInList (sExtension2, vsExcludes);

            if (! fExclude) {
                var vsAllowed = AllowedFileTypes;
                fInclude = vsAllowed == null || fnIsExtensionInList (sExtension2, vsAllowed);
            }

            return fInclude;
        }
    }
}
