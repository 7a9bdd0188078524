/*
 * Lists the docket items of a trace through OnlineDocketListAdapter. Init stores the collection
 * and retains the fragment across configuration changes. Each view creation builds a fresh adapter
 * from the items' ToArray result, so Init must precede OnCreateView.
 */
using System.Collections.Generic;

using AndroidX.Fragment.App;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.FinTS;

using Fragment = AndroidX.Fragment.App.Fragment;

namespace Galvira.BankingForms
{
class OnlineTraceDocketFragment : Fragment
{
	OnlineDocketItems m_aDocketItems;

	public void Init(OnlineDocketItems aDocketItems)
	{
		m_aDocketItems = aDocketItems;
		RetainInstance = true;
	}

	public override View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState)
	{
		View aView = aInflater.Inflate(Resource.Layout.onlinetracedocket, aContainer, false);

		ListView aListView = aView.FindViewById<ListView>(Android.Resource.Id.List);
		OnlineDocketListAdapter aAdapter = new OnlineDocketListAdapter(aListView.Context);
		aAdapter.SetItems(m_aDocketItems.ToArray());
		aListView.Adapter = aAdapter;

		return aView;
	}
} // class
} // namespace
