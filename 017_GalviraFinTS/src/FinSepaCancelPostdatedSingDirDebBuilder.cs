/*
 * Builds cancellations of postdated HKDSL direct debit orders: the shared cancel builder gets the
 * direct debit message type, and HKDSL version 1 is registered with its HIDSLS parameters.
 */
namespace Galvira.FinTS
{
	/// <summary>
	/// Postdated cancel builder for HKDSL transactions 
	/// </summary>
	public class FinSepaCancelPostdatedSingDirDebBuilder : FinSepaCancelPostdatedOrderBuilder
	{
		#region Constructor
		public FinSepaCancelPostdatedSingDirDebBuilder(FinContact aContact)
			: base(aContact, Galvira.Sepa.SepaMessageType.CustomerDirectDebitInitiation)
		{
			FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKDSL, FinSegName.HIDSLS, 1, 300, true) };

			Init(vaInfos);
		}
		#endregion
	}
}
