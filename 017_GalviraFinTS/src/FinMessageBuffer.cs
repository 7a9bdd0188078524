using System;
using System.Collections.Generic;
using System.IO;

namespace Galvira.FinTS
{
	/// <summary>
	/// A FinTS message as bytes: the message head (HNHBK), the content segments and the
	/// message end (HNHBS). Count includes head and end; the index of Insert and RemoveAt and
	/// the enumeration of Buffers refer to the content segments only.
	/// </summary>
	public class FinMessageBuffer
	{
		/// <param name="nFinTSVersion">FinTS version written in the head, e.g. 300.</param>
		/// <param name="sDialogID">Dialog ID, "0" for the first message of a dialog.</param>
		/// <param name="nMsgNo">Message number.</param>
		/// <param name="nRefMsgNo">Number of the message referred to, 0 for none.</param>
		/// <param name="nTrailerSegNo">Segment number of the message end.</param>
		public FinMessageBuffer(int nFinTSVersion, string sDialogID, int nMsgNo, int nRefMsgNo, int nTrailerSegNo)
		{
			m_nFinTSVersion = nFinTSVersion;
			m_sDialogID = sDialogID;
			m_nMsgNo = nMsgNo;
			m_nRefMsgNo = nRefMsgNo;
			m_nTrailerSegNo = nTrailerSegNo;
		}

		public string DialogID
		{
			get { return m_sDialogID; }
			set { m_sDialogID = value; }
		}

		public int MsgNo
		{
			get { return m_nMsgNo; }
			set { m_nMsgNo = value; }
		}

		public int Count
		{
			get { return m_vBuffers.Count + 2; }
		}

		public IEnumerable<FinSegmentBuffer> Buffers
		{
			get { return m_vBuffers; }
		}

		public FinSegmentBuffer FirstBuffer
		{
			get { return m_vBuffers[0]; }
		}

		public FinSegmentBuffer LastBuffer
		{
			get { return m_vBuffers[m_vBuffers.Count - 1]; }
		}

		/// <summary>
		/// True when the content is a cryptogram (HNVSK, HNVSD).
		/// </summary>
		public bool Encrypted
		{
			get { return m_vBuffers.Count > 0 && FirstBuffer.SegmentType == "HNVSK"; }
		}

		/// <summary>
		/// True when the content starts with a signature head (HNSHK).
		/// </summary>
		public bool Signed
		{
			get { return m_vBuffers.Count > 0 && FirstBuffer.SegmentType == "HNSHK"; }
		}

		public FinSegmentBuffer HeaderBuffer
		{
			get { return _CreateHeader(_ContentLength()); }
		}

		public FinSegmentBuffer TrailerBuffer
		{
			get
			{
				FinSegment aHNHBS = new FinSegment("HNHBS", 1);
				aHNHBS.SegNo = m_nTrailerSegNo;
				aHNHBS.SetIntegerElement(2, 1, m_nMsgNo);
				return aHNHBS.GenerateBytes();
			}
		}

		public void Add(FinSegmentBuffer aBuffer)
		{
			m_vBuffers.Add(aBuffer);
		}

		public void Insert(int nIndex, FinSegmentBuffer aBuffer)
		{
			m_vBuffers.Insert(nIndex, aBuffer);
		}

		public void RemoveAt(int nIndex)
		{
			m_vBuffers.RemoveAt(nIndex);
		}

		/// <summary>
		/// Hashes the content segments as they stand.
		/// </summary>
		public byte[] Hash(IFinHashAlgorithm aHashAlgorithm)
		{
			aHashAlgorithm.Initialise();
			foreach (FinSegmentBuffer aBuffer in m_vBuffers)
				aHashAlgorithm.Hash(aBuffer);
			return aHashAlgorithm.Finalise();
		}

		/// <summary>
		/// Replaces the content by the encrypted data segment HNVSD. Without a cipher the
		/// content is taken over as it is (PIN/TAN); the caller inserts HNVSK in front.
		/// </summary>
		public void Encrypt(byte[] vbSessionKey, IFinCipherAlgorithm aCipher)
		{
			MemoryStream aPlain = new MemoryStream();
			foreach (FinSegmentBuffer aBuffer in m_vBuffers)
				aPlain.Write(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
			int nLength = (int)aPlain.Length;
			byte[] vbData;
			if (aCipher == null)
			{
				vbData = aPlain.ToArray();
			}
			else
			{
				vbData = new byte[aCipher.PaddedLength(nLength)];
				Buffer.BlockCopy(aPlain.GetBuffer(), 0, vbData, 0, nLength);
				int nCryptLength = aCipher.Encrypt(vbSessionKey, vbData, 0, nLength);
				Array.Resize(ref vbData, nCryptLength);
			}

			FinSegment aHNVSD = new FinSegment("HNVSD", 1);
			aHNVSD.SegNo = 999;
			aHNVSD.SetBinaryElement(2, 1, vbData);
			m_vBuffers.Clear();
			m_vBuffers.Add(aHNVSD.GenerateBytes());
		}

		/// <summary>
		/// Replaces HNVSK and HNVSD by the segments inside the encrypted data.
		/// </summary>
		public void Decrypt(byte[] vbSessionKey, IFinCipherAlgorithm aCipher)
		{
			FinSegmentBuffer aHNVSDBuf = null;
			foreach (FinSegmentBuffer aBuffer in m_vBuffers)
			{
				if (aBuffer.SegmentType == "HNVSD")
					aHNVSDBuf = aBuffer;
			}
			if (aHNVSDBuf == null)
				throw new FinParseException(FinParseExceptionCode.BadHNVSD, "HNVSD segment is missing.");
			FinSegment aHNVSD = new FinSegment();
			aHNVSD.ParseBytes(aHNVSDBuf);
			FinByteBuffer aData = aHNVSD.GetBinaryElement(2, 1);
			if (aData == null)
				throw new FinParseException(FinParseExceptionCode.BadHNVSD, "HNVSD segment holds no data.");
			byte[] vbData = aData.ToArray();
			int nLength = vbData.Length;
			if (aCipher != null)
				nLength = aCipher.Decrypt(vbSessionKey, vbData, 0, nLength);

			m_vBuffers.Clear();
			_Split(vbData, 0, nLength, m_vBuffers);
		}

		/// <summary>
		/// Writes the whole message, with the message size in the head.
		/// </summary>
		public void Write(Stream aStream)
		{
			FinSegmentBuffer aHeader = HeaderBuffer;
			aStream.Write(aHeader.Bytes, aHeader.Offset, aHeader.Length);
			foreach (FinSegmentBuffer aBuffer in m_vBuffers)
				aStream.Write(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
			FinSegmentBuffer aTrailer = TrailerBuffer;
			aStream.Write(aTrailer.Bytes, aTrailer.Offset, aTrailer.Length);
		}

		/// <summary>
		/// Reads one message: the head tells its size, the rest is split into segments.
		/// </summary>
		public static FinMessageBuffer Read(Stream aStream)
		{
			FinSegment aHNHBK = FinSegment.Read(aStream, 1000, true);
			if (aHNHBK == null)
				throw new FinParseException(FinParseExceptionCode.NoData, "No message received.");
			if (aHNHBK.Type != "HNHBK")
				throw new FinParseException(FinParseExceptionCode.NoHNHBK, "Message does not start with HNHBK.");

			int nHeaderLength = aHNHBK.GenerateBytes().Length;
			int nMsgSize = aHNHBK.GetIntegerElement(2, 1);
			if (nMsgSize <= nHeaderLength)
				throw new FinParseException(FinParseExceptionCode.WrongMsgLen, "Wrong message size in HNHBK.");

			byte[] vbRest = new byte[nMsgSize - nHeaderLength];
			int nRead = 0;
			while (nRead < vbRest.Length)
			{
				int n = aStream.Read(vbRest, nRead, vbRest.Length - nRead);
				if (n <= 0)
					break;
				nRead += n;
			}

			List<FinSegmentBuffer> vBuffers = new List<FinSegmentBuffer>();
			_Split(vbRest, 0, nRead, vBuffers);
			if (vBuffers.Count == 0 || vBuffers[vBuffers.Count - 1].SegmentType != "HNHBS")
				throw new FinParseException(FinParseExceptionCode.NoHNHBS, "Message does not end with HNHBS.");
			if (nRead != vbRest.Length)
				throw new FinParseException(FinParseExceptionCode.WrongMsgLen, "Message is shorter than stated in HNHBK.");

			FinSegment aHNHBS = new FinSegment();
			aHNHBS.ParseBytes(vBuffers[vBuffers.Count - 1]);
			vBuffers.RemoveAt(vBuffers.Count - 1);

			FinMessageBuffer aMsgBuf = new FinMessageBuffer(aHNHBK.GetIntegerElement(3, 1), aHNHBK.GetStringElement(4, 1),
				aHNHBK.GetIntegerElement(5, 1), aHNHBK.GetIntegerElement(6, 2), aHNHBS.SegNo);
			aMsgBuf.m_vBuffers = vBuffers;
			return aMsgBuf;
		}

		private int _ContentLength()
		{
			int nLength = TrailerBuffer.Length;
			foreach (FinSegmentBuffer aBuffer in m_vBuffers)
				nLength += aBuffer.Length;
			return nLength;
		}

		private FinSegmentBuffer _CreateHeader(int nContentLength)
		{
			FinSegment aHNHBK = new FinSegment("HNHBK", 3);
			aHNHBK.SegNo = 1;
			aHNHBK.SetStringElement(2, 1, "000000000000");
			aHNHBK.SetIntegerElement(3, 1, m_nFinTSVersion);
			aHNHBK.SetStringElement(4, 1, m_sDialogID);
			aHNHBK.SetIntegerElement(5, 1, m_nMsgNo);
			if (m_nRefMsgNo > 0)
			{
				aHNHBK.SetStringElement(6, 1, m_sDialogID);
				aHNHBK.SetIntegerElement(6, 2, m_nRefMsgNo);
			}
			int nSize = aHNHBK.GenerateBytes().Length + nContentLength;
			aHNHBK.SetStringElement(2, 1, nSize.ToString("D12"));
			return aHNHBK.GenerateBytes();
		}

		/// <summary>
		/// Splits consecutive segments into buffers.
		/// </summary>
		private static void _Split(byte[] vb, int nOffset, int nEnd, List<FinSegmentBuffer> vBuffers)
		{
			while (nOffset < nEnd)
			{
				int nNext = FinSegment.Scan(vb, nOffset, nEnd, null);
				if (nNext < 0)
					throw new FinParseException(FinParseExceptionCode.IncompleteSegment, "Incomplete segment in message.");
				vBuffers.Add(new FinSegmentBuffer(vb, nOffset, nNext - nOffset));
				nOffset = nNext;
			}
		}

		private int m_nFinTSVersion;
		private string m_sDialogID;
		private int m_nMsgNo;
		private int m_nRefMsgNo;
		private int m_nTrailerSegNo;
		private List<FinSegmentBuffer> m_vBuffers = new List<FinSegmentBuffer>();
	}
}
