/*
 * Holds fixed wallet constants: a file suffix, a default wallet name and a type identifier.
 */
using System;

using Galvira.AppBase;


namespace Galvira
{
    internal static class OEM
    {
        public const string WALLETSUFFIX = ".sub";
        public const string WALLETDEFAULTNAME = "Konten";

        public static readonly Guid WALLETTYPEGUID = new Guid("6ab4f284-82a0-46fd-83f4-438632912ba7");
    }
}
