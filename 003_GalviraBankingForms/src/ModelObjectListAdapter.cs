using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms {
/// <summary>
/// An adapter for a list view that displays a list of model objects.
/// </summary>

public class ModelObjectListAdapter : BaseAdapter {
	/// <summary>
	/// Both layout IDs fall back to defaults when zero. With a custom drop-down layout only one
	/// view type is reported, which fits only if no status row is shown at the same time.
	/// </summary>
	public ModelObjectListAdapter(
		int nListItemLayoutID = 0,
		int nDropDownItemLayoutID = 0
		)
	{
		// Start with an empty array, never null, so Count, FindObject and FindPosition can loop
		// without null checks.
		m_vObjects = new ModelObject[0];
		m_nListItemLayoutID = (nListItemLayoutID != 0) ? nListItemLayoutID : Resource.Layout.modelobject_listitem;
		m_nDropDownItemLayoutID = (nDropDownItemLayoutID != 0) ? nDropDownItemLayoutID : Android.Resource.Layout.SimpleListItem2;
		// Android requires every value from GetItemViewType to be below ViewTypeCount; the status
		// row returns 1, so a count of 1 is only valid while no status is set.
		m_nItemTypeViewCount =
			(nDropDownItemLayoutID != 0) ? 1 : _ITEMVIEWTYPE_COUNT;
	}

	/// <summary>
	/// Returns the object at the given position or null if the position is the status line or not in range.
	/// </summary>

	public ModelObject GetObjectAt(int nPosition) {
		// Positions shift down by one when a status row is shown, so position 0 maps to index -1
		// and gives null.
		int nIndex = _GetObjectIndex(nPosition);
		if (nIndex < 0 || nIndex >= m_vObjects.Length) {
			return null;
		}

		return m_vObjects[nIndex];
	}


	/// <summary>
	/// Takes a list positions, looks up the associated objects, and returns a list with the objects.</summary>
	/// <remarks>
	/// Returns an empty list if there are no positions or objects.
	/// </remarks>

	public ModelObjectList GetObjectsAt(List<int> vnPositions) {

		// Get the selected payment items and add them to a list.

		ModelObjectList aSelectedObjectsList = new ModelObjectList(vnPositions.Count);
		// Positions that fall on the status row or out of range are skipped, so the result can be
		// shorter than the input; an empty input gives an empty list.
		for(int i = 0 ; i < vnPositions.Count ; ++i) {
			ModelObject aObject = GetObjectAt(vnPositions[i]);
			if(aObject != null) {
				aSelectedObjectsList.Add(aObject);
			}
		}

		return aSelectedObjectsList;
	}

	/// <summary>
	///  Returns the object with the given OID or null if not found.
	/// </summary>

	public ModelObject FindObject(int nOID) {
		ModelObject aObject = null;
		// Linear search with the first match winning; with duplicate OIDs the later objects are
		// never found.
		for (int i = 0; i < m_vObjects.Length; i++) {
			if (m_vObjects[i].OID == nOID) {
				aObject = m_vObjects[i];
				break;
				}
			}

		return aObject;
	}


	/// <summary>
	///  Returns the position of the object or -1 if not found.
	/// </summary>

	public int FindPosition(ModelObject aObject) {
		for (int i = 0; i < m_vObjects.Length; i++) {
			// Matches by reference, not by OID, and returns the list position including the status
			// row offset.
			if (m_vObjects[i] == aObject) {
				return _GetObjectPosition(i);
			}
		}

		return -1;
	}

	/// <summary>
	/// Updates the adapter with model objects.
	/// </summary>

	public void SetItems(ModelObject[] vObjects) {
		// Null is stored as an empty array to keep the non-null rule from the constructor.
		m_vObjects = (vObjects != null) ? vObjects : new ModelObject[0];
		NotifyDataSetChanged();
	}

	/// <summary>
	/// Updates the adapter with a status string, or removes the status string.
	/// </summary>
	/// <remarks>
	/// The status string is displayed at the top of the list, if at all.
	/// To clear the status string, pass null or empty.
	/// </remarks>

	public void SetStatus(
		string sStatusLabel,
		string sStatusValue
		)
	{
		m_sStatusLabel = sStatusLabel;
		m_sStatusValue = sStatusValue;
		// Toggling status adds or removes a row and shifts every object position by one, so the
		// list must be notified.
		NotifyDataSetChanged();
	}

	/// <summary>
	/// Inflates the view for a model object, specifically for
	/// provisions made by a subclass.
	/// </summary>
	/// <remarks>
	/// The base implementation just inflates the view.
	/// </remarks>

	protected virtual View InflateView(
		ViewGroup aParentView,
		int nItemResID,
		ModelObject aMob
		)
	{
		return Bot.Inflate(aParentView, nItemResID);
	}

	/// <summary>
	/// Fills extra data in the view of a model object, specifically for
	/// provisions made by a subclass.
	/// </summary>
	/// <remarks>
	/// The base implementation just does nothing.
	/// </remarks>

	protected virtual void FillViewExtras(
		View aView,
		ModelObject aMob
		)
	{
	}

	/// <summary>
	/// Gets the drawable for the model object, specifically for
	/// provisions made by a subclass, or null if there is none.
	/// </summary>
	/// <remarks>
	/// The base implementation returns an icon drawable corresponding
	/// to the model object's PaymtIcon property.
	/// </remarks>

	protected virtual Drawable GetIconDrawable(
		Context aContext,
		ModelObject aMob
		)
	{
		PaymtIcon nIcon = aMob.Icon;
		Drawable aDrawable = null;
		// The icon source is created lazily on the first object that has an icon, then reused for
		// later views.
		if (nIcon != PaymtIcon.None) {
			if (m_aPaymtIconSource == null) {
				m_aPaymtIconSource = new PaymtIconSource(aContext);
			}

			aDrawable = m_aPaymtIconSource.GetPaymtIcon(aContext, nIcon);
		}

		return aDrawable;
	}

	// Private data ===========================================================

	private PaymtIconSource m_aPaymtIconSource;
	private ModelObject[] m_vObjects;
	private string m_sStatusLabel;
	private string m_sStatusValue;
	private int m_nListItemLayoutID;
	private int m_nDropDownItemLayoutID;
	private int m_nItemTypeViewCount;

	private const int ITEMVIEWTYPE_OBJECT = 0;
	private const int ITEMVIEWTYPE_STATUS = 1;
	private const int _ITEMVIEWTYPE_COUNT = 2;

	private int _StatusCount {
		get { 
			// Either part being non-empty shows the status row; only both null or empty removes
			// it.
			bool fStatus = (! string.IsNullOrEmpty(m_sStatusLabel)) ||
						(! string.IsNullOrEmpty(m_sStatusValue));
			return fStatus ? 1 : 0;
			}
		}

	private int _GetObjectIndex(int nPosition) {
		// Example: with status shown, position 3 is object index 2; without status it is index 3.
		return nPosition - _StatusCount;
	}

	private int _GetObjectPosition(int nIndex) {
		return _StatusCount + nIndex;
	}

	// Base adapter overrides =================================================

	public override int Count {
		get { return _StatusCount + m_vObjects.Length; }
		}

	public override Java.Lang.Object GetItem(int nPosition) {
		// The item is only its ID boxed as a Java Long; the status row yields -1.
		return new Java.Lang.Long(GetItemId(nPosition));
		}

	public override long GetItemId(int nPosition) {
		ModelObject aObject = GetObjectAt(nPosition);
		return (aObject != null) ? aObject.OID : -1;
		}

	public override bool HasStableIds {
		// Stable IDs rely on OIDs; the status row always reports -1.
		get { return true; }
		}

	public override bool AreAllItemsEnabled() {
		return false;
		}

	public override bool IsEnabled(int nPosition) {
		// The status row is never selectable; only object rows are enabled.
		return nPosition >= _StatusCount;
		}

	public override int ViewTypeCount {
		get { return m_nItemTypeViewCount; }
		}

	public override int GetItemViewType(int nPosition) {
		return nPosition >= _StatusCount ? ITEMVIEWTYPE_OBJECT : ITEMVIEWTYPE_STATUS;
		}

	public override View GetView(
		int nPosition,
		View aConvertView,
		ViewGroup aParentView
		)
	{
		return _GetView(
			nPosition,
			aConvertView,
			aParentView,
			m_nListItemLayoutID
			);
	}

	public override View GetDropDownView(
		int nPosition,
		View aConvertView,
		ViewGroup aParentView
		)
	{
		return _GetView(
			nPosition,
			aConvertView,
			aParentView,
			m_nDropDownItemLayoutID
			);
	}

	// Helpers ================================================================

	private View _GetView(
		int nPosition,
		View aConvertView,
		ViewGroup aParentView,
		int nItemResID
		)
	{
		// A recycled view is passed only to the builder for its own view type, so status and
		// object layouts are never mixed.
		int nViewType = GetItemViewType(nPosition);
		switch(nViewType) {
			case ITEMVIEWTYPE_OBJECT:
				ModelObject aObject = GetObjectAt(nPosition);
				aConvertView = _GetObjectView(
					aConvertView,
					aParentView,
					nItemResID,
					aObject
					);
				break;

			case ITEMVIEWTYPE_STATUS:
				aConvertView = _GetStatusView(
					aConvertView,
					aParentView,
					m_sStatusLabel,
					m_sStatusValue
					);
				break;
			}

		return aConvertView;
	}


	private View _GetStatusView(
		View aView,
		ViewGroup aParentView,
		string sStatusLabel,
		string sStatusValue
		)
	{
		if (aView == null) {
			aView = Bot.Inflate(aParentView, Resource.Layout.modelobject_statuslistitem);
			}

		// The source for the layout status "source" ids is
		// Android Studio > Project er > Android.jar > android.R$layout > status.<type + density>
		// Then android.R$id > text1 & android.R$id > text2.

		TextView aLabelTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
		TextView aValueTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);
		aLabelTextView.Text = sStatusLabel;
		aValueTextView.Text = sStatusValue;
		return aView;
		}


	private View _GetObjectView(
		View aView,
		ViewGroup aParentView,
		int nItemResID,
		ModelObject aMob
		)
	{
		// A recycled view is kept as is, so every field set below must also be reset on the other
		// branch or a stale value stays visible.
		if (aView == null) {
			aView = InflateView(aParentView, nItemResID, aMob);
			}


		// The source for the layout "source" ids is
		// Android Studio > Project er > Android.jar > android.R$layout > simple_list_item_2.<type + density>
		// Then android.R$id > text1 & android.R$id > text2.

		TextView aTextView1 = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
		TextView aTextView2 = aView.FindViewById<TextView>(Android.Resource.Id.Text2);
		TextView aValueView = aView.FindViewById<TextView>(Resource.Id.modelobject_amount);



		// A null object clears the texts and hides the amount, so a recycled row shows nothing
		// left over.
		if (aMob != null) {
			// Ghost objects use the same theme attributes in a dimmed variant.
			Color aPrimaryColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, aMob.IsGhost);
			Color aSecondaryColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextSecondary, aMob.IsGhost);

			if (aTextView1 != null) {
				aTextView1.Text = aMob.ListPrimaryText;

				aTextView1.SetTypeface(
					Typeface.Default,
					aMob.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal
					);

				aTextView1.SetTextColor(aPrimaryColor);
				}


			if (aTextView2 != null) {
				aTextView2.Text = aMob.ListSecondaryText;
				aTextView2.SetTextColor(aSecondaryColor);
				}

			if (aValueView != null) {
				// Without a value the amount view is set to Gone, not blanked, so the text columns
				// can use its space.
				if (aMob.HasValue) {
					aValueView.Text = ModelAmount.FormatCurrency(aMob.DecValue, aMob.CurrencyCode);

					aValueView.SetTypeface(
						Typeface.Default,
						aMob.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal
						);

					aValueView.SetTextColor(aPrimaryColor);
					aValueView.Visibility = ViewStates.Visible;
					}
					else {
					aValueView.Text = null;
					aValueView.Visibility = ViewStates.Gone;
					}

				}
			}
			else {
			if (aTextView1 != null) {
				aTextView1.Text = null;
				}
			if (aValueView != null) {
				aValueView.Text = null;
				aValueView.Visibility = ViewStates.Gone;
				}
			if (aTextView2 != null) {
				aTextView2.Text = null;
				}
			}

		ImageView aIconImageView = aView.FindViewById<ImageView>(Android.Resource.Id.Icon);
		if (aIconImageView != null) {
			// Called with the possibly null object, so an override must handle null; the base
			// version would fail on it.
			Drawable aIconDrawable = GetIconDrawable(aView.Context, aMob);

			aIconImageView.SetImageDrawable(aIconDrawable);
			// Hidden when there is no drawable, so a recycled row drops its old icon.
			aIconImageView.Visibility = aIconDrawable != null ? ViewStates.Visible : ViewStates.Gone;
			}


		// Runs last, so subclasses can override anything set above.
		FillViewExtras(aView, aMob);

		return aView;
	}
}

}
