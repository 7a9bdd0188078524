using System;
using Android.Graphics;
using Galvira.BotUtil;

namespace Galvira.Forms
{
	/// <summary>
	/// Shows a picture of the form's object (e.g. a payee), or its initials while it has none.
	/// </summary>
	public class FormAvatarComponent : FormComponentImpl
	{
		private BotAvatarView m_aAvatarView;
		private byte[] m_vbImageData;

		public FormAvatarComponent(FormPanelImpl aForm, BotAvatarView aAvatarView) : base(aForm)
		{
			m_aAvatarView = aAvatarView;
		}

		/// <summary>
		/// The picture as an encoded image (PNG, JPEG), or null.
		/// </summary>
		public byte[] ImageData
		{
			get { return m_vbImageData; }
			set
			{
				m_vbImageData = value;
				m_aAvatarView.AvatarBitmap = value == null ? null : BitmapFactory.DecodeByteArray(value, 0, value.Length);
			}
		}

		public string PlaceholderText
		{
			get { return m_aAvatarView.AvatarPlaceholderText; }
			set { m_aAvatarView.AvatarPlaceholderText = value; }
		}
	}
}
