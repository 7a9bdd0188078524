/*
 * Kinds of rows in a Paymt list: the Paymt itself, a separator, a status row or Prefix0.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public enum PaymtListItemType
	{
		Paymt			= 0,
		Separator		= 1,
		Status			= 2,
		Prefix0			= 3,
	}
}
