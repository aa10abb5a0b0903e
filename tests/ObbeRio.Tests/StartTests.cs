/*
 * Checks that a plain launch shows an empty, enabled login screen with remember-me unchecked.
 */
using Android.App;
using Android.Widget;
using ObbeRio.Droid.Login;
using Xunit;

namespace ObbeRio.Tests
{
    [Collection("DataStore")]
    public class StartTests
    {
        [Fact]
        public void LauncherOpensTheLoginScreen()
        {
            App.Start();

            Assert.IsType<LoginActivity>(AndroidHost.CurrentActivity);
            Assert.Equal("", App.View<EditText>("login_username").Text);
            // There is no assertion here. The call only checks that the password field exists.
            App.View<EditText>("login_password");
            Assert.False(App.View<CheckBox>("login_remember_me").Checked);
            Assert.True(App.View<Button>("login_button").Enabled);
        }
    }
}
