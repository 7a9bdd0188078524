/*
 * Shows the model's payees in a list that can be filtered by search text and multi-selected for
 * deletion. OnBankingCreateView builds a PayeesView over the session model, subscribes to its
 * Changed event and loads its objects into a PayeeListAdapter. Each later Changed event refills
 * the adapter and the empty text through _UpdateAdapter. Taps, the floating button and the
 * adapter's remittance callbacks all route to the Payments helper, and the adapter's row actions
 * are switched off while action mode is active.
 */
using System;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira.BankingViews;
using Galvira.BankingForms;
using Galvira.FinModel;

using Galvira.Forms;

using Resource = Galvira.BotBanking.Resource;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Views {
	//
	// ViewPayeesFragment
	//
	public class ViewPayeesFragment : ViewBaseFragment, IPayeeListAdapterCallback {
	//
	// Base
	//

		public ViewPayeesFragment()
			: base(Resource.Layout.viewpayees_fragment) {
			}

		/// <summary>
		/// The view has to exist before the adapter, because the adapter takes the view's
		/// PayeeTypes and _UpdateAdapter reads m_aModelView.
		/// </summary>
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState) {
			// Create view
			m_aModelView = new PayeesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<EventArgs>(ModelView_Changed);

			// Create adapter
			m_aAdapter = new PayeeListAdapter(this, ModelSession.Singleton.Model.Payees, m_aModelView.PayeeTypes, PayeeListAdapterFlags.Remitt);
			ListView.Adapter = m_aAdapter;
			// Fills the adapter once at creation; after that, refreshes arrive only through
			// ModelView_Changed.
			_UpdateAdapter();

			// Add item
			AddSearchMenuItem(aFragmentView.Context.GetString(Resource.String.viewpayees_search));

			// Configure action mode
			EnableActionMode(true);

			// Done
			return m_aModelView;
			}

		protected override void OnBankingDestroyView() {
			if(m_aModelView != null) {
				// Unsubscribing before disposing stops a late Changed event from running
				// _UpdateAdapter against a view or adapter that has already been cleared.
				m_aModelView.Changed -= new EventHandler<EventArgs>(ModelView_Changed);

				m_aModelView.Dispose();
				m_aModelView = null;
				}

			m_aAdapter = null;
			}

		protected override void OnBankingListViewItemClick(int nPosition) {
			Payee aPayee = m_aAdapter.GetPayeeAt(nPosition);

			// A null payee marks an action row rather than a payee; the row's action either starts
			// a photo or QR capture, or creates a blank own-type payee that is then shown like an
			// existing one.
			if(aPayee == null) {
				switch(m_aAdapter.GetActionAt(nPosition)) {
					case PayeeListAdapterFlags.Camera:
						Payments.StartGrabPayeePhoto();
						break;

					case PayeeListAdapterFlags.QRScan:
						Payments.StartGrabPayeeQR();
						break;

					case PayeeListAdapterFlags.Add: {
						aPayee = new Payee(m_aModelView.Model) { PayeeType = PayeeTypes.Own };
						break;
						}

					default:
						break;
					}
				}

			// Camera and QR rows leave aPayee null, so only real payees and the Add row reach the
			// payee form.
			if(aPayee != null)
				Payments?.ShowPayeeAsPayee(aPayee, FormMode.View);
			}

		protected override void OnBankingFABClick() {
			Payee aPayee = new Payee(m_aModelView.Model) { PayeeType = PayeeTypes.Own };
	 
			Payments?.ShowPayeeAsPayee(aPayee, FormMode.View);
			}

		protected override ModelObject OnBankingGetObjectAt(int nPosition) {
			return m_aAdapter.GetPayeeAt(nPosition);
			}

		protected override bool OnBankingSearchTextChange(string sSearchText) {
			// Passes the raw search text to the view as its filter and returns true to report the
			// text as handled.
			m_aModelView.PayeeFilter = sSearchText;
			return true;
			}

	//
	// IPayeeListAdapterCallback
	//

		public virtual bool SupportsRemitt() {
			return Payments.SupportsRemitt();
			}

		public virtual void NewRemitt(Payee aPayee) {
			// Shiny remittances are used only when the OEM is Shiny and not Business; every other
			// combination opens a SEPA remittance.
			if(ModelOEM.Shiny && !ModelOEM.Business) {
				Payments.NewShinyRemitt(aPayee);
				}
			else {
				Payments.NewSepaRemitt(aPayee);
				}
			}

	//
	// Internals
	//

		public override Boolean OnPrepareActionMode(ActionMode aActionMode, IMenu aMenu) {
			// Row action buttons stay off while rows are being selected; OnDestroyActionMode turns
			// them back on.
			m_aAdapter.ActionsEnabled = false;

			return base.OnPrepareActionMode(aActionMode, aMenu);
			}

		public override void OnDestroyActionMode(ActionMode aActionMode) {
			m_aAdapter.ActionsEnabled = true;

			base.OnDestroyActionMode(aActionMode);
			}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects) {
			// The action mode is closed by the callback passed to DeletePayees, not here;
			// returning true marks the request as handled.
			Payments?.DeletePayees(vSelectedObjects, () => aActionMode.Finish());

			return true;
			}

		// Events
		void ModelView_Changed(Object sender, EventArgs e) {
			_UpdateAdapter();
			}

		// Operations
		void _UpdateAdapter() {
			m_aAdapter.SetPayees(m_aModelView.GetObjects());

			SetEmptyText(m_aModelView.EmptyText);
			}

		// Attributes
		PayeesView m_aModelView;
		PayeeListAdapter m_aAdapter;
		}
	}
