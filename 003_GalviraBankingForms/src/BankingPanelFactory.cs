/*
 * Builds the ordered lists of settings panels for the application and for a single account. Some
 * panels are added only when the model OEM settings, the telemetry configuration or the account's
 * type flags call for them. The returned arrays keep the order in which panels are added.
 */
using Galvira.FinModel;
using Galvira.FinModelClient;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.BankingForms
{
	public class BankingPanelFactory
	{
		#region Constants

		/// <summary>
		/// Mask of account type flags whose accounts get the banking and Rundruf panels; see
		/// GetAcctSettingsPanels.
		/// </summary>
		private const AcctTypes				BANKINGACCTTYPES = (AcctTypes)61;

		#endregion

		#region Singleton

		/// <summary>
		/// Shared instance; the methods are virtual, so a derived factory can change the panel
		/// sets.
		/// </summary>
		public static BankingPanelFactory	Singleton = new BankingPanelFactory();

		#endregion

		#region BankingPanelFactory implementation

		public virtual BankingPanelImpl[] GetSettingsPanels(Payments aPayments)
		{
			Model					aModel = aPayments.Model;

			List<BankingPanelImpl>	vPanels = new List<BankingPanelImpl>();

			vPanels.Add(new SettingsOverviewPanel(aModel));

			vPanels.Add(new SettingsAutoPanel(aModel));
			vPanels.Add(new SettingsStatementPanel(aModel));
			vPanels.Add(new SettingsPrintingPanel(aModel));
			vPanels.Add(new SettingsSignalsPanel(aModel));

			if (!ModelOEM.NoAcctFlags)
			{
				vPanels.Add(new SettingsFlagsPanel(aModel));
			}

			if (!ModelOEM.NoOrders)
			{
				vPanels.Add(new SettingsOutboxPanel(aModel));
			}

			vPanels.Add(new SettingsSecurityPanel(aModel));

			// The privacy panel appears only when log uploads are enabled in the telemetry
			// configuration.
			if (FimTelemetryServiceConfig.Uploads.HasFlag(FimTelemetryServiceUploads.Logs))
			{
				vPanels.Add(new SettingsPrivacyPanel(aModel));
			}

			// The theme panel is offered only when no OEM name is configured.
			if (String.IsNullOrEmpty(ModelOEM.OEMName))
			{
				vPanels.Add(new SettingsThemePanel(aModel));
			}

			vPanels.Add(new SettingsAmountFormatPanel(aModel));

			vPanels.Add(new SettingsRegionPanel(aModel));

			vPanels.Add(new SettingsTracingPanel(aModel));

			return vPanels.ToArray();
		}

		public virtual BankingPanelImpl[] GetAcctSettingsPanels(Acct aAcct)
		{
			List<BankingPanelImpl>	vPanels = new List<BankingPanelImpl>();

			AcctTypes				nType = aAcct.AcctType;
			Model					aModel = aAcct.Model;

			vPanels.Add(new AcctSettingsSummaryPanel(aModel, nType));

			// An account whose type has any of the Balance, OnlineBanking or Portfolio flags gets
			// the storage panel.
			if ((nType & (AcctTypes.Balance | AcctTypes.OnlineBanking | AcctTypes.Portfolio)) != 0)
			{
				vPanels.Add(new AcctSettingsStoragePanel(aModel));
			}

			if ((nType & BANKINGACCTTYPES) != 0)
			{
				vPanels.Add(new AcctSettingsBankingPanel(aModel));
				vPanels.Add(new AcctSettingsRundrufPanel(aModel, nType));
			}

			return vPanels.ToArray();
		}

		#endregion
	}
}
