/*
 * Edits a customer message order: an ordering account, an optional subject and a required body.
 * OnFormFillIn copies the order into the controls and OnFormReadOut writes them back. Both use the
 * components created in OnFormCreate.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
  internal class OrderCustMsgPanel : BankingPanelImpl
  {
    /// <summary>
    /// Candidate accounts supplied by the caller, handed to the selector when the form is created.
    /// </summary>
    Acct[] m_vOrderAccts;

    AcctSelectorComponent m_aAcctSelectorComp;
    FormTextComponent m_aSubjectTextComp;
    FormTextComponent m_aBodyTextComp;

    public OrderCustMsgPanel(Model aModel, Acct[] vOrderAccts) : base(aModel)
    {
      m_vOrderAccts = vOrderAccts;
    }

    protected override void OnFormCreate()
    {
      FormTitle = OutboxOrder.GetOrderTypeText(OutboxOrderType.CustMsg);
      m_aAcctSelectorComp = AddAcctSelectorComponent();
      m_aAcctSelectorComp.Accts = m_vOrderAccts;
      m_aAcctSelectorComp.Mandatory = true;

      AddHeader(Txt.Get("OrderCustMsgPanel_MessageHeader"));
      m_aSubjectTextComp = AddTextComponent(Txt.Get("OrderCustMsgPanel_Subject"), FormTextInputMode.Sentences);
      m_aSubjectTextComp.Mandatory = false;

      m_aBodyTextComp = AddMultilineTextComponent(Txt.Get("OrderCustMsgPanel_Message"));
      m_aBodyTextComp.Mandatory = true;
      // Sets the body editor to show between 10 and 20 lines.
      m_aBodyTextComp.MinMultipleLines = 10;
      m_aBodyTextComp.MaxMultipleLines = 20;

      AddSmallText(Txt.Get("OrderCustMsgPanel_InfoText"));
    }

    protected override void OnFormFillIn(object aObject)
    {
      OrderCustMsg aOrder = (OrderCustMsg)aObject;
      
      m_aAcctSelectorComp.SelectedAcct = aOrder.OrderingCustAcct;

      m_aSubjectTextComp.Text = aOrder.Subject;
      m_aBodyTextComp.Text = aOrder.BodyText;
    }

    protected override void OnFormReadOut(object aObject)
    {
      OrderCustMsg aOrder = (OrderCustMsg)aObject;

      aOrder.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
      aOrder.Subject = m_aSubjectTextComp.Text;
      aOrder.BodyText = m_aBodyTextComp.Text;
    }
    /// <summary>
    /// Returns at most one message: the subject is checked first and the body only if the subject
    /// passes. A 36-character subject fails, while a null subject is allowed. A null body, or a
    /// body over 2048 characters, fails. The limit is inserted into the message text.
    /// </summary>
    protected override string OnFormValidate(object aObject)
    {
      string sErrorMessage = null;

      string sSubject = m_aSubjectTextComp.Text;
      if ((sSubject != null) && (sSubject.Length > 35))
      {
        sErrorMessage = String.Format(Txt.Get("OrderCustMsgPanel_SubjectTooLong"), 35);
      }
      else
      {
        string sBodyText = m_aBodyTextComp.Text;
        if ((sBodyText == null) ||
            (sBodyText.Length > 2048))
        {
          sErrorMessage = String.Format(Txt.Get("OrderCustMsgPanel_BodyTextError"), 2048);
        }
      }
      return sErrorMessage;
    }

  }



}
