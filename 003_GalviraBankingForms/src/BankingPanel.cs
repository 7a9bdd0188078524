/*
 * Base class for banking form panels. It holds the Model, creates Payments and OnlineBanking on
 * first use through abstract factory methods, and builds selector items for currencies and
 * countries. Components are created through one static IBankingComponentFactory shared by all
 * panels, which must be assigned before any Add...Component helper runs. AddCategorySection adds a
 * category field and, on mobile and tablet devices, a toolbar button whose handlers write the
 * category text to the form object and open the category picker; OnFormDestroy detaches those
 * handlers. Printing is delegated to objects implementing IPrintableObject.
 */
using System;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	/*************************************************************************************************/
	public abstract class BankingPanel : FormPanelImpl
	{
		public const string ICONNAME_ACCTICONPREFIX = "AcctIcon_";
		public const string ICONNAME_VIEWICONPREFIX = "ViewIcon_";

		/// <summary>
		/// Each ICONNAME_TOOL... name below begins with this prefix.
		/// </summary>
		public const string ICONNAME_TOOLICONPREFIX = "Tool";
		public const string ICONNAME_PREFSAUTOS = "PrefsAutos";
		public const string ICONNAME_PREFSBANKING = "PrefsBanking";
		public const string ICONNAME_PREFSFAVORITES = "PrefsFavorites";
		public const string ICONNAME_PREFSFLAGS = "PrefsFlags";
		public const string ICONNAME_PREFSMONITOR = "PrefsMonitor";
		public const string ICONNAME_PREFSNOTIFY = "PrefsNotify";
		public const string ICONNAME_PREFSNUMBERFORMAT = "PrefsNumberFormat";
		public const string ICONNAME_PREFSOUTBOX = "PrefsOutbox";
		public const string ICONNAME_PREFSPHOTO = "PrefsPhoto";
		public const string ICONNAME_PREFSPRINTING = "PrefsPrinting";
		public const string ICONNAME_PREFSPRIVACY = "PrefsPrivacy";
		public const string ICONNAME_PREFSPROXY = "PrefsProxy";
		public const string ICONNAME_PREFSREGION = "PrefsRegion";
		public const string ICONNAME_PREFSREPLENISH = "PrefsReplenish";
		public const string ICONNAME_PREFSRUNDRUF = "PrefsRundruf";
		public const string ICONNAME_PREFSSECURITY = "PrefsSecurity";
		public const string ICONNAME_PREFSSOUNDS = "PrefsSounds";
		public const string ICONNAME_PREFSSTATEMENT = "PrefsStatement";
		public const string ICONNAME_PREFSSTORAGE = "PrefsStorage";
		public const string ICONNAME_PREFSSUMMARY = "PrefsSummary";
		public const string ICONNAME_PREFSTHEME = "PrefsTheme";
		public const string ICONNAME_PREFSTRACING = "PrefsTracing";

		public const string ICONNAME_TOOLCATEGORY = "ToolCategory";
		public const string ICONNAME_TOOLFLAG = "ToolFlag";
		public const string ICONNAME_TOOLFLAGOK = "ToolFlagOK";
		public const string ICONNAME_TOOLNEWORDER = "ToolNewOrder";
		public const string ICONNAME_TOOLSPLIT = "ToolSplit";
		public const string ICONNAME_TOOLBATCH = "ToolBatch";
		public const string ICONNAME_TOOLALARM = "ToolAlarm";
		public const string ICONNAME_TOOLALARMOFF = "ToolAlarmOff";

		private Model m_aModel;
		private Payments m_aPayments;
		private OnlineBanking m_aBanking;

		/// <summary>
		/// Static, so one factory serves every panel instance; the Add...Component helpers
		/// dereference it without a null check.
		/// </summary>
		private static IBankingComponentFactory g_aComponentFactory;
		/// <summary>
		/// Set by AddCategoryComponent; the category toolbar and both category handlers depend on
		/// it.
		/// </summary>
		private CategoryComponent m_aCategoryComponent;
		private FormToolbarComponent m_aCategoryToolbarComponent;

		/*---------------------------------------------------------------------------------------------*/
		protected BankingPanel(Model aModel)
		{
			m_aModel = aModel;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected abstract Payments CreatePayments();

		/*---------------------------------------------------------------------------------------------*/
		protected abstract OnlineBanking CreateBanking();

		/*---------------------------------------------------------------------------------------------*/
		protected abstract void ShowPaymtMenu(FormToolbarComponent aToolbarComponent, PaymtMenu aMenu);

		/*---------------------------------------------------------------------------------------------*/
		protected abstract void OpenBrowser(string sURL);

		/*---------------------------------------------------------------------------------------------*/
		protected override void OnFormDestroy()
		{
			// Both handlers are attached only when the toolbar was created, so the toolbar field
			// decides whether to detach them; the category component itself stays referenced.
			if (m_aCategoryToolbarComponent != null)
			{
				m_aCategoryComponent.TextChanged -= CategoryComponent_TextChanged;
				m_aCategoryToolbarComponent.Click -= CategoryToolbarComponent_Click;
				m_aCategoryToolbarComponent = null;
			}

			base.OnFormDestroy();
		}

		//-------------------------------------------------------------------------------------------------------------------------
		// Platform services

		/*---------------------------------------------------------------------------------------------*/
		public static IBankingComponentFactory BankingComponentFactory
		{
			get
			{
				return g_aComponentFactory;
			}
			set
			{
				g_aComponentFactory = value;
			}
		}

		//-------------------------------------------------------------------------------------------------------------------------
		// Partial FormPanel implementation

		/*---------------------------------------------------------------------------------------------*/
		public Model Model
		{
			get
			{
				return m_aModel;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		public Payments Payments
		{
			get
			{
				// Created on first read. The protected setter can replace it, and assigning null
				// makes the next read call CreatePayments again.
				if (m_aPayments == null)
				{
					m_aPayments = CreatePayments();
				}

				return m_aPayments;
			}

			protected set
			{
				m_aPayments = value;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		public OnlineBanking Banking
		{
			get
			{
				// Created through CreateBanking on first read and kept once it is non-null; there
				// is no setter to replace it.
				if (m_aBanking == null)
				{
					m_aBanking = CreateBanking();
				}

				return m_aBanking;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		public IFormSelectorItem[] GetCurrencyItems(AcctCurrencyTypes nTypes)
		{
			// Builds one selector item per currency, in the order ModelRegionInfo returns them.
			AcctCurrencyInfo[] vCurrencies = ModelRegionInfo.GetCurrencies(nTypes);

			int nCount = vCurrencies.Length;
			FormSelectorItem[] vItems = new FormSelectorItem[nCount];

			for (int i = 0; i < nCount; i++)
			{
				AcctCurrencyInfo aCurrency = vCurrencies[i];
				vItems[i] = new FormSelectorItem(aCurrency);
			}

			return vItems;
		}

		/*---------------------------------------------------------------------------------------------*/
		public IFormSelectorItem[] GetCountryItems(params string[] vsCountries)
		{
			AcctCountryInfo[] vCountries;
			// None (or null) means every known country; a given list keeps its order and silently drops
			// codes that are not found.
			if (vsCountries == null || vsCountries.Length == 0)
			{
				vCountries = ModelRegionInfo.GetCountries();
			}
			else
			{
				List<AcctCountryInfo> aCountryList = new List<AcctCountryInfo>();
				// Example: ("DE", "XX") yields a single item when "XX" is not found.
				foreach (string sCountry in vsCountries)
				{
					AcctCountryInfo aCountry = ModelRegionInfo.FindCountry(sCountry);
					if (aCountry != null)
					{
						aCountryList.Add(aCountry);
					}
				}

				vCountries = aCountryList.ToArray();
			}

			int nCount = vCountries.Length;
			FormSelectorItem[] vItems = new FormSelectorItem[nCount];

			for (int i = 0; i < nCount; i++)
			{
				AcctCountryInfo aCountry = vCountries[i];
				vItems[i] = new FormSelectorItem(aCountry);
			}

			return vItems;
		}

		/*---------------------------------------------------------------------------------------------*/
		public SepaBankInfo GetBankInfo(string sIBAN)
		{
			SepaBankInfo aBankInfo = null;

			// When TryCapture cannot parse the text, the IBAN it returns is null, and null is
			// returned without querying the service.
			SepaIBAN tCapturedIBAN = SepaIBAN.TryCapture(sIBAN);
			if (!tCapturedIBAN.IsNull)
			{
				aBankInfo = Model.BankInfoService.FindBankInfo(tCapturedIBAN);
				if (aBankInfo != null && tCapturedIBAN.CountryCode == "DE")
				{
					// In some cases the institutes have multiple IBANs with multiple BICs. The bank
					// info service doesn't detect the BIC issued for the captured IBAN. So if the IBAN is
					// for a German institute we try to find the BIC for the specific IBAN.
					string sBankCode = SepaIBAN.GetGermanBankCode(tCapturedIBAN.IBAN);
					string sAcctNo = SepaIBAN.GetGermanAcctNo(tCapturedIBAN.IBAN);
					// The IBAN output is discarded and only the BIC is used; an empty BIC leaves
					// the service's BIC unchanged.
					Model.DetermineIBAN("DE", sBankCode, sAcctNo, out _, out string sBIC);
					if (!string.IsNullOrEmpty(sBIC))
					{
						// The BIC is written onto the SepaBankInfo object that the service
						// returned.
						aBankInfo.BIC = new SepaBIC(sBIC);
					}
				}
			}

			return aBankInfo;
		}
		/*---------------------------------------------------------------------------------------------*/
		public override bool FormPrintable(object aObject)
		{
			// True only for an IPrintableObject whose CanCreateReport is set.
			return (aObject is IPrintableObject aPrintableObject) && aPrintableObject.CanCreateReport;
		}

		/*---------------------------------------------------------------------------------------------*/
		public override ReportPageFormat FormPageFormat
		{
			get
			{
				return m_aModel.GetFormsPageFormat();
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		public override ReportDocument FormCreateReport(object aObject)
		{
			// Unlike FormPrintable, this does not check CanCreateReport; objects that are not
			// printable yield null.
			ReportDocument aReport = (aObject is IPrintableObject aPrintableObject) ? aPrintableObject.CreateReport() : null;
			return aReport;
		}

		//-------------------------------------------------------------------------------------------------------------------------
		// Protected Interface

		/*---------------------------------------------------------------------------------------------*/
		protected void InvokeUI(Action fnAction)
		{
			// Lets subclasses run an action through the form's FormInvokeUI.
			FormInvokeUI(fnAction);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected AcctSelectorComponent AddAcctSelectorComponent(string sLabel = null)
		{
			return g_aComponentFactory.AddAcctSelectorComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected PayeeComponent AddPayeeComponent(string sLabel = null)
		{
			return g_aComponentFactory.AddPayeeComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected IbanComponent AddIbanComponent(string sLabel)
		{
			IbanComponent aIbanComponent = g_aComponentFactory.AddIbanComponent(this, sLabel);
			// The IBAN helper is enabled only when the default region country code is "DE", the
			// same country that GetBankInfo treats specially.
			aIbanComponent.HasIbanHelper = ModelRegionInfo.DefaultCountryCode == "DE";

			return aIbanComponent;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected CreditCardNoComponent AddCreditCardNoComponent(string sLabel)
		{
			return g_aComponentFactory.AddCreditCardNoComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected CategoryComponent AddCategorySection()
		{
			// Nothing is added when ModelOEM.NoCategories is set or the model has no categories.
			// The return value is then whatever m_aCategoryComponent already holds, or null if no
			// component was created earlier.
			if (!ModelOEM.NoCategories && !Model.Categories.IsEmpty)
			{
				AddDivider();
				AddCategoryComponent(Txt.Get("BankingPanel_CategoryLabel"));
				// Fills the component that AddCategoryComponent just stored in the field.
				m_aCategoryComponent.Categories = Model.Categories.GetCategories(PseudoCategories.None, null, false);
				// The toolbar is added only on mobile and tablet devices.
				if (App.Singleton.DeviceType == AppDeviceType.Mobile || App.Singleton.DeviceType == AppDeviceType.Tablet)
				{
					AddCategoryToolbar();
				}
			}

			return m_aCategoryComponent;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected CategoryComponent AddCategoryComponent(string sLabel)
		{
			m_aCategoryComponent = g_aComponentFactory.AddCategoryComponent(this, sLabel);
			return m_aCategoryComponent;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected FormToolbarComponent AddCategoryToolbar()
		{
			// The toolbar needs a category component, so calling this before AddCategoryComponent
			// adds nothing and returns null.
			if (m_aCategoryComponent == null)
			{
				return null;
			}

			// AddToolbarComponent may return null; then no handlers are attached and OnFormDestroy
			// has nothing to detach.
			m_aCategoryToolbarComponent = AddToolbarComponent(FormButtonKind.Text);
			if (m_aCategoryToolbarComponent != null)
			{
				m_aCategoryToolbarComponent.ImageName = ICONNAME_TOOLCATEGORY;
				m_aCategoryToolbarComponent.Caption = Txt.Get("BankingPanel_CategoryToolCaption");
				m_aCategoryToolbarComponent.HelpText = Txt.Get("BankingPanel_CategoryToolHelpText");
				
				m_aCategoryToolbarComponent.Click += CategoryToolbarComponent_Click;
				m_aCategoryComponent.TextChanged += CategoryComponent_TextChanged;
			}

			return m_aCategoryToolbarComponent;
		}

		/*---------------------------------------------------------------------------------------------*/
		protected CategoryIconSelectorComponent AddCategoryIconSelectorComponent(string sLabel)
		{
			return g_aComponentFactory.AddCategoryIconSelectorComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected FlagSelectorComponent AddFlagSelectorComponent(string sLabel)
		{
			return g_aComponentFactory.AddFlagSelectorComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected PaymtHeaderComponent AddPaymtHeaderComponent(string sLabel)
		{
			return g_aComponentFactory.AddPaymtHeaderComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		protected PortfItemHeaderComponent AddPortfItemHeaderComponent(string sLabel)
		{
			return g_aComponentFactory.AddPortfItemHeaderComponent(this, sLabel);
		}

		/*---------------------------------------------------------------------------------------------*/
		private void CategoryComponent_TextChanged(object aSender, EventArgs e)
		{
			if (FormToolbarVisible)
			{
				// Writes the category text straight into the form object only while the toolbar is
				// visible. FormObject must implement ICategorizableObject, or the cast throws
				// InvalidCastException.
				ICategorizableObject aObject = (ICategorizableObject)FormObject;
				aObject.UserCategory = m_aCategoryComponent.Text;
			}
		}

		/*---------------------------------------------------------------------------------------------*/
		private void CategoryToolbarComponent_Click(object aSender, EventArgs e)
		{
			// Both references are checked because OnFormDestroy sets the toolbar field to null.
			if (m_aCategoryComponent != null && m_aCategoryToolbarComponent != null)
			{
				m_aCategoryComponent.ToolPickCategory(m_aCategoryToolbarComponent);
			}
		}
	}
}
