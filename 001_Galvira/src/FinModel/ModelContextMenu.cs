using System;
using System.Collections.Generic;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.ObjectContextMenuItemKey

	/// <summary>
	/// The key that also picks an item of a context menu.
	/// </summary>
	public enum ObjectContextMenuItemKey
	{
		None = 0,
		Plus,
		Minus
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.BaseContextMenuItem

	/// <summary>
	/// An item of a context menu: a command with ID, name and icon, or a separator.
	/// </summary>
	public abstract class BaseContextMenuItem
	{
		public enum ItemType
		{
			Item,
			Separator
		}

		protected BaseContextMenuItem(string sID, ItemType nMenuItemType)
		{
			ID = sID;
			MenuItemType = nMenuItemType;
		}

		public string ID { get; private set; }
		public ItemType MenuItemType { get; private set; }
		public string Name { get; protected set; }
		public string IconName { get; protected set; }

		/// <summary>
		/// Set by the item for the selection of the last RefreshEnabledStates.
		/// </summary>
		public bool Enabled { get; protected set; }
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelContextMenuItem

	/// <summary>
	/// An item of a context menu on model objects. RefreshEnabledStates lets each item decide in
	/// EndEnabledIteration whether it applies to the selection; Execute runs OnActivated, whose
	/// base raises the menu's Activated event.
	/// </summary>
	public class ModelContextMenuItem : BaseContextMenuItem
	{
		private ModelContextMenu m_aMenu;

		protected ModelContextMenuItem(string sID) : base(sID, ItemType.Item)
		{
		}

		protected ModelContextMenuItem(string sID, ItemType nMenuItemType) : base(sID, nMenuItemType)
		{
		}

		/// <summary>
		/// The item opens a dialog (the menu shows it with an ellipsis).
		/// </summary>
		public bool OpensDialog { get; protected set; }

		public ObjectContextMenuItemKey ShortCutKeys { get; protected set; }

		internal ModelContextMenu Menu
		{
			get { return m_aMenu; }
			set { m_aMenu = value; }
		}

		public virtual void EndEnabledIteration(ModelObjectList vSelectedItems)
		{
		}

		public virtual void OnActivated(ModelObjectList vSelectedItems)
		{
			if (m_aMenu != null)
				m_aMenu.RaiseActivated(this, vSelectedItems);
		}

		public void Execute(ModelObjectList vSelectedItems)
		{
			if (Enabled)
				OnActivated(vSelectedItems);
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelContextMenu

	/// <summary>
	/// A context menu on model objects: its items in the order added, with separators.
	/// </summary>
	public class ModelContextMenu
	{
		public class ActivatedArgs : EventArgs
		{
			public ActivatedArgs(ModelContextMenuItem aMenuItem, ModelObjectList vSelectedItems)
			{
				MenuItem = aMenuItem;
				SelectedItems = vSelectedItems;
			}

			public ModelContextMenuItem MenuItem { get; private set; }
			public ModelObjectList SelectedItems { get; private set; }
		}

		private sealed class Divider : ModelContextMenuItem
		{
			public Divider() : base(null, ItemType.Separator)
			{
			}
		}

		private List<ModelContextMenuItem> m_vItems;
		private InvokeUI m_fnInvokeUI;

		/// <summary>
		/// fnInvokeUI raises Activated on the screen's thread; null raises it on the caller's.
		/// </summary>
		protected ModelContextMenu(string sName, InvokeUI fnInvokeUI)
		{
			Name = sName;
			m_fnInvokeUI = fnInvokeUI;
			m_vItems = new List<ModelContextMenuItem>();
		}

		public event EventHandler<ActivatedArgs> Activated;

		public string Name { get; private set; }

		public IEnumerable<ModelContextMenuItem> Items
		{
			get { return m_vItems; }
		}

		protected void AddMenuItem(ModelContextMenuItem aMenuItem)
		{
			aMenuItem.Menu = this;
			m_vItems.Add(aMenuItem);
		}

		protected void AddDivider()
		{
			m_vItems.Add(new Divider());
		}

		/// <summary>
		/// Lets every item set its enabled state for the selected objects.
		/// </summary>
		public void RefreshEnabledStates(ModelObjectList vSelectedItems)
		{
			foreach (ModelContextMenuItem aMenuItem in m_vItems) {
				if (aMenuItem.MenuItemType == BaseContextMenuItem.ItemType.Item)
					aMenuItem.EndEnabledIteration(vSelectedItems);
			}
		}

		internal void RaiseActivated(ModelContextMenuItem aMenuItem, ModelObjectList vSelectedItems)
		{
			EventHandler<ActivatedArgs> fnActivated = Activated;
			if (fnActivated == null)
				return;
			ActivatedArgs aArgs = new ActivatedArgs(aMenuItem, vSelectedItems);
			if (m_fnInvokeUI != null)
				m_fnInvokeUI(() => fnActivated(this, aArgs));
			else
				fnActivated(this, aArgs);
		}
	}
}
