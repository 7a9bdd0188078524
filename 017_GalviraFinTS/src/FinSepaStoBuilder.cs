/*
 * Turns a FinSepaSto into a FinTS standing-order order in three steps. Build normalises the SEPA
 * document. BuildSepaStoSegment writes the schedule into the segment from BuildSepaSegment.
 * _BuildSepaStoOrder wraps the segment in an order object and fills its challenge and
 * visualization data. Subclasses pick the segment type through Init and say through
 * ScheduledDateSupported whether a schedule date is sent.
 */
using System;
using Galvira.Crypto;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public abstract class FinSepaStoBuilder : FinSepaOrderBuilder
    {
        protected FinSepaStoBuilder(FinContact aContact) :
                    base(aContact, SepaMessageType.CreditTransfer, false)
        {
        }

        protected abstract bool ScheduledDateSupported { get; }

        /// <summary>
        /// Wraps the account and document in a new FinSepaSto, whose constructor checks the
        /// document, attaches the details and delegates to the other overload.
        /// </summary>
        public FinOrder Build(FinAcct aOrderAcct, SepaDocument aSepaDoc, FinStoDetails aDetails)
        {
            if (aOrderAcct == null || aSepaDoc == null || aDetails == null)
                throw new ArgumentNullException();
            FinSepaSto aSepaSto = new FinSepaSto(aOrderAcct, aSepaDoc);
            aSepaSto.Details = aDetails;
            return Build(aSepaSto);
        }

        /// <summary>
        /// Changes the caller's document in place. The first payment information gets a fixed
        /// constant execution date, and single-order builders force batch booking off. The two
        /// casts throw InvalidCastException for anything but a credit transfer initiation.
        /// </summary>
        public FinOrder Build(FinSepaSto aSepaSto)
        {
            if (aSepaSto == null)
                throw new ArgumentNullException();
            // Reading this property may parse the stored buffer first; it is null when the order
            // holds neither form.
            SepaDocument aSepaDoc = aSepaSto.SepaDocument;
            SepaCreditTransferPaymentInitiation aCT_PmtInit = (SepaCreditTransferPaymentInitiation)aSepaDoc.Message;
            SepaCreditTransferPaymentInformation aCT_PmtInf = (SepaCreditTransferPaymentInformation)aCT_PmtInit.PaymentInformations[0];

            DateTime tReqdExecDt = new DateTime(1999, 1, 1);
            aCT_PmtInf.RequestedExecutionDate = tReqdExecDt;
            
            // Ensure no batch order
            if (!IsMultipleOrderBuilder)
                aCT_PmtInf.BatchBooking = SepaTriState.No;

            FinSegment aOrderSegment = BuildSepaStoSegment(aSepaSto);
            return _BuildSepaStoOrder(aOrderSegment, aSepaSto);
        }

        /// <summary>
        /// HKCDL and HKCDN use elements 5 and 6 for the schedule date and the order ID, so their
        /// schedule details start at element 7; every other type writes them at element 5. Example
        /// for HKCDE: first execution date at 5:1, time unit at 5:2, period length at 5:3,
        /// execution day at 5:4 and, if set, the last date at 5:5.
        /// </summary>
        protected FinSegment BuildSepaStoSegment(FinSepaSto aSepaSto)
        {
            FinSegment aSepaSegment = BuildSepaSegment(aSepaSto);

            int nStoDetailPos;
            String sSegType = aSepaSegment.Type;
            if (sSegType == "HKCDL" || sSegType == "HKCDN") {
                if (ScheduledDateSupported) {
                    // Written only when the builder supports it and a date is set; otherwise
                    // element 5 stays untouched.
                    if (!aSepaSto.ScheduleDate.IsNull) {
                        aSepaSegment.SetDateElement(5, 1, aSepaSto.ScheduleDate);
                    }
                }
                if (aSepaSto.OrderID != null)
                    aSepaSegment.SetStringElement(6, 1, aSepaSto.OrderID);
                nStoDetailPos = 7;
            } else {
                nStoDetailPos = 5;
            }
            
            FinStoDetails aStoDetails = aSepaSto.Details;
            // Only reachable through Build(FinSepaSto); the other overload already rejects null
            // details.
            if (aStoDetails == null)
                throw new ArgumentException();
            aSepaSegment.SetDateElement(nStoDetailPos, 1, aStoDetails.ExecuteFirstTimeOn);
            // The time unit enum value is written as a one-character string.
            aSepaSegment.SetStringElement(nStoDetailPos, 2, ((char)aStoDetails.TimeUnit).ToString());
            aSepaSegment.SetIntegerElement(nStoDetailPos, 3, aStoDetails.PeriodLen);
            aSepaSegment.SetIntegerElement(nStoDetailPos, 4, aStoDetails.ExecDay);
            if (!aStoDetails.LastScheduledDate.IsNull) {
                aSepaSegment.SetDateElement(nStoDetailPos, 5, aStoDetails.LastScheduledDate);
            }

            return aSepaSegment;
        }

        /// <summary>
        /// HKCDE and HKCDN get their specific order classes; any other type, HKCDL included,
        /// becomes a plain FinOrder.
        /// </summary>
        private FinOrder _BuildSepaStoOrder(FinSegment aSegment, FinSepaSto aSepaSto)
        {
            // Determine the proper order description from which segment type we use
            String sPayeePayerIBAN = aSepaSto.PayeePayerIBAN;
            FinOrder aOrder = null;
            switch (aSegment.Type)
            {
                case "HKCDE":
                    aOrder = new FinSepaSetupSto(aSegment);
                    break;
                case "HKCDN":
                    aOrder = new FinSepaModifySto(aSegment);
                    break;
                default:
                    aOrder = new FinOrder(aSegment, "FinOrder");
                    break;
            }
            aOrder.OrderAcct = aSepaSto.OrderingCustAcct;
            aOrder.OrderAmount = aSepaSto.Amount;
            // Challenge class 23 when FinUtil.DigitCount finds fewer than two digits in the
            // counterparty IBAN, 22 otherwise. The IBAN also serves as the challenge parameter.
            aOrder.OrderChallengeClass = (FinUtil.DigitCount(sPayeePayerIBAN) < 2) ? 23 : 22;
            aOrder.OrderChallengeParameter = sPayeePayerIBAN;

            // Visualization parameters are positional, and the null entries keep slots empty so
            // later values land in the right place. HKCDE sends amount and counterparty IBAN under
            // class 35. HKCDL sends six slots under 40, HKCDN four slots under 43. Other types get
            // no visualization data.
            switch (aSegment.Type)
            {
                case "HKCDE":
                    aOrder.OrderVisualizationClass = 35;
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(aSepaSto.Amount.Value));
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(sPayeePayerIBAN));
                    break;
                case "HKCDL":
                    aOrder.OrderVisualizationClass = 40;
                    aOrder.AddOrderVisualizationParameter(null);
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(aSepaSto.OrderID));
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(aSepaSto.Amount.Value));
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(aSepaSto.OrderingCustAcct.IBAN));
                    aOrder.AddOrderVisualizationParameter(null);
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(sPayeePayerIBAN));
                    break;
                case "HKCDN":
                    aOrder.OrderVisualizationClass = 43;
                    aOrder.AddOrderVisualizationParameter(null);
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(aSepaSto.Amount.Value));
                    aOrder.AddOrderVisualizationParameter(null);
                    aOrder.AddOrderVisualizationParameter(new FinDataElement(sPayeePayerIBAN));
                    break;
            }

            return aOrder;
        }
    }
}
