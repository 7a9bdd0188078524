/*
 * Edits the WebDAV cloud login. The form fills its fields from a CloudWebDAV object, lets the user
 * pick a provider preset and checks the server URL. On submit it stores the credentials and
 * connects the wallet manager to that cloud. The object passed to fill-in, read-out and validate
 * is ignored; all data comes from the CloudWebDAV given to the constructor. The chosen provider ID
 * is kept in m_sCurrentProviderID and saved under one settings key, so the next fill-in restores
 * it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.Cloud;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.Util;
using BC = Galvira.BotBanking.Resource.String;

namespace Galvira
	{
	/// <summary>
	///  Fragment for webdav account data.
	///  </summary>
	class WebDAVFragment : FormPanelImpl
		{
		#region Data
		//
		//===========================================================================

		private WalletManager m_aWalletManager;
		private CloudWebDAV m_aCloudWebDAV;
		private FormSelectorComponent m_aProviderSelector;
		private FormTextComponent m_aUrlText;
		private FormTextComponent m_aUserNameText;
		private FormPasswordComponent m_aPasswordText;
		private FormTextComponent m_aDomainText;
		private FormCheckBoxComponent m_aIgnoreSslCheckBox;
		private FormButtonComponent m_aDeleteButton;
		/// <summary>
		/// ID of the provider whose preset the form shows. ProviderSelector_ItemSelected compares
		/// against it so that selecting the same provider again keeps the entered data.
		/// </summary>
		private string m_sCurrentProviderID;

		#endregion
		#region Constructor
		//
		//===========================================================================

		public WebDAVFragment(WalletManager aWalletManager, CloudWebDAV aCloudWebDAV)
			{
			m_aWalletManager = aWalletManager;
			m_aCloudWebDAV = aCloudWebDAV;
			}

		#endregion
		#region FormPanelImpl Overrides
		//
		//===========================================================================

		/// <summary>
		///  Called when the form is ready to be created.
		///  </summary>
		protected override void OnFormCreate()
			{
			AddHeader(GetString(BC.HeaderCloudWebDAV));
			AddSmallText(GetString(BC.CloudHelp));
			m_aProviderSelector = AddSelectorComponent(GetString(BC.Provider));
			m_aProviderSelector.Mandatory = true;
			m_aProviderSelector.SetItems(WebDAVProvider.Provider);
			m_aUrlText = AddTextComponent(GetString(BC.WebDAVServerURL), FormTextInputMode.URL, FormAccessory.None);
			m_aUrlText.Mandatory = true;
			m_aUserNameText = AddTextComponent(GetString(BC.WebDAVUserName), FormTextInputMode.Text, FormAccessory.None);
			m_aPasswordText = AddPasswordComponent(GetString(BC.Password));
			m_aDomainText = AddTextComponent(GetString(BC.WebDAVDomain), FormTextInputMode.Text, FormAccessory.None);
			m_aIgnoreSslCheckBox = AddCheckBoxComponent(null, GetString(BC.WebDAVIgnoreSslErrors));
			VMargin = 16;
			m_aDeleteButton = AddButtonComponent(null, GetString(BC.LoginDelete));

			// Handlers are attached only after every component exists, because the selector
			// handler writes to the text fields and the check box.
			m_aProviderSelector.ItemSelected += this.ProviderSelector_ItemSelected;
			m_aDeleteButton.Click += this.DeleteButton_Click;
			}

		/// <summary>
		/// Fills in the given object into the form.
		/// </summary>
		protected override void OnFormFillIn(object aObject)
			{
			m_aUrlText.Text = m_aCloudWebDAV.URL;
			m_aUserNameText.Text = m_aCloudWebDAV.UserName;
			m_aPasswordText.Text = m_aCloudWebDAV.Password;
			m_aDomainText.Text = m_aCloudWebDAV.Domain;
			m_aIgnoreSslCheckBox.Checked = m_aCloudWebDAV.IgnoreSsl;

			// Without a stored ID, the user-defined provider is assumed. The current ID is set
			// before the item is selected, so if ItemSelected is raised it sees no change and
			// keeps the credentials just filled in.
			m_sCurrentProviderID = App.Singleton.Settings.GetValue("CloudWebDAVForm_Provider") ?? WebDAVProvider.PROVIDERID_USERDEFINED;
			WebDAVProvider aProvider = WebDAVProvider.Find(m_sCurrentProviderID);
			m_aProviderSelector.SelectedItem = aProvider;
			_AdjustToProvider(aProvider);
			}

		/// <summary>
		/// Reads the form fields into the given object.
		/// </summary>
		protected override void OnFormReadOut(object aObject)
			{
			string sUrl = m_aUrlText.GetTrimmedText();
			string sUserName = m_aUserNameText.GetTrimmedText();
			string sPassword = m_aPasswordText.Text.Trim();
			string sDomain = m_aDomainText.GetTrimmedText();
			bool fIgnoreSsl = m_aIgnoreSslCheckBox.Checked;

			// The provider ID is saved only on submit, so a provider that is picked and then
			// cancelled is not remembered.
			if (m_sCurrentProviderID != null)
				App.Singleton.Settings.SetValue("CloudWebDAVForm_Provider", m_sCurrentProviderID);
			m_aCloudWebDAV.StoreCredentials(sUrl, sUserName, sPassword, sDomain, fIgnoreSsl);
			// The wallet manager connects with the credentials stored on the line above.
			m_aWalletManager.ConnectCloud(m_aCloudWebDAV);
			}

		/// <summary>
		/// Validates the form and returns an error message, if the form is not valid.
		/// Returns null, if the form is valid.
		/// </summary>
		protected override string OnFormValidate(object aObject)
			{
			// check url -- must be proper URL, ensure that you don't put in "u" or "hotmail.com" or any other junk by accident
			{
			string sUrl = m_aUrlText.Text.Trim();
			try
				{
				// Parsing rejects strings without a scheme, such as a bare host name, and the
				// scheme check rejects anything other than http or https, such as ftp.
				Uri aUri = new Uri(sUrl);	// may throw exception is not accepted
				if (aUri.Scheme != Uri.UriSchemeHttps && aUri.Scheme != Uri.UriSchemeHttp)
					return GetString(BC.WebDAVMissingOrWrongUrl);
				}
			catch
				{
				return GetString(BC.WebDAVMissingOrWrongUrl);
				}
			}

			// Only the URL is checked here; null tells the caller the form is valid.
			return null;
			}

		#endregion
		#region Event Handlers
		//
		//===========================================================================

		/// <summary>
		///  Called when user selects a certain cloud provider.
		///  </summary>
		private void ProviderSelector_ItemSelected(object sender, EventArgs e)
			{
			WebDAVProvider aProvider = (WebDAVProvider)m_aProviderSelector.SelectedItem;
			// Choosing a different provider resets the URL to that provider's and clears the other
			// credentials, which belonged to the previous server; choosing the current provider
			// again changes nothing.
			if (aProvider != null && aProvider.ID != m_sCurrentProviderID)
				{
				m_sCurrentProviderID = aProvider.ID;
				m_aUrlText.Text = aProvider.URL;
				m_aUserNameText.Text = null;
				m_aPasswordText.Text = null;
				m_aDomainText.Text = null;
				m_aIgnoreSslCheckBox.Checked = false;
				_AdjustToProvider(aProvider);
				}
			}

		/// <summary>
		/// Handles a click on the delete button.
		/// </summary>
		private void DeleteButton_Click(object sender, EventArgs e)
			{
			// The credentials are cleared only after the user confirms.
			BotDialogs.Confirm(Activity, BC.ConfirmDeleteLogin, delegate
				{
				m_aCloudWebDAV.StoreCredentials(null, null, null, null, false);
				m_aWalletManager.ConnectCloud(null);
				// Result.FirstUser lets the caller tell a deleted login apart from OK and
				// Canceled.
				Activity.SetResult(Result.FirstUser);
				Activity.Finish();
				});
			}

		#endregion
		#region Implementation
		//
		//===========================================================================

		private void _AdjustToProvider(WebDAVProvider aProvider)
			{
			// With no provider given, the labels and enabled states stay as they are.
			if (aProvider != null)
				{
				// The provider's own labels win, and the generic strings fill any it leaves null.
				m_aUserNameText.Label = aProvider.UserNameLabel ?? GetString(BC.WebDAVUserName);
				m_aPasswordText.Label = aProvider.PasswordLabel ?? GetString(BC.Password);
				m_aDomainText.Label = aProvider.DomainLabel ?? GetString(BC.WebDAVDomain);
				// Fields that the provider fixes are disabled so the user cannot change them.
				m_aDomainText.Enabled = !aProvider.IsDomainFixed;
				m_aIgnoreSslCheckBox.Enabled = !aProvider.IgnoreSslFixed;
				}
			}

		#endregion
		}
	} // namespace
