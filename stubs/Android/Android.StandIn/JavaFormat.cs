// Stand-in for the Android platform: java.lang.String.format as Resources.GetString(id, args) applies it
// (%s %d %f %x %c %b %%, %n, argument indexes like %1$s, width, precision and the flags - 0 , +).
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Android.StandIn
{
	internal static class JavaFormat
	{
		static readonly Regex s_aSpec = new Regex(@"%(\d+\$)?([-#+ 0,(]*)(\d+)?(\.\d+)?([a-zA-Z%])");

		internal static string Format(string sFormat, object[] vArgs)
		{
			int nNext = 0;
			return s_aSpec.Replace(sFormat, m =>
			{
				char cConv = m.Groups[5].Value[0];
				if (cConv == '%') return "%";
				if (cConv == 'n') return "\n";
				int nArg = m.Groups[1].Success ? int.Parse(m.Groups[1].Value.TrimEnd('$')) - 1 : nNext++;
				object oArg = vArgs != null && nArg < vArgs.Length ? Unwrap(vArgs[nArg]) : null;
				string sFlags = m.Groups[2].Value;
				int nPrecision = m.Groups[4].Success ? int.Parse(m.Groups[4].Value.Substring(1)) : -1;
				string s;
				switch (char.ToLowerInvariant(cConv))
				{
					case 'd':
						s = Convert.ToInt64(oArg, CultureInfo.InvariantCulture).ToString(sFlags.Contains(',') ? "#,0" : "0", CultureInfo.CurrentCulture);
						if (sFlags.Contains('+') && !s.StartsWith("-")) s = "+" + s;
						break;
					case 'f':
						s = Convert.ToDouble(oArg, CultureInfo.InvariantCulture).ToString((sFlags.Contains(',') ? "#,0." : "0.") + new string('0', nPrecision < 0 ? 6 : nPrecision), CultureInfo.CurrentCulture).TrimEnd('.');
						break;
					case 'x':
						s = Convert.ToInt64(oArg, CultureInfo.InvariantCulture).ToString("x");
						break;
					case 'c':
						s = oArg is char c ? c.ToString() : ((char)Convert.ToInt32(oArg, CultureInfo.InvariantCulture)).ToString();
						break;
					case 'b':
						s = oArg == null ? "false" : oArg is bool f ? (f ? "true" : "false") : "true";
						break;
					default:
						s = oArg?.ToString() ?? "null";
						if (nPrecision >= 0 && s.Length > nPrecision) s = s.Substring(0, nPrecision);
						break;
				}
				if (char.IsUpper(cConv)) s = s.ToUpperInvariant();
				if (m.Groups[3].Success)
				{
					int nWidth = int.Parse(m.Groups[3].Value);
					s = sFlags.Contains('-') ? s.PadRight(nWidth) : s.PadLeft(nWidth, sFlags.Contains('0') ? '0' : ' ');
				}
				return s;
			});
		}

		static object Unwrap(object o)
		{
			switch (o)
			{
				case Java.Lang.Integer n: return n.IntValue();
				case Java.Lang.Long n: return n.LongValue();
				case Java.Lang.Double d: return d.DoubleValue();
				case Java.Lang.Boolean f: return f.BooleanValue();
				default: return o;
			}
		}
	}
}
