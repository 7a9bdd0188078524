/*
 * Base for objects held in a Model. Each object carries an ID and an update stamp, both taken from
 * the model, and a parent ModelCollection that its edits are reported to. A loaded object takes
 * both values from PersistBinData, and WriteBin puts them back when saving. SetDirty clears the
 * stamp, so the model hands out a fresh one on the next read. Subclasses supply column values and
 * a report schema, and CreateReport turns them into a ModelDocument.
 */
using System;
using System.Collections.Generic;

namespace Galvira.FinModel {
  public abstract class ModelObject: IPrintableObject, IComparable {
    protected ModelObject(Model aModel) {
      m_aModel = aModel;
      m_nOID = aModel.GenerateOID();
      // -1 marks the stamp as not yet taken; the UpdateStamp getter fetches one from the model on
      // first read.
      m_nUpdateStamp = -1;
    }

    protected ModelObject(Model aModel, PersistBinData aBinData) {
      m_aModel = aModel;
      m_nOID = aBinData.OID;
      m_nUpdateStamp = aBinData.Update;
      aModel.BumpLastOID(m_nOID);
    }

    internal virtual void WriteBin(PersistBinData aBinData) {
      aBinData.OID = OID;
      aBinData.Update = UpdateStamp;
    }

    public Model Model { get { return m_aModel; } }
    /// <summary>
    /// Both getters treat -1 as unset: an object whose stored value is -1 gets a new value from the
    /// model on first read and keeps it.
    /// </summary>
    public int OID { get { if (m_nOID == -1) m_nOID = this.Model.GenerateOID();  return m_nOID; } }
    public int UpdateStamp { get { if (m_nUpdateStamp == -1) m_nUpdateStamp = Model.GetUpdateStamp(); return m_nUpdateStamp; } }
    public ModelCollection Parent { get { return m_aParent; } }
    /// <summary>The object's index in the last snapshot a model view took of its list.</summary>
    public int RowNumber { get; set; }

    /// <summary>
    /// Without a parent collection, this method and the next two do nothing.
    /// </summary>
    public void Remove() {
      if (m_aParent != null) {
        m_aParent.Remove(this);
      }
    }

    public void BeginUpdate() {
      if (m_aParent != null) {
        m_aParent.BeginUpdate();
      }
    }

    public void EndUpdate() {
      if (m_aParent != null) {
        m_aParent.EndUpdate();
      }
    }

    /// <summary>
    /// Clearing the stamp makes the next UpdateStamp read take a new one from the model; fNeedSort
    /// is passed on to the parent along with the object.
    /// </summary>
    protected void SetDirty(bool fNeedSort = false) {
      m_nUpdateStamp = -1;
      if (m_aParent != null) {
        m_aParent.SetChanged(this, fNeedSort);
      }
    }

    internal void SetParent(ModelCollection aParent) {
      m_aParent = aParent;
    }

    /// <summary>
    /// Only the "OID" tag is known here; any other tag gives null unless a subclass overrides this.
    /// </summary>
    public virtual object GetTableValue(string sColumnTag) {
      object aValue = null;
      switch (sColumnTag) {
      case "OID":                 aValue = OID; break;
      }
      return aValue;
    }

    #region List display

    /// <summary>
    /// The texts, icon and value of the object in the model object lists; a value is shown only
    /// where HasValue says so. An object without a currency of its own ignores one set.
    /// </summary>
    public virtual string ListPrimaryText { get { return Caption; } }
    public virtual string ListSecondaryText { get { return null; } }
    public virtual PaymtIcon Icon { get { return PaymtIcon.None; } }
    public virtual bool IsGhost { get { return false; } }
    public virtual bool IsEmphasized { get { return false; } }
    public virtual bool HasValue { get { return false; } }
    public virtual decimal DecValue { get { return 0.00m; } }
    public virtual string CurrencyCode { get { return null; } set { } }

    #endregion
    #region Report management

    public virtual int CurrencyDecimals {
      get {
        return 2;
      }
    }

    public virtual bool CanCreateReport {
      get {
        PaymtSchema aSchema = GetReportSchema();
        return (aSchema != null);
      }
    }

    /// <summary>
    /// Returns null when GetReportSchema gives no schema. Each field becomes one entry, in schema
    /// order. A sub-header shows the value's text, or the label when that is null or empty. A field
    /// with the Monospace flag becomes a text block, and any other field becomes a label and value
    /// pair.
    /// </summary>
    public virtual ModelDocument CreateReport() {
      ModelDocument aDocument = null;

      PaymtSchema aReportSchema = GetReportSchema();
      if (aReportSchema != null) {
        aDocument = new ModelDocument(m_aModel);
        aDocument.HeaderText = aReportSchema.DisplayTitle;

        foreach (PaymtSchemaField aField in aReportSchema) {
          string sLabel = aField.Label;
          object aValue = GetTableValue(aField.Tag);

          string sDisplay = null;
          if (aField.IsSubHeader) {
            sDisplay = (aValue != null) ? aValue.ToString() : null;
            if (string.IsNullOrEmpty(sDisplay)) {
              sDisplay = sLabel;
            }
            aDocument.AddSubHeader(sDisplay);
          } else {
            sDisplay = FormatValue(aField, aValue);
            if ((aField.Case & PaymtSchemaFieldCase.Monospace) != 0) {
              aDocument.AddMonospaceTextBlock(sDisplay);
            } else {
              aDocument.AddDictionaryEntry(sLabel, sDisplay);
            }
          }
        }
      }

      return aDocument;
    }

    protected virtual PaymtSchema GetReportSchema() {
      return null;
    }

    /// <summary>
    /// A null value gives an empty string except for tags ending in "Category". The tag's suffix
    /// picks the format and fixes the value's expected type, so the casts below rely on the schema
    /// pairing tag and type.
    /// </summary>
    protected virtual string FormatValue(PaymtSchemaField aSchemaField, object aValue) {
      if (aValue == null && !aSchemaField.Tag.EndsWith("Category")) {
        return string.Empty;
      }

      string sDisplay = string.Empty;
      string sSchemaTag = aSchemaField.Tag;

      if (sSchemaTag.EndsWith("Date")) {
        DateTime aDate = (DateTime) aValue;
        sDisplay = (aDate == DateTime.MinValue) ? string.Empty : aDate.ToLongDateString();

      } else if (sSchemaTag.EndsWith("CurrencyCode")) {
        sDisplay = (string) aValue;
        if (!string.IsNullOrEmpty(sDisplay)) {
          AcctCurrencyInfo aCurrencyInfo = m_aModel.RegionInfo.FindCurrency(sDisplay);
          if (aCurrencyInfo != null) {
            sDisplay = aCurrencyInfo.ToString();
          }
        }

      } else if (sSchemaTag.EndsWith("CountryCode")) {
        sDisplay = (string) aValue;
        if (!string.IsNullOrEmpty(sDisplay)) {
          AcctCountryInfo aCountryInfo = m_aModel.RegionInfo.FindCountry(sDisplay);
          if (aCountryInfo != null) {
            sDisplay = aCountryInfo.ToString();
          }
        }

      } else if (sSchemaTag.EndsWith("Category")) {
        sDisplay = (string) aValue;
        // Null shows as the auto category name and an empty string as the omit category name; any
        // other text is shown unchanged.
        if (sDisplay == null) {
          sDisplay = Categories.AutoCategoryFullName;
        } else if (sDisplay == string.Empty) {
          sDisplay = Categories.OmitCategoryFullName;
        }

      } else if (aSchemaField.MaxDecimalPlaces > 0.00m) {
         decimal nValue = (decimal) aValue;
        // A zero amount shows as empty; any other amount shows with MaxDecimalPlaces decimals and
        // group separators.
        if (nValue != 0.00m) {
           sDisplay = nValue.ToString("N" + aSchemaField.MaxDecimalPlaces);
        }

      } else {
        sDisplay = aValue.ToString();
      }

      return sDisplay;
    }
    #endregion
    #region IComparable members

    public abstract int CompareTo(object aObject);

    #endregion
    #region Basic members

    public abstract string Caption { get; }

    #endregion
    private Model m_aModel;
    private int m_nOID;
    private int m_nUpdateStamp;
    private ModelCollection m_aParent;
  }
}
