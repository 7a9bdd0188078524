/*
 * Gives a LinearLayout a checked state that lists and drawable selectors can read through
 * ICheckable. The Checked setter stores the flag and, only when it changes, asks Android to
 * rebuild the drawable state. OnCreateDrawableState then adds the checked state, so a state-list
 * background can draw its checked look. Every constructor, including the JNI handle one, ends in
 * _Init, which sets the themed background.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Widget;
using Android.Util;
using Android.Views;
using Android.Runtime;

namespace Galvira.BotUtil
{

public class BotCheckableLinearLayout : LinearLayout, ICheckable
{
    private bool m_fChecked;

    private static readonly int[] CHECKED_STATE_SET = { Android.Resource.Attribute.StateChecked };


    public BotCheckableLinearLayout(IntPtr p, JniHandleOwnership h) : base(p, h)
    {
        _Init();
    }

    public BotCheckableLinearLayout(Context aContext) : base(aContext)
    {
        _Init();
    }
    public BotCheckableLinearLayout(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
    {
        _Init();
    }
    public BotCheckableLinearLayout(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
    {
        _Init();
    }


    public bool Checked
    {
        get
        {
            return m_fChecked;
        }
        set
        {
            // Equal values are skipped so that setting the same state again does not refresh the
            // drawable state or redraw.
            if (value != m_fChecked)
            {
                m_fChecked = value;
                RefreshDrawableState();
            }
        }
    }

    public void Toggle()
    {
        Checked = !m_fChecked;
    }

    protected override int[] OnCreateDrawableState(int nExtraSpace)
    {
        // One extra slot is reserved so MergeDrawableStates has room to append the checked state
        // without resizing the array.
        int[] aStates = base.OnCreateDrawableState(nExtraSpace + 1);
        if (m_fChecked)
        {
            MergeDrawableStates(aStates, CHECKED_STATE_SET);
        }

        return aStates;
    }

    private void _Init()
    {
        // Any background given in XML is overwritten here, because _Init runs after the base
        // constructor has applied the attributes.
        Color tBackgroundColor = BotTheme.GetColor(Context, Resource.Attribute.shinyColorBackground, false);
        ColorDrawable aColorDrawable = new ColorDrawable(tBackgroundColor);
        var aDrawable = BotTheme.CreateStateBackgroundDrawable(Context, aColorDrawable);
        Background = aDrawable;
    }

}

}
