using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Page to add PayPal account.
	/// </summary>
	internal sealed class NewAcctPayPalAcctPanel : NewAcctAcctPanel
	{
		private FormCheckBoxComponent m_aOnlineCheckBox;


		public NewAcctPayPalAcctPanel(Model aModel)
			: base(aModel, AcctTypes.PayPal)
		{}


		protected override void OnFormCreate()
		{
			base.OnFormCreate();
			AddAcctNameComponent();
			AddAcctCurrencyComponent();
			AddHeader(Txt.Get("NewAcctPayPalAcctPanel_OnlineHeading"));
			AddSmallText(Txt.Get("NewAcctPayPalAcctPanel_OnlineBodyText"));
			m_aOnlineCheckBox = AddCheckBoxComponent(null, Txt.Get("NewAcctPayPalAcctPanel_OnlineCheckBox"));
		}


		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			// Online sync through the PayPal API is offered by default every time the page is
			// filled in.
			m_aOnlineCheckBox.Checked = true;
		}


		protected override void OnFormReadOut(object aObject)
		{
			base.OnFormReadOut(aObject);
			NewAcctWizard aWizard = (NewAcctWizard)aObject;
			// When checked, the wizard goes on to the API credential page; when unchecked, it
			// finishes as a local account.
			aWizard.BankingMethod = m_aOnlineCheckBox.Checked ? BankingMethods.PayPalAPI : BankingMethods.Local;
		}


		public override FormWizardButton FormWizardRightButton
		{
			get
			{
				// The button shows Next while the online box is ticked and Add otherwise. A null
				// box means the form has not been created yet.
				if (m_aOnlineCheckBox == null)
				{
					return FormWizardButton.NextButton;
				}
				else if (m_aOnlineCheckBox.Checked)
				{
					return FormWizardButton.NextButton;
				}
				else
				{
					return FormWizardButton.AddButton;
				}
			}
		}
	}
}
