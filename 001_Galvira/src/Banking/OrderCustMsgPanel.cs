/*
 * Form panel for a free-text customer message order, with the ordering account from the base
 * panel, an optional subject and a mandatory body. Fill-in and read-out copy values between an
 * OrderCustMsg and the components. Validation checks both texts against the length limits defined
 * on OrderCustMsg.
 */
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.Banking
{
    internal class OrderCustMsgPanel : OrderPanelBase
	{
		#region Constructor

		public OrderCustMsgPanel(Acct[] vOrderAccts) :
			base(vOrderAccts)
		{
		}

		#endregion


		#region Overrides

		protected override void OnFormCreate()
        {
			// The base panel's components are created before the message fields are added.
			base.OnFormCreate();

            m_aSubjectTextComp = AddTextComponent(Txt.Get("OrderCustMsgPanel_Subject"), FormTextInputMode.TextSentenceCase, FormAccessory.None);
			m_aSubjectTextComp.Mandatory = false;

            m_aBodyTextComp = AddMultilineTextComponent(Txt.Get("OrderCustMsgPanel_Message"));
            m_aBodyTextComp.Mandatory = true;

            AddSmallText(Txt.Get("OrderCustMsgPanel_InfoText"));
		}


		protected override void OnFormFillIn(object aObject)
        {
			OrderCustMsg aCustMsg = (OrderCustMsg)aObject;

			this.FillInOrderAcct(aCustMsg.OrderingCustAcct);
			m_aSubjectTextComp.Text = aCustMsg.Subject;
			m_aBodyTextComp.Text = aCustMsg.BodyText;
        }


		protected override void OnFormReadOut(object aObject)
		{
			OrderCustMsg aCustMsg = (OrderCustMsg)aObject;

			aCustMsg.OrderingCustAcct = this.OrderAcct;
			aCustMsg.Subject = m_aSubjectTextComp.Text;
			aCustMsg.BodyText = m_aBodyTextComp.Text;
		}


		/// <summary>
		/// The subject is checked first, and only the first failure is reported. A null subject is
		/// allowed, but a null body is an error. For example, a body one character longer than
		/// MAXBODYTEXTLENGTH returns the body error with that limit filled in.
		/// </summary>
		protected override string OnFormValidate(object aObject)
		{
			string sMessage = null;

			string sSubject = m_aSubjectTextComp.Text;
			if (sSubject != null && sSubject.Length > OrderCustMsg.MAXSUBJECTLENGTH)
			{
                sMessage = string.Format(Txt.Get("OrderCustMsgPanel_Subjecttoolong"), OrderCustMsg.MAXSUBJECTLENGTH);
			}
			else
			{
				string sBodyText = m_aBodyTextComp.Text;
				if (sBodyText == null || sBodyText.Length > OrderCustMsg.MAXBODYTEXTLENGTH)
				{
                    sMessage = string.Format(Txt.Get("OrderCustMsgPanel_Bodytexterror"), OrderCustMsg.MAXBODYTEXTLENGTH);
				}
			}

			return sMessage;
		}

		#endregion


		#region Private variables

		#region Form Components

		private FormTextComponent m_aSubjectTextComp;
		private FormTextComponent m_aBodyTextComp;

		#endregion

		#endregion
	}
}
