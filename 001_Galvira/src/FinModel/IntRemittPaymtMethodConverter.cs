/*
 * Supplies localized descriptions for international remittance payment method codes and
 * instruction codes, looked up through Txt. Each GetAllDescriptions builds its array from
 * GetAllCodes, so positions line up with the codes.
 */
using Galvira.Util;

namespace Galvira.FinModel
{
/// <summary>
/// Functions for describing the payment method codes of international remittances.
/// </summary>
public static class IntRemittPaymtMethodConverter
{
	public static string GetDescription(string sIntRemittMethod)	
	{
		switch(sIntRemittMethod)
		{
			case "10":	return Txt.Get("IntRemittPaymtMethod_10");
			case "11":	return Txt.Get("IntRemittPaymtMethod_11");
			case "13":	return Txt.Get("IntRemittPaymtMethod_13");
			case "15":	return Txt.Get("IntRemittPaymtMethod_15");
			// Any code not listed, including "00" and null, gets the "00" description.
			default:	return Txt.Get("IntRemittPaymtMethod_00");
		}
	}

	public static string[] GetAllCodes()
	{
		return new string[] { "00", "10", "11", "13", "15" };
	}

	public static string[] GetAllDescriptions()
	{
		string[] sMethods = GetAllCodes();
		string[] asDescriptions = new string[sMethods.Length];

		for (int i = 0; i < sMethods.Length; i++)
			asDescriptions[i] = GetDescription(sMethods[i]);

		return asDescriptions;
	}
}

/// <summary>
/// Functions for describing the instruction codes (DTAZV "Weisungsschlüssel") of
/// international remittances.
/// </summary>
public static class IntRemittInstructionCodeConverter
{
	public static string GetDescription(string sCode)
	{
		// The text key is built from the code itself, so a null code reads as "00", and any other
		// string forms its own key.
		return Txt.Get("IntRemittInstructionCode_" + (sCode ?? "00"));
	}

	public static string[] GetAllCodes()
	{
		return new string[] { "00", "02", "04", "09", "10", "11", "12", "13" };
	}

	public static string[] GetAllDescriptions()
	{
		string[] vsCodes = GetAllCodes();
		string[] vsDescriptions = new string[vsCodes.Length];
		for (int i = 0; i < vsCodes.Length; i++)
			vsDescriptions[i] = GetDescription(vsCodes[i]);
		return vsDescriptions;
	}
}
}
