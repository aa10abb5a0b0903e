// Stands in for Android.App.Application, the [Application]/[Activity] attributes, Result, and the platform
// Fragment that PreferenceFragment extends.
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
	public class Application : ContextWrapper
	{
		public Application()
		{
		}

		/// <summary>
		/// The Java handle and ownership go to a ContextWrapper constructor that drops them,
		/// whereas Xamarin wraps that existing Java object.
		/// </summary>
		public Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		// The running application (the host creates it before any activity).
		public static Context Context => AndroidHost.Application;

		public virtual void OnCreate()
		{
		}
	}

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly)]
	public sealed class ApplicationAttribute : Attribute
	{
		public bool Debuggable { get; set; }

		public string Label { get; set; }

		public string Icon { get; set; }

		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public string Label { get; set; }

		public string Theme { get; set; }

		public string Icon { get; set; }

		public bool MainLauncher { get; set; }

		public LaunchMode LaunchMode { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public SoftInput WindowSoftInputMode { get; set; }

		public Type ParentActivity { get; set; }
	}

	public enum Result
	{
		Canceled = 0,
		FirstUser = 1,
		Ok = -1
	}

	public class Fragment : Java.Lang.Object
	{
		public virtual void OnCreate(Bundle savedInstanceState)
		{
		}
	}
}

namespace Android.Preferences
{
	public abstract class PreferenceFragment : Android.App.Fragment
	{
		protected PreferenceFragment()
		{
		}
	}
}
