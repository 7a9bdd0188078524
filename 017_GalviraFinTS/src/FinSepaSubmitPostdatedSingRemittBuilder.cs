/*
 * Configures a single-remittance builder (false to the base, pain.001.001.05) that registers
 * HKCSE/HICSES version 1 and exposes lead times from parameters 1 and 2.
 */
namespace Galvira.FinTS
{
	using Galvira.Sepa;
	using Galvira.Swift;

	public sealed class FinSepaSubmitPostdatedSingRemittBuilder: FinSepaOrderBuilder
	{
		public FinSepaSubmitPostdatedSingRemittBuilder(FinContact aContact): base(aContact, SepaMessageType.pain_001_001_05, false)
		{
			FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKCSE", "HICSES", 1, 300, true)
			};
			Init(vSegInfos);
		}

		/// <summary>
		/// Only parameters 1 and 2 are read, and no base limit is overridden.
		/// </summary>
		public int MinLeadTime
		{
			get
			{
				return GetIntegerParameter(1);
			}
		}

		public int MaxLeadTime
		{
			get
			{
				return GetIntegerParameter(2);
			}
		}
	}

}
