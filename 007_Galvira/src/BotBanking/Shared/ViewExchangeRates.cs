/*
 * Lists exchange rates from an ExchangeRatesView with a status line, opens rates in a form,
 * creates new ones and downloads rates through MainActivity.Banking. Changed events from the model
 * view refill the items, the status and the empty text through _UpdateAdapter. Delete is enabled
 * only when the checked rows hold at least one rate and none of them is fixed. OnTeardown
 * unsubscribes and disposes the model view.
 */
using System;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
	//---------------------------------------------------------------------------
	public sealed class ViewExchangeRates : ViewBase
	{
		#region Construction

		//-----------------------------------------------------------------------
		public ViewExchangeRates(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.ExchangeRates, Resource.Layout.viewexchangerates)
		{
		}

		#endregion

		#region Overrides

		//-----------------------------------------------------------------------
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			m_aModelView = new ExchangeRatesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<System.EventArgs>(ModelView_Changed);

			// The adapter must exist before _UpdateAdapter fills it.
			m_aAdapter = new ModelObjectListAdapter();
			SetListAdapter(m_aAdapter, false);
			_UpdateAdapter();

			// The send/receive button carries the download label and starts enabled; OnSendReceive
			// downloads into the model view's Model.
			EnableSendReceive(GetString(Resource.String.viewexchangerates_download), true);
			this.EnablePrint(true);
		}

		//-----------------------------------------------------------------------
		public override IModelObjectView ModelView
		{
			get
			{
				return m_aModelView;
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnTeardown()
		{
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler<System.EventArgs>(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
		}

		//-----------------------------------------------------------------------
		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetObjectAt(nPosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnAdd()
		{
			_AddExchangeRate();
		}

		//-----------------------------------------------------------------------
		protected override void OnSendReceive()
		{
			MainActivity.Banking.DownloadExchangeRates(m_aModelView.Model);
		}

		//-----------------------------------------------------------------------
		protected override void OnUpdateSelectionContext()
		{
			// Enable Delete button only if all selected items are not fixed
			bool bDeleteEnabled = false;

			ModelObjectList aModelObjectList = this.GetCheckedObjects();
			// The loop stops at the first fixed rate; for example, with three checked rates where
			// the second is fixed, the result is false after two iterations.
			if (aModelObjectList != null && aModelObjectList.Count > 0)
			{
				bDeleteEnabled = true;
				foreach (ModelObject oModelObject in aModelObjectList)
				{
					// The cast assumes every checked object is an ExchangeRate.
					ExchangeRate oExchangeRate = (ExchangeRate)oModelObject;
					if (oExchangeRate.Fixed)
					{
						bDeleteEnabled = false;
						break;
					}
				}
			}

			// With nothing checked the flag stays false, so Delete is shown but disabled.
			EnableDeleteButton(true, bDeleteEnabled);
		}

		//-----------------------------------------------------------------------
		protected override void OnListItemClick(int nPosition)
		{
			ExchangeRate oExchangeRate = (ExchangeRate)m_aAdapter.GetObjectAt(nPosition);
			// A null result means no rate is at that position, and nothing opens.
			if (oExchangeRate != null)
			{
				MainActivity.Payments.ShowExchangeRate(oExchangeRate, FormMode.Change);
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Model Changes

		//-----------------------------------------------------------------------
		private void ModelView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Helper Methods

		//-----------------------------------------------------------------------
		private void _UpdateAdapter()
		{
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			// Adds a status label and value line alongside the items, both taken from the model
			// view.
			m_aAdapter.SetStatus(m_aModelView.StatusLabel, m_aModelView.StatusValueDisplayString);
			SetEmptyText(m_aModelView.EmptyText);
		}

		//-----------------------------------------------------------------------
		private void _AddExchangeRate()
		{
			ExchangeRate aExchangeRate = m_aModelView.NewExchangeRate();
			// NewExchangeRate can return null, and in that case no form is opened.
			if (aExchangeRate != null)
			{
				MainActivity.Payments.ShowExchangeRate(aExchangeRate, FormMode.Change);
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Fields

		private ExchangeRatesView			m_aModelView = null;
		private ModelObjectListAdapter		m_aAdapter = null;

		#endregion
	}
}
