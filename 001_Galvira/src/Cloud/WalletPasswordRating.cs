using System;

using Galvira.Util;

namespace Galvira.Cloud
{
	/// <summary>
	/// The strength of a wallet password as WalletManager.GetPasswordRating gives it: the levels of
	/// Galvira.Util.PasswordRating, whose Weak is called Low here.
	/// </summary>
	public enum WalletPasswordRating
	{
		None = PasswordRating.None,
		Low = PasswordRating.Weak,
		Medium = PasswordRating.Medium,
		Strong = PasswordRating.Strong,
		VeryStrong = PasswordRating.VeryStrong
	}
}
