using System;
using System.IO;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.IStockInfoService

	/// <summary>
	/// A service for the prices of securities (Model.GetStockInfoService).
	/// </summary>
	public interface IStockInfoService
	{
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelAvatars

	/// <summary>
	/// The pictures of the payees, one encrypted file per payee in the wallet.
	/// </summary>
	public sealed class ModelAvatars
	{
		private Model m_aModel;

		internal ModelAvatars(Model aModel)
		{
			m_aModel = aModel;
		}

		/// <summary>
		/// The picture of the payee; null if it has none.
		/// </summary>
		public byte[] LoadImageData(Payee aPayee)
		{
			string sFileName = _GetFileName(aPayee);
			if (!m_aModel.ExistsFile(sFileName))
				return null;
			using (Stream aStream = m_aModel.OpenFile(sFileName))
			using (MemoryStream aData = new MemoryStream()) {
				aStream.CopyTo(aData);
				return aData.ToArray();
			}
		}

		/// <summary>
		/// Stores the picture of the payee; null or no bytes remove it.
		/// </summary>
		public void SaveImageData(Payee aPayee, byte[] vbImageData)
		{
			string sFileName = _GetFileName(aPayee);
			if (vbImageData == null || vbImageData.Length == 0) {
				m_aModel.DeleteFile(sFileName);
				return;
			}
			using (Stream aStream = m_aModel.CreateFile(sFileName, true))
				aStream.Write(vbImageData, 0, vbImageData.Length);
		}

		private static string _GetFileName(Payee aPayee)
		{
			return "Avatars" + Path.DirectorySeparatorChar + aPayee.OID.ToString();
		}
	}
}
