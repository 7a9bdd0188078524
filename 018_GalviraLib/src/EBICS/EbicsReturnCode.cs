using System;

namespace Galvira.EBICS
{
	/// <summary>
	/// The class of an EBICS return code, by its first two digits.
	/// </summary>
	public enum EbicsErrorClass
	{
		Undefined,
		Success,
		Info,
		Warning,
		Error,
		Fatal
	}

	/// <summary>
	/// A return code of a host (six digits) and the report text it came with.
	/// </summary>
	public sealed class EbicsReturnCode
	{
		public EbicsReturnCode(string sCode, string sReportText)
		{
			Code = sCode;
			ReportText = sReportText;
		}

		public string Code { get; }
		public string ReportText { get; }

		/// <summary>
		/// 00 success, 01 information, 03 warning, 06 error, 09 fatal.
		/// </summary>
		public EbicsErrorClass ErrorClass
		{
			get {
				if (Code == null || Code.Length != 6)
					return EbicsErrorClass.Undefined;
				switch (Code.Substring(0, 2))
				{
					case "00": return EbicsErrorClass.Success;
					case "01": return EbicsErrorClass.Info;
					case "03": return EbicsErrorClass.Warning;
					case "06": return EbicsErrorClass.Error;
					case "09": return EbicsErrorClass.Fatal;
				}
				return EbicsErrorClass.Undefined;
			}
		}

		public bool IsSuccess
		{
			get { return ErrorClass == EbicsErrorClass.Success || ErrorClass == EbicsErrorClass.Info; }
		}

		public override string ToString()
		{
			return Code + (String.IsNullOrEmpty(ReportText) ? "" : " " + ReportText);
		}
	}
}
