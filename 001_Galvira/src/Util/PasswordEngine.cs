using System;

namespace Galvira.Util
{
    /// <summary>
    /// Password strength.
    /// </summary>
    public enum PasswordRating
    {
        /// <summary>
        /// None is 0 and marks a password that has not been rated.
        /// </summary>
        None = 0,
        Weak,
        Medium,
        Strong,
        VeryStrong,
    }

    /// <summary>
    /// Character classes used to generate a password..
    /// </summary>
    [Flags]
    public enum PasswordCharClasses
    {
        /// <summary>
        /// The classes combine with OR; None selects no characters at all.
        /// </summary>
        None = 0,
        Digits = 1,
        Lower = 2,
        Upper = 4,
        Ascii = 8,
        Latin = 16,
    }

    /// <summary>
    /// Password generator modes.
    /// </summary>
    public enum PasswordMode
    {
        /// <summary>
        /// Digits is 0 and so the default mode.
        /// </summary>
        Digits = 0,
        Text,
        Random,
        Crazy,
    }
}
