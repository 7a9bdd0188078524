namespace Galvira.Qif {
// QifCategory
//
public class QifCategory : QifDataItem {

	// Instance variables
	//
	private string m_sName;
	private string m_sDescription;
	private bool   m_fIncome;

// Name (R/W)
//
#region Name

public string Name {
	get {
		return m_sName;
	}
	set {
		m_sName = value;
	}
}

#endregion // Name

// Description (R/W)
//
#region Description

public string Description {
	get {
		return m_sDescription;
	}
	set {
		m_sDescription = value;
	}
}

#endregion // Description

// Income (R/W)
//
#region Income

public bool Income {
	get {
		return m_fIncome;
	}
	set {
		m_fIncome = value;
	}
}

#endregion // Income

// SetField (override, internal)
//
internal override bool SetField(QifReader aReader, char chFieldLetter, string sFieldValue) {
	bool fSuccess = true;
	switch (chFieldLetter) {
	case 'D':
		m_sDescription = sFieldValue;
		break;
	case 'E':
		m_fIncome = false;
		break;
	case 'I':
		m_fIncome = true;
		break;
	case 'N':
		m_sName = sFieldValue;
		break;
	default:
		fSuccess = false;
		break;
	}
	return fSuccess;
}

// WriteFields (override, internal)
//
internal override void WriteFields(QifWriter aWriter) {
	aWriter.WriteField('N', m_sName);
	aWriter.WriteField('D', m_sDescription);
	// One of the two letters is always written, so a category that never read either is written as
	// E.
	aWriter.WriteField(m_fIncome ? 'I' : 'E');
}

} // end of class QifCategory
} // end of namespace Galvira.Qif
