using System;

namespace Galvira.Sepa
{
	/// <summary>
	/// Sample data of a current account for demonstrations: the same dates give the same
	/// bookings.
	/// </summary>
	public static class SepaDummyData
	{
		public static SepaAccount ProduceAccount(string sAcctNo, string sBankCode, string sBIC, string sCurrency, string sName)
		{
			SepaAccount aAcct = new SepaAccount();
			string sIBAN;
			string sNoBIC;
			new SepaGermanIBAN().DetermineIBAN(sBankCode, sAcctNo, 0, out sIBAN, out sNoBIC);
			aAcct.IBAN = SepaIBAN.TryCapture(sIBAN);
			if (aAcct.IBAN.IsNull) aAcct.OtherId = sAcctNo;
			aAcct.Servicer.BIC = SepaBIC.TryCapture(sBIC);
			aAcct.Servicer.ClearingSystemMemberIdentification = sBankCode;
			aAcct.Currency = sCurrency;
			aAcct.Name = sName;
			aAcct.TypeCode = "CACC";
			return aAcct;
		}

		public static SepaBalance ProduceBalance(DateTime tDate, SepaBalanceType nType, string sCurrency)
		{
			return new SepaBalance(OPENINGBALANCE + Sum(g_vBookings, tDate.Date.AddDays(-MAXDAYS), tDate.Date), sCurrency, tDate, nType);
		}

		/// <summary>The bookings of the period with the opening and closing balance.</summary>
		public static SepaStatement ProduceStatement(SepaAccount aAcct, DateTime tFromDate, DateTime tToDate, SepaMessageType nMsgType)
		{
			SepaStatement aStmt = ProduceStatementFrame(aAcct, tFromDate, tToDate, nMsgType);
			AddBookings(aStmt, g_vBookings, tDay => " " + tDay.ToString("MM/yyyy"));
			AddBalances(aStmt, OPENINGBALANCE + Sum(g_vBookings, tFromDate.Date.AddDays(-MAXDAYS), tFromDate.Date.AddDays(-1)));
			return aStmt;
		}

		internal static SepaStatement ProduceStatementFrame(SepaAccount aAcct, DateTime tFromDate, DateTime tToDate, SepaMessageType nMsgType)
		{
			SepaStatement aStmt = new SepaStatement(nMsgType == SepaMessageType.Camt053 ? "Stmt" : "Rpt");
			aStmt.Account = aAcct;
			aStmt.FromDateTime = tFromDate.Date;
			aStmt.ToDateTime = tToDate.Date;
			return aStmt;
		}

		/// <summary>
		/// Adds the bookings that fall on the days of the statement; each purpose ends with what
		/// fnPurposeEnd gives for its day.
		/// </summary>
		internal static void AddBookings(SepaStatement aStmt, Booking[] vBookings, Func<DateTime, string> fnPurposeEnd)
		{
			for (DateTime tDay = aStmt.FromDateTime; tDay <= aStmt.ToDateTime; tDay = tDay.AddDays(1)) {
				foreach (Booking aBooking in vBookings) {
					if (tDay.Day != aBooking.nDay) continue;
					SepaTransactionDetails aTx = new SepaTransactionDetails();
					SepaStatementEntry aEntry = SepaStatementEntry.CreateEntry(aTx);
					aEntry.BookingDate = aEntry.ValueDate = tDay;
					aEntry.Amount.SetValue(aBooking.dAmount);
					aEntry.Amount.Currency = aStmt.Account.Currency;
					aEntry.AdditionalEntryInformation = aBooking.sText;
					SepaPartyIdentification aParty = (aBooking.dAmount < 0) ? aTx.Creditor : aTx.Debtor;
					aParty.Name = aBooking.sParty;
					aTx.RemittanceInformation = aBooking.sPurpose + fnPurposeEnd(tDay);
					aTx.TransactionDateTime = tDay;
					aStmt.Entries.InsertEntry(aEntry);
				}
			}
		}

		/// <summary>Adds the opening balance and the closing balance after all entries.</summary>
		internal static void AddBalances(SepaStatement aStmt, decimal dOpening)
		{
			decimal dClosing = dOpening;
			foreach (SepaStatementEntry aEntry in aStmt.Entries) dClosing += aEntry.Amount.Value;
			string sCurrency = aStmt.Account.Currency;
			aStmt.Balances.Add(new SepaBalance(dOpening, sCurrency, aStmt.FromDateTime, SepaBalanceType.PreviouslyClosedBooked));
			aStmt.Balances.Add(new SepaBalance(dClosing, sCurrency, aStmt.ToDateTime, SepaBalanceType.ClosingBooked));
		}

		/// <summary>The sum of the bookings that fall on the days from tFromDate to tToDate.</summary>
		internal static decimal Sum(Booking[] vBookings, DateTime tFromDate, DateTime tToDate)
		{
			decimal dSum = 0;
			for (DateTime tDay = tFromDate; tDay <= tToDate; tDay = tDay.AddDays(1)) {
				foreach (Booking aBooking in vBookings) {
					if (tDay.Day == aBooking.nDay) dSum += aBooking.dAmount;
				}
			}
			return dSum;
		}

		internal struct Booking
		{
			public Booking(int nDay, decimal dAmount, string sText, string sParty, string sPurpose)
			{
				this.nDay = nDay;
				this.dAmount = dAmount;
				this.sText = sText;
				this.sParty = sParty;
				this.sPurpose = sPurpose;
			}

			public int nDay;
			public decimal dAmount;
			public string sText;
			public string sParty;
			public string sPurpose;
		}

		private const decimal OPENINGBALANCE = 1500m;
		private const int MAXDAYS = 365;

		// the bookings of every month, by day of month
		private static readonly Booking[] g_vBookings = {
			new Booking(1, -850.00m, "DAUERAUFTRAG", "Hausverwaltung Muster", "Miete"),
			new Booking(5, -64.90m, "LASTSCHRIFT", "Stadtwerke Musterstadt", "Abschlag Strom"),
			new Booking(9, -112.37m, "KARTENZAHLUNG", "Supermarkt Muster", "Einkauf"),
			new Booking(15, -39.99m, "LASTSCHRIFT", "Mobilfunk Muster", "Rechnung"),
			new Booking(19, -74.20m, "KARTENZAHLUNG", "Tankstelle Muster", "Tanken"),
			new Booking(28, 2350.00m, "GUTSCHRIFT", "Muster GmbH", "Gehalt")
		};
	}

	/// <summary>
	/// Sample data of a credit card account for demonstrations.
	/// </summary>
	public static class SepaDummyCCData
	{
		public static SepaAccount ProduceAccount(string sCardNo, string sCurrency, string sName)
		{
			SepaAccount aAcct = new SepaAccount();
			aAcct.OtherId = sCardNo;
			aAcct.Currency = sCurrency;
			aAcct.Name = sName;
			aAcct.TypeCode = "CRDC";
			return aAcct;
		}

		public static SepaBalance ProduceBalance(DateTime tDate, SepaBalanceType nType, string sCurrency)
		{
			SepaBalance aBalance = new SepaBalance(SepaDummyData.Sum(g_vBookings, new DateTime(tDate.Year, tDate.Month, 1), tDate.Date), sCurrency, tDate, nType);
			aBalance.CreditLineAmount.Amount = CREDITLINE;
			aBalance.CreditLineAmount.Currency = sCurrency;
			return aBalance;
		}

		/// <summary>The card payments of the period; the card number goes into each purpose.</summary>
		public static SepaStatement ProduceStatement(SepaAccount aAcct, DateTime tFromDate, DateTime tToDate,
													SepaMessageType nMsgType, string sCardNo)
		{
			SepaStatement aStmt = SepaDummyData.ProduceStatementFrame(aAcct, tFromDate, tToDate, nMsgType);
			SepaDummyData.AddBookings(aStmt, g_vBookings, tDay => (sCardNo == null) ? "" : " " + sCardNo);
			SepaDummyData.AddBalances(aStmt, SepaDummyData.Sum(g_vBookings, new DateTime(tFromDate.Year, tFromDate.Month, 1), tFromDate.Date.AddDays(-1)));
			return aStmt;
		}

		private const decimal CREDITLINE = 2500m;

		private static readonly SepaDummyData.Booking[] g_vBookings = {
			new SepaDummyData.Booking(3, -23.50m, "KARTENZAHLUNG", "Restaurant Muster", "Restaurant"),
			new SepaDummyData.Booking(12, -129.00m, "KARTENZAHLUNG", "Online-Shop Muster", "Bestellung"),
			new SepaDummyData.Booking(21, -58.80m, "KARTENZAHLUNG", "Hotel Muster", "Hotel")
		};
	}
}
