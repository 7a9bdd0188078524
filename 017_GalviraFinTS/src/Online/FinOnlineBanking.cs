using System;
using System.IO;

namespace Galvira.FinTS.Online
{
    /// <summary>
    ///     Implements the banking protocol for the online banking part of the FinTS standard.
    /// </summary>
    public class FinOnlineBanking
    {
        /// <summary>
        ///     Contact partner for responses.
        /// </summary>
        private IFinDocket m_aDocket;

        /// <summary>
        ///     Manages FinTS contact credentials, e.g. PIN, PAN, password and such.
        /// </summary>
        private FinCredentialManager m_aCredentialManager;

        /// <summary>
        ///     User interface for TAN process selection.
        /// </summary>
        private IFinTanProcForm m_aTanProcForm;

        /// <summary>
        ///     User interface for TAN medium selection.
        /// </summary>
        private IFinTanMediaForm m_aTanMediaForm;

        /// <summary>
        /// Identifying name of this product under which it was accredited by the Deutsche Kreditwirtschaft (ZKA).
        /// </summary>
        private string m_sProductName;

        /// <summary>
        /// Identifying version name of this product under which it was accredited by the Deutsche Kreditwirtschaft (ZKA).
        /// </summary>
        private string m_sProductVersion;

        /// <summary>
        ///     Current electronic message exchange with the financial institution.
        /// </summary>
        private FinDialog m_aDialog;

        /// <summary>
        ///     Current PIN/TAN process.
        /// </summary>
        private FinTan m_aTan;

        /// <summary>
        ///     Set during dialog creation to indicate that we should change the PIN.
        /// </summary>
        private bool m_fMustChangePin;

        /// <summary>
        ///     Set during dialog creation to indicate that we should release the contact.
        /// </summary>
        private bool m_fMustReleaseContact;

        /// <summary>
        ///     Array of TAN media holdings related to the current contact and authenticated user.
        /// </summary>
        private FinTanMedia[] m_vTanMedias;

        /// <summary>
        ///     Accumulated tracing text of dialog conduct.
        /// </summary>
        private string m_sTrace;

        /// <summary>
        ///     Instantiate object for online banking.
        /// </summary>
        /// <param name="aDocket">
        ///     Interface for output of response messages.
        /// </param>
        /// <param name="aCredentialForm">
        ///     Interface for user inputs during online banking, e.g. PIN.
        ///     A <see cref="FinCredentialManager"/> instance will be created.
        /// </param>
        /// <param name="aTanProcForm">
        ///     Interface for TAN process selection.
        /// </param>
        /// <param name="aTanMediaForm">
        ///     Interface for TAN media selection.
        /// </param>
        public FinOnlineBanking(IFinDocket aDocket, IFinCredentialForm aCredentialForm, IFinTanProcForm aTanProcForm, IFinTanMediaForm aTanMediaForm)
        {
            // The TAN process and TAN media forms may be null; automatic choices are used then.
            if (aDocket == null || aCredentialForm == null)
                throw new ArgumentNullException();

            m_aDocket = aDocket;
            m_aCredentialManager = new FinCredentialManager(aCredentialForm);
            m_aTanProcForm = aTanProcForm;
            m_aTanMediaForm = aTanMediaForm;
        }

        /// <summary>
        ///     Instantiate object for online banking.
        /// </summary>
        /// <param name="aDocket">
        ///     Interface for output of response messages.
        /// </param>
        /// <param name="aCredentialManager">
        ///     Manages FinTS contact credentials, e.g. PIN, PAN, password and such.
        ///     It is up to the caller to dispose the instance (typically at application shutdown).
        /// </param>
        /// <param name="aTanProcForm">
        ///     Interface for TAN process selection.
        /// </param>
        /// <param name="aTanMediaForm">
        ///     Interface for TAN media selection.
        /// </param>
        public FinOnlineBanking(IFinDocket aDocket, FinCredentialManager aCredentialManager, IFinTanProcForm aTanProcForm, IFinTanMediaForm aTanMediaForm)
        {
            // The caller keeps ownership of the passed manager.
            if (aDocket == null || aCredentialManager == null)
                throw new ArgumentNullException();

            m_aDocket = aDocket;
            m_aCredentialManager = aCredentialManager;
            m_aTanProcForm = aTanProcForm;
            m_aTanMediaForm = aTanMediaForm;
        }

        /// <summary>
        /// Identifying name of this product under which it was accredited by the Deutsche Kreditwirtschaft (ZKA).
        /// </summary>
        public string ProductName
        {
            get { return m_sProductName; }
            set
            {
                // 25 characters at most; a null value throws NullReferenceException instead.
                if (value.Length > 25)
                    throw new ArgumentException();

                m_sProductName = value;
            }
        }

        /// <summary>
        /// Identifying version name of this product under which it was accredited by the Deutsche Kreditwirtschaft (ZKA).
        /// </summary>
        public string ProductVersion
        {
            get { return m_sProductVersion; }
            set
            {
                // 5 characters at most; a null value throws NullReferenceException instead.
                if (value.Length > 5)
                    throw new ArgumentException();

                m_sProductVersion = value;
            }
        }

        /// <summary>
        ///     Interface for output of response messages.
        /// </summary>
        public IFinDocket Docket
        {
            get { return m_aDocket; }
        }

        /// <summary>
        ///     Protocol trace of the last operation (or accumulated since last <see cref="ClearTrace"/>).
        ///     Returns <b>null</b> if no protocol trace is available.
        /// </summary>
        public string Trace
        {
            get { return m_sTrace; }
        }

        /// <summary>
        ///     Clear any accumulated protocol trace and start a fresh one.
        /// </summary>
        public void ClearTrace()
        {
            m_sTrace = null;
            if (m_aDialog != null)
                m_aDialog.ClearTrace();
        }

        /// <summary>
        ///     Manages FinTS contact credentials, e.g. PIN, PAN, password and such.
        /// </summary>
        public FinCredentialManager CredentialManager
        {
            get { return m_aCredentialManager; }
        }

        /// <summary>
        ///     User interface for PIN/TAN process selection.
        /// </summary>
        public IFinTanProcForm TanProcForm
        {
            get { return m_aTanProcForm; }
        }

        /// <summary>
        ///     User interface for TAN medium selection.
        /// </summary>
        public IFinTanMediaForm TanMediaForm
        {
            get { return m_aTanMediaForm; }
        }

        /// <summary>
        ///     Current electronic message exchange with the financial institution.
        /// </summary>
        public FinDialog Dialog
        {
            get { return m_aDialog; }
        }

        /// <summary>
        ///     After <see cref="BeginDialog"/>, indicates whether the user should now change the PIN.
        /// </summary>
        public bool MustChangePin
        {
            get { return m_fMustChangePin; }
        }

        /// <summary>
        ///     Retrieve the parameters from the financial institution for the specified online banking service.
        ///     Updates the data in the given <see cref="FinContact"/> (which are otherwise unchanged).
        /// </summary>
        /// <param name="aContact">
        ///     Settings for electronic banking use with the bank and customer,
        ///     including an existing <see cref="FinCredential"/>, if known.
        ///     Contact data are updated with information from an initialisation dialog.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult SyncContact(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            // Only one dialog per instance; each public operation needs the previous one ended
            // first.
            if (m_aDialog != null)
                throw new InvalidOperationException();

            // Discard any existing data
            FinBankParamData aOldBPD = aContact.BPD;
            FinUserParamData aOldUPD = aContact.UPD;
            aContact.BPD = null;
            aContact.UPD = null;

            // Make a standard dialog
            FinOnlineBankingResult n = BeginDialog(aContact, null, true);

            // If failed and we have a provisinal CustID different from the UserID,
            // try a fallback dialog where we use the UserID instead of a CustID!
            if (n == FinOnlineBankingResult.Failed && !String.IsNullOrEmpty(aContact.DefaultCustID) && aContact.UserID != aContact.DefaultCustID)
                n = BeginDialog(aContact, aContact.UserID, true);

            if (n == FinOnlineBankingResult.Success)
            {
                TermDialog();

                // Check for implicit accounts
                FinUserParamData aUPD = aContact.UPD;
                // Usage 0 in the UPD leads to working out the default customer ID from the listed
                // accounts.
                if (aUPD != null && aUPD.Usage == 0)
                {
                    // Look for a CustID of the listed accounts, preferring the provisional CustID
                    // from our contact data.
                    String sProvisionalCustID = aContact.DefaultCustID;

                    // See if UserID matches a CustID
                    String sCustIDFound = null;
                    // The provisional customer ID wins if any account has it; otherwise the first
                    // non-empty customer ID is used.
                    foreach (FinAcctInfo aAcctInfo in aUPD)
                    {
                        if (!String.IsNullOrEmpty(aAcctInfo.CustID))
                        {
                            if (sProvisionalCustID == aAcctInfo.CustID)
                            {
                                sCustIDFound = sProvisionalCustID;
                                break;
                            }

                            if (String.IsNullOrEmpty(sCustIDFound))
                                sCustIDFound = aAcctInfo.CustID;
                        }
                    }

                    // A customer ID equal to the UserID is stored as null, making it implicit in
                    // later dialogs; if none was found the existing value stays.
                    if (sCustIDFound == aContact.UserID)
                    {
                        // Seems we found no CustID to differ from the UserID.
                        // This is cool, because the default CustID will then be implicit.
                        aContact.DefaultCustID = null;
                    }
                    else if (!String.IsNullOrEmpty(sCustIDFound))
                    {
                        // Found an other CustID. This then is the default one.
                        aContact.DefaultCustID = sCustIDFound;
                    }
                }
            }
            else
            {
                // Restore old data
                aContact.BPD = aOldBPD;
                aContact.UPD = aOldUPD;
            }

            // Done
            return n;
        }

        /// <summary>
        ///     Begin a dialog for changing the PIN.
        /// </summary>
        /// <remarks>
        ///     Initiates the dialog, queries for user input, then sends a dialog order with the given message.
        /// </remarks>
        /// <param name="aContact">
        ///     Contact to change the PIN for.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult ChangePin(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            // PIN change exists only for PIN/TAN contacts.
            if (m_aDialog != null || !aContact.IsPinTan)
                throw new InvalidOperationException();

            FinOnlineBankingResult n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _ChangePin(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // Clean up the dialog
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Begin a dialog for retrieving a list of available TAN media for the given contact.
        /// </summary>
        /// <param name="aContact">
        ///     Contact to retrieve the TAN media for.
        /// </param>
        /// <param name="vTanMedias">
        ///     Returns an array of TAN medium data.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult TanMediaList(FinContact aContact, out FinTanMedia[] vTanMedias)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
                throw new InvalidOperationException();

            vTanMedias = null;

            FinOnlineBankingResult n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _TanMediaList(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // The list is read in finally before _DisposeDialog clears it, so the caller also
                // gets any list obtained before an exception.
                vTanMedias = m_vTanMedias;
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Test whether a TAN media list type of order is supported in the current contact.
        /// </summary>
        /// <returns>
        ///     Returns <b>True</b> if a TAN media list order is supported.
        ///     Returns <b>False</b> otherwise.
        /// </returns>
        public bool TanMediaListSupported(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();

            FinTanMediaListBuilder aBuilder = new FinTanMediaListBuilder(aContact);
            return aBuilder.IsSupported;
        }

        /// <summary>
        ///     Enable a new classic TAN list.
        /// </summary>
        /// <param name="aContact">
        ///     Contact to retrieve the TAN media for.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult TanListEnable(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
                throw new InvalidOperationException();

            FinOnlineBankingResult n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _TanListEnable(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Revoke an initial PIN block for the specified contact.
        /// </summary>
        /// <remarks>
        ///     Is required for a new contact before it can be used.
        /// </remarks>
        /// <param name="aContact">
        ///     Contact to revoke a PIN block for.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult RevokePinBlock(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
                throw new InvalidOperationException();

            FinOnlineBankingResult n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _RevokePinBlock(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Request synchronisation of the TAN generator with the provided ATC and TAN.
        /// </summary>
        /// <remarks>
        ///     Initiates the dialog, queries for user input, then sends a dialog order with the given message.
        /// </remarks>
        /// <param name="aContact">
        ///     Contact to synchronise the TAN generator for.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult TanGeneratorSync(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (m_aDialog != null || !aContact.IsSynchronised || !aContact.IsPinTan)
                throw new InvalidOperationException();

            FinOnlineBankingResult n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _TanGeneratorSync(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Operate an anonymous dialog to retrieve the bank's public keys for RSA authentication and encryption.
        /// </summary>
        /// <param name="aContact">
        ///     Contact with newly created CustomerID or only for verification.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult InitBankKeys(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (aContact.IsDDV)
                throw new InvalidOperationException();
            if (m_aDialog != null)
                throw new InvalidOperationException();

            FinOnlineBankingResult n;
            n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _InitBankKeys(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // Clean up the dialog
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Operate an identifying dialog to transmit the user's public keys for RSA authentication and encryption.
        /// </summary>
        /// <param name="aContact">
        ///     Contact that has a CustomerID and RSA keys just generated.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult InitUserKeys(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (!aContact.IsRSA || m_aDialog != null)
                throw new InvalidOperationException();

            FinOnlineBankingResult n;
            n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _InitUserKeys(aContact);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // Clean up the dialog
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Operate a dialog to generate and transmit a new RSA key pair.
        /// </summary>
        /// <param name="aContact">
        ///     Contact that has a CustomerID and old RSA keys.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult KeyChange(FinContact aContact)
        {
            if (aContact == null)
                throw new ArgumentNullException();
            if (!aContact.IsRSA)
                throw new InvalidOperationException();
            // New keys can only be generated on a key file or on void security media.
            if (aContact.SecurityMediaType != FinSecurityMediaType.KeyFile && aContact.SecurityMediaType != FinSecurityMediaType.Void)
                throw new InvalidOperationException();
            if (m_aDialog != null)
                throw new InvalidOperationException();

            FinOnlineBankingResult n;
            n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _KeyChange(aContact, aContact, aContact.SecurityMedia, aContact.SecurityProfile);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // Clean up the dialog
                _DisposeDialog();
            }

            return n;
        }

        /// <summary>
        ///     Operate a dialog to upgrade the contact's security profile.
        /// </summary>
        /// <param name="aOldContact">
        ///     Contact with the current, old security profile.
        /// </param>
        /// <param name="aNewContact">
        ///     Contact (may be the same as aOldContact) with the new security profile and media.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult ProfileChange(FinContact aOldContact, FinContact aNewContact)
        {
            if (aOldContact == null || aNewContact == null)
                throw new ArgumentNullException();
            if (!aOldContact.IsRSA || !aNewContact.IsRSA)
                throw new InvalidOperationException();
            if (aNewContact.SecurityMediaType != FinSecurityMediaType.KeyFile && aNewContact.SecurityMediaType != FinSecurityMediaType.Void)
                throw new InvalidOperationException();
            if (m_aDialog != null)
                throw new InvalidOperationException();

            // We must use the old profile for this dialog.
            FinOnlineBankingResult n;
            // The change is authorised with the old profile and keys, since the bank does not know
            // the new ones yet.
            n = _CreateDialog(aOldContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            try
            {
                n = _KeyChange(aOldContact, aNewContact, aNewContact.SecurityMedia, aNewContact.SecurityProfile);
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // Clean up the dialog
                _DisposeDialog();
            }

            // Attempt to carry on with the new contact where the old contact sits
            if (n == FinOnlineBankingResult.Success)
            {
                IFinContactFolder aFolder = aOldContact.ContactFolder;
                // The new contact takes the old one's name and place in its folder, but only if it
                // is in no folder yet.
                if (aFolder != null && aNewContact.ContactFolder == null)
                {
                    String sContactName = aOldContact.ContactName;
                    aFolder.Remove(aOldContact);
                    aNewContact.ContactName = sContactName;
                    aFolder.Add(aNewContact);
                }
            }

            return n;
        }

        /// <summary>
        ///     Initiates the dialog.
        /// </summary>
        /// <param name="aContact">
        ///     Settings for electronic banking use with the bank and customer,
        ///     including an existing <see cref="FinCredential"/>, if known.
        /// </param>
        /// <param name="sCustID">
        ///     CustomerID of the account for which to conduct the dialog.
        ///     Can be <b>null</b> if the account is implicit, i.e. the only business account for the given user.
        /// </param>
        /// <param name="fSyncDialog">
        ///     Initiate a synchronisation dialog. Default is <b>false</b>.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult BeginDialog(FinContact aContact, string sCustID, bool fSyncDialog = false)
        {
            if (aContact == null)
                throw new ArgumentNullException("aContact", "BeginDialog");
            if (m_aDialog != null)
                throw new InvalidOperationException();

            FinOnlineBankingResult n = FinOnlineBankingResult.Failed;

            // Create a dialog and prepare authentication
            n = _CreateDialog(aContact);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Get the institution's key for encryption
            if (aContact.IsRSA && aContact.GetBankKey(FinSecureKeyType.BankCipheringKey) == null)
            {
                // Renew the bank keys
                n = _InitBankKeys(aContact);
                if (n != FinOnlineBankingResult.Success)
                {
                    _DisposeDialog();
                    return n;
                }

                // Reactivate the new keys
                aContact.ActivateBankKeys();
            }

            // Attempt to initialize a dialog
            m_aDocket.Append(FinDocketIcon.SendRecv, "Dialoginitialisierung...");
            FinDialogType nDialogMode = FinDialogType.None;
            int nRetry = 5;
            try
            {
                // At most five initialisation attempts are made. Cases below that set nRetry to 0
                // end the loop after the current pass; cases that leave it alone (new user ID, TAN
                // process error, reset system ID, switched preparation version) trigger another
                // attempt with the adjusted contact.
                while (nRetry-- > 0)
                {
                    // A requested sync dialog is used only on the first pass and only if the
                    // contact tracks a customer system status; later passes decide from
                    // NeedCustSysID, so a successful sync pass is followed by a standard pass that
                    // actually logs in.
                    if (fSyncDialog)
                    {
                        nDialogMode = (aContact.CustSysStat != 0) ? FinDialogType.Synchronise : FinDialogType.Standard;
                        fSyncDialog = false;
                    }
                    else
                    {
                        nDialogMode = (aContact.NeedCustSysID) ? FinDialogType.Synchronise : FinDialogType.Standard;
                    }

                    FinMessageResult nInitMsgResult;
                    n = _InitDialog(sCustID, nDialogMode | FinDialogType.RefreshBPD | FinDialogType.RefreshUPD, out nInitMsgResult);

                    // Success or fail in terms of protocol?
                    if (n == FinOnlineBankingResult.Cancelled || (nDialogMode == FinDialogType.Standard && nInitMsgResult == FinMessageResult.Success))
                        break;

                    _TermDialog();

                    // Evaluate the protocol result
                    switch (nInitMsgResult)
                    {
                        // Success here means a synchronise dialog succeeded. If the contact still
                        // needs a system ID the loop stops; otherwise for PIN/TAN a TAN process is
                        // chosen before the standard retry, and no choice stops it.
                        case FinMessageResult.Success:
                            // Should happen only on synchronisation
                            if (aContact.NeedCustSysID)
                                nRetry = 0;
                            else if (aContact.IsPinTan && !_ChooseTanProc(aContact))
                                nRetry = 0;
                            break;
                        case FinMessageResult.MustChangePin:
                            // Login is not allowed...
                            n = FinOnlineBankingResult.Failed;
                            nRetry = 0;
                            break;
                        // n is forced to Failed because _InitDialog reports NewUserID as Success;
                        // without this a loop that runs out of retries would leave Success with a
                        // terminated dialog. The next pass uses the new IDs.
                        case FinMessageResult.NewUserID:
                            // Login is not allowed...
                            n = FinOnlineBankingResult.Failed;
                            // Update user identification from banking server
                            aContact.UserID = m_aDialog.NewUserID;
                            sCustID = aContact.DefaultCustID = m_aDialog.NewDefaultCustID;
                            break;
                        case FinMessageResult.ErrorPin:
                            nRetry = 0;
                            break;
                        case FinMessageResult.ErrorTanProcess:
                            if (!_ChooseTanProc(aContact))
                                nRetry = 0;
                            break;
                        case FinMessageResult.ErrorSignatureID:
                        case FinMessageResult.ErrorCustSysID:
                            // Reset CustomerSystemID and retry
                            aContact.ResetCustSysID();
                            break;
                        case FinMessageResult.ErrorProcPrepVersion:
                            // Switch to the other ProcPrepVersion and retry
                            int nVersion = (m_aDialog.ProcPreparationVersion == 2) ? 3 : 2;
                            m_aDialog.ProcPreparationVersion = nVersion;
                            aContact["ProcPreparationVersion"] = nVersion.ToString();
                            break;
                        case FinMessageResult.Error:
                            // In case of an error, attempt to request a system identifier
                            if (nDialogMode == FinDialogType.Standard && aContact.CustSysStat != 0)
                                aContact.ResetCustSysID();
                            else
                                nRetry = 0;
                            break;
                    }
                }
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }
            finally
            {
                // Clean up the dialog
                if (n != FinOnlineBankingResult.Success)
                    _DisposeDialog();
            }

            // Attempt to update and check the contact's SEPA account information.
            if (nDialogMode == FinDialogType.Standard && n == FinOnlineBankingResult.Success && aContact.UPD != null && !aContact.UPD.HaveAllSepaInfos)
            {
                FinSepaAcctInfoBuilder aAcctInfoBuilder = aContact.SepaAcctInfoBuilder;
                if (aAcctInfoBuilder != null && aAcctInfoBuilder.IsSupported)
                {
                    FinSepaAcctInfo aSepaAcctInfo = aAcctInfoBuilder.Build(null, 0, null);
                    SendOrder(aSepaAcctInfo, false);
                }
            }

            return n;
        }

        /// <summary>
        ///     Conclude an online banking dialog.
        /// </summary>
        public void TermDialog()
        {
            if (m_aDialog != null)
            {
                _TermDialog();
                _DisposeDialog();
            }
        }

        /// <summary>
        ///     Abort an online banking dialog without termination.
        /// </summary>
        public void AbortDialog()
        {
            if (m_aDialog != null)
            {
                m_aDialog.CancelDialog();
                _DisposeDialog();
            }
        }

        /// <summary>
        ///     Transmit a dialog order, including authentication and encryption if required.
        /// </summary>
        /// <param name="aOrder">
        ///     Dialog order to execute.
        /// </param>
        /// <param name="fTanRequired">
        ///     Indicates that strong customer authentication (SCA) is required for the given order.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        public FinOnlineBankingResult SendOrder(FinOrder aOrder, bool fTanRequired)
        {
            FinMessage aMessage = null;
            // m_aTan is reset per order so callers such as _TanListEnable only see the TAN segment
            // of the order just sent.
            m_aTan = null;
            try
            {
                if (fTanRequired)
                {
                    FinContact aContact = m_aDialog.Contact;
                    int nSecFunc = aContact.SecurityFunction;
                    // Security functions 900 to 997 are handled by the TAN segment process
                    // (variant 1 or 2); any other value uses a single TAN sent with the order.
                    if (nSecFunc >= 900 && nSecFunc <= 997)
                        aMessage = _ExecuteOrderWithIndexedTan(aContact, aOrder, nSecFunc);
                    else
                        aMessage = _ExecuteOrderWithClassicTan(aContact, aOrder);

                    // A null message means the user cancelled the TAN prompt, TAN is unsupported,
                    // or no TAN medium was chosen; all of these are reported as Cancelled.
                    if (aMessage == null)
                        return FinOnlineBankingResult.Cancelled;
                }
                else
                {
                    m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
                    aMessage = m_aDialog.ExecuteOrder(aOrder, null);
                }
            }
            catch (FinCommServiceException aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, FinUtil.GetCommErrorMessage(aException));
                return FinOnlineBankingResult.Failed;
            }
            catch (FinSecurityException aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, FinUtil.GetSecurityErrorMessage(aException));
                return FinOnlineBankingResult.Failed;
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                return FinOnlineBankingResult.Failed;
            }

            // Evaluate response
            _AppendMessageResponse(aMessage);

            // The order's own success decides the result, not the message as a whole; status texts
            // have already been shown either way.
            if (!aOrder.Success)
                return FinOnlineBankingResult.Failed;

            return FinOnlineBankingResult.Success;
        }

        /// <summary>
        ///     Create a <see cref="FinDialog"/> and prepares for the necessary authentication,
        ///     if necessary acquiring credentials from the user.
        /// </summary>
        /// <param name="aContact">
        ///     Contact for authentication and further business.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        private FinOnlineBankingResult _CreateDialog(FinContact aContact)
        {
            FinOnlineBankingResult n;
            try
            {
                // Void media need no authentication, so no credentials are asked for.
                if (aContact.SecurityMediaType != FinSecurityMediaType.Void)
                {
                    // Do we have credentials for authentication?
                    if (aContact.SecurityMedia == null || aContact.SecurityMedia.State != FinSecurityMediaState.Authenticated)
                    {
                        // Get credentials
                        FinAuthenticateResult nResult = m_aCredentialManager.AuthenticateContact(aContact);
                        if (nResult == FinAuthenticateResult.ContactAuthenticated)
                        {
                            // Marks that this class opened the security media and so owns
                            // releasing it in _DisposeDialog.
                            m_fMustReleaseContact = true;
                        }
                        else
                        {
                            if (nResult == FinAuthenticateResult.Cancelled)
                                return FinOnlineBankingResult.Cancelled;

                            String sMessage = FinUtil.GetAuthenticateResultMessage(nResult, aContact.SecurityMediaType);
                            m_aDocket.Append(FinDocketIcon.Error, sMessage);
                            return FinOnlineBankingResult.Failed;
                        }
                    }
                }

                // Initiate a new message exchange with the online banking service
                m_aDialog = new FinDialog(aContact);
                if (m_sProductName != null)
                    m_aDialog.ProductName = m_sProductName;
                if (m_sProductVersion != null)
                    m_aDialog.ProductVersion = m_sProductVersion;

                // Success
                n = FinOnlineBankingResult.Success;
            }
            catch (FinSecurityException aException)
            {
                // Releases the contact on exceptions so authenticated security media is not left
                // open when no dialog was created.
                aContact.Release();
                m_aDocket.Append(FinDocketIcon.Fatal, FinUtil.GetSecurityErrorMessage(aException));
                n = FinOnlineBankingResult.Failed;
            }
            catch (Exception aException)
            {
                aContact.Release();
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
                n = FinOnlineBankingResult.Failed;
            }

            return n;
        }

        /// <summary>
        ///     Initiates the dialog using the <see cref="FinCredential"/> stored before.
        /// </summary>
        /// <param name="sCustID">
        ///     CustomerID of the account for which to conduct the dialog.
        ///     Can be <b>null</b> if the account is implicit, i.e. the only business account for the given user.
        /// </param>
        /// <param name="nDialogType">
        ///     Type of dialog, e.g. standard, synchronisation or client login.
        /// </param>
        /// <param name="nInitMsgResult">
        ///     Returns the overall protocol result for the dialog initialisation.
        /// </param>
        /// <returns>
        ///     Result code, one of <see cref="FinOnlineBankingResult"/>.
        /// </returns>
        private FinOnlineBankingResult _InitDialog(String sCustID, FinDialogType nDialogType, out FinMessageResult nInitMsgResult)
        {
            FinOnlineBankingResult n = FinOnlineBankingResult.Failed;
            nInitMsgResult = FinMessageResult.Error;

            FinContact aContact = m_aDialog.Contact;

            // Get the PIN
            String sPin = null;
            if (aContact.IsPinTan && (nDialogType & FinDialogType.AnyAnonymous) == 0)
            {
                sPin = m_aCredentialManager.GetPin(aContact);
                if (sPin == null)
                    return FinOnlineBankingResult.Cancelled;
            }

            // Initialise
            try
            {
                // The PIN is passed only for non-anonymous PIN/TAN dialogs; for RSA contacts or
                // anonymous dialog types sPin stays null, so a PIN prompt never appears there.
                FinMessage aInitMessage = m_aDialog.InitDialog(nDialogType, sCustID, sPin, null);

                // Evaluate response
                _AppendMessageResponse(aInitMessage);
                _AppendBankNotices();

                // Update condition to change PIN after login
                m_fMustChangePin = aInitMessage.MustChangePin;

                // Update response message with status
                nInitMsgResult = aInitMessage.EvaluateMessageResult();
                switch (nInitMsgResult)
                {
                    case FinMessageResult.Success:
                        // Succeeded. Approve the credential.
                        if ((nDialogType & FinDialogType.AnyAnonymous) == 0)
                            m_aCredentialManager.ApproveStoredPin(aContact);
                        n = FinOnlineBankingResult.Success;
                        break;
                    // These results count as a logged-in dialog here; BeginDialog turns them into
                    // failures itself.
                    case FinMessageResult.NewUserID:
                    case FinMessageResult.MustChangePin:
                        n = FinOnlineBankingResult.Success;
                        break;
                    case FinMessageResult.ErrorPin:
                        // PIN unknown on server...
                        m_aCredentialManager.ClearStoredPin(aContact);
                        break;
                    case FinMessageResult.Error:
                        m_aCredentialManager.DisputeStoredPin(aContact);
                        break;
                }
            }
            catch (FinCommServiceException aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, FinUtil.GetCommErrorMessage(aException));
            }
            catch (FinSecurityException aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, FinUtil.GetSecurityErrorMessage(aException));
            }
            catch (Exception aException)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, aException.Message);
            }

            // Any outcome other than Success, including a caught exception, ends the online
            // session here, so callers that get a failure must not call _TermDialog again
            // expecting an open dialog. The FinDialog object itself stays alive until
            // _DisposeDialog.
            if (n != FinOnlineBankingResult.Success)
                _TermDialog();

            return n;
        }

        /// <summary>
        /// </summary>
        private void _TermDialog()
        {
            if (m_aDialog.State == FinDialogState.Online)
            {
                try
                {
                    // If we have a CustomerSystemID, no need to send the termination
                    if (m_aDialog.Contact.CustSysStat == 0 || m_aDialog.Contact.CustSysID != null)
                    {
                        m_aDocket.Append(FinDocketIcon.SendRecv, "Abmeldung senden...");
                        m_aDialog.TermDialog();
                    }
                }
                catch
                {
                }
                finally
                {
                    m_aDialog.CancelDialog();
                }
            }
        }

        /// <summary>
        /// </summary>
        private void _DisposeDialog()
        {
            if (m_aDialog != null)
            {
                // The contact is released only if _CreateDialog authenticated it itself; a contact
                // that was already authenticated on entry stays with its owner. The flag is
                // cleared first so a second dispose cannot release twice.
                if (m_fMustReleaseContact)
                {
                    m_fMustReleaseContact = false;
                    m_aDialog.Contact.Release();
                }

                m_aDialog.Dispose();
                m_aDialog = null;
            }

            // The TAN media list belongs to one dialog; clearing it forces a fresh list order in
            // the next dialog.
            m_vTanMedias = null;
        }

        /// <summary>
        /// </summary>
        private FinMessage _ExecuteOrderWithClassicTan(FinContact aContact, FinOrder aOrder)
        {
            // Check whether TAN is even supported first of all
            if (aContact.BPD == null || aContact.BPD.MaxLenTan == 0)
                return null;

            // Demand a TAN
            String sTan = m_aCredentialManager.GetTan(aContact, null, null);
            if (sTan == null)
                return null;

            // Send the order along with TAN
            m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
            FinMessage aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);

            // Done
            return aMessage;
        }

        /// <summary>
        /// </summary>
        private FinMessage _ExecuteOrderWithIndexedTan(FinContact aContact, FinOrder aOrder, int nSecFunc)
        {
            FinMessage aMessage = null;
            FinTanBuilder aTanBuilder = aContact.TanBuilder;

            // Find out the parameters and options, such as TAN medium name or additional customer order number.
            FinTanProcessParameters aTanProcessParams = aTanBuilder.FindTanProcessParameters(nSecFunc);
            FinTanInfo aTanInfo = new FinTanInfo();

            // Choose a TAN medium name, if necessary
            if (aTanProcessParams.TanMediaNameReqd)
            {
                String sTanMediaName = _ChooseTanMedia(aContact);
                // A missing medium name is tolerated only when the bank reports at most one active
                // medium; with more it cannot pick one itself.
                if (aTanProcessParams.ActiveTanMediaCount > 1 && String.IsNullOrEmpty(sTanMediaName))
                {
                    m_aDocket.Append(FinDocketIcon.Error, "Kein TAN-Medium ausgewählt!");
                    return null;
                }

                aTanInfo.TanMediaName = sTanMediaName;
            }

            // Branch based on TAN process variant
            if (aTanProcessParams.TanProcess == 1)
            {
                // Build the TAN segment for process variant 1
                m_aTan = aTanBuilder.Build(aTanProcessParams, aOrder, 1, aTanInfo, false);

                // First-level execution
                m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
                aMessage = m_aDialog.ExecuteOrder(m_aTan, null);

                // Get challenge info. Note that a missing challenge may be alright after all.
                FinChallengeInfo aChallengeInfo = m_aTan.ChallengeInfo;
                // Without a challenge the first response is returned as it is; no TAN is asked for
                // and the order is not sent a second time.
                if (m_aTan.Success && aChallengeInfo != null)
                {
                    // Display status messages from the TAN to the user
                    _AppendMessageResponse(aMessage);

                    m_aDocket.Append(FinDocketIcon.None, aTanProcessParams.ChallengeLabel + ": " + aChallengeInfo.Challenge);

                    // Get TAN and send it along with the actual order.
                    String sTan = m_aCredentialManager.GetTan(aContact, aTanProcessParams, aChallengeInfo);
                    if (sTan == null)
                        return null;

                    m_aDocket.Append(FinDocketIcon.SendRecv, "TAN senden...");
                    aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
                }
            }
            else if (aTanProcessParams.TanProcess == 2)
            {
                // Second-level execution
                m_aDocket.Append(FinDocketIcon.SendRecv, "Nachricht senden...");
                aMessage = m_aDialog.ExecuteOrderWithTanInfo(aOrder, ref aTanInfo, out FinChallengeInfo aChallengeInfo);
                if (aMessage.Success && aChallengeInfo != null)
                {
                    // Display status messages from the TAN to the user
                    _AppendMessageResponse(aMessage);

                    m_aDocket.Append(FinDocketIcon.None, aTanProcessParams.ChallengeLabel + ": " + aChallengeInfo.Challenge);

                    // Get TAN, if required.
                    String sTan = m_aCredentialManager.GetTan(aContact, aTanProcessParams, aChallengeInfo);
                    if (sTan == null)
                        return null;

                    // Build the TAN segment for process variant 2
                    m_aTan = aTanBuilder.Build(aTanProcessParams, aOrder, 2, aTanInfo, false);

                    // Final execution
                    m_aDocket.Append(FinDocketIcon.SendRecv, "TAN senden...");
                    aMessage = m_aDialog.ExecuteOrder(m_aTan, sTan);
                }
            }
            else
            {
                throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");
            }

            // Done
            return aMessage;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _ChangePin(FinContact aContact)
        {
            // Check whether the order is supported
            FinChangePinBuilder aBuilder = new FinChangePinBuilder(aContact);
            if (!aBuilder.IsSupported)
                return FinOnlineBankingResult.Failed;

            // Initiate dialog
            m_aDocket.Append(FinDocketIcon.SendRecv, "PIN-Änderung...");
            FinMessageResult nInitMsgResult;
            FinOnlineBankingResult n = _InitDialog(null, FinDialogType.Standard, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Get new PIN from user
            FinCredential aCredential = new FinCredential();
            aCredential.Heading = "PIN-Änderung";
            aCredential.Prompt = "Ihre Online-Banking-PIN wird geändert. Geben Sie bitte eine neue PIN für den angezeigten Bankzugang ein und klicken Sie auf [OK].";
            aCredential.InputLabel = "Neue PIN:";
            aCredential.InputMinLength = aContact.PassphraseMinLength;
            aCredential.InputMaxLength = aContact.PassphraseMaxLength;
            aCredential.SecretLabel = "PIN wiederholen:";
            aCredential.SecretMinLength = aContact.PassphraseMinLength;
            aCredential.SecretMaxLength = aContact.PassphraseMaxLength;
            aCredential.Options = FinCredentialFlags.RepeatInput | FinCredentialFlags.Input | FinCredentialFlags.InputMask | FinCredentialFlags.Secret | FinCredentialFlags.SecretMask;
            if (!m_aCredentialManager.GetCredential(aContact, aCredential))
            {
                _TermDialog();
                return FinOnlineBankingResult.Cancelled;
            }

            // Build the change order
            String sNewPin = aCredential.SecretValue;
            // The credential's copies are cleared at once so the new PIN only lives in sNewPin
            // from here on.
            aCredential.SecretValue = null;
            aCredential.InputValue = null;
            FinOrder aOrder = aBuilder.Build(sNewPin);

            // Transmit the order, including TAN if required
            n = SendOrder(aOrder, aBuilder.TanRequired);
            // aOrder.Success, not n, decides the outcome, so a PIN change confirmed by the bank
            // counts even if SendOrder returned another code.
            if (aOrder.Success)
            {
                // Update the PIN in the dialog
                m_aDialog.ChangePin(sNewPin);
                m_fMustChangePin = false;
                n = FinOnlineBankingResult.Success;
            }
            else
            {
                m_aDocket.Append(FinDocketIcon.Fatal, "PIN-Änderung fehlgeschlagen!");
                m_aDocket.Append(FinDocketIcon.Fatal, "Alte PIN ist weiterhin gültig!");
                n = FinOnlineBankingResult.Failed;
            }

            // Clear storage unconditionally
            m_aCredentialManager.ClearStoredPin(aContact);

            // Done
            _TermDialog();
            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _InitBankKeys(FinContact aContact)
        {
            m_aDocket.Append(FinDocketIcon.SendRecv, "Bankschlüssel abholen...");
            FinOnlineBankingResult n;
            FinMessageResult nInitMsgResult;
            n = _InitDialog(null, FinDialogType.InitBankKey, out nInitMsgResult);
            if (n == FinOnlineBankingResult.Success)
                _TermDialog();

            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _InitUserKeys(FinContact aContact)
        {
            IFinSecurityMedia aSecurityMedia = aContact.SecurityMedia;
            FinSecurityProfile aSecurityProfile = aContact.SecurityProfile;
            int nSecurityProcVersion = aSecurityProfile.SecurityProcVersion;
            // Key length is the smallest of profile limit, media limit and bank key length, capped
            // at 256. Example: profile 2048, media 1024, bank key 768, result 256.
            int nKeyLength = Math.Min(aSecurityProfile.MaxKeyLength, aSecurityMedia.MaxKeyLength);

            // Limit the key length to what the institution can accurately handle
            FinSecureKey aBankKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
            if (aBankKey != null)
                nKeyLength = Math.Min(nKeyLength, aBankKey.KeyLength);

            // Cap the key length at 256.
            if (nKeyLength > 256)
                nKeyLength = 256;

            // Maybe the key(s) are already there?
            FinSecureKey aAuthKey = aSecurityMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
            if (aAuthKey == null)
            {
                m_aDocket.Append(FinDocketIcon.None, "Signaturschlüssel wird erzeugt...");
                aAuthKey = aSecurityMedia.GenerateKey(aContact, FinSecureKeyType.UserAuthenticationKey, nKeyLength, nSecurityProcVersion, 1);
            }

            // Publish the public user key in the contact
            aContact.UpdatePublicUserKey(aAuthKey);

            // Maybe the key(s) are already there?
            FinSecureKey aCiphKey = aSecurityMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
            if (aCiphKey == null)
            {
                m_aDocket.Append(FinDocketIcon.None, "Chiffrierschlüssel wird erzeugt...");
                aCiphKey = aSecurityMedia.GenerateKey(aContact, FinSecureKeyType.UserCipheringKey, nKeyLength, nSecurityProcVersion, 1);
            }

            // Set key number according to the security procedure version.
            if (nSecurityProcVersion > 1 && aAuthKey.KeyNumber != nSecurityProcVersion)
                aAuthKey.KeyNumber = nSecurityProcVersion;
            if (nSecurityProcVersion > 1 && aCiphKey.KeyNumber != nSecurityProcVersion)
                aCiphKey.KeyNumber = nSecurityProcVersion;

            // Initiate dialog
            m_aDocket.Append(FinDocketIcon.SendRecv, "Kundenschlüssel übermitteln...");
            FinOnlineBankingResult n;
            FinMessageResult nInitMsgResult;
            n = _InitDialog(null, FinDialogType.InitUserKey, out nInitMsgResult);
            if (n == FinOnlineBankingResult.Success)
                _TermDialog();

            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _KeyChange(FinContact aOldContact, FinContact aNewContact, IFinSecurityMedia aNewSecMedia, FinSecurityProfile aNewSecProf)
        {
            IFinSecurityMedia aOldSecMedia = aOldContact.SecurityMedia;
            FinSecurityProfile aOldSecProf = aOldContact.SecurityProfile;

            // Check current keys
            FinSecureKey aAuthKey = aOldSecMedia.ObtainKey(aOldContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
            if (aAuthKey == null)
                return FinOnlineBankingResult.Failed;

            FinSecureKey aCiphKey = aOldSecMedia.ObtainKey(aOldContact, FinSecureKeyType.UserCipheringKey, 999, 999);
            if (aCiphKey == null)
                return FinOnlineBankingResult.Failed;

            int nNewKeyLength = Math.Min(aNewSecProf.MaxKeyLength, aNewSecMedia.MaxKeyLength);

            // Limit the key length to what the institution can accurately handle
            FinSecureKey aBankKey = aNewSecMedia.ObtainKey(aOldContact, FinSecureKeyType.BankCipheringKey, 999, 999);
            if (aBankKey != null)
                nNewKeyLength = Math.Min(nNewKeyLength, aBankKey.KeyLength);

            // Build setup data for new keys
            int nNewKeyVers = 1;
            int nNewKeyNum = 1;
            // Key versions are counted up only within the same procedure version; changing profile
            // starts again at 1. Example: auth key version 3 becomes 4. Note that the ciphering
            // key's new version comes from aCiphKey.KeyVersion.
            if (aOldSecProf.SecurityProcVersion == aNewSecProf.SecurityProcVersion)
            {
                nNewKeyVers = aAuthKey.KeyVersion + 1;
                nNewKeyNum = aCiphKey.KeyVersion + 1;
            }

            // Generate new keys
            m_aDocket.Append(FinDocketIcon.None, "Neuer Signaturschlüssel wird erzeugt...");
            FinSecureKey aNewAuthKey = aNewSecMedia.GenerateKey(aNewContact, FinSecureKeyType.UserAuthenticationKey, nNewKeyLength, aNewSecProf.SecurityProcVersion, nNewKeyVers);

            m_aDocket.Append(FinDocketIcon.None, "Neuer Chiffrierschlüssel wird erzeugt...");
            FinSecureKey aNewCiphKey = aNewSecMedia.GenerateKey(aNewContact, FinSecureKeyType.UserCipheringKey, nNewKeyLength, aNewSecProf.SecurityProcVersion, nNewKeyNum);

            // Initiate a new dialog with the old keys
            m_aDocket.Append(FinDocketIcon.SendRecv, "Schlüsseländerung senden...");
            FinOnlineBankingResult n;
            FinMessageResult nInitMsgResult;
            // This dialog still signs with the old contact's keys; the new keys only travel as
            // order data.
            n = _InitDialog(null, FinDialogType.KeyChange, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Execute a key change order
            FinMessage aMessage = m_aDialog.KeyChange(aNewAuthKey, aNewCiphKey, aNewSecProf);

            // Evaluate response
            _AppendMessageResponse(aMessage);

            // Done
            _TermDialog();

            // Success?
            if (aMessage.Success)
            {
                aNewSecMedia.ElevateKey(aNewContact, aNewAuthKey, FinSecureKeyState.Active);
                aNewSecMedia.ElevateKey(aNewContact, aNewCiphKey, FinSecureKeyState.Active);
            }

            // Done
            if (!aMessage.Success)
                return FinOnlineBankingResult.Failed;

            return FinOnlineBankingResult.Success;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _UpdateSepaAcctInfos(FinContact aContact)
        {
            // Check whether the order is supported
            FinSepaAcctInfoBuilder aBuilder = aContact.SepaAcctInfoBuilder;
            if (aBuilder == null || !aBuilder.IsSupported)
                return FinOnlineBankingResult.Failed;

            // Initiate dialog
            m_aDocket.Append(FinDocketIcon.SendRecv, "SEPA-Informationen abholen...");
            FinMessageResult nInitMsgResult;
            FinOnlineBankingResult n = _InitDialog(null, FinDialogType.Standard, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Build and send the info order
            FinSepaAcctInfo aOrder = aBuilder.Build(null, 0, null);
            n = SendOrder(aOrder, false);

            // Done
            _TermDialog();
            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _TanMediaList(FinContact aContact)
        {
            m_aDocket.Append(FinDocketIcon.SendRecv, "Verfügbare TAN-Medien abrufen...");
            FinMessageResult nInitMsgResult;
            FinOnlineBankingResult n = _InitDialog(null, FinDialogType.Standard, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // TAN medium list is always filtered by concrete TAN media type class!
            FinTanProcessParameters aTanProcessParams = m_aDialog.TanProcess;
            if (aTanProcessParams != null)
            {
                String sTanMediaClass = aTanProcessParams.GetTanMediaClass();
                n = _TanMediaListOrder(aContact, sTanMediaClass);
            }
            else
            {
                m_aDocket.Append(FinDocketIcon.Info, "Kein TAN-Verfahren verfügbar!");
                n = FinOnlineBankingResult.Failed;
            }

            _TermDialog();

            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _TanListEnable(FinContact aContact)
        {
            // Check whether the order is supported
            FinTanListEnableBuilder aBuilder = new FinTanListEnableBuilder(aContact);
            if (!aBuilder.IsSupported)
                return FinOnlineBankingResult.Failed;

            // Initiate dialog
            m_aDocket.Append(FinDocketIcon.SendRecv, "TAN-Liste aktivieren...");
            FinMessageResult nInitMsgResult;
            FinOnlineBankingResult n = _InitDialog(null, FinDialogType.Standard, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Get TAN process parameters, if there's any concept of them
            FinTanBuilder aTanBuilder = null;
            FinTanProcessParameters aTanProcessParams = null;
            int nSecFunc = aContact.SecurityFunction;
            if (nSecFunc >= 900 && nSecFunc <= 997)
            {
                aTanBuilder = aContact.TanBuilder;
                if (aTanBuilder != null && aTanBuilder.IsSupported)
                    aTanProcessParams = aTanBuilder.FindTanProcessParameters(nSecFunc);
            }

            // Assess what we need from the user
            bool fTanListTanReqd1 = aBuilder.TanListTanReqd;
            bool fTanListTanReqd = fTanListTanReqd1;

            // Do NOT request a TAN, if the order requires a TAN ...
            if (fTanListTanReqd1 && aTanProcessParams != null && aTanProcessParams.TanProcess != 1)
            {
                // ... according to the TAN process, because the TAN is then submitted by a separate TAN segment
                fTanListTanReqd = false;
            }

            // Get credentials, if required
            String sTanListNo = null;
            String sTanListTan = null;
            if (aBuilder.TanListNoReqd || fTanListTanReqd)
            {
                FinCredential aCredential = new FinCredential();
                FinCredentialFlags nOptions = FinCredentialFlags.None;
                aCredential.Heading = "TAN-Liste aktivieren";
                aCredential.Prompt = "Ihre neue TAN-Liste wird jetzt aktiviert. Geben Sie dazu bitte die erforderlichen Informationen aus Ihrer neuen TAN-Liste ein und klicken Sie [OK].";
                if (aBuilder.TanListNoReqd)
                {
                    aCredential.InputLabel = "TAN-Listennummer:";
                    nOptions |= FinCredentialFlags.Input;
                }
                if (fTanListTanReqd)
                {
                    aCredential.SecretLabel = "Neue TAN:";
                    nOptions |= FinCredentialFlags.Secret;
                    if (aTanProcessParams != null)
                    {
                        aCredential.SecretMaxLength = aTanProcessParams.MaxTanLength;
                        if (aTanProcessParams.TanFormat == 1)
                            nOptions |= FinCredentialFlags.SecretNumeric;
                    }
                    else if (aContact.BPD != null)
                    {
                        aCredential.SecretMaxLength = aContact.BPD.MaxLenTan;
                    }
                }
                aCredential.Options = nOptions;
                if (m_aCredentialManager.GetCredential(aContact, aCredential))
                {
                    if (aBuilder.TanListNoReqd)
                        sTanListNo = aCredential.InputValue;
                    if (fTanListTanReqd)
                        sTanListTan = aCredential.SecretValue;
                }
                else
                {
                    _TermDialog();
                    return FinOnlineBankingResult.Cancelled;
                }
            }

            // Build the order
            FinOrder aOrder = null;
            aOrder = aBuilder.Build(sTanListNo, sTanListTan);

            // Transmit the order, including TAN if required
            n = SendOrder(aOrder, aBuilder.TanRequired);
            if (n == FinOnlineBankingResult.Success)
            {
                // Evaluate
                if (!aOrder.Success)
                {
                    n = FinOnlineBankingResult.Failed;
                }
                else
                {
                    // If the TAN is required to be submitted in a separate TAN segment
                    if (fTanListTanReqd1 && !fTanListTanReqd && m_aTan != null && m_aTan.ChallengeInfo != null && m_aTan.ChallengeInfo.Challenge != null && m_aTan.TanInfo != null)
                    {
                        // Prompt for a new TAN from the new TAN list
                        FinChallengeInfo aChallengeInfo = m_aTan.ChallengeInfo;
                        FinCredential aCredential = new FinCredential();
                        aCredential.Heading = aTanProcessParams.Name;
                        aCredential.SecretLabel = "Neue TAN:";
                        aCredential.Options = FinCredentialFlags.Secret;
                        String sChallenge = aChallengeInfo.Challenge;
                        // A challenge longer than four characters is shown as it stands; shorter
                        // ones are taken as a TAN index and put into a sentence.
                        if (sChallenge.Length > 4)
                            aCredential.Prompt = sChallenge;
                        else
                            aCredential.Prompt = String.Format("Bitte geben Sie die TAN \"{0}\" aus der neuen TAN-Liste ein.", sChallenge);
                        aCredential.SecretMaxLength = aTanProcessParams.MaxTanLength;
                        if (aTanProcessParams.TanFormat == 1)
                            aCredential.Options |= FinCredentialFlags.SecretNumeric;
                        if (!m_aCredentialManager.GetCredential(aContact, aCredential))
                        {
                            _TermDialog();
                            return FinOnlineBankingResult.Cancelled;
                        }
                        String sTan = aCredential.SecretValue;

                        // Transmit the new TAN by process variant 2
                        FinTan aTan = aTanBuilder.Build(aTanProcessParams, aOrder, 2, m_aTan.TanInfo, false);
                        m_aDocket.Append(FinDocketIcon.SendRecv, "Neue TAN wird gesendet...");
                        FinMessage aMessage = m_aDialog.ExecuteOrder(aTan, sTan);

                        // Evaluate response
                        _AppendMessageResponse(aMessage);
                    }

                    n = FinOnlineBankingResult.Success;
                }
            }

            _TermDialog();
            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _RevokePinBlock(FinContact aContact)
        {
            // Check whether the order is supported
            FinRevokePinBlockBuilder aBuilder = new FinRevokePinBlockBuilder(aContact);
            if (!aBuilder.IsSupported)
                return FinOnlineBankingResult.Failed;

            // Initiate dialog
            m_aDocket.Append(FinDocketIcon.SendRecv, "PIN-Sperre aufheben...");
            FinMessageResult nInitMsgResult;
            FinOnlineBankingResult n = _InitDialog(null, FinDialogType.Standard, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Build the order
            FinOrder aOrder = aBuilder.Build();

            // Transmit the order, including TAN if required
            n = SendOrder(aOrder, aBuilder.TanRequired);

            // Done
            _TermDialog();
            return n;
        }

        /// <summary>
        /// </summary>
        private FinOnlineBankingResult _TanGeneratorSync(FinContact aContact)
        {
            // Check whether the order is supported
            FinTanGeneratorSyncBuilder aBuilder = new FinTanGeneratorSyncBuilder(aContact);
            if (!aBuilder.IsSupported)
                return FinOnlineBankingResult.Failed;

            // Get credentials, if required
            int nAtc;
            String sAtcTan;
            FinCredential aCredential = new FinCredential();
            aCredential.Heading = "TAN-Generator synchronisieren";
            aCredential.Prompt = "Für die Synchronisierung werden der ATC (Application Transaction Counter) und die zugehörige TAN benötigt. Halten Sie dazu die TAN-Taste am Gerät für min. 3 Sekunden gedrückt. Drücken Sie dann die TAN-Taste erneut.";
            aCredential.InputLabel = "ATC:";
            aCredential.SecretLabel = "TAN:";
            aCredential.Options = FinCredentialFlags.Input | FinCredentialFlags.InputNumeric | FinCredentialFlags.Secret;
            if (!m_aCredentialManager.GetCredential(aContact, aCredential))
                return FinOnlineBankingResult.Cancelled;

            // Extract synchro data
            nAtc = FinUtil.TryParseInt32(aCredential.InputValue, -1);
            sAtcTan = aCredential.SecretValue;
            // A missing or non-numeric ATC is parsed to -1 and rejected before any dialog is
            // opened.
            if (nAtc < 0)
                return FinOnlineBankingResult.Failed;

            m_aDocket.Append(FinDocketIcon.SendRecv, "TAN-Generator synchronisieren...");
            FinMessageResult nInitMsgResult;
            FinOnlineBankingResult n = _InitDialog(null, FinDialogType.Standard, out nInitMsgResult);
            if (n != FinOnlineBankingResult.Success)
                return n;

            // Get additional data from card, if required
            String sCardNumber = null;
            String sCardSequenceNumber = null;
            if (aBuilder.CardNumberReqd || aBuilder.CardSequenceNumberReqd)
            {
                // The generator card data come from the list of "G" class media, which is fetched
                // here only if this dialog has none yet.
                if (m_vTanMedias == null)
                    _TanMediaListOrder(aContact, "G");
                if (m_vTanMedias == null)
                    return FinOnlineBankingResult.Failed;

                FinTanMedia aTanMedia = _FindFirstTanMedia("G", FinTanMediaStatus.Active);
                if (aTanMedia == null)
                    return FinOnlineBankingResult.Failed;

                if (aBuilder.CardNumberReqd)
                    sCardNumber = aTanMedia.CardNumber;
                if (aBuilder.CardSequenceNumberReqd)
                    sCardSequenceNumber = aTanMedia.CardSequenceNumber;
                if ((aBuilder.CardNumberReqd && sCardNumber == null) || (aBuilder.CardSequenceNumberReqd && sCardSequenceNumber == null))
                    return FinOnlineBankingResult.Failed;
            }

            // Build the order
            FinOrder aOrder = aBuilder.Build(nAtc, sAtcTan, sCardNumber, sCardSequenceNumber);

            // Transmit the order, including TAN if required
            n = SendOrder(aOrder, aBuilder.TanRequired);

            // Done
            _TermDialog();
            return n;
        }

        /// <summary>
        ///     Evaluate one FinTS protocol message and pass status information to the <see cref="IFinDocket"/>.
        /// </summary>
        /// <param name="aMessage">
        ///     FinTS protocol message to evaluate.
        /// </param>
        private void _AppendMessageResponse(FinMessage aMessage)
        {
            // The dialog trace is moved into the accumulated trace and cleared, so every message
            // appears exactly once in Trace.
            m_sTrace += m_aDialog?.TraceText;
            m_aDialog?.ClearTrace();

            FinStatusSegment aStatusSegment = aMessage.StatusSegment;
            if (aStatusSegment != null)
                _AppendStatusSegment(aStatusSegment, "HIRMG", 3000);

            foreach (FinStatusSegment aOrphanSegment in aMessage.OrphanStatusSegments)
                _AppendStatusSegment(aOrphanSegment, null, 3000);

            foreach (FinOrder aOrder in aMessage.Orders)
            {
                if (aOrder.StatusSegment != null)
                    _AppendStatusSegment(aOrder.StatusSegment, aOrder.OrderType, aOrder.StatusThreshold);
            }
        }

        /// <summary>
        ///     Evaluate one FinTS protocol status segment and pass status information to the <see cref="IFinDocket"/>.
        /// </summary>
        /// <param name="aStatusSegment">
        ///     Status segment from the FinTS protocol to evaluate.
        /// </param>
        /// <param name="sOrderType">
        ///     Order type related to the status segment or <b>null</b> if message-related.
        /// </param>
        /// <param name="nThreshold">
        ///     Status code threshold level. Status messages below this level are ignored.
        /// </param>
        private void _AppendStatusSegment(FinStatusSegment aStatusSegment, String sOrderType, int nThreshold)
        {
            // Check status codes
            foreach (FinStatus aStatus in aStatusSegment)
            {
                int nStatusCode = aStatus.Code;
                switch (sOrderType)
                {
                    // HIRMG is the label used for message-level status; these codes are dropped
                    // there as redundant.
                    case "HIRMG":
                        // Filter out redundant message-related response messages
                        if (nStatusCode == 1060 || nStatusCode == 3060 || nStatusCode == 9050)
                            continue;
                        break;
                    case "HKVVB":
                        // Filter out precursor messages on HKVVB
                        if (nStatusCode < 100 || nStatusCode == 1040 || nStatusCode == 1050 || nStatusCode == 3050 || nStatusCode == 3920 || nStatusCode == 3921)
                            continue;
                        break;
                    case "HKIDN":
                        // Filter out precursor messages on HKIDN
                        if (nStatusCode < 100 || nStatusCode == 3920)
                            continue;
                        break;
                    case "HKISA":
                        // Filter out precursor messages on HKISA
                        if (nStatusCode < 100)
                            continue;
                        break;
                    // Every HKSPA status is dropped, whatever its code.
                    case "HKSPA":
                        // Filter out message spam on HKSPA
                        continue;
                }

                // Only codes at or above the threshold are shown: 3000 for message and orphan
                // status, so success and notes below it are hidden there.
                if (nStatusCode >= nThreshold)
                    m_aDocket.Append(_GetIconForStatusCode(nStatusCode), aStatus.ToString());
            }
        }

        /// <summary>
        ///     Evaluate the finanical institutions attached notice(s) and pass them to the <see cref="IFinDocket"/>.
        /// </summary>
        private void _AppendBankNotices()
        {
            foreach (FinSegment aBankNoticeSegment in m_aDialog.BankNotices)
            {
                // Element 2 is shown with the info icon and element 3 as plain text; either may be
                // missing or empty.
                String sBankNotice = aBankNoticeSegment.GetStringElement(2, 1);
                _AppendBankNoticeString(FinDocketIcon.Info, sBankNotice);
                sBankNotice = aBankNoticeSegment.GetStringElement(3, 1);
                _AppendBankNoticeString(FinDocketIcon.None, sBankNotice);
            }
        }

        /// <summary>
        ///     Pass the given FinTS protocol string (if not empty) to the <see cref="IFinDocket"/> as such.
        /// </summary>
        /// <param name="nIcon">
        ///     Document icon for the appended status code from the bank.
        /// </param>
        /// <param name="sBankNotice">
        ///     FinTS protocol string containing one or multiple lines of text.
        /// </param>
        private void _AppendBankNoticeString(FinDocketIcon nIcon, String sBankNotice)
        {
            if (sBankNotice != null && sBankNotice != "")
            {
                // Splitting on CR and on LF makes a CRLF pair produce an empty entry; those and
                // blank lines are skipped.
                String[] vNoticeLines = sBankNotice.Split('\r', '\n');
                foreach (String sNoticeLine in vNoticeLines)
                {
                    if (sNoticeLine != null && sNoticeLine != "")
                        m_aDocket.Append(nIcon, sNoticeLine);
                }
            }
        }

        /// <summary>
        /// </summary>
        private static FinDocketIcon _GetIconForStatusCode(int nStatusCode)
        {
            FinDocketIcon nIcon;
            // 9000 and above are errors, 1000 to 8999 notices, anything lower counts as success.
            if (nStatusCode >= 9000)
                nIcon = FinDocketIcon.Error;
            else if (nStatusCode >= 1000)
                nIcon = FinDocketIcon.Info;
            else
                nIcon = FinDocketIcon.Success;

            return nIcon;
        }

        /// <summary>
        ///     Finds the right TAN Medium for the given FinTS contact.
        /// </summary>
        /// <remarks>
        ///     The FinTS contact may specify a TAN medium name.
        ///     This method identifies and resolves the wanted TAN medium - or prompts the user
        ///     to select the right one, see <see cref="IFinTanMediaForm"/>.
        /// </remarks>
        /// <param name="aContact">
        ///     Financial institution contact the TAN medium should be found for.
        /// </param>
        /// <returns>
        ///     Name of the chosen TAN medium, if found.
        ///     <b>null</b> if none could be found.
        /// </returns>
        private String _ChooseTanMedia(FinContact aContact)
        {
            FinTanMedia aChosenTanMedia = null;
            String sChosenTanMediaName = aContact.TanMediaName;
            FinTanProcessParameters aTanProcessParams = m_aDialog.TanProcess;
            String sTanMediaClass = aTanProcessParams.GetTanMediaClass();

            // No TAN media list in this dialog yet. Try to obtain it.
            if (m_vTanMedias == null)
                _TanMediaListOrder(aContact, sTanMediaClass);

            // Strange, cannot get a TAN media list at all...
            if (m_vTanMedias == null || m_vTanMedias.Length == 0)
                return sChosenTanMediaName;

            // Path: We already have a TAN medium name in the contact data!
            if (sChosenTanMediaName != null)
            {
                // Look up the TAN medium name in our TAN media list - case sensitively
                aChosenTanMedia = _FindTanMedia(sChosenTanMediaName);
                if (aChosenTanMedia != null)
                    return aChosenTanMedia.TanMediaName;

                // Sorry, not listed anymore
                sChosenTanMediaName = null;
                aContact.TanMediaName = null;
            }

            // Look for a single active medium
            int nFindIndex = -1;
            // Looks for exactly one active medium; finding a second resets the index to -1 so the
            // choice goes to the user.
            for (int i = 0; i < m_vTanMedias.Length; i++)
            {
                FinTanMediaStatus nStatus = m_vTanMedias[i].TanMediaStatus;
                if (nStatus == FinTanMediaStatus.Active || nStatus == FinTanMediaStatus.ActiveFollowupCard)
                {
                    if (nFindIndex >= 0)
                    {
                        nFindIndex = -1;
                        break;
                    }

                    nFindIndex = i;
                }
            }

            // Without a TAN medium selection form, simply take the first one.
            if (nFindIndex < 0 && m_aTanMediaForm == null)
                nFindIndex = 0;

            // Found exactly one to use?
            if (nFindIndex >= 0)
                aChosenTanMedia = m_vTanMedias[nFindIndex];
            else
                aChosenTanMedia = m_aTanMediaForm.GetTanMedia(aContact, m_vTanMedias);

            sChosenTanMediaName = (aChosenTanMedia != null) ? aChosenTanMedia.TanMediaName : null;

            // Done.
            return sChosenTanMediaName;
        }

        /// <summary>
        ///     Execute a TAN media list order to retrieve all available TAN media currently
        ///     owned by the current user with the bank.
        /// </summary>
        private FinOnlineBankingResult _TanMediaListOrder(FinContact aContact, String sTanMediaClass)
        {
            // Discard old data
            m_vTanMedias = null;

            // Check whether the order is supported
            FinTanMediaListBuilder aBuilder = new FinTanMediaListBuilder(aContact);
            if (!aBuilder.IsSupported)
                return FinOnlineBankingResult.Failed;

            // Build and send order
            FinTanMediaList aOrder = aBuilder.Build(FinTanMediaType.All, sTanMediaClass);
            FinOnlineBankingResult n = SendOrder(aOrder, false);
            if (n == FinOnlineBankingResult.Success)
                m_vTanMedias = aOrder.TanMedias;

            // Done.
            return n;
        }

        /// <summary>
        ///     Find the first TAN Medium with the specified media class and status.
        /// </summary>
        /// <param name="sTanMediaClass">
        ///     One-letter code with the requested media class.
        ///     Specify <b>null</b> if no check is requested.
        /// </param>
        /// <param name="nStatus">
        ///     TAN media status.
        ///     Specify <see cref="FinTanMediaStatus.Unknown"/> if no check is requested.
        /// </param>
        /// <returns>
        ///     A reference to the <see cref="FinTanMedia"/> object found, or <b>null</b>.
        /// </returns>
        private FinTanMedia _FindFirstTanMedia(String sTanMediaClass, FinTanMediaStatus nStatus)
        {
            if (m_vTanMedias == null)
                return null;

            foreach (FinTanMedia aTanMedia in m_vTanMedias)
            {
                // A null class or Unknown status skips that filter; the first match in list order
                // wins.
                if (sTanMediaClass != null && aTanMedia.TanMediaClass != sTanMediaClass)
                    continue;

                if (nStatus != FinTanMediaStatus.Unknown && aTanMedia.TanMediaStatus != nStatus)
                    continue;

                return aTanMedia;
            }

            return null;
        }

        /// <summary>
        ///     Find the TAN Medium with the specified name.
        /// </summary>
        /// <param name="sTanMediaName">
        ///     Name of the TAN medium to find.
        /// </param>
        /// <returns>
        ///     A reference to the <see cref="FinTanMedia"/> object found, or <b>null</b>.
        /// </returns>
        private FinTanMedia _FindTanMedia(String sTanMediaName)
        {
            // An empty or null name never matches, even if a medium has an empty name.
            if (sTanMediaName == null || sTanMediaName == "")
                return null;
            if (m_vTanMedias == null)
                return null;

            foreach (FinTanMedia aTanMedia in m_vTanMedias)
            {
                if (aTanMedia.TanMediaName == sTanMediaName)
                    return aTanMedia;
            }

            return null;
        }

        /// <summary>
        ///     Chooses the right TAN Process (version).
        /// </summary>
        /// <remarks>
        ///     This method identifies the wanted TAN Process among the allowed ones -
        ///     or prompts the user to select the right one, see <see cref="IFinTanProcForm"/>.
        /// </remarks>
        /// <param name="aContact">
        ///     Contact for which a TAN Process is to be selected.
        /// </param>
        /// <returns>
        ///     <b>true</b> if a TAN Process could be selected, updating the FinTS contact's SecurityFunction.
        ///     <b>false</b> if there's no TAN Process selected or available.
        /// </returns>
        private bool _ChooseTanProc(FinContact aContact)
        {
            // See if our contact data include the right information
            FinTanProcInfo[] vTanProcs = FinTanProcInfo.GetAllowedTanProcs(aContact);
            if (vTanProcs == null || vTanProcs.Length == 0)
            {
                m_aDocket.Append(FinDocketIcon.Fatal, "Keine erlaubten TAN-Verfahren gefunden!");
                return false;
            }

            FinTanProcInfo aChosenTanProc = null;
            // With one allowed process, or with no selection form, the first allowed process is
            // taken without asking.
            if (vTanProcs.Length == 1)
            {
                // No decisions decisions...
                aChosenTanProc = vTanProcs[0];
            }
            else if (m_aTanProcForm == null)
            {
                // No decisions decisions... either.
                aChosenTanProc = vTanProcs[0];
            }
            else
            {
                // Ask the user for their decision
                aChosenTanProc = m_aTanProcForm.GetTanProc(aContact, vTanProcs);
            }

            // A null from the form counts as cancellation and leaves SecurityFunction unchanged.
            if (aChosenTanProc == null)
            {
                return false;
            }

            // Apply the chosen security function
            aContact.SecurityFunction = aChosenTanProc.SecurityFunction;

            // Done.
            return true;
        }
    }
}
