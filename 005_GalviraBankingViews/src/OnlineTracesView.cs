/*
 * Lists every trace in the Model's online trace collection, re-reading it whenever that collection
 * raises Changed, and unsubscribes on Dispose.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: OnlineTracesView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This class implements a View that display EBICS traces.
	/// </summary>
	//---------------------------------------------------------------------------

	public class OnlineTracesView : ModelObjectView<OnlineTrace>
	{
		//---------------------------------------------------------------------------

		public OnlineTracesView (Model aModel) : base (aModel, ViewID.OnlineTracesView)
		{
			// The collection reference is kept so Dispose detaches from the same instance it
			// subscribed to.
			m_vTraces = aModel.Traces;
			m_vTraces.Changed += new EventHandler (Traces_Changed);

			Refresh (null);
		}

		//---------------------------------------------------------------------------

		public override void Dispose ()
		{
			// Guarding on the field lets Dispose run more than once without error.
			if (m_vTraces != null) {

				m_vTraces.Changed -= new EventHandler (Traces_Changed);
				m_vTraces = null;
			}

			base.Dispose ();
		}

		//---------------------------------------------------------------------------

		public override string EmptyText {

			get {
				return (Txt.Get ("OnlineTracesView_Empty"));
			}
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideObjects (List<OnlineTrace> vObjects)
		{
			// Copies all traces without filtering, in the collection's enumeration order.
			foreach (OnlineTrace b in m_vTraces)
				vObjects.Add (b);
		}

		//---------------------------------------------------------------------------

		void Traces_Changed (object sender, EventArgs e)
		{
			// Unlike the constructor's initial Refresh (null), the change handler forwards the
			// collection's event args to Refresh.
			Refresh (e);
		}

		//---------------------------------------------------------------------------

		OnlineTraces		m_vTraces;
	}
}
