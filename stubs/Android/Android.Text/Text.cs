// Stand-in for the Android platform: Android.Text (input types, text change events, input filters, spans kept as
// plain text, Html to plain text, transformation methods).
using System;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using Java.Lang;

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
		TextFlagCapCharacters = 4096, TextFlagCapWords = 8192, TextFlagCapSentences = 16384, TextFlagAutoCorrect = 32768,
		TextFlagMultiLine = 131072, TextFlagNoSuggestions = 524288,
		TextVariationUri = 16, TextVariationEmailAddress = 32,
		TextVariationPassword = 128, TextVariationVisiblePassword = 144,
		NumberVariationNormal = 0, NumberVariationPassword = 16, NumberFlagSigned = 4096, NumberFlagDecimal = 8192,
		MaskClass = 15, MaskVariation = 4080
	}

	public enum SpanTypes { ExclusiveExclusive = 33 }

	public interface IEditable : ICharSequence
	{
	}

	public interface ISpanned : ICharSequence { }

	public interface ITextWatcher : Android.Runtime.IJavaObject
	{
		void AfterTextChanged(IEditable s);
		void BeforeTextChanged(ICharSequence s, int nStart, int nCount, int nAfter);
		void OnTextChanged(ICharSequence s, int nStart, int nBefore, int nCount);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> aText, int nStart, int nBefore, int nAfterCount) { Text = aText; Start = nStart; BeforeCount = nBefore; AfterCount = nAfterCount; }
		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class AfterTextChangedEventArgs : EventArgs
	{
		public AfterTextChangedEventArgs(IEditable aEditable) { Editable = aEditable; }
		public IEditable Editable { get; }
	}

	public class BeforeTextChangedEventArgs : EventArgs
	{
		public BeforeTextChangedEventArgs(IEnumerable<char> aText, int nStart, int nBeforeCount, int nAfterCount) { Text = aText; Start = nStart; BeforeCount = nBeforeCount; AfterCount = nAfterCount; }
		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public interface IInputFilter : Android.Runtime.IJavaObject
	{
		ICharSequence FilterFormatted(ICharSequence aSource, int nStart, int nEnd, ISpanned aDest, int nDStart, int nDEnd);
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		public InputFilterLengthFilter(int nMax) { Max = nMax; }
		public int Max { get; }
		public ICharSequence FilterFormatted(ICharSequence aSource, int nStart, int nEnd, ISpanned aDest, int nDStart, int nDEnd)
		{
			int nKeep = Max - (aDest.Length() - (nDEnd - nDStart));
			if (nKeep >= nEnd - nStart) return null;
			return new Java.Lang.String(nKeep <= 0 ? "" : aSource.ToString().Substring(nStart, nKeep));
		}
	}

	public class InputFilterAllCaps : Java.Lang.Object, IInputFilter
	{
		public ICharSequence FilterFormatted(ICharSequence aSource, int nStart, int nEnd, ISpanned aDest, int nDStart, int nDEnd)
			=> new Java.Lang.String(aSource.ToString().Substring(nStart, nEnd - nStart).ToUpperInvariant());
	}

	/// <summary>Text with spans; the spans are kept but the text is all that shows.</summary>
	public class SpannableString : Java.Lang.Object, ISpanned
	{
		readonly string m_s;
		readonly List<(Java.Lang.Object, int, int)> m_vSpans = new List<(Java.Lang.Object, int, int)>();
		public SpannableString(string s) { m_s = s ?? ""; }
		public void SetSpan(Java.Lang.Object oSpan, int nStart, int nEnd, SpanTypes nFlags) => m_vSpans.Add((oSpan, nStart, nEnd));
		public int Length() => m_s.Length;
		public override string ToString() => m_s;
	}

	public class SpannableStringBuilder : SpannableString, IEditable
	{
		string m_sText;
		public SpannableStringBuilder() : base("") { m_sText = ""; }
		public override string ToString() => m_sText;
	}

	internal sealed class Editable : Java.Lang.Object, IEditable, ISpanned
	{
		string m_s;
		public Editable(string s) { m_s = s ?? ""; }
		public int Length() => m_s.Length;
		public override string ToString() => m_s;
	}

	public class TextPaint : Android.Graphics.Paint
	{
		public TextPaint() { }
	}

	public static class Html
	{
		// Markup to plain text: <br> and </p> are line breaks, other tags go, entities are decoded.
		internal static string ToPlain(string sHtml)
		{
			string s = Regex.Replace(sHtml ?? "", @"<br\s*/?>|</p>|</div>", "\n", RegexOptions.IgnoreCase);
			s = Regex.Replace(s, "<[^>]*>", "");
			return WebUtility.HtmlDecode(s).Trim();
		}

		public static ISpanned FromHtml(string sSource) => new SpannableString(ToPlain(sSource));
	}

	public static class TextUtils
	{
		public sealed class TruncateAt : Java.Lang.Object
		{
			TruncateAt() { }
			public static TruncateAt End { get; } = new TruncateAt();
		}
	}
}

namespace Android.Text.Method
{
	public interface ITransformationMethod : Android.Runtime.IJavaObject
	{
	}

	public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
	{
		public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
	}

	public interface IKeyListener : Android.Runtime.IJavaObject { }
}

namespace Android.Text.Style
{
	public abstract class CharacterStyle : Java.Lang.Object
	{
		public abstract void UpdateDrawState(TextPaint aPaint);
	}

	public abstract class MetricAffectingSpan : CharacterStyle
	{
		public abstract void UpdateMeasureState(TextPaint aPaint);
	}

	public class ForegroundColorSpan : CharacterStyle
	{
		public ForegroundColorSpan(Android.Graphics.Color aColor) { ForegroundColor = aColor.ToArgb(); }
		public int ForegroundColor { get; }
		public override void UpdateDrawState(TextPaint aPaint) { }
	}

	public class StyleSpan : MetricAffectingSpan
	{
		public StyleSpan(Android.Graphics.TypefaceStyle nStyle) { Style = nStyle; }
		public Android.Graphics.TypefaceStyle Style { get; }
		public override void UpdateDrawState(TextPaint aPaint) { }
		public override void UpdateMeasureState(TextPaint aPaint) { }
	}

	public class RelativeSizeSpan : MetricAffectingSpan
	{
		public RelativeSizeSpan(float fProportion) { }
		public override void UpdateDrawState(TextPaint aPaint) { }
		public override void UpdateMeasureState(TextPaint aPaint) { }
	}
}
