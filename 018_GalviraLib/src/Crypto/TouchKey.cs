using System;

namespace Galvira.Crypto
{
	/// <summary>
	/// Kind of biometric sensor that guards the TouchKeys.
	/// </summary>
	public enum BiometricType
	{
		None = 0,
		Fingerprint,
		FaceUnlock,
	}

	/// <summary>
	/// Called with the TouchKey once the user has been recognised.
	/// </summary>
	public delegate void TouchKeySuccessHandler(byte[] vbTouchKey);

	/// <summary>
	/// Called with the error text (null if the user cancelled) when no TouchKey can be had.
	/// </summary>
	public delegate void TouchKeyFailureHandler(string sError);

	/// <summary>
	/// A platform's store of keys that only a biometric check releases.
	/// </summary>
	public interface ITouchKey
	{
		BiometricType BiometricType { get; }
	}

	/// <summary>
	/// Holds the platform's TouchKey implementation, once it is installed.
	/// </summary>
	public static class TouchKey
	{
		private static ITouchKey g_aImpl;

		public static ITouchKey Impl
		{
			get { return g_aImpl; }
		}

		public static void SetTouchKeyImpl(ITouchKey aImpl)
		{
			g_aImpl = aImpl;
		}

		/// <summary>
		/// The sensor of the implementation; None while none is installed.
		/// </summary>
		public static BiometricType BiometricType
		{
			get { return g_aImpl != null ? g_aImpl.BiometricType : BiometricType.None; }
		}
	}
}
