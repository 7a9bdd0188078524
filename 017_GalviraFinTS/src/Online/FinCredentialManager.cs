using System;

using Galvira.Crypto;

namespace Galvira.FinTS.Online
{
  // Credential Structure
  //
  public class FinCredential
  {
    public FinCredentialFlags Options;
    public string Heading;

    public string Prompt;

    public string InputLabel;
    public string InputValue;
    
    public string SecretLabel;
    public string SecretValue;
    
    public int InputMinLength;
    public int InputMaxLength;
    
    public int SecretMinLength;
    public int SecretMaxLength;

    public string SaveOption;

    // HHDUC parameters
    public string ChallengeHHDUC;
    public string VersionHHDUC;
    public byte[] ChallengeMatrixCode;
  }

  // Credential manager
  //
  // Collects credentials through an optional credential form...
  //
  public class FinCredentialManager
  {
    // Multi-bank juggling support
    //
    // To use stored PINs one MUST assign an app domain string, which is used
    // to name the PIN stored with each contact.
    //
    static string g_sAppDomain;
    /// <summary>
    /// Null when no app password was set; stored PINs are then kept unencrypted.
    /// </summary>
    static CrySimpleCrypt g_aAppCrypt;

    IFinCredentialForm m_aCredentialForm;

    /// <summary>
    /// Milliseconds: 2 * 60 * 1000 = 120000, two minutes.
    /// </summary>
    const int PINCACHETIMEOUT = 2*60*1000;   // 2-minute timeout for PIN cache
    string m_sPinCache;
    int m_nPinAge;
    FinContact m_aPinContact;

    // App-Level Store and Manage PIN
    // 
    //
    public static void SetAppCredentials( string sAppDomain, string sAppPassword )
    {
      g_sAppDomain = sAppDomain;
      if( sAppPassword != null )
      {
        g_aAppCrypt = new CrySimpleCrypt();
        g_aAppCrypt.SetPassword( sAppPassword );
      }
      else
      {
        g_aAppCrypt = null;
      }
    }

    public static void StorePin( FinContact aContact, string sPin )
    {
      // Without an app domain there is no key to store under, so storing is refused instead of
      // silently skipped.
      if( g_sAppDomain == null )
      {
        throw new InvalidOperationException();
      }

      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      // A manager without a form is enough here because storing never prompts.
      FinCredentialManager aCredMgr = new FinCredentialManager(null);
      aCredMgr.SetStoredPin( aContact, sPin );
    }

    public FinCredentialManager( IFinCredentialForm aCredentialForm )
    {
      m_aCredentialForm = aCredentialForm;
    }
    
    
    public virtual string GetPin( FinContact aContact )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      // define a new PIN credential
      FinCredential aCredential = new FinCredential();

      /* A stored PIN is returned right away without prompting the user,
       * which keeps back-end scripting simple; whether to prompt anyway
       * is left to the interface developer.
       */
      string sPin = GetStoredPin( aContact );
      // A stored PIN takes precedence over the cache and is never prompted for.
      if( sPin != null )
      {
        return sPin;
      }

      // if a PIN is cached, check its age...
      if( m_sPinCache != null )
      {
        // The difference of TickCount values stays correct across its wraparound because int
        // subtraction wraps too. The cache only serves the contact it was filled for.
        if( m_aPinContact == aContact &&  ( Environment.TickCount - m_nPinAge < PINCACHETIMEOUT ) )
        {
          // Each hit restarts the timeout, so the PIN stays cached while it keeps being used
          // within two minutes.
          m_nPinAge = Environment.TickCount;    // reset the age
          return m_sPinCache;
        }
        else
        {
          m_sPinCache = null;
        }
      }

      // set media type specific options...
      switch( aContact.SecurityMediaType )
      {
        case FinSecurityMediaType.None:
        {
          aCredential.Heading = "Online-Banking-PIN erforderlich";
          aCredential.Prompt = "Bitte geben Sie die Online-Banking-PIN für den angezeigten Bankzugang ein und klicken Sie auf [OK].";
          aCredential.SecretLabel = "Online-Banking-PIN:";
          break;
        }
        case FinSecurityMediaType.KeyFile:
        {
          aCredential.Heading = "Passwort für Schlüsseldatei";
          aCredential.Prompt = "Bitte geben Sie das Passwort für die Schlüsseldatei ein und klicken Sie auf [OK].";
          aCredential.SecretLabel = "Passwort:";
          break;
        }
        case FinSecurityMediaType.SmartCard:
        {
          aCredential.Heading = "Chipkarten-PIN erforderlich";
          aCredential.Prompt = "Bitte geben Sie die Chipkarten-PIN ein und klicken Sie auf [OK].";
          aCredential.SecretLabel = "Chipkarten-PIN:";
          break;
        }
        case FinSecurityMediaType.Void:
        {
          aCredential.Heading = "Schlüsselpasswort erforderlich";
          aCredential.Prompt = "Bitte geben Sie das Schlüsselpasswort für den angezeigten Bankzugang ein und klicken Sie auf [OK].";
          aCredential.SecretLabel = "Passwort:";
          break;
        }
        default:   // unknown
        {
          aCredential.Heading = "PIN erforderlich";
          aCredential.Prompt = "Bitte geben Sie die PIN für den angezeigten Bankzugang ein und klicken Sie auf [OK].";
          aCredential.SecretLabel = "PIN:";
          break;
        }
      }

      // set up basic attributes for PIN UI 
      aCredential.Options = FinCredentialFlags.Secret | FinCredentialFlags.SecretMask;
      aCredential.SecretMinLength = aContact.PassphraseMinLength;
      aCredential.SecretMaxLength = aContact.PassphraseMaxLength;
      if( aContact.PassphraseNumeric )
      {
        aCredential.Options |= FinCredentialFlags.SecretNumeric;
      }

      // okay, display the input form and collect secret
      if( GetCredential( aContact, aCredential ) )
      {
        sPin = aCredential.SecretValue;
        aCredential.SecretValue = null;   // clear immediately
        m_nPinAge = Environment.TickCount;
        m_sPinCache = sPin;
        m_aPinContact = aContact;
        return sPin;
      }

      return null;
    }

    public virtual string GetTan( FinContact aContact, FinTanProcessParameters aTanProc, FinChallengeInfo aChallengeInfo )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      // define a new TAN credential
      var aCredential = new FinCredential();
      aCredential.SecretLabel = "TAN:";
      aCredential.Options = FinCredentialFlags.Secret;

      if (aTanProc != null && aChallengeInfo != null)
      {
        aCredential.Heading = aTanProc.Name;
        string sPrompt = aChallengeInfo.Challenge;
        // Challenges longer than four characters are shown as they are; shorter ones are treated
        // as a TAN index and wrapped in a sentence.
        if (sPrompt.Length > 4)
        {
          aCredential.Prompt = sPrompt;
        }
        else
        {
          aCredential.Prompt = string.Format("Bitte geben Sie die TAN \"{0}\" ein.", sPrompt);
        }

        // also check Tan process parameters
        aCredential.SecretMaxLength = aTanProc.MaxTanLength;
        // TAN format 1 means numeric input.
        if( aTanProc.TanFormat == 1 )
        {
          aCredential.Options |= FinCredentialFlags.SecretNumeric;
        }

        // and set HHD_UC values
        aCredential.ChallengeMatrixCode = aChallengeInfo.ChallengeMatrixCode;
        aCredential.ChallengeHHDUC = aChallengeInfo.ChallengeHHDUC;
        aCredential.VersionHHDUC = aTanProc.ZkaTanProcVersion;
      }
      else
      {
        aCredential.Heading = "TAN erforderlich";

        // default TAN generator input instructions
        if( aContact.BankCode == "60050101" )
        {
          aCredential.Prompt = "Verwendung des TAN-Generators: Mit Pfeiltaste einschalten. Taste 2drücken. Angezeigte TAN verwenden.";
        }
        else if( aContact.BankCode == "76030080" )
        {
          aCredential.Prompt = "Verwendung des TAN-Generators: Zum Einschalten Pfeiltaste und Schloßsymbol gleichzeitig drücken. Bei Aufträgen mit Empfängerkonto Taste 2 drücken und die letzten sechs Stellen der Empfängerkontonummer eingeben. Bei Aufträgen ohne Empfängerkonto Taste 1 drücken. Angezeigte TAN verwenden.";
        }
        else
        {
          aCredential.Prompt = "Bitte geben Sie eine TAN ein.";
        }
        // check Tan process parameters
        aCredential.Options = FinCredentialFlags.Secret;
        if (aContact.BPD != null)
        {
          aCredential.SecretMaxLength = aContact.BPD.MaxLenTan;
        }
      }

      // okay, display the input form and collect secret
      if( GetCredential( aContact, aCredential ) )
      {
        return aCredential.SecretValue;
      }

      return null;
    }

    public virtual FinAuthenticateResult AuthenticateContact( FinContact aContact )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      FinAuthenticateResult nResult;
      
      // check for key file pseudo security media
      if( aContact.SecurityMediaType == FinSecurityMediaType.KeyFile )
      {
        // A key file contact needs a media ID because it is turned into the file path.
        if( aContact.SecurityMediaID == null || aContact.SecurityMediaID == "" )
        {
          return FinAuthenticateResult.BadSecurityMediaID;
        }

        string sFilePath = FindKeyFile( aContact.SecurityMediaID );
        nResult = aContact.SelectSecurityMedia( sFilePath );
        if( nResult != FinAuthenticateResult.Success )
        {
          return nResult;
        }
      }

      // check for secure chip card...
      else if( aContact.SecurityMediaType == FinSecurityMediaType.SmartCard )
      {
        // prepare to select the card...
        FinCredential aCredential;
        // Repeats until the stored card can be selected or the user cancels; with no stored card
        // ID only cancelling ends it.
        for(;;)
        {       
          // if we have already stored a card ID, try to select that card now
          if( aContact.SecurityMediaID != null )
          {
            nResult = aContact.SelectSecurityMedia();
            if( nResult == FinAuthenticateResult.Success )
            {
              break;
            }
          }

          // set up a credential form to wait for user insert card, and abort, if cancelled...
          aCredential = new FinCredential();
          aCredential.Options = FinCredentialFlags.None;
          aCredential.Heading = "Chipkarte erforderlich";
          aCredential.Prompt = "Bitte legen Sie die Chipkarte für den Bankzugang \"" + aContact.ContactName + "\"ein und klicken Sie dann auf [OK].";
          if( !GetCredential( aContact, aCredential ) )
          {
            aContact.Release();
            return FinAuthenticateResult.Cancelled;
          }
        }
      }

      // secure card authentication...
      nResult = FinAuthenticateResult.AuthenticateSecureNotSupported;

      // but skip Authenticate Secure if we have a PIN already stored...
      if( GetStoredPin( aContact ) == null )
      {
        if( aContact.CanAuthenticateSecure() )
        {
          if (m_aCredentialForm != null)
          {
            m_aCredentialForm.ShowPromptAuthenticateSecure(aContact, "Bitte geben Sie jetzt die PIN am Chipkartenleser ein und schließen Sie die Eingabe mit der Bestätigungstaste am Chipkartenleser ab.");
          }
    
          // Hide is always called after Show with the result, so the form can close its prompt
          // whatever happened.
          nResult = aContact.AuthenticateSecure();

          if (m_aCredentialForm != null)
          {
              m_aCredentialForm.HidePromptAuthenticateSecure(aContact, nResult);
          }

          if( nResult == FinAuthenticateResult.Cancelled )
          {
            // release the card
            aContact.Release();            
            return FinAuthenticateResult.Cancelled;
          }
        }
      }

        // real PIN authentication...
      if( nResult == FinAuthenticateResult.AuthenticateSecureNotSupported )
      {
        // get PIN from credential manager
        string sPin = GetPin( aContact );
        if( sPin != null )
        {
          // authenticate using real pin...
          nResult = aContact.Authenticate( sPin );

          // update or clear secret in any case...
          if( nResult == FinAuthenticateResult.Success )
          {
            // Success refreshes the cache age so the PIN stays usable.
            m_nPinAge = Environment.TickCount;
            ApproveStoredPin( aContact );
          }
          else
          {
            m_sPinCache = null;
            m_aPinContact = null;

            // A wrong PIN clears every stored copy; other failures only drop the cache and leave
            // stored PINs alone.
            if( nResult == FinAuthenticateResult.BadPassphrase ||
                nResult == FinAuthenticateResult.NoPassphrase ||
                nResult == FinAuthenticateResult.WrongPassphrase ||
                nResult == FinAuthenticateResult.WrongPassphraseNoTriesLeft ||
                nResult == FinAuthenticateResult.WrongPassphraseOneTryLeft ||
                nResult == FinAuthenticateResult.WrongPassphraseTwoTriesLeft ||
                nResult == FinAuthenticateResult.WrongPassphraseThreeTriesLeft )
            {
              ClearStoredPin( aContact );
            }
            else
            {
              DisputeStoredPin( aContact );
            }
          }
        }
        else    // cancelled by user
        {
          aContact.Release();
          nResult = FinAuthenticateResult.Cancelled;
        }
      }
      
      // return result of authentication process...
      return nResult;
    }

    public virtual string FindKeyFile( string sSecurityMediaID )
    {
      return sSecurityMediaID;
    }

    public virtual bool GetCredential( FinContact aContact, FinCredential aCredential )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      // With no form, credentials can never be collected and the result is false.
      return m_aCredentialForm != null && ( m_aCredentialForm.GetCredential( aContact, aCredential ) );
    }

    //  Secure PIN Management...
    //   
    public virtual void SetStoredPin( FinContact aContact, string sPin )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      if( g_sAppDomain != null )
      {
        // encrypt the PIN before storing
        if( sPin != null && g_aAppCrypt != null )
        {
          sPin = g_aAppCrypt.Encrypt( sPin );
        }                
 
        // A null PIN writes null, which removes the stored value for this app domain.
        aContact[ g_sAppDomain + "_PIN" ] = sPin;
      }
    }

    public virtual string GetStoredPin( FinContact aContact )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      // first, check contact package for a cached/bundled PIN...
      string sPin = aContact.PIN;
      if( sPin != null )
      {
        return sPin;
      }

      // otherwise, check app store for any app-wide stored PIN...
      if( g_sAppDomain != null )
      {
        sPin = aContact[ g_sAppDomain + "_PIN" ];
        if( sPin != null && g_aAppCrypt != null )
        {
          sPin = g_aAppCrypt.Decrypt( sPin );
        }
      }

      return sPin;
    }

    public virtual void ApproveStoredPin( FinContact aContact )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }
    }

    public virtual void ClearStoredPin( FinContact aContact )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }

      // Clears the cache but not m_aPinContact; the cache alone decides whether a PIN is returned.
      m_sPinCache = null;

      // clear from contact package
      aContact.PIN = null;

      // then, clear from app store...
      if( g_sAppDomain != null )
      {
        aContact[ g_sAppDomain + "_PIN" ] = null;
      }
    }

    public virtual void DisputeStoredPin( FinContact aContact )
    {
      if( aContact == null )
      {
        throw new ArgumentNullException();
      }
      m_sPinCache = null;
    }
  }
}
