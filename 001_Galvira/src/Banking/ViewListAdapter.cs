/*
 * Wraps a content adapter to add one leading row and an optional checkmark on each content row. In
 * multiple choice mode the first row is a Select All item, and every content row shows a checkbox
 * image that follows the ListView's checked state; otherwise the first row is a plus item when
 * plus text is set. The content adapter's view types are kept, and two types are appended for the
 * special rows. A nested observer forwards the content adapter's change notifications so the
 * wrapper redraws too. Positions are shifted by GetContentOffset before they reach the content
 * adapter, and the parent passed to GetView must be a ListView.
 */
using System;

using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.Forms;

namespace Galvira.Banking
{
	/// <summary>
	/// ViewListAdapter.
	/// </summary>
	internal class ViewListAdapter : BaseAdapter
	{
		// ========================================
		// public
		#region Construction

		public ViewListAdapter(Context aContext, BaseAdapter aContentAdapter, string sPlusItemText = null)
		{
			m_aContentAdapter = aContentAdapter;
			m_sPlusItemText = sPlusItemText;
			m_nMode = ChoiceMode.None;

			// Determine the maximum number of item types.
			m_nViewTypeCount = m_aContentAdapter.ViewTypeCount;
			// A content adapter reporting zero view types is treated as having one, so the
			// appended types never collide with type 0.
			if (m_nViewTypeCount < 1)
			{
				m_nViewTypeCount = 1;
			}
			// Example: a content adapter with 2 view types keeps 0 and 1, Select All gets 2, plus
			// gets 3, and ViewTypeCount becomes 4.
			m_nViewTypeSelectAll = m_nViewTypeCount++;
			m_nViewTypePlus = m_nViewTypeCount++;

			// Observe changes of content adapter.
			m_aContentAdapter.RegisterDataSetObserver(new ViewListAdapterDataSetObserver(this));

			// Create layout parameters for checkmark.
			int nCheckMarkMargin = Bot.ScaleSP(aContext, 6);

			// This one layout params instance, with equal margins on all sides, is shared by every
			// checkmark image this adapter creates.
			m_aCheckMarkLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			m_aCheckMarkLayoutParams.SetMargins(nCheckMarkMargin, nCheckMarkMargin, nCheckMarkMargin, nCheckMarkMargin);
		}


		public ChoiceMode ChoiceMode
		{
			get
			{
				return m_nMode;
			}
			set
			{
				// Setting the same mode does nothing; a change redraws the list because it
				// switches the leading row and the checkmark visibility.
				if (value != m_nMode)
				{
					m_nMode = value;
					this.NotifyDataSetChanged();
				}
			}
		}


		public string PlusItemText
		{
			get
			{
				return m_sPlusItemText;
			}
			set
			{
				if (value != m_sPlusItemText)
				{
					m_sPlusItemText = value;

					// Item not shown in multiple choice mode.
					if (m_nMode != ChoiceMode.Multiple)
					{
						NotifyDataSetChanged();
					}
				}
			}
		}


		internal int GetContentOffset()
		{
			// There is one leading row in multiple choice mode (Select All) or when plus text is
			// set (plus item); the two never appear together, so the offset is 0 or 1. Example: in
			// multiple choice mode list position 3 is content position 2.
			if (m_nMode != ChoiceMode.Multiple && m_sPlusItemText == null)
			{
				return 0;
			}
			else
			{
				return 1;
			}
		}


		public override int Count
		{
			get
			{
				return GetContentOffset() + m_aContentAdapter.Count;
			}
		}


		public override bool HasStableIds
		{
			get
			{
				return m_aContentAdapter.HasStableIds;
			}
		}


		public override int ViewTypeCount
		{
			get
			{
				return m_nViewTypeCount;
			}
		}


		public override bool AreAllItemsEnabled()
		{
			// Returning false makes the list consult IsEnabled for each position.
			return false;
		}


		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}


		public override long GetItemId(int nPosition)
		{
			// The leading row and out-of-range positions get id 0; content rows keep the content
			// adapter's ids.
			int nContentPosition = nPosition - GetContentOffset();
			if (nContentPosition >= 0 && nContentPosition < m_aContentAdapter.Count)
			{
				return m_aContentAdapter.GetItemId(nContentPosition);
			}
			else
			{
				return 0;
			}
		}


		/// <summary>
		/// Checks for the Select All row, then the plus row, stepping the position past each
		/// leading row that is shown, so the final lookup uses a content position.
		/// </summary>
		public override int GetItemViewType(int nPosition)
		{
			// Select all item ?
			if (_ShowSelectAllItem() == true)
			{
				if (nPosition == 0)
				{
					return m_nViewTypeSelectAll;
				}
				nPosition -= 1;
			}

			// Plus item ?
			if (_ShowPlusItem() == true)
			{
				if (nPosition == 0)
				{
					return m_nViewTypePlus;
				}
				nPosition -= 1;
			}

			// Get view type of content adapter.
			int nViewType = m_aContentAdapter.GetItemViewType(nPosition);

			// An ignored item view type is mapped to the first view type.
			if (nViewType == AdapterView.ItemViewTypeIgnore)
			{
				nViewType = 0;
			}

			return nViewType;
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			int nViewType = GetItemViewType(nPosition);
			
			if (nViewType == m_nViewTypeSelectAll)
			{
				aConvertView = _GetSelectAllView(nPosition, aConvertView, aParentView);
			}
			else if (nViewType == m_nViewTypePlus)
			{
				aConvertView = _GetPlusView(nPosition, aConvertView, aParentView);
			}
			else
			{
				aConvertView = _GetContentView(nPosition, aConvertView, aParentView);
			}

			return aConvertView;
		}


		public override bool IsEnabled(int nPosition)
		{
			int nContentPosition = nPosition - GetContentOffset();
			// The leading row is always enabled; positions past the content are disabled.
			if (nContentPosition < 0)
			{
				return true;
			}
			if (nContentPosition >= m_aContentAdapter.Count)
			{
				return false;
			}
			else
			{
				return m_aContentAdapter.IsEnabled(nContentPosition);
			}
		}
		#endregion

		// ========================================
		// private

		private bool _ShowSelectAllItem()
		{
			return m_nMode == ChoiceMode.Multiple;
		}

		private bool _ShowPlusItem()
		{
			return m_nMode != ChoiceMode.Multiple && m_sPlusItemText != null;
		}


		private View _GetPlusView(int nPosition, View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				// Built once per recycled view: a row 48 dp high with a square plus icon followed
				// by text that fills the remaining width.
				int nItemHeight = Bot.ScaleDP(aParentView.Context, 48);

				LinearLayout aItemLayout = new LinearLayout(aParentView.Context);
				aItemLayout.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent,
						nItemHeight);
				aItemLayout.Orientation = Orientation.Horizontal;
				aItemLayout.SetBackgroundColor(aParentView.Resources.GetColor(Resource.Color.ViewListItemGroupBackground));

				// Layout parameters.
				LinearLayout.LayoutParams aLayoutParams = null;

				// Plus icon.
				ImageView aPlusImageView = new ImageView(aParentView.Context);
				aLayoutParams = new LinearLayout.LayoutParams(nItemHeight, nItemHeight);
				aPlusImageView.LayoutParameters = aLayoutParams;
				aPlusImageView.SetScaleType(ImageView.ScaleType.Center);
				aPlusImageView.SetImageResource(Resource.Drawable.wdlg_plus_black);

				// Plus text.
				TextView aPlusTextView = new TextView(aParentView.Context);
				aLayoutParams = new LinearLayout.LayoutParams(0, nItemHeight);
				aLayoutParams.Weight = 1;
				aPlusTextView.LayoutParameters = aLayoutParams;
				aPlusTextView.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				aPlusTextView.SetTextColor(aParentView.Resources.GetColor(Resource.Color.ViewListItemGroupText));
				aPlusTextView.TextSize = 18;
				aPlusTextView.Text = m_sPlusItemText;


				// Add views.
				aItemLayout.AddView(aPlusImageView);
				aItemLayout.AddView(aPlusTextView);

				// After this block the text is set again on every call, so a reused row shows the
				// current PlusItemText; that update reads child 1, which is the text view added
				// second.
				aView = aItemLayout;
			}

			((TextView)((ViewGroup)aView).GetChildAt(1)).Text = m_sPlusItemText;

			return aView;
		}


		private View _GetSelectAllView(int nPosition, View aView, ViewGroup aParentView)
		{
			ImageView aCheckImageView = null;

			if (aView == null)
			{
				int nItemHeight = Bot.ScaleDP(aParentView.Context, 48);

				LinearLayout aItemLayout = new LinearLayout(aParentView.Context);
				aItemLayout.LayoutParameters = new AbsListView.LayoutParams(ViewGroup.LayoutParams.MatchParent,
						nItemHeight);
				aItemLayout.Orientation = Orientation.Horizontal;
				aItemLayout.SetBackgroundColor(aParentView.Resources.GetColor(Resource.Color.ViewListItemGroupBackground));

				// Layout parameters.
				LinearLayout.LayoutParams aLayoutParams = null;

				// Check image.
				int nMargin = Bot.ScaleSP(aParentView.Context, 6);
				aLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
				aLayoutParams.SetMargins(nMargin, Bot.ScaleSP(aParentView.Context, 13), Bot.ScaleSP(aParentView.Context, 10), nMargin);

				aCheckImageView = new ImageView(aParentView.Context);
				// The Checkbox id lets the lookup below find the image again in both new and
				// recycled rows.
				aCheckImageView.Id = Android.Resource.Id.Checkbox;
				aCheckImageView.LayoutParameters = aLayoutParams;
				aCheckImageView.SetScaleType(ImageView.ScaleType.Center);

				// Select all text.
				TextView aAllTextView = new TextView(aParentView.Context);
				aLayoutParams = new LinearLayout.LayoutParams(0, nItemHeight);
				aLayoutParams.Weight = 1;
				aAllTextView.LayoutParameters = aLayoutParams;
				aAllTextView.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;
				aAllTextView.SetTextColor(aParentView.Resources.GetColor(Resource.Color.ViewListItemGroupText));
				aAllTextView.TextSize =  18;
				aAllTextView.Text = aParentView.Context.GetString(Resource.String.SelectAll);


				// Add views.
				aItemLayout.AddView(aCheckImageView);
				aItemLayout.AddView(aAllTextView);

				aView = aItemLayout;
			}

			aCheckImageView = (ImageView)aView.FindViewById(Android.Resource.Id.Checkbox);
			if (aCheckImageView != null)
			{
				// The parent is cast to ListView to read the checked state at this row's position,
				// so Select All appears checked when the list marks that position checked.
				ListView aListView = (ListView)aParentView;
				aCheckImageView.SetImageResource(aListView.IsItemChecked(nPosition)
						? Android.Resource.Drawable.CheckboxOnBackground : Android.Resource.Drawable.CheckboxOffBackground);
			}

			return aView;
		}


		private View _GetContentView(int nPosition, View aView, ViewGroup aParentView)
		{
			int nContentPosition = nPosition - GetContentOffset();

			bool fIsEnabled = m_aContentAdapter.IsEnabled(nContentPosition);

			int nItemViewType = m_aContentAdapter.GetItemViewType(nContentPosition);
			// Disabled content rows that have a real view type are returned unwrapped, without a
			// checkmark.
			if (fIsEnabled == false && nItemViewType != AdapterView.ItemViewTypeIgnore)
			{
				return m_aContentAdapter.GetView(nContentPosition, aView, aParentView);
			}

			ImageView aCheckImageView = null;
			View aContentView = null;

			// A recycled view is reused only if it is a wrapper built below: a LinearLayout
			// holding a Checkbox ImageView and a Content child. Unwrapped rows from the disabled
			// path and other row types fail this test, and a new wrapper is built.
			if (aView != null && (!(aView is LinearLayout) || !(aView.FindViewById(Android.Resource.Id.Checkbox) is ImageView)
					|| aView.FindViewById(Android.Resource.Id.Content) == null))
			{
				aView = null;
			}

			if (aView == null)
			{
				LinearLayout aLayout = new LinearLayout(aParentView.Context);
				aLayout.Orientation = Orientation.Horizontal;

				// Check image.
				aCheckImageView = new ImageView(aParentView.Context);
				aCheckImageView.Id = Android.Resource.Id.Checkbox;
				aCheckImageView.SetScaleType(ImageView.ScaleType.Center);
				aCheckImageView.LayoutParameters = m_aCheckMarkLayoutParams;

				// Content view.
				aContentView = m_aContentAdapter.GetView(nContentPosition, null, aLayout);
				// The Content id lets the recycle test and the else branch find this child later.
				aContentView.Id = Android.Resource.Id.Content;

				aLayout.AddView(aCheckImageView);
				aLayout.AddView(aContentView);
				aView = aLayout;
			}
			else
			{
				LinearLayout aLayout = (LinearLayout)aView;
				aCheckImageView = (ImageView)aLayout.FindViewById(Android.Resource.Id.Checkbox);
				aContentView = aLayout.FindViewById(Android.Resource.Id.Content);

				View aContentConvertView = null;
				// A content row of the ignored view type never gets its old view back for
				// recycling, so the content adapter builds a fresh one.
				if (nItemViewType != AdapterView.ItemViewTypeIgnore)
				{
					aContentConvertView = aContentView;
				}

				View aContentView2 = m_aContentAdapter.GetView(nContentPosition, aContentConvertView, aLayout);
				// If the content adapter returned a different view, it replaces the old content
				// child, and the checkmark stays first in the layout.
				if (aContentView != aContentView2)
				{
					aContentView2.Id = Android.Resource.Id.Content;
					aLayout.RemoveView(aContentView);
					aLayout.AddView(aContentView2);
				}
			}

			// The checkmark takes space only in multiple choice mode; its image follows the list's
			// checked state at the full list position, not the content position.
			aCheckImageView.Visibility = m_nMode == ChoiceMode.Multiple ? ViewStates.Visible : ViewStates.Gone;

			ListView aListView = (ListView)aParentView;
			aCheckImageView.SetImageResource(aListView.IsItemChecked(nPosition)
				? Android.Resource.Drawable.CheckboxOnBackground : Android.Resource.Drawable.CheckboxOffBackground);

			return aView;
		}


		#region Members
		/// <summary>
		/// The wrapped adapter; its count, ids, enabled state and views are always reached with
		/// content positions.
		/// </summary>
		private BaseAdapter m_aContentAdapter;
		private string m_sPlusItemText;
		private ChoiceMode m_nMode;

		// Item view type management.
		private int m_nViewTypeSelectAll;
		private int m_nViewTypePlus;
		private int m_nViewTypeCount;

		// View framework.
		private LinearLayout.LayoutParams m_aCheckMarkLayoutParams;
		#endregion


		#region ViewListAdapterDataSetObserver class
		// ========================================
		// ViewListAdapterDataSetObserver class
		private class ViewListAdapterDataSetObserver : DataSetObserver
		{
			// ================================
			// public
			#region Construction
			public ViewListAdapterDataSetObserver(ViewListAdapter aListAdapter)
			{
				m_aListAdapter = aListAdapter;
			}
			#endregion

			// ================================
			// DataSetObserver

			public override void OnChanged()
			{
				// Content changes are forwarded so that lists bound to the wrapper redraw.
				m_aListAdapter.NotifyDataSetChanged();
			}

			public override void OnInvalidated()
			{
				m_aListAdapter.NotifyDataSetInvalidated();
			}

			// ================================
			// persiste
			#region Members
			private ViewListAdapter m_aListAdapter;
			#endregion
		}
		#endregion
	}
}
