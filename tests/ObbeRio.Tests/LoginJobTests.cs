/*
 * Runs the app's login screens in-process and checks them end to end. The tests cover account
 * login with its list of systems, direct login through the advanced menu, remembered logins across
 * restarts, and the main screen's header, pages, help, feedback and logout. Each test enters
 * through App.Start or App.LogIn, and the credentials, license and server address come from
 * TestHome. The DataStore collection keeps these tests from running alongside others that share
 * the saved data. The private helpers read one row of the system_list by its position.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Widget;
using ObbeRio.Droid.Help;
using ObbeRio.Droid.Login;
using ObbeRio.Droid.Main;
using ObbeRio.Droid.SystemSelect;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// Start, MyHS login, direct login, main screen
    /// </summary>
    [Collection("DataStore")]
    public class LoginJobTests
    {
        [Fact]
        public void RestartAfterRememberMeLogsInByItself()
        {
            App.LogIn(rememberMe: true);
            App.Restart();
            // A restart after a remembered login opens the system-select dialog with no typing,
            // and the saved username is already filled in.
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog?.Owner is SystemSelectDialog), App.Screen);
            Assert.Equal(TestHome.Username, App.View<EditText>("login_username").Text);

            // Tapping the star of row 0 makes that system the default, and tapping the row itself
            // then connects.
            App.TapItem("system_list", 0, "defaultLicenseImage");
            App.TapItem("system_list", 0);
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            // With a default system saved, a restart goes straight to MainActivity and skips the
            // dialog.
            App.Restart();
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);

            // a typed login shows the saved default, and its star clears it
            App.LogIn(rememberMe: false, keepFiles: true, whileSelecting: () =>
            {
                // A filled heart drawable means that row is the default, and the bordered one
                // means it is not.
                Assert.Equal("ic_favorite_deep_orange_500_36dp", StarImage(0));
                App.TapItem("system_list", 0, "defaultLicenseImage");
                Assert.Equal("ic_favorite_border_deep_orange_500_36dp", StarImage(0));
                // Clearing the star also empties the saved default license, so no system is picked
                // by itself afterwards.
                Assert.Equal("", ObbeRio.Model.Data.Settings.DefaultSystemLicense);
            });
            // The login was not remembered and the default is cleared, so the restart stops on an
            // idle login screen.
            App.Restart();
            Assert.IsType<LoginActivity>(AndroidHost.CurrentActivity);
            Assert.Null(AndroidHost.CurrentDialog);
            Assert.True(App.View<Button>("login_button").Enabled);
        }

        [Fact]
        public void MyHsLoginStarsTheDefaultAndConnectsWithProgress()
        {
            App.Start();
            App.Type("login_username", TestHome.Username);
            App.Type("login_password", TestHome.Password);
            App.Tap("login_button");
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog != null), App.Screen);
            // The server's account lists two systems in this order, and the later row indexes
            // depend on it.
            Assert.Equal(new[] { "Home", "Cabin" }, Enumerable.Range(0, 2).Select(i => SystemText(i, "systemName")));

            // The star toggles. Starring row 1 leaves row 0 unstarred, and a second tap on row 1
            // clears it again.
            App.TapItem("system_list", 1, "defaultLicenseImage");
            Assert.Equal("ic_favorite_deep_orange_500_36dp", StarImage(1));
            Assert.Equal("ic_favorite_border_deep_orange_500_36dp", StarImage(0));
            App.TapItem("system_list", 1, "defaultLicenseImage");
            Assert.Equal("ic_favorite_border_deep_orange_500_36dp", StarImage(1));

            // The view is kept here so the check after MainActivity appears still reads this same
            // login-screen view.
            var status = App.View<TextView>("login_status");
            // The row is clicked directly on the host, so the slim status can be read at once
            // while the connection is still in progress.
            AndroidHost.Run(() => App.View<Android.Views.ViewGroup>("system_list").GetChildAt(0).PerformClick());
            Assert.Equal("Connecting to system " + TestHome.OnlineLicense, App.View<TextView>("login_status_slim").Text);
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            Assert.Equal("System Loaded", status.Text);
        }

        [Fact]
        public void MyHsLoginMistakesShowTheirErrors()
        {
            // With both fields empty, the username is checked first, and the error shows both in a
            // dialog and on the field.
            App.Start();
            App.Tap("login_button");
            AssertError("Please specify a valid username");
            Assert.Equal("Invalid username", App.View<EditText>("login_username").Error);

            App.Type("login_username", TestHome.Username);
            App.Tap("login_button");
            AssertError("Please enter the password for this username");
            Assert.Equal("Invalid password", App.View<EditText>("login_password").Error);

            // A wrong password gets past the local checks and the server rejects it. The error
            // lands on the password field, and the dialog is dismissed.
            App.Type("login_password", "wrong");
            App.Tap("login_button");
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog != null), App.Screen);
            Assert.Equal("Invalid username or password", App.View<EditText>("login_password").Error);
            App.Button(DialogButtonType.Positive);

            App.Type("login_password", TestHome.Password);
            App.Tap("login_button");
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog != null), App.Screen);
            // Row 1 is the offline system. Connecting to it fails with an error and leaves the
            // login screen usable.
            App.TapItem("system_list", 1);
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog?.Title == "Error"), App.Screen);
            Assert.Contains("offline", AndroidHost.CurrentDialog.Message);
            Assert.IsType<LoginActivity>(AndroidHost.CurrentActivity);
            Assert.True(App.View<Button>("login_button").Enabled);
        }

        [Fact]
        public void BackWhileConnectingCancels()
        {
            // Port 0 asks for any free loopback port. The listener accepts but never answers, so
            // the login hangs while connecting.
            using (var silentSystem = new TcpListener(IPAddress.Loopback, 0))
            {
                silentSystem.Start();
                App.Start();
                App.Menu("login_advanced");
                App.Type("login_target", "127.0.0.1:" + ((IPEndPoint)silentSystem.LocalEndpoint).Port);
                App.Type("login_username_dialog", TestHome.Username);
                App.Type("login_password_dialog", TestHome.Password);
                App.Button(DialogButtonType.Positive);
                // AcceptTcpClient blocks until the app has connected, so the back press always
                // comes in the middle of a connection.
                using (var connection = silentSystem.AcceptTcpClient())
                {
                    AndroidHost.PressBack();
                    App.Idle();
                    AssertError("Operation cancelled");
                    Assert.IsType<LoginActivity>(AndroidHost.CurrentActivity);
                    Assert.True(App.View<Button>("login_button").Enabled);
                }
            }
            // the cancelled connection still ends, and says so, once the system hangs up
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog?.Title == "Error"), App.Screen);
            App.Button(DialogButtonType.Positive);
        }

        [Fact]
        public void DirectLoginAndChangeSystemLogsOutAfterAsking()
        {
            App.Start();
            App.Menu("login_advanced");
            App.Type("login_target", TestHome.HostAndPort);
            // The direct target is given as host:port, with HTTPS turned off and remember-me off.
            App.Check("login_https", false);
            App.Type("login_username_dialog", TestHome.Username);
            App.Type("login_password_dialog", TestHome.Password);
            App.Check("login_remember_me_dialog", false);
            App.Button(DialogButtonType.Positive);
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            App.Idle();
            // A direct login is labelled "Direct", unlike "Remote" for an account login and
            // "Local" for a LAN login.
            Assert.Equal("Direct", App.View<TextView>("nav_head_conn_type").Text);
            Assert.Equal(TestHome.Username, App.View<TextView>("nav_head_user").Text);

            // CANCEL keeps the session: the pages still work
            App.Menu("change_system");
            // Changing system during a session first asks for confirmation, and Negative keeps the
            // session.
            Assert.Equal("Continue?", AndroidHost.CurrentDialog.Title);
            App.Button(DialogButtonType.Negative);
            App.Menu("bottom_view_device_list");
            // The device list still loads its nine rows, which shows the session survived the
            // cancel.
            Assert.True(AndroidHost.RunUntil(() => App.View<Android.Views.ViewGroup>("recycler").ChildCount == 9), App.Screen);

            App.Menu("change_system");
            Assert.Equal("Continue?", AndroidHost.CurrentDialog.Title);
            // Positive logs out and returns to a clean login screen with no dialog.
            App.Button(DialogButtonType.Positive);
            Assert.IsType<LoginActivity>(AndroidHost.CurrentActivity);
            Assert.Null(AndroidHost.CurrentDialog);
            Assert.True(App.View<Button>("login_button").Enabled);
        }

        [Fact]
        public void MainScreenHeaderPagesHelpFeedbackChangeSystemAndLogOut()
        {
            App.LogIn();
            Assert.Equal("Home", App.View<TextView>("nav_head_system").Text);
            Assert.Equal(TestHome.Username, App.View<TextView>("nav_head_user").Text);
            Assert.Equal("Remote", App.View<TextView>("nav_head_conn_type").Text);

            // Each App.View call only checks that the page's own view is present after navigating.
            App.Menu("bottom_view_device_list");
            App.View<Android.Views.View>("DeviceListToolbar");
            App.Menu("nav_event_list");
            App.View<Android.Views.View>("toolbar_download_list");
            App.Menu("bottom_view_camera_list");
            App.View<Android.Views.View>("ToolbarCameraList");
            App.Menu("nav_dashboard");
            App.View<Android.Views.View>("dashboard_tabs");

            App.Menu("get_help");
            Assert.IsType<HelpActivity>(AndroidHost.CurrentActivity);
            // The app version is fixed, and the system version and license are shown as the server
            // reports them.
            Assert.Equal("B0.3.9", App.View<TextView>("MobileVersion").Text);
            Assert.Equal("3.0.0.548", App.View<TextView>("SystemVersion").Text);
            Assert.Equal(TestHome.OnlineLicense, App.View<TextView>("License").Text);
            // The link leaves the app. The host records the outside intent instead of opening it.
            App.Tap("VisitBravoBex");
            Assert.Equal(Intent.ActionView, AndroidHost.LastOutsideIntent.Action);
            Assert.StartsWith("https://helpdesk.example/", AndroidHost.LastOutsideIntent.Data.ToString());
            AndroidHost.PressBack();
            App.Idle();

            // Feedback builds a mail intent whose body carries both versions.
            App.Menu("send_feedback");
            var mail = AndroidHost.LastOutsideIntent;
            Assert.Equal(Intent.ActionSendto, mail.Action);
            Assert.Contains("HSM Version: B0.3.9", mail.GetStringExtra(Intent.ExtraText));
            Assert.Contains("HS3 Version: 3.0.0.548", mail.GetStringExtra(Intent.ExtraText));

            App.Menu("change_system");
            // Here change_system goes straight to the system-select dialog.
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog?.Owner is SystemSelectDialog), App.Screen);
            App.TapItem("system_list", 0);
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            App.Idle();
            App.Menu("log_out");
            Assert.IsType<LoginActivity>(AndroidHost.CurrentActivity);
            Assert.Null(AndroidHost.CurrentDialog);
            Assert.True(App.View<Button>("login_button").Enabled);
        }

        [Fact]
        public void SystemOnThePhonesLanConnectsLocally()
        {
            // A WAN address of loopback makes the system look as if it is on the phone's own
            // network, so the connection is labelled "Local".
            var system = TestHome.Server.Home.FindSystem(TestHome.OnlineLicense);
            system["wan_ip"] = IPAddress.Loopback.ToString();
            try
            {
                App.LogIn();
                Assert.Equal("Local", App.View<TextView>("nav_head_conn_type").Text);
            }
            finally
            {
                // The key is removed even on failure, so later tests still see the system as
                // remote.
                system.Remove("wan_ip");
            }
        }

        /// <summary>
        /// Finds a child view of one system_list row by its resource id name and returns its text.
        /// </summary>
        private static string SystemText(int position, string idName)
        {
            var item = App.View<Android.Views.ViewGroup>("system_list").GetChildAt(position);
            return ((TextView)item.FindViewById(ResourceCatalog.GetId("Id", idName))).Text;
        }

        /// <summary>
        /// Returns the drawable resource name of the row's star image, so tests compare names
        /// instead of ids.
        /// </summary>
        private static string StarImage(int position)
        {
            var item = App.View<Android.Views.ViewGroup>("system_list").GetChildAt(position);
            return ResourceCatalog.GetName("Drawable", ((ImageView)item.FindViewById(ResourceCatalog.GetId("Id", "defaultLicenseImage"))).ImageResourceId);
        }

        /// <summary>
        /// Waits for the Error dialog, checks its exact message, then dismisses it so the screen
        /// can take the next input.
        /// </summary>
        private static void AssertError(string message)
        {
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog?.Title == "Error"), App.Screen);
            Assert.Equal(message, AndroidHost.CurrentDialog.Message);
            App.Button(DialogButtonType.Positive);
        }
    }
}
