/*
 * Lists the income totals of the categories under a parent category, or with no parent when it is
 * null, beneath one heading row. The constructor reads the overall income total and the category
 * array from CategoryTotals once. GetView then shows the heading at position 0. Each later
 * position shows one category's amount, its percentage share of that total and a gauge.
 */
using System;

using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Net;
using Android.OS;
using Android.Print;
using Android.Support.V4.App;
using Android.Text;
using Android.Views;
using Android.Widget;

using Galvira.Banking;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal class ViewTotalsIncomeListAdapter : ViewTotalsListAdapter
	{
		private MainActivity		m_aMainActivity; 
		private CategoryTotals		m_aTotals;
		private Category			m_aParentCategory;
		private decimal				m_nIncomeCatsTotal;
		private Category[]			m_vIncomeCats;

		//
		// Constructor
		//

		public ViewTotalsIncomeListAdapter(MainActivity aMainActivity, CategoryTotals aTotals, Category aParentCategory)
		{
			m_aMainActivity		= aMainActivity;
			m_aTotals			= aTotals;
			m_aParentCategory	= aParentCategory;

			string sParentCatName = aParentCategory != null ? aParentCategory.FullName : null;

			// This total is cached once, and the heading, every row's percentage and every gauge
			// use it, so the adapter must be rebuilt when the totals change.
			m_nIncomeCatsTotal = aTotals.GetIncomeValue(sParentCatName, true);
			m_vIncomeCats = aTotals.GetIncomeCategories(aParentCategory);
		}

		//
		// BaseAdapter
		//

		public override int Count
		{
			get	
			{ 
				// There is one heading row plus one row per category. For example, three
				// categories give a Count of 4.
				return 1 + m_vIncomeCats.Length;
			}
		}	

		public override int GetItemViewType(int nPosition)
		{
			// Position 0 is always the heading, and every other position is an income row.
			if (nPosition == 0)
				return (int) ViewType.Heading; 

			return (int) ViewType.Income;
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			ViewType nViewType = (ViewType) GetItemViewType(nPosition);

			switch (nViewType)
			{
			case ViewType.Heading:
				return _GetHeadingView(aConvertView, aParentView); 

			case ViewType.Income:
				Category aCat = GetCategory(nPosition);
				return _GetIncomeView(aConvertView, aParentView, aCat);
			}

			return null;
		}

		public override Category GetCategory(int nPosition)
		{
			// This steps past the heading, so position 1 maps to index 0 and position 3 to index
			// 2. Position 0, or any position past the end, gives null.
			nPosition--;

			if (nPosition >= 0 && nPosition < m_vIncomeCats.Length)
				return m_vIncomeCats[nPosition];
		
			return null;
		}

		//
		// Privates
		//

		private View _GetHeadingView(View aConvertView, ViewGroup aParentView)
		{
			// A layout is inflated only when no view is passed in for reuse. A reused view has
			// every field set again below.
			if (aConvertView == null)
				aConvertView = m_aMainActivity.LayoutInflater.Inflate(Resource.Layout.ListItem_Heading_Amount, aParentView, false);

			TextView aHeadingName = (TextView) aConvertView.FindViewById(Resource.Id.ListItem_Heading_Amount_Name);
			TextView aHeadingAmount = (TextView) aConvertView.FindViewById(Resource.Id.ListItem_Heading_Amount_Value);

			// With no parent category, the heading falls back to the all-income string resource.
			aHeadingName.Text = m_aParentCategory != null ? m_aParentCategory.Name : m_aMainActivity.GetString(Resource.String.myFinance_Summary_AllIncome);
			aHeadingAmount.Text = m_aTotals.Model.FormatCurrency(m_nIncomeCatsTotal, m_aTotals.Currency);

			return aConvertView;
		}

		private View _GetIncomeView(View aConvertView, ViewGroup aParentView, Category aCat)
		{
			if (aConvertView == null)
				aConvertView = m_aMainActivity.LayoutInflater.Inflate(Resource.Layout.ListItem_Child_Amount, aParentView, false);

			TextView aCatName = (TextView) aConvertView.FindViewById(Resource.Id.ListItem_Heading_Amount_Name);
			TextView aCatAmount = (TextView) aConvertView.FindViewById(Resource.Id.ListItem_Heading_Amount_Value);
			View aCatGauge = aConvertView.FindViewById(Resource.Id.ListItem_Child_Amount_Gauge);
			TextView aCatPercent = (TextView) aConvertView.FindViewById(Resource.Id.ListItem_Child_Amount_Percent);

			aCatName.Text = aCat.Name;

			decimal nValue = m_aTotals.GetIncomeValue(aCat.FullName, true);

			aCatAmount.Text = m_aTotals.Model.FormatCurrency(nValue, m_aTotals.Currency);

			// The percentage is computed only for a positive total, which avoids dividing by zero.
			// For example, 250 out of 1000 shows 25.0 %.
			if (m_nIncomeCatsTotal > 0)
			{
				decimal nPercent = 100 * nValue / m_nIncomeCatsTotal;

				aCatPercent.Text = nPercent.ToString("N1") + " %";
			}
			else
			{
				aCatPercent.Text = null;
			}

			SetGauge(aCatGauge, nValue, m_nIncomeCatsTotal);

			return aConvertView;
		}

	}

}
