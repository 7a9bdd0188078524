/*
 * Holds the account number, bank code, bank name, BIC and IBAN exchanged between an IBAN field and
 * the IBAN helper panel.
 */
using System;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms {
    public class IbanHelperObject {
        public String AcctNo;
        public String BankCode;
        public String BankName;
        public String BIC;
        public String IBAN;

        public IbanHelperObject() {
            // Intentionally left blank
        }

        public IbanHelperObject( String sIBAN ) {
            sIBAN = SepaIBAN.Capture( sIBAN );
            IBAN = sIBAN;
            // Account number and bank code are split out only for valid German IBANs; any other
            // input keeps just the captured IBAN.
            if( SepaIBAN.IsValid( sIBAN ) && SepaIBAN.GetCountryCode( sIBAN ) == "DE" ) {
                AcctNo = SepaGermanIBAN.GetAcctNo( sIBAN );
                BankCode = SepaGermanIBAN.GetBankCode( sIBAN );
            }
        }

        public IbanHelperObject( String sAcctNo, String sBankCode ) {
            AcctNo = Model.Squeeze( sAcctNo );
            BankCode = Model.Squeeze( sBankCode );
        }

        public String CountryCode {
            get {
                // The BIC's country is preferred; the IBAN's is used when the BIC gives null.
                return SepaBIC.GetCountryCode( BIC ) ?? SepaIBAN.GetCountryCode( IBAN );
            }
        }
    }
}
