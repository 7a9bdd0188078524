/*
 * Adapts the model's TanLists collection to list rows that show a status icon, the list number and
 * the contact name. It reads the live collection on every call instead of copying it, so
 * NotifyDataSetChanged is enough to show changes. Every item id is 0 and ids are reported as not
 * stable. The three status bitmaps are loaded once, on first use, and shared by all rows.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

using Galvira;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Swift;

namespace Galvira.Banking {
	using RefreshReason = MainActivity.RefreshReason;

	internal class ViewTanListsListAdapter : BaseAdapter
	{
		private MainActivity m_aMainActivity;
		private LayoutInflater m_aInflater;
		private TanLists m_aTanLists;

		/// <summary>
		/// All three icons are loaded together on the first _GetTanListIcon call and reused after
		/// that.
		/// </summary>
		private Bitmap m_aSuccessIcon;
		private Bitmap m_aWarnIcon;
		private Bitmap m_aFailIcon;

		public ViewTanListsListAdapter(MainActivity aMainActivity, LayoutInflater aInflater, TanLists aTanLists)
		{
			m_aMainActivity = aMainActivity;
			m_aInflater = aInflater;
			m_aTanLists = aTanLists;
		}

		public override int Count
		{
			get { return m_aTanLists.Count; }
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}

		public override long GetItemId(int nPosition)
		{
			return 0L;
		}

		public override bool HasStableIds
		{
			get { return false; }
		}

		public TanList GetTanListAt(int nPosition)
		{
			// Positions outside 0 to Count-1 give null instead of reaching the collection.
			if (nPosition < 0 || nPosition >= m_aTanLists.Count) return null;
			return m_aTanLists.TanListAt(nPosition);
		}

		private Bitmap _GetTanListIcon(TanList aTanList)
		{
			Bitmap aBitmap = null;

			if (m_aSuccessIcon == null){
				m_aSuccessIcon	= m_aMainActivity.LoadIcon(Resource.Drawable.ic_success);
				m_aWarnIcon		= m_aMainActivity.LoadIcon(Resource.Drawable.ic_warn);
				m_aFailIcon		= m_aMainActivity.LoadIcon(Resource.Drawable.ic_error);
			}

			// An active list with TANs available gets the success icon, an active list with none
			// gets the warning icon, and any status other than Active gets the error icon. For
			// example, an active list with Available 0 shows the warning icon.
			if (aTanList.Status == TanListStatus.Active) {
				if (aTanList.Available > 0)
					aBitmap = m_aSuccessIcon;
				else
					aBitmap = m_aWarnIcon;
			}
			else {
				aBitmap = m_aFailIcon;
			}

			return aBitmap;
		}

		public override View GetView(int nPosition, View aView, ViewGroup aParentView)
		{
			TanList aTanList = GetTanListAt(nPosition);

			if (aView == null){
				aView = m_aInflater.Inflate(
					Resource.Layout.view_tanlistitem,
					aParentView, false);
			}

			ImageView aImageStatus = (ImageView) aView.FindViewById(Resource.Id.imageStatus);
			// Each view lookup is null-checked, so a row layout that lacks one of these ids still
			// fills the others.
			if (aImageStatus != null) {
				aImageStatus.SetImageBitmap(_GetTanListIcon(aTanList));
			}

			TextView aLabelNumber = (TextView) aView.FindViewById(Android.Resource.Id.text1);
			if (aLabelNumber != null) {
				aLabelNumber.Text = aTanList.Number;
			}

			TextView aLabelContactName = (TextView) aView.FindViewById(Android.Resource.Id.text2);
			if (aLabelContactName != null) {
				aLabelContactName.Text = aTanList.ContactName;
			}

			return aView;
		}
	}
}
