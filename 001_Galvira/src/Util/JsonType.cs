using System;

namespace Galvira.Util
{
    /// <summary>
    /// Json data types.
    /// </summary>
    public enum JsonType
    {
        /// <summary>
        /// Explicit values keep each type's number fixed, with Null as the default.
        /// </summary>
        Null = 0,
        Object = 1,
        Array = 2,
        String = 3,
        Number = 4,
        Boolean = 5,
    }
}
