using System;
using System.Drawing;

namespace Galvira.VisionML
{
	/// <summary>
	/// A base class for various kindes of recognized text elements.
	/// </summary>
	public class TextRecogElement
	{
		//--- Constructor -----

		public TextRecogElement(PointF[] tCorners, string sText)
		{
			m_tCorners = tCorners;
			m_sText = sText;
		}

		//--- Properties -----

		/// <summary>
		/// The 4 corners of this text element.
		/// </summary>
		public PointF[] Corners
		{
			get { return m_tCorners; }
		}

		/// <summary>
		/// Get the coordinate of the left edge.
		/// </summary>
		public float Left
		{
			// Taking the min or max of two corners gives an axis-aligned box around a slightly
			// rotated element.
			get { return Math.Min(TopLeft.X, BottomLeft.X); }
		}

		/// <summary>
		/// Get the coordinate of the top edge.
		/// </summary>
		public float Top
		{
			// Y grows downwards, so the smaller value is the top edge.
			get { return Math.Min(TopLeft.Y, TopRight.Y); }
		}

		/// <summary>
		/// Get the coordinate of the right edge.
		/// </summary>
		public float Right
		{
			get { return Math.Max(TopRight.X, BottomRight.X); }
		}

		/// <summary>
		/// Get the coordinate of the bottom edge.
		/// </summary>
		public float Bottom
		{
			get { return Math.Max(BottomLeft.Y, BottomRight.Y); }
		}

		public PointF TopLeft
		{
			get
			{
				// Anything other than exactly four corners yields PointF.Empty, so every edge then
				// reads 0.
				if (m_tCorners == null || m_tCorners.Length!= 4) return PointF.Empty;
				// Corner order is top-left, top-right, bottom-right, bottom-left; the edge
				// properties depend on this order.
				return m_tCorners[0];
			}
		}

		public PointF TopRight
		{
			get
			{
				if (m_tCorners == null || m_tCorners.Length != 4) return PointF.Empty;
				return m_tCorners[1];
			}
		}

		public PointF BottomRight
		{
			get
			{
				if (m_tCorners == null || m_tCorners.Length != 4) return PointF.Empty;
				return m_tCorners[2];
			}
		}

		public PointF BottomLeft
		{
			get
			{
				if (m_tCorners == null || m_tCorners.Length != 4) return PointF.Empty;
				return m_tCorners[3];
			}
		}

		/// <summary>
		/// The text recognized for this element.
		/// </summary>
		public string Text
		{
			get { return m_sText; }
		}//Text

		//--- Methods -----

		public override string ToString()
		{
			return this.Text;
		}//ToString

		//--- Member Variables -----
		PointF[] m_tCorners;
		string m_sText;

	}//class TextRecogElement

}//namespace
