using System;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctChoiceType

	public enum AcctChoiceType
	{
		Account = 0,
		Acct = Account,
		Group,
		AllAccts,
		Total,
		ConnectAll,
		EditAccts,
		Market,
		MarketSet,
		/// <summary>
		/// The choice lists' rows that are no account: a warning, and "new account".
		/// </summary>
		Unsafe,
		NewAccount
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctChoice

	/// <summary>
	/// An item of the account pickers and the account list: one account (Acct), a group of
	/// accounts (AcctGroup) or all accounts (AllAccts).
	/// </summary>
	public abstract class AcctChoice : ModelObject
	{
		protected AcctChoice(Model aModel) : base(aModel)
		{
		}

		protected AcctChoice(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
		}

		public abstract AcctChoiceType ChoiceType { get; }

		/// <summary>
		/// The accounts this choice stands for.
		/// </summary>
		public abstract Acct[] GetAccts();

		public override string ListPrimaryText
		{
			get { return Caption; }
		}

		public override string ListSecondaryText
		{
			get { return null; }
		}

		public virtual string AcctIconName
		{
			get { return null; }
		}

		public virtual bool IndentedDivider
		{
			get { return false; }
		}

		/// <summary>
		/// A choice without accounts is shown greyed.
		/// </summary>
		public override bool IsGhost
		{
			get { return GetAccts().Length == 0; }
		}

		public override bool IsEmphasized
		{
			get { return false; }
		}

		/// <summary>
		/// Whether the choice is left out of totals; accounts and groups can be set.
		/// </summary>
		public virtual bool ExcludeFromTotals
		{
			get { return false; }
			set { }
		}

		public virtual ViewID SupportedViews
		{
			get { return ViewID.AllAcctViews; }
		}

		/// <summary>
		/// The summary lines of all accounts of this choice that show their summary.
		/// </summary>
		public virtual AcctSummaryItems GetSummaryItems()
		{
			AcctSummaryItems vItems = new AcctSummaryItems();
			foreach (Acct aAcct in GetAccts())
				vItems.AddRange(aAcct.GetSummaryItems());
			return vItems;
		}

		/// <summary>
		/// The balance of all accounts of this choice that count in totals, in EUR.
		/// </summary>
		public override decimal DecValue
		{
			get {
				decimal dTotal = 0;
				foreach (Acct aAcct in GetAccts()) {
					if (!aAcct.ExcludeFromTotals)
						dTotal += Model.ExchangeRates.Convert(aAcct.Currency, CurrencyCode, aAcct.BalanceValue);
				}
				return dTotal;
			}
		}

		/// <summary>
		/// The currency of DecValue; only an account's currency can be set.
		/// </summary>
		public override string CurrencyCode
		{
			get { return "EUR"; }
			set { }
		}

		public override int CompareTo(object aObject)
		{
			return 0;
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.AllAccts

	/// <summary>
	/// The pseudo choice "all accounts": every account that is not hidden.
	/// </summary>
	public sealed class AllAccts : AcctChoice
	{
		public AllAccts(Model aModel) : base(aModel)
		{
		}

		public override AcctChoiceType ChoiceType
		{
			get { return AcctChoiceType.AllAccts; }
		}

		public override Acct[] GetAccts()
		{
			return Model.Accts.GetAccts();
		}

		public override string Caption
		{
			get { return Galvira.Util.Txt.Get("AllAccts_Caption"); }
		}
	}
}
