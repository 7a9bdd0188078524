/*
 * Builds cancellations of postdated HKBSL direct debit orders: the shared cancel builder gets the
 * direct debit message type, and HKBSL version 1 is registered with its HIBSLS parameters.
 */
namespace Galvira.FinTS
{
	/// <summary>
	/// Postdated cancel builder for HKBSL transactions 
	/// </summary>
	public class FinSepaCancelPostdatedBusinessSingDirDebBuilder : FinSepaCancelPostdatedOrderBuilder
	{
		#region Constructor
		public FinSepaCancelPostdatedBusinessSingDirDebBuilder(FinContact aContact)
			: base(aContact, Galvira.Sepa.SepaMessageType.CustomerDirectDebitInitiation)
		{
			FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKBSL, FinSegName.HIBSLS, 1, 300, true) };

			Init(vaInfos);
		}
		#endregion
	}
}
