/*
 * Maps international remittance cost bearer values to and from their three-letter codes and to
 * localized descriptions. GetAllValues fixes the order SHA, OUR, BEN, and GetAllCodes and
 * GetAllDescriptions follow it. That keeps index i in every array on the same value, for example
 * index 0 being "SHA" and its text.
 */
using Galvira.Util;

namespace Galvira.FinModel
{

/// <summary>
/// Functions for converting the cost bearer for international remittances,
/// between the values used in FinTS, and human-readable strings.
/// </summary>
public static class IntRemittCostBearerConverter
{
	public static string ToCode(IntRemittCostBearer nCostBearer)
	{
		switch(nCostBearer)
		{
			case IntRemittCostBearer.OUR:	return "OUR";
			case IntRemittCostBearer.SHA:	return "SHA";
			case IntRemittCostBearer.BEN:	return "BEN";
			// Values other than the three listed, such as Null, give no code.
			default:						return null;
		}
	}

	public static IntRemittCostBearer FromCode(string sCostBearer)
	{
		switch(sCostBearer)
		{
			case "OUR":	return IntRemittCostBearer.OUR;	
			case "SHA": return IntRemittCostBearer.SHA;	
			case "BEN":	return IntRemittCostBearer.BEN;
			// Unknown or null codes map to IntRemittCostBearer.Null, so ToCode(FromCode(x)) is
			// null for them.
			default:	return IntRemittCostBearer.Null;
		}
	}

	public static string GetDescription(IntRemittCostBearer nCostBearer)
	{
		switch(nCostBearer)
		{
			case IntRemittCostBearer.OUR:   return Txt.Get("IntRemittCostBearer_OUR");
			case IntRemittCostBearer.SHA:   return Txt.Get("IntRemittCostBearer_SHA");
			case IntRemittCostBearer.BEN:   return Txt.Get("IntRemittCostBearer_BEN");
			default:						return null;
		}
	}

	public static IntRemittCostBearer[] GetAllValues()
	{
		return new IntRemittCostBearer[] {
			IntRemittCostBearer.SHA, IntRemittCostBearer.OUR, IntRemittCostBearer.BEN
		};
	}

	public static string[] GetAllCodes()
	{
		IntRemittCostBearer[] aValues = GetAllValues();
		string[] asCostBearers = new string[aValues.Length];

		for (int i = 0; i < aValues.Length; i++)
			asCostBearers[i] = ToCode(aValues[i]);

		return asCostBearers;
	}

	public static string[] GetAllDescriptions()
	{
		IntRemittCostBearer[] aValues = GetAllValues();
		string[] asCostBearers = new string[aValues.Length];

		for (int i = 0; i < aValues.Length; i++)
			asCostBearers[i] = GetDescription(aValues[i]);

		return asCostBearers;
	}
}
}
