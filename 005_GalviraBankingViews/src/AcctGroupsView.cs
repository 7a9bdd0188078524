/*
 * Lists the model's account groups and refreshes the list whenever the group collection raises
 * Changed. The constructor subscribes the handler, and Dispose removes it. Dispose also clears the
 * field, so a second Dispose skips the unsubscribe.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	public class AcctGroupsView : ModelObjectView<AcctGroup>
	{
		private AcctGroups m_vGroups;

		public AcctGroupsView(Model aModel) : base(aModel, ViewID.Groups)
		{
			m_vGroups = aModel.Groups;
			m_vGroups.Changed += Groups_Changed;

			Refresh(null);
		}

		public override void Dispose()
		{
			if (m_vGroups != null)
			{
				m_vGroups.Changed -= Groups_Changed;
				m_vGroups = null;
			}

			base.Dispose();
		}

		public override String EmptyText
		{
			get
			{
				return Txt.Get("AcctGroupsView_Empty");
			}
		}

		protected override void OnProvideObjects(List<AcctGroup> vObjects)
		{
			foreach (AcctGroup aGroup in m_vGroups)
			{
				vObjects.Add(aGroup);
			}
		}

		private void Groups_Changed(Object sender, EventArgs e)
		{
			Refresh(e);
		}
	}
}
