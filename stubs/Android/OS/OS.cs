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

		public Bundle(Bundle other)
		{
			foreach (KeyValuePair<string, object> pair in other.values)
			{
				values[pair.Key] = pair.Value;
			}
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

		public void Remove(string key)
		{
			values.Remove(key);
		}

		public int Size()
		{
			return values.Count;
		}

		public ICollection<string> KeySet()
		{
			return values.Keys.ToList();
		}

		public void PutString(string key, string value)
		{
			Put(key, value);
		}

		public string GetString(string key)
		{
			return Get(key) as string;
		}

		public void PutInt(string key, int value)
		{
			Put(key, value);
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			return Get(key) is int value ? value : defaultValue;
		}

		public void PutBoolean(string key, bool value)
		{
			Put(key, value);
		}

		public bool GetBoolean(string key, bool defaultValue = false)
		{
			return Get(key) is bool value ? value : defaultValue;
		}

		public void PutStringArrayList(string key, IList<string> value)
		{
			Put(key, value == null ? null : new List<string>(value));
		}

		public IList<string> GetStringArrayList(string key)
		{
			return Get(key) as IList<string>;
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
		Lollipop = 21,
		LollipopMr1 = 22,
		M = 23,
		N = 24,
		NMr1 = 25,
		O = 26,
		OMr1 = 27,
		P = 28
	}

	public class Build : Java.Lang.Object
	{
		public class VERSION : Java.Lang.Object
		{
			public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
		}
	}
}
