using System;
using System.Collections.Generic;
using System.IO;

namespace Galvira.FinModel
{
	// ######################################################################
	// AcctPortf

	/// <summary>
	/// The securities of a portfolio account: items entered by hand (Local) and items reported
	/// by the bank (Bank).
	/// </summary>
	public sealed class AcctPortf : ModelCollection
	{
		private Acct m_aAcct;

		internal AcctPortf(Model aModel, Acct aAcct) : base(aModel, 42, PersistFormat.Bin)
		{
			m_aAcct = aAcct;
			Load("Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar + "Portf");
		}

		public Acct Acct
		{
			get { return m_aAcct; }
		}

		public AcctPortfItem[] GetPortfItems()
		{
			return GetPortfItems(false);
		}

		/// <summary>
		/// The items; fValuedOnly leaves out those whose current value cannot be computed.
		/// </summary>
		public AcctPortfItem[] GetPortfItems(bool fValuedOnly)
		{
			List<AcctPortfItem> vItems = new List<AcctPortfItem>(Count);
			foreach (AcctPortfItem aItem in this) {
				if (!fValuedOnly || aItem.CanCalculateValueCurrent())
					vItems.Add(aItem);
			}
			return vItems.ToArray();
		}

		public override int Add(ModelObject aObject)
		{
			AcctPortfItem aItem = (AcctPortfItem)aObject;
			aItem.Acct = m_aAcct;
			return InsertObject(aItem);
		}

		/// <summary>
		/// The current value of all items, converted to the currency.
		/// </summary>
		public decimal GetTotalValueCurrent(string sCurrencyCode)
		{
			decimal dTotal = 0;
			foreach (AcctPortfItem aItem in this)
				dTotal += aItem.ValueCurrentInCurrency(sCurrencyCode);
			return dTotal;
		}

		/// <summary>
		/// Whether the value of every item can be converted to the currency.
		/// </summary>
		public bool CanConvert(string sCurrencyCode)
		{
			foreach (AcctPortfItem aItem in this) {
				string sCurrency = aItem.ValueCurrency;
				if (sCurrency != null && !Model.ExchangeRates.CanConvert(sCurrency, sCurrencyCode))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Replaces the items reported by the bank by the ones just downloaded; items entered by
		/// hand stay.
		/// </summary>
		public void ImportDownload(AcctPortfItem[] vItems)
		{
			BeginUpdate();
			List<ModelObject> vOld = new List<ModelObject>();
			foreach (AcctPortfItem aItem in this)
				if ((aItem.State & AcctPortfItemState.Bank) != 0)
					vOld.Add(aItem);
			RemoveObjects(vOld);
			foreach (AcctPortfItem aItem in vItems) {
				aItem.Acct = m_aAcct;
				aItem.State = AcctPortfItemState.Bank;
				InsertObject(aItem);
			}
			EndUpdate();
		}

		/// <summary>
		/// An amount with its currency; fSign puts a plus before positive amounts.
		/// </summary>
		public static string FormatCurrency(decimal dValue, string sCurrencyCode, bool fSign)
		{
			string s = AcctPortfItem.FormatValue(dValue);
			if (fSign && dValue > 0)
				s = "+" + s;
			return (sCurrencyCode == null) ? s : s + " " + sCurrencyCode;
		}

		/// <summary>
		/// A percentage with two decimals; fSign puts a plus before positive values.
		/// </summary>
		public static string FormatPercent(decimal dPercent, bool fSign)
		{
			string s = dPercent.ToString("N2", Model.DecimalFormatInfo) + " %";
			return (fSign && dPercent > 0) ? "+" + s : s;
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new AcctPortfItem(Model, m_aAcct, aBinData));
			return true;
		}

		protected override void OnChanged(EventArgs aArgs)
		{
			base.OnChanged(aArgs);
			m_aAcct.OnContentChanged(EventArgs.Empty);
		}
	}
}
