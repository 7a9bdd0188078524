using System;
using System.Linq;

using static AndroidX.RecyclerView.Widget.RecyclerView;

using Galvira.BotUtil;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Observer for account list changes.
    /// This basically serves as a way to trigger a callback from the recyclerview layer, for any request the UI changes.
    /// </summary>
    public class EditAcctsAdapterObserver : AdapterDataObserver
    {
        /// <summary>
        /// Called for full changes and for range changes only; inserts, removes and moves do not
        /// trigger it.
        /// </summary>
        private Action m_fnChanged;

        public EditAcctsAdapterObserver(Action fnChanged)
        {
            m_fnChanged = fnChanged;
        }//ctor()

        public override void OnChanged()
        {
            // A null callback given to the constructor throws here.
            m_fnChanged.Invoke();
        }//OnChanged()

        public override void OnItemRangeChanged (int positionStart, int itemCount)
        {
            m_fnChanged.Invoke();
        }//OnItemRangeChanged()
    }//class EditAcctsAdapterObserver
}//ns
