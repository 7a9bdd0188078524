/*
 * Builds prepaid card load orders for a giro account and reads the bank's list of prepaid
 * providers. PrepaidProviders decodes the segment parameters in fixed groups of seven per provider
 * into FinPrepaidProvider objects. Build checks the phone number and amount, fills the order
 * segment, and attaches challenge and visualization data derived from the phone number, amount and
 * account.
 */
using System;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>Prepaid card load.</summary>
    /// <threadsafety static="true" instance="false"/>
    public class FinPrepaidLoadBuilder : FinOrderBuilder
    {
        /// <summary>Constructor.</summary>
        /// <param name="aContact">contact</param>
        /// <exception cref="ArgumentNullException">When <paramref name="aContact"/> is null.</exception>
        public FinPrepaidLoadBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            // Two versions, 1 and 2, of the same order segment are registered through Init.
            FinOrderSegmentInfo[] vOrderSegmentInfo =
            {
                new FinOrderSegmentInfo("HKPPD", "HIPPDS", 1, 300),
                new FinOrderSegmentInfo("HKPPD", "HIPPDS", 2, 300, true)
            };
            Init(vOrderSegmentInfo);
        }

        /// <summary>Prepaid providers.</summary>
        /// <value>array of available prepaid providers</value>
        /// <threadsafety static="false" instance="false"/>
        public FinPrepaidProvider[] PrepaidProviders
        {
            get
            {
                // Rounds up to whole groups of seven: 14 parameters give 2 providers and 15 give
                // 3, in which case the last provider reads parameter numbers beyond
                // ParameterCount.
                int nNoOfProviders = (ParameterCount + 6) / 7;
                FinPrepaidProvider[] vFinPrepaidProvider = new FinPrepaidProvider[nNoOfProviders];
                for (int i = 0; i < nNoOfProviders; i++)
                {
                    FinPrepaidProvider tFinPrepaidProvider = new FinPrepaidProvider();
                    // Provider i starts at parameter 1 + 7i, so provider i = 1 uses parameters 8
                    // to 14.
                    int nDEG = 1 + i * 7;
                    // The FinPrepaidProvider setters throw on a provider number outside 0-99, a
                    // name over 35 characters or an amount outside 0-999, so a bad bank parameter
                    // makes this getter throw.
                    tFinPrepaidProvider.ProviderNum = GetIntegerParameter(nDEG);
                    tFinPrepaidProvider.ProviderName = GetStringParameter(nDEG + 1);
                    tFinPrepaidProvider.ProductName = GetStringParameter(nDEG + 2);
                    tFinPrepaidProvider.ArbitraryAmountAllowed = GetBoolParameter(nDEG + 3);
                    tFinPrepaidProvider.MinLoadAmount = GetIntegerParameter(nDEG + 4);
                    tFinPrepaidProvider.MaxLoadAmount = GetIntegerParameter(nDEG + 5);
                    string sFixedLoadAmounts = GetStringParameter(nDEG + 6);
                    // A null or empty list leaves FixedLoadAmounts null. Otherwise "10;20;50"
                    // becomes {10, 20, 50}, and a non-numeric entry makes int.Parse throw.
                    if (sFixedLoadAmounts != null && sFixedLoadAmounts != "")
                    {
                        string[] vsFixedLoadAmounts = sFixedLoadAmounts.Split(';');
                        int[] vnFixedLoadAmounts = new int[vsFixedLoadAmounts.Length];
                        for (int j = 0; j < vnFixedLoadAmounts.Length; j++)
                        {
                            vnFixedLoadAmounts[j] = int.Parse(vsFixedLoadAmounts[j]);
                        }
                        tFinPrepaidProvider.FixedLoadAmounts = vnFixedLoadAmounts;
                    }
                    vFinPrepaidProvider[i] = tFinPrepaidProvider;
                }
                return vFinPrepaidProvider;
            }
        }

        /// <summary>Builds a FinTS order.</summary>
        /// <param name="aOrderAcct">ordering account</param>
        /// <param name="nProviderNum">provider number</param>
        /// <param name="sPhoneNumber">phone number</param>
        /// <param name="tLoadAmount">load amount</param>
        /// <returns>newly allocated FinTS order</returns>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aOrderAcct"/> is null.</exception>
        public FinOrder Build(FinAcct aOrderAcct, int nProviderNum, string sPhoneNumber, SwiftAmt tLoadAmount)
        {
            if (sPhoneNumber == null)
            {
                throw new ArgumentNullException();
            }
            // The phone number must be 1 to 35 characters long and pass FinUtil.IsDigits, and both
            // checks run before BuildOrderSegment.
            if (sPhoneNumber == "" || !FinUtil.IsDigits(sPhoneNumber) || sPhoneNumber.Length > 35)
            {
                throw new ArgumentException();
            }
            // The load amount must be greater than 0 and at most 999.
            if (tLoadAmount.Value <= 0M || tLoadAmount.Value > 999M)
            {
                throw new ArgumentOutOfRangeException();
            }

            FinSegment aOrderSegment = BuildOrderSegment(aOrderAcct);
            // Element 3 holds the provider number and element 4 the phone number. Element 5 holds
            // the amount value in group 1 and the currency in group 2.
            aOrderSegment.SetIntegerElement(3, 1, nProviderNum);
            aOrderSegment.SetStringElement(4, 1, sPhoneNumber);
            aOrderSegment.SetDecimalElement(5, 1, tLoadAmount.Value);
            aOrderSegment.SetStringElement(5, 2, tLoadAmount.Currency);
            FinOrder aFinOrder = new FinOrder(aOrderSegment, "FinOrder");
            aFinOrder.OrderAcct = aOrderAcct;
            aFinOrder.OrderAmount = tLoadAmount;
            aFinOrder.OrderChallengeClass = 41;
            System.Text.StringBuilder aStringBuilder = new System.Text.StringBuilder(12);
            // Keeps only the characters '0' to '9' and stops after 12, so "123456789012345" gives
            // the challenge parameter "123456789012".
            for (int i = 0; i < sPhoneNumber.Length && aStringBuilder.Length < 12; i++)
            {
                char c = sPhoneNumber[i];
                if (c >= '0' && c <= '9')
                {
                    aStringBuilder.Append(c);
                }
            }
            string sChallengeParameter = aStringBuilder.ToString();
            aFinOrder.OrderChallengeParameter = sChallengeParameter;
            aFinOrder.OrderVisualizationClass = 65;
            // Visualization parameters are added in this order: amount, bank code, account number,
            // challenge parameter.
            aFinOrder.AddOrderVisualizationParameter(new FinDataElement(tLoadAmount.Value));
            aFinOrder.AddOrderVisualizationParameter(new FinDataElement(aOrderAcct.BankCode));
            aFinOrder.AddOrderVisualizationParameter(new FinDataElement(aOrderAcct.AcctNo));
            aFinOrder.AddOrderVisualizationParameter(new FinDataElement(sChallengeParameter));
            return aFinOrder;
        }
    }
}
