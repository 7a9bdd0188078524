/*
 * Screens for managing TAN lists. TanListNumberAdapter shows each TanInfo of a TanList as a row
 * with its sequence number and TAN, and for used entries a strike view and the date of use.
 * TanListNumberFragment combines that list with two inputs. Submitting them adds a new entry or
 * replaces an unused one, tapping a row loads it for editing, and a context menu toggles the used
 * state or deletes. TanListFragment edits the list's number, contact and status, stores new lists
 * in the model, and imports TANs from files that MainActivity offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.Forms;

namespace Galvira.Banking {
    /// <summary>
    /// Adapter over a TanList in which list positions equal list indices. Item objects and ids are
    /// not provided, so callers use GetTanInfoAt.
    /// </summary>
    class TanListNumberAdapter : BaseAdapter {

        //
        // Members
        //

        private FinModel.TanList m_aTanList;
        private LayoutInflater m_aInflater;

        //
        // Constructor
        //

        public TanListNumberAdapter(MainActivity aMainActivity,
                                    LayoutInflater aInflater,
                                    FinModel.TanList aTanList) {
            m_aTanList = aTanList;
            m_aInflater = aInflater;
        }

        //
        // Overrides
        //

        public override int Count {
            get { return m_aTanList.Count; }
        }

        public override Java.Lang.Object GetItem(int nPosition) {
            return null;
        }

        public override long GetItemId(int nPosition) {
            return 0;
        }

        public override bool HasStableIds {
            get { return false; }
        }

        /// <summary>
        /// Returns null for any position outside 0 to Count-1 instead of throwing.
        /// </summary>
        public FinModel.TanInfo GetTanInfoAt(int nPosition) {
            if ((nPosition < 0) || (nPosition >= m_aTanList.Count)) {
                return null;
            }
            return m_aTanList[nPosition];
        }

        public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView) {
            View vConvertView = aConvertView;
            if (vConvertView == null) {
                vConvertView = m_aInflater.Inflate(Resource.Layout.tan_list_number_item, aParentView, false);
            }

            FinModel.TanInfo aTanInfo = GetTanInfoAt(nPosition);
            FinModel.TanStatus nStatus = aTanInfo.Status;

            TextView aSeqNoView = (TextView)vConvertView.FindViewById(Resource.Id.tan_noview);
            aSeqNoView.Text = aTanInfo.PaddedSeqNo;

            TextView aTanView = (TextView)vConvertView.FindViewById(Resource.Id.tan_tanview);
            aTanView.Text = aTanInfo.Tan;

            View vInvalidateView = vConvertView.FindViewById(Resource.Id.tan_slashview);
            // Every field is set on each call, including hiding the slash and clearing the date
            // for entries that are not used, because recycled rows keep what an earlier row put
            // there. Invisible keeps the slash's space in the layout.
            vInvalidateView.Visibility = (nStatus == FinModel.TanStatus.Used) ? ViewStates.Visible : ViewStates.Invisible;

            TextView aUsedDateView = (TextView)vConvertView.FindViewById(Resource.Id.tan_useddateview);
            aUsedDateView.Text = (nStatus == FinModel.TanStatus.Used) ? aTanInfo.Used.ToShortDateString() : null;

            return vConvertView;
        }

    }

    /// <summary>
    /// Screen for entering TANs one by one. Its controls come from the fragment's own layout rather
    /// than form builder calls. The adapter wraps the same TanList this fragment edits, so changes
    /// show after NotifyDataSetChanged.
    /// </summary>
    class TanListNumberFragment : FormPanelImpl {

        // Members

        private FinModel.TanList m_aTanList;
        private EditText m_aSeqNoCtrl;
        private EditText m_aTanCtrl;
        private MainActivity m_aMainActivity;
        private TanListNumberAdapter m_aAdapter;
        private ListView m_aListView;
        /// <summary>
        /// Row position saved when a context menu opens and read again when one of its items is
        /// chosen.
        /// </summary>
        private int m_nContextPosition;

        // Constructor

        public TanListNumberFragment(MainActivity aMainActivity,
                                     FinModel.TanList aTanList) {
            m_aMainActivity = aMainActivity;
            m_aTanList = aTanList;
        }

        // Overrides

        protected override void OnFormCreate() {
            m_aSeqNoCtrl = (EditText)FragmentView.FindViewById<EditText>(Resource.Id.tan_seqno_component);
            m_aTanCtrl = (EditText)FragmentView.FindViewById<EditText>(Resource.Id.tan_tan_component);
            // The keyboard's editor action and the add button both submit the two fields through
            // _AddTan.
            m_aTanCtrl.EditorAction += this.TanCtrl_EditorAction;

            ImageButton aAddButton = (ImageButton)FragmentView.FindViewById(Resource.Id.finish_button);
            aAddButton.Click += AddButton_Click;

            m_aAdapter = new TanListNumberAdapter(m_aMainActivity, Inflater, m_aTanList);

            m_aListView = FragmentView.FindViewById(Resource.Id.tanslist_component) as ListView;
            m_aListView.Adapter = m_aAdapter;
            m_aListView.ItemClick += ListView_ItemClick;

            // Needed for long presses to reach OnCreateContextMenu. OnDestroyView undoes it.
            Activity.RegisterForContextMenu(m_aListView);
        }

        protected override void OnFormFillIn(object aObject) {
            // Suggests the sequence number that NextSeqNo gives and leaves the TAN empty.
            m_aSeqNoCtrl.Text = m_aTanList.NextSeqNo().ToString();
            m_aTanCtrl.Text = null;
        }

        public override void OnDestroyView() {
            Activity.UnregisterForContextMenu(m_aListView);
            m_aListView = null;
            m_aAdapter = null;
            base.OnDestroyView();
        }

        private void TanCtrl_EditorAction(object sender, TextView.EditorActionEventArgs e) {
            _AddTan(m_aSeqNoCtrl.Text, m_aTanCtrl.Text);
        }

        private void AddButton_Click(object sender, System.EventArgs e) {
            _AddTan(m_aSeqNoCtrl.Text, m_aTanCtrl.Text);
        }

        void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
            FinModel.TanInfo aTanInfo = m_aAdapter.GetTanInfoAt(e.Position);
            if (aTanInfo != null) {
                // Loads the tapped entry into the inputs with the cursor after the TAN. Submitting
                // again then takes _AddTan's replace path for that sequence number.
                m_aSeqNoCtrl.Text = aTanInfo.SeqNo.ToString();
                m_aTanCtrl.Text = aTanInfo.Tan;
                m_aTanCtrl.RequestFocus();
                m_aTanCtrl.SetSelection(m_aTanCtrl.Text.Length);
            }
        }

        public override void OnCreateContextMenu(Android.Views.IContextMenu aMenu,
                                                 Android.Views.View aView,
                                                 Android.Views.IContextMenuContextMenuInfo aMenuInfo) {
            Android.Widget.AdapterView.AdapterContextMenuInfo aInfo = (AdapterView.AdapterContextMenuInfo)aMenuInfo;
            m_nContextPosition = aInfo.Position;
            FinModel.TanInfo aTanInfo = m_aAdapter.GetTanInfoAt(m_nContextPosition);
            if (aTanInfo != null) {
                aMenu.SetHeaderTitle(GetString(Resource.String.tan_header_text) + aTanInfo.SeqNo.ToString());
                Activity.MenuInflater.Inflate(Resource.Menu.TanListNumberItemContext, aMenu);

                FinModel.TanStatus nStatus = aTanInfo.Status;
                // The single toggle item is relabelled from the status: "reuse" for a used TAN,
                // "use" for an unused one. Any other status keeps the menu's own title.
                if (nStatus == FinModel.TanStatus.Used) {
                    aMenu.FindItem(Resource.Id.tan_reuse).SetTitle(Resource.String.TanListNumberItemContext_reuse);
                }
                if (nStatus == FinModel.TanStatus.Unused) {
                    aMenu.FindItem(Resource.Id.tan_reuse).SetTitle(Resource.String.TanListNumberItemContext_use);
                }
            }
        }

        public override bool OnContextItemSelected(IMenuItem aMenuItem) {
            FinModel.TanInfo aTanInfo = m_aAdapter.GetTanInfoAt(m_nContextPosition);
            if (aTanInfo == null) {
                return false;
            }

            FinModel.TanStatus nStatus = aTanInfo.Status;
            switch (aMenuItem.ItemId) {

                case Resource.Id.tan_reuse:
                    // Toggles the entry between used and unused. Entries in any other status are
                    // left unchanged, though the list is still redrawn.
                    if (nStatus == FinModel.TanStatus.Used) {
                        aTanInfo.Reuse();
                    }
                    else if (nStatus == FinModel.TanStatus.Unused) {
                        aTanInfo.Use();
                    }
                    _RefeshListView(aTanInfo);
                    break;

                case Resource.Id.tan_delete:
                    _DeleteTan(aTanInfo);
                    break;
            }

            return true;
        }

        private void _AddTan(string sSeqNo, string sTan) {
            // Either field empty means there is nothing to add, so this returns silently and keeps
            // the inputs.
            if (string.IsNullOrEmpty(sSeqNo) || string.IsNullOrEmpty(sTan)) {
                return;
            }

            // Non-numeric or out-of-range text and values of zero or below are rejected as an
            // invalid sequence number.
            int nSeqNo;
            if (!int.TryParse(sSeqNo, out nSeqNo) || nSeqNo <= 0) {
                Galvira.Util.MsgBox.ShowError(Resource.String.error_tan_invalid_seqno);
                return;
            }
            // Two lookups decide the case: the index held by the typed sequence number, and the
            // index that holds the typed TAN.
            int nTanSeqNoIndex = m_aTanList.FindTan(nSeqNo);

            int nTanIndex = m_aTanList.FindTan(sTan);
            // A TAN may appear only once. If it already sits at the sequence number's index,
            // nothing changes. If it sits elsewhere, for example stored under 5 while 7 is typed,
            // an error is shown.
            if (nTanIndex >= 0) {
                if (nTanIndex == nTanSeqNoIndex) {
                    // We have an update with the same seq no and tan -> just ignore
                    return;
                }
                else {
                    // The same TAN is associated with a different seq no
                    Galvira.Util.MsgBox.ShowError(Resource.String.error_tan_duplicate_tan);
                    return;
                }
            }

            // A known sequence number means replacement, allowed only while that TAN is unused. An
            // unknown sequence number adds a new entry.
            if (nTanSeqNoIndex >= 0) {
                // Replace existing TAN
                FinModel.TanInfo aTanInfo = m_aTanList[nTanSeqNoIndex];
                if (aTanInfo.Status == FinModel.TanStatus.Used) {
                    Galvira.Util.MsgBox.ShowError(Resource.String.error_tan_used_tan);
                    return;
                }
                aTanInfo.Tan = sTan;
            } else {
                // Add new TAN
                m_aTanList.AddTan(nSeqNo, sTan);
            }

            _RefeshListView(null);

            // Prepare next sequence number
            m_aSeqNoCtrl.Text = m_aTanList.NextSeqNo().ToString();
            m_aTanCtrl.Text = null;
            m_aTanCtrl.RequestFocus();
        }

        private void _RefeshListView(FinModel.TanInfo aSelectedTan) {
            // Redraws every row from the shared list.
            m_aAdapter.NotifyDataSetChanged();
        }

        private void _DeleteTan(FinModel.TanInfo aTanInfo) {
            // The index is looked up again by sequence number rather than taken from the menu
            // position.
            int nTanIndex = m_aTanList.FindTan(aTanInfo.SeqNo);
            m_aTanList.DeleteTan(nTanIndex);
            _RefeshListView(null);
        }
    }

    /// <summary>
    /// Form for a TAN list's own data: number, contact, status, read-only TAN counts and an import
    /// section. m_fNewTanList decides whether existing values are loaded and checked, and whether
    /// saving also stores the list in the model.
    /// </summary>
    class TanListFragment : FormPanelImpl {

        // Members

        private MainActivity m_aMainActivity;
        private FinModel.TanList m_aTanList;
        private Boolean m_fNewTanList;
        private FormTextComponent m_aNumberTextCtrl;
        private FormSelectorComponent m_aContactNameSpinnerCtrl;
        private FormSelectorComponent m_aStatusSpinnerCtrl;
        private FormTextComponent m_aTanCountTextCtrl;
        private FormTextComponent m_a_AvailableTanCountTextCtrl;
        private FormSelectorComponent m_aFileNameSpinnerCtrl;
        private FormButtonComponent m_aImportButton;
        /// <summary>
        /// Maps each name shown in the file spinner to the value passed to ImportTanList. Being
        /// sorted, it makes the spinner list names in key order.
        /// </summary>
        private SortedDictionary<string, string> m_vsFilesDic;

        // Constructor

        public TanListFragment(MainActivity aMainActivity,
                               FinModel.TanList aTanList,
                               bool fNewTanList) {
            m_aMainActivity = aMainActivity;
            m_aTanList = aTanList;
            m_fNewTanList = fNewTanList;
        }

        // Overrides

        protected override void OnFormCreate() {
            m_vsFilesDic = m_aMainActivity.GetImportFiles();

            FormAddLabel(Resource.String.TanListFragment_Number_Label, 8);
            m_aNumberTextCtrl = FormAddEditText();
            m_aNumberTextCtrl.Text = m_aTanList.Number;

            // Contact
            FormAddLabel(Resource.String.TanListFragment_ContactName_Label, 8);
            m_aContactNameSpinnerCtrl = FormAddSpinner(m_aTanList.Model.Contacts.GetAllContactNames());

            // Status
            FormAddLabel(Resource.String.TanListFragment_Status_Label, 8);
            m_aStatusSpinnerCtrl = FormAddSpinner(Resource.Array.TanListStatus);
            m_aStatusSpinnerCtrl.Mandatory = true;

            // Count
            FormAddLabel(Resource.String.tan_list_fragment_count_label, 8);
            m_aTanCountTextCtrl = FormAddEditText();
            m_aTanCountTextCtrl.Text = m_aTanList.Count.ToString();
            // The counts are display-only, and _UpdateTanCount rewrites them after an import.
            m_aTanCountTextCtrl.Enabled = false;
             FormAddLabel(Resource.String.tan_list_fragment_available_label, 8);
            m_a_AvailableTanCountTextCtrl = FormAddEditText();
            m_a_AvailableTanCountTextCtrl.Text = m_aTanList.Available.ToString();
            m_a_AvailableTanCountTextCtrl.Enabled = false;

            // Import
            FormAddText(Resource.String.tan_list_import_heading, 18, 8);
            FormAddLabel(Resource.String.tan_list_import_file_label, 8);
            // The spinner entries are the dictionary keys, so _Import can look the selected text
            // up again.
            m_aFileNameSpinnerCtrl = FormAddSpinner((new List<String>(m_vsFilesDic.Keys)).ToArray());
            m_aFileNameSpinnerCtrl.ItemSelected += this.FileNameSpinnerCtrl_ItemSelected;
            VMargin = 16;
            m_aImportButton = FormAddButton(Resource.String.tan_list_import_button);
            m_aImportButton.Click += this.ImportButton_Click;
        }

        protected override void OnFormFillIn(object aObject) {
            // A new list keeps the spinners' initial selections. Only an existing list loads its
            // contact and status.
            if (!m_fNewTanList) {
                if (m_aTanList.ContactName != null) {
                    m_aContactNameSpinnerCtrl.Text = m_aTanList.ContactName.ToString();
                }
                m_aStatusSpinnerCtrl.SelectedIndex = _GetStatusIndex(m_aTanList.Status);
            }
        }

        protected override string OnFormValidate(object aObject) {
            string sContactName = m_aContactNameSpinnerCtrl.Text;
            // Only existing lists are checked. A contact name not found among the model's contacts
            // is an error, unless the first spinner entry is selected.
            if (!m_fNewTanList &&
                (!m_aTanList.Model.Contacts.Exists(sContactName)) &&
                (m_aContactNameSpinnerCtrl.SelectedIndex != 0)) {
                return GetString(Resource.String.error_no_such_contactname);
            }
            return null;
        }

        protected override void OnFormReadOut(object aObject) {
            _Save();
        }

        private void _Save() {
            // Number, contact and status are written between BeginUpdate and EndUpdate as one
            // update. A new list is stored in the model's TanLists only after that.
            m_aTanList.BeginUpdate();
            m_aTanList.Number = m_aNumberTextCtrl.Text;
            m_aTanList.ContactName = m_aContactNameSpinnerCtrl.Text;
            m_aTanList.Status = _GetTanListStatus(m_aStatusSpinnerCtrl.SelectedIndex);
            m_aTanList.EndUpdate();
            if (m_fNewTanList) {
                m_aTanList.Model.TanLists.StoreTanList(m_aTanList);
            }
        }

        private void FileNameSpinnerCtrl_ItemSelected(object sender, EventArgs e) {
            // Import stays enabled only while the file spinner has a selected item.
            m_aImportButton.Enabled = m_aFileNameSpinnerCtrl.SelectedItem != null;
            m_aImportButton.Select();
        }

        private void ImportButton_Click(object sender, EventArgs e) {
            _Import();
        }

        private void _Import() {
            try {
                // A spinner text that is not a dictionary key throws, and the catch below turns
                // that into the failure message.
                string sFileName = m_vsFilesDic[m_aFileNameSpinnerCtrl.Text];
                int nImported = m_aTanList.ImportTanList(sFileName);
                // A result of zero or below is turned into an exception so it shares the failure
                // path. Only a positive count updates the counts and shows the success message,
                // formatted with that number.
                if (nImported <= 0) {
                    throw new Exception();
                }
                _UpdateTanCount();
                Galvira.Util.MsgBox.ShowInfo(string.Format(GetString(Resource.String.tan_import_succeeded), nImported));
            }
            catch {
                // Any exception, from the lookup or the import, shows the same failure info.
                Galvira.Util.MsgBox.ShowInfo(Resource.String.tan_import_failed);
            }
        }

        private void _UpdateTanCount() {
            m_aTanCountTextCtrl.Text = (m_aTanList != null ? m_aTanList.Count.ToString() : string.Empty);
            m_a_AvailableTanCountTextCtrl.Text = (m_aTanList != null ? m_aTanList.Available.ToString() : string.Empty);
        }

        /// <summary>
        /// Maps a status to its spinner position in the TanListStatus array order: Active 0,
        /// Blocked 1, Inactive 2, Superseded 3, with any other value also giving 3.
        /// _GetTanListStatus is the inverse, so saving an untouched spinner keeps the status.
        /// </summary>
        private int _GetStatusIndex(FinModel.TanListStatus aStatus) {
            switch (aStatus) {
                case FinModel.TanListStatus.Active:
                    return 0;
                case FinModel.TanListStatus.Blocked:
                    return 1;
                case FinModel.TanListStatus.Inactive:
                    return 2;
                case FinModel.TanListStatus.Superseded:
                default:
                    return 3;
            }
        }

        private FinModel.TanListStatus _GetTanListStatus(int nSelectedIndex) {
            // Superseded is the fallback for any index outside 0 to 3, such as -1.
            FinModel.TanListStatus aStatus = FinModel.TanListStatus.Superseded;
            switch (nSelectedIndex) {
                case 0:
                    aStatus = FinModel.TanListStatus.Active;
                    break;
                case 1:
                    aStatus = FinModel.TanListStatus.Blocked;
                    break;
                case 2:
                    aStatus = FinModel.TanListStatus.Inactive;
                    break;
                case 3:
                    aStatus = FinModel.TanListStatus.Superseded;
                    break;
            }
            return aStatus;
        }
    }
}
