using System;
using System.Collections.Generic;
using Android.Content;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/// <summary>
	/// Lets the user pick a category: the suggested category, the pseudo categories asked for and
	/// the model's categories, the current one checked. CategorySelected tells the full name picked.
	/// </summary>
	internal sealed class CategoryPickerDialog
	{
		private Context m_aContext;
		private Categories m_vCategories;
		private string m_sSuggestedCategory;
		private PseudoCategories m_nPseudoCategories;

		public event EventHandler<CategorySelectedEventArgs> CategorySelected;

		public CategoryPickerDialog(Context aContext, Categories vCategories, string sSuggestedCategory,
			PseudoCategories nPseudoCategories)
		{
			m_aContext = aContext;
			m_vCategories = vCategories;
			m_sSuggestedCategory = sSuggestedCategory;
			m_nPseudoCategories = nPseudoCategories;
		}

		/// <summary>
		/// Shows the list; the list is taken again each time, so it holds categories added since.
		/// </summary>
		public void ShowPicker(string sCategoryFullName)
		{
			CategoryList vList = m_vCategories.GetCategories(m_nPseudoCategories, null, true);
			List<string> vsNames = new List<string>();
			if (!String.IsNullOrEmpty(m_sSuggestedCategory) && vList.FindCategory(m_sSuggestedCategory) < 0)
				vsNames.Add(m_sSuggestedCategory);
			foreach (Category aCategory in vList)
				vsNames.Add(aCategory.FullName);

			AndroidX.AppCompat.App.AlertDialog aDialog = null;
			aDialog = BotDialogs.CreateAlert(m_aContext)
				.SetSingleChoiceItems(vsNames.ToArray(), vsNames.IndexOf(sCategoryFullName), (sender, e) => {
					aDialog.Dismiss();
					if (CategorySelected != null)
						CategorySelected(this, new CategorySelectedEventArgs(vsNames[e.Which]));
				})
				.Create();
			aDialog.SetCanceledOnTouchOutside(true);
			aDialog.Show();
		}
	}

	internal sealed class CategorySelectedEventArgs : EventArgs
	{
		public CategorySelectedEventArgs(string sCategoryFullName)
		{
			CategoryFullName = sCategoryFullName;
		}

		public string CategoryFullName { get; private set; }
	}
}
