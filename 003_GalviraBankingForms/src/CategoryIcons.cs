using System;
using System.Collections.Generic;
using Android.Graphics;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// The icons a category can be given: the images of the category image archive.
	/// </summary>
	public static class CategoryIcons
	{
		private static CategoryIcon[] g_vAllIcons;

		public static CategoryIcon[] AllIcons
		{
			get
			{
				if (g_vAllIcons == null)
				{
					List<CategoryIcon> vIcons = new List<CategoryIcon>();
					ImageLibraryImpl aLibrary = new ImageLibraryImpl(ImageLibrary<Bitmap>.FILENAME_CATEGORYIMAGES, Android.App.Application.Context);
					foreach (string sIconName in aLibrary.GetImageNames())
					{
						vIcons.Add(new CategoryIcon(sIconName, sIconName, null));
					}
					aLibrary.Close();
					g_vAllIcons = vIcons.ToArray();
				}
				return g_vAllIcons;
			}
		}
	}

	/// <summary>
	/// The keywords of a category (see Category.Match): each once, at most a given number, in
	/// the form the category stores them.
	/// </summary>
	public class CategoryRules
	{
		private List<string> m_vsKeywords = new List<string>();

		public CategoryRules(string sRules, int nMaxRules)
		{
			if (String.IsNullOrEmpty(sRules))
				return;
			foreach (string sKeyword in sRules.Split(new char[] { ' ', ',', ';', '|', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				if (m_vsKeywords.Count >= nMaxRules)
					break;
				if (!m_vsKeywords.Exists(s => String.Equals(s, sKeyword, StringComparison.OrdinalIgnoreCase)))
					m_vsKeywords.Add(sKeyword);
			}
		}

		public override string ToString()
		{
			return String.Join(" ", m_vsKeywords);
		}
	}
}
