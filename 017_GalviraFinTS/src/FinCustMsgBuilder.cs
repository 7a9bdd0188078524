using System;

namespace Galvira.FinTS
{
	/// <summary>
	/// Sends a free text message to the bank (HKKDM).
	/// </summary>
	public class FinCustMsgBuilder : FinOrderBuilder
	{
		public FinCustMsgBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			Init(new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKKDM", "HIKDMS", 2, 300),
				new FinOrderSegmentInfo("HKKDM", "HIKDMS", 1, 220) });
		}

		/// <summary>
		/// Most characters of the message text the bank accepts.
		/// </summary>
		public int MaxLen
		{
			get { return GetIntegerParameter(1); }
		}

		/// <param name="aOrderAcct">The account the message is about.</param>
		/// <param name="sPlainTextMsg">Message text.</param>
		/// <param name="sSubject">Subject, or null.</param>
		/// <param name="sPayeeAddr">Recipient at the bank, or null.</param>
		public FinOrder Build(FinAcct aOrderAcct, string sPlainTextMsg, string sSubject, string sPayeeAddr)
		{
			if (MaxLen > 0 && sPlainTextMsg.Length > MaxLen)
				throw new ArgumentException();
			FinSegment aSegment = BuildOrderSegment(aOrderAcct);
			aSegment.SetStringElement(3, 1, sPayeeAddr);
			aSegment.SetStringElement(4, 1, sSubject);
			aSegment.SetStringElement(5, 1, sPlainTextMsg);
			FinOrder aOrder = new FinOrder(aSegment, "FinOrder");
			aOrder.OrderAcct = aOrderAcct;
			aOrder.OrderVisualizationClass = FinOrderVisualizationClass.BankAdministrative;
			return aOrder;
		}
	}
}
