/*
 * Lets the rows of a RecyclerView be reordered by a drag that the app starts itself. The adapter
 * creates one ItemTouchHelper around the callback. The callback turns off swipes and long-press
 * drags, asks the adapter which rows may move and where they may drop, and passes each move to the
 * abstract MoveItem. GetItemTouchHelper must be called before StartDrag, because StartDrag uses
 * the helper it stores.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using AndroidX.RecyclerView.Widget;

namespace Galvira.BotUtil
{
    internal class BotSortableRecyclerTouchHelperCallback : ItemTouchHelper.Callback
    {
        //-----------------------------------------------------------------------------------------
        public BotSortableRecyclerTouchHelperCallback(BotSortableRecyclerAdapter aAdapter)
        {
            m_aAdapter = aAdapter;
        }

        //-----------------------------------------------------------------------------------------
        public override bool IsItemViewSwipeEnabled
        {
            get { return false; }
        }

        public override bool IsLongPressDragEnabled
        {
            get { return false; }
        }

        //-----------------------------------------------------------------------------------------
        public override void ClearView(RecyclerView aRecyclerView, RecyclerView.ViewHolder aViewHolder)
        {
            // Runs when the helper is done with a row, so StopDrag is called before the base
            // resets the row's view.
            m_aAdapter.StopDrag(aViewHolder);
            base.ClearView(aRecyclerView, aViewHolder);
        }

        public override int GetMovementFlags(RecyclerView aRecyclerView, RecyclerView.ViewHolder aViewHolder) 
        {
            // This value is passed as the drag flags while swipe flags are always 0, so rows can
            // only be dragged up or down.
            var nSwipeFlags = 0;
            if (m_aAdapter.CanMoveItem(aViewHolder.AdapterPosition))
            {
                nSwipeFlags = ItemTouchHelper.Up | ItemTouchHelper.Down;
            }

            return ItemTouchHelper.Callback.MakeMovementFlags(nSwipeFlags, 0);
        }

        public override bool OnMove(RecyclerView aRecyclerView, RecyclerView.ViewHolder aViewHolder, RecyclerView.ViewHolder aTarget) 
        {
            var nFromPosition = aViewHolder.AdapterPosition;
            var nToPosition = aTarget.AdapterPosition;

            // Called each time the dragged row moves over another, with both adapter positions;
            // returning true tells the helper that the move was made.
            m_aAdapter.MoveItem(nFromPosition, nToPosition);

            return true;
        }

        public override bool CanDropOver(RecyclerView aRecyclerView, RecyclerView.ViewHolder aCurrentViewHolder, RecyclerView.ViewHolder aTargetViewHolder)
        {
            return m_aAdapter.CanDropOver(aCurrentViewHolder, aTargetViewHolder);
        }

        /// <summary>
        /// Left empty because swiping is disabled above.
        /// </summary>
        public override void OnSwiped(RecyclerView.ViewHolder aViewHolder, int nDirection) 
        {
        }

        private BotSortableRecyclerAdapter m_aAdapter;
    }

    public abstract class BotSortableRecyclerAdapter : RecyclerView.Adapter
    {
        public ItemTouchHelper GetItemTouchHelper()
        {
            // Created once on first request and reused, so each adapter keeps a single helper.
            if (m_aItemTouchHelper == null)
            {
                m_aItemTouchHelper = new ItemTouchHelper(new BotSortableRecyclerTouchHelperCallback(this));
            }
            return m_aItemTouchHelper;
        }

        /// <summary>
        /// With long-press dragging off, this is the only way a drag starts.
        /// </summary>
        public virtual void StartDrag(RecyclerView.ViewHolder aViewHolder)
        {
            m_aItemTouchHelper.StartDrag(aViewHolder);
        }

        /// <summary>
        /// A hook called from ClearView when a drag ends; it does nothing by default.
        /// </summary>
        public virtual void StopDrag(RecyclerView.ViewHolder aViewHolder)
        {
        }

        /// <summary>
        /// By default every row may move and be dropped over any other.
        /// </summary>
        public virtual bool CanMoveItem(int nPosition)
        {
            return true;
        }

        public virtual bool CanDropOver(RecyclerView.ViewHolder aCurrentViewHolder, RecyclerView.ViewHolder aTargetViewHolder)
        {
            return true;
        }

        public abstract void MoveItem(int nFromPosition, int nToPosition);

        private ItemTouchHelper m_aItemTouchHelper;
    }
}
