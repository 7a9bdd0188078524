/*
 * Binds an array of docket entries to an Android list, where each row shows a status icon and a
 * line of text. Two historized icon kinds also change the row's background, text colour and
 * weight. SetItems swaps in a new array and tells the list to redraw. GetView reuses recycled rows
 * and sets every styled property on each call.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Graphics.Drawables;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class OnlineDocketListAdapter : BaseAdapter
	{
	private StatusIconSource m_aIconSource;
	/// <summary>
	/// Starts as an empty array, so Count is zero until SetItems is called.
	/// </summary>
	private OnlineDocketItem[] m_vItems;

	public OnlineDocketListAdapter(Context aContext) : base()
	{
		m_aIconSource = new StatusIconSource(aContext);
		m_vItems = new OnlineDocketItem[0];
	}

	public void SetItems(OnlineDocketItem[] vItems)
	{
		m_vItems = vItems;
		NotifyDataSetChanged();
	}

	public override int Count
	{
		get { return m_vItems.Length; }
	}

	/// <summary>
	/// Returns the position boxed as a Java long rather than the docket entry at that position.
	/// </summary>
	public override Java.Lang.Object GetItem(int nPosition)
	{
		return new Java.Lang.Long(nPosition);
	}

	public override long GetItemId(int nPosition)
	{
		return nPosition;
	}

	public override View GetView(int nPosition, View aView, ViewGroup aParentView)
	{
		if (aView == null)
		{
			aView = Bot.Inflate(aParentView, Resource.Layout.onlinedocket_listitem);
		}

		ImageView aIcon = aView.FindViewById<ImageView>(Android.Resource.Id.Icon);
		TextView aTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);

		// A position outside the array gives null here. The row is then drawn with no icon, no
		// text, the primary text colour and a transparent background.
		OnlineDocketItem aItem = _GetItem(nPosition);

		Drawable aIconDrawable = null;
		string sText = null;

		bool bBold = false;
		Color aTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, false);
		Color aBackgroundColor = Color.Transparent;

		if (aItem != null)
		{
			aIconDrawable = m_aIconSource.GetDocketIcon(aItem.Icon);
			sText = aItem.Text;

			// Historized alerts get bold primary text on the panel background. Historized
			// challenges keep normal weight but use the secondary text colour on the same
			// background.
			if (aItem.Icon == OnlineDocketIcon.AlertHistorized)
			{
				bBold = true;
				aBackgroundColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorBackgroundPanel, false);
				aTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, false);
			}
			else if (aItem.Icon == OnlineDocketIcon.ChallengeHistorized)
			{
				aBackgroundColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorBackgroundPanel, false);
				aTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextSecondary, false);
			}
		}
			
		// Each property is set on every call because a recycled row may still carry bold text or a
		// panel background from the item it showed before.
		aIcon.SetImageDrawable(aIconDrawable);
		aTextView.Text = sText;
		aTextView.SetTypeface(Typeface.Default, bBold ? TypefaceStyle.Bold : TypefaceStyle.Normal);
		aTextView.SetTextColor(aTextColor);
		aView.SetBackgroundColor(aBackgroundColor);

		return aView;
	}

	private OnlineDocketItem _GetItem(int nPos)
	{
		if (nPos >= 0 && nPos < m_vItems.Length)
		{
			return m_vItems[nPos];
		}
		return null;
	}

	} // class
} // namespace
