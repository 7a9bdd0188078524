/*
 * Shows a trace's raw text in a single TextView. Init must run before the view is created.
 * RetainInstance keeps the fragment and its string across configuration changes, because the text
 * is not written to a bundle.
 */
using AndroidX.Fragment.App;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Android.OS;

using Fragment = AndroidX.Fragment.App.Fragment;

namespace Galvira.BankingForms
{
class OnlineTraceDetailsFragment : Fragment
{
	string m_sTrace;

	public void Init(string sTrace)
	{
		m_sTrace = sTrace;
		RetainInstance = true;
	}

	public override View OnCreateView(LayoutInflater aInflater, ViewGroup aContainer, Bundle aSavedInstanceState)
	{
		View aView = aInflater.Inflate(Resource.Layout.onlinetracedetails, aContainer, false);

		TextView aTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
		aTextView.Text = m_sTrace;

		return aView;
	}
} // class
} // namespace
