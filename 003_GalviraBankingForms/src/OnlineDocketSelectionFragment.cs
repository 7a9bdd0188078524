/*
 * Shows a modal list dialog where the user picks one object. The choice, or null on cancel, goes
 * to OnlineBankingImpl.CurrentScript.SelectObjectFinished. Show creates the fragment and Init
 * copies the heading, prompt and objects into static fields. OnCreateView then builds the list
 * from those fields. Because the fields are static, every instance shares them and they outlive
 * any one fragment; an item click or a cancel clears them once the choice is reported.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.App;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	public class OnlineDocketSelectionFragment : DialogFragment
	{
		public const String TAG = "OnlineDocketSelectionFragment";

		public static void Show(FragmentManager aFragmentManager,
			String sHeading, String sPrompt, Object aDefaultObject, Object[] vObjects)
		{
			var aFragment = new OnlineDocketSelectionFragment();
			aFragment.Init(sHeading, sPrompt, aDefaultObject, vObjects);

			FragmentTransaction aTransaction = aFragmentManager.BeginTransaction();
			aTransaction.Add(aFragment, TAG);
			aTransaction.CommitAllowingStateLoss();
		}

		public void Init(String sHeading, String sPrompt, Object aDefaultObject, Object[] vObjects)
		{
			g_sSelectionHeading = sHeading;
			g_sSelectionPrompt = sPrompt;
			g_vSelectionObjects = vObjects;
			SetStyle(StyleNoTitle, 0);
		}

		public override void OnStart()
		{
			// Touching outside does not close the dialog, so it ends only through an item click or
			// a cancel such as the back key.
			Dialog.SetCanceledOnTouchOutside(false);
			base.OnStart();
		}

		public override View OnCreateView(LayoutInflater aInflater, ViewGroup aViewGroup, Bundle aSavedInstanceState)
		{
			// If the static objects were already cleared by an earlier choice or cancel, or never
			// set, the dialog dismisses itself instead of showing an empty list.
			if (g_vSelectionObjects == null)
			{
				DismissAllowingStateLoss();
				return null;
			}
			View aView = aInflater.Inflate(Resource.Layout.onlinebankingactivity_selection, aViewGroup, false);

			TextView aHeadingView = aView.FindViewById<TextView>(Android.Resource.Id.Title);
			aHeadingView.Text = g_sSelectionHeading;

			TextView aPromptView = aView.FindViewById<TextView>(Resource.Id.onlinebankingactivity_selectionprompt);
			aPromptView.Text = g_sSelectionPrompt;

			ListView aListView = aView.FindViewById<ListView>(Android.Resource.Id.List);
			ArrayAdapter aAdapter = new ArrayAdapter(aInflater.Context, Resource.Layout.onlinebankingactivity_selectionitem, g_vSelectionObjects);
			aListView.Adapter = aAdapter;
			aListView.ItemClick += SelectionListView_ItemClick;

			return aView;
		}

		public override void OnDestroyView()
		{
			Android.App.Dialog aDialog = Dialog;
			if (aDialog != null)
				aDialog.SetDismissMessage(null);

			base.OnDestroyView();
		}

		public override void OnCancel(IDialogInterface aDialog)
		{
			OnlineBankingImpl.CurrentScript.SelectObjectFinished(null);
			_Clean();

			base.OnCancel(aDialog);
		}

		private void SelectionListView_ItemClick(Object sender, AdapterView.ItemClickEventArgs e)
		{
			// The position indexes the same static array the adapter was built from, so it maps
			// one to one.
			Object aObject = g_vSelectionObjects[e.Position];

			// The object is read before _Clean clears the array, and the choice is reported after
			// the dismiss is requested.
			DismissAllowingStateLoss();
			OnlineBankingImpl.CurrentScript.SelectObjectFinished(aObject);
			_Clean();
		}

		private void _Clean()
		{
			g_sSelectionHeading = null;
			g_sSelectionPrompt = null;
			g_vSelectionObjects = null;
		}

		private static String g_sSelectionHeading;
		private static String g_sSelectionPrompt;
		private static Object[] g_vSelectionObjects;
	}
}
