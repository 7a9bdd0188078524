using Galvira.Util;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinModel
	{
	//=================================
	// Class OnlineTanProcFormFinTS
	//=================================

	/// <summary>
	/// Class to select a TAN proc.
	/// </summary>
	class OnlineTanProcFormFinTS : IFinTanProcForm
	{
	//==============
	// Constructors
	//==============

	/// <summary>
	/// Class constructor.
	/// </summary>
	public
	OnlineTanProcFormFinTS(IOnlineDocket aDocket)
		{
		m_aDocket = aDocket;
		}


	//====================
	// IFinTanProcForm
	//====================

	public FinTanProcInfo
	GetTanProc(FinContact aContact, FinTanProcInfo[] vTanProcs)
		{
		// prompt to select a TAN proc
		string sCaption = Txt.Get("OnlineTanProcFormFinTS_Heading");
		// The contact name fills the prompt so the user knows which bank contact the procedure is
		// for.
		string sHeading = Txt.Format("OnlineTanProcFormFinTS_Prompt", aContact.ContactName);
		// Returns null when the user cancels the selection, assuming SelectObject signals a cancel
		// that way; the cast does not throw on null.
		return (FinTanProcInfo)this.m_aDocket.SelectObject(sCaption, sHeading, vTanProcs);
		}


	#region Private Fields

	private IOnlineDocket m_aDocket;
	#endregion
	}
	}
