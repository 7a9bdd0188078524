/*
 * Builds a settings panel where the user picks an app language and a default currency, each in its
 * own section. The language section and the language wording of the title only appear when the app
 * manifest lists more than one language. OnFormFillIn loads the stored language and currency into
 * the selectors, and OnFormReadOut writes the selections back to App.Singleton.Settings and
 * ModelRegionInfo. Each selector's ItemSelected event recomputes whether an info line is shown, so
 * it appears only while the chosen value differs from the one currently in effect.
 */
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;
using System;
using System.Globalization;


namespace Galvira.BankingForms
{
    //========================================================================================
    /// <summary>
    /// Panel für Sprachauswahl.
    /// </summary>
    public class SettingsRegionPanel : BankingPanelImpl
    {
        //----------------------------------------------------------------------------
        public SettingsRegionPanel(Model aModel)
            : base(aModel)
        {
            FormIconName = ICONNAME_PREFSREGION;

            string[] vsAppLanguages = App.Singleton.Manifest.AppLanguages;
            // Same test as in OnFormCreate: with a null list or a single language there is nothing
            // to choose, so the title only mentions currency.
            if (vsAppLanguages != null && vsAppLanguages.Length > 1)
            {
                FormTitle = Txt.Get("SettingsRegionPanel_Title");
            }
            else
            {
                FormTitle = Txt.Get("SettingsRegionPanel_TitleCurrency");
            }
        }

        //----------------------------------------------------------------------------
        protected override void OnFormCreate()
        {
            //======================================================
            // Sprachauswahl.
            //======================================================
            string[] vsAppLanguages = App.Singleton.Manifest.AppLanguages;
            // When this branch is skipped, m_aLanguageSelector and m_aLanguageRestartInfo stay
            // null, which is why OnFormFillIn and OnFormReadOut check the selector for null.
            if (vsAppLanguages != null && vsAppLanguages.Length > 1)
            {
                AddHeader(Txt.Get("SettingsRegionPanel_LanguageHeader"));

                AddSmallText(Txt.Get("SettingsRegionPanel_LanguageInfoText"));

                m_aLanguageSelector = AddSelectorComponent(null);
                // The null choice stands for the default language and is what OnFormReadOut stores
                // as null in Settings.Language.
                m_aLanguageSelector.NullChoiceText = Txt.Get("SettingsRegionPanel_Language_Default");

                // Items erzeugen entsprechend der verfügbaren Sprachen.
                foreach (var sLanguage in vsAppLanguages)
                {
                    string sLanguageName = _GetLanguageName(sLanguage);
                    // Entries with an empty code or an empty display name are skipped, so the
                    // selector can hold fewer items than the manifest lists.
                    if (!String.IsNullOrEmpty(sLanguage)
                    && !String.IsNullOrEmpty(sLanguageName))
                    {
                        m_aLanguageSelector.AddItem(sLanguageName, sLanguage);
                    }
                }
                m_aLanguageSelector.ItemSelected += LanguageSelector_ItemSelected;

                m_aLanguageRestartInfo = AddStaticComponent(null, Txt.Get("SettingsRegionPanel_LanguageInfoRestart"));
                m_aLanguageRestartInfo.IconName = "status_info";
                // Sets the initial visibility from the selector's state right after creation,
                // before OnFormFillIn assigns a value.
                _UpdateLanguageInfoVisibility();
            }

            AddHeader(Txt.Get("SettingsRegionPanel_CurrencyHeader"));

            AddSmallText(Txt.Get("SettingsRegionPanel_CurrencyInfoText"));

            m_aCurrencySelector = AddSelectorComponent(null);
            // Unlike the language selector, this one is mandatory and gets no null choice text.
            m_aCurrencySelector.Mandatory = true;
            {
                // Items erzeugen entsprechend der unterstützten Währungen.
                m_aCurrencySelector.SetItems(GetCurrencyItems(AcctCurrencyTypes.Payment));
            }
            m_aCurrencySelector.ItemSelected += CurrencySelector_ItemSelected;

            m_aCurrencyRestartInfo = AddStaticComponent(null, Txt.Get("SettingsRegionPanel_CurrencyInfoRestart"));
            m_aCurrencyRestartInfo.IconName = "status_info";
            _UpdateCurrencyInfoVisibility();
        }

        //----------------------------------------------------------------------------
        protected override void OnFormFillIn(object aObject)
        {
            // Sprache init.
            if (m_aLanguageSelector != null)
            {
                m_aLanguageSelector.SelectedObject = App.Singleton.Settings.Language;
            }

            // Währung init.
            string sCurrencyCode = ModelRegionInfo.CurrencyCodeSetting ?? ModelRegionInfo.DefaultCurrencyCode;
            // A missing currency setting falls back to DefaultCurrencyCode; the AcctCurrencyInfo
            // found here is the selected object that OnFormReadOut and
            // _UpdateCurrencyInfoVisibility cast back.
            AcctCurrencyInfo aDflCurrency = ModelRegionInfo.FindCurrency(sCurrencyCode);
            m_aCurrencySelector.SelectedObject = aDflCurrency;
        }

        //----------------------------------------------------------------------------
        protected override void OnFormReadOut(object aObject)
        {
            // Sprache.
            if (m_aLanguageSelector != null)
            {
                // The default (null) choice is stored as null.
                App.Singleton.Settings.Language = (string)m_aLanguageSelector.SelectedObject;
            }

            // Währung.
            AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelector.SelectedObject;
            // With no selection the setting becomes null, which OnFormFillIn later resolves to
            // DefaultCurrencyCode.
            ModelRegionInfo.CurrencyCodeSetting = aCurrencyInfo?.Code;
        }

        //----------------------------------------------------------------------------
        private void LanguageSelector_ItemSelected(object sender, EventArgs e)
        {
            _UpdateLanguageInfoVisibility();
        }

        //----------------------------------------------------------------------------
        private void CurrencySelector_ItemSelected(object sender, EventArgs e)
        {
            _UpdateCurrencyInfoVisibility();
        }

        //----------------------------------------------------------------------------
        private void _UpdateLanguageInfoVisibility()
        {
            // The default choice is compared as the current culture's tag. For example, picking
            // "fr" while the UI culture is "de-DE" shows the info, and picking the default while
            // both cultures are "de-DE" hides it.
            string sSelectedLanguage = (string)m_aLanguageSelector.SelectedObject ?? CultureInfo.CurrentCulture.IetfLanguageTag;
            string sUiLanguage = CultureInfo.CurrentUICulture.IetfLanguageTag;
            m_aLanguageRestartInfo.Visible = sSelectedLanguage != sUiLanguage;
        }

        //----------------------------------------------------------------------------
        private static string _GetLanguageName(string sLanguage)
        {
            // Notlösung: Aus Gründen der Rückwärtskompatibilität wird 'de' nur als allgemeines Deutsch zugelassen.
            // Es soll aber Schweizer Deutsch unterscheidbar sein.
            switch (sLanguage)
            {
                // The four known codes get localized names; "de-CH" has its own case so it is
                // listed separately from plain "de".
                case "de": return Txt.Get("SettingsRegionPanel_Language_German");
                case "de-CH": return Txt.Get("SettingsRegionPanel_Language_Swiss");
                case "en": return Txt.Get("SettingsRegionPanel_Language_English");
                case "fr": return Txt.Get("SettingsRegionPanel_Language_French");
            }

            // Any other code uses the .NET culture's display name, or the raw code when that is
            // null.
            var aCulture = CultureInfo.GetCultureInfo(sLanguage);
            return aCulture?.DisplayName ?? sLanguage;
        }

        //----------------------------------------------------------------------------
        private void _UpdateCurrencyInfoVisibility()
        {
            string sDefaultCurrencyCode = ModelRegionInfo.DefaultCurrencyCode;
            AcctCurrencyInfo aCurrencyInfo = (AcctCurrencyInfo)m_aCurrencySelector.SelectedObject;

            // Shown only when a currency is selected and its code differs from the model default.
            // For example, "CHF" selected with default "EUR" shows it, and no selection hides it.
            m_aCurrencyRestartInfo.Visible = (aCurrencyInfo != null && aCurrencyInfo.Code != sDefaultCurrencyCode);
        }


        #region Private Variables

        /// <summary>
        /// Null when the manifest offers one language or none.
        /// </summary>
        FormSelectorComponent m_aLanguageSelector;
        FormStaticComponent m_aLanguageRestartInfo;

        FormSelectorComponent m_aCurrencySelector;
        FormStaticComponent m_aCurrencyRestartInfo;
        #endregion
    }
}
