/*
 * Lists only payees of type Payer from the Model's shared payee collection, with its own trimmed
 * name filter. It refreshes on each change to the collection or to the filter. FindPayer returns
 * the first listed payer whose name starts with a given letter, ignoring case.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: PayersView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This class implements a page that is displaying the recently used payers.
	/// </summary>
	//---------------------------------------------------------------------------

	public class PayersView : ModelObjectView<Payee>
	{
		//---------------------------------------------------------------------------

		public PayersView (Model aModel) : base (aModel, ViewID.PayersView)
		{
			// Kept for Dispose, which detaches from this same collection.
			m_vPayers = aModel.Payees;
			m_vPayers.Changed += new EventHandler (Payers_Changed);

			Refresh (null);
		}

		//---------------------------------------------------------------------------

		public override void Dispose ()
		{
			if (m_vPayers != null) {

				m_vPayers.Changed -= new EventHandler (Payers_Changed);
				m_vPayers = null;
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

				// The empty-list text depends on whether a filter is active.
				if (!string.IsNullOrEmpty (m_sPayerFilter))
					return (Txt.Get ("PayersView_EmptyNoFilterResult"));
				else
					return (Txt.Get ("PayersView_Empty"));
			}
		}

		//---------------------------------------------------------------------------

		public string PayerFilter {

			get {
				return (m_sPayerFilter);
			}
			set {

				// The value is trimmed through Model.Trim first, and an unchanged result skips the
				// refresh.
				string	s = Model.Trim (value);

				if (s != m_sPayerFilter) {

					m_sPayerFilter = s;
					Refresh (null);
				}
			}
		}

		//---------------------------------------------------------------------------

		public Payee FindPayer (char ch)
		{
			foreach (Payee f in GetObjects ()) {

				// Null or empty names are skipped before the first character is read. Both 'k' and
				// 'K' match a payer whose name starts with 'K'.
				if (!string.IsNullOrEmpty (f.Name) && (Char.ToUpper (f.Name[0]) == Char.ToUpper (ch)))
					return (f);
			}

			return (null);
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideObjects (List<Payee> vObjects)
		{
			// Unlike PayeesView, the type set is fixed to PayeeTypes.Payer and cannot be changed
			// from outside.
			vObjects.AddRange (m_vPayers.GetPayees (PayeeTypes.Payer, m_sPayerFilter));
		}

		//---------------------------------------------------------------------------

		void Payers_Changed (object sender, EventArgs e)
		{
			Refresh (e);
		}

		//---------------------------------------------------------------------------

		Payees		m_vPayers;
		string		m_sPayerFilter;
	}
}
