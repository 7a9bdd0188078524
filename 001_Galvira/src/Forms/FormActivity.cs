using System;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.Util;

namespace Galvira.Forms
	{
	/// <summary>
	///  Form activity. To be used for all forms, using the implementation
	///  specialized for the pertaining type of form.
	///  </summary>
	[Activity(ConfigurationChanges=(ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale | ConfigChanges.Touchscreen |
			ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Navigation | ConfigChanges.Orientation |
			ConfigChanges.ScreenLayout | ConfigChanges.UiMode | ConfigChanges.ScreenSize | ConfigChanges.SmallestScreenSize |
			ConfigChanges.FontScale), 
		WindowSoftInputMode=(SoftInput.AdjustResize|SoftInput.StateHidden), 
		Theme="@style/formactivity")]
	public class FormActivity : BotFragmentActivity, IFormController
		{
		#region Data
		//
		//===========================================================================
		
		private static FormPanelImpl g_aFormParam;
		/// <summary>
		/// These static fields hand the parameters from ShowForm to the next instance, because
		/// objects cannot travel in an Intent. They hold only one pending form at a time, so a
		/// second ShowForm before the activity is built overwrites the first.
		/// </summary>
		private static object g_aObjectParam;
		private static string g_sTitleParam;
		private static FormMode g_nModeParam;
		private static int g_nLayoutResIDParam;
		private static FormActivityPrintDelegate g_aPrintDelegate;

		private FormPanelImpl m_aForm;
		private object m_aObject;
		private string m_sTitle;
		private FormMode m_nMode;
		private int m_nLayoutResID;
		private FormPanelFragment m_aFormFragment;
		private FormActivityPrintDelegate m_aPrintDelegate;
		
		private View m_aToolbarFrame;
		private LinearLayout m_aToolbarLayout;
		private View m_aCancelButton;
		private View m_aEditButton;
		private View m_aPrintButton;
		private View m_aOKButton;
		
		#endregion
		#region ShowForm
		//
		//===========================================================================
		
		/// <summary>
		///  Shows the given form in a form activity.
		///  </summary>
		public static void ShowForm(Activity aParentActivity, int nRequestCode, FormPanelImpl aForm, object aObject, 
			int nTitleResID, FormMode nMode = FormMode.OkCancel, 
			int nLayoutResID = Resource.Layout.form_activity,
			string sIntentAction = Intent.ActionView)
			{
			ShowForm(aParentActivity, nRequestCode, aForm, aObject, aParentActivity.GetString(nTitleResID), nMode, null, nLayoutResID, sIntentAction);
			}
		
		/// <summary>
		///  Shows the given form in a form activity.
		///  </summary>
		public static void ShowForm(Activity aParentActivity, int nRequestCode, FormPanelImpl aForm, object aObject, string sTitle = null,
			FormMode nMode = FormMode.OkCancel, FormActivityPrintDelegate aPrintDelegate = null,
			int nLayoutResID = Resource.Layout.form_activity, 
			string sIntentAction = Intent.ActionView)
			{
			// hand the parameters over to the activity to be created
			//
			g_aFormParam = aForm;
			// The statics are set before StartActivityForResult, because the constructor reads
			// them when Android creates the activity.
			g_aObjectParam = aObject;
			g_sTitleParam = sTitle;
			g_nModeParam = nMode;
			g_aPrintDelegate = aPrintDelegate;
			g_nLayoutResIDParam = nLayoutResID;

			Intent aIntent = new Intent(aParentActivity, typeof(FormActivity));
			aIntent.SetAction(sIntentAction);

			// start activity for results
			//
			aParentActivity.StartActivityForResult(aIntent, nRequestCode);
			}

		/// <summary>
		///  Shows the given form in a form activity, titled with the form's own title.
		///  </summary>
		public static void ShowForm(Activity aParentActivity, int nRequestCode, FormPanelImpl aForm, object aObject,
			FormMode nMode, FormActivityPrintDelegate aPrintDelegate = null)
			{
			ShowForm(aParentActivity, nRequestCode, aForm, aObject, (string)null, nMode, aPrintDelegate);
			}

		/// <summary>
		///  Shows the form for the object at nPosition of vObjects (e.g. a statement entry out of
		///  its list).
		///  </summary>
		public static void ShowForm(Activity aParentActivity, int nRequestCode, FormPanelImpl aForm, object[] vObjects,
			int nPosition, FormMode nMode)
			{
			object aObject = (nPosition >= 0 && nPosition < vObjects.Length) ? vObjects[nPosition] : null;
			ShowForm(aParentActivity, nRequestCode, aForm, aObject, nMode);
			}

		/// <summary>
		/// Shows a form fragment in its own activity; its result comes back under nRequestCode.
		/// (fShowAsDialog: over a form activity, where a tablet shows it as a dialog.)
		/// </summary>
		public static void ShowFragment(FormFragmentBase aFragment, Activity aParentActivity, int nRequestCode, bool fShowAsDialog)
			{
			FormFragmentActivity.g_aFragmentParam = aFragment;
			aParentActivity.StartActivityForResult(new Intent(aParentActivity, typeof(FormFragmentActivity)), nRequestCode);
			}

		/// <summary>
		/// Lets the user pick one of the settings panels and shows it for aObject (null: the
		/// model's settings); the panels read out their settings when the user confirms.
		/// </summary>
		public static void ShowSettings(FormPanelImpl[] vPanels, string sCaption, object aObject, Activity aParentActivity, int nRequestCode)
			{
			if (vPanels.Length == 1)
				{
				ShowForm(aParentActivity, nRequestCode, vPanels[0], aObject, vPanels[0].FormTitle ?? sCaption, FormMode.OkCancel);
				return;
				}
			BotMenu aMenu = new BotMenu(aParentActivity);
			if (sCaption != null)
				aMenu.AddHeader(sCaption);
			foreach (FormPanelImpl aPanel in vPanels)
				{
				BotMenuItem aItem = new BotMenuItem();
				aItem.Text = aPanel.FormTitle;
				aItem.Click += (a, e) => ShowForm(aParentActivity, nRequestCode, aPanel, aObject, aPanel.FormTitle, FormMode.OkCancel);
				aMenu.AddItem(aItem);
				}
			aMenu.Choose();
			}

		/// <summary>
		///  Shows the given wizard in a wizard activity.
		///  </summary>
		public static void ShowWizard(FormWizard aWizard, Activity aParentActivity, int nRequestCode = 0)
			{
			FormWizardActivity.ShowWizard(aParentActivity, aWizard, nRequestCode);
			}

		#endregion
		#region Constructor
		//
		//===========================================================================

		/// <summary>
		/// Takes over the parameters passed by ShowForm.
		/// </summary>
		public FormActivity()
			{
			// The statics are reset right after they are taken over, so a later instance never
			// picks up a stale form. Mode and layout go back to the ShowForm defaults.
			m_aForm = g_aFormParam;
			m_aObject = g_aObjectParam;
			m_sTitle = g_sTitleParam;
			m_nMode = g_nModeParam;
			m_aPrintDelegate = g_aPrintDelegate;
			m_nLayoutResID = g_nLayoutResIDParam;

			g_aFormParam = null;
			g_aObjectParam = null;
			g_sTitleParam = null;
			g_nModeParam = FormMode.OkCancel;
			g_aPrintDelegate = null;
			g_nLayoutResIDParam = Resource.Layout.form_activity;
			}

		#endregion
		#region Activity Overrides
		//
		//===========================================================================

		/// <summary>
		/// Called when the activity is first created.
		/// </summary>
		protected override void OnCreate(Bundle aBundle)
			{
			base.OnCreate(aBundle);

			// A recreated activity (Recreate, e.g. by the theme settings) has no form, as ShowForm
			// hands it to the first instance only: it returns to the program.
			if (m_aForm == null)
				{
				Finish();
				return;
				}

			// create new fragment and transaction
			//
			m_aFormFragment = new FormPanelFragment(m_aForm, m_nLayoutResID);

			// initialize the fragment
			//
			View aFragmentView = ReplaceFragment(0, m_aFormFragment);
			
			// set title (the form's own when ShowForm gave none)
			//
			string sTitle = m_sTitle ?? m_aForm.FormTitle;
			if (sTitle != null)
				{
				// A Title view in the fragment layout gets the title; otherwise it goes to the
				// activity title.
				TextView aTitleView = (TextView)aFragmentView.FindViewById(global::Android.Resource.Id.Title);
				if (aTitleView != null)
					aTitleView.Text = sTitle;
				else
					Title = sTitle;
				}
			
			// set up views
			//
			m_aCancelButton = aFragmentView.FindViewById(Resource.Id.action_cancel);
			// All four action buttons have to exist in the layout, because _SetupEditMode and the
			// click wiring use them without null checks.
			m_aEditButton = aFragmentView.FindViewById(Resource.Id.action_edit);
			m_aPrintButton = aFragmentView.FindViewById(Resource.Id.action_print);
			m_aOKButton = aFragmentView.FindViewById(Resource.Id.action_submit);
			// The toolbar frame and layout may be missing from the layout; _SetupEditMode checks
			// for that.
			m_aToolbarFrame = aFragmentView.FindViewById(Resource.Id.toolbar_frame);
			m_aToolbarLayout = (LinearLayout)aFragmentView.FindViewById(Resource.Id.toolbar_layout);
			
			// initialize views according to form mode
			//
			_SetupEditMode(m_nMode);
			
			// set up buttons
			//
			m_aCancelButton.Click += this.CancelButton_Click;
			m_aEditButton.Click += this.EditButton_Click;
			m_aPrintButton.Click += this.PrintButton_Click;
			m_aOKButton.Click += this.OKButton_Click;

			// fill in the given object into the fragment's form
			//
			m_aForm.FormFillIn(m_aObject);

			// notify form that it has been created
			//
			m_aForm.FormCreated(this);
			}
		
		/// <summary>
		/// Called when the activity has become visible.
		/// </summary>
		protected override void OnResume()
			{
			base.OnResume();
			// Message boxes are bound to whichever activity was resumed last.
			MsgBox.SetContext(this);
			}
		
		/// <summary>
		/// Intercepts the back key.
		/// </summary>
		public override void OnBackPressed()
			{
			switch (m_nMode)
				{
				// In EditOkCancel, back works like cancel: the form is refilled from the unchanged
				// object and returns to the read-only EditDone mode instead of closing.
				case FormMode.EditOkCancel:	
				// "cancel"
				m_aForm.FormFillIn(m_aObject);
				_SetupEditMode(FormMode.EditDone);
				break;
				
				case FormMode.EditDone:
				// "back"
				SetResult(Result.Ok, m_aForm.ResultIntent);
				Finish();
				break;
				
				default:
				// "back"
				base.OnBackPressed();
				break;
				}
			}

		#endregion
		#region Event Handlers
		//
		//===========================================================================
		
		/// <summary>
		///  Handles a click on the OK (submit) button.
		/// </summary>
		private void OKButton_Click(object aSender, EventArgs e)
			{
			switch (m_nMode)
				{
				case FormMode.New:
				// Only New passes true to FormSubmit.
				m_aForm.FormSubmit(true);
				break;
				
				// OkCancel and EditOkCancel share the submit path; FormSubmitted decides
				// afterwards whether to close or go back to EditDone.
				case FormMode.OkCancel: 
				// "OK"
				case FormMode.EditOkCancel:
				// "OK"
				m_aForm.FormSubmit(false);
				break;
	
				case FormMode.Done:
				// "done"
				SetResult(Result.Ok, m_aForm.ResultIntent);
				Finish();
				break;
				
				// In Show the OK button is hidden, so this case only closes the activity as
				// cancelled.
				case FormMode.Show:
				// no button
				SetResult(Result.Canceled);
				Finish();
				break;

				case FormMode.EditDone:
				// no button
				break;
				}
			}
		
		/// <summary>
		///  Handles a click on the cancel button.
		/// </summary>
		private void CancelButton_Click(object sender, EventArgs e)
			{
			switch (m_nMode)
				{
				case FormMode.OkCancel:	
				// "cancel"
				case FormMode.New:	
				// "cancel"
				SetResult(Result.Canceled);
				Finish();
				break;
				
				// In EditDone the cancel button acts as back, returning Ok with the form's result
				// intent so that earlier edits are reported.
				case FormMode.EditDone:	
				// "back"
				SetResult(Result.Ok, m_aForm.ResultIntent);
				Finish();
				break;
				
				case FormMode.Done:	
				// no button
				break;
				
				// A cancel in EditOkCancel refills the form from the object and drops the unsaved
				// edits.
				case FormMode.EditOkCancel:	
				// "cancel"
				m_aForm.FormFillIn(m_aObject);
				_SetupEditMode(FormMode.EditDone);
				break;
				
				case FormMode.Show:	
				// "back"
				SetResult(Result.Canceled);
				Finish();
				break;
				}
			}
		
		/// <summary>
		///  Handles a click on the edit button.
		/// </summary>
		private void EditButton_Click(object sender, EventArgs e)
			{
			switch (m_nMode)
				{
				case FormMode.EditDone:
				// "edit"
				_SetupEditMode(FormMode.EditOkCancel);
				break;
				}
			}
		
		/// <summary>
		///  Handles a click on the print button.
		/// </summary>
		private void PrintButton_Click(object sender, EventArgs e)
			{
			switch (m_nMode)
				{
				case FormMode.Show:
				case FormMode.EditDone:
				// "print"
				if (m_aPrintDelegate != null)
					m_aPrintDelegate(m_aObject);
				break;
				}
			}
		
		#endregion
		#region Implementation
		//
		//===========================================================================
		
		/// <summary>
		///  Sets up the form activity's UI to accomodate the given form mode.
		///  </summary>
		private void _SetupEditMode(FormMode nMode)
			{
			bool fEnabled = true;
			// The mode is stored first because the button handlers and _UpdateButtons read
			// m_nMode.
			m_nMode = nMode;

			bool fVisible;
			switch (nMode)
				{
				case FormMode.OkCancel:
				case FormMode.EditOkCancel:
				case FormMode.New:
				// "cancel"
				m_aCancelButton.Visibility = ViewStates.Visible;
				m_aEditButton.Visibility = ViewStates.Gone;
				m_aPrintButton.Visibility = ViewStates.Gone;
				m_aOKButton.Visibility = ViewStates.Visible;
				fEnabled = true;
				break;

				case FormMode.Done:
				// "done"
				m_aCancelButton.Visibility = ViewStates.Gone;
				m_aEditButton.Visibility = ViewStates.Gone;
				m_aPrintButton.Visibility = ViewStates.Gone;
				m_aOKButton.Visibility = ViewStates.Visible;
				fEnabled = true;
				break;
				
				case FormMode.Show:	
				// "back"
				m_aCancelButton.Visibility = ViewStates.Visible;
				m_aEditButton.Visibility = ViewStates.Gone;
				// The print button is shown only when a print delegate was passed to ShowForm.
				m_aPrintButton.Visibility = m_aPrintDelegate != null ? ViewStates.Visible : ViewStates.Gone;
				m_aOKButton.Visibility = ViewStates.Gone;
				fEnabled = false;
				break;
				
				case FormMode.EditDone:
				// "back", "edit", "print"
				m_aCancelButton.Visibility = ViewStates.Visible;
				m_aEditButton.Visibility = ViewStates.Visible;
				m_aPrintButton.Visibility = m_aPrintDelegate != null ? ViewStates.Visible : ViewStates.Gone;
				m_aOKButton.Visibility = ViewStates.Gone;
				fEnabled = false;
				break;
				}

			// set up action handler description
			//
			if (m_aOKButton.Visibility == ViewStates.Visible && m_aForm.FormSubmitButtonText != null)
				m_aOKButton.ContentDescription = m_aForm.FormSubmitButtonText;
			
			// enable form components
			//
			m_aForm.FormEnabled = fEnabled;

			// display toolbar if it has contents and the form is not enabled
			//
			if (m_aToolbarFrame != null && m_aToolbarLayout != null)
				{
				// The toolbar appears only in the read-only modes (Show, EditDone) and only when
				// it has children.
				fVisible = m_aToolbarLayout.ChildCount > 0 && !fEnabled;
				m_aToolbarFrame.Visibility = fVisible ? ViewStates.Visible : ViewStates.Gone;
				}
			
			// update buttons, too
			//
			_UpdateButtons();
			}

		#endregion
		#region IFormController Implementation
		//
		//===========================================================================

		/// <summary>
		///  Updates the form's buttons.
		/// </summary>
		public void FormUpdateButtons()
			{
			_UpdateButtons();
			}
		
		/// <summary>
		///  Called when the form has been successfully submitted.
		/// </summary>
		public void FormSubmitted()
			{
			// Done, Show and EditDone have no submit path, so nothing happens for them here.
			switch (m_nMode)
				{
				case FormMode.OkCancel:
				case FormMode.New:
				// done, return "OK"
				SetResult(Result.Ok, m_aForm.ResultIntent);
				Finish();
				break;

				case FormMode.EditOkCancel:
				// change to edit mode
				_SetupEditMode(FormMode.EditDone);
				break;
				}
			}
		
		/// <summary>
		///  Called when the form has been cancelled.
		/// </summary>
		public void FormCancelled()
			{
			SetResult(Result.Canceled);
			Finish();
			}
		
		/// <summary>
		///  Displays an information dialog box to notify the user.
		/// </summary>
		public void FormShowMessage(string sText, string sCaption)
			{
			BotDialogs.Info(this, sText, sCaption, null);
			}
		
		#endregion
		#region OK Button Utility
		//
		//===========================================================================
		
		/// <summary>
		///  Updates the OK button.
		/// </summary>
		private void _UpdateButtons()
			{
			switch (m_nMode)
				{
				case FormMode.OkCancel:
				case FormMode.EditOkCancel:
				case FormMode.New:
				// In editable modes OK is enabled only while the form reports itself acceptable;
				// the form calls FormUpdateButtons to refresh this.
				_EnableButton(m_aOKButton, m_aForm.FormAcceptable);
				break;
				
				case FormMode.Done:
				_EnableButton(m_aOKButton, true);
				break;
				
				default:
				// no button(s)
				_EnableButton(m_aOKButton, false);
				break;
				}
			}
		
		/// <summary>
		/// Sets the enabled state of an image button following Holo graphic design requirements.
		/// Also see:  http://developer.android.com/guide/practices/ui_guidelines/icon_design_action_bar.html
		/// </summary>
		private static void _EnableButton(View aButton, bool fEnabled)
			{
			ImageButton aImageButton = aButton as ImageButton;
			// The button has to be an ImageButton; any other view leaves aImageButton null.
			aImageButton.Enabled = fEnabled;
			// 0x60 is 96 of 255, about 38 percent opacity, so a disabled button looks dimmed.
			aImageButton.SetAlpha(fEnabled ? 255 : 0x60);
			}
		
		#endregion
		}
	}
