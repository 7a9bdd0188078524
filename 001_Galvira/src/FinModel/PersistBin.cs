using System;
using System.Text;

using Galvira.Swift;

namespace Galvira.FinModel {

// PersistBinData
//
// Defines a buffer of bytes for representing the persistent state of a model
// object in an especially compact binary form.
//
// The binary data always begins with a header that gives its total size (called
// its Gauge), the object ID from which the binary data came (OID), and the OID
// of the most recent object it was used to update (Update).
//
// Additional fields can be written into the buffer using WriteByte, WriteInt32,
// WriteString, etc.
//
public class PersistBinData {
	// Constants
	//
	internal const int DEFAULTCAPACITY  = 4096;

	// Instance variables
	//
	private byte[] m_vbBuffer;
	/// <summary>
	/// The buffer may be a slice of a larger array; all positions below are absolute indices into
	/// that array.
	/// </summary>
	private int    m_nOffset;   // Offset of this buffer within its byte array
	private int    m_nCapacity; // Maximum number of bytes permitted in buffer
	private int    m_nGauge;    // Total number of significant bytes in buffer
	private int    m_nOID;      // Object ID from which data was serialized
	private int	   m_nUpdate;   // OID of most recent object to update this object
	private State  m_nState;    // Current state of PersistBinData object

	/// <summary>
	/// While reading, m_nFinal is the end of the significant data; while writing it is the end of
	/// the capacity.
	/// </summary>
	private int    m_nCursor;   // Position within the buffer where either reads
	private int    m_nFinal;    // or writes are currently proceeding

///////////////////////////////////////////////////////////////////////////////
// Initialization
//

// Constructor (null)
//
// Constructs a PersistBinData instance without any buffer assigned to it yet;
// OpenWrite then allocates a buffer of default capacity.
//
// The sequence required for reading an object from binary is:
// (1) Construct a PersistBinData instance over the data with the buffer constructor.
// (2) Call OpenRead, so that it can interpret the buffer's header.
// (3) Make calls to Read* methods for retrieving specific values.
// (4) Call Close once retrieval is complete.
//
// The sequence required for writing an object into binary is:
// (1) Construct a PersistBinData instance, with or without a buffer.
// (2) Call OpenWrite, which initializes the buffer's "gauge".
// (3) Make calls to Write* methods for adding values, which extends the gauge.
// (4) Call Close once storing is complete, so the gauge is stored in header.
//
public PersistBinData() {
}

// Constructor (buffer)
//
// Constructs a PersistBinData instance to interpret or construct a buffer.
//
public PersistBinData(byte[] vbBuffer, int nOffset, int nCapacity) {
	m_vbBuffer = vbBuffer;
	m_nOffset = nOffset;
	m_nCapacity = nCapacity;
}

// Bytes (read-only)
//
public byte[] Bytes {
	get {
		return m_vbBuffer;
	}
}

// Offset (read-only)
//
public int Offset {
	get {
		return m_nOffset;
	}
}

// Capacity (read-only)
//
public int Capacity {
	get {
		return m_nCapacity;
	}
}

// Gauge (read-only)
//
public int Gauge {
	get {
		return m_nGauge;
	}
}

// OID
//
public int OID {
	get {
		return m_nOID;
	}
	set {
		m_nOID = value;
	}
}

// Update
//
public int Update {
	get {
		return m_nUpdate;
	}
	set {
		m_nUpdate = value;
	}
}

// OpenRead
//
public void OpenRead() {
	// Header is three little-endian Int32 values: gauge, OID, Update, 12 bytes in all.
	m_nGauge = GetInt32(m_vbBuffer, m_nOffset);
	m_nOID   = GetInt32(m_vbBuffer, m_nOffset + 4);
	m_nUpdate= GetInt32(m_vbBuffer, m_nOffset + 8);
	// A gauge under 12 cannot even hold the header, and one over capacity would read past the
	// slice.
	if (m_nGauge < 12 || m_nGauge > m_nCapacity)
		throw new FormatException();
	m_nState = State.Reading;
	m_nCursor = m_nOffset + 12;
	m_nFinal = m_nOffset + m_nGauge;
}

// OpenWrite
//
public void OpenWrite() {
	if (m_vbBuffer == null) {
		m_vbBuffer = new byte[DEFAULTCAPACITY];
		m_nOffset = 0;
		m_nCapacity = DEFAULTCAPACITY;
	}
	m_nGauge = 0;
	m_nState = State.Writing;
	// Writing starts after the 12 header bytes, which are filled in only by Close.
	m_nCursor = m_nOffset + 12;
	m_nFinal = m_nOffset + m_nCapacity;
}

// Close
//
public void Close() {
	switch (m_nState) {
	case State.Idle:
		throw new InvalidOperationException();
	case State.Writing:
		// Gauge includes the header, e.g. header plus one Int32 gives 16.
		m_nGauge = m_nCursor - m_nOffset;
		SetInt32(m_vbBuffer, m_nOffset, m_nGauge);
		SetInt32(m_vbBuffer, m_nOffset + 4, m_nOID);
		SetInt32(m_vbBuffer, m_nOffset + 8, m_nUpdate);
		break;
	}
	m_nState = State.Idle;
}

///////////////////////////////////////////////////////////////////////////////
// Byte reading and writing
//

// ReadByte
//
public byte ReadByte() {
	// Running off the end yields defaults instead of an exception, so records written with fewer
	// fields still read.
	if (m_nCursor >= m_nFinal)
		return 0; // Reached end of buffer, unexpectedly: give up and return 0
	else
		return m_vbBuffer[m_nCursor++];
}

// WriteByte
//
public void WriteByte(byte bValue) {
	_EnsureCapacity(1);
	m_vbBuffer[m_nCursor++] = bValue;
}

///////////////////////////////////////////////////////////////////////////////
// 32-bit integer reading and writing
//

// ReadInt32
//
public int ReadInt32() {
	if (m_nCursor + 4 > m_nFinal)
		return 0; // Reached end of buffer, unexpectedly: give up and return 0
	else {
		int nValue = GetInt32(m_vbBuffer, m_nCursor);
		m_nCursor += 4;
		return nValue;
	}
}

// WriteInt32
//
public void WriteInt32(int nValue) {
	_EnsureCapacity(4);
	SetInt32(m_vbBuffer, m_nCursor, nValue);
	m_nCursor += 4;
}

///////////////////////////////////////////////////////////////////////////////
// Decimal reading and writing
//

// ReadDecimal
//
public decimal ReadDecimal() {
	if (m_nCursor + 16 > m_nFinal)
		return 0.00M;
	else {
		int[] vnBits = {
			GetInt32(m_vbBuffer, m_nCursor),
			GetInt32(m_vbBuffer, m_nCursor + 4),
			GetInt32(m_vbBuffer, m_nCursor + 8),
			GetInt32(m_vbBuffer, m_nCursor + 12)
		};
		m_nCursor += 16;
		return new decimal(vnBits);
	}
}

// WriteDecimal
//
public void WriteDecimal(decimal dValue) {
	_EnsureCapacity(16);
	int[] vnBits = decimal.GetBits(dValue);
	SetInt32(m_vbBuffer, m_nCursor, vnBits[0]);
	SetInt32(m_vbBuffer, m_nCursor + 4, vnBits[1]);
	SetInt32(m_vbBuffer, m_nCursor + 8, vnBits[2]);
	SetInt32(m_vbBuffer, m_nCursor + 12, vnBits[3]);
	m_nCursor += 16;
}

///////////////////////////////////////////////////////////////////////////////
// SwiftDate reading and writing
//

// ReadSwiftDate
//
public SwiftDate ReadSwiftDate() {
	if (m_nCursor + 4 > m_nFinal)
		return SwiftDate.NullDate;
	else {
		// Year is two bytes little-endian, so years up to 65535 round-trip; month and day take one
		// byte each.
		int nYear  = ((int) m_vbBuffer[m_nCursor]) | (((int) m_vbBuffer[m_nCursor + 1]) << 8);
		int nMonth = (int) m_vbBuffer[m_nCursor + 2];
		int nDay   = (int) m_vbBuffer[m_nCursor + 3];
		m_nCursor += 4;
		return new SwiftDate(nYear, nMonth, nDay);
	}
}

// WriteSwiftDate
//
public void WriteSwiftDate(SwiftDate tDate) {
	_EnsureCapacity(4);
	m_vbBuffer[m_nCursor++] = (byte) (tDate.Year & 255);
	m_vbBuffer[m_nCursor++] = (byte) ((tDate.Year >> 8) & 255);
	m_vbBuffer[m_nCursor++] = (byte) tDate.Month;
	m_vbBuffer[m_nCursor++] = (byte) tDate.Day;
}

///////////////////////////////////////////////////////////////////////////////
// DateTime reading and writing
//

// ReadDateTime
//
public DateTime ReadDateTime() {
	if (m_nCursor + 8 > m_nFinal)
		return DateTime.MinValue;
	else {
		// BitConverter uses machine byte order, unlike the explicit little-endian Int32 helpers.
		long nTicks = BitConverter.ToInt64(m_vbBuffer, m_nCursor);
		m_nCursor += 8;
		return new DateTime(nTicks);
	}
}

// WriteDateTime
//
public void WriteDateTime(DateTime tDateTime) {
	_EnsureCapacity(8);
	byte[] vbTicks = BitConverter.GetBytes(tDateTime.Ticks);
	Buffer.BlockCopy(vbTicks, 0, m_vbBuffer, m_nCursor, 8);
	m_nCursor += 8;
}

///////////////////////////////////////////////////////////////////////////////
// SwiftTime reading and writing
//

// ReadSwiftTime
//
public SwiftTime ReadSwiftTime() {
	if (m_nCursor + 3 > m_nFinal)
		return SwiftTime.NullTime;
	else {
		int nHour   = (int) m_vbBuffer[m_nCursor];
		int nMinute = (int) m_vbBuffer[m_nCursor + 1];
		int nSecond = (int) m_vbBuffer[m_nCursor + 2];
		m_nCursor += 3;
		// An hour of 255 is the marker written for a null time.
		if (nHour == 255)
			return SwiftTime.NullTime;
		else
			return new SwiftTime(nHour, nMinute, nSecond);
	}
}

// WriteSwiftTime
//
public void WriteSwiftTime(SwiftTime tTime) {
	_EnsureCapacity(3);
	if (tTime.IsNull) {
		m_vbBuffer[m_nCursor++] = 255;
		m_vbBuffer[m_nCursor++] = 255;
		m_vbBuffer[m_nCursor++] = 255;
	}
	else {
		m_vbBuffer[m_nCursor++] = (byte) tTime.Hour;
		m_vbBuffer[m_nCursor++] = (byte) tTime.Minute;
		m_vbBuffer[m_nCursor++] = (byte) tTime.Second;
	}
}

///////////////////////////////////////////////////////////////////////////////
// String reading and writing
//

// ReadString
//
public string ReadString() {
	if (m_nCursor + 2 > m_nFinal)
		return null; // end of buffer = no string here = null
	// Two-byte length; 65535 is reserved as an escape to a four-byte length.
	int nLength = ((int) m_vbBuffer[m_nCursor]) | (((int) m_vbBuffer[m_nCursor + 1]) << 8);
	m_nCursor += 2;
	if (nLength == 65535) {
		// A four-byte length follows, because the byte count is 65535 or greater.
		if (m_nCursor + 4 > m_nFinal)
			throw new FormatException();
		nLength = PersistBinData.GetInt32(m_vbBuffer, m_nCursor);
		m_nCursor += 4;
	}
	// Both null and an empty string are written with length 0 and read back as null.
	if (nLength == 0)
		return null; // zero-length = no string here = null
	if (m_nCursor + nLength > m_nFinal)
		throw new FormatException();
	string sValue = Encoding.UTF8.GetString(m_vbBuffer, m_nCursor, nLength);
	m_nCursor += nLength;
	return sValue;
}

// WriteString
//
public void WriteString(string sValue) {
	if (sValue == null) {
		_EnsureCapacity(2);
		m_vbBuffer[m_nCursor++] = 0;
		m_vbBuffer[m_nCursor++] = 0;
		return;
	}
	int nLength = Encoding.UTF8.GetByteCount(sValue);
	// From 65535 bytes on the header is 6 bytes: 255, 255, then the Int32 length.
	if (nLength >= 65535) {
		// Write a special length of 65535, followed by the four-byte UTF8 length.
		_EnsureCapacity(6 + nLength);
		m_vbBuffer[m_nCursor++] = 255;
		m_vbBuffer[m_nCursor++] = 255;
		PersistBinData.SetInt32(m_vbBuffer, m_nCursor, nLength);
		m_nCursor += 4;
	}
	else {
		_EnsureCapacity(2 + nLength);
		m_vbBuffer[m_nCursor++] = (byte) (nLength & 255);
		m_vbBuffer[m_nCursor++] = (byte) ((nLength >> 8) & 255);
	}
	// Bytes are UTF-8, so the stored length counts bytes, not characters.
	Encoding.UTF8.GetBytes(sValue, 0, sValue.Length, m_vbBuffer, m_nCursor);
	m_nCursor += nLength;
}

///////////////////////////////////////////////////////////////////////////////
// Code reading and writing
//

// ReadCode
//
public string ReadCode(int nLength) {
	if (m_nCursor + nLength > m_nFinal)
		return null; // end of buffer = no string here = null
	// Each byte becomes one char, so codes are meant for single-byte characters only.
	char[] vchChrArr = new char[nLength];
	for (int i=0; i<nLength; i++)
		vchChrArr[i] = (char) m_vbBuffer[m_nCursor + i];
	m_nCursor += nLength;
	// Zero padding and surrounding spaces are dropped; an all-blank code reads as null.
	string sValue = new string(vchChrArr).TrimEnd('\0').Trim();
	return (sValue == "" ? null : sValue);
}

// WriteCode
//
public void WriteCode(string sCode, int nLength) {
	_EnsureCapacity(nLength);
	int nCodeLength = (sCode != null ? sCode.Length : 0);
	for (int i=0; i<nLength; i++)
		m_vbBuffer[m_nCursor++] = (i < nCodeLength ? (byte) sCode[i] : (byte) 0);
}

///////////////////////////////////////////////////////////////////////////////
// Bool reading and writing
//

// ReadBool
//
public bool ReadBool() {
	if (m_nCursor >= m_nFinal)
		return false; // Reached end of buffer, unexpectedly: give up and return false
	else
		return (m_vbBuffer[m_nCursor++] == 0 ? false : true);
}

// WriteBool
//
public void WriteBool(bool fValue) {
	_EnsureCapacity(1);
	m_vbBuffer[m_nCursor++] = (fValue ? (byte) 1 : (byte) 0);
}

///////////////////////////////////////////////////////////////////////////////
// Byte storage
//

// GetInt32
//
public static int GetInt32(byte[] vbBuffer, int nOffset) {
	return ((int) vbBuffer[nOffset]) | (((int) vbBuffer[nOffset + 1]) << 8) |
		(((int) vbBuffer[nOffset + 2]) << 16) | (((int) vbBuffer[nOffset + 3]) << 24);
}

// SetInt32
//
public static void SetInt32(byte[] vbBuffer, int nOffset, int nValue) {
	vbBuffer[nOffset++] = (byte) (nValue & 255);
	vbBuffer[nOffset++] = (byte) ((nValue >> 8) & 255);
	vbBuffer[nOffset++] = (byte) ((nValue >> 16) & 255);
	vbBuffer[nOffset] = (byte) ((nValue >> 24) & 255);
}

///////////////////////////////////////////////////////////////////////////////
// Internal operations
//

// _EnsureCapacity
//
private void _EnsureCapacity(int nExtraSize) {
	if (m_nCursor + nExtraSize > m_nFinal) {
		// Data is too big for the currently allocated capacity, so
		// allocate a new, larger buffer with default extra space free too.
		int nNewCapacity = m_nCapacity + nExtraSize + DEFAULTCAPACITY;
		int nNewGauge = m_nCursor - m_nOffset;
		byte[] vbBuffer = new byte[nNewCapacity];
		// Only bytes up to the cursor are copied, header included, and the data moves to offset 0
		// of a new array.
		Buffer.BlockCopy(m_vbBuffer, m_nOffset, vbBuffer, 0, nNewGauge);
		m_vbBuffer = vbBuffer;
		m_nOffset = 0;
		m_nCapacity = nNewCapacity;
		m_nCursor = nNewGauge;
		m_nFinal = nNewCapacity;
	}
}

///////////////////////////////////////////////////////////////////////////////
// Inner types
//

// enum State
//
private enum State { Idle, Reading, Writing };

} // end of class PersistBinData
} // end of namespace Galvira.FinModel
