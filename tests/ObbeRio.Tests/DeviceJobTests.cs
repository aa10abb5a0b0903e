/*
 * Exercises the device list, device controls and device detail against TestHome.Server, reading
 * each device card by resource id name. Names joins the names of the cards currently in the
 * "recycler" view, Card finds one by name, and Text, TapIn and DeviceMenu act inside it, so
 * assertions depend on the order and ids of those layouts. Tests that change the server's JSON or
 * the thread culture undo it in finally blocks, and SetHomeValues puts device values back to their
 * starting numbers. Every test opens the list by waiting for nine cards, the full device count.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.DeviceDetail;
using ObbeRio.Droid.Main;
using Newtonsoft.Json.Linq;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// The device list, device control, device detail
    /// </summary>
    [Collection("DataStore")]
    public class DeviceJobTests
    {
        [Fact]
        public void DeviceListFiltersSearchesAndFollowsChanges()
        {
            OpenDeviceList();
            // All nine devices, in name order.
            Assert.Equal("Ceiling Light,Colour Strip,Door Display,Motion Sensor,Scene Selector,Sleep Timer,Table Lamp,Thermostat,Window Blind", Names());
            // The card's location line joins the two location levels with " | ".
            Assert.Equal("Ground Floor | Living Room", Text(Card("Ceiling Light"), "device_location"));

            App.Tap("Location1FilterText");
            // The first filter offers "All" followed by each floor; index 1 picks First Floor,
            // leaving its four devices.
            Assert.Equal(new[] { "All", "First Floor", "Ground Floor" }, AndroidHost.CurrentDialog.Items);
            Assert.True(AndroidHost.PickDialogItem(1));
            Assert.True(AndroidHost.RunUntil(() => Names() == "Door Display,Motion Sensor,Sleep Timer,Window Blind"), App.Screen);
            App.Tap("Location2FilterText");
            // With First Floor chosen, the second filter lists only that floor's rooms; index 0
            // picks "All" again.
            Assert.Equal(new[] { "All", "Bedroom" }, AndroidHost.CurrentDialog.Items);
            AndroidHost.PickDialogItem(0);
            App.Tap("ClearFilterText");
            // Clearing the filters brings back all nine cards.
            Assert.True(AndroidHost.RunUntil(() => Names().Split(',').Length == 9), App.Screen);

            App.Menu("ToolbarActionSearch");
            // The lower-case query still finds "Table Lamp", so the search ignores case.
            App.Type("search_src_text", "lamp");
            Assert.True(AndroidHost.RunUntil(() => Names() == "Table Lamp"), App.Screen);
            // Leaving search through "home" restores the full list.
            App.Menu("home");
            Assert.True(AndroidHost.RunUntil(() => Names().Split(',').Length == 9), App.Screen);

            TestHome.Server.SetDeviceValue("101", 100);
            // The longer 12000 limit leaves time for the list's own update to pick up a change
            // made only on the server.
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Ceiling Light"), "device_status_text") == "On", 12000), App.Screen);
            TestHome.Server.SetDeviceValue("101", 0);

            // a refresh that fails says so, and the list goes on following the system
            var system = TestHome.Server.Home.FindSystem(TestHome.OnlineLicense);
            var devices = system["devices"];
            // Swaps the devices array for one holding just the number 1, so the next download
            // cannot be read as devices.
            system["devices"] = new JArray(1);
            try
            {
                App.Menu("ToolbarActionRefreshData");
                Assert.True(AndroidHost.RunUntil(() => AndroidHost.LastMessage?.Text == "Error while downloading devices. Retrying..."), App.Screen);
            }
            finally
            {
                // The real array goes back even if the assertion fails, so later tests see the
                // original devices.
                system["devices"] = devices;
            }
            // After the failed refresh, a server change still reaches the card in both directions.
            TestHome.Server.SetDeviceValue("101", 100);
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Ceiling Light"), "device_status_text") == "On", 12000), App.Screen);
            TestHome.Server.SetDeviceValue("101", 0);
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Ceiling Light"), "device_status_text") == "Off", 12000), App.Screen);

            // "Go to" the room narrows to its floor and room, the floor to the floor alone
            DeviceMenu("Ceiling Light", "actions_go_to_loc_2");
            Assert.True(AndroidHost.RunUntil(() => App.View<TextView>("Location2FilterText").Text == "Living Room"), App.Screen);
            Assert.Equal("Ground Floor", App.View<TextView>("Location1FilterText").Text);
            DeviceMenu("Ceiling Light", "actions_go_to_loc_1");
            // Going to the floor resets the room filter to its "Room" label and leaves the five
            // Ground Floor devices.
            Assert.True(AndroidHost.RunUntil(() => App.View<TextView>("Location2FilterText").Text == "Room"), App.Screen);
            Assert.Equal("Ceiling Light,Colour Strip,Scene Selector,Table Lamp,Thermostat", Names());

            DeviceMenu("Table Lamp", "actions_device_information");
            Assert.True(App.WaitFor<DeviceDetailActivity>(), App.Screen);
            Assert.Equal("Table Lamp", App.View<TextView>("device_detail_name").Text);
        }

        [Fact]
        public void ControlsChangeTheDeviceAndShowItsStatus()
        {
            // Sets known starting values, so the light starts at 0 and the setpoints at 21 and 26.
            SetHomeValues();
            OpenDeviceList();
            // The second control button (index 1) switches the light to 100, shown as "On".
            TapIn(Card("Ceiling Light"), "device_control_grid", 1);
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Ceiling Light"), "device_status_text") == "On"), App.Screen);
            Assert.Equal(100, TestHome.Server.GetDeviceValue("101"));

            // Below its range the slider sends the range start
            AndroidHost.Run(() => Card("Table Lamp").FindViewById<SeekBar>(ResourceCatalog.GetId("Id", "device_control_slider")).SlideTo(0));
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Table Lamp"), "device_status_text") == "Dim 1%"), App.Screen);
            Assert.Equal(1, TestHome.Server.GetDeviceValue("102"));

            // The scene control opens a list dialog titled with the device name; item 2 is
            // "Dinner".
            TapIn(Card("Scene Selector"), "device_control_grid", 0);
            Assert.Equal("Control Scene Selector", AndroidHost.CurrentDialog.Title);
            AndroidHost.PickDialogItem(2);
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Scene Selector"), "device_status_text") == "Dinner"), App.Screen);

            TapIn(Card("Sleep Timer"), "device_control_grid", 0);
            // The typed 45 is confirmed and shown as "45 min".
            App.Type("input_control_input_text", "45");
            App.Button(DialogButtonType.Positive);
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Sleep Timer"), "device_status_text") == "45 min"), App.Screen);
            TapIn(Card("Sleep Timer"), "device_control_grid", 0);
            // The dialog is opened again and closed with Back, so no dialog stays open for the
            // next control.
            AndroidHost.PressBack();

            TapIn(Card("Colour Strip"), "device_control_grid", 1);
            // The picker opens at the current colour, #FF8000; red set to 0 and blue to 255 with
            // green left at 80 gives #0080FF.
            Assert.Equal("#FF8000", App.View<TextView>("color_picker_text").Text);
            AndroidHost.Run(() => App.View<SeekBar>("color_picker_red").SlideTo(0));
            AndroidHost.Run(() => App.View<SeekBar>("color_picker_blue").SlideTo(255));
            App.Button(DialogButtonType.Positive);
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Colour Strip"), "device_status_text") == "#0080FF"), App.Screen);

            DeviceMenu("Window Blind", "actions_quick_controls");
            Assert.Equal("Window Blind", App.View<TextView>("device_control_dialog_name").Text);
            // The quick controls dialog's second button opens the blind; the server then holds 45.
            App.TapItem("device_control_dialog_grid", 1);
            Assert.True(AndroidHost.RunUntil(() => App.View<TextView>("device_control_dialog_status").Text == "Open"), App.Screen);
            App.Button(DialogButtonType.Positive);
            Assert.Equal(45, TestHome.Server.GetDeviceValue("130"));

            // Each setpoint is sent after a pause, as a number the system reads whatever the phone's language;
            // a thermostat keeps its own card after its devices change
            var culture = CultureInfo.CurrentCulture;
            // Setting both the current and the default thread culture makes code on other threads
            // format with de-DE too, where 21.5 is written "21,5".
            CultureInfo.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                TestHome.Server.SetDeviceValue("112", 21.5);
                Assert.True(AndroidHost.RunUntil(() => Text(Card("Thermostat"), "heat_point_text") == "21,5", 12000), App.Screen);
                // One tap on each up arrow takes heat from 21.5 to 22.5 and cool from 26 to 27.
                App.Tap("heat_point_up_imageview");
                App.Tap("cool_point_up_imageview");
                // Mode button index 2 and fan button index 1 must reach the server as values 2 and
                // 1.
                TapIn(Card("Thermostat"), "mode_control_grid", 2);
                TapIn(Card("Thermostat"), "fan_control_grid", 1);
                Assert.True(AndroidHost.RunUntil(() => TestHome.Server.GetDeviceValue("114") == 2 && TestHome.Server.GetDeviceValue("115") == 1), App.Screen);
                // The server must receive 22.5 as a number even though the phone shows "22,5".
                Assert.True(AndroidHost.RunUntil(() => TestHome.Server.GetDeviceValue("112") == 22.5 && TestHome.Server.GetDeviceValue("113") == 27, 12000), App.Screen);
                Assert.True(AndroidHost.RunUntil(() => Text(Card("Thermostat"), "heat_point_text") == "22,5", 12000), App.Screen);
            }
            finally
            {
                // Setting DefaultThreadCurrentCulture back to null removes the override for new
                // threads.
                CultureInfo.CurrentCulture = culture;
                CultureInfo.DefaultThreadCurrentCulture = null;
            }

            // Resets the values changed above for the tests that follow.
            SetHomeValues();
        }

        // The values of home.json (other tests run events that change them)
        private static void SetHomeValues()
        {
            // Each pair is a device reference and its value, deconstructed in the loop.
            foreach (var (deviceRef, value) in new[] { ("101", 0d), ("102", 40d), ("103", 16744448d), ("104", 1d), ("130", 0d), ("140", 0d), ("112", 21d), ("113", 26d), ("114", 1d), ("115", 0d) })
            {
                TestHome.Server.SetDeviceValue(deviceRef, value);
            }
        }

        [Fact]
        public void ThePrimaryDeviceChosenInTheDetailIsSavedAndUsed()
        {
            OpenDeviceList();
            DeviceMenu("Motion Sensor", "actions_device_information");
            Assert.True(App.WaitFor<DeviceDetailActivity>(), App.Screen);
            // Before any choice the detail shows the sensor itself as primary, with Battery first
            // among its associated devices.
            Assert.Equal("Motion", App.View<TextView>("device_detail_primary_name").Text);
            Assert.Equal("Battery", Text(App.View<ViewGroup>("device_detail_associated_list").GetChildAt(0), "device_name"));

            App.Tap("device_detail_primary_layout");
            // Picking the first device in the selection list makes Battery primary, and the status
            // shows its 87%.
            App.TapItem("device_select_list", 0);
            Assert.Equal("Battery", App.View<TextView>("device_detail_primary_name").Text);
            Assert.Equal("87%", App.View<TextView>("device_detail_status").Text);
            App.Menu("home");
            Assert.True(App.WaitFor<MainActivity>(), App.Screen);
            // The list card follows the choice once back on the main screen.
            Assert.True(AndroidHost.RunUntil(() => Text(Card("Motion Sensor"), "device_status_text") == "87%"), App.Screen);
            // The choice is saved under the license's folder in devices.json; the exact substring
            // match relies on the JSON being written without spaces.
            Assert.Contains("\"primary_device_ref\":\"122\"", File.ReadAllText(Path.Combine(TestHome.Documents, TestHome.OnlineLicense, "devices.json")));

            // Reloading from kept files still shows the battery value on the card.
            OpenDeviceList(keepFiles: true);
            Assert.Equal("87%", Text(Card("Motion Sensor"), "device_status_text"));
        }

        [Fact]
        public void TheDetailRefreshesADeviceWhoseBatteryTheListLeavesOut()
        {
            // an HSTouch device stays out of the list
            var battery = ObbeRio.Server.Home.FindDevice(TestHome.Server.Home.FindSystem(TestHome.OnlineLicense), "122");
            battery["misc"] = 2097152;
            try
            {
                App.LogIn();
                App.Menu("bottom_view_device_list");
                // Nine cards still appear, because the battery is not among them.
                Assert.True(AndroidHost.RunUntil(() => Names().Split(',').Length == 9), App.Screen);
                DeviceMenu("Motion Sensor", "actions_device_information");
                Assert.True(App.WaitFor<DeviceDetailActivity>(), App.Screen);
                Assert.Equal("No Motion", App.View<TextView>("device_detail_status").Text);

                // A new value 255 for the sensor shows as "Motion" only after the detail's own
                // refresh.
                TestHome.Server.SetDeviceValue("121", 255);
                App.Tap("device_detail_refresh");
                Assert.True(AndroidHost.RunUntil(() => App.View<TextView>("device_detail_status").Text == "Motion"), App.Screen);
            }
            finally
            {
                battery["misc"] = 0;
                // The sensor value goes back to 0 so the next test sees "No Motion" again.
                TestHome.Server.SetDeviceValue("121", 0);
            }
        }

        private static void OpenDeviceList(bool keepFiles = false)
        {
            App.LogIn(keepFiles: keepFiles);
            App.Menu("bottom_view_device_list");
            // Waits for all nine cards so callers can look them up by name right away.
            Assert.True(AndroidHost.RunUntil(() => Names().Split(',').Length == 9), App.Screen);
        }

        /// <summary>
        /// Looked up on every use, so it reflects the list as it is at that moment.
        /// </summary>
        private static ViewGroup Cards => App.View<ViewGroup>("recycler");

        private static string Names()
        {
            var names = "";
            // Names is assigned inside the lambda passed to AndroidHost.Run and returned after it;
            // only cards currently laid out are read, in view order.
            AndroidHost.Run(() => names = string.Join(",", Enumerable.Range(0, Cards.ChildCount).Select(i => Name(Cards.GetChildAt(i)))));
            return names;
        }

        /// <summary>
        /// Tries device_name first, then device_name_text, for cards whose layout uses the other
        /// id.
        /// </summary>
        private static string Name(View card) => Text(card, "device_name") ?? Text(card, "device_name_text");

        /// <summary>
        /// First throws when no laid-out card has that name.
        /// </summary>
        private static View Card(string name) => Enumerable.Range(0, Cards.ChildCount).Select(i => Cards.GetChildAt(i)).First(card => Name(card) == name);

        /// <summary>
        /// Returns null when the id is not found under the parent or the view is not a TextView.
        /// </summary>
        private static string Text(View parent, string idName) => (parent.FindViewById(ResourceCatalog.GetId("Id", idName)) as TextView)?.Text;

        private static void TapIn(View card, string listIdName, int position)
        {
            // Clicks the child at the given position of a grid inside the card; the cast fails if
            // that id is not a ViewGroup.
            AndroidHost.Run(() => ((ViewGroup)card.FindViewById(ResourceCatalog.GetId("Id", listIdName))).GetChildAt(position).PerformClick());
            App.Idle();
        }

        private static void DeviceMenu(string name, string itemIdName)
        {
            var card = Card(name);
            // The ?? takes device_action_menu when the card has it and action_menu_icon otherwise.
            AndroidHost.Run(() => (card.FindViewById(ResourceCatalog.GetId("Id", "device_action_menu")) ?? card.FindViewById(ResourceCatalog.GetId("Id", "action_menu_icon"))).PerformClick());
            App.Menu(itemIdName);
        }
    }
}
