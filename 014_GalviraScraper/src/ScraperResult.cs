using System;

namespace Galvira.Scraper
{
	/// <summary>
	/// Result of scraping operation performed by <see cref="Scraper"/>-derived classes.
	/// </summary>
	/// <remarks>
	/// Instances of this class are the return values of scraping operations implemented as
	/// methods on <see cref="Scraper"/>-derived classes.
	/// <br/>Instances of this class encapsulate the technical result of an operation - success, failure,
	/// etc., as well as providing text for various uses, such as display to a user, logging diagnostic
	/// information, etc.
	/// <br/>A key topic when interacting with a bank is the need for including additional information
	/// in the request to authenticate a particular scraping operation, in such a way that there may potentially
	/// be multiple requests that need to be made in repeated attempts to complete a scraping operation.
	/// Where there is a need for providing such additional "response" data in a following request, the
	/// <see cref="ScraperResult"/> returned can indicate that this is required, and can also include
	/// additional information for the client application or user to respond to in the event of such a
	/// need.
	/// </remarks>
	public sealed class ScraperResult
	{
		//primary members
		private ScraperResultCode m_nCode;
		/// <summary>
		/// DisplayText may be null; the property then falls back to localized text chosen by the
		/// code.
		/// </summary>
		private string m_sDisplayText;
		private string m_sDiagnosticTrace;

		//secondary members when CHALLENGE
		private ScraperResultChallengeType m_nChallengeType;
		private byte[] m_vbChallengeData;
		private string m_sChallengeMimeType;

		//secondary members when QUERY
		private string m_sQueryFieldName;
		private string m_sQueryHeading;
		private string m_sQueryPrompt;
		private string m_sQueryLabel;
		private ScraperResultQueryChoice[] m_vQueryChoices;

		//const mime types
		/// <summary>
		/// Mime type for HHD 1.3 (Optical Challenge).
		/// </summary>
		public const string MIMETYPE_HHD13 = @"application/x-hhd13";
		/// <summary>
		/// Mime type for HHD 1.4 (Optical Challenge).
		/// </summary>
		public const string MIMETYPE_HHD14 = @"application/x-hhd14";

		//constructors
		//

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperResult"/> class.
		/// </summary>
		/// <param name="nCode">The overall result of the scraping operation.</param>
		/// <param name="sDisplayText">The internationalized text that can be displayed or logged.</param>
		/// <param name="sDiagnosticTrace">Technical information for diagnostics and support.</param>
		public ScraperResult(ScraperResultCode nCode, string sDisplayText = null, string sDiagnosticTrace = null)
		{
			m_nCode = nCode;
			m_sDisplayText = sDisplayText;
			m_sDiagnosticTrace = sDiagnosticTrace;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperResult"/> class.
		/// </summary>
		/// <param name="nChallengeType">The type of challenge</param>
		/// <param name="sDisplayText">The internationalized text for the challenge.</param>
		/// <param name="vbChallengeData">Challenge data</param>
		public ScraperResult(ScraperResultChallengeType nChallengeType, string sDisplayText, byte[] vbChallengeData = null) :
			this(nChallengeType, sDisplayText, vbChallengeData, null)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperResult"/> class.
		/// </summary>
		/// <param name="nChallengeType">The type of challenge</param>
		/// <param name="sDisplayText">The internationalized text for the challenge.</param>
		/// <param name="vbChallengeData">Challenge data</param>
		/// <param name="sChallengeMimeType">The mime type of the challenge response data.</param>
		public ScraperResult(ScraperResultChallengeType nChallengeType, string sDisplayText, byte[] vbChallengeData, string sChallengeMimeType)
		{
			// A challenge result needs a real challenge type. The code is always
			// ChallengeResponseNeeded.
			if (nChallengeType == ScraperResultChallengeType.None) throw new ArgumentException();
			m_nCode = ScraperResultCode.ChallengeResponseNeeded;
			m_sDisplayText = sDisplayText;
			m_nChallengeType = nChallengeType;
			m_vbChallengeData = vbChallengeData;
			m_sChallengeMimeType = sChallengeMimeType;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ScraperResult"/> class.
		/// </summary>
		/// <param name="x">The <see cref="System.Exception"/> thrown during a scraping operation that produced the error result.</param>
		public ScraperResult(Exception x)
		{
			m_nCode = ScraperResultCode.Exception;
			// The message is shown to the user, while the full exception text, including the stack
			// trace, goes to the diagnostic trace.
			m_sDisplayText = x.Message;
			m_sDiagnosticTrace = x.ToString();
		}

		//
		//primary properties
		//

		/// <summary>
		/// Returns the result code for the scraping operation reported by this <see cref="ScraperResult"/> object.
		/// </summary>
		public ScraperResultCode Code
		{
			get
			{
				return m_nCode;
			}
		}

		/// <summary>
		/// Returns True if the result code is <see cref="ScraperResultCode.Success"/>, or False otherwise.
		/// </summary>
		public bool IsSuccess
		{
			get
			{
				return m_nCode == ScraperResultCode.Success;
			}
		}

		/// <summary>
		/// Returns the text to display when <see cref="Code"/> is anything other than <see cref="ScraperResultCode.Success"/>.
		/// </summary>
		public string DisplayText
		{
			get
			{
				// Explicit text takes priority. Success and codes not listed return null.
				string sText = m_sDisplayText;
				if (sText == null)
				{
					switch (m_nCode)
					{
					case ScraperResultCode.NotSupported:
						sText = Txt.Get("ScraperResultCode_NotSupported");
						break;
					case ScraperResultCode.AccountNotSupported:
						sText = Txt.Get("ScraperResultCode_AccountNotSupported");
						break;
					case ScraperResultCode.InvalidCsvData:
						sText = Txt.Get("ScraperResultCode_InvalidCsvData");
						break;
					case ScraperResultCode.ScraperFailure:
						sText = Txt.Get("ScraperResultCode_ScraperFailure");
						break;
					case ScraperResultCode.LoginFailure:
						sText = Txt.Get("ScraperResultCode_LoginFailure");
						break;
					case ScraperResultCode.WrongCredentials:
						sText = Txt.Get("ScraperResultCode_WrongCredentials");
						break;
					case ScraperResultCode.Failure:
						sText = Txt.Get("ScraperResultCode_Failure");
						break;
					case ScraperResultCode.Exception:
						sText = Txt.Get("ScraperResultCode_Exception");
						break;
					}
				}
				return sText;
			}
		}

		/// <summary>
		/// Returns diagnostic information, including stack trace if an exception was thrown.
		/// </summary>
		public string DiagnosticTrace
		{
			get
			{
				return m_sDiagnosticTrace;
			}
		}

		//
		//secondary properties when code is CHALLENGE
		//

		/// <summary>
		/// Returns the type of response challenge.
		/// </summary>
		public ScraperResultChallengeType ChallengeType
		{
			get
			{
				return m_nChallengeType;
			}
		}

		/// <summary>
		/// Returns the challenge response data
		/// </summary>
		public byte[] ChallengeData
		{
			get
			{
				return m_vbChallengeData;
			}
		}

		/// <summary>
		/// Returns the mime type for data to return for a new SCRAPE request
		/// </summary>
		public string ChallengeMimeType
		{
			get
			{
				return m_sChallengeMimeType;
			}
		}

		/// <summary>
		/// Overwrites challenge fields in place without changing Code, and the mime type is cleared
		/// to null.
		/// </summary>
		internal void SetChallenge(ScraperResultChallengeType nChallengeType, byte[] vbChallengeData)
		{
			SetChallenge(nChallengeType, vbChallengeData, null);
		}

		internal void SetChallenge(ScraperResultChallengeType nChallengeType, byte[] vbChallengeData, string sChallengeMimeType)
		{
			m_nChallengeType = nChallengeType;
			m_vbChallengeData = vbChallengeData;
			m_sChallengeMimeType = sChallengeMimeType;
		}

		/// <summary>
		/// Success result instance.
		/// </summary>
		static internal readonly ScraperResult Success = new ScraperResult(ScraperResultCode.Success);

		/// <summary>
		/// Failure result instance.
		/// </summary>
		static internal readonly ScraperResult Failure = new ScraperResult(ScraperResultCode.Failure);

		/// <summary>
		/// NotSupported result instance.
		/// </summary>
		static internal readonly ScraperResult NotSupported = new ScraperResult(ScraperResultCode.NotSupported);

		//
		//secondary properties when code is QUERY
		//

		/// <summary>
		/// Returns the field name that the scraper would like the user to provide in a new scraping operation.
		/// </summary>
		public string QueryFieldName
		{
			get
			{
				return m_sQueryFieldName;
			}
		}

		/// <summary>
		/// Returns the (optional) query heading or group name text that can be displayed.
		/// </summary>
		public string QueryHeading
		{
			get
			{
				return m_sQueryHeading;
			}
		}

		/// <summary>
		/// Returns the (optional) query text that can be displayed.
		/// </summary>
		public string QueryPrompt
		{
			get
			{
				return m_sQueryPrompt;
			}
		}

		/// <summary>
		/// Returns the text to display as a label for an input control to enter the <see cref="QueryFieldName"/> value.
		/// </summary>
		public string QueryLabel
		{
			get
			{
				return m_sQueryLabel;
			}
		}

		/// <summary>
		/// Returns an array of (if applicable) query choices to display.
		/// </summary>
		public ScraperResultQueryChoice[] QueryChoices
		{
			get
			{
				return m_vQueryChoices;
			}
		}

		internal void SetQuery(string sQueryFieldName, string sQueryHeading, string sQueryPrompt, string sQueryLabel = null, ScraperResultQueryChoice[] vQueryChoices = null)
		{
			if (sQueryFieldName == null) throw new ArgumentNullException();
			if (sQueryFieldName == string.Empty) throw new ArgumentException();
			// A query is either free text with a label or a choice list, never both.
			if ((sQueryLabel != null) && (vQueryChoices != null)) throw new ArgumentException();
			// Query details are only valid on a result already created with QueryResponseNeeded.
			if (m_nCode != ScraperResultCode.QueryResponseNeeded) throw new InvalidOperationException();
			m_sQueryFieldName = sQueryFieldName;
			m_sQueryHeading = sQueryHeading;
			m_sQueryPrompt = sQueryPrompt;
			m_sQueryLabel = sQueryLabel;
			m_vQueryChoices = vQueryChoices;
		}
	}
}
