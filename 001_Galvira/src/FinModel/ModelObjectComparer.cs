/*
 * Orders model objects by the value each returns for one column tag, ascending or descending. Null
 * objects and null values sort first. Strings compare ignoring case; other values use their own
 * CompareTo. Equal values fall back to OID, so tied rows keep a fixed order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.FinModel
{
	public class ModelObjectComparer<TModelObject> : IComparer, IComparer<TModelObject> where TModelObject : ModelObject
	{
		private string m_sColumnTag;
		private bool m_fDescending;

		public ModelObjectComparer(string sColumnTag, bool fDescending)
		{
			m_sColumnTag = sColumnTag;
			m_fDescending = fDescending;
			}

		int IComparer.Compare(Object x, Object y)
		{
			int nResult = _Compare((TModelObject)x, (TModelObject)y);
			// The negation covers the null rules and the OID tie-break too, so nulls sort last
			// when descending.
			return m_fDescending ? -nResult : nResult;
			}

		int IComparer<TModelObject>.Compare(TModelObject x, TModelObject y)
		{
			int nResult = _Compare(x, y);
			return m_fDescending ? -nResult : nResult;
			}

		private int _Compare(TModelObject x, TModelObject y)
		{
			if (x == y)
				return 0;

			if (x == null)
				return -1;
			if (y == null)
				return 1;

			int nResult = 0;

			object v1 = x.GetTableValue(m_sColumnTag);
			object v2 = y.GetTableValue(m_sColumnTag);
			// This is a reference test, so equal boxed numbers still go on to CompareTo.
			if (v1 != v2)
				{
				if (v1 == null)
					return -1;
				if (v2 == null)
					return 1;

				string sValue1 = v1 as string;
				// When v1 is a string, v2 is cast to string, which throws if the column mixes
				// value types.
				if (sValue1 != null)
					nResult = string.Compare(sValue1, (string)v2, true);
				else
					nResult = ((IComparable)v1).CompareTo(v2);
				}

			// For a tie between OIDs 7 and 3 the result is 4, so the object with OID 7 sorts after
			// the one with OID 3.
			if (nResult == 0)
				nResult = x.OID - y.OID;

			return nResult;
			}
		}
	}
