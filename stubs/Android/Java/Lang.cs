// Stands in for Mono.Android's Java.Lang: Object (the base of every Java-side type), String and ICharSequence.
using System;
using Android.Runtime;

namespace Java.Lang
{
	public class Object : IJavaObject
	{
		// A value boxed into a Java object by the implicit conversions (a Tag holding an int[] or a string).
		private readonly object wrappedValue;

		public Object()
		{
		}

		public Object(IntPtr handle, JniHandleOwnership transfer)
		{
		}

		private Object(object value)
		{
			wrappedValue = value;
		}

		public IntPtr Handle => IntPtr.Zero;

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		public override string ToString()
		{
			if (wrappedValue == null)
			{
				return base.ToString();
			}
			if (wrappedValue is int[] numbers)
			{
				return "[" + string.Join(", ", numbers) + "]";
			}
			return wrappedValue.ToString();
		}

		public static implicit operator Object(int[] value)
		{
			return value == null ? null : new Object(value);
		}

		public static implicit operator Object(string value)
		{
			return value == null ? null : new String(value);
		}

		public static explicit operator string(Object value)
		{
			return value?.ToString();
		}
	}

	public interface ICharSequence : IJavaObject
	{
		int Length();
	}

	public sealed class String : Object, ICharSequence
	{
		private readonly string text;

		public String(string s)
		{
			text = s ?? string.Empty;
		}

		public int Length()
		{
			return text.Length;
		}

		public override string ToString()
		{
			return text;
		}

		public override bool Equals(object other)
		{
			return other is String otherString && otherString.text == text;
		}

		public override int GetHashCode()
		{
			return text.GetHashCode();
		}
	}
}
