/*
 * A named string value stored as a model object. It is persisted in binary as the base data, then
 * the name, then the value. Changing either property marks the object dirty. Settings sort by
 * name, then by OID.
 */
using System;

namespace Galvira.FinModel
{
	public class ModelSetting : ModelObject
	{
		private string m_sName;
		private string m_sValue;

		// Constructor
		public ModelSetting(Model aModel) : base(aModel)
		{
			}

		/// <summary>
		/// The reads must match WriteBin's order: the base data first, then the name, then the
		/// value.
		/// </summary>
		internal ModelSetting(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_sName = aBinData.ReadString();
			m_sValue = aBinData.ReadString();
			}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteString(m_sName);
			aBinData.WriteString(m_sValue);
			}

		public override string Caption
		{
			get
				{
				return m_sName;
				}
			}

		public string Name
		{
			get { return m_sName; }
			set
				{
				// Assigning the current name again does not mark the object dirty.
				if (value != m_sName)
					{
					m_sName = value;
					SetDirty(true);
					}
				}
			}

		public string Value
		{
			get { return m_sValue; }
			set
				{
				if (value != m_sValue)
					{
					m_sValue = value;
					SetDirty(false);
					}
				}
			}

		public override int CompareTo(object aObject)
		{
			ModelSetting aSetting = (ModelSetting)aObject;

			// This comparison is case-sensitive and culture-aware; a null name sorts before any
			// other.
			int nResult = string.Compare(m_sName, aSetting.m_sName);
			if (nResult == 0)
				nResult = this.OID.CompareTo(aSetting.OID);

			return nResult;
			}
		}
	}
