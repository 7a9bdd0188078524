/*
 * Base for builders that turn a SEPA payment initiation document into a FinTS order. Create maps a
 * segment type code to a concrete builder. Build first checks that the document holds one PmtInf
 * and a permitted number of TxInf, then lets subclasses adjust it through
 * OnPreparePaymentInformation. BuildSepaSegment then writes the account, the batch elements if
 * any, the format and the SEPA buffer. Finally _BuildSepaOrder chooses the order class and sets
 * the challenge and visualization data by segment type. The message type and the batch flag are
 * fixed at construction and shape every later step.
 */
using Galvira.Crypto;
using Galvira.Sepa;
using Galvira.Swift;
using System;
using System.Collections.Generic;

namespace Galvira.FinTS {
  /// <summary>FinOrderBuilder for Pain Messages (e.g. HICCS etc.).</summary>
  public abstract class FinSepaOrderBuilder : FinOrderBuilder
  {
    //------------------------------------------------------------------------
    /// <summary>Message Type which will be used for this order.</summary>
    private SepaMessageType m_nMessageType;
    /// <summary>
    /// When true, Build accepts more than one TxInf, the segment gains an amount and a booking
    /// flag, and the challenge uses class 61 with the transaction count.
    /// </summary>
    private bool m_fIsMultOrderBuilder;

    public static FinSepaOrderBuilder Create(FinContact aContact, string sSegmentType) {
      FinSepaOrderBuilder oOrderBuilder = null;
      // The builder class is chosen only by the segment type string; "HKCCS", for example, yields
      // a FinSepaSingRemittBuilder.
      switch(sSegmentType) {
        case "HKCCM":
        oOrderBuilder = new FinSepaMultRemittBuilder(aContact);
        break;
        case "HKCCS":
        oOrderBuilder = new FinSepaSingRemittBuilder(aContact);
        break;
        case "HKIPZ":
        oOrderBuilder = new FinSepaInstPaymtBuilder(aContact);
        break;
        case "HKCUM":
        oOrderBuilder = new FinSepaReclassBuilder(aContact);
        break;
        case "HKCDE":
        oOrderBuilder = new FinSepaSetupStoBuilder(aContact);
        break;
        case "HKCDL":
        oOrderBuilder = new FinSepaCancelStoBuilder(aContact);
        break;
        case "HKCDN":
        oOrderBuilder = new FinSepaModifyStoBuilder(aContact);
        break;
        case "HKBME":
        oOrderBuilder = new FinSepaSubmitPostdatedBusinessMultDirDebBuilder(aContact);
        break;
        case "HKBSE":
        oOrderBuilder = new FinSepaSubmitPostdatedBusinessSingDirDebBuilder(aContact);
        break;
        case "HKDMC":
        oOrderBuilder = new FinSepaSubmitPostdatedCor1MultDirDebBuilder(aContact);
        break;
        case "HKDSC":
        oOrderBuilder = new FinSepaSubmitPostdatedCor1SingDirDebBuilder(aContact);
        break;
        case "HKDME":
        oOrderBuilder = new FinSepaSubmitPostdatedMultDirDebBuilder(aContact);
        break;
        case "HKDSE":
        oOrderBuilder = new FinSepaSubmitPostdatedSingDirDebBuilder(aContact);
        break;
        case "HKBSL":
        oOrderBuilder = new FinSepaCancelPostdatedBusinessSingDirDebBuilder(aContact);
        break;
        case "HKDSL":
        oOrderBuilder = new FinSepaCancelPostdatedSingDirDebBuilder(aContact);
        break;
        case "HKCME":
        oOrderBuilder = new FinSepaSubmitPostdatedMultRemittBuilder(aContact);
        break;
        case "HKCSE":
        oOrderBuilder = new FinSepaSubmitPostdatedSingRemittBuilder(aContact);
        break;
        case "HKCSL":
        oOrderBuilder = new FinSepaCancelPostdatedSingRemittBuilder(aContact);
        break;
      }
      // Null for any segment type not listed, so callers must check the result.
      return oOrderBuilder;
    }

    //------------------------------------------------------------------------
    protected FinSepaOrderBuilder(FinContact aContact, SepaMessageType nMessageType, bool fIsMultOrderBuilder = false)
      : base(aContact, FinAcctTypeClass.Giro) {
      // Any other message type throws ArgumentException, so every builder carries either a single
      // credit transfer or a single direct debit message.
      switch(nMessageType) {
        case SepaMessageType.SingleCreditTransfer:
        case SepaMessageType.SingleDirectDebit:
        m_nMessageType = nMessageType;
        m_fIsMultOrderBuilder = fIsMultOrderBuilder;
        break;
        default:
        throw new ArgumentException();
      }
    }

    //------------------------------------------------------------------------
    /// <summary>Message Type which will be used for this order.</summary>
    public SepaMessageType MessageType { get { return m_nMessageType; } }

    protected bool IsMultipleOrderBuilder { get { return m_fIsMultOrderBuilder; } }

    /// <summary>
    /// The defaults describe a single-order builder: one transaction, no total amount and no single
    /// booking. Batch builders override these from bank parameters.
    /// </summary>
    public virtual int MaxNumberOfTransactions { get { return 1; } }

    public virtual bool TotalAmountRequired { get { return false; } }

    public virtual bool SingleBookgAllowed { get { return false; } }

    //------------------------------------------------------------------------
    /// <summary>Supported formats from bank (if any), filtered by sepa order type.</summary>
    public virtual string[] SupportedSepaFormats {
      get {
        FinSepaAcctInfoBuilder aSepaAcctInfoBuilder = Contact.SepaAcctInfoBuilder;
        // A contact without a SEPA account info builder yields null rather than an empty list.
        if(aSepaAcctInfoBuilder == null) {
          return null;
        }
        return FinSepaAcctInfoBuilder.FilterSepaFormats(aSepaAcctInfoBuilder.SupportedSepaFormats, m_nMessageType);
      }
    }

    /// <summary>
    /// Gets the supported Pain Formats.
    /// </summary>
    /// <value>Supported Protocolls as Pain Formats.</value>
    public virtual string[] SupportedPainFormats {
      get {
        // Derived from SupportedSepaFormats, so a subclass override of that property also changes
        // this result.
        return FinSepaAcctInfoBuilder.GetPainFormats(SupportedSepaFormats);
      }
    }

    /// <summary>Supported SEPA purpose codes.</summary>
    public virtual string[] SupportedPurposeCodes { get { return new string[0]; } }

    //------------------------------------------------------------------------
    /// <summary>Find SEPA Format supported from us.</summary>
    public string FindSepaFormat(string sSepaFormat) {
      // BuildSepaSegment treats a null result as a format the bank does not support.
      return FinSepaAcctInfoBuilder.FindSepaFormat(SupportedSepaFormats, sSepaFormat);
    }


    /// <summary>Builds a new FinOrder from a SepaDocument.</summary>
    /// <param name="aAcct">Order Account</param>
    /// <param name="aSepaDoc">Any SepaDocument.</param>
    /// <returns>A FinOrder instance corresponding the type provided by descendant object.</returns>
    public FinOrder Build(FinAcct aAcct, SepaDocument aSepaDoc) {
      // The cast to object forces a reference comparison, so any == operator defined on
      // SepaDocument does not take part in the null test.
      if(aAcct == null || (object)aSepaDoc == null) {
        throw new ArgumentNullException();
      }
      // Only the IBAN is required here; the SepaPaymentInitiation overload also requires a BIC.
      if(string.IsNullOrEmpty(aAcct.IBAN)) {
        throw new ArgumentException("IBAN missing in order account!");
      }
      // The cast throws InvalidCastException if the message is of another type; a null message
      // passes the cast and is rejected by the next check.
      var aSepaPmtInit = (SepaPaymentInitiation)aSepaDoc.Message;
      if((object)aSepaPmtInit == null) {
        throw new ArgumentException("Empty SEPA document!");
      }
      SepaPaymentInformations aPmtInfs = aSepaPmtInit.PaymentInformations;
      // Exactly one PmtInf is allowed, so zero or two both throw.
      if(aPmtInfs.Count != 1) {
        throw new ArgumentException("SEPA document must contain a single PmtInf only!");
      }
      SepaPaymentInformation aPmtInf0 = aPmtInfs[0];
      var aTxInfs = aPmtInf0.TransactionInformations;
      if(aTxInfs.Count == 0) {
        throw new ArgumentException("SEPA document doesn't contain any TxInf!");
      }
      // Single builders need exactly one TxInf. Batch builders accept any count from one upward.
      if(!m_fIsMultOrderBuilder && aTxInfs.Count != 1) {
        throw new ArgumentException("SEPA document must contain a single TxInf only!");
      }
      int nCount = aTxInfs.Count;
      int nMaxNumberOfTransactions = MaxNumberOfTransactions;
      if(!m_fIsMultOrderBuilder)
        aPmtInf0.BatchBooking = SepaTriState.Unspecified;
      // The hook runs after validation and before the document is wrapped in FinSepaRemitt, so any
      // change a subclass makes is present when the wrapper is created.
      OnPreparePaymentInformation(aAcct, aPmtInf0);

      FinSepaRemitt aSepaRemitt = new FinSepaRemitt(aAcct, aSepaDoc);

      FinSegment oSegment = BuildSepaSegment(aSepaRemitt);

      // The segment must be complete first, because _BuildSepaOrder chooses the order class and
      // visualization data from its type.
      return _BuildSepaOrder(oSegment, aSepaRemitt);
    }

    /// <summary>
    /// Builds an new FinOrder from a SepaPaymentInitiation.
    /// </summary>
    /// <param name="aAcct">Account from/to which Sepa Order is made.</param>
    /// <param name="aPainMsg">a SepaPaymentInitiation</param>
    /// <returns>new FinOrder instance</returns>
    public FinOrder Build(FinAcct aAcct, SepaPaymentInitiation aPainMsg) {
      if(aAcct == null || (object)aPainMsg == null) {
        throw new ArgumentNullException();
      }
      // Unlike the document overload, this one rejects an account with a null or empty BIC as well
      // as an IBAN.
      if(aAcct.IBAN == null || aAcct.IBAN == "" || aAcct.BIC == null || aAcct.BIC == "") {
        throw new ArgumentException("IBAN or BIC missing in order account!");
      }
      var aPainFormats = SupportedPainFormats;
      if(aPainFormats == null || aPainFormats.Length == 0) {
        throw new NotSupportedException("No PAIN format supported!");
      }
      var IPainSupportedFormat = aPainFormats[0]; //Take first format supported by System (usually something like pain.001.001.03,pain.001.002.03) 
      SepaWellKnownMessageInfos aMsgInfo = SepaMessageInfo.GetZkaWellKnownMessageInfo(IPainSupportedFormat);
      // A format name the lookup does not recognise raises NotSupportedException before any
      // document is created.
      if(aMsgInfo == SepaWellKnownMessageInfos.Undefined) {
        throw new NotSupportedException(IPainSupportedFormat + "not supported!");
      }
      var oMsgInfo = SepaMessageInfo.Create(aMsgInfo);
      var oSepaDoc = new SepaDocument(oMsgInfo, aPainMsg);

      // Delegates to the document overload, so every PmtInf and TxInf check applies here too.
      return Build(aAcct, oSepaDoc);
    }

    //------------------------------------------------------------------------
    protected virtual void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf) {
    }

    //------------------------------------------------------------------------
    protected string[] GetSupportedPurposeCodes(int nDE) {
      // Splits string parameter nDE on ';' and drops empty pieces, so "A;;B;" gives ["A","B"]. A
      // missing parameter gives an empty array, never null.
      var oList = new List<string>();
      var sClasses = GetStringParameter(nDE);
      if(sClasses != null) {
        var asClass = sClasses.Split(';');
        foreach(var sClass in asClass) {
          if(!string.IsNullOrEmpty(sClass)) {
            oList.Add(sClass);
          }
        }
      }

      return oList.ToArray();
    }

    //------------------------------------------------------------------------
    /// <summary>Build a FinSegment for order of type m_nMessageType (e.g. HIDMS).</summary>
    protected FinSegment BuildSepaSegment(FinSepaRemitt aSepaRemitt) {
      FinSegment oSegment = BuildOrderSegment();

      // nDE starts at 2 and advances after each element. A single order uses 2 for the account, 3
      // for the format and 4 for the buffer. A batch order uses 2 for the account, 3 for the
      // amount, 4 for the booking flag, 5 for the format and 6 for the buffer.
      int nDE = 2;

      oSegment.SetIntlAccount(nDE++, 1, aSepaRemitt.OrderingCustAcct, SepaDomesticAcctAllowed);


      if(m_fIsMultOrderBuilder) {
        oSegment.SetAmount(nDE++, 1, aSepaRemitt.Amount);
        // When the bank allows single booking, the flag is written only if the document chose one:
        // False becomes true (single booking) and True becomes false. Unspecified leaves DE4
        // empty.
        if(SingleBookgAllowed){
          SepaTriState aSepaTriStateBatchBooking = aSepaRemitt.BatchBooking;
          if(aSepaTriStateBatchBooking != SepaTriState.Unspecified) {
            bool fSingleBooking = (aSepaTriStateBatchBooking == SepaTriState.False);
            oSegment.SetBoolElement(nDE, 1, fSingleBooking);
          }
        }
        else {
          // When single booking is not allowed, false is always sent.
          oSegment.SetBoolElement(nDE, 1, false);
        }
        // The index advances even when the flag stays empty, which keeps the format and the buffer
        // at DE5 and DE6.
        nDE++;
      }


      string sOriginalSepaFormat = aSepaRemitt.SepaFormat;
      // The document's own format is matched against the bank's list, and the matched entry is
      // what goes into the segment.
      string sSepaFormat = FindSepaFormat(sOriginalSepaFormat);
      if(sSepaFormat == null) {
        throw new ArgumentException("Pain Format " + sOriginalSepaFormat + " not supported by Bank");
      }
      oSegment.SetStringElement(nDE++, 1, sSepaFormat);
      oSegment.SetBinaryElement(nDE++, 1, aSepaRemitt.SepaBuffer);
      return oSegment;
    }

    //------------------------------------------------------------------------
    private FinOrder _BuildSepaOrder(FinSegment aSegment, FinSepaRemitt aSepaRemitt) {
      // All values come from the wrapped document, so the challenge and visualization data match
      // what was serialized.
      FinAcct aAcct = aSepaRemitt.OrderingCustAcct;
      int nCount = aSepaRemitt.Count;
      SwiftAmt aAmt = aSepaRemitt.Amount;
      decimal nAmount = aAmt.Value;
      SwiftDate aScheduledDate = aSepaRemitt.ScheduleDate;
      string sIBAN = aSepaRemitt.PayeePayerIBAN;
      string sBIC = aSepaRemitt.PayeePayerBIC;

      // the following code determines the svc class of the order (HKCCS etc) 
      // and defines it's corresponding FinSepaOrder class 
      FinOrder oFinSepaOrder;
      // HKIPZ gives a FinSepaInstPaymt and the postdated submission types give a
      // FinSepaSubmitPostdatedOrder. Every other type gives a plain FinOrder.
      switch(aSegment.Type) {
        case "HKCCS":
        case "HKCCM":
        case "HKCUM":
          oFinSepaOrder = new FinOrder(aSegment, "FinOrder");
          break;
        case "HKIPZ":
          oFinSepaOrder = new FinSepaInstPaymt(aSegment);
          break;
        case "HKCSE":
        case "HKCME":
        case "HKBSE":
        case "HKDSE":
        case "HKDSC":
        case "HKBME":
        case "HKDME":
        case "HKDMC":
          oFinSepaOrder = new FinSepaSubmitPostdatedOrder(aSegment);
          break;
        default:
          oFinSepaOrder = new FinOrder(aSegment, "FinOrder");
          break;
      }

      oFinSepaOrder.OrderAcct = aAcct;
      oFinSepaOrder.OrderAmount = aAmt;
      // A batch order uses challenge class 61 with the transaction count as its parameter, so
      // three TxInf give "3".
      if(m_fIsMultOrderBuilder) {
        oFinSepaOrder.OrderChallengeClass = 61;
        oFinSepaOrder.OrderChallengeParameter = nCount.ToString();
      }
      else {
        // A single order uses class 23 when FinUtil.DigitCount of the counterparty IBAN is below
        // 2, otherwise 22, and the IBAN itself is the parameter.
        oFinSepaOrder.OrderChallengeClass = (FinUtil.DigitCount(sIBAN) < 2) ? 23 : 22;
        oFinSepaOrder.OrderChallengeParameter = sIBAN;
      }
      // The order of the AddOrderVisualizationParameter calls is the parameter order. A null is
      // added where a position has no value.
      switch(aSegment.Type) {
        case "HKCCS":
        case "HKIPZ":
          // Class 9 takes the amount, the counterparty IBAN, the counterparty BIC (null when
          // empty) and the ordering account's IBAN.
          oFinSepaOrder.OrderVisualizationClass = 9;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(sIBAN));
          oFinSepaOrder.AddOrderVisualizationParameter(string.IsNullOrEmpty(sBIC) ? null : new FinDataElement(sBIC));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aAcct.IBAN));
          break;
        case "HKCCM":
          // Class 13 takes the transaction count, the total amount and the ordering account's
          // IBAN.
          oFinSepaOrder.OrderVisualizationClass = 13;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nCount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aAcct.IBAN));
          break;
        case "HKCSE":
          // Class 23 takes the amount, the counterparty IBAN and the scheduled date.
          oFinSepaOrder.OrderVisualizationClass = 23;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(sIBAN));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aScheduledDate));
          break;
        case "HKCME":
          // Class 26 takes the count, the amount, the ordering IBAN, an empty position and then
          // the scheduled date.
          oFinSepaOrder.OrderVisualizationClass = 26;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nCount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aAcct.IBAN));
          oFinSepaOrder.AddOrderVisualizationParameter(null);
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aScheduledDate));
          break;
        case "HKBSE":
        case "HKDSE":
        case "HKDSC":
          // Both business and core single direct debits share class 29, with the amount, the
          // counterparty IBAN and the scheduled date.
          oFinSepaOrder.OrderVisualizationClass = 29;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(sIBAN));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aScheduledDate));
          break;
        case "HKBME":
        case "HKDME":
        case "HKDMC":
          // Class 32 uses the same layout as class 26: count, amount, ordering IBAN, an empty
          // position and the date.
          oFinSepaOrder.OrderVisualizationClass = 32;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nCount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aAcct.IBAN));
          oFinSepaOrder.AddOrderVisualizationParameter(null);
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(aScheduledDate));
          break;
        case "HKCUM":
          // Class 5 takes only the amount and the counterparty IBAN.
          oFinSepaOrder.OrderVisualizationClass = 5;
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(nAmount));
          oFinSepaOrder.AddOrderVisualizationParameter(new FinDataElement(sIBAN));
          break;
        default:
          // A segment type without a case here throws InvalidOperationException, after the order
          // object and its challenge data were already set.
          throw new System.InvalidOperationException();
      }

      return oFinSepaOrder;
    }

		//------------------------------------------------------------------------
	}
}
