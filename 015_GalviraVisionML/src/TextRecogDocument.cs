using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Galvira.VisionML
{
	/// <summary>
	/// A document of recognized text, made up of blocks.
	/// </summary>
	public class TextRecogDocument
	{
		//--- Constructor -----

		public TextRecogDocument(TextRecogBlock[] vBlocks, int nWidth, int nHeight)
		{
			// Width and Height are used by layout rules, such as the envelope window region, so
			// they must match the corner coordinate space.
			m_vBlocks = vBlocks;
			m_nWidth = nWidth;
			m_nHeight = nHeight;
		}

		//--- Properties -----

		/// <summary>
		/// The blocks of text recognized in this document.
		/// </summary>
		public TextRecogBlock[] Blocks
		{
			get { return m_vBlocks; }
		}//Blocks

		public int Width
		{
			get { return m_nWidth; }
		}

		public int Height
		{
			get { return m_nHeight; }
		}

		/// <summary>
		/// Yields lines block by block in array order, which need not be top-to-bottom on the page.
		/// Throws if Blocks or any block's Lines is null.
		/// </summary>
		public IEnumerable<TextRecogLine> AllLines
		{
			get
			{
				foreach (TextRecogBlock aBlock in m_vBlocks)
				{
					foreach (TextRecogLine aLine in aBlock.Lines)
					{
						yield return aLine;
					}
				}//foreach
			}//get
		}

		//--- Methods -----

		public override string ToString()
		{
			StringBuilder sbDump = new StringBuilder();
			sbDump.AppendLine("---- TextRecogDocument BEGIN ----");
			// Debug dump only; the size is the page size given to the constructor, in the same
			// units as element corners.
			sbDump.AppendLine("Width = " + m_nWidth + " Height = " + m_nHeight);

			if (m_vBlocks != null)
			{
				foreach (TextRecogBlock aBlock in m_vBlocks)
				{
					sbDump.Append(aBlock.ToString());
				}//foreach
			}//if

			sbDump.AppendLine("---- TextRecogDocument END ----");

			return sbDump.ToString();
		}//ToString

		//--- Member Variables -----
		TextRecogBlock[] m_vBlocks;
		int m_nWidth;
		int m_nHeight;

	}//class TextRecogDocument
}
