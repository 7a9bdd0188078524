using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galvira.FinModel
{
	/// <summary>
	/// A persisted collection of model objects, kept in the order of their CompareTo. Changes
	/// between BeginUpdate and EndUpdate are gathered; when the outermost update ends (or at once
	/// outside an update) the collection is re-sorted if needed, saved, and Changed is raised.
	/// </summary>
	public abstract class ModelCollection : Persist, IEnumerable
	{
		private List<ModelObject> m_vObjects;
		private int m_nUpdateCount;
		private bool m_fChanged;
		private bool m_fNeedSort;
		private ModelCollectionChange m_nChange;

		/// <summary>
		/// nCapacity is the initial capacity of the object list.
		/// </summary>
		protected ModelCollection(Model aModel, int nCapacity, PersistFormat nFormat)
			: base(aModel, nFormat)
		{
			m_vObjects = new List<ModelObject>(nCapacity);
		}

		public event EventHandler Changed;
		public event EventHandler<ModelCollectionChangedEventArgs> CollectionChanged;

		#region Access

		public int Count
		{
			get { return m_vObjects.Count; }
		}

		public bool IsEmpty
		{
			get { return m_vObjects.Count == 0; }
		}

		/// <summary>
		/// Whether an object changed that the collection has not yet saved and told of, as within
		/// BeginUpdate and EndUpdate.
		/// </summary>
		public bool IsDirty
		{
			get { return m_fChanged; }
		}

		public ModelObject ObjectAt(int nIndex)
		{
			if (nIndex < 0 || nIndex >= m_vObjects.Count)
				return null;
			return m_vObjects[nIndex];
		}

		public ModelObject FindObject(int nOID)
		{
			foreach (ModelObject aObject in m_vObjects) {
				if (aObject.OID == nOID)
					return aObject;
			}
			return null;
		}

		public bool Contains(ModelObject aObject)
		{
			return m_vObjects.Contains(aObject);
		}

		public int IndexOf(ModelObject aObject)
		{
			return m_vObjects.IndexOf(aObject);
		}

		public IEnumerator GetEnumerator()
		{
			// A copy, so callers may change the collection while they walk it.
			return m_vObjects.ToArray().GetEnumerator();
		}

		public ModelObject[] ToArray()
		{
			return m_vObjects.ToArray();
		}

		/// <summary>
		/// The objects not yet read, and marking them all read: the statement's entries have them,
		/// the other collections none.
		/// </summary>
		public virtual int UnreadCount { get { return 0; } }
		public virtual void CheckAll() { }
		public virtual bool EnableCheckAll { get { return false; } }

		#endregion
		#region Public changes

		public virtual int Add(ModelObject aObject)
		{
			return InsertObject(aObject);
		}

		public virtual void Remove(ModelObject aObject)
		{
			RemoveObject(aObject);
		}

		public void RemoveList(IEnumerable vObjects)
		{
			BeginUpdate();
			foreach (ModelObject aObject in vObjects)
				Remove(aObject);
			EndUpdate();
		}

		public void BeginUpdate()
		{
			m_nUpdateCount++;
		}

		public void EndUpdate()
		{
			if (m_nUpdateCount > 0)
				m_nUpdateCount--;
			if (m_nUpdateCount == 0)
				_Flush();
		}

		/// <summary>
		/// Tells the collection that one of its objects changed; fNeedSort when the change may
		/// move it in the sort order.
		/// </summary>
		public void SetChanged(ModelObject aObject, bool fNeedSort)
		{
			m_fChanged = true;
			if (fNeedSort)
				m_fNeedSort = true;
			if (m_nUpdateCount == 0)
				_Flush();
		}

		public void SetChanged()
		{
			SetChanged(null, false);
		}

		/// <summary>
		/// Re-sorts the collection by the given order; it holds until the next sort by CompareTo.
		/// </summary>
		public void Sort(IComparer aComparer)
		{
			m_vObjects.Sort((x, y) => aComparer.Compare(x, y));
			_Touch(ModelCollectionChange.Sort);
		}

		#endregion
		#region Changes for the derived classes

		/// <summary>
		/// Adds an object read from the file: no save, no event. The list is sorted once the file
		/// is read.
		/// </summary>
		protected void LoadObject(ModelObject aObject)
		{
			aObject.SetParent(this);
			m_vObjects.Add(aObject);
		}

		/// <summary>
		/// Inserts at the sort position, after all objects that compare equal, and returns the
		/// index.
		/// </summary>
		protected int InsertObject(ModelObject aObject)
		{
			int nIndex = _FindInsertIndex(aObject);
			aObject.SetParent(this);
			m_vObjects.Insert(nIndex, aObject);
			_Touch(ModelCollectionChange.ObjectsAdded);
			return nIndex;
		}

		protected void InsertObjects(ICollection vObjects)
		{
			BeginUpdate();
			foreach (ModelObject aObject in vObjects)
				InsertObject(aObject);
			EndUpdate();
		}

		protected int ReplaceObject(ModelObject aOldObject, ModelObject aNewObject)
		{
			BeginUpdate();
			RemoveObject(aOldObject);
			int nIndex = InsertObject(aNewObject);
			EndUpdate();
			return nIndex;
		}

		protected void RemoveObject(ModelObject aObject)
		{
			if (m_vObjects.Remove(aObject)) {
				aObject.SetParent(null);
				_Touch(ModelCollectionChange.ObjectRemoved);
			}
		}

		protected void RemoveObjectAt(int nIndex)
		{
			RemoveObject(m_vObjects[nIndex]);
		}

		protected void RemoveObjects(IEnumerable vObjects)
		{
			BeginUpdate();
			foreach (ModelObject aObject in vObjects)
				RemoveObject(aObject);
			EndUpdate();
		}

		/// <summary>
		/// Moves an object to another index; used by collections kept in the user's order.
		/// </summary>
		protected void MoveObject(ModelObject aObject, int nNewIndex)
		{
			if (!m_vObjects.Remove(aObject))
				return;
			if (nNewIndex < 0)
				nNewIndex = 0;
			if (nNewIndex > m_vObjects.Count)
				nNewIndex = m_vObjects.Count;
			m_vObjects.Insert(nNewIndex, aObject);
			_Touch(ModelCollectionChange.Sort);
		}

		protected void SortObjects()
		{
			// List.Sort is not stable; the CompareTo of the objects ends in their OID where ties
			// matter.
			m_vObjects.Sort((x, y) => x.CompareTo(y));
			OnSorted(EventArgs.Empty);
		}

		#endregion
		#region Persistence

		protected override bool OnFinishReadBin()
		{
			return true;
		}

		protected override bool OnWriteBin(Stream aStream)
		{
			foreach (ModelObject aObject in m_vObjects)
				WriteRecord(aStream, aObject);
			return true;
		}

		/// <summary>
		/// Reads the file named and sorts what was read.
		/// </summary>
		public new bool Load(string sFilename)
		{
			m_vObjects.Clear();
			bool fResult = base.Load(sFilename);
			if (m_vObjects.Count > 1)
				SortObjects();
			return fResult;
		}

		#endregion
		#region Events

		protected virtual void OnChanged(EventArgs aArgs)
		{
			Changed?.Invoke(this, aArgs);
		}

		protected virtual void OnSorted(EventArgs aArgs)
		{
		}

		protected virtual void OnCollectionChanged(ModelCollectionChangedEventArgs aArgs)
		{
			CollectionChanged?.Invoke(this, aArgs);
		}

		#endregion
		#region Private helpers

		private void _Touch(ModelCollectionChange nChange)
		{
			m_fChanged = true;
			m_nChange |= nChange;
			if (m_nUpdateCount == 0)
				_Flush();
		}

		private void _Flush()
		{
			if (!m_fChanged)
				return;
			ModelCollectionChange nChange = m_nChange;
			bool fNeedSort = m_fNeedSort;
			m_fChanged = false;
			m_fNeedSort = false;
			m_nChange = ModelCollectionChange.None;

			if (fNeedSort)
				SortObjects();
			Save();
			OnChanged(EventArgs.Empty);
			if (nChange != ModelCollectionChange.None)
				OnCollectionChanged(new ModelCollectionChangedEventArgs(nChange));
		}

		private int _FindInsertIndex(ModelObject aObject)
		{
			int nLow = 0, nHigh = m_vObjects.Count;
			while (nLow < nHigh) {
				int nMid = (nLow + nHigh) / 2;
				if (m_vObjects[nMid].CompareTo(aObject) <= 0)
					nLow = nMid + 1;
				else
					nHigh = nMid;
			}
			return nLow;
		}

		#endregion
	}


	[Flags]
	public enum ModelCollectionChange
	{
		None = 0,
		ObjectsAdded = 0x0001,
		ObjectRemoved = 0x0002,
		Sort = 0x0004
	}


	public class ModelCollectionChangedEventArgs : EventArgs
	{
		public ModelCollectionChangedEventArgs(ModelCollectionChange nChange)
		{
			Change = nChange;
		}

		public ModelCollectionChange Change { get; private set; }
	}


	/// <summary>
	/// Initial capacities of the object lists of some collections.
	/// </summary>
	internal static class PersistTypes
	{
		public const int AcctSto = 42;
	}

	internal static class ModelClassID
	{
		public const int AcctFile = 42;
	}

	internal enum ModelObjectKind
	{
		Setting = 42
	}
}
