/*
 * Drives the app end to end through its screens, then checks both the screen dump in App.Screen
 * and the data held by BravoBexDataStore. Each test logs in, builds dashboards or widgets with the
 * editors, and usually logs in again with keepFiles: true to show that the change survives a
 * reload from saved files. The DataStore collection puts this class in one xUnit collection with
 * the other job tests, so xUnit does not run them in parallel against the shared store and server.
 * Device values a test changes on TestHome.Server are set back before it ends.
 */
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.DashboardCreateEdit;
using ObbeRio.Droid.Main;
using ObbeRio.Droid.WidgetCreateEdit;
using ObbeRio.Model.Data;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// Dashboards and their widgets, through the app's screens
    /// </summary>
    [Collection("DataStore")]
    public class DashboardJobTests
    {
        /// <summary>
        /// Expression-bodied, so every use reads BravoBexDataStore.Instance afresh instead of
        /// keeping one captured reference.
        /// </summary>
        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        [Fact]
        public void DashboardsAreAddedEditedDeletedAndRestored()
        {
            // Unlike the later calls, this LogIn passes no keepFiles, so the test starts from the
            // default login rather than from files kept by an earlier run.
            App.LogIn();
            App.Tap("new_dashboard_image");
            // App.Screen is the failure message, so a timed-out wait prints what was on screen.
            Assert.True(App.WaitFor<DashboardCreateEditActivity>(), App.Screen);
            App.Type("InputEditDashboardName", "Upstairs");
            App.Type("InputEditDashboardRows", "6");
            App.Menu("ActionDashboardCreateEditSave");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            // Lets the main screen rebuild its tabs before the dump is searched.
            App.Idle();
            // Assert.Contains does a plain substring match, so the asterisk is literal text of the
            // dump; the tabs show names upper-cased, so "Upstairs" is listed as "UPSTAIRS".
            Assert.Contains("tabs: *\"MY HOME\", \"UPSTAIRS\"", App.Screen);

            // Selects the second tab (index 1), the dashboard just made, so the following menu
            // item works on it.
            App.TapItem("dashboard_tabs", 1);
            App.Menu("dashboard_add");
            Assert.True(App.WaitFor<DashboardCreateEditActivity>(), App.Screen);
            // The editor opens filled with the selected dashboard's name, which shows this is an
            // edit and not a new dashboard.
            Assert.Equal("Upstairs", App.View<EditText>("InputEditDashboardName").Text);
            App.Type("InputEditDashboardName", "Attic");
            App.Type("InputEditDashboardRows", "8");
            App.Menu("ActionDashboardCreateEditSave");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);

            // Reloading from kept files shows only two tabs, so the edit replaced Upstairs instead
            // of adding a third dashboard.
            App.LogIn(keepFiles: true);
            Assert.Contains("tabs: *\"MY HOME\", \"ATTIC\"", App.Screen);
            // Takes the last value of the map, the edited dashboard, and expects the 8 rows typed
            // in place of 6.
            Assert.Equal(8, DataStore.DashboardMap.Values.Last().NumRows);

            App.TapItem("dashboard_tabs", 1);
            App.Menu("dashboard_delete");
            App.Button(DialogButtonType.Positive);
            // Carriage returns are dropped so the "\n" right after "MY HOME" matches whatever line
            // ending the dump uses, proving no tab follows it.
            Assert.Contains("tabs: *\"MY HOME\"\n", App.Screen.Replace("\r", ""));
            App.LogIn(keepFiles: true);
            // The stored name keeps its original case, "My Home", unlike the tab label.
            Assert.Equal(new[] { "My Home" }, DataStore.DashboardMap.Values.Select(dashboard => dashboard.Name));
        }

        [Fact]
        public void DeviceWidgetTogglesMovesResizesAndIsRestored()
        {
            // Device at list position 0 is expected to be Ceiling Light.
            OpenNewWidgetOfDevice(0, "Ceiling Light");
            // Turning this on is what makes the dashboard tap below ask "Toggle this device
            // on/off?" before switching.
            App.Check("Control_Confirm", true);
            App.Tap("textDashboard");
            // Picks the first dashboard offered in the dashboard dialog as the widget's home.
            Assert.True(AndroidHost.PickDialogItem(0), App.Screen);
            App.Idle();
            App.Menu("action_save");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            App.Menu("bottom_view_dashboard");

            // a tap asks, then switches the light on the system
            double before = TestHome.Server.GetDeviceValue("101");
            Touch("name_text", MotionEventActions.Down);
            Touch("name_text", MotionEventActions.Up);
            Assert.Equal("Toggle this device on/off?", AndroidHost.CurrentDialog?.Title);
            App.Button(DialogButtonType.Positive);
            Assert.True(AndroidHost.RunUntil(() => TestHome.Server.GetDeviceValue("101") != before), App.Screen);

            // a change made elsewhere shows on the widget
            TestHome.Server.SetDeviceValue("101", 0);
            Assert.True(AndroidHost.RunUntil(() => App.View<TextView>("status_text").Text == "Off"), App.Screen);
            TestHome.Server.SetDeviceValue("101", 100);
            Assert.True(AndroidHost.RunUntil(() => App.View<TextView>("status_text").Text == "On"), App.Screen);

            // held, it shows the widget menu; moved, it is dragged and dropped on the cell at column 2, row 1
            Touch("name_text", MotionEventActions.Down);
            Assert.True(AndroidHost.RunUntil(() => App.Screen.Contains("#menu_widget_resize")), App.Screen);
            // Moving while held turns the hold into a drag, which CurrentDrag must then report.
            Touch("name_text", MotionEventActions.Move, 300, 300);
            Assert.NotNull(AndroidHost.CurrentDrag);
            // The drop point 600,350 inside the cell layout is what lands the widget on column 2,
            // row 1.
            Assert.True(AndroidHost.DropOn(App.View<View>("layout_dashboard_cells"), 600, 350));
            App.Idle();

            // the left thumb widens it to column 1
            Touch("name_text", MotionEventActions.Down);
            Assert.True(AndroidHost.RunUntil(() => App.Screen.Contains("#menu_widget_resize")), App.Screen);
            // Resize mode must be chosen from the menu before the thumbs can be dragged; the Up
            // then ends the hold.
            App.Menu("menu_widget_resize");
            Touch("name_text", MotionEventActions.Up);
            // Dragging the left thumb to 300,400 and releasing there moves the widget's left edge
            // to column 1.
            Touch("resize_thumb_left", MotionEventActions.Down);
            Touch("resize_thumb_left", MotionEventActions.Move, 300, 400);
            Touch("resize_thumb_left", MotionEventActions.Up, 300, 400);
            App.Idle();

            // Reloading from files proves the position, size and confirm flag were saved, not just
            // drawn.
            App.LogIn(keepFiles: true);
            var widget = DataStore.WidgetMap.Values.Single();
            // The five values are compared as one tuple, so a failure shows all of them: column 1,
            // row 1, 3 columns by 2 rows, confirm on.
            Assert.Equal((1, 1, 3, 2, true), (widget.Column, widget.Row, widget.ColumnSpan, widget.RowSpan, widget.ConfirmBeforeControl));
            Assert.Equal("Ceiling Light", App.View<TextView>("name_text").Text);
            // Puts the light back to its value from before the toggle for the tests that follow.
            TestHome.Server.SetDeviceValue("101", before);
        }

        [Fact]
        public void WidgetShowsThePrimaryDeviceChosenInTheEditor()
        {
            // Device at list position 3 is expected to be Motion Sensor.
            OpenNewWidgetOfDevice(3, "Motion Sensor");
            App.Tap("DevicePrimary_Layout");
            // Choosing the first associated device makes Battery the primary, and the status input
            // takes its 87%.
            App.TapItem("device_select_list", 0);
            Assert.Equal("Battery", App.View<TextView>("DevicePrimary_Name").Text);
            Assert.Equal("87%", App.View<EditText>("StatusText_Input").Text);

            // leaving the app and coming back keeps the one form with its choice
            App.LeaveAndReturn();
            // After the activity is rebuilt there must be exactly one editor fragment, not a
            // second one added on top of the restored one.
            Assert.Single(((Android.Support.V4.App.FragmentActivity)AndroidHost.CurrentActivity).SupportFragmentManager.Fragments.OfType<WidgetCreateEditFragment>());
            Assert.Equal("Battery", App.View<TextView>("DevicePrimary_Name").Text);
            App.Menu("action_save");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);

            App.LogIn(keepFiles: true);
            // The saved DeviceWidget refers to the chosen primary device "122", not to the sensor
            // itself.
            Assert.Equal("122", ((ObbeRio.Model.Widgets.DeviceWidget)DataStore.WidgetMap.Values.Single()).PrimaryDeviceRef);
            // After reload the widget's status reads from the primary device.
            Assert.Equal("87%", App.View<TextView>("status_text").Text);
        }

        [Fact]
        public void EventThermostatAndCameraWidgetsActUntilTheDashboardIsCleared()
        {
            // Creates three widgets, one from an event, one from the thermostat's card and one
            // from a camera, then works each on the dashboard.
            App.LogIn();
            App.Menu("bottom_view_event_list");
            App.Idle(1000);
            // Expands the second event group, then taps the "layout" view of its second row to
            // open that event's menu.
            App.TapItem("event_list_recyclerView", 1);
            App.TapItem("event_list_recyclerView", 1, "layout");
            App.Menu("option_create_widget");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            App.Idle();
            // With confirmation on, tapping the event widget asks "Run this event?" first.
            App.Check("checkConfirmControl", true);
            App.Menu("action_save");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            App.Menu("bottom_view_device_list");
            App.Idle(1000);
            // The thermostat card at position 7 uses "action_menu_icon" for its menu, where other
            // cards use "device_action_menu".
            App.TapItem("recycler", 7, "action_menu_icon");
            App.Menu("menu_new_widget");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            App.Idle();
            Assert.Equal("Thermostat", App.View<TextView>("text_source_name").Text);
            App.Menu("action_save");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            App.Menu("bottom_view_camera_list");
            App.Idle(1000);
            // PerformLongClick runs through AndroidHost.Run to open the camera item's menu.
            AndroidHost.Run(() => App.View<View>("LayoutCameraListItem").PerformLongClick());
            App.Menu("ActionCameraListItemAddWidget");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            App.Idle();
            App.Menu("action_save");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            App.Menu("bottom_view_dashboard");

            // Counting runs first lets the wait below detect exactly the new run.
            int runs = TestHome.Server.RunEvents.Count;
            Touch("WidgetBorder", MotionEventActions.Down);
            Touch("WidgetBorder", MotionEventActions.Up);
            Assert.Equal("Run this event?", AndroidHost.CurrentDialog?.Title);
            App.Button(DialogButtonType.Positive);
            Assert.True(AndroidHost.RunUntil(() => TestHome.Server.RunEvents.Count > runs), App.Screen);
            // The newest server entry must be the online license joined by ":" to "1".
            Assert.Equal(TestHome.OnlineLicense + ":1", TestHome.Server.RunEvents.Last());

            double heat = TestHome.Server.GetDeviceValue("112");
            App.Tap("ImageHeatUp");
            // One tap on heat-up must raise setpoint 112 by exactly 1; the value is then put back.
            Assert.True(AndroidHost.RunUntil(() => TestHome.Server.GetDeviceValue("112") == heat + 1), App.Screen);
            TestHome.Server.SetDeviceValue("112", heat);

            Touch("CameraWidgetName", MotionEventActions.Down);
            Touch("CameraWidgetName", MotionEventActions.Up);
            // Tapping the camera widget's name opens the camera details, and Back returns to the
            // main screen.
            Assert.True(App.WaitFor<ObbeRio.Droid.CameraDetails.CameraDetailsActivity>(), App.Screen);
            AndroidHost.PressBack();
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);

            // Clearing asks first; after confirming, the store is empty both at once and after a
            // reload from files.
            App.Menu("dashboard_clear");
            App.Button(DialogButtonType.Positive);
            Assert.Empty(DataStore.WidgetMap);
            App.LogIn(keepFiles: true);
            Assert.Empty(DataStore.WidgetMap);
            // FindView is used here so the absent widget view can be checked for null.
            Assert.Null(AndroidHost.FindView<View>("WidgetBorder"));
        }

        /// <summary>
        /// Sends one motion event of the given action at x,y (0,0 by default) to the view with that
        /// id name, then idles so the app handles it before the next event is sent.
        /// </summary>
        private static void Touch(string idName, MotionEventActions action, float x = 0, float y = 0)
        {
            AndroidHost.Touch(App.View<View>(idName), action, x, y);
            App.Idle();
        }

        // after logging in, the device card's "new widget" opens the widget editor on that device
        private static void OpenNewWidgetOfDevice(int position, string deviceName)
        {
            App.LogIn();
            App.Menu("bottom_view_device_list");
            App.Idle(1000);
            // Opens the action menu of the card at that position in the device list.
            App.TapItem("recycler", position, "device_action_menu");
            App.Menu("actions_new_widget");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            App.Idle();
            // Fails early if the editor opened on a different device than the one the caller
            // expects at that position.
            Assert.Equal(deviceName, App.View<TextView>("SourceName").Text);
        }
    }
}
