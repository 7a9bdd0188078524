/*
 * Supplies a payment list adapter whose row icon depends on the payment's type: statement entry,
 * standing expense or income, or one-off expense or income. Each kind's bitmap is loaded on first
 * use and kept in a three-slot array for the adapter's lifetime.
 */
using System;
using System.Collections;
using Android.Graphics;
using Galvira.FinModel;

namespace Galvira.Banking
{
	internal class ViewSearchListAdapter : PaymtListAdapter
	{
		//
		// Constants
		//
	
		private enum IconIndex
		{
			Stmt = 0,
			Paymt,
			Sto,

			/// <summary>
			/// _Count is not an icon. It sizes m_vIcons and must stay the last member.
			/// </summary>
			_Count,
		}

		//
		// Fields
		//

		private Bitmap[]	m_vIcons = new Bitmap[(int) IconIndex._Count];

		//
		// Constructor
		//

		public ViewSearchListAdapter(ViewBase aViewBase, ICollection vPaymts) : base(aViewBase, vPaymts, Resource.Layout.ListItem_Paymt)
		{
		}
			
		//
		// PaymtListAdapter
		//

		protected override Android.Graphics.Bitmap GetItemBitmap(Paymt aPaymt)
		{
			IconIndex nIconIndex = _GetIconIndex(aPaymt);
			Bitmap    aBitmap    = m_vIcons[(int) nIconIndex];

			// A null slot means the icon is not loaded yet. If LoadIcon returns null, the slot
			// stays empty and the load is tried again on the next row of that kind.
			if (aBitmap == null)
			{
				switch (nIconIndex)
				{
				case IconIndex.Stmt: aBitmap = MainActivity.LoadIcon(Resource.Drawable.Bank_36x36); break;
				case IconIndex.Paymt: aBitmap = MainActivity.LoadIcon(Resource.Drawable.PaymtStatus_32x32); break;
				case IconIndex.Sto: aBitmap = MainActivity.LoadIcon(Resource.Drawable.CalendarLoop_36x36); break;
				}

				m_vIcons[(int) nIconIndex] = aBitmap;
			}

			return aBitmap;
		}

		//
		// Privates
		//

		private static IconIndex _GetIconIndex(Paymt aPaymt)
		{
			// A null payment, and any PaymtType not listed below, fall back to the statement icon.
			if (aPaymt == null)
				return IconIndex.Stmt;

			switch (aPaymt.Type)
			{
			case PaymtType.StatementEntry: return IconIndex.Stmt;
			case PaymtType.StandingExpense: return IconIndex.Sto;
			case PaymtType.StandingIncome: return IconIndex.Sto;
			case PaymtType.Expense: return IconIndex.Paymt;
			case PaymtType.Income: return IconIndex.Paymt;
			}

			return IconIndex.Stmt;
		}
	}
}
