using System;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// RemittTool

	/// <summary>
	/// The ways to make a transfer that the app offers beside the SEPA transfer form; the
	/// payment menu's item of a tool is PaymtMenuItemType.REMITTBASE plus its value.
	/// </summary>
	public enum RemittTool
	{
		None = 0,
		Shiny = 1,
		Reclass = 2,
		InstPaymt = 3,
		QR = 4,
		Photo = 5,
		PrepaidLoad = 6,
		CustMsg = 7,
		Classic = 8,
		Swiss = 9,
		World = 10,
	}

	/////////////////////////////////////////////////////////////////////////
	// RemittToolName

	/// <summary>
	/// Caption, icon and key of a remittance tool in the menus.
	/// </summary>
	public static class RemittToolName
	{
		public static string GetCaption(RemittTool nTool)
		{
			return Txt.Get("RemittTool_" + nTool.ToString());
		}

		public static string GetIconName(RemittTool nTool)
		{
			return "Remitt" + nTool.ToString();
		}

		/// <summary>
		/// The tools have no key of their own in the menu.
		/// </summary>
		public static char GetKeyChar(RemittTool nTool)
		{
			return '\0';
		}
	}
}
