using System;

namespace Galvira.FinTS
{
  public class FinChangePinBuilder : FinOrderBuilder
  {
		/// <summary>
		/// Builds the order object for this FinTS order.
		/// </summary>
		/// <param name="sNewPin">New PIN to be used. Must not be empty and must have
		/// 99 characters or less.</param>
		/// <returns>FinOrder object containing a FinSegment customized accordingly.</returns>
    public FinOrder Build(string sNewPin)
    {
      if (sNewPin == null)
        throw new ArgumentNullException();
      if (sNewPin.Length == 0 || sNewPin.Length > 99)
        throw new ArgumentException();

      FinSegment aSegment = BuildOrderSegment();
      aSegment.SetStringElement(2, 1, sNewPin);

      FinOrder aOrder = new FinOrder(aSegment, "FinOrder");
      aOrder.OrderVisualizationClass = FinOrderVisualizationClass.BankAdministrative;
      return aOrder;
    }

		/// <summary>
		/// Creates a new instance.
		/// </summary>
		public FinChangePinBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
      // Only PIN/TAN contacts can build this order; any other contact fails at construction.
      if (!aContact.IsPinTan)
        throw new InvalidOperationException();
      // Two segment variants are registered, and each has its own parameter segment.
      FinOrderSegmentInfo[] vChangePinSegments = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKPAE", "HIPAES", 1, 300),
        new FinOrderSegmentInfo("DKPAE", "DIPAES", 1, 220),
			};
      Init(vChangePinSegments);
		}
  }
}
