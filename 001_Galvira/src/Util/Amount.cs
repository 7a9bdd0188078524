using System;
using System.Globalization;

namespace Galvira.Util
{
	/// <summary>
	/// Common utilities to support (unsigned) amount formatting and parsing.
	/// </summary>

	internal static class Amount
	{
		#region Expresssion

		// Formulas / Expressions
		
		private static readonly char [] g_vOps = new char [] { '+', '-' };
		
		/// <summary>
		/// Evaluates an expression that involves Amounts with +/- and % signs.
		/// </summary>
		
		public static decimal Evaluate(string sExpression)
		{
			// Terms are separated by '+' or '-'; a term ending in '%' is that percentage of the
			// running total. Example: "100 + 10%" gives 110, "100 - -5" gives 105.
			int nLen = sExpression.Length;
			decimal nVal = decimal.Zero;
			char cPrevOp = '+';
			int nPrevPos = 0;
			while (true)
			{
				// Find next operator
				int nPos = sExpression.IndexOfAny(g_vOps, nPrevPos);
				if (nPos < 0)
				{
					nPos = nLen;
				}
				
				// Count term
				string sTerm = sExpression.Substring(nPrevPos, nPos - nPrevPos);
				sTerm = sTerm.Trim();
				if (sTerm.Length > 0)
				{
					// Add term, but check for percent
					decimal nAdd;
					if (sTerm.EndsWith("%"))
					{
						// Factor of base
						string sPercentage = sTerm.Substring(0, sTerm.Length-1);
						if (sPercentage.Length > 0)
						{
							// decimal.MinValue serves as the parse failure marker, so any failed
							// term makes the whole result MinValue.
							decimal nPercent = ParseAmount(sPercentage, decimal.MinValue);
							if (nPercent != decimal.MinValue)
							{
								// Percentages apply to the total so far, so a leading "10%" always
								// adds zero.
								if (nPercent != decimal.Zero)
									nAdd = nVal * nPercent / 100M;
								else
									nAdd = decimal.Zero;
							}
							else
							{
								nAdd = decimal.MinValue;
							}
						}
						else
						{
							nAdd = decimal.MinValue;
						}
					}
					else
					{
						// Regular value
						nAdd = ParseAmount(sTerm, decimal.MinValue);
					}
					if (nAdd == decimal.MinValue)
						return decimal.MinValue;
					
					if (cPrevOp == '+')
						nVal = nVal + nAdd;
					else
						nVal = nVal - nAdd;
				}
				
				// Check what's next
				if (nPos == nLen)
					break;
				
				// An operator right after an empty term is a sign: each '-' flips the pending
				// operator and '+' leaves it alone.
				if (sTerm.Length > 0)
				{
					cPrevOp = sExpression[nPos];
				}
				else
				{
					char cSign = sExpression[nPos];
					if (cSign == '-')
					{
						if (cPrevOp == '-')
							cPrevOp = '+';
						else
							cPrevOp = '-';
					}
				}
				nPrevPos = nPos + 1;
			}
			
			return nVal;
		}
				
		#endregion

		/// <summary>
		/// Parses an amount in a string that can optionally contain a sign, a currency symbol and thousands separators.
		/// An exponent is not allowed.
		/// </summary>

		public static decimal ParseAmount(string sAmount, decimal nDefaultValue = 0, bool fCultureUS = false)
		{
			decimal nAmount = nDefaultValue;
			if (sAmount != null)
			{
				// NumberStyles.Currency accepts sign, symbol, thousands separators and decimals
				// but no exponent; the default format uses ',' decimals and '.' groups, e.g.
				// "1.234,56 €" parses to 1234.56.
				if (!decimal.TryParse(sAmount, System.Globalization.NumberStyles.Currency, fCultureUS ? NumberFormatInfo.InvariantInfo : _currencyFormat, out nAmount))
				{
					nAmount = nDefaultValue;
				}
			}
			return nAmount;
		}
		
		/// <summary>
		/// Returns the currency format.
		/// </summary>
		
		static IFormatProvider _currencyFormat = new NumberFormatInfo
		{
			NumberDecimalDigits  = 2, CurrencyDecimalDigits  = 2,
			NumberDecimalSeparator = ",", CurrencyDecimalSeparator = ",",
			NumberGroupSeparator = ".", CurrencyGroupSeparator = ".",
			NumberGroupSizes     = new int [] { 3 }, CurrencyGroupSizes = new int [] { 3 },
			NegativeSign = "-", PositiveSign = "+",
			CurrencySymbol = "€"
		};

		public static IFormatProvider NumberFormat
		{
			get { return _currencyFormat; }
			// Replacing the format changes parsing and formatting for all later calls across the
			// app.
			set { _currencyFormat = value; }
		}

		/// <summary>
		/// Formats an amount as string with two trailing decimal places.
		/// </summary>

		public static string FormatAmount(decimal nAmount, bool fCultureUS = false)
		{
			// Example: 1234.5 formats as "1.234,50" with the default format.
			return nAmount.ToString("N2", fCultureUS ? NumberFormatInfo.InvariantInfo : _currencyFormat);
		}
		
		/// <summary>
		/// Returns the number of remaining decimal places of an amount
		/// </summary>
		
		public static int DecimalPlaces(decimal nAmount)
		{
			int nDecimalPlaces = 0;
			while (true)
			{
				// Keeps only the fractional part, shifting one digit left per round; example 1.25
				// takes two rounds and returns 2. Terminates because decimal has at most 28
				// fractional digits.
				nAmount = nAmount - decimal.Truncate(nAmount);
				
				if (nAmount == 0M)
					break;
				
				nAmount *= 10M;
				nDecimalPlaces++;
			}
			return nDecimalPlaces;
		}
	}
}
