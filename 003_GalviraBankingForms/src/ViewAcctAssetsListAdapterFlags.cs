/*
 * Combinable bit flags; None is zero and WithStatusItem is bit 0x01, tested with bitwise AND.
 */
using System;
using Java.Lang;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	[Flags]
	public enum ViewAcctAssetsListAdapterFlags
	{
		None			= 0,
		WithStatusItem	= 0x01,
	}
}
