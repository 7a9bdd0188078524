/*
 * List adapter for a category tree that lists only expanded branches. It keeps the full list and
 * the visible list from GetExpanded, and every position refers to the visible list. Each click on
 * an expander toggles that category and rebuilds the visible list. Rows are indented by depth, can
 * highlight one category by full name, and show icon, name, description and an expand or collapse
 * icon.
 */
using System;

using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class CategoryListAdapter : BaseAdapter
	{
		/// <summary>
		/// The visible list must be rebuilt through _Refresh whenever the full list or any
		/// expansion state changes, or positions go stale.
		/// </summary>
		private CategoryList
			m_vCategories,
			m_vVisibleCategories;

		private CategoryIconSource
			m_aCategoryIconSource;

		private string
			m_sHighlightCategoryFullName;

		public CategoryListAdapter(CategoryList vCategories, CategoryIconSource aCategoryIconSource, string sHighlightCategoryFullName = null)
		{
			m_vCategories = vCategories;
			m_aCategoryIconSource = aCategoryIconSource;
			m_sHighlightCategoryFullName = sHighlightCategoryFullName;
			m_vVisibleCategories = m_vCategories.GetExpanded();
		}

		public void SetCategories(CategoryList vCategories)
		{
			m_vCategories = vCategories;
			_Refresh();
		}

		public Category GetCategoryAt(int nPosition)
		{
			if (nPosition >= 0 && nPosition < m_vVisibleCategories.Count)
			{
				return m_vVisibleCategories[nPosition];
			}
			return null;
		}

		public int GetCategoryPosition(string sCategoryFullName)
		{
			return m_vVisibleCategories.FindCategory(sCategoryFullName);
		}

		public CategoryList GetChildCategories(Category aCategory)
		{
			return m_vVisibleCategories.GetChildCategories(aCategory);
		}

		public bool HasChildCategories(Category aCategory)
		{
			return m_vVisibleCategories.HasChildCategories(aCategory);
		}

		public override int Count
		{
			get
			{
				return m_vVisibleCategories.Count;
			}
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return new Java.Lang.Long(GetItemId(nPosition));
		}

		/// <summary>
		/// Row ids are category OIDs, and out-of-range positions give -1; HasStableIds relies on
		/// each OID staying with its category.
		/// </summary>
		public override long GetItemId(int nPosition)
		{
			Category aCategory = GetCategoryAt(nPosition);
			return (aCategory != null) ? aCategory.OID : -1;
		}

		public override bool HasStableIds
		{
			get
			{
				return true;
			}
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			ImageView aExpanderView = null;
			// The click handler is attached only when a row is inflated, and recycled rows keep
			// it, so each view is hooked once.
			if (aConvertView == null)
			{
				aConvertView = Bot.Inflate(aParentView, Resource.Layout.categories_listitem);
				// Set up expander image click handling
				aExpanderView = aConvertView.FindViewById<ImageView>(Resource.Id.expander);
				if (aExpanderView != null)
				{
					aExpanderView.Clickable = true;
					aExpanderView.Focusable = false;
					aExpanderView.Click += ExpanderView_Click;
				}
			}
			Category aCategory = GetCategoryAt(nPosition);
			if (aCategory == null)
			{
				return aConvertView;
			}

			// Indent
			int nIndent = Bot.ScaleDP(aParentView.Context, 36) * aCategory.ParentCount;
			aConvertView.SetPadding(nIndent, 0, 0, 0);

			// Highlight
			if (m_sHighlightCategoryFullName != null)
			{
				bool fHighlightCat = m_sHighlightCategoryFullName == aCategory.FullName;
				aConvertView.SetBackgroundColor((fHighlightCat) ?
					BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorBackgroundSelected) : Color.Transparent);
			}
			// Icon
			AppCompatImageView aImageView = aConvertView.FindViewById<AppCompatImageView>(Android.Resource.Id.Icon);
			if (aImageView != null && m_aCategoryIconSource != null)
			{
				Drawable aIconDrawable = m_aCategoryIconSource.GetIcon(aCategory.EffectiveIconName);
				aImageView.SetImageDrawable(aIconDrawable);
			}
			// Icon Label
			TextView aTextView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (aTextView != null)
			{
				aTextView.Text = aCategory.Name;
			}
			// Category Description
			TextView aSummaryView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text2);
			if (aSummaryView != null)
			{
				aSummaryView.Text = aCategory.Description;
			}
			// Expander icon
			if (aExpanderView == null)
			{
				aExpanderView = aConvertView.FindViewById<ImageView>(Resource.Id.expander);
			}
			if (aExpanderView != null)
			{
				// The tag holds the current position because rows are recycled; the click handler
				// reads it to find the category.
				aExpanderView.Tag = new Java.Lang.Integer(nPosition);
				Drawable aExpanderDrawable = null;
				// Children are checked in the full list, so collapsed parents still show an
				// expander.
				if (m_vCategories.HasChildCategories(aCategory))
				{
					aExpanderDrawable = BotTheme.CreateIconDrawable(aExpanderView.Context,
						aCategory.IsExpanded ? Resource.Drawable.ic_expand_less : Resource.Drawable.ic_expand_more);
				}
				aExpanderView.SetImageDrawable(aExpanderDrawable);
			}
			return aConvertView;
		}

		private void ExpanderView_Click(Object aSender, EventArgs e)
		{
			ImageView aExpanderView = (aSender as ImageView);
			if (aExpanderView != null)
			{
				Java.Lang.Integer aTag = (aExpanderView.Tag as Java.Lang.Integer);
				if (aTag != null)
				{
					Category aCategory = GetCategoryAt(aTag.IntValue());
					if (aCategory != null)
					{
						aCategory.ToggleExpanded();
						// Rebuilding the visible list shifts the positions of every row below this
						// one.
						_Refresh();
					}
				}
			}
		}

		private void _Refresh()
		{
			m_vVisibleCategories = m_vCategories.GetExpanded();
			NotifyDataSetChanged();
		}

	}
}
