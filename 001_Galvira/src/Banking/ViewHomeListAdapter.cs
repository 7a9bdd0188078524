/*
 * Shows a list of accounts, each as a header with icon, name and account info, then a dated
 * balance line and a table of summary items. Whenever the outbox has active entries, an extra
 * warning row sits at position 0 and every account row moves down by one. GetPosition, GetAcctAt,
 * IsOutboxWarningAt, Count and GetView all read the outbox count on each call, so the mapping
 * between positions and array indexes follows the outbox as it changes. Each row is built anew on
 * every GetView call, and the passed-in view is never reused.
 */
#region Using Directives

using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using TableLayout = Android.Widget.TableLayout;

#endregion

namespace Galvira.Banking
{
	internal sealed class ViewHomeListAdapter : BaseAdapter
	{
		/// <summary>
		/// Supplies SplitView, HighlightAcct and Model, which GetView reads while building each
		/// row.
		/// </summary>
		private ViewHome m_aViewHome;
		private Activity m_aContext;
		/// <summary>
		/// Read only through ActiveCount to decide whether the warning row is present.
		/// </summary>
		private Outbox m_aOutbox;
		/// <summary>
		/// Rows after any warning row follow this array's order exactly.
		/// </summary>
		private Acct[] m_vAccts;
		private LayoutInflater m_aInflater;

		/// <summary>
		/// The context and inflater both come from aViewHome.MainActivity, so that activity must
		/// already exist when the adapter is built.
		/// </summary>
		internal ViewHomeListAdapter (ViewHome aViewHome, Outbox aOutbox, Acct[] vAccts)
		{
			m_aViewHome = aViewHome;
			m_aContext = m_aViewHome.MainActivity;
			m_aOutbox = aOutbox;
			m_vAccts = vAccts;
			m_aInflater = aViewHome.MainActivity.LayoutInflater;
		}

		/// <summary>
		/// Maps an account to its list row by adding the warning offset to its array index; for
		/// example, with the warning shown, the account at index 2 is at position 3.
		/// </summary>
		public int GetPosition (Acct aAcct)
		{
			// Array.IndexOf gives -1 for an account that is not in the array, and the offset below
			// is added to that value as well.
			int n = Array.IndexOf (m_vAccts, aAcct);

			if (_ShowOutboxWarning())
				n++;

			return n;
		}

		/// <summary>
		/// Inverse of GetPosition: with the warning shown, position 3 gives index 2, and position 0
		/// gives null because it is the warning row.
		/// </summary>
		public Acct GetAcctAt (int nPosition)
		{
			if (_ShowOutboxWarning())
			{
				if (nPosition == 0)
					return null;

				nPosition--;
			}

			// Positions past either end give null rather than throwing.
			if (nPosition < 0 || nPosition >= m_vAccts.Length)
				return null;

			return m_vAccts[nPosition];
		}

		public bool IsOutboxWarningAt (int nPosition)
		{
			return (nPosition == 0 && _ShowOutboxWarning());
		}

		/// <summary>
		/// Always null; callers get accounts through GetAcctAt instead.
		/// </summary>
		public override Java.Lang.Object GetItem (int nPosition)
		{
			return null;
		}

		/// <summary>
		/// The account's OID serves as the row id; the warning row and out-of-range positions get
		/// -1.
		/// </summary>
		public override long GetItemId (int nPosition)
		{
			Acct aAcct = GetAcctAt (nPosition);
			return (aAcct != null ? aAcct.OID : -1);
		}

		/// <summary>
		/// Ids stay tied to accounts because they come from OID and not from position.
		/// </summary>
		public override bool HasStableIds
		{
			get { return true; }
		}

		public override int GetItemViewType (int nPosition)
		{
			// GetView never reads aConvertView.
			return -1;	// No recycling (multiple control types)
		}

		/// <summary>
		/// Number of accounts plus one for the warning row; for example, 3 accounts with an active
		/// outbox give 4.
		/// </summary>
		public override int Count
		{
			get
			{
				int n = m_vAccts.Length;

				if (_ShowOutboxWarning())
					n++;

				return n;
			}
		}

		/// <summary>
		/// Apart from the warning row, the position must map to an account, because aAcct is used
		/// below without a null check.
		/// </summary>
		public override View GetView (int nPosition, View aConvertView, ViewGroup aParentView)
		{
			if (_ShowOutboxWarning() && nPosition == 0)
				return _GetOutboxView (aParentView);

			Acct aAcct = GetAcctAt (nPosition);
			// Wraps the raw balance fields so the date and decimal value can be read back in the
			// form used below.
			Galvira.Swift.SwiftBalance aBalance = new Galvira.Swift.SwiftBalance(aAcct.BalanceValue, aAcct.Currency, aAcct.BalanceDate);
			Galvira.Swift.SwiftDate aDate = aBalance.Date;
			// A null balance date shows as empty text instead of a formatted date.
			string sDate = (aDate.IsNull ? "" : aDate.ToDateTime().ToShortDateString());

			LinearLayout.LayoutParams aParams;

			// These are 16, 8 and 2 dp converted to pixels for the current screen density.
			int nPadding = BotUtil.Bot.ScaleDP (m_aContext, 16);
			int nPadding2 = BotUtil.Bot.ScaleDP (m_aContext, 8);
			int nMargin = BotUtil.Bot.ScaleDP (m_aContext, 2);

			LinearLayout aAcctLayout = new LinearLayout (aParentView.Context);
			aAcctLayout.LayoutParameters = new AbsListView.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			aAcctLayout.Orientation = Orientation.Vertical;

			// The highlight is drawn only in split view, and only for the account currently marked
			// as highlighted.
			if (m_aViewHome.MainActivity.SplitView && m_aViewHome.HighlightAcct == aAcct)
				aAcctLayout.SetBackgroundColor (m_aContext.Resources.GetColor(Resource.Color.SelectedHighlight));

			// Inflating with aAcctLayout as root attaches the header views to it, so the
			// FindViewById lookups below search inside that header.
			m_aInflater.Inflate (Resource.Layout.BotListAcctHeader, aAcctLayout);

			ImageView aImageView = aAcctLayout.FindViewById<ImageView> (Resource.Id.BotListAcctHeader_Icon);
			aImageView.SetImageResource (AcctHeader.GetIconResourceId (aAcct));

			TextView aNicknameView = aAcctLayout.FindViewById<TextView> (Resource.Id.BotListAcctHeader_Text1);
			aNicknameView.Text = aAcct.AcctName;

			TextView aNumberView = aAcctLayout.FindViewById<TextView> (Resource.Id.BotListAcctHeader_Text2);
			aNumberView.Text = aAcct.AcctInfoDisplayString;

			// The date sits on the left at its own width; the balance has width 0 and weight 1, so
			// it takes the rest of the row and is right-aligned.
			LinearLayout aBalanceLayout = new LinearLayout (aParentView.Context);
			aParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			aParams.SetMargins (nPadding, nMargin, nPadding, nMargin);
			aBalanceLayout.LayoutParameters = aParams;
			aBalanceLayout.Orientation = Orientation.Horizontal;

			TextView aDateView = new TextView (aParentView.Context);
			aParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
			aParams.Gravity = GravityFlags.Top;
			aDateView.LayoutParameters = aParams;
			aDateView.SetTextColor (m_aContext.Resources.GetColor(Resource.Color.PrimaryTextColor));
			aDateView.TextSize = 14f;
			aDateView.Text = sDate;

			TextView aBalanceView = new TextView (aParentView.Context);
			aParams = new LinearLayout.LayoutParams (0, LinearLayout.LayoutParams.WrapContent);
			aParams.Weight = 1;
			aBalanceView.LayoutParameters = aParams;
			aBalanceView.Gravity = GravityFlags.Right;
			aBalanceView.SetTypeface (Typeface.Default, TypefaceStyle.Bold);
			aBalanceView.TextSize = 18f;
			// A zero balance takes the positive colour, because the test is >= 0.
			aBalanceView.SetTextColor (aBalance.DecValue >= 0 ? m_aContext.Resources.GetColor(Resource.Color.BalancePositive) : m_aContext.Resources.GetColor(Resource.Color.BalanceNegative));
			aBalanceView.Text = m_aViewHome.MainActivity.Model.FormatCurrency (aBalance.DecValue, aBalance.Currency);

			aBalanceLayout.AddView (aDateView);
			aBalanceLayout.AddView (aBalanceView);
			aAcctLayout.AddView (aBalanceLayout);

			TableLayout aSummaryLayout = new TableLayout (aParentView.Context);
			aParams = new LinearLayout.LayoutParams (LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
			aParams.SetMargins (0, 0, 0, nPadding2);
			aSummaryLayout.LayoutParameters = aParams;
			// Column 0 holds the labels; it grows into spare width and shrinks first when space
			// runs short, and the ellipsis set below cuts off long labels.
			aSummaryLayout.SetColumnStretchable (0, true);
			aSummaryLayout.SetColumnShrinkable (0, true);

			foreach (AcctSummaryItem aItem in aAcct.GetSummaryItems())
			{
				TableRow aRow = new TableRow (aParentView.Context);

				Color aBackgroundColor = Color.Transparent;
				Color aForegroundColor = m_aContext.Resources.GetColor (Resource.Color.SummaryTextColor);

				// Important items use the same colour pair as the outbox warning row.
				if ((aItem.Flags & AcctSummaryFlags.Important) != 0)
				{
					aBackgroundColor = m_aContext.Resources.GetColor (Resource.Color.TransactionReserveHighlight);
					aForegroundColor = m_aContext.Resources.GetColor (Resource.Color.TransactionLocalHighlight);
				}

				aRow.SetBackgroundColor (aBackgroundColor);

				TypefaceStyle aTypefaceStyle = (aItem.Bold ? TypefaceStyle.Bold : TypefaceStyle.Normal);

				TextView aLabel = new TextView (aParentView.Context);
				aLabel.SetPadding (nPadding, 0, nPadding, 0);
				aLabel.SetTextColor (aForegroundColor);
				aLabel.SetTypeface (Typeface.Default, aTypefaceStyle);
				aLabel.TextSize = 14f;
				aLabel.SetSingleLine();
				aLabel.Ellipsize = TextUtils.TruncateAt.End;
				aLabel.Text = aItem.Label;

				TextView aValue = new TextView (aParentView.Context);
				aValue.Gravity = GravityFlags.Right;
				aValue.SetPadding (0, 0, nPadding, 0);
				aValue.SetTextColor (aForegroundColor);
				aValue.SetTypeface (Typeface.Default, aTypefaceStyle);
				aValue.TextSize = 14f;
				aValue.SetSingleLine();
				aValue.Text = aItem.ValueString;

				aRow.AddView (aLabel);
				aRow.AddView (aValue);
				aSummaryLayout.AddView (aRow);
			}

			aAcctLayout.AddView (aSummaryLayout);
			return aAcctLayout;
		}

		/// <summary>
		/// Builds the warning row as a single padded TextView, with colours that match the
		/// Important summary rows.
		/// </summary>
		public View _GetOutboxView (ViewGroup aParentView)
		{
			int nPadding = BotUtil.Bot.ScaleDP (m_aContext, 16);

			TextView aTextView = new TextView (aParentView.Context);
			aTextView.LayoutParameters = new AbsListView.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
			aTextView.SetPadding (nPadding, nPadding, nPadding, nPadding);
			aTextView.Text = m_aContext.GetString (Resource.String.OutboxHomeWarning);
			aTextView.SetTextColor (m_aContext.Resources.GetColor(Resource.Color.TransactionLocalHighlight));
			aTextView.SetBackgroundColor (m_aContext.Resources.GetColor(Resource.Color.TransactionReserveHighlight));
			aTextView.TextSize = 14f;

			return aTextView;
		}

		/// <summary>
		/// Evaluated on every call, so positions worked out before ActiveCount changes may point at
		/// different rows afterwards.
		/// </summary>
		private bool _ShowOutboxWarning()
		{
			return (m_aOutbox.ActiveCount > 0);
		}
	}
}
