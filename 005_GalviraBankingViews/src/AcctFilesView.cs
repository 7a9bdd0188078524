/*
 * Lists the files of the selected accounts. It can turn a disk file or a byte array into a user
 * file, and it can build download requests for accounts whose online contact supports files. New
 * files and requests go to the first eligible selected account. The badge shows the unread count.
 * Rows are sorted by file date, and the default scroll position follows the active sort column and
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	public class AcctFilesView : AcctView<AcctFile>
	{
		public AcctFilesView(Model aModel) : base(aModel, ViewID.Files, OnlineSendReceiveFlags.GetFiles, Txt.Get("AcctFilesView_SendReceiveCaption"))
		{
			Refresh(null);
		}

		public override String EmptyText
		{
			get
			{
				return Txt.Get("AcctFilesView_Empty");
			}
		}

		public AcctFile NewFile(string sFilePath)
		{
			// Any exception from reading the disk file or from the byte-array overload becomes
			// null, the same result as having no selected account.
			try
			{
				Byte[] vbFileData = File.ReadAllBytes(sFilePath);

				AcctFile aFile = NewFile(vbFileData, Path.GetFileName(sFilePath));

				// The byte-array overload does not set FileDate itself, so the date comes from the
				// file's last write time on disk.
				aFile.FileDate = File.GetLastWriteTime(sFilePath);

				return aFile;
			}
			catch
			{
				return null;
			}
		}

		public AcctFile NewFile(Byte[] vbFileData, String sFileName)
		{
			// Only the first selected account receives the file. With an empty selection, the
			// method returns null.
			Acct[] vAccts = SelectedAccts;

			if (vAccts.Length == 0)
			{
				return null;
			}
			
			Acct aAcct = vAccts[0];
			AcctFile aFile = new AcctFile(aAcct) { FileType = AcctFileType.User };

			// The title and the stored name both start as the given name, and the file is marked
			// read when it is created.
			aFile.FileTitle = aFile.FileName = sFileName;
			aFile.ReadStatus = true;

			// The whole array is primed, from offset 0 for its full length. A null array throws
			// here when Length is read.
			aFile.PrimeData(vbFileData, 0, vbFileData.Length, null);

			return aFile;
		}

		/// <summary>
		/// Only accounts whose contact offers files are returned; accounts without a
		/// contact are skipped.
		/// </summary>
		public Acct[] SupportsFileRequest()
		{
			List<Acct> vResult = new List<Acct>();

			foreach (Acct aAcct in SelectedAccts)
			{
				OnlineContact aContact = aAcct.Contact;

				if (aContact != null && aContact.SupportsFiles(aAcct))
				{
					vResult.Add(aAcct);
				}
			}

			return vResult.ToArray();
		}

		public AcctFile NewFileRequest()
		{
			// The request goes to the first selected account whose contact supports files. Null
			// means no selected account qualifies.
			Acct[] vAccts = SupportsFileRequest();

			if (vAccts.Length == 0)
			{
				return null;
			}

			Acct aAcct = vAccts[0];

			// A new request is marked requested and read so it stays out of the unread count.
			return new AcctFile(aAcct)
			{
				Status = AcctFileStatus.DownloadRequested,
				ReadStatus = true
			};
		}

		public override String BadgeText
		{
			get
			{
				// An unread count of zero returns null rather than the text "0".
				int nUnread = UnreadCount;

				if (nUnread != 0)
				{
					return nUnread.ToString();
				}

				return null;
			}
		}

		public override TableScrollPosition DefaultScrollPosition
		{
			get
			{
				// For OID or FileDateTime, an ascending sort scrolls to the bottom. Any other
				// order, descending or None, scrolls to the top.
				if (SortColumn == "OID" || SortColumn == "FileDateTime")
				{
					if (SortOrder != TableSortOrder.Ascending)
					{
						return TableScrollPosition.Top;
					}
					else
					{
						return TableScrollPosition.Bottom;
					}
				}
				else if (SortColumn == null || SortOrder == TableSortOrder.None)
				{
					// With no sort column or no order, the stored setting decides: descending goes
					// to the top, otherwise the bottom. Any other sorted column always goes to the
					// bottom.
					if (ViewSettings.SortOrderDescending)
					{
						return TableScrollPosition.Top;
					}
					else
					{
						return TableScrollPosition.Bottom;
					}
				}
				else
				{
					return TableScrollPosition.Bottom;
				}
			}
		}

		protected override ModelCollection OnGetCollection(Acct aAcct)
		{
			return aAcct.Files;
		}

		protected override bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
		{
			// A missing contact or account means files cannot be sent or received for it.
			if (aContact == null || aAcct == null)
			{
				return false;
			}

			return aContact.SupportsFiles(aAcct);
		}

		protected override void OnGetStatus(ICollection<AcctFile> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
		{
			// Files have no status line, so the label is null and the value is 0.
			sStatusLabel = null;
			nStatusValue = 0;
		}

		protected override void OnSortObjects(List<AcctFile> vObjects)
		{
			// The sort uses only the file-date comparer. Its direction comes from
			// ViewSettings.SortOrderDescending, not from SortColumn.
			IComparer<AcctFile> vComparer = new AcctFileDateComparer(ViewSettings.SortOrderDescending);

			vObjects.Sort(vComparer);
		}
	}
}
