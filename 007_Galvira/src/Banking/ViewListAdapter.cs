/*
 * Wraps another BaseAdapter so that rows of view type 0 appear inside a horizontal checkable
 * layout with a leading choice-indicator icon, while rows of any other type pass through
 * untouched. Count, id, type and enabled queries are all forwarded to the inner adapter. A private
 * observer relays the inner adapter's change and invalidation notices to this wrapper's own
 * observers. The icon is shown only while the parent ListView is in multiple-choice mode.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using Android.Database;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal class ViewListAdapter : BaseAdapter
	{
		private BaseAdapter m_aContentAdapter;

		/// ==========================================================================
		public ViewListAdapter(BaseAdapter aContentAdapter)
		{
			m_aContentAdapter = aContentAdapter;
			// Without this registration, changes in the wrapped adapter would never reach the list
			// that displays this wrapper.
			m_aContentAdapter.RegisterDataSetObserver(new ViewListAdapterDataSetObserver(this));
		}

		/// =========================================================================
		public override int Count
		{ get{ return m_aContentAdapter.Count; } }

		public override bool HasStableIds
		{ get{ return m_aContentAdapter.HasStableIds; } }

		/// <summary>
		/// The view type count is the inner adapter's own, so a convert view handed back for type 0
		/// is one that this adapter wrapped earlier. The cast in the reuse branch of
		/// _GetContentView relies on that.
		/// </summary>
		public override int ViewTypeCount
		{ get{ return m_aContentAdapter.ViewTypeCount; } }

		public override bool AreAllItemsEnabled()
		{ return m_aContentAdapter.AreAllItemsEnabled(); }

		public override Java.Lang.Object GetItem(int nPosition)
		{ return m_aContentAdapter.GetItem(nPosition); }

		public override long GetItemId(int nPosition)
		{ return m_aContentAdapter.GetItemId(nPosition); }

		public override int GetItemViewType(int nPosition)
		{ return m_aContentAdapter.GetItemViewType(nPosition); }

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{ return _GetContentView(nPosition, aConvertView, aParentView); }

		public override bool IsEnabled(int nPosition)
		{ return m_aContentAdapter.IsEnabled(nPosition); }

		/// ===============================================================================
		private class ViewListAdapterDataSetObserver : DataSetObserver
		{
			private ViewListAdapter m_aListAdapter;

			/// =======================================================================
			public ViewListAdapterDataSetObserver(ViewListAdapter aListAdapter)
			{
				m_aListAdapter = aListAdapter;
			}

			/// =======================================================================
			public override void OnChanged()
			{
				m_aListAdapter.NotifyDataSetChanged();
			}

			public override void OnInvalidated()
			{
				m_aListAdapter.NotifyDataSetInvalidated();
			}

		}

		/// =========================================================================
		private View _GetContentView(int nPosition, View aView, ViewGroup aParentView)
		{
			bool bIsEnabled = m_aContentAdapter.IsEnabled(nPosition);
			int nItemViewType = m_aContentAdapter.GetItemViewType(nPosition);

			// proceed only if the enclosed list item supports item check functionality
			if (nItemViewType != 0)
			{	// return content view unchanged
				// Other types get the original convert view, so the inner adapter recycles its own
				// views for them.
				return m_aContentAdapter.GetView(nPosition, aView, aParentView);
			}

			// enclosed list item supports item check functionality

			AppCompatImageView aImageView = null;
			View aContentView = null;

			if (aView == null)
			{	// need to create new enclosing list item
				BotCheckableLinearLayout aLinearLayout
					= new BotCheckableLinearLayout(aParentView.Context);
				aLinearLayout.Orientation = Orientation.Horizontal;
				aLinearLayout.SetVerticalGravity(GravityFlags.CenterVertical);

				// The icon gets 16 units of left padding and an 8-unit gap before the content.
				// Both values are scaled by Bot.ScaleDP against the parent's context.
				int nPadding = Bot.ScaleDP(aParentView.Context, 16);
				int nIndent = Bot.ScaleDP(aParentView.Context, 8);
				aImageView = new AppCompatImageView(aParentView.Context);
				aImageView.Id = Android.Resource.Id.Icon;
				// The icon's drawable state follows the enclosing layout, so the indicator can
				// reflect that layout's checked state.
				aImageView.DuplicateParentStateEnabled = true;
				aImageView.SetPadding(nPadding, 0, nIndent, 0);
				aImageView.SetScaleType(ImageView.ScaleType.Center);
				aImageView.LayoutParameters = new LinearLayout.LayoutParams(
						ViewGroup.LayoutParams.WrapContent,
						ViewGroup.LayoutParams.WrapContent);
				// Resolves the theme's single-choice indicator drawable. GetResourceId falls back
				// to 0 when the attribute is not set.
				int nCheckMark = aParentView.Context.Theme.ObtainStyledAttributes(
						new int[] { Android.Resource.Attribute.ListChoiceIndicatorSingle}).
						GetResourceId(0, 0);
				aImageView.SetImageResource(nCheckMark);

				// The Icon and Custom ids given to the two children are how the reuse branch finds
				// them again.
				aContentView = m_aContentAdapter.GetView(nPosition, null, aLinearLayout);
				aContentView.Id = Android.Resource.Id.Custom;

				aLinearLayout.AddView(aImageView);
				aLinearLayout.AddView(aContentView);

				aView = aLinearLayout;
			}
			else
			{	// use existing enclosing list item
				BotCheckableLinearLayout aLinearLayout = (BotCheckableLinearLayout) aView;
				aImageView = (AppCompatImageView) aLinearLayout.FindViewById(Android.Resource.Id.Icon);

				aContentView = aLinearLayout.FindViewById(Android.Resource.Id.Custom);

				View aNewContentView = null;
				// Only a type other than IGNORE lets the inner adapter reuse the old content view.
				// Otherwise it receives null and must build a new one.
				if (nItemViewType != AdapterView.ItemViewTypeIgnore)
				{	// use content view to be recycled
					 aNewContentView = aContentView;
				}

				aNewContentView = m_aContentAdapter.GetView(nPosition, aNewContentView, aLinearLayout);
				// When the inner adapter returns a different view, the old one is removed before
				// the new one is appended. This keeps the order icon first, then content, and the
				// new view takes the Custom id so it can be found next time.
				if (aNewContentView != aContentView)
				{	// replace existing content view with new one
					aNewContentView.Id = Android.Resource.Id.Custom;

					aLinearLayout.RemoveView(aContentView);
					aLinearLayout.AddView(aNewContentView);
				}
			}

			// This cast assumes the parent is a ListView. Outside multiple choice the icon is
			// hidden and the row is forced unchecked, so a recycled row cannot carry an old check
			// mark.
			if (((ListView) aParentView).ChoiceMode == ChoiceMode.Multiple)
			{ aImageView.Visibility = ViewStates.Visible; }
			else
			{ aImageView.Visibility = ViewStates.Gone; ((BotCheckableLinearLayout) aView).Checked = false; }

			return aView;
		}

	}
}
