using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.ObjectContextMenuItemKey

	/// <summary>
	/// The key that chooses a context menu item without the menu.
	/// </summary>
	public enum ObjectContextMenuItemKey
	{
		None, Plus, Minus
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.BaseContextMenuItem

	/// <summary>
	/// An entry of a context menu: an item or a separator.
	/// </summary>
	public abstract class BaseContextMenuItem
	{
		public enum ItemType
		{
			Item, Separator
		}

		private ItemType m_nMenuItemType;

		protected BaseContextMenuItem(ItemType nMenuItemType)
		{
			m_nMenuItemType = nMenuItemType;
		}

		public ItemType MenuItemType
		{
			get { return m_nMenuItemType; }
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelContextMenuItem

	/// <summary>
	/// An item of a context menu over the selected model objects. Before the menu shows,
	/// EndEnabledIteration sets Enabled from the selection; choosing it calls OnActivated.
	/// </summary>
	public class ModelContextMenuItem : BaseContextMenuItem
	{
		private string m_sID;
		private string m_sName;
		private string m_sIconName;
		private bool m_fEnabled;
		private bool m_fOpensDialog;
		private ObjectContextMenuItemKey m_nShortCutKeys;
		internal ModelContextMenu m_aMenu;

		protected ModelContextMenuItem(string sID) : base(ItemType.Item)
		{
			m_sID = sID;
		}

		internal ModelContextMenuItem() : base(ItemType.Separator)
		{
		}

		public string ID
		{
			get { return m_sID; }
		}

		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

		public string IconName
		{
			get { return m_sIconName; }
			set { m_sIconName = value; }
		}

		public bool Enabled
		{
			get { return m_fEnabled; }
			set { m_fEnabled = value; }
		}

		/// <summary>
		/// The item opens a dialog (a menu shows it with an ellipsis).
		/// </summary>
		public bool OpensDialog
		{
			get { return m_fOpensDialog; }
			set { m_fOpensDialog = value; }
		}

		public ObjectContextMenuItemKey ShortCutKeys
		{
			get { return m_nShortCutKeys; }
			set { m_nShortCutKeys = value; }
		}

		/// <summary>
		/// Called once the selection is known; a subclass sets Enabled after calling the base.
		/// </summary>
		public virtual void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
			m_fEnabled = false;
		}

		/// <summary>
		/// The base tells the menu's Activated handlers which item was chosen.
		/// </summary>
		public virtual void OnActivated(ModelObjectList vSelectedItems)
		{
			if (m_aMenu != null)
				m_aMenu.OnActivated(this, vSelectedItems);
		}

		public void Execute(ModelObjectList vSelectedItems)
		{
			if (m_fEnabled)
				OnActivated(vSelectedItems);
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelContextMenu

	/// <summary>
	/// The items of a context menu in the order added, with separators between sections.
	/// </summary>
	public class ModelContextMenu
	{
		public class ActivatedArgs : EventArgs
		{
			private ModelContextMenuItem m_aMenuItem;
			private ModelObjectList m_vSelectedItems;

			public ActivatedArgs(ModelContextMenuItem aMenuItem, ModelObjectList vSelectedItems)
			{
				m_aMenuItem = aMenuItem;
				m_vSelectedItems = vSelectedItems;
			}

			public ModelContextMenuItem MenuItem
			{
				get { return m_aMenuItem; }
			}

			public ModelObjectList SelectedItems
			{
				get { return m_vSelectedItems; }
			}
		}

		private List<ModelContextMenuItem> m_vItems = new List<ModelContextMenuItem>();
		private string m_sName;
		private string m_sIconName;

		public event EventHandler<ActivatedArgs> Activated;

		protected ModelContextMenu(string sName, string sIconName)
		{
			m_sName = sName;
			m_sIconName = sIconName;
		}

		public IEnumerable<ModelContextMenuItem> Items
		{
			get { return m_vItems; }
		}

		protected void AddMenuItem(ModelContextMenuItem aMenuItem)
		{
			aMenuItem.m_aMenu = this;
			m_vItems.Add(aMenuItem);
		}

		protected void AddDivider()
		{
			m_vItems.Add(new ModelContextMenuItem());
		}

		/// <summary>
		/// Sets each item's Enabled state for the given selection.
		/// </summary>
		public void RefreshEnabledStates(ModelObjectList vSelectedItems)
		{
			foreach (ModelContextMenuItem aMenuItem in m_vItems)
			{
				if (aMenuItem.MenuItemType == BaseContextMenuItem.ItemType.Item)
					aMenuItem.EndEnabledIteration(vSelectedItems);
			}
		}

		internal void OnActivated(ModelContextMenuItem aMenuItem, ModelObjectList vSelectedItems)
		{
			if (Activated != null)
				Activated(this, new ActivatedArgs(aMenuItem, vSelectedItems));
		}
	}
}
