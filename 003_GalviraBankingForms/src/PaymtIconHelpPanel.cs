/*
 * Builds a help dialog that explains the payment icons of one view. The constructor stores the
 * view and the icon list, and OnFormCreate later reads them to add the title, a header naming the
 * view, the view's help text, one small text line per icon showing that icon's base image, and a
 * closing footer text. OnFormFillIn adds nothing, because the content does not depend on any form
 * object.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Dialog with explanation of payment icons.
  /// </summary>
  public class PaymtIconHelpPanel : BankingPanelImpl
  {
    private ViewID       m_nViewID;
    private PaymtIcon[]  m_vnPaymtIcons;
    

    /// <summary>
    /// Shows the payment icon help dialog.
    /// </summary>
    internal PaymtIconHelpPanel(Model aModel, ViewID nViewID, PaymtIcon[] vnPaymtIcons)
      : base(aModel)
    {
      m_nViewID      = nViewID;
      m_vnPaymtIcons = vnPaymtIcons;
    }


    protected override void OnFormCreate()
    {
      // Set title
      //
      this.FormTitle = Txt.Get("PaymtIconHelpPanel_FormTitle");

      // Add header, help text and points
      //
      this.AddHeader(Txt.Format("PaymtIconHelpPanel_Header", ViewName.GetViewDisplayName(m_nViewID)));

      this.AddSmallText(ViewName.GetViewHelpText(m_nViewID));
 
      // Icons appear in the order of the array given to the constructor, and that array must not
      // be null, or the foreach throws.
      foreach (PaymtIcon nPaymtIcon in m_vnPaymtIcons)
      {
        FormStaticComponent aComponent = this.AddStaticComponent(null, PaymtIconName.GetPaymtIconHelpText(m_nViewID, nPaymtIcon));

        aComponent.IconName = PaymtIconName.GetPaymtBaseIconName(nPaymtIcon);

        aComponent.TextSize = FormTextSize.Small;
      }

      this.AddSmallText(Txt.Get("PaymtIconHelpPanel_FooterText"));
    }

    protected override void OnFormFillIn(Object aObject)
    {
    }
  }
}
