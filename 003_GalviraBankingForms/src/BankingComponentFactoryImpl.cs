using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.Forms;

namespace Galvira.BankingForms {
	//
	// Summary:
	// Form Component Factory. Add all supported Components to FormPanels.
	// 
	public class BankingComponentFactoryImpl : FormComponentFactoryImpl, IBankingComponentFactory {
		//
		// Constructor
		// 
		public BankingComponentFactoryImpl() {
		}

		#region IBankingComponentFactory

		//
		// Summary:
		// Add an Account Selector (Spinner) Component to BankingPanel.
		// 
		public virtual AcctSelectorComponent AddAcctSelectorComponent(BankingPanel aPanel, string sLabel) {
			var aTextView = aPanel.FormAddLabel(sLabel);

			// The panel must be a FormPanelImpl; any other BankingPanel makes this cast throw.
			var aTempPanel = (Galvira.Forms.FormPanelImpl)aPanel;
			var aSpinner = CreateSpinner(aTempPanel);

			// Tweak the layout, to removed the padding that Android usually adds around Spinners.
			var aLayoutParams = aPanel.FormCreateLayoutParams();
			// Pulls the spinner 10 dp to the left to offset the padding Android draws around
			// spinners; example: a 16 dp margin becomes 6 dp.
			aLayoutParams.LeftMargin = aLayoutParams.LeftMargin - Bot.ScaleDP(aPanel.Activity, 10);
			aSpinner.LayoutParameters = aLayoutParams;

			// The BankingComponentFactory adds this View to the panel
			aPanel.FormAddView(aSpinner);

			// The adapter is created with true for this selector; the component owns the spinner
			// event wiring from here.
			var aComponent = new AcctSelectorComponentImpl(aPanel, aSpinner, new AcctChoicesListAdapter(true));
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aSpinner);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a Payee Component to BankingPanel.
		// 
		public virtual PayeeComponent AddPayeeComponent(BankingPanel aPanel, string sLabel) {
			// Add the label and take ownership
			var aTextView = aPanel.FormAddLabel(sLabel);

			var aCompound = CreateCompound(aPanel);

			// Add the avatar image on the left
			var aAvatarLayoutParams = aCompound.CreateElementLayoutParams(SIZEDP_AVATAR);
			// Adjust for height and a little padding
			aAvatarLayoutParams.Height = aAvatarLayoutParams.Width;
			aAvatarLayoutParams.RightMargin = aPanel.HPadding;

			// Adjust for shape color
			var aAvatarView = new BotAvatarView(aPanel.Activity);
			aAvatarView.AvatarColor = Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorBranding);
			aAvatarView.AvatarPlaceholderColor = Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorBrandingText);

			aAvatarView.LayoutParameters = aAvatarLayoutParams;
			aCompound.AddElement(aAvatarView);

			// Add the text field in the middle
			var aTextFieldLayoutParams = aCompound.CreateElementLayoutParams(0);
			var aTextField = CreateAutoCompleteTextView(aPanel, aCompound);
			// Give the text field all the space it wants
			aTextField.LayoutParameters = aTextFieldLayoutParams;
			aCompound.AddElement(aTextField);


			// Add the accessory button on the right
			var aAccessoryButton = aCompound.AddAccessoryButton(Resource.Drawable.ic_menu_payee);

			// Create and initialize the Component and add it to the Panel
			var aBankingPanel = (BankingPanelImpl)aPanel;
			var aComponent = new PayeeComponentImpl(aPanel, aAvatarView, aTextField, aAccessoryButton);
			// The panel keeps a reference to its payee component, so adding a second one replaces
			// the first.
			aBankingPanel.PayeeComponent = aComponent;
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aCompound.CompoundView);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a IBAN Component to BankingPanel.
		// 
		public virtual IbanComponent AddIbanComponent(BankingPanel aPanel, string sLabel) {
			var aTextView = aPanel.FormAddLabel(sLabel);

			var aCompound = CreateCompound(aPanel);
			var aEditText = aCompound.AddEditText();
			var aButton = aCompound.AddAccessoryButton(Resource.Drawable.form_accessory_info);

			var aBankingPanel = (BankingPanelImpl)aPanel;
			var aComponent = new IbanComponentImpl(aPanel, aPanel.Model, aEditText, aButton);
			// As with the payee, the panel holds a single IBAN component and a later one replaces
			// it.
			aBankingPanel.IbanComponent = aComponent;
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aCompound.CompoundView);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a CreditCardNo Component to BankingPanel.
		// 
		public virtual CreditCardNoComponent AddCreditCardNoComponent(BankingPanel aPanel, string sLabel) {
			// Add the label and take ownership
			var aTextView = aPanel.FormAddLabel(sLabel);

			// Requires a FormPanelImpl so CreateEditText can be used with it.
			var aTempPanel = (Galvira.Forms.FormPanelImpl)aPanel;
			var aEditText = CreateEditText(aTempPanel);
			aEditText.LayoutParameters = aPanel.FormCreateLayoutParams();

			// The BankingComponentFactory adds this View to the panel
			aPanel.FormAddView(aEditText);

			// Create and initialize the Component and add it to the Panel
			var aComponent = new CreditCardNoComponentImpl(aPanel, aEditText);
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aEditText);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a Category Component to BankingPanel.
		// 
		public virtual CategoryComponent AddCategoryComponent(BankingPanel aPanel, string sLabel) {
			// Add the label and take ownership
			var aTextView = aPanel.FormAddLabel(sLabel);

			var aCompound = CreateCompound(aPanel);

			// Add the icon image
			var aImageView = new ImageView(aPanel.Activity);
			// Fixed 32 dp category icon on the left of the compound field.
			aImageView.LayoutParameters = aCompound.CreateElementLayoutParams(SIZEDP_CATICON);
			aCompound.AddElement(aImageView);

			// Add the text field in the middle
			var aEditText = aCompound.AddEditText();

			// Add the accessory down list button
			var aAccessoryButton = aCompound.AddAccessoryButton(Resource.Drawable.form_accessory_dropdown);

			// Create and initialize the Component and add it to the Panel
			var aComponent = new CategoryComponentImpl(aPanel, aImageView, aEditText, aAccessoryButton);
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aCompound.CompoundView);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a Category Icon Selector Component to BankingPanel.
		// 
		public virtual CategoryIconSelectorComponent AddCategoryIconSelectorComponent(BankingPanel aPanel, string sLabel) {
			var aTextView = aPanel.FormAddLabel(sLabel);

			// Requires a FormPanelImpl so CreateSpinner can be used with it.
			var aTempPanel = (Galvira.Forms.FormPanelImpl)aPanel;
			var aSpinner = CreateSpinner(aTempPanel);
			aSpinner.LayoutParameters = aPanel.FormCreateLayoutParams();

			// The BankingComponentFactory adds this View to the panel
			aPanel.FormAddView(aSpinner);

			var aComponent = new CategoryIconSelectorComponentImpl(aPanel, aSpinner);
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aSpinner);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a FlagSelector Component to BankingPanel
		// 
		public virtual FlagSelectorComponent AddFlagSelectorComponent(BankingPanel aPanel, string sLabel) {
			var aTextView = aPanel.FormAddLabel(sLabel);

			var aTempPanel = (Galvira.Forms.FormPanelImpl)aPanel;
			var aSpinner = CreateSpinner(aTempPanel);
			aSpinner.LayoutParameters = aPanel.FormCreateLayoutParams();

			// The BankingComponentFactory adds this View to the panel
			aPanel.FormAddView(aSpinner);

			var aComponent = new FlagSelectorComponentImpl(aPanel, aSpinner);
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aSpinner);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a Payment Header Component to BankingPanel.
		// 
		public virtual PaymtHeaderComponent AddPaymtHeaderComponent(BankingPanel aPanel, string sLabel) {
			// Add the label and take ownership
			var aTextView = aPanel.FormAddLabel(sLabel);

			// The header is inflated from a layout resource and sized like other full-width form
			// views.
			var aView = aPanel.FormInflateLayout(Resource.Layout.paymtheader);
			aView.LayoutParameters = aPanel.FormCreateLayoutParams();

			// The BankingComponentFactory adds this View to the panel
			aPanel.FormAddView(aView);

			// Create and initialize the Component and add it to the Panel
			var aComponent = new PaymtHeaderComponentImpl(aPanel, aView);
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aView);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		//
		// Summary:
		// Add a Portfolio Item Header Component to BankingPanel.
		// 
		public virtual PortfItemHeaderComponent AddPortfItemHeaderComponent(BankingPanel aPanel, string sLabel) {
			// Add the label and take ownership
			var aTextView = aPanel.FormAddLabel(sLabel);

			var aView = aPanel.FormInflateLayout(Resource.Layout.portfitemheader);
			aView.LayoutParameters = aPanel.FormCreateLayoutParams();

			// The BankingComponentFactory adds this View to the panel
			aPanel.FormAddView(aView);

			// Create and initialize the Component and add it to the Panel
			var aComponent = new PortfItemHeaderComponentImpl(aPanel, aView);
			aComponent.SetLabelTextView(aTextView, sLabel);
			aComponent.SetComponentView(aView);
			aPanel.AddComponent(aComponent);
			return aComponent;
		}
		#endregion

		const int SIZEDP_AVATAR = 44;
		const int SIZEDP_CATICON = 32;
	}
}
