// Stand-in for the Android platform: AndroidX lifecycle (the process's foreground/background lifecycle, view
// models kept per activity).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Runtime;

namespace AndroidX.Lifecycle
{
	public interface ILifecycleObserver : IJavaObject { }

	public interface ILifecycleOwner : IJavaObject
	{
		Lifecycle Lifecycle { get; }
	}

	public abstract class Lifecycle : Java.Lang.Object
	{
		public abstract void AddObserver(ILifecycleObserver aObserver);
		public abstract void RemoveObserver(ILifecycleObserver aObserver);

		public sealed class Event : Java.Lang.Object
		{
			Event() { }
			[AttributeUsage(AttributeTargets.Method)] public sealed class OnStartAttribute : Attribute { }
			[AttributeUsage(AttributeTargets.Method)] public sealed class OnStopAttribute : Attribute { }
		}
	}

	/// <summary>The app's process: started while any activity is started.</summary>
	public sealed class ProcessLifecycleOwner : Java.Lang.Object, ILifecycleOwner
	{
		static readonly ProcessLifecycleOwner s_aOwner = new ProcessLifecycleOwner();
		readonly ProcessLifecycle m_aLifecycle = new ProcessLifecycle();
		int m_nStarted;

		public static ILifecycleOwner Get() => s_aOwner;
		public Lifecycle Lifecycle => m_aLifecycle;

		internal static void ResetDevice() => s_aOwner.m_nStarted = 0;

		internal static void ActivityStarted()
		{
			if (s_aOwner.m_nStarted++ == 0)
				s_aOwner.m_aLifecycle.Dispatch(typeof(Lifecycle.Event.OnStartAttribute));
		}

		internal static void ActivityStopped()
		{
			if (s_aOwner.m_nStarted > 0 && --s_aOwner.m_nStarted == 0)
				s_aOwner.m_aLifecycle.Dispatch(typeof(Lifecycle.Event.OnStopAttribute));
		}

		sealed class ProcessLifecycle : Lifecycle
		{
			readonly List<ILifecycleObserver> m_vObservers = new List<ILifecycleObserver>();
			public override void AddObserver(ILifecycleObserver aObserver) => m_vObservers.Add(aObserver);
			public override void RemoveObserver(ILifecycleObserver aObserver) => m_vObservers.Remove(aObserver);

			internal void Dispatch(Type tEvent)
			{
				foreach (var aObserver in m_vObservers.ToArray())
					foreach (var aMethod in aObserver.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Where(m => m.IsDefined(tEvent)))
						aMethod.Invoke(aObserver, null);
			}
		}
	}

	public abstract class ViewModel : Java.Lang.Object
	{
		protected ViewModel() { }
	}

	public class ViewModelProvider : Java.Lang.Object
	{
		static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<Type, ViewModel>> s_vStores = new System.Runtime.CompilerServices.ConditionalWeakTable<object, Dictionary<Type, ViewModel>>();
		readonly Dictionary<Type, ViewModel> m_vModels;

		public ViewModelProvider(object oOwner) { m_vModels = s_vStores.GetOrCreateValue(oOwner); }

		public Java.Lang.Object Get(Java.Lang.Class aClass)
		{
			if (!m_vModels.TryGetValue(aClass.Type, out var aModel))
				m_vModels[aClass.Type] = aModel = (ViewModel)Activator.CreateInstance(aClass.Type, true);
			return aModel;
		}
	}

	public static class ViewModelProviders
	{
		public static ViewModelProvider Of(AndroidX.Fragment.App.FragmentActivity aActivity) => new ViewModelProvider(aActivity);
	}
}
