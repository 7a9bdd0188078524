/*
 * Shows the portions a bank statement entry is split into, and lets the user add, open and delete
 * portions or remove the split. SplitListAdapter presents an AcctStmtEntrySplitSlaves collection
 * with a fixed add row at position 0, followed by one row per portion, so list positions are one
 * higher than portion indices. SplitFragment is a form panel that shows the master entry's payee
 * and amount read-only and hosts that list. It opens a SplitSlavePanelImpl form for a new or
 * existing portion and refreshes the list when that form returns. Adapter, fragment and portion
 * editor all work on the same collection, which the fragment passes to its statement's Split
 * method on read-out.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Util;

namespace Galvira.Banking {
    /// <summary>
    /// List adapter with two row kinds: position 0 is a static add row, and positions 1 to N show
    /// portion N-1. Item objects and ids are not provided (null and 0), so callers use
    /// GetSplitSlaveAt instead.
    /// </summary>
    class SplitListAdapter : BaseAdapter {

        //
        // Constants
        //

        private const int PLUS = 0;
        /// <summary>
        /// View type ids returned by GetItemViewType. PLUS also equals the list position of the add
        /// row, and the type check relies on that.
        /// </summary>
        private const int SPLIT = 1;

        //
        // Members
        //

        private MainActivity m_aMainActivity;
        private LayoutInflater m_aInflater;
        /// <summary>
        /// The same collection the fragment and the portion editor change, so their edits appear
        /// here after NotifyDataSetChanged.
        /// </summary>
        private FinModel.AcctStmtEntrySplitSlaves m_vSplitSlaves;

        //
        // Constructor
        //

        public SplitListAdapter(MainActivity aMainActivity,
                                LayoutInflater aInflater,
                                FinModel.AcctStmtEntrySplitSlaves vSplitSlaves) {
            m_aMainActivity = aMainActivity;
            m_aInflater = aInflater;
            m_vSplitSlaves = vSplitSlaves;
        }

        //
        // Public Methods
        //

        public FinModel.AcctStmtEntrySplitSlaves SplitSlaves {
            get { return m_vSplitSlaves; }
        }

        //
        // Overrides
        //

        public override int Count {
            // The extra row is the add row, so an empty collection still gives a count of 1.
            get { return m_vSplitSlaves.Count + 1; }
        }

        public override Java.Lang.Object GetItem(int nPosition) {
            return null;
        }

        public override int GetItemViewType(int nPosition) {
            return nPosition == PLUS ? PLUS : SPLIT;
        }

        /// <summary>
        /// Two types let the ListView keep separate recycle pools, so a convert view handed to
        /// either builder was made by that same builder.
        /// </summary>
        public override int ViewTypeCount {
            get { return 2; }
        }

        public override long GetItemId(int nPosition) {
            return 0;
        }

        public override bool HasStableIds {
            get { return false; }
        }

        /// <summary>
        /// Maps a list position to a portion by removing the add row's offset. Position 1 gives
        /// index 0. Position 0 gives -1 and position N+1 gives N, and both return null.
        /// </summary>
        public FinModel.AcctStmtEntrySplitSlave GetSplitSlaveAt(int nPosition) {
            nPosition -= 1;
            if ((nPosition < 0) || (nPosition >= m_vSplitSlaves.Count)) {
                return null;
            }
            return m_vSplitSlaves[nPosition];
        }

        /// <summary>
        /// The trailing null is reached only for a type outside the two constants, which
        /// GetItemViewType never returns.
        /// </summary>
        public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView) {
            switch (GetItemViewType(nPosition)) {
                case PLUS:
                    return _GetPlusView(aConvertView, aParentView);

                case SPLIT:
                    return _GetSplitListItemView(aConvertView, aParentView, GetSplitSlaveAt(nPosition));
            }
            return null;
        }

        //
        // Private Methods
        //

        private View _GetPlusView(View aConvertView, ViewGroup aParentView) {
            // The add row has no per-item data, so a recycled view is returned unchanged, and a
            // new row is built in code only when none is given.
            View vConvertView = aConvertView;
            if (vConvertView == null) {
                // Row height of 48 dp converted to pixels. The icon is a square of this size, and
                // SplitFragment._Refresh assumes the same 48 dp per row when sizing the list.
                int itemHeight = Bot.ScaleDP(m_aMainActivity, 48);

                LinearLayout layout = new LinearLayout(aParentView.Context);
                layout.LayoutParameters = new AbsListView.LayoutParams(
                                            AbsListView.LayoutParams.MatchParent,
                                            itemHeight);
                layout.Orientation = Orientation.Horizontal;
                layout.SetBackgroundColor(m_aMainActivity.Resources.GetColor(Resource.Color.action_color_bar));

                LinearLayout.LayoutParams aIconLayoutParams = null;
                var aIconView = new ImageView(aParentView.Context);
                aIconLayoutParams = new LinearLayout.LayoutParams(itemHeight, itemHeight);
                aIconView.LayoutParameters = aIconLayoutParams;
                aIconView.SetScaleType (ImageView.ScaleType.Center);
                aIconView.SetImageResource(Resource.Drawable.plus);

                LinearLayout.LayoutParams aLabelLayoutParams = null;
                var aLabelView = new TextView(aParentView.Context);
                // Zero width with weight 1 lets the label take all horizontal space left after the
                // fixed-size icon.
                aLabelLayoutParams = new LinearLayout.LayoutParams(0, itemHeight);
                aLabelLayoutParams.Weight = 1;
                aLabelView.LayoutParameters = aLabelLayoutParams;
                aLabelView.Gravity = GravityFlags.CenterVertical | GravityFlags.Left;
                aLabelView.SetTextColor (m_aMainActivity.Resources.GetColor(Resource.Color.action_color));
                aLabelView.TextSize = 18;
                aLabelView.Text = m_aMainActivity.GetString(Resource.String.split);

                layout.AddView(aIconView);
                layout.AddView(aLabelView);

                vConvertView = layout;
            }
            return vConvertView;
        }

        private View _GetSplitListItemView(View aConvertView, ViewGroup aParentView, FinModel.AcctStmtEntrySplitSlave aSplitSlave) {
            View vConvertView = aConvertView;
            if (vConvertView == null) {
                // Inflated without attaching, since the ListView adds the returned view itself.
                vConvertView = m_aInflater.Inflate(Resource.Layout.split_list_item, aParentView, false);
            }

            // Fill in category name
            TextView categoryView = vConvertView.FindViewById(Resource.Id.splitlistitemcategoryview) as TextView;
            if (categoryView != null) {
                categoryView.Text = FinModel.Categories.FormatCategoryForGrid(aSplitSlave.AutoCategory);
            }

            // Fill in amount
            TextView aAmountView = (TextView)vConvertView.FindViewById(Resource.Id.splitlistitemamountview);
            if (aAmountView != null) {
                decimal dAmount = aSplitSlave.DecValue;
                string sAmount = null;
                var aColor = m_aMainActivity.Resources.GetColor(Resource.Color.botnavigation_textcolor);
                // Amounts within MIN_POSITIVE_AMOUNT of zero count as zero: the text stays null,
                // which clears text left from a recycled row, and the neutral colour is kept.
                // Otherwise a negative value gets the remove colour, and a positive one gets the
                // add colour and a leading '+', so 12.5 shows as '+' followed by FormatAmount's
                // output.
                if ((dAmount > FinModel.Model.MIN_POSITIVE_AMOUNT) || (dAmount < -FinModel.Model.MIN_POSITIVE_AMOUNT)) {
                    // Decimals come from the master entry, so each portion is formatted with the
                    // precision of the amount it splits.
                    sAmount = FinModel.Model.FormatAmount(dAmount, aSplitSlave.Master.CurrencyDecimals);
                    if (dAmount < 0) {
                        aColor = m_aMainActivity.Resources.GetColor(Resource.Color.amount_remove);
                    }
                    else {
                        aColor = m_aMainActivity.Resources.GetColor(Resource.Color.amount_add);
                        sAmount = "+" + sAmount;
                    }
                }
                aAmountView.Text = sAmount;
                aAmountView.SetTextColor(aColor);
            }

            // Fill in purpose
            TextView aPurposeView = (TextView)vConvertView.FindViewById(Resource.Id.splitlistitempurposeview);
            if (aPurposeView != null) {
                aPurposeView.SetText(aSplitSlave.Purpose, TextView.BufferType.Normal);
            }

            return vConvertView;
        }
    }

    /// <summary>
    /// Form panel for editing how one statement entry is split. OnFormCreate builds the controls
    /// once. OnFormFillIn must follow it, because it creates the adapter and calls _Refresh, which
    /// needs the list and its layout parameters.
    /// </summary>
    class SplitFragment : FormPanelImpl {

        //
        // Members
        //

        private MainActivity m_aMainActivity;
        private FinModel.Model m_aModel;
        private ListView m_aListView;
        private LinearLayout.LayoutParams m_aLayoutParams;
        private SplitListAdapter m_aAdapter;
        private FinModel.AcctStmtEntry m_aMasterEntry;
        private FormTextComponent m_aPayeeNameCtrl;
        private FormTextComponentImpl m_aAmountCtrl;
        private FormButtonComponent m_aUnsplitButtonComponent;
        /// <summary>
        /// Position of the row whose context menu is open, carried from OnCreateContextMenu to
        /// OnContextItemSelected. A value of -1 means no portion row.
        /// </summary>
        private int m_nContextPosition;

        //
        // Constructor
        //

        public SplitFragment(MainActivity aMainActivity,
                             FinModel.Model aModel) {
            m_aModel = aModel;
            m_aMainActivity = aMainActivity;
        }

        //
        // Overrides
        //

        protected override void OnFormCreate() {
            FormAddLabel(Resource.String.split_fromname, 8);
            m_aPayeeNameCtrl = FormAddEditText();
            // Payee and amount come from the master entry and are display-only here.
            m_aPayeeNameCtrl.Enabled = false;
            FormAddLabel(Resource.String.split_amount, 8);
            m_aAmountCtrl = (FormTextComponentImpl)FormAddEditText();
            m_aAmountCtrl.Enabled = false;
            FormAddHeading(Resource.String.split_portions, 16);
            FormAddSmallText(Resource.String.split_list_portions, 8);

            m_aListView = new ListView(Activity);
            m_aLayoutParams = FormCreateLayoutParams(int.MinValue);
            m_aListView.LayoutParameters = m_aLayoutParams;
            m_aListView.SetBackgroundColor(Color.White);
            // Taps open the portion editor. Long presses reach OnCreateContextMenu only because
            // the list is registered with the activity below, and OnDestroyView unregisters it.
            m_aListView.ItemClick += ListView_ItemClick;
            FormAddView(m_aListView);
            Activity.RegisterForContextMenu(m_aListView);

            VMargin = 16;
            m_aUnsplitButtonComponent = FormAddButton(Resource.String.split_delete);
            m_aUnsplitButtonComponent.Click += UnsplitButtonComponent_Click;
        }

        protected override void OnFormFillIn(object aObject) {
            FinModel.AcctStmtEntrySplitSlaves vSplitSlaves = (FinModel.AcctStmtEntrySplitSlaves)aObject;
            // Kept for the unsplit action and for the currency code used in context menu titles.
            m_aMasterEntry = vSplitSlaves.MasterEntry;

            m_aPayeeNameCtrl.Text = m_aMasterEntry.PayeePayerName;
            m_aAmountCtrl.Text = m_aMasterEntry.AmountDisplayString;
            // A debit uses the remove colour and anything else the add colour, matching the
            // colours of the portion rows.
            m_aAmountCtrl.EditText.SetTextColor(Activity.Resources.GetColor(m_aMasterEntry.Debit ?
                                                                            Resource.Color.amount_remove :
                                                                            Resource.Color.amount_add));
            // The unsplit button shows only when the master entry's Split state is SplitMaster.
            m_aUnsplitButtonComponent.Visible = (m_aMasterEntry.Split == AcctStmtEntrySplit.SplitMaster);
            // A new adapter is made on every fill-in, so the list always shows the collection
            // passed in.
            m_aListView.Adapter = m_aAdapter = new SplitListAdapter(m_aMainActivity, Inflater, vSplitSlaves);
            _Refresh();
        }

        protected override void OnFormReadOut(object aObject) {
            FinModel.AcctStmtEntrySplitSlaves vSplitSlaves = (FinModel.AcctStmtEntrySplitSlaves)aObject;
            // Read-out passes the whole edited collection to the Split method of the statement it
            // belongs to.
            vSplitSlaves.Stmt.Split(vSplitSlaves);
        }

        /// <summary>
        /// Before the first fill-in there is nothing to check, so the form counts as acceptable.
        /// After that, the collection's own Acceptable rule decides, and _Refresh revalidates
        /// whenever rows change.
        /// </summary>
        protected override bool OnFormAcceptable() {
            if (m_aAdapter == null) {
                return true;
            }
            return m_aAdapter.SplitSlaves.Acceptable;
        }

        public override void OnActivityResult(int nRequestCode,
                                              Result nResultCode,
                                              Android.Content.Intent aData) {
            // Runs when the portion editor closes. The editor changed the shared collection, so
            // the list is refreshed whatever the result code is.
            _Refresh();
        }

        private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e) {
            // The editor gets the same collection the adapter shows, so a saved or new portion
            // appears on the next refresh.
            SplitSlavePanelImpl vPanel = new SplitSlavePanelImpl(m_aModel, m_aAdapter.SplitSlaves);
            FinModel.AcctStmtEntrySplitSlave vSlave = null;
            // Cases 0 and 1 are the adapter's PLUS and SPLIT view types. The add row creates a
            // portion with NewSplit and opens it in New mode, and any other row opens its existing
            // portion in OkCancel mode.
            switch (m_aAdapter.GetItemViewType(e.Position)) {
                case 0:
                 vSlave = m_aAdapter.SplitSlaves.NewSplit();
                    FormActivity.ShowForm(Activity,
                                          0,
                                          vPanel,
                                          vSlave,
                                          Resource.String.split_portions,
                                          FormMode.New,
                                          Resource.Layout.activity_form,
                                          Intent.ActionView);
                    break;
                case 1:
                    vSlave = m_aAdapter.GetSplitSlaveAt(e.Position);
                    FormActivity.ShowForm(Activity,
                                          0,
                                          vPanel,
                                          vSlave,
                                          Resource.String.split_portions,
                                          FormMode.OkCancel,
                                          Resource.Layout.activity_form,
                                          Intent.ActionView);
                    break;
            }
        }

        private void UnsplitButtonComponent_Click(object sender, EventArgs e) {
            // Runs only after confirmation: this form is cancelled first, then MainActivity
            // deletes the split of the master entry.
            System.EventHandler<Android.Content.DialogClickEventArgs> aConfirmHandler = delegate {
                FormCancel();
                m_aMainActivity.DeleteSplit(m_aMasterEntry);
            };
            BotDialogs.Confirm(Activity, Resource.String.split_delete_confirm, aConfirmHandler);
        }

        public override void OnDestroyView() {
            Activity.UnregisterForContextMenu(m_aListView);
            m_aListView = null;
            m_aLayoutParams = null;
            m_aAdapter = null;
            // Reset so a rebuilt view starts with no portion row selected.
            m_nContextPosition = -1;
            base.OnDestroyView();
        }

        public override void OnCreateContextMenu(Android.Views.IContextMenu aMenu,
                                                 Android.Views.View aView,
                                                 Android.Views.IContextMenuContextMenuInfo aMenuInfo) {
            Android.Widget.AdapterView.AdapterContextMenuInfo aInfo = (Android.Widget.AdapterView.AdapterContextMenuInfo)aMenuInfo;
            m_nContextPosition = aInfo.Position;
            // The add row gets no menu. Storing -1 makes the later GetSplitSlaveAt lookup return
            // null.
            if (m_nContextPosition == 0) {
                m_nContextPosition = -1;
                return;
            }
            FinModel.AcctStmtEntrySplitSlave aSplitSlave = m_aAdapter.GetSplitSlaveAt(m_nContextPosition);
            if (aSplitSlave != null) {
                string sAmount = m_aModel.FormatCurrency(aSplitSlave.DecValue, m_aMasterEntry.CurrencyCode);
                // By default the title uses the split_delete_title format with the
                // currency-formatted amount. A non-empty auto category replaces it with "category:
                // amount".
                string sTitle = string.Format(GetString(Resource.String.split_delete_title), sAmount);
                string sAutoCategory = aSplitSlave.AutoCategory;
                if (!string.IsNullOrEmpty(sAutoCategory)) {
                    sTitle = sAutoCategory + ": " + sAmount;
                }
                aMenu.SetHeaderTitle(sTitle);
                Activity.MenuInflater.Inflate(Resource.Menu.SplitListItemContext, aMenu);
            }
        }

        public override bool OnContextItemSelected(IMenuItem aMenuItem) {
            // Null for the add row, or for a position that no longer holds a portion. Returning
            // false then leaves the menu selection to others.
            FinModel.AcctStmtEntrySplitSlave aSplitSlave = m_aAdapter.GetSplitSlaveAt(m_nContextPosition);
            if (aSplitSlave == null) {
                return false;
            }

            switch (aMenuItem.ItemId) {
                // Only the delete item acts: it removes the portion from the shared collection and
                // refreshes. Any other item still returns true.
                case Resource.Id.tan_delete:
                    m_aAdapter.SplitSlaves.Remove(aSplitSlave);
                    _Refresh();
                    break;
            }

            return true;
        }

        private void _Refresh() {
            m_aAdapter.NotifyDataSetChanged();
            // The list sits inside the form, so its height is set to fit every row at 48 dp plus
            // one divider each. With two portions, Count is 3, giving 3 × (ScaleDP(48) +
            // DividerHeight) pixels.
            m_aLayoutParams.Height = m_aAdapter.Count * (Bot.ScaleDP(Activity, 48) + m_aListView.DividerHeight);
            // Revalidating lets the form re-check OnFormAcceptable after the portions change.
            FormRevalidateComponents();
        }
    }
}
