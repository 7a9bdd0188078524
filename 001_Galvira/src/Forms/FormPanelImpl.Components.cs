/*
 * Binds the abstract form components to Android views. The label and component views follow the
 * component's Visible and Label state, and button components turn a view's click into their own
 * Click event. FormComponentImpl keeps the view references and mirrors every change the base class
 * reports. Before the views are attached, changes only update the base state; the setters then
 * apply the current state when the views arrive.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

namespace Galvira.Forms
	{
	/// <summary>
	///  Form component implementation with Android controller.
	///  </summary>
	public abstract class FormComponentImpl : FormComponent
		{
		private TextView m_aLabelTextView;
		private View m_aComponentView;
	
		public FormComponentImpl(FormPanelImpl aPanel) : base(aPanel)
			{
			}
	
		internal void SetLabelTextView(TextView aLabelTextView, string sLabel)
			{
			m_aLabelTextView = aLabelTextView;
			Label = sLabel;
			// The label shows only when the component is visible and the label text is non-empty;
			// for example, Visible with Label "" gives Gone.
			m_aLabelTextView.Visibility = Visible ? _GetLabelVisibility() : ViewStates.Gone;
			}
	
		internal void SetComponentView(View aComponentView)
			{
			m_aComponentView = aComponentView;
			m_aComponentView.Visibility = Visible ? ViewStates.Visible : ViewStates.Gone;
			}
	
		/// <summary>
		/// The base class can raise this before either view has been attached, hence the null
		/// checks.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
			{
			if (m_aLabelTextView != null)
				m_aLabelTextView.Visibility = Visible ? _GetLabelVisibility() : ViewStates.Gone;
			if (m_aComponentView != null)
				m_aComponentView.Visibility = Visible ? ViewStates.Visible : ViewStates.Gone;
			base.OnVisibleChanged(e);
			}
	
		protected override void OnLabelChanged(EventArgs e)
			{
			if (m_aLabelTextView != null)
				{
				m_aLabelTextView.Text = Label;
				m_aLabelTextView.Visibility = Visible ? _GetLabelVisibility() : ViewStates.Gone;
				}
			base.OnLabelChanged(e);
			}
	
		/// <summary>
		/// A null or empty label hides the label view, so no blank row takes up space.
		/// </summary>
		private ViewStates _GetLabelVisibility()
			{
			if (!String.IsNullOrEmpty(Label))
				return ViewStates.Visible;
			else
				return ViewStates.Gone;
			}
		}
	
	
	/// <summary>
	///  Button component base class.
	///  </summary>
	public abstract class FormButtonComponent : FormComponentImpl
		{
		public event EventHandler Click;
	
		public FormButtonComponent(FormPanelImpl aPanel) : base(aPanel)
			{
			}
	
		/// <summary>
		/// The button's look; a DefaultButton is the one that submits the form.
		/// </summary>
		public FormButtonKind Kind { get; set; }

		/// <summary>
		/// Buttons hold no text value and always pass validation, so they never block a submit;
		/// sealing keeps subclasses from changing that.
		/// </summary>
		protected sealed override string GetText() { return null; }
		protected sealed override void SetText(string sText) {}
		public sealed override bool Validate() { return true; }
	
		/// <summary>
		/// The text on the button.
		/// </summary>
		public abstract string Caption { get; set; }
	
		protected virtual void OnClick(EventArgs e)
			{
			if (Click != null)
				Click(this, e);
			}
		}


	/// <summary>
	///  Button component implementation.
	///  </summary>
	public class FormButtonComponentImpl : FormButtonComponent
		{
		private View m_aButton;
	
		public FormButtonComponentImpl(FormPanelImpl aForm, View aButton) : base(aForm)
			{
			m_aButton = aButton;
			m_aButton.Click += this.Button_Click;
			}
	
		private void Button_Click(object sender, EventArgs e)
			{
			OnClick(EventArgs.Empty);
			}
	
		public override string Caption
			{
			get { return ((TextView)m_aButton).Text; }
			set { ((TextView)m_aButton).Text = value; }
			}
	
		public override void Select()
			{
			// If the button cannot take focus, focus moves to the nearest focusable view above it;
			// if there is none, focus stays where it is.
			if (!m_aButton.RequestFocus())
				{
				View aAbove = m_aButton.FocusSearch(FocusSearchDirection.Up);
				if (aAbove != null)
					aAbove.RequestFocus();
				}
			}
	
		protected override void OnEnabledChanged(EventArgs e)
			{
			// The view is set from EffectiveEnabled before the base class passes the change on.
			m_aButton.Enabled = EffectiveEnabled;
			base.OnEnabledChanged(e);
			}
		}
	}
