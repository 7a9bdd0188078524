/*
 * Event data for IbanHelperSelection, carrying the IbanHelperObject picked in the IBAN helper.
 */
using System;

namespace Galvira.BankingForms {
    public class IbanHelperEventArgs : EventArgs {
        private IbanHelperObject m_aIbanHelperObject;

        public IbanHelperObject IbanHelperObject {
            get {
                return m_aIbanHelperObject;
            }
        }

        public IbanHelperEventArgs( IbanHelperObject aIbanHelperObject ) {
            m_aIbanHelperObject = aIbanHelperObject;
        }
    }
}
