// Stands in for Firebase Analytics: takes logged events and screens and sends nothing.
using Android.App;
using Android.Content;
using Android.OS;

namespace Firebase.Analytics
{
	public sealed class FirebaseAnalytics : Java.Lang.Object
	{
		private static readonly FirebaseAnalytics instance = new FirebaseAnalytics();

		private FirebaseAnalytics()
		{
		}

		public static FirebaseAnalytics GetInstance(Context context)
		{
			return instance;
		}

		public void LogEvent(string name, Bundle @params)
		{
		}

		public void SetCurrentScreen(Activity activity, string screenName, string screenClassOverride)
		{
		}
	}
}
