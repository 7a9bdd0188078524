/*
 * Spinner picker for a category icon, with its adapter. When the component is not mandatory,
 * spinner position 0 is an extra no-choice row and icon i sits at position i+1; when it is
 * mandatory, positions and icon indexes match. While code moves the spinner, m_fSelecting is set
 * so the ItemSelected event that follows does not write SelectedIcon back. OnIconsChanged builds
 * m_aAdapter, so it has to run before selection changes can be mapped through the adapter.
 */
using System;
using System.Diagnostics;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

using AndroidResource = Android.Resource;

namespace Galvira.BankingForms
{
	public class CategoryIconSelectorComponentImpl : CategoryIconSelectorComponent
	{
		private Spinner
			m_aSpinner;

		private CategoryIconSource
			m_aIconSource;

		private CategoryIconSelectorAdapter
			m_aAdapter;

		/// <summary>
		/// True only while OnSelectedIconChanged or OnIconsChanged is setting the spinner position.
		/// </summary>
		private bool
			m_fSelecting;

		public CategoryIconSelectorComponentImpl(FormPanelImpl aForm, Spinner aSpinner) : base(aForm)
		{
			m_aSpinner = aSpinner;
			m_aSpinner.ItemSelected += Spinner_ItemSelected;
			m_aIconSource = ((BankingPanelImpl)aForm).CategoryIconSource;
		}

		protected override void Dispose(bool fDisposing)
		{
			if (m_aSpinner != null)
			{
				m_aSpinner.ItemSelected -= Spinner_ItemSelected;
				m_aSpinner = null;
			}
			base.Dispose(fDisposing);
		}

		public Spinner Spinner
		{
			get { return m_aSpinner; }
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			m_aSpinner.Enabled = EffectiveEnabled;
			base.OnEnabledChanged(e);
		}

		protected override void OnMandatoryChanged(EventArgs e)
		{
			base.OnMandatoryChanged(e);
			// The adapter reads Mandatory each time, so a change adds or removes the leading
			// no-choice row; the notify makes the spinner count again.
			if (m_aAdapter != null)
			{
				m_aAdapter.NotifyDataSetChanged();
			}
		}

		private void Spinner_ItemSelected(Object sender, EventArgs e)
		{
			// Is optimization to avoid unwanted recursion.
			if (!m_fSelecting)
			{
				// Clear question "No Custom Icon"
				if (!Mandatory && m_aSpinner.SelectedItemPosition == 0)
				{
					SelectedIcon = null;
				}
				else {
					SelectedIcon = m_aAdapter.GetIcon(m_aSpinner.SelectedItemPosition);
				}
			}
		}

		protected override void OnSelectedIconChanged(EventArgs e)
		{
			m_fSelecting = true;
			int nSpinnerPosition = 0;
			if (!Mandatory && SelectedIcon == null)
			{
				nSpinnerPosition = 0;
			}
			else {
				nSpinnerPosition = m_aAdapter.FindIcon(SelectedIcon);
			}
			m_aSpinner.SetSelection(nSpinnerPosition);
			m_fSelecting = false;

			base.OnSelectedIconChanged(e);
		}

		protected override void OnIconsChanged(EventArgs e)
		{
			m_fSelecting = true;
			// A new adapter is built over the current Icons array instead of updating the old one.
			m_aSpinner.Adapter = (m_aAdapter = new CategoryIconSelectorAdapter(Form.Activity, this, Icons, m_aIconSource));
			// Example: optional, icons [A, B], B selected; FindIcon gives icon index 1 plus 1, so
			// position 2.
			int nSpinnerPosition = (!Mandatory && SelectedIcon == null) ? 0 : m_aAdapter.FindIcon(SelectedIcon);
			m_aSpinner.SetSelection(nSpinnerPosition);
			m_fSelecting = false;
		}

	}

	/// <summary>
	/// Spinner adapter that has no item objects or ids; each row is bound straight from the icon
	/// array.
	/// </summary>
	internal class CategoryIconSelectorAdapter : BaseAdapter
	{
		private Context
			m_aContext;
		private FormComponent
			m_aSelector;
		private CategoryIcon[]
			m_vIcons;
		private CategoryIconSource
			m_aIconSource;

		public CategoryIconSelectorAdapter(Context aContext, FormComponent aSelector, CategoryIcon[] vIcons, CategoryIconSource aIconSource)
		{
			m_aContext = aContext;
			m_aSelector = aSelector;
			m_vIcons = vIcons;
			m_aIconSource = aIconSource;
		}

		/// <summary>
		/// With no selector, the list counts as mandatory and has no no-choice row.
		/// </summary>
		public bool Mandatory
		{
			get
			{
				if (m_aSelector == null)
				{
					return true;
				}
				return m_aSelector.Mandatory;
			}
		}

		public override int Count
		{
			get
			{
				// Example: 3 icons, not mandatory, gives 4 rows.
				int nIconCount = (m_vIcons != null) ? m_vIcons.Length : 0;
				// Extra first entry for "No Custom Icon"
				return Mandatory ? nIconCount : nIconCount + 1;
			}
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}

		public override long GetItemId(int nPosition)
		{
			return 0;
		}

		public override bool HasStableIds
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Uses one layout for the closed spinner and another, in GetDropDownView, for the open
		/// list.
		/// </summary>
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			return _GetView(nPosition, aConvertView, aParentView, Resource.Layout.caticonspinneritem);
		}

		public override View GetDropDownView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			return _GetView(nPosition, aConvertView, aParentView, Resource.Layout.caticonlistitem);
		}

		internal CategoryIcon GetIcon(int nSpinnerPosition)
		{
			if (m_vIcons == null)
			{
				return null;
			}
			int nIconPosition = GetIconPosition(nSpinnerPosition);
			if (nIconPosition < 0)
			{
				return null;
			}
			return m_vIcons[nIconPosition];
		}

		internal int GetIconPosition(int nSpinnerPosition)
		{
			// Example, not mandatory with 3 icons: position 0 maps to -1, so GetIcon returns null;
			// position 3 maps to index 2.
			int nIconPosition = Mandatory ? nSpinnerPosition : nSpinnerPosition - 1;
			if (m_vIcons != null && nIconPosition >= 0 && nIconPosition < m_vIcons.Length)
			{
				return nIconPosition;
			}
			return -1;
		}

		internal int GetSpinnerPosition(int nIconPosition)
		{
			if (m_vIcons != null && nIconPosition >= 0 && nIconPosition < m_vIcons.Length)
			{
				// Inverse of GetIconPosition; out-of-range indexes give -1.
				return Mandatory ? nIconPosition : nIconPosition + 1;
			}
			return -1;
		}

		internal int FindIcon(CategoryIcon aIcon)
		{
			if (m_vIcons == null)
			{
				return -1;
			}
			for (int nIconPosition = 0; nIconPosition < m_vIcons.Length; nIconPosition++)
			{
				if (m_vIcons[nIconPosition] == aIcon)
				{
					return GetSpinnerPosition(nIconPosition);
				}
			}
			return -1;
		}

		/// <summary>
		/// A null icon, from the no-choice row or an out-of-range position, is shown as a "default"
		/// icon with the no-choice text. Recycled views are bound again, and missing Icon or Text1
		/// views are skipped.
		/// </summary>
		private View _GetView(int nPosition, View aConvertView, ViewGroup aParentView, int nItemResID)
		{
			CategoryIcon aIcon = GetIcon(nPosition);
			if (aIcon == null)
			{
				aIcon = new CategoryIcon("default", Txt.Get("CategoryIconSelectorComponent_NoChoice"), null);
			}
			if (aConvertView == null)
			{
				aConvertView = Bot.Inflate(aParentView, nItemResID);
			}
			ImageView aImageView = aConvertView.FindViewById<ImageView>(AndroidResource.Id.Icon);
			if (aImageView != null)
			{
				aImageView.SetImageDrawable(m_aIconSource.GetIcon(aIcon.IconName));
			}
			TextView aTextView = aConvertView.FindViewById<TextView>(AndroidResource.Id.Text1);
			if (aTextView != null)
			{
				aTextView.Text = aIcon.CategoryName;
			}
			return aConvertView;
		}

	}

}
