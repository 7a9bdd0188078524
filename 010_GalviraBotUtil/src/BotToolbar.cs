/*
 * An ActionMenuView that, each time it is measured with a bounded width, decides how many menu
 * items show as icons and sends the rest to the overflow menu. Only visible items with an icon can
 * become action items, and each takes 48 dp.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using AndroidX.AppCompat.Widget;

namespace Galvira.BotUtil
{
    public class BotToolbar : ActionMenuView
    {
        const int MENUITEM_WIDTH = 48;

        public BotToolbar(Context aContext) : base(aContext)
        {
        }

        public BotToolbar(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
        {
        }

        protected BotToolbar(System.IntPtr p, JniHandleOwnership h) : base(p, h)
        {
        }

        protected override void OnMeasure(int nWidthMeasureSpec, int nHeightMeasureSpec)
        {
            MeasureSpecMode eModeWidth = MeasureSpec.GetMode(nWidthMeasureSpec);
            int nSizeWidth = MeasureSpec.GetSize(nWidthMeasureSpec);

            // Padding is removed first, so only the content width counts toward the action slots.
            nSizeWidth -= PaddingLeft + PaddingRight;

            // With an unspecified width no limit is known, so the items keep their current
            // show-as-action settings.
            if (eModeWidth == MeasureSpecMode.Exactly || eModeWidth == MeasureSpecMode.AtMost)
            {
                _UpdateMenuItems(nSizeWidth);
            }
            
            // The base measure runs after the update, so its layout sees the new settings.
            base.OnMeasure(nWidthMeasureSpec, nHeightMeasureSpec);
        }

        private void _UpdateMenuItems(int nWidthSize)
        {
            int nWidthSizeDP = Bot.UnscaleDP(Context, nWidthSize);
            // Example: 200 dp gives 4 slots; if five icon items are visible, or any visible item
            // lacks an icon, one slot is kept for the overflow button, leaving 3.
            int nMaxActionItems = nWidthSizeDP / MENUITEM_WIDTH;

            IMenu aMenu = Menu;
            int nMenuItemCount = aMenu.Size();

            if (_VisibleActionItems() > nMaxActionItems || _NeedOverflowMenu())
            {
                nMaxActionItems--;
            }

            // Slots go to icon items in menu order; every other item, hidden ones included, is set
            // to Never.
            for (int i = 0; i < nMenuItemCount; i++)
            {
                IMenuItem aMenuItem = aMenu.GetItem(i);
                if (aMenuItem.Icon != null && aMenuItem.IsVisible && nMaxActionItems > 0)
                {
                    aMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
                    nMaxActionItems--;
                }
                else
                {
                    aMenuItem.SetShowAsAction(ShowAsAction.Never);
                }
            }
        }

        private int _VisibleActionItems()
        {
            IMenu aMenu = Menu;
            int nMenuItemCount = aMenu.Size();

            int nVisibleActionItems = 0;
            for (int i = 0; i < nMenuItemCount; i++)
            {
                IMenuItem aMenuItem = aMenu.GetItem(i);
                if (aMenuItem.IsVisible && aMenuItem.Icon != null)
                {
                    nVisibleActionItems++;
                }
            }

            return nVisibleActionItems;
        }

        private bool _NeedOverflowMenu()
        {
            IMenu aMenu = Menu;
            int nMenuItemCount = aMenu.Size();

            for (int i = 0; i < nMenuItemCount; i++)
            {
                IMenuItem aMenuItem = aMenu.GetItem(i);
                // A visible item without an icon can only appear in the overflow menu, so the
                // overflow button is needed.
                if (aMenuItem.IsVisible && aMenuItem.Icon == null)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
