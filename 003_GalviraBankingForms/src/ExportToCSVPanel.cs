/*
 * Exports a list of model objects, passed in as the form object, to a CSV file through the table
 * layout given to the constructor. Filling in the form shows the row count, restores the
 * only-visible-columns choice from the app settings and suggests a file name. The export button
 * follows the form's acceptability, validates again on click and hands _Export to the file-save
 * component, which calls it with the chosen path. OnFormCreate must run before OnFormFillIn and
 * the handlers, because they use the components it creates.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  public class ExportToCSVPanel : BankingPanelImpl
  {
    //
    // === Construction ===
    //

    /// <summary>Konstruktor</summary>
    public ExportToCSVPanel( Model aModel, TableLayout aLayout )
      : base( aModel )
    {
      m_aLayout = aLayout;
      m_aSettings = App.Singleton.Settings;
    }


    //
    // === Forms handling ===
    //

    /// <summary>Erzeugen des Formulars</summary>
    /// <remarks>
    ///  Die vollständige Erzeugung des Formulars.
    /// </remarks>
    protected override void OnFormCreate()
    {
      FormTitle = Txt.Get( "ExportToCSVPanel_Title" );
      AddHeader( Txt.Get( "ExportToCSVPanel_Title" ) );
      AddSmallText( Txt.Get( "ExportToCSVPanel_AdHocInfo" ) );
      AddSmallText( Txt.Get( "ExportToCSVPanel_RowCountInfo" ) );
      m_aRowCountInfo = AddStaticComponent( null, String.Empty );
      AddSmallText( Txt.Get( "ExportToCSVPanel_OnlyVisibleColumnsInfo" ) );
      // The settings key also serves as the text key for the checkbox label.
      m_aExportOnlyVisibleColsCheckBox = AddCheckBoxComponent( null, Txt.Get( SETTING_ONLYVISIBLE ) );
      m_aExportOnlyVisibleColsCheckBox.CheckedChanged += ExportOnlyVisibleColsCheckBox_CheckedChanged;
      m_aFileSaveComp = AddFileSaveComponent( Txt.Get( "ExportToCSVPanel_FileNameLabel" ) );
      m_aFileSaveComp.Mandatory = true;
      m_aExportButton = AddActionButtonComponent();
      m_aExportButton.Style = AppThemeMessageStyle.Affirmative;
      m_aExportButton.IconName = "ic_bullet";
      m_aExportButton.PrimaryText = Txt.Get( "ExportToCSVPanel_ExportButton" );
      // Sets the starting state only; OnFormAcceptableChanged keeps the button in step afterwards.
      m_aExportButton.Enabled = FormAcceptable;
      m_aExportButton.Click += ExportButton_Click;
      AddSmallText( Txt.Get( "ExportToCSVPanel_ToolsInfo" ) );
    }


    /// <summary>Setzt die Anzeigewerte im Formular</summary>
    /// <remarks>
    ///  Wird aufgerufen, wenn ein Formular aktiviert wird (IFormInteractor.Transition,
    ///  Auswahl im Tab-Control, usw.), und wenn sich die Eigenschaft FormObject ändert.
    ///  Die Methode konvertiert ein Daten-Objekt (z.B. Business object) in Inhalte der
    ///  Controls des Formulars.
    /// </remarks>
    protected override void OnFormFillIn( object aObject )
    {
      // aObject must be a ModelObjectList, or the cast throws. A count of one gets the singular
      // text; any other count, zero included, gets the formatted plural text.
      ModelObjectList aList = (ModelObjectList)aObject;
      if( aList.Count == 1 )
      {
        m_aRowCountInfo.Text = Txt.Get( "ExportToCSVPanel_OneRowSelected" );
      }
      else
      {
        m_aRowCountInfo.Text = Txt.Format( "ExportToCSVPanel_ManyRowsSelected", aList.Count );
      }
      // The second argument, true, is used when no value has been stored yet.
      m_aExportOnlyVisibleColsCheckBox.Checked = m_aSettings.GetBoolValue( SETTING_ONLYVISIBLE, true );
      m_aFileSaveComp.Text = _SuggestedFileName( m_aLayout.ViewID );
      m_aFileSaveComp.DefaultFileNameExtension = "csv";
    }


    /// <summary>
    /// Schaltet den Export-Button entsprechend der Akzeptanz des Formulars
    /// </summary>
    protected override void OnFormAcceptableChanged( EventArgs e )
    {
      m_aExportButton.Enabled = FormAcceptable;
      base.OnFormAcceptableChanged( e );
    }

    #region --- Event Handler ---

    private void ExportOnlyVisibleColsCheckBox_CheckedChanged( object sender, EventArgs e )
    {
      // Stored on every toggle rather than at export, so the choice is remembered even if no file
      // is written.
      m_aSettings.SetBoolValue( SETTING_ONLYVISIBLE, m_aExportOnlyVisibleColsCheckBox.Checked );
    }


    private void ExportButton_Click( object sender, EventArgs e )
    {
      FormComponent aBadComp;
      // A null message means every component passed; otherwise the alert is shown and no save
      // dialog opens.
      string sMessage = FormValidate( out aBadComp );

      if( sMessage != null )
      {
        ShowAlert( null, sMessage );
      }
      else
      {
        m_aFileSaveComp.SaveFile( _Export, () => { } );
      }
    }
    #endregion

    #region --- Private Methods ---

    private string _SuggestedFileName( ViewID nViewID )
    {
      string sSuggestion = null;
      // ViewID is a flag set: any bit shared with AllAcctViews, plus a single selected account,
      // names the file after that account. Otherwise the view's display name is used. Either
      // result falls back to the default text when null or empty.
      if( ( nViewID & ViewID.AllAcctViews ) != 0 && ModelSession.Singleton.SingleAcct != null )
      {
        sSuggestion = _MakeValidFileName( ModelSession.Singleton.SingleAcct.AcctName );
      }
      else
      {
        sSuggestion = ViewName.GetViewDisplayName( nViewID );
      }
      if( String.IsNullOrEmpty( sSuggestion ) )
      {
        sSuggestion = Txt.Get( "ExportToCSVPanel_DefaultFileName" );
      }
      return sSuggestion;
    }


    /// <summary>
    /// Returns null for null or blank input so the caller uses its fallback. Otherwise the name is
    /// trimmed and each character from Path.GetInvalidFileNameChars is replaced, keeping the
    /// length; e.g. "  A/B " becomes "A_B".
    /// </summary>
    private static string _MakeValidFileName( string sBasename, char chSubstitute = '_' )
    {
      if( sBasename == null )
        return null;

      sBasename = sBasename.Trim();
      if( sBasename == "" )
        return null;

      StringBuilder aBuilder = new StringBuilder( sBasename.Length );
      char[] invalidChars = Path.GetInvalidFileNameChars();
      for( int i = 0; i < sBasename.Length; i++ )
      {
        char ch = sBasename[ i ];
        if( Array.IndexOf( invalidChars, ch ) >= 0 )
        {
          ch = chSubstitute;
        }
        aBuilder.Append( ch );
      }
      return aBuilder.ToString();
    }


    /// <summary>
    /// Exportieren
    /// </summary>
    /// <param name="sFilePath">Pfad der Zieldatei</param>
    /// <returns>true, wenn der Export erfolgt ist</returns>
    private bool _Export( string sFilePath )
    {
      // Hole einstellung
      bool bExportOnlyVisibleColumns = m_aExportOnlyVisibleColsCheckBox.Checked;
      // FormObject is the list given to OnFormFillIn; the method returns true once CsvExport has
      // returned.
      ModelObjectList aList = (ModelObjectList)FormObject;

      // Export aufrufen
      m_aLayout.CsvExport( sFilePath, bExportOnlyVisibleColumns, aList.ToArray() );

      // Rueckgabe true wenn Export OK
      return true;
    }
    #endregion


    #region --- Fields ---

    private FormStaticComponent m_aRowCountInfo;
    private FormCheckBoxComponent m_aExportOnlyVisibleColsCheckBox;
    private FormFileSaveComponent m_aFileSaveComp;
    private FormActionButtonComponent m_aExportButton;
    private TableLayout m_aLayout;
    private AppSettings m_aSettings;
    private const string SETTING_ONLYVISIBLE = "ExportToCSVPanel_OnlyVisibleColumns";

    #endregion

  }
}
