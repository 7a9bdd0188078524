/*
 * Help menu item: a base menu item that also carries an action URL.
 */
using System;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    #region IHelpMenuItem

    public interface IHelpMenuItem : IBaseMenuItem
    {
        System.Uri ActionUrl { get; }
    }

    #endregion // IHelpMenuItem
}
