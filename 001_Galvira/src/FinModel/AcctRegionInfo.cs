using Galvira.AppBase;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Galvira.FinModel {
    //
    // ========================================================= AcctRegionInfo ==========================================================================
    //

    /// <summary>Holds lists of countries and currencies.
    ///</summary>
    public class AcctRegionInfo
        {
        /// <summary>Default country code in ISO 3166 notation.
        ///</summary>
        /// <remarks>New accounts will be created for this country by default.
        ///</remarks>
        public const string DefaultCountryCode  = "DE";

        /// <summary>Default country name.
        ///</summary>
        public const string DefaultCountryName = "Deutschland";

        /// <summary>Default currency code in ISO 4217 notation.
        ///</summary>
        /// <remarks>New accounts will be created with this currency by default.
        ///</remarks>
        public const string DefaultCurrencyCode = "EUR";

        /// <summary>Default currency symbol.
        ///</summary>
        public const string DefaultCurrencySymbol = "€";

        /// <summary>Default currency name.
        ///</summary>
        public const string DefaultCurrencyName = "Euro";

        /// <summary>Default number of currency decimals.
        ///</summary>
        public const int DefaultCurrencyDecimals = 2;

        //
        // =================================================================
        //

        private List<AcctCountryInfo> m_vCountryInfos = new List<AcctCountryInfo>(200);
        private AcctCountryInfo m_aDefaultCountry;

        private List<AcctCurrencyInfo> m_vCurrencyInfos = new List<AcctCurrencyInfo>(200);
        private AcctCurrencyInfo m_aDefaultCurrency;

        //
        // =================================================================
        //

        /// <summary>Creates a region.
        ///</summary>
        public AcctRegionInfo()
            {
            // Currencies load before countries, but nothing here cross-checks a country's currency
            // code against the currency list. If the table is missing or cannot be opened, a
            // single-entry list with the default currency is used.
            if (!_LoadCurrencyTable())
                _AddCurrency(new AcctCurrencyInfo(DefaultCurrencyCode, DefaultCurrencySymbol, DefaultCurrencyName, DefaultCurrencyDecimals, AcctCurrencyTypes.Active));

            // If the country table is missing, only the default country is added. A table that
            // loads but lacks "DE" leaves the default country null.
            if (!_LoadCountryTable())
                _AddCountry(new AcctCountryInfo(DefaultCountryCode, DefaultCountryName, DefaultCurrencyCode));

            // These lookups run after both tables are loaded. DefaultCountry and DefaultCurrency
            // are null when the loaded tables lack "DE" or "EUR".
            m_aDefaultCountry = FindCountry(DefaultCountryCode);
            m_aDefaultCurrency = FindCurrency(DefaultCurrencyCode);
            }

        /// <summary>Returns the default country.
        ///</summary>
        public AcctCountryInfo DefaultCountry
            {
            get => m_aDefaultCountry;
            }

        /// <summary>Returns the default currency.
        ///</summary>
        public AcctCurrencyInfo DefaultCurrency
            {
            get => m_aDefaultCurrency;
            }

        /// <summary>Finds country info by country code.
        ///</summary>
        /// <param name="sCountryCode">The country code in ISO 3166 format. May not be null.
        ///</param>
        /// <returns>An AcctCountryInfo object for the given country code, or null.
        ///</returns>
        public AcctCountryInfo FindCountry(string sCountryCode)
            {
            // The throwaway entry only carries the code so that BinarySearch can compare it
            // against the list's default ordering. The list must stay in the order that
            // _AddCountry builds.
            var aDummy = new AcctCountryInfo(sCountryCode);

            // When the table holds duplicate entries, BinarySearch may return any one of the equal
            // entries.
            int nn = m_vCountryInfos.BinarySearch(aDummy);
            if (nn >= 0)
                return m_vCountryInfos[nn];
            else
                return null;
            }

        /// <summary>Finds currency info by currency code.
        ///</summary>
        /// <param name="sCurrencyCode">The currency code in ISO 4217 format. May not be null.
        ///</param>
        /// <returns>An AcctCurrencyInfo object for the given currency code, or null.
        ///</returns>
        public AcctCurrencyInfo FindCurrency(string sCurrencyCode)
            {
            // The probe entry holds only the code and uses the same ordering that _AddCurrency
            // keeps.
            var aDummy = new AcctCurrencyInfo(sCurrencyCode);

            int nn = m_vCurrencyInfos.BinarySearch(aDummy);
            if (nn >= 0)
                return m_vCurrencyInfos[nn];
            else
                return null;
            }

        /// <summary>Returns a copy of the list of countries.
        ///</summary>
        /// <remarks>The entries are sorted alphabetically by country name.
        ///</remarks>
        public AcctCountryInfo[] GetCountries()
            {
            // Sorting works on a copy, so the code-ordered list that the binary searches rely on
            // stays intact.
            var avCountries = m_vCountryInfos.ToArray();
            Array.Sort(avCountries, 0, avCountries.Length, new DisplayNameComparer());
            return avCountries;
            }

        /// <summary>Returns a copy of the list of currencies.
        ///</summary>
        /// <remarks>The entries are sorted alphabetically by currency name.
        ///</remarks>
        public AcctCurrencyInfo[] GetCurrencies(AcctCurrencyTypes nTypes)
            {
            AcctCurrencyInfo[] avCurrencies;

            // The filter is a bit mask. A currency is returned when any of its type bits overlap
            // nTypes. A zero mask other than All returns an empty array.
            if (nTypes == AcctCurrencyTypes.All)
                avCurrencies = m_vCurrencyInfos.ToArray();
            else
                {
                var vMatching = new List<AcctCurrencyInfo>(m_vCurrencyInfos.Count);
                foreach (var item in m_vCurrencyInfos)
                    if ((item.CurrencyType & nTypes) != 0)
                        vMatching.Add(item);
                avCurrencies = vMatching.ToArray();
                }

            Array.Sort(avCurrencies, 0, avCurrencies.Length, new DisplayNameComparer());
            return avCurrencies;
            }

        /// <summary>Gets a currency symbol.
        ///</summary>
        /// <param name="sCurrencyCode">The currency code in ISO 4217 format.
        ///</param>
        /// <returns>The currency symbol for the given currency code. If no symbol was found, the currency code itself is returned.
        ///</returns>
        /// <remarks>This function does not use any operating system culture information. All data available for currency information
        /// is in AcctCurrencyInfo objects loaded by the RegionInfo object.
        ///</remarks>
        public string GetCurrencySymbol(string sCurrencyCode)
            {
            var aCurrencyInfo = FindCurrency(sCurrencyCode);
            // Unknown codes fall back to the code itself, so callers always get a displayable
            // string for a non-null code.
            if (aCurrencyInfo != null)
                return aCurrencyInfo.SymbolOrCode;
            else
                return sCurrencyCode;
            }

        /// <summary>Gets a currency's number of decimals.
        ///</summary>
        /// <param name="sCurrencyCode">The currency code in ISO 4217 format.
        ///</param>
        /// <returns>The number of decimals that should be used when displaying money amounts of this currency.
        ///</returns>
        /// <remarks>This function does not use any operating system culture information. All data available for currency information
        /// is in AcctCurrencyInfo objects loaded by the RegionInfo object.
        ///</remarks>
        public int GetCurrencyDecimals(string sCurrencyCode)
            {
            var aCurrencyInfo = FindCurrency(sCurrencyCode);
            // Unknown codes get the default of 2 decimals rather than an error.
            if (aCurrencyInfo != null)
                return aCurrencyInfo.Decimals;
            else
                return DefaultCurrencyDecimals;
            }

        //
        // =================================================================
        //

        /// <summary>Reads a list of country codes, country names and currency codes from an embedded data file.
        ///</summary>
        /// <remarks>The data file is a text file with one country entry per line, where fields are tab-delimited.
        ///The encoding in the file is UTF-16BE.
        ///The file may be terminated by a newline at its end. There must be no empty lines.
        /// <para>The first field is the two-letter ISO country code in upper case, e.g. "DE".</para>
        /// <para>The second field is the country name.</para>
        /// <para>The third field is the ISO 4217 code of the country's currency.</para>
        ///</remarks>
        private bool _LoadCountryTable()        // if false, default data is used
            {
            // A null stream means the asset is unavailable, and the caller then falls back to the
            // built-in default entry.
            var aDataStream = App.Singleton.OpenAsset("CountryTable.txt");
            if (aDataStream == null)
                return false;
            
            // An exception while reading propagates out of the constructor. The finally block
            // still closes the stream.
            try
                {
                var aReader = new StreamReader(aDataStream, Encoding.BigEndianUnicode);

                for (; ; )
                    {
                    var sLine = aReader.ReadLine();
                    if (sLine == null) break;

                    var rvct = sLine.Split('\x09');
                    // A line with fewer than three tab-separated fields, such as an empty line,
                    // stops reading. All later lines are ignored, yet the method still reports
                    // success.
                    if (rvct.Length < 3)
                        break;
                    var sCountryCode = Model.Trim(rvct[0]);

                    var sCountryName = Model.Trim(rvct[1]);

                    var sCurrencyCode = Model.Trim(rvct[2]);

                    var aInfo = new AcctCountryInfo(sCountryCode, sCountryName, sCurrencyCode);
                    // Each entry is inserted at its sorted position, so the file itself does not
                    // need to be sorted.
                    _AddCountry(aInfo);
                    }

                aReader.Close();
                }
            finally
                {
                aDataStream.Close();
                }

            return true;
            }

        /// <summary>Reads a list of currency codes, currency names, currency symbols and decimals from an embedded data file.
        ///</summary>
        /// <remarks>The data file is a text file with one currency entry per line, where fields are tab-delimited.
        ///The encoding in the file is UTF-16BE.
        /// <para>The first field is the three-letter ISO 4217 currency code in upper case, e.g. "EUR", optionally followed by
        /// a marker character for historic, precious metal or virtual currencies.</para>
        /// <para>The second field is the currency name.</para>
        /// <para>The third field is the currency symbol.</para>
        /// <para>The optional fourth field is the number of decimals.</para>
        ///</remarks>
        private bool _LoadCurrencyTable()       // if false, sets default data
            {
            var aDataStream = App.Singleton.OpenAsset("CurrencyTable.txt");
            if (aDataStream == null)
                return false;
            
            try
                {
                var aReader = new StreamReader(aDataStream, Encoding.BigEndianUnicode);

                for (; ; )
                    {
                    var sLine = aReader.ReadLine();
                    if (sLine == null)
                        break;

                    var rvct = sLine.Split('\x09');
                    // As with countries, the first short or empty line ends the table, and the
                    // remaining lines are dropped.
                    if (rvct.Length < 3)
                        break;
                    var sCurrencyCode = Model.Trim(rvct[0]);

                    var sCurrencyName = Model.Trim(rvct[1]);

                    var sCurrencySymbol = Model.Trim(rvct[2]);

                    var nDecimals = DefaultCurrencyDecimals;
                    var nCurrencyType = AcctCurrencyTypes.Active;
                    // A four-character code carries a type marker in its last character. The
                    // marker is always cut off. An unrecognized marker leaves the type Active. For
                    // example, a code ending in '°' becomes the three-letter code with type
                    // Historic.
                    if (sCurrencyCode.Length == 4)
                        {
                        switch (sCurrencyCode[3])
                            {
                            case '°': nCurrencyType = AcctCurrencyTypes.Historic; break;
                            case '²': nCurrencyType = AcctCurrencyTypes.PreciousMetal; break;
                            case '³': nCurrencyType = AcctCurrencyTypes.Virtual; break;
                            }
                        sCurrencyCode = sCurrencyCode.Substring(0, 3);
                        }
                    // The decimals column is optional. Without it, the default of 2 applies.
                    if (rvct.Length >= 4)
                        {
                        var sDecimals = Model.Trim(rvct[3]);
                        // TryParse sets nDecimals to 0 when the text is not a number. A
                        // non-numeric field therefore yields 0 decimals, not 2.
                        if (sDecimals != null)
                            Int32.TryParse(sDecimals, out nDecimals);
                        }

                    var aInfo = new AcctCurrencyInfo(sCurrencyCode, sCurrencySymbol, sCurrencyName, nDecimals, nCurrencyType);
                    _AddCurrency(aInfo);
                    }

                aReader.Close();
                }
            finally
                {
                aDataStream.Close();
                }

            return true;
            }

        /// <summary>
        /// Orders entries case-insensitively by their ToString text, which serves as the display
        /// name. Null entries sort first.
        /// </summary>
        private class DisplayNameComparer : System.Collections.IComparer
            {

            int System.Collections.IComparer.Compare(object x, object y)
                {
                if (x == null)
                    {
                    if (y != null)
                        return -1;
                    return 0;
                    }
                else
                    {
                    if (y == null)
                        return 1;
                    }

                return String.Compare(x.ToString(), y.ToString(), true);
                }
            }

        private void _AddCountry(AcctCountryInfo aCountryInfo)
            {
            // A duplicate is not rejected. It is inserted next to the existing equal entry, so the
            // list keeps both.
            int i = m_vCountryInfos.BinarySearch(aCountryInfo);
            if (i < 0)
                {
                // The complement of a negative BinarySearch result is the insertion index that
                // keeps the list sorted.
                i = ~i;
                }
            m_vCountryInfos.Insert(i, aCountryInfo);
            }

        private void _AddCurrency(AcctCurrencyInfo aCurrencyInfo)
            {
            // The same sorted insertion is used as for countries. Duplicates are kept.
            int i = m_vCurrencyInfos.BinarySearch(aCurrencyInfo);
            if (i < 0)
                {
                i = ~i;
                }
            m_vCurrencyInfos.Insert(i, aCurrencyInfo);
            }
        }
}
