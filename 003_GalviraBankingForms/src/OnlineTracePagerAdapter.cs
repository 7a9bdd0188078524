/*
 * Pages between two fragments for one trace: position 0 is the docket list and position 1 is the
 * raw trace text. Each page takes its title from a string resource. Count is fixed at two, so the
 * null-returning default branches are reached only for other positions.
 */
using System;

using AndroidX.RecyclerView.Widget;
using AndroidX.ViewPager.Widget;
using AndroidX.Fragment.App;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

using Galvira.BotUtil;
using Galvira.FinModel;

using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentManager = AndroidX.Fragment.App.FragmentManager;

namespace Galvira.BankingForms
{
class OnlineTracePagerAdapter : FragmentPagerAdapter
{
private Context m_aContext;
private OnlineTraceData m_aTraceData;

[Obsolete]
public OnlineTracePagerAdapter(Context aContext, FragmentManager fm, OnlineTraceData aTraceData) : base(fm)
{
	m_aContext = aContext;
	m_aTraceData = aTraceData;
}

public override int Count
{
	get { return 2; }
}

/// <summary>
/// Each call creates a new fragment and passes it its part of the trace data through Init before
/// returning it.
/// </summary>
public override Fragment GetItem(int nPosition)
{
	switch (nPosition)
	{
	case 0:
	{
		OnlineTraceDocketFragment aFragment = new OnlineTraceDocketFragment();
		aFragment.Init(m_aTraceData.DocketItems);
		return aFragment;
	}

	case 1:
	{
		OnlineTraceDetailsFragment aFragment = new OnlineTraceDetailsFragment();
		aFragment.Init(m_aTraceData.TraceText);
		return aFragment;
	}

	default:
		{
		return null;
		}
	}
}

public override Java.Lang.ICharSequence GetPageTitleFormatted(int nPosition)
{
	switch (nPosition)
	{
	case 0:
		return m_aContext.Resources.GetTextFormatted(Resource.String.onlinetracefragment_dockettab);
	case 1:
		return m_aContext.Resources.GetTextFormatted(Resource.String.onlinetracefragment_detailtab);
	default: 
		return null;
	}
}

} // class
} // namespace
