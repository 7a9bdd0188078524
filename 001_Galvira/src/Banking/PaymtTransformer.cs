/*
 * Declares the row kinds of the outbox and payment lists, the flags of a payment row, the
 * payment-list row that pairs a kind with a payment and flags, and the modes an order form runs
 * in.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.Runtime;
using Galvira.Util;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.Banking
{
    ////////////////////////////////////////////////////////////////////////
    // Banking.ViewOutboxListItemType

    enum ViewOutboxListItemType : byte
    {
        /// <summary>
        /// _Count comes last, so its value (2) is the number of real row kinds and can size
        /// per-kind tables.
        /// </summary>
        Object, Separator, _Count
    };


    ////////////////////////////////////////////////////////////////////////
    // Banking.PaymtListItemType

    enum PaymtListItemType : byte
    {
        /// <summary>
        /// As in the outbox list, _Count (2) equals the number of real kinds before it.
        /// </summary>
        Paymt, Separator, _Count
    };


    ////////////////////////////////////////////////////////////////////////
    // Banking.PaymtListItemFlags

    enum PaymtListItemFlags : byte
    {
        None = 0, Alternate = 1,
        /// <summary>
        /// BackGroundGray is a second name for the Alternate bit, so setting or testing either one
        /// means the same row.
        /// </summary>
        BackGroundGray = Alternate
    };


    ////////////////////////////////////////////////////////////////////////
    // Banking.PaymtListItem

    /// <summary>
    /// A row of a payment list: a payment, or the date separator above the payments of its date.
    /// </summary>
    sealed class PaymtListItem
    {
        public PaymtListItemType ItemType;
        public Paymt Paymt;
        public PaymtListItemFlags Flags;

        /// <summary>
        /// A separator row carries the kind Separator together with a payment, which gives the date
        /// the separator shows.
        /// </summary>
        public PaymtListItem(PaymtListItemType nItemType, Paymt aPaymt, PaymtListItemFlags nFlags)
        {
            ItemType = nItemType;
            Paymt = aPaymt;
            Flags = nFlags;
        }
    }


    ////////////////////////////////////////////////////////////////////////
    // Banking.OrderFormMode

    public enum OrderFormMode
    {
        Null, NewOrder, ConfirmOrder, ShowOrder, EditOrder,
        CancelOrder, Disposed
    }
}
