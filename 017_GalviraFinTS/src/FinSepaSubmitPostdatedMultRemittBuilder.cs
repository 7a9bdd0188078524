/*
 * Configures an order builder that registers a single segment pair, HKCME with response HICMES,
 * version 1, and passes true to the base for a pain.001.001.05 message. Its limits are read from
 * numbered bank parameters.
 */
namespace Galvira.FinTS
{
	using Galvira.Sepa;
	using Galvira.Swift;

	public sealed class FinSepaSubmitPostdatedMultRemittBuilder: FinSepaOrderBuilder
	{

		public FinSepaSubmitPostdatedMultRemittBuilder(FinContact aContact): base(aContact, SepaMessageType.pain_001_001_05, true)
		{
			FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[]
			{
				new FinOrderSegmentInfo("HKCME", "HICMES", 1, 300, true)
			};
			Init(vSegInfos);
		}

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
		/// <summary>
		/// Indexes 3, 4 and 5 come after lead-time parameters 1 and 2 in the same list, so
		/// renumbering one index shifts what the properties below it read.
		/// </summary>
		public override int MaxNumberOfTransactions
		{
			get
			{
				return GetIntegerParameter(3);
			}
		}
		public override bool TotalAmountRequired
		{
			get
			{
				return GetBoolParameter(4);
			}
		}
		public override bool SingleBookgAllowed
		{
			get
			{
				return GetBoolParameter(5);
			}
		}
	}

}
