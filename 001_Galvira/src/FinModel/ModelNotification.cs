using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	public enum ModelNotificationSeverity
	{
		Info = 0,
		Information = Info,
		Success,
		Warning,
		Error,
		Marketing,
		Unknown				// a severity the notification screens show plain
	}

	public enum ModelNotificationAction
	{
		None = 0,
		OpenUrl,
		OpenStore,
		ShowView,
		ShowPortfItem,
		SendOutbox,
		ShowNewAcctWizard,
		// The main screens' other actions: send a bulk order, open the FinTS, EBICS or onboarding
		// wizard, open a URL request (e.g. for a TAN generator).
		ExecuteBulkOrder,
		ShowNewFinWizard,
		ShowNewEbicsWizard,
		ShowOnboardingWizard,
		NavigateUrlRequest,
		// The main screen's names: show a view, show the store's licence page.
		NavigateTo = ShowView,
		ShowLicensePage = OpenStore
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelNotification

	/// <summary>
	/// A note on the home screen: subject and text, a severity, and the action a tap starts
	/// (with its context, e.g. the URL or the view).
	/// </summary>
	public class ModelNotification
	{
		public ModelNotification(string sKey, ModelNotificationSeverity nSeverity, string sSubject, ModelNotificationAction nAction)
		{
			Key = sKey;
			Severity = nSeverity;
			Subject = sSubject;
			Action = nAction;
			Dismissable = true;
		}

		/// <summary>
		/// Identifies the notification, so its producer can replace or remove it.
		/// </summary>
		public string Key { get; private set; }
		public ModelNotificationSeverity Severity { get; private set; }
		public string Subject { get; private set; }
		public string BodyText { get; set; }
		public string AmountText { get; set; }
		public ModelNotificationAction Action { get; private set; }
		public object ActionContext { get; set; }
		public object Context { get; set; }
		public bool Dismissable { get; set; }
		public bool IsCollapsed { get; set; }

		public bool IsCollapsible
		{
			get { return BodyText != null; }
		}

		public string Icon
		{
			get { return ModelNotificationIconName.GetIconName(Severity); }
		}

		internal ModelNotifications Owner { get; set; }

		/// <summary>
		/// Raised when the user taps the notification; the screen that shows it carries out the
		/// action.
		/// </summary>
		public event EventHandler Activated;

		public void Activate()
		{
			Activated?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Removes the notification from the list, if it may be dismissed.
		/// </summary>
		public void Dismiss()
		{
			if (Dismissable && Owner != null)
				Owner.Remove(this);
		}
	}


	public static class ModelNotificationIconName
	{
		public static string GetIconName(ModelNotificationSeverity nSeverity)
		{
			return "Notification" + nSeverity.ToString();
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelNotifications

	/// <summary>
	/// The notifications of the model, most recent first. They are not stored.
	/// </summary>
	public class ModelNotifications : IEnumerable
	{
		private List<ModelNotification> m_vNotifications = new List<ModelNotification>();

		public event EventHandler Changed;

		public int Count
		{
			get { lock (m_vNotifications) return m_vNotifications.Count; }
		}

		/// <summary>
		/// Adds a notification; one with the same key is replaced.
		/// </summary>
		public void Add(ModelNotification aNotification)
		{
			lock (m_vNotifications) {
				m_vNotifications.RemoveAll(a => a.Key != null && a.Key == aNotification.Key);
				aNotification.Owner = this;
				m_vNotifications.Insert(0, aNotification);
			}
			OnChanged();
		}

		public void Remove(ModelNotification aNotification)
		{
			bool fRemoved;
			lock (m_vNotifications)
				fRemoved = m_vNotifications.Remove(aNotification);
			if (fRemoved)
				OnChanged();
		}

		public void RemoveByKey(string sKey)
		{
			int nRemoved;
			lock (m_vNotifications)
				nRemoved = m_vNotifications.RemoveAll(a => a.Key == sKey);
			if (nRemoved > 0)
				OnChanged();
		}

		public void CopyTo(ModelNotification[] vArray, int nIndex)
		{
			lock (m_vNotifications)
				m_vNotifications.CopyTo(vArray, nIndex);
		}

		public IEnumerator GetEnumerator()
		{
			lock (m_vNotifications)
				return m_vNotifications.ToArray().GetEnumerator();
		}

		protected virtual void OnChanged()
		{
			Changed?.Invoke(this, EventArgs.Empty);
		}
	}
}
