// Stand-in for the Android platform: TextView, EditText, Button and the compound buttons. Text, hint, colour,
// checked state are kept; setting text runs the input filters and raises the text-change events, as typing does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android.Widget
{
	public class TextView : View
	{
		string m_sText = "";
		IInputFilter[] m_vFilters = new IInputFilter[0];
		readonly List<ITextWatcher> m_vWatchers = new List<ITextWatcher>();
		float m_fTextSizePx = 28f;

		public TextView(Context aContext) : base(aContext) { }
		public TextView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public TextView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : this(aContext, aAttrs, nDefStyleAttr, 0) { }
		public TextView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes) : base(aContext, aAttrs, nDefStyleAttr, nDefStyleRes)
		{
			if (aAttrs is XmlAttributeSet aXml)
			{
				m_sText = XmlText.Of(aXml.ValueOf("text")) ?? "";
				Hint = XmlText.Of(aXml.ValueOf("hint"));
				string s = aXml.ValueOf("inputType");
				if (s != null) InputType = ParseInputType(s);
				s = aXml.ValueOf("textSize");
				if (s != null) m_fTextSizePx = Resources.ParseDimension(s);
				s = aXml.ValueOf("maxLength");
				if (s != null) m_vFilters = new IInputFilter[] { new InputFilterLengthFilter(int.Parse(s)) };
				if (aXml.ValueOf("singleLine") == "true") SetSingleLine();
				s = aXml.ValueOf("textColor");
				if (s != null && !s.StartsWith("?") && !s.StartsWith("@drawable") && !s.StartsWith("@android:")) CurrentTextColor = Resources.ParseColor(s);
			}
		}
		protected TextView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		static InputTypes ParseInputType(string s)
		{
			InputTypes n = 0;
			foreach (string sPart in s.Split('|'))
				switch (sPart.Trim())
				{
					case "text": n |= InputTypes.ClassText; break;
					case "number": n |= InputTypes.ClassNumber; break;
					case "numberDecimal": n |= InputTypes.ClassNumber | InputTypes.NumberFlagDecimal; break;
					case "numberSigned": n |= InputTypes.ClassNumber | InputTypes.NumberFlagSigned; break;
					case "phone": n |= InputTypes.ClassPhone; break;
					case "textPassword": n |= InputTypes.ClassText | InputTypes.TextVariationPassword; break;
					case "numberPassword": n |= InputTypes.ClassNumber | InputTypes.NumberVariationPassword; break;
					case "textVisiblePassword": n |= InputTypes.ClassText | InputTypes.TextVariationVisiblePassword; break;
					case "textEmailAddress": n |= InputTypes.ClassText | InputTypes.TextVariationEmailAddress; break;
					case "textUri": n |= InputTypes.ClassText | InputTypes.TextVariationUri; break;
					case "textMultiLine": n |= InputTypes.ClassText | InputTypes.TextFlagMultiLine; break;
					case "textCapCharacters": n |= InputTypes.ClassText | InputTypes.TextFlagCapCharacters; break;
					case "textCapWords": n |= InputTypes.ClassText | InputTypes.TextFlagCapWords; break;
					case "textNoSuggestions": n |= InputTypes.ClassText | InputTypes.TextFlagNoSuggestions; break;
					case "date":
					case "datetime": n |= InputTypes.ClassDatetime; break;
				}
			return n;
		}

		//---------------------------------------------------------------------
		// Text

		public virtual string Text
		{
			get => m_sText;
			set => SetTextCore(value);
		}

		public ICharSequence TextFormatted
		{
			get => new Java.Lang.String(m_sText);
			set => SetTextCore(value?.ToString());
		}

		public void SetText(string sText, BufferType aType) => SetTextCore(sText);
		public int Length() => m_sText.Length;

		void SetTextCore(string sText)
		{
			sText = sText ?? "";
			foreach (var aFilter in m_vFilters)
			{
				var aOut = aFilter.FilterFormatted(new Java.Lang.String(sText), 0, sText.Length, new SpannableString(""), 0, 0);
				if (aOut != null) sText = aOut.ToString();
			}
			string sOld = m_sText;
			var aOld = new Java.Lang.String(sOld);
			foreach (var w in m_vWatchers.ToArray()) w.BeforeTextChanged(aOld, 0, sOld.Length, sText.Length);
			BeforeTextChanged?.Invoke(this, new BeforeTextChangedEventArgs(sOld, 0, sOld.Length, sText.Length));
			m_sText = sText;
			// the selection stays within the text
			SelectionStart = Math.Min(SelectionStart, sText.Length);
			SelectionEnd = Math.Min(SelectionEnd, sText.Length);
			var aNew = new Java.Lang.String(sText);
			OnTextChanged(aNew, 0, sOld.Length, sText.Length);
			foreach (var w in m_vWatchers.ToArray()) w.OnTextChanged(aNew, 0, sOld.Length, sText.Length);
			TextChanged?.Invoke(this, new TextChangedEventArgs(sText, 0, sOld.Length, sText.Length));
			var aEditable = new Editable(sText);
			foreach (var w in m_vWatchers.ToArray()) w.AfterTextChanged(aEditable);
			AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(aEditable));
		}

		protected virtual void OnTextChanged(ICharSequence aText, int nStart, int nLengthBefore, int nLengthAfter) { }

		public event EventHandler<TextChangedEventArgs> TextChanged;
		public event EventHandler<BeforeTextChangedEventArgs> BeforeTextChanged;
		public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
		public event EventHandler<EditorActionEventArgs> EditorAction;

		/// <summary>The keyboard's action key (Done, Next, ...): raises EditorAction.</summary>
		public virtual void OnEditorAction(ImeAction nAction)
		{
			var aEvent = new KeyEvent(KeyEventActions.Down, Keycode.Enter);
			EditorAction?.Invoke(this, new EditorActionEventArgs(true, nAction, aEvent));
		}

		public string Hint { get; set; }
		public string Error { get; set; }
		public InputTypes InputType { get; set; } = InputTypes.ClassText;
		public ImeAction ImeOptions { get; set; }
		public IKeyListener KeyListener { get; set; }
		public ITransformationMethod TransformationMethod { get; set; }
		public void SetFilters(IInputFilter[] vFilters) => m_vFilters = vFilters ?? new IInputFilter[0];
		public bool IsPassword => (InputType & InputTypes.MaskVariation) == InputTypes.TextVariationPassword || (InputType & InputTypes.MaskClass) == InputTypes.ClassNumber && (InputType & InputTypes.MaskVariation) == InputTypes.NumberVariationPassword || TransformationMethod is PasswordTransformationMethod;

		//---------------------------------------------------------------------
		// Look (kept, not drawn)

		public int CurrentTextColor { get; private set; } = unchecked((int)0xde000000);
		public void SetTextColor(Color aColor) => CurrentTextColor = aColor.ToArgb();
		public float TextSize { get => m_fTextSizePx; set => m_fTextSizePx = value * Resources.DisplayMetrics.ScaledDensity; }
		public void SetTextSize(ComplexUnitType nUnit, float fSize) => m_fTextSizePx = TypedValue.ApplyDimension(nUnit, fSize, Resources.DisplayMetrics);
		public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
		public Typeface Typeface { get; set; } = Typeface.Default;
		public void SetTypeface(Typeface aTypeface, TypefaceStyle nStyle) => Typeface = Typeface.Create(aTypeface, nStyle);
		public TextUtils.TruncateAt Ellipsize { get; set; }
		public int MaxLines { get; private set; } = int.MaxValue;
		public void SetSingleLine() => SetSingleLine(true);
		public void SetSingleLine(bool fSingleLine) { IsSingleLine = fSingleLine; if (fSingleLine) MaxLines = 1; }
		public bool IsSingleLine { get; private set; }
		public void SetMaxLines(int n) => MaxLines = n;
		public void SetSelectAllOnFocus(bool f) { }
		public bool Editable { get; protected set; }
		public TextPaint Paint { get; } = new TextPaint();
		public int CompoundDrawablePadding { get; set; }
		Drawable[] m_vCompound = new Drawable[4];
		public void SetCompoundDrawablesWithIntrinsicBounds(Drawable l, Drawable t, Drawable r, Drawable b) => m_vCompound = new[] { l, t, r, b };
		public void SetCompoundDrawablesWithIntrinsicBounds(int l, int t, int r, int b) => m_vCompound = new[] { l, t, r, b }.Select(n => n == 0 ? null : Resources.GetDrawable(n)).ToArray();
		public int SelectionStart { get; protected set; }
		public int SelectionEnd { get; protected set; }

		public sealed class BufferType : Java.Lang.Object
		{
			BufferType() { }
			public static BufferType Normal { get; } = new BufferType();
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool fHandled, ImeAction nActionId, KeyEvent aEvent) { Handled = fHandled; ActionId = nActionId; Event = aEvent; }
			public bool Handled { get; set; }
			public ImeAction ActionId { get; }
			public KeyEvent Event { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context aContext) : base(aContext) { Editable = true; Focusable = true; }
		public EditText(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { Editable = true; Focusable = true; }

		public void SelectAll() => SetSelection(0, Length());
		public void SetSelection(int nIndex) => SetSelection(nIndex, nIndex);
		public void SetSelection(int nStart, int nStop) { SelectionStart = Math.Min(nStart, Length()); SelectionEnd = Math.Min(nStop, Length()); }
	}

	public class AutoCompleteTextView : EditText
	{
		IListAdapter m_aAdapter;
		public AutoCompleteTextView(Context aContext) : base(aContext) { }
		public AutoCompleteTextView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public IListAdapter Adapter { get => m_aAdapter; set => m_aAdapter = value; }
		public int Threshold { get; set; } = 2;
		public bool IsPopupShowing { get; private set; }
		public void DismissDropDown() => IsPopupShowing = false;
		public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;
		public event EventHandler<AdapterView.ItemSelectedEventArgs> ItemSelected;

		/// <summary>Pick a suggestion as the user would: the item's text goes in, ItemClick is raised.</summary>
		public void PerformCompletion(int nPosition)
		{
			Text = m_aAdapter?.GetItem(nPosition)?.ToString() ?? Text;
			IsPopupShowing = false;
			ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(null, this, nPosition, m_aAdapter?.GetItemId(nPosition) ?? nPosition));
			ItemSelected?.Invoke(this, new AdapterView.ItemSelectedEventArgs(null, this, nPosition, m_aAdapter?.GetItemId(nPosition) ?? nPosition));
		}
	}

	public class Button : TextView
	{
		public Button(Context aContext) : base(aContext) { }
		public Button(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public Button(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		public Button(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes) : base(aContext, aAttrs, nDefStyleAttr, nDefStyleRes) { }
	}

	public interface ICheckable : IJavaObject
	{
		bool Checked { get; set; }
		void Toggle();
	}

	public abstract class CompoundButton : Button, ICheckable
	{
		bool m_fChecked;

		protected CompoundButton(Context aContext) : base(aContext) { }
		protected CompoundButton(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		protected CompoundButton(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : this(aContext, aAttrs, nDefStyleAttr, 0) { }
		protected CompoundButton(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes) : base(aContext, aAttrs, nDefStyleAttr, nDefStyleRes)
		{
			if (aAttrs is XmlAttributeSet aXml && aXml.ValueOf("checked") == "true")
				m_fChecked = true;
		}

		public virtual bool Checked
		{
			get => m_fChecked;
			set
			{
				if (m_fChecked == value) return;
				m_fChecked = value;
				RefreshDrawableState();
				CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
				OnCheckedChangedInternal(value);
			}
		}

		internal virtual void OnCheckedChangedInternal(bool fChecked) { }

		public virtual void Toggle() => Checked = !Checked;

		/// <summary>A tap toggles the button, then raises Click.</summary>
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick() || true;
		}

		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(bool fIsChecked) { IsChecked = fIsChecked; }
			public bool IsChecked { get; }
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context aContext) : base(aContext) { }
		public CheckBox(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context aContext) : base(aContext) { }
		public RadioButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		// A radio button can't be unchecked by a tap.
		public override void Toggle() { if (!Checked) Checked = true; }
		internal override void OnCheckedChangedInternal(bool fChecked) { if (fChecked) (Parent as RadioGroup)?.ChildChecked(this); }
	}

	public class CheckedTextView : TextView, ICheckable
	{
		public CheckedTextView(Context aContext) : base(aContext) { }
		public CheckedTextView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public virtual bool Checked { get; set; }
		public virtual void Toggle() => Checked = !Checked;
	}
}
