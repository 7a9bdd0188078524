/*
 * Builds an Android form screen in code. Each Add or FormAdd method creates a widget, gets its
 * layout parameters from FormCreateLayoutParams and places it with FormAddView; for fields it also
 * wraps the widget in a component registered with AddComponent. FormCreate must run first: every
 * widget is built on the Activity reached through the stored fragment and goes into the form and
 * toolbar layouts FormCreate receives, and it then calls OnFormCreate so a subclass adds its
 * fields. FormBeginRow, FormCreateLayoutParams and FormAddView share row state: while a row is
 * open, each new view takes the next width slot instead of the form margins, and the row closes
 * itself once every slot is filled. Sizes are given in dp or sp and turned into pixels with the
 * activity's display density.
 */
using System;

using Android.App;
using Android.OS;
using Android.Util;
using Android.Text;
using Android.Runtime;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;

namespace Galvira.Forms {
	/// <summary>
	/// Implements the base class's abstract Add methods with concrete Android widgets; a subclass
	/// supplies the actual fields when OnFormCreate runs.
	/// </summary>
	public abstract class FormPanelImpl : FormPanel, IFormHost, IFormHostActivity {
		// constants
		public const int TEXTSIZE_CAPTION = 20;
		/// <summary>
		/// These sizes are assigned to TextView.TextSize, which Android reads in scaled pixels
		/// (sp); the margin, padding and width constants below are dp and go through _ScaleDP
		/// before use.
		/// </summary>
		public const int TEXTSIZE_HEADING = 18;
		public const int TEXTSIZE_LABEL = 12;
		public const int TEXTSIZE_NORMAL = 18;
		public const int TEXTSIZE_MEDIUM = 16;
		public const int TEXTSIZE_SMALL = 14;
		public const int VMARGIN_CAPTIONDEFAULT = 16;
		public const int VMARGIN_HEADINGDEFAULT = 16;
		public const int VMARGIN_LABELDEFAULT = 8;
		public const int VMARGIN_TEXTDEFAULT  = 8;
		public const int VMARGIN_DEFAULT = 4;
		public const int HMARGIN_DEFAULT = 16;
		public const int HPADDING_DEFAULT = 8;
		public const int ICONWIDTH_DEFAULT = 48;
		public const int ACCESSORYWIDTH_DEFAULT = 48;

		// private variables
		private FormPanelFragment m_aFragment;
		/// <summary>
		/// Set by both FormCreate overloads; FormInflateLayout inflates through it.
		/// </summary>
		private LayoutInflater m_aInflater;
		private View m_aFragmentView;
		/// <summary>
		/// The layout that FormAddView fills outside a row; BeginCheckBoxGroup swaps in a group
		/// layout and EndCheckBoxGroup restores the one saved in m_aGroupParentLayout.
		/// </summary>
		private ViewGroup m_aFormLayout;
		private ViewGroup m_aToolbarLayout;
		private ViewGroup m_aGroupParentLayout;
		private Intent m_aResultIntent;
		/// <summary>
		/// Non-null only while a row opened by FormBeginRow still has free slots; m_vnRowWidths
		/// holds one width per slot and m_nRowCurrentPosition is the slot the next view takes.
		/// </summary>
		private LinearLayout m_aRowLayout;
		private int[] m_vnRowWidths;
		private int m_nRowCurrentPosition;
		/// <summary>
		/// Form-level margins in dp used by FormCreateLayoutParams outside a row; each view reads
		/// them when its parameters are made, so a change affects only views added afterwards.
		/// </summary>
		private int m_nVMargin = VMARGIN_DEFAULT;
		private int m_nHMarginLeft = HMARGIN_DEFAULT;
		private int m_nHMarginRight = HMARGIN_DEFAULT;
		private int m_nHPadding = HPADDING_DEFAULT;

		/* public */

		// constructors

		protected FormPanelImpl() {
		}


		/// <summary>
		/// Entry for the FormPanelFragment host: stores the views and builds the form through
		/// OnFormCreate, but unlike the overload below it neither fills in an object nor calls
		/// FormCreated.
		/// </summary>
		internal void FormCreate(FormPanelFragment aFormFragment, LayoutInflater aLayoutInflater, View aFragmentView, ViewGroup aFormLayout, ViewGroup aToolbarLayout) {
			m_aFragment = aFormFragment;
			m_aInflater = aLayoutInflater;
			m_aFragmentView = aFragmentView;
			m_aFormLayout = aFormLayout;
			m_aToolbarLayout = aToolbarLayout;
			OnFormCreate();
		}

		/// <summary>
		/// The form is shown by an AndroidX fragment (FormFragmentBase), which is its controller.
		/// </summary>
		internal void FormCreate(FormFragmentBase aFragment, ViewGroup aFormLayout, ViewGroup aToolbarLayout) {
			// This sets the Fragment property rather than m_aFragment, so Activity falls back to
			// this fragment's activity.
			Fragment = aFragment;
			m_aInflater = aFragment.Activity.LayoutInflater;
			m_aFragmentView = aFragment.View;
			m_aFormLayout = aFormLayout;
			m_aToolbarLayout = aToolbarLayout;
			// The fields must exist before FormFillIn so that there are components to take the
			// form object's values; FormCreated then runs on the complete form.
			OnFormCreate();
			FormFillIn(aFragment.FormObject);
			FormCreated(aFragment);
		}

		internal LayoutInflater Inflater {
			get { return m_aInflater; }
		}

		internal Activity Activity {
			// The FormPanelFragment host takes precedence when both are set; with neither, the
			// result is null. The widget builders below pass Activity to constructors and read
			// Resources, so they need an attached activity.
			get { return m_aFragment != null ? m_aFragment.Activity : Fragment?.Activity; }
		}

		public Resources Resources {
			get {
				Activity x = Activity;
				// Null when there is no activity; the builders that read colors through this
				// property rely on FormCreate having run.
				return (x == null ? null : x.Resources);
			}
		}

		public string GetString(int nResID) {
			Activity x = Activity;
			// Null without an activity, so an unattached form gets no string rather than a lookup
			// error here.
			return (x == null ? null : x.GetString(nResID));
		}

		public virtual void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent) {
			// called by containing framework when an activity finishes, to allow local handling of temporary unparcelizable extras
		}

		/// <summary>
		/// Destroying the view also ends the form through FormDestroy; an override keeps that
		/// behavior only by calling this base method.
		/// </summary>
		public virtual void OnDestroyView() {
			FormDestroy();
		}


		public virtual void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo) {
		}


		public virtual bool OnContextItemSelected(IMenuItem aMenuItem) {
			return false;
		}

		// public properties

		public int VMargin {
			get { return m_nVMargin; }
			set { m_nVMargin = value; }
		}

		public int HMarginLeft {
			get { return m_nHMarginLeft; }
			set { m_nHMarginLeft = value; }
		}

		public int HMarginRight {
			get { return m_nHMarginRight; }
			set { m_nHMarginRight = value; }
		}

		public int HPadding {
			get { return m_nHPadding; }
			set { m_nHPadding = value; }
		}


		/// <summary>
		/// Builds a bold heading at TEXTSIZE_HEADING sp in the heading color. nVMargin is its top
		/// margin in dp and applies only outside a row, because inside a row FormCreateLayoutParams
		/// ignores it.
		/// </summary>
		public TextView FormAddHeading(string sHeading, int nVMargin=VMARGIN_HEADINGDEFAULT) {
			// create main layout
			TextView aHeading = new TextView(Activity);
			LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams(nVMargin);
			aHeading.LayoutParameters = oLayoutParams;
			aHeading.SetTextColor(Resources.GetColor(Resource.Color.FormHeadingText));
			aHeading.TextSize = TEXTSIZE_HEADING;
			aHeading.SetTypeface(Typeface.Default, TypefaceStyle.Bold);
			aHeading.Text = sHeading;
			FormAddView(aHeading);
			return aHeading;
		}

		public TextView FormAddHeading(int nResID, int nVMargin=VMARGIN_HEADINGDEFAULT) {
			// A resource id of 0 gives null text instead of a lookup, so the heading view is still
			// added, just empty.
			string sHeading = (nResID == 0 ? null : GetString(nResID));
			return FormAddHeading(sHeading, nVMargin);
		}

		public TextView FormAddLabel(string sLabel, int nVMargin=VMARGIN_LABELDEFAULT) {
			// create label layout
			TextView aLabel = new TextView(Activity);
			LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams(nVMargin);
			aLabel.LayoutParameters = oLayoutParams;
			// Labels are smaller (TEXTSIZE_LABEL sp) and use their own color, with a tighter
			// default top margin than headings.
			aLabel.SetTextColor(Resources.GetColor(Resource.Color.FormLabelText));
			aLabel.TextSize = TEXTSIZE_LABEL;
			aLabel.Text = sLabel;
			FormAddView(aLabel);
			return aLabel;
		}

		public TextView FormAddLabel(int nResID, int nVMargin=VMARGIN_LABELDEFAULT) {
			string sLabel = (nResID == 0 ? null : GetString(nResID));
			return FormAddLabel(sLabel, nVMargin);
		}

		/// <summary>
		/// Body text uses the heading color as well; it differs from a heading only in its size and
		/// margin, and it is not bold.
		/// </summary>
		public TextView FormAddText(string sText, float nTextSize=TEXTSIZE_NORMAL, int nVMargin=VMARGIN_TEXTDEFAULT) {
			// create label layout
			TextView aText = new TextView(Activity);
			LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams(nVMargin);
			aText.LayoutParameters = oLayoutParams;
			aText.SetTextColor(Resources.GetColor(Resource.Color.FormHeadingText));
			aText.TextSize = nTextSize;
			aText.Text = sText;
			FormAddView(aText);
			return aText;
		}

		public TextView FormAddText(int nResID, float nTextSize=TEXTSIZE_NORMAL, int nVMargin=VMARGIN_TEXTDEFAULT) {
			string sText = (nResID == 0 ? null : GetString(nResID));
			return FormAddText(sText, nTextSize, nVMargin);
		}

		public TextView FormAddSmallText(string sText, int nVMargin=VMARGIN_TEXTDEFAULT) {
			// Same as FormAddText at TEXTSIZE_SMALL sp.
			return FormAddText(sText, TEXTSIZE_SMALL, nVMargin);
		}

		public TextView FormAddSmallText(int nResID, int nVMargin=VMARGIN_TEXTDEFAULT) {
			return FormAddText(nResID, TEXTSIZE_SMALL, nVMargin);
		}

		public View FormAddDivider() {
			// Builds a 1 dp line across the full width, with 16 dp above and below and no side
			// margins. It is built without FormCreateLayoutParams, so the form margins don't
			// apply, but FormAddView still places it, so inside an open row it fills a slot.
			LinearLayout.LayoutParams oLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, _ScaleDP(1));
			oLayoutParams.TopMargin = oLayoutParams.BottomMargin = _ScaleDP(VMARGIN_HEADINGDEFAULT);
			View aLine = new View(Activity);
			aLine.LayoutParameters = oLayoutParams;
			aLine.SetBackgroundColor(Resources.GetColor(Resource.Color.FormLabelText));
			FormAddView(aLine);
			return aLine;
		}

		/// <summary>
		/// Whether the form's toolbar shows: it has components and its frame is visible (forms that
		/// are not being edited).
		/// </summary>
		public bool FormToolbarVisible {
			get {
				// The frame is looked up in the fragment's view. When the view or the frame is
				// missing, only the component count decides: two toolbar components give true. Two
				// components with a frame set to Gone give false.
				View aToolbarFrame = m_aFragmentView?.FindViewById(Resource.Id.toolbar_frame);
				return ToolbarComponents.Length > 0 && (aToolbarFrame == null || aToolbarFrame.Visibility == ViewStates.Visible);
			}
		}

		/// <summary>
		/// The divider is returned as a component, so that a panel can hide it with the fields it
		/// separates.
		/// </summary>
		protected FormComponent AddDivider() {
			// A label component with no label text; the line is only its component view.
			View aLine = FormAddDivider();
			FormComponentImpl aComponent = new FormLabelComponentImpl(this);
			aComponent.SetComponentView(aLine);
			return aComponent;
		}

		/// <summary>
		/// Shows a nested form over this form's activity; its result comes back to this form's
		/// OnActivityResult under nRequestCode.
		/// </summary>
		public void ShowForm(int nRequestCode, FormPanelImpl aPanel, object aObject, FormMode nMode) {
			// The request code tags the returning result; the overload below passes 0.
			FormActivity.ShowForm(Activity, nRequestCode, aPanel, aObject, null, nMode);
		}

		public void ShowForm(FormPanelImpl aPanel, object aObject, FormMode nMode) {
			ShowForm(0, aPanel, aObject, nMode);
		}

		Activity IFormHostActivity.Activity {
			get { return Activity; }
		}

		protected void ShowAlert(string sTitle, string sMessage, Action fnOK = null) {
			// fnOK may be null, in which case closing the dialog runs nothing.
			BotDialogs.Alert(Activity, sMessage, sTitle, (a, e) => fnOK?.Invoke());
		}

		/// <summary>
		/// An info box with a title, as Payments shows one (FormPanel.ShowInfo takes the text first).
		/// </summary>
		protected void ShowInfo(string sTitle, string sMessage, Action fnOK) {
			// Wraps the callback the same way as ShowAlert, through the info dialog instead.
			BotDialogs.Info(Activity, sMessage, sTitle, (a, e) => fnOK?.Invoke());
		}

		protected void ShowConfirm(string sTitle, string sMessage, Action fnConfirmed, Action fnCancelled = null) {
			// A null title falls back to Android's standard alert title string; either callback
			// may be null.
			BotDialogs.Confirm(Activity, sTitle ?? Activity.GetString(Android.Resource.String.DialogAlertTitle), sMessage,
				(a, e) => fnConfirmed?.Invoke(), (a, e) => fnCancelled?.Invoke());
		}

		public FormTextComponent FormAddEditText(InputTypes nInputType=InputTypes.ClassText) {
			EditText aTextBox = new EditText(Activity);
			aTextBox.LayoutParameters = FormCreateLayoutParams();
			aTextBox.InputType = nInputType;
			FormAddView(aTextBox);
			// The multi-line flag comes from the input type bits: ClassText | TextFlagMultiLine
			// gives true, plain ClassText gives false.
			FormTextComponent aComponent = new FormTextComponentImpl(this, aTextBox, ((nInputType & InputTypes.TextFlagMultiLine) != 0), null);
			aComponent.SetComponentView(aTextBox);
			AddComponent(aComponent);
			return aComponent;
		}

		public FormTextComponent FormAddEditTextWithAccessory(InputTypes nInputType=InputTypes.ClassText, int nAccessoryResID=Resource.Drawable.list_chevron, int nAccessoryWidth=ACCESSORYWIDTH_DEFAULT) {
			// The row is created while the right margin is 0 so that it reaches the form's right
			// edge; the saved margin is restored at once so that later views are unaffected.
			int nRightMargin = m_nHMarginRight;
			m_nHMarginRight = 0;
			// Two slots: width 0 lets the text box take the leftover width by weight 1, and the
			// accessory button gets nAccessoryWidth dp.
			View aRowLayout = FormBeginRow(0, nAccessoryWidth);
			m_nHMarginRight = nRightMargin;
			// add the friggin box
			EditText aTextBox = new EditText(Activity);
			LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams();
			oLayoutParams.RightMargin = 0;
			aTextBox.LayoutParameters = oLayoutParams;
			aTextBox.InputType = nInputType;
			FormAddView(aTextBox);
			// add the friggin button
			ImageButton aButton = new ImageButton(Activity);
			oLayoutParams = FormCreateLayoutParams();
			// In a row, the second slot gets an HPadding left margin; zeroing it puts the button
			// flush against the text box.
			oLayoutParams.LeftMargin = 0;
			aButton.LayoutParameters = oLayoutParams;
			aButton.SetBackgroundResource(Resource.Drawable.button3_background);
			aButton.SetImageResource(nAccessoryResID);
			aButton.SetScaleType(ImageView.ScaleType.Center);
			FormAddView(aButton);
			// add the shit to the list
			FormTextComponent aComponent = new FormTextComponentImpl(this, aTextBox, false, aButton);
			// The whole row, not the text box, is the component view, so hiding the component
			// hides the box and the button together.
			aComponent.SetComponentView(aRowLayout);
			AddComponent(aComponent);
			return aComponent;
		}

		public FormSelectorComponent FormAddSpinner(string[] vText, object[] vItems) {
			Spinner aSpinner = new Spinner(Activity);
			aSpinner.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aSpinner);
			FormSelectorComponent aComponent = new FormSelectorComponentImpl(this, aSpinner);
			aComponent.SetComponentView(aSpinner);
			aComponent.SetItems(vText, vItems);
			AddComponent(aComponent);
			return aComponent;
		}

		public FormSelectorComponent FormAddSpinner(int nArrayResID) {
			// The same strings serve as both the displayed text and the item values.
			string[] vItems = Resources.GetStringArray(nArrayResID);
			return FormAddSpinner(vItems, vItems);
		}

		public FormSelectorComponent FormAddSpinner(object[] vItems) {
			string[] vsText = new string[vItems.Length];
			for (int ii = 0; ii < vItems.Length; ii++) {
				// Each item's ToString becomes its displayed text; a null item throws
				// NullReferenceException here.
				vsText[ii] = vItems[ii].ToString();
			}
			return FormAddSpinner(vsText, vItems);
		}

		public FormSeekBarComponent FormAddSeekBar(int nMax, int nIncrement = 1) {
			SeekBar aSeekBar = new SeekBar(Activity);
			aSeekBar.LayoutParameters = FormCreateLayoutParams();
			// Max and the key increment are in SeekBar steps; for example, nMax 100 with
			// nIncrement 5 moves 5 per arrow key.
			aSeekBar.Max = nMax;
			aSeekBar.KeyProgressIncrement = nIncrement;
			FormAddView(aSeekBar);
			FormSeekBarComponent aComponent = new FormSeekBarComponentImpl(this, aSeekBar);
			aComponent.SetComponentView(aSeekBar);
			AddComponent(aComponent);
			return aComponent;
		}

		public FormCheckBoxComponent FormAddCheckBox(string sText) {
			CheckBox aCheckBox = new CheckBox(Activity);
			aCheckBox.LayoutParameters = FormCreateLayoutParams();
			aCheckBox.Text = sText;
			FormAddView(aCheckBox);
			FormCheckBoxComponent aComponent = new FormCheckBoxComponentImpl(this, aCheckBox);
			aComponent.SetComponentView(aCheckBox);
			// The check box text also becomes the component's name.
			aComponent.Name = sText;
			AddComponent(aComponent);
			return aComponent;
		}

		public FormCheckBoxComponent FormAddCheckBox(int nResID) {
			string sText = (nResID == 0 ? null : GetString(nResID));
			return FormAddCheckBox(sText);
		}

		public FormButtonComponent FormAddButton(string sText) {
			Button aButton = new Button(Activity);
			aButton.LayoutParameters = FormCreateLayoutParams();
			aButton.Text = sText;
			FormAddView(aButton);
			FormButtonComponent aComponent = new FormButtonComponentImpl(this, aButton);
			aComponent.SetComponentView(aButton);
			AddComponent(aComponent);
			return aComponent;
		}

		public FormButtonComponent FormAddButton(int nResID) {
			string sText = (nResID == 0 ? null : GetString(nResID));
			return FormAddButton(sText);
		}

		/// <summary>
		/// Opens a row with one slot per width. A positive width is in dp, 0 shares the leftover
		/// space by weight, and a negative layout constant such as WrapContent passes through
		/// unchanged. The row is added before m_aRowLayout is set, so the row itself gets form
		/// margins; the next views then fill its slots in order.
		/// </summary>
		public LinearLayout FormBeginRow(params int[] vnWidths) {
			LinearLayout aLayout = new LinearLayout(Activity);
			aLayout.LayoutParameters = FormCreateLayoutParams();
			aLayout.Orientation = Android.Widget.Orientation.Horizontal;
			aLayout.BaselineAligned = false;
			FormAddView(aLayout);
			m_aRowLayout = aLayout;
			m_vnRowWidths = vnWidths;
			return aLayout;
		}

		/// <summary>
		/// Int32.MinValue means no top margin was given, so that 0 can still be passed as a real
		/// margin.
		/// </summary>
		public LinearLayout.LayoutParams FormCreateLayoutParams(int nTopMargin=Int32.MinValue) {
			LinearLayout.LayoutParams oLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			if (m_aRowLayout != null) {
				// use width for current position
				int nWidth = m_vnRowWidths[m_nRowCurrentPosition];
				// At density 2, width 140 becomes 280 px; 0 stays 0 and gets weight 1; WrapContent
				// (-2) is kept as it is.
				if (nWidth > 0) nWidth = _ScaleDP(nWidth);
				oLayoutParams.Width = nWidth;
				if (nWidth == 0) oLayoutParams.Weight = 1;
				// add margin
				if (m_nRowCurrentPosition > 0) {
					oLayoutParams.LeftMargin = _ScaleDP(m_nHPadding);
				}
				oLayoutParams.Gravity = GravityFlags.CenterVertical;
			}
			else {
				// At density 2 with the defaults, a top margin of 4 dp and side margins of 16 dp
				// become 8, 32 and 32 px.
				oLayoutParams.TopMargin = _ScaleDP(nTopMargin == Int32.MinValue ? m_nVMargin : nTopMargin);
				oLayoutParams.LeftMargin = _ScaleDP(m_nHMarginLeft);
				oLayoutParams.RightMargin = _ScaleDP(m_nHMarginRight);
			}
			return oLayoutParams;
		}


		public void FormAddView(View aChild) {
			if (m_aRowLayout != null) {
				m_aRowLayout.AddView(aChild);
				// check if we've got all the views for the row
				m_nRowCurrentPosition++;
				if (m_nRowCurrentPosition >= m_vnRowWidths.Length) {
					// clear row tracking
					m_aRowLayout = null;
					m_vnRowWidths = null;
					m_nRowCurrentPosition = 0;
				}
			}
			else {
				// add child direct to layout
				m_aFormLayout.AddView(aChild);
			}
		}


		/* protected */
		protected void SetResultIntent(Intent aResultIntent) {
			// The host reads this back through the internal ResultIntent property.
			m_aResultIntent = aResultIntent;
		}

		/* internal */

		internal View FragmentView {
			get { return m_aFragmentView; }
		}

		internal Intent ResultIntent {
			get { return m_aResultIntent; }
		}

		/* overrides */

		protected override void AddSpace() {
			// An empty view; its 16 dp top margin provides the gap.
			View aSpace = new View(Activity);
			aSpace.LayoutParameters = FormCreateLayoutParams(VMARGIN_HEADINGDEFAULT);
			FormAddView(aSpace);
		}

		public override void FormInvokeUI(Action fnAction) {
			// RunOnUiThread runs the action immediately when already on the UI thread and posts it
			// otherwise.
			Activity.RunOnUiThread(fnAction);
		}

		protected override FormComponent AddHeader(string sHeading) {
			TextView aHeading = FormAddHeading(sHeading);
			FormComponentImpl aComponent = new FormLabelComponentImpl(this);
			// The heading text is both shown and recorded with the label component.
			aComponent.SetLabelTextView(aHeading, sHeading);
			aComponent.SetComponentView(aHeading);
			return aComponent;
		}

		protected override FormComponent AddText(string sText) {
			TextView aText = FormAddText(sText);
			FormComponentImpl aComponent = new FormLabelComponentImpl(this);
			aComponent.SetLabelTextView(aText, sText);
			aComponent.SetComponentView(aText);
			return aComponent;
		}

		protected override FormComponent AddSmallText(string sText) {
			TextView aText = FormAddSmallText(sText);
			FormComponentImpl aComponent = new FormLabelComponentImpl(this);
			aComponent.SetLabelTextView(aText, sText);
			aComponent.SetComponentView(aText);
			return aComponent;
		}

		protected override FormStaticComponent AddStaticComponent(string sIconName, string sText) {
			LinearLayout.LayoutParams oLayoutParams;
			// The label is added empty, outside the row, and the component stores it with no text.
			TextView aLabel = FormAddLabel(null);
			// The icon slot wraps its image and the text slot takes the remaining width.
			View aRowLayout = FormBeginRow(ViewGroup.LayoutParams.WrapContent, 0);
			// icon
			ImageView aIcon = new ImageView(Activity);
			oLayoutParams = FormCreateLayoutParams();
			aIcon.LayoutParameters = oLayoutParams;
			// Unknown names give 0, which leaves the icon without an image.
			int nResID = GetResourceID(sIconName);
			if (nResID != 0) aIcon.SetImageResource(nResID);
			aIcon.SetScaleType(ImageView.ScaleType.Center);
			FormAddView(aIcon);
			// description text
			TextView aText = new TextView(Activity);
			oLayoutParams = FormCreateLayoutParams();
			aText.LayoutParameters = oLayoutParams;
			aText.SetTextColor(Resources.GetColor(Resource.Color.FormHeadingText));
			aText.TextSize = TEXTSIZE_HEADING;
			aText.Text = sText;
			FormAddView(aText);
			// finish static component
			FormStaticComponent aComponent = new FormStaticComponentImpl(this, aIcon, aText);
			aComponent.SetLabelTextView(aLabel, null);
			aComponent.SetComponentView(aRowLayout);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormTextComponent AddTextComponent(string sLabel, FormTextInputMode nInputMode=FormTextInputMode.Text, FormAccessory nAccessory=FormAccessory.None) {
			TextView aLabel = FormAddLabel(sLabel);
			EditText aTextBox;
			ImageButton aButton = null;
			View aRowLayout = null;
			// check of there's an accessory
			if (nAccessory == FormAccessory.None) {
				// no accessory
				aTextBox = new EditText(Activity);
				aTextBox.LayoutParameters = FormCreateLayoutParams();
				FormAddView(aTextBox);
				// Without an accessory, the text box is its own component view.
				aRowLayout = aTextBox;
			}
			else {
				// get accessory button icon
				int nAccessoryResID;
				// Only Info has its own icon; DropDown, Action, Random and any other value show
				// the chevron.
				switch (nAccessory) {
					case FormAccessory.DropDown:
						nAccessoryResID = Resource.Drawable.list_chevron;
						break;
						case FormAccessory.Action:
						nAccessoryResID = Resource.Drawable.list_chevron;
						break;
					case FormAccessory.Info:
						nAccessoryResID = Resource.Drawable.list_info;
						break;
					case FormAccessory.Random:
						nAccessoryResID = Resource.Drawable.list_chevron;
						break;
					default:
						nAccessoryResID = Resource.Drawable.list_chevron;
						break;
				}
				// add row layout
				int nRightMargin = m_nHMarginRight;
				m_nHMarginRight = 0;
				aRowLayout = FormBeginRow(0, ACCESSORYWIDTH_DEFAULT);
				m_nHMarginRight = nRightMargin;
				// add the friggin box
				aTextBox = new EditText(Activity);
				LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams();
				oLayoutParams.RightMargin = 0;
				aTextBox.LayoutParameters = oLayoutParams;
				FormAddView(aTextBox);
				// add the friggin button
				aButton = new ImageButton(Activity);
				oLayoutParams = FormCreateLayoutParams();
				oLayoutParams.LeftMargin = 0;
				aButton.LayoutParameters = oLayoutParams;
				aButton.SetBackgroundResource(Resource.Drawable.button3_background);
				aButton.SetImageResource(nAccessoryResID);
				aButton.SetScaleType(ImageView.ScaleType.Center);
				FormAddView(aButton);
			}
			// add the shit to the list
			FormTextComponent aComponent = new FormTextComponentImpl(this, aTextBox, false, aButton);
			aComponent.InputMode = nInputMode;
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aRowLayout);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormTextComponent AddMultilineTextComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			EditText aTextBox = new EditText(Activity);
			aTextBox.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aTextBox);
			// true marks the component as multi-line; the box keeps the input type it was created
			// with.
			FormTextComponent aComponent = new FormTextComponentImpl(this, aTextBox, true, null);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aTextBox);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormPasswordComponent AddPasswordComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			EditText aTextBox = new EditText(Activity);
			aTextBox.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aTextBox);
			FormPasswordComponent aComponent = new FormPasswordComponentImpl(this, aTextBox);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aTextBox);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormDecimalComponent AddDecimalComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			EditText aTextBox = new EditText(Activity);
			aTextBox.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aTextBox);
			FormDecimalComponent aComponent = new FormDecimalComponentImpl(this, aTextBox);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aTextBox);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormCheckBoxComponent AddCheckBoxComponent(string sLabel, string sCheckBoxText) {
			TextView aLabel = FormAddLabel(sLabel);
			CheckBox aCheckBox = new CheckBox(Activity);
			aCheckBox.LayoutParameters = FormCreateLayoutParams();
			aCheckBox.Text = sCheckBoxText;
			FormAddView(aCheckBox);
			FormCheckBoxComponent aComponent = new FormCheckBoxComponentImpl(this, aCheckBox);
			aComponent.Name = sCheckBoxText;
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aCheckBox);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormDateComponent AddDatePickerComponent(string sLabel) {
			// add the label
			TextView aLabel = FormAddLabel(sLabel);
			// add a row with a checkbox for isnull
			LinearLayout.LayoutParams oLayoutParams;
			// The check box wraps its size and the date button fills the rest of the row.
			View aRowLayout = FormBeginRow(ViewGroup.LayoutParams.WrapContent, 0);
			// add the checkbox
			CheckBox aCheckBox = new CheckBox(Activity);
			oLayoutParams = FormCreateLayoutParams();
			// The gap comes from the check box's right margin; the button's row left margin is
			// then zeroed, so the gap is one HPadding rather than two.
			oLayoutParams.RightMargin = _ScaleDP(m_nHPadding);
			aCheckBox.LayoutParameters = oLayoutParams;
			FormAddView(aCheckBox);
			// add the button
			Button aButton = new Button(Activity, null, Android.Resource.Attribute.SpinnerStyle);
			oLayoutParams = FormCreateLayoutParams();
			oLayoutParams.LeftMargin = 0;
			aButton.LayoutParameters = oLayoutParams;
			FormAddView(aButton);
			// create and initialize the new component
			FormDateComponent aComponent = new FormDateComponentImpl(this, aButton, aCheckBox);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aRowLayout);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormSelectorComponent AddSelectorComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			Spinner aSpinner = new Spinner(Activity);
			aSpinner.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aSpinner);
			FormSelectorComponent aComponent = new FormSelectorComponentImpl(this, aSpinner);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aSpinner);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormButtonComponent AddButtonComponent(string sLabel, string sButtonText) {
			TextView aLabel = FormAddLabel(sLabel);
			Button aButton = new Button(Activity);
			aButton.LayoutParameters = FormCreateLayoutParams();
			aButton.Text = sButtonText;
			FormAddView(aButton);
			FormButtonComponent aComponent = new FormButtonComponentImpl(this, aButton);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aButton);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormCalcPadComponent AddCalcPadComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			// A spinner-styled button shows the amount right-aligned; this component gets no sign
			// selector (null).
			Button aButton = new Button(Activity, null, Android.Resource.Attribute.SpinnerStyle);
			aButton.LayoutParameters = FormCreateLayoutParams();
			aButton.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
			FormAddView(aButton);
			FormCalcPadComponentImpl aComponent = new FormCalcPadComponentImpl(this, null, aButton);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aButton);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormCalcPadComponent AddDebitCreditCalcPadComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			// add a row with debit/credit selector and amount button
			LinearLayout aRowLayout = FormBeginRow(140, 0);
			// add the debit/credit selector
			string[] vsDebitCredit = FormCalcPadComponent.GetDebitCreditStrings(this);
			ArrayAdapter<string> aAdapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleSpinnerItem, vsDebitCredit);
			aAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			Spinner aSpinner = new Spinner(Activity);
			aSpinner.LayoutParameters = FormCreateLayoutParams();
			aSpinner.Adapter = aAdapter;
			FormAddView(aSpinner);
			// add the amount button
			Button aButton = new Button(Activity, null, Android.Resource.Attribute.SpinnerStyle);
			aButton.LayoutParameters = FormCreateLayoutParams();
			aButton.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
			FormAddView(aButton);
			FormCalcPadComponentImpl aComponent = new FormCalcPadComponentImpl(this, aSpinner, aButton);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aRowLayout);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormSeekBarComponent AddSeekBarComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			SeekBar aSeekBar = new SeekBar(Activity);
			aSeekBar.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aSeekBar);
			FormSeekBarComponent aComponent = new FormSeekBarComponentImpl(this, aSeekBar);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aSeekBar);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormFilePickerComponent AddFilePickerComponent(string sLabel) {
			TextView aLabel = FormAddLabel(sLabel);
			Spinner aSpinner = new Spinner(Activity);
			aSpinner.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aSpinner);
			FormFilePickerComponent aComponent = new FormFilePickerComponentImpl(this, aSpinner);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aSpinner);
			AddComponent(aComponent);
			return aComponent;
		}

		protected override FormToolbarComponent AddToolbarComponent(string sLabel, string sImageName) {
			View aView;
			// With an image name the tool is a 64 x 48 dp image button whose label becomes its
			// content description; without one it is a text button 48 dp high with HPadding on
			// both sides.
			if (sImageName != null) {
				ImageButton aButton = new ImageButton(Activity);
				aButton.SetBackgroundResource(Resource.Drawable.button3_background);
				aButton.SetScaleType(ImageView.ScaleType.Center);
				aButton.ContentDescription = sLabel;
				aButton.SetImageResource(GetResourceID(sImageName));
				aButton.LayoutParameters = new LinearLayout.LayoutParams(_ScaleDP(64), _ScaleDP(48));
				aView = aButton;
			}
			else {
				Button aButton = new Button(Activity);
				aButton.Text = sLabel;
				LinearLayout.LayoutParams oLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, _ScaleDP(48));
				int nHPadding = _ScaleDP(HPADDING_DEFAULT);
				oLayoutParams.SetMargins(nHPadding, 0, nHPadding, 0);
				aButton.LayoutParameters = oLayoutParams;
				aView = aButton;
			}
			// Toolbar views bypass FormAddView and the row state and go straight into the toolbar
			// layout.
			m_aToolbarLayout.AddView(aView);
			FormToolbarComponent aComponent = new FormToolbarComponentImpl(this, aView);
			AddToolbarComponent(aComponent);
			return aComponent;
		}

		protected FormListBoxComponent AddListBoxComponent(string sLabel = null) {
			TextView aLabel = FormAddLabel(sLabel);
			LinearLayout aListLayout = new LinearLayout(Activity);
			aListLayout.LayoutParameters = FormCreateLayoutParams();
			// A vertical container that the list component fills with its own rows.
			aListLayout.Orientation = Android.Widget.Orientation.Vertical;
			FormAddView(aListLayout);
			FormListBoxComponent aComponent = new FormListBoxComponent(this, aListLayout);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aListLayout);
			AddComponent(aComponent);
			return aComponent;
		}

		protected FormActionButtonComponent AddActionButtonComponent() {
			Button aButton = new Button(Activity);
			aButton.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aButton);
			FormActionButtonComponent aComponent = new FormActionButtonComponent(this, aButton);
			aComponent.SetComponentView(aButton);
			AddComponent(aComponent);
			return aComponent;
		}

		protected FormFileSaveComponent AddFileSaveComponent(string sLabel) {
			return _AddEditTextComponent(sLabel, aTextBox => new FormFileSaveComponent(this, aTextBox));
		}

		/// <summary>
		/// A labelled text box whose component fnCreate makes.
		/// </summary>
		private T _AddEditTextComponent<T>(string sLabel, Func<EditText, T> fnCreate) where T : FormComponentImpl {
			// Label and box are built through the same helpers as the other fields; fnCreate only
			// supplies the component type, and its result is labelled and registered here.
			TextView aLabel = FormAddLabel(sLabel);
			EditText aTextBox = new EditText(Activity);
			aTextBox.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aTextBox);
			T aComponent = fnCreate(aTextBox);
			aComponent.SetLabelTextView(aLabel, sLabel);
			aComponent.SetComponentView(aTextBox);
			AddComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// The AndroidX fragment that shows the form, where one does (FormFragmentBase); results of
		/// activities it starts come back to it.
		/// </summary>
		public AndroidX.Fragment.App.Fragment Fragment { get; internal set; }

		/// <summary>
		/// The height of a form row, e.g. of a text field.
		/// </summary>
		public int RowHeight {
			// 48 dp in pixels, for example 144 at density 3.
			get { return _ScaleDP(ICONWIDTH_DEFAULT); }
		}

		/// <summary>
		/// Layout parameters with the given margins in dp, in a row or on the form.
		/// </summary>
		public LinearLayout.LayoutParams FormCreateLayoutParams(int nLeftMargin, int nTopMargin, int nRightMargin) {
			// The base call supplies the row-aware width, weight and gravity; in both cases the
			// margins are then replaced by the given dp values. At density 2, (16, 8, 16) gives
			// 32, 16 and 32 px.
			LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams(nTopMargin);
			oLayoutParams.LeftMargin = _ScaleDP(nLeftMargin);
			oLayoutParams.TopMargin = _ScaleDP(nTopMargin);
			oLayoutParams.RightMargin = _ScaleDP(nRightMargin);
			return oLayoutParams;
		}

		/// <summary>
		/// Inflates a layout for a form row; the caller adds it with FormAddView.
		/// </summary>
		public View FormInflateLayout(int nLayoutResID) {
			// Passing the form layout as root with attachToRoot false lets the inflated layout's
			// own parameters be read for that parent without adding the view.
			return m_aInflater.Inflate(nLayoutResID, m_aFormLayout, false);
		}

		/// <summary>
		/// A row of a text field and an image button beside it; returns the row.
		/// </summary>
		public View FormAddEditTextAndImageButton(int nImageResID, out EditText aEditText, out ImageButton aImageButton) {
			// Uses the same right-margin handling and two-slot row as the other accessory rows,
			// but here the image button keeps the row's HPadding left margin and gets no
			// background.
			int nRightMargin = m_nHMarginRight;
			m_nHMarginRight = 0;
			View aRowLayout = FormBeginRow(0, ACCESSORYWIDTH_DEFAULT);
			m_nHMarginRight = nRightMargin;
			aEditText = new EditText(Activity);
			aEditText.LayoutParameters = FormCreateLayoutParams();
			FormAddView(aEditText);
			aImageButton = new ImageButton(Activity);
			aImageButton.LayoutParameters = FormCreateLayoutParams();
			aImageButton.SetImageResource(nImageResID);
			aImageButton.SetScaleType(ImageView.ScaleType.Center);
			FormAddView(aImageButton);
			return aRowLayout;
		}

		/// <summary>
		/// A component's value changed in a way the form can't see from its text.
		/// </summary>
		public void FormComponentValueChanged(FormComponent aComponent) {
			// Revalidates the whole form, whichever component changed.
			FormRevalidateComponents();
		}

		/// <summary>
		/// The image of the given name; subclasses add their own images.
		/// </summary>
		public virtual Android.Graphics.Drawables.Drawable GetDrawable(Context aContext, string sImageName) {
			int nResID = GetDrawableResID(sImageName);
			// Id 0, which an unknown name gives, yields null instead of a lookup.
			return nResID == 0 ? null : aContext.GetDrawable(nResID);
		}

		public virtual int GetDrawableResID(string sImageName) {
			return GetResourceID(sImageName);
		}

		/// <summary>
		/// A toolbar button of the given kind; its caption and image are set afterwards.
		/// </summary>
		protected FormToolbarComponent AddToolbarComponent(FormButtonKind nKind) {
			Button aButton = new Button(Activity);
			LinearLayout.LayoutParams oLayoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
			int nHPadding = _ScaleDP(HPADDING_DEFAULT);
			// A wrap-content button with HPadding on both sides, like the text tools above.
			oLayoutParams.SetMargins(nHPadding, 0, nHPadding, 0);
			aButton.LayoutParameters = oLayoutParams;
			// A form without a toolbar (e.g. in an order fragment) keeps its tools out of sight.
			m_aToolbarLayout?.AddView(aButton);
			FormToolbarComponent aComponent = new FormToolbarComponentImpl(this, aButton);
			// The component is registered even when there is no toolbar layout to show it.
			AddToolbarComponent(aComponent);
			return aComponent;
		}

		/// <summary>
		/// A multi-line text shown in a fixed-width font, read only (e.g. a bank's protocol).
		/// </summary>
		protected FormTextComponent AddTeletypeTextComponent(string sLabel = null) {
			FormTextComponent aComponent = AddMultilineTextComponent(sLabel);
			// The cast reaches the EditText; AddMultilineTextComponent creates a
			// FormTextComponentImpl, so the cast holds.
			EditText aTextBox = ((FormTextComponentImpl)aComponent).EditText;
			aTextBox.SetTypeface(Typeface.Monospace, TypefaceStyle.Normal);
			// A null key listener stops keyboard input while the text stays displayed and
			// selectable.
			aTextBox.KeyListener = null;
			return aComponent;
		}

		protected FormQRImageComponent AddQRImageComponent(FormAccessory nAccessory = FormAccessory.None) {
			ImageView aImageView = new ImageView(Activity);
			ImageButton aButton = null;
			View aView = aImageView;
			// With an accessory, the image and a chevron button share a row (remaining width and
			// 48 dp) and the row is the component view; otherwise the image view alone is.
			if (nAccessory != FormAccessory.None) {
				aView = FormBeginRow(0, ACCESSORYWIDTH_DEFAULT);
				aImageView.LayoutParameters = FormCreateLayoutParams();
				FormAddView(aImageView);
				aButton = new ImageButton(Activity);
				aButton.LayoutParameters = FormCreateLayoutParams();
				aButton.SetImageResource(Resource.Drawable.list_chevron);
				FormAddView(aButton);
			}
			else {
				aImageView.LayoutParameters = FormCreateLayoutParams();
				FormAddView(aImageView);
			}
			FormQRImageComponent aComponent = new FormQRImageComponent(this, aImageView, aButton);
			aComponent.SetComponentView(aView);
			AddComponent(aComponent);
			return aComponent;
		}

		protected FormAvatarComponent AddAvatarComponent() {
			BotAvatarView aAvatarView = new BotAvatarView(Activity);
			LinearLayout.LayoutParams oLayoutParams = FormCreateLayoutParams();
			// A square of twice the icon width: 96 dp, for example 192 px at density 2.
			oLayoutParams.Width = oLayoutParams.Height = _ScaleDP(ICONWIDTH_DEFAULT * 2);
			aAvatarView.LayoutParameters = oLayoutParams;
			FormAddView(aAvatarView);
			FormAvatarComponent aComponent = new FormAvatarComponent(this, aAvatarView);
			aComponent.SetComponentView(aAvatarView);
			AddComponent(aComponent);
			return aComponent;
		}

		protected FormFolderPickerComponent AddFolderPickerComponent(string sLabel) {
			return _AddEditTextComponent(sLabel, aTextBox => new FormFolderPickerComponent(this, aTextBox));
		}

		/// <summary>
		/// The check boxes added until EndCheckBoxGroup stand together in one block.
		/// </summary>
		protected void BeginCheckBoxGroup() {
			LinearLayout aGroupLayout = new LinearLayout(Activity);
			aGroupLayout.LayoutParameters = FormCreateLayoutParams();
			aGroupLayout.Orientation = Android.Widget.Orientation.Vertical;
			FormAddView(aGroupLayout);
			// The group is added to the current layout first and then becomes the target. The
			// saved parent holds only one layout, so each Begin should be closed by End before the
			// next.
			m_aGroupParentLayout = m_aFormLayout;
			m_aFormLayout = aGroupLayout;
		}

		protected void EndCheckBoxGroup() {
			// Without a matching Begin this does nothing.
			if (m_aGroupParentLayout != null) {
				m_aFormLayout = m_aGroupParentLayout;
				m_aGroupParentLayout = null;
			}
		}

		/// <summary>
		/// Lets the user pick one of the items; fnSelected gets its index.
		/// </summary>
		protected void ShowSelection(string sTitle, FormSelectorItem[] vItems, FormComponent aComponent, Action<int> fnSelected) {
			BotMenu aMenu = new BotMenu(Activity);
			if (!String.IsNullOrEmpty(sTitle))
				aMenu.AddHeader(sTitle);
			for (int i = 0; i < vItems.Length; i++) {
				// A per-iteration copy: without it the lambdas would all share i and see its final
				// value, vItems.Length.
				int nIndex = i;
				BotMenuItem aItem = new BotMenuItem();
				aItem.Text = vItems[i].PrimaryText;
				aItem.Click += (a, e) => fnSelected(nIndex);
				aMenu.AddItem(aItem);
			}
			// Nothing is called back until the user picks an item.
			aMenu.Choose();
		}

		/* new virtual */

		protected internal virtual int GetResourceID(string sImageName) {
			// Four status names map to images. Any other name, including null, gives 0, which
			// callers treat as no image; subclasses override this for their own names.
			int nResID = 0;
			switch (sImageName) {
				case "status_success":
					nResID = Resource.Drawable.status_success_cube1;
					break;
				case "status_info":
					nResID = Resource.Drawable.status_info_cube1;
					break;
				case "status_warn":
					nResID = Resource.Drawable.status_warning_cube1;
					break;
				case "status_fail":
					nResID = Resource.Drawable.status_error_cube1;
					break;
			}
			return nResID;
		}

		/* private */

		private int _ScaleDP(double nDP) {
			// Pixels are density times dp, rounded to the nearest whole number: 16 dp at density
			// 1.5 is 24 px, and 1 dp at 1.5 rounds 1.5 to 2, since Math.Round rounds halves to
			// even. This needs an attached Activity.
			Android.Util.DisplayMetrics aMetrics = Activity.Resources.DisplayMetrics;
			double nScale = aMetrics.Density;
			return (int) Math.Round((nScale * nDP));
		}
	}
}
