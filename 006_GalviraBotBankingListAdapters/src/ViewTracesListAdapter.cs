/*
 * Lists online traces through the shared model-object adapter. It adds typed access to a trace by
 * position and shows, for each trace, an icon picked from the worst status among its docket items.
 * The status icon source is created on the first icon request, using the context of that request,
 * and is reused after that.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.Widget;
using Android.Views;
using Galvira.FinModel;
using Galvira.BankingForms;

namespace Galvira.BotBanking.ListAdapters
{   
    public class ViewTracesListAdapter : ModelObjectListAdapter
    {   
        StatusIconSource m_aIconSource;

        public ViewTracesListAdapter()
            : base(0, 0)
        { }
        
        public OnlineTrace GetTraceAt(int nPosition)
        {
            return (OnlineTrace)GetObjectAt(nPosition);
        }

        protected override Drawable GetIconDrawable(Context aContext, ModelObject aMob)
        {
            if (m_aIconSource == null)
                m_aIconSource = new StatusIconSource(aContext);

            OnlineTrace aTrace = (OnlineTrace)aMob;           
            return m_aIconSource.GetDocketIcon(aTrace.DocketItems.WorstIcon);
        }       
    }
}
