namespace Galvira.FinTS
{
	using System;
	using System.Text;
	using System.Xml;

    using Galvira.Sepa;
	using Galvira.Swift;

	/// <summary>
	/// The <see cref="FinService"/> class represents a HBCI service connection with customer authentication.
	/// </summary>
	public class FinService: FinPersist, IDisposable
	{
		private FinContact m_aContact;
		private FinDialog m_aDialog;
		private string m_sDialogID;
		private string m_sCustID;
		private string m_sProductName;
		private string m_sProductVersion;
		private FinTanInfo m_aTanInfo;
		private FinChallengeInfo m_aChallengeInfo;
		private FinTanMedia[] m_vTanMedias;
		private FinMessage m_aLastMessage;
		/// <summary>
		/// Docket lines are appended in the form "source;code;\"text\"", one per line, and are kept
		/// until ClearDocket is called.
		/// </summary>
		private StringBuilder m_sbDocket = new StringBuilder(20000);
		private string m_sTrace;
		
		/// <summary>
		/// Constructor for serialization.
		/// </summary>
		public FinService(): base("FinService")
		{
		}

		/// <summary>
		/// Constructor for service connection (either without customer authentication or authentication will be done within service).
		/// After construction begin the dialog by calling <see cref="LogOn"/> before sending orders.
		/// </summary>
		/// <param name="aContact"></param>
		public FinService(FinContact aContact): this(aContact, null)
		{
		}

		/// <summary>
		/// Constructor for dialog resume (e.g. after deserialization).
		/// </summary>
		/// <param name="aDialog"></param>
		public FinService(FinDialog aDialog): this(aDialog.Contact, aDialog)
		{
		}

		/// <summary>
		/// Every public constructor except the serialization one comes through here, so a null
		/// contact is rejected. When a dialog is resumed, its dialog ID and customer ID are copied
		/// so the service reports them before any new message is sent.
		/// </summary>
		private FinService(FinContact aContact, FinDialog aDialog): base("FinService")
		{
			if (aContact == null)
			{
				throw new ArgumentNullException("aContact", "FinService.ctor");
			}

			m_aContact = aContact;
			m_aDialog = aDialog;
			if (aDialog != null)
			{
				m_sDialogID = m_aDialog.DialogID;
				m_sCustID = m_aDialog.CustID;
			}
		}

		/// <summary>
		/// End the dialog (if not already) and release resources.
		/// </summary>
		public void Dispose()
		{
			// This also releases the contact. Clearing the contact field afterwards makes every
			// later call throw ObjectDisposedException.
			_DisposeDialog();
			m_aContact = null;
		}

		/// <summary>
		/// The communication contact with the server.
		/// </summary>
		public FinContact Contact
		{
			get
			{
				return m_aContact;
			}
		}

		/// <summary>
		/// The HBCI dialog with server.
		/// Can be null if the user didn't yet execute <see cref="LogOn"/> with this service or call constructor with an existing dialog, or called <see cref="LogOff"/> after <see cref="LogOn"/>.
		/// </summary>
		public FinDialog Dialog
		{
			get
			{
				return m_aDialog;
			}
		}

		/// <summary>
		/// Dialog ID assigned by server.
		/// </summary>
		public string DialogID
		{
			get
			{
				return m_sDialogID;
			}
		}

		/// <summary>
		/// Customer ID assigned by server.
		/// </summary>
		public string CustID
		{
			get
			{
				return m_sCustID;
			}
		}

		/// <summary>
		/// Return account specified through bank code, account and currency number based on bank parameter data.
		/// </summary>
		/// <param name="sAcctBankCode"></param>
		/// <param name="sAcctNo"></param>
		/// <param name="sAcctCurrency"></param>
		/// <returns></returns>
		public FinAcct GetAcct(string sAcctBankCode, string sAcctNo, string sAcctCurrency)
		{
			// Null arguments skip the format checks. The bank code must be exactly 8 digits, the
			// account number 1 to 30 characters, and the currency 3 uppercase ASCII letters.
			if (sAcctBankCode != null)
			{
				if (sAcctBankCode.Length != 8 || !FinUtil.IsDigits(sAcctBankCode))
				{
					throw new ArgumentException("FinService.GetAcct", "sAcctBankCode");
				}
			}
			if (sAcctNo != null)
			{
				if (sAcctNo == "" || sAcctNo.Length > 30)
				{
					throw new ArgumentException("FinService.GetAcct", "sAcctNo");
				}
			}
			if (sAcctCurrency != null)
			{
				if (sAcctCurrency.Length != 3 || !FinUtil.IsUpperAscii(sAcctCurrency))
				{
					throw new ArgumentException("FinService.GetAcct", "sAcctCurrency");
				}
			}

			FinAcctInfo aAcctInfo = null;
			FinAcct aOrderAcct = null;
			// Looking up the user parameter data needs at least an account number. A null bank
			// code or currency is passed on to FindAccount unchanged.
			if (m_aContact.UPD != null && sAcctNo != null)
			{
				aAcctInfo = m_aContact.UPD.FindAccount(sAcctBankCode, sAcctNo, sAcctCurrency, FinAcctTypeClass.Giro);
			}
			if (aAcctInfo == null)
			{
				// When the account is not listed, an account is built only if all three parts are
				// given. Otherwise the method returns null.
				if (sAcctNo != null && sAcctBankCode != null && sAcctCurrency != null)
				{
					aOrderAcct = new FinAcct(sAcctNo, m_aContact.CountryCode, sAcctBankCode);
					aOrderAcct.Currency = sAcctCurrency;
				}
			}
			else
			{
				aOrderAcct = aAcctInfo.Acct;
			}
			return aOrderAcct;
		}

		/// <summary>
		/// Return account specified through IBAN number and currency number based on bank parameter data.
		/// </summary>
		/// <param name="sIBAN">GIN (Global Identification Number) that provides an international identification schema for information exchange on financial accounts as specified in "ISO 13616:1997" and not Global Intermediary Identification Number.</param>
		/// <param name="sAcctCurrency"></param>
		/// <returns></returns>
		public FinAcct GetAcct(string sIBAN, string sAcctCurrency)
		{
            // Only German IBANs are accepted here, because the bank code and account number are
            // split out of the IBAN itself.
            if (!SepaGermanIBAN.IsValid(sIBAN))
			{
				throw new ArgumentException("FinService.GetAcct", "sIBAN");
			}

            string sAcctBankCode = SepaGermanIBAN.GetBankCode(sIBAN);
            string sAcctNo = SepaGermanIBAN.GetAcctNo(sIBAN);
			return GetAcct(sAcctBankCode, sAcctNo, sAcctCurrency);
		}

		/// <summary>
		/// Product name of application that is deploying the FinTS engine.
		/// </summary>
		public string ProductName
		{
			get
			{
				return m_sProductName;
			}
			set
			{
				// A null value throws NullReferenceException here rather than ArgumentException.
				// The length limits are 25 characters for the product name and 5 for the product
				// version.
				if (value.Length > 25)
				{
					throw new ArgumentException();
				}
				m_sProductName = value;
			}
		}

		/// <summary>
		/// Product version of application that is deploying the FinTS engine.
		/// </summary>
		public string ProductVersion
		{
			get
			{
				return m_sProductVersion;
			}
			set
			{
				if (value.Length > 5)
				{
					throw new ArgumentException();
				}
				m_sProductVersion = value;
			}
		}

		/// <summary>
		/// The result of all <see cref="SendOrder"/> calls to print to user.
		/// </summary>
		public string Docket
		{
			get
			{
				return m_sbDocket.ToString();
			}
		}

		/// <summary>
		/// Clear docket.
		/// </summary>
		public void ClearDocket()
		{
			// Setting Length to 0 keeps the builder's allocated capacity.
			m_sbDocket.Length = 0;
		}

		/// <summary>
		/// The trace log of last operation. Only as long messages synchronously received have this active.
		/// </summary>
		public string Trace
		{
			get
			{
				return m_sTrace;
			}
		}

		/// <summary>
		/// Clear trace.
		/// </summary>
		public void ClearTrace()
		{
			m_sTrace = null;
			if (m_aDialog != null)
			{
				m_aDialog.ClearTrace();
			}
		}

		/// <summary>
		/// Check if <see cref="FinContact"/> is currently synchronized or will need refresh of system ID.
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return m_aContact.IsSynchronised;
			}
		}

		/// <summary>
		/// Performs synchronization.
		/// </summary>
		/// <returns></returns>

		public bool Synchronize(string sPIN)
		{
			// Synchronization runs in a dialog of its own and needs the service to be logged off.
			// The dialog is always ended and disposed before returning, even on success.
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (sPIN == null)
			{
				throw new ArgumentNullException("FinService.LogOn");
			}
			if (m_aDialog != null)
			{
				throw new InvalidOperationException("FinService.Synchronize");
			}

			m_aDialog = _CreateDialog(sPIN);
			if (m_aDialog == null)
			{
				return false;
			}

			bool fValid;
			try
			{
				// Resetting the customer system ID makes _BeginDialog choose a synchronization
				// dialog.
				m_aContact.ResetCustSysID();
				fValid = _BeginDialog(sPIN, null);
				_TermDialog();
			}
			catch (Exception x)
			{
				// Exceptions do not leave this method. They are written to the docket under IKSYN
				// with code 9000 and reported as a false result.
				_AppendDocket("IKSYN", 9000, x.Message);
				fValid = false;
			}

			_DisposeDialog();

			return fValid;
		}

		/// <summary>
		/// Logs-on the HBCI service.
		/// </summary>
		/// <param name="sPIN">PIN number for login.</param>
		/// <param name="sCustID">Optional CustID to use for authentication. If null the contact's <see cref="FinContact.DefaultCustID"/> will be used or CustID will be requested from bank.</param>
		/// <returns>true if logged-on successfully, false if an error occurred.</returns>
		public bool LogOn(string sPIN, string sCustID)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (sPIN == null)
			{
				throw new ArgumentNullException("FinService.LogOn");
			}
			if (m_aDialog != null)
			{
				throw new InvalidOperationException("FinService.LogOn");
			}

			m_aDialog = _CreateDialog(sPIN);
			if (m_aDialog == null)
			{
				return false;
			}

			bool fValid;
			try
			{
				// Exceptions are written to the docket as IKINI/9000. After a failed log-on the
				// dialog is disposed, so LogOn can be called again.
				fValid = _BeginDialog(sPIN, sCustID);
			}
			catch (Exception x)
			{
				_AppendDocket("IKINI", 9000, x.Message);
				fValid = false;
			}

			if (!fValid)
			{
				_DisposeDialog();
			}

			return fValid;
		}

		/// <summary>
		/// Logs-off the HBCI service.
		/// </summary>
		public void LogOff()
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}

			if (m_aDialog == null)
			{
				return;
			}
			
			try
			{
				// Errors while ending the dialog are ignored so that the dialog is still disposed
				// and the contact released.
				_TermDialog();
			}
			catch
			{
			}
			
			_DisposeDialog();
		}

		/// <summary>
		/// True if was logged-on successfully.
		/// </summary>
		public bool Online
		{
			get
			{
				return m_aDialog != null && m_aDialog.State == FinDialogState.Online;
			}
		}

		/// <summary>
		/// Get the validated TAN process parameters of the logged-on dialog.
		/// </summary>
		public FinTanProcessParameters TanProcess
		{
			get
			{
				return m_aDialog == null ? null : m_aDialog.TanProcess;
			}
		}

		/// <summary>
		/// Get the challenge data in case this service returned <see cref="FinServiceResult.NeedTan"/>,
		/// or <see cref="FinServiceResult.Success"/> for a retrieve orders call, or successful <see cref="SendTan"/>
		/// where the challenge data may provide the data retrieved not during login but in the TAN message.
		/// </summary>
		public FinChallengeInfo ChallengeInfo
		{
			get
			{
				return m_aChallengeInfo;
			}
		}

		/// <summary>
		/// The TAN media name and order reference of the pending TAN order, or null.
		/// </summary>
		internal FinTanInfo TanInfo
		{
			get
			{
				return m_aTanInfo;
			}
		}

		/// <summary>
		/// Get the TAN media list in case this service returned <see cref="FinServiceResult.NeedTanMediaName"/>.
		/// Might be null even then.
		/// </summary>
		public FinTanMedia[] TanMedias
		{
			get
			{
				return m_vTanMedias;
			}
		}

		/// <summary>
		/// The last message received from the server.
		/// </summary>
		public FinMessage LastMessage
		{
			get
			{
				return m_aLastMessage;
			}
		}

		/// <summary>
		/// Preliminary check if builder's order type is supported by bank with regard to given account.
		/// Does not take into acount whether builder will actually be able to build an order, e.g. when it requires parameters.
		/// </summary>
		public bool IsSupported(FinOrderBuilder aBuilder, FinAcct aOrderAcct)
		{
			if (aBuilder == null)
			{
				throw new ArgumentNullException();
			}
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aContact != aBuilder.Contact)
			{
				throw new InvalidOperationException("FinService.IsSupported");
			}

			if (!aBuilder.IsSupported)
			{
				return false;
			}

			if (aOrderAcct != null)
			{
				FinAcctInfo aAcctInfo = aOrderAcct.FromUPD;
				if (aAcctInfo != null)
				{
					// Account restrictions apply only to accounts taken from the user parameter
					// data. Accounts built by hand are treated as allowed.
					return aAcctInfo.IsAllowed(aBuilder.OrderSegmentType);
				}
			}

			return true;
		}

		/// <summary>
		/// Choose and validate TAN media if necessary,
		/// download list of TAN media if necessary and supported,
		/// find TAN media name if exactly one is active,
		/// force user to supply TAN media name if necessary.
		/// </summary>
		public FinServiceResult ChooseTanMedia()
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.ChooseTanMedia");
			}

			FinTanProcessParameters aTanProcess = m_aDialog.TanProcess;
			if (aTanProcess == null)
			{
				// kein TAN-Verfahren gewählt
				return FinServiceResult.Success;
			}
			if (!aTanProcess.TanMediaNameReqd)
			{
				// TAN-Medienbezeichnung nicht erforderlich
				return FinServiceResult.Success;
			}

			// The media list is downloaded only once per service and then kept. If the download
			// fails, that result is returned and the list stays null, so the next call tries
			// again.
			if (m_vTanMedias == null)
			{
				FinTanMediaListBuilder aTanMediaListBuilder = new FinTanMediaListBuilder(m_aContact);
				if (aTanMediaListBuilder.IsSupported)
				{
					FinTanMediaList aTanMediaList = aTanMediaListBuilder.Build(FinTanMediaType.All, aTanProcess.GetTanMediaClass());
					FinServiceResult nResult = _SendOrder(aTanMediaList);
					if (nResult != FinServiceResult.Success)
					{
						return nResult;
					}
					m_vTanMedias = aTanMediaList.TanMedias;
				}
			}

			if (m_vTanMedias != null && m_vTanMedias.Length > 0)
			{
				// have validated TAN medias
				if (!string.IsNullOrEmpty(m_aContact.TanMediaName))
				{
					// TAN-Medienbezeichnung ist bereits gesetzt
					bool fFound = false;
					// A stored media name counts only if it matches an active medium. An unmatched
					// name is cleared so that it can be chosen again below.
					foreach (FinTanMedia aTanMedia in m_vTanMedias)
					{
						if (!aTanMedia.IsActive)
						{
							continue;
						}
						if (aTanMedia.TanMediaName == m_aContact.TanMediaName)
						{
							fFound = true;
							break;
						}
					}
					if (fFound)
					{
						return FinServiceResult.Success;
					}
					// ungültige TAN-Medienbezeichnung löschen, um ggf. neu zu setzen
					m_aContact.TanMediaName = null;
				}

				string sTanMediaName = null;
				// Exactly one active medium is taken as the choice. A second active medium means
				// the user has to choose, and with no active media the code falls through to the
				// count check below.
				foreach (FinTanMedia aTanMedia in m_vTanMedias)
				{
					if (!aTanMedia.IsActive)
					{
						continue;
					}
					if (sTanMediaName != null)
					{
						return FinServiceResult.NeedTanMediaName;
					}
					sTanMediaName = aTanMedia.TanMediaName;
				}
				if (sTanMediaName != null)
				{
					m_aContact.TanMediaName = sTanMediaName;
					return FinServiceResult.Success;
				}
			}

			// Without a usable list, the active-media count from the TAN process parameters
			// decides whether a name is needed.
			if (aTanProcess.ActiveTanMediaCount > 1 && String.IsNullOrEmpty(m_aContact.TanMediaName))
			{
				return FinServiceResult.NeedTanMediaName;
			}

			return FinServiceResult.Success;
		}

		/// <summary>
		/// Download balance for a given account and store results in returned <see cref="FinAcctBal"/> object.
		/// </summary>
		/// <param name="aOrderAcct">Account for which to request balance; specify aOrderAcct=null to download all balances.</param>
		/// <param name="fAllAcct">Whether to download account information for all customer accounts. Only effective when <paramref name="aOrderAcct"/> is null.</param>
		/// <returns>The balance order or null if an error occurred.</returns>
		public FinAcctBal GetBalance(FinAcct aOrderAcct, bool fAllAcct)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.GetBalance");
			}

			// A failed send gives null, and the details are in Docket and LastMessage.
			FinAcctBal aAcctBal = CreateBalance(aOrderAcct, fAllAcct);

			FinServiceResult nResult = _SendOrder(aAcctBal);
			if (nResult != FinServiceResult.Success)
			{
				return null;
			}

			return aAcctBal;
		}

		/// <summary>
		/// Download account statement from a given date.
		/// </summary>
		/// <param name="aOrderAcct">The account from which to download the statement.</param>
		/// <param name="tFromDate"></param>
		/// <returns>The statement order or null if an error occurred.</returns>
		public FinAcctMvmtsSpecifiedPeriod DownloadStatement(FinAcct aOrderAcct, SwiftDate tFromDate)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.DownloadStatement");
			}

			FinAcctMvmtsSpecifiedPeriod aAcctMvmtsSpecifiedPeriod = CreateDownloadStatement(aOrderAcct, tFromDate);

			FinServiceResult nResult = _SendOrder(aAcctMvmtsSpecifiedPeriod);
			if (nResult != FinServiceResult.Success)
			{
				return null;
			}

			return aAcctMvmtsSpecifiedPeriod;
		}

		/// <summary>
		/// Build request for account balance for a given account.
		/// </summary>
		/// <param name="aOrderAcct">Account for which to request balance; specify aOrderAcct=null to download all balances.</param>
		/// <param name="fAllAcct">Whether to download account information for all customer accounts. Only effective when <paramref name="aOrderAcct"/> is null.</param>
		/// <returns></returns>
		public FinAcctBal CreateBalance(FinAcct aOrderAcct, bool fAllAcct)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.GetBalance");
			}

			FinAcctBalBuilder aAcctBalBuilder = new FinAcctBalBuilder(m_aContact);
			FinAcctBal aAcctBal = aAcctBalBuilder.Build(aOrderAcct, fAllAcct);

			return aAcctBal;
		}

		/// <summary>
		/// Build request for account statement from a given date for a given account.
		/// </summary>
		/// <param name="aOrderAcct">The account from which to download the statement.</param>
		/// <param name="tFromDate"></param>
		/// <returns></returns>
		public FinAcctMvmtsSpecifiedPeriod CreateDownloadStatement(FinAcct aOrderAcct, SwiftDate tFromDate)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.DownloadStatement");
			}

			FinAcctMvmtsSpecifiedPeriodBuilder aAcctMvmtsSpecifiedPeriodBuilder = new FinAcctMvmtsSpecifiedPeriodBuilder(m_aContact);
			FinAcctMvmtsSpecifiedPeriod aAcctMvmtsSpecifiedPeriod = aAcctMvmtsSpecifiedPeriodBuilder.Build(aOrderAcct, false, tFromDate, SwiftDate.NullDate, 0, null);

			return aAcctMvmtsSpecifiedPeriod;
		}

		/// <summary>
		/// Download camt statement for a given account starting from a given date.
		/// </summary>
		/// <param name="aOrderAcct"></param>
		/// <param name="tFromDate"></param>
		/// <returns></returns>
		public FinCamtStatement DownloadCamtStatement(FinAcct aOrderAcct, SwiftDate tFromDate)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.DownloadCamtStatement");
			}

		    FinServiceResult nResult = FinServiceResult.Fatal;

			FinCamtStatement aCamtStatement = CreateDownloadCamtStatement(aOrderAcct, tFromDate);
	        // The builder returns null when the bank does not support camt statements, and that
	        // case is reported as failure through the Fatal result.
	        if (aCamtStatement != null)
	        {
                nResult = _SendOrder(aCamtStatement);
            }

			if (nResult != FinServiceResult.Success)
			{
				return null;
			}

			return aCamtStatement;
		}

		/// <summary>
		/// Build request to download camt statement from a given date for a given account.
		/// </summary>
		/// <param name="aOrderAcct">The account from which to download the statement.</param>
		/// <param name="tFromDate"></param>
		/// <returns></returns>
		public FinCamtStatement CreateDownloadCamtStatement(FinAcct aOrderAcct, SwiftDate tFromDate)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.CreateDownloadCamtStatement");
			}

			FinCamtStatement aCamtStatement;
			FinCamtStatementBuilder aCamtStatementBuilder = new FinCamtStatementBuilder(m_aContact);
			if (aCamtStatementBuilder.IsSupported)
			{
				aCamtStatement = aCamtStatementBuilder.Build(aOrderAcct, tFromDate, SwiftDate.NullDate);
			}
			else
			{
				aCamtStatement = null;
			}

			return aCamtStatement;
		}

		/// <summary>
		/// Create order to consume outstanding TAN number.
		/// </summary>
		/// <returns></returns>
		public FinTan CreateConsumeTanOrder()
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (!m_aContact.IsPinTan)
			{
				throw new InvalidOperationException();
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.CreateConsumeTanOrder");
			}
			FinTanProcessParameters aTanProcess = m_aDialog.TanProcess;
			// A consume-TAN order is built only for TAN process 2. In every other case the method
			// returns null.
			if (aTanProcess == null || aTanProcess.TanProcess != 2)
			{
				return null;
			}
			FinTanInfo aTanInfo = new FinTanInfo();
			aTanInfo.TanMediaName = aTanProcess.TanMediaNameReqd ? m_aContact.TanMediaName : null;
			// This builds a TAN order with no wrapped order and process step 4.
			FinTan aTan = m_aContact.TanBuilder.Build(aTanProcess, null, 4, aTanInfo, false);
			return aTan;
		}

		/// <summary>
		/// Check for <see cref="FinServiceResult.NeedTan"/> and invoke <see cref="SendTan"/> again.
		/// Upon success check <see cref="FinService.ChallengeInfo"/> in case the TAN data was not downloaded during login, but only with the TAN message.
		/// </summary>
		/// <param name="aOrder"></param>
		/// <returns></returns>
		public FinServiceResult SendOrder(FinOrder aOrder)
		{
			if (m_aContact == null)
			{
				throw new ObjectDisposedException("FinService");
			}
			if (aOrder == null)
			{
				throw new ArgumentNullException("aOrder", "SendOrder");
			}
			if (m_aDialog == null)
			{
				throw new InvalidOperationException("FinService.SendOrder");
			}

			FinServiceResult nResult = FinServiceResult.Fatal;

			bool fNeedTan = false;
			// Challenge data from an earlier order is cleared first, so ChallengeInfo only ever
			// describes this call.
			m_aTanInfo = null;
			m_aChallengeInfo = null;

			if (m_aContact.IsPinTan)
			{
				// A negative result from the bank parameter data means the order type is not
				// allowed under PIN/TAN. That case throws, because it happens before the try block
				// below.
				int nRequired = m_aContact.BPD.TanRequired(aOrder.OrderType);
				if (nRequired < 0)
				{
					throw new NotSupportedException("PIN/TAN-Verfahren für Auftragstyp nicht unterstützt!");
				}
				fNeedTan = nRequired > 0;
			}

			try
			{
				if (aOrder is FinTan)
				{
					// A FinTan order is sent as it is. Its challenge data decides between Success
					// and NeedTan.
					nResult = _SendTanOrder((FinTan)aOrder);
				}
				else if (fNeedTan)
				{
					if (m_aDialog.TanProcess == null)
					{
						// When no TAN process has been chosen for the dialog, NeedTan is returned
						// without sending anything.
						nResult = FinServiceResult.NeedTan;
					}
					else
					{
						nResult = ChooseTanMedia();
						if (nResult != FinServiceResult.Success)
						{
							// exit because NeedTanMediaName
						}
						else
						{
							nResult = _SendOrderForIndexedTan(aOrder);
						}
					}
				}
				else
				{
					nResult = _SendOrder(aOrder);
				}
			}
			catch
			{
				// Every exception from sending is turned into Fatal. Details can be found only in
				// the trace or the docket.
				nResult = FinServiceResult.Fatal;
			}

			return nResult;
		}

		/// <summary>
		/// Check for <see cref="FinServiceResult.NeedTan"/> and invoke <see cref="SendTan"/> again.
		/// Upon success check <see cref="FinService.ChallengeInfo"/> in case the TAN data was not downloaded during login, but only with the TAN message.
		/// </summary>
		/// <param name="aOrder"></param>
		/// <param name="sTan"></param>
		/// <returns></returns>
		public FinServiceResult SendTan(FinOrder aOrder, string sTan)
		{
			if (sTan == null)
			{
				throw new ArgumentNullException();
			}
			if (sTan == "")
			{
				throw new ArgumentException();
			}

			FinMessage aMessage = null;

			// Process 1 sends the order itself together with the TAN. Process 2 wraps it in a TAN
			// order of step 2 that reuses the TanInfo kept from the order's first step.
			if (m_aDialog.TanProcess != null)
			{
				if (m_aDialog.TanProcess.TanProcess == 1)
				{
					aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
				}
				else if (m_aDialog.TanProcess.TanProcess == 2)
				{
					FinTan aTanOrder = m_aContact.TanBuilder.Build(m_aDialog.TanProcess, aOrder, 2, m_aTanInfo, false);
					aMessage = m_aDialog.ExecuteOrder(aTanOrder, sTan);
				}
				else
				{
					throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");
				}
			}
			else
			{
				aMessage = m_aDialog.ExecuteOrder(aOrder, sTan);
			}

			_AppendMessageResponse(aMessage);

			// SendTan has no disposed or dialog checks, so a null dialog throws
			// NullReferenceException.
			if (!aMessage.Success)
			{
				return FinServiceResult.Error;
			}

			return FinServiceResult.Success;
		}

		private FinDialog _CreateDialog(string sPIN)
		{
			FinDialog aDialog = null;

			try
			{
				// A security medium that is not yet authenticated is unlocked with the PIN before
				// the dialog is created. The PIN is not sent online in that case.
				if (m_aContact.SecurityMediaType != FinSecurityMediaType.None)
				{
					if (m_aContact.SecurityMedia == null || m_aContact.SecurityMedia.State != FinSecurityMediaState.Authenticated)
					{
						if (sPIN == null)
						{
							_AppendDocket("IKINI", 9401, "TODO");
							return null;
						}
						FinAuthenticateResult aAuthenticateResult = m_aContact.Authenticate(sPIN);
						if (aAuthenticateResult != FinAuthenticateResult.Success)
						{
							_AppendDocket("IKINI", 9400, FinUtil.GetAuthenticateResultMessage(aAuthenticateResult, m_aContact.SecurityMediaType));
							return null;
						}
					}
				}
				aDialog = new FinDialog(m_aContact);

				if (m_sProductName != null)
				{
					aDialog.ProductName = m_sProductName;
				}
				if (m_sProductVersion != null)
				{
					aDialog.ProductVersion = m_sProductVersion;
				}
			}
			catch (Exception x)
			{
				// On an exception this returns the dialog built so far, which may be non-null once
				// the constructor has succeeded.
				_AppendDocket("IKINI", 9000, x.Message);
			}

			return aDialog;
		}

		private bool _BeginDialog(string sPIN, string sCustID)
		{
			// The PIN goes online only when no security medium is used. Otherwise the medium has
			// already been unlocked.
			string sOnlinePIN = null;
			if (m_aContact.SecurityMediaType == FinSecurityMediaType.None)
			{
				if (sPIN == null)
				{
					throw new ArgumentNullException("sPIN", "FinService._BeginDialog");
				}
				sOnlinePIN = sPIN;
			}

			FinDialogType nDialogType = FinDialogType.None;
			// The method allows at most 5 init attempts. Each failure either fixes the state and
			// retries, or stops by setting nMaxTry to 0.
			int nMaxTry = 5;
			bool fValid = false;
			while (nMaxTry > 0)
			{
				nMaxTry--;

				nDialogType = m_aContact.NeedCustSysID ? FinDialogType.SynchronisationCustSys : FinDialogType.Standard;
                FinMessageResult nResult = _InitDialog(nDialogType | FinDialogType.RefreshBPD | FinDialogType.RefreshUPD, sCustID, sOnlinePIN);
				// Only a successful standard dialog counts. A successful synchronization dialog is
				// ended and the loop runs again to open a standard one with the new system ID.
				if (nDialogType == FinDialogType.Standard && nResult == FinMessageResult.Success)
				{
					fValid = true;
					break;
				}

				// Every unsuccessful or synchronizing attempt is ended before the reply is
				// evaluated, so the next attempt starts a fresh init.
				_TermDialog();

				switch (nResult)
				{
					case FinMessageResult.Success:
						// If a system ID is still needed after a successful synchronization,
						// retrying would not help.
						if (m_aContact.NeedCustSysID)
						{
							nMaxTry = 0;
						}
						break;

					case FinMessageResult.MustChangePin:
						nMaxTry = 0;
						break;

					case FinMessageResult.NewUserID:
						m_aContact.UserID = m_aDialog.NewUserID;
						m_aContact.DefaultCustID = m_aDialog.NewDefaultCustID;
						// The bank assigned a new user ID, so the caller's customer ID is dropped
						// and the new default is used.
						sCustID = null;
						break;

					case FinMessageResult.ErrorPin:
						nMaxTry = 0;
						break;

					case FinMessageResult.ErrorTanProcess:
						if (!_ChooseTanProc())
						{
							nMaxTry = 0;
						}
						break;

					case FinMessageResult.ErrorSignatureID:
					case FinMessageResult.ErrorCustSysID:
						m_aContact.ResetCustSysID();
						break;

					case FinMessageResult.ErrorProcPrepVersion:
						// This toggles the procedure-preparation version between 2 and 3, for
						// example 2 becomes 3 and 3 becomes 2, and stores it on the contact so
						// later dialogs use it.
						int nProcPreparationVersion = m_aDialog.ProcPreparationVersion == 2 ? 3 : 2;
						m_aDialog.ProcPreparationVersion = nProcPreparationVersion;
						m_aContact["ProcPreparationVersion"] = nProcPreparationVersion.ToString();
						break;

					case FinMessageResult.Error:
						// In a standard dialog with a system-ID status other than 0, a generic
						// error is retried once the system ID has been reset, which leads to
						// synchronization.
						if (nDialogType == FinDialogType.Standard && m_aContact.CustSysStat != 0)
						{
							m_aContact.ResetCustSysID();
						}
						else
						{
							nMaxTry = 0;
						}
						break;
				}
			}

			if (fValid)
			{
				// be polite and print bank's notice messages
				foreach (FinSegment aSegment in m_aDialog.BankNotices)
				{
					string sSubject = aSegment.GetStringElement(2, 1);
					string sText = aSegment.GetStringElement(3, 1);

					if (sSubject != null && sSubject.Length > 0)
					{
						_AppendDocket("HIKIM", 1000, sSubject);
					}
                    
					if (sText != null && sText.Length > 0)
					{
						_AppendDocket("HIKIM", 1001, sText);
					}
				}

                // The SEPA account data is fetched only when the user parameter data lack it.
                // Failures here do not affect the log-on result.
                if (m_aContact.UPD != null && !m_aContact.UPD.HaveAllSepaInfos)
                {
                    FinSepaAcctInfoBuilder aSepaAcctInfoBuilder = m_aContact.SepaAcctInfoBuilder;
                    if (aSepaAcctInfoBuilder != null && aSepaAcctInfoBuilder.IsSupported)
                    {
                        FinSepaAcctInfo aSepaAcctInfo = aSepaAcctInfoBuilder.Build(null, 0, null); // null: order all
                        _SendOrder(aSepaAcctInfo);
                    }
                }
			}

			return fValid;
		}

        private FinMessageResult _InitDialog(FinDialogType nDialogType, string sCustID, string sOnlinePIN)
		{
			FinMessage aMessage = m_aDialog.InitDialog(nDialogType, sCustID, sOnlinePIN, null);
			_AppendMessageResponse(aMessage);

			// Dialog ID and customer ID are refreshed after every init, including failed ones.
			m_sDialogID = m_aDialog.DialogID;
			m_sCustID = m_aDialog.CustID;

			return aMessage.EvaluateMessageResult();
		}

		private FinServiceResult _SendOrder(FinOrder aOrder)
		{
			FinMessage aMessage = m_aDialog.ExecuteOrder(aOrder, null);
			_AppendMessageResponse(aMessage);

			if (!aMessage.Success)
			{
				return FinServiceResult.Error;
			}

			return FinServiceResult.Success;
		}

		private FinServiceResult _SendTanOrder(FinTan aTanOrder)
		{
			m_aTanInfo = null;
			m_aChallengeInfo = null;

			FinMessage aMessage = m_aDialog.ExecuteOrder(aTanOrder, null);
			_AppendMessageResponse(aMessage);

			m_aTanInfo = aTanOrder.TanInfo;
			m_aChallengeInfo = aTanOrder.ChallengeInfo;
			if (aTanOrder.Success)
			{
				// A successful TAN order that still carries challenge data needs another TAN.
				return m_aChallengeInfo == null ? FinServiceResult.Success : FinServiceResult.NeedTan;
			}
			else
			{
				return FinServiceResult.Error;
			}
		}

		private FinServiceResult _SendOrderForIndexedTan(FinOrder aOrder)
		{
			FinMessage aMessage = null;

			m_aTanInfo = new FinTanInfo();
			m_aChallengeInfo = null;
			FinTanProcessParameters aTanProcess = m_aDialog.TanProcess;
			m_aTanInfo.TanMediaName = aTanProcess.TanMediaNameReqd ? m_aContact.TanMediaName : null;

			// Process 1 sends the TAN order of step 1 first. Process 2 sends the order together
			// with the TAN info and takes its challenge from the reply.
			if (aTanProcess.TanProcess == 1)
			{
				FinTan aTanOrder = m_aContact.TanBuilder.Build(aTanProcess, aOrder, 1, m_aTanInfo, false);
				aMessage = m_aDialog.ExecuteOrder(aTanOrder, null);
				_AppendMessageResponse(aMessage);

				m_aChallengeInfo = aTanOrder.ChallengeInfo;
				if (aTanOrder.Success && m_aChallengeInfo != null)
				{
					return FinServiceResult.NeedTan;
				}
			}
			else if (aTanProcess.TanProcess == 2)
			{
				aMessage = m_aDialog.ExecuteOrderWithTanInfo(aOrder, ref m_aTanInfo, out m_aChallengeInfo);
				_AppendMessageResponse(aMessage);

				if (aMessage.Success && m_aChallengeInfo != null)
				{
					return FinServiceResult.NeedTan;
				}
				if (aMessage.Success)
				{
					return FinServiceResult.Success;
				}
			}
			else
			{
				throw new NotSupportedException("TAN-Prozessvariante nicht unterstützt!");
			}

			// For process 1, reaching this point also covers a successful reply without challenge
			// data, which is reported as Error here.
			return FinServiceResult.Error;
		}

		private void _TermDialog()
		{
			if (m_aDialog.State == FinDialogState.Online)
			{
				// With a system-ID status other than 0 and no system ID, the dialog is cancelled
				// instead of ended normally.
				if (m_aDialog.Contact.CustSysStat == 0 || m_aDialog.Contact.CustSysID != null)
				{
					m_aDialog.TermDialog();
				}
				else
				{
					_CancelDialog();
				}
			}
			else
			{
				_CancelDialog();
			}
		}

		private void _CancelDialog()
		{
                m_aDialog.CancelDialog();
		}

		private void _DisposeDialog()
		{
			if (m_aDialog != null)
			{
				// The dialog is always cancelled before it is disposed.
				m_aDialog.CancelDialog();
				m_aDialog.Dispose();
				m_aDialog = null;
			}
			if (m_aContact != null)
			{
				m_aContact.Release();
			}
		}

		private bool _ChooseTanProc()
		{
			FinTanProcInfo[] aTanProcInfos = FinTanProcInfo.GetAllowedTanProcs(m_aContact);
			if (aTanProcInfos == null || aTanProcInfos.Length == 0)
			{
				return false;
			}

			FinTanProcInfo aTanProcInfo = aTanProcInfos[0];
			int nSecurityFunction = m_aContact.SecurityFunction;
			// This prefers the contact's security function when it differs from the dialog's.
			// Otherwise, or if that function is not allowed, the first allowed process is used.
			if (nSecurityFunction != m_aDialog.SecurityFunction)
			{
				foreach (FinTanProcInfo aInfo in aTanProcInfos)
				{
					if (aInfo.SecurityFunction == nSecurityFunction)
					{
						aTanProcInfo = aInfo;
						break;
					}
				}
			}
			m_aContact.SecurityFunction = aTanProcInfo.SecurityFunction;

			return true;
		}

		private void _AppendMessageResponse(FinMessage aMessage)
		{
			// The dialog trace is moved into the service trace and then cleared, so each message
			// is logged once.
			m_sTrace += m_aDialog?.TraceText;
			m_aDialog?.ClearTrace();

			m_aLastMessage = aMessage;

			FinStatusSegment aOrderedSegment = aMessage.StatusSegment;
			if (aOrderedSegment != null)
			{
				foreach (FinStatus aStatus in aOrderedSegment)
				{
					switch (aStatus.Code)
					{
						// Codes 1060, 3060 and 9050 in the message-level status are not written to
						// the docket.
						case 1060:
							break;

						case 3060:
							break;

						case 9050:
							break;

						default:
							_AppendDocket("HIRMG", aStatus);
							break;
					}
				}
			}

			foreach (FinStatusSegment aStatusSegment in aMessage.OrphanStatusSegments)
			{
				// Status segments with no order are written to the docket under the source IIRMG,
				// with threshold 0 so every code is kept.
				_AppendStatusSegment(aStatusSegment, "IIRMG", 0);
			}

			foreach (FinOrder aOrder in aMessage.Orders)
			{
				if (aOrder.StatusSegment != null)
				{
					_AppendStatusSegment(aOrder.StatusSegment, aOrder.OrderType, aOrder.StatusThreshold);
				}
			}
		}

		private void _AppendStatusSegment(FinStatusSegment aStatusSegment, string sOrderType, int nThreshold)
		{
			foreach (FinStatus aStatus in aStatusSegment)
			{
				int nResultCode = aStatus.Code;
				// Code 3050 on HKVVB is always left out. Other codes are recorded only if they are
				// at or above the order's threshold.
				if (sOrderType != "HKVVB" || nResultCode != 3050)
				{
					if (nResultCode >= nThreshold)
					{
						_AppendDocket(sOrderType, aStatus);
					}
				}
			}
		}

		private void _AppendDocket(string sSource, FinStatus aStatus)
		{
			string sText = aStatus.ToString();

			// The first 5 characters of the status text are dropped, because the code is already
			// written as its own field.
			_AppendDocket(sSource, aStatus.Code, sText.Substring(5));
		}

		private void _AppendDocket(string sSource, int nCode, string sMessage)
		{
			string sText = string.Format("{0};{1:D4};\"{2}\"", sSource, nCode, sMessage);
			m_sbDocket.Append(sText);
			m_sbDocket.Append(Environment.NewLine);

			// Docket lines are added to the trace without a line break.
			m_sTrace += sText;
		}

		/// <summary>
		/// for <see cref="IXmlPersist"/>
		/// </summary>
		/// <param name="aXmlWriter"></param>
		public override void WriteXml(XmlWriter aXmlWriter)
		{
			// A live dialog is saved in place of the bare contact. ReadXml takes the contact from
			// the dialog, so the element order written here must match what it reads.
			if (m_aDialog != null)
			{
				aXmlWriter.WriteStartElement("FinDialog");
				m_aDialog.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
			else
			{
				aXmlWriter.WriteStartElement("FinContact");
				m_aContact.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}

			WriteXmlElement(aXmlWriter, "ProductName", m_sProductName);
			WriteXmlElement(aXmlWriter, "ProductVersion", m_sProductVersion);

			if (m_aTanInfo != null)
			{
				aXmlWriter.WriteStartElement("FinTanInfo");
				m_aTanInfo.WriteXml(aXmlWriter);
				aXmlWriter.WriteEndElement();
			}
		}

		/// <summary>
		/// for <see cref="IXmlPersist"/>
		/// </summary>
		/// <param name="aXmlReader"></param>
		public override void ReadXml(XmlReader aXmlReader)
		{
			if (aXmlReader.IsStartElement("FinDialog"))
			{
				m_aDialog = new FinDialog();
				aXmlReader.ReadStartElement();
				m_aDialog.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
				m_aContact = m_aDialog.Contact;

				m_sDialogID = m_aDialog.DialogID;
				m_sCustID = m_aDialog.CustID;
			}
			else
			{
				m_aContact = new FinContact();
				aXmlReader.ReadStartElement("FinContact");
				m_aContact.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
				m_aDialog = null;

				m_sDialogID = null;
				m_sCustID = null;
			}

			m_sProductName = ReadXmlElement(aXmlReader, "ProductName");
			m_sProductVersion = ReadXmlElement(aXmlReader, "ProductVersion");

			if (aXmlReader.IsStartElement("FinTanInfo"))
			{
				m_aTanInfo = new FinTanInfo();
				aXmlReader.ReadStartElement();
				m_aTanInfo.ReadXml(aXmlReader);
				aXmlReader.ReadEndElement();
			}
			else
			{
				m_aTanInfo = null;
			}

			// Challenge data, TAN media and the last message are not saved, so they are null after
			// loading.
			m_aChallengeInfo = null;
			m_vTanMedias = null;
			m_aLastMessage = null;
		}
	}
}
