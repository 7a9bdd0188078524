// Stand-in for the Android platform: Dialog, AlertDialog (+Builder), DatePickerDialog and ProgressDialog. A shown
// dialog is on the device's dialog list over its activity; its view tree holds title, message, custom view, the
// item list (android.R.id.list) and the buttons android.R.id.button1/2/3 (positive, negative, neutral), which
// the host taps like any view.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		Window m_aWindow;
		bool m_fCreated;
		Message m_aDismissMessage;
		IDialogInterfaceOnDismissListener m_aDismissListener;
		IDialogInterfaceOnCancelListener m_aCancelListener;

		public Dialog(Context aContext) : this(aContext, 0) { }
		public Dialog(Context aContext, int nThemeResId)
		{
			Context = aContext;
			OwnerActivity = aContext as Activity;
		}

		public Context Context { get; }
		public Activity OwnerActivity { get; set; }
		public Window Window => m_aWindow ?? (m_aWindow = new PhoneWindow(Context));
		public LayoutInflater LayoutInflater => LayoutInflater.From(Context);
		public bool IsShowing { get; private set; }
		public bool Cancelable { get; private set; } = true;
		public bool CanceledOnTouchOutside { get; private set; } = true;
		/// <summary>The dialog's title as shown.</summary>
		public string Title { get; private set; }

		public void SetTitle(string sTitle) => Title = sTitle;
		public void SetCancelable(bool f) => Cancelable = f;
		public void SetCanceledOnTouchOutside(bool f) => CanceledOnTouchOutside = f;
		public void SetContentView(View aView) => Window.SetContentView(aView);
		public void SetDismissMessage(Message aMessage) => m_aDismissMessage = aMessage;
		public void SetOnDismissListener(IDialogInterfaceOnDismissListener aListener) => m_aDismissListener = aListener;
		public void SetOnCancelListener(IDialogInterfaceOnCancelListener aListener) => m_aCancelListener = aListener;

		public event EventHandler ShowEvent;
		public event EventHandler DismissEvent;
		public event EventHandler CancelEvent;
		public event EventHandler<DialogKeyEventArgs> KeyPress;

		protected virtual void OnCreate(Bundle aSavedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnStop() { }
		public virtual void OnAttachedToWindow() { }
		public virtual void OnDetachedFromWindow() { }
		internal virtual void BuildContent() { }

		public virtual void Show()
		{
			Device.RunOnMain(() =>
			{
				if (IsShowing) return;
				if (!m_fCreated)
				{
					m_fCreated = true;
					BuildContent();
					OnCreate(null);
				}
				OnStart();
				IsShowing = true;
				Device.s_vDialogs.Add(this);
				Window.DecorView.DispatchAttachedToWindow();
				OnAttachedToWindow();
				ShowEvent?.Invoke(this, EventArgs.Empty);
			});
		}

		public void Hide()
		{
			if (!IsShowing) return;
			IsShowing = false;
			Device.s_vDialogs.Remove(this);
		}

		public virtual void Dismiss()
		{
			Device.RunOnMain(() =>
			{
				if (!IsShowing && !Device.s_vDialogs.Contains(this)) return;
				IsShowing = false;
				Device.s_vDialogs.Remove(this);
				Window.DecorView.DispatchDetachedFromWindow();
				OnDetachedFromWindow();
				OnStop();
				m_aDismissListener?.OnDismiss(this);
				DismissEvent?.Invoke(this, EventArgs.Empty);
				if (m_aDismissMessage != null)
				{
					var aMessage = m_aDismissMessage;
					aMessage.Target?.SendMessage(aMessage);
				}
			});
		}

		public virtual void Cancel()
		{
			m_aCancelListener?.OnCancel(this);
			CancelEvent?.Invoke(this, EventArgs.Empty);
			OnCancelled();
			Dismiss();
		}

		internal virtual void OnCancelled() { }

		/// <summary>The back key on a dialog: KeyPress listeners first, then OnBackPressed.</summary>
		public virtual bool DispatchKeyEvent(KeyEvent aEvent)
		{
			if (KeyPress != null)
			{
				var aArgs = new DialogKeyEventArgs(true, aEvent.KeyCode, aEvent);
				KeyPress(this, aArgs);
				if (aArgs.Handled)
					return true;
			}
			if (aEvent.KeyCode == Keycode.Back && aEvent.Action == KeyEventActions.Up)
			{
				OnBackPressed();
				return true;
			}
			return false;
		}

		public virtual void OnBackPressed()
		{
			if (Cancelable)
				Cancel();
		}
	}

	/// <summary>What an alert dialog is built from (shared by the framework's and AppCompat's AlertDialog).</summary>
	internal sealed class AlertParams
	{
		public string sTitle, sMessage;
		public View aView;
		public int nViewLayout;
		public string[] vsItems;
		public IListAdapter aAdapter;
		public EventHandler<DialogClickEventArgs> fnItemClick;
		public bool[] vfChecked;
		public int nCheckedItem = -1;
		public bool fSingleChoice, fMultiChoice;
		public EventHandler<DialogMultiChoiceClickEventArgs> fnMultiClick;
		public readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)> vButtons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>, IDialogInterfaceOnClickListener)>();
		public bool fCancelable = true;
		public EventHandler fnCancel, fnDismiss;
	}

	public class AlertDialog : Dialog
	{
		internal AlertParams m_aParams = new AlertParams();
		ListView m_aListView;
		readonly Dictionary<int, Button> m_vButtons = new Dictionary<int, Button>();
		TextView m_aMessageView;

		protected AlertDialog(Context aContext) : base(aContext) { }

		public ListView ListView => m_aListView;
		public void SetMessage(string sMessage) { m_aParams.sMessage = sMessage; if (m_aMessageView != null) m_aMessageView.Text = sMessage; }
		public void SetButton(int nWhich, string sText, EventHandler<DialogClickEventArgs> fnHandler) => m_aParams.vButtons[nWhich] = (sText, fnHandler, null);
		public void SetButton(string sText, EventHandler<DialogClickEventArgs> fnHandler) => SetButton(DialogInterface.ButtonPositive, sText, fnHandler);

		internal override void BuildContent()
		{
			var p = m_aParams;
			if (Title == null) SetTitle(p.sTitle);
			SetCancelable(p.fCancelable);
			if (p.fnCancel != null) CancelEvent += p.fnCancel;
			if (p.fnDismiss != null) DismissEvent += p.fnDismiss;
			var aRoot = new LinearLayout(Context) { Orientation = Orientation.Vertical };
			if (p.sTitle != null || Title != null)
				aRoot.AddView(new TextView(Context) { Id = Android.Resource.Id.Title, Text = Title ?? p.sTitle });
			m_aMessageView = new TextView(Context) { Id = Android.Resource.Id.Message, Text = p.sMessage ?? "" };
			if (p.sMessage == null) m_aMessageView.Visibility = ViewStates.Gone;
			aRoot.AddView(m_aMessageView);
			var aView = p.aView ?? (p.nViewLayout != 0 ? LayoutInflater.Inflate(p.nViewLayout, null) : null);
			if (aView != null)
			{
				var aCustom = new FrameLayout(Context) { Id = Android.Resource.Id.Custom };
				aCustom.AddView(aView);
				aRoot.AddView(aCustom);
			}
			if (p.vsItems != null || p.aAdapter != null)
			{
				m_aListView = new ListView(Context) { Id = Android.Resource.Id.List };
				if (p.fSingleChoice) m_aListView.ChoiceMode = ChoiceMode.Single;
				if (p.fMultiChoice) m_aListView.ChoiceMode = ChoiceMode.Multiple;
				int nItemLayout = p.fSingleChoice ? Android.Resource.Layout.SelectDialogSingleChoice : p.fMultiChoice ? Android.Resource.Layout.SelectDialogMultiChoice : Android.Resource.Layout.SelectDialogItem;
				m_aListView.Adapter = p.aAdapter ?? new ArrayAdapter(Context, nItemLayout, p.vsItems);
				if (p.fSingleChoice && p.nCheckedItem >= 0) m_aListView.SetItemChecked(p.nCheckedItem, true);
				if (p.vfChecked != null)
					for (int i = 0; i < p.vfChecked.Length; i++)
						if (p.vfChecked[i]) m_aListView.SetItemChecked(i, true);
				m_aListView.ItemClick += (s, e) =>
				{
					if (p.fMultiChoice)
					{
						bool fChecked = m_aListView.IsItemChecked(e.Position);
						if (p.vfChecked != null && e.Position < p.vfChecked.Length) p.vfChecked[e.Position] = fChecked;
						p.fnMultiClick?.Invoke(this, new DialogMultiChoiceClickEventArgs(e.Position, fChecked));
						return;
					}
					p.fnItemClick?.Invoke(this, new DialogClickEventArgs(this, e.Position));
					if (!p.fSingleChoice)
						Dismiss();
				};
				aRoot.AddView(m_aListView);
			}
			foreach (var (nWhich, nId) in new[] { (DialogInterface.ButtonPositive, Android.Resource.Id.Button1), (DialogInterface.ButtonNegative, Android.Resource.Id.Button2), (DialogInterface.ButtonNeutral, Android.Resource.Id.Button3) })
			{
				if (!p.vButtons.TryGetValue(nWhich, out var aButton))
					continue;
				var aView2 = new Button(Context) { Id = nId, Text = aButton.Item1 ?? "" };
				int nButton = nWhich;
				aView2.Click += (s, e) =>
				{
					aButton.Item3?.OnClick(this, nButton);
					aButton.Item2?.Invoke(this, new DialogClickEventArgs(this, nButton));
					Dismiss();
				};
				m_vButtons[nWhich] = aView2;
				aRoot.AddView(aView2);
			}
			SetContentView(aRoot);
		}

		public class Builder : Java.Lang.Object
		{
			readonly AlertParams m_aParams = new AlertParams();

			public Builder(Context aContext) { Context = aContext; }

			public Context Context { get; }
			string Text(int nResId) => Context.GetString(nResId);

			public Builder SetTitle(string s) { m_aParams.sTitle = s; return this; }
			public Builder SetTitle(int nResId) => SetTitle(Text(nResId));
			public Builder SetMessage(string s) { m_aParams.sMessage = s; return this; }
			public Builder SetIcon(int nResId) => this;
			public Builder SetView(View aView) { m_aParams.aView = aView; return this; }
			public Builder SetView(int nLayoutResId) { m_aParams.nViewLayout = nLayoutResId; return this; }

			Builder Button(int nWhich, string sText, EventHandler<DialogClickEventArgs> fn, IDialogInterfaceOnClickListener a) { m_aParams.vButtons[nWhich] = (sText, fn, a); return this; }
			public Builder SetPositiveButton(int n, EventHandler<DialogClickEventArgs> fn) => Button(DialogInterface.ButtonPositive, Text(n), fn, null);
			public Builder SetNegativeButton(int n, EventHandler<DialogClickEventArgs> fn) => Button(DialogInterface.ButtonNegative, Text(n), fn, null);
			public Builder SetNegativeButton(int n, IDialogInterfaceOnClickListener a) => Button(DialogInterface.ButtonNegative, Text(n), null, a);

			public Builder SetItems(string[] vsItems, EventHandler<DialogClickEventArgs> fn) { m_aParams.vsItems = vsItems; m_aParams.fnItemClick = fn; return this; }
			public Builder SetAdapter(IListAdapter aAdapter, EventHandler<DialogClickEventArgs> fn) { m_aParams.aAdapter = aAdapter; m_aParams.fnItemClick = fn; return this; }
			public Builder SetSingleChoiceItems(string[] vsItems, int nChecked, EventHandler<DialogClickEventArgs> fn) { m_aParams.vsItems = vsItems; m_aParams.nCheckedItem = nChecked; m_aParams.fSingleChoice = true; m_aParams.fnItemClick = fn; return this; }
			public Builder SetMultiChoiceItems(string[] vsItems, bool[] vfChecked, EventHandler<DialogMultiChoiceClickEventArgs> fn) { m_aParams.vsItems = vsItems; m_aParams.vfChecked = vfChecked; m_aParams.fMultiChoice = true; m_aParams.fnMultiClick = fn; return this; }

			internal AlertParams Params => m_aParams;

			public virtual AlertDialog Create()
			{
				var aDialog = new AlertDialog(Context);
				aDialog.m_aParams = m_aParams;
				return aDialog;
			}
		}
	}

	public class DatePickerDialog : AlertDialog
	{
		readonly EventHandler<DateSetEventArgs> m_fnDateSet;

		public DatePickerDialog(Context aContext) : this(aContext, (EventHandler<DateSetEventArgs>)null, DateTime.Today.Year, DateTime.Today.Month - 1, DateTime.Today.Day) { }
		public DatePickerDialog(Context aContext, EventHandler<DateSetEventArgs> fnDateSet, int nYear, int nMonthOfYear, int nDayOfMonth) : base(aContext)
		{
			m_fnDateSet = fnDateSet;
			DatePicker = new DatePicker(aContext) { Id = StandIn.ResourceTable.IdForNewName("datePicker") };
			DatePicker.UpdateDate(nYear, nMonthOfYear, nDayOfMonth);
			m_aParams.aView = DatePicker;
			m_aParams.vButtons[DialogInterface.ButtonPositive] = (aContext.Resources.GetString(Android.Resource.String.Ok), (s, e) => DateSet(), null);
			m_aParams.vButtons[DialogInterface.ButtonNegative] = (aContext.Resources.GetString(Android.Resource.String.Cancel), null, null);
		}

		public DatePicker DatePicker { get; }
		public void UpdateDate(int nYear, int nMonthOfYear, int nDayOfMonth) => DatePicker.UpdateDate(nYear, nMonthOfYear, nDayOfMonth);

		void DateSet()
		{
			m_fnDateSet?.Invoke(this, new DateSetEventArgs(DatePicker, DatePicker.Year, DatePicker.Month, DatePicker.DayOfMonth));
		}

		public class DateSetEventArgs : EventArgs
		{
			public DateSetEventArgs(DatePicker aView, int nYear, int nMonthOfYear, int nDayOfMonth) { View = aView; Year = nYear; MonthOfYear = nMonthOfYear; DayOfMonth = nDayOfMonth; }
			public DatePicker View { get; }
			public int Year { get; }
			public int MonthOfYear { get; }
			public int DayOfMonth { get; }
			public DateTime Date => new DateTime(Year, MonthOfYear + 1, DayOfMonth);
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context aContext) : base(aContext) { }
		public bool Indeterminate { get; set; } = true;

		public static ProgressDialog Show(Context aContext, string sTitle, string sMessage, bool fIndeterminate, bool fCancelable)
		{
			var aDialog = new ProgressDialog(aContext) { Indeterminate = fIndeterminate };
			aDialog.SetTitle(sTitle);
			aDialog.SetMessage(sMessage);
			aDialog.SetCancelable(fCancelable);
			aDialog.m_aParams.fCancelable = fCancelable;
			aDialog.Show();
			return aDialog;
		}
	}
}

namespace Android.Widget
{
	public class DatePicker : FrameLayout
	{
		public DatePicker(Context aContext) : base(aContext) { var t = DateTime.Today; UpdateDate(t.Year, t.Month - 1, t.Day); }
		public DatePicker(Context aContext, Android.Util.IAttributeSet aAttrs) : base(aContext, aAttrs) { var t = DateTime.Today; UpdateDate(t.Year, t.Month - 1, t.Day); }

		public int Year { get; private set; }
		/// <summary>Month of the year, 0-based as on Android.</summary>
		public int Month { get; private set; }
		public int DayOfMonth { get; private set; }
		public DateTime DateTime => new DateTime(Year, Month + 1, DayOfMonth);
		public void UpdateDate(int nYear, int nMonth, int nDayOfMonth) { Year = nYear; Month = nMonth; DayOfMonth = nDayOfMonth; }
	}
}
