using System;
using System.IO;
using System.Text;
using Galvira.Csv;
using Galvira.Sepa;

namespace Galvira.Scraper
{
    /// <summary>
    /// Converts a CSV file to an <see cref="SepaStatement"/>.
    /// </summary>
    public abstract class ScraperCsvConverter : IScraperCsvConverter
    {
        /// <summary>
        /// Gets the name of this converter.
        /// </summary>
        public string Name
        {
            get { return m_sName; }
        }

        /// <summary>
        /// Gets the file name suffix of this converter.
        /// </summary>
        public string FileNameSuffix
        {
            get { return m_sFileNameSuffix; }
        }

        /// <summary>
        /// Gets the encoding for the specified CSV data.
        /// </summary>
        /// <param name="vbCsvData">The data.</param>
        /// <returns>The encoding.</returns>
        public Encoding GetEncoding(byte[] vbCsvData)
        {
            if (vbCsvData == null)
                throw new ArgumentNullException();
            return GetEncoding(
                vbCsvData, 0, vbCsvData.Length
                );
        }

        /// <summary>
        /// Gets the encoding for the specified CSV data.
        /// </summary>
        /// <param name="vbCsvData">The data.</param>
        /// <param name="nOffset">Zero-based offset into <paramref name="vbCsvData"/>.</param>
        /// <param name="nLength">Number of bytes.</param>
        /// <returns>The encoding.</returns>
        public Encoding GetEncoding(byte[] vbCsvData, int nOffset, int nLength)
        {
            // Use pre-set encoding if available:
            if (m_aEncoding != null)
                return m_aEncoding;

            // Otherwise guess:
            return DetectEncoding(vbCsvData, nOffset, nLength);
        }

        /// <summary>
        /// Converts the specified CSV data to an SEPA statement.
        /// </summary>
        /// <param name="aStmt">Receives the resulting statement on success.</param>
        /// <param name="vbCsvData">The source data.</param>
        /// <param name="nOffset">Zero-based offset into <paramref name="vbCsvData"/>.</param>
        /// <param name="nLength">Number of bytes.</param>
        /// <returns>The processing result.</returns>
        public ScraperResult Convert(out SepaStatement aStmt,
            byte[] vbCsvData, int nOffset, int nLength)
        {
            // Check for null data:
            if (vbCsvData == null)
                throw new ArgumentNullException();
            // Offset and length must lie fully inside the array; e.g. length 100, offset 90, count
            // 20 is rejected because 90 + 20 > 100.
            if (nOffset < 0 || nLength < 0 || nOffset + nLength > vbCsvData.Length)
                throw new ArgumentException();

            // Reset in derived class:
            ResetCsv();

            // Prepare vars:
            ScraperResult aResult = ScraperResult.Failure;
            // The statement exists before parsing so the header and row hooks can fill it step by
            // step; on any exception it is set back to null.
            aStmt = new SepaStatement("Rpt");
            try
            {
                // Open the CSV file:
                CsvFile aCsv = CreateCsv();
                Encoding aEncoding = GetEncoding(
                    vbCsvData, nOffset, nLength
                    );
                MemoryStream aData = new MemoryStream(
                    vbCsvData, nOffset, nLength, /*writable*/ false
                    );
                aCsv.Open(aData, aEncoding);

                // Let derived class define the header:
                aResult = ReadCsvHeader(aStmt, aCsv);
                // The loop stops at the first failed result, so a row error ends parsing and the
                // finish hook is never run.
                while (aResult.IsSuccess)
                {
                    // Read the next line of values:
                    CsvValues aValues = aCsv.ReadLine();
                    if (aValues == null)
                        break;
                    // Blank lines are skipped without reaching the derived class, which only ever
                    // sees non-empty rows.
                    if (aValues.IsEmpty)
                        continue;

                    // Let derived class convert the value row into the statement:
                    aResult = ReadCsvValues(aStmt, aValues);
                }
                aCsv.Close();

                // The finish hook runs only after every row succeeded, so balances are only added
                // to complete statements.
                if (aResult.IsSuccess)
                    aResult = ReadCsvFinish(aStmt);
            }
            catch (Exception e)
            {
                // Clear failed result:
                aStmt = null;

                // Map exception to result:
                aResult = new ScraperResult(e);
            }

            // Done:
            return aResult;
        }

        /// <summary>
        /// Resets the converter for the next CSV data conversion.
        /// </summary>
        protected virtual void ResetCsv()
        {
            // Optionally implemented in derived class.
        }

        /// <summary>
        /// Gets the encoding for the specified CSV data.
        /// </summary>
        /// <param name="vbCsvData">The data.</param>
        /// <param name="nOffset">Zero-based offset into <paramref name="vbCsvData"/>.</param>
        /// <param name="nLength">Number of bytes.</param>
        /// <returns>The detected encoding.</returns>
        protected virtual Encoding DetectEncoding(byte[] vbCsvData, int nOffset, int nLength)
        {
            // Bytes that are not valid UTF-8 are taken as Windows-1252; valid UTF-8 includes pure
            // ASCII, which reads the same either way.
            if (!ScraperUtil.IsValidUTF8(
                vbCsvData, nOffset, nLength))
            {
                // Guess Windows-1252:
                return Encoding.GetEncoding(1252);
            }
            return Encoding.UTF8;
        }

        /// <summary>
        /// Creates a CSV file of the appropriate type.
        /// </summary>
        /// <returns>The new CSV file.</returns>
        protected virtual CsvFile CreateCsv()
        {
            return new CsvFile();
        }

        /// <summary>
        /// Reads the CSV header from the CSV file. May skip lines before the header row.
        /// </summary>
        /// <param name="aStmt">Partially populated statement.</param>
        /// <param name="aCsvFile">The CSV file.</param>
        /// <returns>Processing result.</returns>
        protected virtual ScraperResult ReadCsvHeader(SepaStatement aStmt, CsvFile aCsvFile)
        {
            // The default takes the first line as the header; bank formats with leading summary
            // lines override this.
            aCsvFile.ReadHeader();
            return ScraperResult.Success;
        }

        /// <summary>
        /// Reads the next CSV row.
        /// </summary>
        /// <param name="aStmt">Partially populated statement.</param>
        /// <param name="aCsv">The CSV row.</param>
        /// <returns>Processing result.</returns>
        protected abstract ScraperResult ReadCsvValues(SepaStatement aStmt, CsvValues aCsv);

        /// <summary>
        /// Called when the CSV file is finished.
        /// </summary>
        /// <param name="aStmt">Completed statement.</param>
        /// <returns>Processing result.</returns>
        protected virtual ScraperResult ReadCsvFinish(SepaStatement aStmt)
        {
            return ScraperResult.Success;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sName">Descriptive converter name.</param>
        /// <param name="sFileNameSuffix">The file name suffix.</param>
        /// <param name="aEncoding">File encoding (or <c>null</c> to guess).</param>
        protected ScraperCsvConverter(
            string sName,
            string sFileNameSuffix,
            Encoding aEncoding = null)
        {
            m_sName = sName;
            m_sFileNameSuffix = sFileNameSuffix;
            // A null encoding means it is detected from the data on every conversion.
            m_aEncoding = aEncoding;
        }

        #region Private data members
        //! Descriptive converter name.
        private string m_sName = null;
        private string m_sFileNameSuffix = null;
        private Encoding m_aEncoding = null;
        #endregion
    }
}
