using System;
using System.Text;
using Galvira.FinModel;

namespace Galvira.AppBase
{
	/// <summary>
	/// The e-mails to the app's support address: a plain message, or an online trace.
	/// </summary>
	public static class SupportEmail
	{
		public static AppEmail CreateSupportEmail(string sBodyText)
		{
			if (!AppEmail.HasSupportEmail)
				return null;
			AppManifest aManifest = App.Singleton.Manifest;
			return new AppEmail
			{
				To = aManifest.AppSupportEMail,
				Subject = aManifest.AppFullName + " " + aManifest.AppVersion,
				Body = sBodyText,
			};
		}

		public static AppEmail CreateTraceEmail(OnlineTrace aTrace)
		{
			AppEmail aEmail = CreateSupportEmail(aTrace.Title);
			if (aEmail != null)
			{
				aEmail.Subject += " - " + aTrace.Title;
				aEmail.Attachments.Add(CreateTraceAttachment(aTrace));
			}
			return aEmail;
		}

		/// <summary>
		/// The trace's text as a file, named as the trace is stored.
		/// </summary>
		public static AppEmailAttachment CreateTraceAttachment(OnlineTrace aTrace)
		{
			return new AppEmailAttachment
			{
				FileName = aTrace.ToString() + ".txt",
				Data = Encoding.UTF8.GetBytes(aTrace.Load() ?? ""),
			};
		}
	}
}
