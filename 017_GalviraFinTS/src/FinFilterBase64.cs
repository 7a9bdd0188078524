using System.IO;
using System.Security.Cryptography;

namespace Galvira.FinTS
{
	/// <summary>
	/// The "MIM" filter: messages travel Base64 encoded (FinTS over HTTPS).
	/// </summary>
	public class FinFilterBase64 : IFinFilter
	{
		public string FilterFunction
		{
			get { return "MIM"; }
		}

		public int FilterFunctionVersion
		{
			get { return 1; }
		}

		public int FilteredOutputSize(int nMsgSize)
		{
			return (nMsgSize + 2) / 3 * 4;
		}

		/// <summary>
		/// Wraps the stream so that bytes written are Base64 encoded; Flush writes the final
		/// block.
		/// </summary>
		public Stream OutputFilter(Stream aStream)
		{
			return new FinBase64OutputStream(aStream);
		}

		/// <summary>
		/// Wraps the stream so that Base64 text read is decoded; line breaks are skipped.
		/// </summary>
		public Stream InputFilter(Stream aStream)
		{
			return new CryptoStream(aStream, new FromBase64Transform(FromBase64TransformMode.IgnoreWhiteSpaces), CryptoStreamMode.Read);
		}

		private sealed class FinBase64OutputStream : CryptoStream
		{
			public FinBase64OutputStream(Stream aStream)
				: base(aStream, new ToBase64Transform(), CryptoStreamMode.Write, true)
			{
			}

			public override void Flush()
			{
				if (!HasFlushedFinalBlock)
					FlushFinalBlock();
				base.Flush();
			}
		}
	}
}
