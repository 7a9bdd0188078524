using System;

namespace Galvira.EBICS
{
	/// <summary>
	/// The authorisation a user has for orders (EBICS signature classes E, A, B, T).
	/// </summary>
	public enum EbicsAuthorisationLevel
	{
		Blank = 0,
		/// <summary>Single signature (E).</summary>
		Verfueger = 1,
		/// <summary>First signature (A).</summary>
		Autorisationsmanager = 2,
		/// <summary>Second signature (B).</summary>
		Serviceleister = 3,
		/// <summary>Transport signature only (T).</summary>
		Einreicher_Verweigert = 4
	}

	/// <summary>
	/// An authorisation level with its description, for selection lists.
	/// </summary>
	public sealed class EbicsAuthorisationLevelInfo
	{
		private EbicsAuthorisationLevelInfo(EbicsAuthorisationLevel nLevel, string sDescription)
		{
			AuthorisationLevel = nLevel;
			Description = sDescription;
		}

		public EbicsAuthorisationLevel AuthorisationLevel { get; }

		public string Description { get; }

		public static EbicsAuthorisationLevelInfo[] GetAll()
		{
			return new EbicsAuthorisationLevelInfo[] {
				new EbicsAuthorisationLevelInfo(EbicsAuthorisationLevel.Verfueger, "Einzelunterschrift (E)"),
				new EbicsAuthorisationLevelInfo(EbicsAuthorisationLevel.Autorisationsmanager, "Erstunterschrift (A)"),
				new EbicsAuthorisationLevelInfo(EbicsAuthorisationLevel.Serviceleister, "Zweitunterschrift (B)"),
				new EbicsAuthorisationLevelInfo(EbicsAuthorisationLevel.Einreicher_Verweigert, "Transportunterschrift (T)")
			};
		}

		public override string ToString()
		{
			return Description;
		}
	}
}
