/*
 * Loads images by name from one resolution directory inside a read-only archive file in the
 * application folder, and caches them for reuse. The constructor selects and opens the archive and
 * then finds the directory named by the resolution, throwing if either step fails. GetImage checks
 * the cache and calls LoadImage on a miss, which hands the entry's stream to the subclass's
 * ReadImage. GetResolutionDPI scales a base density by the factor tied to the resolution name.
 */
using Galvira.AppBase;
using Galvira.SubFileSystem;
using System;
using System.Collections.Generic;
using System.IO;

namespace Galvira.BankingForms;

/// <summary>
/// Subclasses supply ReadImage to decode an entry stream into TImageType, and ResolutionDPI, which
/// can be built on GetResolutionDPI.
/// </summary>
public abstract class ImageLibrary<TImageType> where TImageType : class
{
	public const string FILENAME_CARDIMAGES = "BankingCardImages.bin";

	public const string FILENAME_CATEGORYIMAGES = "BankingCategoryImages.bin";

	public const string FILENAME_VIEWIMAGES = "BankingViewImages.bin";

	public const string FILENAME_PAYMTIMAGES = "BankingPaymtImages.bin";

	public const string FILENAME_PREFSIMAGES = "BankingPrefsImages.bin";

	public const string FILENAME_SECURITYIMAGES = "BankingSecurityImages.bin";

	public const string FILENAME_NOTIFICATIONIMAGES = "BankingNotificationImages.bin";

	public const string FILENAME_TOOLIMAGES = "BankingToolImages.bin";

	public const string RES_MDPI = "mdpi";

	public const string RES_HDPI = "hdpi";

	public const string RES_XHDPI = "xhdpi";

	public const string RES_XXHDPI = "xxhdpi";

	private const int MAXIMAGEBYTES = 20000;

	private SubFile m_aCardImagesFile;

	private SubDir m_aResolutionDir;

	private string m_sResolutionName;

	private Dictionary<string, TImageType> m_aImageCache;

	public abstract TImageType ReadImage(Stream aStream);

	public ImageLibrary(string sFileName, string sResolutionName)
	{
		string text = Path.Combine(App.Singleton.AppPath, sFileName);
		m_aCardImagesFile = new SubFile();
		SubFileResult val = m_aCardImagesFile.Select(text, isReadOnly: true);
		// Any result other than the default SubFileResult value is treated as failure.
		if (val != default(SubFileResult))
		{
			throw new Exception("ImageLibrary " + sFileName + " not found!");
		}
		m_aCardImagesFile.Open("");
		if (val != default(SubFileResult))
		{
			throw new Exception("ImageLibrary " + sFileName + " could not be opened!");
		}
		m_sResolutionName = sResolutionName;
		// Passing create: false means a missing resolution directory yields null instead of being
		// created, so the constructor throws.
		m_aResolutionDir = m_aCardImagesFile.RootDir.OpenDirectory(sResolutionName, create: false);
		if (m_aResolutionDir == null)
		{
			throw new Exception("Image resolution " + sResolutionName + " not found!");
		}
		m_aImageCache = new Dictionary<string, TImageType>();
	}

	public void Close()
	{
		// Repeated calls do nothing once the file has been disposed and cleared.
		if (m_aCardImagesFile != null)
		{
			m_aCardImagesFile.Dispose();
			m_aCardImagesFile = null;
		}
	}

	public TImageType GetImage(string sImageName)
	{
		TImageType result = null;
		// A null or empty name returns null and touches neither the cache nor the archive.
		if (!string.IsNullOrEmpty(sImageName) && !m_aImageCache.TryGetValue(sImageName, out result))
		{
			result = LoadImage(sImageName);
			// Failed loads are not cached, so a later call for the same name reads the archive
			// again.
			if (result != null)
			{
				m_aImageCache.Add(sImageName, result);
			}
		}
		return result;
	}

	/// <summary>
	/// Bypasses the cache, so each call decodes a new object even if GetImage already holds one for
	/// that name.
	/// </summary>
	public TImageType LoadImage(string sImageName)
	{
		TImageType val = null;
		Stream stream = m_aResolutionDir.OpenRead(sImageName);
		if (stream != null)
		{
			val = ReadImage(stream);
			stream.Dispose();
		}
		return val;
	}

	/// <summary>
	/// The names of the images the archive holds for its resolution.
	/// </summary>
	public string[] GetImageNames()
	{
		List<string> vsNames = new List<string>();
		foreach (SubDirEntry aEntry in m_aResolutionDir.GetEntries())
		{
			vsNames.Add(aEntry.Name);
		}
		return vsNames.ToArray();
	}

	public abstract int ResolutionDPI { get; }

	protected string ResolutionName => m_sResolutionName;

	protected int GetResolutionDPI(int nBaseDPI)
	{
		switch (m_sResolutionName)
		{
		case "ldpi":
			// The multiply comes before the divide, so integer division truncates only the final
			// value: a base of 160 gives 120 here, 240 for hdpi, and 213 for tvdpi.
			return nBaseDPI * 3 / 4;
		case "mdpi":
			return nBaseDPI;
		case "hdpi":
			return nBaseDPI * 3 / 2;
		case "xhdpi":
			return nBaseDPI * 2;
		case "xxhdpi":
			return nBaseDPI * 3;
		case "xxxhdpi":
			return nBaseDPI * 4;
		case "tvdpi":
			return nBaseDPI * 4 / 3;
		default:
			// Unrecognized resolution names fall back to the base density unscaled.
			return nBaseDPI;
		}
	}
}
