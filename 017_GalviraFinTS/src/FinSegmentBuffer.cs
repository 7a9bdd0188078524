namespace Galvira.FinTS
{
	/// <summary>
	/// The raw bytes of one FinTS segment, from its type up to and including the closing
	/// apostrophe.
	/// </summary>
	public class FinSegmentBuffer : FinByteBuffer
	{
		public FinSegmentBuffer(byte[] vbBytes, int nOffset, int nLength)
			: base(vbBytes, nOffset, nLength)
		{
		}

		/// <summary>
		/// The segment type, e.g. "HNHBK": the characters before the first ':'.
		/// </summary>
		public string SegmentType
		{
			get
			{
				int n = 0;
				while (n < Length && this[n] != (byte)':' && this[n] != (byte)'+' && this[n] != (byte)'\'')
					n++;
				return System.Text.Encoding.Latin1.GetString(Bytes, Offset, n);
			}
		}

		public override string ToString()
		{
			return ToString(System.Text.Encoding.Latin1);
		}
	}
}
