using System;

using Galvira.Swift;

//----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+
namespace Galvira.FinTS
{
	/// <summary>
	/// The Request Account Balance (FinAcctBal) FinTS order's response segment.
	/// </summary>
	public class FinAcctBalResp
	{
		/// <summary>
		/// Initializes a new <see cref="FinAcctBalResp"/> instance.
		/// </summary>
		/// <param name="aHISAL">The <c>HISAL</c> segment, with version 3-7.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="aHISAL"/> is <c>null</c>.</exception>
		/// <exception cref="System.ArgumentOutOfRangeException"><paramref name="aHISAL"/> is not a <c>HISAL</c> segment with version 3-7.</exception>
		public FinAcctBalResp(FinSegment aHISAL)
		{
			if (aHISAL == null)
			{
				throw new ArgumentNullException();
			}

			// Versions 3 through 7 are accepted, matching the range the builder offers.
			if (aHISAL.Type != "HISAL" || aHISAL.Version < 3 || aHISAL.Version > 7 )
			{
				throw new ArgumentOutOfRangeException();
			}

			m_aHISAL = aHISAL;
		}


		/// <summary>
		/// Gets a <see cref="FinAcct"/> instance containing the <c>HISAL</c> segment account data.
		/// </summary>
		public FinAcct Account
		{
			get
			{
				FinAcct aAccount;
				
				// Version 7 uses the international account form. Earlier versions use the national
				// form, with a flag that is true from version 5 on.
				if (m_aHISAL.Version >= 7)
				{
					aAccount = m_aHISAL.GetIntlAccount(2, 1);
				}
				else
				{
					aAccount = m_aHISAL.GetAccount(2, m_aHISAL.Version >= 5);
				}

				// The currency from element 4 goes through the Currency setter, so a value that is
				// not three uppercase characters or digits throws here.
				aAccount.Currency = this.AcctCcy;

				return aAccount;
			}
		}


		/// <summary>
		/// Returns the value of the <c>Kontonummer</c> (account number) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public string AcctNo
		{
			get { return m_aHISAL.GetStringElement(2, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Kontobezeichnung</c> (account name) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public string AcctName
		{
			get { return m_aHISAL.GetStringElement(3, 1); }
		}


		/// <summary>
		/// Returns the value of <c>Kontowährung</c> (account curreny) from the <c>HISAL</c> segment.
		/// </summary>
		public string AcctCcy
		{
			get { return m_aHISAL.GetStringElement(4, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Saldo</c> (balance) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public SwiftBalance CurrentBal
		{
			get { return m_aHISAL.GetBalance(5, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Saldo einschließlich schwebender Posten</c> (balance including pending transactions) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public SwiftBalance IncludingPendingTransBal
		{
			get { return m_aHISAL.GetBalance(6, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Kreditlinie (Kontoüberziehung)</c> (line of credit; account overdraft) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public SwiftAmt OverdraftLim
		{
			get { return m_aHISAL.GetAmount(7, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Verfügunggssaldo</c> (available funds) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public SwiftAmt AvailableFunds
		{
			get { return m_aHISAL.GetAmount(8, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Schon verfügter Betrag</c> (amount already drawn on) parameter from the <c>HISAL</c> segment.
		/// </summary>
		public SwiftAmt AlreadyDrawnOnAmt
		{
			get { return m_aHISAL.GetAmount(9, 1); }
		}


		/// <summary>
		/// Returns the value of the <c>Datum des Saldos</c> (balance booking date) parameter from the <c>HISAL</c> segment.
		/// </summary>
		/// <remarks>
		/// If the dedicated balance date is not available, the date of the balance itself is returned.
		/// The value may be unavailable.
		/// </remarks>
		public SwiftDate BalBookingDate
		{
			get
			{
				// Have to test version before querying element, since older versions lack these elements.
				SwiftDate aDate = 
					(m_aHISAL.Version == 4 || m_aHISAL.Version == 5) ? m_aHISAL.GetDateElement(10, 1) :
					(m_aHISAL.Version >= 6) ? m_aHISAL.GetDateElement(11, 1) :
					SwiftDate.Null;

				// The fallback takes the date component of the balance itself, which is also the
				// only source for version 3.
				if (aDate.IsNull)
				{
					// For versions 6 and 7, the date and time come from the same element 11. For
					// versions 4 and 5, they come from two separate elements, 10 and 11.
					aDate = m_aHISAL.GetDateElement(5, 4);
				}

				return aDate;
			}
		}


		/// <summary>
		/// Returns the value of the <c>Uhrzeit des Saldos</c> (balance booking time) parameter from the <c>HISAL</c> segment.
		/// </summary>
		/// <remarks>
		/// If the dedicated balance time is not available, the time of the balance itself is returned.
		/// The value may be unavailable.
		/// </remarks>
		public SwiftTime BalBookingTime
		{
			get
			{
				// Have to test version before querying element, since older versions lack these elements.
				SwiftTime aTime =
					(m_aHISAL.Version == 4 || m_aHISAL.Version == 5) ? m_aHISAL.GetTimeElement(11, 1) :
					(m_aHISAL.Version >= 6) ? m_aHISAL.GetTimeElement(11, 2) :
					SwiftTime.Null;

				if (aTime.IsNull)
				{
					aTime = m_aHISAL.GetTimeElement(5, 5);
				}

				return aTime;
			}
		}


		/// <summary>
		/// Returns the value of the <c>Datum Zinsfälligkeit</c> (interest maturity date) element from the <c>HISAL</c> segment.
		/// </summary>
		public SwiftDate MaturityDate
		{
			get { return m_aHISAL.GetDateElement(12, 1); }
		}

		//----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

		private readonly FinSegment m_aHISAL;
	}
}
