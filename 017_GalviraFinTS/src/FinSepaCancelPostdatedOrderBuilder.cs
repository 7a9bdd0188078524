/*
 * Base builder for cancelling postdated SEPA orders. Build wraps the account and SEPA document in
 * a FinSepaRemitt, lets BuildSepaSegment create the order segment and adds the bank's order ID. It
 * then fills the returned FinOrder's challenge and visualization data from the remittance amount
 * and counterparty IBAN. Subclasses pick the segment by calling Init.
 */
using System;
using Galvira.Sepa;

namespace Galvira.FinTS
{
	/// <summary>
	/// Postdated cancel order builder base class 
	/// </summary>
	public class FinSepaCancelPostdatedOrderBuilder : FinSepaOrderBuilder
	{
		#region Builder specific properties

		public bool OrderDataRequired
		{
			get { return GetBoolParameter(1); }
		}
		#endregion
		#region New order method

		/// <summary>
		/// Build a cancel order for a postdated order.
		/// </summary>
		public FinOrder Build(FinAcct aAcct, SepaDocument aSepaDoc, string sOrderID)
		{
			if (aAcct == null || aSepaDoc == null || sOrderID == null)
				throw new ArgumentNullException();

			FinSepaRemitt aRemitt = new FinSepaRemitt(aAcct, aSepaDoc);
			string sPayerPayeeIBAN = aRemitt.PayeePayerIBAN;

           FinSegment aSegment = BuildSepaSegment(aRemitt);
            aSegment.SetStringElement((int)FinSepaCancelPostdatedOrder.InternalOrderID, 1, sOrderID);

			FinOrder aOrder = new FinOrder(aSegment, "FinOrder");
			
			// set up transaction user 1 and 2:
			aOrder.OrderAcct = aAcct;
			aOrder.OrderAmount = aRemitt.Amount;
			// The challenge class depends on the counterparty IBAN: a FinUtil.DigitCount of at
			// least 2 gives 22, anything lower gives 23; that IBAN is also the challenge
			// parameter.
			aOrder.OrderChallengeClass = (FinUtil.DigitCount(sPayerPayeeIBAN) >= 2) 
				? 22 : 23;
			aOrder.OrderChallengeParameter = sPayerPayeeIBAN;
			aOrder.OrderVisualizationClass = 40;
			
			// Visualization parameters are positional, so the two null entries keep the order ID,
			// amount, own IBAN and counterparty IBAN in their slots.
			aOrder.AddOrderVisualizationParameter(null); // no SEPA container
            aOrder.AddOrderVisualizationParameter(new FinDataElement(sOrderID));
			aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.Amount.Value));
			aOrder.AddOrderVisualizationParameter(new FinDataElement(aAcct.IBAN));
			aOrder.AddOrderVisualizationParameter(null); // no payee/payer name
			aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerIBAN));

			return aOrder;
		}
		#endregion
		#region Constructor

		internal FinSepaCancelPostdatedOrderBuilder(FinContact aContact, Galvira.Sepa.SepaMessageType nMsgType)
			: base(aContact, nMsgType, false)
		{
		}
		#endregion
	}
}
