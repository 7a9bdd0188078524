/*
 * Models one security position of a portfolio account and the view that lists these positions for
 * the selected accounts. AcctPortfItem keeps identifying data, quantity, buying price and current
 * price with their dates, and a fixed binary layout that the reading constructor and WriteBin must
 * share field for field. From the price type it derives values, revenue, price change and yield,
 * and its string properties return null whenever the needed inputs are zero or undated.
 * AcctPortfView adds up those values, converted into one currency, as status totals. It puts them
 * into reports and refreshes whenever the model's exchange rates change.
 */
using System;
using System.Collections.Generic;

using Galvira.FinTS;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel {
//##############################################################################

public class AcctPortfItem : ModelObject {

public AcctPortfItem(Model aModel) : base(aModel) {
  // Constructor for new AcctPortfItem.
  m_nState = AcctPortfItemState.Local;
  m_aName = new SwiftTextLines();
  m_nQuantityType = SwiftQuantityType.UNIT;
  m_sQuantityCurrency = null;
  m_nPriceType = SwiftPriceType.DEAL;
  // The price currency starts as EUR and the quantity currency as null, so ValueCurrency of a new
  // item is EUR until one of them is changed.
  m_sPriceCurrency = "EUR";
  m_tBlockedUntilDate = SwiftDate.NullDate;
  m_aAdditionalInfo = new SwiftTextLines();
  return;
}

/// <summary>
/// A copy of an item that belongs to no list, e.g. to preview changed values.
/// </summary>
public AcctPortfItem(AcctPortfItem aItem) : this(aItem.Model) {
  // The chained constructor first sets all defaults, and each field is then overwritten from the
  // source item. The account reference is taken over as well, so account-based values such as the
  // AcctName column still resolve for the copy.
  m_aAcct = aItem.m_aAcct;
  m_nState = aItem.m_nState;
  m_sISIN = aItem.m_sISIN;
  m_aName = aItem.m_aName.Clone();
  m_tMaturityDate = aItem.m_tMaturityDate;
  m_dInterestRate = aItem.m_dInterestRate;
  m_sPortfolioKey = aItem.m_sPortfolioKey;
  m_dQuantity = aItem.m_dQuantity;
  m_nQuantityType = aItem.m_nQuantityType;
  m_sQuantityCurrency = aItem.m_sQuantityCurrency;
  m_nPriceType = aItem.m_nPriceType;
  m_sPriceCurrency = aItem.m_sPriceCurrency;
  m_sPriceInvestCurrency = aItem.m_sPriceInvestCurrency;
  m_dPriceInvest = aItem.m_dPriceInvest;
  m_tPriceInvestDate = aItem.m_tPriceInvestDate;
  m_dPriceCurrent = aItem.m_dPriceCurrent;
  m_tPriceCurrentDate = aItem.m_tPriceCurrentDate;
  m_tPriceCurrentTime = aItem.m_tPriceCurrentTime;
  m_tBlockedUntilDate = aItem.m_tBlockedUntilDate;
  m_aAdditionalInfo = aItem.m_aAdditionalInfo;
}

public AcctPortfItem(Acct aAcct) : this(aAcct.Model) {
  // Constructor for new online transaction.
  m_aAcct = aAcct;
  return;
}

internal AcctPortfItem(Model aModel, Acct aAcct, PersistBinData aBinData) :
    base(aModel, aBinData) {
  // Read from PersistBinData.
  m_aAcct = aAcct;
  // The read order here must match WriteBin exactly: state, ISIN, name, maturity, interest rate,
  // portfolio key, quantity, quantity type and currency, price type and currency, buying price and
  // date, current price, date and time, buying-price currency, blocked date, additional info. The
  // buying-price currency comes after the current time and not next to the price currency, so a
  // new field must be appended at the same spot in both methods.
  m_nState = (AcctPortfItemState) aBinData.ReadInt32();
  m_sISIN = aBinData.ReadString();
  // Multi-line text is stored as one string joined with newlines, as WriteBin does, and is split
  // back here on the same separator.
  m_aName = new SwiftTextLines(aBinData.ReadString(), "\n");
  m_tMaturityDate = aBinData.ReadSwiftDate();
  // Decimals pass through _SaveReadDecimal, so a negative interest rate, quantity or price comes
  // back as 0, although WriteBin writes the value unchanged.
  m_dInterestRate = _SaveReadDecimal(aBinData);
  m_sPortfolioKey = aBinData.ReadString();
  m_dQuantity = _SaveReadDecimal(aBinData);
  m_nQuantityType = (SwiftQuantityType) aBinData.ReadInt32();
  m_sQuantityCurrency = aBinData.ReadCode(3);
  m_nPriceType = (SwiftPriceType) aBinData.ReadInt32();
  m_sPriceCurrency = aBinData.ReadCode(3);
  m_dPriceInvest = _SaveReadDecimal(aBinData);
  m_tPriceInvestDate = aBinData.ReadSwiftDate();
  m_dPriceCurrent = _SaveReadDecimal(aBinData);
  m_tPriceCurrentDate = aBinData.ReadSwiftDate();
  m_tPriceCurrentTime = aBinData.ReadSwiftTime();
  m_sPriceInvestCurrency = aBinData.ReadCode(3);
  m_tBlockedUntilDate = aBinData.ReadSwiftDate();
  m_aAdditionalInfo = new SwiftTextLines(aBinData.ReadString(), "\n");
  return;
}

internal override void WriteBin(PersistBinData aBinData) {
  // Write to PersistBinData.
  base.WriteBin(aBinData);
  // The base data is written first because the reading constructor hands aBinData to the base
  // constructor before it reads the fields below.
  aBinData.WriteInt32((int) m_nState);
  aBinData.WriteString(m_sISIN);
  aBinData.WriteString(m_aName.Join("\n"));
  aBinData.WriteSwiftDate(m_tMaturityDate);
  aBinData.WriteDecimal(m_dInterestRate);
  aBinData.WriteString(m_sPortfolioKey);
  aBinData.WriteDecimal(m_dQuantity);
  aBinData.WriteInt32((int) m_nQuantityType);
  aBinData.WriteCode(m_sQuantityCurrency, 3);
  aBinData.WriteInt32((int) m_nPriceType);
  aBinData.WriteCode(m_sPriceCurrency, 3);
  aBinData.WriteDecimal(m_dPriceInvest);
  aBinData.WriteSwiftDate(m_tPriceInvestDate);
  aBinData.WriteDecimal(m_dPriceCurrent);
  aBinData.WriteSwiftDate(m_tPriceCurrentDate);
  aBinData.WriteSwiftTime(m_tPriceCurrentTime);
  aBinData.WriteCode(m_sPriceInvestCurrency, 3);
  aBinData.WriteSwiftDate(m_tBlockedUntilDate);
  aBinData.WriteString(m_aAdditionalInfo.Join("\n"));
  return;
}

/// <summary>
/// Values below 0.5 in magnitude get at least three decimals, all others at least two, and both
/// allow up to eight. For example 0.25 gives "0.250" and 1234.5 gives "1,234.50", with separators
/// taken from Model.DecimalFormatInfo.
/// </summary>
public static string FormatValue(decimal nValue) {
  string sFormat = (Math.Abs(nValue) < 0.5M ?
      "#,##0.000#####;-#,##0.000#####" : "#,##0.00######;-#,##0.00######");
  return nValue.ToString(sFormat, Model.DecimalFormatInfo);
}

public Acct Acct {
  get {
    return m_aAcct;
  }
  set {
    m_aAcct = value;
  }
}

public AcctPortfItemState State {
  get {
    return m_nState;
  }
  set {
    if (value != m_nState) {
      m_nState = value;
      // Going back to Local drops the portfolio key, so a local item carries no key.
      if (m_nState == AcctPortfItemState.Local) {
        m_sPortfolioKey = null;
      }
      SetDirty(false);
    }
  }
}

public override string Caption {
  get {
    return QuantityString + " " + NameString;
  }
}

public string ISIN {
  get {
    return m_sISIN;
  }
  set {
    // The value is passed through Model.Trim before the comparison, so the item is marked dirty
    // only when the trimmed value differs. Unlike the other setters, this one passes true to
    // SetDirty.
    string sNewValue = Model.Trim(value);
    if (sNewValue != m_sISIN) {
      m_sISIN = sNewValue;
      SetDirty(true);
    }
  }
}

public SwiftTextLines Name {
  get {
    return m_aName.Clone();
  }
  set {
    // Null is stored as empty lines, so m_aName is never null. This setter marks the item dirty
    // even when the lines are unchanged.
    if (value == null) {
      m_aName = new SwiftTextLines();
    }
    else {
      m_aName = value.Clone();
    }
    SetDirty(false);
  }
}

public string NameString {
  get {
    return m_aName.Join(" ");
  }
}

public SwiftDate MaturityDate {
  // Fälligkeitsdatum
  get {
    return m_tMaturityDate;
  }
  set {
    if (value != m_tMaturityDate) {
      m_tMaturityDate = value;
      SetDirty(false);
    }
  }
}

public decimal InterestRate {
  // Zinssatz
  get {
    return m_dInterestRate;
  }
  set {
    if (value != m_dInterestRate) {
      m_dInterestRate = value;
      SetDirty(false);
    }
  }
}

public string MaturityDateString {
  // Null without a maturity date.
  get { return m_tMaturityDate.IsNull ? null : m_tMaturityDate.ToDateTime().ToShortDateString(); }
}

public string InterestRateString {
  get {
    string sValue = null;
    // A zero rate gives null, so the column shows nothing rather than "0.000 %".
    if (m_dInterestRate != 0) {
      sValue = _FormatPercent(m_dInterestRate);
    }
    return sValue;
  }
}

public string PortfolioKey {
  get {
    return m_sPortfolioKey;
  }
  set {
    string sNewValue = Model.Trim(value);
    if (sNewValue != m_sPortfolioKey) {
      m_sPortfolioKey = sNewValue;
      SetDirty(false);
    }
  }
}

public decimal Quantity {
  get {
    return m_dQuantity;
  }
  set {
    if (value != m_dQuantity) {
      m_dQuantity = value;
      SetDirty(false);
    }
  }
}

public string QuantityString {
  get {
    string sValue = null;
    // A FAMT quantity is a nominal amount and is shown with the symbol of the quantity currency.
    // For example, 5000 gives "5,000.00" and then the symbol. UNIT and Undefined quantities are
    // shown as plain numbers.
    if (m_nQuantityType == SwiftQuantityType.FAMT) {
      sValue = _FormatCurrency(m_dQuantity, m_sQuantityCurrency);
    }
    else {
      sValue = _FormatQuantity(m_dQuantity);
    }
    return sValue;
  }
}

public string SecurityTypeString {
  // Art
  get {
    string sValue = GetSecurityTypeString(m_nQuantityType);
    return sValue;
  }
}

public static string GetSecurityTypeString(SwiftQuantityType nQuantityType) {
  // Art
  string sValue = null;
  // Any other enum value leaves sValue null. GetQuantityTypeString below works the same way with
  // its own text keys.
  switch (nQuantityType) {
    case SwiftQuantityType.FAMT:
      sValue = Txt.Get("AcctPortfItem_SecurityTypeFAMT");
      break;
    case SwiftQuantityType.UNIT:
      sValue = Txt.Get("AcctPortfItem_SecurityTypeUNIT");
      break;
    case SwiftQuantityType.Undefined:
      sValue = Txt.Get("AcctPortfItem_SecurityTypeUndefined");
      break;
  }
  return sValue;
}

public string QuantityTypeString {
  // Einheit
  get {
    string sValue = GetQuantityTypeString(m_nQuantityType);
    return sValue;
  }
}

public static string GetQuantityTypeString(SwiftQuantityType nQuantityType) {
  // Einheit
  string sValue = null;
  switch (nQuantityType) {
    case SwiftQuantityType.FAMT:
      sValue = Txt.Get("AcctPortfItem_QuantityTypeFAMT");
      break;
    case SwiftQuantityType.UNIT:
      sValue = Txt.Get("AcctPortfItem_QuantityTypeUNIT");
      break;
    case SwiftQuantityType.Undefined:
      sValue = Txt.Get("AcctPortfItem_QuantityTypeUndefined");
      break;
  }
  return sValue;
}

public SwiftQuantityType QuantityType {
  // Einheit
  get {
    return m_nQuantityType;
  }
  set {
    if (value != m_nQuantityType) {
      m_nQuantityType = value;
      SetDirty(false);
    }
  }
}

public string QuantityCurrency {
  // Stueckelung
  get {
    return m_sQuantityCurrency;
  }
  set {
    string sNewValue = Model.Trim(value);
    if (sNewValue != m_sQuantityCurrency) {
      m_sQuantityCurrency = sNewValue;
      SetDirty(false);
    }
  }
}

public SwiftPriceType PriceType {
  // Typ des letzten Preises
  get {
    return m_nPriceType;
  }
  set {
    if (value != m_nPriceType) {
      m_nPriceType = value;
      SetDirty(false);
    }
  }
}

public string PriceCurrency {
  get {
    return m_sPriceCurrency;
  }
  set {
    string sNewValue = Model.Trim(value);
    if (sNewValue != m_sPriceCurrency) {
      m_sPriceCurrency = sNewValue;
      SetDirty(false);
    }
  }
}

/// <summary>
/// The currency of the buying price; the price currency unless one of its own was given.
/// </summary>
public string PriceInvestCurrency {
  get {
    return m_sPriceInvestCurrency ?? m_sPriceCurrency;
  }
  set {
    string sNewValue = Model.Trim(value);
    if (sNewValue != m_sPriceInvestCurrency) {
      m_sPriceInvestCurrency = sNewValue;
      SetDirty(false);
    }
  }
}

/// <summary>
/// The day up to which the item may not be sold (null date: not blocked).
/// </summary>
public SwiftDate BlockedUntilDate {
  get {
    return m_tBlockedUntilDate;
  }
  set {
    if (value != m_tBlockedUntilDate) {
      m_tBlockedUntilDate = value;
      SetDirty(false);
    }
  }
}

/// <summary>
/// Further information on the item from the bank.
/// </summary>
public SwiftTextLines AdditionalInfo {
  get {
    // There is no setter. The lines are filled by the reading constructor or taken from another
    // item by the copy constructor, and the getter hands out the field itself, not a clone as Name
    // does.
    return m_aAdditionalInfo;
  }
}

public decimal PriceInvest {
  // Kaufpreis
  get {
    return m_dPriceInvest;
  }
  set {
    if (value != m_dPriceInvest) {
      m_dPriceInvest = value;
      SetDirty(false);
    }
  }
}

public string PriceInvestString {
  get {
    string sValue = null;
    // A zero price gives null. For FCUR and FUNT the price is a percentage and gets " %".
    // Otherwise it is formatted in m_sPriceCurrency, not in PriceInvestCurrency.
    if (m_dPriceInvest != 0) {
      if (m_nPriceType == SwiftPriceType.FCUR ||
          m_nPriceType == SwiftPriceType.FUNT) {
        sValue = _FormatPercent(m_dPriceInvest);
      }
      else {
        sValue = _FormatCurrency(m_dPriceInvest, m_sPriceCurrency);
      }
    }
    return sValue;
  }
}

public SwiftDate PriceInvestDate {
  // Datum Letztes Anlegedatum
  get {
    return m_tPriceInvestDate;
  }
  set {
    if (value != m_tPriceInvestDate) {
      m_tPriceInvestDate = value;
      SetDirty(false);
    }
  }
}

public decimal PriceCurrent {
  // Aktueller Preis
  get {
    return m_dPriceCurrent;
  }
  set {
    if (value != m_dPriceCurrent) {
      m_dPriceCurrent = value;
      SetDirty(false);
    }
  }
}

public string PriceCurrentString {
  get {
    string sValue = null;
    // Formatted the same way as PriceInvestString: null on zero, a percentage for FCUR and FUNT,
    // otherwise the price currency.
    if (m_dPriceCurrent != 0) {
      if (m_nPriceType == SwiftPriceType.FCUR ||
          m_nPriceType == SwiftPriceType.FUNT) {
        sValue = _FormatPercent(m_dPriceCurrent);
      }
      else {
        sValue = _FormatCurrency(m_dPriceCurrent, m_sPriceCurrency);
      }
    }
    return sValue;
  }
}

public SwiftDate PriceCurrentDate {
  // Datum des aktuellen Preises
  get {
    return m_tPriceCurrentDate;
  }
  set {
    if (value != m_tPriceCurrentDate) {
      m_tPriceCurrentDate = value;
      SetDirty(false);
    }
  }
}

public SwiftTime PriceCurrentTime {
  // Uhrzeit des aktuellen Preises
  get {
    return m_tPriceCurrentTime;
  }
  set {
    if (value != m_tPriceCurrentTime) {
      m_tPriceCurrentTime = value;
      SetDirty(false);
    }
  }
}

public DateTime PriceCurrentDateTime {
  get {
    // DateTime.MinValue means no current date. Otherwise the current time is added onto the date.
    DateTime tValue = DateTime.MinValue;
    if (!m_tPriceCurrentDate.IsNull) {
      tValue = m_tPriceCurrentDate.ToDateTime();
      tValue = m_tPriceCurrentTime.AddTime(tValue);
    }
    return tValue;
  }
}

public decimal ValueInvest {
  // Kurswert
  get {
    decimal nValue;
    // Worked values: DEAL with 10 units at 25.50 gives 255.00. FCUR with 5000 nominal at 98.5
    // gives 4925.00. FUNT with 1000 at 2 gives 1000 + 20 = 1020.00. Any other price type is
    // treated as DEAL. The result is rounded to cents away from zero, so 0.125 becomes 0.13.
    // ValueCurrent and ComputeValue use the same formula and must be kept in step.
    switch (m_nPriceType) {
      default:
      case SwiftPriceType.DEAL:
        nValue = m_dPriceInvest * m_dQuantity;
        break;
      case SwiftPriceType.FCUR:
        nValue = m_dPriceInvest * m_dQuantity / 100;
        break;
      case SwiftPriceType.FUNT:
        nValue = m_dQuantity + m_dPriceInvest * m_dQuantity / 100;
         break;
   }
   return decimal.Round(nValue, 2, MidpointRounding.AwayFromZero);
  }
}

public string ValueInvestString {
  get {
    string sValue = null;
    // This needs a nonzero quantity and buying price. The amount is shown in ValueCurrency, which
    // prefers the price currency over the quantity currency.
    if (CanCalculateValueInvest()) {
      sValue = _FormatCurrency(ValueInvest, ValueCurrency);
    }
    return sValue;
  }
}

public decimal ValueInvestInCurrency(string sCurrency) {
  decimal nValue = 0;
  if (CanCalculateValueInvest()) {
    // This returns 0 when the value cannot be computed, so such an item adds nothing to the view's
    // converted totals.
    nValue = Model.ExchangeRates.Convert(ValueCurrency, sCurrency, ValueInvest);
  }
  return nValue;
}

public bool CanCalculateValueInvest() {
  return m_dQuantity != 0 && m_dPriceInvest != 0;
}

public decimal ValueCurrent {
  // Aktueller Kurswert
  get {
    decimal nValue;
    // Same formula as ValueInvest, but with the current price.
    switch (m_nPriceType) {
      default:
      case SwiftPriceType.DEAL:
        nValue = m_dPriceCurrent * m_dQuantity;
        break;
      case SwiftPriceType.FCUR:
        nValue = m_dPriceCurrent * m_dQuantity / 100;
        break;
      case SwiftPriceType.FUNT:
        nValue = m_dQuantity + m_dPriceCurrent * m_dQuantity / 100;
        break;
    }
   return decimal.Round(nValue, 2, MidpointRounding.AwayFromZero);
  }
}

public string ValueCurrentString {
  get {
    string sValue = null;
    if (CanCalculateValueCurrent()) {
      sValue = _FormatCurrency(ValueCurrent, ValueCurrency);
    }
    return sValue;
  }
}

public decimal ValueCurrentInCurrency(string sCurrency) {
  decimal nValue = 0;
  if (CanCalculateValueCurrent()) {
    nValue = Model.ExchangeRates.Convert(ValueCurrency, sCurrency, ValueCurrent);
  }
  return nValue;
}

public bool CanCalculateValueCurrent() {
  return m_dQuantity != 0 && m_dPriceCurrent != 0;
}

/// <summary>
/// The value at the given price, computed as ValueCurrent is.
/// </summary>
public decimal ComputeValue(decimal dPrice) {
  decimal nValue;
  switch (m_nPriceType) {
    default:
    case SwiftPriceType.DEAL:
      nValue = dPrice * m_dQuantity;
      break;
    case SwiftPriceType.FCUR:
      nValue = dPrice * m_dQuantity / 100;
      break;
    case SwiftPriceType.FUNT:
      nValue = m_dQuantity + dPrice * m_dQuantity / 100;
      break;
  }
  return decimal.Round(nValue, 2, MidpointRounding.AwayFromZero);
}

/// <summary>
/// The security with the prices the item knows: the buying price and the current price, each on
/// its date. Null if the item knows no dated price (and fCreate is false).
/// </summary>
public StockInstrument GetStockInstrument(bool fCreate) {
  StockInstrument aStock = new StockInstrument(m_sISIN);
  if (m_dPriceInvest != 0 && !m_tPriceInvestDate.IsNull) {
    aStock.Prices.AddPrice(m_tPriceInvestDate.ToDateTime(), m_dPriceInvest);
  }
  if (m_dPriceCurrent != 0 && !m_tPriceCurrentDate.IsNull) {
    aStock.Prices.AddPrice(m_tPriceCurrentDate.ToDateTime(), m_dPriceCurrent);
  }
  // With fCreate true, an instrument is returned even when no dated nonzero price was added.
  return (aStock.Prices.Count > 0 || fCreate) ? aStock : null;
}

public string ValueCurrency {
  get {
    // An empty string counts as missing in both checks. The CurrencyCode table column falls back
    // to the account currency when this returns null.
    if (m_sPriceCurrency != null && m_sPriceCurrency != "") {
      return m_sPriceCurrency;
    }
    if (m_sQuantityCurrency != null && m_sQuantityCurrency != "") {
      return m_sQuantityCurrency;
    }
    return null;
  }
}

public decimal PriceChange {
  // Kursentwicklung
  get {
    // The result is a difference of per-unit prices, or of percentages for FCUR and FUNT, not of
    // values. For example, 110 minus 100 gives 10. Equal prices also give 0, and PriceChangeString
    // then returns null.
    if (m_dPriceCurrent == 0 || m_dPriceInvest == 0) {
      return 0;
    }
    decimal nValue = m_dPriceCurrent - m_dPriceInvest;
    return nValue;
  }
}

public string PriceChangeString {
  get {
    decimal nChange = PriceChange;
    string sValue = null;
    if (nChange != 0) {
      if (m_nPriceType == SwiftPriceType.FCUR ||
          m_nPriceType == SwiftPriceType.FUNT) {
        sValue = _FormatPercent(nChange, true);
      }
      else {
        sValue = _FormatCurrency(nChange, m_sPriceCurrency, true);
      }
    }
    return sValue;
  }
}

public int PriceTendency {
  get {
    int nTendency = 0;
    decimal nChange = PriceChange;
    // The threshold is an absolute price difference of 0.1. A change of 0.05 gives 0, 0.2 gives +1
    // and -3 gives -1.
    if (Math.Abs(nChange) > 0.1M) {
      nTendency = (nChange > 0) ? + 1 : - 1;
    }
    return nTendency;
  }
}

public bool CanCalculatePriceChange() {
  return m_dPriceCurrent != 0 && m_dPriceInvest != 0;
}

public decimal Revenue {
  // Ertrag
  get {
    if (!CanCalculateRevenue()) {
      return 0;
    }
    // Both terms are already rounded to cents. For example, 10 units bought at 25.50 and now at
    // 30.00 give 300.00 - 255.00 = 45.00.
    decimal nChange = ValueCurrent - ValueInvest;
    return nChange;
  }
}

public string RevenueString {
  get {
    string sValue = null;
    if (CanCalculateRevenue()) {
      sValue = _FormatCurrency(Revenue, ValueCurrency, true);
    }
    return sValue;
  }
}

public bool CanCalculateRevenue() {
  return CanCalculateValueCurrent() && CanCalculateValueInvest();
}

public decimal RevenueInCurrency(string sCurrency) {
  // 0 when the revenue cannot be computed, as ValueInvestInCurrency does.
  decimal nValue = 0;
  if (CanCalculateRevenue()) {
    nValue = Model.ExchangeRates.Convert(ValueCurrency, sCurrency, Revenue);
  }
  return nValue;
}

public decimal Yield {
  // Rendite
  get {
    if (!CanCalculateYield()) {
      return 0;
    }
    DateTime tBuyDate = m_tPriceInvestDate.ToDateTime();
    DateTime tCurrDate = m_tPriceCurrentDate.ToDateTime();
    TimeSpan nSpan = (tCurrDate - tBuyDate);
    // Whole days divided by 365, so leap days are not counted. A current date on or before the
    // buying date returns 0 on the next line.
    decimal nYears = (decimal) nSpan.Days / 365;
    if (nYears <= 0) {
      return 0;
    }
    decimal nBuyValue = ValueInvest;
    // The prices and quantity are nonzero here, but the rounded value can still be 0. For example,
    // quantity 0.001 at price 1 rounds to 0.00, and this check then prevents a division by zero.
    if (nBuyValue == 0) {
      return 0;
    }
    // The yearly revenue as a percent of the buy value, plus the interest rate. For example, a buy
    // value of 1000, a current value of 1100 and 730 days give 100 / 2 / 1000 * 100 = 5, and with
    // a rate of 1.5 the result is 6.50.
    decimal nYield = decimal.Round(Revenue / nYears / nBuyValue * 100 + m_dInterestRate,
        2, MidpointRounding.AwayFromZero);
    return nYield;
  }
}

public string RevenuePercentString {
  // The revenue as a percent of the buy value, e.g. 100 on 1000 gives "+10.00 %".
  get { return CanCalculateRevenue() ? _FormatPercent(Revenue / ValueInvest * 100, true) : null; }
}

public string YieldString {
  get {
    string sValue = null;
    if (CanCalculateYield()) {
      sValue = _FormatPercent(Yield, true);
    }
    return sValue;
  }
}

public bool CanCalculateYield() {
  // The dates are only checked for presence here. Their order is checked in Yield.
  if (m_tPriceInvestDate.IsNull || m_tPriceCurrentDate.IsNull ||
      m_dPriceInvest == 0 || m_dPriceCurrent == 0 ||
      m_dQuantity == 0) {
    return false;
  }
  return true;
}

public override int CompareTo(object aObject) {
  AcctPortfItem aSecItem = (AcctPortfItem) aObject;
  // string.Compare orders a null ISIN before any other. Items with equal ISINs are then ordered by
  // OID, so distinct items never compare as equal. Passing an object that is not an AcctPortfItem
  // throws at the cast.
  int nOrder = string.Compare(m_sISIN, aSecItem.ISIN);
  if (nOrder == 0) {
    nOrder = OID.CompareTo(aSecItem.OID);
  }
  return nOrder;
}

public override string ToString() {
  return Caption;
}

public override object GetTableValue(string sColumnTag) {
  // The combined columns Invest, Current and Change use this newline to put a price and a value
  // into one two-line cell. A null part adds nothing to the concatenation.
  string sCaption = Environment.NewLine;
  object sValue = null;
  switch (sColumnTag) {
    // general
    case "AcctName":
    {
      sValue = Acct.AcctDisplayName;
      break;
    }
    case "Quantity":
    {
      sValue = QuantityString;
      break;
    }
    // "Title Name or  ISIN"
    case "Name":
    {
      sValue = Model.ToTitleCaps(Name.ToString());
      break;
    }
    case "ISIN":
    {
      sValue = ISIN;
      break;
    }
    // "Maturity Interest"
    case "MaturityDate":
    {
      SwiftDate nMaturityDate = MaturityDate;
      // Date columns return a boxed DateTime, or null without a date, so the table can treat them
      // as dates.
      sValue = nMaturityDate.IsNull ? null : (object) nMaturityDate.ToDateTime();
      break;
    }
    case "InterestRate":
    {
      sValue = InterestRateString;
      break;
    }
    // "Invest"
    case "InvestDate":
    {
      SwiftDate tDate = PriceInvestDate;
      sValue = tDate.IsNull ? null : (object) tDate.ToDateTime();
      break;
    }
    case "Invest":
    {
      sValue = PriceInvestString + sCaption + ValueInvestString;
      break;
    }
    case "PriceInvest":
    {
      sValue = PriceInvestString;
      break;
    }
    case "ValueInvest":
    {
      sValue = ValueInvestString;
      break;
    }
    // "Current"
    case "CurrentDate":
    {
      SwiftDate tDate = PriceCurrentDate;
      sValue = tDate.IsNull ? null : (object) tDate.ToDateTime();
      break;
    }
    case "Change":
    case "PriceChange":
    {
      // A missing price shows a fixed text. Equal prices give a null PriceChangeString and an
      // empty cell. Only "Change" adds the revenue as a second line.
      string sChange = (CanCalculatePriceChange() ?
          PriceChangeString : Txt.Get("AcctPortfItem_CannotCalculatePriceChange"));
      sValue = (sColumnTag == "Change") ? sChange + sCaption + RevenueString : sChange;
      break;
    }
    case "ValueChange":
    {
      sValue = RevenueString;
      break;
    }
    case "Current":
    {
      sValue = PriceCurrentString + sCaption + ValueCurrentString;
      break;
    }
    case "PriceCurrent":
    {
      sValue = PriceCurrentString;
      break;
    }
    case "ValueCurrent":
    {
      sValue = ValueCurrentString;
      break;
    }
    case "Value":
    case "Amount":
    {
      // Unlike the other value columns, these return the decimal ValueCurrent itself, which is 0
      // without a current price.
      sValue = ValueCurrent;
      break;
    }
    case "Yield":
    {
      sValue = YieldString;
      break;
    }
    case "QuantityType":
    {
      sValue = QuantityTypeString;
      break;
    }
    case "CurrencyCode":
    {
      sValue = ValueCurrency ?? Acct.Currency;
      break;
    }
    // miscellanous
    default:
    {
      sValue = base.GetTableValue(sColumnTag);
      break;
    }
  }
  return sValue;
}

public override int CurrencyDecimals {
  get {
    // The decimal places follow ValueCurrency as RegionInfo reports them for that code.
    string sCurrency = ValueCurrency;
    return Model.RegionInfo.GetCurrencyDecimals(sCurrency);
  }
}

//------------------------------------------------------------------------------

protected override PaymtSchema GetReportSchema() {
  return Model.PaymtSchemas.GetObjectSchema("AcctPortfItem");
}

//------------------------------------------------------------------------------

private static decimal _SaveReadDecimal(PersistBinData aBinData) {
  // Ignore any negative values read for decimals.
  decimal nValue = aBinData.ReadDecimal();
  // Only the stored decimals of this class pass through here.
  return (nValue >= 0) ? nValue : 0;
}

/// <summary>
/// Example: a change of 45 with fChange true gives "+45.00", a space and the currency symbol. Zero
/// gets no sign, and negatives take their minus from FormatValue.
/// </summary>
private string _FormatCurrency(decimal nValue, string sCurrencyCode, bool fChange=false) {
  string sCurrencySymbol = Model.RegionInfo.GetCurrencySymbol(sCurrencyCode);
  string sValue = FormatValue(nValue);
  if (fChange && nValue > 0) {
    sValue = "+" + sValue;
  }
  return sValue + " " + sCurrencySymbol;
}

/// <summary>
/// Same sign rule as _FormatCurrency, followed by " %" instead of a currency symbol.
/// </summary>
private string _FormatPercent(decimal nValue, bool fChange=false) {
  string sValue = FormatValue(nValue);
  if (fChange && nValue > 0) {
    sValue = "+" + sValue;
  }
  return sValue + " %";
}

private string _FormatQuantity(decimal nValue) {
  return FormatValue(nValue);
}

//------------------------------------------------------------------------------

private Acct m_aAcct;
/// <summary>
/// Local is the state of new items. Setting it through State clears m_sPortfolioKey.
/// </summary>
private AcctPortfItemState m_nState;
private string m_sISIN;
private SwiftTextLines m_aName;
private SwiftDate m_tMaturityDate;
private decimal m_dInterestRate;
private string m_sPortfolioKey;
/// <summary>
/// A unit count or a nominal amount, depending on m_nQuantityType.
/// </summary>
private decimal m_dQuantity;
private SwiftQuantityType m_nQuantityType;
private string m_sQuantityCurrency;
private SwiftPriceType m_nPriceType;
private string m_sPriceCurrency;
/// <summary>
/// A per-unit amount for DEAL, and a percentage for FCUR and FUNT.
/// </summary>
private decimal m_dPriceInvest;
private SwiftDate m_tPriceInvestDate;
private decimal m_dPriceCurrent;
private SwiftDate m_tPriceCurrentDate;
private SwiftTime m_tPriceCurrentTime;
/// <summary>
/// Null means PriceInvestCurrency falls back to m_sPriceCurrency.
/// </summary>
private string m_sPriceInvestCurrency;
private SwiftDate m_tBlockedUntilDate;
private SwiftTextLines m_aAdditionalInfo;

//##############################################################################

}

//------------------------------------------------------------------------------

public class AcctPortfView : AcctView<AcctPortfItem> {

public AcctPortfView(Model aModel, InvokeUI fnInvokeUI) : base(
    aModel, fnInvokeUI, ViewID.Portfolio, OnlineSendReceiveFlags.Portfolio, 
        Txt.Get("AcctPortfView_SendReceiveCaption")) {
  // Totals are converted through the exchange rates, so a change in the rates refreshes the view.
  // Dispose removes the handler, since otherwise the model's event would keep a reference to this
  // view.
  aModel.ExchangeRates.Changed += ExchangeRates_Changed;
  return;
}

override protected void Dispose(bool fDisposing) {
  // Resource cleanup.
  if (fDisposing) {
    Model.ExchangeRates.Changed -= ExchangeRates_Changed;
  }
  base.Dispose(fDisposing);
  return;
}

public AcctPortfItem NewPortfItem() {
  // Only offline accounts get new local items. The item is created for the first such selected
  // account and is not added to any collection here. The method returns null when no offline
  // account is selected.
  foreach (Acct aAcct in SelectedAccts) {
    if (aAcct.IsOfflineAccount) {
      return new AcctPortfItem(aAcct);
    }
  }
  return null;
}

public string TotalChangeLabel {
  get {
    return m_sTotalChangeLabel;
  }
}

public decimal TotalChangeValue {
  get {
    return m_nTotalChangeValue;
  }
}

public string TotalChangeValueDisplayString {
  get {
    // Formatted in StatusCurrency, which is the currency the totals are expected to be converted
    // into.
    return Model.FormatCurrency(m_nTotalChangeValue, StatusCurrency);
  }
}

override protected ModelCollection OnGetCollection(Acct aAcct) {
  return aAcct.Portf;
}

override protected bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct) {
  // Dispatch.
  return aContact.SupportsPortfolio(aAcct);;
}

override protected
void OnGetStatus(Acct aAcct, ICollection<AcctPortfItem> vObjects, string sCurrency,
    out string sStatusLabel, out decimal nStatusValue) {
    // Each call overwrites the label and the total change, so they hold the result of the most
    // recent call. OnFillReport reads them later.
    m_sTotalChangeLabel = Txt.Get("AcctPortfView_TotalChangeLabel");
    m_nTotalChangeValue = 0;
  sStatusLabel = Txt.Get("AcctPortfView_StatusLabel");
  nStatusValue = 0;
  decimal nValueInvest = 0;
  decimal nValueCurrent = 0;
  foreach (AcctPortfItem aPortfItem in vObjects) {
    // Items whose value cannot be computed add 0. For example, item A with 1000 invested and 1100
    // current, plus item B with 500 current and no buying price, give 1600 - 1000 = 600 as the
    // total change.
    nValueInvest += aPortfItem.ValueInvestInCurrency(sCurrency);
    nValueCurrent += aPortfItem.ValueCurrentInCurrency(sCurrency);
  }
  m_nTotalChangeValue = nValueCurrent - nValueInvest;
  nStatusValue = nValueCurrent;
  return;
}

override protected
void OnFillReport(ModelDocument aReport, AcctPortfItem[] vObjects, bool fAllObjects) {
  // Generate transaction list.
  ReportSnippet aSnippet = TableLayout.CreateReportSnippet(
      Model.Settings, vObjects);
  aReport.AddSnippet(aSnippet);
  // The status block appears only when all objects are reported. It uses the totals from the last
  // OnGetStatus, and the label stays null until that has run.
  if (fAllObjects) {
    // Append status items.
    ReportDictionary aDict = new ReportDictionary();
    aDict.TopMargin = 40;
    aDict.AddItem(m_sTotalChangeLabel, TotalChangeValueDisplayString);
    aDict.AddItem(StatusLabel, StatusValueDisplayString);
    aReport.AddSnippet(aDict);
  }
  return;
}

//------------------------------------------------------------------------------

private void ExchangeRates_Changed(object sender, EventArgs e) {
  // Refresh recomputes the converted values and totals with the new rates.
  Refresh();
  return;
}

//------------------------------------------------------------------------------

private string m_sTotalChangeLabel;
private decimal m_nTotalChangeValue;

//==============================================================================

}

}
