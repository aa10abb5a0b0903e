/*
 * Launcher activity shown first when the app starts. On creation it sets up crash reporting,
 * including managed exceptions, and initialises Xamarin.Forms. On each resume it starts the login
 * activity with SingleTop and finishes itself, so going back does not return to the splash screen.
 * Any error while starting login is logged and not rethrown.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using ObbeRio.Droid.Login;

namespace ObbeRio.Droid.SplashScreen
{
	[Activity(Label = "@string/app_name"
		, Theme = "@style/AppTheme.SplashTheme"
		, MainLauncher = true)]
	public class SplashActivity : AppCompatActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			ObbeRio.Util.HsLog.Log(this, "Initializing Xamarin Forms");

			Fabric.Fabric.With(this, new Crashlytics.Crashlytics());
			Crashlytics.Crashlytics.HandleManagedExceptions(true);

			Xamarin.Forms.Forms.Init(this, savedInstanceState);
		}

		protected override void OnResume()
		{
			base.OnResume();

			Task startupWork = StartLoginActivity();
		}

		async Task StartLoginActivity()
		{
			try
			{
				ObbeRio.Util.HsLog.Log(this, "Starting login activity");

				Intent intent = new Intent(ApplicationContext, typeof(LoginActivity));
				intent.AddFlags(ActivityFlags.SingleTop);

				StartActivity(intent);
				Finish();
			}
			catch(System.Exception e)
			{
				ObbeRio.Util.HsLog.Log(e, "Error while starting login page from splash screen");
			}
		}
	}
}
