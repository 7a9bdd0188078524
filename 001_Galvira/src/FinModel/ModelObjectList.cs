/*
 * Wraps a List of model objects behind both the generic and non-generic list interfaces, so the
 * list fits APIs expecting either. Most members forward straight to the inner list. The rest add
 * helpers: duplicate-skipping add, sorting, typed array conversion, iteration over a snapshot, and
 * a comma-joined OID string. Casts in the non-generic members throw for values that are not
 * ModelObjects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Galvira.FinModel
{
	public sealed class ModelObjectList :
		IList<ModelObject>, IList
	{
		private List<ModelObject> m_vObjects;

		// Constructor
		public ModelObjectList()
		{
			m_vObjects = new List<ModelObject>();
			}

		/// <summary>
		/// The capacity only reserves space; Count stays 0.
		/// </summary>
		public ModelObjectList(int nCapacity)
		{
			m_vObjects = new List<ModelObject>(nCapacity);
			}

		/// <summary>
		/// A list of the one object, e.g. the object a context menu is opened on.
		/// </summary>
		public ModelObjectList(ModelObject aObject)
		{
			m_vObjects = new List<ModelObject>(1);
			m_vObjects.Add(aObject);
			}

		public void AddUnique(ModelObject aObject)
		{
			// Contains is a linear search, so each call costs time proportional to the list
			// length.
			if (!m_vObjects.Contains(aObject))
				m_vObjects.Add(aObject);
			}

		public void AddList(ModelObjectList aList)
		{
			// Unlike AddUnique, objects already present are added again.
			m_vObjects.AddRange(aList);
			}

		public void Sort()
		{
			// Uses the objects' own CompareTo; ModelSetting's version casts its argument and
			// throws on other kinds of object.
			m_vObjects.Sort();
			}

		public void Sort(IComparer<ModelObject> aComparer)
		{
			// A ModelObjectComparer<ModelObject> can be passed here to sort by a column.
			m_vObjects.Sort(aComparer);
			}

		public void Reverse()
		{
			m_vObjects.Reverse();
			}

		public ModelObject[] ToArray()
		{
			return m_vObjects.ToArray();
			}

		/// <summary>
		/// The objects as an array of their type; an object of another type throws.
		/// </summary>
		public T[] ToTypedArray<T>()
		{
			T[] vTyped = new T[m_vObjects.Count];
			for (int i = 0; i < vTyped.Length; i++)
				vTyped[i] = (T)(object)m_vObjects[i];
			return vTyped;
			}

		/// <summary>
		/// Runs the action on each object of the list, in its order.
		/// </summary>
		public static void ForEach(ModelObjectList vObjects, Action<ModelObject> fnAction)
		{
			// The loop walks a copy, so fnAction may add or remove list items; items added during
			// the run are not visited.
			foreach (ModelObject aObject in vObjects.ToArray())
				fnAction(aObject);
			}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ModelObject aObject in m_vObjects)
				{
				// Commas go only between items: OIDs 3 and 7 give "3,7", and an empty list gives
				// "".
				if (sb.Length > 0)
					sb.Append(',');
				sb.Append(aObject.OID);
				}

			return sb.ToString();
			}

		#region IList<ModelObject> Interface

		public int IndexOf(ModelObject aObject)
		{
			return m_vObjects.IndexOf(aObject);
			}

		public void Insert(int nIndex, ModelObject aObject)
		{
			m_vObjects.Insert(nIndex, aObject);
			}

		public void RemoveAt(int nIndex)
		{
			m_vObjects.RemoveAt(nIndex);
			}

		public ModelObject this[int nIndex]
		{
			get { return m_vObjects[nIndex]; }
			set { m_vObjects[nIndex] = value; }
			}

		public IEnumerator<ModelObject> GetEnumerator()
		{
			return m_vObjects.GetEnumerator();
			}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_vObjects.GetEnumerator();
			}
		#endregion

		#region ICollection<ModelObject> Interface

		public void Add(ModelObject aObject)
		{
			m_vObjects.Add(aObject);
			}

		public void Clear()
		{
			m_vObjects.Clear();
			}

		public bool Contains(ModelObject aObject)
		{
			return m_vObjects.Contains(aObject);
			}

		public void CopyTo(ModelObject[] array, int arrayIndex)
		{
			m_vObjects.CopyTo(array, arrayIndex);
			}

		public bool Remove(ModelObject aObject)
		{
			return m_vObjects.Remove(aObject);
			}

		public int Count
		{
			get { return m_vObjects.Count; }
			}

		public bool IsReadOnly
		{
			get { return false; }
			}

		void ICollection.CopyTo(Array array, int nIndex)
		{
			// The list is copied to a temporary array first; a target array of an incompatible
			// element type makes Array.Copy throw.
			Array.Copy(m_vObjects.ToArray(), 0, array, nIndex, m_vObjects.Count);
			}

		bool ICollection.IsSynchronized
		{
			get { return false; }
			}

		object ICollection.SyncRoot
		{
			get { return this; }
			}

		#endregion

		#region IList Interface

		int IList.Add(object value)
		{
			// The new item is appended, so its index is Count minus one.
			m_vObjects.Add((ModelObject)value);
			return m_vObjects.Count - 1;
			}

		bool IList.Contains(object value)
		{
			return m_vObjects.Contains((ModelObject)value);
			}

		int IList.IndexOf(object value)
		{
			return m_vObjects.IndexOf((ModelObject)value);
			}

		void IList.Insert(int nIndex, object value)
		{
			m_vObjects.Insert(nIndex, (ModelObject)value);
			}

		bool IList.IsFixedSize
		{
			get { return false; }
			}

		void IList.Remove(object value)
		{
			m_vObjects.Remove((ModelObject)value);
			}

		object IList.this[int nIndex]
		{
			get { return m_vObjects[nIndex]; }
			set { m_vObjects[nIndex] = (ModelObject)value; }
			}

		#endregion
		}
	}
