/*
 * A plain class that mirrors part of the fragment lifecycle for an activity that drives it by
 * hand. AttachActivity and DetachActivity wrap OnAttach and OnDetach around the held activity.
 * CreateView builds the view once through OnCreateView and caches it, and DestroyView calls
 * OnDestroyView before disposing and dropping the view. The virtual hooks do nothing by default,
 * and Resources and GetString return null while no activity is attached.
 */
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Android.Widget;
using Android.Runtime;
using Android.Util;
using Android.Views;

namespace Galvira.BotUtil
{
	public class BotFragment
	{
		private Activity m_aActivity;
		private View m_aView;

		public Activity Activity
		{
			get
			{
				return m_aActivity;
			}
		}

		public View View
		{
			get
			{
				return m_aView;
			}
		}

		public Resources Resources
		{
			get
			{
				if (m_aActivity == null)
					return null;
				else
					return m_aActivity.Resources;
			}
		}

		public string GetString(int nResID)
		{
			if (m_aActivity != null)
				return m_aActivity.GetString(nResID);
			else
				return null;
		}

		public virtual void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo)
		{
		}

		public virtual bool OnContextItemSelected(IMenuItem aMenuItem)
		{
			return false;
		}

		public virtual View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
		{
			return null;
		}

		public virtual void OnActivityCreated()
		{
		}

		public virtual void OnDestroyView()
		{
		}

		public virtual void OnStart()
		{
		}

		public virtual void OnStop()
		{
		}

		public virtual void OnAttach(Activity aActivity)
		{
		}

		public virtual void OnDetach()
		{
		}

		public virtual void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
		{
		}

		internal void AttachActivity(Activity aActivity)
		{
			// Attaching while already attached first runs OnDetach for the old activity.
			DetachActivity();

			m_aActivity = aActivity;
			OnAttach(m_aActivity);
		}

		internal void DetachActivity()
		{
			if (m_aActivity != null)
			{
				OnDetach();
				m_aActivity = null;
			}
		}

		internal View CreateView(ViewGroup aViewGroup)
		{
			if (m_aView == null)
				m_aView = OnCreateView(m_aActivity.LayoutInflater, aViewGroup, null);
			return m_aView;
		}

		internal void DestroyView()
		{
			if (m_aView != null)
			{
				OnDestroyView();
				// Disposed only after OnDestroyView, so the hook can still reach View.
				m_aView.Dispose();
				m_aView = null;
			}
		}
	}
}
