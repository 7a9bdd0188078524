/*
 * Holds an auth callback in an AndroidX ViewModel, so it survives configuration changes.
 */
using AndroidX.Lifecycle;

namespace Galvira.AuthUI
{
	public class AuthCallbackViewModel : ViewModel
	{
		public IAuthCallback Callback
		{
			get
			{
				return m_aCallback;
			}
			set
			{
				m_aCallback = value;
			}
		}
		private IAuthCallback m_aCallback;
	}
}
