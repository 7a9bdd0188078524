using System.Drawing;
using System.Text;

namespace Galvira.VisionML
{
	/// <summary>
	/// A section or paragraph of recognized text.
	/// </summary>
	public class TextRecogBlock : TextRecogElement
	{
		//--- Constructor -----

		public TextRecogBlock(PointF[] tCorners, string sText, TextRecogLine[] vLines)
			: base(tCorners, sText)
		{
			// The array is kept by reference, not copied.
			m_vLines = vLines;
		}

		//--- Properties -----

		/// <summary>
		/// The lines of this block as an array of lines from top of block to bottom.
		/// </summary>
		public TextRecogLine[] Lines
		{
			get { return m_vLines; }
		}//Lines

		/// <summary>
		/// Null when the block has no lines, so callers must check before using it.
		/// </summary>
		public TextRecogLine FirstLine
		{
			get
			{
				TextRecogLine aLine = null;
				if (m_vLines != null && m_vLines.Length != 0)
				{
					aLine = m_vLines[0];
				}
				return aLine;
			}
		}

		//--- Methods -----

		public override string ToString()
		{
			StringBuilder sbDump = new StringBuilder();
			sbDump.AppendLine("[[[");

			// Lines are appended as-is; each line's ToString already ends with a newline.
			if (m_vLines != null)
			{
				foreach (TextRecogLine aLine in m_vLines)
				{
					sbDump.Append(aLine.ToString());
				}//foreach
			}//if

			sbDump.AppendLine("]]]");

			return sbDump.ToString();
		}//ToString

		//--- Member Variables -----
		TextRecogLine[] m_vLines;

	}//class TextRecogBlock

}//namespace
