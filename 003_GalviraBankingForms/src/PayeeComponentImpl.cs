/*
 * Binds a payee-entry field (an auto-complete text view), an avatar view and a picker button to
 * the PayeeComponent base. Typed text refreshes the avatar's initials and is passed to TextInput.
 * Choosing from the drop-down or the picker dialog, calling SelectPayee, or receiving a photo or
 * QR grab result all end in _PayeeSelected, which sets the avatar and raises OnPayeeSelected. The
 * payee adapter is rebuilt when payees or payee types change, and _EnablePayeeSelection then
 * decides which of the avatar, drop-down and button are available. Grab results arrive only
 * through OnActivityResult, so the host must forward activity results here.
 */
using System;

using AndroidX.AppCompat.App;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Android.Text;

using Com.Google.Android.Material.TextField;

using Galvira.BotUtil;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinModelClient;


namespace Galvira.BankingForms
{
    // PayeeComponentImpl
    public class PayeeComponentImpl : PayeeComponent, IPayeeListAdapterCallback
    {
        /// <summary>
        /// Sets the field to one line with capitalised words and no suggestions, and moves on to
        /// the next field from the keyboard. A Threshold of 1 lets payee suggestions appear after
        /// one typed character. Every handler subscribed here is removed again in Dispose.
        /// </summary>
        public PayeeComponentImpl( FormPanelImpl      aForm,
                                   BotAvatarView      aAvatarView,
                                   AutoCompleteTextView aAutoCompleteTextView,
                                   ImageButton        aImageButton)
            : base(aForm)
        {
            m_aAvatarView = aAvatarView;
            m_aAutoCompleteTextView = aAutoCompleteTextView;
            m_aImageButton = aImageButton;

            m_aAutoCompleteTextView.SetSingleLine(true);
            m_aAutoCompleteTextView.InputType = InputTypes.TextFlagNoSuggestions|InputTypes.ClassText|InputTypes.TextFlagCapWords;
            m_aAutoCompleteTextView.Threshold = 1;
            m_aAutoCompleteTextView.ImeOptions = ImeAction.Next;

            m_aAutoCompleteTextView.TextChanged += AutoCompleteTextView_TextChanged;
            m_aAutoCompleteTextView.FocusChange += AutoCompleteTextView_FocusChange;
            m_aAutoCompleteTextView.ItemClick += AutoCompleteTextView_ItemClick;
            m_aAutoCompleteTextView.ItemSelected += AutoCompleteTextView_ItemSelected;

            m_aImageButton.Click += ImageButton_Click;
        }


        /// <summary>
        /// Unsubscribes each view handler and drops the view references before base disposal, so
        /// later view events no longer reach this component. The null checks skip views that were
        /// already cleared.
        /// </summary>
        protected override void Dispose( bool fDisposing )
        {
            if (m_aAutoCompleteTextView != null)
            {
                m_aAutoCompleteTextView.TextChanged -= AutoCompleteTextView_TextChanged;
                m_aAutoCompleteTextView.FocusChange -= AutoCompleteTextView_FocusChange;
                m_aAutoCompleteTextView.ItemClick -= AutoCompleteTextView_ItemClick;
                m_aAutoCompleteTextView.ItemSelected -= AutoCompleteTextView_ItemSelected;
                m_aAutoCompleteTextView = null;
            }

            if (m_aImageButton != null)
            {
                m_aImageButton.Click -= ImageButton_Click;
                m_aImageButton = null;
            }

            base.Dispose(fDisposing);
        }


        /// <summary>
        /// Runs only for user edits, because SetInput raises m_fSettingInput while it writes text.
        /// Typing clears any chosen payee's bitmap and shows round-rect initials derived from the
        /// text. The text is then handed to the base TextInput with the position starting at 0.
        /// </summary>
        private void AutoCompleteTextView_TextChanged( object sender, TextChangedEventArgs e )
        {
            if (!m_fSettingInput)
            {
                String sInputText = m_aAutoCompleteTextView.Text;
                m_aAvatarView.AvatarStyle = BotAvatarView.Style.RoundRect;
                m_aAvatarView.AvatarBitmap = null;
                m_aAvatarView.AvatarPlaceholderText = Payee.GetInitals(sInputText);

                int nPosition = 0;
                TextInput(m_aAutoCompleteTextView.Text, ref nPosition);
            }
        }


        /// <summary>
        /// Only a loss of focus is forwarded to the base, as LooseFocus.
        /// </summary>
        private void AutoCompleteTextView_FocusChange( object sender, View.FocusChangeEventArgs e )
        {
            if (!e.HasFocus)
            {
                LooseFocus();
            }
        }


        /// <summary>
        /// Touch clicks and selection changes both map the list position through the adapter and go
        /// to _PayeeSelected, which ignores a null payee.
        /// </summary>
        private void AutoCompleteTextView_ItemClick( object sender, AdapterView.ItemClickEventArgs e )
        {
            if (m_aPayeeAdapter != null)
            {
                _PayeeSelected( m_aPayeeAdapter.GetPayeeAt(e.Position) );
            }
        }


        private void AutoCompleteTextView_ItemSelected( object sender, AdapterView.ItemSelectedEventArgs e )
        {
            if (m_aPayeeAdapter != null)
            {
                _PayeeSelected(m_aPayeeAdapter.GetPayeeAt(e.Position));
            }
        }


        /// <summary>
        /// The picker opens only when payees exist. _EnablePayeeSelection also hides the button in
        /// that case.
        /// </summary>
        private void ImageButton_Click( object sender, EventArgs e )
        {
            if (m_aPayeeAdapter != null)
            {
                _ShowPayeePicker();
            }
        }


        public override void SelectPayee( Payee aPayee )
        {
            _PayeeSelected(aPayee);
        }


        /// <summary>
        /// The flag brackets the assignment so AutoCompleteTextView_TextChanged ignores this
        /// programmatic change. The drop-down is dismissed afterwards, because assigning text can
        /// start filtering and open it.
        /// </summary>
        protected override void SetInput(String sInputText)
        {
            m_fSettingInput = true;
            m_aAutoCompleteTextView.Text = sInputText;
            m_fSettingInput = false;
            m_aAutoCompleteTextView.DismissDropDown();
        }


        /// <summary>
        /// The effective enabled state drives the field, its select-all-on-focus behaviour and,
        /// through _EnablePayeeSelection, the adapter and button.
        /// </summary>
        protected override void OnEnabledChanged( EventArgs e )
        {
            bool fEnabled = EffectiveEnabled;
            m_aAutoCompleteTextView.Enabled = fEnabled;
            m_aAutoCompleteTextView.SetSelectAllOnFocus(fEnabled);
            _EnablePayeeSelection();
            base.OnEnabledChanged(e);
        }


        protected override void OnPayeesChanged(EventArgs e)
        {
            _UpdatePayeeAdapter();
            base.OnPayeesChanged(e);
        }


        protected override void OnPayeeTypesChanged(EventArgs e)
        {
            _UpdatePayeeAdapter();
            base.OnPayeeTypesChanged(e);
        }


        protected override void OnNoPayeeAvatarChanged(EventArgs e)
        {
            _EnablePayeeSelection();
            base.OnNoPayeeAvatarChanged(e);
        }


        protected override void OnHintChanged(EventArgs e)
        {
            m_aAutoCompleteTextView.Hint = this.Hint;

            base.OnHintChanged(e);
        }


        /// <summary>
        /// Request codes 7078 and 7079 match the codes passed to StartGrab in _ShowPayeePicker for
        /// photo and QR grabs, and any other code is ignored. A grab that yields a payment becomes
        /// a new payee in the banking form's model and is selected like any other payee.
        /// </summary>
        internal void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
        {
            PaymtGrabResult aGrabResult = null;

            if (nRequestCode == 7078)
            {
                aGrabResult = GrabPaymt.PhotoGrabber.ContinueGrab(nResultCode, aIntent);
            }
            else if (nRequestCode == 7079)
            {
                aGrabResult = GrabPaymt.QRCodeGrabber.ContinueGrab(nResultCode, aIntent);
            }

            if (aGrabResult != null && aGrabResult.ResultPaymt != null)
            {
                BankingPanelImpl aBankingForm = (BankingPanelImpl) this.Form;
                Payee aPayee = new Payee( aBankingForm.Model, 
                                          aGrabResult.ResultPaymt, 
                                          PayeeTypes.Payee );
                _PayeeSelected(aPayee);
            }

            return;
        }


        public virtual bool SupportsRemitt()
        {
            BankingPanelImpl aBankingPanelImpl = (BankingPanelImpl) this.Form;
            return aBankingPanelImpl.Payments.SupportsRemitt();
        }


        /// <summary>
        /// Picks the remittance flow from ModelOEM flags. Shiny without Business goes to
        /// NewShinyRemitt, and every other combination goes to NewSepaRemitt.
        /// </summary>
        public virtual void NewRemitt( Payee aPayee )
        {
            BankingPanelImpl aBankingPanelImpl = (BankingPanelImpl) this.Form;
            if (ModelOEM.Shiny && !ModelOEM.Business)
            {
                aBankingPanelImpl.Payments.NewShinyRemitt(aPayee);
            }
            else
            {
                aBankingPanelImpl.Payments.NewSepaRemitt(aPayee);
            }
        }


        /// <summary>
        /// The drop-down adapter carries no action rows. With no payee list the adapter is null,
        /// which hides the selection UI and makes the item handlers and button do nothing.
        /// </summary>
        private void _UpdatePayeeAdapter()
        {
            BankingPanelImpl aBankingPanelImpl = (BankingPanelImpl) this.Form;
            if (this.Payees != null)
            {
                m_aPayeeAdapter = new PayeeListAdapter(this, this.Payees, this.PayeeTypes, PayeeListAdapterFlags.None);
            }

            else
            {
                m_aPayeeAdapter = null;
            }

            _EnablePayeeSelection();
        }


        /// <summary>
        /// The avatar shows only when ModelOEM.Shiny is set, NoPayeeAvatar is false and payees
        /// exist. The drop-down adapter and button need enabled plus payees. For example, a
        /// disabled field with payees gets no suggestions and no button, yet under Shiny it keeps
        /// its avatar.
        /// </summary>
        private void _EnablePayeeSelection()
        {
            bool fShiny = ModelOEM.Shiny && !NoPayeeAvatar;
            bool fEnabled = EffectiveEnabled;
            bool fHavePayees = (m_aPayeeAdapter != null);

            m_aAvatarView.Visibility = (fShiny && fHavePayees) ? ViewStates.Visible : ViewStates.Gone;

            m_aAutoCompleteTextView.Adapter = (fEnabled && fHavePayees) ? m_aPayeeAdapter : null;

            m_aImageButton.Visibility = (fEnabled && fHavePayees) ? ViewStates.Visible : ViewStates.Gone;
        }


        /// <summary>
        /// Internal payees get a circle, all others a round rect. The bitmap comes from
        /// GetAvatarBitmap, which caches it on the payee. A null payee, such as a clipboard lookup
        /// returning null, changes nothing.
        /// </summary>
        private void _PayeeSelected( Payee aPayee )
        {
            if (aPayee != null)
            {
                m_aAvatarView.AvatarStyle = aPayee.PayeeType == PayeeTypes.Internal ? BotAvatarView.Style.Circle : BotAvatarView.Style.RoundRect;
                m_aAvatarView.AvatarBitmap = aPayee.GetAvatarBitmap(m_aAvatarView.Context);
                m_aAvatarView.AvatarPlaceholderText = aPayee.Initials;
                OnPayeeSelected( new PayeeEventArgs(aPayee) );
            }
        }


        /// <summary>
        /// Builds a separate adapter for the dialog that adds action rows only for what is
        /// available now: a QR scan, a photo grab, and pasting when the clipboard is not empty.
        /// </summary>
        private void _ShowPayeePicker()
        {
            BankingPanelImpl aBankingPanelImpl = (BankingPanelImpl) this.Form;

            PayeeListAdapterFlags listFlags = PayeeListAdapterFlags.None;
            if (GrabPaymt.CanGrabQR)
            {
                listFlags |= PayeeListAdapterFlags.WithActionScanQR;
            }

            if (GrabPaymt.CanGrabPhoto)
            {
                listFlags |= PayeeListAdapterFlags.WithActionPhoto;
            }

            if (!App.Singleton.Clipboard.IsEmpty)
            {
                listFlags |= PayeeListAdapterFlags.WithActionClipboard;
            }

            PayeeListAdapter aAdapter = new PayeeListAdapter(this, this.Payees, this.PayeeTypes, listFlags);
            AndroidX.AppCompat.App.AlertDialog.Builder aBuilder = BotDialogs.CreateAlert(this.Form.Activity, null);
            // Rows that map to a payee select it directly; any other row is read as an action
            // flag. QR and photo actions start a grab whose result comes back through
            // OnActivityResult. The clipboard action selects its payee at once.
            aBuilder.SetAdapter(aAdapter, (object a, DialogClickEventArgs e) =>
            {
                int nWhich = e.Which;
                Payee aSelectPayee = aAdapter.GetPayeeAt(nWhich);
                if (aSelectPayee != null)
                {
                    _PayeeSelected(aSelectPayee);
                    return;
                }

                PayeeListAdapterFlags selectedFlags = aAdapter.GetActionAt(nWhich);
                switch (selectedFlags)
                {
                    case PayeeListAdapterFlags.WithActionScanQR:
                    {
                        GrabPaymt.QRCodeGrabber?.StartGrab(this.Form.Activity, this.Form.Fragment, 7079);
                        break;
                    }

                    case PayeeListAdapterFlags.WithActionPhoto:
                    {
                        GrabPaymt.PhotoGrabber?.StartGrab(this.Form.Activity, this.Form.Fragment, 7078);
                        break;
                    }

                    case PayeeListAdapterFlags.WithActionClipboard:
                    {
                        aSelectPayee = PayeeComponent.GetClipboardPayee();
                        _PayeeSelected(aSelectPayee);
                        break;
                    }
                }
            });

            // Finds the current text among the payees; -1 means no match and no scrolling.
            String sText = this.Text;
            int nPosition = aAdapter.FindPayee(sText);

            AndroidX.AppCompat.App.AlertDialog aDialog = aBuilder.Create();
            aDialog.SetCanceledOnTouchOutside(true);
            // Scrolling runs once the dialog is shown, so its list exists. The matching row is
            // placed Bot.ScaleDP(..., 24) below the top, leaving earlier rows partly visible.
            aDialog.ShowEvent += delegate (object a, EventArgs e) 
            {
                if (nPosition != -1)
                {
                    aDialog.ListView.SetSelectionFromTop(nPosition, Bot.ScaleDP(this.Form.Activity, 24));
                }
            };

            aDialog.Show();
        }


        // Private Data
        //

        private BotAvatarView  m_aAvatarView;
        private AutoCompleteTextView m_aAutoCompleteTextView;
        private ImageButton m_aImageButton;

        /// <summary>
        /// Null when there is no payee list; it gates the item handlers, the picker button and the
        /// drop-down.
        /// </summary>
        private PayeeListAdapter m_aPayeeAdapter;

        /// <summary>
        /// Set only during SetInput, so text changes made in code skip the typing logic.
        /// </summary>
        private bool m_fSettingInput;
    }
}
