using System;
using System.Collections.Generic;
using System.IO;
using Galvira.AppBase;

namespace Galvira.FinModel
{
/// <summary>
/// Utility functions for working with RDH key file names.
/// </summary>
public static class KeyFiles
{
    /// <summary>
    /// Return RDH key file suffixes. Used for named keys in FinTS module.
    /// </summary>
    public static string[] KeyFileSuffixes
    {
        get { return new string[] { "rdh2", "rdh", "key", "siz", "fst" }; }
    }

    /// <summary>
    /// The suffix a key file the app writes gets (with the dot).
    /// </summary>
    public static string DefaultKeyFileSuffix
    {
        get { return "." + KeyFileSuffixes[0]; }
    }

    /// <summary>
    /// Tries "base" + suffix first, then "base_2", "base_3" and so on until no file exists in the
    /// documents path. The suffix is added as given, so it must already include the dot. The name
    /// is free only when checked, so another writer could still take it first.
    /// </summary>
    public static string MakeUniqueKeyFileName(string sBaseName, string sSuffix)
    {
        int nIndex = 1;
        for (;;)
        {
            string sFileName = sBaseName;
            if (nIndex > 1)
                sFileName += "_" + nIndex;
            sFileName += sSuffix;

            string sPath = GetKeyFilePath(sFileName);
            if (!File.Exists(sPath))
                return sFileName;

            nIndex++;
        }
    }

    /// <summary>
    /// Return true if file name matches known regular or named key file paths.
    /// </summary>
    /// <param name="sFileName">File name without path</param>
    /// <returns>True if key file name is recognized</returns>
    public static bool IsKeyFileName(string sFileName)
    {
        bool fIsKeyFile = false;
        if (!string.IsNullOrEmpty(sFileName))
        {
            // Path.GetExtension returns the extension with its dot, hence the '.' added before
            // each suffix. The match ignores case, so "BANK.RDH2" matches.
            string sSuffix = Path.GetExtension(sFileName);
            foreach (string s in KeyFileSuffixes)
            {
                if (string.Compare(sSuffix, '.' + s, StringComparison.OrdinalIgnoreCase) == 0)
                {
                    fIsKeyFile = true;
                    break;
                }
            }
        }

        return fIsKeyFile;
    }

    /// <summary>
    /// Get a list of all key file names found at key file path.
    /// This path is the app's documents path.
    /// </summary>
    /// <returns>Array or file names. Never returns null.</returns>
    public static string[] GetKeyFileNames()
    {
        List<string> aFileNames = new List<string>();
        GetKeyFileNames(App.Singleton.MyDocumentsPath, aFileNames);
        return aFileNames.ToArray();
    }

    /// <summary>
    /// Get RDH key file names at path.
    /// </summary>
    /// <param name="sPath">Path containing hbci key files</param>
    /// <param name="vsFileNames">Returned list of key file names</param>
    public static int GetKeyFileNames(string sPath, IList<string> vsFileNames)
    {
        string[] asFiles = null;
        // An unreadable or missing directory is treated as holding no key files.
        try
        {
            asFiles = Directory.GetFiles(sPath);
        }
        catch
        {
            asFiles = new string[0];
        }

        int nCount = 0;
        foreach (string sFile in asFiles)
        {
            // Full paths are checked, since only the extension matters. Only the bare file names
            // are added to the list.
            if (IsKeyFileName(sFile))
            {
                vsFileNames.Add(Path.GetFileName(sFile));
                nCount++;
            }
        }

        return nCount;
    }

    public static string GetKeyFileName(string sKeyFilePath)
    {
        string sFileName = Path.GetFileName(sKeyFilePath);
        return sFileName;
    }

    /// <summary>
    /// Return full path to a key file, given the file name.
    /// </summary>
    public static string GetKeyFilePath(string sFileName)
    {
        string sPath = Path.Combine(App.Singleton.MyDocumentsPath, sFileName);
        return sPath;
    }
}
}
