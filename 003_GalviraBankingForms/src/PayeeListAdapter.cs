/*
 * Supplies an Android list or drop-down with rows taken from a Payees model. Flags choose optional
 * action rows at the top (add payee, scan QR, photo, clipboard). Own-account payees follow, then
 * all other payees, with a divider between non-empty groups. The constructor and SetPayees flatten
 * the payees into m_vItems, an array of item-type and payee pairs, and every BaseAdapter override
 * reads positions from that array. The nested PayeeFilter queries the model again with the typed
 * text and hands the result to SetPayees, which rebuilds the rows and notifies the view. A
 * remittance icon click finds its payee through the OID stored in the icon's tag and passes that
 * payee to the callback.
 */
using System;
using System.Collections.Generic;

using Android.Graphics;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	//=========================================================================
	// class PayeeListAdapter
	//

	public class PayeeListAdapter : BaseAdapter, IFilterable
	{
		/// <summary>
		/// These values are returned by GetItemViewType. Android requires view types from 0 to
		/// ViewTypeCount - 1, so _ITEMVIEWTYPE_COUNT must stay one greater than the highest value
		/// here.
		/// </summary>
		const int ITEMVIEWTYPE_PAYEE = 0;
		const int ITEMVIEWTYPE_ACTION_ADDPAYEE = 1;
		const int ITEMVIEWTYPE_ACTION_SCANQR = 2;
		const int ITEMVIEWTYPE_ACTION_PHOTO = 3;
		const int ITEMVIEWTYPE_ACTION_CLIPBOARD = 4;
		const int ITEMVIEWTYPE_DIVIDER = 5;

		const int _ITEMVIEWTYPE_COUNT = 6;

		/// <summary>
		/// When vPayees is null the list stays empty, with no action rows even if the flags request
		/// them, because _BuildListItems is not called.
		/// </summary>
		public PayeeListAdapter(IPayeeListAdapterCallback aCallback, Payees vPayees, PayeeTypes nPayeeTypes, PayeeListAdapterFlags nFlags = PayeeListAdapterFlags.None)
		{
			m_aCallback = aCallback;

			m_vModelPayees = vPayees;
			m_nPayeeTypes = nPayeeTypes;

			m_nFlags = nFlags;

			if (m_vModelPayees != null)
			{
				// m_nPayeeTypes restricts which payees the model returns. The filter uses the same
				// restriction later, so filtered and unfiltered lists cover the same kinds of
				// payee.
				m_vItems = _BuildListItems(m_vModelPayees.GetPayees(m_nPayeeTypes));
			}
			else
			{
				m_vItems = new PayeeListItem[0];
			}
		}

		/// <summary>
		/// The filter is created on first access and the same instance is returned afterwards.
		/// </summary>
		public Filter Filter
		{
			get
			{
				if (m_aFilter == null)
				{
					m_aFilter = new PayeeFilter(this);
				}

				return m_aFilter;
			}
		}

		/// <summary>
		/// The rows are rebuilt with the constructor's flags, so action rows and dividers reappear
		/// around the new payees. PayeeFilter.PublishResults calls this method.
		/// </summary>
		public void SetPayees(Payee[] vPayees)
		{
			m_vItems = _BuildListItems(vPayees);

			NotifyDataSetChanged();
		}

		/// <summary>
		/// This only affects whether action rows are enabled, as read by IsEnabled. The view is
		/// notified only when the value actually changes.
		/// </summary>
		public bool ActionsEnabled
		{
			get { return m_fActionsEnabled; }
			set
			{
				if (value != m_fActionsEnabled)
				{
					m_fActionsEnabled = value;

					NotifyDataSetChanged();
				}
			}
		}

		/// <summary>
		/// Maps a position to the single flag of the action row shown there. Payee rows, dividers
		/// and out-of-range positions give PayeeListAdapterFlags.None.
		/// </summary>
		public PayeeListAdapterFlags GetActionAt(int nPosition)
		{
			int nItemViewType = GetItemViewType(nPosition);

			switch (nItemViewType)
			{
				case ITEMVIEWTYPE_ACTION_ADDPAYEE:
					return PayeeListAdapterFlags.WithActionAddPayee;

				case ITEMVIEWTYPE_ACTION_SCANQR:
					return PayeeListAdapterFlags.WithActionScanQR;

				case ITEMVIEWTYPE_ACTION_PHOTO:
					return PayeeListAdapterFlags.WithActionPhoto;

				case ITEMVIEWTYPE_ACTION_CLIPBOARD:
					return PayeeListAdapterFlags.WithActionClipboard;
			}

			return PayeeListAdapterFlags.None;
		}

		/// <summary>
		/// Returns null for action and divider rows, because their items carry no payee, and also
		/// for out-of-range positions.
		/// </summary>
		public Payee GetPayeeAt(int nPosition)
		{
			if ((nPosition >= 0) && (nPosition < m_vItems.Length))
			{
				PayeeListItem aItem = m_vItems[nPosition];
				return aItem.Payee;
			}

			return null;
		}

		/// <summary>
		/// Returns the first payee row whose name sorts at or after sPayeeName, ignoring case.
		/// Example with rows Adams, Baker, Brown and input "Be": "Be" sorts after "Adams" and after
		/// "Baker", since 'e' &gt; 'a', but before "Brown", since 'e' &lt; 'r', so Brown's position
		/// is returned. Own-account rows are scanned first. Null or empty input, or a name that
		/// sorts after every payee, gives -1.
		/// </summary>
		public int FindPayee(string sPayeeName)
		{
			if (!string.IsNullOrEmpty(sPayeeName))
			{
				int nCount = this.Count;

				for (int nPosition = 0; nPosition < nCount; nPosition++)
				{
					Payee aPayee = GetPayeeAt(nPosition);

					if (aPayee != null)
					{
						// The third argument makes the comparison case-insensitive. A result <= 0
						// means sPayeeName sorts at or before this payee's name.
						if (string.Compare(sPayeeName, aPayee.Name, true) <= 0)
						{
							return nPosition;
						}
					}
				}
			}

			return -1;
		}

		#region BaseAdapter overrides

		public override int Count
		{
			get { return m_vItems.Length; }
		}

		/// <summary>
		/// The item id is boxed as a Java Long, so action and divider rows yield -1.
		/// </summary>
		public override global::Java.Lang.Object GetItem(int nPosition)
		{
			return new Java.Lang.Long(GetItemId(nPosition));
		}

		/// <summary>
		/// Payee rows use the payee's OID, which stays the same across rebuilds. All non-payee rows
		/// share -1.
		/// </summary>
		public override long GetItemId(int nPosition)
		{
			Payee aPayee = GetPayeeAt(nPosition);
			return (aPayee != null) ? aPayee.OID : -1;
		}

		public override bool HasStableIds
		{
			get { return true; }
		}

		/// <summary>
		/// Returns false because dividers are never enabled and action rows can be disabled. This
		/// makes the list ask IsEnabled for each position.
		/// </summary>
		public override bool AreAllItemsEnabled()
		{
			return false;
		}

		public override bool IsEnabled(int nPosition)
		{
			int nItemViewType = GetItemViewType(nPosition);

			switch (nItemViewType)
			{
				case ITEMVIEWTYPE_PAYEE:
					return true;

				case ITEMVIEWTYPE_ACTION_ADDPAYEE:
				case ITEMVIEWTYPE_ACTION_SCANQR:
				case ITEMVIEWTYPE_ACTION_PHOTO:
				case ITEMVIEWTYPE_ACTION_CLIPBOARD:
					return m_fActionsEnabled;
			}

			return false; // divider
		}

		public override int ViewTypeCount
		{
			get { return _ITEMVIEWTYPE_COUNT; }
		}

		/// <summary>
		/// Out-of-range positions report the divider type, so GetView and IsEnabled fall back to an
		/// inert divider.
		/// </summary>
		public override int GetItemViewType(int nPosition)
		{
			if ((nPosition >= 0) && (nPosition < m_vItems.Length))
			{
				PayeeListItem aItem = m_vItems[nPosition];
				return aItem.ItemType;
			}

			return ITEMVIEWTYPE_DIVIDER;
		}

		/// <summary>
		/// Dispatches on the view type. A recycled aConvertView from the list belongs to the same
		/// view type, so each helper can reuse it without checking its layout.
		/// </summary>
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			int nItemViewType = GetItemViewType(nPosition);

			switch (nItemViewType)
			{
				case ITEMVIEWTYPE_PAYEE:
				{
					Payee aPayee = GetPayeeAt(nPosition);
					return _GetPayeeView(aPayee, aConvertView, aParentView);
				}

				case ITEMVIEWTYPE_ACTION_ADDPAYEE:
				case ITEMVIEWTYPE_ACTION_SCANQR:
				case ITEMVIEWTYPE_ACTION_PHOTO:
				case ITEMVIEWTYPE_ACTION_CLIPBOARD:
					return _GetActionView(nItemViewType, aConvertView, aParentView);
			}

			return _GetDividerView(aConvertView, aParentView); // ITEMVIEWTYPE_DIVIDER
		}

		/// <summary>
		/// The drop-down of a spinner shows exactly the same rows as the closed view.
		/// </summary>
		public override View GetDropDownView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			return GetView(nPosition, aConvertView, aParentView);
		}

		#endregion

		/// <summary>
		/// A view is inflated only when no recycled one is given. The WithRemittIcon flag selects
		/// the layout. fCreated makes sure the click handler is attached once per inflated view,
		/// because recycled views keep their handler.
		/// </summary>
		private View _GetPayeeView(Payee aPayee, View aView, ViewGroup aParentView)
		{
			bool fCreated = false;

			if (aView == null)
			{
				int nLayout = ((m_nFlags & PayeeListAdapterFlags.WithRemittIcon) != 0) ? Resource.Layout.payee_remittablelistitem : Resource.Layout.payee_listitem;
				aView = Bot.Inflate(aParentView, nLayout);
				fCreated = true;
			}

			BotAvatarView aAvatar = aView.FindViewById<BotAvatarView>(Resource.Id.payee_avatar);
			ImageView aIconView = aView.FindViewById<ImageView>(global::Android.Resource.Id.Icon);
			TextView aPrimaryText = aView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
			TextView aSecondaryText = aView.FindViewById<TextView>(global::Android.Resource.Id.Text2);
			ImageView aRemittIcon = (ImageView)aView.FindViewById(Resource.Id.payee_remitticon);

			// With ModelOEM.NoAvatar set, rows show a payment icon instead of the avatar.
			// Otherwise the icon view is hidden and the avatar is styled by payee type.
			if (ModelOEM.NoAvatar)
			{
				if (aAvatar != null)
				{
					aAvatar.Visibility = ViewStates.Gone;
				}
				if (aIconView != null)
				{
					Android.Graphics.Drawables.Drawable aIcon = _GetIconDrawable(aView.Context, aPayee.Icon);
					aIconView.SetImageDrawable(aIcon);
					// A payee whose icon is PaymtIcon.None gets a null drawable, so the icon view
					// collapses.
					aIconView.Visibility = (aIcon != null) ? ViewStates.Visible : ViewStates.Gone;
				}
			}
			else
			{
				if (aAvatar != null)
				{
					// Own accounts use the personal avatar style without placeholder initials.
					// Ordinary payees and payers get initials as a placeholder for a missing
					// bitmap.
					switch (aPayee.PayeeType)
					{
						case PayeeTypes.Payee:
						case PayeeTypes.Payer:
						case PayeeTypes.Both:
							aAvatar.AvatarStyle = BotAvatarView.Style.Normal;
							aAvatar.Visibility = ViewStates.Visible;
							aAvatar.AvatarBitmap = aPayee.GetAvatarBitmap(aAvatar.Context);
							aAvatar.AvatarPlaceholderText = aPayee.Initials;
							break;

						case PayeeTypes.Account_Self:
							aAvatar.AvatarStyle = BotAvatarView.Style.Personal;
							aAvatar.Visibility = ViewStates.Visible;
							aAvatar.AvatarBitmap = aPayee.GetAvatarBitmap(aAvatar.Context);
							break;

						default: // should not happen
							aAvatar.Visibility = ViewStates.Invisible;
							break;
					}
				}
				if (aIconView != null)
				{
					aIconView.Visibility = ViewStates.Gone;
				}
			}

			// The primary text view is used without a null check, so both row layouts must contain
			// Text1. The other views are optional.
			aPrimaryText.Text = aPayee.ListPrimaryText;
			aPrimaryText.SetTypeface(Typeface.Default, aPayee.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			// The third argument passes the payee's ghost state to the theme lookup, so ghost
			// payees can get a different text color.
			Android.Graphics.Color nPrimaryTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, aPayee.IsGhost);
			aPrimaryText.SetTextColor(nPrimaryTextColor);

			if (aSecondaryText != null)
			{
				aSecondaryText.Text = aPayee.ListSecondaryText;

				Android.Graphics.Color nSecondaryTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextSecondary, aPayee.IsGhost);
				aSecondaryText.SetTextColor(nSecondaryTextColor);
			}

			if (aRemittIcon != null)
			{
				// Making the icon non-focusable keeps it from taking focus away from the list row,
				// so the row itself still receives item clicks.
				if (fCreated)
				{
					aRemittIcon.Clickable = true;
					aRemittIcon.Focusable = false;
					aRemittIcon.Click += RemittIconView_Click;
				}

				// The tag stores the payee OID for the shared click handler. It is cleared when
				// the callback cannot remit, so a hidden icon holds no stale payee.
				if ((m_aCallback != null) && m_aCallback.SupportsRemitt())
				{
					aRemittIcon.Visibility = ViewStates.Visible;
					// View.Tag holds a Java object, so the OID is wrapped in Java.Lang.Integer.
					aRemittIcon.Tag = new Java.Lang.Integer(aPayee.OID); // save payee's oid
				}
				else
				{
					aRemittIcon.Visibility = ViewStates.Gone;
					aRemittIcon.Tag = null; // payee oid
				}
			}

			return aView;
		}

		/// <summary>
		/// All four actions share one layout. Each case sets an icon tinted with the theme
		/// background color as the avatar placeholder, plus a label from string resources, so a
		/// recycled action view is fully overwritten.
		/// </summary>
		private View _GetActionView(int nItemViewType, View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				aView = Bot.Inflate(aParentView, Resource.Layout.payee_actionitem);
			}

			var aAvatarView = aView.FindViewById<BotAvatarView>(Resource.Id.payee_avatar);
			var aTextView = aView.FindViewById<TextView>(global::Android.Resource.Id.Text1);

			Android.Content.Context aContext = aView.Context;
			Android.Graphics.Drawables.Drawable aDrawable;

			switch (nItemViewType)
			{
				case ITEMVIEWTYPE_ACTION_ADDPAYEE:
					aDrawable = BotDrawable.CreateTintedDrawable(aContext, Resource.Drawable.ic_payee_add, BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBackground));
					aAvatarView.AvatarPlaceholderIcon = aDrawable;
					aTextView.Text = aContext.GetString(Resource.String.payee_addpayee);
					break;

				case ITEMVIEWTYPE_ACTION_SCANQR:
					aDrawable = BotDrawable.CreateTintedDrawable(aContext, Resource.Drawable.ic_payee_qrcode, BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBackground));
					aAvatarView.AvatarPlaceholderIcon = aDrawable;
					aTextView.Text = aContext.GetString(Resource.String.payee_addqrcode);
					break;

				case ITEMVIEWTYPE_ACTION_PHOTO:
					aDrawable = BotDrawable.CreateTintedDrawable(aContext, Resource.Drawable.ic_payee_photo, BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBackground));
					aAvatarView.AvatarPlaceholderIcon = aDrawable;
					aTextView.Text = aContext.GetString(Resource.String.payee_addphoto);
					break;

				case ITEMVIEWTYPE_ACTION_CLIPBOARD:
					aDrawable = BotDrawable.CreateTintedDrawable(aContext, Resource.Drawable.ic_copy, BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBackground));
					aAvatarView.AvatarPlaceholderIcon = aDrawable;
					aTextView.Text = aContext.GetString(Resource.String.payee_pastepayee);
					break;
			}

			return aView;
		}

		/// <summary>
		/// Dividers have no content that changes per row, so a recycled view is returned unchanged.
		/// </summary>
		private View _GetDividerView(View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				aView = Bot.Inflate(aParentView, Resource.Layout.payee_divider);
			}

			return aView;
		}

		/// <summary>
		/// __AddDivider only marks a divider as pending. __AddItem emits a pending divider before
		/// the next item, and only if the list is not empty. This means no leading divider, no
		/// trailing divider and no two dividers in a row. Example: flags AddPayee and ScanQR with
		/// payees [own A, other B, other C] give AddPayee, ScanQR, divider, A, divider, B, C. With
		/// no flags and no own accounts the result is B, C.
		/// </summary>
		private PayeeListItem[] _BuildListItems(Payee[] vPayees)
		{
			var vItems = new List<PayeeListItem>();

			bool fDivider = false;
			void __AddDivider()
			{
				fDivider = true;
			}

			void __AddItem(PayeeListItem aItem)
			{
				if (fDivider)
				{
					if (vItems.Count > 0)
					{
						vItems.Add(new PayeeListItem(ITEMVIEWTYPE_DIVIDER));
					}

					fDivider = false;
				}

				vItems.Add(aItem);
			}

			if ((m_nFlags & PayeeListAdapterFlags.WithActionAddPayee) != 0)
			{
				// add "New Payee" item
				__AddItem(new PayeeListItem(ITEMVIEWTYPE_ACTION_ADDPAYEE));
			}

			if ((m_nFlags & PayeeListAdapterFlags.WithActionScanQR) != 0)
			{
				// add "Scan QR Code" item
				__AddItem(new PayeeListItem(ITEMVIEWTYPE_ACTION_SCANQR));
			}

			if ((m_nFlags & PayeeListAdapterFlags.WithActionPhoto) != 0)
			{
				// add "Photo" item
				__AddItem(new PayeeListItem(ITEMVIEWTYPE_ACTION_PHOTO));
			}

			if ((m_nFlags & PayeeListAdapterFlags.WithActionClipboard) != 0)
			{
				// add "Clipboard" item
				__AddItem(new PayeeListItem(ITEMVIEWTYPE_ACTION_CLIPBOARD));
			}

			__AddDivider();

			// Null or empty payees leave only the action rows.
			if ((vPayees != null) && (vPayees.Length > 0))
			{
				// add own account payees
				foreach (Payee aPayee in vPayees)
				{
					// Two passes over the same array keep each group in the model's order while
					// moving own accounts ahead of other payees.
					if (aPayee.PayeeType == PayeeTypes.Account_Self)
					{
						__AddItem(new PayeeListItem(ITEMVIEWTYPE_PAYEE, aPayee));
					}
				}

				__AddDivider();

				// add other payees
				foreach (Payee aPayee in vPayees)
				{
					if (aPayee.PayeeType != PayeeTypes.Account_Self)
					{
						__AddItem(new PayeeListItem(ITEMVIEWTYPE_PAYEE, aPayee));
					}
				}
			}

			return vItems.ToArray();
		}

		/// <summary>
		/// PaymtIcon.None returns null without touching the icon source. The source is created on
		/// first use and reused for later rows.
		/// </summary>
		private global::Android.Graphics.Drawables.Drawable _GetIconDrawable(global::Android.Content.Context aContext, PaymtIcon nIcon)
		{
			global::Android.Graphics.Drawables.Drawable aDrawable = null;

			if (nIcon != PaymtIcon.None)
			{
				if (m_aPaymtIconSource == null)
				{
					m_aPaymtIconSource = new PaymtIconSource(aContext);
				}

				aDrawable = m_aPaymtIconSource.GetPaymtIcon(aContext, nIcon);
			}

			return aDrawable;
		}

		/// <summary>
		/// The payee is looked up again in the model by the tagged OID. An untagged icon, or an OID
		/// that no longer matches a payee, is ignored.
		/// </summary>
		private void RemittIconView_Click(object aSender, EventArgs e)
		{
			if (aSender is ImageView aImageView)
			{
				if (m_aCallback != null)
				{
					if (aImageView.Tag is Java.Lang.Integer aPayeeOIDValue)
					{
						var aPayee = (Payee)m_vModelPayees.FindObject(aPayeeOIDValue.IntValue());
						if (aPayee != null)
						{
							m_aCallback.NewRemitt(aPayee);
						}
					}
				}
			}
		}

		/// <summary>
		/// Pairs a view type with a payee. The payee is null for action and divider rows.
		/// </summary>
		private struct PayeeListItem
		{
			public PayeeListItem(int nItemType, Payee aPayee = null)
			{
				m_nItemType = nItemType;
				m_aPayee = aPayee;
			}

			public int ItemType
			{
				get { return m_nItemType; }
			}

			public Payee Payee
			{
				get { return m_aPayee; }
			}

			private int m_nItemType;
			private Payee m_aPayee;
		}

		/// <summary>
		/// Used for the remittance-support check and to hand the clicked payee back to the caller.
		/// </summary>
		private IPayeeListAdapterCallback m_aCallback;
		/// <summary>
		/// The full model. The filter and the click handler query it, while m_vItems holds only the
		/// rows currently shown.
		/// </summary>
		private Payees m_vModelPayees;
		private PayeeTypes m_nPayeeTypes;
		private PayeeListAdapterFlags m_nFlags;

		private PayeeFilter m_aFilter;
		/// <summary>
		/// Action rows start out enabled.
		/// </summary>
		private bool m_fActionsEnabled = true;

		/// <summary>
		/// The flattened rows. Each rebuild replaces the whole array rather than changing it in
		/// place.
		/// </summary>
		private PayeeListItem[] m_vItems;
		private PaymtIconSource m_aPaymtIconSource;

		private class PayeeFilter : Filter
		{
			public PayeeFilter(PayeeListAdapter aPayeeAdapter)
			{
				m_aPayeeAdapter = aPayeeAdapter;
			}

			#region Filter overrides

			/// <summary>
			/// Android runs this off the UI thread. A null constraint becomes a null name filter.
			/// The full model is queried every time, not the rows currently shown, so typing a
			/// shorter filter brings payees back. The array is wrapped in PayeesHolder because
			/// FilterResults.Values must be a Java object.
			/// </summary>
			protected override FilterResults PerformFiltering(Java.Lang.ICharSequence aConstraint)
			{
				string sNameFilter = (aConstraint != null) ? aConstraint.ToString() : null;

				var vPayees = m_aPayeeAdapter.m_vModelPayees.GetPayees(m_aPayeeAdapter.m_nPayeeTypes, sNameFilter);

				var aResults = new FilterResults();
				aResults.Count = vPayees.Length;
				aResults.Values = new PayeesHolder(vPayees);

				return aResults;
			}

			/// <summary>
			/// Android calls this on the UI thread, so updating the adapter here is allowed. Values
			/// is cast back to the holder created in PerformFiltering.
			/// </summary>
			protected override void PublishResults(Java.Lang.ICharSequence aConstraint, FilterResults aResults)
			{
				var aPayeesHolder = (PayeesHolder)aResults.Values;
				m_aPayeeAdapter.SetPayees(aPayeesHolder.Payees);
			}

			#endregion

			#region class PayeesHolder

			private class PayeesHolder : Java.Lang.Object
			{
				public Payee[] Payees;

				public PayeesHolder(Payee[] vPayees)
				{
					this.Payees = vPayees;
				}
			}

			#endregion

			private PayeeListAdapter m_aPayeeAdapter;
		}
	}
}
