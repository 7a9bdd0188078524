/*
 * Turns HTML-encoded text back into plain text with a single-pass state machine, and removes
 * markup tags with a regular expression. HtmlDecode reads the input one character at a time. While
 * the state records how far a possible entity has got, its text is buffered in sEntityName. A ';'
 * ends the entity: named forms are looked up through _ResolveEntityName, and numeric forms are
 * parsed as decimal or hexadecimal. Anything that cannot be resolved is written back exactly as
 * read, so malformed input passes through rather than failing. StripHtmlTags leaves entities
 * encoded, so the order matters: decoding "&lt;b&gt;" first would produce a tag that stripping
 * then removes.
 */
using System;
using System.Text;
using System.Globalization;

namespace Galvira.Util
{
    public class HtmlUtil
    {
        #region Html Entities

        /// <summary>
        /// Flat table of name/value pairs: even indices hold names and the following odd index
        /// holds the text. _ResolveEntityName steps through it by 2, so entries must always be
        /// added in pairs.
        /// </summary>
        static string[] g_vHtmlEntityNames = new string[] {
            "nbsp", " ",
            "lt", "<",
            "gt", ">",
            "amp", "&",
            "quot", "\"",
            "apos", "'",
            "euro", "€"
        };

        #endregion

        /// <summary>
        /// Tracks where HtmlDecode is inside a possible entity. Every state except Plain has
        /// unflushed text that must be written out if the input ends there.
        /// </summary>
        private enum HtmlDecodeParseState
        {
            /// <summary>
            /// Outside any entity; characters are copied straight to the output.
            /// </summary>
            Plain,
            /// <summary>
            /// A '&amp;' has been read and nothing after it yet.
            /// </summary>
            StartEntity,
            /// <summary>
            /// "&amp;#" has been read.
            /// </summary>
            StartNumericEntity,
            /// <summary>
            /// Collecting a named entity such as "amp".
            /// </summary>
            CollectEntity,
            /// <summary>
            /// Collecting decimal digits after "&amp;#".
            /// </summary>
            CollectNumericEntity,
            /// <summary>
            /// Collecting hex digits after "&amp;#x".
            /// </summary>
            CollectHexEntity
        }


        /// <summary>
        /// Returns null for null input, and otherwise a string never longer than the input. For
        /// example, "a&amp;lt;b&amp;#65;" decodes to "a&lt;bA": '&amp;' enters StartEntity, "lt" is
        /// collected, and ';' resolves it to "&lt;". Then "&amp;#" leads into the decimal state,
        /// "65" is collected, and ';' appends 'A'.
        /// </summary>
        public static string HtmlDecode(string sHtml)
        {
            if (sHtml == null)
                return null;

            // Decoding only shrinks the text, so the input length is a sufficient starting
            // capacity.
            var sText = new StringBuilder(sHtml.Length);
            HtmlDecodeParseState eState = HtmlDecodeParseState.Plain;
            string sEntityName = null;

            for (int n = 0; n < sHtml.Length; n++)
            {
                char ch = sHtml[n];

                switch (eState)
                {
                    case HtmlDecodeParseState.Plain:
                        if (ch == '&')
                        {
                            eState = HtmlDecodeParseState.StartEntity;
                            sEntityName = String.Empty;
                        }
                        else
                        {
                            sText.Append(ch);
                        }
                        break;

                    case HtmlDecodeParseState.StartEntity:
                        if (ch == '#')
                        {
                            eState = HtmlDecodeParseState.StartNumericEntity;
                        }
                        else if (ch == '&')
                        {
                            // A second '&' right after the first emits the earlier one and stays
                            // in StartEntity. "&&amp;" therefore gives "&&".
                            sText.Append('&');
                        }
                        else
                        {
                            // Any other character, even a space, starts a name. "a & b" collects "
                            // b" and the end-of-input flush restores "& b".
                            sEntityName = ch.ToString();
                            eState = HtmlDecodeParseState.CollectEntity;
                        }
                        break;

                    case HtmlDecodeParseState.StartNumericEntity:
                        // Only a lowercase 'x' starts a hex entity. "&#X41;" goes to the decimal
                        // path, fails to parse and is kept raw.
                        if (ch == 'x')
                        {
                            eState = HtmlDecodeParseState.CollectHexEntity;
                        }
                        else
                        {
                            sEntityName = ch.ToString();
                            eState = HtmlDecodeParseState.CollectNumericEntity;
                        }
                        break;

                    case HtmlDecodeParseState.CollectEntity:
                        if (ch == ';')
                        {
                            sText.Append(_ResolveEntityName(sEntityName));
                            eState = HtmlDecodeParseState.Plain;
                        }
                        else if (ch == '&')
                        {
                            // A new '&' abandons the current name. "&ab&lt;" emits "&ab" raw and
                            // then decodes "<".
                            sText.Append("&" + sEntityName);
                            sEntityName = String.Empty;
                            eState = HtmlDecodeParseState.StartEntity;
                        }
                        else
                        {
                            // Only ';' or '&' ends a name, so a name can run to the end of the
                            // input and is then flushed raw.
                            sEntityName += ch;
                        }
                        break;

                    case HtmlDecodeParseState.CollectNumericEntity:
                        if (ch == ';')
                        {
                            int nNum;
                            // An empty or non-numeric text, such as "&#;" or "&#1a;", fails to
                            // parse and is emitted unchanged.
                            if (Int32.TryParse(sEntityName, out nNum) && nNum >= 0 && nNum <= 0x10FFFF)
                            {
                                // Values up to 0xFFFF fit in one char. Larger ones become a
                                // two-char surrogate pair, for example 128512 from "&#128512;".
                                sText.Append(nNum <= 0xFFFF ? ((char)nNum).ToString() : Char.ConvertFromUtf32(nNum));
                            }
                            else
                            {
                                // Couldn't parse. Just add raw.
                                sText.Append("&#" + sEntityName + ";");
                            }
                            eState = HtmlDecodeParseState.Plain;
                        }
                        else
                        {
                            // Only ';' ends a numeric entity; every other character, '&' included,
                            // is collected and left for TryParse to reject.
                            sEntityName += ch;
                        }
                        break;

                    case HtmlDecodeParseState.CollectHexEntity:
                        if (ch == ';')
                        {
                            int nNum;
                            // HexNumber admits no sign, so "FFFFFFFF" parses as -1; the nNum >= 0
                            // test keeps such overflowing values raw.
                            if (Int32.TryParse(sEntityName,
                                NumberStyles.HexNumber, null, out nNum) && nNum >= 0 && nNum <= 0x10FFFF)
                            {
                                sText.Append(nNum <= 0xFFFF ? ((char)nNum).ToString() : Char.ConvertFromUtf32(nNum));
                            }
                            else
                            {
                                // Couldn't parse. Just add raw.
                                sText.Append("&#x" + sEntityName + ";");
                            }
                            eState = HtmlDecodeParseState.Plain;
                        }
                        else
                        {
                            sEntityName += ch;
                        }
                        break;
                }
            }

            // If we ran past the end in recoginized state, flush.
            switch (eState)
            {
                // Each unfinished state writes back the prefix it consumed, so "x&#12" ends as
                // "x&#12".
                case HtmlDecodeParseState.StartEntity:
                    sText.Append("&");
                    break;
                case HtmlDecodeParseState.StartNumericEntity:
                    sText.Append("&#");
                    break;
                case HtmlDecodeParseState.CollectEntity:
                    sText.Append("&" + sEntityName);
                    break;
                case HtmlDecodeParseState.CollectNumericEntity:
                    sText.Append("&#" + sEntityName);
                    break;
                case HtmlDecodeParseState.CollectHexEntity:
                    sText.Append("&#x" + sEntityName);
                    break;
            }

            return sText.ToString();
        }

        /// <summary>
        /// Removes all tags, e.g. "&lt;b&gt;Saldo&lt;/b&gt;" gives "Saldo"; entities stay encoded.
        /// </summary>
        public static string StripHtmlTags(string sHtml)
        {
            if (sHtml == null)
                return null;

            // The character class stops at the first '>', so "a<b>c</b>" gives "ac". A '<' with no
            // later '>' is left in place.
            return System.Text.RegularExpressions.Regex.Replace(sHtml, "<[^>]*>", "");
        }


        /// <summary>
        /// Comparison is case-sensitive, so "&amp;LT;" is not found and comes back unchanged as
        /// "&amp;LT;".
        /// </summary>
        private static string _ResolveEntityName(string sEntityName)
        {
            // Linear search for the entity in our table
            for (int n = 0; n < g_vHtmlEntityNames.Length; n += 2)
            {
                if (sEntityName == g_vHtmlEntityNames[n])
                {
                    return g_vHtmlEntityNames[n + 1];
                }
            }

            // Couldn't parse. Just add raw.
            return "&" + sEntityName + ";";
        }
    }
}
