/*
 * Builds one FinTS request message from a list of orders, optionally signs and encrypts it, then
 * decrypts and verifies the bank's response and folds its status codes into one ranked result. The
 * message moves through the states Init, Signed (optional), Sent and Done, and each public step
 * checks the state first. Sign adds HNSHK at the front and HNSHA at the end of the shared request
 * buffer. GenerateReqMsgBuf stamps dialog data and may wrap the buffer in HNVSK. ParseRespMsgBuf
 * removes the security segments and routes the rest to orders by reference segment number.
 * EvaluateMessageResult(FinDialog) then ranks the status codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Galvira.Swift;

namespace Galvira.FinTS
{
	public sealed class FinMessage
	{
		/// <summary>
		/// Accepts versions 201 to 999 only. The result starts at Success, and _SetMessageResult
		/// only ever raises it, so Success is the floor that any later status can override.
		/// </summary>
		public FinMessage(int nFinTSVersion)
		{
			if (nFinTSVersion < 201 || nFinTSVersion > 999)
				throw new ArgumentOutOfRangeException();
			m_nFinTSVersion = nFinTSVersion;

			m_vOrphanResponseSegments = new List<FinSegment>();
			m_vOrphanStatusSegments   = new List<FinStatusSegment>();
			m_vOrders = new List<FinOrder>();

			m_nState            = FinMessageState.Init;
			m_nMessageResult = FinMessageResult.Success;
		}

		public int FinTSVersion
		{
			get { return m_nFinTSVersion; }
		}

		public string DialogID
		{
			get { return m_sDialogID; }
		}

		public int MsgNo
		{
			get { return m_nMsgNo; }
		}

		/// <summary>
		/// Allowed only in Init and only as 1 to 3. The default 0 means unset: _BeforeSign raises
		/// it to 1, while an unsigned message starts its order numbering at 2 instead of 3.
		/// </summary>
		public int NumSignaturesRequired
		{
			get { return m_nNumSignaturesRequired; }
			set
			{
				if (value <= 0 || value > 3)
					throw new ArgumentOutOfRangeException();
				if (m_nState != FinMessageState.Init)
					throw new InvalidOperationException("set_NumSignaturesRequired: Message not in Init state.");
				m_nNumSignaturesRequired = value;
			}
		}

		public FinStatusSegment StatusSegment
		{
			get { return m_aStatusSegment; }
		}

		/// <summary>
		/// False until a response has delivered an HIRMG segment.
		/// </summary>
		public bool Success
		{
			get { return m_aStatusSegment != null && m_aStatusSegment.Success; }
		}

		/// <summary>
		/// Returns the internal list itself as a non-generic IList, not a copy.
		/// </summary>
		public IList OrphanResponseSegments
		{
			get { return m_vOrphanResponseSegments; }
		}

		public IList OrphanStatusSegments
		{
			get { return m_vOrphanStatusSegments; }
		}

		public IList Orders
		{
			get { return m_vOrders; }
		}

		public FinMessageState State
		{
			get { return m_nState; }
		}

		public FinMessageBankSignature BankSignature
		{
			get { return m_nBankSignature; }
		}

		public bool MustChangePin
		{
			get { return m_fMustChangePin; }
		}

		public string NewUserID
		{
			get { return m_sNewUserID; }
		}

		public string NewDefaultCustID
		{
			get { return m_sNewDefaultCustID; }
		}

		/// <summary>
		/// Wraps the segment in a FinOrder with the type string "FinOrder" and goes through
		/// AddOrder, which repeats the Init check.
		/// </summary>
		public void AddOrderSegment(FinSegment aOrderSegment)
		{
			if (m_nState != FinMessageState.Init)
				throw new InvalidOperationException("AddOrderSegment: Message not in Init state.");
			AddOrder(new FinOrder(aOrderSegment, "FinOrder"));
		}

		public void AddOrder(FinOrder aOrder)
		{
			if (m_nState != FinMessageState.Init)
				throw new InvalidOperationException("AddOrder: Message not in Init state.");
			m_vOrders.Add(aOrder);
		}

		/// <summary>
		/// Linear search on the segment numbers that _RenumOrders assigns. The first match wins,
		/// and null is returned when nothing matches, which routes response segments to the orphan
		/// lists.
		/// </summary>
		public FinOrder FindOrder(int nSegNo)
		{
			foreach (FinOrder aOrder in m_vOrders)
			{
				if (aOrder.OrderSegNo == nSegNo)
					return aOrder;
			}
			return null;
		}

		/// <summary>
		/// The PIN/TAN variant carries no signature bytes, only the PIN and optional TAN in HNSHA.
		/// With one required signature and two orders, the orders are numbered 3 and 4, HNSHK gets
		/// 2 and HNSHA gets 3 + 2 = 5.
		/// </summary>
		public void Sign(FinContact aContact, FinSignerRole nSignerRole,
			int nSecurityFunction, string sPin, string sTan)
		{
			_BeforeSign(aContact);

			FinSegment aHNSHK = _CreateHNSHK(aContact, nSecurityFunction, null, nSignerRole, 2);
			m_aReqMsgBuf.Insert(0, aHNSHK.GenerateBytes());

			FinSegment aHNSHA = _CreateHNSHA(3 + m_vOrders.Count, null, sPin, sTan);
			m_aReqMsgBuf.Add(aHNSHA.GenerateBytes());

			_AfterSign(aContact);
		}

		/// <summary>
		/// The security function for HNSHK depends on the method and version. RSA at version 300 or
		/// higher with procedure version other than 1 uses 1 for a user signature key and 2
		/// otherwise. RSA below 300, or with procedure version 1, uses 1. DDV uses 2. Anything else
		/// uses 1.
		/// </summary>
		public void Sign(FinContact aContact, FinSignerRole nSignerRole, FinSecureKey aKey)
		{
			_BeforeSign(aContact);

			// HNSHK
			int nSecurityFunction;
			if (aContact.IsRSA)
			{
				if (m_nFinTSVersion >= 300)
				{
					if (aContact.SecurityProcVersion == 1)
					{
						nSecurityFunction = 1;
					}
					else
					{
						nSecurityFunction = (aKey != null)
							? ((aKey.KeyType == FinSecureKeyType.UserSignatureKey) ? 1 : 2)
							: 2;
					}
				}
				else
				{
					nSecurityFunction = 1;
				}
			}
			else if (aContact.IsDDV)
			{
				nSecurityFunction = 2;
			}
			else
			{
				nSecurityFunction = 1;
			}

			FinSegment aHNSHK = _CreateHNSHK(aContact, nSecurityFunction, aKey, nSignerRole, 2);
			m_aReqMsgBuf.Insert(0, aHNSHK.GenerateBytes());

			byte[] vbSignature = null;
			{
				FinSecurityProfile aSecProfile = aContact.SecurityProfile;
				// An authentication key uses the profile's signature hash and mode. Any other key
				// type uses the digital-signature settings.
				FinHash HASH = (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey)
					? aSecProfile.SignatureHashAlgorithm
					: aSecProfile.DigitalSignatureHashAlgorithm;
				FinOperationMode HASHEXT = (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey)
					? aSecProfile.SignatureOperationMode
					: aSecProfile.DigitalSignatureOperationMode;

				IFinHashAlgorithm aHashAlgo = FinHashAlgorithmFactory.CreateHashAlgorithm(HASH);
				// For RSA procedure versions 7 and 9, a Sha256Sha256 profile hashes the buffer
				// only once with SHA-256, while HASH still passes Sha256Sha256 to SignHash.
				if (aSecProfile.IsRSA && HASH == FinHash.Sha256Sha256)
				{
					if (aSecProfile.SecurityProcVersion == 7 || aSecProfile.SecurityProcVersion == 9)
						aHashAlgo = FinHashAlgorithmFactory.CreateHashAlgorithm(FinHash.Sha256);
				}

				// The hash covers HNSHK and the order segments as they stand. HNSHA is appended
				// only afterwards because it carries the resulting signature.
				byte[] vbHash = m_aReqMsgBuf.Hash(aHashAlgo);
				vbSignature = aContact.SecurityMedia.SignHash(aContact, aKey, HASHEXT, HASH, vbHash);
			}

			FinSegment aHNSHA = _CreateHNSHA(3 + m_vOrders.Count, vbSignature, null, null);
			m_aReqMsgBuf.Add(aHNSHA.GenerateBytes());

			_AfterSign(aContact);
		}

		/// <summary>
		/// Expects the message-level HIRMG status to exist. Orphan statuses follow it, then order
		/// statuses if requested, all joined with "; ".
		/// </summary>
		public string BuildStatusText(bool fIncludeOrders)
		{
			StringBuilder aStatus = new StringBuilder(200);
			aStatus.Append(m_aStatusSegment.ToString());
			foreach (FinStatusSegment aSSeg in m_vOrphanStatusSegments)
			{
				aStatus.Append("; ");
				aStatus.Append(aSSeg.ToString());
			}
			if (fIncludeOrders)
			{
				foreach (FinOrder aOrder in m_vOrders)
				{
					if (aOrder.StatusSegment != null)
					{
						aStatus.Append("; ");
						aStatus.Append(aOrder.StatusSegment.ToString());
					}
				}
			}
			return aStatus.ToString();
		}

		/// <summary>
		/// Searches the message status first, then orphan statuses, then per-order statuses, and
		/// returns the first hit or null.
		/// </summary>
		public FinStatus FindStatusCode(int nStatusCode, bool fSearchOrphan, bool fSearchOrders)
		{
			FinStatus aStatus = m_aStatusSegment.FindStatus(nStatusCode);
			if (aStatus != null)
				return aStatus;
			if (fSearchOrphan)
			{
				foreach (FinStatusSegment aSSeg in m_vOrphanStatusSegments)
				{
					aStatus = aSSeg.FindStatus(nStatusCode);
					if (aStatus != null)
						return aStatus;
				}
			}
			if (fSearchOrders)
			{
				foreach (FinOrder aOrder in m_vOrders)
				{
					if (aOrder.StatusSegment != null)
					{
						aStatus = aOrder.StatusSegment.FindStatus(nStatusCode);
						if (aStatus != null)
							return aStatus;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the result computed earlier by EvaluateMessageResult(FinDialog); before that
		/// call it is still Success.
		/// </summary>
		public FinMessageResult EvaluateMessageResult()
		{
			return m_nMessageResult;
		}


/*************************************************************************
 * Internal section.
 */

		internal FinMessageBuffer GenerateReqMsgBuf(FinDialog aDialog)
		{
			// Dialog ID and message number are taken from the dialog on each call. In Init the
			// orders are renumbered and the buffer is built now. A Signed buffer is kept as is, so
			// its signature segments survive, and only its header values are updated; they were
			// null and 0 when _BeforeSign built it.
			if (m_nState != FinMessageState.Init && m_nState != FinMessageState.Signed)
				throw new InvalidOperationException("GenerateReqMsgBuf: Message not in Init or Signed state.");

			if (aDialog.Contact.FinTSVersion != m_nFinTSVersion)
				throw new InvalidOperationException("GenerateReqMsgBuf: FinTS version of contact does not match message.");

			m_sDialogID = aDialog.DialogID;
			m_nMsgNo    = aDialog.NextMsgNo;

			if (m_nState == FinMessageState.Init)
			{
				_RenumOrders(m_nNumSignaturesRequired + 2);
				m_aReqMsgBuf = _GenerateReqMsgBuf();
			}
			else
			{
				m_aReqMsgBuf.DialogID = m_sDialogID;
				m_aReqMsgBuf.MsgNo    = m_nMsgNo;
			}

			// The trace receives the buffer before encryption, so it records plaintext segments.
			aDialog.AppendTraceMsgBuf(m_aReqMsgBuf);

			if (aDialog.Encryption != FinEncryption.None)
			{
				byte[] vbEncHead = null;
				FinSecureKey aBankKey = null;
				// Plain-text mode passes no key or algorithm to Encrypt. PinTanDefaultValue
				// becomes the cryptogram, and because aBankKey stays null, _CreateHNVSK writes its
				// key-less fields.
				if (aDialog.Encryption == FinEncryption.PlainText)
				{
					m_aReqMsgBuf.Encrypt(null, null);
					vbEncHead = PinTanDefaultValue;
				}
				else
				{
					FinContact aContact = aDialog.Contact;
					FinSecurityProfile aSecProfile = aContact.SecurityProfile;

					// Real encryption needs the bank's ciphering key. A fresh session key encrypts
					// the body, and that key is itself encrypted for the bank, by the medium when
					// it reports CanVerifyEncrypt, otherwise by the key object.
					aBankKey = aContact.GetBankKey(FinSecureKeyType.BankCipheringKey);
					if (aBankKey == null)
					{
						throw new FinSecurityException(FinSecurityExceptionCode.IncompleteSecurityMedia,
							"Missing key for encryption.");
					}

					FinCipher nCipherAlgorithm = aSecProfile.CipherAlgorithm;
					IFinCipherAlgorithm aCipherAlgo = FinCipherAlgorithmFactory.CreateCipherAlgorithm(nCipherAlgorithm);
					byte[] vbSessionKey = aCipherAlgo.GenerateSessionKey();
					m_aReqMsgBuf.Encrypt(vbSessionKey, aCipherAlgo);

					IFinSecurityMedia aMedium = aContact.SecurityMedia;
					if (aMedium != null &&
						(aMedium.Capabilities & FinSecurityMediaCaps.CanVerifyEncrypt) != 0)
					{
						vbEncHead = aMedium.Encrypt(aContact, aBankKey, aSecProfile.CipherOperationMode, vbSessionKey);
					}
					else
					{
						vbEncHead = aBankKey.Encrypt(aSecProfile.CipherOperationMode, vbSessionKey);
					}
				}
				FinSegment aHNVSK = _CreateHNVSK(aDialog.Contact, aBankKey, vbEncHead, aDialog.Encryption, 
					FinCompression.None);
				// Inserted at position 0, HNVSK precedes everything, including an HNSHK added by
				// Sign.
				m_aReqMsgBuf.Insert(0, aHNVSK.GenerateBytes());
			}

			// ParseRespMsgBuf accepts a response only in the Sent state.
			m_nState = FinMessageState.Sent;
			return m_aReqMsgBuf;
		}

		internal void ParseRespMsgBuf(FinDialog aDialog, FinMessageBuffer aRespMsgBuf)
		{
			// Every exception in this method leaves the state at Sent, because Done is set only on
			// the last line.
			if (m_nState != FinMessageState.Sent)
				throw new InvalidOperationException("ParseRespMsgBuf: Message has not been sent.");
			if (aRespMsgBuf.Count <= 2)
				throw new InvalidOperationException("ParseRespMsgBuf: Buffer contains no content segments.");

			FinContact aContact = aDialog.Contact;
			FinSecurityProfile aProfile = aContact.SecurityProfile;
			IFinSecurityMedia aMedia = aContact.SecurityMedia;

			// "0" means the request went out without a dialog ID, so the bank's ID is adopted. A
			// different non-zero ID, or a different message number, is only traced, not rejected.
			if (m_sDialogID == "0")
				m_sDialogID = aRespMsgBuf.DialogID;
			else if (m_sDialogID != aRespMsgBuf.DialogID)
				aDialog.AppendTrace("*** Dialog ID of response message does not match dialog ID of request!");

			if (m_nMsgNo != aRespMsgBuf.MsgNo)
				aDialog.AppendTrace("*** Message number of response message does not match message number of request!");

			if (aRespMsgBuf.Encrypted)
			{
				// Without real encryption or a medium, Decrypt gets no key and no algorithm.
				if (aDialog.Encryption == FinEncryption.PlainText
					|| aDialog.Encryption == FinEncryption.None
					|| aMedia == null)
				{
					aRespMsgBuf.Decrypt(null, null);
				}
				else
				{
					FinSegmentBuffer aHNVSKBuf = aRespMsgBuf.FirstBuffer;
					FinSegment aHNVSK = new FinSegment();
					aHNVSK.ParseBytes(aHNVSKBuf);

					int HNVSD, KEYUID;
					// Version 3 of HNVSK has an extra leading security-profile element, as
					// _CreateHNVSK writes it, so every later element index shifts up by one.
					if (aHNVSK.Version >= 3)
					{
						HNVSD = 7;
						KEYUID = 8;
					}
					else
					{
						HNVSD = 6;
						KEYUID = 7;
					}
					// Components 5 and 6 of the key-name element are where _CreateHNVSK writes key
					// number and version. They are passed to ObtainKey in these two parameter
					// positions.
					int nSecurityFunction = aHNVSK.GetIntegerElement(KEYUID, 5);
					int nSecurityArea = aHNVSK.GetIntegerElement(KEYUID, 6);
					FinSecureKey aPersKey 
						= aMedia.ObtainKey(aContact, FinSecureKeyType.UserCipheringKey,
							nSecurityFunction, nSecurityArea);
					if (aPersKey == null)
					{
						throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure,
							"Missing key for decryption!");
					}

					// This is the element where _CreateHNVSK writes mode, algorithm and encrypted
					// session key as components 2, 3 and 4. CRYPTO below points to the same index.
					FinOperationMode nCipherOpMode = (FinOperationMode)aHNVSK.GetIntegerElement(HNVSD, 2);
					FinCipher nCipherAlg = (FinCipher)aHNVSK.GetIntegerElement(HNVSD, 3);

					IFinCipherAlgorithm aCipherAlgo = FinCipherAlgorithmFactory.CreateCipherAlgorithm(nCipherAlg);
					if (aCipherAlgo == null)
					{
						throw new FinSecurityException(FinSecurityExceptionCode.DecryptFailure,
							"Unknown cipher algorithm!");
					}

					int CRYPTO = (aHNVSK.Version >= 3) ? 7 : 6;

					byte[] vbEncHead = aHNVSK.GetBinaryElement(CRYPTO, 4).ToArray();
					byte[] vbSessionKey = aMedia.Decrypt(aContact, aPersKey, nCipherOpMode, vbEncHead);
					aRespMsgBuf.Decrypt(vbSessionKey, aCipherAlgo);
				}
			}

			// Traced after decryption, so the trace shows the response's plaintext segments.
			aDialog.AppendTraceMsgBuf(aRespMsgBuf);

			if (aRespMsgBuf.Signed)
			{
				// In a signed response HNSHK is the first content buffer and HNSHA the last. The
				// signature value sits in HNSHA element 3, component 1, matching _CreateHNSHA.
				FinSegmentBuffer aHNSHKBuf = aRespMsgBuf.FirstBuffer;
				FinSegment aHNSHK = new FinSegment();
				aHNSHK.ParseBytes(aHNSHKBuf);

				FinSegmentBuffer aHNSHA_Buf = aRespMsgBuf.LastBuffer;
				FinSegment aHNSHA = new FinSegment();
				aHNSHA.ParseBytes(aHNSHA_Buf);

				FinByteBuffer aSignature = aHNSHA.GetBinaryElement(3, 1);

				// HNSHA must go before hashing, while HNSHK stays until after verification. The
				// hash then covers HNSHK plus content, mirroring how Sign hashed the request.
				aRespMsgBuf.RemoveAt(aRespMsgBuf.Count - 3);        // Removes HNSHA

				// The extra profile element of HNSHK version 4 moves the security function from
				// element 2 to 3. A value of 0 or 900 and above is recorded as a dummy signature
				// and nothing is verified.
				int CTRYCS = (aHNSHK.Version >= 4) ? 3 : 2;
				int nSecurityFunction = aHNSHK.GetIntegerElement(CTRYCS, 1);
				if (nSecurityFunction == 0 || nSecurityFunction >= 900)
				{
					m_nBankSignature = FinMessageBankSignature.DummySignature;
				}
				else
				{
					bool fContainsHIISA;
					FinSecureKey aSigKey;
					// The first message of an InitBankKey dialog brings the bank's key in an HIISA
					// segment, so it verifies with that key and reports KeyAccepted instead of
					// Verified.
					if (aDialog.DialogType == FinDialogType.InitBankKey && aRespMsgBuf.MsgNo == 1)
					{
						fContainsHIISA = true;
						aSigKey = _ExtractHIISA(aRespMsgBuf);
					}
					else
					{
						fContainsHIISA = false;
						aSigKey = aContact.GetBankKey(FinSecureKeyType.BankAuthenticationKey);
					}
					// BankKeyNotFound and VerifyFailed are recorded before throwing, so
					// BankSignature reports the failure even though the message never reaches
					// Done.
					if (aSigKey == null)
					{
						// Without a bank key, a signed response in PIN/TAN mode is
						// treated as a dummy signature.
						if (aContact.IsPinTan)
						{
							m_nBankSignature = FinMessageBankSignature.DummySignature;
						}
						else
						{
							m_nBankSignature = FinMessageBankSignature.BankKeyNotFound;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure,
								"Missing key for signature verification!");
						}
					}
					else
					{
						if (aSignature == null)
						{
							m_nBankSignature = FinMessageBankSignature.VerifyFailed;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure,
								"Bank signature value not found!");
						}

						// With HNSHK version 4 these indices are 10 and 11, matching where
						// _CreateHNSHK writes the hash element (algorithm at component 2) and the
						// signature element (mode at component 3). Version 3 uses 9 and 10. The
						// algorithms come from the bank's header, not from the local profile.
						int VALUEHASH = (aHNSHK.Version >= 4) ? 10 : 9;
						int HASHEXT = (aHNSHK.Version >= 4) ? 11 : 10;
						FinOperationMode nHashOpMode = (FinOperationMode)aHNSHK.GetIntegerElement(HASHEXT, 3);
						FinHash nHashAlg = (FinHash)aHNSHK.GetIntegerElement(VALUEHASH, 2);

						IFinHashAlgorithm aHashAlgo = FinHashAlgorithmFactory.CreateHashAlgorithm(nHashAlg);
						if (aHashAlgo == null)
						{
							m_nBankSignature = FinMessageBankSignature.VerifyFailed;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure,
								"Unknown hash algorithm!");
						}
						byte[] vbHash = aRespMsgBuf.Hash(aHashAlgo);
						byte[] vbSignature = aSignature.ToArray();

						bool fVerifyOk = false;
						if (aMedia != null
							&& (aMedia.Capabilities & FinSecurityMediaCaps.CanVerifyEncrypt) != 0)
						{
							fVerifyOk = aMedia.Verify(aContact, aSigKey, nHashOpMode, nHashAlg, vbHash, vbSignature);
						}
						else
						{
							fVerifyOk = aSigKey.Verify(nHashOpMode, nHashAlg, vbHash, vbSignature);
						}
						if (!fVerifyOk)
						{
							m_nBankSignature = FinMessageBankSignature.VerifyFailed;
							throw new FinSecurityException(FinSecurityExceptionCode.SignatureVerifyFailure,
								"Bank signature is invalid!");
						}

						m_nBankSignature = (fContainsHIISA)
							? FinMessageBankSignature.KeyAccepted
							: FinMessageBankSignature.Verified;
					}
				}
				aRespMsgBuf.RemoveAt(0);                    // Removes HNSHK
			}
			else
			{
				m_nBankSignature = FinMessageBankSignature.None;
			}

			// After removing the security segments, every remaining segment, including HIRMG, is
			// routed by _AddResponseSegment.
			foreach (FinSegmentBuffer aBuf in aRespMsgBuf.Buffers)
			{
				FinSegment aRespSeg = new FinSegment();
				aRespSeg.ParseBytes(aBuf);
				_AddResponseSegment(aRespSeg);
			}

			foreach (FinOrder aOrder in m_vOrders)
				aOrder.SetMessageRef(m_sDialogID, m_nMsgNo);

			m_nState = FinMessageState.Done;
		}

		internal void EvaluateMessageResult(FinDialog aDialog)
		{
			// Message 1 gets the full dialog evaluation. Later messages overwrite the result
			// directly with Success or Error, based only on HIRMG.
			if (m_nMsgNo == 1)
			{
				_EvaluateDialogResult(aDialog);
			}
			else
			{
				m_nMessageResult = (m_aStatusSegment != null && m_aStatusSegment.Success)
					? FinMessageResult.Success
					: FinMessageResult.Error;
			}
		}

		/// <summary>
		/// Each HIRMG replaces the message status, so the last one wins. A segment whose reference
		/// number matches an order goes to it: HIRMS replaces that order's status, anything else is
		/// appended. Unmatched segments go to the orphan lists.
		/// </summary>
		private void _AddResponseSegment(FinSegment aSegment)
		{
			if (aSegment.Type == "HIRMG")
			{
				m_aStatusSegment = new FinStatusSegment(aSegment);
				return;
			}

			FinOrder aOrderToAddTo = null;
			int nSegNo = aSegment.RefSegNo;
			if (nSegNo > 0)
				aOrderToAddTo = FindOrder(nSegNo);

			if (aOrderToAddTo != null)
			{
				if (aSegment.Type == "HIRMS")
				{
					aOrderToAddTo.SetStatusSegment(new FinStatusSegment(aSegment));
				}
				else
				{
					aOrderToAddTo.AddResponseSegment(aSegment);
				}
			}
			else
			{
				// If there's only a single order and a status segment has come in that
				// has no order to apply to, we add it to that order.  Otherwise, we add
				// it to the orphan list.
				if (aSegment.Type == "HIRMS")
				{
					if (m_vOrders.Count == 1)
					{
						aOrderToAddTo = m_vOrders[0];
						if (aOrderToAddTo.StatusSegment == null)
						{
							aOrderToAddTo.SetStatusSegment(new FinStatusSegment(aSegment));
							return;
						}
					}
					m_vOrphanStatusSegments.Add(new FinStatusSegment(aSegment));
				}
				else
				{
					m_vOrphanResponseSegments.Add(aSegment);
				}
			}
		}

		private void _BeforeSign(FinContact aContact)
		{
			// Calling Sign again in the Signed state skips the rebuild. The new HNSHK goes in
			// front of the earlier one and the new HNSHA after the earlier one, so the second hash
			// covers the first signature's header.
			if (aContact.UserID == null || aContact.FinTSVersion != m_nFinTSVersion)
				throw new InvalidOperationException("_BeforeSign: Inappropriate FinContact.");
			if (m_nState != FinMessageState.Init && m_nState != FinMessageState.Signed)
				throw new InvalidOperationException("_BeforeSign: Message not in Init or Signed state.");

			if (m_nState == FinMessageState.Init)
			{
				if (m_nNumSignaturesRequired == 0)
					m_nNumSignaturesRequired = 1;

				_RenumOrders(m_nNumSignaturesRequired + 2);
				m_aReqMsgBuf = _GenerateReqMsgBuf();
			}
		}

		/// <summary>
		/// Counts each signature on the contact and allows another Sign or GenerateReqMsgBuf.
		/// </summary>
		private void _AfterSign(FinContact aContact)
		{
			aContact.CountSignature();
			m_nState = FinMessageState.Signed;
		}

		private void _EvaluateDialogResult(FinDialog aDialog)
		{
			// A first message without HIRMG is an Error, and nothing else is evaluated.
			if (m_aStatusSegment == null)
			{
				_SetMessageResult(FinMessageResult.Error);
				return;
			}

			_EvaluateStatusSegment(aDialog, m_aStatusSegment);

			foreach (FinStatusSegment aSSeg in m_vOrphanStatusSegments)
			{
				string sRequestSegmentType;
				// The reference numbers are those the request gave its security segments: 2 for
				// HNSHK and 998 for HNVSK as set in this class, 999 for HNVSD. Any other number,
				// including 0, is treated as referring to HNSHA.
				switch (aSSeg.Segment.RefSegNo)
				{
					case 2:  sRequestSegmentType = "HNSHK";  break;
					case 998:  sRequestSegmentType = "HNVSK";  break;
					case 999:  sRequestSegmentType = "HNVSD";  break;
					default:  sRequestSegmentType = "HNSHA";  break;
				}
				_EvaluateStatusSegment(aDialog, aSSeg, sRequestSegmentType);
			}

			foreach (FinOrder aOrder in m_vOrders)
			{
				if (aOrder.StatusSegment != null)
					_EvaluateStatusSegment(aDialog, aOrder.StatusSegment, aOrder.OrderType, aOrder.OrderSegment.Version);
			}

			FinContact aContact = aDialog.Contact;
			// In PIN/TAN mode, the dialog's security function must be allowed for the contact and
			// equal to its current one, otherwise the TAN process is flagged.
			if (aContact.IsPinTan)
			{
				int nSecurityFunction = aDialog.SecurityFunction;
				if (!aContact.IsAllowedSecurityFunction(nSecurityFunction)
					|| aContact.SecurityFunction != nSecurityFunction)
					_SetMessageResult(FinMessageResult.ErrorTanProcess);
			}
		}

		private void _EvaluateStatusSegment(FinDialog aDialog, FinStatusSegment aHIRMX,
			string sRequestSegmentType = null, int nRequestSegmentVersion = 0)
		{
			// Results only rise, so the final value is the highest result raised by any status,
			// whatever their order. continue only stops later checks for the same status.
			bool fIsPinTan = aDialog.Contact.IsPinTan;

			foreach (FinStatus aStatus in aHIRMX)
			{
				int nStatusCode  = aStatus.Code;
				int nStatusDEG   = aStatus.DEG;
				int nStatusGD    = aStatus.GD;

				if (fIsPinTan)
				{
					if (nStatusCode == 9942 || nStatusCode == 9931 || nStatusCode == 9910)
					{
						_SetMessageResult(FinMessageResult.ErrorPin);
						continue;
					}
				}

				// 9390 and 9391 apply in any mode, and no other check runs for them.
				if (nStatusCode == 9390)
				{
					_SetMessageResult(FinMessageResult.ErrorSignatureID);
				}
				else if (nStatusCode == 9391)
				{
					_SetMessageResult(FinMessageResult.ErrorCustSysID);
				}
				else
				{
					if (fIsPinTan)
					{
						switch (nStatusCode)
						{
							case 9955:
							case 9980:
							case 9380:
							{
								_SetMessageResult(FinMessageResult.ErrorTanProcess);
								continue;
							}
							default:  break;
						}
					}

					// A null type (the message-level HIRMG or an order type not listed) skips this
					// switch. DEG and GD name the element and component the bank complains about.
					switch (sRequestSegmentType)
					{
						case "HNSHK":
							if (nStatusCode >= 9000)
							{
								if (m_nFinTSVersion < 300)
								{
									// Element 6 component 3 (7 in version 4) is where _CreateHNSHK
									// writes the customer system ID, shifted by the profile
									// element.
									if (nStatusDEG == 6 && nStatusGD == 3)
									{
										// In version 2.10e this DEG is used if the customer-ID is invalid
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
								else
								{
									if (nStatusDEG == 7 && nStatusGD == 3)
									{
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
							}
							break;
						case "HNSHA":
							if (nStatusCode >= 9000)
							{
								// Element 4 component 1 is where _CreateHNSHA writes the PIN.
								if (nStatusDEG == 4 && nStatusGD == 1)
								{
									_SetMessageResult(FinMessageResult.ErrorPin);
									continue;
								}
							}
							break;
						case "HNVSK":
							if (nStatusCode >= 9000)
							{
								if (m_nFinTSVersion < 300)
								{
									// Element 4 component 3 (5 in version 3) is where _CreateHNVSK
									// writes the customer system ID.
									if (nStatusDEG == 4 && nStatusGD == 3)
									{
										// In version 2.10e this DEG can be returned to indicate
										// a bad customer-ID
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
								else
								{
									if (nStatusDEG == 5 && nStatusGD == 3)
									{
										_SetMessageResult(FinMessageResult.ErrorCustSysID);
										continue;
									}
								}
							}
							break;
						case "HKIDN":
							if (nStatusCode >= 9000)
							{
								if (nStatusDEG == 4 && nStatusGD == 0)
								{
									// Customer-ID issue
									_SetMessageResult(FinMessageResult.ErrorCustSysID);
									continue;
								}
							}
							break;
						case "HKVVB":
							if (nStatusCode >= 9000)
							{
								if (nStatusDEG == 1 && nStatusGD == 3)
								{
									_SetMessageResult(FinMessageResult.ErrorProcPrepVersion);
									continue;
								}
							}
							if (nStatusCode >= 9000)
							{
								// Below version 300, any 9xxx code for an HKVVB whose segment
								// version is not 2 is treated as a version problem.
								if (m_nFinTSVersion < 300 && nRequestSegmentVersion != 2)
								{
									_SetMessageResult(FinMessageResult.ErrorProcPrepVersion);
									continue;
								}

								// The text must match exactly, including case, for this code to
								// count as a PIN error.
								if (nStatusCode == 9010 &&
									aStatus.Text == "Anmeldung gescheitert")
								{
									_SetMessageResult(FinMessageResult.ErrorPin);
									continue;
								}
							}
							break;
					}
					// The bank supplies a new user ID as the first parameter and, optionally, a
					// new default customer ID as the second.
					if (nStatusCode == 3072 && aStatus.Parameters != null
						&& aStatus.Parameters.Length >= 1)
					{
						m_sNewUserID =  aStatus.Parameters[0];
						m_sNewDefaultCustID = (aStatus.Parameters.Length >= 2)
							? aStatus.Parameters[1]
							: null;
						_SetMessageResult(FinMessageResult.NewUserID);
						continue;
					}
					if (fIsPinTan)
					{
						switch (nStatusCode)
						{
							case 3916:
							case 3932:
							case 9932:
							{
								m_fMustChangePin = true;
								_SetMessageResult(FinMessageResult.MustChangePin);
								continue;
							}
						}
					}
					// Any 9xxx code not handled above is a generic Error. Codes below 9000 that
					// are not listed leave the result unchanged.
					if (nStatusCode >= 9000)
					{
						_SetMessageResult(FinMessageResult.Error);
					}
				}
			}
		}

		private void _SetMessageResult(FinMessageResult nMsgRes)
		{
			// The numeric order of FinMessageResult decides which result wins. A lower value never
			// replaces a higher one.
			if (nMsgRes > m_nMessageResult)
				m_nMessageResult = nMsgRes;
		}

		private FinSecureKey _ExtractHIISA(FinMessageBuffer aMsgBuf)
		{
			// Returns the first HIISA segment that parses to a bank authentication key. Other
			// HIISA keys are dropped, and the result is null if none qualifies.
			FinSecureKey aSigKey = null;
			foreach (FinSegmentBuffer aBuf in aMsgBuf.Buffers)
			{
				if (aBuf.SegmentType == "HIISA")
				{
					FinSegment aHIISA = new FinSegment();
					aHIISA.ParseBytes(aBuf);
					aSigKey = FinSecureKey.ParseHIISA(aHIISA);
					if (aSigKey != null
						&& aSigKey.KeyType == FinSecureKeyType.BankAuthenticationKey)
					{
						break;
					}
					else
					{
						aSigKey = null;
					}
				}
			}
			return aSigKey;
		}

		private void _RenumOrders(int nStartSegNo)
		{
			// Numbers are consecutive. Starting at 3 with three orders gives 3, 4 and 5, written
			// into the order segments themselves.
			foreach (FinOrder aOrder in m_vOrders)
				aOrder.OrderSegment.SegNo = nStartSegNo++;
		}

		private FinMessageBuffer _GenerateReqMsgBuf()
		{
			// The last argument is 2, plus 2 per required signature, plus 1 per order: 6 for one
			// signature and two orders. Dialog ID and message number are the field values at call
			// time.
			FinMessageBuffer aReqMsgBuf = new FinMessageBuffer(m_nFinTSVersion,
				m_sDialogID, m_nMsgNo, 0,
				2 + 2 * m_nNumSignaturesRequired + m_vOrders.Count);

			foreach (FinOrder aOrder in m_vOrders)
				aReqMsgBuf.Add(aOrder.OrderSegment.GenerateBytes());

			return aReqMsgBuf;
		}

		private FinSegment _CreateHNVSK(FinContact aContact, FinSecureKey aKey, byte[] vbCryptogram,
			FinEncryption nEncryption, FinCompression nCompression)
		{
			FinSecurityProfile aSecProfile = aContact.SecurityProfile;

			// Requires a cryptogram whenever a key is given. Missing bytes are added in front, so
			// a 126-byte value for a 128-byte key gets two leading bytes.
			if (aKey != null && vbCryptogram.Length < aKey.KeyLength)
			{
				// Pad vbCryptogram with leading zero bytes to the key length
				byte[] vbPadded = new byte[aKey.KeyLength];
				Buffer.BlockCopy(vbCryptogram, 0, vbPadded, aKey.KeyLength - vbCryptogram.Length,
					vbCryptogram.Length);
				vbCryptogram = vbPadded;
			}

			FinSegment aHNVSK = new FinSegment("HNVSK", (m_nFinTSVersion >= 300) ? 3 : 2);
			// 998 is the number _EvaluateDialogResult maps back to HNVSK.
			aHNVSK.SegNo = 998;
			int e = 2;

			if (aHNVSK.Version == 3)
			{
				// Sicherheitsprofil
				aHNVSK.SetStringElement(e, 1, aSecProfile.SecurityProcCode);
				aHNVSK.SetIntegerElement(e, 2, aSecProfile.SecurityProcVersion);
				e++;
			}

			aHNVSK.SetIntegerElement(e++, 1, (int)nEncryption);
			aHNVSK.SetStringElement (e++, 1, "1");
			aHNVSK.SetStringElement (e,   1, "1");

			// The customer system ID is written only when CustSysStat is non-zero, as "0" if no ID
			// is known yet.
			if (aKey != null && aKey.CID != null)
				aHNVSK.SetBinaryElement(e, 2, aKey.CID);
			
			// CUSTSID
			if (aContact.CustSysStat != 0)
			{
				if (aContact.CustSysID != null)
					aHNVSK.SetStringElement(e, 3, aContact.CustSysID);
				else
					aHNVSK.SetStringElement(e, 3, "0");
			}
			e++;

			// Zeitstempel
			DateTime aNow = DateTime.Now;
			aHNVSK.SetStringElement(e, 1, "1");
			aHNVSK.SetDateElement(e, 2, new SwiftDate(aNow));   // Date
			aHNVSK.SetTimeElement(e, 3, new SwiftTime(aNow));   // Time
			e++;

			// With a bank key, the profile's cipher mode and algorithm and the key's own name are
			// written. Without one, fixed values and a "V" key name with number and version 0 are
			// written.
			if (aKey != null)
			{
				aHNVSK.SetStringElement(e,   1, "2");
				aHNVSK.SetIntegerElement(e,  2, (int)aSecProfile.CipherOperationMode);
				aHNVSK.SetIntegerElement(e,  3, (int)aSecProfile.CipherAlgorithm);
				aHNVSK.SetBinaryElement( e,  4, vbCryptogram);      // Verschlüsselter Sitzungsschlüssel
				aHNVSK.SetStringElement( e,  5, aContact.IsRSA ? "6" : "5");
				aHNVSK.SetStringElement( e,  6, "1");

				// Key name
				e++;
				aHNVSK.SetStringElement( e,  1, aKey.CountryCode);
				aHNVSK.SetStringElement( e,  2, aKey.BankCode);
				aHNVSK.SetStringElement( e,  3, aKey.UserID);
				aHNVSK.SetStringElement( e,  4, aKey.KeyTypeLetter);
				aHNVSK.SetIntegerElement(e,  5, aKey.KeyNumber);
				aHNVSK.SetIntegerElement(e,  6, aKey.KeyVersion);
			}
			else
			{
				aHNVSK.SetStringElement(e,   1, "2");
				aHNVSK.SetStringElement(e,   2, "2");
				aHNVSK.SetStringElement(e,   3, "13");
				aHNVSK.SetBinaryElement(e,   4, vbCryptogram);
				aHNVSK.SetStringElement(e,   5, "5");
				aHNVSK.SetStringElement(e,   6, "1");

				// Key name
				e++;
				aHNVSK.SetStringElement(e,   1, aContact.CountryCode);
				aHNVSK.SetStringElement(e,   2, aContact.BankCode);
				aHNVSK.SetStringElement(e,   3, aContact.UserID);
				aHNVSK.SetStringElement(e,   4, "V");
				aHNVSK.SetStringElement(e,   5, "0");
				aHNVSK.SetStringElement(e,   6, "0");
			}

			e++;
			aHNVSK.SetIntegerElement(e, 1, (int)nCompression);

			return aHNVSK;
		}

		private FinSegment _CreateHNSHA(int nSegNo, byte[] vbSignature, string sPin, string sTan)
		{
			// Element 3 holds the signature, element 4 the PIN, and a TAN only when a PIN is
			// given, which is where ParseRespMsgBuf and _EvaluateStatusSegment look.
			int nSegVersion = (m_nFinTSVersion >= 300) ? 2 : 1;
			FinSegment aHNSHA = new FinSegment("HNSHA", nSegVersion);
			aHNSHA.SegNo = nSegNo;

			aHNSHA.SetStringElement(2, 1, "1");
			if (vbSignature != null)
				aHNSHA.SetBinaryElement(3, 1, vbSignature);
			if (sPin != null)
			{
				aHNSHA.SetStringElement(4, 1, sPin);            // Pin
				if (sTan != null)
					aHNSHA.SetStringElement(4, 2, sTan);        // TAN
			}

			return aHNSHA;
		}

		private FinSegment _CreateHNSHK(FinContact aContact, int nSecurityFunction,
			FinSecureKey aKey, FinSignerRole nSignerRole, int nSegNo)
		{
			FinSegment aHNSHK = new FinSegment("HNSHK", (m_nFinTSVersion >= 300) ? 4 : 3);
			aHNSHK.SegNo = nSegNo;

			FinSecurityProfile aSecProfile = aContact.SecurityProfile;

			int e = 2;
			if (aHNSHK.Version == 4)
			{
				aHNSHK.SetStringElement (e, 1, aSecProfile.SecurityProcCode);
				aHNSHK.SetIntegerElement(e, 2, aSecProfile.SecurityProcVersion);
				e++;
			}

			aHNSHK.SetIntegerElement(e++, 1, nSecurityFunction);
			aHNSHK.SetStringElement (e++, 1, "1");
			aHNSHK.SetStringElement (e++, 1, "1");

			// Role values of 1000 or more are written as 1, so only roles below 1000 reach the
			// segment unchanged.
			aHNSHK.SetIntegerElement(e++, 1, ((int)nSignerRole < 1000) ? (int)nSignerRole : 1);
			aHNSHK.SetStringElement (e,   1, "1");

			if (aKey != null && aKey.CID != null)
				aHNSHK.SetBinaryElement(e, 2, aKey.CID);

			// A key's own signature ID is preferred when it is zero or more. The roles below then
			// override it: key initialisation and system-ID synchronisation send "1" with customer
			// ID "0", and signature-ID synchronisation sends sixteen nines.
			long nSignatureID = aContact.SignatureID;
			if (aKey != null && aKey.SignatureID >= 0)
				nSignatureID = aKey.SignatureID;
			string sSignatureID = nSignatureID.ToString();

			string sCustID = aContact.CustSysID;
			switch (nSignerRole)
			{
				case FinSignerRole.SignerInitUserKey:
					sCustID = "0";
					sSignatureID = "1";
					break;
				case FinSignerRole.SignerSyncCustSysID:
					sCustID = "0";
					sSignatureID = "1";
					break;
				case FinSignerRole.SignerSyncSigID:
					sSignatureID = "9999999999999999";
					break;
			}

			if (aContact.CustSysStat != 0)
			{
				if (sCustID == null)
					sCustID = "0";
				aHNSHK.SetStringElement(e, 3, sCustID);
			}
			e++;
			aHNSHK.SetStringElement(e++, 1, sSignatureID);

			DateTime aNow = DateTime.Now;
			aHNSHK.SetStringElement(e, 1, "1");
			aHNSHK.SetDateElement(e, 2, new SwiftDate(aNow));
			aHNSHK.SetTimeElement(e, 3, new SwiftTime(aNow));
			e++;

			FinHash nSigHash = aSecProfile.SignatureHashAlgorithm;
			FinOperationMode nSigExtOp = aSecProfile.SignatureOperationMode;

			// Only a user signature key switches to the digital-signature hash and mode here,
			// while Sign does so for every key that is not an authentication key.
			if (aKey != null && aKey.KeyType == FinSecureKeyType.UserSignatureKey)
			{
				nSigHash = aSecProfile.DigitalSignatureHashAlgorithm;
				nSigExtOp = aSecProfile.DigitalSignatureOperationMode;
			}

			aHNSHK.SetStringElement (e, 1, "1");
			aHNSHK.SetIntegerElement(e, 2, (int)nSigHash);
			aHNSHK.SetStringElement (e, 3, "1");
			e++;

			aHNSHK.SetStringElement (e, 1, "6");
			aHNSHK.SetStringElement (e, 2, aContact.IsDDV ? "1" : "10");
			aHNSHK.SetIntegerElement(e, 3, (int)nSigExtOp);
			e++;

			if (aKey != null)
			{
				aHNSHK.SetStringElement (e, 1, aKey.CountryCode);
				aHNSHK.SetStringElement (e, 2, aKey.BankCode);
				aHNSHK.SetStringElement (e, 3, aKey.UserID);
				aHNSHK.SetStringElement (e, 4, aKey.KeyTypeLetter);
				aHNSHK.SetIntegerElement(e, 5, aKey.KeyNumber);
				aHNSHK.SetIntegerElement(e, 6, aKey.KeyVersion);
			}
			else
			{
				aHNSHK.SetStringElement (e, 1, aContact.CountryCode);
				aHNSHK.SetStringElement (e, 2, aContact.BankCode);
				aHNSHK.SetStringElement (e, 3, aContact.UserID);
				aHNSHK.SetStringElement (e, 4, "S");
				aHNSHK.SetStringElement (e, 5, "0");
				aHNSHK.SetStringElement (e, 6, "0");
			}
			e++;

			// Security profile RAH version 7: Add the user certificate
			if (aKey != null)
			{
				// With RAH version 7 and a user key, its certificate is added when both type and
				// bytes are present, otherwise the element stays empty.
				if (aSecProfile.SecurityProcCode == "RAH" && aSecProfile.SecurityProcVersion == 7)
				{
					if (aKey.KeyType == FinSecureKeyType.UserAuthenticationKey
						|| aKey.KeyType == FinSecureKeyType.UserSignatureKey)
					{
						int nCertType = aKey.CertificateType;
						byte[] vbCert = aKey.Certificate;
						if (nCertType > 0 && vbCert != null)
						{
							aHNSHK.SetIntegerElement(e,   1, nCertType);
							aHNSHK.SetBinaryElement(e,    2, vbCert);
						}
					}
				}
			}

			return aHNSHK;
		}

		/// <summary>
		/// Set to Init by the constructor, Signed by _AfterSign, Sent by GenerateReqMsgBuf and Done
		/// by ParseRespMsgBuf.
		/// </summary>
		private FinMessageState   m_nState;
		private int               m_nFinTSVersion;
		private string            m_sDialogID;
		private int               m_nMsgNo;
		private int               m_nNumSignaturesRequired;
		private List<FinSegment>  m_vOrphanResponseSegments;
		private List<FinStatusSegment> m_vOrphanStatusSegments;
		private List<FinOrder>    m_vOrders;
		private FinMessageResult  m_nMessageResult;
		private FinStatusSegment  m_aStatusSegment;
		private FinMessageBankSignature m_nBankSignature;
		/// <summary>
		/// Built by _BeforeSign or GenerateReqMsgBuf, extended by Sign, and returned to the caller
		/// as this same object.
		/// </summary>
		private FinMessageBuffer  m_aReqMsgBuf;
		private bool              m_fMustChangePin;
		private string            m_sNewUserID;
		private string            m_sNewDefaultCustID;

		/// <summary>
		/// A single shared array, used as the HNVSK cryptogram in plain-text mode.
		/// </summary>
		private static readonly byte[] PinTanDefaultValue = new byte[8];
	}
}
