/*
 * Presents an AcctGroups collection as a checkable, reorderable RecyclerView list. The adapter
 * copies the groups into an array with a parallel bool array of check states. Each view holder
 * reads and writes those states by its binding position and passes edit-icon clicks to the
 * adapter's host. Row clicks toggle the check state, and touching the gripper starts a drag, but
 * both are wired only when the row layout has a gripper. UpdateGroups reloads the array from
 * AcctGroups and clears every check.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.RecyclerView.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using System;
using System.Collections.Generic;

namespace Galvira.BankingForms {

	#region EditGroupsViewHolder class

	/// <summary>
	/// Holds one row's views, found by id and possibly null when the layout lacks them, plus the
	/// group last bound to the row.
	/// </summary>
	internal class EditGroupsViewHolder : RecyclerView.ViewHolder {
		private EditGroupsListAdapter m_aAdapter;
		private AcctGroup m_aBoundGroup;
		/// <summary>
		/// Set only when the inflated row view itself implements ICheckable; otherwise the check
		/// state is kept but not shown.
		/// </summary>
		private ICheckable m_aCheckable;
		private TextView m_aPrimaryTextView;
		private TextView m_aSecondaryTextView;
		private ImageView m_aGripperImageView;


		public EditGroupsViewHolder(EditGroupsListAdapter aAdapter, View aItemView) : base(aItemView) {
			m_aAdapter = aAdapter;
			m_aCheckable = aItemView as ICheckable;
			m_aPrimaryTextView = aItemView.FindViewById<TextView>(Android.Resource.Id.text1);
			m_aSecondaryTextView = aItemView.FindViewById<TextView>(Android.Resource.Id.text2);
			m_aGripperImageView = aItemView.FindViewById<ImageView>(Resource.Id.editgroups_gripper);
			ImageView aEditImageView = aItemView.FindViewById<ImageView>(Resource.Id.editgroups_edit);
			if (aEditImageView != null) {
				aEditImageView.Clickable = true;
				aEditImageView.Focusable = false;
				aEditImageView.Click += delegate(object a, EventArgs e) {
					// m_aBoundGroup is read at click time, so a recycled holder reports whichever
					// group Bind assigned last.
					m_aAdapter.Host.OnEditGroupClicked(m_aBoundGroup);
				};
			}
			if (m_aGripperImageView != null) {
				aItemView.Click += delegate(object a, EventArgs e) {
					int nPosition = BindingAdapterPosition;
					// NoPosition arises while the row is being removed or is not yet laid out;
					// using it as an index into the check array would throw.
					if (nPosition == RecyclerView.NoPosition) {
						return;
					}
					m_aAdapter.SetChecked(nPosition, !m_aAdapter.IsChecked(nPosition));
				};
				m_aGripperImageView.Touch += delegate(object aSender, View.TouchEventArgs e) {
					if (e.Event.Action == MotionEventActions.Down) {
						// A drag begins on the gripper's down touch, so no long press is needed to
						// reorder.
						m_aAdapter.StartDrag(this);
					}
				};
			}
		}


		public AcctGroup BoundGroup {
			get { return m_aBoundGroup; }
		}


		public void Bind(AcctGroup aGroup) {
			m_aBoundGroup = aGroup;
			if (m_aCheckable != null) {
				// The checked state comes from the adapter's array at this row's position, so a
				// recycled view never keeps the previous row's check.
				m_aCheckable.Checked = m_aAdapter.IsChecked(BindingAdapterPosition);
			}
			if (m_aPrimaryTextView != null) {
				m_aPrimaryTextView.Text = aGroup.ListPrimaryText;
				m_aPrimaryTextView.SetTypeface(Typeface.Default, aGroup.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
				m_aPrimaryTextView.SetTextColor(BotTheme.GetColor(m_aPrimaryTextView.Context, Resource.Attribute.shinyColorTextPrimary, aGroup.IsGhost));
			}
			if (m_aSecondaryTextView != null) {
				m_aSecondaryTextView.Text = aGroup.ListSecondaryText;
				m_aSecondaryTextView.SetTextColor(BotTheme.GetColor(m_aSecondaryTextView.Context, Resource.Attribute.shinyColorTextSecondary, aGroup.IsGhost));
			}
		}
	}

	#endregion
	#region EditGroupsListAdapter class

	/// <summary>
	/// m_vGroups and m_vChecked are replaced together in UpdateGroups, so they stay the same length
	/// and one position indexes both.
	/// </summary>
	public class EditGroupsListAdapter : BotSortableRecyclerAdapter {
		private IEditGroupsHost m_aHost;
		private AcctGroups m_vAcctGroups;
		private AcctGroup[] m_vGroups;
		private bool[] m_vChecked;


		public EditGroupsListAdapter(IEditGroupsHost aHost, AcctGroups vAcctGroups) {
			m_aHost = aHost;
			m_vAcctGroups = vAcctGroups;
			// Ids come from each group's OID in GetItemId, which lets RecyclerView match rows
			// across moves and rebinds.
			HasStableIds = true;
			UpdateGroups();
		}


		public IEditGroupsHost Host {
			get { return m_aHost; }
		}


		public void UpdateGroups() {
			m_vGroups = m_vAcctGroups.GetGroups();
			// A new array is allocated, so every check is cleared whenever the groups are
			// reloaded.
			m_vChecked = new bool[m_vGroups.Length];
			NotifyDataSetChanged();
		}


		public AcctGroup GetAcctGroup(int nPosition) {
			return m_vGroups[nPosition];
		}


		public bool IsChecked(int nPosition) {
			return m_vChecked[nPosition];
		}


		public void SetChecked(int nPosition, bool fChecked = true) {
			m_vChecked[nPosition] = fChecked;
			// Only this row is rebound, and Bind reads the new state back through IsChecked.
			NotifyItemChanged(nPosition);
		}


		public void CheckAll(bool fChecked = true) {
			for (int i = 0; i < m_vChecked.Length; ++i) {
				m_vChecked[i] = fChecked;
			}
			NotifyDataSetChanged();
		}


		/// <summary>
		/// Found by scanning all states. For example, states {true, false, true} give 2, and an
		/// empty list gives 0.
		/// </summary>
		public int CheckedCount {
			get {
				int nCount = 0;

				for (int i = 0; i < m_vChecked.Length; ++i) {
					if (m_vChecked[i]) {
						nCount += 1;
					}
				}
				return nCount;
			}
		}


		/// <summary>
		/// Returns checked groups in list order, or an empty array when none is checked.
		/// </summary>
		public AcctGroup[] GetCheckedAcctGroups() {
			List<AcctGroup> vChecked = new List<AcctGroup>();

			for (int i = 0; i < m_vChecked.Length; ++i) {
				if (m_vChecked[i]) {
					vChecked.Add(m_vGroups[i]);
				}
			}
			return vChecked.ToArray();
		}


		public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup aParentView, int nViewType) {
			View aItemView = Bot.Inflate(aParentView, Resource.Layout.editgroups_listitem);
			return new EditGroupsViewHolder(this, aItemView);
		}


		public override void OnBindViewHolder(RecyclerView.ViewHolder aHolder, int nPosition) {
			EditGroupsViewHolder aEditGroupsHolder = (EditGroupsViewHolder)aHolder;
			AcctGroup aGroup = m_vGroups[nPosition];
			aEditGroupsHolder.Bind(aGroup);
		}


		public override int ItemCount {
			get { return m_vGroups.Length; }
		}


		public override long GetItemId(int nPosition) {
			AcctGroup aGroup = m_vGroups[nPosition];
			return aGroup.OID;
		}


		public override void MoveItem(int nFromPosition, int nToPosition) {
			AcctGroup aGroup = m_vGroups[nFromPosition];
			// nToPosition is handed to AcctGroups.MoveGroup as the group's target index, and the
			// list is then told to animate the move.
			m_vAcctGroups.MoveGroup(aGroup, nToPosition);
			NotifyItemMoved(nFromPosition, nToPosition);
		}
	}

	#endregion
}
