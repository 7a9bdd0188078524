using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// PaymtSchemaField capitalization option.
    /// </summary>
    [Serializable]
    public enum PaymtSchemaFieldTrim
    {
        NoTrim = 0,
        Squeeze,
        NonZero,
    }

    [Serializable]
    public enum PaymtSchemaFieldCase
    {
        /// <summary>
        /// No format.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Upper case.
        /// </summary>
        UpperCase,

        /// <summary>
        /// Lower case.
        /// </summary>
        LowerCase,

        /// <summary>
        /// Title case..
        /// </summary>
        TitleCase,

        /// <summary>
        /// Sentence case.
        /// </summary>
        SentenceCase,

        /// <summary>
        /// Monospace.
        /// </summary>
        Monospace = 1 << 8,
    }

    /// <summary>
    /// How a payment affects the account: a one-off or standing expense or income, or an entry
    /// taken from a bank statement.
    /// </summary>
    public enum PaymtType
    {
        None,
        Expense,
        Income,
        StandingExpense,
        StandingIncome,
        StatementEntry,
        // What the searches ask for: every kind of payment.
        Transaction = None, Standard = None,
    }
}
