namespace Galvira.FinTS
{
	/// <summary>
	/// Creates instances of the <see cref="FinAcctBal"/> order class.
	/// </summary>
	public class FinAcctBalBuilder : FinOrderBuilder
	{
		/// <summary>
		/// Creates a <see cref="FinAcctBal"/> with the specified arguments.
		/// </summary>
		/// <param name="aOrderAcct">Account to request the balance for. For segment versions up to 4, the <see cref="FinAcct.Currency"/> property, if set, is sent as the account's currency.</param>
		/// <param name="fAllAcct">Requests that the balances of all accounts be returned.<para /><c>False</c>: Only <paramref name="aOrderAcct"/>'s balance will be returned.<para /><c>True</c>: All accounts' balances will be returned if supported by the bank.</param>
		/// <returns></returns>
		public FinAcctBal Build(FinAcct aOrderAcct, bool fAllAcct)
		{
			FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);
			// Element 3 holds the all-accounts flag in every supported version.
			aOrderSegment.SetBoolElement(3, 1, fAllAcct);

			// Include Currency if v<=4.
			if (this.SegmentVersion <= 4 && aOrderAcct.Currency != null)
			{
				// From version 5 on, element 4 is not the currency, so writing it there would
				// corrupt the request.
				aOrderSegment.SetStringElement(4, 1, aOrderAcct.Currency);
			}

			return new FinAcctBal(aOrderSegment);
		}

		//----------+----------+----------+----------+----------+----------+----------+----------+----------+----------+

		#region Implementation (Common)


		/// <summary>
		/// Initializes a new <see cref="FinAcctBalBuilder"/> instance from the specified <see cref="FinContact"/> instance.
		/// </summary>
		/// <param name="aContact"><see cref="FinContact"/> instance containing the data to use for building the order.</param>
		public FinAcctBalBuilder(FinContact aContact) : base(aContact, FinAcctTypeClass.Giro)
		{
			// The entries are listed from newest version to oldest. Only version 7 passes the
			// extra true argument.
			FinOrderSegmentInfo[] aOrderSegmentInfos = new FinOrderSegmentInfo[] 
			{
				new FinOrderSegmentInfo("HKSAL", "HISALS", 7, 300, true),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 6, 300),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 5, 220),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 4, 210),
				new FinOrderSegmentInfo("HKSAL", "HISALS", 3, 201)
			};

			// Init has to run before Build, which reads SegmentVersion.
			Init(aOrderSegmentInfos);
		}


		#endregion  // Implementation (Common)
	}
}
