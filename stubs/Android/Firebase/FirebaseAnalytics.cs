// Stands in for Firebase Analytics: a recorder of logged events and screens that sends nothing.
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		private static readonly FirebaseAnalytics instance = new FirebaseAnalytics();
		private readonly List<string> events = new List<string>();

		private FirebaseAnalytics()
		{
		}

		public static FirebaseAnalytics GetInstance(Context context)
		{
			return instance;
		}

		// What was logged, in order: "event <name> <params>" and "screen <name>".
		public static IReadOnlyList<string> Recorded
		{
			get { lock (instance.events) { return instance.events.ToArray(); } }
		}

		public void LogEvent(string name, Bundle @params)
		{
			lock (events)
			{
				events.Add("event " + name + (@params == null ? string.Empty : " " + @params));
			}
		}

		public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride)
		{
			lock (events)
			{
				events.Add("screen " + screenName);
			}
		}
	}
}
