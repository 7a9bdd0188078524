using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;

using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.BotBanking.ListAdapters
{
    //=======================================================================
    /// <summary>
    /// A ListAdapter for displaying an account's attached file attachements.
    /// </summary>
    public sealed class ViewAcctFilesListAdapter : ModelObjectListAdapter
    {
        // construction
        // ---------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Constructor.
        /// </summary>

        public ViewAcctFilesListAdapter(Payments aPayments) : base(Resource.Layout.viewacct_filelistitem, 0)
        {
            this.m_aPayments = aPayments;
        }

        // public methods
        // ---------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Get the item at the given position as an AcctFile object.
        /// </summary>

        public AcctFile GetFileAt(int nPosition)
        {
            return (AcctFile)GetObjectAt(nPosition);
        }

        // AbsListAdapter
        // ---------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Inflate the  view for the item at the given position.
        /// </summary>

        protected override View InflateView(ViewGroup aParentView, int nItemResID, ModelObject aMob)
        {
            View aView = base.InflateView(aParentView, nItemResID, aMob);

            // set info icon handling
            
            ImageView aIconView = (ImageView)aView.FindViewById(Resource.Id.viewacct_fileinfoicon);

            // The icon is not focusable, so the row itself can still be clicked, while the icon
            // gets its own clicks.
            aIconView.Clickable = true;
            aIconView.Focusable = false;
            // The handler is attached only when the view is inflated, not on each fill, so a
            // recycled view never gets it twice.
            aIconView.Click += new EventHandler(IconView_Click);

            return aView;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Fill the item view with data of the given model object.
        /// </summary>

        protected override void FillViewExtras(View aView, ModelObject aMob)
        {
            ImageView aIconView = (ImageView)aView.FindViewById(Resource.Id.viewacct_fileinfoicon);
            // The tag is rewritten on every fill, so a recycled view always points at the file
            // currently shown in it.
            aIconView.Tag = new Java.Lang.Integer(aMob.OID);
        }

        private void IconView_Click(object aSender, EventArgs e)
        {
            ImageView aIconView = aSender as ImageView;

            if (aIconView != null)
            {
                Java.Lang.Integer aOID = aIconView.Tag as Java.Lang.Integer;

                if (aOID != null)
                {
                    // Looked up by id when clicked, so a file removed since the fill gives null
                    // and nothing is opened.
                    AcctFile aFile = (AcctFile)FindObject(aOID.IntValue());

                    if (aFile != null)
                    {
                        m_aPayments.ShowFile(aFile, Forms.FormMode.View);
                    }
                }
            }
        }

        // fields
        // ---------------------------------------------------------

        Payments m_aPayments;
    }
}
