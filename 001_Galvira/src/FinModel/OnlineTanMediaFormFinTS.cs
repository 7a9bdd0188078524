using Galvira.Util;
using Galvira.FinTS;
using Galvira.FinTS.Online;

namespace Galvira.FinModel
	{
	//=================================
	// Class OnlineTanMediaFormFinTS
	//=================================

	/// <summary>
	/// Class to select a TAN medium.
	/// </summary>
	class OnlineTanMediaFormFinTS : IFinTanMediaForm
	{
	//==============
	// Constructors
	//==============

	/// <summary>
	/// Class constructor.
	/// </summary>
	public
	OnlineTanMediaFormFinTS(IOnlineDocket aDocket)
		{
		m_aDocket = aDocket;
		}


	//====================
	// IFinTanMediaForm
	//====================

	public FinTanMedia
	GetTanMedia(FinContact aContact, FinTanMedia[] vTanMedias)
		{
		// prompt to select a TAN mech/medium
		string sCaption= Txt.Get("OnlineTanMediaFormFinTS_Heading");
		// The contact name fills the prompt so the user knows which bank contact the medium is
		// for.
		string sHeading = Txt.Format("OnlineTanMediaFormFinTS_Prompt", aContact.ContactName);
		// Returns null when the user cancels the selection, assuming SelectObject signals a cancel
		// that way; the cast does not throw on null.
		return (FinTanMedia)this.m_aDocket.SelectObject(sCaption, sHeading, vTanMedias);
		}


	#region Private Fields

	private IOnlineDocket m_aDocket;
	#endregion
	}
	}
