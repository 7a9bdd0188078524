using System;

namespace Galvira.FinTS
{
    /// <summary>Prepaid provider.</summary>
    /// <threadsafety static="true" instance="false"/>
    public class FinPrepaidProvider
    {
        private int m_nProviderNum;
        private string m_sProviderName;
        private string m_sProductName;
        private bool m_fArbitraryAmountAllowed;
        private int m_nMinLoadAmount;
        private int m_nMaxLoadAmount;
        private int[] m_vnFixedLoadAmounts;

        /// <summary>Provider number (0-99).</summary>
        /// <value>provider number</value>
        /// <exception cref="System.ArgumentOutOfRangeException">When <paramref name="value"/> is out of range 0-99.</exception>
        public int ProviderNum
        {
            get
            {
                return m_nProviderNum;
            }
            set
            {
                // Provider numbers are limited to two digits, 0 to 99.
                if ((value < 0) || (value > 99))
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nProviderNum = value;
            }
        }

        /// <summary>Provider name.</summary>
        /// <value>provider name</value>
        /// <exception cref="System.ArgumentException">When <paramref name="value"/> is invalid.</exception>
        public string ProviderName
        {
            get
            {
                return m_sProviderName;
            }
            set
            {
                // Names may be null, or up to 35 characters long.
                if (value != null && value.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sProviderName = value;
            }
        }

        /// <summary>Product name.</summary>
        /// <value>product name</value>
        /// <exception cref="System.ArgumentException">When <paramref name="value"/> is invalid.</exception>
        public string ProductName
        {
            get
            {
                return m_sProductName;
            }
            set
            {
                if (value != null && value.Length > 35)
                {
                    throw new ArgumentException();
                }
                m_sProductName = value;
            }
        }

        /// <summary>Whether an arbitrary amount between <see cref="MinLoadAmount"/>
        /// and <see cref="MaxLoadAmount"/> is allowed.</summary>
        /// <value>Whether arbitrary amount is allowed</value>
        public bool ArbitraryAmountAllowed
        {
            get
            {
                return m_fArbitraryAmountAllowed;
            }
            set
            {
                m_fArbitraryAmountAllowed = value;
            }
        }

        /// <summary>Minimum load amount.</summary>
        /// <value>minimum load amount</value>
        /// <exception cref="System.ArgumentOutOfRangeException">When <paramref name="value"/> is out of range.</exception>
        public int MinLoadAmount
        {
            get
            {
                return m_nMinLoadAmount;
            }
            set
            {
                // Amounts are whole units from 0 to 999. Nothing checks that the minimum is not
                // above the maximum.
                if ((value < 0) || (value > 999))
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nMinLoadAmount = value;
            }
        }

        /// <summary>Maximum load amount.</summary>
        /// <value>maximum load amount</value>
        /// <exception cref="System.ArgumentOutOfRangeException">When <paramref name="value"/> is out of range.</exception>
        public int MaxLoadAmount
        {
            get
            {
                return m_nMaxLoadAmount;
            }
            set
            {
                if ((value < 0) || (value > 999))
                {
                    throw new ArgumentOutOfRangeException();
                }
                m_nMaxLoadAmount = value;
            }
        }

        /// <summary>Array of fixed load amounts.</summary>
        /// <value>array of fixed load amounts</value>
        /// <exception cref="System.ArgumentException">When any load amount in <paramref name="value"/> is out of range.</exception>
        public int[] FixedLoadAmounts
        {
            get
            {
                return m_vnFixedLoadAmounts;
            }
            set
            {
                // A null array is allowed and means there are no fixed amounts. It is kept by
                // reference, not copied.
                if (value != null)
                {
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (value[i] < 0 || value[i] > 999)
                        {
                            throw new ArgumentException();
                        }
                    }
                }
                m_vnFixedLoadAmounts = value;
            }
        }

        /// <summary>Returns a string that represents the current object.</summary>
        /// <returns>A string that represents the current object</returns>
        public override string ToString()
        {
            // Null names appear as empty text, for example ": name".
            return m_sProviderName + ": " + m_sProductName;
        }
    }
}
