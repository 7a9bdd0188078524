using System;

namespace Galvira.EBICS
{
	/// <summary>
	/// A medium that holds the keys of a contact's user; the contact adopts its keys
	/// (EbicsContact.AdoptSecurityMedium), and Release forgets the keys in memory.
	/// </summary>
	public abstract class EbicsSecurityMedium
	{
		public abstract EbicsSecurityMediumType MediumType { get; }

		/// <summary>
		/// The keys while the medium is open, else null.
		/// </summary>
		public EbicsUserKeys Keys { get; protected set; }

		public string Password { get; protected set; }

		public void Release()
		{
			Keys = null;
			Password = null;
		}
	}

	/// <summary>
	/// No medium of its own: the keys are made here and kept with the contact, protected by a
	/// password.
	/// </summary>
	public sealed class EbicsSecurityMediumVoid : EbicsSecurityMedium
	{
		public EbicsSecurityMediumVoid(EbicsContact aContact)
		{
		}

		public override EbicsSecurityMediumType MediumType
		{
			get { return EbicsSecurityMediumType.Void; }
		}

		/// <summary>
		/// Makes new keys, to be protected by sPassword ("" for none). A void medium has no path:
		/// sPath is not used.
		/// </summary>
		public void Create(string sPath, string sPassword)
		{
			Keys = EbicsUserKeys.Create();
			Password = sPassword ?? String.Empty;
		}
	}
}
