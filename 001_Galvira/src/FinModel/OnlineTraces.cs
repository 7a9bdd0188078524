using System;
using System.IO;
using System.Collections;

namespace Galvira.FinModel
{
	/// <summary>List of current online traces.</summary>
	public class OnlineTraces : IEnumerable
	{
		#region Internal constants

		/// <value>Directory name for online trace files.</value>
		internal const string TRACESDIR = "Traces";
		#endregion
		#region Internal constructor

		#region (internal) OnlineTraces (construct) - Construct online traces collection
		/// <summary>Construct online traces collection.</summary>
		/// <param name="aModel">Current <see cref="Model" /> instance.</param>
		internal OnlineTraces(Model aModel)
		{
			// Files that cannot be parsed still load, with MinValue timestamps, and sort to the
			// end.
			m_aModel = aModel;
			m_vTraces = new ArrayList(MAXTRACEFILES);
			// A missing or unreadable traces directory leaves the list empty instead of failing
			// construction.
			try
			{
				string[] sFiles = m_aModel.GetFiles(TRACESDIR);
				foreach (string sName in sFiles)
					Insert(new OnlineTrace(m_aModel, sName));
			}
			catch (Exception ex)
			{
				ex.GetType();
			}
		}
		#endregion
		#endregion

		#region Public methods

		/// <summary>Save online trace contents with its timestamp and title.</summary>
		/// <param name="tTimeStamp">Online trace timestamp.</param>
		/// <param name="sTitle">Online trace title.</param>
		/// <param name="sTrace">Online trace contents.</param>
		/// <returns>The trace saved.</returns>
		/// <summary>Raised when a trace comes into the list or leaves it.</summary>
		public event EventHandler Changed;

		public OnlineTrace SaveTrace(DateTime tTimeStamp, string sTitle, string sTrace)
		{
			// Make sure we do not exceed MAXTRACEFILES
			while (m_vTraces.Count >= MAXTRACEFILES)
				DeleteAt(m_vTraces.Count - 1);

			OnlineTrace aTrace = new OnlineTrace(m_aModel, tTimeStamp, sTitle);
			Insert(aTrace);
			// Saving after insertion keeps the file count in line with the list; if saving fails
			// the entry stays listed.
			aTrace.Save(sTrace); // Only store a trace that has been inserted
			return aTrace;
		}

		/// <summary>Number of online trace objects.</summary>
		public int Count
		{
			get { return m_vTraces.Count; }
		}

		/// <summary>Insert an online trace object in sort order, without saving to file.</summary>
		/// <param name="aTrace">Online trace object to insert.</param>
		/// <returns>The index at which the object was inserted.</returns>
		public int Insert(OnlineTrace aTrace)
		{
			// Sort in descending order by time
			int nIndex = m_vTraces.BinarySearch(0, m_vTraces.Count, aTrace, null);
			// BinarySearch returns the complement of the insertion point when no equal timestamp
			// exists; equal timestamps insert at the found position.
			if (nIndex < 0)
				nIndex = ~nIndex;
			// Insertion order keeps the descending sort that the trimming in SaveTrace relies on.
			m_vTraces.Insert(nIndex, aTrace);
			_OnChanged();
			return nIndex;
		}

		/// <summary>Delete all existing online traces from list and from file.</summary>
		/// <summary>
		/// Deletes the oldest traces beyond nMaxCount (the list is newest first).
		/// </summary>
		public void DeleteTraces(int nMaxCount)
		{
			while (m_vTraces.Count > Math.Max(nMaxCount, 0))
				DeleteAt(m_vTraces.Count - 1);
		}

		public void DeleteAllTraces()
		{
			// Files are deleted first, then the list is emptied in one step so the enumeration is
			// not modified while running.
			foreach (OnlineTrace aTrace in m_vTraces)
				aTrace.Delete();
			m_vTraces.Clear();
			_OnChanged();
		}

		private void _OnChanged()
		{
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}
		#endregion

		#region Default indexer for setter and getter

		/// <summary>Get the online trace at the specified index.</summary>
		/// <param name="nIndex">Index into list.</param>
		/// <returns>Specific <see cref="OnlineTrace" /> object.</returns>
		public OnlineTrace this[int nIndex]
		{
			get { return (OnlineTrace)m_vTraces[nIndex]; }
			// Setting by index bypasses the sort order and does not touch any file.
			set { m_vTraces[nIndex] = value; }
		}
		#endregion
		#region Public methods - Delete or remove entries

		/// <summary>Delete the specifiec trace file and remove it from the list.</summary>
		/// <param name="aTrace">Trace to delete.</param>
		public void Delete(OnlineTrace aTrace)
		{
			// The file is deleted even if the trace was not in the list.
			m_vTraces.Remove(aTrace);
			aTrace.Delete();
			_OnChanged();
		}

		/// <summary>Delete the online trace file at the specified index and remove it from the list.</summary>
		/// <param name="nIndex">Index into list.</param>
		public void DeleteAt(int nIndex)
		{
			OnlineTrace aTrace = (OnlineTrace)m_vTraces[nIndex];
			m_vTraces.RemoveAt(nIndex);
			aTrace.Delete();
			_OnChanged();
		}

		/// <summary>Remove an existing online trace from the list, without touching its file.</summary>
		/// <param name="aTrace">Trace to remove.</param>
		public void Remove(OnlineTrace aTrace)
		{
			m_vTraces.Remove(aTrace);
			_OnChanged();
		}

		/// <summary>Remove an existing online trace from the list, without touching its file.</summary>
		/// <param name="nIndex">Index into list.</param>
		public void RemoveAt(int nIndex)
		{
			m_vTraces.RemoveAt(nIndex);
			_OnChanged();
		}
		#endregion
		#region (implements IEnumerable) GetEnumerator (method) - Provide enumerator for iteration
		/// <summary>Provide enumerator for iteration.</summary>
		/// <returns>The enumeratior.</returns>
		public IEnumerator GetEnumerator()
		{
			return m_vTraces.GetEnumerator();
		}
		#endregion

		#region Private constants

		/// <value>Max trace data files to keep.</value>
		private const int MAXTRACEFILES = 10;
		#endregion
		#region Private member variables

		/// <value>Current model.</value>
		private Model m_aModel;

		/// <value>List of online traces.</value>
		private ArrayList m_vTraces;
		#endregion
	}
}
