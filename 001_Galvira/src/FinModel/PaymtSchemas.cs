/*
 * Builds the payment schema catalogue once, when the object is constructed, from the
 * PaymtSchemas.xml asset. Each schema read from the XML goes into one of four collections: a
 * schema with an order type is indexed by that type, and a schema without one is sorted by its
 * order tag. Nothing changes the collections after the constructor returns, so the lookup methods
 * only read them. Some order types have no entry of their own and are answered from the debit or
 * credit schema of their payment class.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Galvira.AppBase;
using Galvira.Util;

namespace Galvira.FinModel {

// PaymtSchemas
//
// Constructs the repertoire of standard Paymt record types from the XML asset
// file, and makes them available to the application for retrieval by various
// criteria.
//
public class PaymtSchemas {

	// Collection of all standard Paymt schemas (those with no special purpose)
	//
	private List<PaymtSchema> m_vPaymtSchemas;

	// Cross-indices into the above collection, for faster retrieval
	//
	private Dictionary<OutboxOrderType, PaymtSchema> m_vOrderSchemas;
	private Dictionary<string, PaymtSchema> m_vStmtEntrySchemas;     // keyed by AcctType
	private Dictionary<string, PaymtSchema> m_vObjectSchemas;		 // keyed by OBJECT element

internal PaymtSchemas(Model aModel) {
	m_vPaymtSchemas = new List<PaymtSchema>(6);
	m_vOrderSchemas = new Dictionary<OutboxOrderType,PaymtSchema>();
	m_vStmtEntrySchemas = new Dictionary<string, PaymtSchema>();
	m_vObjectSchemas = new Dictionary<string, PaymtSchema>();

	// A missing asset throws, so no instance can exist without the schema file.
	System.IO.Stream vStream = App.Singleton.OpenAsset("PaymtSchemas.xml");
	if (vStream == null)
		throw new System.ApplicationException("Missing PaymtSchemas.xml!");
	try {
		XmlTextReader aReader = new XmlTextReader(vStream);
		aReader.WhitespaceHandling = WhitespaceHandling.None;
		aReader.MoveToContent();
		aReader.ReadStartElement("PaymtSchemas");
		// The loop ends at the first element that is not a PaymtSchema. ReadEndElement then
		// expects the closing PaymtSchemas tag and throws otherwise.
		while (aReader.IsStartElement("PaymtSchema")) {
			PaymtSchema aSchema = new PaymtSchema();
			aSchema.ReadXml(aReader);
			switch (aSchema.OrderType) {
			case OutboxOrderType.None:
				// Keyed entries overwrite any earlier schema with the same key, so the last one in
				// the file wins. Expense and Income schemas are appended instead, so duplicates
				// are kept.
				if (aSchema.OrderTag == "StmtEntry")
					m_vStmtEntrySchemas[aSchema.AcctType] = aSchema;
				else if (aSchema.OrderTag == "Expense" || aSchema.OrderTag == "Income")
					m_vPaymtSchemas.Add(aSchema);
				else
					m_vObjectSchemas[aSchema.OrderTag] = aSchema;
				break;
			default:
				m_vOrderSchemas[aSchema.OrderType] = aSchema;
				break;
			}
		}
		aReader.ReadEndElement();
		aReader.Close();
	}
	finally {
		// Runs even when parsing throws, so the asset stream is always released.
		vStream.Close();
	}
}

// GetPaymtSchema (by class and debit/credit)
//
public PaymtSchema GetPaymtSchema(PaymtClass nClass, bool fDebit) {
	// A linear scan that returns the first schema matching both the class and the debit flag.
	foreach (PaymtSchema aSchemaIter in m_vPaymtSchemas) {
		if (aSchemaIter.Class == nClass && aSchemaIter.Debit == fDebit)
			return aSchemaIter;
	}
	return null; // Not found: no matching schema in collection
}

// GetOrderSchema
//
public PaymtSchema GetOrderSchema(OutboxOrderType nOrderType) {
	switch (nOrderType) {
	case OutboxOrderType.CancelPostdatedSingRemitt:
	case OutboxOrderType.CancelStandingOrder:
		return GetPaymtSchema(PaymtClass.DTAUS, true);
	case OutboxOrderType.SepaSetupStandingOrder:
	case OutboxOrderType.SepaModifyStandingOrder:
	case OutboxOrderType.SepaCancelStandingOrder:
	case OutboxOrderType.SepaCancelPostdatedSingRemitt:
		return GetPaymtSchema(PaymtClass.SEPA, true);
	case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
	case OutboxOrderType.SepaSetupStandingDirDeb:
	case OutboxOrderType.SepaModifyStandingDirDeb:
	case OutboxOrderType.SepaCancelStandingDirDeb:
		return GetPaymtSchema(PaymtClass.SEPA, false);
	case OutboxOrderType.SepaSingRemitt:
	case OutboxOrderType.IntRemitt:
	case OutboxOrderType.SepaSingDirDeb:
		// The indexer throws KeyNotFoundException if the XML had no schema for this order type.
		return m_vOrderSchemas[nOrderType];
	default:
		return null;
	}
}

// GetStmtEntrySchema
//
public PaymtSchema GetStmtEntrySchema(AcctTypes nAcctType, bool fOnline) {
	// The Bank entry is fetched first as a fallback. If it is absent, this throws even when the
	// requested type exists.
	PaymtSchema aSchema = m_vStmtEntrySchemas[AcctType.AcctTypeToString(AcctTypes.Bank)];
	string sAcctType = AcctType.AcctTypeToString(nAcctType);
	// For an online account, only the key with "Online" appended is tried. If it is missing, the
	// result falls back directly to the Bank schema, not to the plain key for the type.
	if (fOnline) sAcctType += "Online";
	PaymtSchema aFound;
	if (m_vStmtEntrySchemas.TryGetValue(sAcctType, out aFound))
		aSchema = aFound;
	return aSchema;
}

// GetObjectSchema
//
public PaymtSchema GetObjectSchema(string sObjectTag) {
	PaymtSchema aSchema = null;
	// An unknown tag leaves aSchema null. A null tag makes the dictionary throw
	// ArgumentNullException.
	m_vObjectSchemas.TryGetValue(sObjectTag, out aSchema);
	return aSchema;
}

} // end of class PaymtSchemas

// PaymtTypeConverter
//
public static class PaymtTypeConverter {

// PaymtTypeToDisplayString
//
public static string PaymtTypeToDisplayString(PaymtType nType) {
	switch (nType) {
	case PaymtType.Expense:
		return Txt.Get("PaymtType_Expense");
	case PaymtType.Income:
		return Txt.Get("PaymtType_Income");
	case PaymtType.StandingExpense:
		return Txt.Get("PaymtType_StandingExpense");
	case PaymtType.StandingIncome:
		return Txt.Get("PaymtType_StandingIncome");
	case PaymtType.StatementEntry:
		return Txt.Get("PaymtType_StatementEntry");
	default:
		return Txt.Get("PaymtType_Default");
	}
}

} // end of static class PaymtTypeConverter

} // end of namespace Galvira.FinModel
