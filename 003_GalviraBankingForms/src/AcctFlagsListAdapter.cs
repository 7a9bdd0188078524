using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms {
	//
	// Summary:
	// Account Statement Entry Flag Selector List Adapter
	// 
	public sealed class AcctFlagsListAdapter : BaseAdapter {
		//
		// Constructor
		// 
		public AcctFlagsListAdapter() {
			// Starts empty so Count, GetIndex and GetView work before FlagItems is set; an empty
			// array gives zero rows.
			m_vFlagItems = new AcctStmtEntryFlagItem[0];
		}
		//
		// Summary:
		// All Account Statement Line Flag Items. By default this equals AcctStmtEntryFlagItems.Items
		// 
		public AcctStmtEntryFlagItem[] FlagItems {
			get {
				return m_vFlagItems;
			}
			set {
				// Only a new array reference triggers a refresh; changing entries inside the
				// current array does not notify the list, so assign a new array after edits.
				if (value != m_vFlagItems) {
					m_vFlagItems = value;
					NotifyDataSetChanged();
				}
			}
		}
		//
		// Summary:
		// Get drawable color for statement line flag
		// 
		public static Color GetColor(Context aContext, AcctStmtEntryFlag nFlag) {
			int nColorAttrId;
			switch (nFlag) {
			case AcctStmtEntryFlag.None:
				nColorAttrId = Resource.Attribute.bankingColorFlagNone;
				break;
			case AcctStmtEntryFlag.OK:
				nColorAttrId = Resource.Attribute.bankingColorFlagOK;
				break;
			case AcctStmtEntryFlag.Red:
				nColorAttrId = Resource.Attribute.bankingColorFlagRed;
				break;
			case AcctStmtEntryFlag.Blue:
				nColorAttrId = Resource.Attribute.bankingColorFlagBlue;
				break;
			case AcctStmtEntryFlag.Yellow:
				nColorAttrId = Resource.Attribute.bankingColorFlagYellow;
				break;
			case AcctStmtEntryFlag.Green:
				nColorAttrId = Resource.Attribute.bankingColorFlagGreen;
				break;
			case AcctStmtEntryFlag.Gray:
				nColorAttrId = Resource.Attribute.bankingColorFlagGray;
				break;
			case AcctStmtEntryFlag.Purple:
				nColorAttrId = Resource.Attribute.bankingColorFlagPurple;
				break;
			// Unknown flag values fall back to the None colour, so the lookup never fails for an
			// out-of-range enum value.
			default:
				nColorAttrId = Resource.Attribute.bankingColorFlagNone;
				break;
			}
			return BotTheme.GetColor(aContext, nColorAttrId);
		}
		//
		// Summary:
		// Get Adapter View position index for account statement line flag
		// 
		public int GetIndex(AcctStmtEntryFlag nFlag) {
			// Linear search returns the first matching row, or -1 when the flag is not in the
			// list.
			for (var i = 0; i < m_vFlagItems.Length; i++) {
				if (m_vFlagItems[i].Flag == nFlag) {
					return i;
				}
			}
			return -1;
		}
		//
		// Summary:
		// Get Account Statement Line Flag from Adapter View position index
		// 
		public AcctStmtEntryFlag GetFlag(int nPosition) {
			if (nPosition >= 0 && nPosition < m_vFlagItems.Length) {
				return m_vFlagItems[nPosition].Flag;
			}
			// An out-of-range position yields the flag value -1, which matches no defined flag and
			// feeds GetItemId for such rows.
			return (AcctStmtEntryFlag)(-1);
		}

		#region BaseAdapter

		//
		// There is no Java item object for a row.
		// 
		public override Java.Lang.Object GetItem(int nPosition) {
			return null;
		}
		//
		// Summary:
		// The Android Id for rows is the flag value of the row.  If this 
		// Adapter is refreshed then Android should restore the scroll position back 
		// to the current position.
		// 
		public override long GetItemId(int nPosition) {
			// Row ids are the flag values, so they stay stable across refreshes only while each
			// flag appears at most once in FlagItems.
			return (long)GetFlag(nPosition);
		}
		// 
		// Summary:
		// We use Ids for rows in this List.
		// 
		public override bool HasStableIds {
			get {
				return true;
			}
		}
		//
		// Number of rows in the list.
		// 
		public override int Count {
			get {
				return m_vFlagItems.Length;
			}
		}
		//
		// Creates and initializes each view in the list.
		// 
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView) {
			// Position must lie within FlagItems; an out-of-range position throws rather than
			// returning an empty row.
			var aFlagItem = m_vFlagItems[nPosition];

			View aRowView = aConvertView;
			if (aRowView == null) {
				// A recycled row view is reused as is, so every child set below must be set on
				// each call to clear values from the previous row.
				aRowView = Bot.Inflate(aParentView, Resource.Layout.acctflagslistitem);
			}

			ImageView aIconImage = aRowView.FindViewById<ImageView>(Android.Resource.Id.Icon);
			if (aIconImage != null) {
				// A null drawable clears the icon, so None and out-of-range flags show no image.
				aIconImage.SetImageDrawable(_GetFlagDrawable(aParentView.Context, aFlagItem.Flag));
			}

			TextView aTextView = aRowView.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (aTextView != null) {
				aTextView.Text = aFlagItem.Description;
			}

			return aRowView;
		}

		Drawable _GetFlagDrawable(Context aContext, AcctStmtEntryFlag nFlag) {
			// See if we already have the Drawable
			Drawable aImage = null;
			// Only flags strictly above None up to Purple get a drawable and are cached; this
			// relies on the enum ordering None < ... <= Purple.
			if (nFlag > AcctStmtEntryFlag.None && nFlag <= AcctStmtEntryFlag.Purple) {
				if (!m_vFlagDrawables.TryGetValue(nFlag, out aImage)) {
					// OK uses a theme icon; every other flag becomes a solid circle in its theme
					// colour.
					if (nFlag == AcctStmtEntryFlag.OK) {
						aImage = BotTheme.CreateIconDrawable(aContext, Resource.Drawable.ic_flag_ok);
					} else {
						var aShapeDrawable = new ShapeDrawable(new OvalShape());
						// Example: 20 dp at density 2.0 gives a 40 pixel circle.
						var nSize = Bot.ScaleDP(aContext, Flag_Size_DP);
						aShapeDrawable.SetIntrinsicWidth(nSize);
						aShapeDrawable.SetIntrinsicHeight(nSize);
						aShapeDrawable.Paint.Color = GetColor(aContext, nFlag);
						aImage = aShapeDrawable;
					}
					// Save the new image for reuse
					m_vFlagDrawables[nFlag] = aImage;
				}
			}
			return aImage;
		}
		//
		// Statement Entry Flag Items, sorted by Flag. 
		// 
		AcctStmtEntryFlagItem[] m_vFlagItems;
		//
		// Cached flag drawables
		// 
		Dictionary<AcctStmtEntryFlag, Drawable> m_vFlagDrawables = new Dictionary<AcctStmtEntryFlag, Drawable>(8);
		//
		// Size of a flag drawable in DP
		// 
		const double Flag_Size_DP = 20;
		#endregion
	}
}
