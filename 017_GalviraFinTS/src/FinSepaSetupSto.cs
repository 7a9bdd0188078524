/*
 * Order for setting up a SEPA standing order. After execution it takes the order ID from element
 * 2, component 1 of the response segment, when a response segment exists.
 */
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public class FinSepaSetupSto : FinOrder
    {
        public FinSepaSetupSto(FinSegment aOrderSegment) :
            base(aOrderSegment, "FinSepaSetupSto")
        {
        }

        protected override void OnExecuteComplete()
        {
            FinSegment aResponseSegment = ResponseSegment;
            if (aResponseSegment != null) {
                SetOrderID(aResponseSegment.GetStringElement(2, 1));
            }
        }
    }
}
