/*
 * Lets the user reorder rows by dragging them by a grab zone at the right edge of the list. A
 * touch-down in that zone is intercepted, the touched row is captured as a bitmap, and the bitmap
 * is shown in a floating translucent window added through the window manager. While the drag
 * lasts, OnTouchEvent moves that window, works out which position the image hovers over, and
 * resizes rows so a gap opens at the drop site while the original row collapses; near the top or
 * bottom edge the list also scrolls. On release the row heights are restored and ListSorted
 * reports the original and final positions, leaving any reordering of the data to subscribers. A
 * non-null m_aDragView is the only thing that switches OnTouchEvent into drag mode.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Views.Animations;


namespace Galvira.BotUtil
{
    /*
     * 
     *  BotSortableListView
     *   
     * 
     */
    public class BotSortableListView : ListView
    {
        /// <summary>
        /// Fixed row height in pixels, assumed for every row: hit testing, the grab zone and
        /// scrolling all compute with it, so rows must really be this tall.
        /// </summary>
        private int             m_nItemHeightNormal;
        /// <summary>
        /// Height given to the row beside the drop site, so the gap is one extra row tall.
        /// </summary>
        private int             m_nItemHeightExpanded;
        /// <summary>
        /// Added to the image's top edge so hover detection uses the image's vertical centre
        /// instead of its top.
        /// </summary>
        private int             m_nItemHeightHalve;

        /// <summary>
        /// Screen position of the list's origin, taken as raw minus local coordinates at drag start
        /// and added to local coordinates to place the floating window on screen.
        /// </summary>
        private int             m_nScreenOffsetX;
        private int             m_nScreenOffsetY;
        /// <summary>
        /// Distance from the touch point to the top of the grabbed row, so the image keeps the same
        /// grip point under the finger while it moves.
        /// </summary>
        private int             m_nDragItemOffsetY;

        private int             m_nOriginalItemPos;                     // Position of the dragged (sorted) item
        private int             m_nHoverOverItemPos;                    // Position hovered over



        // 
        // The view that performs the window manager dragging. 
        // 
        private IWindowManager  m_aWindowManager;                       // Window manager for the item removed in the reordering
        /// <summary>
        /// Created in _startDragging and reused on every move so only X and Y change per event.
        /// </summary>
        private WindowManagerLayoutParams m_aWindowParams;              // Window parameters for the item removed in the reordering
        /// <summary>
        /// Null when no drag is in progress; OnTouchEvent tests it to choose between drag handling
        /// and normal list handling.
        /// </summary>
        private ImageView       m_aDragView;                            // The image of the item removed in the reordering


        /// <summary>
        /// Raised once per completed drag with the from and to positions; the two may be equal when
        /// the row is dropped where it started.
        /// </summary>
        public event EventHandler<BotListSortedEventArgs> ListSorted;


        /// <summary>
        /// Every constructor ends in _Init so the row heights are set however the view is created.
        /// </summary>
        public BotSortableListView(IntPtr p, JniHandleOwnership h) : base(p, h)
        {
            _Init();
        }


        public BotSortableListView (Context aContext)
            :base (aContext)
        {
            _Init();
        }


        public BotSortableListView (Context aContext, IAttributeSet vAttrs)
            :base (aContext, vAttrs)
        {
            _Init();
        }


        public BotSortableListView (Context aContext, IAttributeSet vAttrs, int nDefStyle)
            :base (aContext, vAttrs, nDefStyle)
        {
            _Init();
        }


        /// <summary>
        /// Derives all heights from 48 dp; for example, if ScaleDP returns 96 px, the halve height
        /// is 48 and the expanded height is 192.
        /// </summary>
        private void _Init()
        {
            m_nItemHeightNormal = Bot.ScaleDP(Context, 48d);

           
            m_nItemHeightHalve =  m_nItemHeightNormal / 2;
            m_nItemHeightExpanded = m_nItemHeightNormal * 2;
        }


        /// <summary>
        /// Exposes the assumed row height, so callers can build rows that match the geometry used
        /// here.
        /// </summary>
        public int ItemHeight
        {
            get
            {
                return m_nItemHeightNormal;
            }
        }


        /*
         * 
         *  OnInterceptTouchEvent
         * 
         */
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            // Only a touch-down can start a drag; every other event is left to the base class
            // here.
            if (ev.Action == MotionEventActions.Down)
            {
                // Detect the start of sorting
                int x = (int)ev.GetX();
                int y = (int)ev.GetY();

                // The grab zone is a column one item height wide; with Width 720 and an item
                // height of 96, only touches with x above 624 start a drag.
                if ( Width - x < m_nItemHeightNormal)       // column size
                {
                    // Touch on right edge. Start dragging the item

                    int pos = PointToPosition(x, y);

                    if (pos != AdapterView.InvalidPosition)
                    {
                        // The raw coordinates are screen-based and GetX/GetY are local to the
                        // list, so their difference is where the list sits on screen.
                        m_nScreenOffsetX = (int)(ev.RawX) - x;
                        m_nScreenOffsetY = (int)(ev.RawY) - y;

                        // GetChildAt takes a child index, not an adapter position, hence the
                        // subtraction of FirstVisiblePosition.
                        ViewGroup v = (ViewGroup) GetChildAt(pos - FirstVisiblePosition);

                        m_nDragItemOffsetY = y - v.Top;
                       

                        // Save state about the item being dragged
                        m_nOriginalItemPos = pos;

                        // Set drag image
                        _startDragging(v);


                        // Returning true claims the gesture: this same Down event and all later
                        // ones go to OnTouchEvent, where the Down case sets the first hover
                        // position.
                        return true;
                    }
                }
            }

            // Touches outside the grab zone, or on no row, keep normal list scrolling and
            // clicking.
            return base.OnInterceptTouchEvent(ev);
        }


        /*
         * 
         *  OnTouchEvent
         * 
         *  During dragging, we should not pass on these events.
         */
        public override bool OnTouchEvent(MotionEvent ev)
        {
            // No drag image means no drag is in progress, so the list behaves normally.
            if (m_aDragView == null)
            {
                return base.OnTouchEvent(ev);
            }


            MotionEventActions nAction = ev.Action;
            int y = (int)ev.GetY();


            // ev.GetRawX() and ev.GetRawY() gives the screen coordinates, but we don't need
            // them, as they scroll with the ListView window

            int y2 = y - m_nDragItemOffsetY;

            // The window keeps its starting X and follows the finger only vertically; y2 is the
            // top edge of the dragged image in list coordinates.
            m_aWindowParams.X = m_nScreenOffsetX;
            m_aWindowParams.Y = m_nScreenOffsetY + y2;

            // The floating window is moved for every event, including Up and Cancel, before the
            // action is examined.
            m_aWindowManager.UpdateViewLayout(m_aDragView, m_aWindowParams);


            // See where we are hovering over
            int nPos = _PointToPosition(y2 + m_nItemHeightHalve);

            // The hover position nPos, computed just above from the image's centre, drives every
            // case below.
            switch (nAction)
            {
                case MotionEventActions.Down:

                    // The first Down already opens the gap at the grabbed row's position.
                    m_nHoverOverItemPos = nPos;
                    _expandViews();

                    break;

                case MotionEventActions.Move:

                    // Rows are only resized when the hover position changes, not on every move
                    // event.
                    if (nPos != m_nHoverOverItemPos)
                    {
                        // Only update the display if we have moved to a different item

                        m_nHoverOverItemPos = nPos;
                        _expandViews();
                    }

                    // Handle scrolling
                    _scroll(y);

                    break;

                case MotionEventActions.Up:
                    // Do the actual sorting

                    _stopDragging();
                    // All rows go back to normal height and visibility before subscribers are told
                    // about the move.
                    _unExpandViews();

                    // The last computed hover position becomes the target; for example, dragging
                    // row 2 and releasing over row 5 reports (2, 5).
                    OnListSorted(new BotListSortedEventArgs(m_nOriginalItemPos, nPos));

                    break;

                case MotionEventActions.Cancel:
                    // The user unchecked the sorting checkbox

                    _stopDragging();
                    _unExpandViews();
                    break;
            }


            // Consuming every event during a drag keeps the list from scrolling or clicking rows
            // underneath the drag.
            return true;
        }


        /// <summary>
        /// Subclasses may override this to react before, or instead of, the event subscribers.
        /// </summary>
        protected virtual void OnListSorted(BotListSortedEventArgs e)
        {
            if (ListSorted != null)
                ListSorted(this, e);
        }


        /// <summary>
        /// Divides the distance from the first child's top by the row pitch (row height plus
        /// divider). For example, with FirstVisiblePosition 10, a first child top of -20, item
        /// height 96 and divider 2, y = 200 gives 220 / 98 = 2, so position 12. The result is then
        /// clamped to 0 through Count - 1.
        /// </summary>
        private int _PointToPosition(int y)
        {
            // This could not be supported by ListView.PointToPosition.

            var v = GetChildAt(0);
            int i = FirstVisiblePosition;           // index of the first child

            int nPos = (y - v.Top) / (m_nItemHeightNormal + DividerHeight) + i;

            // Because we expand the item where we point, the rest of the items are moved down.
            // The item that we point at is therefore reported too high
            // This correct for that

            if (i > m_nOriginalItemPos)
                nPos--;

            if (nPos < 0)
                nPos = 0;

            if (nPos >= Count)
                nPos = Count - 1;

            return nPos;
        }


        /// <summary>
        /// Ends any earlier drag first, so at most one floating window exists at a time.
        /// </summary>
        private void _startDragging (ViewGroup aGrabbedView)
        {
            // Stop the previous visual drag, if any
            _stopDragging();


            m_aWindowParams = new WindowManagerLayoutParams();

            m_aWindowParams.Gravity = GravityFlags.Top | GravityFlags.Left;

            m_aWindowParams.X = m_nScreenOffsetX;
            m_aWindowParams.Y = aGrabbedView.Top + m_nScreenOffsetY;

            m_aWindowParams.Height = WindowManagerLayoutParams.WrapContent;
            m_aWindowParams.Width = WindowManagerLayoutParams.WrapContent;

            // NotFocusable and NotTouchable let touches keep reaching the list underneath;
            // LayoutNoLimits lets the image move partly off screen.
            m_aWindowParams.Flags = WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchable | WindowManagerFlags.KeepScreenOn | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits;

            // A translucent format is needed for the semi-transparent background set below to show
            // through.
            m_aWindowParams.Format = Android.Graphics.Format.Translucent;
            // Zero disables window animations, so every position update appears at once.
            m_aWindowParams.WindowAnimations = 0;

            Context aContext = Context;

            // Produce bitmap from aGrabbedView view and create drag window

            aGrabbedView.DrawingCacheEnabled = true;

            // The bitmap is taken while the drawing cache is enabled, before the cache is turned
            // off and destroyed on the next lines.
            Bitmap aBitmap = Bitmap.CreateBitmap(aGrabbedView.DrawingCache);

            aGrabbedView.DrawingCacheEnabled = false;
            aGrabbedView.DestroyDrawingCache();


            ImageView aImageView = new ImageView(aContext);

            aImageView.SetImageBitmap(aBitmap);

            // White at alpha 192 of 255 behind the image, so transparent parts of the row show as
            // a pale panel.
            aImageView.SetBackgroundColor(new Color(255, 255, 255, 192));


            // Get the window manager

            Java.Lang.Object aSystemService = aContext.GetSystemService(Context.WindowService);

            // GetSystemService returns a plain Java object, so a JavaCast is needed to reach the
            // IWindowManager interface.
            m_aWindowManager = aSystemService.JavaCast<IWindowManager>();

            // Add view
            m_aWindowManager.AddView(aImageView, m_aWindowParams);


            // Remember it for later
            m_aDragView = aImageView;
        }


        /// <summary>
        /// Does nothing when no drag image exists, so it can be called at the start of every drag
        /// as well as at its end.
        /// </summary>
        private void _stopDragging()
        {
            // Remove view
            if (m_aDragView != null)
            {
                m_aWindowManager.RemoveView(m_aDragView);

                m_aDragView.SetImageDrawable(null);
                m_aDragView.Dispose();
                // Clearing the field ends drag mode for OnTouchEvent.
                m_aDragView = null;
            }
        }


        /*
         * 
         *  _expandViews
         * 
         *  Expand the drop site and compress the start site
         */
        private void _expandViews()
        {
            // Walks the visible children by child index until GetChildAt returns null. When the
            // hover is above the original row, the hovered row doubles in height with its content
            // at the bottom, which opens a gap above it. When the hover is below the original row
            // but not on the last row, the row after the hovered one is expanded in the same way.
            // When the hover reaches the last row, that row doubles with its content at the top,
            // which opens a gap after it. For example, with original 3, hover 6 and 10 rows, row 7
            // is doubled and row 3 gets a height of 1.
            int i = FirstVisiblePosition;
            int nLast = Count - 1;
            int j = 0;

            while (true)
            {
                int nHeight = m_nItemHeightNormal;
                GravityFlags mVerticalGravity = GravityFlags.NoGravity;

                // Rows must be LinearLayouts, since SetVerticalGravity is used to push their
                // content to one side of the enlarged slot.
                var aChildView = (Android.Widget.LinearLayout) GetChildAt(j);
                if (aChildView == null)
                {
                    break;
                }

                int nPos = j + i;

                if (m_nHoverOverItemPos < m_nOriginalItemPos)
                {
                    if (nPos == m_nHoverOverItemPos)
                    {
                        nHeight = m_nItemHeightExpanded;
                        mVerticalGravity = GravityFlags.Bottom;

                    }
                    else if (nPos == m_nOriginalItemPos)
                    {
                        nHeight = 1;
                    }

                }
                else if (m_nHoverOverItemPos == m_nOriginalItemPos)
                {

                }
                else if ((m_nHoverOverItemPos > m_nOriginalItemPos) & (m_nHoverOverItemPos < nLast))
                {
                    if (nPos == m_nHoverOverItemPos + 1)
                    {
                        nHeight = m_nItemHeightExpanded;
                        mVerticalGravity = GravityFlags.Bottom;

                    }
                    else if (nPos == m_nOriginalItemPos)
                    {
                        nHeight = 1;
                    }

                }
                else if (m_nOriginalItemPos != nLast)
                {
                    if (nPos == m_nOriginalItemPos)
                    {
                        nHeight = 1;
                    }
                    else if (nPos == nLast)
                    {
                        nHeight = m_nItemHeightExpanded;
                        mVerticalGravity = GravityFlags.Top;

                    }
                }

                ViewGroup.LayoutParams layoutParams = aChildView.LayoutParameters;
                layoutParams.Height = nHeight;
                aChildView.LayoutParameters = layoutParams;

                aChildView.SetVerticalGravity(mVerticalGravity);

                // The original row stays hidden for the whole drag, even when hovering over
                // itself, because the floating image stands in for it.
                aChildView.Visibility = (nPos == m_nOriginalItemPos) ? ViewStates.Invisible : ViewStates.Visible;

                j++;
            }
        }


        /*
         *  
         *  _unExpandViews
         * 
         *  Resets the list item heights to normal
         * 
         */
        private void _unExpandViews()
        {
            // Resets rows by child index from 0. When a child is missing, LayoutChildren is run
            // once and the lookup retried, so rows created by the re-layout are also reset; errors
            // from that attempt are ignored, and the loop stops when the child is still missing.
            int i = 0;

            while (true)
            {
                var vView = (Android.Widget.LinearLayout)GetChildAt(i);

                if (vView == null)
                {
                    try
                    {
                        LayoutChildren();

                        vView = (Android.Widget.LinearLayout)GetChildAt(i);
                    }
                    catch
                    {
                    }

                    if (vView == null)
                    {
                        // No more items

                        break;
                    }
                }

                var va = vView.LayoutParameters;
                va.Height = m_nItemHeightNormal;

                vView.LayoutParameters = va;
                vView.SetVerticalGravity(GravityFlags.NoGravity);
                vView.Visibility = ViewStates.Visible;

                i++;
            }


            // Redraws every row after their sizes and visibility change.
            InvalidateViews();
        }


        /*
         * 
         *  _scroll
         * 
         */

        private void _scroll(int y)
        {
            // Scrolls by one-twelfth of an item height per move event; with a 96 px item height
            // that is 8 px.
            int nScrollBy = 0;

            int nScrollRate =  m_nItemHeightNormal / 12;

                if (y < m_nItemHeightNormal)
                {

                    //within one item height of the top of the listview
                    if (FirstVisiblePosition > 0)
                    {
                        // Rows remain above the first visible one, so the list scrolls up at the
                        // full rate.
                        nScrollBy = -nScrollRate;
                    }

                    else
                    {

                        View firstView = (View)GetChildAt(0);
                        int firstViewTop = firstView.Top;
                        if (firstViewTop < 0)
                        {
                            // At the first item, the list scrolls up only as far as its hidden top
                            // part; Math.Max of two negatives picks the smaller step.
                            nScrollBy = Math.Max(-nScrollRate, firstViewTop);
                        }

                    }
                }
                else if (y >= Height - m_nItemHeightNormal)
                {
                    //within one item height of the bottom of the listview
                    int lastVisiblePosition = LastVisiblePosition;
                    if (lastVisiblePosition < Count - 1)
                    {
                        nScrollBy = nScrollRate;
                    }

                    else
                    {

                        var lastView = (View)GetChildAt(lastVisiblePosition - FirstVisiblePosition);
                        // The last row's bottom is computed with the expanded height, because it
                        // may be the enlarged drop site.
                        int lastViewBottom = lastView.Top + m_nItemHeightExpanded;
                        if (lastViewBottom > Height)
                        {
                            nScrollBy = Math.Min(nScrollRate, lastViewBottom - Height);
                        }
                    }
                }



            if (nScrollBy != 0)
            {
                // The scroll runs over 40 ms, so consecutive move events produce a continuous
                // scroll.
                SmoothScrollBy(nScrollBy, 40);
            }

        }

    }
}
