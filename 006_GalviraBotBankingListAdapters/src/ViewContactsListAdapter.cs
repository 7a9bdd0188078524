using Android.App;
using Android.Content;
using Android.Database;
using Android.Views;
using Android.Graphics.Drawables;

using Android.OS;
using Android.Provider;
using Android.Widget;
using Android.Graphics;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BotBanking.ListAdapters
{
    /// <summary>
    /// <para>
    /// Subclass of <see cref="T:Galvira.BankingForms.ModelObjectListAdapter" /> that displays list of contacts in card form.
    /// </para>
    /// </summary>
    public class ViewContactsListAdapter : ModelObjectListAdapter
    {
        /// <summary>
        /// Created lazily on the first icon request, because that is the first point where a
        /// Context is available. It is then reused for every row.
        /// </summary>
        private SecurityIconSource m_aSecurityIconSource;

        /// <summary>
        /// <para>
        /// Constructor.
        /// </para>
        /// </summary>
        public ViewContactsListAdapter()
            : base(0, 0)
        {
        }
        /// <summary>
        /// <para>
        /// Retrieves a drawable with the icon of the specified ModelObject, if any.
        /// </para>
        /// </summary>
        /// <param name="aContext">
        /// <para>
        /// The context.
        /// </para>
        /// </param>
        /// <param name="aMob">
        /// <para>
        /// The ModelObject in question.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// The drawable, if any. May be null if not implemented or icon is not available.
        /// </para>
        /// </returns>
        protected override Drawable GetIconDrawable(Context aContext, ModelObject aMob)
        {
            // Every item in this list must be an OnlineContact. Any other ModelObject makes this
            // cast throw.
            OnlineContact aContact = (OnlineContact)aMob;

            if (m_aSecurityIconSource == null)
            {
                m_aSecurityIconSource = new SecurityIconSource(aContext);
            }

            Drawable aDrawable = m_aSecurityIconSource.GetIcon(aContact.SecurityMediaIcon);

            // Each known status wraps the security icon in its status overlay. Any other status
            // value returns the plain security icon.
            switch (aContact.Status)
            {
                case OnlineContactStatus.Failure:
                    return BotStatusIcon.CreateOverlayFailDrawable(aContext, aDrawable);
                case OnlineContactStatus.Warning:
                    return BotStatusIcon.CreateOverlayWarnDrawable(aContext, aDrawable);
                case OnlineContactStatus.Pending:
                    return BotStatusIcon.CreateOverlaySyncDrawable(aContext, aDrawable);
                case OnlineContactStatus.Success:
                    return BotStatusIcon.CreateOverlaySuccessDrawable(aContext, aDrawable);
            }

            return aDrawable;
        }
    }
}
