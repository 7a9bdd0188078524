/*
 * Connects the FinTS engine's credential form interface to an IOnlineDocket. GetCredential copies
 * a FinCredential into an OnlineCredential, lets the docket ask the user, and writes the entered
 * secret back; the show and hide prompt calls only add entries to the docket.
 */
using System;
using Galvira.FinTS;
using Galvira.FinTS.Online;
using Galvira.AppBase;
using Galvira.Util;

namespace Galvira.FinModel
{
    /// <summary>
    /// Uses generic IOnlineDocket do implement IFinCredentialForm.
    /// </summary>
    internal class OnlineCredentialFormFinTS : IFinCredentialForm
    {
        /// <summary>
        /// All user interaction and messages of this form go to this docket.
        /// </summary>
        private IOnlineDocket   m_aDocket;

        public OnlineCredentialFormFinTS(IOnlineDocket aDocket)
        {
            m_aDocket = aDocket;
        }

        /// <summary>
        /// This function is called by the low level FinTS engine in order to interact with the
        /// user about some credential, such as PIN or TAN etc.
        /// </summary>
        public bool GetCredential(FinContact aContact, FinCredential aCredential)
        {
            OnlineCredential    aOnlineCredential;

            aOnlineCredential = new OnlineCredential();

            aOnlineCredential.Caption         = aCredential.Heading;
            aOnlineCredential.Prompt          = aCredential.Prompt;

            // Without the Secret option the form only shows caption and prompt as PromptOnly;
            // label, value, maximum length and challenge data are copied only when a secret is
            // asked for.
            if ((aCredential.Options & FinCredentialFlags.Secret) == 0)
            {
                aOnlineCredential.Flags = OnlineCredentialFlags.PromptOnly;
            }
            else
            {
                aOnlineCredential.SecretLabel       = aCredential.SecretLabel;
                aOnlineCredential.SecretValue       = aCredential.SecretValue;
                aOnlineCredential.SecretMaxLength   = aCredential.SecretMaxLength;

                aOnlineCredential.Flags    = OnlineCredentialFlags.None;

                // SecretMask is mapped to VisibleInput, the clear entry mode; the other options
                // map to the flags of the same meaning.
                if ((aCredential.Options & FinCredentialFlags.SecretMask) != 0)
                {
                    aOnlineCredential.Flags |= OnlineCredentialFlags.VisibleInput;
                }

                if ((aCredential.Options & FinCredentialFlags.SecretNumeric) != 0)
                {
                    aOnlineCredential.Flags |= OnlineCredentialFlags.NumericInput;
                }

                if ((aCredential.Options & FinCredentialFlags.SaveOption) != 0)
                {
                    aOnlineCredential.Flags       |= OnlineCredentialFlags.SaveOption;
                    aOnlineCredential.SaveOption   = aCredential.SaveOption;
                }

                aOnlineCredential.ChallengeHHDUC               = aCredential.ChallengeHHDUC;
                aOnlineCredential.VersionHHDUC                 = aCredential.VersionHHDUC;
                aOnlineCredential.ChallengeMatrixCode          = aCredential.ChallengeMatrixCode;
            }

            bool result = m_aDocket.GetCredential(aOnlineCredential);

            // The secret is copied back even when the docket returns false, so callers must check
            // the result before using the value.
            aCredential.SecretValue = aOnlineCredential.SecretValue;

            return result;
        }

        public void ShowPromptAuthenticateSecure(FinContact aContact, string sPrompt)
        {
            // Print it in the log, and possibly in the Docket
            m_aDocket.Append(OnlineDocketIcon.Info, sPrompt);
        }

        public void HidePromptAuthenticateSecure(FinContact aContact, FinAuthenticateResult nResult)
        {
            string      sMessage;

            // Success and Cancelled get their own texts; every other result is turned into a
            // message by FinUtil and logged as an error.
            switch (nResult)
            {
                case FinAuthenticateResult.Success:
		            m_aDocket.Append(OnlineDocketIcon.Success, Txt.Get("OnlineCredentialFormFinTS_PinOK"));
                    return;

                case FinAuthenticateResult.Cancelled:
		            m_aDocket.Append(OnlineDocketIcon.Info, Txt.Get("OnlineCredentialFormFinTS_PinCancelled"));
                    return;
            }

            // Convert the result code into a human readable text.
            sMessage = FinUtil.GetAuthenticateResultMessage(nResult, FinSecurityMediaType.Void);
            m_aDocket.Append(OnlineDocketIcon.Error, sMessage);
        }
    }
}
