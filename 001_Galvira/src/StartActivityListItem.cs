using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

using Galvira.Biometric;
using Galvira.BotUtil;
using Galvira.Cloud;

namespace Galvira
{
	/// <summary>
	/// Representation of a wallet that can be logged in.
	/// </summary>
	
	internal class StartActivityListItem
	{
		StartActivity m_aStartActivity;  // Owner
		WalletInfo m_aWalletInfo;        // Associated wallet info
		/// <summary>
		/// Starts as zero, which never equals either password input type, so the first _UpdateUI
		/// always applies one.
		/// </summary>
		InputTypes m_nInputTypes;        // Current input type

		/// <summary>
		/// Created lazily and reused; the ListView gets the same view instance for this wallet on
		/// every request.
		/// </summary>
		View        m_aView;             // The list item's view has two states.
		                                 // Not selected, its shows a line with the wallet name.
		                                 // Selected, it shows a login box instead.

		TextView    m_aWalletNameTextView;     // If not selected, the view
		ImageButton m_aSyncButton;             // is a row of 4 child views
		View        m_aLoginPanel;             // that switches between the two states.
		ImageButton m_aContextButton;          // Panel with the embedded login views.
		EditText m_aPasswordEditText;
		ImageButton m_aOKButton;
		Android.Graphics.Drawables.Drawable m_aOKDrawable;  // The OK button's image without a TouchKey

		/// <summary>
		/// Constructor for a list item that can contain a <c>ListView</c>'s list item view.
		/// </summary>

		public StartActivityListItem(StartActivity aStartActivity, WalletInfo aWalletInfo)
		{
			this.m_aStartActivity = aStartActivity;
			this.m_aWalletInfo = aWalletInfo;
		}
		
		/// <summary>
		/// Free resources.
		/// </summary>
		
		public void Dispose()
		{
			this.m_aStartActivity = null;
			this.m_aWalletInfo = null;
			this.m_aView = null;
			this.m_aWalletNameTextView = null;
			this.m_aSyncButton = null;
			this.m_aLoginPanel = null;
			this.m_aContextButton = null;
			this.m_aPasswordEditText = null;
			this.m_aOKButton = null;
			this.m_aOKDrawable = null;
		}
		
		/// <summary>
		/// The start activity wallet info associated with this Java list item.
		/// </summary>
		
		public WalletInfo WalletInfo
		{
			get { return this.m_aWalletInfo; }
		}
		
		/// <summary>
		/// The Java view associated with this Java list item.
		/// </summary>
		
		public View ListItemView
		{
			get { return this.m_aView; }
		}

		/// <summary>
		/// Called when the list view of wallets requests an item to show in the list.
		/// </summary>

		public View CreateView(ViewGroup aParentView)
		{
			
			// Views and event handlers are created only once, so handlers are never attached twice
			// on repeated list requests.
			if (this.m_aView == null)
			{
				this.m_aView = this.m_aStartActivity.LayoutInflater.Inflate(Resource.Layout.StartActivityLoginList, aParentView, false);
				
				this.m_aWalletNameTextView = (TextView)this.m_aView.FindViewById(Android.Resource.Id.Text1);
				this.m_aSyncButton = (ImageButton)this.m_aView.FindViewById(Android.Resource.Id.Icon2);
				this.m_aLoginPanel = this.m_aView.FindViewById(Resource.Id.LoginPanel);
				this.m_aContextButton = (ImageButton)this.m_aView.FindViewById(Resource.Id.ContextButton);
				this.m_aPasswordEditText = (EditText)this.m_aView.FindViewById(Resource.Id.PasswordEditText);
				this.m_aOKButton = (ImageButton)this.m_aView.FindViewById(Resource.Id.OKButton);
				this.m_aOKDrawable = this.m_aOKButton.Drawable;

				this.m_aWalletNameTextView.Click += new System.EventHandler(this.WalletNameTextView_Click);
				this.m_aSyncButton.Click += new System.EventHandler(this.SyncButton_Click);
				this.m_aContextButton.Click += new System.EventHandler(this.ContextButton_Click);
			    this.m_aPasswordEditText.EditorAction += new System.EventHandler<TextView.EditorActionEventArgs>(PasswordEditText_EditorAction);
				this.m_aOKButton.Click += new EventHandler(this.OKButton_Click);

			}
			
			// Runs on every request, including reuse, so selection and sync state are always
			// current.
			_UpdateUI();
			
			return this.m_aView;
		}
		
		/// <summary>
		/// Requests the focus for the password entry box.
		/// Called from StartActivity when wallet is selected.
		/// </summary>
		
		public void FocusPassword(Activity aActivity)
		{
			Bot.RequestFocus(aActivity, this.m_aPasswordEditText);
		}

		/// <summary>
		/// Called from StartActivity when the wallet info has changed.
		/// </summary>
		
		public void RefreshView()
		{
			// Before CreateView has run there are no child views to update.
			if (this.m_aView != null)
				_UpdateUI();
		}

		/// <summary>
		/// Update UI controls.
		/// </summary>

		private void _UpdateUI()
		{
			// Switch between not-selected and selected view 
			bool fIsSelected = this.m_aStartActivity.IsSelected(this.m_aWalletInfo);
			
			// Wallet name text view
			this.m_aWalletNameTextView.Text = this.m_aWalletInfo.WalletName;
			// Unavailable wallets are still listed and clickable, only drawn in the disabled
			// color.
			this.m_aWalletNameTextView.SetTextColor(this.m_aWalletInfo.IsAvailable ? this.m_aStartActivity.Resources.GetColor(Resource.Color.text_color_enabled)
			                                                                       : this.m_aStartActivity.Resources.GetColor(Resource.Color.text_color_disabled));
			// Bold marks the selected wallet alongside the visible login panel.
			this.m_aWalletNameTextView.SetTypeface(Typeface.Default, fIsSelected ? TypefaceStyle.Bold : TypefaceStyle.Normal);

			// Sync button view
			switch (this.m_aWalletInfo.SyncState)
			{
				case WalletSyncState.NoCloud:
					this.m_aSyncButton.Visibility = ViewStates.Gone;
					break;
				case WalletSyncState.LocalOnly:
					this.m_aSyncButton.Visibility = ViewStates.Visible;
					this.m_aSyncButton.SetImageResource(Resource.Drawable.ic_wallet_sync_local);
					break;
				case WalletSyncState.InSync:
					this.m_aSyncButton.Visibility = ViewStates.Visible;
					this.m_aSyncButton.SetImageResource(Resource.Drawable.ic_wallet_sync_ok);
					break;
				case WalletSyncState.LocalOutdated:
				case WalletSyncState.RemoteOnly:
					this.m_aSyncButton.Visibility = ViewStates.Visible;
					this.m_aSyncButton.SetImageResource(Resource.Drawable.ic_wallet_sync_new);
					break;
				case WalletSyncState.RemoteOutdated:
					this.m_aSyncButton.Visibility = ViewStates.Visible;
					this.m_aSyncButton.SetImageResource(Resource.Drawable.ic_wallet_sync_update);
					break;
				case WalletSyncState.Unknown:
					this.m_aSyncButton.Visibility = ViewStates.Visible;
					this.m_aSyncButton.SetImageResource(Resource.Drawable.ic_wallet_sync_error);
					break;
				// Any unlisted sync state shows the button with whatever image it had before.
				default:
					this.m_aSyncButton.Visibility = ViewStates.Visible;
					break;
			}
			
			// Show login panel if this wallet is selected
			this.m_aLoginPanel.Visibility = fIsSelected ? ViewStates.Visible : ViewStates.Gone;

			// A wallet with a TouchKey shows the biometric icon on its OK button
			this.m_aOKButton.SetImageDrawable(this.m_aStartActivity.HasTouchKey(this.m_aWalletInfo) ? TouchKeyAndroid.GetBiometricIcon(this.m_aStartActivity) : this.m_aOKDrawable);
			
			// Readjust input type of password edit box if required
			InputTypes aInputTypes = this.m_aWalletInfo.NumericPassword ? InputTypes.ClassNumber | InputTypes.NumberVariationPassword
			                                                            : InputTypes.ClassText | InputTypes.TextVariationPassword;
			// Only reassigned on change, since setting InputType resets the edit box state and
			// would disturb typing on every refresh.
			if (aInputTypes != this.m_nInputTypes)
			{
				this.m_nInputTypes = aInputTypes;
				
				// Readjust input type
				this.m_aPasswordEditText.InputType = aInputTypes;
				// Below API 11 changing the input type loses the password masking font, so the
				// transformation is set again.
				if ((int)Android.OS.Build.VERSION.SdkInt < 11)
				{
					// Need to readjust transformation method to get the correct font
					this.m_aPasswordEditText.TransformationMethod = PasswordTransformationMethod.Instance;
				}
			}
		}
		
		/// <summary>
		/// Called when the text view that shows the wallet name is clicked.
		/// </summary>
		
		private void WalletNameTextView_Click(object sender, EventArgs e)
		{
			this.m_aStartActivity.SelectWallet(this.m_aWalletInfo);
		}

		/// <summary>
		/// Called when the user wants to sync up data with the cloud.
		/// </summary>

		private void SyncButton_Click(object aSender, EventArgs e)
		{
			this.m_aStartActivity.SyncWallet(this.m_aWalletInfo);
		}

		/// <summary>
		/// Called when the context button is clicked an a menu of additional management functions should open.
		/// </summary>

		private void ContextButton_Click(object aSender, EventArgs e)
		{
			this.m_aStartActivity.ShowContextMenu(this.m_aWalletInfo, delegate { this._Login(true); });
		}

		/// <summary>
		/// Called when the return key on the keyboard is pressed while entering the password.
		/// </summary>
		
		void PasswordEditText_EditorAction(object aSender, Android.Widget.TextView.EditorActionEventArgs e)
		{
			this._Login();
			// Marks the action consumed so the keyboard does not also run its default action.
			e.Handled = true;
		}

		/// <summary>
		/// Called when the user clicks the OK button to check the password.
		/// </summary>

		void OKButton_Click(object aSender, EventArgs e)
		{
			this._Login();
		}

		/// <summary>
		/// Login attempt with current password.
		/// </summary>

		void _Login(bool fStoreTouchKey = false)
		{
			string sPassword = this.m_aPasswordEditText.Text;
			// The field is cleared before the login call so the password does not stay on screen
			// whatever the outcome.
			this.m_aPasswordEditText.Text = null;
			this.m_aStartActivity.Login(sPassword, fStoreTouchKey);
		}
	}
}
