/*
 * Shows the payments that match the text in a search field and lets the user act on several
 * checked payments at once. A refresh trims the field's text, asks the model to search and
 * reverses the results. It then hands them to a new ViewSearchListAdapter, which also maps list
 * positions back to objects for clicks and lookups. Checking items updates a selection bar (a
 * count and a EUR total) and turns the toolbar buttons on or off. Those buttons delete, flag, mark
 * OK, recategorise or print the checked objects. OnSetup attaches the five toolbar handlers and
 * OnTeardown detaches them, so the two methods must stay paired.
 */
using System;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Print;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Printing;

namespace Galvira.Banking
{
	internal sealed class ViewSearch : ViewBase
	{
		private Model				m_aModel;
		private ViewSearchListAdapter m_aAdapter;

		private TextView			m_aNumberOfElementsTextView;
		private TextView			m_aCheckedAmountTextView;
		private EditText			m_aSearchEditText;
		private ImageButton			m_aDeleteImageButton;
		private ImageButton			m_aCheckImageButton;
		private ImageButton			m_aFlagImageButton;
		private ImageButton			m_aCategoryImageButton;
		private ImageButton			m_aPrintImageButton;

		//
		// Constructor
		//

		internal ViewSearch(MainActivity aMainActivity) : base(aMainActivity, ViewID.SearchResult, Resource.Layout.SearchResult)
		{
			m_aModel = aMainActivity.Model;
		}

		//
		// ViewBase
		//

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// Search field
			
			m_aSearchEditText = (EditText) aViewLayout.FindViewById(Resource.Id.SearchResult_Search);
			// The keyboard's editor action and the search button both call Refresh(true), and no
			// handler watches the text as it is typed, so a search runs only when the user asks
			// for one.
			m_aSearchEditText.EditorAction += delegate(object sender, TextView.EditorActionEventArgs e) 
			{
				Refresh(true);
			};

			ImageButton aSearchResult_DoSearch = (ImageButton) aViewLayout.FindViewById(Resource.Id.SearchResult_DoSearch);

			aSearchResult_DoSearch.Click += delegate(object sender, EventArgs e)
			{
				Refresh(true);
			};

			// Selection Bar

			m_aNumberOfElementsTextView = (TextView) aViewLayout.FindViewById(Resource.Id.SelectionBar_SelectionCount);
			m_aCheckedAmountTextView    = (TextView) aViewLayout.FindViewById(Resource.Id.SelectionBar_TotalAmount);

			// Context Toolbar

			m_aDeleteImageButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.SearchResult_DeletePaymts);
			m_aDeleteImageButton.Click += new EventHandler(DeleteImageButton_Click);

			m_aCheckImageButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.SearchResult_CheckPaymts);
			m_aCheckImageButton.Click += new EventHandler(CheckImageButton_Click);

			m_aFlagImageButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.SearchResult_FlagPaymts);
			m_aFlagImageButton.Click += new EventHandler(FlagImageButton_Click);

			m_aCategoryImageButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.SearchResult_CategoryPaymts);
			m_aCategoryImageButton.Click += new EventHandler(CategoryImageButton_Click);

			m_aPrintImageButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.SearchResult_PrintPaymts);
			m_aPrintImageButton.Click += new EventHandler(PrintImageButton_Click);
		}

		protected override void OnShown()
		{
			Bot.RequestFocus(MainActivity, m_aSearchEditText);
		}

		protected override void OnTeardown()
		{
			m_aAdapter = null;

			m_aNumberOfElementsTextView = null;
			m_aCheckedAmountTextView = null;

			// Each removal builds a new delegate for the same instance method, and delegate
			// equality compares target and method, so this detaches the handler that OnSetup
			// attached.
			m_aDeleteImageButton.Click -= new EventHandler(DeleteImageButton_Click);
			m_aDeleteImageButton = null;

			m_aCheckImageButton.Click -= new EventHandler(CheckImageButton_Click);
			m_aCheckImageButton = null;

			m_aFlagImageButton.Click -= new EventHandler(FlagImageButton_Click);
			m_aFlagImageButton = null;

			m_aCategoryImageButton.Click -= new EventHandler(CategoryImageButton_Click);
			m_aCategoryImageButton = null;

			m_aPrintImageButton.Click -= new EventHandler(PrintImageButton_Click);
			m_aPrintImageButton = null;
		}			
		
		protected override void OnRefresh(bool fFullRefresh)
		{
			ModelObjectList vFound = new ModelObjectList();

			// When Model.Trim yields null, the search is skipped and the adapter is built over an
			// empty list, so the view clears instead of keeping the old results.
			string sSearch = Model.Trim(m_aSearchEditText.Text);

			if (sSearch != null)
			{
				m_aModel.Search(sSearch, vFound);
		
				// Results are shown in the reverse of the order in which Search added them to
				// vFound.
				vFound.Reverse();
			}			

			// A new adapter is created on every refresh, whatever fFullRefresh says, so
			// OnGetObject and OnListItemClick always index the latest results.
			m_aAdapter = new ViewSearchListAdapter(this, vFound);

			SetListAdapter(m_aAdapter, null);
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetObjectAt(nPosition);
		}

		protected override void OnListItemClick(int nPosition)
		{
			// The cast assumes every search result is a Paymt. The foreach loops below make the
			// same assumption.
			Paymt aPaymt = (Paymt) m_aAdapter.GetObjectAt(nPosition);

			MainActivity.ShowPaymt(aPaymt);
		}
		
		protected override void OnChoiceModeChanged(ChoiceMode nChoiceMode)
		{
			// Only entering multiple-choice mode updates the bars. Leaving it does nothing here.
			if (nChoiceMode == ChoiceMode.Multiple)
			{
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
		}

		protected override void OnCheckedItemChanged(int nPosition)
		{
			_UpdateSelectionBar();
			_UpdateContextToolbar();
		}

		//
		// Privates
		//

		private void DeleteImageButton_Click(object sender, EventArgs e)
		{
			_DeleteObjects();
		}

		private void CheckImageButton_Click(object sender, EventArgs e)
		{
			_SetFlag(AcctStmtEntryFlag.OK);
		}

		private void FlagImageButton_Click(object sender, EventArgs e)
		{
			BotDialogs.Choose(MainActivity, Resource.String.mySelection_ChooseFlag, new BankingForms.AcctFlagsListAdapter { FlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems(MainActivity.Model, null) }, 
				delegate (object aSender, DialogClickEventArgs aClick) 
				{
					// The position of the chosen item is cast straight to a flag, so the adapter's
					// item order must match the numeric values of AcctStmtEntryFlag.
					_SetFlag((AcctStmtEntryFlag) aClick.Which);
				}
			);
		}
	
		private void CategoryImageButton_Click(object sender, EventArgs e)
		{
			_PickCategory();
		}

		private void PrintImageButton_Click(object sender, EventArgs e)
		{
			PrintPDF(ViewID.SearchResult);
		}

		private void _UpdateSelectionBar()
		{
			// Number of elements selected

			ModelObjectList vCheckedObjects = GetCheckedObjects();
			// A null list from GetCheckedObjects is treated as no selection, giving a count of 0
			// and a total of 0.
			int nSelectedCount = (vCheckedObjects != null) ? vCheckedObjects.Count : 0;
			decimal nTotalEUR = new decimal(0);

			if (vCheckedObjects != null)
			{
				foreach (Paymt aPaymt in vCheckedObjects)
				{
					// Each payment adds its DecValueInCurrency("EUR"), and the sum is formatted as
					// EUR. For example, 120.00 and -150.00 give -30.00, which is shown in red.
					nTotalEUR = nTotalEUR + aPaymt.DecValueInCurrency("EUR");
				}
			}
			
			m_aNumberOfElementsTextView.Text = this.MainActivity.Resources.GetQuantityString(Resource.Plurals.mySelection, nSelectedCount, nSelectedCount);

			// Total amount selected

			// Green for totals of zero or more, red for negative totals.
			string sAmount = this.MainActivity.Model.FormatCurrency(nTotalEUR, "EUR");
			int nColor = nTotalEUR >= new decimal(0) ? Resource.Color.Green : Resource.Color.Red;

			m_aCheckedAmountTextView.Text = sAmount;
			m_aCheckedAmountTextView.SetTextColor(this.MainActivity.Resources.GetColor(nColor));
		}

		private void _UpdateContextToolbar()
		{
			ModelObjectList vCheckedObjects = GetCheckedObjects();
			int nSelectedCount = (vCheckedObjects != null) ? vCheckedObjects.Count : 0;
			bool fAnyUnchecked = false;
			bool fAnyFlagged = false;

			if (vCheckedObjects != null)
			{
				foreach (Paymt aPaymt in vCheckedObjects)
				{
					// Only statement entries carry a flag. Other payments affect neither button
					// state.
					AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;

					if (aEntry != null)
					{
						// fAnyFlagged means the selection holds at least one statement entry,
						// which is all the flag button needs.
						fAnyFlagged = true;

						if (aEntry.Flag != AcctStmtEntryFlag.OK)
						{
							fAnyUnchecked = true;

							// Once an entry with a flag other than OK is found, both states are
							// already true, so stopping early loses nothing.
							break;
						}
					}
				}
			}

			// Delete, category and print need any selection. Check needs an entry that is not yet
			// OK, and flag needs any entry. For example, two entries that are both OK leave check
			// disabled but flag enabled.
			EnableToolbarButton(m_aDeleteImageButton, nSelectedCount > 0, true);
			EnableToolbarButton(m_aCheckImageButton,  fAnyUnchecked, true);
			EnableToolbarButton(m_aFlagImageButton,   fAnyFlagged, true);
			EnableToolbarButton(m_aCategoryImageButton, nSelectedCount > 0, true);
			EnableToolbarButton(m_aPrintImageButton, nSelectedCount > 0, true);
		}

		private void _DeleteObjects()
		{
			// The selection is read before the dialog opens and is captured by the callback, so
			// the objects removed are the ones that were checked when the button was pressed.
			ModelObjectList vSelectedObjects = GetCheckedObjects();

			if (vSelectedObjects == null || vSelectedObjects.Count == 0)
				return;

			BotDialogs.Confirm(MainActivity, Resource.String.myDelete_SureSpaces, delegate 
			{
				foreach (ModelObject aObj in vSelectedObjects)
				{
					aObj.Remove();
				}
			
				// One refresh with the ModelCollectionChanged reason is requested after all
				// removals, not one per object.
				this.MainActivity.Refresh(Galvira.Banking.MainActivity.RefreshReason.ModelCollectionChanged);
			});
		}

		private void _PickCategory()
		{
			ModelObjectList vSelectedObjects = GetCheckedObjects();

			if (vSelectedObjects == null || vSelectedObjects.Count == 0)
				return;

			CategoryPickerDialog aPicker = new CategoryPickerDialog(this.MainActivity, this.MainActivity.Model.Categories, null, PseudoCategories.Auto | PseudoCategories.Omit);
			aPicker.CategorySelected += delegate(object sender, CategorySelectedEventArgs e)
			{
				// Every payment enters BeginUpdate and takes the new category before any EndUpdate
				// runs, so each EndUpdate happens with the whole selection already changed.
				// Statement entries are also marked as read.
				foreach (Paymt aPaymt in vSelectedObjects)
				{
					aPaymt.BeginUpdate();
					aPaymt.UserCategory = e.CategoryFullName;

					AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;
					if (aEntry != null)
					{
						aEntry.ReadStatus = true;
					}
				}

				foreach (Paymt aPaymt in vSelectedObjects)
				{
					aPaymt.EndUpdate();
				}
	
				// Clearing the choices ends the multi-selection, so the next toolbar action starts
				// from an empty selection.
				ClearChoices();
			};

			aPicker.ShowPicker(null);
		}

		private void _SetFlag(AcctStmtEntryFlag nFlag)
		{
			ModelObjectList vSelectedObjects = GetCheckedObjects();

			if (vSelectedObjects == null || vSelectedObjects.Count == 0)
				return;

			// Payments that are not statement entries still go through BeginUpdate and EndUpdate
			// but keep their state. Entries get the new flag and are marked as read, and the same
			// two-loop order as in _PickCategory applies.
			foreach (Paymt aPaymt in vSelectedObjects)
			{
				aPaymt.BeginUpdate();
	
				AcctStmtEntry aEntry = aPaymt as AcctStmtEntry;
				if (aEntry != null)
				{
					aEntry.Flag = nFlag;
					aEntry.ReadStatus = true;
				}
			}

			foreach (Paymt aPaymt in vSelectedObjects)
			{
				aPaymt.EndUpdate();
			}
	
			ClearChoices();
		}
	}
}
