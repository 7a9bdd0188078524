using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel {
    //
    // ==================================== Accts ===================================
    //

    /// <summary>Represents a collection of bank accounts.
    ///</summary>
    /// <remarks>The collection holds zero or more Acct objects which can be accessed via the AcctAt method or the 'this' indexer.
    ///</remarks>
    public sealed class Accts : ModelCollection
        {
        /// <summary>Is fired when the content of the collection or any accounts in the collection change.
        ///</summary>
        public event EventHandler ContentChanged;

        //
        // =================================================================
        //

        internal Accts(Model aModel)
            : base(aModel, 42, PersistFormat.Bin)
            {
            // Loads the persisted accounts in binary format as soon as the collection is created.
            base.Load("Accts");
            }

        /// <summary>Returns an account object at the given index.
        ///</summary>
        /// <param name="nIndex">The index of the account to look up.
        ///</param>
        /// <returns>The account at the given index, or null if the index is out of the bounds of the collection.
        ///</returns>
        public Acct AcctAt(int nIndex) => (Acct)ObjectAt(nIndex);

        /// <summary>Gets an account at the given index.
        ///</summary>
        /// <returns>The Acct object at the given index.
        ///</returns>
        public Acct this[int nIndex] { get => (Acct)ObjectAt(nIndex); }

        /// <summary>Returns a list of accounts which satisfy the given criteria.
        ///</summary>
        /// <param name="nAcctTypes">Specifies which types of accounts to return.
        ///</param>
        /// <param name="fOnline">Pass true if online accounts should be returned.
        ///</param>
        /// <param name="fOffline">Pass true if offline accounts should be returned.
        ///</param>
        /// <param name="nOrderType">Orders of this type must be supported by the returned accounts. Pass OrderType.None as don't care.
        ///</param>
        /// <returns>An array containing the accounts which satisfy the given criteria.
        ///</returns>
        public Acct[] GetAccts(AcctTypes nAcctTypes = AcctTypes.All,
            bool fOnline = true, bool fOffline = true, OutboxOrderType nOrderType = OutboxOrderType.None)
            {
            var avAccts = new List<Acct>(Count);

            foreach (Acct aAcct in this)
                {
                // Hidden accounts are never returned, whatever the other criteria say.
                if ((aAcct.Flags & AcctFlags.Hide) != 0) continue;

                // All three conditions must hold: a type bit overlaps, the online/offline filter
                // matches, and the order type is supported or not requested. Because && binds
                // tighter than ||, an account passes the middle test if it is online with fOnline
                // set, or offline with fOffline set.
                if ((aAcct.AcctType & nAcctTypes) != 0)
                    if (fOnline && aAcct.IsOnlineAccount || fOffline && aAcct.IsOfflineAccount)
                        if (nOrderType == OutboxOrderType.None || aAcct.OpensOrder(nOrderType))
                            avAccts.Add(aAcct);
                }

            return avAccts.ToArray();
            }

        /// <summary>Returns all accounts, the hidden ones included, in the order of the list.
        ///</summary>
        public AcctChoice[] GetAllAccts()
            {
            var avAccts = new List<AcctChoice>(Count);
            foreach (Acct aAcct in this)
                avAccts.Add(aAcct);
            return avAccts.ToArray();
            }

        /// <summary>Returns the online accounts that can send orders of the given type.
        ///</summary>
        public Acct[] GetOrderAccts(OutboxOrderType nOrderType)
            {
            return GetAccts(AcctTypes.All, true, false, nOrderType);
            }

        /// <summary>Returns the online accounts whose contact can fetch files for them.
        ///</summary>
        public Acct[] GetFileRequestAccts()
            {
            var avAccts = new List<Acct>();
            foreach (Acct aAcct in GetAccts(AcctTypes.Files, true, false))
                {
                OnlineContact aContact = aAcct.Contact;
                if (aContact != null && aContact.SupportsFiles(aAcct))
                    avAccts.Add(aAcct);
                }
            return avAccts.ToArray();
            }

        /// <summary>Deletes the given accounts with all their persistent data.
        ///</summary>
        public void DeleteAccts(IList vAccts)
            {
            BeginUpdate();
            foreach (Acct aAcct in vAccts)
                Remove(aAcct);
            EndUpdate();
            }

        /// <summary>Returns the account with the given database ID.
        ///</summary>
        /// <param name="nOID">The database ID (OID) of the account to look up.
        ///</param>
        /// <returns>The account with the given database ID, or null if no such account was found.
        ///</returns>
        public Acct GetAcct(int nOID) => (Acct)FindObject(nOID);

        /// <summary>Finds an account by its display name.
        ///</summary>
        /// <param name="sAcctName">The account name to look up.
        ///</param>
        /// <returns>The account with the given name, or null if no such account was found.
        ///</returns>
        public Acct FindAcct(string sAcctName)
            {
            // Null or empty names never match, even if an account has an empty name.
            if (sAcctName == null || sAcctName == "") return null;

            foreach (Acct aAcct in this)
                {
                // The comparison ignores case. If names differ only in case, the first account in
                // collection order wins.
                if (String.Compare(sAcctName, aAcct.AcctName, true) == 0)
                    return aAcct;
                }

            return null;
            }
           
        /// <summary>Finds an account by an IBAN.
        ///</summary>
        /// <param name="sAcctIBAN">The IBAN to look up. May not be null.
        ///</param>
        /// <param name="sCurrencyCode">The currency code to look up, or null to ignore the currency code.
        ///In a currency-linked account group, passing the main account's currency code finds the main account even if the
        ///currency-linked accounts have the same IBAN.
        ///</param>
        /// <param name="sHbciSubAcctID">An optional HBCI sub account ID, or null for 'don't care'.
        ///</param>
        /// <param name="nAcctTypes">Restrict the search to accounts which are in this account type set.
        ///</param>
        /// <returns>The account with the given IBAN and HBCI sub ID, or null if no such account was found.
        ///</returns>
        public Acct FindAcct(string sAcctIBAN, string sCurrencyCode, string sHbciSubAcctID, AcctTypes nAcctTypes)
            {
            foreach (Acct aAcct in this)
                {
                // The IBAN must match exactly. Spacing or case differences make it miss.
                if (sAcctIBAN == aAcct.IBAN)
                    {
                    // An account without a currency matches any requested currency. The same
                    // applies below to a missing sub-account ID. The first match in collection
                    // order is returned.
                    if (sCurrencyCode == null || aAcct.Currency == null || sCurrencyCode == aAcct.Currency)
                        {
                        if (sHbciSubAcctID == null || aAcct.HbciAcctSubID == null || sHbciSubAcctID == aAcct.HbciAcctSubID)
                            {
                            // AcctTypes.None disables the type filter. It does not match nothing.
                            if (nAcctTypes == AcctTypes.None || (aAcct.AcctType & nAcctTypes) != 0)
                                return aAcct;
                            }
                        }
                    }
                }

            return null;
            }

        /// <summary>Finds an account by account number, bank code and HBCI sub account ID.
        ///</summary>
        /// <param name="sCountryCode">The ISO 3166 country code, or null for don't care.
        ///</param>
        /// <param name="sAcctNo">The account number. May not be null.
        ///</param>
        /// <param name="sBankCode">The bank code (previously called 'sort code'), or null for don't care.
        ///</param>
        /// <param name="sCurrencyCode">The currency code to look up, or null to ignore the currency code.
        ///In a currency-linked account group, passing the main account's currency code finds the main account even if the
        ///currency-linked accounts have the same IBAN.
        ///</param>
        /// <param name="sHbciSubAcctID">An optional HBCI sub account ID, or null for 'don't care'.
        ///</param>
        /// <param name="nAcctTypes">Restrict the search to accounts which are in this account type set.
        ///</param>
        /// <returns>The account with the given account info, or null if no such account was found.
        ///</returns>
        public Acct FindAcct(string sCountryCode, string sAcctNo, string sBankCode, string sCurrencyCode, string sHbciSubAcctID, AcctTypes nAcctTypes)
            {
            foreach (Acct aAcct in this)
                {
                // An account with no country code matches any requested country.
                if (sCountryCode == null || aAcct.CountryCode == null || sCountryCode == aAcct.CountryCode)
                    {
                    // Unlike country and currency, a null bank code on the account does not act as
                    // a wildcard when one is requested.
                    if (sBankCode == null || sBankCode == aAcct.BankCode)
                        {
                        if (sAcctNo == null || Model.SameAcctNo(aAcct.AcctNo, sAcctNo))
                            {
                            if (sCurrencyCode == null || aAcct.Currency == null || sCurrencyCode == aAcct.Currency)
                                {
                                if (sHbciSubAcctID == null || aAcct.HbciAcctSubID == null || sHbciSubAcctID == aAcct.HbciAcctSubID)
                                    {
                                    if (nAcctTypes == AcctTypes.None || (aAcct.AcctType & nAcctTypes) != 0)
                                        return aAcct;
                                    }
                                }
                            }
                        }
                    }
                }

            return null;
            }

        /// <summary>Finds a German account by IBAN.
        ///</summary>
        /// <param name="sIBAN">The IBAN of the account to look up. May not be null.
        ///</param>
        /// <param name="nAcctTypes">A mask of account types which are acceptable.
        ///</param>
        /// <returns>The Acct object if the account was found, else null.
        ///</returns>
        public Acct FindGermanAcct(string sIBAN, AcctTypes nAcctTypes)
            {
            // Both parts must be derivable from the IBAN. Otherwise no lookup is done and the
            // result is null.
            var sBankCode = SepaIBAN.GetGermanBankCode(sIBAN);
            var sAcctNo = SepaIBAN.GetGermanAcctNo(sIBAN);
            Acct aAcct = null;
            if (sBankCode != null && sAcctNo != null)
                aAcct = FindAcct("DE", sAcctNo, sBankCode, "EUR", null, nAcctTypes);
            return aAcct;
            }

        /// <summary>Finds the multi-currency account in a currency-linked account group which has the given currency code.
        ///</summary>
        /// <param name="aAcct">An account which is a member of a currency-linked account group.
        ///</param>
        /// <param name="sCurrencyCode">The currency code of the account to find in the group.
        ///</param>
        /// <returns>The account with the given currency code in the same currency-linked account group, or null if the group does not contain an account
        ///for the given currency code.
        ///</returns>
        public Acct FindCorrespondingCurrencyAcct(Acct aAcct, string sCurrencyCode)
            {
            foreach (Acct aAcct2 in this)
                {
                // Group membership is decided by equal account type and ContactName. When
                // sCurrencyCode equals aAcct's own currency, aAcct itself or another member may be
                // returned.
                if (aAcct2.AcctType == aAcct.AcctType && aAcct2.ContactName == aAcct.ContactName &&
                    aAcct2.Currency == sCurrencyCode)
                    {
                    return aAcct2;
                    }
                }

            return null;
            }

        /// <summary>Determines what bank accounts can be used for a transfer of the given payment type.
        ///</summary>
        /// <param name="nType">Binary transfer type or repetitive transfer type.
        ///</param>
        /// <returns>An array with accounts that are valid for the given payment type.
        ///</returns>
        public Acct[] GetPaymtAccts(PaymtType nType)
            {
            Acct[] avAccts = null;

            switch (nType)
                {
                // One-off and standing payments share the same account set.
                case PaymtType.Expense:
                case PaymtType.Income:
                    avAccts = GetAccts(AcctTypes.Paymts);
                    break;
                case PaymtType.StandingExpense:
                case PaymtType.StandingIncome:
                    avAccts = GetAccts(AcctTypes.Paymts);
                    break;
                case PaymtType.StatementEntry:
                    // Statement entries accept only accounts with a balance type, and exclude
                    // online accounts because fOnline is false.
                    avAccts = GetAccts(AcctTypes.Balance, false);
                    break;
                }

            return avAccts;
            }

        /// <summary>Determines whether an account is valid for a payment type, and if not chooses another account.
        ///</summary>
        /// <param name="nType">The payment type.
        ///</param>
        /// <param name="aCurrentAcct">An account which may or may not be valid for the given payment type.
        ///</param>
        /// <returns>aCurrentAcct if it is valid for the given payment type, else a different account
        ///for the payment type, or null if no account is valid for the given payment type.
        ///</returns>
        public Acct ChooseDefaultPaymtAcct(PaymtType nType, Acct aCurrentAcct = null)
            {
            var avAccts = GetPaymtAccts(nType);

            // A null or missing current account is replaced by the first eligible account in
            // collection order.
            if (Array.IndexOf(avAccts, aCurrentAcct) < 0)
                {
                if (avAccts.Length > 0)
                    return avAccts[0];
                else
                    return null;
                }
            else
                return aCurrentAcct;
            }

        /// <summary>Determines whether an account is valid for an order type, and if not chooses another account.
        ///</summary>
        /// <param name="nOrderType">The order type.
        ///</param>
        /// <param name="aCurrentAcct">An account which may or may not support the given order type.
        ///</param>
        /// <returns>aCurrentAcct if it supports the given order type, else a different account
        ///for the order type, or null if no account supports the given order type.
        ///</returns>
        public Acct ChooseDefaultOrderAcct(OutboxOrderType nOrderType, Acct aCurrentAcct = null)
            {
            // Only online bank accounts that support the order type are candidates. Offline
            // accounts are never chosen.
            var avAccts = GetAccts(AcctTypes.Bank, true, false, nOrderType);

            if (Array.IndexOf(avAccts, aCurrentAcct) < 0)
                {
                if (avAccts.Length > 0)
                    return avAccts[0];
                else
                    return null;
                }
            else
                return aCurrentAcct;
            }

        /// <summary>Removes an account from the collection.
        ///</summary>
        /// <param name="aObject">The account to remove. May not be null.
        ///</param>
        /// <remarks>Removing an account deletes all other persistent data for the account as well.
        ///</remarks>
        public override void Remove(ModelObject aObject)
            {
            // Remove the object from the collection
            RemoveObject(aObject);

            // Delete the account's persistent data
            try { this.Model.DeleteFile("Acct" + aObject.OID); }
            catch (Exception) { }
            }

        /// <summary>Adds an account to the collection.
        ///</summary>
        /// <param name="aAcct">The account to add. May not be null.
        ///</param>
        /// <returns>The index at which the account was added.
        ///</returns>
        /// <remarks>The account is assumed to be in reference equality mode by the Model object.
        ///</remarks>
        public int AddAcct(Acct aAcct)
            {
            // The returned index comes from InsertObject.
            return InsertObject(aAcct);
            }

        /// <summary>Adds a collection of accounts to the collection.
        ///</summary>
        /// <param name="vAccts">An object with the System.Collections.ICollection interface. May not be null.
        ///</param>
        /// <remarks>The accounts are assumed to be in reference equality mode by the Model object.
        ///</remarks>
        public void AddAccts(ICollection vAccts)
            {
            InsertObjects(vAccts);
            }

        /// <summary>Deletes an account from the collection.
        ///</summary>
        /// <param name="aAcct">The account to delete from the account collection.
        ///</param>
        public void DeleteAcct(Acct aAcct)
            {
            // Goes through Remove, so the account's persistent file is deleted as well.
            Remove(aAcct);
            }

        /// <summary>Calls the CheckAll method on each account's AcctStmt object to decide which statement entries should be checked.
        ///</summary>
        public void CheckAll()
            {
            foreach (Acct aAcct in this)
                {
                var aAcctStmt = aAcct.Stmt;
                if (aAcctStmt != null)
                    aAcctStmt.CheckAll();
                }
            }

        /// <summary>Gets a value that determines whether any account's statement will change their check state if CheckAll is called.
        ///</summary>
        public bool EnableCheckAll
            {
            get
                {
                foreach (Acct aAcct in this)
                    {
                    var aAcctStmt = aAcct.Stmt;
                    if (aAcctStmt != null)
                        if (aAcctStmt.EnableCheckAll)
                            return true;
                    }
                return false;
                }
            }

        /// <summary>Gets a list that can be used as a portfolio total.
        ///</summary>
        public AcctSummaryItems SummaryItems
            {
            get
                {
                var aItems = new AcctSummaryItems();

                // The totals are always shown in EUR, regardless of the account currencies.
                var sConvertToCurrency = "EUR";
                aItems.Add(new AcctSummaryItem(Model, null, AcctSummaryFlags.Bold, Txt.Get("Accts_SettledBalance"), DateTime.MinValue,
                    TotalBalance(sConvertToCurrency), sConvertToCurrency));
                aItems.Add(new AcctSummaryItem(Model, null, AcctSummaryFlags.None, Txt.Get("Accts_AvailableBalance"), DateTime.MinValue,
                    TotalAvailableBalance(sConvertToCurrency), sConvertToCurrency));

                return aItems;
                }
            }

        /// <summary>Checks whether all bank accounts' balances can be converted to the given currency.
        ///</summary>
        /// <param name="sCurrencyCode">The currency code to convert to. May not be null.
        ///</param>
        /// <returns>True if for all accounts in the collection, the exchange rate table has a conversion
        ///from the account's currency to the given currency.
        ///</returns>
        public bool CanConvertAllBalances(string sCurrencyCode)
            {
            var aExchangeRates = Model.ExchangeRates;

            foreach (Acct aAcct in this)
                {
                // Account types not listed here are skipped and do not block conversion. Hidden
                // and excluded accounts are still checked.
                switch (aAcct.AcctType)
                    {
                    case AcctTypes.Bank:
                    case AcctTypes.Cash:
                    case AcctTypes.CreditCard:
                    case AcctTypes.PayPal:
                        if (!aExchangeRates.CanConvert(aAcct.Currency, sCurrencyCode))
                            return false;
                        break;
                    case AcctTypes.Portfolio:
                        // Portfolio and asset accounts convert their holdings themselves, so their
                        // own currency is not checked here.
                        if (!aAcct.Portf.CanConvert(sCurrencyCode))
                            return false;
                        break;
                    case AcctTypes.Asset:
                        if (!aAcct.Assets.CanConvert(sCurrencyCode))
                            return false;
                        break;
                    }
                }

            return true;
            }

        /// <summary>Calculates the sum of all bank accounts' balances, converting the balances to the given currency.
        ///</summary>
        /// <param name="sCurrencyCode">The currency code the values are converted to.
        ///</param>
        /// <returns>The sum all accounts' balances converted to the given currency.
        ///</returns>
        /// <remarks>This function assumes a convertible currency.
        ///</remarks>
        public decimal TotalBalance(string sCurrencyCode)
            {
            decimal nTotal = 0;

            foreach (Acct aAcct in this)
                {
                // Accounts flagged ExcludeFromTotals are skipped. Hidden accounts without that
                // flag still count.
                if ((aAcct.Flags & AcctFlags.ExcludeFromTotals) == 0)
                    {
                    decimal nValue;

                    // A portfolio or asset account reports its value already converted to the
                    // target currency, so no further conversion is applied.
                    if (aAcct.Portf != null)
                        nValue = aAcct.Portf.GetTotalValueCurrent(sCurrencyCode);
                    else if (aAcct.Assets != null)
                        nValue = aAcct.Assets.TotalAmount(sCurrencyCode);
                    else
                        {
                        // The locally kept statement balance wins once it has a date. Otherwise
                        // the last online balance is used.
                        if (aAcct.Stmt != null && !aAcct.StmtBalanceDate.IsNull)
                            nValue = aAcct.StmtBalanceValue;
                        else
                            nValue = aAcct.OnlineBalanceValue;
                        // A zero balance skips conversion, so a missing exchange rate for an empty
                        // account does not matter.
                        if (nValue != 0 && aAcct.Currency != sCurrencyCode)
                            nValue = Model.ExchangeRates.Convert(aAcct.Currency, sCurrencyCode, nValue);
                        }

                    nTotal += nValue;
                    }
                }

            return nTotal;
            }

        /// <summary>Calculates the sum of all bank accounts' available balances, converting the balances to the given currency.
        ///</summary>
        /// <param name="sCurrencyCode">The currency code the values are converted to.
        ///</param>
        /// <returns>The sum all accounts' available balances, converted to the given currency.
        ///</returns>
        /// <remarks>This function assumes a convertible currency.
        ///</remarks>
        public decimal TotalAvailableBalance(string sCurrencyCode)
            {
            decimal nTotal = 0;

            foreach (Acct aAcct in this)
                {
                if ((aAcct.Flags & AcctFlags.ExcludeFromTotals) == 0)
                    {
                    var nValue = aAcct.AvailableBalance();
                    // Zero skips conversion here too. Portfolio and asset accounts are not
                    // special-cased, so whatever AvailableBalance returns for them is converted
                    // from the account currency.
                    if (nValue != 0 && aAcct.Currency != sCurrencyCode)
                        nValue = Model.ExchangeRates.Convert(aAcct.Currency, sCurrencyCode, nValue);

                    nTotal += nValue;
                    }
                }

            return nTotal;
            }

        /// <summary>Moves an account to a new index position in the collection.
        ///</summary>
        public void MoveAcct(Acct aAcct, int nNewIndex)
            {
            MoveObject(aAcct, nNewIndex);
            }

        /// <summary>Creates an account from persisted binary data and loads it into the collection.
        ///</summary>
        protected override bool OnReadBin(PersistBinData aBinData)
            {
            // Each persisted record becomes one account. Returning true lets reading continue with
            // the next record.
            var aAcct = new Acct(Model, aBinData);
            LoadObject(aAcct);
            return true;
            }

        internal void OnContentChanged(EventArgs aArgs)
            {
            // With no subscribers, nothing is raised.
            ContentChanged?.Invoke(this, aArgs);
            }
        }
}
