using System;
using System.Collections.Generic;
using System.Xml;

namespace Galvira.FinTS
{
	/// <summary>
	/// Thrown when an XML order or a segment does not fit its transmogrifier definition.
	/// </summary>
	public class FinTransmogrifierException : Exception
	{
		public FinTransmogrifierException(FinTransmogrifierExceptionCode nCode, string sMessage)
			: base(sMessage)
		{
			m_nCode = nCode;
		}

		public FinTransmogrifierExceptionCode Code
		{
			get { return m_nCode; }
		}

		private FinTransmogrifierExceptionCode m_nCode;
	}

	/// <summary>
	/// Converts one segment type and version between the FinTS syntax and XML, after a
	/// definition such as
	/// <c>&lt;seg t="Status" s="HIRMS" v="2"&gt;&lt;deg t="RequestRespState" n="99"&gt;&lt;de t="RespCode" f="dig" a="4" b="4"/&gt;...&lt;/deg&gt;&lt;/seg&gt;</c>.
	/// </summary>
	/// <remarks>
	/// The children of seg are the data element groups from DEG 2 on: a de fills a group with one
	/// element, a deg fills a group with its elements (nested degs are flattened). t is the XML tag,
	/// n the most repetitions (default 1), m the least (default 1, 0: optional), f the format
	/// (an, txt, code, id, dig, num, jn, dat, tim, wrt, cur, bin), a and b the least and most
	/// characters. seg may name a challenge class (cc, cp) and a visualisation class (vc).
	/// </remarks>
	public class FinTransmogrifier
	{
		public FinTransmogrifier(string sDefinition)
		{
			XmlDocument xmlDefinition = new XmlDocument();
			xmlDefinition.LoadXml(sDefinition);
			m_xeSeg = xmlDefinition.DocumentElement;
			if (m_xeSeg.LocalName != "seg")
				throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.BadSyntax, "Definition does not start with seg.");
			m_nSegmentVersion = _GetInt(m_xeSeg, "v", 0);
			m_nVisualizationClass = _GetInt(m_xeSeg, "vc", 0);
			m_nChallengeClass = _GetInt(m_xeSeg, "cc", 0);
		}

		/// <summary>The XML tag of the segment, e.g. "Status".</summary>
		public string SegmentTag
		{
			get { return m_xeSeg.GetAttribute("t"); }
		}

		public string SegmentType
		{
			get { return m_xeSeg.GetAttribute("s"); }
		}

		public int SegmentVersion
		{
			get { return m_nSegmentVersion; }
		}

		public int VisualizationClass
		{
			get { return m_nVisualizationClass; }
		}

		public int ChallengeClass
		{
			get { return m_nChallengeClass; }
		}

		public string ChallengeParameter
		{
			get { return m_xeSeg.HasAttribute("cp") ? m_xeSeg.GetAttribute("cp") : null; }
		}

		/// <summary>
		/// Converts a segment to a new XML document.
		/// </summary>
		public XmlDocument Transmogrify(FinSegment aSegment)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.AppendChild(_ToXml(aSegment, xmlDocument));
			return xmlDocument;
		}

		/// <summary>
		/// Converts a segment and appends it to xeParent.
		/// </summary>
		public void Transmogrify(FinSegment aSegment, XmlElement xeParent)
		{
			xeParent.AppendChild(_ToXml(aSegment, xeParent.OwnerDocument));
		}

		/// <summary>
		/// Converts an XML order to a segment, checking it against the definition.
		/// </summary>
		public FinSegment Transmogrify(XmlElement xeOrder)
		{
			FinSegment aSegment = new FinSegment(SegmentType, m_nSegmentVersion);
			int nDEG = 2;
			foreach (XmlElement xeDef in _Children(m_xeSeg))
			{
				List<XmlElement> vValues = _Occurrences(xeOrder, xeDef);
				int nRepeat = Math.Max(vValues.Count, 1);
				for (int i = 0; i < nRepeat; i++, nDEG++)
				{
					int nGD = 1;
					_FromXml(aSegment, xeDef, (i < vValues.Count) ? vValues[i] : null, nDEG, ref nGD);
				}
			}
			return aSegment;
		}

		#region Implementation

		private XmlElement _ToXml(FinSegment aSegment, XmlDocument xmlDocument)
		{
			if (aSegment.Type != SegmentType || aSegment.Version != m_nSegmentVersion)
				throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.SegmentMismatch,
					aSegment.Type + ":" + aSegment.Version + " does not fit " + SegmentType + ":" + m_nSegmentVersion);
			XmlElement xeSegment = xmlDocument.CreateElement(SegmentTag);
			int nDEG = 2;
			foreach (XmlElement xeDef in _Children(m_xeSeg))
			{
				int nMax = _GetInt(xeDef, "n", 1);
				for (int i = 0; i < nMax && (i == 0 || nDEG <= aSegment.MaxDEG); i++, nDEG++)
				{
					int nGD = 1;
					_ToXml(aSegment, xeDef, xeSegment, nDEG, ref nGD, true);
				}
			}
			return xeSegment;
		}

		/// <summary>
		/// Writes the element(s) of one definition at (nDEG, nGD) on; a group only when any of
		/// its elements has a value.
		/// </summary>
		private void _ToXml(FinSegment aSegment, XmlElement xeDef, XmlElement xeParent, int nDEG, ref int nGD, bool fOnce)
		{
			int nMax = fOnce ? 1 : _GetInt(xeDef, "n", 1);
			for (int i = 0; i < nMax && (i == 0 || nGD <= aSegment.MaxGD(nDEG)); i++)
			{
				XmlElement xe = xeParent.OwnerDocument.CreateElement(xeDef.GetAttribute("t"));
				if (xeDef.LocalName == "deg")
				{
					foreach (XmlElement xeChild in _Children(xeDef))
						_ToXml(aSegment, xeChild, xe, nDEG, ref nGD, false);
					if (xe.HasChildNodes)
						xeParent.AppendChild(xe);
				}
				else
				{
					string sValue = (xeDef.GetAttribute("f") == "bin")
						? _ToBase64(aSegment.GetBinaryElement(nDEG, nGD))
						: aSegment.GetStringElement(nDEG, nGD);
					nGD++;
					if (sValue != null)
					{
						xe.InnerText = sValue;
						xeParent.AppendChild(xe);
					}
				}
			}
		}

		/// <summary>
		/// Writes one occurrence of a definition (xeValue, or none) from (nDEG, nGD) on.
		/// </summary>
		private void _FromXml(FinSegment aSegment, XmlElement xeDef, XmlElement xeValue, int nDEG, ref int nGD)
		{
			if (xeDef.LocalName == "deg")
			{
				foreach (XmlElement xeChild in _Children(xeDef))
				{
					// an optional group that is absent only moves the position on
					List<XmlElement> vValues = (xeValue != null) ? _Occurrences(xeValue, xeChild) : new List<XmlElement>();
					int nRepeat = Math.Max(vValues.Count, 1);
					for (int i = 0; i < nRepeat; i++)
						_FromXml(aSegment, xeChild, (i < vValues.Count) ? vValues[i] : null, nDEG, ref nGD);
				}
				return;
			}

			if (xeValue != null)
			{
				string sValue = xeValue.InnerText;
				string sFormat = xeDef.GetAttribute("f");
				if (sValue.Length < _GetInt(xeDef, "a", 0))
					throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementTooShort, xeDef.GetAttribute("t") + " is too short.");
				if (sFormat == "bin")
				{
					aSegment.SetBinaryElement(nDEG, nGD, Convert.FromBase64String(sValue));
				}
				else
				{
					if (sValue.Length > _GetInt(xeDef, "b", int.MaxValue))
						throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementTooLong, xeDef.GetAttribute("t") + " is too long.");
					if (!_IsFormat(sFormat, sValue))
						throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.ElementFormat, xeDef.GetAttribute("t") + " is not of format " + sFormat + ".");
					aSegment.SetStringElement(nDEG, nGD, sValue);
				}
			}
			nGD++;
		}

		/// <summary>
		/// The children of xeParent with the tag of the definition, checked against its least and
		/// most number of occurrences.
		/// </summary>
		private static List<XmlElement> _Occurrences(XmlElement xeParent, XmlElement xeDef)
		{
			string sTag = xeDef.GetAttribute("t");
			List<XmlElement> vValues = new List<XmlElement>();
			foreach (XmlNode xn in xeParent.ChildNodes)
			{
				if (xn is XmlElement && xn.LocalName == sTag)
					vValues.Add((XmlElement)xn);
			}
			if (vValues.Count < _GetInt(xeDef, "m", 1))
				throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.TooFewElements, sTag + " is missing.");
			if (vValues.Count > _GetInt(xeDef, "n", 1))
				throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.TooManyElements, "Too many " + sTag + ".");
			return vValues;
		}

		private static bool _IsFormat(string sFormat, string sValue)
		{
			switch (sFormat)
			{
				case "dig":
				case "num":
				case "dat":
				case "tim":
					foreach (char c in sValue)
					{
						if (c < '0' || c > '9')
							return false;
					}
					return true;
				case "jn":
					return sValue == "J" || sValue == "N";
				case "wrt":
					// digits with one decimal comma, e.g. "12,50" or "100,"
					return sValue.IndexOf(',') >= 0 && sValue.IndexOf(',') == sValue.LastIndexOf(',')
						&& sValue.Replace(",", "").Length > 0 && _IsFormat("num", sValue.Replace(",", ""));
				case "an":
				case "txt":
				case "code":
				case "id":
				case "cur":
				case "":
					return true;
			}
			throw new FinTransmogrifierException(FinTransmogrifierExceptionCode.SyntaxElementFormatUnknown, "Unknown format " + sFormat + ".");
		}

		private static IEnumerable<XmlElement> _Children(XmlElement xeParent)
		{
			foreach (XmlNode xn in xeParent.ChildNodes)
			{
				if (xn is XmlElement)
					yield return (XmlElement)xn;
			}
		}

		private static int _GetInt(XmlElement xe, string sAttribute, int nDefault)
		{
			int n;
			return xe.HasAttribute(sAttribute) && int.TryParse(xe.GetAttribute(sAttribute), out n) ? n : nDefault;
		}

		private static string _ToBase64(FinByteBuffer aBuffer)
		{
			return (aBuffer == null) ? null : Convert.ToBase64String(aBuffer.Bytes, aBuffer.Offset, aBuffer.Length);
		}

		private XmlElement m_xeSeg;
		private int m_nSegmentVersion;
		private int m_nVisualizationClass;
		private int m_nChallengeClass;

		#endregion
	}

	/// <summary>
	/// The transmogrifiers of the segments an XML order application knows.
	/// </summary>
	public class FinTransmogrifierRepository
	{
		public FinTransmogrifierRepository(IEnumerable<FinTransmogrifier> vTransmogrifiers)
		{
			m_vTransmogrifiers = new List<FinTransmogrifier>(vTransmogrifiers);
		}

		public IEnumerable<FinTransmogrifier> Transmogrifiers
		{
			get { return m_vTransmogrifiers; }
		}

		/// <summary>
		/// Finds the transmogrifier with the given XML tag, or null.
		/// </summary>
		public FinTransmogrifier FindTransmogrifier(string sSegmentTag)
		{
			return m_vTransmogrifiers.Find(aTrans => aTrans.SegmentTag == sSegmentTag);
		}

		/// <summary>
		/// Finds the transmogrifier of a segment type and version, or null.
		/// </summary>
		public FinTransmogrifier FindTransmogrifier(string sSegmentType, int nSegmentVersion)
		{
			return m_vTransmogrifiers.Find(aTrans => aTrans.SegmentType == sSegmentType && aTrans.SegmentVersion == nSegmentVersion);
		}

		private List<FinTransmogrifier> m_vTransmogrifiers;
	}
}
