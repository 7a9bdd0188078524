// Stand-in for the Android platform: the layout containers (their layout parameters are kept, nothing is laid
// out), RadioGroup, ImageView, ProgressBar and SeekBar.
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
	public enum Orientation { Horizontal = 0, Vertical = 1 }

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context aContext) : base(aContext) { }
		public FrameLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public FrameLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		protected FrameLayout(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet aAttrs) => new LayoutParams(Context, aAttrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }
			public LayoutParams(int w, int h, GravityFlags nGravity) : base(w, h) { Gravity = nGravity; }
			public LayoutParams(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context aContext) : base(aContext) { }
		public LinearLayout(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public LinearLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : this(aContext, aAttrs, nDefStyleAttr, 0) { }
		public LinearLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes) : base(aContext, aAttrs, nDefStyleAttr, nDefStyleRes)
		{
			if (aAttrs is XmlAttributeSet aXml && aXml.ValueOf("orientation") == "vertical")
				Orientation = Orientation.Vertical;
		}
		protected LinearLayout(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public Orientation Orientation { get; set; }
		public bool BaselineAligned { get; set; } = true;
		public GravityFlags Gravity { get; private set; }
		public void SetVerticalGravity(GravityFlags nGravity) => Gravity = (Gravity & ~GravityFlags.VerticalGravityMask) | nGravity;
		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }
		protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => Orientation == Orientation.Horizontal ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet aAttrs) => new LayoutParams(Context, aAttrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(int w, int h) : base(w, h) { }
			public LayoutParams(int w, int h, float fWeight) : base(w, h) { Weight = fWeight; }
			public LayoutParams(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
			{
				string s = (aAttrs as XmlAttributeSet)?.ValueOf("layout_weight");
				if (s != null) Weight = float.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
			}
			public float Weight { get; set; }
			public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context aContext) : base(aContext) { }
		public RelativeLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public RelativeLayout(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { }
		protected RelativeLayout(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }
		protected override void OnLayout(bool fChanged, int l, int t, int r, int b) { }
		public override ViewGroup.LayoutParams GenerateLayoutParams(IAttributeSet aAttrs) => new LayoutParams(Context, aAttrs);

		public new class LayoutParams : MarginLayoutParams
		{
			public LayoutParams(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context aContext) : base(aContext) { Orientation = Orientation.Vertical; }
		public TableLayout(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { Orientation = Orientation.Vertical; }
		public void SetColumnStretchable(int nColumn, bool f) { }
		public void SetColumnShrinkable(int nColumn, bool f) { }
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context aContext) : base(aContext) { }
		public TableRow(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class TwoLineListItem : RelativeLayout
	{
		public TwoLineListItem(Context aContext) : base(aContext) { }
		public TwoLineListItem(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context aContext) : base(aContext) { }
		public ScrollView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context aContext) : base(aContext) { }
		public HorizontalScrollView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
	}

	public class RadioGroup : LinearLayout
	{
		public RadioGroup(Context aContext) : base(aContext) { Orientation = Orientation.Vertical; }
		public RadioGroup(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public int CheckedRadioButtonId { get; private set; } = -1;
		public event EventHandler<CheckedChangeEventArgs> CheckedChange;

		public void Check(int nId)
		{
			if (nId != -1 && nId == CheckedRadioButtonId) return;
			if (nId != -1 && FindViewById(nId) is RadioButton aButton && !aButton.Checked)
			{
				aButton.Checked = true;
				return;
			}
			SetChecked(nId);
		}

		internal void ChildChecked(RadioButton aButton)
		{
			if (aButton.Id == CheckedRadioButtonId) return;
			SetChecked(aButton.Id);
		}

		void SetChecked(int nId)
		{
			foreach (var aChild in Children)
				if (aChild is RadioButton r && r.Id != nId && r.Checked)
					r.Checked = false;
			CheckedRadioButtonId = nId;
			CheckedChange?.Invoke(this, new CheckedChangeEventArgs(this, nId));
		}

		public override void OnViewAdded(View aChild)
		{
			if (aChild is RadioButton r && r.Checked)
				SetChecked(r.Id);
		}

		public class CheckedChangeEventArgs : EventArgs
		{
			public CheckedChangeEventArgs(RadioGroup aGroup, int nCheckedId) { Group = aGroup; CheckedId = nCheckedId; }
			public RadioGroup Group { get; }
			public int CheckedId { get; }
		}
	}

	public class ImageView : View
	{
		public ImageView(Context aContext) : base(aContext) { }
		public ImageView(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public ImageView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : this(aContext, aAttrs, nDefStyleAttr, 0) { }
		public ImageView(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr, int nDefStyleRes) : base(aContext, aAttrs, nDefStyleAttr, nDefStyleRes)
		{
			string s = (aAttrs as XmlAttributeSet)?.ValueOf("src");
			if (s != null && s.StartsWith("@")) Drawable = Resources.GetDrawable(ResourceTable.IdOfReference(s));
		}
		protected ImageView(IntPtr pHandle, JniHandleOwnership nTransfer) : base(pHandle, nTransfer) { }

		public Drawable Drawable { get; private set; }
		public virtual void SetImageDrawable(Drawable aDrawable) => Drawable = aDrawable;
		public virtual void SetImageResource(int nResId) => Drawable = nResId == 0 ? null : Resources.GetDrawable(nResId);
		public virtual void SetImageBitmap(Bitmap aBitmap) => Drawable = aBitmap == null ? null : new BitmapDrawable(Resources, aBitmap);
		public void SetScaleType(ScaleType aType) { }
		public void SetAlpha(int nAlpha) => ImageAlpha = nAlpha;
		public int ImageAlpha { get; set; } = 255;
		public ColorStateList ImageTintList { get; set; }
		public void SetAdjustViewBounds(bool f) { }

		public sealed class ScaleType : Java.Lang.Object
		{
			readonly string m_sName;
			ScaleType(string sName) { m_sName = sName; }
			public static ScaleType Center { get; } = new ScaleType("Center");
			public static ScaleType CenterInside { get; } = new ScaleType("CenterInside");
			public override string ToString() => m_sName;
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context aContext) : base(aContext) { Clickable = true; }
		public ImageButton(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { Clickable = true; }
		public ImageButton(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr) { Clickable = true; }
	}

	public class ProgressBar : View
	{
		int m_nProgress;
		public ProgressBar(Context aContext) : base(aContext) { }
		public ProgressBar(Context aContext, IAttributeSet aAttrs) : this(aContext, aAttrs, 0) { }
		public ProgressBar(Context aContext, IAttributeSet aAttrs, int nDefStyleAttr) : base(aContext, aAttrs, nDefStyleAttr)
		{
			var aXml = aAttrs as XmlAttributeSet;
			if (int.TryParse(aXml?.ValueOf("max"), out int n)) Max = n;
			if (int.TryParse(aXml?.ValueOf("progress"), out n)) m_nProgress = n;
			if (aXml?.ValueOf("indeterminate") == "true") Indeterminate = true;
		}

		public int Max { get; set; } = 100;
		public int Min { get; set; }
		public bool Indeterminate { get; set; }

		public virtual int Progress
		{
			get => m_nProgress;
			set
			{
				int n = Math.Max(Min, Math.Min(Max, value));
				if (n == m_nProgress) return;
				m_nProgress = n;
				OnProgressChanged(n, false);
			}
		}

		internal virtual void OnProgressChanged(int nProgress, bool fFromUser) { }
	}

	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context aContext) : base(aContext) { }
		protected AbsSeekBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }
		public int KeyProgressIncrement { get; set; } = 1;
	}

	public class SeekBar : AbsSeekBar
	{
		bool m_fFromUser;
		public SeekBar(Context aContext) : base(aContext) { }
		public SeekBar(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs) { }

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;

		/// <summary>The user drags the thumb to a value.</summary>
		public void Slide(int nProgress)
		{
			StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
			m_fFromUser = true;
			try { Progress = nProgress; } finally { m_fFromUser = false; }
			StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
		}

		internal override void OnProgressChanged(int nProgress, bool fFromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, nProgress, m_fFromUser || fFromUser));

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar aBar, int nProgress, bool fFromUser) { SeekBar = aBar; Progress = nProgress; FromUser = fFromUser; }
			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}

		public class StartTrackingTouchEventArgs : EventArgs
		{
			public StartTrackingTouchEventArgs(SeekBar aBar) { SeekBar = aBar; }
			public SeekBar SeekBar { get; }
		}

		public class StopTrackingTouchEventArgs : EventArgs
		{
			public StopTrackingTouchEventArgs(SeekBar aBar) { SeekBar = aBar; }
			public SeekBar SeekBar { get; }
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	/// <summary>A toast: when shown, its text goes to the device's list of toasts (the host prints it).</summary>
	public class Toast : Java.Lang.Object
	{
		public Toast(Context aContext) { }

		public string Text { get; private set; }
		public ToastLength Duration { get; set; }
		public View View { get; set; }

		public static Toast MakeText(Context aContext, string sText, ToastLength nDuration) => new Toast(aContext) { Text = sText, Duration = nDuration };
		public static Toast MakeText(Context aContext, int nResId, ToastLength nDuration) => MakeText(aContext, aContext.Resources.GetString(nResId), nDuration);

		public void Show() => Device.RunOnMain(() => Device.Toasts.Add(Text ?? (View as TextView)?.Text ?? ""));
		public void Cancel() { }
	}
}
