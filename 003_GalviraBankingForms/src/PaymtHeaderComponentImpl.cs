/*
 * Shows a payment header's amount, date, payee name and text lines in four TextViews from the
 * given layout. Each view is updated when the base component reports a change, and the base
 * handler runs afterwards. The constructor fills only amount and date. Payee name and text lines
 * appear once their change hooks run.
 */
using System;

using Android.Graphics;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	//=========================================================================
	// class PaymtHeaderComponentImpl
	//

	public class PaymtHeaderComponentImpl : PaymtHeaderComponent
	{
		public PaymtHeaderComponentImpl(FormPanelImpl aForm, global::Android.Views.View aLayout) : base(aForm)
		{
			m_aValueTextView = aLayout.FindViewById<TextView>(Resource.Id.paymtheader_value);
			m_aDateTextView = aLayout.FindViewById<TextView>(Resource.Id.paymtheader_date);
			m_aPayeeNameTextView = aLayout.FindViewById<TextView>(Resource.Id.paymtheader_payeename);
			m_aTextLinesTextView = aLayout.FindViewById<TextView>(Resource.Id.paymtheader_textlines);

			// Both colors are resolved from the theme once and reused by every value update.
			m_tPlusColor = BotTheme.GetColor(m_aValueTextView.Context, Resource.Attribute.shinyColorTextPlusAmount);
			m_tMinusColor = BotTheme.GetColor(m_aValueTextView.Context, Resource.Attribute.shinyColorTextMinusAmount);

			m_aValueTextView.Text = ValueText;
			// A zero amount counts as positive and gets the plus color.
			m_aValueTextView.SetTextColor(Value >= 0 ? m_tPlusColor : m_tMinusColor);

			m_aDateTextView.Text = DateText;
		}

		protected override void OnValueChanged(EventArgs e)
		{
			m_aValueTextView.Text = this.ValueText;
			m_aValueTextView.SetTextColor(this.Value >= 0 ? m_tPlusColor : m_tMinusColor);

			base.OnValueChanged(e);
		}

		/// <summary>
		/// A currency change reformats the text only. The sign cannot change, so the color is left
		/// as it was.
		/// </summary>
		protected override void OnCurrencyChanged(EventArgs e)
		{
			m_aValueTextView.Text = this.ValueText;

			base.OnCurrencyChanged(e);
		}

		protected override void OnDateChanged(System.EventArgs e)
		{
			m_aDateTextView.Text = this.DateText;

			base.OnDateChanged(e);
		}

		/// <summary>
		/// An empty or null payee name collapses the view instead of leaving a blank line.
		/// </summary>
		protected override void OnPayeeNameChanged(EventArgs e)
		{
			m_aPayeeNameTextView.Text = PayeeName;
			m_aPayeeNameTextView.Visibility = !String.IsNullOrEmpty(PayeeName) ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;

			base.OnPayeeNameChanged(e);
		}

		/// <summary>
		/// Lines are joined with newlines. For example, ["Ref 1", "Inv 2"] shows as two lines. A
		/// null list, or text that is only whitespace, hides the view.
		/// </summary>
		protected override void OnTextLinesChanged(EventArgs e)
		{
			string sText = (this.TextLines != null) ? String.Join("\n", this.TextLines) : null;
			m_aTextLinesTextView.Text = sText;
			m_aTextLinesTextView.Visibility = !String.IsNullOrWhiteSpace(sText) ? global::Android.Views.ViewStates.Visible : global::Android.Views.ViewStates.Gone;

			base.OnTextLinesChanged(e);
		}

		private Color m_tPlusColor;
		private Color m_tMinusColor;

		private TextView m_aValueTextView;
		private TextView m_aDateTextView;
		private TextView m_aPayeeNameTextView;
		private TextView m_aTextLinesTextView;
	}
}
