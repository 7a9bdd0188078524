/*
 * Declares the types the online banking layer shares with its user interface: flags describing a
 * credential prompt, docket icons, an overall result code, and form interfaces. Through these
 * forms the layer asks for credentials, a TAN medium or a TAN procedure, and shows or hides a
 * secure authentication prompt.
 */
using System;

namespace Galvira.FinTS.Online
{
	/// <summary>
	/// Input bits (0x10 to 0x80) and secret bits (0x100 to 0x800) form parallel groups, each with a
	/// mask and a numeric variant.
	/// </summary>
	[Flags]
	public enum FinCredentialFlags
	{
		None                 = 0x0000,
		RepeatInput          = 0x0001,
		SaveOption           = 0x0002,
		SaveOptionChecked    = 0x0004,
		Input                = 0x0010,
		InputMask            = 0x0040,
		InputNumeric         = 0x0080,
		Secret               = 0x0100,
		SecretMask           = 0x0400,
		SecretNumeric        = 0x0800
	} // flags


	public enum FinDocketIcon
	{
		None      = -2,
		SendRecv  = -1,
		Success   = 0,
		Info      = 1,
		Error     = 2,
		Fatal     = 3
	} // enum


	public enum FinOnlineBankingResult
	{
		Success          = 0,
		Cancelled        = 1,
		Failed           = 2
	} // enum


	public interface IFinCredentialForm
	{
		bool GetCredential (FinContact aContact, FinCredential aCredential);
		void ShowPromptAuthenticateSecure (FinContact aContact, String sPrompt);
		void HidePromptAuthenticateSecure (FinContact aContact, FinAuthenticateResult nResult);
	} // iface


	public interface IFinDocket
	{
		void  Append (FinDocketIcon nIcon, String sText);
	} // iface


	public interface IFinTanMediaForm
	{
		FinTanMedia  GetTanMedia  (FinContact aContact, FinTanMedia[] vTanMedias);
	}


	public interface IFinTanProcForm
	{
		FinTanProcInfo  GetTanProc  (FinContact aContact, FinTanProcInfo[] vTanProcs);
	}
}
