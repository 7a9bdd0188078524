/*
 * Watches the lifecycle of the whole process through ProcessLifecycleOwner and forwards its start
 * and stop events to a replaceable callback, telling a listener when the app as a whole enters the
 * foreground or background. Register builds and attaches a tracker, and Unregister detaches it.
 * The callback may be null or swapped later through Callback; while it is null, events are only
 * logged.
 */
using System;
using Java.Interop;
using Android.Runtime;
using Android.Util;
using AndroidX.Lifecycle;

namespace Galvira.BotUtil
{
	public class BotProcessLifecycleTracker : Java.Lang.Object, ILifecycleObserver
	{
		IBotProcessLifecycleCallback m_aCallback;

		public static BotProcessLifecycleTracker Register( IBotProcessLifecycleCallback aCallback )
		{
			BotProcessLifecycleTracker aTracker = new BotProcessLifecycleTracker( aCallback );
			ProcessLifecycleOwner.Get().Lifecycle.AddObserver( aTracker );
			return aTracker;
		}

        public void Unregister()
        {
			ProcessLifecycleOwner.Get().Lifecycle.RemoveObserver( this );
        }

		public IBotProcessLifecycleCallback Callback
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

		BotProcessLifecycleTracker( IBotProcessLifecycleCallback aCallback )
		{
			m_aCallback = aCallback;
		}

		/// <summary>
		/// The attribute names the lifecycle event, and Export exposes the method to Java so the
		/// lifecycle library can invoke it.
		/// </summary>
		[Lifecycle.Event.OnStart]
		[Export]
		public void Started()
		{
			Log.Debug( "BotLifecycleTracker", "AppWillEnterForeground()" );

			if( m_aCallback != null )
				m_aCallback.AppWillEnterForeground();
		}

		[Lifecycle.Event.OnStop]
		[Export]
		public void Stopped()
		{
			Log.Debug( "BotLifecycleTracker", "AppDidEnterBackground()" );

			if( m_aCallback != null )
				m_aCallback.AppDidEnterBackground();
		}
	}
}
