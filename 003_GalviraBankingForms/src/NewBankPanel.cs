/*
 * Lets the user search the bank directory and pick one result. Each user edit re-runs BankSearch
 * and rebuilds the list, and choosing an item submits the form at once. Fill-in restores the
 * wizard's last search text and reselects its saved bank. Read-out stores the search text and the
 * selected bank, plus the bank's country and bank code when one is chosen. The search mode passed
 * to the constructor sets the field label and whether EBICS products are searched.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Base form for panel to select a bank from the bank directory.
	/// The attached BankSearch object searches the directory for
	/// the user's search string.
	/// </summary>
	internal class NewBankPanel : BankingPanelImpl
	{
		public NewBankPanel(Model aModel, BankSearchMode nSearchMode)
			: base(aModel)
		{
			m_aBankSearch = new BankSearch(aModel.BankInfoService, nSearchMode);
		}


		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				return FormWizardButton.AddButton;
			}
		}


		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("NewBankPanel_BankSearchHeader"));
			AddSmallText(Txt.Get("NewBankPanel_InfoText"));
			m_aSearchTextComp = AddTextComponent(string.Empty);
			// Enter submits the form, and focusing the field selects its text for quick retyping.
			m_aSearchTextComp.SubmitOnEnter = true;
			m_aSearchTextComp.SelectAllWhenFocused = true;
			m_aSearchTextComp.TextChanged += SearchTextComp_TextChanged;

			AddHeader(Txt.Get("NewBankPanel_BankSelectHeader"));
			m_aMaxResultsInfoComp = AddSmallText(Txt.Get("NewBankPanel_MaxResultsText"));
			// This notice is hidden until _Refill finds that the search results were truncated.
			m_aMaxResultsInfoComp.Visible = false;
			m_aResultListComp = AddListBoxComponent(null);
			m_aResultListComp.Flags = FormSelectorComponentFlags.LineTwo;
			m_aResultListComp.ItemSelected += ResultListComp_ItemSelected;

			switch (m_aBankSearch.SearchMode)
			{
				case BankSearchMode.BIC:
				case BankSearchMode.BLZ:
					m_aSearchTextComp.Label = Txt.Get("NewBankPanel_SearchTextLabel");
					break;

				case BankSearchMode.EBICS:
					m_aSearchTextComp.Label = Txt.Get("NewBankPanel_SearchTextEBICSLabel");
					break;

				case BankSearchMode.FinTS:
					m_aSearchTextComp.Label = Txt.Get("NewBankPanel_SearchTextFinTSLabel");
					break;
			}
		}


		protected override void OnFormFillIn(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			string sSearchText = aWizard.BankSearchText;

			m_aSearchTextComp.Text = sSearchText;
			_Refill(sSearchText, aWizard.BankInfo);
		}


		protected override void OnFormReadOut(object aObject)
		{
			NewWizard aWizard = (NewWizard)aObject;
			aWizard.BankSearchText = m_aSearchTextComp.Text;
			// With nothing selected, ?. yields null, so BankInfo is cleared while CountryCode and
			// BankCode keep their earlier values.
			SepaBankInfo aBankInfo = (SepaBankInfo)m_aResultListComp.SelectedItem?.Object;
			aWizard.BankInfo = aBankInfo;
			if (aBankInfo != null)
			{
				aWizard.CountryCode = aBankInfo.CountryCode;
				aWizard.BankCode = aBankInfo.BankCode;
			}
		}


		private void SearchTextComp_TextChanged(object sender, EventArgs e)
		{
			// The guard keeps text set during fill-in from triggering a second refill without the
			// saved bank to reselect.
			if (!FormFillingIn)
			{
				_Refill(m_aSearchTextComp.Text, null);
				// A search with exactly one hit selects it automatically, for example when the
				// text matches a single bank.
				if (m_aBankSearch.Count == 1)
				{
					m_aResultListComp.SelectedIndex = 0;
				}
			}
		}


		private void ResultListComp_ItemSelected(object sender, FormSelectorIndexEventArgs e)
		{
			// Choosing a list item submits the page immediately.
			FormSubmit();
		}


		private void _Refill(string sSearchText, SepaBankInfo aSelectBankInfo)
		{
			bool bSearchEbicsProduct = m_aBankSearch.SearchMode == BankSearchMode.EBICS;
			m_aBankSearch.Search(sSearchText, bSearchEbicsProduct);
			int nSelectedIndex;
			// CreateItems reports the index of aSelectBankInfo in the new list. A negative index
			// (bank absent or null) leaves the selection untouched.
			m_aResultListComp.Items = m_aBankSearch.CreateItems(aSelectBankInfo, out nSelectedIndex);
			if (nSelectedIndex >= 0)
			{
				m_aResultListComp.SelectedIndex = nSelectedIndex;
			}
			m_aMaxResultsInfoComp.Visible = m_aBankSearch.TruncatedResults;
		}


		private FormTextComponent m_aSearchTextComp;

		private FormComponent m_aMaxResultsInfoComp;

		private FormListBoxComponent m_aResultListComp;

		private BankSearch m_aBankSearch;
	}
}
