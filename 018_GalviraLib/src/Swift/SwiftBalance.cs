using System;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	/// <summary>
	/// A signed balance with currency and date, as in the MT940 fields :60F: and :62F:.
	/// </summary>
	public class SwiftBalance
	{
		public SwiftBalance()
		{
		}

		public SwiftBalance(decimal dValue, string sCurrency, SwiftDate tDate)
		{
			m_dValue = dValue;
			m_sCurrency = sCurrency;
			m_tDate = tDate;
		}

		/// <summary>Signed value: negative for a debit balance.</summary>
		public decimal DecValue
		{
			get { return m_dValue; }
			set { m_dValue = value; }
		}

		public decimal Amount
		{
			get { return m_dValue; }
		}

		public string Currency
		{
			get { return m_sCurrency; }
			set { m_sCurrency = value; }
		}

		public SwiftDate Date
		{
			get { return m_tDate; }
			set { m_tDate = value; }
		}

		public void Add(decimal dValue)
		{
			m_dValue += dValue;
		}

		public SwiftBalance Clone()
		{
			return new SwiftBalance(m_dValue, m_sCurrency, m_tDate);
		}

		/// <summary>
		/// Parses balance field content such as "C200131EUR1234,56" (mark, yyMMdd, currency,
		/// amount).
		/// </summary>
		internal static SwiftBalance Parse(string sContent)
		{
			Match aMatch = g_aBalanceRegex.Match(sContent ?? "");
			if (!aMatch.Success) {
				throw new SwiftException("Invalid balance: " + sContent);
			}
			decimal dValue = SwiftAmt.Parse(aMatch.Groups[4].Value);
			if (aMatch.Groups[1].Value == "D") {
				dValue = -dValue;
			}
			return new SwiftBalance(dValue, aMatch.Groups[3].Value,
						SwiftDate.Parse(aMatch.Groups[2].Value, SwiftDateFormat.Short));
		}

		/// <summary>Balance field content, the inverse of <see cref="Parse"/>.</summary>
		internal string Format()
		{
			return (m_dValue < 0 ? "D" : "C") + m_tDate.ToString(SwiftDateFormat.Short)
					+ m_sCurrency + SwiftAmt.Format(Math.Abs(m_dValue), ',', 2);
		}

		private static readonly Regex g_aBalanceRegex =
						new Regex(@"^\s*([CD])(\d{6})([A-Z]{3})([0-9]+,?[0-9]*)");

		private decimal m_dValue;
		private string m_sCurrency;
		private SwiftDate m_tDate;
	}
}
