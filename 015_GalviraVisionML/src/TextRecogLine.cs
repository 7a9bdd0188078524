/*
 * A recognised line keeps its own corners and full text, passed to the base element, plus the
 * array of smaller elements it is made of. FirstElement and ToString both read that array and both
 * allow it to be null.
 */
using System.Drawing;
using System.Text;

namespace Galvira.VisionML
{
	/// <summary>
	/// A line of recognized text.
	/// </summary>
	public class TextRecogLine : TextRecogElement
	{
		//--- Constructor -----

		public TextRecogLine(PointF[] tCorners, string sText, TextRecogElement[] vElements)
			: base(tCorners, sText)
		{
			m_vElements = vElements;
		}

		//--- Properties -----

		public TextRecogElement[] Elements
		{
			get { return m_vElements; }
		}//Elements

		public TextRecogElement FirstElement
		{
			get
			{
				TextRecogElement aElement = null;
				if (m_vElements != null && m_vElements.Length != 0)
				{
					aElement = m_vElements[0];
				}
				return aElement;
			}
		}

		//--- Methods -----

		public override string ToString()
		{
			StringBuilder sbDump = new StringBuilder();

			bool bFirst = true;
			// Produces, for example, [ {X=1, Y=2}-{X=9, Y=8} "Total", "12,50"] followed by a line
			// break. The corners fall back to PointF.Empty when there are not exactly four.
			sbDump.Append("[ " + TopLeft.ToString() + "-" + BottomRight.ToString() + " ");
			if (m_vElements != null)
			{
				foreach (TextRecogElement aElement in m_vElements)
				{
					if (!bFirst) sbDump.Append(", ");
					sbDump.Append("\"");
					sbDump.Append(aElement.Text);
					sbDump.Append("\"");
					bFirst = false;
				}//foreach
			}

			sbDump.AppendLine("]");

			return sbDump.ToString();
		}//ToString

		//--- Member Variables -----
		TextRecogElement[] m_vElements;

	}//class TextRecogLine

}//namespace
