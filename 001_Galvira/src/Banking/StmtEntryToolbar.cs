/*
 * Connects the action buttons of a statement entry form to changes on the AcctStmtEntry the form
 * shows. A button is hooked up only if the form's fragment view contains it, and every handler
 * reads the form's current object at click time. Flag and category changes mark the entry read
 * inside BeginUpdate/EndUpdate and then refill the form. UpdateToolbar dims buttons whose action
 * no longer applies.
 */
using System;
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Widget;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.Swift;

namespace Galvira.Banking
{
    internal class StmtEntryToolbar
    {
        ImageButton m_aSplitImageButton;
        ImageButton m_aCheckImageButton;
        ImageButton m_aFlagImageButton;
        ImageButton m_aCategoryImageButton;
        ImageButton m_aOrderImageButton;

        MainActivity    m_aMainActivity;
        FormPanelImpl   m_aForm;

        //============================================================
        public StmtEntryToolbar (MainActivity aMainActivity, FormPanelImpl aForm)
        {
            m_aMainActivity = aMainActivity;
            m_aForm         = aForm;

            m_aSplitImageButton = (ImageButton) aForm.FragmentView.FindViewById (Resource.Id.split_button);
            if (m_aSplitImageButton != null) {
                m_aSplitImageButton.Click += SplitImageButton_Click;
            }

            m_aCheckImageButton = (ImageButton) aForm.FragmentView.FindViewById (Resource.Id.check_button);
            if (m_aCheckImageButton != null) {
                m_aCheckImageButton.Click += CheckImageButton_Click;
            }

            m_aFlagImageButton = (ImageButton) aForm.FragmentView.FindViewById (Resource.Id.flag_button);
            if (m_aFlagImageButton != null) {
                m_aFlagImageButton.Click += FlagImageButton_Click;
            }

            m_aCategoryImageButton = (ImageButton) aForm.FragmentView.FindViewById (Resource.Id.category_button);
            if (m_aCategoryImageButton != null) {
                m_aCategoryImageButton.Click += CategoryImageButton_Click;
            }

            m_aOrderImageButton = (ImageButton) aForm.FragmentView.FindViewById (Resource.Id.order_button);
            if (m_aOrderImageButton != null) {
                m_aOrderImageButton.Click += OrderImageButton_Click;
            }
        }

        //============================================================
        #region Event Handling
        //============================================================
        private void SplitImageButton_Click (object sender, System.EventArgs e)
        {
            AcctStmtEntry  aEntry = (AcctStmtEntry) m_aForm.FormObject;

            string[] vsChoices = new string[] { m_aForm.GetString (Resource.String.prompt_split_transaction) };
            BotDialogs.Choose (m_aForm.Activity, Resource.String.prompt_transaction_actions,
                                vsChoices,  (aSender,aClick) => {
                                                // The form activity is cancelled and finished before
                                                // EditSplit opens the split editor.
                                                m_aForm.Activity.SetResult (Result.Canceled);
                                                m_aForm.Activity.Finish ();
                                                m_aMainActivity.EditSplit (aEntry);
                                            });
        }

        private void CheckImageButton_Click (object sender, System.EventArgs e)
        {
            AcctStmtEntry  aEntry = (AcctStmtEntry) m_aForm.FormObject;
            _ChangeFlag (aEntry, AcctStmtEntryFlag.OK);
        }
        
        private void FlagImageButton_Click (object sender, System.EventArgs e)
        {
            AcctStmtEntry  aEntry = (AcctStmtEntry) m_aForm.FormObject;
            BotDialogs.Choose (m_aForm.Activity, Resource.String.prompt_selectflag, new BankingForms.AcctFlagsListAdapter { FlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems (aEntry.Model, null) },
                                (aSender,aClick) => {
                                                        // The tapped list position is cast straight to the
                                                        // flag enum, so the order of GetAllFlagItems must
                                                        // match the enum values.
                                                        _ChangeFlag (aEntry, (AcctStmtEntryFlag) aClick.Which);
                                                    });
        }

        private void CategoryImageButton_Click (object sender, System.EventArgs e)
        {
            AcctStmtEntry aEntry = (AcctStmtEntry) m_aForm.FormObject;

            // The picker offers the entry's suggested category plus the Auto and Omit
            // pseudo-categories, and opens on the current user category.
            var aDialog = new CategoryPickerDialog (m_aForm.Activity, aEntry.Model.Categories, aEntry.SuggestedCategory,
                                                     PseudoCategories.Auto | PseudoCategories.Omit);
            aDialog.CategorySelected += (aSender,e2) => { _ChangeCategory (aEntry, e2.CategoryFullName); };
            aDialog.ShowPicker (aEntry.UserCategory);
        }

        private void OrderImageButton_Click (object sender, System.EventArgs e)
        {
            AcctStmtEntry  aEntry = (AcctStmtEntry) m_aForm.FormObject;
            m_aMainActivity.CreateNewMenu (m_aForm.Activity, aEntry, m_aForm.GetString (Resource.String.prompt_new_bookmarks));
        }
        #endregion

        //============================================================
        #region Using Stmt Entries
        //============================================================
        private void _ChangeFlag (AcctStmtEntry aEntry, AcctStmtEntryFlag nFlag)
        {
            aEntry.BeginUpdate ();
            aEntry.Flag       = nFlag;
            aEntry.ReadStatus = true;
            aEntry.EndUpdate ();

            // A flag change can alter the Check button's state, so the toolbar is refreshed before
            // the form is refilled.
            UpdateToolbar (aEntry);
            m_aForm.FormFillIn (aEntry);
        }

        private void _ChangeCategory (AcctStmtEntry aEntry, string sCategoryFullName)
        {
            aEntry.BeginUpdate ();
            aEntry.UserCategory = sCategoryFullName;
            aEntry.ReadStatus   = true;
            aEntry.EndUpdate ();

            // UpdateToolbar depends only on Split and Flag, so a category change just refills the
            // form.
            m_aForm.FormFillIn (aEntry);
        }

        public void UpdateToolbar (AcctStmtEntry aEntry)
        {
            // Split stays available only for entries not already split, and Check is disabled once
            // the flag is OK.
            _EnableButton (m_aSplitImageButton, aEntry.Split == AcctStmtEntrySplit.None);
            _EnableButton (m_aCheckImageButton, aEntry.Flag != AcctStmtEntryFlag.OK);
        }
        #endregion

        //============================================================
        private static void _EnableButton (ImageButton aButton, bool fEnabled)
        {
            aButton.Enabled = fEnabled;
            // Disabled buttons drop to alpha 96 of 255, roughly 38 percent opacity.
            aButton.SetAlpha (fEnabled ? 255 : 96);
        }
    }
}
