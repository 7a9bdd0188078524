using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime;

using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Json;
using Galvira.Swift;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Panel für den Export von Kontoauszügen
  /// </summary>
  /// <description>
  ///  Bietet Funktionen zum Export der Kontoauszüge auf Platte für Weitergabe an Programme o.ä.
  /// </description>
  public sealed class ExportStmtsPanel : BankingPanelImpl
  {
    //
    // === Construction ===
    //

    /// <summary>
    /// Konstruktor
    /// </summary>
    /// <param name="aModel">zugehöriges FinModel</param>
    public ExportStmtsPanel( Model aModel )
      : base( aModel )
    {
      m_aSettings = App.Singleton.Settings;
    }


    //
    // === Public properties ===
    //

    /// <summary>
    /// Button-Text für das Starten des Exports
    /// </summary>
    public override string FormSubmitButtonText => Txt.Get( "ExportStmtsPanel_ExportButton" );


    //
    // === Forms handling ===
    //

    /// <summary>
    /// Erzeugen des Formulars
    /// </summary>
    /// <remarks>
    /// Die vollständige Erzeugung des Formulars, inklusive Validator-Setup
    /// </remarks>
    protected override void OnFormCreate()
    {
      FormTitle = Txt.Get( "ExportStmtsPanel_FormTitle" );
      AddHeader( Txt.Get( "ExportStmtsPanel_Heading" ) );

      string sInfo = Txt.TryGet( "ExportStmtsPanel_InfoText" );
      if( !String.IsNullOrEmpty( sInfo ) )
        AddSmallText( sInfo );

      m_aAcctSelectorComp = AddSelectorComponent( Txt.Get( "ExportStmtsPanel_AcctLabel" ) );
      m_aAcctSelectorComp.Mandatory = true;

      m_aExportUpdateCheckBox = AddCheckBoxComponent( String.Empty, Txt.Get( "ExportStmtsPanel_CheckBoxText" ) );
      m_aExportUpdateCheckBox.CheckedChanged += CheckBoxComp_CheckedChanged;

      m_aFromDateComp = AddDatePickerComponent( Txt.Get( "ExportStmtsPanel_FromLabel" ) );
      m_aToDateComp = AddDatePickerComponent( Txt.Get( "ExportStmtsPanel_ToLabel" ) );
      m_aFileFormatSelectorComp = AddSelectorComponent( Txt.Get( "ExportStmtsPanel_FileFormatLabel" ) );
      m_aFileFormatSelectorComp.Mandatory = true;

      m_aFolderPickerComp = AddFolderPickerComponent( Txt.Get( "ExportStmtsPanel_FolderPickerLabel" ) );
      m_aFolderPickerComp.Mandatory = true;
    }


    /// <summary>
    /// Setzt die Anzeigewerte im Formular
    /// </summary>
    /// <remarks>
    /// Wird aufgerufen, wenn ein Formular aktiviert wird (IFormInteractor.Transition,
    /// Auswahl im Tab-Control, usw.), und wenn sich die Eigenschaft FormObject ändert.
    /// Die Methode konvertiert ein Daten-Objekt (z.B. Business object) in Inhalte
    /// für die Controls des Formulars.
    /// </remarks>
    protected override void OnFormFillIn( object aObject )
    {
      // Only accounts with a statement and an IBAN or account number are offered; groups and
      // "connect all" are always listed. The item whose OID matches the saved choice is
      // preselected, and if none matches, the first item is selected.
      AcctChoice[] _choices = ModelSession.Singleton.GetChoices();
      List<FormSelectorItem> _items = new List<FormSelectorItem>( _choices.Length );
      int nSavedChoiceOID = m_aSettings.GetIntValue( SETTING_ACCTCHOICEOID, 0 );
      int nSelectedItem = 0;

      void __AddChoice( AcctChoice aChoice, string sItemText )
      {
        _items.Add( new FormSelectorItem( aChoice, sItemText, null, null, null, FormSelectorItemFlags.Visible | FormSelectorItemFlags.Selectable ) );

        if( aChoice.OID == nSavedChoiceOID )
          nSelectedItem = _items.Count - 1;
      }

      foreach( var _choice in _choices )
      {
        switch( _choice.ChoiceType )
        {
        case AcctChoiceType.Acct:
        {
          Acct _acct = (Acct) _choice;

          if( _acct.Stmt == null || ( _acct.IBAN == null && _acct.AcctNo == null ) )
            break;

          // Accounts that belong to a group are indented with five spaces so that they read as
          // children of the group entry listed before them.
          string sPrefix = _acct.Group != null ? "     " : String.Empty;
          __AddChoice( _choice, sPrefix + _choice.ListPrimaryText );
        }
        break;

        case AcctChoiceType.Group:
        case AcctChoiceType.ConnectAll:
          __AddChoice( _choice, _choice.ListPrimaryText );
          break;
        }
      }

      m_aAcctSelectorComp.SetItems( _items.ToArray() );
      m_aAcctSelectorComp.SelectedIndex = nSelectedItem;

      // Liste der Belegungsmöglichkeiten für das Export-File einstellen
      _FillFilterSelection();

      // Setting Checked here may fire CheckedChanged, which then shows or hides the date fields to
      // match the saved option.
      m_aExportUpdateCheckBox.Checked = m_aSettings.GetBoolValue( SETTING_NOTYETEXPORTED );

      m_aFromDateComp.Date = m_aSettings.GetDateTimeValue( SETTING_FROMDATE );
      m_aToDateComp.Date = m_aSettings.GetDateTimeValue( SETTING_TODATE );
      m_aFolderPickerComp.FolderPath = m_aSettings.GetValue( SETTING_FOLDER );
    }


    /// <summary>
    /// Prüft, ob das Formular akzeptabel ist
    /// </summary>
    /// <remarks>
    /// Sind beide Datumsfelder aktiv und belegt, darf das Von-Datum nicht nach dem Bis-Datum liegen.
    /// </remarks>
    protected override bool OnFormAcceptable()
    {
      bool fAcceptable = base.OnFormAcceptable();

      // The date order is only checked when both pickers are enabled and set; a value of
      // DateTime.MinValue counts as not set.
      if( m_aFromDateComp.Enabled && m_aFromDateComp.Date > DateTime.MinValue &&
          m_aToDateComp.Enabled && m_aToDateComp.Date > DateTime.MinValue )
        fAcceptable = fAcceptable && m_aFromDateComp.Date <= m_aToDateComp.Date;

      return fAcceptable;
    }


    /// <summary>
    /// Übernimmt die Anzeigewerte aus dem Formular in sein Ziel-Objekt
    /// </summary>
    /// <remarks>
    /// Wird aufgerufen, wenn der Benutzer 'OK' oder 'Apply' sagt, und wenn das Formular
    /// verlassen wird. Die Methode konvertiert die Inhalte der Controls des Formulars
    /// in ein Daten-Objekt (z.B. Business object).
    /// </remarks>
    /// <param name="aObject">Datenobjekt, das aktuell im Formular bearbeitet wird</param>
    protected override void OnFormReadOut( object aObject )
    {
      // Die Eingaben sind in diesem Programmstadium schon überprüft worden
      var _sel = (IFormSelectorItem) m_aAcctSelectorComp.SelectedItem;
      AcctChoice _choice = (AcctChoice) _sel.Object;

      ImportExport _exp = m_aFileFormatSelectorComp.SelectedObject as ImportExport;
      string sFolderPath = m_aFolderPickerComp.FolderPath;

    // Dort, wo wir die Einstellungen merken, darf natürlich nicht mehr was stehen,
      // als das, was zum Dialog im UI führt...
      m_aSettings.SetIntValue( SETTING_ACCTCHOICEOID, _choice.OID );
      m_aSettings.SetValue( SETTING_FILTERNAME, _exp.FilterName );
      m_aSettings.SetBoolValue( SETTING_NOTYETEXPORTED, m_aExportUpdateCheckBox.Checked );
      m_aSettings.SetDateTimeValue( SETTING_FROMDATE, m_aFromDateComp.Date );
      m_aSettings.SetDateTimeValue( SETTING_TODATE, m_aToDateComp.Date );
      m_aSettings.SetValue( SETTING_FOLDER, sFolderPath );

      Acct[] _accts = _choice.GetAccts();

      SwiftDate tFromDate;
      SwiftDate tToDate;
      if( m_aExportUpdateCheckBox.Checked )
      {
        // In the "not yet exported" mode the dates are ignored: the range runs from
        // DateTime.MinValue to today, and the ExportedToBooks filter in _ExportStmt picks the
        // entries.
        tFromDate = new SwiftDate( DateTime.MinValue );
        tToDate = new SwiftDate( DateTime.Today );
      }
      else
      {
        tFromDate = new SwiftDate( m_aFromDateComp.Date );

        // A to-date before the from-date falls back to today. With an unset to-date of
        // DateTime.MinValue this also yields today, unless the from-date is unset too.
        if( m_aToDateComp.Date >= m_aFromDateComp.Date )
          tToDate = new SwiftDate( m_aToDateComp.Date );
        else
          tToDate = new SwiftDate( DateTime.Today );
      }

      //
      // Export durchführen
      //
      int nSucceededCount = 0;
      int nEmptyCount = 0;
      int nFailedCount = 0;
      foreach( var _acct in _accts )
      {
        // This is the same filter as in OnFormFillIn. A group or "connect all" choice may return
        // accounts that have no statement or identifier, and those are skipped without being
        // counted.
        if( _acct.Stmt == null || ( _acct.IBAN == null && _acct.AcctNo == null ) )
          continue;

        //
        // Export pro Konto
        //
        int nExportedCount = _ExportStmt( _acct, _exp, tFromDate, tToDate, sFolderPath );

        // _ExportStmt returns -1 on a failed write, 0 when no entries matched and no file is
        // written, and otherwise the number of entries exported.
        if( nExportedCount < 0 )
          nFailedCount++;
        else if( nExportedCount == 0 )
          nEmptyCount++;
        else
          nSucceededCount++;
      }

      string sMessage;
      // The message is built as one line for successes, then optional lines for empty and failed
      // accounts. Example: 2 succeeded, 1 empty, 0 failed gives the "Succeeded" text with the
      // count 2 plus one "EmptyOne" line.
      if( nSucceededCount == 0 )
        sMessage = Txt.Get( "ExportStmtsPanel_ExportsSucceededNone" );
      else if( nSucceededCount == 1 )
        sMessage = Txt.Format( "ExportStmtsPanel_ExportsSucceededOne", sFolderPath );
      else
        sMessage = Txt.Format( "ExportStmtsPanel_ExportsSucceeded", nSucceededCount, sFolderPath );

      if( nEmptyCount == 1 )
        sMessage += ( Environment.NewLine + Txt.Get( "ExportStmtsPanel_ExportsEmptyOne" ) );
      else if( nEmptyCount > 1 )
        sMessage += ( Environment.NewLine + Txt.Format( "ExportStmtsPanel_ExportsEmpty", nEmptyCount ) );

      if( nFailedCount == 1 )
        sMessage += ( Environment.NewLine + Txt.Get( "ExportStmtsPanel_ExportsFailedOne" ) );
      else if( nFailedCount > 1 )
        sMessage += ( Environment.NewLine + Txt.Format( "ExportStmtsPanel_ExportsFailed", nFailedCount ) );

      ShowInfo( FormTitle, sMessage, null );
    }


    /// <summary>
    /// Exports the booked, dated entries of one account into one file. Entries are marked
    /// ExportedToBooks only after the file write reports success, so after a failure the same
    /// entries are picked up again by the next "not yet exported" run.
    /// </summary>
    private int _ExportStmt( Acct aAcct, ImportExport aExport, SwiftDate tFromDate, SwiftDate tToDate, string sFolderPath )
    {
      string sFileName = _BuildFileName( aAcct, aExport );
      string sPath = Path.Combine( sFolderPath, sFileName );

      // The flag is read from the checkbox once per account, and the filter lambda captures it.
      bool fExportUpdate = m_aExportUpdateCheckBox.Checked;
      List<AcctStmtEntry> _entries = new List<AcctStmtEntry>();
      // Only booked entries with an entry date pass. In update mode, entries already marked
      // ExportedToBooks are left out as well.
      SwiftBalance aInitialBalance = aAcct.Stmt.Export( tFromDate, tToDate, false, _entries );
      _entries.RemoveAll( aEntry => !( aEntry.BookingStatus == AcctStmtEntryStatus.Booked &&
                                       !aEntry.EntryDate.IsNull &&
                                       ( !fExportUpdate || !aEntry.ExportedToBooks ) ) );
      int nCount = _entries.Count;

      if( nCount > 0 )
      {
        ImportExportResult aResult = aExport.ExportStmt( sPath, aAcct, aInitialBalance, _entries );

        if( aResult.IsSuccess )
        {
          // The flags are set inside BeginUpdate/EndUpdate so that the statement sees the marking
          // as one batch of changes.
          aAcct.Stmt.BeginUpdate();
          foreach( var aEntry in _entries )
            aEntry.ExportedToBooks = true;
          aAcct.Stmt.EndUpdate();
        }
        else
        {
          nCount = -1;
        }
      }

      return nCount;
    }


    /// <summary>
    /// Builds the list of export formats and preselects the one whose FilterName matches the saved
    /// setting. If nothing matches, the first format (SUPA) is selected.
    /// </summary>
    private void _FillFilterSelection()
    {
      // Setting über letzten Dialog holen
      string sFilterName = m_aSettings.GetValue( SETTING_FILTERNAME );

      // Without a saved setting, the name of the format currently selected is used instead. That
      // value comes from ToString, while the comparison below uses FilterName.
      if( sFilterName == null )
      {
        // Wenn keine Settings vorhanden ist, die aktuelle Auswahl übernehmen
        ImportExport _exp = (ImportExport) m_aFileFormatSelectorComp.SelectedObject;
        if( _exp != null )
          sFilterName = _exp.ToString();
      }

      List<ImportExport> objs = new List<ImportExport>();

      // The order of this list sets the default: index 0 is used when no name matches.
      objs.Add( new ImportExportSupa() );
      objs.Add( new ImportExportSupa( true ) );
      objs.Add( new ImportExportJson() );
      objs.Add( new ImportExportCAMT( ImportExportCAMT.FilterProvision.Getrennte_Buchungsposten_Abschlussnachricht ) );
      objs.Add( new ImportExportCAMT( ImportExportCAMT.FilterProvision.Saemtliche_Buchungsposten_Einzelnachricht ) );
      objs.Add( new ImportExportMT940() );

      m_aFileFormatSelectorComp.SetObjects( objs.ToArray() );

      int nFormatIndex = 0;
      for( int i = 0; i < objs.Count; i++ )
      {
        // mit der Assumtion, daß die Labelnamen in den entsprechenden
        // Exportprovidern einmalig sind vergleichen
        if( objs[ i ].FilterName == sFilterName )
        {
          nFormatIndex = i;
          break;
        }
      }
      m_aFileFormatSelectorComp.SelectedIndex = nFormatIndex;
    }


    /// <summary>
    /// Event CheckedChanged bei Umschalten der Checkbox Export nur Neue Umsätze
    /// </summary>
    private void CheckBoxComp_CheckedChanged( object sender, EventArgs e )
    {
      // The date fields are only hidden here, not disabled, so OnFormAcceptable still checks their
      // order while they are out of sight.
      if( m_aExportUpdateCheckBox.Checked )
      {
        m_aFromDateComp.Visible = false;
        m_aToDateComp.Visible = false;
      }
      else
      {
        m_aFromDateComp.Visible = true;
        m_aToDateComp.Visible = true;
      }
    }


    /// <summary>
    /// Generieren File-Namen für Export-Ergebnis
    /// </summary>
    /// <param name="aAcct">Account</param>
    /// <param name="aExport">Exportformat</param>
    /// <returns>String für Exportfilenamen</returns>
    private static string _BuildFileName( Acct aAcct, ImportExport aExport )
    {
      string sFileName = null;
      string sExtension = null;
      string sDateString = null;
      string sOperator = null;
      string sIdentifyer = String.Empty;
      string sCurrency = null;
      string sTimeString = null;

      // Datum und Uhrzeit vorbereiten
      sDateString = DateTime.Today.ToString( "yyyy-MM-dd" );
      sTimeString = DateTime.Now.ToString( "HHmmss" );

      // Maps the display name of the format to a short tag for the file name, for example "CAMT
      // 052 XML" to C52. Any display name not listed here gets CCC.
      switch( aExport.ToString() )
      {
      case "Galvira SUPA":
        sOperator = "SUPA";
        break;

      case "Galvira JSON":
        sOperator = "JSON";
        break;

      case "CAMT 052 XML":
        sOperator = "C52";
        break;

      case "Swift MT-940 STA":
        sOperator = "STA";
        break;

      default:
        sOperator = "CCC";
        break;
      }

      // Accountkennung
      if( aAcct.IBAN != null )
        sIdentifyer = aAcct.IBAN;
      else if( aAcct.AcctNo != null )
      {
        if( aAcct.BankCode != null )
          sIdentifyer = aAcct.BankCode + ".";
        sIdentifyer += aAcct.AcctNo;
      }
      else if( aAcct.BIC11 != null )
        sIdentifyer = aAcct.BIC11;

      // Währung
      sCurrency = String.IsNullOrEmpty( aAcct.CurrencyCode ) ? "EUR" : aAcct.CurrencyCode;

      // Dateiextension
      sExtension = "." + aExport.FilterSuffix;

      // und den Dateinamen mit dem Format 2018-05-20_SUPA_63010000.12345_EUR_112012.supa
      sFileName = sDateString + "_" + sOperator + "_" + sIdentifyer + "_" + sCurrency + "_" + sTimeString + sExtension;

      return sFileName;
    }


    #region --- Fields ---

    private AppSettings m_aSettings;
    private FormSelectorComponent m_aAcctSelectorComp;            // für Auswahl des Kontos
    private FormDateComponent m_aFromDateComp;                    // datevon für den Auszug
    private FormDateComponent m_aToDateComp;                      // dateto für den Auszug
    private FormSelectorComponent m_aFileFormatSelectorComp;      // für Auswahl des Exportformats
    private FormFolderPickerComponent m_aFolderPickerComp;        // für die Pfadwahl
    private FormCheckBoxComponent m_aExportUpdateCheckBox;        // für die Option: Nur neuen Auszug 
    const string SETTING_ACCTCHOICEOID = "ExportStmtsPanel_AcctChoice";
    private const string SETTING_FILTERNAME = "ExportStmtsPanel_FilterName";
    private const string SETTING_NOTYETEXPORTED = "ExportStmtsPanel_NotYetExported";
    private const string SETTING_FROMDATE = "ExportStmtsPanel_FromDate";
    private const string SETTING_TODATE = "ExportStmtsPanel_ToDate";
    private const string SETTING_FOLDER = "ExportStmtsPanel_Folder";
    #endregion --- Fields ---

  }
}
