/*
 * Turns the result Intent of GrabActivity into a PaymtGrab. OnCreateStartIntent supplies the
 * Intent that launches the activity. OnContinueGrab later receives the activity's result and, when
 * an Intent came back, reads the payee name, IBAN, amount and two optional reference strings from
 * its extras. The reference strings become the lines of the payment purpose.
 */
using Android.App;
using Android.Content;

using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.BotBanking.Vision
{
    /// <summary>
    /// PaymtGrabber to obtain remittance data (IBAN, name, perhaps amount)
    /// from a photo using on-device OCR (text recognition).
    /// </summary>
    public class PhotoRemittGrabber : GrabPaymt
    {
        #region GrabPaymt

        /// <summary>
        /// Return an Intent that will be used to launch our grabber Activity.
        /// </summary>
        protected override Intent OnCreateStartIntent(Activity aParentActivity)
        {
            Intent aStartIntent = new Intent(aParentActivity, typeof(GrabActivity));
            return aStartIntent;
        }

        /// <summary>
        /// Called when our grabber Activity completes, to handle its result.
        /// </summary>
        protected override PaymtGrabResult OnContinueGrab(Result nResultCode, Intent aResultIntent)
        {
            // The result code is not inspected; only whether an Intent came back decides between
            // Cancelled and a parsed grab.
            PaymtGrabResult tGrabberResult = PaymtGrabResult.Cancelled;

            if (aResultIntent != null)
            {
                tGrabberResult = _ProcessGrabResultIntent(aResultIntent);
            }

            return tGrabberResult;
        }

        private static PaymtGrabResult _ProcessGrabResultIntent(Intent aResultIntent)
        {
            PaymtGrab tPaymtGrab = new PaymtGrab(PaymtGrabSource.PhotoRemitt);
            SwiftTextLines aTextLinesPaymtPurpose = new SwiftTextLines();
            string sStringExtra;
            decimal dAmount;

            sStringExtra = aResultIntent.GetStringExtra("INTENT_EXTRA_PAYEENAME");
            tPaymtGrab.Name = sStringExtra;

            sStringExtra = aResultIntent.GetStringExtra("INTENT_EXTRA_PAYEEIBAN");
            tPaymtGrab.IBAN = sStringExtra;

            // The amount travels as an integer scaled by 100, so 1234 becomes 12.34, and a missing
            // extra gives an amount of 0.
            int nIntValue = aResultIntent.GetIntExtra("INTENT_EXTRA_AMOUNT", 0);
            dAmount = (decimal)nIntValue / 100m;
            tPaymtGrab.Amount = dAmount;

            // The invoice number goes first and the client number second; an empty or missing
            // value adds no line, so the purpose ends up with zero, one or two lines.
            sStringExtra = aResultIntent.GetStringExtra("INTENT_EXTRA_INVOICENUMBER");
            if (!string.IsNullOrEmpty(sStringExtra))
            {
                aTextLinesPaymtPurpose.AddLine(sStringExtra);
            }

            sStringExtra = aResultIntent.GetStringExtra("INTENT_EXTRA_CLIENTNUMBER");
            if (!string.IsNullOrEmpty(sStringExtra))
            {
                aTextLinesPaymtPurpose.AddLine(sStringExtra);
            }

            tPaymtGrab.PaymtPurpose = aTextLinesPaymtPurpose;

            PaymtGrabResult tGrabberResult = new PaymtGrabResult(tPaymtGrab);
            return tGrabberResult;
        }

        #endregion
    }
}
