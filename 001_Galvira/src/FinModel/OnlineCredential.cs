using System;
using Galvira.Util;

namespace Galvira.FinModel
{
    /// <summary>
    /// Bit flags, so several may be combined. PromptOnly shows a message with no secret entry.
    /// </summary>
    [Flags]
    public enum OnlineCredentialFlags
    {
        None             = 0x00,
        PromptOnly       = 0x01,
        VisibleInput     = 0x02,          // use "phone/clear/visible entry mode",
                                        // as opposed to secure entry mode like for ATM PIN
        NumericInput     = 0x04,          // allow only numeric input
        SaveOption       = 0x08,          // offer user the option to save the secret
        UserNameEditable = 0x10,          // the user name may be edited
    }

    /// <summary>
    /// Communication structure between the UI form and the user
    /// data, used to replace FinCredential from FinCommon.
    ///
    /// Application logic should fill this in and call IOnlineDocket.GetCredential
    /// to interact with the user.
    /// </summary>
    public class OnlineCredential
    {
        /// <summary>Document flags, and active only if not Flags.PromptOnly</summary>
        public OnlineCredentialFlags    Flags;

        /// <summary>Non-editable caption for the whole form (optional)</summary>
        public string               Caption;

        /// <summary>Non-editable context description, prompt (optional)</summary>
        public string               Prompt;

        /// <summary>Label of the user name, or null to show no user name.</summary>
        public string               UserNameLabel;

        /// <summary>The user name; read back only with Flags.UserNameEditable.</summary>
        public string               UserNameValue;

        /// <summary>Mandatory: Label for the editing control for the secret.</summary>
        public string               SecretLabel;

        /// <summary>
        /// Any description (optional) to tell the user what he's checking with regard
        /// to storing the secret. Only used if flag FinCredentialFlags.SaveOption is set.
        /// </summary>
        public string               SaveOption;

        /// <summary>What saving the secret means for the user (optional).</summary>
        public string               SaveOptionDisclaimer;

        /// <summary>Mandatory: The secret to edit.</summary>
        public string               SecretValue;

        /// <summary>Mandatory: the maximum length of the secret.</summary>
        public int                  SecretMaxLength;

        /// <summary>HHD UC</summary>
        public string               ChallengeHHDUC;

        /// <summary>HHD UC</summary>
        public string               VersionHHDUC;

        /// <summary>Mandatory: the value of the Flags.SaveOption checkbox, can be changed by form</summary>
        public bool                 SaveSecretValue;

        /// <summary>For TAN generator: a Matrix Code image to be shown in the dialog.</summary>
        public byte[]               ChallengeMatrixCode;
    }
}
