// Stands in for Android.OS: Bundle (a key/value store), Build.VERSION and the SDK version codes.
using System.Collections.Generic;
using System.Linq;

namespace Android.OS
{
	public sealed class Bundle : Java.Lang.Object
	{
		private readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public Bundle()
		{
		}

		internal void Put(string key, object value)
		{
			values[key] = value;
		}

		public object Get(string key)
		{
			return values.TryGetValue(key, out object value) ? value : null;
		}

		public bool ContainsKey(string key)
		{
			return values.ContainsKey(key);
		}

		public int Size()
		{
			return values.Count;
		}

		public void PutString(string key, string value)
		{
			Put(key, value);
		}

		public string GetString(string key)
		{
			return Get(key) as string;
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			return Get(key) is int value ? value : defaultValue;
		}

		public override string ToString()
		{
			return "{" + string.Join(", ", values.Select(pair => pair.Key + "=" + FormatValue(pair.Value))) + "}";
		}

		private static string FormatValue(object value)
		{
			if (value is IEnumerable<string> texts && !(value is string))
			{
				return "[" + string.Join(", ", texts) + "]";
			}
			return value?.ToString() ?? "null";
		}
	}

	public enum BuildVersionCodes
	{
		N = 24,
		P = 28
	}

	public class Build : Java.Lang.Object
	{
		public class VERSION : Java.Lang.Object
		{
			/// <summary>
			/// This is fixed at P (28) here; on a device it is the running Android version.
			/// </summary>
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}
}
