/*
 * Wraps another BaseAdapter and, when the ListView is in multiple-choice mode, puts a checkbox
 * image in front of each row the inner adapter supplies. Counts, ids, view types and enabled flags
 * pass straight through to the inner adapter, so a position means the same in both. GetView goes
 * through _GetContentView, which builds or reuses a horizontal BotCheckableLinearLayout holding
 * the indicator image and the inner adapter's content view. An observer registered in the
 * constructor passes the inner adapter's change and invalidation notices on to this wrapper's own
 * observers.
 */
using System;
using Android.Database;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using Galvira.BotUtil;

namespace Galvira.BotBanking.Shared
    {
    internal class ViewListAdapter : BaseAdapter
        {
        /// <summary>
        /// Inner adapter that supplies all data and the row content; it is set once, in the
        /// constructor.
        /// </summary>
        private BaseAdapter m_aContentAdapter;
        //
        public ViewListAdapter(BaseAdapter aContentAdapter)
            {
            m_aContentAdapter = aContentAdapter;
            // Without this observer, a change notified on the inner adapter would never reach the
            // ListView bound to this wrapper. The observer keeps a reference to this wrapper for
            // as long as the inner adapter keeps it registered.
            m_aContentAdapter.RegisterDataSetObserver(new ViewListAdapterDataSetObserver(this));
            }
        //
        public override int Count
            {
            get
                {
                return m_aContentAdapter.Count;
                }
            }
        //
        public override bool HasStableIds
            {
            get
                {
                return m_aContentAdapter.HasStableIds;
                }
            }
        //
        public override int ViewTypeCount
            {
            get
                {
                // Passed through unchanged: rows of type 0 come back wrapped and other types come
                // back raw, so any view the ListView recycles for type 0 is the wrapper layout
                // that _GetContentView casts to.
                return m_aContentAdapter.ViewTypeCount;
                }
            }
        //
        public override bool AreAllItemsEnabled()
            {
            return m_aContentAdapter.AreAllItemsEnabled();
            }
        //
        public override Java.Lang.Object GetItem(int nPosition)
            {
            return m_aContentAdapter.GetItem(nPosition);
            }
        //
        public override long GetItemId(int nPosition)
            {
            return m_aContentAdapter.GetItemId(nPosition);
            }
        //
        public override int GetItemViewType(int nPosition)
            {
            return m_aContentAdapter.GetItemViewType(nPosition);
            }
        //
        public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
            {
            return _GetContentView(nPosition, aConvertView, aParentView);
            }
        //
        public override bool IsEnabled(int nPosition)
            {
            return m_aContentAdapter.IsEnabled(nPosition);
            }
        #region Implementation
        /// <summary>
        /// Only view type 0 is wrapped. A new row asks the inner adapter for content with no
        /// convert view. A recycled row offers its existing content child, found by the Content id,
        /// back to the inner adapter for reuse.
        /// </summary>
        private View _GetContentView(int nPosition, View aView, ViewGroup aParentView)
            {
            bool bEnabled = m_aContentAdapter.IsEnabled(nPosition);
            int nItemType = m_aContentAdapter.GetItemViewType(nPosition);
            // Special occupancy
            if (nItemType != 0)
                {
                // Any non-zero type is returned exactly as the inner adapter builds it, with no
                // indicator and no checkable wrapper.
                return m_aContentAdapter.GetView(nPosition, aView, aParentView);
                }
            // View
            AppCompatImageView aImageView = null;
            View aContentView = null;
            BotCheckableLinearLayout aItemView;
            // A null view means the ListView has nothing to recycle, so a new holder is built.
            if (aView == null)
                {
                // New view holder
                aItemView = new BotCheckableLinearLayout(aParentView.Context);
                aItemView.Orientation = global::Android.Widget.Orientation.Horizontal;
                aItemView.SetVerticalGravity(GravityFlags.CenterVertical);
                // The left and right padding are given in dp (16 and 8) and passed through
                // Bot.ScaleDP with the parent's context.
                int nPaddingLeft = Bot.ScaleDP(aParentView.Context, 16);
                int nPaddingRight = Bot.ScaleDP(aParentView.Context, 8);
                // Image
                aImageView = new AppCompatImageView(aParentView.Context);
                // The Checkbox and Content ids are how the recycled branch finds these two
                // children again, so no other child of the row may reuse them.
                aImageView.Id = global::Android.Resource.Id.Checkbox;
                // The image takes its drawable state, such as checked or pressed, from the parent
                // row rather than keeping its own.
                aImageView.DuplicateParentStateEnabled = true;
                aImageView.SetPadding(nPaddingLeft, 0, nPaddingRight, 0);
                aImageView.SetScaleType(ImageView.ScaleType.Center);
                aImageView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
                // Reads the theme's standard multiple-choice indicator. GetResourceId falls back
                // to 0 if the theme does not define the attribute.
                global::Android.Content.Res.TypedArray aTheme = aParentView.Context.Theme.ObtainStyledAttributes(new int[] { global::Android.Resource.Attribute.ListChoiceIndicatorMultiple });
                int nImageID = aTheme.GetResourceId(0, 0);
                aImageView.SetImageResource(nImageID);
                // Content
                aContentView = m_aContentAdapter.GetView(nPosition, null, aItemView);
                aContentView.Id = global::Android.Resource.Id.Content;
                aContentView.DuplicateParentStateEnabled = true;
                // Pack
                aItemView.AddView(aImageView);
                aItemView.AddView(aContentView);
                // Get
                aView = aItemView;
                }
            else
                {
                // Retrieve old view holder
                aItemView = (BotCheckableLinearLayout)aView;
                aImageView = (AppCompatImageView)aItemView.FindViewById(global::Android.Resource.Id.Checkbox);
                aContentView = aItemView.FindViewById(global::Android.Resource.Id.Content);
                // Just update content
                View aConvertContentView = null;
                if (nItemType != global::Android.Widget.Adapter.IgnoreItemViewType)
                    {
                    aConvertContentView = aContentView;
                    }
                // The inner adapter may return the content view it was offered, or a new one.
                View aNewContentView = m_aContentAdapter.GetView(nPosition, aConvertContentView, aItemView);
                // If a new view comes back, the old child is removed and the new one is appended.
                // It still lands after the image, so the layout order is kept.
                if (aNewContentView != aContentView)
                    {
                    // If individual adapter insists on creating new view, go with it
                    aNewContentView.Id = global::Android.Resource.Id.Content;
                    aItemView.RemoveView(aContentView);
                    aItemView.AddView(aNewContentView);
                    }
                }
            //
            ListView aListView = (ListView)aParentView;
            if (aListView.ChoiceMode == ChoiceMode.Multiple)
                {
                aImageView.Visibility = global::Android.Views.ViewStates.Visible;
                }
            else
                {
                aImageView.Visibility = global::Android.Views.ViewStates.Gone;
                // Outside multiple-choice mode the row is unchecked, so a recycled row does not
                // keep a check left over from an earlier multi-select.
                aItemView.Checked = false;
                }
            //
            return aView;
            }
        #endregion
        #region Inner classes
        //
        private class ViewListAdapterDataSetObserver : DataSetObserver
            {
            private ViewListAdapter m_aListAdapter;
            public ViewListAdapterDataSetObserver(ViewListAdapter aListAdapter)
                {
                m_aListAdapter = aListAdapter;
                }
            /// <summary>
            /// OnChanged becomes NotifyDataSetChanged, and OnInvalidated below becomes
            /// NotifyDataSetInvalidated on the wrapper.
            /// </summary>
            public override void OnChanged()
                {
                m_aListAdapter.NotifyDataSetChanged();
                }
            public override void OnInvalidated()
                {
                m_aListAdapter.NotifyDataSetInvalidated();
                }
            }
        #endregion
        }
    }
