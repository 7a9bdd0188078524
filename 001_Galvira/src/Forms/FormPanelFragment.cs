using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Galvira.BotUtil;

namespace Galvira.Forms
	{
	/// <summary>
	///  Fragment for a form panel.
	///  </summary>
	class FormPanelFragment : BotFragment
		{
		#region Data
		//
		//===========================================================================

		private FormPanelImpl m_aFormPanel;
		/// <summary>
		/// The layout has to contain the content and toolbar_layout views that OnCreateView looks
		/// up.
		/// </summary>
		private int m_nLayoutResID;

		#endregion
		#region Constructor
		//
		//===========================================================================

		public FormPanelFragment(FormPanelImpl aFormPanel, int nLayoutResID)
			{
			m_aFormPanel = aFormPanel;
			m_nLayoutResID = nLayoutResID;
			}

		#endregion
		#region Properties
		//
		//===========================================================================

		/// <summary>
		/// Returns the form panel implementation belonging to this fragment.
		/// </summary>
		public FormPanelImpl FormPanel
			{
			get { return m_aFormPanel; }
			}

		#endregion
		#region Event Handlers
		//
		//===========================================================================

		/// <summary>
		/// Handles creation of the fragment's view.
		/// </summary>
		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
			{
			// The view is inflated without attaching it to the container, as Android requires for
			// a view returned from OnCreateView.
			View aView = aLayoutInflater.Inflate(m_nLayoutResID, aViewGroup, false);
			ViewGroup aContentView = (ViewGroup)aView.FindViewById(Resource.Id.content);
			ViewGroup aToolbarLayout = (ViewGroup)aView.FindViewById(Resource.Id.toolbar_layout);
			// The panel builds its components into the inflated content view, so the form exists
			// before the activity calls FormFillIn.
			m_aFormPanel.FormCreate(this, aLayoutInflater, aView, aContentView, aToolbarLayout);
			return aView;
			}

		/// <summary>
		/// Handles destruction of the fragment's view.
		/// </summary>
		public override void OnDestroyView()
			{
			// Lifecycle, result and context-menu callbacks are all passed straight to the panel,
			// which holds the form logic.
			m_aFormPanel.OnDestroyView();
			base.OnDestroyView();
			}

		/// <summary>
		/// Handles receipt of results from an activity.
		/// </summary>
		public override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
			{
			m_aFormPanel.OnActivityResult(nRequestCode, nResultCode, aIntent);
			}

		/// <summary>
		/// Handles creation of a context menu.
		/// </summary>
		public override void OnCreateContextMenu(IContextMenu aMenu, View aView, IContextMenuContextMenuInfo aMenuInfo)
			{
			m_aFormPanel.OnCreateContextMenu(aMenu, aView, aMenuInfo);
			}

		/// <summary>
		/// Handles a selection of a context menu items.
		/// </summary>
		public override bool OnContextItemSelected(IMenuItem aMenuItem)
			{
			return m_aFormPanel.OnContextItemSelected(aMenuItem);
			}

		#endregion
		}
	}
