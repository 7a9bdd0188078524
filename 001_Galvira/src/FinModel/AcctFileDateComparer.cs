/*
 * Orders AcctFile objects by FileDate, using OID to break ties. Both Compare entry points pass
 * through _Compare and negate its result when descending order was requested at construction.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinModel
{
    /// <summary>
    /// Comparer used to sort AcctFile business objects by file date, older files first
    /// unless descending order is requested.  Files with equal dates are ordered by OID.
    /// </summary>
    public class AcctFileDateComparer : IComparer, IComparer<AcctFile>
    {
        public AcctFileDateComparer(bool fDescending)
        {
            this.m_fDescending = fDescending;
        }

        #region IComparer Members

        int IComparer.Compare(object x, object y)
        {
            // The casts throw if either argument is not an AcctFile, and null passes through to
            // _Compare.
            int nComparison = this._Compare((AcctFile)x, (AcctFile)y);
            if (!this.m_fDescending)
            {
                return (nComparison);
            }
            else
            {
                // Negation also moves null entries to the end in descending order.
                return (-nComparison);
            }
        }

        #endregion

        #region IComparer<AcctFile> Members

        int IComparer<AcctFile>.Compare(AcctFile x, AcctFile y)
        {
            int nComparison = this._Compare(x, y);
            if (!this.m_fDescending)
            {
                return (nComparison);
            }
            else
            {
                return (-nComparison);
            }
        }

        #endregion

        private int _Compare(AcctFile x, AcctFile y)
        {
            // Catches the case where both arguments are null before the single-null checks.
            if (Object.ReferenceEquals(x, y))
            {
                return (0);
            }

            if (x == null)
            {
                return (-1);
            }
            if (y == null)
            {
                return (1);
            }

            int nOIDX = x.OID;
            // FileDate returns a date converted from the OID when no file date was set.
            DateTime tFileDateX = x.FileDate;
            int nOIDY = y.OID;
            DateTime tFileDateY = y.FileDate;

            int nRetValue = tFileDateX.CompareTo(tFileDateY);
            if (nRetValue == 0)
            {
                // A tie on date falls back to the OID difference. For example, OIDs 7 and 3 give
                // 4, so OID 3 sorts first.
                nRetValue = nOIDX - nOIDY;
            }
            return (nRetValue);
        }

        #region Fields

        private bool m_fDescending;

        #endregion
    }
}
