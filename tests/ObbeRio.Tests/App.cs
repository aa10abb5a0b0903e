using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ObbeRio.Model.Data;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// Drives the app on the Android stand-in as a user would, through the host's input only
    /// </summary>
    public static class App
    {
        /// <summary>
        /// A fresh start from the launcher: no settings or cached system files unless kept
        /// </summary>
        public static void Start(bool keepFiles = false)
        {
            // The data store is one shared instance that outlives each start, so its refresh loop
            // and session are stopped before the app starts again.
            BravoBexDataStore.Instance.StopDeviceRefreshLoop();
            BravoBexDataStore.Instance.EndActiveSession();
            // With keepFiles, whatever an earlier run saved in Documents is read by the new start;
            // tests use this to check what was persisted.
            if (!keepFiles)
            {
                foreach (var file in Directory.GetFiles(TestHome.Documents))
                {
                    File.Delete(file);
                }
                foreach (var folder in Directory.GetDirectories(TestHome.Documents))
                {
                    Directory.Delete(folder, true);
                }
            }
            AndroidHost.Start(typeof(ObbeRio.Droid.HsMobileApp).Assembly);
            Idle();
        }

        public static void Idle(int quietMilliseconds = 300)
        {
            AndroidHost.RunUntilIdle(quietMilliseconds);
        }

        public static T View<T>(string idName) where T : View
        {
            var view = AndroidHost.FindView<T>(idName);
            Assert.True(view != null, "no view " + idName + " on " + AndroidHost.DescribeScreen());
            return view;
        }

        public static void Tap(string idName)
        {
            AndroidHost.Run(() => View<View>(idName).PerformClick());
            Idle();
        }

        /// <summary>
        /// Unlike Tap, setting text or a check does not wait for idle; the next Tap, Menu or Idle
        /// covers it.
        /// </summary>
        public static void Type(string idName, string text)
        {
            AndroidHost.Run(() => View<TextView>(idName).Text = text);
        }

        public static void Check(string idName, bool isChecked)
        {
            AndroidHost.Run(() => View<CompoundButton>(idName).Checked = isChecked);
        }

        public static void Menu(string idName)
        {
            Assert.True(AndroidHost.SelectMenuItem(idName), "no menu item " + idName + " on " + AndroidHost.DescribeScreen());
            Idle();
        }

        /// <summary>
        /// Taps item N of a list, or the view with the id inside it
        /// </summary>
        public static void TapItem(string listIdName, int position, string idName = null)
        {
            AndroidHost.Run(() =>
            {
                // position is an index into the list's child views, so it must be an item that is
                // currently present.
                var item = View<ViewGroup>(listIdName).GetChildAt(position);
                (idName == null ? item : item.FindViewById(ResourceCatalog.GetId("Id", idName))).PerformClick();
            });
            Idle();
        }

        public static void Button(DialogButtonType button)
        {
            Assert.True(AndroidHost.PressDialogButton(button), "no dialog button " + button + " on " + AndroidHost.DescribeScreen());
            Idle();
        }

        public static bool WaitFor<T>(int timeoutMilliseconds = 20000) where T : Activity
        {
            return AndroidHost.RunUntil(() => AndroidHost.CurrentActivity is T, timeoutMilliseconds);
        }

        /// <summary>
        /// The MyHS login from the launcher to the main screen, on the online system; whileSelecting runs in the system dialog
        /// </summary>
        public static void LogIn(bool rememberMe = false, bool keepFiles = false, System.Action whileSelecting = null)
        {
            Start(keepFiles);
            Type("login_username", TestHome.Username);
            Type("login_password", TestHome.Password);
            Check("login_remember_me", rememberMe);
            Tap("login_button");
            // Login opens the system choice dialog; nothing after this point runs until that
            // dialog is up.
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.CurrentDialog != null), AndroidHost.DescribeScreen());
            whileSelecting?.Invoke();
            // The first system in the list is taken as the online one.
            TapItem("system_list", 0);
            Assert.True(WaitFor<ObbeRio.Droid.Main.MainActivity>(), AndroidHost.DescribeScreen());
            Idle();
        }

        public static string Screen => AndroidHost.DescribeScreen();

        /// <summary>
        /// The user leaves the app (Home) and comes back to it: the activity on screen stops and starts again
        /// </summary>
        public static void LeaveAndReturn()
        {
            var activity = AndroidHost.CurrentActivity;
            // Private lifecycle method reached through reflection; it is the host's own path for
            // moving an activity between states.
            var performLifecycle = typeof(Activity).GetMethod("PerformLifecycle", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            AndroidHost.Run(() =>
            {
                // Paused and Stopped stand for leaving through Home, Started and Resumed for
                // coming back, in that order.
                foreach (var state in new[] { ActivityLifecycle.Paused, ActivityLifecycle.Stopped, ActivityLifecycle.Started, ActivityLifecycle.Resumed })
                {
                    performLifecycle.Invoke(activity, new object[] { state, null });
                }
            });
            Idle();
        }

        /// <summary>
        /// A restart: a new process keeps the home folder, but its data store has no user and no ended session
        /// </summary>
        public static void Restart()
        {
            BravoBexDataStore.Instance.StopDeviceRefreshLoop();
            BravoBexDataStore.Instance.EndActiveSession();
            BravoBexDataStore.Instance.UserData = null;
            // Cleared after EndActiveSession so the new start matches a fresh process whose store
            // has no ended session.
            typeof(BravoBexDataStore).GetProperty(nameof(BravoBexDataStore.IsSessionEnded)).SetValue(BravoBexDataStore.Instance, false);
            AndroidHost.Start(typeof(ObbeRio.Droid.HsMobileApp).Assembly);
            Idle();
        }
    }
}
