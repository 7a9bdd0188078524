using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Galvira.Swift
{
	/// <summary>
	/// One tagged field of a SWIFT MT message, such as ":61:" with its content. Lines after the
	/// first are joined with "\n".
	/// </summary>
	public class SwiftField
	{
		internal SwiftField(string sTag, string sContent)
		{
			m_sTag = sTag;
			m_sContent = sContent;
		}

		/// <summary>The tag without colons, e.g. "60F"; "-" marks the end of a message.</summary>
		internal string Tag
		{
			get { return m_sTag; }
		}

		public string Content
		{
			get { return m_sContent; }
		}

		internal bool IsEndOfMessage
		{
			get { return m_sTag == END; }
		}

		/// <summary>Reads the content of a balance field (:60a:, :62a:, :64:, :65:).</summary>
		public SwiftBalance ParseBalance()
		{
			return SwiftBalance.Parse(m_sContent);
		}

		internal const string END = "-";

		private readonly string m_sTag;
		private readonly string m_sContent;
	}

	/// <summary>
	/// Splits SWIFT MT messages (e.g. MT940 files or FinTS MT940/942/535 data) into their fields.
	/// Message ends ("-" lines) come as fields with the tag "-".
	/// </summary>
	public class SwiftReader
	{
		public SwiftReader(Stream aStream)
			: this(aStream, SwiftOptions.All)
		{
		}

		public SwiftReader(Stream aStream, SwiftOptions nOptions)
			: this(_ReadText(aStream), nOptions)
		{
		}

		internal SwiftReader(string sText, SwiftOptions nOptions)
		{
			if ((nOptions & SwiftOptions.ISSBackwardsCompatible) != 0) {
				sText = sText.Replace("@@", "\n");
			}
			m_vsLines = sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		}

		/// <summary>Returns the next field, or null at the end of the data.</summary>
		internal SwiftField ReadField()
		{
			if (m_vPushedBack.Count > 0) {
				return m_vPushedBack.Pop();
			}
			string sTag = null;
			StringBuilder aContent = null;
			while (m_nLine < m_vsLines.Length) {
				string sLine = m_vsLines[m_nLine].TrimEnd();
				// header blocks {1:..}{2:..}{4: come before the fields, "-}" ends block 4
				if (sLine.StartsWith("{")) {
					int nBlock4 = sLine.IndexOf("{4:");
					if (nBlock4 < 0) {
						m_nLine++;
						continue;
					}
					sLine = sLine.Substring(nBlock4 + 3);
					m_vsLines[m_nLine] = sLine;
				}
				bool fEnd = sLine == "-" || sLine.StartsWith("-}");
				Match aMatch = g_aTagRegex.Match(sLine);
				if (sTag != null && (fEnd || aMatch.Success)) {
					break;		// the next line starts another field
				}
				m_nLine++;
				if (fEnd) {
					if (m_fInMessage) {
						m_fInMessage = false;
						return new SwiftField(SwiftField.END, null);
					}
				} else if (aMatch.Success) {
					sTag = aMatch.Groups[1].Value;
					aContent = new StringBuilder(aMatch.Groups[2].Value);
					m_fInMessage = true;
				} else if (sTag != null && sLine.Length > 0) {
					aContent.Append('\n').Append(sLine);
				}
			}
			if (sTag != null) {
				return new SwiftField(sTag, aContent.ToString());
			}
			if (m_fInMessage) {
				// data that ends without a "-" line still ends its message
				m_fInMessage = false;
				return new SwiftField(SwiftField.END, null);
			}
			return null;
		}

		internal void PushBack(SwiftField aField)
		{
			m_vPushedBack.Push(aField);
		}

		/// <summary>Text of the stream: UTF-8 where it is valid UTF-8, else ISO 8859-1.</summary>
		private static string _ReadText(Stream aStream)
		{
			MemoryStream aBuffer = new MemoryStream();
			aStream.CopyTo(aBuffer);
			byte[] vbData = aBuffer.ToArray();
			try {
				return new UTF8Encoding(false, true).GetString(vbData).TrimStart('\uFEFF');
			} catch (DecoderFallbackException) {
				return Encoding.Latin1.GetString(vbData);
			}
		}

		private static readonly Regex g_aTagRegex = new Regex(@"^:(\d\d[A-Z]?):(.*)$");

		private readonly string[] m_vsLines;
		private readonly Stack<SwiftField> m_vPushedBack = new Stack<SwiftField>();
		private int m_nLine;
		private bool m_fInMessage;
	}

	/// <summary>
	/// Writes SWIFT MT fields to a text writer, with CR LF line ends and lines of at most 65
	/// characters. Disposing it flushes the output.
	/// </summary>
	public class SwiftWriter : IDisposable
	{
		public SwiftWriter(TextWriter aWriter)
		{
			m_aWriter = aWriter;
		}

		internal void WriteField(string sTag, string sContent)
		{
			string[] vsLines = (sContent ?? "").Replace("\r\n", "\n").Split('\n');
			string sFirst = ":" + sTag + ":";
			for (int i = 0; i < vsLines.Length; i++) {
				string sLine = (i == 0) ? sFirst + vsLines[i] : vsLines[i];
				m_aWriter.Write(sLine);
				m_aWriter.Write(CRLF);
			}
		}

		/// <summary>Writes text that carries no line structure, wrapped at 65 characters.</summary>
		internal void WriteWrappedField(string sTag, string sContent)
		{
			string sText = ":" + sTag + ":" + (sContent ?? "");
			for (int i = 0; i < sText.Length; i += MAXLINE) {
				m_aWriter.Write(sText.Substring(i, Math.Min(MAXLINE, sText.Length - i)));
				m_aWriter.Write(CRLF);
			}
		}

		internal void WriteEndOfMessage()
		{
			m_aWriter.Write("-" + CRLF);
		}

		public void Dispose()
		{
			m_aWriter.Flush();
		}

		private const string CRLF = "\r\n";
		private const int MAXLINE = 65;

		private readonly TextWriter m_aWriter;
	}
}
