/*
 * A ListView whose rows can be reordered by dragging them from a grab zone at the right edge. A
 * touch-down in that zone is intercepted, and the row is copied into a bitmap shown in a separate
 * floating window. OnTouchEvent then moves that window with the finger, works out the row under
 * it, resizes visible rows to open a gap, and autoscrolls near the edges. On release the floating
 * window is removed, the rows are restored, and ListSorted reports the start and drop positions;
 * no adapter data is changed here. A non-null m_aDragView marks an active drag.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Util;

namespace Galvira.BotUtil
{
    public class BotSortableListView : ListView
    {
        /// <summary>
        /// Raised once per completed drag, when the finger lifts, with the row's starting position
        /// and the clamped position it was dropped at; a cancelled gesture raises nothing.
        /// </summary>
        public event System.EventHandler<BotListSortedEventArgs> ListSorted;

        public BotSortableListView(System.IntPtr p, Android.Runtime.JniHandleOwnership h) : base(p, h)
        {
            _Init();
        }

        public BotSortableListView(Context aContext) : base (aContext)
        {
            _Init();
        }

        public BotSortableListView(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
        {
            _Init();
        }

        public BotSortableListView(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
        {
            _Init();
        }

        private void _Init()
        {
            SetItemHeightDP(48);
        }

        public int ItemHeight
        {
            get { return m_nItemHeightNormal; }
        }

        /// <summary>
        /// All three heights come from one value so they stay consistent; if ScaleDP turns 48 dp
        /// into 96 px, the half height is 48 and the expanded height is 192. Rows are assumed to
        /// share the normal height, since the position math divides by it.
        /// </summary>
        public void SetItemHeightDP(int nDP)
        {
            m_nItemHeightNormal = Bot.ScaleDP(Context, nDP);
            m_nItemHeightHalve = m_nItemHeightNormal / 2;

            m_nItemHeightExpanded = m_nItemHeightNormal * 2;
        }

        /// <summary>
        /// Only a touch-down can start a drag; returning true for it routes the rest of the gesture
        /// to OnTouchEvent instead of the list's own scrolling and clicks.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ev.Action == MotionEventActions.Down)
            {
                int nX = (int)ev.GetX();
                int nY = (int)ev.GetY();

                // The grab zone is the rightmost 56 dp; with Width 1080 and a 168 px zone, touches
                // with X above 912 qualify.
                int nXHandle = Bot.ScaleDP(Context, 56);
                if ((Width - nX) < nXHandle)
                {
                    int nPosition = PointToPosition(nX, nY);
                    if (nPosition != InvalidPosition && Adapter.IsEnabled(nPosition))
                    {
                        // Raw minus local coordinates gives the list's own top-left corner on
                        // screen, which is used to place the floating window.
                        m_nScreenOffsetX = (int)ev.RawX - nX;
                        m_nScreenOffsetY = (int)ev.RawY - nY;

                        // The row at adapter position nPosition is the child at index nPosition
                        // minus FirstVisiblePosition; it must be a ViewGroup or this cast throws.
                        ViewGroup aGrabbedView = (ViewGroup)(GetChildAt(nPosition - FirstVisiblePosition));
                        // The distance from the row's top to the finger is kept so the floating
                        // image follows the finger without jumping.
                        m_nDragItemOffsetY = nY - aGrabbedView.Top;

                        m_nOriginalItemPos = nPosition;

                        _startDragging(aGrabbedView);

                        return true;
                    }
                }
            }

            return base.OnInterceptTouchEvent(ev);
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            // Without a floating view no drag is in progress, so normal list behaviour applies.
            if (m_aDragView == null)
            {
                return base.OnTouchEvent(ev);
            }

            MotionEventActions eAction = ev.Action;

            int nY = (int)ev.GetY();
            // Subtracting the grab offset turns the finger Y into the Y of the dragged row's top
            // edge within the list.
            int nDragPointDistanceToItemY = nY - m_nDragItemOffsetY;

            // X stays at the list's left edge, so the image only moves vertically.
            m_aWindowParams.X = m_nScreenOffsetX;
            m_aWindowParams.Y = m_nScreenOffsetY + nDragPointDistanceToItemY;
            m_aWindowManager.UpdateViewLayout(m_aDragView, m_aWindowParams);

            // Probing at the middle of the dragged image makes the target change when that middle,
            // not the finger, crosses a row boundary.
            int nPosition = _PointToPosition(nDragPointDistanceToItemY + m_nItemHeightHalve);

            switch (eAction)
            {
                case MotionEventActions.Down:
                    m_nHoverOverItemPos = nPosition;
                    _expandViews();
                    break;

                case MotionEventActions.Move:
                    // Row heights are rewritten only when the target changes, but autoscroll runs
                    // on every move.
                    if (nPosition != m_nHoverOverItemPos)
                    {
                        m_nHoverOverItemPos = nPosition;
                        _expandViews();
                    }
                    _scroll(nY);
                    break;

                case MotionEventActions.Up:
                    _stopDragging();
                    _unExpandViews();
                    // nPosition is the last probed target, already clamped to the list's range.
                    OnListSorted(new BotListSortedEventArgs(m_nOriginalItemPos, nPosition));
                    break;

                case MotionEventActions.Cancel:
                    _stopDragging();
                    _unExpandViews();
                    break;
            }

            // Every event of an active drag is consumed, so the list does not scroll or click
            // underneath it.
            return true;
        }

        protected virtual void OnListSorted(BotListSortedEventArgs e)
        {
            if (ListSorted != null)
            {
                ListSorted(this, e);
            }
        }

        /// <summary>
        /// Maps a list-relative Y to an adapter position by dividing by row height plus divider.
        /// Example: rows 96 px, divider 2, first child top -30, first visible position 4 and y 200
        /// give (200+30)/98 = 2, so position 6. At least one child must exist, since child 0 is
        /// read.
        /// </summary>
        private int _PointToPosition(int y)
        {
            View aFirstView = GetChildAt(0);
            int nFirstPos = FirstVisiblePosition;
            int nPos = (y - aFirstView.Top) / (m_nItemHeightNormal + DividerHeight) + nFirstPos;

            // When the list has scrolled so the starting row is above the first visible row, the
            // result is shifted back by one.
            if (nFirstPos > m_nOriginalItemPos)
            {
                nPos -= 1;
            }

            // The result is clamped to 0..Count-1, so a drop above or below all rows lands on the
            // first or last row.
            if (nPos < 0)
            {
                nPos = 0;
            }
            if (nPos >= Count)
            {
                nPos = Count - 1;
            }

            return nPos;
        }

        private void _startDragging(ViewGroup aGrabbedView)
        {
            // A floating view left from an earlier drag is removed before a new one is made.
            _stopDragging();

            m_aWindowParams = new WindowManagerLayoutParams();
            // Top-left gravity makes X and Y absolute screen offsets, matching the raw-coordinate
            // offsets taken on touch-down.
            m_aWindowParams.Gravity = GravityFlags.Top|GravityFlags.Left;

            m_aWindowParams.X = m_nScreenOffsetX;
            m_aWindowParams.Y = aGrabbedView.Top + m_nScreenOffsetY;

            m_aWindowParams.Height = WindowManagerLayoutParams.WrapContent;
            m_aWindowParams.Width = WindowManagerLayoutParams.WrapContent;

            // NotTouchable and NotFocusable let touches keep reaching the list under the floating
            // window; LayoutInScreen and LayoutNoLimits let the window be placed anywhere, even
            // partly off screen.
            m_aWindowParams.Flags = WindowManagerFlags.NotFocusable | WindowManagerFlags.NotTouchable | WindowManagerFlags.KeepScreenOn | WindowManagerFlags.LayoutInScreen | WindowManagerFlags.LayoutNoLimits;
            m_aWindowParams.Format = Format.Translucent;
            m_aWindowParams.WindowAnimations = 0;

            Context aContext = Context;

            aGrabbedView.DrawingCacheEnabled = true;
            // The cache bitmap is copied before the cache is disabled and destroyed, so the
            // snapshot outlives it.
            Bitmap aBitmap = Bitmap.CreateBitmap(aGrabbedView.DrawingCache);
            aGrabbedView.DrawingCacheEnabled = false;
            aGrabbedView.DestroyDrawingCache();


            Color aColor = CacheColorHint;

            ImageView aImageView = new ImageView(aContext);
            aImageView.SetImageBitmap(aBitmap);
            // Alpha 192 of 255 makes the list's cache colour hint about three quarters opaque
            // behind the snapshot.
            aImageView.SetBackgroundColor(new Color(aColor.R, aColor.G, aColor.B, 192));

            var aWindowService = aContext.GetSystemService(Context.WindowService);
            m_aWindowManager = Android.Runtime.Extensions.JavaCast<IWindowManager>(aWindowService);
            m_aWindowManager.AddView(aImageView, m_aWindowParams);

            m_aDragView = aImageView;
        }

        /// <summary>
        /// Does nothing when no drag is active; clearing m_aDragView is what makes OnTouchEvent
        /// fall back to normal handling.
        /// </summary>
        private void _stopDragging()
        {
            if (m_aDragView != null)
            {
                m_aWindowManager.RemoveView(m_aDragView);
                m_aDragView.SetImageDrawable(null);
                m_aDragView.Dispose();
                m_aDragView = null;
            }
        }

        /// <summary>
        /// Resizes each visible row to show where the dragged row would land: the starting row
        /// shrinks to 1 px and is hidden, and one row doubles its height, with gravity pushing its
        /// content to one side. Example: start 2, target 5, Count 10: row 6 doubles with its
        /// content at the bottom, so the gap opens above it.
        /// </summary>
        private void _expandViews()
        {
            int nFirstPos = FirstVisiblePosition;
            // nCount holds the last valid index, not the row count.
            int nCount = Count - 1;

            int i = 0;
            // The walk ends when GetChildAt runs out or returns something that is not a
            // LinearLayout; only LinearLayout rows are resized.
            while (true)
            {
                int nHeight = m_nItemHeightNormal;
                GravityFlags eGravity = GravityFlags.NoGravity;

                LinearLayout aLayout = GetChildAt(i) as LinearLayout;
                if (aLayout == null)
                {
                    break;
                }

                int nPos = i + nFirstPos;
                // When dragging upward, the target row itself opens the gap above its content.
                if (m_nHoverOverItemPos < m_nOriginalItemPos)
                {
                    if (nPos == m_nHoverOverItemPos)
                    {
                        nHeight = m_nItemHeightExpanded;
                        eGravity = GravityFlags.Bottom;
                    }
                    else if (nPos == m_nOriginalItemPos)
                    {
                        nHeight = 1;
                    }
                }
                else if (m_nHoverOverItemPos != m_nOriginalItemPos)
                {
                    // When dragging downward to any row but the last, the row after the target
                    // opens the gap.
                    if ((m_nHoverOverItemPos > m_nOriginalItemPos) && (m_nHoverOverItemPos < nCount))
                    {
                        if (nPos == m_nHoverOverItemPos + 1)
                        {
                            nHeight = m_nItemHeightExpanded;
                            eGravity = GravityFlags.Bottom;
                        }
                        else if (nPos == m_nOriginalItemPos)
                        {
                            nHeight = 1;
                        }
                    }
                    else if (m_nOriginalItemPos != nCount)
                    {
                        // When the target is the last row, that row doubles with its content at
                        // the top, opening the gap below it; if the starting row is itself the
                        // last, no row expands.
                        if (nPos == m_nOriginalItemPos)
                        {
                            nHeight = 1;
                        }
                        else if (nPos == nCount)
                        {
                            nHeight = m_nItemHeightExpanded;
                            eGravity = GravityFlags.Top;
                        }
                    }
                }

                ViewGroup.LayoutParams aLayoutParams = aLayout.LayoutParameters;
                aLayoutParams.Height = nHeight;
                aLayout.LayoutParameters = aLayoutParams;

                aLayout.SetVerticalGravity(eGravity);
                // The starting row stays hidden for the whole drag, because the floating image
                // stands in for it.
                aLayout.Visibility = (nPos == m_nOriginalItemPos) ? ViewStates.Invisible : ViewStates.Visible;

                ++i;
            }
        }

        /// <summary>
        /// Undoes _expandViews on every child, restoring the normal height, no gravity and
        /// visibility.
        /// </summary>
        private void _unExpandViews()
        {
            int i = 0;
            while (true)
            {
                LinearLayout aLayout = GetChildAt(i) as LinearLayout;
                if (aLayout == null)
                {
                    // A missing child triggers one LayoutChildren pass and a retry at the same
                    // index; any exception there is ignored, and the loop ends if the child is
                    // still missing.
                    try
                    {
                        LayoutChildren();
                        aLayout = GetChildAt(i) as LinearLayout;
                    }
                    catch { }

                    if (aLayout == null)
                    {
                        break;
                    }
                }

                ViewGroup.LayoutParams aLayoutParams = aLayout.LayoutParameters;
                aLayoutParams.Height = m_nItemHeightNormal;
                aLayout.LayoutParameters = aLayoutParams;
                aLayout.SetVerticalGravity(GravityFlags.NoGravity);
                aLayout.Visibility = ViewStates.Visible;

                ++i;
            }

            // Forces the visible rows to redraw after their layout params were reset.
            InvalidateViews();
        }

        /// <summary>
        /// Autoscrolls when the finger is within one row height of the top or bottom edge, moving a
        /// twelfth of a row per event; for 96 px rows that is 8 px over 40 ms.
        /// </summary>
        private void _scroll(int y)
        {
            int nSpeed = 0;
            int nStepDistance = m_nItemHeightNormal / 12;

            if (y < m_nItemHeightNormal)
            {
                if (FirstVisiblePosition > 0)
                {
                    nSpeed = - nStepDistance;
                }
                else
                {
                    View aTopChild = GetChildAt(0);
                    int nTop = aTopChild.Top;
                    if (nTop < 0)
                    {
                        // At the very top, the scroll is limited to the hidden part of the first
                        // row; a top of -5 gives -5 rather than -8, so it stops flush.
                        nSpeed = System.Math.Max(-nStepDistance, nTop);
                    }
                }
            }
            else if (y >= (Height - m_nItemHeightNormal))
            {
                if (LastVisiblePosition < Count - 1)
                {
                    nSpeed = nStepDistance;
                }
                else
                {
                    // At the last row, scrolling continues until that row's top plus the expanded
                    // height fits, so a doubled last row can be shown in full.
                    View aBottomChild = GetChildAt(LastVisiblePosition - FirstVisiblePosition);
                    int nBottom = aBottomChild.Top + m_nItemHeightExpanded;
                    if (nBottom > Height)
                    {
                        nSpeed = System.Math.Min(nStepDistance, nBottom - Height);
                    }
                }
            }

            if (nSpeed != 0)
            {
                SmoothScrollBy(nSpeed, 40);
            }
        }

        private int m_nItemHeightNormal;
        private int m_nItemHeightExpanded;
        private int m_nItemHeightHalve;

        /// <summary>
        /// The list's top-left corner on screen, taken at touch-down.
        /// </summary>
        private int m_nScreenOffsetX;
        private int m_nScreenOffsetY;
        private int m_nDragItemOffsetY;

        /// <summary>
        /// Adapter positions of the row being dragged and of the row currently targeted.
        /// </summary>
        private int m_nOriginalItemPos;
        private int m_nHoverOverItemPos;

        private IWindowManager m_aWindowManager;
        private WindowManagerLayoutParams m_aWindowParams;
        private ImageView m_aDragView;
    }
}
