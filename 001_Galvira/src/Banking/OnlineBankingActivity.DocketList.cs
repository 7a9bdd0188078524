using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Util;
using Android.Widget;

using Button = Android.Widget.Button;
using CheckBox = Android.Widget.CheckBox;
using EditText = Android.Widget.EditText;
using LinearLayout = Android.Widget.LinearLayout;
using ListView = Android.Widget.ListView;
using RadioButton = Android.Widget.RadioButton;
using RadioGroup = Android.Widget.RadioGroup;
using TextView = Android.Widget.TextView;
using ScrollView = Android.Widget.ScrollView;

using Galvira.BluetoothHHD;
using Galvira.FinTS;
using Galvira.FinModel;
using Galvira.Crypto;
using Galvira.Swift;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal sealed class OnlineDocketListItem
	{
		private OnlineDocketIcon m_nIcon;
		public OnlineDocketIcon Icon
		{
			get { return m_nIcon; }
		}

		private String m_sText;
		public String Text
		{
			get { return m_sText; }
		}

		public OnlineDocketListItem(OnlineDocketIcon nIcon, String sText)
		{
			m_nIcon = nIcon;
			m_sText = sText;
		}
	}

	internal class OnlineDocketListAdapter : BaseAdapter
	{
        private const String LOGTAG = "OnlineDocketListAdapter";

		private const int ID_IMAGEVIEW = 4711;
		private const int ID_TEXTVIEW = 4712;
		private const double DOCKET_TEXT_SIZE = 14.0;

		private List<OnlineDocketListItem> m_vItems;
		private OnlineBankingActivity m_aDocket;
		private double m_nScale;

		public OnlineDocketListAdapter(OnlineBankingActivity aDocket)
			: base()
		{
			m_vItems = new List<OnlineDocketListItem>();
			m_aDocket = aDocket;
			m_nScale = aDocket.Resources.DisplayMetrics.Density;
		}

		public override int Count
		{
			get { return m_vItems.Count; }
		}

		/// <summary>
		/// Items are plain C# objects, not Java objects, so none is handed out; rows are drawn from
		/// m_vItems directly.
		/// </summary>
		public override Java.Lang.Object GetItem(int nPosition)
		{
			Log.Error(LOGTAG, "GetItem(" + nPosition.ToString() + ")");
			return null;
		}
	
		public override long GetItemId(int nPosition)
		{
			return nPosition;
		}

		/// <summary>
		/// Each add redraws the list, so a long log grows one row at a time in order.
		/// </summary>
		public void Add(OnlineDocketListItem aItem)
		{
			m_vItems.Add(aItem);
			NotifyDataSetChanged();
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			View result = aConvertView;
			ImageView aImageView = null;
			TextView aTextView = null;

			if (result == null)
			{
				int nPadding = Bot.ScaleDP(aParentView.Context, 2);
				LinearLayout aLayout = new LinearLayout(aParentView.Context);
				aLayout.LayoutParameters = new AbsListView.LayoutParams(
					LinearLayout.LayoutParams.MatchParent, 
					LinearLayout.LayoutParams.WrapContent);
				aLayout.Orientation = Orientation.Horizontal;
				aLayout.SetPadding(nPadding, nPadding, nPadding, nPadding);

				aImageView = new ImageView(aParentView.Context);
				aImageView.Id = ID_IMAGEVIEW;
				LinearLayout.LayoutParams aLayout1LP = new LinearLayout.LayoutParams(
					Bot.ScaleDP(aParentView.Context, 24),
					Bot.ScaleDP(aParentView.Context, 24));
				aLayout1LP.SetMargins(0, 0, Bot.ScaleDP(aParentView.Context, 4), 0);
				aLayout1LP.Gravity = GravityFlags.Top;
				aImageView.LayoutParameters = aLayout1LP;
				aImageView.SetScaleType(ImageView.ScaleType.Center);
				aImageView.SetAdjustViewBounds(false);

				aTextView = new TextView(aParentView.Context);
				aTextView.Id = ID_TEXTVIEW;
				LinearLayout.LayoutParams aLayout2LP = new LinearLayout.LayoutParams(
					LinearLayout.LayoutParams.WrapContent,
					LinearLayout.LayoutParams.WrapContent);
				aLayout2LP.Gravity = GravityFlags.CenterVertical;
                // Weight 1 lets the text take all width left after the 24 dp icon and its 4 dp
                // margin, so long lines wrap.
                aLayout2LP.Weight = 1.0f;
				aTextView.LayoutParameters = aLayout2LP;
				aTextView.TextSize = (float)DOCKET_TEXT_SIZE;

				aLayout.AddView(aImageView);
				aLayout.AddView(aTextView);
                result = aLayout;
            }
            else
            {
                // Child views are found by the fixed ids given when the row was built; a convert
                // view built any other way yields null here and is only logged.
                aImageView = (ImageView)result.FindViewById(ID_IMAGEVIEW);
                aTextView = (TextView)result.FindViewById(ID_TEXTVIEW);
            }

			OnlineDocketListItem aItem = _GetItem(nPosition);

			Bitmap aIconBitmap = null;
			String sText = null;
			bool bIsHeading = false;

			// Plain-line colours are the default; they stay in force when the position has no
			// item, so an out-of-range row is drawn blank rather than throwing.
			Color aTextColor = m_aDocket.Resources.GetColor(Resource.Color.txtOnlineDocketLine);
			Color aLineColor = m_aDocket.Resources.GetColor(Resource.Color.bkgOnlineDocketLine);

			if (aItem != null)
			{
				aIconBitmap = m_aDocket.GetDocketIconBitmap(aItem.Icon);
				sText = aItem.Text;
				// Only Heading1 is drawn bold, while Heading1 and Heading2 both get the title text
				// and background colours.
				bIsHeading = (aItem.Icon == OnlineDocketIcon.Heading1);

				if (aItem.Icon == OnlineDocketIcon.Heading1 || aItem.Icon == OnlineDocketIcon.Heading2)
				{
					aTextColor = m_aDocket.Resources.GetColor(Resource.Color.txtOnlineDocketTitle);
					aLineColor = m_aDocket.Resources.GetColor(Resource.Color.bkgOnlineDocketTitle);
				}
			}
			else
			{
				Log.Error(LOGTAG, "No item at position!");
			}

			if (aImageView != null)
			{
				// A null bitmap is passed on when there is no item, which clears any icon left
				// over from a recycled row.
				aImageView.SetImageBitmap(aIconBitmap);
			}
			else
			{
				Log.Error(LOGTAG, "ID_IMAGEVIEW not found!");
			}

			if (aTextView != null)
			{
				aTextView.Text = sText;
				// Views are recycled through aConvertView, so bold, colour and text must be set on
				// every call; a reused heading row would otherwise keep its bold face on a plain
				// line.
				aTextView.Paint.FakeBoldText = bIsHeading;
				aTextView.SetTextColor(aTextColor);
			}
			else
			{
				Log.Error(LOGTAG, "ID_TEXTVIEW not found!");
			}

			// The background is set on every call for the same reason: a recycled row must not
			// keep the title colour of the heading it last showed.
			result.SetBackgroundColor(aLineColor);
			return result;
		}

		/// <summary>
		/// Returns null for any position outside the list instead of throwing.
		/// </summary>
		private OnlineDocketListItem _GetItem(int nPos)
		{
			return ((nPos >= 0) && (nPos < m_vItems.Count)) ? m_vItems[nPos] : null;
		}
	}
}
