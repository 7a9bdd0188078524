/*
 * Holds one bank server entry of a banks file and converts it to and from its binary record. Each
 * string property is kept only as a 16-bit ID into the owning FinBanksFile's string table: setters
 * call AddString and getters call FindString, so IDs must be resolved against the same file that
 * issued them. Encode and Decode pick a layout by file version. Version 1 uses eleven words plus
 * one word per TAN procedure. Any other version adds the validity day count, a count byte, an
 * entry-length byte and four-byte TAN entries. SetTanProcs and Decode both append to the TAN list
 * rather than replacing it.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinTS.Banks
{
	public class FinBanksServerFromFile : FinBanksServer
	{
		#region -   FinBanksServerFromFile Data   -

		/// <summary>
		/// Every string getter and setter goes through this reference, so a null file makes each of
		/// them throw; the constructor stores it without a check.
		/// </summary>
		private FinBanksFile m_aBanksFile;          // the file from which we originate
		/// <summary>
		/// Written as the second word of both record layouts, right after the tag.
		/// </summary>
		private UInt16       m_nServerID;
		private UInt16       m_nVersion;
		/// <summary>
		/// This and the five fields below are IDs returned by FinBanksFile.AddString; each is
		/// written to the record as one word and resolved again on read.
		/// </summary>
		private UInt16       m_nTcpCommID;
		private UInt16       m_nHttpCommID;
		private UInt16       m_nUserLabelID;
		private UInt16       m_nCustLabelID;
		private UInt16       m_nAdviceID;
		private UInt16       m_nUseBankCodeID;

		/// <summary>
		/// Order is kept, since entries are encoded in list order.
		/// </summary>
		private List<FinBanksTanProcInfo> m_vTanProcs;
		/// <summary>
		/// Held in 16 bits, so ValidFrom spans BASEDATE to BASEDATE plus 65535 days. Only the
		/// extended layout stores it; the version 1 layout neither writes nor reads it.
		/// </summary>
		private UInt16       m_nValidFromDaysCount;              // number of days since FinBanksInfo.BASEDATE

		#endregion


		/// <summary>
		/// Every ID and the day count start at 0 and the TAN list starts empty.
		/// </summary>
		public FinBanksServerFromFile (FinBanksFile aBanksFile)
		{
			m_aBanksFile = aBanksFile;
			m_vTanProcs = new List<FinBanksTanProcInfo>();
		}

		public FinBanksFile BanksFile
		{
			get  {  return (m_aBanksFile);  }
		}

		internal UInt16 ServerID
		{
			get  {  return (m_nServerID);  }
			set  {  m_nServerID = value;  }
		}

		public override int Version
		{
			get  {  return m_nVersion;  }
			set
			{
				// Accepts 0 to 999: 300 is stored, while -1 or 1000 throws and leaves the old
				// value. Decoding writes the field directly and skips this check.
				if (value < 0 || value > 999)
					throw new ArgumentOutOfRangeException();

				m_nVersion = (UInt16) value;
			}
		}

		/// <summary>
		/// The setter stores only the ID returned for the value, so the getter's result is whatever
		/// FindString yields for that ID.
		/// </summary>
		public override string TcpCommAddress
		{
			get  {  return (m_aBanksFile.FindString (m_nTcpCommID));  }
			set  {  m_nTcpCommID = m_aBanksFile.AddString (value);    }
		}

		public override string HttpCommAddress
		{
			get  {  return (m_aBanksFile.FindString (m_nHttpCommID));  }
			set  {  m_nHttpCommID = m_aBanksFile.AddString (value);    }
		}

		public override string UserLabel
		{
			get  {  return (m_aBanksFile.FindString (m_nUserLabelID));  }
			set  {  m_nUserLabelID = m_aBanksFile.AddString (value);    }
		}

		public override string CustLabel
		{
			get  {  return (m_aBanksFile.FindString (m_nCustLabelID));  }
			set  {  m_nCustLabelID = m_aBanksFile.AddString (value);    }
		}

		public override string Advice
		{
			get  {  return (m_aBanksFile.FindString (m_nAdviceID));  }
			set  {  m_nAdviceID = m_aBanksFile.AddString (value);    }
		}

		public override string UseBankCode
		{
			get  {  return (m_aBanksFile.FindString (m_nUseBankCodeID));  }
			set  {  m_nUseBankCodeID = m_aBanksFile.AddString (value);    }
		}

		public override int TanProcCount
		{
			get  {  return (m_vTanProcs.Count);  }
		}

		/// <summary>
		/// Appends one entry per string without clearing earlier ones, so a second call adds to the
		/// first. A string such as "abc~" goes into the string table with its tilde and gets
		/// TanMediaNameReqd set. The function code stays 0.
		/// </summary>
		public void SetTanProcs (string[] vsTanProcs)
		{
			foreach (string s in vsTanProcs)
			{
				FinBanksTanProcInfo tpi = new FinBanksTanProcInfo();
				tpi.m_nTanProcID = m_aBanksFile.AddString (s);
				// On a fresh entry this gives flags 0xFF when the string ends in a tilde and 0xFE
				// otherwise.
				tpi.TanMediaNameReqd = (s.EndsWith ("~")); // need TanMediaName?

				m_vTanProcs.Add (tpi);
			} // forn
		}


		public override DateTime ValidFrom
		{
			get
			{
				// Adds whole days to BASEDATE, so any time of day given to the setter is lost.
				DateTime ts = FinBanksInfo.BASEDATE;
				ts = ts.AddDays ((double) m_nValidFromDaysCount);
				return (ts);
			}

			set
			{
				// TimeSpan.Days truncates toward zero. A value 10.75 days after BASEDATE stores
				// 10, and one 0.5 days before stores 0. Anything earlier is clamped to 0 and
				// anything past 65535 days to 65535.
				TimeSpan tsDays = value - FinBanksInfo.BASEDATE;
				int nDays = tsDays.Days;
				if (nDays < 0)
					m_nValidFromDaysCount = 0;
				else if (nDays > 65535)
					m_nValidFromDaysCount = 65535;
				else
					m_nValidFromDaysCount = (UInt16) nDays;
			}
		}




		#region -   FinBanksServerFromFile Implementation   -

		/// <summary>
		/// Returns the record's byte count so the caller can advance its offset; the buffer must
		/// already have room for the whole record. Version 1 selects the compact layout and every
		/// other version the extended one.
		/// </summary>
		internal int Encode (byte[] vbBuffer, int nOffset, int nFileVersion)
		{
			int nSize;
			if (nFileVersion == 1)
				nSize = _Encode (vbBuffer, nOffset);
			else
				nSize = _EncodeExtendedRecord (vbBuffer, nOffset);

			return (nSize);
		}

		private int _EncodeExtendedRecord (byte[] vbBuffer, int nOffset)
		{
			int nStart = nOffset;
			// The record size is later written into byte nStart+1, inside this tag word, so the
			// tag must be written first.
			FinBanksFile.EncodeWord ((UInt16) FinBanksRecordTag.Server, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nServerID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord ((UInt16) Flags, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nVersion, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord ((UInt16) RdhVersionSet, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nTcpCommID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nHttpCommID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nUserLabelID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nCustLabelID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nAdviceID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nUseBankCodeID, vbBuffer, nOffset);
			nOffset += 2;
			// Only this layout carries the validity day count.
			FinBanksFile.EncodeWord (m_nValidFromDaysCount, vbBuffer, nOffset);
			nOffset += 2;

			// The cast keeps only the low 8 bits of the list size.
			Byte n  = (Byte) m_vTanProcs.Count;
			vbBuffer[nOffset] = n;
			nOffset++;

			// Stored so a reader can step from entry to entry; it must match the four bytes
			// written per entry below.
			Byte nl = 4;
			vbBuffer[nOffset] = nl;
			nOffset++;

			// Each TAN method is encoded as 4 bytes: TAN method ID (word), Flags, FunctionCode
			foreach (FinBanksTanProcInfo t in m_vTanProcs)
			{
				FinBanksFile.EncodeWord (t.m_nTanProcID, vbBuffer, nOffset);
				nOffset += 2;
				vbBuffer[nOffset] = t.m_fFlags;
				nOffset++;
				vbBuffer[nOffset] = t.m_nFunctionCode;
				nOffset++;
			} // forn

			// Twelve words plus two bytes give 26 fixed bytes, plus 4 per entry; with 3 entries
			// nSize is 38. The size must fit one byte, which allows at most 57 entries (26 + 228 =
			// 254).
			int nSize = nOffset - nStart;
			vbBuffer[nStart+1] = (Byte) nSize; // record size

			return (nSize);
		}

		/// <summary>
		/// Writes the same leading words as the extended layout minus the day count, then only each
		/// TAN ID; flags and function codes are not written. With 2 entries the size is 22 + 4 =
		/// 26.
		/// </summary>
		private int _Encode (byte[] vbBuffer, int nOffset)
		{
			int nStart = nOffset;
			FinBanksFile.EncodeWord ((UInt16) FinBanksRecordTag.Server, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nServerID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord ((UInt16) Flags, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nVersion, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord ((UInt16) RdhVersionSet, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nTcpCommID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nHttpCommID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nUserLabelID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nCustLabelID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nAdviceID, vbBuffer, nOffset);
			nOffset += 2;
			FinBanksFile.EncodeWord (m_nUseBankCodeID, vbBuffer, nOffset);
			nOffset += 2;

			foreach (FinBanksTanProcInfo t in m_vTanProcs)
			{
				FinBanksFile.EncodeWord (t.m_nTanProcID, vbBuffer, nOffset);
				nOffset += 2;
			} // forn

			int nSize = nOffset - nStart;
			vbBuffer[nStart+1] = (Byte) nSize; // record size

			return (nSize);
		}

		/// <summary>
		/// The record starts with its tag word at nStartOffset. The version must be the same one
		/// used to encode it, or the fields are read at the wrong places.
		/// </summary>
		internal void Decode (byte[] vbBuffer, int nStartOffset, int nEndOffset, int nFileVersion)
		{
			if (nFileVersion == 1)
				_Decode (vbBuffer, nStartOffset, nEndOffset);
			else
				_DecodeExtendedRecord (vbBuffer, nStartOffset, nEndOffset);
		}

		private void _DecodeExtendedRecord (byte[] vbBuffer, int nStartOffset, int nEndOffset)
		{
			// Skips the tag word; the record type and size in it are not read here.
			nStartOffset += 2;
			m_nServerID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			Flags = (FinBanksServerFlags) FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nVersion = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			RdhVersionSet = (FinBanksRdhVersionSet) FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nTcpCommID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nHttpCommID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nUserLabelID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nCustLabelID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nAdviceID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nUseBankCodeID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nValidFromDaysCount = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;

			Byte nCount = vbBuffer[nStartOffset];
			nStartOffset++;

			// Read before the entries, so the stride is known before the first one.
			Byte nLength = vbBuffer[nStartOffset];	// record entry length
			nStartOffset++;

			for (int n=0; n < nCount; n++)
			{
				int nOffset = nStartOffset;

				FinBanksTanProcInfo t = new FinBanksTanProcInfo();
				t.m_nTanProcID = FinBanksFile.DecodeWord (vbBuffer, nOffset);
				nOffset += 2;
				t.m_fFlags        = vbBuffer[nOffset];
				nOffset++;
				t.m_nFunctionCode = vbBuffer[nOffset];
				nOffset++;

				m_vTanProcs.Add (t);
				// Steps by the stored entry length rather than by the 4 bytes read, so longer
				// entries are passed over and the next one is still found.
				nStartOffset += nLength;
			}
		}

		/// <summary>
		/// With no count in this layout, the number of IDs follows from nEndOffset: an end 26 bytes
		/// past the start leaves 4 bytes after the 22-byte header, which is 2 IDs. Flags stay 0, so
		/// TanMediaNameReqd reads false.
		/// </summary>
		internal void _Decode (byte[] vbBuffer, int nStartOffset, int nEndOffset)
		{
			nStartOffset += 2;
			m_nServerID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			Flags = (FinBanksServerFlags) FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nVersion = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			RdhVersionSet = (FinBanksRdhVersionSet) FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nTcpCommID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nHttpCommID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nUserLabelID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nCustLabelID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nAdviceID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;
			m_nUseBankCodeID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
			nStartOffset += 2;

			while (nStartOffset < nEndOffset)
			{
				FinBanksTanProcInfo t = new FinBanksTanProcInfo();
				t.m_nTanProcID = FinBanksFile.DecodeWord (vbBuffer, nStartOffset);
				nStartOffset += 2;

				m_vTanProcs.Add (t);
			}
		}

		#endregion




		#region  -   FinBanksTanProcInfo struct   -

		/// <summary>
		/// A value type: an entry must be fully set before it is added, because changing an item
		/// read back from the list changes only a copy.
		/// </summary>
		private struct FinBanksTanProcInfo
		{
			public UInt16 m_nTanProcID;          // String table reference to TAN method ID
			public Byte   m_fFlags;              // Bits 7-1: spare, set to 1
			                                    // Bit 0: if set, TanMediaName is required
			                                    //        erasure of flags not allowed
			public Byte   m_nFunctionCode;       // Function Code

			public bool TanMediaNameReqd
			{
				get  {  return ((m_fFlags & 0x01) == 0x01);  }
				set
				{
					Byte nFlag = value ? (Byte) 0x01 : (Byte) 0x00;
					// ORing with 0xFE forces bits 7 to 1 on, and OR can set bit 0 but never clear
					// it. Once true, setting false leaves the flag set.
					m_fFlags = (Byte) ((m_fFlags | 0xFE) | nFlag);
				}
			} // property
		};

		#endregion
	}
}
