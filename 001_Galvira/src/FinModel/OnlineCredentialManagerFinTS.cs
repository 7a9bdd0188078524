/*
 * Supplies PINs, TANs and key file paths to the FinTS engine by delegating to an
 * OnlineContactFinTS. The PIN request and the stored-PIN calls go straight to that contact and
 * ignore the FinContact argument. GetTan builds an OnlineCredential with caption, prompt, maximum
 * length and input mode, puts details of the contact's current outbox order in front of the
 * prompt, and lets the contact ask for the TAN. FindKeyFile falls back to the ID as given when no
 * file is found.
 */
using System;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.Util;

namespace Galvira.FinModel
{
    /// <summary>
    /// The purpose of this class is to implement the derived function GetPin.
    /// The PIN can be cached in the active Contact beyond the session's life time,
    /// hence this class is tied directly to the Contact object.
    /// </summary>
    internal class OnlineCredentialManagerFinTS : FinCredentialManager
    {
        private OnlineContactFinTS      m_aOnlineContact;

        public OnlineCredentialManagerFinTS(IFinCredentialForm aCredentialForm, OnlineContactFinTS aOnlineContact) : base(aCredentialForm)
        {
            m_aOnlineContact = aOnlineContact;
        }

        public override string GetPin(FinContact aContact)
        {
            // The maximum PIN length comes from the FinTS contact.
            return m_aOnlineContact.GetPinForContact(aContact.PassphraseMaxLength);
        }

        public override string GetTan(FinContact aContact, FinTanProcessParameters aTanProc, FinChallengeInfo aChallengeInfo)
        {
            OnlineCredential    aOnlineCredential = new OnlineCredential();
            string              sChallenge = null;
            string              sPrompt = null;

            // NumericInput may be added below when the TAN procedure is numeric.
            aOnlineCredential.Flags = OnlineCredentialFlags.VisibleInput;  // yes, USE visible entry mode
            aOnlineCredential.SecretLabel = Txt.Get("OnlineCredentialManagerFinTS_TanLabel");

            // With both a TAN procedure and challenge info, the challenge is the prompt; otherwise
            // a generic prompt naming the contact is used.
            if (aTanProc != null && aChallengeInfo != null)
            {
                aOnlineCredential.Caption    = OnlineContactFinTS.GetTanProcName(aTanProc);
                sChallenge                 = aChallengeInfo.Challenge;

                sPrompt = sChallenge;
                // A challenge of four characters or fewer, e.g. "1234", is placed inside a
                // formatted text; longer challenges are shown as they stand.
                if (sPrompt.Length <= 4)
                {
                    sPrompt = Txt.Format("OnlineCredentialManagerFinTS_Challenge", sChallenge);
                }

                aOnlineCredential.SecretMaxLength = aTanProc.MaxTanLength;
                if (aTanProc.TanFormat == FinTanFormat.Numeric)
                {
                    aOnlineCredential.Flags |= OnlineCredentialFlags.NumericInput;
                }
                aOnlineCredential.ChallengeMatrixCode = aChallengeInfo.ChallengeMatrixCode;
                aOnlineCredential.ChallengeHHDUC      = aChallengeInfo.ChallengeHHDUC;
                aOnlineCredential.VersionHHDUC        = aTanProc.ZkaTanProcVersion;
            }
            else
            {
                aOnlineCredential.Caption    = Txt.Get("OnlineCredentialManagerFinTS_TanEntry");
                sPrompt                    = string.Format(Txt.Get("OnlineCredentialManagerFinTS_PromptTan"), aContact.ContactName);
                // For this one bank code an extra text is appended to the prompt.
                if (aContact.BankCode == "76030080")
                {
                    sPrompt               += Txt.Get("OnlineCredentialManagerFinTS_PromptConsorsTan");
                }
                // Without bank parameter data the TAN may be up to 99 characters long.
                if (aContact.BPD != null)
                {
                    aOnlineCredential.SecretMaxLength = aContact.BPD.MaxLenTan;
                }
                else
                {
                    aOnlineCredential.SecretMaxLength = 99;
                }
            }

			// Additional textual info about the order text, if applicable
			OutboxOrder		aOrder = m_aOnlineContact.Order;
			// Order details come first: the account, then the amount only when a currency is set
			// and the amount is non-zero, then the order text and a blank line, then the TAN
			// prompt.
			if (aOrder != null)
			{
				string		sOrderInfo = "";

				// Order text
				if (aOrder.OrderAcct != null)
				{
					sOrderInfo += Txt.Format("OnlineCredentialManagerFinTS_OrderAcct", aOrder.OrderAcct.AcctDisplayName) + Model.NEWLINE;
				}

				// Amount
				if (aOrder.OrderCurrency != null && aOrder.OrderAmount != 0)
				{
					sOrderInfo += Txt.Format("OnlineCredentialManagerFinTS_OrderAmount", aOrder.Model.FormatCurrency(aOrder.OrderAmount, aOrder.OrderCurrency)) + Model.NEWLINE;
				}

				// Order text
				sOrderInfo += aOrder.OrderText + Model.NEWLINE + Model.NEWLINE;						

				// Add to the normal TAN prompt
				sPrompt = sOrderInfo + sPrompt;
			}

            aOnlineCredential.Prompt       = sPrompt;

            // sChallenge stays null on the generic path with no procedure or challenge.
            return m_aOnlineContact.GetTan(aOrder, aOnlineCredential, sChallenge);
        }

		/// <summary>
		/// The stored-PIN calls act on the online contact, which can keep the PIN beyond the
		/// session.
		/// </summary>
		public override string GetStoredPin(FinContact aContact)
		{
			return m_aOnlineContact.GetPin();
		}

		public override void ApproveStoredPin(FinContact aContact)
		{
            m_aOnlineContact.ApprovePin();
		}

		public override void ClearStoredPin(FinContact aContact)
		{
			m_aOnlineContact.ClearPin();
		}

		public override void DisputeStoredPin(FinContact aContact)
		{
			m_aOnlineContact.DisputePin();
		}

		public override string FindKeyFile(string sSecurityMediaID)
		{
            string  sPath;

            // If the key file is not found, the ID is returned unchanged so the engine receives
            // the path as given.
            sPath = OnlineContacts.FindKeyFile(sSecurityMediaID);
            if (sPath == null)
            {
                sPath = sSecurityMediaID;
            }

            return sPath;
		}
    }
}
