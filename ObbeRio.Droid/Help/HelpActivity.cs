/*
 * Shows the help screen: a toolbar whose up button returns to the main activity, a button that
 * opens a help web page through a view intent, and text fields for the mobile version and the
 * active system's version and license. All of these values are read from a view model created with
 * the activity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Android.Support.V7.Widget;
using ObbeRio.Model.Systems;
using ObbeRio.ViewModel;

namespace ObbeRio.Droid.Help
{
    [Activity(ParentActivity = typeof(Main.MainActivity))]
    public class HelpActivity : AppCompatActivity
    {
        HelpViewModel ViewModel = new HelpViewModel();
        Android.Support.V7.Widget.Toolbar Toolbar;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Help);

            Toolbar = FindViewById<Android.Support.V7.Widget.Toolbar>(Resource.Id.HelpToolbar);
            // The toolbar is found in the layout, so it can only be installed as the action bar
            // after SetContentView has run.
            SetSupportActionBar(Toolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            var visitSite = FindViewById<Button>(Resource.Id.VisitBravoBex);
            visitSite.Click += (sender, args) =>
            {
                var uri = Android.Net.Uri.Parse("https://helpdesk.example/category/190-mobile");
                // An ActionView intent with a web address lets the system choose which installed
                // app shows the page.
                var intent = new Intent(Intent.ActionView);
                intent.SetData(uri);
                StartActivity(intent);
            };

            var mobileVersion = FindViewById<TextView>(Resource.Id.MobileVersion);
            mobileVersion.Text = ViewModel.MobileVersion;

            var version = FindViewById<TextView>(Resource.Id.SystemVersion);
            version.Text = ViewModel.ActiveSystem.SystemVersion;

            var license = FindViewById<TextView>(Resource.Id.License);
            license.Text = ViewModel.ActiveSystem.License;
        }
    }
}
