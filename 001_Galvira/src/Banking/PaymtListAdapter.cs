/*
 * Turns a collection of payments into a flat list of rows for an Android list view. It inserts a
 * separator row wherever the date changes between consecutive payments and stripes the payment
 * rows under each date. The row list is built once in the constructor. GetView then renders each
 * row by kind, reusing recycled views and a per-icon bitmap cache. Selection actions such as
 * flagging, categorising, totalling and deleting take list positions, map them back to the
 * payments in those rows, then redraw the list or hand the work to the main activity. Virtual
 * hooks let subclasses supply separator totals, flag colors, click handling and context menus.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.Swift;
using Galvira.FinModel;

namespace Galvira.Banking
{
    internal class PaymtListAdapter : BaseAdapter, IViewAcctListController
    {
        MainActivity                m_aMainActivity;
        /// <summary>
        /// Loaded icon bitmaps keyed by icon kind. GetItemBitmap fills it lazily and it lives as
        /// long as the adapter, so all rows sharing an icon reuse one bitmap.
        /// </summary>
        Dictionary<PaymtIcon, Bitmap> m_vPaymtIconCache;
        /// <summary>
        /// Layout resource inflated for payment rows only; separator rows use bs_listitem_separator
        /// instead.
        /// </summary>
        int                         m_nListItemLayoutResID;
        /// <summary>
        /// Rows in display order, fixed after construction, with separators interleaved among
        /// payments. A list position is therefore an index into this list, not into the source
        /// collection.
        /// </summary>
        IList<PaymtListItem>        m_vItems;

        public PaymtListAdapter (ViewBase aViewBase, System.Collections.ICollection vPaymts, int nListItemLayoutResID)
        {
            m_aMainActivity        = aViewBase.MainActivity;
            m_vPaymtIconCache      = new Dictionary<PaymtIcon, Bitmap> ();
            m_nListItemLayoutResID = nListItemLayoutResID;
            m_vItems               = new List<PaymtListItem> (vPaymts.Count);
            // Starting from SwiftDate.NullDate means the first payment opens a separator unless
            // its own date is the null date.
            SwiftDate         oDate            = SwiftDate.NullDate;
            int               nIndex           = 0;

            foreach (Paymt oPaymt in vPaymts) {
                // Insert a separator?
                if (oPaymt.Date != oDate) {
                    oDate  = oPaymt.Date;
                    // A separator row carries the first payment of its date, which later supplies
                    // its date text, item id and currency. Only consecutive equal dates share a
                    // separator: dates A, A, B, A give Sep A, P, P, Sep B, P, Sep A, P.
                    m_vItems.Add (new PaymtListItem (PaymtListItemType.Separator, oPaymt, PaymtListItemFlags.None));
                    nIndex = 0; // Start zebra pattern over with each new date.
                }

                // Create the item.
                PaymtListItemFlags nItemFlags = PaymtListItemFlags.None;

                // Zebra stripe the background based on item index.
                if ((nIndex & 1) != 0) {
                    // Under one date the rows alternate plain and gray: nIndex 0 and 2 stay plain,
                    // while 1 and 3 get BackGroundGray.
                    nItemFlags |= PaymtListItemFlags.BackGroundGray;
                }

                PaymtListItem aItem = new PaymtListItem (PaymtListItemType.Paymt, oPaymt, nItemFlags);
                m_vItems.Add (aItem);

                // Since items with the same date will be under 1 separator, count the items under each date to create the zebra pattern.
                nIndex++;
            }
            
            // Load some colors.
            this.ColorListFore  = m_aMainActivity.Resources.GetColor (Resource.Color.selected_text_color);
            // The four colors are readonly fields, so they can only be assigned in this
            // constructor; _GetPaymtView reads them for every row.
            this.ColorListGray  = m_aMainActivity.Resources.GetColor (Resource.Color.unselected_disabled_text_color);
            this.ColorMinusAmount = m_aMainActivity.Resources.GetColor (Resource.Color.MinusAmount);
            this.ColorPlusAmount  = m_aMainActivity.Resources.GetColor (Resource.Color.PlusAmount);
        }

        /// <summary>
        /// Positions come from the list view and index m_vItems directly. Only rows whose payment
        /// is an AcctStmtEntry change: each gets the flag and is marked read inside one
        /// BeginUpdate/EndUpdate pair. NotifyDataSetChanged runs once after the loop, so the list
        /// redraws a single time.
        /// </summary>
        public void SetFlag (List<int> vnPositions, AcctStmtEntryFlag nFlag)
        {
            for (int i = 0; i < vnPositions.Count; i++) {
                PaymtListItem aItem = m_vItems [vnPositions[i]];
                AcctStmtEntry aEntry = aItem.Paymt as AcctStmtEntry;
                if (aEntry != null) {
                    aEntry.BeginUpdate ();
                    aEntry.Flag       = nFlag;
                    aEntry.ReadStatus = true;
                    aEntry.EndUpdate ();
                }
            }

            NotifyDataSetChanged ();
        }

        /// <summary>
        /// Sets the user category on the payment behind each position, including plain payments.
        /// Only statement entries are also marked read, then the list redraws once.
        /// </summary>
        public void SetCategory (List<int> vnPositions, string sCategory)
        {
            for (int i = 0; i < vnPositions.Count; i++) {
                Paymt aPaymt = m_vItems [vnPositions[i]].Paymt;
                if (aPaymt != null) {
                    aPaymt.BeginUpdate ();
                    aPaymt.UserCategory = sCategory;
                    if (aPaymt is AcctStmtEntry) {
                        ((AcctStmtEntry) aPaymt).ReadStatus = true;
                    }
                    aPaymt.EndUpdate ();
                }
            }

            NotifyDataSetChanged ();
        }

        protected MainActivity MainActivity
        {
            get { return m_aMainActivity; }
        }

        /// <summary>
        /// Always returns null. Callers get the payment behind a row through GetObjectAt instead.
        /// </summary>
        public override global::Java.Lang.Object GetItem (int nPosition)
        {
            return null;
        }
        
        /// <summary>
        /// A separator id is derived from its date through Model.ConvertDateTimeToOID, and a
        /// payment id is the payment's OID. Positions outside the list give -1. Because
        /// HasStableIds is true, the list view may use these ids to track rows across data changes.
        /// </summary>
        public override long GetItemId (int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            if (aItem == null) { return -1; }
            
            switch (aItem.ItemType) {
              case PaymtListItemType.Separator:
                return Model.ConvertDateTimeToOID (aItem.Paymt.Date.ToDateTime ());
              case PaymtListItemType.Paymt:
                return aItem.Paymt.OID;
              default:
                return -1;
            }
        }
        
        public override bool HasStableIds
        {
            get { return true; }
        }
        
        /// <summary>
        /// The row kind doubles as the view type, so the list only hands a recycled separator view
        /// to separator rows and a payment view to payment rows. The value must stay below
        /// ViewTypeCount.
        /// </summary>
        public override int GetItemViewType (int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            return (int) aItem.ItemType;
        }
        
        /// <summary>
        /// Matches the two row kinds, separator and payment, that GetView distinguishes.
        /// </summary>
        public override int ViewTypeCount
        {
            get { return 2; }
        }

        /// <summary>
        /// Returning false makes the list view ask IsEnabled for each row, which is how separators
        /// become unclickable.
        /// </summary>
        public override bool AreAllItemsEnabled ()
        {
            return false;
        }
        
        public override bool IsEnabled (int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            switch (aItem.ItemType) {
              case PaymtListItemType.Paymt:
                return true;
              case PaymtListItemType.Separator:
                return false;
              default:
                return false;
            }
        }
        
        public override int Count
        {
            get { return m_vItems.Count; }
        }

        /// <summary>
        /// Dispatches on row kind. A non-null aConvertView was recycled from a row of the same view
        /// type, so each builder only has to refill its contents.
        /// </summary>
        public override global::Android.Views.View GetView (int nPosition, global::Android.Views.View aConvertView,
                                                            ViewGroup aParentView)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            if (aItem == null) { return null; }
            switch (aItem.ItemType) {
            case PaymtListItemType.Separator:
                return _GetSeparatorView (aItem.Paymt, aConvertView, aParentView);
            case PaymtListItemType.Paymt:
                return _GetPaymtView (aItem.Paymt, aConvertView, aParentView, aItem.Flags);
            default:
                return null;
            }
        }

        /// <summary>
        /// Returns the payment behind any row, including the payment a separator was built from. It
        /// returns null only for positions outside the list.
        /// </summary>
        public ModelObject GetObjectAt (int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            if (aItem != null) {
                return aItem.Paymt;
            } else {
                return null;
            }
        }

        public void PlusItemClick (Acct aAcct)
        {
            OnPlusItemClick (aAcct);
        }

        /// <summary>
        /// Clicks on separators or out-of-range positions are ignored. Payment rows go to
        /// OnListItemClick, which by default opens the payment.
        /// </summary>
        public void ListItemClick (int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            if (aItem == null || aItem.ItemType != PaymtListItemType.Paymt) { return; }
            OnListItemClick (aItem.Paymt);
        }

        /// <summary>
        /// Sets the menu title from the payment caption before subclasses add items in
        /// OnOpenContextMenu. Separators get no menu content.
        /// </summary>
        public void OpenContextMenu (IContextMenu aMenu, int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            if (aItem == null || aItem.ItemType != PaymtListItemType.Paymt) { return; }

            Paymt aPaymt = aItem.Paymt;

            aMenu.SetHeaderTitle (aPaymt.Caption);
            OnOpenContextMenu (aMenu, aPaymt);
        }

        /// <summary>
        /// Consumes the selection, returning true, only for payment rows, after passing the menu
        /// item id to OnContextItemSelected.
        /// </summary>
        public bool ContextItemSelected (IMenuItem aMenuItem, int nPosition)
        {
            PaymtListItem aItem = _GetItemAt (nPosition);
            if (aItem == null || aItem.ItemType != PaymtListItemType.Paymt) { return false; }
            OnContextItemSelected (aItem.Paymt, aMenuItem.ItemId);
            return true;
        }

        /// <summary>
        /// Sums DecValue over the given positions, so debits and credits cancel: -20.00 and +50.00
        /// give 30.00. An empty position list gives 0.
        /// </summary>
        public decimal ContextTotalValue (List<int> vnPositions)
        {
            decimal nTotal = 0.0m;

            for (int i = 0; i < vnPositions.Count; i++) {
                Paymt aPaymt = m_vItems [vnPositions[i]].Paymt;
                nTotal += aPaymt.DecValue;
            }

            return nTotal;
        }

        /// <summary>
        /// Positions that are out of range or fall on separators are dropped. If nothing remains,
        /// OnDeleteItems is not called at all.
        /// </summary>
        public void DeleteItems (ModelCollection vModelCollection, List<int> vnPositions)
        {
            ModelObjectList vPaymtList = new ModelObjectList (vnPositions.Count);

            // Gather a vector of matching paymts first, because OnDeleteItems is going to alter the contents of the adapter behind our back during deletions and change the view positions.
            for (int i = 0; i < vnPositions.Count; i++) {
                PaymtListItem aItem = _GetItemAt (vnPositions[i]);
                if (aItem != null && aItem.ItemType == PaymtListItemType.Paymt) {
                    Paymt aPaymt = aItem.Paymt;
                    vPaymtList.Add (aPaymt);
                }
            }

            // Let OnDeleteItems remove the paymts from the model and notify the adapter.
            if (vPaymtList.Count > 0) {
                OnDeleteItems (m_aMainActivity, vModelCollection, vPaymtList);
            }
        }
        
        /// <summary>
        /// Subclasses may return a total to show on a date separator. _GetSeparatorView only
        /// displays values greater than Model.NullVal.
        /// </summary>
        protected virtual decimal GetSeparatorValue (Paymt aPaymt)
        {
            // By returning Null, the separator leaves the value display blank.
            return Model.NullVal;
        }

        protected virtual Color GetFlagColor (Paymt aPaymt)
        {
            // By returning Transparent, the item shows no flag.
            return Color.Transparent;
        }

        /// <summary>
        /// Looks up the payment's icon kind in the cache and loads it from resources on a miss.
        /// Icon kinds without a case keep resource id 0 and yield null, which clears the row image.
        /// Only successful loads are cached, so a failed load is tried again for the next row with
        /// that icon.
        /// </summary>
        protected virtual Bitmap GetItemBitmap (Paymt aPaymt)
        {
            PaymtIcon nPaymtIcon = aPaymt.Icon;
            Bitmap    aBitmap    = null;

            if (!m_vPaymtIconCache.TryGetValue (nPaymtIcon, out aBitmap)) {
                int nIconResourceId = 0;

                switch (nPaymtIcon) {
                case PaymtIcon.Paymt        : nIconResourceId = Resource.Drawable.PaymtIcon;       break;
                case PaymtIcon.CardHolderFee: nIconResourceId = Resource.Drawable.CardHolderFee;   break;
                case PaymtIcon.Remitt       : nIconResourceId = Resource.Drawable.RemittIcon;      break;
                case PaymtIcon.CardHolder   : nIconResourceId = Resource.Drawable.CardHolder;      break;
                case PaymtIcon.SecurityDeposit  : nIconResourceId = Resource.Drawable.SecurityDepositIcon; break;
                case PaymtIcon.CardHolderFeeRefund  : nIconResourceId = Resource.Drawable.CardHolderFeeRefund;break;
                case PaymtIcon.Book         : nIconResourceId = Resource.Drawable.BookIcon;        break;
                case PaymtIcon.MultPaymt    : nIconResourceId = Resource.Drawable.MultPaymtIcon;   break;
                case PaymtIcon.MultCardHolderFee : nIconResourceId = Resource.Drawable.MultCardHolderFeeIcon; break;
                case PaymtIcon.MultRemitt   : nIconResourceId = Resource.Drawable.MultRemittIcon;  break;
                case PaymtIcon.MultCardHolder : nIconResourceId = Resource.Drawable.MultCardHolderIcon; break;
                case PaymtIcon.MultSecurityDeposit: nIconResourceId = Resource.Drawable.MultSecurityDepositIcon; break;
                case PaymtIcon.MultCardHolderFeeRefund: nIconResourceId = Resource.Drawable.MultCardHolderFeeRefundIcon; break;
                case PaymtIcon.MultBook     : nIconResourceId = Resource.Drawable.MultBookIcon;    break;
                }

                if (nIconResourceId != 0) {
                    aBitmap = this.MainActivity.LoadIcon (nIconResourceId);
                    if (aBitmap != null) {
                        m_vPaymtIconCache.Add (nPaymtIcon, aBitmap);
                    }
                }
            }
            
            return aBitmap;
        }

        protected virtual void OnPlusItemClick (Acct aAcct)
        {
            // Handled in subclasses.
        }

        /// <summary>
        /// The default click action opens the payment in the main activity; subclasses may override
        /// it.
        /// </summary>
        protected virtual void OnListItemClick (Paymt aPaymt)
        {
            m_aMainActivity.ShowPaymt (aPaymt);
        }

        protected virtual void OnOpenContextMenu (IContextMenu aMenu, Paymt aPaymt)
        {
            // Handled in subclasses.
        }

        protected virtual void OnContextItemSelected (Paymt aPaymt, int nMenuId)
        {
            // Handled in subclasses.
        }

        /// <summary>
        /// The default deletion goes through MainActivity.DeleteObjects with the payment-list
        /// delete prompt.
        /// </summary>
        protected virtual void OnDeleteItems (Context aContext, ModelCollection vPaymtCollection, ModelObjectList vPaymtList)
        {
            m_aMainActivity.DeleteObjects  (aContext,vPaymtCollection, vPaymtList, Resource.String.prompt_delete_paymtlist);
        }
        
        /// <summary>
        /// Returns null instead of throwing for a negative or too-large position.
        /// </summary>
        private PaymtListItem _GetItemAt (int nPosition)
        {
            if (m_vItems == null || nPosition < 0 || nPosition >= m_vItems.Count) {
                return null;
            }
            return m_vItems [nPosition];
        }
        
        private View _GetSeparatorView (Paymt aPaymt, View aView, ViewGroup aParentView)
        {
            // A recycled separator view is reused as it is. Only a missing one is inflated, and it
            // is not attached to the parent because the list view adds it itself.
            if (aView == null) {
                aView = m_aMainActivity.LayoutInflater.Inflate (Resource.Layout.bs_listitem_separator, aParentView, false);
            }
            
            TextView aDateTextView   = (TextView) aView.FindViewById (Android.Resource.Id.Text1);
            TextView aValueTextView  = (TextView) aView.FindViewById (Android.Resource.Id.Text2);

            // The date uses the short date format of the current culture.
            aDateTextView.Text = aPaymt.Date.ToDateTime ().ToShortDateString ();

            decimal nTotalValue = GetSeparatorValue (aPaymt);
            if (nTotalValue > Model.NullVal) {

                // Formatted in the currency of the separator's payment, which is the first payment
                // of that date.
                aValueTextView.Text = aPaymt.Model.FormatCurrency (nTotalValue, aPaymt.CurrencyCode);
            } else {
                aValueTextView.Text = null;
            }

            return aView;
        }

        /// <summary>
        /// Every widget lookup is checked for null except the amount view paymt_text3. Row layouts
        /// passed to the constructor may therefore leave out the tag strip, the image or the other
        /// texts.
        /// </summary>
        private View _GetPaymtView (Paymt aPaymt, View aView, ViewGroup aParentView, PaymtListItemFlags nFlags)
        {
            // Load all the widgets we'll need.
            View      aTagView  = null;
            ImageView aImageView = null;
            TextView  aTextView1 = null;
            TextView  aTextView2 = null;
            TextView  aTextView3 = null;
            TextView  aTextView4 = null;

            if (aView == null) {
                aView = m_aMainActivity.LayoutInflater.Inflate (m_nListItemLayoutResID, aParentView, false);
            }

            aTagView   = aView.FindViewById (Resource.Id.left_tag);
            aImageView = (ImageView) aView.FindViewById (Resource.Id.item_bitmap);
            
            // Each text view comes from its own id, paymt_text1 through paymt_text4.
            aTextView1 = (TextView) aView.FindViewById (Resource.Id.paymt_text1);
            aTextView2 = (TextView) aView.FindViewById (Resource.Id.paymt_text2);
            aTextView3 = (TextView) aView.FindViewById (Resource.Id.paymt_text3);
            aTextView4 = (TextView) aView.FindViewById (Resource.Id.paymt_text4);

            if (aTagView != null) {
                // The tag strip always gets a color, Transparent by default, so a recycled view
                // never keeps a previous row's flag color.
                aTagView.SetBackgroundColor (GetFlagColor (aPaymt));
            }
            
            if (aImageView != null) {
                Bitmap aBitmap = GetItemBitmap (aPaymt);
                
                if (aBitmap != null) {
                    aImageView.SetImageBitmap (aBitmap);
                } else {
                    // Clearing the image when there is no bitmap keeps a recycled view from
                    // showing the previous row's icon.
                    aImageView.SetImageDrawable (null);
                }
            }

            if (aTextView1 != null) {
                aTextView1.Text = aPaymt.PaymtText;
            }

            string sRecipient = Categories.FormatCategoryForGrid (aPaymt.AutoCategory);

            string sDescr1, sInfo;
            // Fills both the description shown in the second text and the info line shown in the
            // fourth.
            aPaymt.GetPaymtText (out sDescr1, out sInfo);
            
            if (aTextView2 != null) {
                aTextView2.Text = sDescr1;
                
                // Typeface and color are set on every call, bold for emphasized and gray for ghost
                // payments, so recycled views never carry over styles.
                aTextView2.SetTypeface (Typeface.Default, (aPaymt.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal));
                aTextView2.SetTextColor ((aPaymt.IsGhost ? ColorListGray : ColorListFore));
            }
            
            if (aTextView4 != null) {
                aTextView4.Text = sInfo;
                aTextView4.SetTextColor (ColorListGray);
            }

            decimal nDecValue = aPaymt.DecValue;
            string  sAmount   = null;
            Color   aColor    = this.ColorListFore;

            // PayPal accounts show a full currency string from the model's formatter. Other
            // accounts show a bare amount with the payment's own number of decimals.
            if (aPaymt.Acct.AcctType == AcctTypes.PayPal) {
                sAmount = aPaymt.Model.FormatCurrency (nDecValue, aPaymt.CurrencyCode);

            } else {
                sAmount = Model.FormatAmount (nDecValue, aPaymt.CurrencyDecimals);
            }

            // Negative values keep the text FormatAmount or FormatCurrency produced and take the
            // minus color. Zero and positive values get a '+' in front and the plus color.
            if (nDecValue < 0) {
                aColor  = this.ColorMinusAmount;

            } else {
                sAmount = '+' + sAmount;
                aColor  = this.ColorPlusAmount;
            }

            aTextView3.Text = sAmount;
            aTextView3.SetTextColor (aColor);

            return aView;
        }

        /// <summary>
        /// Row colors resolved once from app color resources in the constructor; subclasses can
        /// read them through these protected fields.
        /// </summary>
        protected readonly Color ColorListFore;
        protected readonly Color ColorListGray;
        protected readonly Color ColorMinusAmount;
        protected readonly Color ColorPlusAmount;
    }
}
