/*
 * Runs one dialog at a time with a bank over a contact's communication service. InitDialog builds
 * and sends an opening message whose segments depend on the dialog type; the Execute methods send
 * further, usually signed, messages; TermDialog or CancelDialog end the dialog. Every exchange
 * passes through _InternalExecuteMessage, which connects on demand, sends, parses the reply, hands
 * it to _ProcessRespMsg and the per-order handlers, and advances the message counter. Those
 * handlers write results back into the shared contact: parameter data, bank keys, user key states,
 * customer system ID and allowed security functions. The state field gates each public call: Idle
 * before InitDialog and Online after it. WriteXml and ReadXml save and restore settings and an
 * open dialog context, so ReadXml needs an instance made by the parameterless constructor.
 */
using System;
using System.Text;
using System.Xml;

using Galvira.Crypto;

namespace Galvira.FinTS
{
    /// <summary>
    /// Persisted under the name "FinDialog" through FinPersist. Dispose only cancels an open
    /// dialog; the contact, comm service and filter stay referenced.
    /// </summary>
    public sealed class FinDialog : FinPersist, IDisposable
    {
        /// <summary>
        /// Leaves the dialog in state Null with no contact, comm service or filter. Only ReadXml
        /// accepts this state, and it supplies all three.
        /// </summary>
        public FinDialog()
            : base("FinDialog")
        {
            _InitProductInfo();
            m_nState = FinDialogState.Null;
        }

        /// <summary>
        /// Creates the dialog's own comm service and filter from the contact, then reads the
        /// contact's language, timeout and HKVVB version settings. The dialog starts Idle, ready
        /// for InitDialog.
        /// </summary>
        public FinDialog(FinContact aContact)
            : base("FinDialog")
        {
            if (aContact == null)
                throw new ArgumentNullException();
            
            m_aContact   = aContact;
            m_aCommService = m_aContact.CreateCommService();
            m_aFilter      = m_aContact.CreateFilter();
            
            _InitProductInfo();
            _InitContactDefaults();

            m_nState = FinDialogState.Idle;   
        }

        /// <summary>
        /// Cancels without sending an end message: an Online dialog is disconnected and dropped
        /// back to Idle. In any other state nothing happens.
        /// </summary>
        public void Dispose()
        {
            if (m_nState == FinDialogState.Online)
            {
                this.CancelDialog();
            }
        }

        public FinContact Contact
        {
            get
            {
                return m_aContact;
            }
        }

        public string DialogID
        {
            get
            {
                return m_sDialogID;
            }
        }

        public FinDialogType DialogType
        {
            get
            {
                return m_nDialogType;
            }
        }

        public FinDialogState State
        {
            get
            {
                return m_nState;
            }
        }

        public string CustID
        {
            get
            {
                return m_sCustID;
            }
        }

        /// <summary>
        /// Computed on demand from the dialog type and the contact's security method, but only
        /// while the field holds Null. InitDialog and ReadXml set the field to None.
        /// </summary>
        public FinEncryption Encryption
        {
            get
            {
                if (m_nEncryption == FinEncryption.Null)
                {
                    m_nEncryption = _DetermineEncryption();
                }

                return m_nEncryption;
            }
        }

        /// <summary>
        /// Looked up from the contact's TAN builder on first read and then cached until InitDialog
        /// or ReadXml clears it. It stays null for dialogs that use security media or are not
        /// Standard.
        /// </summary>
        public FinTanProcessParameters TanProcess
        {
            get
            {
                if (m_aTanProc == null)
                {
                    m_aTanProc = _DetermineTanProc();
                }

                return m_aTanProc;
            }
        }

        public int SecurityFunction
        {
            get
            {
                return m_nSecurityFunction;
            }
        }

        public FinLanguage Language
        {
            get
            {
                return m_nLanguage;
            }

            // The language goes into the HKVVB segment when the dialog opens, so the setter
            // refuses changes while Online.
            set
            {
                if (m_nState == FinDialogState.Online)
                    throw new InvalidOperationException("set_Language: Cannot set when Online.");
                
                m_nLanguage = value;
            }
        }

        public int ResponseTimeout
        {
            get
            {
                return m_nResponseTimeout;
            }

            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                
                m_nResponseTimeout = value;
            }
        }

        public string NewUserID
        {
            get
            {
                return m_sNewUserID;
            }
        }

        public string NewDefaultCustID
        {
            get
            {
                return m_sNewDefaultCustID;
            }
        }

        public int NextMsgNo
        {
            get
            {
                return m_nNextMsgNo;
            }
        }

        public FinSegments BankNotices
        {
            get
            {
                return m_aBankNotices;
            }
        }

        /// <summary>
        /// Used as the segment version of the HKVVB segment that InitDialog sends. The value must
        /// be positive and cannot change while Online.
        /// </summary>
        public int ProcPreparationVersion
        {
            get
            {
                return m_nHkvvbVersion;
            }

            set
            {
                if (value <= 0)
                    throw new ArgumentOutOfRangeException();
                
                if (m_nState == FinDialogState.Online)
                    throw new InvalidOperationException("set_ProcPreparationVersion: Cannot set when Online.");
                
                m_nHkvvbVersion = value;
            }
        }

        public string ProductName
        {
            get
            {
                return m_sProductName;
            }

            // The name goes into HKVVB, limited to 25 characters. A null value throws, and changes
            // are refused while Online.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                
                if (value.Length > 25)
                    throw new ArgumentException();
                
                if (m_nState == FinDialogState.Online)
                    throw new InvalidOperationException("set_ProductName: Cannot set when Online.");
                
                m_sProductName = value;
            }
        }

        public string ProductVersion
        {
            get
            {
                return m_sProductVersion;
            }

            // The version goes into HKVVB, limited to 5 characters. A null value throws, and
            // changes are refused while Online.
            set
            {
                if (value == null)
                    throw new ArgumentNullException();
                
                if (value.Length > 5)
                    throw new ArgumentException();
                
                if (m_nState == FinDialogState.Online)
                    throw new InvalidOperationException("set_ProductVersion: Cannot set when Online.");
                
                m_sProductVersion = value;
            }
        }
        
        /// <summary>
        /// Holds connect notices, the comm service's send and receive trace, and security failures.
        /// It accumulates across calls until ClearTrace.
        /// </summary>
        public string TraceText
        {
            get
            {
                return m_sbTrace?.ToString();
            }
        }

        public void ClearTrace()
        {
            m_sbTrace.Length = 0;
        }

        /// <summary>
        /// Each span is the difference of two stamps from the latest call. Example: called 1000,
        /// sent 1040, received 1300, returned 1310 gives setup 40, response 260 and process 10.
        /// </summary>
        public void GetPerformanceInfo(out int nSetup, out int nResponse, out int nProcess)
        {
            nSetup    = m_nSentTickCount     - m_nCalledTickCount;
            nResponse = m_nReceivedTickCount - m_nSentTickCount;
            nProcess  = m_nReturnedTickCount - m_nReceivedTickCount;
        }

        /// <summary>
        /// Opens a dialog from Idle. It validates credentials, derives the customer ID and the BPD
        /// and UPD versions, builds the type-specific opening message and sends it. It returns the
        /// answered message and also records the new user ID and default customer ID reported in
        /// it.
        /// </summary>
        public FinMessage InitDialog(FinDialogType nDialogType, string sCustID, string sPin, string sTan)
        {
            // Null means "derive a customer ID below". An explicit ID must be 1 to 30 characters
            // long.
            if (sCustID != null)
            {
                if (sCustID.Length == 0 || sCustID.Length > 30)
                {
                    throw new ArgumentOutOfRangeException();
                }
            }

            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Idle)
                throw new InvalidOperationException("Authenticate: FinDialog must be Idle!");

            IFinSecurityMedia aSecurityMedia = m_aContact.SecurityMedia;

            // With security media, authentication uses a key from the media, which must already be
            // authenticated. Supplying a PIN or TAN as well is refused.
            if (aSecurityMedia != null)
            {
                if (aSecurityMedia.State != FinSecurityMediaState.Authenticated)
                    throw new InvalidOperationException("InitDialog: SecurityMedia not Authenticated!");
                
                if (sPin != null || sTan != null)
                    throw new InvalidOperationException("InitDialog: No PIN or TAN with SecurityMedia.");
                
                // The authentication key is fetched with key number and version 999. _Sign later
                // uses it for the non-PIN/TAN branch.
                m_aAuthKey = 
                    aSecurityMedia.ObtainKey(m_aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
                m_sPin = null;
            }
            else
            {
                // Without media a PIN is needed unless the type carries an AnyAnonymous flag. The
                // key is cleared so _Sign takes the PIN branch.
                if ((nDialogType & FinDialogType.AnyAnonymous) == 0 && sPin == null)
                    throw new InvalidOperationException("InitDialog: PIN required!");
                
                m_aAuthKey = null;
                m_sPin     = sPin;
            }
            
            // Resets the timing stamps. A call that fails partway leaves the later stamps at 0.
            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            m_nFinTSVersion    = m_aContact.FinTSVersion;
            m_nSecurityFunction = m_aContact.SecurityFunction;

            int nBPDVersion = m_aContact.BPDVersion;
            int nUPDVersion = m_aContact.UPDVersion;

            // Refresh flags only zero the version sent in HKVVB and are then stripped. Example:
            // Standard|RefreshBPD sends BPD version 0 and continues as Standard in the switch
            // below.
            if ((nDialogType & FinDialogType.RefreshBPD) != 0)
            {
                nBPDVersion = 0;
                nDialogType &= ~FinDialogType.RefreshBPD;
            }
            
            if ((nDialogType & FinDialogType.RefreshUPD) != 0)
            {
                nUPDVersion = 0;
                nDialogType &= ~FinDialogType.RefreshUPD;
            }
            
            // The switch matches exact values, so any flag combination left after stripping
            // reaches the default branch and throws. By then the dialog type, customer ID and
            // versions have already been overwritten.
            m_nDialogType = nDialogType;
            m_nEncryption = FinEncryption.None;
            m_aTanProc    = null;
            
            // Customer ID precedence: an explicit argument, then the fixed ID for anonymous types,
            // then the contact's default customer ID, then its user ID when the default is null or
            // empty.
            if (sCustID != null && sCustID.Length > 0)
            {
                m_sCustID = sCustID;
            }
            else if ((m_nDialogType & FinDialogType.AnyAnonymous) != 0)
            {
                m_sCustID = "9999999999";   // 10 nines
            }
            else
            {
                m_sCustID = m_aContact.DefaultCustID;
                if (m_sCustID == null || m_sCustID.Length == 0)
                {
                    m_sCustID = m_aContact.UserID;
                }
            }
                
            FinMessage aMessage = new FinMessage(m_nFinTSVersion);

            switch (m_nDialogType)
            {
                #region FinDialogType.Standard, KeyChange, KeyBlock
                case FinDialogType.Standard:
                case FinDialogType.KeyChange:
                case FinDialogType.KeyBlock:
                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKVVB(nBPDVersion, nUPDVersion) );
                    _AddObligatoryHKISA(aMessage);
                    _Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
                    break;
                #endregion
                #region FinDialogType.Anonymous
                // Anonymous-style openings send only HKIDN and HKVVB and are not signed.
                case FinDialogType.Anonymous:
                case FinDialogType.RequestCommSettings:
                case FinDialogType.KeyBlockAnon:
                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKVVB(nBPDVersion, nUPDVersion) );
                    break;
                #endregion
                #region FinDialogType.SyncCustSysID
                case FinDialogType.SyncCustSysID:
                    // The contact's customer system ID is reset before any segment is built.
                    // _CreateHKIDN also sends "0" for this type.
                    m_aContact.ResetCustSysID();
                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKVVB(nBPDVersion, nUPDVersion) );
                    _AddObligatoryHKISA(aMessage);
                    aMessage.AddOrderSegment( _CreateHKSYN(FinSyncMode.SyncCustSysID) );
                    _Sign(aMessage, FinSignerRole.SignerSyncCustSysID, sTan);
                    break;
                #endregion
                #region FinDialogType.SyncMsgNo
                case FinDialogType.SyncMsgNo:
                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKVVB(nBPDVersion, nUPDVersion) );
                    _AddObligatoryHKISA(aMessage);
                    aMessage.AddOrderSegment( _CreateHKSYN(FinSyncMode.SyncMsgNo) );
                    _Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
                    break;
                #endregion
                #region FinDialogType.SyncSigID
                case FinDialogType.SyncSigID:
                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKVVB(nBPDVersion, nUPDVersion) );
                    _AddObligatoryHKISA(aMessage);
                    aMessage.AddOrderSegment( _CreateHKSYN(FinSyncMode.SyncSigID) );
                    _Sign(aMessage, FinSignerRole.SignerSyncSigID, sTan);
                    break;
                #endregion
                #region FinDialogType.InitBankKey
                // Unsigned request for both bank keys. The HKISA responses are stored by
                // _ProcessHKISA, which for this type replaces keys even when number and version
                // match.
                case FinDialogType.InitBankKey:
                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKVVB(nBPDVersion, nUPDVersion) );
                    aMessage.AddOrderSegment( _CreateInitHKISA(FinSecureKeyType.BankAuthenticationKey) );
                    aMessage.AddOrderSegment( _CreateInitHKISA(FinSecureKeyType.BankCipheringKey) );
                    break;
                #endregion
                #region FinDialogType.InitUserKey
                // Sends the public parts of the user's authentication and ciphering keys.
                // m_aAuthKey is only set when the contact has security media, so this type relies
                // on that media branch above.
                case FinDialogType.InitUserKey:
                    FinSecureKey aCipherUserKey = 
                    m_aContact.SecurityMedia.ObtainKey(m_aContact, FinSecureKeyType.UserCipheringKey, 999, 999);
                    FinSecurityProfile aSecProf = m_aContact.SecurityProfile;

                    aMessage.AddOrderSegment( _CreateHKIDN() );
                    aMessage.AddOrderSegment( _CreateHKSAK(m_aAuthKey, aSecProf) );
                    aMessage.AddOrderSegment( _CreateHKSAK(aCipherUserKey, aSecProf) );
                    _Sign(aMessage, FinSignerRole.SignerInitUserKey, sTan);
                    break;
                #endregion
                default:
                    throw new ArgumentException("Unknown FinDialogType!");
            }

            // Dialog ID "0" tells _ProcessRespMsg to adopt the ID from the first response. Message
            // numbering restarts at 1, and notices from a previous dialog are discarded.
            m_sDialogID          = "0";
            m_nNextMsgNo         = 1;
            m_aBankNotices.Clear();
            // The state must be Online before sending because CancelDialog, reached on certain
            // response codes, acts only on an Online dialog.
            m_nState             = FinDialogState.Online;

            try
            {
                _InternalExecuteMessage(aMessage);
            }
            catch
            {
                // A failed opening exchange returns the dialog to Idle, so InitDialog can be
                // retried.
                m_nState = FinDialogState.Idle;
                throw;
            }

            // Copied only after a successful exchange; a thrown exception leaves the previous
            // values.
            m_sNewUserID        = aMessage.NewUserID;
            m_sNewDefaultCustID = aMessage.NewDefaultCustID;
            
            m_nReturnedTickCount = Environment.TickCount;
            return aMessage;
        }

        /// <summary>
        /// Sends a message the caller built, as is: no signature is added here. It reuses the
        /// dialog's connection, numbering and response processing.
        /// </summary>
        public void ExecuteMessage(FinMessage aMessage)
        {
            if (aMessage == null)
                throw new ArgumentNullException();
            
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("ExecuteMessage: Must be Online.");
            
            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            _InternalExecuteMessage(aMessage);

            m_nReturnedTickCount = Environment.TickCount;
        }
        
        /// <summary>
        /// Wraps one segment in a new message. The message is signed only in a Standard dialog,
        /// with the given TAN. The answered message is returned.
        /// </summary>
        public FinMessage ExecuteSegment(FinSegment aSegment, string sTan)
        {
            if (aSegment == null)
                throw new ArgumentNullException();
            
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("ExecuteSegment: Must be Online.");
            
            // A TAN is accepted only for PIN/TAN contacts, because only _Sign's PIN/TAN branch
            // passes it on. Other contacts must pass null.
            if (!m_aContact.IsPinTan && sTan != null)
                throw new InvalidOperationException("ExecuteSegment: Must only supply TAN when PIN/TAN security is used.");
            
            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            var aMessage = new FinMessage(m_nFinTSVersion);
            aMessage.AddOrderSegment(aSegment);

            if (m_nDialogType == FinDialogType.Standard)
            {
                _Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
            }

            _InternalExecuteMessage(aMessage);

            m_nReturnedTickCount = Environment.TickCount;
            return aMessage;
        }
        
        /// <summary>
        /// Sends an order, repeating while it asks to run again. Example: without a TAN, if a
        /// successful reply makes ExecuteAgain return true, a fresh message with the same order is
        /// sent.
        /// </summary>
        public FinMessage ExecuteOrder(FinOrder aOrder, string sTan)
        {
            if (aOrder == null)
                throw new ArgumentNullException();
            
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("ExecuteOrder: Must be Online.");
            
            if (!m_aContact.IsPinTan && sTan != null)
                throw new InvalidOperationException("ExecuteOrder: Must only supply TAN when PIN/TAN security is used.");
            
            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            FinMessage aMessage;
            
            // Each round builds and signs a new message. A TAN stops the loop after one pass,
            // since a TAN is not resent.
            do
            {
                aMessage = new FinMessage(m_nFinTSVersion);
                aMessage.AddOrder(aOrder);

                if (m_nDialogType == FinDialogType.Standard)
                {
                    _Sign(aMessage, FinSignerRole.SignerIsIssuer, sTan);
                }

                _InternalExecuteMessage(aMessage);
            }
            while (sTan == null && aMessage.StatusSegment.Success && aOrder.ExecuteAgain());

            // Marked executed once, after the final round. If an exchange throws, the order is not
            // marked.
            aOrder.SetExecuted();

            m_nReturnedTickCount = Environment.TickCount;
            return aMessage;
        }
        
        /// <summary>
        /// Sends an order together with a TAN order built by the contact's TAN builder, in one
        /// message signed without a TAN. It returns the message and updates the caller's TAN info
        /// and challenge info from the TAN order.
        /// </summary>
        public FinMessage ExecuteOrderWithTanInfo(FinOrder aOrder, ref FinTanInfo aTanInfo, out FinChallengeInfo aChallengeInfo)
        {
            if (aOrder == null || aTanInfo == null)
                throw new ArgumentNullException();
            
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("ExecuteOrderWithTanInfo: Must be Online.");
            
            if (!m_aContact.IsPinTan)
                throw new InvalidOperationException("ExecuteOrderWithTanInfo: Contact must use PIN/TAN security!");
            
            // The contact's security function must lie in 900 to 997 inclusive; 999 or any value
            // outside the range is refused.
            if (m_nSecurityFunction < 900 || m_nSecurityFunction > 997)
                throw new InvalidOperationException("ExecuteOrderWithTanInfo: SecurityFunction in Contact does not indicate iTAN!");
            
            if (m_aContact.TanBuilder == null || !m_aContact.TanBuilder.IsSupported)
                throw new InvalidOperationException("ExecuteOrderWithTanInfo: No HITANS available!");

            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            var aMessage = new FinMessage(m_nFinTSVersion);
            // Built from the cached TanProcess parameters. The TAN order must be added after the
            // order it belongs to.
            var aTanOrder = m_aContact.TanBuilder.Build(this.TanProcess, aOrder, 4, aTanInfo, false);
            aMessage.AddOrder(aOrder);
            aMessage.AddOrder(aTanOrder);
            _Sign(aMessage, FinSignerRole.SignerIsIssuer, null);

            _InternalExecuteMessage(aMessage);

            // On success, the order's status moves to the TAN order, unless the TAN order has its
            // own, and the order's status is cleared. Example: the order succeeds with status S
            // and the TAN order has none; afterwards the TAN order holds S and the order holds
            // null.
            if (aOrder.StatusSegment != null && aOrder.StatusSegment.Success)
            {
                if (aTanOrder.StatusSegment == null)
                    aTanOrder.SetStatusSegment(aOrder.StatusSegment);

                aOrder.SetStatusSegment(null);
            }

            // On failure, the order inherits the TAN order's status when it has none of its own,
            // so callers find the error on the order they passed.
            if (!aMessage.Success && aOrder.StatusSegment == null && aTanOrder.StatusSegment != null)
            {
                aOrder.SetStatusSegment(aTanOrder.StatusSegment);
            }

            aTanOrder.SetExecuted();

            aTanInfo       = aTanOrder.TanInfo;
            aChallengeInfo = aTanOrder.ChallengeInfo;

            m_nReturnedTickCount = Environment.TickCount;
            return aMessage;
        }

        /// <summary>
        /// Sends an end segment carrying the dialog ID and then disconnects. The segment is signed
        /// only for the signed dialog types. Any exception in this exchange is discarded. The
        /// dialog always ends Idle with key and PIN cleared. The returned message may be only
        /// partly answered.
        /// </summary>
        public FinMessage TermDialog()
        {
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("TermDialog: Must be Online.");
            
            FinMessage aMessage = null;

            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            if (m_nState == FinDialogState.Online)
            {
                try
                {
                    aMessage = new FinMessage(m_nFinTSVersion);
                    aMessage.AddOrderSegment ( _CreateHKEND() );
                    // Anonymous, InitBankKey and InitUserKey dialogs end unsigned. The test is a
                    // bitwise AND against the signed types.
                    if ((m_nDialogType & (FinDialogType.Standard | FinDialogType.SyncCustSysID | FinDialogType.SyncMsgNo | FinDialogType.SyncSigID | FinDialogType.KeyChange | FinDialogType.KeyBlock)) != 0)
                        _Sign(aMessage, FinSignerRole.SignerIsIssuer, null);
                    _InternalExecuteMessage(aMessage);
                    if (m_aCommService.State == FinCommServiceState.Connected)
                        m_aCommService.Disconnect();
                }
                catch { }
                finally
                {
                    m_nState = FinDialogState.Idle;
                    m_aAuthKey = null;
                    m_sPin = null;
                }
            }

            m_nReturnedTickCount = Environment.TickCount;
            return aMessage;
        }

        /// <summary>
        /// Ends an Online dialog locally: it disconnects if connected, then returns to Idle and
        /// clears key and PIN. No end message is sent. In the Idle or Null state nothing changes.
        /// </summary>
        public void CancelDialog()
        {
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState == FinDialogState.Online)
            {
                if (m_aCommService.State == FinCommServiceState.Connected)
                    m_aCommService.Disconnect();
                m_nState = FinDialogState.Idle;
                m_aAuthKey = null;
                m_sPin = null;
            }
        }

        /// <summary>
        /// Sends new public user keys in a dialog opened as KeyChange on an RSA contact. Both keys
        /// must carry private RSA parts. _ProcessHKSAK evaluates the responses and may switch the
        /// dialog's authentication key or cancel the dialog.
        /// </summary>
        public FinMessage KeyChange(
            FinSecureKey        aNewUserAuthenticationKey,
            FinSecureKey        aNewUserCipheringKey,
            FinSecurityProfile  aNewSecurityProfile)
        {
            if (   aNewUserAuthenticationKey == null
                || aNewUserCipheringKey      == null
                || aNewSecurityProfile       == null)
                throw new ArgumentNullException();
            
            if (   aNewUserAuthenticationKey.IsPrivateRSA == false
                || aNewUserCipheringKey.IsPrivateRSA == false)
                throw new ArgumentException();

            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Online)
                throw new InvalidOperationException("KeyChange: Must be Online.");
            
            if (m_nDialogType != FinDialogType.KeyChange)
                throw new InvalidOperationException("KeyChange: Wrong dialog type.");
            
            if (m_aContact.IsRSA == false)
                throw new InvalidOperationException("KeyChange: Only for RDH or RAH.");

            m_nCalledTickCount   = Environment.TickCount;
            m_nSentTickCount     = 0;
            m_nReceivedTickCount = 0;
            m_nReturnedTickCount = 0;

            FinMessage aMessage = new FinMessage(m_nFinTSVersion);
            aMessage.AddOrderSegment( _CreateHKSAK(aNewUserAuthenticationKey, aNewSecurityProfile) );
            aMessage.AddOrderSegment( _CreateHKSAK(aNewUserCipheringKey, aNewSecurityProfile) );
            _Sign(aMessage, FinSignerRole.SignerIsIssuer, null);

            _InternalExecuteMessage(aMessage);

            m_nReturnedTickCount = Environment.TickCount;
            return aMessage;
        }
        
        /// <summary>
        /// Replaces the PIN used by later signatures. No message is sent and any non-Disposed state
        /// is accepted.
        /// </summary>
        public void ChangePin(string sNewPin)
        {
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            m_sPin = sNewPin;
        }

        /// <summary>
        /// Writes, in a fixed order, the product info, the contact, the security function, the
        /// FinTS and HKVVB versions, the language and the timeout. ReadXml reads the same order
        /// back. Only dialogs with a contact and PIN/TAN security are written.
        /// </summary>
        public override void WriteXml(XmlWriter aXmlWriter)
        {
            if (aXmlWriter == null)
                throw new ArgumentNullException();
            
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState == FinDialogState.Null)
            {
                throw new InvalidOperationException();
            }
            
            if (!m_aContact.IsPinTan)
            {
                throw new InvalidOperationException();
            }

            aXmlWriter.WriteElementString("ProductName", m_sProductName);
            aXmlWriter.WriteElementString("ProductVersion", m_sProductVersion);

            aXmlWriter.WriteStartElement("FinContact");
            m_aContact.WriteXml(aXmlWriter);
            aXmlWriter.WriteEndElement();

            aXmlWriter.WriteElementString("SecurityFunction", m_nSecurityFunction.ToString());
            aXmlWriter.WriteElementString("FinTSVersion", m_nFinTSVersion.ToString());
            aXmlWriter.WriteElementString("ProcPreparationVersion", m_nHkvvbVersion.ToString());
            aXmlWriter.WriteElementString("Language", ((int)m_nLanguage).ToString());
            aXmlWriter.WriteElementString("ResponseTimeout", m_nResponseTimeout.ToString());

            // The dialog context is written only while Online. Its presence makes ReadXml restore
            // the dialog as Online.
            if (m_nState == FinDialogState.Online)
            {
                aXmlWriter.WriteStartElement("DialogContext");
                aXmlWriter.WriteElementString("DialogID", m_sDialogID);
                aXmlWriter.WriteElementString("DialogType", ((int)m_nDialogType).ToString());
                aXmlWriter.WriteElementString("CustID", m_sCustID);
                aXmlWriter.WriteElementString("NextMsgNo", m_nNextMsgNo.ToString());
                // The PIN is stored through CrySimpleCrypt with the dialog ID as password. ReadXml
                // reads the dialog ID first so it can reverse this.
                aXmlWriter.WriteElementString("Pin", _Encrypt(m_sDialogID, m_sPin));
                aXmlWriter.WriteEndElement();
            }
        }

        /// <summary>
        /// Restores a dialog written by WriteXml into a fresh, Null instance. Elements must appear
        /// in the exact write order, since each read checks the element name.
        /// </summary>
        public override void ReadXml(XmlReader aXmlReader)
        {
            if (aXmlReader == null)
                throw new ArgumentNullException();
            
            if (m_nState == FinDialogState.Disposed)
                throw new ObjectDisposedException("FinDialog");
            
            if (m_nState != FinDialogState.Null)
                throw new InvalidOperationException();

            m_sProductName    = aXmlReader.ReadElementContentAsString("ProductName", "");
            m_sProductVersion = aXmlReader.ReadElementContentAsString("ProductVersion", "");

            // A new contact is created and fills itself from the nested element. The dialog does
            // not keep any contact from before.
            aXmlReader.ReadStartElement("FinContact");
            m_aContact = new FinContact();
            m_aContact.ReadXml(aXmlReader);
            aXmlReader.ReadEndElement();

            m_nSecurityFunction = XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("SecurityFunction", ""));
            m_nFinTSVersion       = XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("FinTSVersion", ""));
            m_nHkvvbVersion       = XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("ProcPreparationVersion", ""));
            m_nLanguage         = (FinLanguage)XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("Language", ""));
            m_nResponseTimeout  = XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("ResponseTimeout", ""));
            
            // With a dialog context the dialog resumes Online under the saved ID and message
            // number. Cached encryption and TAN process are reset. A new comm service and filter
            // are created, and the connection opens on the next exchange.
            if (aXmlReader.IsStartElement("DialogContext"))
            {
                aXmlReader.ReadStartElement();
                m_sDialogID         = aXmlReader.ReadElementContentAsString("DialogID", "");
                m_nDialogType       = (FinDialogType)XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("DialogType", ""));
                m_sCustID           = aXmlReader.ReadElementContentAsString("CustID", "");
                m_nNextMsgNo        = XmlConvert.ToInt32(aXmlReader.ReadElementContentAsString("NextMsgNo", ""));
                m_sPin              = _Decrypt(m_sDialogID, aXmlReader.ReadElementContentAsString("Pin", ""));
                aXmlReader.ReadEndElement();

                m_nState          = FinDialogState.Online;
                m_aTanProc          = null;
                m_nEncryption     = FinEncryption.None;

                m_aCommService = m_aContact.CreateCommService();
                m_aFilter      = m_aContact.CreateFilter();
            }
            else
            {
                m_nState = FinDialogState.Idle;   
            }
        }
        
        /// <summary>
        /// Used as the trace callback for SendReceive and for dialog-level notes. Each entry ends
        /// with a line break.
        /// </summary>
        internal void AppendTrace(string sTraceText)
        {
            m_sbTrace.AppendLine(sTraceText);
        }

        /// <summary>
        /// Writes a separator line, then the header, each segment and the trailer, one trace line
        /// each.
        /// </summary>
        internal void AppendTraceMsgBuf(FinMessageBuffer aMsgBuf)
        {
            AppendTrace("--------");
            AppendTrace(aMsgBuf.HeaderBuffer.ToString());
            foreach (FinSegmentBuffer aSegBuf in aMsgBuf.Buffers)
            {
                AppendTrace(aSegBuf.ToString());
            }
            AppendTrace(aMsgBuf.TrailerBuffer.ToString());
        }

        /// <summary>
        /// Default product identity. The version string is the API version's revision number alone;
        /// for example, revision 45 gives "45".
        /// </summary>
        private void _InitProductInfo()
        {
            m_sProductName    = "SubFinTS";
            Version aVersion = FinUtil.ApiVersion;
            m_sProductVersion = aVersion.Revision.ToString();
        }

        /// <summary>
        /// Reads contact settings, with fallbacks when a value is missing or cannot be parsed:
        /// language 0, timeout 60000, and HKVVB version 3 for FinTS 300 or above or when
        /// IsSparkasse is set, otherwise 2. Example: FinTS 220, flag unset, no setting gives 2.
        /// </summary>
        private void _InitContactDefaults()
        {
            string sLanguage = m_aContact["DefaultLanguage"];
            m_nLanguage = (FinLanguage) FinUtil.TryParseInt32(sLanguage, 0);

            string sResponseTimeout = m_aContact["DefaultResponseTimeout"];
            m_nResponseTimeout = FinUtil.TryParseInt32(sResponseTimeout, 60000);

            int nDefVersion = 2;
            if (m_aContact.FinTSVersion >= 300 || m_aContact.IsSparkasse)
                nDefVersion = 3;
            string sHkvvbVersion = m_aContact["ProcPreparationVersion"];
            
            m_nHkvvbVersion = FinUtil.TryParseInt32(sHkvvbVersion, nDefVersion);
        }

        /// <summary>
        /// A new CrySimpleCrypt is keyed with the password for each call. _Decrypt mirrors this, so
        /// both must be given the same dialog ID.
        /// </summary>
        private static string _Encrypt(string sPassword, string sData)
        {
            var aCrypt = new CrySimpleCrypt();
            aCrypt.SetPassword(sPassword);
            string sCrypt = aCrypt.Encrypt(sData);
            return sCrypt;
        }

        private static string _Decrypt(string sPassword, string sCrypt)
        {
            var aCrypt = new CrySimpleCrypt();
            aCrypt.SetPassword(sPassword);
            string sData = aCrypt.Decrypt(sCrypt);
            return sData;
        }

        /// <summary>
        /// AnyEncrypted types yield Encrypted for RSA or DDV contacts and PlainText otherwise.
        /// Every other type, or a missing contact, yields None.
        /// </summary>
        private FinEncryption _DetermineEncryption()
        {
            FinEncryption nEncryption = FinEncryption.None;
            if (m_aContact != null)
            {
                if ((m_nDialogType & FinDialogType.AnyEncrypted) != 0)
                {
                    if (m_aContact.IsRSA || m_aContact.IsDDV)
                    {
                        nEncryption = FinEncryption.Encrypted;
                    }
                    else
                    {
                        nEncryption = FinEncryption.PlainText;
                    }
                }
            }
            return nEncryption;
        }

        /// <summary>
        /// Only a Standard dialog without security media, whose TAN builder is supported, gets
        /// parameters, matched by the dialog's security function. In all other cases the result is
        /// null.
        /// </summary>
        private FinTanProcessParameters _DetermineTanProc()
        {
            FinTanProcessParameters aTanProc = null;
            if (m_aContact != null && m_aContact.SecurityMedia == null && m_nDialogType == FinDialogType.Standard)
            {
                FinTanBuilder aTanBuilder = m_aContact.TanBuilder;
                if (aTanBuilder != null && aTanBuilder.IsSupported)
                {
                    aTanProc = aTanBuilder.FindTanProcessParameters(m_nSecurityFunction);
                }
            }
            return aTanProc;
        }

        /// <summary>
        /// Builds the HKIDN segment: element 2 holds country and bank code, 3 the customer ID, 4
        /// the customer system ID and 5 the customer system status.
        /// </summary>
        private FinSegment _CreateHKIDN()
        {
            FinSegment aSegment = new FinSegment("HKIDN", 2);
            aSegment.SetStringElement(2, 1, m_aContact.CountryCode);
            aSegment.SetStringElement(2, 2, m_aContact.BankCode);
            aSegment.SetStringElement(3, 1, m_sCustID);

            int nCustSysStat;
            string sCustSysID;
            
            // InitUserKey sends ID "0" with status 1; anonymous types send "0" with status 0.
            if (m_nDialogType == FinDialogType.InitUserKey)
            {
                sCustSysID  = "0";
                nCustSysStat = 1;
            }
            else if ((m_nDialogType & FinDialogType.AnyAnonymous) != 0)
            {
                sCustSysID  = "0";
                nCustSysStat = 0;
            }
            else
            {
                nCustSysStat = m_aContact.CustSysStat;
                sCustSysID       = m_aContact.CustSysID;
                // The contact's values are used, except that status 0 or a SyncCustSysID dialog
                // sends ID "0". A null ID also forces status 0. Example: status 1 and a stored ID
                // in a Standard dialog send both unchanged.
                if (nCustSysStat == 0 || m_nDialogType == FinDialogType.SyncCustSysID)
                {
                    sCustSysID = "0";
                }
                if (sCustSysID == null)
                {
                    sCustSysID    = "0";
                    nCustSysStat = 0;
                }
            }
            
            aSegment.SetStringElement(4, 1, sCustSysID);
            aSegment.SetIntegerElement(5, 1, nCustSysStat);
            return aSegment;
        }

        /// <summary>
        /// The segment version comes from ProcPreparationVersion. The BPD and UPD versions are
        /// passed through, so they are 0 when InitDialog saw a refresh flag.
        /// </summary>
        private FinSegment _CreateHKVVB(int nBPDVersion, int nUPDVersion)
        {
            FinSegment aSegment = new FinSegment("HKVVB", m_nHkvvbVersion);
            aSegment.SetIntegerElement(2, 1, nBPDVersion);
            aSegment.SetIntegerElement(3, 1, nUPDVersion);
            aSegment.SetIntegerElement(4, 1, (int) m_nLanguage);
            aSegment.SetStringElement (5, 1, m_sProductName);
            aSegment.SetStringElement (6, 1, m_sProductVersion);
            return aSegment;
        }

        /// <summary>
        /// Only RSA contacts get these segments: one per stored bank key, ciphering before
        /// authentication. A missing key simply adds nothing.
        /// </summary>
        private void _AddObligatoryHKISA(FinMessage aMessage)
        {
            if (m_aContact.IsRSA)
            {
                FinSecureKey aBankKey;
                aBankKey = m_aContact.GetBankKey( FinSecureKeyType.BankCipheringKey );
                if (aBankKey != null)
                {
                    aMessage.AddOrderSegment( _CreateHKISA(aBankKey) );
                }
                aBankKey = m_aContact.GetBankKey( FinSecureKeyType.BankAuthenticationKey );
                if (aBankKey != null)
                {
                    aMessage.AddOrderSegment( _CreateHKISA(aBankKey) );
                }
            }
        }

        /// <summary>
        /// From FinTS 300 on, the segment version is 3 and a procedure code and version group is
        /// inserted, which shifts the key name group.
        /// </summary>
        private FinSegment _CreateHKISA(FinSecureKey aBankKey)
        {
            bool bAddProcInfo = m_nFinTSVersion >= 300;
            
            FinSegment aSegment = new FinSegment("HKISA", bAddProcInfo ? 3 : 2);
            
            // p counts element positions. After the two fixed elements p is 4; with procedure info
            // that group takes element 4 and the key name moves to 5.
            int p = 2;
            
            aSegment.SetStringElement (p++, 1, "2");
            aSegment.SetStringElement (p++, 1, "124");
            
            if (bAddProcInfo)
            {
                aSegment.SetStringElement (p, 1, m_aContact.SecurityProcCode);
                aSegment.SetIntegerElement(p, 2, m_aContact.SecurityProcVersion);
                p++;
            }
            
            aSegment.SetStringElement (p, 1, aBankKey.CountryCode);
            aSegment.SetStringElement (p, 2, aBankKey.BankCode);
            aSegment.SetStringElement (p, 3, aBankKey.UserID);
            aSegment.SetStringElement (p, 4, aBankKey.KeyTypeLetter);
            aSegment.SetIntegerElement(p, 5, aBankKey.KeyNumber);
            aSegment.SetIntegerElement(p, 6, aBankKey.KeyVersion);
            
            return aSegment;
        }

        /// <summary>
        /// Same layout as _CreateHKISA, but for a key the client does not hold yet. PIN/TAN
        /// contacts name procedure "RDH" version 2; RSA contacts use their own procedure.
        /// </summary>
        private FinSegment _CreateInitHKISA(FinSecureKeyType nKeyType)
        {
            bool bAddProcInfo = m_nFinTSVersion >= 300;
            int  p            = 2;
            
            FinSegment aSegment = new FinSegment("HKISA", bAddProcInfo ? 3 : 2);
            
            aSegment.SetStringElement (p++, 1, "2");
            aSegment.SetStringElement (p++, 1, "124");
            
            if (bAddProcInfo)
            {
                if (m_aContact.IsPinTan)
                {
                    aSegment.SetStringElement (p,   1, "RDH");
                    aSegment.SetIntegerElement(p++, 2, 2);
                }
                else // RDH or RAH
                {
                    aSegment.SetStringElement (p,   1, m_aContact.SecurityProcCode);
                    aSegment.SetIntegerElement(p++, 2, m_aContact.SecurityProcVersion);
                }
            }
            
            aSegment.SetStringElement(p, 1, m_aContact.CountryCode);
            aSegment.SetStringElement(p, 2, m_aContact.BankCode);
            // User ID, key number and key version are sent as "999". The key type letter is "S"
            // for the authentication key and "V" for the ciphering key.
            aSegment.SetStringElement(p, 3, "999");
            aSegment.SetStringElement(p, 4, nKeyType == FinSecureKeyType.BankAuthenticationKey ? "S" : "V");
            aSegment.SetStringElement(p, 5, "999");
            aSegment.SetStringElement(p, 6, "999");
            
            return aSegment;
        }

        /// <summary>
        /// The segment version is 2 below FinTS 300 and 3 otherwise. Element 2 holds the sync
        /// mode's numeric value.
        /// </summary>
        private FinSegment _CreateHKSYN(FinSyncMode nSyncMode)
        {
            FinSegment aSegment = new FinSegment("HKSYN", m_nFinTSVersion < 300 ? 2 : 3);
            aSegment.SetIntegerElement(2, 1, (int)nSyncMode);
            return aSegment;
        }

        /// <summary>
        /// Builds the HKSAK segment: key name, then key data (usage, operation mode, modulus and
        /// exponent), then an optional certificate. Below FinTS 300 they sit at elements 4, 5 and
        /// 6; from 300 on at 5, 6 and 7 after the procedure group. _ProcessHKSAK reads the key name
        /// back from that same position.
        /// </summary>
        private FinSegment _CreateHKSAK(FinSecureKey aUserKey, FinSecurityProfile aSecProf)
        {
            bool bAddProcInfo = m_nFinTSVersion >= 300;
            int  p            = 2;
            
            FinSegment aSegment = new FinSegment("HKSAK", bAddProcInfo ? 3 : 2);
            
            aSegment.SetStringElement (p++, 1, "2");
            aSegment.SetStringElement (p++, 1, "112");
            
            if (bAddProcInfo)
            {
                aSegment.SetStringElement (p,   1, aSecProf.SecurityProcCode);
                aSegment.SetIntegerElement(p++, 2, aSecProf.SecurityProcVersion);
            }
            
            aSegment.SetStringElement (p, 1, aUserKey.CountryCode);
            aSegment.SetStringElement (p, 2, aUserKey.BankCode);
            aSegment.SetStringElement (p, 3, aUserKey.UserID);
            aSegment.SetStringElement (p, 4, aUserKey.KeyTypeLetter);
            aSegment.SetIntegerElement(p, 5, aUserKey.KeyNumber);
            aSegment.SetIntegerElement(p, 6, aUserKey.KeyVersion);
            p++;

            // Usage "5" marks a ciphering key and "6" any other key. Below FinTS 300 the operation
            // mode is always 16; otherwise it comes from the security profile, with signature keys
            // using the digital-signature mode.
            int nOpMode;
            if (aUserKey.KeyType == FinSecureKeyType.UserCipheringKey)
            {
                nOpMode = bAddProcInfo ? (int) aSecProf.CipherOperationMode : 16;
                aSegment.SetStringElement (p, 1, "5");
            }
            else
            {
                if (bAddProcInfo)
                {
                    if (aUserKey.KeyType == FinSecureKeyType.UserSignatureKey)
                        nOpMode = (int) aSecProf.DigitalSignatureOperationMode;
                    else
                        nOpMode = (int) aSecProf.SignatureOperationMode;
                }
                else
                {
                    nOpMode = 16;
                }
                aSegment.SetStringElement (p, 1, "6");
            }
            aSegment.SetIntegerElement(p, 2, nOpMode);
            
            aSegment.SetStringElement (p, 3, "10");
            aSegment.SetBinaryElement (p, 4, aUserKey.GetPublicModulus());
            
            aSegment.SetStringElement (p, 5, "12");
            aSegment.SetBinaryElement (p, 6, aUserKey.GetPublicExponent());
            
            aSegment.SetStringElement (p, 7, "13");
            p++;
            
            // The certificate element is filled only when both a positive type and data are
            // present; otherwise it stays empty.
            int    nCertType = aUserKey.CertificateType;
            byte[] nCertDat  = aUserKey.Certificate;
            if (nCertType > 0 && nCertDat != null)
            {
                aSegment.SetIntegerElement(p, 1, nCertType);
                aSegment.SetBinaryElement( p, 2, nCertDat);
            }
            
            return aSegment;
        }

        /// <summary>
        /// Closes the dialog by ID, so the ID must be the one adopted from the first response.
        /// </summary>
        private FinSegment _CreateHKEND()
        {
            var aSegment = new FinSegment("HKEND", 1);
            aSegment.SetStringElement(2, 1, m_sDialogID);
            return aSegment;
        }

        /// <summary>
        /// Performs one exchange: connect if needed, build the request from this dialog, send and
        /// receive with tracing, parse, process, then advance the message number. Failures other
        /// than security exceptions propagate without changing state.
        /// </summary>
        private void _InternalExecuteMessage(FinMessage aMessage)
        {
            if (m_aCommService.State != FinCommServiceState.Connected)
            {
                AppendTrace($"Connect({m_aContact.CommAddress})");
                m_aCommService.Connect(m_aContact.CommAddress, m_aContact.CommAddressSuffix, m_aFilter);
            }

            // The request is built from this dialog's state before it is sent. The sent stamp is
            // taken after the request is built, so build time counts as setup.
            FinMessageBuffer aSendBuffer = aMessage.GenerateReqMsgBuf(this);
            m_nSentTickCount = Environment.TickCount;

            FinMessageBuffer aRecvBuffer = m_aCommService.SendReceive(aSendBuffer, AppendTrace);
            m_nReceivedTickCount = Environment.TickCount;

            try
            {
                aMessage.ParseRespMsgBuf(this, aRecvBuffer);

                _ProcessRespMsg(aMessage);
            }
            catch (FinSecurityException aSecExcep)
            {
                // A response security failure ends the dialog locally: it disconnects, returns to
                // Idle, and drops the key and PIN before rethrowing.
                AppendTrace("Response message raised security exception!");
                AppendTrace(aSecExcep.ToString());
                m_aCommService.Disconnect();
                m_nState   = FinDialogState.Idle;
                m_aAuthKey = null;
                m_sPin     = null;
                throw;
            }

            // The message counter advances only after the response parsed and processed without
            // exception.
            m_nNextMsgNo++;

            // Status code 9800 ends the dialog via CancelDialog, after numbering is updated. The
            // message is still returned to the caller.
            if (aMessage.StatusSegment.ContainsCode(9800))
            {
                CancelDialog();
            }
        }

        /// <summary>
        /// PIN/TAN contacts sign with PIN, optional TAN and security function, and a null or empty
        /// PIN throws. Other contacts sign with the authentication key and throw a
        /// FinSecurityException when no key is held.
        /// </summary>
        private void _Sign(FinMessage aMessage, FinSignerRole nRole, string sTan)
        {
            if (m_aContact.IsPinTan)
            {
                if (m_sPin == null || m_sPin == "")
                    throw new InvalidOperationException("Missing PIN for signature!");

                aMessage.Sign(m_aContact, nRole, m_nSecurityFunction, m_sPin, sTan);
            }
            else
            {
                if (m_aAuthKey == null)
                    throw new FinSecurityException(FinSecurityExceptionCode.IncompleteSecurityMedia,
                        "Missing key for signature!");

                aMessage.Sign(m_aContact, nRole, m_aAuthKey);
            }
        }

        private void _ProcessRespMsg(FinMessage aMessage)
        {
            // Adopted only while the ID is still "0", so the first response fixes the dialog ID
            // for the rest of the dialog.
            if (m_sDialogID == "0")
            {
                m_sDialogID = aMessage.DialogID;
            }
            
            // HIKIM segments not tied to an order are kept as bank notices. Other orphans are
            // ignored here.
            foreach (FinSegment aResponse in aMessage.OrphanResponseSegments)
            {
                if (aResponse.Type == "HIKIM")
                {
                    m_aBankNotices.Add(aResponse);
                }
            }

            FinStatusSegment aStatus = aMessage.StatusSegment;
            if (aStatus != null)
            {
                // Parameters of status 3920 replace the contact's allowed security functions.
                // _ProcessHKVVB applies the same rule to the HKVVB order's status.
                int nIndex = aStatus.FindCode(3920);
                if (nIndex >= 0)
                {
                    FinStatus aAllowedSecFuncs = aStatus.GetStatus(nIndex);
                    m_aContact.AllowedSecurityFunctions = aAllowedSecFuncs.Parameters;
                }
            }

            // Each order is dispatched by its type, in message order. Types without a handler are
            // left to the message's own evaluation.
            foreach (FinOrder aOrder in aMessage.Orders)
            {
                switch (aOrder.OrderType)
                {
                    case "HKVVB":
                        _ProcessHKVVB(aOrder);
                        break;
                    case "HKISA":
                        _ProcessHKISA(aOrder, aMessage.BankSignature);
                        break;
                    case "HKSAK":
                        _ProcessHKSAK(aOrder, aMessage);
                        break;
                    case "HKSYN":
                        _ProcessHKSYN(aOrder);
                        break;
                    case "HKTAN":
                        _ProcessHKTAN(aOrder, aMessage.BankSignature);
                        break;
                }
            }

            // Runs last, after the handlers have updated the contact and keys.
            aMessage.EvaluateMessageResult(this);
        }

        /// <summary>
        /// Splits the HKVVB responses into new bank and user parameter data and stores them on the
        /// contact. Stored data is replaced only when the response contains it.
        /// </summary>
        private void _ProcessHKVVB(FinOrder aOrder)
        {
            FinBankParamData aBPD = null;
            FinUserParamData aUPD = null;

            var aRespSegments = aOrder.ResponseSegments;

            // HIKIM notices are removed before the sort below, one found segment at a time, so
            // that they do not fall into the default branch.
            for (;;)
            {
                FinSegment aNotice = aRespSegments.FindSegment( "HIKIM", 0 );
                if (aNotice == null)
                    break;
                m_aBankNotices.Add(aNotice);
                aRespSegments.Remove(aNotice);
            }
            
            FinStatusSegment aStatus = aOrder.StatusSegment;
            if (aStatus != null)
            {
                int nIndex = aStatus.FindCode(3920);
                if (nIndex >= 0)
                {
                    FinStatus aAllowedSecFuncs = aStatus.GetStatus(nIndex);
                    m_aContact.AllowedSecurityFunctions = aAllowedSecFuncs.Parameters;
                }
            }

            // The first switch checks order and counts: HIBPA and HIUPA at most once, HIUPD only
            // after HIUPA, and every other segment only after HIBPA. Example: HIBPA, X, HIUPA,
            // HIUPD gives BPD with X and UPD with HIUPD; X before HIBPA throws.
            foreach (FinSegment aSegment in aRespSegments)
            {
                switch (aSegment.Type)
                {
                    case "HIBPA":
                        if (aBPD != null)
                            throw new InvalidOperationException("_ProcessHKVVB: Multiple HIBPA segments in response.");
                        break;
                    case "HIUPA":
                        if (aUPD != null)
                            throw new InvalidOperationException("_ProcessHKVVB: Multiple HIUPA segments in response.");
                        break;
                    case "HIUPD":
                        if (aUPD == null)
                            throw new InvalidOperationException("_ProcessHKVVB: HIUPD without HIUPA segment in response.");
                        break;
                    default:
                        if (aBPD == null)
                            throw new InvalidOperationException("_ProcessHKVVB: Required HIBPA segment is missing in response.");
                        break;
                }

                // The second switch fills the parameter data. The first switch guarantees aBPD or
                // aUPD is non-null where Add is called.
                switch (aSegment.Type)
                {
                    case "HIBPA":
                    {
                        aBPD = new FinBankParamData(aSegment);
                        break;
                    }
                    case "HIUPA":
                    {
                        aUPD = new FinUserParamData(aSegment);
                        break;
                    }
                    case "HIUPD":
                    {
                        aUPD.Add(aSegment);
                        break;
                    }
                    default:
                    {
                        aBPD.Add(aSegment);
                        break;
                    }
                }
            }

            if (aBPD != null)
            {
                m_aContact.BPD = aBPD;
            }

            if (aUPD != null)
            {
                // HISPA segments from the previous UPD's SEPA infos are copied into the new UPD.
                FinUserParamData aOldUPD = m_aContact.UPD;
                if (aOldUPD != null)
                {
                    foreach (FinSepaAcctInfoResp aSepaAcctInfo in aOldUPD.SepaInfos)
                        aUPD.Add(aSepaAcctInfo.HISPA);
                }

                m_aContact.UPD = aUPD;
            }
        }

        /// <summary>
        /// Stores a bank key from a single HIISA response. Any other response count, or a parse
        /// result of null, leaves the keys unchanged.
        /// </summary>
        private void _ProcessHKISA(FinOrder aOrder, FinMessageBankSignature nBankSignature)
        {
            if (aOrder.ResponseSegments.Count != 1)
                return;
            
            FinSegment aResponse = aOrder.ResponseSegments[0];
            FinSecureKey    aBankKey = FinSecureKey.ParseHIISA(aResponse);
            if (aBankKey == null)
                return;
            
            // Verified makes the key Active. TentativelyVerified activates only the ciphering key.
            // None leaves it Passive. Other values keep the parsed state.
            switch (nBankSignature)
            {
                case FinMessageBankSignature.Verified:
                    aBankKey.KeyState = FinSecureKeyState.Active;
                    break;
                case FinMessageBankSignature.TentativelyVerified:
                    aBankKey.KeyState = 
                    aBankKey.KeyType == FinSecureKeyType.BankCipheringKey 
                        ? FinSecureKeyState.Active
                        : FinSecureKeyState.Passive;
                    break;
                case FinMessageBankSignature.None:
                    aBankKey.KeyState = FinSecureKeyState.Passive;
                    break;
            }
            
            // A Passive key becomes Active when its fingerprint, hashed with the contact's
            // algorithm, equals the stored bank key fingerprint byte for byte.
            if (aBankKey.KeyState == FinSecureKeyState.Passive)
            {
                byte[] nFingerprint = m_aContact.BankKeyFingerprint;
                if (nFingerprint != null)
                {
                    byte[] nCompute = aBankKey.ComputeFingerprint(m_aContact.FingerprintHashAlgorithm);
                    if (FinUtil.CompareBytes(nFingerprint, nCompute))
                    {
                        aBankKey.KeyState = FinSecureKeyState.Active;
                    }
                }
            }

            // Outside InitBankKey, a key with the same number and version as the stored one is not
            // stored again, so the existing key and its state remain.
            if (m_nDialogType != FinDialogType.InitBankKey)
            {
                FinSecureKey aCurrBankKey = m_aContact.GetBankKey( aBankKey.KeyType );
                if (aCurrBankKey != null)
                {
                    if (aCurrBankKey.KeyNumber == aBankKey.KeyNumber && aCurrBankKey.KeyVersion == aBankKey.KeyVersion)
                        return;
                }
            }
            
            m_aContact.PutBankKey( aBankKey );
        }

        /// <summary>
        /// Updates user key state on the security media after an HKSAK order, but only when the
        /// media can update user keys. In KeyChange dialogs it can also cancel the dialog or retire
        /// the old key.
        /// </summary>
        private void _ProcessHKSAK(FinOrder aOrder, FinMessage aMessage)
        {
            FinSegment        aOrderSeg  = aOrder.OrderSegment;
            FinStatusSegment  aOrderStat = aOrder.StatusSegment;
            
            IFinSecurityMedia        aMedia = m_aContact.SecurityMedia;
            if (aMedia == null || (aMedia.Capabilities & FinSecurityMediaCaps.CanUpdateUserKeys) == 0)
                return;
            
            FinSecureKeyState nNewKeyState = FinSecureKeyState.Null;
            
            // Status code 20 or 3330 activates the key, and other successful order status makes it
            // Passive. Without order status, a successful message makes it Passive; otherwise
            // nothing changes.
            if (aOrderStat != null)
            {
                if (aOrderStat.ContainsCode(20) || aOrderStat.ContainsCode(3330))
                {
                    nNewKeyState = FinSecureKeyState.Active;
                }
                else if (aOrderStat.Success)
                {
                    nNewKeyState = FinSecureKeyState.Passive;
                }
            }
            else if (aMessage.Success)
            {
                nNewKeyState = FinSecureKeyState.Passive;
            }
            
            if (nNewKeyState == FinSecureKeyState.Null)
                return;
            
            // The key name element is at 5 for segment version 3 and up, and at 4 below. This
            // matches the layout written by _CreateHKSAK. Letters D, S and V choose the key type;
            // any other letter stops here.
            int nUserKeyIndex = aOrderSeg.Version >= 3 ? 5 : 4;
            string aUserKeyID   = aOrderSeg.GetStringElement(nUserKeyIndex, 4);
            int nKeyNum       = aOrderSeg.GetIntegerElement(nUserKeyIndex, 5);
            int nKeyVer       = aOrderSeg.GetIntegerElement(nUserKeyIndex, 6);

            FinSecureKeyType nKeyType;
            if (aUserKeyID == "D")
            {
                nKeyType = FinSecureKeyType.UserSignatureKey;
            }
            else if (aUserKeyID == "S")
            {
                nKeyType = FinSecureKeyType.UserAuthenticationKey;
            }
            else if (aUserKeyID == "V")
            {
                nKeyType = FinSecureKeyType.UserCipheringKey;
            }
            else
                return;

            // The current key is fetched with number and version 999, and the sent key by the
            // number and version read from the segment.
            FinSecureKey aCurrentUserKey = aMedia.ObtainKey(m_aContact, nKeyType, 999, 999);
            FinSecureKey aInitialUserKey = aMedia.ObtainKey(m_aContact, nKeyType, nKeyNum, nKeyVer);
            
            int nSecProfVers = 1;
            if (aOrderSeg.Version >= 3)
                nSecProfVers = aOrderSeg.GetIntegerElement(4, 2);
            
            // The media is asked to raise the state only when the sent key was found with a
            // matching number and version and its state is lower than the new one.
            if (aInitialUserKey != null && aInitialUserKey.KeyNumber == nKeyNum && aInitialUserKey.KeyVersion == nKeyVer)
            {
                if (aInitialUserKey.KeyState < nNewKeyState)
                    aMedia.ElevateKey( m_aContact, aInitialUserKey, nNewKeyState );
            }

            if (m_nDialogType == FinDialogType.KeyChange && aOrderStat != null)
            {
                // Status 3250 cancels the dialog. Processing still continues below with the same
                // status.
                if (aOrderStat.ContainsCode(3250))
                {
                    CancelDialog();
                }

                // After a successful change without 3260, the previous current key is reset on the
                // media. If it was the dialog's authentication key and the profile versions match,
                // the newly sent key signs from now on.
                if (aOrderStat.Success && !aOrderStat.ContainsCode(3260) && aCurrentUserKey != null && !object.ReferenceEquals(aCurrentUserKey, aInitialUserKey) )
                {
                    aMedia.ResetKey( m_aContact, aCurrentUserKey );
                    if (object.ReferenceEquals(aCurrentUserKey, m_aAuthKey) && m_aContact.SecurityProcVersion == nSecProfVers)
                    {
                        m_aAuthKey = aInitialUserKey;
                    }
                }
            }
        }

        /// <summary>
        /// The first response's element 2 becomes the contact's customer system ID. A null element
        /// keeps the old ID.
        /// </summary>
        private void _ProcessHKSYN(FinOrder aOrder)
        {
            if (aOrder.ResponseSegments.Count > 0)
            {
                FinSegment aResponse = aOrder.ResponseSegments[0];
                string custSysID = aResponse.GetStringElement(2, 1);
                if (custSysID != null)
                {
                    m_aContact.CustSysID = custSysID;
                }
            }
        }

        private void _ProcessHKTAN(FinOrder aOrder, FinMessageBankSignature nBankSignature)
        {
        }


        // ---- INTERNAL ---- //

        private FinDialogState      m_nState;
        
        private string m_sProductName;
        private string m_sProductVersion;
        
        /// <summary>
        /// The contact is shared: response processing writes parameter data, keys and IDs back into
        /// it.
        /// </summary>
        private FinContact          m_aContact;
        private IFinCommService     m_aCommService;
        private IFinFilter          m_aFilter;
        
        /// <summary>
        /// "0" until the first response of a dialog supplies the real ID.
        /// </summary>
        private string m_sDialogID;
        private FinDialogType       m_nDialogType;
        private string m_sCustID;
        /// <summary>
        /// Holds FinEncryption.Null only before InitDialog or ReadXml.
        /// </summary>
        private FinEncryption       m_nEncryption;
        private FinTanProcessParameters m_aTanProc;
        
        private int m_nSecurityFunction;
        private int m_nFinTSVersion;
        private int m_nHkvvbVersion;
        
        private FinLanguage         m_nLanguage;
        private int m_nResponseTimeout;
        
        private string m_sNewUserID;
        private string m_sNewDefaultCustID;
        /// <summary>
        /// Starts at 1 for each opened dialog and rises by one per completed exchange.
        /// </summary>
        private int m_nNextMsgNo;
        /// <summary>
        /// Collects HIKIM notices from orphan and HKVVB responses. InitDialog clears it; later
        /// exchanges keep adding.
        /// </summary>
        private FinSegments         m_aBankNotices = new FinSegments();
        /// <summary>
        /// Grows across dialogs until ClearTrace empties it.
        /// </summary>
        private StringBuilder       m_sbTrace = new StringBuilder(20000);
        /// <summary>
        /// Environment.TickCount stamps for the latest call, reset to 0 at its start.
        /// GetPerformanceInfo takes the differences.
        /// </summary>
        private int m_nCalledTickCount;
        private int m_nSentTickCount;
        private int m_nReceivedTickCount;
        private int m_nReturnedTickCount;
        
        /// <summary>
        /// Exactly one of key or PIN is set by InitDialog, depending on whether the contact has
        /// security media. Both are cleared when the dialog ends.
        /// </summary>
        private FinSecureKey m_aAuthKey;
        private string m_sPin;
    }
}
