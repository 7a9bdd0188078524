using System;
using Galvira.Util;

namespace Galvira.FinModel {

// PrepaidProvider
//
public class PrepaidProvider {

	// Instance data
	//
	private int m_nProviderID;
	private string m_sProviderName;
	private string m_sProductName;
	private bool m_fArbitraryAmountAllowed;
	private decimal m_nMinLoadAmount;        // (applicable if arbitrary amounts are allowed)
	private decimal m_nMaxLoadAmount;
	private decimal[] m_vnFixedLoadAmounts;  // (applicable if arbitrary amounts are not allowed)

///////////////////////////////////////////////////////////////////////////////
// Initialization
//

// Constructor
//
public PrepaidProvider() {
}

// Constructor
// Initializes itself from a string produced by ToParams()
//
internal PrepaidProvider(string sParams) {
	// Fields are colon-separated, so a name containing ':' shifts every later field.
	string[] vsParams = sParams.Split(new char[]{ ':' });
	m_nProviderID = int.Parse(vsParams[0]);
	m_sProviderName = vsParams[1];
	m_sProductName = vsParams[2];
	// Any value other than "0" counts as true.
	m_fArbitraryAmountAllowed = (vsParams[3] != "0");
	m_nMinLoadAmount = Model.ParseAmount(vsParams[4], 0.00M);
	m_nMaxLoadAmount = Model.ParseAmount(vsParams[5], 0.00M);
	// Fields after the sixth are the fixed amounts; with none, the array stays null.
	int nVarCount = vsParams.Length - 6;
	if (nVarCount > 0) {
		m_vnFixedLoadAmounts = new decimal[nVarCount];
		for (int i=0; i<nVarCount; i++)
			m_vnFixedLoadAmounts[i] = Model.ParseAmount(vsParams[6 + i], 0.00M);
	}
}

///////////////////////////////////////////////////////////////////////////////
// Properties
//

// ProviderID (R/W)
//
#region ProviderID

public int ProviderID {
	get {
		return m_nProviderID;
	}
	set {
		m_nProviderID = value;
	}
}

#endregion // ProviderID

// ProviderName (R/W)
//
#region ProviderName

public string ProviderName {
	get {
		return m_sProviderName;
	}
	set {
		m_sProviderName = value;
	}
}

#endregion // ProviderName

// ProviderToken (readonly)
// Returns the first token -- an all-lowercase word -- in the display name of
// the provider.
//
#region ProviderToken

public string ProviderToken {
	get {
		string sProviderToken = Model.Trim(m_sProviderName);
		if (sProviderToken != null) {
			// A space at index 0 is ignored, so only a later space cuts the name.
			int nSpaceIndex = sProviderToken.IndexOf(' ');
			if (nSpaceIndex > 0)
				sProviderToken = sProviderToken.Substring(0, nSpaceIndex);
			sProviderToken = sProviderToken.ToLower();
		}
		return sProviderToken;
	}
}

#endregion // ProviderToken

// ProductName (R/W)
//
#region ProductName

public string ProductName {
	get {
		return m_sProductName;
	}
	set {
		m_sProductName = value;
	}
}

#endregion // ProductName

// ArbitraryAmountAllowed (R/W)
//
#region ArbitraryAmountAllowed

public bool ArbitraryAmountAllowed {
	get {
		return m_fArbitraryAmountAllowed;
	}
	set {
		m_fArbitraryAmountAllowed = value;
	}
}

#endregion // ArbitraryAmountAllowed

// MinLoadAmount (R/W)
//
#region MinLoadAmount

public decimal MinLoadAmount {
	get {
		return m_nMinLoadAmount;
	}
	set {
		m_nMinLoadAmount = value;
	}
}

#endregion // MinLoadAmount

// MaxLoadAmount (R/W)
//
#region MaxLoadAmount

public decimal MaxLoadAmount {
	get {
		return m_nMaxLoadAmount;
	}
	set {
		m_nMaxLoadAmount = value;
	}
}

#endregion // MaxLoadAmount

// FixedLoadAmounts (R/W)
//
#region FixedLoadAmounts

public decimal[] FixedLoadAmounts {
	get {
		return m_vnFixedLoadAmounts;
	}
	set {
		m_vnFixedLoadAmounts = value;
	}
}

#endregion // FixedLoadAmounts

///////////////////////////////////////////////////////////////////////////////
// Methods
//

// ValidateAmount (public)
// This method returns a null error string if the entered amount is deemed
// allowable on the basis of whether or not the provider permits arbitrary
// load amounts, and the extent of its min/max limits if so. It returns a
// non-null error string if the entered amount is not allowed, explaining why.
//
public string ValidateAmount(decimal nAmount) {

	// Is the amount itself not even a whole number between 1 and 999?
	//
	if (nAmount <= 0.00M || nAmount > 999.00M || nAmount - decimal.Truncate(nAmount) != 0.00M)
		return Txt.Get("PrepaidProvider_AmountInvalid");

	// Is it too small or too big to be accepted?
	//
	if (m_fArbitraryAmountAllowed) {
		if (nAmount < m_nMinLoadAmount || nAmount > m_nMaxLoadAmount)
			return Txt.Format("PrepaidProvider_AmountOutOfRange",
							  m_nMinLoadAmount, m_nMaxLoadAmount);
	}

	// Is it not one of the available fixed amounts?
	//
	else if (m_vnFixedLoadAmounts != null &&
			 Array.IndexOf(m_vnFixedLoadAmounts, nAmount) < 0)
		return Txt.Get("PrepaidProvider_AmountNotAvailable");

	return null;
}

// ToString (override)
//
public override string ToString() {
	if (m_sProviderName != null && m_sProductName != null)
		return m_sProviderName + ": " + m_sProductName;
	else if (m_sProviderName == null && m_sProductName == null)
		return "(null)";
	else if (m_sProviderName != null)
		return m_sProviderName;
	else
		return m_sProductName;
}

// ToParams
//
internal string ToParams() {
	var aBuilder = new System.Text.StringBuilder();
	// Field order must match the parsing constructor; null names become empty fields.
	aBuilder.Append(m_nProviderID);
	aBuilder.Append(':');
	aBuilder.Append(m_sProviderName);
	aBuilder.Append(':');
	aBuilder.Append(m_sProductName);
	aBuilder.Append(':');
	aBuilder.Append(m_fArbitraryAmountAllowed ? "1" : "0");
	aBuilder.Append(':');
	aBuilder.Append(m_nMinLoadAmount);
	aBuilder.Append(':');
	aBuilder.Append(m_nMaxLoadAmount);
	if (m_vnFixedLoadAmounts != null) {
		for (int i=0; i<m_vnFixedLoadAmounts.Length; i++) {
			aBuilder.Append(':');
			aBuilder.Append(m_vnFixedLoadAmounts[i]);
		}
	}
	return aBuilder.ToString();
}

} // end of class PrepaidProvider

} // end of namespace Galvira.FinModel
