using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using Galvira.BotUtil;

namespace Galvira.Forms
{
	/// <summary>
	/// An AndroidX fragment that shows one form with its own bar and buttons (e.g. an order); it is
	/// the form's controller. FormActivity.ShowFragment shows it in a FormFragmentActivity.
	/// </summary>
	public abstract class FormFragmentBase : AndroidX.Fragment.App.Fragment, IFormController
	{
		private FormPanelImpl m_aForm;
		private object m_aObject;

		/// <summary>
		/// The form and the object it shows.
		/// </summary>
		public void SetParam(FormPanelImpl aForm, object aObject)
		{
			m_aForm = aForm;
			m_aObject = aObject;
		}

		public FormPanelImpl Form
		{
			get { return m_aForm; }
		}

		public object FormObject
		{
			get { return m_aObject; }
		}

		public override void OnDestroyView()
		{
			m_aForm.OnDestroyView();
			base.OnDestroyView();
		}

		public override void OnActivityResult(int nRequestCode, int nResultCode, Intent aIntent)
		{
			m_aForm.OnActivityResult(nRequestCode, (Result)nResultCode, aIntent);
		}

		/// <summary>
		/// Back was pressed: true when the fragment handled it.
		/// </summary>
		public virtual bool BackPressed()
		{
			return false;
		}

		/// <summary>
		/// The form checked its fields again (FormAcceptable may have changed).
		/// </summary>
		public virtual void FormRevalidated()
		{
		}

		public virtual void FormSubmitted()
		{
		}

		public virtual void FormCancelled()
		{
			Activity.SetResult(Result.Canceled);
			Activity.Finish();
		}

		void IFormController.FormUpdateButtons()
		{
			FormRevalidated();
		}

		void IFormController.FormShowMessage(string sText, string sCaption)
		{
			BotDialogs.Info(Activity, sText, sCaption, null);
		}
	}

	/// <summary>
	/// The activity that shows a FormFragmentBase (see FormActivity.ShowFragment).
	/// </summary>
	[Activity(Theme = "@style/formactivity")]
	public class FormFragmentActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		internal static FormFragmentBase g_aFragmentParam;

		private FormFragmentBase m_aFragment;

		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate(aBundle);
			m_aFragment = g_aFragmentParam;
			g_aFragmentParam = null;
			SupportFragmentManager.BeginTransaction().Replace(Android.Resource.Id.Content, m_aFragment).Commit();
		}

		public override void OnBackPressed()
		{
			if (m_aFragment == null || !m_aFragment.BackPressed())
			{
				m_aFragment?.FormCancelled();
			}
		}
	}
}
