// Stand-in for the Android platform: java.lang.Object, the base of every bound class.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject, IDisposable
	{
		public Object() { }
		public Object(IntPtr pHandle, JniHandleOwnership nTransfer) { }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool fDisposing) { }

		public static implicit operator Object(string s) => s == null ? null : new String(s);
		public static implicit operator Object(int n) => new Integer(n);
		public static implicit operator Object(long n) => new Long(n);
		public static implicit operator Object(bool f) => new Boolean(f);
		public static implicit operator Object(double d) => new Double(d);
		public static explicit operator string(Object o) => o?.ToString();
		public static explicit operator int(Object o) => ((Integer)o).IntValue();
		public static explicit operator long(Object o) => o is Integer aInt ? aInt.IntValue() : ((Long)o).LongValue();
		public static explicit operator bool(Object o) => ((Boolean)o).BooleanValue();
	}

	public class Class : Object
	{
		Class(Type t) { Type = t; }
		public Type Type { get; }
		public string Name => Type.FullName;
		public static Class FromType(Type t) => new Class(t);
		public override bool Equals(object o) => o is Class c && c.Type == Type;
		public override int GetHashCode() => Type.GetHashCode();
	}

	public interface ICharSequence : IJavaObject
	{
		int Length();
		string ToString();
	}

	public interface IRunnable : IJavaObject
	{
		void Run();
	}

	public class Runnable : Object, IRunnable
	{
		readonly Action m_aAction;
		public Runnable(Action aAction) { m_aAction = aAction; }
		public void Run() => m_aAction?.Invoke();
	}

	public sealed class String : Object, ICharSequence
	{
		readonly string m_s;
		public String(string s) { m_s = s ?? ""; }
		public int Length() => m_s.Length;
		public override string ToString() => m_s;
		public override bool Equals(object o) => o is String s && s.m_s == m_s;
		public override int GetHashCode() => m_s.GetHashCode();
	}

	public abstract class Number : Object
	{
		public abstract int IntValue();
		public abstract long LongValue();
		public virtual double DoubleValue() => LongValue();
	}

	public sealed class Integer : Number
	{
		readonly int m_n;
		public Integer(int n) { m_n = n; }
		public override int IntValue() => m_n;
		public override long LongValue() => m_n;
		public override string ToString() => m_n.ToString();
		public override bool Equals(object o) => o is Integer i && i.m_n == m_n;
		public override int GetHashCode() => m_n;
	}

	public sealed class Long : Number
	{
		readonly long m_n;
		public Long(long n) { m_n = n; }
		public override int IntValue() => (int)m_n;
		public override long LongValue() => m_n;
		public override string ToString() => m_n.ToString();
		public override bool Equals(object o) => o is Long l && l.m_n == m_n;
		public override int GetHashCode() => m_n.GetHashCode();
	}

	public sealed class Double : Number
	{
		readonly double m_d;
		public Double(double d) { m_d = d; }
		public override int IntValue() => (int)m_d;
		public override long LongValue() => (long)m_d;
		public override double DoubleValue() => m_d;
		public override string ToString() => m_d.ToString(System.Globalization.CultureInfo.InvariantCulture);
		public override bool Equals(object o) => o is Double d && d.m_d == m_d;
		public override int GetHashCode() => m_d.GetHashCode();
	}

	public sealed class Boolean : Object
	{
		readonly bool m_f;
		public Boolean(bool f) { m_f = f; }
		public bool BooleanValue() => m_f;
		public override string ToString() => m_f ? "true" : "false";
		public override bool Equals(object o) => o is Boolean b && b.m_f == m_f;
		public override int GetHashCode() => m_f ? 1 : 0;
	}

	public class Throwable : System.Exception
	{
		public Throwable() { }
		public Throwable(string sMessage) : base(sMessage) { }
	}

	public class Exception : Throwable
	{
		public Exception() { }
		public Exception(string sMessage) : base(sMessage) { }
	}

	public class RuntimeException : Exception
	{
		public RuntimeException() { }
		public RuntimeException(string sMessage) : base(sMessage) { }
	}

	public class IllegalStateException : RuntimeException
	{
		public IllegalStateException() { }
		public IllegalStateException(string sMessage) : base(sMessage) { }
	}

	public class IllegalArgumentException : RuntimeException
	{
		public IllegalArgumentException() { }
		public IllegalArgumentException(string sMessage) : base(sMessage) { }
	}
}
