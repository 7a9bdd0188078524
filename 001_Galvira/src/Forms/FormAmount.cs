/*
 * Parses, formats and checks money amounts entered in forms, all through one shared number format.
 * By default that format uses a comma for decimals and a period for thousands, so "1.234,50" reads
 * as 1234.50. Evaluate builds on ParseAmount to total a simple sum of amounts and percentages.
 * ValidateAmount uses DecimalPlaces to reject amounts with too many decimals.
 */
using System;
using System.Globalization;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;
using Android.Text.Method;
using Android.Graphics;
using Android.Text.Format;
using Android.Graphics.Drawables;

using Galvira.Util;

using DialogInterface = Android.Content.DialogInterface;
using DialogClickEventArgs = Android.Content.DialogClickEventArgs;

namespace Galvira.Forms {
  internal static class FormAmount {
    static FormAmount() {
      g_aNumberFormat = new NumberFormatInfo() {
        NumberDecimalDigits = 2,
        NumberDecimalSeparator = ",",
        NumberGroupSeparator = ".",
        NumberGroupSizes = new int[] { 3 },
        NegativeSign = "-",
        PositiveSign = "+"
      };
    }

    #region Evaluate expressions

    /// <summary>
    /// Splits the text at each + or - and adds or subtracts the parts left to right. A part ending
    /// in % is that share of the total so far, so "200 + 10%" gives 220. Any part that doesn't
    /// parse makes the whole result decimal.MinValue, which callers must test for.
    /// </summary>
    public static decimal Evaluate(string sExpression) {
      int nLength = sExpression.Length;
      decimal nValue = 0.00m;
      char[] aOperators = new char[] { '+', '-' };
      char chOperator = '+';
      int nTokenStart = 0;

      while (true) {
        int nTokenEnd = sExpression.IndexOfAny(aOperators, nTokenStart);
        if (nTokenEnd < 0) {
          nTokenEnd = nLength;
        }
        string sToken = sExpression.Substring(nTokenStart, nTokenEnd - nTokenStart);
        sToken = sToken.Trim();
        if (sToken.Length > 0) {
          decimal nToken;
          if (sToken.EndsWith("%")) {
            string sTokenPercent = sToken.Substring(0, sToken.Length - 1);
            if (sTokenPercent.Length > 0) {
              decimal nTokenPercent = ParseAmount(sTokenPercent, decimal.MinValue);
              if (nTokenPercent != decimal.MinValue) {
                if (nTokenPercent != 0.00m) {
                  nToken = nValue * nTokenPercent / 100;
                } else {
                  nToken = 0.00m;
                }
              } else {
                nToken = decimal.MinValue;
              }
            } else {
              nToken = decimal.MinValue;
            }
          } else {
            nToken = ParseAmount(sToken, decimal.MinValue);
          }
          if (nToken == decimal.MinValue) {
            return decimal.MinValue;
          }
          if (chOperator == '+') {
            nValue += nToken;
          } else {
            nValue -= nToken;
          }
        }
        if (nTokenEnd == nLength) {
          break;
        }
        // An operator after an empty part acts as a sign on the next part: each extra - flips the
        // pending operator and an extra + is ignored, so "5 - -3" gives 8.
        if (sToken.Length > 0) {
          chOperator = sExpression[nTokenEnd];
        } else {
          char chPrefix = sExpression[nTokenEnd];
          if (chPrefix == '-') {
            if (chOperator == '-') {
              chOperator = '+';
            } else {
              chOperator = '-';
            }
          }
        }
        nTokenStart = nTokenEnd + 1;
      }

      return nValue;
    }

    #endregion
    public static decimal ParseAmount(string sAmount, decimal nDefaultValue = 0.0m) {
      decimal nNumber = nDefaultValue;
      if (sAmount != null) {
        if (!decimal.TryParse(sAmount, NumberStyles.Number, g_aNumberFormat, out nNumber)) {
          nNumber = nDefaultValue;
        }
      }
      return nNumber;
    }

    /// <summary>
    /// Setting this replaces the format used by every parse and format method here.
    /// </summary>
    public static IFormatProvider NumberFormat {
      get { return g_aNumberFormat; }
      set { g_aNumberFormat = value; }
    }

    public static string FormatAmount(decimal nAmount, int nMinDecimals) {
      return nAmount.ToString("N" + nMinDecimals, g_aNumberFormat);
    }

    /// <summary>
    /// Counts decimals by dropping the whole part and multiplying by ten until nothing is left. For
    /// 12.345: .345, then .45, then .5, then 0 after three steps, giving 3.
    /// </summary>
    public static int DecimalPlaces(decimal nAmount) {
      int nDecimalPlaces = 0;
      while (true) {
        nAmount -= Decimal.Truncate(nAmount);
        if (nAmount == 0) {
          break;
        }
        nAmount *= 10;
        nDecimalPlaces += 1;
      }
      return nDecimalPlaces;
    }

    /// <summary>
    /// Returns null when the amount passes. Otherwise it returns the message for the first rule
    /// broken: negative, then zero when fNonZero is set, then more decimals than nDecimals.
    /// </summary>
    public static string ValidateAmount(decimal nAmount, bool fNonZero, int nDecimals) {
      string sMessage;

      if (nAmount < 0.00m) {
        sMessage = Txt.Get("FormAmount_InvalidAmount");
        return sMessage;
      } else if (nAmount == 0.00m) {
        if (fNonZero) {
          sMessage = Txt.Get("FormAmount_ZeroAmount");
          return sMessage;
        }
      }

      if (DecimalPlaces(nAmount) > nDecimals) {
        switch (nDecimals) {
        case 0: sMessage = Txt.Get("FormAmount_DecimalPlacesZero"); break;
        case 1: sMessage = Txt.Get("FormAmount_DecimalPlacesOne"); break;
        default: sMessage = Txt.Format("FormAmount_DecimalPlaces", nDecimals); break;
        }
        return sMessage;
      }

      return null;
    }

    private static IFormatProvider g_aNumberFormat;
  }

}
