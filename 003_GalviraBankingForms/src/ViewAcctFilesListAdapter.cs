/*
 * Lists account files, each row with a payment-style icon, a status overlay and a separate info
 * icon that opens the file. Row views come from the base ModelObjectListAdapter. This class hooks
 * the info icon's click handler once, when a row is inflated. It also stores the current object's
 * OID in the icon's tag each time a row is filled, so a recycled row opens the file it currently
 * shows.
 */
namespace Galvira.BankingForms {
//----------------------------------------------------------------------------

using System;
using System.Drawing;

using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using Java.Lang;

using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;

//----------------------------------------------------------------------------

public sealed class ViewAcctFilesListAdapter : ModelObjectListAdapter {

	//------------------------------------------------------------------------

	public ViewAcctFilesListAdapter(Payments aPayments) : base(Resource.Layout.viewacct_filelistitem, 0)
	{
		// Used only to open a file when its info icon is tapped.
		m_aPayments = aPayments;
	}

	//------------------------------------------------------------------------

	public AcctFile GetFileAt(int nPosition)
	{
		return (AcctFile)GetObjectAt(nPosition);
	}

	//------------------------------------------------------------------------

	protected override View InflateView(ViewGroup aParentView, int nItemResID, ModelObject aMob)
	{
		View aRetView = base.InflateView(aParentView, nItemResID, aMob);

		ImageView aInfoIconView = aRetView.FindViewById<ImageView>(Resource.Id.viewacct_fileinfoicon);
		aInfoIconView.Clickable = true;
		aInfoIconView.Focusable = false; // make sure touch on icon does not trigger click for container
		// The handler is attached once per inflated view. It does not capture the file here but
		// reads it from the tag set in FillViewExtras, which keeps recycled rows pointing at the
		// right file.
		aInfoIconView.Click += new EventHandler(IconView_Click);

		return aRetView;
	}

	//------------------------------------------------------------------------

	protected override Drawable GetIconDrawable(Context aContext, ModelObject aMob)
	{
		if (m_aPaymtIconSource == null) {
			// The icon source is created lazily on first use, from the context of the first row
			// that needs an icon.
			m_aPaymtIconSource = new PaymtIconSource(aContext);
		}

		PaymtIcon nIcon = aMob.Icon;
		Drawable  aRetDrawable = null;

		// The icon value carries the base icon in its Mask bits and a status in its StatusMask
		// bits. The status selects a warning, sync, success or cancel overlay; any other status
		// leaves the base icon unchanged.
		Drawable aBaseDrawable = m_aPaymtIconSource.GetPaymtIcon(aContext, nIcon & PaymtIcon.Mask);
		
		switch (nIcon & PaymtIcon.StatusMask) {
		case PaymtIcon.StatusWarning:	aRetDrawable = BotStatusIcon.CreateOverlayWarnDrawable(aContext, aBaseDrawable); break;
		case PaymtIcon.StatusSync:		aRetDrawable = BotStatusIcon.CreateOverlaySyncDrawable(aContext, aBaseDrawable); break;
		case PaymtIcon.StatusSuccess:	aRetDrawable = BotStatusIcon.CreateOverlaySuccessDrawable(aContext, aBaseDrawable); break;
		case PaymtIcon.StatusFailed:	aRetDrawable = BotStatusIcon.CreateOverlayCancelDrawable(aContext, aBaseDrawable); break;
		default:						aRetDrawable = aBaseDrawable; break;
		}

		return aRetDrawable;
	}

	//------------------------------------------------------------------------

	protected override void FillViewExtras(View aView, ModelObject aMob)
	{
		base.FillViewExtras(aView, aMob);

		ImageView aInfoIconView = aView.FindViewById<ImageView>(Resource.Id.viewacct_fileinfoicon);
		// The OID is boxed as a Java Integer because View.Tag holds Java objects; IconView_Click
		// reads it back.
		aInfoIconView.Tag = new Java.Lang.Integer(aMob.OID);
	}

	//------------------------------------------------------------------------

	private void	IconView_Click(object aSender, EventArgs e)
	{
		ImageView aImageView = aSender as ImageView;
		if (aImageView != null) {
			Java.Lang.Integer aTag = aImageView.Tag as Java.Lang.Integer;
			if (aTag != null) {
				// The OID is resolved through FindObject at click time; if that yields null,
				// nothing opens.
				AcctFile aFile = (AcctFile)FindObject(aTag.IntValue());
				if (aFile != null) {
					m_aPayments.ShowFile(aFile, FormMode.ViewRequest);
				}
			}
		}
	}

	//------------------------------------------------------------------------

	private Payments			m_aPayments;
	private PaymtIconSource		m_aPaymtIconSource;

	//------------------------------------------------------------------------

}

//----------------------------------------------------------------------------

}
