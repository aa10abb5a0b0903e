/*
 * Declares an empty AppCompat settings activity and a preference fragment whose creation only runs
 * the base setup.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Preferences;
using Android.Support.V7.App;

namespace ObbeRio.Droid.Settings
{
	public class SettingsActivity : AppCompatActivity
	{
	}

	public class SettingsFragment : PreferenceFragment
	{
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
	}
}
