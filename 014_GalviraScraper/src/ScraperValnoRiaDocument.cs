/*
 * Holds the metadata of one downloaded document and derives FileID from its creation time and file
 * name.
 */
using System;
using System.Text;
using Galvira.Crypto;

namespace Galvira.Scraper {

	internal class ScraperValnoRiaDocument {

		public DateTime CreateDate { get; set; }
		public string   Subject { get; set; }
		public string   AdditionalText { get; set; }
		public string   FileName { get; set; }
		public string   DownloadLink { get; set; }

		/// <summary>
		/// The result is the time as yyyyMMddHHmm followed by the hex SHA-1 of the UTF-8 file name,
		/// or the 12-digit time alone when FileName is null.
		/// </summary>
		public string FileID {
			get {
				var sFileName = (string) null;
				if (FileName != null) {
					var vbUTF8FileName = Encoding.UTF8.GetBytes(FileName);
					var vbSHA1 = new CrySHA1().Hash(vbUTF8FileName);
					sFileName = CryUtil.HexFromByteArray(vbSHA1);
				}
				var sDateTime = CreateDate.ToString("yyyyMMddHHmm");
				return sDateTime + sFileName;
			}
		}

	} //// ScraperValnoRiaDocument

} //// Galvira.Scraper
