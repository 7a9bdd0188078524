using Galvira.Sepa;
using Galvira.Swift;
using System;
using System.Xml;

namespace Galvira.FinModel {

    /// <summary>
    /// Represents an XML paymt schema field.
    /// </summary>
    public class PaymtSchemaField {

        /// <summary>
        /// Tag name.
        /// </summary>
        public string Tag;

        /// <summary>
        /// Screen label.
        /// </summary>
        public string Label;

        /// <summary>
        /// Whether its mandatory (no empty value).
        /// </summary>
        public bool Mandatory;

        /// <summary>
        /// Minimum allowed length. Zero means no minimum.
        /// </summary>
        public int MinLength;

        /// <summary>
        /// Maximum allowed length. Zero means no maximum.
        /// </summary>
        public int MaxLength;

        /// <summary>
        /// Maximum allowed decimal places (for amounts).
        /// </summary>
        public int MaxDecimalPlaces;

        /// <summary>
        /// Permitted charset (applies to SwiftText-animated fields, only).
        /// </summary>
        public string Charset;

        /// <summary>
        /// The field edit case.
        /// </summary>
        public PaymtSchemaFieldCase Case;

        /// <summary>
        /// Screen height in lines (multi-line textboxes only).
        /// </summary>
        public int MultilineHeight;

        /// <summary>
        /// Placeholder or help text.
        /// </summary>
        public string Placeholder;

        /// <summary>
        /// Whether to squeeze white-space.
        /// </summary>
        public bool Squeeze;

        /// <summary>
        /// Whether it is read-only.
        /// </summary>
        public bool ReadOnly;


        /// <summary>
        /// How the entry is trimmed: squeezed, or (an amount) not zero; NoTrim leaves inner
        /// white-space alone. Set by "Trim"; "Squeeze" sets it to Squeeze.
        /// </summary>
        public PaymtSchemaFieldTrim FieldTrim;

        /// <summary>
        /// Whether the field is shown only with all fields.
        /// </summary>
        public bool Advanced;

        /// <summary>
        /// The field's name for the form, if it differs from the label.
        /// </summary>
        public string Name;

        /// <summary>
        /// Whether this field is a line of help text rather than an entry.
        /// </summary>
        public bool IsText {

            get { return Tag.EndsWith("HelpText"); }
        }

        /// <summary>
        /// Whether this field is a subheader.
        /// </summary>
        public bool IsSubHeader {

            // Subheaders are recognized only by their tag suffix.
            get { return Tag.EndsWith("SubHeader"); }
        }


        /// <summary>
        /// Trims leading and trailing white-space. Squeezes internal
        /// white-space, if set in the schema for this field.
        /// </summary>
        public string Trim (string sData) {

            // Read-only values are returned untouched, not even trimmed.
            if (ReadOnly) {
                return sData;
            }

            // The tag suffix picks IBAN or BIC normalization; this takes precedence over the
            // Squeeze flag.
            if (Tag.EndsWith("IBAN")) {
                return SepaIBAN.Capture(sData);
            }
            if (Tag.EndsWith("BIC")) {
                return SepaBIC.Capture(sData);
            }
            // Squeeze also collapses internal white-space; otherwise only the ends are trimmed.
            if (Squeeze) {
                return Model.Squeeze(sData);
            }

            return Model.Trim(sData);
        }


        /// <summary>
        /// Reads this field with the given XML reader.
        /// </summary>
        public void ReadXml (XmlReader aXmlReader) {

            aXmlReader.ReadStartElement("Field");

            // Tag and Label must come first and in this order; any other elements may follow in
            // any order.
            Tag = aXmlReader.ReadElementString("Tag");
            Label = aXmlReader.ReadElementString("Label");

            // Stops at the closing Field element, where IsStartElement returns false.
            while (aXmlReader.IsStartElement()) {

                // The name is taken before ReadElementString moves the reader past the element.
                string sName = aXmlReader.LocalName;
                string sValue = aXmlReader.ReadElementString();

                switch (sName) {

                    case "Mandatory":
                        Mandatory = XmlConvert.ToBoolean(sValue);
                        break;

                    case "MinLength":
                        MinLength = XmlConvert.ToInt32(sValue);
                        break;

                    case "MaxLength":
                        MaxLength = XmlConvert.ToInt32(sValue);
                        break;

                    case "MaxDecimalPlaces":
                        MaxDecimalPlaces = XmlConvert.ToInt32(sValue);
                        break;

                    case "Charset":
                        Charset = sValue;
                        break;

                    case "Case":
                        Case = _ParseCase(sValue);
                        break;

                    case "MultilineHeight":
                        MultilineHeight = XmlConvert.ToInt32(sValue);
                        break;

                    case "Placeholder":
                        Placeholder = sValue;
                        break;

                    case "Squeeze":
                        Squeeze = XmlConvert.ToBoolean(sValue);
                        FieldTrim = Squeeze ? PaymtSchemaFieldTrim.Squeeze : PaymtSchemaFieldTrim.NoTrim;
                        break;

                    case "Trim":
                        FieldTrim = (PaymtSchemaFieldTrim)Enum.Parse(typeof(PaymtSchemaFieldTrim), sValue);
                        Squeeze = (FieldTrim == PaymtSchemaFieldTrim.Squeeze);
                        break;

                    case "Advanced":
                        Advanced = XmlConvert.ToBoolean(sValue);
                        break;

                    case "Name":
                        Name = sValue;
                        break;

                    case "ReadOnly":
                        ReadOnly = XmlConvert.ToBoolean(sValue);
                        break;

                    default:
                        // An unrecognized element name makes the whole schema fail to load.
                        throw new Exception("Unknown attribute " + sName);
                }
            }

            aXmlReader.ReadEndElement();
        }


        static PaymtSchemaFieldCase _ParseCase (string sCase) {

            switch (sCase) {

                case "Normal"       : return PaymtSchemaFieldCase.Normal;
                case "UpperCase"    : return PaymtSchemaFieldCase.UpperCase;
                case "LowerCase"    : return PaymtSchemaFieldCase.LowerCase;
                case "TitleCase"    : return PaymtSchemaFieldCase.TitleCase;
                case "SentenceCase" : return PaymtSchemaFieldCase.SentenceCase;
                case "Monospace"    : return PaymtSchemaFieldCase.Monospace;
                // An unrecognized case name falls back to Normal instead of failing.
                default             : return PaymtSchemaFieldCase.Normal;
            }
        }
    }
}
