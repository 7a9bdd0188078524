namespace Galvira.Qif {
// QifDataItem
//
public abstract class QifDataItem {

// Constructor (protected)
//
protected QifDataItem() {
}

// SetField (abstract, internal)
//
internal abstract bool SetField(QifReader aReader, char chFieldLetter, string sFieldValue);

// WriteFields (abstract, internal)
//
internal abstract void WriteFields(QifWriter aWriter);

} // end of class QifDataItem
} // end of namespace Galvira.Qif
