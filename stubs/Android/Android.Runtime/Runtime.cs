// Stand-in for the Android platform: the Xamarin runtime glue (Android.Runtime).
using System;
using System.Collections;
using System.Collections.Generic;

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0 }

	public interface IJavaObject : IDisposable
	{
	}

	public static class Extensions
	{
		public static TResult JavaCast<TResult>(this IJavaObject aInstance) where TResult : class, IJavaObject
		{
			return aInstance as TResult;
		}
	}

	[AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute(string sName) { Name = sName; }
		public string Name { get; }
	}

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
	public sealed class GeneratedEnumAttribute : Attribute { }

	// A list that lives on the Java side; here a plain list of objects.
	public class JavaList : Java.Lang.Object, IList
	{
		readonly List<object> m_vItems = new List<object>();
		public JavaList() { }
		public JavaList(IEnumerable vItems) { foreach (object o in vItems) m_vItems.Add(o); }
		public int Count => m_vItems.Count;
		public virtual Java.Lang.Object Get(int nIndex) => m_vItems[nIndex] as Java.Lang.Object;
		public object this[int nIndex] { get => m_vItems[nIndex]; set => m_vItems[nIndex] = value; }
		public bool IsFixedSize => false;
		public bool IsReadOnly => false;
		public bool IsSynchronized => false;
		public object SyncRoot => this;
		public int Add(object o) { m_vItems.Add(o); return m_vItems.Count - 1; }
		public void Clear() => m_vItems.Clear();
		public bool Contains(object o) => m_vItems.Contains(o);
		public int IndexOf(object o) => m_vItems.IndexOf(o);
		public void Insert(int nIndex, object o) => m_vItems.Insert(nIndex, o);
		public void Remove(object o) => m_vItems.Remove(o);
		public void RemoveAt(int nIndex) => m_vItems.RemoveAt(nIndex);
		public void CopyTo(Array a, int nIndex) => ((IList)m_vItems).CopyTo(a, nIndex);
		public IEnumerator GetEnumerator() => m_vItems.GetEnumerator();
	}
}

namespace Java.Interop
{
	[AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
	public sealed class ExportAttribute : Attribute
	{
		public ExportAttribute() { }
	}
}
