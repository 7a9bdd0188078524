namespace Galvira.FinTS
{
	/// <summary>
	/// Maximum lengths of FinTS data elements.
	/// </summary>
	public enum FinMaxLen
	{
		ScrollRef       = 35,
		EndToEndId      = 35,
		MandateId       = 35,
		CreditorName    = 70,
		InternalOrderID = 99,
		PaymtPurpose    = 140
	} // enum

	/// <summary>
	/// HKSPA, HISPA and HISPAS: request elements, the groups of one account and the position
	/// where the SEPA formats start in the parameters of each version.
	/// </summary>
	public enum FinSepaAcctInfoSegment
	{
		MaximumNumberOfEntries = 3,
		SupportBreakPoint      = 4,

		FinSepaAcctInfoV1      = 2,		// first account group of HISPA
		SepaAccount            = 1,
		IBAN                   = 2,
		BIC                    = 3,
		AccountNumber          = 4,
		SubAcctCharacteristic  = 5,
		CountryCode            = 6,
		BankCode               = 7,

		SepaFormatsV1          = 4,
		SepaFormatsV2          = 5,
		SepaFormatsV3          = 6
	} // enum

	/// <summary>
	/// HKCDB (request) and HICDB (one SEPA standing order).
	/// </summary>
	public enum FinSepaAllStoSegment
	{
		OrderingCustomerAcct   = 2,
		SepaFormat             = 3,
		MaximumNumberOfEntries = 4,
		SupportBreakPoint      = 5,

		SepaBuffer             = 4,
		InternalOrderID        = 5,
		Details                = 6,
		OptionalTimeline       = 7
	} // enum

	/// <summary>
	/// Group elements of the standing order details.
	/// </summary>
	public enum FinSepaStandingOrderDetails
	{
		ExecuteFirstTimeOn = 1,
		TimeUnit           = 2,
		TimeUnitMultiplier = 3,
		ExecutionDay       = 4,
		LastTimeScheduled  = 5
	} // enum

	/// <summary>
	/// Group elements of a standing order interruption.
	/// </summary>
	public enum FinStoFields
	{
		AnnualInterruption = 1,
		StoInterruptedFrom = 2,
		StoInterruptedTo   = 3,
		NoPaymtsSkipped    = 4,
		Amt                = 5
	} // enum

	/// <summary>
	/// HKDSB: list of SEPA direct debits received.
	/// </summary>
	public enum FinSepaDirectDebitIndicationListSegment
	{
		CustomerAcct           = 2,
		FromDate               = 3,
		ToDate                 = 4,
		MaximumNumberOfEntries = 5,
		SupportBreakPoint      = 6
	} // enum

	/// <summary>
	/// HIDSB: one SEPA direct debit received.
	/// </summary>
	public enum FinSepaDirectDebitInfoFields
	{
		CustomerAcct     = 2,
		EntryDate        = 3,
		Amt              = 4,
		CreditorAcct     = 5,
		CreditorName     = 6,
		TransactionCodes = 7,
		EndToEndId       = 8,
		MandateId        = 9,
		CreditorId       = 10,
		PaymtPurpose     = 11,
		InternalOrderId  = 12,
		ValueDate        = 13,
		Reject           = 14,
		RejectDate       = 15
	} // enum

	/// <summary>
	/// HKDSW: reject a SEPA direct debit received.
	/// </summary>
	public enum FinSepaDirectDebitRejectSegment
	{
		CustomerAcct             = 2,
		EntryDate                = 3,
		Amt                      = 4,
		CreditorAcct             = 5,
		CreditorName             = 6,
		CreditorTransactionCodes = 7,
		EndToEndId               = 8,
		MandateId                = 9,
		CreditorId               = 10,
		RejectReason             = 11,
		PaymtPurpose             = 12,
		InternalOrderID          = 13
	} // enum

	/// <summary>
	/// Cancellation of a postdated SEPA order: the order ID follows account, format and data.
	/// </summary>
	public enum FinSepaCancelPostdatedOrder
	{
		InternalOrderID = 5
	} // enum

	/// <summary>
	/// HIIPZS: parameters of SEPA instant payments.
	/// </summary>
	public enum FinSepaInstPaymtParms
	{
		SEPA_PMT_PURPOSE      = 1,
		SEPA_PMT_FORMAT_BASE  = 2,
		SEPA_PMT_FORMAT_COUNT = 9
	} // enum

	/// <summary>
	/// HIIPZ: confirmation of a SEPA instant payment.
	/// </summary>
	public enum FinSepaInstPaymtConfirmSegment
	{
		InternalOrderID      = 2,
		MD04ORDERSTATUS      = 3,
		MD02CANCELLATIONCODE = 4
	} // enum

	/// <summary>
	/// HIIPS: status of a SEPA instant payment.
	/// </summary>
	public enum FinSepaInstPaymtResponseSegment
	{
		InternalOrderID      = 2,
		MD04ORDERSTATUS      = 3,
		MD02CANCELLATIONCODE = 4
	} // enum
}
