/*
 * Form panel that lets the user find a bank by typing: once the text reaches
 * BankSearch.MINSEARCHTEXTLENGTH characters, each edit reruns the search and refills the result
 * list, with a note when the result cap is hit. Picking a result submits the form at once, and
 * read-out stores the picked bank in a BankSearchObject. The form is acceptable only while a list
 * entry is selected.
 */
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

using System;

namespace Galvira.BankingForms
{
	public class BankSearchPanel : BankingPanelImpl
	{
		#region Constants

		/// <summary>
		/// Fixes the list height at eight rows, used as both the minimum and the maximum.
		/// </summary>
		private const int	RESULTSVISIBLECOUNT = 8;

		#endregion

		#region Private Fields

		private BankSearch				m_aBankSearch;

		private FormTextComponent		m_aSearchTextComp;
		private FormComponent			m_aMaxResultsInfoComp;

		private FormListBoxComponent	m_aResultListComp;

		#endregion

		#region BankSearchPanel implementation

		public BankSearchPanel(Model aModel, BankSearchMode nSearchMode)
			: base(aModel)
		{
			m_aBankSearch = new BankSearch(aModel.BankInfoService, nSearchMode);
		}

		protected override void OnFormCreate()
		{
			switch (m_aBankSearch.SearchMode)
			{
			case BankSearchMode.BIC:
				FormTitle = Txt.Get("BankSearchPanel_FormTitleBIC");
				break;

			case BankSearchMode.EBICS:
				FormTitle = Txt.Get("BankSearchPanel_FormTitleEBICS");
				break;

			case BankSearchMode.FinTS:
				FormTitle = Txt.Get("BankSearchPanel_FormTitleFinTS");
				break;

			case BankSearchMode.BLZ:
				FormTitle = Txt.Get("BankSearchPanel_FormTitleBLZ");
				break;
			}

			AddSmallText(Txt.Get("BankSearchPanel_InfoText"));

			m_aSearchTextComp = AddTextComponent(
					Txt.Get("BankSearchPanel_SearchTextLabel"),
					FormTextInputMode.Default,
					FormAccessory.None);
			m_aSearchTextComp.TextChanged += SearchTextComp_TextChanged;

			// Starts empty; SearchTextComp_TextChanged fills it when the results are truncated and
			// empties it otherwise.
			m_aMaxResultsInfoComp = AddSmallText(String.Empty);

			m_aResultListComp = AddListBoxComponent(null);
			m_aResultListComp.Flags = FormSelectorComponentFlags.AccessoryNone | FormSelectorComponentFlags.AcceptImmediately;
			m_aResultListComp.MinVisibleItems = RESULTSVISIBLECOUNT;
			m_aResultListComp.MaxVisibleItems = RESULTSVISIBLECOUNT;
			m_aResultListComp.ItemSelected += ResultListComp_ItemSelected;
		}

		protected override void OnFormFillIn(object aObject)
		{
		}

		protected override void OnFormReadOut(object aObject)
		{
			// The form object must be a BankSearchObject; with no selection, BankInfo is set to
			// null.
			BankSearchObject		aBanking = (BankSearchObject)aObject;

			aBanking.BankInfo = (SepaBankInfo)m_aResultListComp.SelectedItem?.Object;
		}

		protected override bool OnFormAcceptable()
		{
			return m_aResultListComp.SelectedIndex >= 0;
		}

		private void SearchTextComp_TextChanged(object sender, EventArgs e)
		{
			string						sText = m_aSearchTextComp.Text;

			// Shorter text does not trigger a search and leaves the previous results and note in
			// place. The default-bank list is never requested here, because the text reaching
			// Search is never empty.
			if (sText != null && sText.Length >= BankSearch.MINSEARCHTEXTLENGTH)
			{
				m_aBankSearch.Search(sText, false);

				int							iSelect;

				// No bank is passed for preselection, so iSelect comes back as -1 here.
				FormSelectorItem[]			vItems = m_aBankSearch.CreateItems(null, out iSelect);

				m_aResultListComp.Items = vItems;

				if (m_aBankSearch.TruncatedResults)
				{
					m_aMaxResultsInfoComp.Label = Txt.Format("BankSearchPanel_MaxResultsText",
							BankSearch.MAXRESULTS);
				}
				else
				{
					m_aMaxResultsInfoComp.Label = String.Empty;
				}
			}
		}

		private void ResultListComp_ItemSelected(object sender, FormSelectorIndexEventArgs e)
		{
			FormSubmit();
		}

		#endregion
	}
}
