using System;
using System.IO;

namespace Galvira.FinModel
{
	/// <summary>
	/// The avatar images of the payees, one file in the wallet per payee.
	/// </summary>
	public sealed class ModelAvatars
	{
		private Model m_aModel;

		internal ModelAvatars(Model aModel)
		{
			m_aModel = aModel;
		}

		/// <summary>
		/// The image data of the payee's avatar, or null if it has none.
		/// </summary>
		public byte[] LoadImageData(Payee aPayee)
		{
			using (Stream aStream = m_aModel.OpenFile(_GetFileName(aPayee))) {
				if (aStream == null)
					return null;
				MemoryStream aData = new MemoryStream();
				aStream.CopyTo(aData);
				return aData.ToArray();
			}
		}

		/// <summary>
		/// Stores the image data as the payee's avatar; null removes the avatar.
		/// </summary>
		public void SaveImageData(Payee aPayee, byte[] vbImageData)
		{
			string sFileName = _GetFileName(aPayee);
			if (vbImageData == null) {
				if (m_aModel.ExistsFile(sFileName))
					m_aModel.DeleteFile(sFileName);
			}
			else {
				using (Stream aStream = m_aModel.CreateFile(sFileName, true))
					aStream.Write(vbImageData, 0, vbImageData.Length);
			}
			aPayee.AvatarBitmapCache = null;
		}

		private static string _GetFileName(Payee aPayee)
		{
			return "Avatar" + aPayee.OID.ToString();
		}
	}
}
