/*
 * Shows a portfolio item's name, quantity, performance and value in four TextViews from the given
 * layout. Each view is updated when the base component reports a change, and the base handler runs
 * afterwards. The constructor only finds the views and resolves the colors. No text appears until
 * the change hooks run.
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
	// class PortfItemHeaderComponentImpl
	//

	public class PortfItemHeaderComponentImpl : PortfItemHeaderComponent
	{
		public PortfItemHeaderComponentImpl(FormPanelImpl aForm, global::Android.Views.View aLayout) : base(aForm)
		{
			m_aStockNameTextView = aLayout.FindViewById<TextView>(Resource.Id.portfitemheader_stockname);
			m_aStockQuantityTextView = aLayout.FindViewById<TextView>(Resource.Id.portfitemheader_stockquantity);
			m_aStockPerformanceTextView = aLayout.FindViewById<TextView>(Resource.Id.portfitemheader_stockperformance);
			m_aStockValueTextView = aLayout.FindViewById<TextView>(Resource.Id.portfitemheader_stockvalue);

			// Both colors are resolved once. They are applied only to the value text, not to the
			// performance text.
			m_tPlusColor = BotTheme.GetColor(m_aStockPerformanceTextView.Context, Resource.Attribute.shinyColorTextPlusAmount);
			m_tMinusColor = BotTheme.GetColor(m_aStockPerformanceTextView.Context, Resource.Attribute.shinyColorTextMinusAmount);
		}

		protected override void OnStockNameChanged(System.EventArgs e)
		{
			m_aStockNameTextView.Text = this.StockName;

			base.OnStockNameChanged(e);
		}

		protected override void OnStockQuantityChanged(System.EventArgs e)
		{
			m_aStockQuantityTextView.Text = this.StockQuantity;

			base.OnStockQuantityChanged(e);
		}

		protected override void OnStockPerformanceChanged(System.EventArgs e)
		{
			m_aStockPerformanceTextView.Text = this.StockPerformance;

			base.OnStockPerformanceChanged(e);
		}

		/// <summary>
		/// The value arrives as formatted text, so its color comes from StockValueLoss rather than
		/// from parsing the sign: a loss shows the minus color, anything else the plus color.
		/// </summary>
		protected override void OnStockValueChanged(System.EventArgs e)
		{
			m_aStockValueTextView.Text = this.StockValue;
			m_aStockValueTextView.SetTextColor(this.StockValueLoss ? m_tMinusColor : m_tPlusColor);

			base.OnStockValueChanged(e);
		}

		private Color m_tPlusColor;
		private Color m_tMinusColor;

		private TextView m_aStockNameTextView;
		private TextView m_aStockQuantityTextView;
		private TextView m_aStockPerformanceTextView;
		private TextView m_aStockValueTextView;
	}
}
