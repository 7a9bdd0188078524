/*
 * Base text component for IBAN entry that normalises, formats and validates what the user types.
 * TrimText and FormatText send text through SepaIBAN.Capture, and formatting falls back to the
 * captured text when SepaIBAN.Format gives null. TextInput keeps the cursor on the same character
 * after formatting inserts separators. Validate adds IBAN checks after the base checks, tightened
 * by OnlySEPA. IBAN helper selections either fill the field and raise IbanHelperSelection, or just
 * set Text when nobody listens.
 */
using System;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms {
    //=======================================================================
    public abstract class IbanComponent : FormTextBaseComponent {
        private bool m_fOnlySEPA;
        private bool m_fHasIbanHelper = true;
        //===================================================================
        public event EventHandler OnlySEPAChanged;
        public event EventHandler HasIbanHelperChanged;
        public event EventHandler<IbanHelperEventArgs> IbanHelperSelection;
        //===================================================================
        protected IbanComponent( FormPanelImpl aParentFormPanel ) :
            base( aParentFormPanel ) {
        }
        //===================================================================
        public bool OnlySEPA {
            get {
                return m_fOnlySEPA;
            }
            set {
                if( value != m_fOnlySEPA ) {
                    m_fOnlySEPA = value;
                    OnOnlySEPAChanged( EventArgs.Empty );
                    // Validate's outcome depends on OnlySEPA, so the form's components are
                    // revalidated after a change.
                    Form.FormRevalidateComponents();
                }
            }
        }
        //===================================================================
        public bool HasIbanHelper {
            get {
                return m_fHasIbanHelper;
            }
            // Defaults to true. A change raises HasIbanHelperChanged but, unlike OnlySEPA, does
            // not revalidate the form.
            set {
                if( value != m_fHasIbanHelper ) {
                    m_fHasIbanHelper = value;
                    OnHasIbanHelperChanged( EventArgs.Empty );
                }
            }
        }
        //===================================================================
        public override String TrimText( String sText ) {
            return SepaIBAN.Capture( sText );
        }
        //===================================================================
        public override String FormatText( String sText ) {
            return FormatIBAN( SepaIBAN.Capture( sText ) );
        }
        //===================================================================
        public override String TextInput( String sText, ref int nCursorPosition ) {
            //---------------------------------------------------------------
            int nOffset = 0;
            int n = 0;
            // Counts the characters before the cursor that ConvertChar keeps, digits and letters,
            // since other characters do not survive formatting.
            while( n < nCursorPosition ) {
                if( ConvertChar( sText[n] ) != '\0' ) {
                    nOffset++;
                }
                n++;
            }
            // Adds one position for each finished group of four, matching blocks of four separated
            // by single characters. Six kept characters give 6 + 5/4 = 7. Four give 4 + 3/4 = 4,
            // just after the block. Zero give 0, because -1/4 truncates to 0.
            nOffset += (nOffset - 1)/4;
            //---------------------------------------------------------------
            String sFormattedText = base.TextInput( sText, ref nCursorPosition );
            // Clamped so the cursor never passes the end of the formatted text.
            if( nOffset > sFormattedText.Length ) {
                nOffset = sFormattedText.Length;
            }
            nCursorPosition = nOffset;
            return sFormattedText;
        }
        //===================================================================
        public override bool Validate() {
            //---------------------------------------------------------------
            if( !base.Validate() ) {
                return false;
            }
            //---------------------------------------------------------------
            String sText = Text;
            // Empty text skips every IBAN check below and passes here unless base.Validate already
            // failed.
            if( !String.IsNullOrEmpty( sText ) && !SepaIBAN.IsValid( sText ) ) {
                ErrorText = Txt.Get( "IbanComponent_InvalidIBAN" );
                return false;
            }
            if( OnlySEPA && !String.IsNullOrEmpty( sText ) ) {
                // A country code without a SEPA spec fails; otherwise the text length must equal
                // the spec's length.
                SepaIBANSpec aSpec = SepaIBANSpec.Find( SepaIBAN.GetCountryCode( sText ) );
                if( aSpec == null ) {
                    ErrorText = Txt.Get( "IbanComponent_InvalidCountryCode" );
                    return false;
                } else if( sText.Length != aSpec.Length ) {
                    ErrorText = Txt.Get( "IbanComponent_InvalidLength" );
                    return false;
                }
            }
            //---------------------------------------------------------------
            return true;
        }
        //===================================================================
        protected String FormatIBAN( String sText ) {
            String sFormattedIBAN = SepaIBAN.Format( sText );
            if( sFormattedIBAN == null ) {
                sFormattedIBAN = sText;
            }
            return sFormattedIBAN;
        }
        //===================================================================
        protected static char ConvertChar( char ch ) {
            // Digits and uppercase letters pass unchanged, and lowercase letters are shifted to
            // uppercase, so 'b' becomes 'B'. Anything else maps to '\0', which TextInput treats as
            // a dropped character.
            if( ch >= '0' && ch <= '9' || ch >= 'A' && ch <= 'Z' ) {
                return ch;
            } else if( ch >= 'a' && ch <= 'z' ) {
                return (char)(ch - 'a' + 'A');
            } else {
                return '\0';
            }
        }
        //===================================================================
        protected void SelectionFromIbanHelper( IbanHelperObject aIbanHelperObject ) {
            // With a subscriber, the formatted IBAN is set through SetInput and the event is
            // raised. Without one, Text is assigned directly and no event fires.
            if( IbanHelperSelection != null ) {
                SetInput( FormatIBAN( aIbanHelperObject.IBAN ) );
                OnIbanHelperSelection( new IbanHelperEventArgs( aIbanHelperObject ) );
            } else {
                Text = aIbanHelperObject.IBAN;
            }
        }
        //===================================================================
        protected virtual void OnOnlySEPAChanged( EventArgs e ) {
            if( OnlySEPAChanged != null ) {
                OnlySEPAChanged( this, e );
            }
        }

        //===================================================================
        protected virtual void OnHasIbanHelperChanged( EventArgs e ) {
            if( HasIbanHelperChanged != null ) {
                HasIbanHelperChanged( this, e );
            }
        }

        //===================================================================
        protected virtual void OnIbanHelperSelection( IbanHelperEventArgs e ) {
            if( IbanHelperSelection != null ) {
                IbanHelperSelection( this, e );
            }
        }
    }
}
