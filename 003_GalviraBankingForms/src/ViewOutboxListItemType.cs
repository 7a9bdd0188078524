/*
 * Byte-sized outbox list row kinds; _Count follows the last kind, so equals two.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public enum ViewOutboxListItemType : byte
	{
		Object			= 0,
		Separator		= 1,

		_Count,
	}
}
