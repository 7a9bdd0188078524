using System;

namespace Galvira.Qif {

// QifDate
//
// Holds a payment date, with format conversions and indications of uncertainty
// as per the original QIF specification, and the dialects of Intuit Quicken
// and WISO Mein Geld.
//
public class QifDate {

	// Instance variables
	//
	private QifDateFormat m_nDateFormat;
	private int m_nFirstDatePart;
	private int m_nSecondDatePart;
	private int m_nYear;

///////////////////////////////////////////////////////////////////////////////
// Initialization and finalization
//

// Constructor (tDate, nDateFormat)
//
public QifDate(DateTime tDate, QifDateFormat nDateFormat) {
	int nMonth = tDate.Month;
	int nDay = tDate.Day;
	// Original Quicken stores month first; European and WISO store day first.
	switch (nDateFormat) {
	case QifDateFormat.OriginalQuicken:
		m_nFirstDatePart = nMonth;
		m_nSecondDatePart = nDay;
		break;
	case QifDateFormat.EuropeanQuicken:
	case QifDateFormat.WisoMeinGeld:
		m_nFirstDatePart = nDay;
		m_nSecondDatePart = nMonth;
		break;
	default:
		throw new ArgumentException();
	}
	m_nDateFormat = nDateFormat;
	m_nYear = tDate.Year;
}

// Constructor (sDate)
//
// Constructs a QIF date from a QIF date string, or more generously, from any
// string of the form "m/d/y" or "d/m/y" where parts can be separated by any
// non-digit character, spaces are ignored, and the year can have any number
// of digits between 1 and 4. None of the three numbers needs to have leading
// zeroes, or can have leading zeroes even beyond two digits if desired.
//
public QifDate(string sDate) {
	if (sDate == null)
		throw new ArgumentNullException();
	if (sDate == "")
		throw new ArgumentException();
	int[] vnDateParts = new int[3];
	int nCount = 0;
	for (int i=0; i<sDate.Length; i++) {
		char ch = sDate[i];
		if (ch == ' ')
			continue;
		if (ch >= '0' && ch <= '9') {
			// A fourth number, e.g. "1/2/3/4", is rejected.
			if (nCount >= vnDateParts.Length)
				throw new QifException();
			vnDateParts[nCount] *= 10;
			vnDateParts[nCount] += ch - '0';
		}
		else
			nCount++;
	}
	// At least two separators are needed; "5/6" fails, so the year is mandatory.
	if (nCount < 2)
		throw new QifException();

	m_nDateFormat = QifDateFormat.Unknown; // unless discovered by this constructor
	m_nFirstDatePart = vnDateParts[0];
	m_nSecondDatePart = vnDateParts[1];
	m_nYear = vnDateParts[2];
	if (m_nFirstDatePart < 1 || m_nFirstDatePart > 31 ||
		m_nSecondDatePart < 1 || m_nSecondDatePart > 31 ||
		m_nYear < 0 || m_nYear > 9999)
		throw new QifException();
	// Two-digit years pivot at 70: 69 becomes 2069, 70 becomes 1970.
	if (m_nYear < 100) {
		if (m_nYear < 70)
			m_nYear += 2000;
		else
			m_nYear += 1900;
	}
	// If both parts are 12 or less, the format stays Unknown and must be set before ToDateTime.
	if (m_nFirstDatePart > 12) // There is no thirteenth month, so the first part
		m_nDateFormat = QifDateFormat.EuropeanQuicken; // must be the day, as in the European style of d-m-y.

	// When both parts exceed 12 this check wins, and ToDateTime then fails on month > 12.
	if (m_nSecondDatePart > 12) // There is no thirteenth month, so the second part
		m_nDateFormat = QifDateFormat.OriginalQuicken; // must be the day, as in the original style of m-d-y.

}

// DateFormat (R/W)
//
#region DateFormat

public QifDateFormat DateFormat {
	get {
		return m_nDateFormat;
	}
	set {
		// Unknown cannot be set back, so only a resolved format can be assigned.
		if (value == QifDateFormat.Unknown)
			throw new ArgumentException();
		m_nDateFormat = value;
	}
}

#endregion // DateFormat

// ToDateTime
//
public DateTime ToDateTime() {
	int nMonth, nDay;
	switch (m_nDateFormat) {
	case QifDateFormat.OriginalQuicken:
		nMonth = m_nFirstDatePart;
		nDay = m_nSecondDatePart;
		break;
	case QifDateFormat.EuropeanQuicken:
	case QifDateFormat.WisoMeinGeld:
		nDay = m_nFirstDatePart;
		nMonth = m_nSecondDatePart;
		break;
	default:
		throw new InvalidOperationException();
	}
	try {
		DateTime tDate = new DateTime(m_nYear, nMonth, nDay);
		return tDate;
	}
	catch (ArgumentException) {
		// Impossible days such as 31/02 surface as QifException, like other bad QIF data.
		throw new QifException(); // (to make dates like 31 Feb "go away")
	}

}

// ToString
// Converts the date back into its native format when it was constructed,
// without resolving any date format ambiguity.
//
public override string ToString() {
	string sFormat;
	int nYear;
	switch (m_nDateFormat) {
	case QifDateFormat.OriginalQuicken:
		sFormat = "{0:D2}/{1:D2}/{2:D2}";
		nYear = m_nYear % 100;
		break;
	case QifDateFormat.EuropeanQuicken:
		sFormat = "{0:D2}.{1:D2}.{2:D2}";
		nYear = m_nYear % 100;
		break;
	case QifDateFormat.WisoMeinGeld:
		sFormat = "{0:D2}.{1:D2}.{2:D4}";
		nYear = m_nYear;
		break;
	default:
		sFormat = "{0:D2}/{1:D2}/{2:D2}";
		nYear = m_nYear % 100;
		break;
	}
	// Parts print in stored order, so an Unknown date keeps its input order with slashes.
	return string.Format(sFormat, m_nFirstDatePart, m_nSecondDatePart, nYear);
}

} // end of class QifDate

} // end of namespace Galvira.Qif
