/*
 * Shows categories as a list in an alert dialog through CategoryListAdapter. It highlights and
 * scrolls to the category whose full name is passed in. Tapping a row calls the handler with a
 * null sender and that category, and an optional title adds the magic icon.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using AndroidX.AppCompat.Widget;
using AndroidX.AppCompat.App;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public static class CategoryPickerDialog
	{
		static public void Show(Context aParentContext, CategoryList vCats,
			CategoryIconSource aCategoryIconSource, string sSelectedCategoryFullName,
			EventHandler<CategorySelectedEventArgs> fnCategorySelected, string sMagicTitle = null)
		{
			AlertDialog.Builder aBuilder = BotDialogs.CreateAlert(aParentContext);
			if (sMagicTitle != null)
			{
				// "Magic Category"
				aBuilder.SetTitle(sMagicTitle);
				aBuilder.SetIcon(BotTheme.CreateIconDrawable(aParentContext, Resource.Drawable.ic_magic));

			}
			string sHighlightCategoryFullName = null;
			// The stored FullName of the match is what the adapter compares against to highlight a
			// row.
			int nCategoryPosition = vCats.FindCategory(sSelectedCategoryFullName);
			if (nCategoryPosition >= 0)
			{
				Category aHighlightCategory = vCats[nCategoryPosition];
				if (aHighlightCategory != null)
				{
					sHighlightCategoryFullName = aHighlightCategory.FullName;
				}
			}
			CategoryListAdapter aAdapter = new CategoryListAdapter(vCats,
				aCategoryIconSource, sHighlightCategoryFullName);

			aBuilder.SetAdapter(aAdapter, (aSender, e) => {
				Category aCategory = aAdapter.GetCategoryAt(e.Which);
				if (aCategory != null && fnCategorySelected != null)
				{
					fnCategorySelected(null, new CategorySelectedEventArgs(aCategory));
				}
			});
			AlertDialog aDialog = aBuilder.Create();
			aDialog.SetCanceledOnTouchOutside(true);

			// Position in the visible list; a category hidden under a collapsed parent gets no
			// scroll.
			int nStartPosition = aAdapter.GetCategoryPosition(sSelectedCategoryFullName);

			// Scroll to highlighted category
			if (nStartPosition != -1)
			{
				int nScrollMargin = Bot.ScaleDP(aParentContext, 24);
				// Once the dialog is shown, the row is placed 24 dp below the list's top.
				aDialog.ShowEvent += (a, e) => {
					aDialog.ListView.SetSelectionFromTop(nStartPosition, nScrollMargin);
				};
			}
			aDialog.Show();
		}

	}

	public class CategorySelectedEventArgs : EventArgs
	{
		private Category
			m_aCategory;

		internal CategorySelectedEventArgs(Category aCategory)
		{
			m_aCategory = aCategory;
		}

		public Category Category
		{
			get { return m_aCategory; }
		}

	}

}
