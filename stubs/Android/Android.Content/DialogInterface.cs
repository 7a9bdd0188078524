// Stand-in for the Android platform: IDialogInterface, its listeners and event arguments.
using System;

namespace Android.Content
{
	public interface IDialogInterface : Android.Runtime.IJavaObject
	{
		void Cancel();
		void Dismiss();
	}

	public static class DialogInterface
	{
		public const int ButtonPositive = -1;
		public const int ButtonNegative = -2;
		public const int ButtonNeutral = -3;
	}

	public interface IDialogInterfaceOnClickListener : Android.Runtime.IJavaObject
	{
		void OnClick(IDialogInterface aDialog, int nWhich);
	}

	public interface IDialogInterfaceOnCancelListener : Android.Runtime.IJavaObject
	{
		void OnCancel(IDialogInterface aDialog);
	}

	public interface IDialogInterfaceOnDismissListener : Android.Runtime.IJavaObject
	{
		void OnDismiss(IDialogInterface aDialog);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(IDialogInterface aDialog, int nWhich) { Dialog = aDialog; Which = nWhich; }
		public IDialogInterface Dialog { get; }
		public int Which { get; }
	}

	public class DialogMultiChoiceClickEventArgs : EventArgs
	{
		public DialogMultiChoiceClickEventArgs(int nWhich, bool fIsChecked) { Which = nWhich; IsChecked = fIsChecked; }
		public int Which { get; }
		public bool IsChecked { get; }
	}

	public class DialogKeyEventArgs : EventArgs
	{
		public DialogKeyEventArgs(bool fHandled, Android.Views.Keycode nKeyCode, Android.Views.KeyEvent aEvent) { Handled = fHandled; KeyCode = nKeyCode; Event = aEvent; }
		public bool Handled { get; set; }
		public Android.Views.Keycode KeyCode { get; }
		public Android.Views.KeyEvent Event { get; }
	}
}
