using System;
using System.Collections.Generic;
using System.Xml;
using Galvira.FinTS.Online;

namespace Galvira.FinTS
{
	public enum FinDialogResultCode
	{
		Success                 = 0,
		TanProcSelectionNeeded  = 1,
		TanMediaSelectionNeeded = 2,
		ChallengeNeeded         = 3,
		LoginFailure            = 4,
		Error                   = 5
	} // enum

	/// <summary>
	/// Outcome of a step of a <see cref="FinBanking"/> dialog, with what the user has to choose
	/// or answer next.
	/// </summary>
	public class FinDialogResult
	{
		internal FinDialogResult(FinDialogResultCode nCode, string sErrorText)
		{
			m_nCode = nCode;
			m_sErrorText = sErrorText;
		}

		public FinDialogResultCode Code
		{
			get { return m_nCode; }
		}

		public bool IsSuccess
		{
			get { return m_nCode == FinDialogResultCode.Success; }
		}

		public string ErrorText
		{
			get { return m_sErrorText; }
		}

		/// <summary>The TAN procedures to choose from (TanProcSelectionNeeded).</summary>
		public IEnumerable<FinTanProcInfo> TanProcs { get; internal set; }

		/// <summary>The TAN media to choose from (TanMediaSelectionNeeded).</summary>
		public IEnumerable<FinTanMedia> TanMedias { get; internal set; }

		/// <summary>The challenge to answer with a TAN (ChallengeNeeded).</summary>
		public FinChallengeInfo ChallengeInfo { get; internal set; }

		/// <summary>The order reference to pass back with the TAN (ChallengeNeeded).</summary>
		public string OrderRef { get; internal set; }

		public FinTanProcessParameters TanProcessParameters { get; internal set; }

		private FinDialogResultCode m_nCode;
		private string m_sErrorText;
	}

	/// <summary>
	/// A FinTS banking session in steps that can be interrupted for the user's answers (TAN
	/// procedure, TAN medium, TAN) and saved in between: log on, send orders, send TANs.
	/// </summary>
	public class FinBanking : FinPersist, IDisposable
	{
		/// <summary>
		/// For a session to be read with Read.
		/// </summary>
		public FinBanking(FinCredentialManager aCredentialManager)
			: base("FinBanking")
		{
			m_aCredentialManager = aCredentialManager;
		}

		public FinBanking(FinContact aContact, FinCredentialManager aCredentialManager)
			: this(aCredentialManager)
		{
			m_aService = new FinService(aContact);
		}

		public FinContact Contact
		{
			get { return m_aService.Contact; }
		}

		public string TraceText
		{
			get { return m_aService.Trace; }
		}

		/// <summary>
		/// Logs on with the PIN of the credential manager. A PIN/TAN user without a chosen TAN
		/// procedure, or without a TAN medium where the procedure needs one, is asked to choose
		/// first; the dialog is then ended so that it can begin again with the choice.
		/// </summary>
		public FinDialogResult BeginDialog(string sCustID)
		{
			FinContact aContact = m_aService.Contact;
			string sPin = m_aCredentialManager.GetPin(aContact);
			if (sPin == null)
				return new FinDialogResult(FinDialogResultCode.LoginFailure, "PIN missing.");
			bool fTanProcChosen = aContact.SecurityFunction != 999;

			m_aService.ClearDocket();
			if (!m_aService.LogOn(sPin, sCustID))
			{
				FinMessage aMessage = m_aService.LastMessage;
				bool fPinError = aMessage != null && aMessage.EvaluateMessageResult() == FinMessageResult.ErrorPin;
				return new FinDialogResult(fPinError ? FinDialogResultCode.LoginFailure : FinDialogResultCode.Error, m_aService.Docket);
			}

			if (aContact.IsPinTan && !fTanProcChosen)
			{
				FinTanProcInfo[] vTanProcs = FinTanProcInfo.GetAllowedTanProcs(aContact);
				if (vTanProcs.Length > 1)
				{
					m_aService.LogOff();
					FinDialogResult aResult = new FinDialogResult(FinDialogResultCode.TanProcSelectionNeeded, null);
					aResult.TanProcs = vTanProcs;
					return aResult;
				}
			}

			FinServiceResult nResult = m_aService.ChooseTanMedia();
			if (nResult == FinServiceResult.NeedTanMediaName)
			{
				m_aService.LogOff();
				FinDialogResult aResult = new FinDialogResult(FinDialogResultCode.TanMediaSelectionNeeded, null);
				aResult.TanMedias = m_aService.TanMedias;
				return aResult;
			}
			return _Result(nResult);
		}

		/// <summary>
		/// Sends an order; when it needs a TAN, the result holds the challenge.
		/// </summary>
		public FinDialogResult SendOrder(FinOrder aOrder)
		{
			m_aService.ClearDocket();
			m_aPendingOrder = aOrder;
			return _Result(m_aService.SendOrder(aOrder));
		}

		/// <summary>
		/// Sends the TAN for the order that asked for it, identified by the order reference of
		/// the challenge.
		/// </summary>
		public FinDialogResult SendTan(string sTan, string sOrderRef)
		{
			FinTanInfo aTanInfo = m_aService.TanInfo;
			if (aTanInfo != null && sOrderRef != null)
				aTanInfo.OrderRef = sOrderRef;
			m_aService.ClearDocket();
			return _Result(m_aService.SendTan(m_aPendingOrder, sTan));
		}

		public void TermDialog()
		{
			m_aService.LogOff();
		}

		public void Dispose()
		{
			m_aService.Dispose();
		}

		public override void WriteXml(XmlWriter aXmlWriter)
		{
			aXmlWriter.WriteStartElement("FinService");
			m_aService.WriteXml(aXmlWriter);
			aXmlWriter.WriteEndElement();
		}

		public override void ReadXml(XmlReader aXmlReader)
		{
			m_aService = new FinService();
			aXmlReader.ReadStartElement("FinService");
			m_aService.ReadXml(aXmlReader);
			aXmlReader.ReadEndElement();
		}

		private FinDialogResult _Result(FinServiceResult nResult)
		{
			FinDialogResult aResult;
			switch (nResult)
			{
				case FinServiceResult.Success:
					aResult = new FinDialogResult(FinDialogResultCode.Success, null);
					break;
				case FinServiceResult.NeedTan:
					aResult = new FinDialogResult(FinDialogResultCode.ChallengeNeeded, null);
					aResult.ChallengeInfo = m_aService.ChallengeInfo;
					aResult.OrderRef = (m_aService.TanInfo != null) ? m_aService.TanInfo.OrderRef : null;
					aResult.TanProcessParameters = m_aService.TanProcess;
					break;
				case FinServiceResult.NeedTanMediaName:
					aResult = new FinDialogResult(FinDialogResultCode.TanMediaSelectionNeeded, null);
					aResult.TanMedias = m_aService.TanMedias;
					break;
				default:
					aResult = new FinDialogResult(FinDialogResultCode.Error, m_aService.Docket);
					break;
			}
			return aResult;
		}

		private FinCredentialManager m_aCredentialManager;
		private FinService m_aService;
		private FinOrder m_aPendingOrder;
	}
}
