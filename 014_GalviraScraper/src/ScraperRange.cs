using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Galvira.Interweb;
using Galvira.Util;

namespace Galvira.Scraper
{
	/// <summary>
	/// Represents a range of text within the HTML of a web page.
	/// Provides convenient methods for scraping values from the HTML source.
	/// </summary>
	/// <remarks>
	/// A ScraperRange can be used to select HTML components like form elements and
	/// anchor tags, or to scrape attributes of form elements and anchor tags.
	/// </remarks>
	public class ScraperRange
	{
		//constructors
		//

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperRange"/> class using entire HTML text.
		/// </summary>
		/// <param name="sHtml">The entire HTML source of a web page.</param>
		public ScraperRange(string sHtml)
		{
			// A null page gives a zero-length range, which IsNull treats as null.
			m_sHtml = sHtml;
			m_nOffset = 0;
			m_nLength = (sHtml != null) ? sHtml.Length : 0;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperRange"/> class at an offset in HTML text until the end of the HTML source.
		/// </summary>
		/// <param name="sHtml">The entire HTML source of a web page.</param>
		/// <param name="nOffset">The offset where the range begins.</param>
		public ScraperRange(string sHtml, int nOffset)
		{
			m_sHtml = sHtml;
			m_nOffset = nOffset;
			// The range runs to the end of the page, e.g. a page of length 500 with offset 120
			// gives length 380.
			m_nLength = sHtml.Length - nOffset;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperRange"/> class
		/// at an offset with a specific length in HTML text.
		/// </summary>
		/// <param name="sHtml">The entire HTML source of a web page.</param>
		/// <param name="nOffset">The offset where the range begins.</param>
		/// <param name="nLength">The length of the text range.</param>
		public ScraperRange(string sHtml, int nOffset, int nLength)
		{
			m_sHtml = sHtml;
			m_nOffset = nOffset;
			m_nLength = nLength;
		}

		/// <summary>
		/// Private constructor for a "null" ScraperRange
		/// </summary>
		private ScraperRange()
		{
		}



		//subrange operations
		//

		/// <summary>
		/// Returns a sub-range at the given (zero-based) offset within the HTML source until end of this range.
		/// </summary>
		/// <param name="nOffset">The offset within the HTML source where the sub-range begins.</param>
		/// <returns>A new ScraperRange instance representing a text range in the HTML.</returns>
		public ScraperRange SubRange(int nOffset)
		{
			// The new range ends where this one ends. For offset 40 in a range ending at 100, the
			// length is 60.
			int nLen = EndOffset - nOffset;
			return new ScraperRange(m_sHtml, nOffset, nLen);
		}

		/// <summary>
		/// Returns a sub-range at the given (zero-based) offset within the HTML source with a given length.
		/// </summary>
		/// <param name="nOffset">The offset within the HTML source where the sub-range begins.</param>
		/// <param name="nLength">The length of the sub-range.</param>
		/// <returns>A new ScraperRange instance representing a text range in the HTML.</returns>
		public ScraperRange SubRange(int nOffset, int nLength)
		{
			return new ScraperRange(m_sHtml, nOffset, nLength);
		}

		//members
		private string m_sHtml;
		private int m_nOffset;
		private int m_nLength;

		//properties
		//

		/// <summary>
		/// Returns the HTML page for which this range was created.
		/// </summary>
		public string HtmlPage
		{
			get
			{
				return m_sHtml;
			}
		}

		/// <summary>
		/// Returns the (zero-based) offset of this range within the HTML source.
		/// </summary>
		public int Offset
		{
			get
			{
				return m_nOffset;
			}
		}

		/// <summary>
		/// Returns the end offset of this range within the HTML source.
		/// </summary>
		public int EndOffset
		{
			get
			{
				return m_nOffset + m_nLength;
			}
		}

		/// <summary>
		/// Returns the text in this range.
		/// </summary>
		/// <returns>The text.</returns>
		public string HtmlRange
		{
			get
			{
				if (IsNull) return null;
				// The raw slice is entity-decoded, so "&amp;" comes back as "&".
				return HtmlUtil.HtmlDecode(m_sHtml.Substring(m_nOffset, m_nLength));
			}
		}

		/// <summary>
		/// Returns the text in this range.
		/// </summary>
		/// <returns>The text.</returns>
		public string HtmlText
		{
			get
			{
				// Tags are stripped from the raw slice before its one decode, so "&lt;b&gt;" stays
				// text, and the result is trimmed with no length limit.
				if (IsNull) return null;
				return ScraperUtil.Trim(HtmlUtil.HtmlDecode(HtmlUtil.StripHtmlTags(m_sHtml.Substring(m_nOffset, m_nLength))), int.MaxValue);
			}
		}

		/// <summary>
		/// Returns True if this is a "null" ScraperRange, False if not.
		/// </summary>
		public bool IsNull
		{
			get
			{
				// A zero-length range counts as null even when the page text exists.
				return (m_sHtml == null) || (m_nLength == 0);
			}
		}

		//scraping methods
		//


		/// <summary>
		/// Special <see cref="ScraperRange"/> instance representing a zero-length range, const.
		/// </summary>
		public static readonly ScraperRange Null = new ScraperRange();


		public ScraperRange ScrapeElement(string sTag, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			return this.ScrapeElement(sTag, null, null, nPart);
		}

		public ScraperRange ScrapeElement(string sTag, string sAttrName, string sWithAttrValue, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			// A maximum count of 1 stops the scan after the first matching element.
			ScraperRange[] vs = this.ScrapeAllElements(sTag, sAttrName, sWithAttrValue, 1, nPart);
			if ((vs != null) && (vs.Length == 1)) return vs[0];
			return ScraperRange.Null;
		}

		public ScraperRange ScrapeElementByClassname(string sTag, string sClassnames, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			return this.ScrapeElement(sTag, "class", sClassnames, nPart);
		}

		public ScraperRange ScrapeElementByPosition(string sTag, int nPos, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			return this.ScrapeElementByPosition(sTag, null, null, nPos, nPart);
		}

		public ScraperRange ScrapeElementByPosition(string sTag, string sAttribute, string sValue, int nPos, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			// A null range is returned unchanged, which is equivalent to ScraperRange.Null for
			// callers testing IsNull.
			if (this.IsNull) return this;
			//
			for (Match oMatch = _BuildElementTagRegex(sTag).Match(m_sHtml, m_nOffset, m_nLength); oMatch.Success; oMatch = oMatch.NextMatch())
			{
				string sAttrs = oMatch.Groups[1].Value;
				if (sAttribute != null)
				{
					string sVal = _ParseAttribute(sAttrs, sAttribute);
					// When filtering by attribute, the value must match exactly and
					// case-sensitively. Unlike ScrapeAllElements, class names are not split here.
					if ((sVal == null) || (sVal != sValue)) continue;
				}
				// nPos counts only matching elements, and zero selects the current one. For
				// example, nPos 2 returns the third matching tag.
				if (nPos == 0)
				{
					//
					int nStart = 0, nEnd = 0;
					int _;
					switch (nPart)
					{
					case ScraperElementPart.TagOnly:
						nStart = oMatch.Index;
						nEnd = oMatch.Index + oMatch.Length;
						break;

					case ScraperElementPart.OuterHtml:
						nStart = oMatch.Index;
						// The outer range includes the closing tag itself, as in ScrapeAllElements.
						this._FindEndTag(sTag, oMatch.Index + oMatch.Length, out nEnd);
						break;

					case ScraperElementPart.InnerHtml:
						nStart = oMatch.Index + oMatch.Length;
						nEnd = this._FindEndTag(sTag, oMatch.Index + oMatch.Length, out _);
						break;
					}
					// If no closing tag is found, _FindEndTag returns this range's end, so the
					// element runs to the end of the range.
					return new ScraperRange(m_sHtml, nStart, nEnd - nStart);
				}
				nPos--;
			}
			return ScraperRange.Null;
		}

		public ScraperRange[] ScrapeAllElements(string sTag, string sAttrName = null, string sWithAttrValue = null, int nMaxCount = int.MaxValue, ScraperElementPart nPart = ScraperElementPart.InnerHtml)
		{
			// An empty tag would build a regex matching any "<", so it is rejected.
			if (string.IsNullOrEmpty(sTag)) throw new ArgumentException("tag");
			if (nMaxCount < 0) throw new ArgumentException("maxCount");
			if (this.IsNull) return new ScraperRange[0];
			//
			List<ScraperRange> v = new List<ScraperRange>();
			Regex oTagRegex = _BuildElementTagRegex(sTag);
			int iNext = 0;
			// Each pass starts after the previous element's closing tag (iNext), so nested
			// elements of the same tag are not returned separately.
			for (int i = m_nOffset, iEnd = this.EndOffset; (i < iEnd) && (nMaxCount > 0); nMaxCount--, i = iNext)
			{
				Match oMatch = null;
				// Tags are skipped until one has the attribute and, if a value is given, a
				// matching value.
				if (sAttrName != null)
				{
					oMatch = oTagRegex.Match(m_sHtml, i, iEnd - i);
					while (oMatch.Success)
					{
						string sAttrs = oMatch.Groups[1].Value;
						string sVal = _ParseAttribute(sAttrs, sAttrName);
						// For "class", the match succeeds if any class listed in sWithAttrValue is
						// present on the element (see _MatchAttribute).
						if ((sVal != null) && ((sWithAttrValue == null) || _MatchAttribute(sAttrName, sVal, sWithAttrValue)))
						{
							break;
						}
						oMatch = oMatch.NextMatch();
					}
				}
				else
				{
					oMatch = oTagRegex.Match(m_sHtml, i, iEnd - i);
				}

				//see if a match was found
				if (!oMatch.Success) break;

				//the <tag>
				int iTagStart = oMatch.Index;
				int iTagEnd = oMatch.Index + oMatch.Length;

				//find the </tag> and the next offset to scan
				int iTagClose = _FindEndTag(sTag, oMatch.Index + oMatch.Length, out iNext);

				//range
				int iStart = 0, iEnd2 = 0;
				switch (nPart)
				{
				case ScraperElementPart.TagOnly:
					iStart = iTagStart;
					iEnd2 = iTagEnd;
					break;
					
				case ScraperElementPart.OuterHtml:
					iStart = iTagStart;
					// The outer range includes the closing tag itself.
					iEnd2 = iNext;
					break;

				case ScraperElementPart.InnerHtml:
					iStart = iTagEnd;
					iEnd2 = iTagClose;
					break;
				}

				//add the range of the element
				v.Add(new ScraperRange(m_sHtml, iStart, iEnd2 - iStart));
			}
			return v.ToArray();
		}

		public string ScrapeValue(string sRegex)
		{
			if (sRegex == null) throw new ArgumentNullException();
			if (this.IsNull) return null;
			//
			Match oMatch = new Regex(sRegex, RegexOptions.IgnoreCase).Match(m_sHtml, m_nOffset, m_nLength);
			string sVal = null;
			if (oMatch.Success)
			{
				// The first capture group is preferred; the whole match is used only when the
				// pattern has no groups.
				if (oMatch.Groups.Count > 1)
				{
					sVal = oMatch.Groups[1].Value;
				}
				else
				{
					sVal = oMatch.Value;
				}
				sVal = HtmlUtil.HtmlDecode(sVal);
			}
			return sVal;
		}

		public string ScrapeInputValue(string sInputName)
		{
			return this.ScrapeAttribute("input", sInputName, "name", "value");
		}

		public string[] ScrapeInputValues(string sInputName)
		{
			return this.ScrapeAttributes("input", sInputName, "name", "value");
		}

		public ScraperRange ScrapeForm(out string sFormAction, string sFormName, string sNameAttribute = "name")
		{
			// Without a form name, the first form in the range is taken regardless of its
			// attributes.
			if (sFormName == null) sNameAttribute = null;
			ScraperRange aForm = this.ScrapeElement("form", sNameAttribute, sFormName, ScraperElementPart.OuterHtml);
			// A missing form yields Null, so the action comes back null.
			sFormAction = aForm.ScrapeAttribute("form", "action");
			return aForm;
		}

		public string ScrapeFormAction(string sFormName, string sNameAttribute = "name")
		{
			return this.ScrapeAttribute("form", sFormName, sNameAttribute, "action");
		}

		public string ScrapeLink(string sLinkName, string sNameAttribute = "id")
		{
			return this.ScrapeAttribute("a", sLinkName, sNameAttribute, "href");
		}

		public string ScrapeLinkContaining(string sContains)
		{
			if (this.IsNull) return null;
			string sUrl = null;
			Regex oRegexTag = _BuildElementTagRegex("a");
			for (Match oMatch = oRegexTag.Match(m_sHtml, m_nOffset, m_nLength); oMatch.Success; oMatch = oMatch.NextMatch())
			{
				string sAttrs = oMatch.Groups[1].Value;

				//find end of <a> tag
				int iInnerStart = oMatch.Index + oMatch.Length;

				//find </a> to include this entire link
				int _, iInnerEnd = this._FindEndTag("a", iInnerStart, out _);
				// Defensive skip for a closing position before the link's content.
				if (iInnerEnd < iInnerStart) continue;

				string sText = HtmlUtil.HtmlDecode(m_sHtml.Substring(iInnerStart, iInnerEnd - iInnerStart));
				// The search is an ordinal, case-sensitive search on the decoded link content,
				// which may still contain markup. The first matching link wins.
				if (sText.Contains(sContains))
				{
					sUrl = _ParseAttribute(sAttrs, "href");
					sUrl = HtmlUtil.HtmlDecode(sUrl);
					break;
				}
			}
			return sUrl;
		}

		public string ScrapeAttribute(string sTag, string sValueAttribute)
		{
			return this.ScrapeAttribute(sTag, null, null, sValueAttribute);
		}

		public string ScrapeAttribute(string sTag, string sName, string sNameAttribute, string sValueAttribute)
		{
			if (this.IsNull) return null;
			//
			string sVal = null;
			Regex oRegexAction = _BuildElementTagRegex(sTag);
			for (Match oMatch = oRegexAction.Match(m_sHtml, m_nOffset, m_nLength); oMatch.Success; oMatch = oMatch.NextMatch())
			{
				string sAttrs = oMatch.Groups[1].Value;
				if (sNameAttribute != null)
				{
					string sAttrName = _ParseAttribute(sAttrs, sNameAttribute);
					// The name comparison ignores case, and an element without the name attribute
					// is skipped.
					if (string.IsNullOrEmpty(sAttrName) || (string.Compare(sAttrName, sName, true) != 0)) continue;
				}
				// If the first matching tag lacks the value attribute, null is returned; later
				// tags are not examined.
				sVal = _ParseAttribute(sAttrs, sValueAttribute);
				sVal = HtmlUtil.HtmlDecode(sVal);
				break;
			}
			return sVal;
		}

		public string[] ScrapeAttributes(string sTag, string sName, string sNameAttribute, string sValueAttribute)
		{
			if (this.IsNull) return null;
			//
			List<string> v = new List<string>();
			Regex oRegexAction = _BuildElementTagRegex(sTag);
			for (Match oMatch = oRegexAction.Match(m_sHtml, m_nOffset, m_nLength); oMatch.Success; oMatch = oMatch.NextMatch())
			{
				string sAttrs = oMatch.Groups[1].Value;
				if (sNameAttribute != null)
				{
					string sAttrName = _ParseAttribute(sAttrs, sNameAttribute);
					if (string.IsNullOrEmpty(sAttrName) || (string.Compare(sAttrName, sName, true) != 0)) continue;
				}
				string sVal = _ParseAttribute(sAttrs, sValueAttribute);
				// Empty or missing values are left out, so the array can be shorter than the
				// number of matching tags.
				if (!string.IsNullOrEmpty(sVal))
				{
					sVal = HtmlUtil.HtmlDecode(sVal);
					v.Add(sVal);
				}
			}
			return v.ToArray();
		}

		public void AddAllInputs(UrlQueryParams aQuery)
		{
			// Scrape all input types
			int i = this.Offset;
			// Each step continues after the previous input tag, so every input in the range is
			// visited once.
			while (i < this.EndOffset)
			{
				ScraperRange aInputSlice = this.SubRange(i).ScrapeElement("input", ScraperElementPart.TagOnly);
				if (aInputSlice.IsNull) break;
				string sInputName = aInputSlice.ScrapeAttribute("input", "name");
				string sInputValue = aInputSlice.ScrapeAttribute("input", "value");
				// Unnamed inputs are not added. A named input without a value is added with a null
				// value.
				if (sInputName != null)
					aQuery.Add(sInputName, sInputValue);
				i = aInputSlice.EndOffset;
			}
		}

		/// <summary>
		/// Returns the text in this range.
		/// </summary>
		public override string ToString()
		{
			return this.HtmlRange;
		}

		//====== Private Methods ======

		private static Regex _BuildElementTagRegex(string sTag)
		{
			// The tag name is inserted unescaped into the pattern, and group 1 captures the
			// attribute text. The name must end after sTag, so "<a" does not match "<abbr ...>".
			return new Regex("<" + sTag + @"(?![\w-])\s*([^>]*)>", RegexOptions.IgnoreCase);
		}

		private int _FindEndTag(string sTag, int nStartOffset, out int nEndOffset)
		{
			Regex oRegexTag = _BuildElementTagRegex(sTag);
			string sEndTagMatch = "</" + sTag + ">";
			// The search starts just after an opening tag, so one close is already owed.
			int iNesting = 1; // there is open tag already, find its matching close
			int iTagClose = this.EndOffset;
			nEndOffset = this.EndOffset;
			while (iNesting > 0)
			{
				iTagClose = m_sHtml.IndexOf(sEndTagMatch, nStartOffset, this.EndOffset - nStartOffset, StringComparison.OrdinalIgnoreCase);
				// An unclosed element returns the range end, and nEndOffset also stays at the
				// range end.
				if (iTagClose < 0) return this.EndOffset;

				Match oAnchorMatch = oRegexTag.Match(m_sHtml, nStartOffset, this.EndOffset - nStartOffset);
				int iTagAnchor = oAnchorMatch.Success ? oAnchorMatch.Index : this.EndOffset;
				// A nested opening tag before the next close adds one level that must be closed
				// first.
				if (iTagAnchor < iTagClose)
				{
					nStartOffset = iTagAnchor + oAnchorMatch.Length;
					iNesting++;
				}
				else
				{
					iNesting--;
					nStartOffset = iTagClose + sEndTagMatch.Length;
				}
			}
			// nEndOffset points past "</tag>"; the return value points at its "<".
			nEndOffset = iTagClose + sEndTagMatch.Length;
			return iTagClose;
		}

		private static bool _MatchAttribute(string sAttrName, string sAttrValue, string sWithAttrValue)
		{
			//for special treatment
			if (sAttrName == "class")
			{
				//split classname into list of classes
				string[] vClasses = sWithAttrValue.Split();
				return _MatchClass(sAttrValue, vClasses);
			}
			
			//generic string match
			return (sAttrValue == sWithAttrValue);
		}

		private static bool _MatchClass(string sAttrValue, string[] vsClasses)
		{
			if (string.IsNullOrEmpty(sAttrValue)) return false;
			// Classes on the element are compared case-sensitively and as whole words.
			string[] vs = sAttrValue.Split();
			bool fMatch = false;
			foreach (string s in vsClasses)
			{
				if (Array.IndexOf(vs, s) >= 0)
				{
					fMatch = true;
					break;
				}
			}
			return fMatch;
		}

		/// <summary>
		/// Parses HTML attribute values
		/// </summary>
		/// <param name="sAttrs">The attributes text of a tag.</param>
		/// <param name="sAttrName">The name of the attribute to find.</param>
		/// <returns>The attribute value, or null if the attribute was not found.</returns>
		private static string _ParseAttribute(string sAttrs, string sAttrName)
		{
			//parsing states
			State ns = State.STARTNAME;
			StringBuilder oAttrName = new StringBuilder();
			StringBuilder oAttrValue = new StringBuilder();
			char chQuote = '\0';

			//parse the attributes
			for (int i = 0; (i < sAttrs.Length) && (ns != State.DONE); i++)
			{
				char ch = sAttrs[i];
				bool fSpace = Char.IsWhiteSpace(ch);
				switch (ns)
				{
				case State.STARTNAME:
					if (ch == '/')
					{
						// "/" between attributes ends the scan; in an unquoted value such as
						// href=/a/b, only a "/" at the end of the tag does.
						ns = State.DONE; //for self-closing tag, no more attributes
					}
					else if (!fSpace)
					{
						oAttrName.Append(ch);
						ns = State.COLLECTNAME;
					}
					break;

				case State.COLLECTNAME:
					if (fSpace) //<input name="foo" >
					{
						ns = State.FINDEQUAL; //find next non-blank char, and that should be '='
					}
					else if (ch == '=')
					{
						ns = State.STARTVALUE;
					}
					else if (ch == '/')
					{
						ns = State.DONE; //for self-closing tag, no more attributes
					}
					else
					{
						oAttrName.Append(ch);
					}
					break;

				case State.FINDEQUAL:
					if (ch == '=')
					{
						ns = State.STARTVALUE;
					}
					else if (ch == '/')
					{
						ns = State.DONE; //for self-closing tag, no more attributes
					}
					else if (!fSpace)
					{
						//check if attribute name just scanned actually matches the search name
						if (string.Compare(oAttrName.ToString(), sAttrName, true) == 0)
						{
							ns = State.DONE; //finished scanning our attribute - return its value
						}
						else
						{
							oAttrName.Length = 0;
							oAttrName.Append(ch);
							ns = State.COLLECTNAME; //name was wrong - ch starts the next name
						}
					}
					break;

				case State.STARTVALUE:
					if ((ch == '\'') || (ch == '"'))
					{
						chQuote = ch;
						ns = State.COLLECTQUOTEDVALUE;
					}
					else if (!fSpace)
					{
						oAttrValue.Append(ch);
						ns = State.COLLECTVALUE;
					}
					break;

				case State.COLLECTVALUE:
					if ((ch == '/') && (i == sAttrs.Length - 1))
					{
						ns = State.DONE; //for self-closing tag, no more attributes
					}
					else if (fSpace) //<input type=hidden >
					{
						//check if attribute name just scanned actually matches the search name
						if (string.Compare(oAttrName.ToString(), sAttrName, true) == 0)
						{
							ns = State.DONE; //finished scanning our attribute - return its value
						}
						else
						{
							oAttrName.Length = 0;
							oAttrValue.Length = 0;
							ns = State.STARTNAME; //name was wrong - start again...
						}
					}
					else
					{
						oAttrValue.Append(ch);
					}
					break;

				case State.COLLECTQUOTEDVALUE: //<input type="hidden">
					if (ch == chQuote)
					{
						//check if attribute name just scanned actually matches the search name
						if (string.Compare(oAttrName.ToString(), sAttrName, true) == 0)
						{
							ns = State.DONE; //finished scanning our attribute - return its value
						}
						else
						{
							oAttrName.Length = 0;
							oAttrValue.Length = 0;
							ns = State.STARTNAME; //name was wrong - start again...
						}
					}
					else
					{
						oAttrValue.Append(ch);
					}
					break;
				}
			}

			//check that reached end of scanner with valid attribute
			if (string.Compare(oAttrName.ToString(), sAttrName, true) == 0)
			{
				return oAttrValue.ToString();
			}
			return null; //no attribute found
		}

		private enum State
		{
			STARTNAME,
			COLLECTNAME,
			FINDEQUAL,
			STARTVALUE,
			COLLECTVALUE,
			COLLECTQUOTEDVALUE,
			DONE,
		}
	}
}
