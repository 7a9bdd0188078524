/*
 * Lists the model's online traces and lets the user open one trace or delete a checked set. A
 * refresh builds a ViewTracesListAdapter over the shared trace collection only on a full refresh
 * or when no adapter exists. Otherwise it just tells the existing adapter that its data changed. A
 * click opens a TraceFragment form for the trace at that position. Checking items updates the
 * selection count and the delete button, and the hidden button enabled in OnSetup calls
 * OnlineBanking.Test.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	internal sealed class ViewTraces : ViewBase
	{
		private OnlineTraces			m_vTraces;
		private ViewTracesListAdapter	m_aAdapter;
		private TextView				m_aNumberOfElementsTextView;
		private ImageButton				m_aDeleteImageButton;

		//
		// Constructor
		//

		internal ViewTraces(MainActivity aMainActivity) : base(aMainActivity, ViewID.Traces, Resource.Layout.Traces)
		{
			m_vTraces = aMainActivity.Model.Traces;
		}

		//
		// ViewBase
		//

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			EnableHiddenButton(true);

			m_aNumberOfElementsTextView = (TextView) aViewLayout.FindViewById(Resource.Id.SelectionBar_SelectionCount);
			m_aDeleteImageButton = (ImageButton) aViewLayout.FindViewById(Resource.Id.Traces_Delete);

			m_aDeleteImageButton.Click += new EventHandler(DeleteImageButton_Click);
		}

		protected override void OnTeardown()
		{
			m_aAdapter = null;
		}

		protected override void OnRefresh(bool fFullRefresh)
		{
			// After teardown the adapter is null, which forces a rebuild even on a partial
			// refresh.
			if (fFullRefresh || m_aAdapter == null)
			{
				m_aAdapter = new ViewTracesListAdapter(MainActivity.LayoutInflater, m_vTraces);

				SetListAdapter(m_aAdapter, null);
			}
			else
			{
				m_aAdapter.NotifyDataSetChanged();
			}
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			// Traces are not model objects, so no object is returned for any position.
			return null;
		}

		protected override void OnListItemClick(int nPosition)
		{
			OnlineTrace aTrace = m_aAdapter.GetTraceAt(nPosition);

			MainActivity.ShowForm(6, new TraceFragment(aTrace), aTrace,
				GetString(Resource.String.myTrace_Title), FormMode.Show, Resource.Layout.FormDetail);
		}	
			
		protected override void OnChoiceModeChanged(ChoiceMode nChoiceMode)
		{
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

		protected override void OnHiddenButton()
		{
			OnlineBanking.Test(MainActivity);
		}
		
		//
		// Privates
		//
		
		private void DeleteImageButton_Click(object sender, EventArgs e)
		{
			_DeleteTraces();
		}

		private void _DeleteTraces()
		{
			BotDialogs.Confirm(MainActivity, Resource.String.myTrace_AlertDeleteTraces, delegate 
			{
				// Positions are read when the user confirms, not when the button is pressed, so
				// the deletion follows the selection as it stands at confirmation.
				List<int> vCheckedItems = GetCheckedItemPositions();

				if (vCheckedItems == null || vCheckedItems.Count == 0)
					return;
 
				List<OnlineTrace> vTraceSelection = new List<OnlineTrace>(vCheckedItems.Count);

				// Every position is turned into a trace before any delete runs, so no position is
				// looked up after the collection has changed.
				for (int i=0; i<vCheckedItems.Count; i++)
				{
					OnlineTrace aTrace = m_aAdapter.GetTraceAt(vCheckedItems[i]);

					vTraceSelection.Add(aTrace);
				}

				foreach (OnlineTrace aTrace in vTraceSelection)
				{
					m_vTraces.Delete(aTrace);
				}

				// One refresh with the ModelCollectionChanged reason is requested after all
				// deletions, not one per trace.
				MainActivity.Refresh(Galvira.Banking.MainActivity.RefreshReason.ModelCollectionChanged);
			});
		}

		private void _UpdateSelectionBar()
		{
			// Number of elements selected

			List<int> vCheckedItems = GetCheckedItemPositions();
			// A null list of positions counts as zero selected.
			int nSelectedCount = 0;

			if (vCheckedItems != null)
				nSelectedCount = vCheckedItems.Count;
			
			m_aNumberOfElementsTextView.Text = MainActivity.Resources.GetQuantityString(Resource.Plurals.mySelection, nSelectedCount, nSelectedCount);
		}

		private void _UpdateContextToolbar()
		{
			// The delete button is enabled whenever at least one item is checked.
			int nSelectedCount = GetCheckedItemCount();
			bool fAnyChecked = nSelectedCount > 0;

			EnableToolbarButton(m_aDeleteImageButton, fAnyChecked, true);
		}
	}
}
