/*
 * Builds a single direct-debit order (false to the base) for both HKDSE/HIDSES segment versions.
 * Each override branches on the chosen SegmentVersion, and version 2 takes its settings from the
 * bank parameters.
 */
namespace Galvira.FinTS
{
	using Galvira.Sepa;

	public sealed class FinSepaSubmitPostdatedSingDirDebBuilder: FinSepaSubmitPostdatedDirDebBuilder
	{
		public FinSepaSubmitPostdatedSingDirDebBuilder(FinContact aContact): base(aContact, false)
		{
			// Version 2 is listed before version 1.
			FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKDSE", "HIDSES", 2, 300, true),
				new FinOrderSegmentInfo("HKDSE", "HIDSES", 1, 300, true)
			};
			Init(vSegInfos);
		}

        protected override FinSepaSubmitPostdatedDirDebBuilder.FinSepaLocalInstrumentCode LocalInstrumentCode
        {
			get
			{
				return FinSepaSubmitPostdatedDirDebBuilder.FinSepaLocalInstrumentCode.CORE;
			}
		}

		protected override int LeadTimesBaseGD
		{
			get
			{
				// Version 1 or lower gives 1 and later versions give 0, so SegmentVersion 2 yields
				// 0.
				return SegmentVersion <= 1 ? 1 : 0;
			}
		}

		public override string[] SupportedPurposeCodes
		{
			get
			{
				return SegmentVersion == 1 ? base.SupportedPurposeCodes : GetSupportedPurposeCodes(3);
            }
		}

		public override string[] SupportedSepaFormats
		{
			get
			{
				// Reads formats with arguments 4 and 13 only when the version is above 1 and
				// parameter 4 is present. Otherwise it falls back to the base formats.
				return SegmentVersion > 1 && GetStringParameter(4) != null ? 
					FinSepaAcctInfoBuilder.GetSepaFormats(this, 4, 13) : 
					base.SupportedSepaFormats;
			}
		}

		protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
		{
            // The cast throws InvalidCastException for payment information that is not a direct
            // debit.
            SepaDirectDebitPaymentInformation aDbtPmtInf = (SepaDirectDebitPaymentInformation)aPmtInf;
            // Version 1 always forces CORE. Later versions keep CORE or COR1 and replace any other
            // value, such as null, with CORE.
            if (SegmentVersion == 1)
            {
                aDbtPmtInf.LocalInstrumentCode = "CORE";
            }
            else
            {
                if (aDbtPmtInf.LocalInstrumentCode != "CORE" && aDbtPmtInf.LocalInstrumentCode != "COR1")
                {
                    aDbtPmtInf.LocalInstrumentCode = "CORE";
                }
            }
		}
	}

}
