using System.Xml;

namespace Galvira.Util
{
	/// <summary>
	/// Small helpers for walking XML documents.
	/// </summary>
	internal static class XmlUtil
	{
		/// <summary>
		/// The next sibling that is an element (text, whitespace and comments are skipped), or
		/// null.
		/// </summary>
		public static XmlElement NextSibling(XmlElement aElement)
		{
			XmlNode aNode = aElement.NextSibling;
			while (aNode != null && !(aNode is XmlElement))
				aNode = aNode.NextSibling;

			return (XmlElement)aNode;
		}
	}
}
