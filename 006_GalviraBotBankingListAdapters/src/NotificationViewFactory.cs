/*
 * Builds one notification row from a ModelNotification, styled by the message theme that matches
 * its severity. Each optional part (icon, subject, body, amount, close and collapse buttons) is
 * looked up in the inflated layout and skipped if the layout lacks it. Parts with no data are
 * hidden with Gone, so they take no space. Button clicks only change the notification model
 * (Dismiss, IsCollapsed); the view itself is not changed by those handlers.
 */
using System;

using AndroidX.AppCompat.Widget;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using AndroidX.Core.Text;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BotBanking.ListAdapters
{
	// =======================================================================
	// NotificationViewFactory
	// =======================================================================

	public class NotificationViewFactory
	{
		// Instance Constructor
		public NotificationViewFactory(Context aContext)
		{
			m_aNotificationIconSource = new NotificationIconSource(aContext);
		}




		// Operations

		public static AppThemeMessageStyle GetStyle(ModelNotificationSeverity nSeverity)
		{
			// Unknown maps to the basic style, and any value not listed falls back to the info
			// style.
			switch (nSeverity)
			{
				case ModelNotificationSeverity.Info:
					return AppThemeMessageStyle.InfoMessage;

				case ModelNotificationSeverity.Success:
					return AppThemeMessageStyle.SuccessMessage;

				case ModelNotificationSeverity.Warning:
					return AppThemeMessageStyle.WarningMessage;

				case ModelNotificationSeverity.Error:
					return AppThemeMessageStyle.ErrorMessage;

				case ModelNotificationSeverity.Marketing:
					return AppThemeMessageStyle.MarketingMessage;

				case ModelNotificationSeverity.Unknown:
					return AppThemeMessageStyle.BasicMessage;

				default:
					return AppThemeMessageStyle.InfoMessage;
			}
		}


		public View CreateView(ViewGroup aParentView, ModelNotification aNotification)
		{
			// One theme object supplies the background, icon colour and text colour, so every part
			// of the row matches the severity.
			var aMessageTheme = new BotMessageTheme(aParentView.Context, GetStyle(aNotification.Severity));
			var aView = Bot.Inflate(aParentView, Resource.Layout.viewhome_notification);

			// Back

			var aBackView = aView.FindViewById(Resource.Id.viewhome_notification_back);

			if (aBackView != null)
			{
				aBackView.Background = aMessageTheme.CreateBackgroundDrawable();
			}


			// Icon

			var aIconView = aView.FindViewById<AppCompatImageView>(Android.Resource.Id.Icon);

			if (aIconView != null)
			{
				// The icon name comes from the severity alone. If the icon source returns null,
				// the icon view is hidden rather than left with stale content.
				Drawable aIconDrawable = m_aNotificationIconSource.GetIcon(ModelNotificationIconName.GetIconName(aNotification.Severity));

				if (aIconDrawable != null)
				{
					// Info icons keep their own colours; every other severity is tinted with the
					// theme's icon colour.
					if (aNotification.Severity != ModelNotificationSeverity.Info)
					{
						ImageViewCompat.SetImageTintList(aIconView, ColorStateList.ValueOf(aMessageTheme.IconColor));
					}

					aIconView.SetImageDrawable(aIconDrawable);
					aIconView.Visibility = ViewStates.Visible;
				}
				else
				{
					aIconView.Visibility = ViewStates.Gone;
				}
			}

			// Subject

			var aSubjectView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);

			if (aSubjectView != null)
			{
				// A null subject hides the view, but an empty string still shows it.
				if (aNotification.Subject != null)
				{
					aSubjectView.Text = aNotification.Subject;
					aSubjectView.Visibility = ViewStates.Visible;
					aSubjectView.SetTextColor(aMessageTheme.TextColor);
				}
				else
				{
					aSubjectView.Visibility = ViewStates.Gone;
				}
			}


			// Body Text

			var aBodyTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);

			if (aBodyTextView != null)
			{
				// A collapsed notification hides only the body. The subject, icon and amount stay
				// visible.
				if (aNotification.IsCollapsed)
				{
					aBodyTextView.Visibility = ViewStates.Gone;
				}
				else
				{
					const int FORMAT_FLAGS = 63;

					string sBodyText = aNotification.BodyText;

					// Text containing both '<' and '>' is parsed as HTML, so "Paid <b>5</b>" shows
					// bold; anything else is set as plain text.
					if (sBodyText.Contains("<") && sBodyText.Contains(">"))
					{
						aBodyTextView.TextFormatted = HtmlCompat.FromHtml(aNotification.BodyText, FORMAT_FLAGS);
					}
					else
					{
						aBodyTextView.Text = sBodyText;
					}

					aBodyTextView.SetTextColor(aMessageTheme.TextColor);
				}
			}


			// Amount

			var aAmountView = aView.FindViewById<TextView>(Resource.Id.viewhome_notificationamount);

			if (aAmountView != null)
			{
				if (aNotification.AmountText != null)
				{
					aAmountView.Text = aNotification.AmountText;
					aAmountView.Visibility = ViewStates.Visible;
					aAmountView.SetTextColor(aMessageTheme.TextColor);
				}
				else
				{
					aAmountView.Visibility = ViewStates.Gone;
				}
			}


			// Close

			var aCloseView = aView.FindViewById<ImageView>(Resource.Id.close);

			if (aCloseView != null)
			{
				// The click handler is attached even when the button is hidden, but it can only
				// fire while the button is visible.
				aCloseView.Visibility = aNotification.Dismissable ? ViewStates.Visible : ViewStates.Gone;

				aCloseView.Click += (object aSender, EventArgs aArgs) =>
				{
					aNotification.Dismiss();
				};
			}


			// Collapsing

			if (aNotification.IsCollapsible)
			{
				// Only the button that matches the current state is made visible, so the user can
				// either collapse or expand but never both.
				var aCollapseButtonView = aView.FindViewById<ImageView>(Resource.Id.viewhome_notification_collapsebutton);
				var aExpandButtonView = aView.FindViewById<ImageView>(Resource.Id.viewhome_notification_expandbutton);

				// Clicking sets IsCollapsed on the model; any rebuild of the row depends on code
				// that watches that property.
				if (aCollapseButtonView != null && !aNotification.IsCollapsed)
				{
					aCollapseButtonView.Visibility = ViewStates.Visible;

					aCollapseButtonView.Click += (object aSender, EventArgs aArgs) =>
					{
						aNotification.IsCollapsed = true;
					};
				}

				if (aExpandButtonView != null && aNotification.IsCollapsed)
				{
					aExpandButtonView.Visibility = ViewStates.Visible;

					aExpandButtonView.Click += (object aSender, EventArgs aArgs) =>
					{
						aNotification.IsCollapsed = false;
					};
				}
			}

			return aView;
		}




		// Private Fields

		private NotificationIconSource m_aNotificationIconSource;
	}
}
