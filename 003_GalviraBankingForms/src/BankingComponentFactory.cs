using System;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Implements IBankingComponentFactory.
	/// </summary>
	public class BankingComponentFactory : IBankingComponentFactory
	{
		/// <summary>
		/// Creates a new account selector component within the given FormPanel.
		/// </summary>

		public AcctSelectorComponent AddAcctSelectorComponent(BankingPanel aPanel, string sLabel)
		{
			// The label is added before the spinner, so in the form it sits above the control it
			// names.
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			Spinner aSpinner = new Spinner(aPanel.Activity);

			var layoutParams = aPanel.FormCreateLayoutParams(16, 0, 16);
			// The spinner is pulled 10dp further left than the standard form margin, scaled to the
			// device density.
			layoutParams.LeftMargin -= Galvira.BotUtil.Bot.ScaleDP(aPanel.Activity, 10.0);

			aSpinner.LayoutParameters = layoutParams;
			aPanel.FormAddView(aSpinner);

			// Create the object.
			AcctSelectorComponent aSelector = new AcctSelectorComponentImpl(aPanel, aSpinner, new AcctChoicesListAdapter(true));

			// Initialize common component properties.
			aSelector.SetLabelTextView(aLabelView, sLabel);
			aSelector.SetComponentView(aSpinner);

			// Add the control to the form.
			aPanel.AddComponent(aSelector);

			return aSelector;
		}
		
		/// <summary>
		/// Creates a new payee component within the given FormPanel.
		/// </summary>

		public PayeeComponent AddPayeeComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);

			//
			// Format a row and its label.
			//

			int nImageViewSize = BotUtil.Bot.ScaleDP(aPanel.Activity, 44.0);
            // Opens a three-column row: the avatar column's width equals the avatar's scaled size,
            // the middle column is 0 and the last is 48. Views added afterwards fill these columns
            // in order.
            View aRow = aPanel.FormBeginRow(new int[] { nImageViewSize, 0, 48 });

            //
            // Format the payee's avatar image view.
            //

            var avatarImageView = new Galvira.BotUtil.BotAvatarView(aPanel.Activity);
			avatarImageView.AvatarColor = Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorBranding);
			avatarImageView.AvatarPlaceholderColor = Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorBrandingText);

			var layoutParams = aPanel.FormCreateLayoutParams(16, 0, 16);
			// Forces the avatar square at the same scaled 44dp used for the row's first column, so
			// the image fills its column exactly.
			layoutParams.Width = layoutParams.Height = nImageViewSize;
            // The panel's horizontal padding separates the avatar from the name field.
            layoutParams.RightMargin = aPanel.HPadding;
			avatarImageView.LayoutParameters = layoutParams;

			aPanel.FormAddView(avatarImageView);

			//
			// Format the payee name as an AutoCompleteTextView.
			//
			
			AutoCompleteTextView aAutoCompleteTextView = new AutoCompleteTextView(aPanel.Activity);
			aAutoCompleteTextView.SetMinimumHeight(aPanel.RowHeight);
			aAutoCompleteTextView.SetTextColor(Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorTextPrimary));
			layoutParams = aPanel.FormCreateLayoutParams(16, 0, 16);
			// The name field follows the avatar directly; the avatar's right margin already
			// supplies the gap.
			layoutParams.LeftMargin = 0;
			aAutoCompleteTextView.LayoutParameters = layoutParams;
			aPanel.FormAddView(aAutoCompleteTextView);

			//
			// Format the addressbook button.
			//

			var aButton = new ImageButton(aPanel.Activity, null, Resource.Attribute.borderlessButtonStyle);
			aButton.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aButton.SetImageDrawable(Galvira.BotUtil.BotTheme.CreateIconDrawable(aPanel.Activity, Resource.Drawable.form_dropdown));
			aButton.SetScaleType(ImageView.ScaleType.Center);
			aPanel.FormAddView(aButton);

			// Create the object.
			var me = (BankingPanelImpl)aPanel;
			// The cast requires the panel to be a BankingPanelImpl; any other BankingPanel throws
			// InvalidCastException. The component is kept on the panel, so calling this twice on
			// one panel replaces the earlier reference.
			me.PayeeComponent = new PayeeComponentImpl(aPanel, avatarImageView, aAutoCompleteTextView, aButton);

			// Initialize common component properties.
			me.PayeeComponent.SetLabelTextView(aLabelView, sLabel);
			// The whole row, not just the text field, becomes the component's view, so the avatar
			// and button are treated as part of the component.
			me.PayeeComponent.SetComponentView(aRow);

			// Add the control to the form.
			aPanel.AddComponent(me.PayeeComponent);

			return me.PayeeComponent;
		}
		
		/// <summary>
		/// Creates a new Iban component within the given FormPanel.
		/// </summary>

		public IbanComponent AddIbanComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			
			EditText aTextEdit;
			ImageButton aButton;
			// The helper builds the text field, the info button and their row, and returns the row
			// through the out parameters.
			View aRow = aPanel.FormAddEditTextAndImageButton(Resource.Drawable.ic_info, out aTextEdit, out aButton);

			// Create the object.
			var me = (BankingPanelImpl)aPanel;
			// Like the payee, the IBAN component is stored on the panel through a cast to
			// BankingPanelImpl, so only one per panel is reachable there.
			me.IbanComponent = new IbanComponentImpl(aPanel, aPanel.Model, aTextEdit, aButton);

			// Initialize common component properties.
			me.IbanComponent.SetLabelTextView(aLabelView, sLabel);
			// The component view is the row, so the info button belongs to the component together
			// with the field.
			me.IbanComponent.SetComponentView(aRow);

			// Add the control to the form.
			aPanel.AddComponent(me.IbanComponent);

			return me.IbanComponent;
		}

		/// <summary>
		/// Creates a new credit card component within the given FormPanel.
		/// </summary>

		public CreditCardNoComponent AddCreditCardNoComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			EditText aTextEdit = new EditText(aPanel.Activity);
			aTextEdit.SetTextColor(Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorTextPrimary));
			aTextEdit.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aTextEdit.SetMinimumHeight(aPanel.RowHeight);
			aPanel.FormAddView(aTextEdit);

			// Create the object.
			CreditCardNoComponent aCreditCardNoComponent = new CreditCardNoComponentImpl(aPanel, aTextEdit);

			// Initialize common component properties.
			aCreditCardNoComponent.SetLabelTextView(aLabelView, sLabel);
			aCreditCardNoComponent.SetComponentView(aTextEdit);

			// Add the control to the form.
			aPanel.AddComponent(aCreditCardNoComponent);

			return aCreditCardNoComponent;
		}

		/// <summary>
		/// Creates a new category component within the given FormPanel.
		/// </summary>

		public CategoryComponent AddCategoryComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);

			//
			// Format a row and its label.
			//

            View aRow = aPanel.FormBeginRow(new int[] { 32, 0, 48 });

            //
            // Format the category image view.
            //

            var aImageView = new ImageView(aPanel.Activity);
			aImageView.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aPanel.FormAddView(aImageView);

			//
			// Format the category text.
			//
			
			EditText aEditTextView = new EditText(aPanel.Activity);
			aEditTextView.SetMinimumHeight(aPanel.RowHeight);
			aEditTextView.SetTextColor(Galvira.BotUtil.BotTheme.GetColor(aPanel.Activity, Resource.Attribute.shinyColorTextPrimary));
			aEditTextView.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aPanel.FormAddView(aEditTextView);

			//
			// Format the dropdown button.
			//

			var aButton = new ImageButton(aPanel.Activity, null, Resource.Attribute.borderlessButtonStyle);
			aButton.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aButton.SetImageDrawable(Galvira.BotUtil.BotTheme.CreateIconDrawable(aPanel.Activity, Resource.Drawable.form_dropdown));
			aButton.SetScaleType(ImageView.ScaleType.Center);
			aPanel.FormAddView(aButton);

			// Create the object.
			CategoryComponent aCategoryComponent = new CategoryComponentImpl(aPanel, aImageView, aEditTextView, aButton);

			// Initialize common component properties.
			aCategoryComponent.SetLabelTextView(aLabelView, sLabel);
			// The row holds the icon, text and dropdown button, so it is used as the component
			// view rather than the text field alone.
			aCategoryComponent.SetComponentView(aRow);

			// Add the control to the form.
			aPanel.AddComponent(aCategoryComponent);

			return aCategoryComponent;
		}

		/// <summary>
		/// Creates a new category-icon selector component within the given FormPanel.
		/// </summary>

		public CategoryIconSelectorComponent AddCategoryIconSelectorComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			Spinner aSpinner = new Spinner(aPanel.Activity);
			aSpinner.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aSpinner.SetMinimumHeight(aPanel.RowHeight);
			aPanel.FormAddView(aSpinner);

			// Create the object.
			var aCategoryIconSelector = new CategoryIconSelectorComponentImpl(aPanel, aSpinner);

			// Initialize common component properties.
			aCategoryIconSelector.SetLabelTextView(aLabelView, sLabel);
			aCategoryIconSelector.SetComponentView(aSpinner);

			// Add the control to the form.
			aPanel.AddComponent(aCategoryIconSelector);

			return aCategoryIconSelector;
		}

		/// <summary>
		/// Creates a new flag selector component within the given FormPanel.
		/// </summary>

		public FlagSelectorComponent AddFlagSelectorComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			var aSpinner = new Spinner(aPanel.Activity);
			aSpinner.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aSpinner.SetMinimumHeight(aPanel.RowHeight);
			aPanel.FormAddView(aSpinner);

			// Create the object.
			var aFlagSelector = new FlagSelectorComponentImpl(aPanel, aSpinner);

			// Initialize common component properties.
			aFlagSelector.SetLabelTextView(aLabelView, sLabel);
			aFlagSelector.SetComponentView(aSpinner);

			// Add the control to the form.
			aPanel.AddComponent(aFlagSelector);

			return aFlagSelector;
		}

		/// <summary>
		/// Creates a new payment header component within the given FormPanel.
		/// </summary>

		public PaymtHeaderComponent AddPaymtHeaderComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			// The header content comes from an inflated layout; the component wraps that view
			// rather than building child views in code.
			var aView = aPanel.FormInflateLayout(Resource.Layout.paymtheader);
			aView.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aPanel.FormAddView(aView);

			// Create the object.
			var aHeader = new PaymtHeaderComponentImpl(aPanel, aView);

			// Initialize common component properties.
			aHeader.SetLabelTextView(aLabelView, sLabel);
			aHeader.SetComponentView(aView);

			// Add the control to the form.
			aPanel.AddComponent(aHeader);

			return aHeader;
		}

		/// <summary>
		/// Creates a new portfolio item header component within the given FormPanel.
		/// </summary>

		public PortfItemHeaderComponent AddPortfItemHeaderComponent(BankingPanel aPanel, string sLabel)
		{
			TextView aLabelView = aPanel.FormAddLabel(sLabel);
			// Built the same way as the payment header, but from the portfolio item layout.
			var aView = aPanel.FormInflateLayout(Resource.Layout.portfitemheader);
			aView.LayoutParameters = aPanel.FormCreateLayoutParams(16, 0, 16);
			aPanel.FormAddView(aView);

			// Create the object.
			var aHeader = new PortfItemHeaderComponentImpl(aPanel, aView);

			// Initialize common component properties.
			aHeader.SetLabelTextView(aLabelView, sLabel);
			aHeader.SetComponentView(aView);

			// Add the control to the form.
			aPanel.AddComponent(aHeader);

			return aHeader;
		}
	}
}
