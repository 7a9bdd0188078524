namespace Galvira.FinModel
{
using System;
using System.IO;
using System.Text;

using Galvira.Swift;
 
/// <summary>
/// Tab-indented category import and export functionality.
/// </summary>
public class ImportExportTabCategories : ImportExport
{
	public ImportExportTabCategories()
	{
		Supports = ImportExportSupports.ImportCategories | ImportExportSupports.ExportCategories;
		FilterName = Galvira.Util.Txt.Get("ImportExportTabCategories_FilterName");
		FilterSuffix = "tre";
	}

    // Files are read and written using the Windows-1252 character set.
    private static Encoding g_aEncoding = Encoding.GetEncoding(1252);

	public override ImportExportResult ImportCategories(string sFilename, Categories aCategories)
	{
        using (Stream aStream = File.OpenRead(sFilename))
        {
            return ImportCategories(aStream, aCategories);
        }
	}

	/// <summary>
	/// Reads one category per line, nesting given by leading tabs, fields
	/// "name:description:expression". An empty line or end of file ends the import. The reader is
	/// closed here, so the caller's stream is closed too.
	/// </summary>
	public ImportExportResult ImportCategories(Stream aStream, Categories vCategories)
	{
		StreamReader aReader = new StreamReader(aStream, g_aEncoding);
		vCategories.BeginUpdate();

		// A line starting with '@' sets the totals bucket for every category that follows, until
		// the next directive.
		CategoryTotalsBucket nBucket = CategoryTotalsBucket.Auto;		

		try
		{
			string sParentName = null;
			int	nParentLevel = -1;
			for(;;)
			{
				// Read next tab delimited line:
				string sLine = aReader.ReadLine();
				if ((sLine == null) || (sLine == ""))
					break;

				// Handle new bucket directive, if any:
				if (sLine[0] == '@')
				{
					nBucket = CategoryTotalsBucketConverter.FromCode(sLine.Substring(1));
					continue;
				}

				// Count and remove tabs:
				int nLevel = 0;
				// A line of only tabs runs past its end and throws, so the whole import is
				// reported as BadFile. Categories added before that stay in the repository.
				while(sLine[nLevel] == '\t')
					nLevel++;
				sLine = sLine.Trim();

				// Declare variables for the category strings:
				string sName  = null;
				string sDescr = null;
				string sExpr  = null;

				// Look for descr and expr strings, and replace sName and sDescr:
				int nIndex = sLine.IndexOf(':');
				// Only the first two colons split fields, so an expression may itself contain
				// colons. For "Car:Fuel:a:b" the expression is "a:b".
				if (nIndex >= 0)
				{
					sName = sLine.Substring(0, nIndex);
					string sTempDescr = sLine.Substring(nIndex+1);
					int nIndex2 = sTempDescr.IndexOf(':');
					if (nIndex2 >= 0)
					{
						sDescr = sTempDescr.Substring(0, nIndex2);
						sExpr  = sTempDescr.Substring(nIndex2+1);
					}
					else
					{
						sDescr = sTempDescr;
					}
				}
				else
				{
					sName = sLine;
				}

				// Determine category's parent name based on tab level:
				while (nLevel <= nParentLevel)
				{
					sParentName = Category.GetParentFullName(sParentName);
					nParentLevel--;
				}
				// A skipped tab level is not checked: the new entry simply becomes a child of the
				// previous one.
				string sNewParentName = (sParentName != null) ? sParentName + ':' + sName : sName;
				sParentName = sNewParentName;
				nParentLevel = nLevel;

				// Create category:
				Category aCategory	= new Category(vCategories.Model, sNewParentName);
				aCategory.Description	= sDescr;
				aCategory.Expression	= sExpr;
				aCategory.Bucket		= nBucket;

				// Add into repository:
				vCategories.AddCategory(aCategory);
			}
		}
		catch
		{
			return ImportExportResult.BadFile;
		}
		finally
		{
			aReader.Close();
			// Runs on both success and failure, so BeginUpdate and EndUpdate always stay paired.
			vCategories.EndUpdate();
		}

		return ImportExportResult.Success;
	}

    public override ImportExportResult ExportCategories(string sFilename,
                                                        Categories aCategories)
    {
		StreamWriter aWriter = new StreamWriter(sFilename, false, g_aEncoding);
		// Windows line endings are written regardless of platform, so other programs can read the
		// file.
		aWriter.NewLine = "\r\n";

		try
        {
			_WriteCategories(aWriter, aCategories);
		}
		catch
        {
			return ImportExportResult.BadFile;
		}
		finally
		{
			aWriter.Close();
		}

		return ImportExportResult.Success;
    }

	/// <summary>
	/// Writes the exact format the import reads back: indentation from the parent count, then the
	/// name, description and expression joined by colons.
	/// </summary>
	private void _WriteCategories(StreamWriter aWriter, Categories aCategories)
	{
        foreach (Category aCategory in aCategories)
        {
			int nLevel = aCategory.ParentCount;

			aWriter.Write(new string('\t', nLevel));
			aWriter.Write(aCategory.Name as string);
			if (aCategory.Description != null || aCategory.Expression != null)
			{
				aWriter.Write(':');
				aWriter.Write(aCategory.Description as string);
			}
			// With an expression but no description, an empty description is written, so on reimport
			// the expression stays in its own field.
			if (aCategory.Expression != null)
			{
				aWriter.Write(':');
				aWriter.Write(aCategory.Expression as string);
			}
			aWriter.WriteLine();
		}
	}
}
}
