using System.Collections.Generic;

namespace Galvira.FinTS
{
	/// <summary>
	/// The order HKSPA: asks for the SEPA details (IBAN, BIC) of the user's accounts. The
	/// answers (HISPA) go into the contact's UPD.
	/// </summary>
	public class FinSepaAcctInfo : FinOrder
	{
		public FinSepaAcctInfo(FinContact aContact, FinSegment aOrderSegment, FinAcct aOrderAcct)
			: base(aOrderSegment, "FinSepaAcctInfo")
		{
			m_aContact = aContact;
			OrderAcct = aOrderAcct;
		}

		protected override bool InsertScrollRef(string sScrollRef)
		{
			if (OrderSegment.Version < 2)
				return false;
			OrderSegment.SetStringElement((int)FinSepaAcctInfoSegment.SupportBreakPoint, 1, sScrollRef);
			return true;
		}

		protected override void OnExecuteComplete()
		{
			List<FinSepaAcctInfoResp> vSepaInfos = new List<FinSepaAcctInfoResp>();
			foreach (FinSegment aSegment in ResponseSegments)
			{
				if (aSegment.Type == FinSegName.HISPA)
					vSepaInfos.Add(new FinSepaAcctInfoResp(aSegment));
			}
			FinUserParamData aUPD = m_aContact.UPD;
			if (aUPD != null && vSepaInfos.Count > 0)
				aUPD.SetSepaAcctInfos(vSepaInfos.ToArray());
		}

		private FinContact m_aContact;
	}
}
