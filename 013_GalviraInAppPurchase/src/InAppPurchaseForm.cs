/*
 * Shows one block per store product (header, description, status line and purchase button), plus
 * an optional management section, and keeps these in step with the store. Creation builds the
 * controls once and remembers each SKU by index in parallel arrays. Later refreshes look products
 * up again by SKU, so a product missing from a newer list has its block hidden rather than
 * removed. Refreshes run on fill-in and on every store Changed event, which is subscribed on
 * create and unsubscribed on destroy. Buttons carry their product in Tag and forward clicks to the
 * store's Start methods, passing the form as host.
 */
using System;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.InAppPurchase
{
	public sealed class InAppPurchaseForm
		:	FormPanelImpl
	{
		/// <summary>
		/// Only the store is kept here; no store calls happen until the form is created.
		/// </summary>
		public InAppPurchaseForm(IInAppPurchaseStore aStore)
		{
			if (aStore == null)
			{
				throw new ArgumentNullException(nameof(aStore));
			}

			m_aStore = aStore;
		}

		protected override void OnFormCreate()
		{
			// Requires a non-null array, and its length fixes the number of product blocks for the
			// form's lifetime; InAppStore.OpenStore checks that products exist before it creates
			// the form.
			IInAppPurchaseProduct[] vProducts = m_aStore.GetProducts();
			int nCount = vProducts.Length;
			m_vsProductSkus = new string[nCount];
			m_vPurchaseHeaders = new FormComponent[nCount]; 
			m_vPurchaseDescription = new FormComponent[nCount]; 
			m_vPurchaseButton = new FormButtonComponent[nCount];
			m_vPurchaseStatus = new FormStaticComponent[nCount];

			FormTitle = Txt.Get("InAppPurchaseForm_Title");
			AddSmallText(Txt.Get("InAppPurchaseForm_Description"));
			for (int i = 0; i < nCount; i++)
			{
				IInAppPurchaseProduct aProduct = vProducts[i];
				
				m_vsProductSkus[i] = aProduct.Sku;
				
				m_vPurchaseHeaders[i] = AddHeader(aProduct.Title);
				m_vPurchaseHeaders[i].Visible = aProduct.Visible;

				m_vPurchaseDescription[i] = AddSmallText(aProduct.Description);
				m_vPurchaseDescription[i].Visible = aProduct.Visible;

				// The status line starts empty; _UpdateProducts fills it once a receipt exists.
				m_vPurchaseStatus[i] = AddStaticComponent(null, string.Empty);
				m_vPurchaseStatus[i].Visible = aProduct.Visible;

				m_vPurchaseButton[i] = AddButtonComponent(null, aProduct.PurchaseButtonText);
				m_vPurchaseButton[i].Visible = aProduct.Visible;
				// Tag holds the product so that the shared click handler knows what to buy;
				// _UpdateProducts replaces it with the latest product object.
				m_vPurchaseButton[i].Tag = aProduct;
				m_vPurchaseButton[i].Click += PurchaseButton_Click;
			}

			bool bCanRestorePurchases = m_aStore.CanRestorePurchases;
			bool bCanManageSubscriptions = m_aStore.CanManageSubscriptions;
			bool bCanRedeemPromoCode = m_aStore.CanRedeemPromoCode;
			// The divider, header and management section appear only when the store offers at
			// least one of the three actions.
			if (bCanRestorePurchases || bCanManageSubscriptions || bCanRedeemPromoCode)
			{
				AddDivider();
				AddHeader(Txt.Get("InAppPurchaseForm_ManageSection"));

				if (bCanRestorePurchases)
				{
					m_aStartRestorePurchasesButton = AddButtonComponent(null, Txt.Get("InAppPurchaseForm_StartRestorePurchasesButton"));
					m_aStartRestorePurchasesButton.Click += StartRestorePurchasesButton_Click;
				}

				if (bCanManageSubscriptions)
				{
					m_aStartManageSubscriptionsButton = AddButtonComponent(null, Txt.Get("InAppPurchaseForm_StartManageSubscriptionsButton"));
					m_aStartManageSubscriptionsButton.Click += StartManageSubscriptionsButtonButton_Click;
				}

				if (bCanRedeemPromoCode)
				{
					m_aStartRedeemPromoCodeButton = AddButtonComponent(string.Empty, Txt.Get("InAppPurchaseForm_StartRedeemPromoCodeButton"));
					m_aStartRedeemPromoCodeButton.Click += StartRedeemPromoCodeButton_Click;
				}
			}

			// Subscribing before the automatic restore means a Changed event raised by that query
			// reaches this form.
			m_aStore.Changed += Store_Changed;
			// Restoring on open queries purchases, so status lines reflect current receipts
			// without the user having to tap anything.
			if (m_aStore.CanRestorePurchases)
			{
				m_aStore.StartRestorePurchases(this);
			}
		}

		protected override void OnFormDestroy()
		{
			// Unsubscribing drops the store's reference to this form; in the Android store,
			// removing the last handler also detaches the store from the billing client.
			m_aStore.Changed -= Store_Changed;
		}

		protected override void OnFormFillIn(object aObject)
		{
			_UpdateProducts();
		}

		private void Store_Changed(object sender, EventArgs e)
		{
			_UpdateProducts();
		}

		private void PurchaseButton_Click(object sender, EventArgs e)
		{
			// Tag is set to the product on create and refreshed on each update, so this cast holds
			// for every purchase button.
			IInAppPurchaseProduct aProduct = (IInAppPurchaseProduct)((FormButtonComponent)sender).Tag;
			m_aStore.StartPurchase(this, aProduct);
		}

		private void StartRestorePurchasesButton_Click(object sender, EventArgs e)
		{
			m_aStore.StartRestorePurchases(this);
		}

		private void StartManageSubscriptionsButtonButton_Click(object sender, EventArgs e)
		{
			m_aStore.StartManageSubscriptions(this);
		}

		private void StartRedeemPromoCodeButton_Click(object sender, EventArgs e)
		{
			m_aStore.StartRedeemPromoCode(this);
		}

		/// <summary>
		/// Refreshes every block from a fresh product list, matching each block by the SKU stored
		/// at create time.
		/// </summary>
		private void _UpdateProducts()
		{
			IInAppPurchaseProduct[] vProducts = m_aStore.GetProducts();
			// Linear search by SKU; returns null when the product is no longer listed.
			IInAppPurchaseProduct __FindProduct(string sSku)
			{
				foreach (IInAppPurchaseProduct aProduct in vProducts)
				{
					if (aProduct.Sku == sSku)
					{
						return aProduct;
					}
				}
				return null;
			}

			int nCount = m_vsProductSkus.Length;
			for (int i = 0; i < nCount; i++)
			{
				IInAppPurchaseProduct aProduct = __FindProduct(m_vsProductSkus[i]);
				if (aProduct != null)
				{
					m_vPurchaseHeaders[i].Visible = aProduct.Visible;
					m_vPurchaseHeaders[i].Label = aProduct.Title;

					m_vPurchaseDescription[i].Visible = aProduct.Visible;
					m_vPurchaseDescription[i].Label = aProduct.Description;

					IInAppPurchaseReceipt aReceipt = m_aStore.GetReceipt(aProduct);
					// Without a receipt, the status line is hidden and its icon and text are
					// cleared.
					if (aReceipt != null)
					{
						m_vPurchaseStatus[i].Visible = aProduct.Visible;
						m_vPurchaseStatus[i].IconName = _GetIcon(aReceipt.SubscriptionState);
						m_vPurchaseStatus[i].Text = aReceipt.PurchaseStatusText;
					}
					else
					{
						m_vPurchaseStatus[i].Visible = false;
						m_vPurchaseStatus[i].IconName = null;
						m_vPurchaseStatus[i].Text = null;
					}

					m_vPurchaseButton[i].Visible = aProduct.Visible;
					m_vPurchaseButton[i].Caption = aProduct.PurchaseButtonText;
					m_vPurchaseButton[i].Tag = aProduct;
					// Buying is allowed when there is no receipt or the state is Unpurchased,
					// Expired or ExpiredGracePeriod; Valid, ValidExpiringSoon and None disable the
					// button. For example, a subscription expiring in three days shows the info
					// icon and a disabled button.
					m_vPurchaseButton[i].Enabled = aReceipt == null
						|| aReceipt.SubscriptionState == InAppSubscriptionState.Unpurchased
						|| aReceipt.SubscriptionState == InAppSubscriptionState.Expired
						|| aReceipt.SubscriptionState == InAppSubscriptionState.ExpiredGracePeriod;
				}
				else
				{
					// The product is gone from the list, so its whole block is hidden; the
					// controls are kept so that a later refresh can show them again.
					m_vPurchaseHeaders[i].Visible = false;
					m_vPurchaseDescription[i].Visible = false;
					m_vPurchaseStatus[i].Visible = false;
					m_vPurchaseButton[i].Visible = false;
				}
			}
		}

		/// <summary>
		/// Maps a state to a status icon name; None, Unpurchased and any unlisted value give no
		/// icon.
		/// </summary>
		private static string _GetIcon(InAppSubscriptionState nState)
		{
			switch (nState)
			{
				case InAppSubscriptionState.None:
				case InAppSubscriptionState.Unpurchased:
					return null;

				case InAppSubscriptionState.Valid:
					return "status_success";

				case InAppSubscriptionState.Expired:
					return "status_fail";

				case InAppSubscriptionState.ExpiredGracePeriod:
					return "status_warn";

				case InAppSubscriptionState.ValidExpiringSoon:
					return "ic_info";
			}

			return null;
		}

		private IInAppPurchaseStore m_aStore;
		/// <summary>
		/// This SKU array and the four control arrays share indices: entry i of each belongs to the
		/// same product.
		/// </summary>
		private string[] m_vsProductSkus;
		private FormComponent[] m_vPurchaseHeaders;
		private FormComponent[] m_vPurchaseDescription;
		private FormStaticComponent[] m_vPurchaseStatus;
		private FormButtonComponent[] m_vPurchaseButton;
		/// <summary>
		/// Each management button stays null when the store does not support its action.
		/// </summary>
		private FormButtonComponent m_aStartRestorePurchasesButton;
		private FormButtonComponent m_aStartManageSubscriptionsButton;
		private FormButtonComponent m_aStartRedeemPromoCodeButton;
	}
}
