/*
 * UrlQueryParam holds one name/value pair. It is either parsed from a percent-encoded "name=value"
 * fragment or given directly, and it is written back percent-encoded. UrlQueryParams keeps these
 * pairs in order: it splits a query string on '&' and joins the pairs back with '&'. Lookups and
 * Set act on the first pair with a matching name, so duplicate names are kept but later ones are
 * never read or replaced.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.Util
{
  public class UrlQueryParam
  {
    private string m_sName;
    private string m_sValue;

    public string Name
    {
      get { return m_sName; }
    }
    public string Value
    {
      get { return m_sValue; }
    }

    /// <summary>
    /// Splits at the first '=' only, so "a=b=c" gives name "a" and value "b=c", and "flag" gives
    /// value "". A null or empty input leaves both Name and Value null.
    /// </summary>
    public UrlQueryParam(string sEncodedParam)
    {
      if (sEncodedParam != null && sEncodedParam != "")
      {
        int nEquals = sEncodedParam.IndexOf('=');
        string sEscapedName;
        string sEscapedValue;
        if (nEquals < 0)
        {
          sEscapedName = sEncodedParam;
          sEscapedValue = "";
        }
        else
        {
          sEscapedName = sEncodedParam.Substring(0, nEquals);
          sEscapedValue = sEncodedParam.Substring(nEquals + 1);
        }
        m_sName = Uri.UnescapeDataString(sEscapedName);
        m_sValue = Uri.UnescapeDataString(sEscapedValue);
      }
    }
    public UrlQueryParam(string sName, string sValue)
    {
      m_sName = sName;
      m_sValue = sValue;
    }

    public string ToDebug()
    {
      return m_sName + ": " + m_sValue;
    }

    public override string ToString()
    {
      string sEscapedName = PercentEncode(m_sName);
      string sEscapedValue = PercentEncode(m_sValue);
      return sEscapedName + "=" + sEscapedValue;
    }

    /// <summary>
    /// A null input gives "", so a pair with a null value is written as "name=".
    /// </summary>
    public static string PercentEncode(string s)
    {
      // Need to encode the param name and value, as they might contain problematic characters.
      if (s == null)
      {
        return "";
      }
      // The replacements run after escaping, so the '%' they add is not escaped again. For
      // example, "a b!" becomes "a%20b!" and then "a%20b%21".
      string sParam = Uri.EscapeDataString(s);
      // The characters ! * ' ( ) may be left unencoded, so encode them as well,
      // and encode the space as %20 instead of + (as we've seen for HTTP requests).
      sParam = sParam.Replace("!", "%21");
      sParam = sParam.Replace("*", "%2A");
      sParam = sParam.Replace("'", "%27");
      sParam = sParam.Replace("(", "%28");
      sParam = sParam.Replace(")", "%29");
      sParam = sParam.Replace("+", "%20");

      return sParam;
    }

  }

  public class UrlQueryParams : ICollection
  {
    private List<UrlQueryParam> m_vParams = new List<UrlQueryParam>();

    public UrlQueryParams()
    {
    }

    /// <summary>
    /// Empty segments, as from "&amp;&amp;" or a trailing '&amp;', are skipped. For example,
    /// "a=1&amp;&amp;b" yields a="1" and b="".
    /// </summary>
    public UrlQueryParams(string sUrlEncodedQueryParams)
    {
      if (sUrlEncodedQueryParams != null && sUrlEncodedQueryParams != "")
      {
        foreach (string sParam in sUrlEncodedQueryParams.Split('&'))
        {
          if (sParam != null && sParam != "")
          {
            m_vParams.Add(new UrlQueryParam(sParam));
          }
        }
      }
    }

    public UrlQueryParam this[int nIndex]
    {
      get { return m_vParams[nIndex]; }
    }
    public void Add(string sName, string sValue)
    {
      m_vParams.Add(new UrlQueryParam(sName, sValue));
    }
    /// <summary>
    /// Scans in order and compares names with ordinal ==. Returns null when no name matches, and ""
    /// for a parameter present without a value.
    /// </summary>
    public string GetValue(string sName)
    {
      foreach (UrlQueryParam aParam in m_vParams)
      {
        if (aParam.Name == sName)
        {
          return aParam.Value;
        }
      }
      return null;
    }

    /// <summary>
    /// Like GetValue(string), with names compared as nComparison says.
    /// </summary>
    public string GetValue(string sName, StringComparison nComparison)
    {
      foreach (UrlQueryParam aParam in m_vParams)
      {
        if (String.Equals(aParam.Name, sName, nComparison))
        {
          return aParam.Value;
        }
      }
      return null;
    }
    /// <summary>
    /// Replaces the value of the first parameter named sName, or adds the parameter.
    /// </summary>
    public void Set(string sName, string sValue)
    {
      // The pair is replaced with a new object because UrlQueryParam has no setters. Later pairs
      // with the same name stay unchanged.
      int nIndex = m_vParams.FindIndex(aParam => aParam.Name == sName);
      if (nIndex < 0)
      {
        Add(sName, sValue);
      }
      else
      {
        m_vParams[nIndex] = new UrlQueryParam(sName, sValue);
      }
    }

    /// <summary>
    /// Joins the unencoded "name: value" lines with CRLF.
    /// </summary>
    public string ToDebug()
    {
      StringBuilder sb = new StringBuilder();
      foreach (UrlQueryParam aParam in m_vParams)
      {
        if (sb.Length > 0)
        {
          sb.Append("\r\n");
        }
        sb.Append(aParam.ToDebug());
      }
      return sb.ToString();
    }

    /// <summary>
    /// Each pair's text contains '=' and so is never empty, which makes the length test a reliable
    /// first-item check. For example, (a, "x y") and (b, null) give "a=x%20y&amp;b=".
    /// </summary>
    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();
      foreach (UrlQueryParam aParam in m_vParams)
      {
        if (sb.Length > 0)
        {
          sb.Append("&");
        }
        sb.Append(aParam.ToString());
      }
      return sb.ToString();
    }

    /// <summary>
    /// The non-generic enumerator yields the UrlQueryParam objects typed as object.
    /// </summary>
    public IEnumerator GetEnumerator()
    {
      return m_vParams.GetEnumerator();
    }
    public void CopyTo(Array vArray, int nIndex)
    {
      ((ICollection)m_vParams).CopyTo(vArray, nIndex);
    }
    public int Count
    {
      get { return m_vParams.Count; }
    }
    public bool IsSynchronized
    {
      get { return ((ICollection)m_vParams).IsSynchronized; }
    }
    public Object SyncRoot
    {
      get { return ((ICollection)m_vParams).SyncRoot; }
    }
  };
}
