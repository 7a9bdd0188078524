using System;
using System.Linq;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	// Panel for setting the currency amount format
	public class SettingsAmountFormatPanel : BankingPanelImpl
	{
		// Constructor
		public SettingsAmountFormatPanel(Model aModel) :
			base(aModel)
		{
			FormIconName = ICONNAME_PREFSNUMBERFORMAT;
			FormTitle = Txt.Get("SettingsAmountFormatPanel_Title");
		}

		// Called by framework when panel is created
		protected override void OnFormCreate()
		{
			AddHeader(Txt.Get("SettingsAmountFormatPanel_AmountFormatHeader"));
			AddSmallText(Txt.Get("SettingsAmountFormatPanel_AmountFormatInfoText"));

			m_aAmountSampleText = AddStaticComponent(null, string.Empty);
			m_aAmountSampleText.TextAlignment = FormTextAlignment.Center;
			m_aAmountSampleText.TextSize = FormTextSize.Medium;

			m_aAmountFormatSelector = AddSelectorComponent(null);
			m_aAmountFormatSelector.Mandatory = true;
			foreach (ModelAmountFormat aFormat in g_vAmountFormats)
				m_aAmountFormatSelector.AddItem(ModelAmountFormatConverter.GetDescription(aFormat), aFormat);

			m_aAmountFormatSelector.ItemSelected += AmountFormatSelector_ItemSelected;
			m_aPrefixCurrencyCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAmountFormatPanel_PrefixCurrencyCheckBox"));
			m_aPrefixCurrencyCheckBox.CheckedChanged += PrefixCurrencyCheckBox_CheckedChanged;
			m_aUseCurrencyCodeCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAmountFormatPanel_UseCurrencyCodeCheckBox"));
			m_aUseCurrencyCodeCheckBox.CheckedChanged += UseCurrencyCodeCheckBox_CheckedChanged;

			AddHeader(Txt.Get("SettingsAmountFormatPanel_BalanceDecimalsHeader"));
			AddSmallText(Txt.Get("SettingsAmountFormatPanel_BalanceDecimalsBodyText"));
			m_aBalanceDecimalsCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAmountFormatPanel_BalanceDecimalsCheckBox"));

			AddHeader(Txt.Get("SettingsAmountFormatPanel_AmountColorHeading"));
			AddSmallText(Txt.Get("SettingsAmountFormatPanel_AmountColorBodyText"));
			m_aRedMinusAmountCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAmountFormatPanel_RedMinusAmountCheckBox"));
			m_aGreenPlusAmountCheckBox = AddCheckBoxComponent(null, Txt.Get("SettingsAmountFormatPanel_GreenPlusAmountCheckBox"));
		}

		// Called by framework when panel shall show the selected objects
		protected override void OnFormFillIn(object aObject)
		{
			ModelAmountFormat aFormat = ViewSettings.AmountFormat;

			// IndexOf returns -1 when the saved format is not selectable; _GetSelectedAmountFormat
			// then falls back to DefaultWithSpaces.
			m_aAmountFormatSelector.SelectedIndex = Array.IndexOf(g_vAmountFormats, aFormat);
			m_aPrefixCurrencyCheckBox.Checked = ViewSettings.PrefixCurrency;
			m_aUseCurrencyCodeCheckBox.Checked = ViewSettings.UseCurrencyCode;
			m_aBalanceDecimalsCheckBox.Checked = ViewSettings.OldStyleAmounts;
			// The settings store "black" flags, so the red and green boxes are their inverses, and
			// read-out inverts them again.
			m_aRedMinusAmountCheckBox.Checked = !ViewSettings.StmtBlackMinusAmount;
			m_aGreenPlusAmountCheckBox.Checked = !ViewSettings.StmtBlackPlusAmount;

			_UpdateAmountSample();
		}

		// Called by framework when panel is submitted and shall read values from the panel components
		protected override void OnFormReadOut(object aObject)
		{
			// The selected format and the flags are stored separately; AmountFlags replaces all
			// flags at once, so each checkbox must be mapped here.
			ViewSettings.AmountFormat = _GetSelectedAmountFormat();

			ModelAmountFlags aFlags = ModelAmountFlags.None;
			if (m_aPrefixCurrencyCheckBox.Checked == true)
				aFlags |= ModelAmountFlags.PrefixCurrency;
			if (m_aUseCurrencyCodeCheckBox.Checked == true)
				aFlags |= ModelAmountFlags.UseCurrencyCode;
			if (m_aBalanceDecimalsCheckBox.Checked == true)
				aFlags |= ModelAmountFlags.BalanceDecimals;
			if (m_aRedMinusAmountCheckBox.Checked == false)
				aFlags |= ModelAmountFlags.BlackMinusAmounts;
			if (m_aGreenPlusAmountCheckBox.Checked == false)
				aFlags |= ModelAmountFlags.BlackPlusAmounts;
			ViewSettings.AmountFlags = aFlags;

			// Applies the new settings to amount inputs straight away, after the settings above
			// are written.
			FormAmount.NumberFormat = ModelAmount.CurrentNumberFormatInfo;
		}


		// AmountFormatSelector selection changed handler
		private void AmountFormatSelector_ItemSelected(object sender, EventArgs e)
		{
			_UpdateAmountSample();
		}

		// PrefixCurrencyCheckBox state changed handler
		private void PrefixCurrencyCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_UpdateAmountSample();
		}

		// UseCurrencyCodeCheckBox state changed handler
		private void UseCurrencyCodeCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			_UpdateAmountSample();
		}


		// Gets the currently selected currency amount format
		private ModelAmountFormat _GetSelectedAmountFormat()
		{
			// NOTE: Selected index maps to currency amount format, because that's the order we set up the items array
			int iIndex = m_aAmountFormatSelector.SelectedIndex;
			// Guards against -1 from an unmatched format and any index past the array.
			if (iIndex >= 0 && iIndex < g_vAmountFormats.Length)
				return g_vAmountFormats[iIndex];
			else
				return ModelAmountFormat.DefaultWithSpaces;
		}

		// Updates the text in the amount sample label
		private void _UpdateAmountSample()
		{
			string sCurrencyCode = ModelRegionInfo.DefaultCurrencyCode;
			ModelAmountFormat aFormat = _GetSelectedAmountFormat();

			// A fixed sample of 1234567.89 shows both grouping and decimal separators in the
			// chosen format.
			ModelAmount aAmount = new ModelAmount(aFormat, 1234567.89M, sCurrencyCode);

			// NOTE: We are separating the currency string with a non-breaking space
			string sCurrency = m_aUseCurrencyCodeCheckBox.Checked ? sCurrencyCode : ModelRegionInfo.GetCurrencySymbol(sCurrencyCode);
			// Example: with prefix on and code on, the sample reads the currency code, a
			// non-breaking space, then the formatted amount.
			string sText = m_aPrefixCurrencyCheckBox.Checked ? sCurrency + "\u00a0" + aAmount.AmountString :
															   aAmount.AmountString + "\u00a0" + sCurrency;

			m_aAmountSampleText.Text = sText;
		}


		// The amount formats we show as available to change to
		private static readonly ModelAmountFormat [] g_vAmountFormats = ModelAmountFormatConverter.GetSelectableFormats(); 


		// Sample amount label
		private FormStaticComponent m_aAmountSampleText;

		// Selector for new currency amount format
		private FormSelectorComponent m_aAmountFormatSelector;

		// Checkbox: Whether to show the currency before the amount
		private FormCheckBoxComponent m_aPrefixCurrencyCheckBox;

		// Checkbox: Whether to show currency code or symbol
		private FormCheckBoxComponent m_aUseCurrencyCodeCheckBox;

		// Checkbox: Whether to show balance decimals
		private FormCheckBoxComponent m_aBalanceDecimalsCheckBox;

		// Checkbox: Show minus amounts in red/black
		private FormCheckBoxComponent m_aRedMinusAmountCheckBox;

		// Checkbox: Show plus amounts in green/black
		private FormCheckBoxComponent m_aGreenPlusAmountCheckBox;
	}
}
