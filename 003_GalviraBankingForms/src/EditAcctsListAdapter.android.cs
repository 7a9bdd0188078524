using System;
using System.Collections.Generic;
using System.Linq;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Takes care of binding visuals and data for an AcctChoice list.
    /// </summary>
    public class EditAcctsListAdapter : BotSortableRecyclerAdapter
    {
        //----- Private fields:

        private Drawable m_aVisibilityDrawable;
        private Drawable m_aVisibilityOffDrawable;
        private Drawable m_aRefreshDrawable;
        private Drawable m_aRefreshOffDrawable;
        private Drawable m_aBalanceDrawable;
        private Drawable m_aBalanceOffDrawable;

        private IEditAcctsHost m_aHost;

        private int m_nAcctViewResID;
        private int m_nGroupViewResID;

        /// <summary>
        /// The list presently displayed. 
        /// </summary>
        private AcctChoice[] m_vChoices;
        /// <summary>
        /// Same length and order as m_vChoices; replacing the list clears every check.
        /// </summary>
        private bool[] m_vChecked;

        public EditAcctsListAdapter(IEditAcctsHost aHost, AcctChoice[] vChoices)
        {
            m_aHost = aHost;

            m_nAcctViewResID = Resource.Layout.editaccts_listitem;
            m_nGroupViewResID = Resource.Layout.editaccts_grouplistitem;

            //----- Important: otherwise, on every notify, everything is recreated and rebound,
            // there is no state change animation, and item animations are animated in a weird way.

            this.HasStableIds = true;

            //----- Get the list:
            UpdateAcctChoices(vChoices);
        }//ctor()

        //---------------------------------------------------------
        // Properties:

        /// <summary>
        /// The UI host, a bridge between the UI and back-end.
        /// </summary>
        public IEditAcctsHost Host
        {
            get => m_aHost;
        }//Host

        //---------------------------------------------------------
        // Methods:

        /// <summary>
        /// Refresh the list.
        /// </summary>
        /// <param name="vChoices">The new list.</param>
        public void UpdateAcctChoices(AcctChoice[] vChoices)
        {
            m_vChoices = vChoices;
            // Every check mark is lost whenever the list is replaced.
            m_vChecked = new bool[m_vChoices.Length];
            this.NotifyDataSetChanged();
        }//UpdateAcctChoices()

        /// <summary>
        /// Retrieves the single account record associated with the UI element at the
        /// specified index.
        /// </summary>
        /// <param name="nPosition">The numerical position (row position) of the UI element.</param>
        /// <returns>The record instance, possibly null if the element is a group.</returns>
        public Acct GetAcct(int nPosition)
        {
            // Null for group rows; an index out of range throws.
            Acct aAcct = m_vChoices[nPosition] as Acct;
            return aAcct;
        }//GetAcct()

        /// <summary>
        /// Retrieves the account group or choice instance associated with the UI element at the
        /// specified index.
        /// </summary>
        /// <param name="nPosition">The numerical position (row position) of the UI element.</param>
        /// <returns>The record instance.</returns>
        public AcctChoice GetAcctChoice(int nPosition)
        {
            return m_vChoices[nPosition];
        }//GetAcctChoice()

        public bool IsChecked(int nPosition)
        {
            return m_vChecked[nPosition];
        }//IsChecked()

        public void SetChecked(int nPosition, bool fChecked = true)
        {
            // Only notifies on a real change, to avoid useless rebinds.
            if (fChecked != m_vChecked[nPosition])
            {
                m_vChecked[nPosition] = fChecked;
                this.NotifyItemChanged(nPosition);
            }//if
        }//SetChecked()

        public void CheckAll(bool fChecked = true)
        {
            for (int i = 0; i < m_vChecked.Length; i++)
            {
                // Groups are never checked, so GetCheckedAccts can cast every checked row to Acct.
                if (m_vChoices[i].ChoiceType == AcctChoiceType.Account)
                {
                    m_vChecked[i] = fChecked;
                }//if
            }//for

            // A full rebind, since any number of rows may have changed.
            this.NotifyDataSetChanged();
        }//CheckAll()

        public int CheckedCount
        {
            get
            {
                int nCount = 0;
                for (int i = 0; i < m_vChecked.Length; i++)
                {
                    if (m_vChecked[i])
                        nCount++;
                }//for 

                return nCount;
            }//get 
        }//CheckedCount 

        /// <summary>
        /// Gets an array of all check-marked items, if any.
        /// </summary>
        /// <returns>An array of Acct, possibly empty.</returns>
        public Acct[] GetCheckedAccts()
        {
            List<Acct> vAccts = new List<Acct>();
            for (int i = 0; i < m_vChoices.Length; i++)
            {
                if (m_vChecked[i])
                {
                    // The cast assumes only account rows are checked; the click handler does not
                    // check the row type.
                    vAccts.Add((Acct)m_vChoices[i]);
                }//if
            }//for 

            return vAccts.ToArray();
        }//GetCheckedAccts()

        /// <summary>
        /// Retrieves the position of the first group containing no account items.
        /// </summary>
        /// <returns>The position, or -1 if none.</returns>
        public int GetFirstEmptyGroupPosition()
        {
            for (int i = 0; i < m_vChoices.Length; i++)
            {
                if (m_vChoices[i].ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroup = (AcctGroup)m_vChoices[i];
                    if (aGroup.Count == 0)
                    {
                        return i;
                    }//if
                }//if
            }//for

            return -1;
        }//GetFirstEmptyGroupPosition()

        //---------------------------------------------------------
        // Floobydust:

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup aParentView, int nViewType)
        {
            View aItemView = null;

            // The view type number is the AcctChoiceType value, see GetItemViewType.
            AcctChoiceType nViewChoiceType = (AcctChoiceType)nViewType;
            if (nViewChoiceType == AcctChoiceType.Account)
            {
                aItemView = Bot.Inflate(aParentView, m_nAcctViewResID);
            }
            else
            {
                aItemView = Bot.Inflate(aParentView, m_nGroupViewResID);
            }//if

            var aViewHolder = new EditAcctsViewHolder(this, aItemView);
            return aViewHolder;
        }//OnCreateViewHolder ()


        public override void OnBindViewHolder(RecyclerView.ViewHolder aHolder, int nPosition)
        {
            var aMyHolder = (EditAcctsViewHolder)aHolder;
            AcctChoice aChoice = m_vChoices[nPosition];
            aMyHolder.Bind(aChoice);
        }//BindViewHolder ()

        public override int ItemCount
        {
            get => m_vChoices.Length;
        }//ItemCount

        public override long GetItemId(int nPosition)
        {
            AcctChoice aChoice = m_vChoices[nPosition];
            // Serves as the stable ID; duplicate OIDs would confuse the RecyclerView animations.
            return aChoice.OID;
        }//GetItemId()

        public override int GetItemViewType(int nPosition)
        {
            AcctChoice aChoice = m_vChoices[nPosition];
            return (int)aChoice.ChoiceType;
        }//GetItemViewType()

        //----- Because we want the 'holes' feature:

        public override bool CanMoveItem(int nPosition)
        {
            // Groups stay fixed; only accounts can be dragged between them.
            AcctChoice aChoice = this.GetAcctChoice(nPosition);
            return aChoice.ChoiceType == AcctChoiceType.Account;
        }//CanMoveItem()

        public override void MoveItem(int nFromPosition, int nToPosition)
        {
            Acct aMovedAcct = this.GetAcct(nFromPosition);
            if (aMovedAcct != null)
            {
                // Walk upwards to determine the position within the group,
                // and look up the group.
                AcctGroup aParentGroup = null;
                int nAcctPositionInGroup = 0;
                // Moving down counts up to and including the target; moving up stops just above
                // it. Example: moving from 2 to 5 scans 5..0.
                int nUpto = (nFromPosition < nToPosition) ? nToPosition : nToPosition - 1;
                for (int i = nUpto; i >= 0; i--)
                {
                    AcctChoice aChoice = this.GetAcctChoice(i);
                    // The first group found walking upwards is the one the account lands in;
                    // counting still goes on to row 0.
                    if (aChoice.ChoiceType == AcctChoiceType.Group && aParentGroup == null)
                    {
                        aParentGroup = (AcctGroup)aChoice;
                    }//if

                    // This counts every account above the target, across all groups, and not only
                    // those in aParentGroup.
                    if (aChoice.ChoiceType == AcctChoiceType.Account && aChoice != aMovedAcct)
                    {
                        nAcctPositionInGroup++;
                    }//if
                }//for 

                // Group and order are changed within one update, so the move is applied as a
                // single change.
                Accts aAccts = (Accts)aMovedAcct.Parent;
                aAccts.BeginUpdate();
                // 0 means the account sits above every group.
                aMovedAcct.GroupOID = (aParentGroup != null)? aParentGroup.OID : 0;
                aAccts.MoveAcct(aMovedAcct, nAcctPositionInGroup);
                aAccts.EndUpdate();

                // Only the UI rows are moved here; m_vChoices is not reordered, so later positions
                // rely on a refreshed list.
                this.NotifyItemMoved(nFromPosition, nToPosition);
            }//if
        }//MoveItem()

        /// <summary>
        /// Because the 'Acct' DTO type has account-specific visual hints associated with it,
        /// call this method to run through the view and fill it.
        /// </summary>
        public void FillViewExtras(View aView, Acct aAcct)
        {
            Android.Widget.ImageView aVisibilityImage = aView.FindViewById<ImageView>(Resource.Id.editaccts_visibility);
            if (aVisibilityImage != null)
            {
                // Drawables are made once per adapter and shared by all rows.
                if (m_aVisibilityDrawable == null)
                {
                    m_aVisibilityDrawable = Galvira.BotUtil.BotTheme.CreateIconDrawable(aView.Context, Resource.Drawable.ic_menu_visibility);

                }//if
                if (m_aVisibilityOffDrawable == null)
                {
                    m_aVisibilityOffDrawable = Galvira.BotUtil.BotTheme.CreateDisabledIconDrawable(aView.Context, Resource.Drawable.ic_menu_visibility_off);
                }//if
                // Hidden accounts show the crossed-out eye.
                aVisibilityImage.SetImageDrawable ((((int)aAcct.Flags & (int)AcctFlags.Hide) != 0) ? m_aVisibilityOffDrawable : m_aVisibilityDrawable);
            }//if

            Android.Widget.ImageView aRefreshImage = aView.FindViewById<ImageView>(Resource.Id.editaccts_refresh);
            if (aRefreshImage != null)
            {
                if (m_aRefreshDrawable == null)
                {
                    m_aRefreshDrawable = Galvira.BotUtil.BotTheme.CreateIconDrawable(aView.Context, Resource.Drawable.ic_menu_refresh);
                }//if
                if (m_aRefreshOffDrawable == null)
                {
                    m_aRefreshOffDrawable = Galvira.BotUtil.BotTheme.CreateDisabledIconDrawable(aView.Context, Resource.Drawable.ic_menu_refresh_off);
                }//if
                // Unlike the other two hints this one is driven by IsRundrufAcct, not by a flag.
                aRefreshImage.SetImageDrawable(aAcct.IsRundrufAcct ? m_aRefreshDrawable : m_aRefreshOffDrawable);
            }//if

            // The balance
            Android.Widget.ImageView aBalanceImage = aView.FindViewById<ImageView>(Resource.Id.editaccts_balance);
            if (aBalanceImage != null)
            {
                if (m_aBalanceDrawable == null)
                {
                    m_aBalanceDrawable = Galvira.BotUtil.BotTheme.CreateIconDrawable(aView.Context, Resource.Drawable.ic_menu_balance);
                }//if
                if (m_aBalanceOffDrawable == null)
                {
                    m_aBalanceOffDrawable = Galvira.BotUtil.BotTheme.CreateDisabledIconDrawable(aView.Context, Resource.Drawable.ic_menu_balance_off);
                }//if
                // Accounts flagged NoBalance show the disabled balance icon.
                aBalanceImage.SetImageDrawable((((int)aAcct.Flags & (int)AcctFlags.ExcludeFromTotals) != 0) ? m_aBalanceOffDrawable : m_aBalanceDrawable);
            }//if

        }//FillViewExtras()

    }//class EditAcctsListAdapter 
}//ns
