using System.Reflection;
using System.Resources;

namespace Galvira.BluetoothHHD {
//##################################################################################################

internal sealed class Txt
{
	/// <summary>
	/// Looks up the "Galvira.BluetoothHHD.Text" resources embedded in this assembly.
	/// </summary>
	static ResourceManager      g_aTextResource;

	//----------------------------------------------------------------------------------------------
	// Txt:static
	// Sets up the class statically before first use

	static Txt()
	{
		Assembly aAssembly = Assembly.GetExecutingAssembly();
		g_aTextResource = new ResourceManager( "Galvira.BluetoothHHD.Text", aAssembly );
	}

	//----------------------------------------------------------------------------------------------
	// Txt:Get
	// Gets the resource string identified by sResName or sResName if not found

	public static string Get( string sResName )
	{
		// Null or empty names give null, not the name itself.
		if ( sResName == null || sResName == string.Empty ) return null;

		string sResText = (string)g_aTextResource.GetObject( sResName );
		// A missing resource gives back the key, so the caller always gets displayable text.
		if ( sResText == null ) return sResName;

		return sResText;
	}


	//----------------------------------------------------------------------------------------------
	// Txt:TryGet
	// Gets the resource string identified by sResName or null if not found

	public static string TryGet( string sResName )
	{
		if ( sResName == null || sResName == string.Empty ) return null;

		// Missing or non-string resources give null.
		return g_aTextResource.GetObject( sResName ) as string;
	}

	//----------------------------------------------------------------------------------------------
	// Txt:Format
	// Formats the resource string identified by sResName using string.Format, passing vaParams as
	// parameters

	public static string Format( string sResName, params object[] vaParams )
	{
		// Use the string.Format provided by .NET
		return string.Format( Txt.Get( sResName ), vaParams );
	}
}

}
