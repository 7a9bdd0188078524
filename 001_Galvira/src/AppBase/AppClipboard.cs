using System;
using Android.Content;

namespace Galvira.AppBase
{
	/// <summary>
	/// Plain text on the device's clipboard.
	/// </summary>
	internal class AppClipboard
	{
		private ClipboardManager _GetClipboardManager()
		{
			Context aContext = Android.App.Application.Context;
			return (ClipboardManager)aContext.GetSystemService(Context.ClipboardService);
		}

		public bool IsEmpty
		{
			get
			{
				return String.IsNullOrEmpty(GetText());
			}
		}

		public string GetText()
		{
			ClipData aClip = _GetClipboardManager().PrimaryClip;
			if (aClip == null || aClip.ItemCount == 0)
				return null;

			return aClip.GetItemAt(0).Text;
		}

		/// <summary>
		/// Returns false when there is no text to copy.
		/// </summary>
		public bool SetText(string sText)
		{
			if (String.IsNullOrEmpty(sText))
				return false;

			_GetClipboardManager().PrimaryClip = ClipData.NewPlainText(null, sText);
			return true;
		}
	}
}
