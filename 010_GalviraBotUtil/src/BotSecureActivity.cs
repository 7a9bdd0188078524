/*
 * Base activity that enforces an inactivity timeout shared by all its subclasses. It can also
 * block screenshots and apply a process-wide locale. Static fields carry the last interaction time
 * and the timed-out flag across activities. After one screen times out, each later-resuming screen
 * with the timeout enabled also runs OnTimeout, until a newly created screen clears the flag.
 * While resumed, a Handler posts a delayed check that every interaction reposts, and OnResume
 * compares elapsed time directly to cover time spent paused.
 */
using System;

using AndroidX.AppCompat.App;
using Android.OS;
using Android.Views;
using Android.Runtime;
using Android.Content;
using Android.App;
using Java.Util;


namespace Galvira.BotUtil
{
    public class BotSecureActivity : AppCompatActivity, IBotProcessLifecycleCallback
	{
		/// <summary>
		/// Milliseconds: a 10-second minimum and a 5-minute default, with MaxValue meaning the
		/// timeout is off.
		/// </summary>
		const int TIMEOUT_MIN = 10 * 1000;
		const int TIMEOUT_DEFAULT = 5 * 60 * 1000;
		const int TIMEOUT_OFF = int.MaxValue;

		static Java.Util.Locale g_aLocale;
        static int g_nTimeoutMilliseconds;
        static bool g_fScreenShotEnabled = true;

        static long g_nLastUserInteraction;
        static bool g_fTimedOut;
        static bool g_fSuppressTimeout;
        
		/// <summary>
		/// Registered once, when the class is initialized, with no callback until OnResume assigns
		/// one.
		/// </summary>
		static BotProcessLifecycleTracker g_aAppLifecycleTracker = BotProcessLifecycleTracker.Register( null );
		static bool g_fTimeoutOnEnterBackground;

		bool m_fEnableTimeout = true;
		Android.OS.Handler m_aTimeoutHandler;

        public static Locale Locale
        {
            get
            {
                return g_aLocale;
            }
            set
            {
                g_aLocale = value;
            }
        }

		public static bool SuppressTimeout
		{
			get{ return g_fSuppressTimeout; }
			set{ g_fSuppressTimeout = value; }
		}

		public static int TimeoutMilliseconds
		{
			get
			{ 
				// The setter rejects negatives, so the initial 0 reads as the 5-minute default,
				// and small values are raised to the minimum. Setting 3000 reads back as 10000.
				if( g_nTimeoutMilliseconds < 0 )
					return TIMEOUT_OFF;

				if( g_nTimeoutMilliseconds == 0 )
					return TIMEOUT_DEFAULT;

				if( g_nTimeoutMilliseconds < TIMEOUT_MIN )
					return TIMEOUT_MIN;

				return g_nTimeoutMilliseconds;
			}
			set
			{
				if( value < 0 )
					throw new ArgumentException();

				g_nTimeoutMilliseconds = value;
			}
		}

		public bool EnableTimeout
		{
			get
			{ 
				// A timeout that is switched off overrides the per-activity flag.
				if( TimeoutMilliseconds == TIMEOUT_OFF )
					return false;

				return m_fEnableTimeout;
			}
			set
			{ 
				m_fEnableTimeout = value;
				if( !m_fEnableTimeout )
					_StopSecurityTimeout();
			}
		}

		public static bool ScreenShotEnabled
		{
			get{ return g_fScreenShotEnabled; }
			set{ g_fScreenShotEnabled = value; }
		}

		public static bool TimeoutOnEnterBackground
		{
			get{ return g_fTimeoutOnEnterBackground; }
			set{ g_fTimeoutOnEnterBackground = value; }
		}

		protected virtual void OnTimeout()
		{
			SetResult( Result.Canceled );
			Finish();
		}

		protected override void AttachBaseContext( Context aBaseContext )
		{
            if (g_aLocale != null)
                aBaseContext = Bot.LocalizeContext(aBaseContext, g_aLocale);

			base.AttachBaseContext( aBaseContext );
		}

		protected override void OnCreate( Bundle aSavedInstanceState )
		{
			g_fTimedOut = false;
			g_nLastUserInteraction = SystemClock.ElapsedRealtime();
			base.OnCreate( aSavedInstanceState );
		}

		protected override void OnResume()
		{
			base.OnResume();
			// The Secure flag is set or cleared on every resume, so a change to ScreenShotEnabled
			// takes effect the next time a screen resumes.
			Window.SetFlags( g_fScreenShotEnabled ? 0 : WindowManagerFlags.Secure, WindowManagerFlags.Secure );

			if( g_fTimeoutOnEnterBackground )
				g_aAppLifecycleTracker.Callback = this;

			if( EnableTimeout )
			{
				if( g_fTimedOut )
				{
					OnTimeout();
					return;
				}

				if( !g_fSuppressTimeout )
				{
					long nElapsedTime = SystemClock.ElapsedRealtime();
					// ElapsedRealtime keeps counting during sleep. With the default timeout,
					// returning after 6 minutes times out at once.
					if( nElapsedTime - g_nLastUserInteraction > TimeoutMilliseconds )
					{
						_Timeout();
						return;
					}
				}

				_StartSecurityTimeout();
			}
		}

		protected override void OnPause()
		{
			// The timer stops while the activity is paused, and OnResume's elapsed-time check
			// covers the gap.
			_StopSecurityTimeout();
			base.OnPause();
		}

		protected override void OnDestroy()
		{
			_StopSecurityTimeout();
			base.OnDestroy();
		}

		public override void OnUserInteraction()	// Activity
		{
			RestartSecurityTimeout();
			base.OnUserInteraction();
		}

		void _StartSecurityTimeout()
		{
			// The Handler binds to the calling thread's looper, which is the UI thread in
			// lifecycle callbacks.
			m_aTimeoutHandler = new Handler();
			RestartSecurityTimeout();
		}

		public void RestartSecurityTimeout()
		{
			// The time is recorded even without a Handler, so the next OnResume check still sees
			// this interaction.
			g_nLastUserInteraction = SystemClock.ElapsedRealtime();
			if( m_aTimeoutHandler != null )
			{
				m_aTimeoutHandler.RemoveCallbacks( _TimeoutHandler );
				m_aTimeoutHandler.PostDelayed( _TimeoutHandler, TimeoutMilliseconds );
			}
		}

		public void AppWillEnterForeground()
		{
		}

		public void AppDidEnterBackground()
		{
			if( g_fTimeoutOnEnterBackground )
				_Timeout();
		}

		void _StopSecurityTimeout()
		{
			if( m_aTimeoutHandler != null )
			{
				m_aTimeoutHandler.RemoveCallbacks( _TimeoutHandler );
				m_aTimeoutHandler.Dispose();
				m_aTimeoutHandler = null;
			}
		}

		void _TimeoutHandler()
		{
			// While the timeout is suppressed, the timer keeps rescheduling itself instead of
			// firing.
			if( g_fSuppressTimeout )
			{
				RestartSecurityTimeout();
				return;
			}

			_Timeout();
		}

		void _Timeout()
		{
			// OnTimeout runs only once until a new screen is created; later calls are ignored.
			if( g_fTimedOut == false )
			{
				OnTimeout();
				g_fTimedOut = true;
			}
		}

	}
}
