/*
 * Holds one QIF transaction and converts it to and from QIF fields. QifReader passes each field
 * letter and value to SetField, and QifWriter calls WriteFields to emit them. The 'L' field packs
 * an optional account in brackets, a category and an optional class after '/'. _SetCategory splits
 * that field and _GetCategory rebuilds it.
 */
using System;
using System.Text;

namespace Galvira.Qif
{
	public class QifTransaction : QifDataItem
	{
		public QifDate Date
		{
			get { return m_tDate; }
			set { m_tDate = value; }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		public string Payee
		{
			get { return m_sPayee; }
			set { m_sPayee = value; }
		}

		public string Memo
		{
			get { return m_sMemo; }
			set { m_sMemo = value; }
		}

		public string Category
		{
			get { return m_sCategory; }
			set { m_sCategory = value; }
		}

		public string CategoryAccount
		{
			get { return m_sCategoryAccount; }
			set { m_sCategoryAccount = value; }
		}

		public string CategoryClass
		{
			get { return m_sCategoryClass; }
			set { m_sCategoryClass = value; }
		}

		internal override bool SetField(QifReader aReader, char chFieldLetter, string sFieldValue)
		{
			bool fSuccess = true;

			// A null value leaves the property unchanged and still returns true. Only an unhandled
			// letter returns false.
			if (sFieldValue != null)
			{
				switch (chFieldLetter)
				{
					case 'D':
						this.Date = aReader.ParseDate(sFieldValue);
						break;
					case 'T':
						this.Amount = aReader.ParseAmount(sFieldValue);
						break;
					case 'P':
						this.Payee = sFieldValue;
						break;
					case 'M':
						this.Memo = sFieldValue;
						break;
					case 'L':
						_SetCategory(sFieldValue);
						break;
					default:
						fSuccess = false;
						break;
				}
			}

			return fSuccess;
		}

		internal override void WriteFields(QifWriter aWriter)
		{
			// Fields are written in the order D, T, P, M, L. WriteField drops null or empty
			// values, so, for example, a missing memo writes no M line.
			aWriter.WriteField('D', aWriter.FormatDate(this.Date));
			aWriter.WriteField('T', aWriter.FormatAmount(this.Amount));
			aWriter.WriteField('P', this.Payee);
			aWriter.WriteField('M', this.Memo);
			aWriter.WriteField('L', _GetCategory());
		}

		private void _SetCategory(string sFieldValue)
		{
			// All three parts are reset, so a new 'L' field fully replaces the old one.
			m_sCategory = null;
			m_sCategoryAccount = null;
			m_sCategoryClass = null;

			if (sFieldValue == null || sFieldValue.Length == 0)
				return;

			// "[Savings]Food/Home" sets account "Savings", and the remaining "Food/Home" is split
			// below. A '[' without a ']' throws QifException.
			if (sFieldValue[0] == '[')
			{
				int nBracket = sFieldValue.IndexOf(']');
				if (nBracket < 0)
					throw new QifException();

				m_sCategoryAccount = sFieldValue.Substring(1, nBracket - 1);
				// "[Savings]" on its own leaves the category and class null.
				if (sFieldValue.Length == nBracket + 1)
					return;

				sFieldValue = sFieldValue.Substring(nBracket + 1);
			}


			int nSlash = sFieldValue.IndexOf('/');
			// The text is split at the first slash: "Food/Home" gives category "Food" and class
			// "Home". A trailing slash is not split, so "Food/" stays as the category.
			if (nSlash >= 0 && sFieldValue.Length > nSlash + 1)
			{
				m_sCategoryClass = sFieldValue.Substring(nSlash + 1);
				sFieldValue = sFieldValue.Substring(0, nSlash);
			}

			m_sCategory = sFieldValue;
		}

		private string _GetCategory()
		{
			// Gives "[Savings]Food/Home" back from the three parts, leaving out empty ones. With
			// all parts empty it returns "", and WriteField then writes no L line.
			StringBuilder sb = new StringBuilder(80);

			if (m_sCategoryAccount != null && m_sCategoryAccount.Length > 0)
			{
				sb.Append('[');
				sb.Append(m_sCategoryAccount);
				sb.Append(']');
			}
			if (m_sCategory != null && m_sCategory.Length > 0)
			{
				sb.Append(m_sCategory);
			}
			if (m_sCategoryClass != null && m_sCategoryClass.Length > 0)
			{
				sb.Append('/');
				sb.Append(m_sCategoryClass);
			}

			return sb.ToString();
		}


		private QifDate m_tDate;
		private decimal m_dAmount;
		private string m_sPayee;
		private string m_sMemo;
		private string m_sCategory;
		private string m_sCategoryAccount;
		private string m_sCategoryClass;
	}
}
