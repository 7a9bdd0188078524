using System;
using System.Collections.Generic;

namespace Galvira.EBICS
{
	/// <summary>
	/// The EBICS protocol versions: schema H003 is EBICS 2.4, H004 is 2.5, H005 is 3.0.
	/// </summary>
	public enum EbicsVersion
	{
		Undefined = 0,
		H003 = 3,
		H004 = 4,
		H005 = 5,
		V25 = H004
	}

	/// <summary>
	/// The names of the versions as the schemas name them ("H004"), and their descriptions.
	/// </summary>
	public static class EbicsVersionConverter
	{
		public static string ToString(EbicsVersion nVersion)
		{
			return (nVersion == EbicsVersion.Undefined) ? null : "H00" + (int)nVersion;
		}

		/// <summary>
		/// Undefined for a name that is not one of the versions.
		/// </summary>
		public static EbicsVersion FromString(string sVersion)
		{
			foreach (EbicsVersion nVersion in GetAllVersions())
				if (ToString(nVersion) == sVersion)
					return nVersion;
			return EbicsVersion.Undefined;
		}

		public static EbicsVersion[] GetAllVersions()
		{
			return new EbicsVersion[] { EbicsVersion.H003, EbicsVersion.H004, EbicsVersion.H005 };
		}

		public static string GetDescription(EbicsVersion nVersion)
		{
			switch (nVersion)
			{
				case EbicsVersion.H003: return "EBICS 2.4";
				case EbicsVersion.H004: return "EBICS 2.5";
				case EbicsVersion.H005: return "EBICS 3.0";
			}
			return null;
		}
	}

	/// <summary>
	/// A version a host offers (HEV), by its schema.
	/// </summary>
	public sealed class EbicsVersionInfo : IComparable
	{
		public EbicsVersionInfo(EbicsVersion nProtocolVersion)
		{
			ProtocolVersion = nProtocolVersion;
		}

		public EbicsVersion ProtocolVersion { get; }

		public int CompareTo(object aOther)
		{
			return ProtocolVersion.CompareTo(((EbicsVersionInfo)aOther).ProtocolVersion);
		}

		public override string ToString()
		{
			return EbicsVersionConverter.ToString(ProtocolVersion);
		}
	}
}
