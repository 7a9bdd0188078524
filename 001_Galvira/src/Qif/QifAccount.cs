namespace Galvira.Qif {
// QifAccount
//
public class QifAccount : QifDataItem {

	// Instance variables
	//
	private string m_sName;
	private string m_sDescription;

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

// SetField (override, internal)
//
internal override bool SetField(QifReader aReader, char chFieldLetter, string sFieldValue) {
	// An unknown letter returns false and leaves the account unchanged.
	bool fSuccess = true;
	switch (chFieldLetter) {
	case 'D':
		m_sDescription = sFieldValue;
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
	// Name is written before description.
	aWriter.WriteField('N', m_sName);
	aWriter.WriteField('D', m_sDescription);
}

} // end of class QifAccount
} // end of namespace Galvira.Qif
