using System;
using System.Collections.Generic;
using System.IO;

using PdfSharp.Fonts;
using PdfSharp.WPFonts;

namespace Galvira.Printing
{
	/// <summary>
	/// Font resolver for PDFsharp, which finds no fonts by itself on Linux: the DejaVu fonts when
	/// the machine has them, else the Segoe WP fonts that PDFsharp ships in its package.
	/// </summary>
	internal sealed class ReportFontResolver : IFontResolver
	{
		private const string PACKAGEFONT = "SegoeWP";
		private static readonly string[] g_vsFontDirs = { "/usr/share/fonts", "/usr/local/share/fonts" };
		private static readonly Dictionary<string, string> g_vFontFiles = new Dictionary<string, string>();

		internal static void Register()
		{
			if (GlobalFontSettings.FontResolver == null)
				GlobalFontSettings.FontResolver = new ReportFontResolver();
		}

		public FontResolverInfo ResolveTypeface(string sFamilyName, bool fBold, bool fItalic)
		{
			string sFile = sFamilyName + (fBold ? "-Bold" : "") + ".ttf";
			string sPath = _FindFontFile(sFile);
			if (sPath != null)
				return (new FontResolverInfo(sPath));
			return (new FontResolverInfo(fBold ? PACKAGEFONT + "Bold" : PACKAGEFONT));
		}

		public byte[] GetFont(string sFaceName)
		{
			if (sFaceName == PACKAGEFONT)
				return (FontDataHelper.SegoeWP);
			if (sFaceName == PACKAGEFONT + "Bold")
				return (FontDataHelper.SegoeWPBold);
			return (File.ReadAllBytes(sFaceName));
		}

		private static string _FindFontFile(string sFile)
		{
			lock (g_vFontFiles)
			{
				if (!g_vFontFiles.TryGetValue(sFile, out string sPath))
				{
					foreach (string sDir in g_vsFontDirs)
					{
						if (sPath == null && Directory.Exists(sDir))
						{
							foreach (string s in Directory.EnumerateFiles(sDir, sFile, SearchOption.AllDirectories))
							{
								sPath = s;
								break;
							}
						}
					}
					g_vFontFiles[sFile] = sPath;
				}
				return (sPath);
			}
		}
	}
}
