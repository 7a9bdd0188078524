using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Galvira.Scraper;

namespace Galvira.Util
{
  public static class ScraperHelper
  {
    #region Generic XML/HTML scraper

    // Scrape an element from the given source text. View the source as a tree structure of tagged elements, which contain other elements and/or text.
    // We want to scrape a specific element but ignoring any child elements within it.
    // We know one of the attributes of the tag and its value. Often that is the classname. However, an element can have multiple classnames. This routine
    // will match element(s) that have the given classname value anywhere in the list of classnames.

    // Scrape an element by classname, e.g. <a class="link notToday">text</a>
    public static string ScrapeElementByClassname(string sHtml, string sTag, string sClassname, out string sActualClassnames)
    {
      // Look for tag in the source
      string sTagRegex = "<" + sTag + "\\s([^>]*)>";

      // The class attribute must be quoted and followed by whitespace; the padded attribute list
      // below guarantees a trailing space even when class is the last attribute.
      string sClassAttributeRegex = "\\sclass\\s*=\\s*[\"']([^\"']*)[\"']\\s";

      Regex re = new Regex(sTagRegex);

      for (Match m = re.Match(sHtml); m.Success; m = m.NextMatch())
      {
        Group gAttributesList = m.Groups[1];
        string sAttributesList = " " + gAttributesList.Value.Trim() + " "; // need to surround with a space so our regex works

        // Make sure the tag has the given attribute name and value
        Match mClass = Regex.Match(sAttributesList, sClassAttributeRegex);
        // A tag without a class attribute, or whose class list lacks the wanted name, is skipped
        // and the search continues with the next tag of the same name.
        if (mClass.Success)
        {
          string sClassnameList = mClass.Groups[1].Value;
          // Split() with no arguments splits on any whitespace, so "link  notToday" yields an
          // empty entry too; only an exact, case-sensitive name match counts.
          string[] avClassnames = sClassnameList.Split();
          if (Array.IndexOf(avClassnames, sClassname) >= 0)
          {
            sActualClassnames = sClassnameList;
            int nTagAttrListEnd = m.Index + m.Length;
            // The value runs to the first closing tag of the same name, so a nested element with
            // the same tag name cuts the value short; child elements of other tags stay in the
            // returned text.
            int nValueEnd = sHtml.IndexOf("</" + sTag + ">", nTagAttrListEnd);
            if (nValueEnd >= nTagAttrListEnd)
            {
              string sValue = sHtml.Substring(nTagAttrListEnd, nValueEnd - nTagAttrListEnd);

              // Need to decode all encoded HTML entities
              sValue = HtmlUtil.HtmlDecode(sValue);

              return sValue;
            }
          }
        }
      }

      // The out parameter must be assigned on every path, so it is null whenever no element was
      // found.
      sActualClassnames = null;
      return null; // could not scrape that element
    }

    // Scrape an element by an attribute-value pair, e.g. <a href="fgdlhglkdfjdfg" class="link notToday">text</a>
    public static string ScrapeElement(string sHtml, string sTag, string sAttribute, string sValue)
    {
      // Look for tag in the source
      string sTagRegex = "<" + sTag + "\\s([^>]*)>";

      // The attribute name is inserted into the pattern unescaped, so regex metacharacters in it
      // change the match.
      string sAttributeRegex = "\\s" + sAttribute + "\\s*=\\s*[\"']([^\"']*)[\"']\\s";

      Regex re = new Regex(sTagRegex);

      for (Match m = re.Match(sHtml); m.Success; m = m.NextMatch())
      {
        Group gAttributesList = m.Groups[1];
        string sAttributesList = " " + gAttributesList.Value.Trim() + " "; // need to surround with a space so our regex works

        // Make sure the tag has the given attribute name and value
        Match mAttr = Regex.Match(sAttributesList, sAttributeRegex);
        if (mAttr.Success)
        {
          string sAttrValue = mAttr.Groups[1].Value;
          // The comparison is exact and case-sensitive; a tag whose attribute differs only in
          // spacing or case is skipped.
          if (sAttrValue == sValue)
          {
            int nTagAttrListEnd = m.Index + m.Length;
            int nValueEnd = sHtml.IndexOf("</" + sTag + ">", nTagAttrListEnd);
            if (nValueEnd >= nTagAttrListEnd)
            {
              string sElementValue = sHtml.Substring(nTagAttrListEnd, nValueEnd - nTagAttrListEnd);

              // Need to decode all encoded HTML entities
              sElementValue = HtmlUtil.HtmlDecode(sElementValue);

              return sElementValue;
            }
          }
        }
      }

      return null; // could not scrape that element
    }

    #endregion

    #region Sparkasse scraper

    // Scrape just the contents from the element defined by the next regex. In the regex, the desired value must be a parenthesized sub-expression.
    public static string ScrapeValue(string sHtml, string sRegex)
    {
      // The caller's pattern must contain at least one group; without one, Groups[1] is
      // unsuccessful and its Value is an empty string rather than null.
      Regex re = new Regex(sRegex);
      Match m = re.Match(sHtml);

      string sValue = null;
      if (m.Success)
      {
        // Only the first match is used; null means no match, whereas an empty string means the
        // group matched nothing.
        sValue = m.Groups[1].Value;

        // Need to decode all encoded HTML entities
        sValue = HtmlUtil.HtmlDecode(sValue);
      }

      return sValue;
    }

    // Scrape an <input name="mn003ph_xxxx" value="82201500"> tag for its value, i.e. "82201500"
    public static string ScrapeInputValue(string sHtml, string sInputName)
    {
      return ScrapeAttribute(sHtml, "input", sInputName, "name", "value");
    }

    public static string[] ScrapeInputValues(string sHtml, string sInputName)
    {
      return _ScrapeAttributes(sHtml, "input", sInputName, "name", "value");
    }

    public static string ScrapeFormAction(string sHtml, string sFormName, string sNameAttribute="name")
    {
      return ScrapeAttribute(sHtml, "form", sFormName, sNameAttribute, "action");
    }

    public static string ScrapeLink(string sHtml, string sLinkName, string sNameAttribute="id")
    {
      return ScrapeAttribute(sHtml, "a", sLinkName, sNameAttribute, "href");
    }

    public static string ScrapeAttribute(string sHtml, string sTag, string sValueAttribute)
    {
      string[] asResults = _ScrapeAttributes(sHtml, sTag, sValueAttribute);
      // Returns the value from the first matching tag in document order; null when no tag carries
      // the attribute.
      if (asResults.Length <= 0)
      {
        return null;
      }
      return asResults[0];
    }

    #endregion

    #region Sparkasse scraper helper

    public static string ScrapeAttribute(string sHtml, string sTag, string sName, string sNameAttribute, string sValueAttribute)
    {
      string[] asResults = _ScrapeAttributes(sHtml, sTag, sName, sNameAttribute, sValueAttribute);
      if (asResults.Length <= 0)
      {
        return null;
      }
      return asResults[0];
    }

    private static string[] _ScrapeAttributes(string sHtml, string sTag, string sValueAttribute)
    {
      List<string> asResult = new List<string>();

      // Look for tag in the source
      string sTagRegex = "<" + sTag + "\\s([^>]*)>";

      string sValueRegex = "\\s" + sValueAttribute + "\\s*=\\s*[\"']([^\"']*)[\"']\\s";

      Regex re = new Regex(sTagRegex);

      for (Match m = re.Match(sHtml); m.Success; m = m.NextMatch())
      {
        Group gAttributesList = m.Groups[1];
        string sAttributesList = gAttributesList.Value;
        // A self-closing tag such as <input value="1"/> would otherwise leave "/" glued to the
        // last attribute and break the trailing-whitespace requirement of the value pattern.
        if (sAttributesList.EndsWith("/"))
        {
          sAttributesList = sAttributesList.Substring(0, sAttributesList.Length - 1);
        }
        sAttributesList = " " + sAttributesList.Trim() + " "; // need to surround with a space so our regex works

        // Make sure that we have the value attribute we're looking for (src=value).
        // We only have to get the first value, because once we've reached the desired tag, we only allow one instance of the value attribute.
        Match mValue = Regex.Match(sAttributesList, sValueRegex);
        if (mValue.Success)
        {
          string sValue = mValue.Groups[1].Value;

          // Need to decode all encoded HTML entities
          sValue = HtmlUtil.HtmlDecode(sValue);

          asResult.Add(sValue);
        }
      }

      return asResult.ToArray();
    }

    private static string[] _ScrapeAttributes(string sHtml, string sTag, string sName, string sNameAttribute, string sValueAttribute)
    {
      List<string> asResult = new List<string>();

      // Look for tag in the source
      string sTagRegex = "<" + sTag + "\\s([^>]*)>";

      // Quotes are optional here so unquoted attributes like name=x also match; for quoted values
      // the group still stops at the closing quote.
      string sNameRegex = "\\s" + sNameAttribute + "\\s*=\\s*(?:[\"'](?<v>[^\"']*)[\"']|(?<v>[^\\s\"']*))\\s";

      string sValueRegex = "\\s" + sValueAttribute + "\\s*=\\s*(?:[\"'](?<v>[^\"']*)[\"']|(?<v>[^\\s\"']*))\\s";

      Regex re = new Regex(sTagRegex);

      for (Match m = re.Match(sHtml); m.Success; m = m.NextMatch())
      {
        Group gAttributesList = m.Groups[1];
        string sAttributesList = gAttributesList.Value;
        if (sAttributesList.EndsWith("/"))
        {
          sAttributesList = sAttributesList.Substring(0, sAttributesList.Length - 1);
        }
        sAttributesList = " " + sAttributesList.Trim() + " "; // need to surround with a space so our regex works

        // Make sure the tag has the given name (name=value) and has the value attribute we're looking for (src=value).
        // We only have to get the first value, because once we've reached the desired tag, we only allow one instance of the value attribute.
        Match mName = Regex.Match(sAttributesList, sNameRegex);
        if (mName.Success)
        {
          string sAttrName = mName.Groups[1].Value;
          // The tag's name attribute must equal sName exactly; only then is its value attribute
          // read.
          if (sAttrName == sName)
          {
            Match mValue = Regex.Match(sAttributesList, sValueRegex);
            if (mValue.Success)
            {
              string sValue = mValue.Groups[1].Value;

              // Need to decode all encoded HTML entities
              sValue = HtmlUtil.HtmlDecode(sValue);

              asResult.Add(sValue);
            }
          }
        }
      }

      return asResult.ToArray();
    }


    #endregion

    #region Scraper range helpers

    // Scrape the inner HTML of the first <tag> element, e.g. the <tbody> of a table
    public static string ScrapeElement(string sHtml, string sTag)
    {
      return new ScraperRange(sHtml).ScrapeElement(sTag).HtmlRange;
    }

    // Scrape the inner HTML of the first element having the classname; line breaks can be taken out of the source first
    public static string ScrapeElementByClassname(string sHtml, string sTag, string sClassname, bool ignoreLineBreaks)
    {
      return new ScraperRange(_RemoveLineBreaks(sHtml, ignoreLineBreaks)).ScrapeElementByClassname(sTag, sClassname).HtmlRange;
    }

    // Scrape the inner HTML of the n-th (zero-based) <tag> element, e.g. the third <td> of a row
    public static string ScrapeElementByPosition(string sHtml, string sTag, int nPos, bool ignoreLineBreaks = false)
    {
      return new ScraperRange(_RemoveLineBreaks(sHtml, ignoreLineBreaks)).ScrapeElementByPosition(sTag, nPos).HtmlRange;
    }

    // Scrape the href of the first link whose text contains the given text
    public static string ScrapeLinkContaining(string sHtml, string sContains)
    {
      return new ScraperRange(sHtml).ScrapeLinkContaining(sContains);
    }

    // Scrape the action and all named input values of a form; null if there is no such form
    public static UrlQueryParams ScrapeFormParams(out string sFormAction, string sHtml, string sFormName, string sNameAttribute)
    {
      ScraperRange aForm = new ScraperRange(sHtml).ScrapeForm(out sFormAction, sFormName, sNameAttribute);
      if (aForm.IsNull)
      {
        return null;
      }
      UrlQueryParams aParams = new UrlQueryParams();
      aForm.AddAllInputs(aParams);
      return aParams;
    }

    private static string _RemoveLineBreaks(string sHtml, bool fRemove)
    {
      return (fRemove && sHtml != null) ? sHtml.Replace("\r", "").Replace("\n", "") : sHtml;
    }

    #endregion
  }
}
