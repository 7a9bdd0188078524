/*
 * Builds a settings menu whose entries use state that is supplied later. The constructor adds each
 * item with a lambda that reads m_aPayments or m_fnNavigateView only when the item is chosen.
 * ChooseSettings sets both fields and then calls Choose, and the items rely on that order.
 */
using System;
using Android.App;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Menu with general settings and contacts; category, order and exchange rate entries are only
	/// added for the "VALNORIA" OEM, and orders also require that ModelOEM.NoOrders is false.
	/// </summary>
	public class SettingsMenu : BotMenu
	{
		public SettingsMenu(Activity aActivity) : base(aActivity)
		{
			AddItem(Resource.String.settingsmenu_general, Resource.Drawable.ic_tool_settings,
				(aMenu, e) =>
				{
					m_aPayments.ShowSettings();
				});

			AddItem(Resource.String.settingsmenu_contacts, Resource.Drawable.ic_menu_bankingsettings,
				(aMenu, e) =>
				{
					_NavigateTo(ViewID.View_AssistData);
				});

			// The OEM name is compared exactly and read only once, when the menu is built.
			if (ModelOEM.OEMName == "VALNORIA")
			{
				AddItem(ViewName.GetViewDisplayName(ViewID.View_Category), Resource.Drawable.ic_menu_category,
					(aMenu, e) =>
					{
						_NavigateTo(ViewID.View_Category);
					});

				if (!ModelOEM.NoOrders)
				{
					AddItem(ViewName.GetViewDisplayName(ViewID.View_Order), Resource.Drawable.ic_menu_payee,
						(aMenu, e) =>
						{
							_NavigateTo(ViewID.View_Order);
						});
				}

				AddItem(ViewName.GetViewDisplayName(ViewID.View_ExchangeRate), Resource.Drawable.ic_menu_exchangerates,
					(aMenu, e) =>
					{
						_NavigateTo(ViewID.View_ExchangeRate);
					});
			}
		}

		public void ChooseSettings(Payments aPayments, Action<ViewID> fnNavigateView)
		{
			m_aPayments = aPayments;
			m_fnNavigateView = fnNavigateView;
			Choose();
		}

		private void _NavigateTo(ViewID nViewID)
		{
			// Every entry except general settings navigates through this delegate.
			m_fnNavigateView(nViewID);
		}

		private Payments m_aPayments;
		private Action<ViewID> m_fnNavigateView;
	}
}
