using Galvira.Util;

namespace Galvira.FinModel
{
/// <summary>
/// Functions for describing the payment method codes of international remittances.
/// </summary>
public static class IntRemittPaymtMethodConverter
{
	/// <summary>
	/// Any code not listed, including "00" and null, gets the "00" text.
	/// </summary>
	public static string GetDescription(string sIntRemittMethod)	
	{
		switch(sIntRemittMethod)
		{
			case "10":	return Txt.Get("IntRemittPaymtMethod_10");
			case "11":	return Txt.Get("IntRemittPaymtMethod_11");
			case "13":	return Txt.Get("IntRemittPaymtMethod_13");
			case "15":	return Txt.Get("IntRemittPaymtMethod_15");
			default:	return Txt.Get("IntRemittPaymtMethod_00");
		}
	}

	public static string[] GetAllCodes()
	{
		// Every code here has a description, and the array order matches GetAllDescriptions.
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
}
