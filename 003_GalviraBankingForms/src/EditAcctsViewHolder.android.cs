/*
 * Binds one row of the account-editing list, either an account or a group, to its inflated item
 * view. The constructor looks up the optional child views once and wires click and touch handlers
 * that read the current binding each time they fire, so they stay valid when the adapter rebinds
 * the holder to another row. Bind fills icon, texts and colors from the AcctChoice, then asks the
 * adapter for the account-specific flag icons and the checked state at this position. Row check
 * toggling and drag start are sent back to the owning EditAcctsListAdapter.
 */
using System;
using System.Text;

using Android.Graphics;
using Android.Views;
using Android.Widget;

using AndroidX.RecyclerView.Widget;

using Galvira.FinModel;
using Galvira.BotUtil;


namespace Galvira.BankingForms
{
    /// <summary>
    /// Handles the visuals for a single record.
    /// </summary>
    /// <seealso cref="EditAcctsListAdapter" />
    internal class EditAcctsViewHolder : RecyclerView.ViewHolder
    {
        //----- Private fields:

        private EditAcctsListAdapter m_aAdapter;

        /// <summary>
        /// Set by Bind and read by the edit-click handler, so a click always acts on whatever row
        /// the holder shows at that moment.
        /// </summary>
        private AcctChoice m_aBoundChoice;

        /// <summary>
        /// The root item view itself, cast; null when the inflated layout's root does not implement
        /// ICheckable, and then no check mark is shown.
        /// </summary>
        private ICheckable m_aCheckable;
        private ImageView m_aIconView;
        private TextView m_aPrimaryTextView;
        private TextView m_aSecondaryTextView;
        private ImageView m_aGripperImageView;

        public EditAcctsViewHolder (EditAcctsListAdapter aAdapter, View aItemView) : base(aItemView)
        {
            m_aAdapter = aAdapter;

            //----- Find the UI visual pieces:

            m_aCheckable = aItemView as ICheckable;
            // Any of these lookups may yield null for a layout that lacks the view, which is why
            // each later use is guarded.
            m_aIconView = aItemView.FindViewById<ImageView>(Android.Resource.Id.Icon);
            m_aPrimaryTextView = aItemView.FindViewById<TextView>(Android.Resource.Id.Text1);
            m_aSecondaryTextView = aItemView.FindViewById<TextView>(Android.Resource.Id.Text2);
            m_aGripperImageView = aItemView.FindViewById<ImageView>(Resource.Id.editaccts_gripper);

            //----- Do edit click handling:

            ImageView aImageView = aItemView.FindViewById<ImageView>(Resource.Id.editaccts_edit);
            // Only layouts that contain the edit button get the handler.
            if (aImageView != null)
            {
                aImageView.Clickable = true;
                aImageView.Focusable = false;

                // Group rows ignore the click because the host callback takes an Acct.
                aImageView.Click += (a, e) =>
                {
                    // Bounce clicks upwards to the host:
                    if (m_aBoundChoice.ChoiceType == AcctChoiceType.Account)
                    {
                        m_aAdapter.Host.OnEditAcctClicked((Acct)m_aBoundChoice);
                    }//if
                };
            }//if

            //----- Add onclick handler for the checkmark feature:
            if (m_aGripperImageView != null)
            {
                // Toggling and dragging are wired only when the layout has a gripper, so rows
                // without one can be neither checked by tapping nor dragged.
                aItemView.Click += (a, e) =>
                {
                    // The position is read at click time rather than captured, because rows move;
                    // NoPosition means the holder is not currently bound to an adapter item.
                    int nPosition = this.BindingAdapterPosition;
                    if (nPosition == RecyclerView.NoPosition)
                    {
                        return;
                    }//if
                    // SetChecked notifies only on an actual change, which rebinds this row and so
                    // refreshes the checkable through Bind.
                    m_aAdapter.SetChecked(nPosition, !m_aAdapter.IsChecked(nPosition));
                };

                m_aGripperImageView.Touch += (aSender, e) =>
                {
                    if (e.Event.Action == MotionEventActions.Down)
                    {
                        // Dragging begins on touch down on the gripper, not on a long press of the
                        // row.
                        m_aAdapter.StartDrag(this);
                    }//if                    
                };
            }//if

        }//ctor()

        //---------------------------------------------------------

        /// <summary>
        /// The record that is presently bound to the visual representation.
        /// </summary>
        public AcctChoice BoundChoice
        {
            get => m_aBoundChoice;
        }//BoundChoice

        //---------------------------------------------------------

        /// <summary>
        /// Synchronizes with the data in the specified record.
        /// </summary>
        /// <param name="aChoice">The record to bind.</param>
        public void Bind (AcctChoice aChoice)
        {
            m_aBoundChoice = aChoice;

            //----- Load all the logo icons as best we can:

            if (m_aIconView != null)
            {
                // A missing logo hides the icon view entirely (Gone), so the text shifts into its
                // space.
                Android.Graphics.Drawables.Drawable aDrawable = AcctLogoSource.LoadIconDrawable(m_aIconView.Context, aChoice.AcctIconName);
                m_aIconView.SetImageDrawable(aDrawable);
                m_aIconView.Visibility = (aDrawable != null) ? ViewStates.Visible : ViewStates.Gone;
            }//if

            //----- Install the text:
            if (m_aPrimaryTextView != null)
            {
                m_aPrimaryTextView.Text = aChoice.ListPrimaryText;
                m_aPrimaryTextView.SetTypeface(Typeface.Default, aChoice.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
                // Ghost entries get the same theme color attribute but in its alternate form, as
                // chosen by the last argument.
                m_aPrimaryTextView.SetTextColor(BotTheme.GetColor(m_aPrimaryTextView.Context, Resource.Attribute.shinyColorTextPrimary, aChoice.IsGhost));
            }//if

            if (m_aSecondaryTextView != null)
            {
                // Groups show secondary text only when empty, using the resource string; a
                // non-empty group collapses the line.
                if (aChoice.ChoiceType == AcctChoiceType.Group)
                {
                    AcctGroup aGroup = (AcctGroup)aChoice;
                    if (aGroup.Count == 0)
                    {
                        m_aSecondaryTextView.Text = m_aSecondaryTextView.Resources.GetString(Resource.String.editaccts_emptygroupitem);
                        m_aSecondaryTextView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        m_aSecondaryTextView.Text = null;
                        m_aSecondaryTextView.Visibility = ViewStates.Gone;
                    }//if
                }
                else
                {
                    m_aSecondaryTextView.Text = aChoice.ListSecondaryText;
                    m_aSecondaryTextView.Visibility = ViewStates.Visible;
                    m_aSecondaryTextView.SetTextColor(BotTheme.GetColor(m_aSecondaryTextView.Context, Resource.Attribute.shinyColorTextSecondary, aChoice.IsGhost));
                }//if
            }//if

            //----- Extra UI:
            if (aChoice.ChoiceType == AcctChoiceType.Account)
            {
                // Only accounts carry the visibility, refresh and balance flags, so groups skip
                // this step.
                m_aAdapter.FillViewExtras(this.ItemView, (Acct)aChoice);
            }//if

            //----- Checkmark feature:
            if (m_aCheckable != null)
            {
                // The checked state lives in the adapter's array, not in the view, so recycled
                // views must be reset here on every bind.
                m_aCheckable.Checked = m_aAdapter.IsChecked(this.BindingAdapterPosition);
            }//if

        }//Bind()

    }//class EditAcctsViewHolder
}//ns
