/*
 * Lists payees from the Model's payee collection, filtered by a set of payee types and a trimmed
 * name filter. It refreshes whenever the collection, the types or the filter change. FindPayee
 * searches the currently listed payees for a starting letter.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: PayeesView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This class implements a page that is displaying payees. 
	/// </summary>
	//---------------------------------------------------------------------------

	public class PayeesView : ModelObjectView<Payee>
	{
		//---------------------------------------------------------------------------

		public PayeesView (Model aModel) : base (aModel, ViewID.PayeesView)
		{
			m_vPayees = aModel.Payees;
			m_vPayees.Changed += new EventHandler (Payees_Changed);
			
			// Must be assigned before Refresh, since OnProvideObjects passes it to GetPayees.
			m_nPayeeTypes = PayeeTypes.Advice | PayeeTypes.Payer | PayeeTypes.Payment;
			Refresh (null);
		}

		//---------------------------------------------------------------------------

		public override void Dispose ()
		{
			if (m_vPayees != null) {

				m_vPayees.Changed -= new EventHandler (Payees_Changed);
				m_vPayees = null;
			}

			base.Dispose ();
		}

		//---------------------------------------------------------------------------

		public override bool HasNewButton {

			get {
				return (true);
			}
		}

		//---------------------------------------------------------------------------

		public override bool EnableNewButton {

			get {
				return (true);
			}
		}

		//---------------------------------------------------------------------------

		public override string EmptyText {

			get {

				// A non-empty filter selects the text saying nothing matched; otherwise the text
				// for an empty payee list is used.
				if (!string.IsNullOrEmpty (m_sPayeeFilter))
					return (Txt.Get ("PayeesView_EmptyNoFilterResult"));
				else
					return (Txt.Get ("PayeesView_Empty"));
			}
		}

		//---------------------------------------------------------------------------

		public PayeeTypes PayeeTypes {

			get {
				return (m_nPayeeTypes);
			}
			set {

				// Refreshes only on an actual change, so assigning the current value triggers
				// nothing.
				if (value != m_nPayeeTypes) {

					m_nPayeeTypes = value;
					Refresh (null);
				}
			}
		}

		//---------------------------------------------------------------------------

		public string PayeeFilter {

			get {
				return (m_sPayeeFilter);
			}
			set {

				// The value is normalised with Model.Trim before the comparison, so input that
				// trims to the current filter causes no refresh.
				string	s = Model.Trim (value);

				if (s != m_sPayeeFilter) {

					m_sPayeeFilter = s;
					Refresh (null);
				}
			}
		}

		//---------------------------------------------------------------------------

		public Payee FindPayee (char ch)
		{
			// Walks the listed objects in their current order and returns the first whose name
			// begins with ch after Char.ToUpper on both sides, so 'b' matches a name starting with
			// 'B'. Payees without a name are skipped, and no match gives null.
			foreach (Payee f in GetObjects ()) {

				if (!string.IsNullOrEmpty (f.Name) && (Char.ToUpper (f.Name[0]) == Char.ToUpper (ch)))
					return (f);
			}

			return (null);
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideObjects (List<Payee> vObjects)
		{
			vObjects.AddRange (m_vPayees.GetPayees (m_nPayeeTypes, m_sPayeeFilter));
		}

		//---------------------------------------------------------------------------

		void Payees_Changed (object sender, EventArgs e)
		{
			Refresh (e);
		}

		//---------------------------------------------------------------------------

		Payees			m_vPayees;
		PayeeTypes		m_nPayeeTypes;
		string			m_sPayeeFilter;
	}
}
