/*
 * Synchronises one online contact, lets the model set up accounts from the list after
 * synchronisation under the model lock, and then runs a general send/receive over the newly
 * created accounts as a sub-script on the same docket.
 */
using System.Collections.Generic;

namespace Galvira.FinModel
	{
	//==========================
	// Class OnlineSynchroniseScript
	//==========================

	/// <summary>
	/// Class to run a synchronise transaction.
	/// </summary>
	internal class OnlineSynchroniseScript : OnlineScript
	{
	//==============
	// Constructors
	//==============

	/// <summary>
	/// Class constructor.
	/// </summary>
	internal
	OnlineSynchroniseScript(Model aModel, OnlineContact aContact, IList<Acct> vAccts, IList<string> vTanMedias) :
	base(aModel)
		{
		m_aContact = aContact;
		m_vAccts = vAccts;
		m_vTanMedias = vTanMedias;
		}

	/// <summary>
	/// Class constructor.
	/// </summary>
	internal
	OnlineSynchroniseScript(Model aModel, OnlineContact aContact) :
	base(aModel)
		{
		m_aContact = aContact;
		}


	//==================
	// Internal Methods
	//==================

	protected override void
	Run()
		{
		IOnlineDocket aDocket = Docket;
		Model aModel = this.Model;
		// The second constructor leaves m_vAccts and m_vTanMedias null, so Synchronise always gets
		// a list, and the count check below sees whatever that list holds afterwards.
		IList<Acct> vAccts = m_vAccts != null ? m_vAccts : new List<Acct>();
		m_aContact.Synchronise(aDocket, vAccts, m_vTanMedias);
		if (aDocket.CancelFlag)
			return;

		// create accounts
		if (vAccts.Count > 0)
			{
			LockModel();
			Acct[] vaAccts = aModel.AutoSetupAccts(aDocket, vAccts, true);
			UnlockModel();

			// run send/receive on the created accounts
			if (vaAccts != null && vaAccts.Length > 0)
				{
				OnlineSendReceiveScript aSend = new OnlineSendReceiveScript(aModel, vaAccts, OnlineSendReceiveFlags.None);
				aSend.RunAsSubScript(aDocket);
				}
			}
		}


	#region Private Fields

	private OnlineContact m_aContact;
	
	private IList<Acct> m_vAccts;

	private IList<string> m_vTanMedias;
	#endregion
	}

}
