/*
 * Keeps the model's TAN lists as a collection loaded from one file per list in a single folder,
 * and saves new lists there. The constructor loads every file that reads without failure;
 * StoreTanList saves a list and adds it, and DeleteTanList removes it and deletes it. ProcureTan
 * hands out a TAN from a contact's active lists. SaveUsedTan records a used TAN and creates an
 * active list for the contact when it has none. TanListsView mirrors the collection for the UI and
 * refreshes whenever the collection or any list's TANs change.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Galvira.Util;
using Galvira.AppBase;
using Galvira.FinTS;
using Galvira.Crypto;

namespace Galvira.FinModel
{
	public class TanLists : ModelCollection
	{
		#region Constructors

		internal TanLists(Model aModel) : base(aModel, MIME.Type.TanLists, PersistFormat.Bin)
		{
			_LoadTanLists();
		}

		#endregion

		#region Public Properties

		public TanList TanListAt(int nIndex)							{ return (TanList) ObjectAt(nIndex); }

		#endregion

		#region Public Methods

		public void StoreTanList(TanList aTanList)
		{
			// Store tan list as XML instead of Bin, for human readability.
			string sFilename = DateTime.Now.ToString("yyyyMMddHHmmss", null) + ".xml";
			aTanList.SaveAs(TANLISTSDIR + Path.DirectorySeparatorChar + sFilename);
			Add(aTanList);
		}

		public void DeleteTanList(TanList aTanList)
		{
			Remove(aTanList);
			aTanList.Delete();
		}

		public void DeleteTanList(int nIndex)
		{
			TanList aTanList = (TanList) ObjectAt(nIndex);
			Remove(aTanList);
			aTanList.Delete();
		}

		#endregion

		// Internal Methods

		internal int FindTanList(string sNumber)
		{
			for (int j=0; j<Count; j++)
			{
				TanList aTanList = (TanList) ObjectAt(j);
				// Numbers are compared ignoring case under the current culture; the index of the
				// first match is returned.
				if (string.Compare(aTanList.Number, sNumber, true) == 0)
				{
					return j;		// found it
				}
			}
			return -1;				// not found
		}

		internal TanInfo ProcureTan(string sContactName, int nSeqNo)
		{
			TanInfo aTanInfo = null;
			foreach (TanList aTanList in this)
			{
				if (aTanList.Status == TanListStatus.Active && aTanList.ContactName == sContactName)
				{
					// A negative sequence number asks for any TAN, otherwise the TAN with that
					// number. A list that can't supply one is passed over and the contact's next
					// active list is tried; the result is null if none can.
					if (nSeqNo >= 0)
						aTanInfo = aTanList.ProcureTan(nSeqNo);
					else
						aTanInfo = aTanList.ProcureTan();
					if (aTanInfo != null)
						break;
				}
			}
			return aTanInfo;
		}

		internal void SaveUsedTan(string sContactName, string sTan, int nSeqNo)
		{
			TanList aTanList = null;
			foreach (TanList aTanListAlt in this)
			{
				if (aTanListAlt.ContactName == sContactName && aTanListAlt.Status == TanListStatus.Active)
				{
					aTanList = aTanListAlt;		// found an active tan list for this contact
					break;
				}
			}
			// The contact has no active list, so one is created, given a number that is unique
			// among the contact's lists, and stored at once so the TAN has a home. If no number is
			// free, the list keeps its default number.
			if (aTanList == null)
			{
				string sNumber = _GetUnqiueTanListNumberForContact(sContactName);
				aTanList = new TanList(Model);
				aTanList.ContactName = sContactName;
				aTanList.Status = TanListStatus.Active;
				if (sNumber != null)
					aTanList.Number = sNumber;
				StoreTanList(aTanList);
			}

			// A TAN already in the list is only marked as used; an unknown TAN is added with the
			// given sequence number and is marked as used too.
			int nTanIdx = aTanList.FindTan(sTan);
			TanInfo aTanInfo;
			if (nTanIdx >= 0)
			{
				aTanInfo = aTanList[nTanIdx];
				aTanInfo.Use();
			}
			else
			{
				aTanInfo = new TanInfo(Model);
				aTanInfo.SeqNo = nSeqNo;
				aTanInfo.Tan = sTan;
				aTanInfo.Use();
				aTanList.Tans.Add(aTanInfo);
			}
		}

		// Private Methods

		private void _LoadTanLists()
		{
			string[] vsFilenames = null;
			try
			{
				vsFilenames = Model.GetFiles(TANLISTSDIR);
			}
			catch
			{
				// OK if it fails in case there's no TAN directory
				return;
			}

			// A file whose Load fails is skipped, so one unreadable file doesn't stop the others
			// from loading.
			for (int i=0; i<vsFilenames.Length; i++)
			{
				string sTanListFilename = TANLISTSDIR + Path.DirectorySeparatorChar + vsFilenames[i];
				TanList aTanList = new TanList(Model);
				if (aTanList.Load(sTanListFilename))
					LoadObject(aTanList);
			}
		}

		private string _GetUnqiueTanListNumberForContact(string sContactName)
		{
			// Each candidate is the contact name, cut so that name plus number fit in 20
			// characters, followed by j from 1 to 999. For example, contact "ABC" gives "ABC1",
			// and a 25-character name with j = 12 is cut to 18 characters before "12" is added.
			// The first candidate that no list of the same contact carries is returned; null means
			// all 999 were taken.
			for (int j=1; j<1000; j++)
			{
				string sNumber = j.ToString();
				string sCandidate = sContactName;
				int nAppendLength = 20 - sNumber.Length;
				if (sCandidate != null && sCandidate.Length > nAppendLength)
					sCandidate = sCandidate.Substring(0, nAppendLength);
				sCandidate = sCandidate + sNumber;

				// Check if this candidate conflicts with an existing TanList for the same contact
				bool fConflicts = false;
				foreach (TanList aTanList in this)
				{
					if (aTanList.ContactName == sContactName && aTanList.Number == sCandidate)
					{
						fConflicts = true;
						break;
					}
				}
				if (!fConflicts)
					return sCandidate;
			}
			return null;	// not found
		}

		// Private Constants

		private const string TANLISTSDIR = "TanLists";
	}

	public class TanListsView : ModelObjectView<TanList>
	{
		#region Constructors

		public TanListsView(Model aModel, InvokeUI fnInvokeUI) : base(aModel, fnInvokeUI, ViewID.TanLists)
		{
			m_vTanLists = aModel.TanLists;
			Refresh();
			// Subscribed after the first Refresh; Dispose detaches it so the collection stops
			// calling into a disposed view.
			m_vTanLists.Changed += TanLists_Changed;
		}

		#endregion

		#region ModelObjectView Overrides

		protected override void Dispose(bool fDisposing)
		{
			if (fDisposing)
			{
				m_vTanLists.Changed -= TanLists_Changed;
			}
			base.Dispose(fDisposing);
		}

		public void StoreTanList(TanList aTanList)	{ m_vTanLists.StoreTanList(aTanList); }
		public void DeleteTanList(TanList aTanList)	{ m_vTanLists.DeleteTanList(aTanList); }

		protected override void OnProvideObjects(List<TanList> vObjects)
		{
			foreach (TanList aTanList in m_vTanLists)
			{
				// Each provided list gets one Tans.Changed handler, which OnReleaseObjects removes
				// again, so a TAN change in any list refreshes the view.
				aTanList.Tans.Changed += Tans_Changed;
				vObjects.Add(aTanList);
			}
		}

		protected override void OnReleaseObjects(List<TanList> vObjects)
		{
			foreach (TanList aTanList in vObjects)
			{
				aTanList.Tans.Changed -= Tans_Changed;
			}
		}

		#endregion

		#region Event Handlers

		private void TanLists_Changed(object sender, EventArgs e)		{ Refresh(); }
		private void Tans_Changed(object sender, EventArgs e)			{ Refresh(); }

		#endregion

		private TanLists m_vTanLists;
	}
}
