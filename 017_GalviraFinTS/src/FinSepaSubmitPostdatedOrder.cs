/*
 * After execution, stores element (2, 1) of the response segment as the order ID. If no response
 * segment came back, no ID is set.
 */
namespace Galvira.FinTS
{
	public class FinSepaSubmitPostdatedOrder: FinOrder
	{

		public FinSepaSubmitPostdatedOrder(FinSegment aOrderSegment) : base(aOrderSegment, "FinSepaSubmitPostdatedOrder")
		{
		}

		protected override void OnExecuteComplete()
		{
			FinSegment aResponseSegment = ResponseSegment;
			if (aResponseSegment != null)
			{
				SetOrderID(aResponseSegment.GetStringElement(2, 1));
			}
		}
	}

}
