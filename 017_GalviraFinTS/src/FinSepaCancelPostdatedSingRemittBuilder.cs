namespace Galvira.FinTS
{
    /// <summary>
    /// Postdated cancel builder for HKCSL transactions using SEPA container message types pain.001.
    /// </summary>
    public class FinSepaCancelPostdatedSingRemittBuilder : FinSepaCancelPostdatedOrderBuilder
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public FinSepaCancelPostdatedSingRemittBuilder(FinContact aContact)
            : base(aContact, Galvira.Sepa.SepaMessageType.CustomerCreditTransferInitiation)
		{
			// Cancels postdated HKCSL orders; the message type passed to the base is credit
			// transfer.
			FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKCSL, FinSegName.HICSLS, 1, 300, true) };

			Init(vaInfos);
		}
	}
}
