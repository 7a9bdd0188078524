/*
 * Connects one payment field's match list to a chip view in GrabActivity. The activity assigns
 * GrabMatch after each recognition and reads SelectedMatch when the user continues. Tapping the
 * chip or its close icon opens a choice dialog built from the same match array, and the chosen
 * position becomes SelectedIndex, whose match text the chip shows.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Transitions;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.VisionML;
using Galvira.VisionML.Banking;

namespace Galvira.BotBanking.Vision
{
	// === GrabMatchesChip ===

	public class GrabMatchesChip
	{
		public GrabMatchesChip(GrabActivity aActivity, VisionPaymtGrabPhotoFieldKind nFieldKind, int nChipResId)
		{
			m_nFieldKind = nFieldKind;

			Color bgColor = aActivity.Resources.GetColor(Resource.Color.grabchip_back);
			Color textColor = aActivity.Resources.GetColor(Resource.Color.grabchip_text);
			Color iconColor = aActivity.Resources.GetColor(Resource.Color.grabchip_icon);
			Color dropdownColor = aActivity.Resources.GetColor(Resource.Color.grabchip_dropdown);

			m_aChip = aActivity.FindViewById<BotChipTextView>(nChipResId);

			m_aChip.ChipIconTint = iconColor;
			m_aChip.SetTextColor(textColor);

			m_aChip.ChipBackgroundColor = ColorStateList.ValueOf(bgColor);
			m_aChip.CloseIconTint = dropdownColor;

			Drawable boChipIcon = null;
			// Only payee name and amount get an icon; the other fields show none.
			switch (m_nFieldKind)
			{
				case VisionPaymtGrabPhotoFieldKind.PayeeName: boChipIcon = m_aChip.Context.GetDrawable(Resource.Drawable.ic_chip_payee); break;
				case VisionPaymtGrabPhotoFieldKind.Amount: boChipIcon = m_aChip.Context.GetDrawable(Resource.Drawable.ic_chip_amount); break;
			}
			m_aChip.ContentDescription = VisionPaymtGrabPhotoField.GetFieldCaption(m_nFieldKind);
			m_aChip.ChipIcon = boChipIcon;

			m_aChip.Click += Chip_Click;
			m_aChip.CloseIconClick += Chip_CloseIconClick;
		}

		public TextRecogMatchList GrabMatch
		{
			get
			{
				return m_aMatch;
			}

			set
			{
				m_aMatch = value;

				// A field without matches hides the chip, and several matches show a dropdown as
				// the close icon. Assigning a list replaces any earlier choice with the first
				// match.
				if (m_aMatch.FieldMatchCount > 0)
				{
					m_aChip.Visibility = ViewStates.Visible;
					if (m_aMatch.FieldMatchCount > 1)
					{
						m_aChip.CloseIcon = m_aChip.Resources.GetDrawable(Resource.Drawable.ic_chip_dropdown);
					}
					else
					{
						m_aChip.CloseIcon = null;
					}
					SelectedIndex = 0;
				}
				else
				{
					m_aChip.Visibility = ViewStates.Gone;
				}
			}
		}

		public int SelectedIndex
		{
			get
			{
				return m_nSelectedIndex;
			}
			set
			{
				// With no list or no matches, the call is ignored and the previous index stays.
				if (m_aMatch != null && m_aMatch.FieldMatchCount > 0)
				{
					int nSelectedIndex = value;
					// An out-of-range value falls back to the first match; with 3 matches, a value
					// of 5 selects index 0.
					if (nSelectedIndex < 0 || nSelectedIndex >= m_aMatch.FieldMatchCount)
					{
						nSelectedIndex = 0;
					}
					m_nSelectedIndex = nSelectedIndex;
					m_aChip.Text = m_aMatch.FieldMatches[m_nSelectedIndex].MatchText;
				}
			}
		}

		public TextRecogMatch SelectedMatch
		{
			get
			{
				TextRecogMatch aMatch = null;
				if (m_nSelectedIndex >= 0 && m_nSelectedIndex < m_aMatch.FieldMatchCount)
				{
					aMatch = m_aMatch.FieldMatches[m_nSelectedIndex];
				}	
				return aMatch;
			}
		}

		private void Chip_Click(object sender, EventArgs e)
		{
			_ChipClick();
		}

		private void Chip_CloseIconClick(object sender, EventArgs e)
		{
			_ChipClick();
		}

		private void Choose_DialogClick(object sender, DialogClickEventArgs e)
		{
			// The dialog's position equals the index in FieldMatches, because the adapter is built
			// from that array.
			int nSelectedMath = e.Which;
			SelectedIndex = nSelectedMath;
		}

		private void _ChipClick()
		{
			var adapter = new GrabMatchesAdapter(m_aMatch.FieldMatches);
			BotDialogs.Choose(m_aChip.Context, m_aChip.ContentDescription, adapter, Choose_DialogClick);
		}

		private VisionPaymtGrabPhotoFieldKind m_nFieldKind;
		private BotChipTextView m_aChip;
		private TextRecogMatchList m_aMatch;
		/// <summary>
		/// Stays at -1 until a list with at least one match is assigned, so SelectedMatch then
		/// returns null.
		/// </summary>
		private int m_nSelectedIndex = -1;
	}
}
