/*
 * Shows an account's upcoming payments, building on PaymtListAdapter with a status item and
 * non-clickable icons. Separator values come from the outlook view's total entry balance at each
 * payment's date. Each payment row shows an icon, an alarm marker, the caption with a
 * standing-order frequency, and a signed, coloured amount.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.BankingViews;
using Galvira.BotUtil;

namespace Galvira.BotBanking.ListAdapters
{
	public class ViewOutlookListAdapter : PaymtListAdapter
	{
		private AcctOutlookView m_aModelView;

		public ViewOutlookListAdapter(AcctOutlookView aModelView)
			: base(aModelView, fWithStatusItem:true, fIconClickable:false)
		{
			m_aModelView = aModelView;
		}

		/// <summary>
		/// A null payment yields decimal.MinValue; otherwise the total entry balance at the
		/// payment's date in the given currency is returned.
		/// </summary>
		protected override decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
		{
			if(aPaymt == null)
				return decimal.MinValue;
			return m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode);
		}

		protected override View GetPaymtView(int nPosition, Paymt aPaymt, View aView, ViewGroup aParentView)
		{
			bool fCreated = false;
			if (aView == null)
			{
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_outlooklistitem);
				fCreated = true;
			}

			ImageView aAlertView = aView.FindViewById<ImageView>(Resource.Id.viewoutlook_alerticon);
			AndroidX.AppCompat.Widget.AppCompatImageView aIconView = aView.FindViewById<AndroidX.AppCompat.Widget.AppCompatImageView>(Resource.Id.icon);
			TextView aPrimaryTextView = aView.FindViewById<TextView>(Resource.Id.viewacct_primarytext);
			TextView aSecondaryTextView = aView.FindViewById<TextView>(Resource.Id.viewacct_secondarytext);
			TextView aValueTextView = aView.FindViewById<TextView>(Resource.Id.viewacct_valuetext);

			if (aIconView != null)
			{
				UpdateIconDrawable(aIconView, aPaymt);

				aIconView.Alpha = 1.0f;
			}

			// Primary text
			aPrimaryTextView.Text = aPaymt.ListPrimaryText;

			// The tinted warning drawable is set only when the view is inflated; a recycled view
			// keeps it, and only its visibility changes per row.
			if (fCreated)
			{
				Drawable aWarn = BotDrawable.CreateTintedDrawable(aAlertView.Context, Resource.Drawable.ic_alert_18dp,
						BotTheme.GetColor(aAlertView.Context, Resource.Attribute.shinyColorIconWarn));
				aAlertView.SetImageDrawable(aWarn);
			}

			// Display an alert if an alarm is set for this payment.
			AcctAlarm aAlarm = aPaymt.Acct.Alarms?.FindAlarm((ModelObject)aPaymt);
			// When the account has no alarm list, aAlarm stays null, which hides the marker.
			aAlertView.Visibility = aAlarm != null ? ViewStates.Visible : ViewStates.Gone;
			
			// Secondary text
			string sSecondaryText = aPaymt.Caption;

			AcctSto aSto = aPaymt as AcctSto;
			if (aSto != null)
				sSecondaryText += " (" + aSto.FreqShortString + ")";

			aSecondaryTextView.Text = sSecondaryText;

			// Value text
			decimal nValue = aPaymt.DecValue;

			string sValueText;
			// The currency is spelled out when the payment's currency differs from its account's
			// or from the view's status currency; otherwise a bare amount with the payment's
			// decimals is shown.
			if (aPaymt.CurrencyCode != aPaymt.Acct.CurrencyCode || aPaymt.CurrencyCode != m_aModelView.StatusCurrency)
			{
				sValueText = ModelAmount.FormatCurrency(nValue, aPaymt.CurrencyCode);
			}
			else
			{
				sValueText = ModelAmount.FormatAmount(nValue, aPaymt.CurrencyDecimals);
			}

			Color nColor;
			// Zero and positive values get a leading plus sign and the plus colour.
			if (nValue < 0)
				nColor = ColorMinusAmount;
			else
			{
				sValueText = "+" + sValueText;
				nColor = ColorPlusAmount;
			}

			aValueTextView.Text = sValueText;
			aValueTextView.SetTextColor(nColor);

			return aView;
		}
	}
}
