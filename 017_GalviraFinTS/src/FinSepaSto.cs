/*
 * SEPA standing order: a remittance plus its schedule details, an optional interruption, and three
 * flags telling whether it may be modified, interrupted or cancelled.
 */
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public class FinSepaSto : FinSepaRemitt
    {
        private FinStoDetails m_aDetails;
        private FinStoInterruption m_aInterruption;
        private bool m_fModifyPossible;
        private bool m_fInterruptPossible;
        private bool m_fCancelPossible;

        public FinSepaSto()
        {
        }

        public FinSepaSto(FinAcct aAcct, SepaDocument aSepaDoc) :
            base(aAcct, aSepaDoc)
        {
        }

        public FinStoDetails Details {
            get { return m_aDetails; }
            set { m_aDetails = value; }
        }

        public FinStoInterruption Interruption {
            get { return m_aInterruption; }
            set { m_aInterruption = value; }
        }

        public bool ModifyPossible {
            get { return m_fModifyPossible; }
            set { m_fModifyPossible = value; }
        }

        public bool InterruptPossible {
            get { return m_fInterruptPossible; }
            set { m_fInterruptPossible = value; }
        }

        public bool CancelPossible {
            get { return m_fCancelPossible; }
            set { m_fCancelPossible = value; }
        }

        /// <summary>
        /// Details are required and must pass their own Validate. An interruption is optional but
        /// is checked when present. Failure is reported as false, never as an exception.
        /// </summary>
        public bool Validate()
        {
            if (m_aDetails == null || !m_aDetails.Validate())
                return false;
            if (m_aInterruption != null && !m_aInterruption.Validate())
                return false;
            return true;
        }
    }
}
