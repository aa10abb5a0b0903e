/*
 * Exercises the event list, the camera list and details, and voice commands against
 * TestHome.Server. Event helpers read the group rows of the event list and the nested rv_events
 * list in each, and ExpandedGroup turns the visible event lists into text such as "Lighting:All
 * Lights Off,Movie Night". SnapshotTime reads camera "1" from BravoBexDataStore, so refreshes are
 * detected by its timestamp moving forward. Speak checks that a speech recognition request is
 * pending, delivers the phrase and waits for a message or a dialog. Events or cameras added to or
 * removed from the server's JSON are put back in finally blocks.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json.Linq;
using ObbeRio.Droid.CameraDetails;
using ObbeRio.Droid.WidgetCreateEdit;
using ObbeRio.Model.Data;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// Events, cameras, voice command
    /// </summary>
    [Collection("DataStore")]
    public class EventCameraVoiceJobTests
    {
        [Fact]
        public void EventGroupsFoldAndAnEventRunsAfterConfirming()
        {
            App.LogIn();
            App.Menu("bottom_view_event_list");
            // Groups appear in name order.
            Assert.True(AndroidHost.RunUntil(() => GroupNames() == "Climate,Lighting"), App.Screen);

            // Opening one group folds the other, and tapping the open group again folds it, so at
            // most one is unfolded.
            App.TapItem("event_list_recyclerView", 1);
            Assert.Equal("Lighting:All Lights Off,Movie Night", ExpandedGroup());
            App.TapItem("event_list_recyclerView", 0);
            Assert.Equal("Climate:Away,Warm Up", ExpandedGroup());
            App.TapItem("event_list_recyclerView", 0);
            Assert.Equal("", ExpandedGroup());

            App.TapItem("event_list_recyclerView", 1);
            var runs = TestHome.Server.RunEvents.Count;
            // Event 1 of the Lighting group is Movie Night; the confirm dialog shows its name as
            // the message.
            TapEvent(1, 1);
            App.Menu("option_run_event");
            Assert.Equal("Movie Night", AndroidHost.CurrentDialog.Message);
            // Declining runs nothing, which the count check after the accepted run depends on: it
            // expects exactly one more run.
            App.Button(DialogButtonType.Negative);
            TapEvent(1, 1);
            App.Menu("option_run_event");
            App.Button(DialogButtonType.Positive);
            Assert.True(AndroidHost.RunUntil(() => TestHome.Server.RunEvents.Count == runs + 1), App.Screen);
            // The newest run entry must be the online license joined by ":" to "2".
            Assert.Equal(TestHome.OnlineLicense + ":2", TestHome.Server.RunEvents.Last());

            // Creating a widget from All Lights Off opens the editor on that event.
            TapEvent(1, 0);
            App.Menu("option_create_widget");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            Assert.Equal("All Lights Off", App.View<TextView>("text_source_name").Text);
        }

        [Fact]
        public void RunningAVanishedEventShowsTheErrorAndRefreshDropsIt()
        {
            var events = (JArray)TestHome.Server.Home.FindSystem(TestHome.OnlineLicense)["events"];
            var warmUp = events.First(e => (string)e["Name"] == "Warm Up");
            try
            {
                App.LogIn();
                App.Menu("bottom_view_event_list");
                Assert.True(AndroidHost.RunUntil(() => GroupNames() == "Climate,Lighting"), App.Screen);
                App.TapItem("event_list_recyclerView", 0);
                // Removed only after the list has loaded, so the app still shows Warm Up and tries
                // to run it.
                warmUp.Remove();

                TapEvent(0, 1);
                App.Menu("option_run_event");
                App.Button(DialogButtonType.Positive);
                Assert.True(AndroidHost.RunUntil(() => AndroidHost.LastMessage?.Text == "There was a problem while trying to run the event. Please check your connection and try again."), App.Screen);

                // Refreshing folds every group; unfolded again, Climate lists only Away.
                App.Menu("option_refresh");
                Assert.Equal("", ExpandedGroup());
                App.TapItem("event_list_recyclerView", 0);
                Assert.Equal("Climate:Away", ExpandedGroup());
            }
            finally
            {
                // Parent is null once Remove has run, so Warm Up is added back only when it was
                // actually taken out.
                if (warmUp.Parent == null)
                {
                    events.Add(warmUp);
                }
            }
        }

        [Fact]
        public void CamerasRefreshWhileShownAndTheDetailsPanAndTilt()
        {
            // a camera the system lists without an id is left out, the others stay
            var cameras = (JArray)TestHome.Server.Home.FindSystem(TestHome.OnlineLicense)["cameras"];
            // The camera has a name but no id, which the list must skip while keeping the other
            // two cameras.
            var withoutId = new JObject(new JProperty("Name", "Hallway"), new JProperty("SupportsPanTilt", false));
            cameras.Add(withoutId);
            try
            {
                App.LogIn();
                App.Menu("bottom_view_camera_list");
                // Waits for the names and for the first item's image to be loaded, not only for
                // the rows.
                Assert.True(AndroidHost.RunUntil(() => CameraNames() == "Front Door,Garden" && CameraItem(0).FindViewById<ImageView>(ResourceCatalog.GetId("Id", "ImageCameraListItem")).Drawable != null), App.Screen);
            }
            finally
            {
                // The extra camera is removed right after the first load, whether or not the wait
                // succeeded.
                withoutId.Remove();
            }
            var shown = SnapshotTime();
            // While the list is shown its snapshot must update within 15000.
            Assert.True(AndroidHost.RunUntil(() => SnapshotTime() > shown, 15000), "the snapshot was not refreshed");
            App.Menu("bottom_view_device_list");
            var left = SnapshotTime();
            // Assert.False here means the timestamp stayed still for the full 12000 after leaving
            // the camera page.
            Assert.False(AndroidHost.RunUntil(() => SnapshotTime() != left, 12000), "the snapshot was refreshed after leaving");
            App.Menu("bottom_view_camera_list");
            // Coming back starts refreshing again; listed marks the time of that refresh.
            Assert.True(AndroidHost.RunUntil(() => CameraNames() == "Front Door,Garden" && SnapshotTime() > left), App.Screen);
            var listed = DateTime.Now;

            // The second item's long-press menu opens the widget editor on Garden.
            AndroidHost.Run(() => CameraItem(1).FindViewById(ResourceCatalog.GetId("Id", "LayoutCameraListItem")).PerformLongClick());
            App.Idle();
            App.Menu("ActionCameraListItemAddWidget");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            Assert.Equal("Garden", App.View<TextView>("SourceName").Text);
            AndroidHost.PressBack();
            App.Idle();

            // The details open just before the list's next refresh, and refresh every second by themselves
            AndroidHost.RunUntil(() => DateTime.Now > listed.AddSeconds(9.3), 10000);
            AndroidHost.Run(() => CameraItem(0).FindViewById(ResourceCatalog.GetId("Id", "LayoutCameraListItem")).PerformLongClick());
            App.Idle();
            App.Menu("ActionCameraListItemInfo");
            Assert.True(App.WaitFor<CameraDetailsActivity>(), App.Screen);
            Assert.True(AndroidHost.RunUntil(() => App.View<ImageView>("imageSnapshot").Drawable is Android.Graphics.Drawables.BitmapDrawable), App.Screen);
            // Two refreshes in a row, each within 3000, show the details keep refreshing by
            // themselves.
            foreach (var _ in new[] { 1, 2 })
            {
                var before = SnapshotTime();
                Assert.True(AndroidHost.RunUntil(() => SnapshotTime() > before, 3000), "the details stopped refreshing");
            }
            // Each touch event sends one pan or tilt command, so the count rises by one per event.
            var pans = TestHome.Server.CameraPans.Count;
            foreach (var (button, action) in new[] { ("buttonLeft", MotionEventActions.Down), ("buttonLeft", MotionEventActions.Up), ("buttonUp", MotionEventActions.Down), ("buttonUp", MotionEventActions.Up) })
            {
                AndroidHost.Touch(App.View<View>(button), action);
                pans++;
                Assert.True(AndroidHost.RunUntil(() => TestHome.Server.CameraPans.Count == pans), App.Screen);
            }
            // Keeps each entry's text after its first colon and expects camera 1 to start and stop
            // left, then up.
            Assert.Equal(new[] { "1:leftstart", "1:leftstop", "1:upstart", "1:upstop" }, TestHome.Server.CameraPans.TakeLast(4).Select(pan => pan.Substring(pan.IndexOf(':') + 1)));
            // The details menu adds the shown camera, Front Door, to a dashboard.
            App.Menu("menu_action_camera_add_to_dashboard");
            Assert.True(App.WaitFor<WidgetCreateEditActivity>(), App.Screen);
            Assert.Equal("Front Door", App.View<TextView>("SourceName").Text);
        }

        [Fact]
        public void VoiceCommandOfEachPageShowsTheAnswer()
        {
            App.LogIn();
            // A recognised phrase shows a message; an unknown one shows a dialog quoting it,
            // closed with Negative.
            Speak("dashboards_voice_command", "all lights off");
            Assert.Equal("Running All Lights Off", AndroidHost.LastMessage.Text);
            Speak("dashboards_voice_command", "what?");
            Assert.Equal("Sorry, I did not understand \"what?\"", AndroidHost.CurrentDialog?.Message);
            App.Button(DialogButtonType.Negative);
            App.Menu("bottom_view_device_list");
            Speak("ToolbarActionVoice", "turn on ceiling light");
            Assert.Equal("Ceiling Light is On", AndroidHost.LastMessage.Text);
            Speak("ToolbarActionVoice", "what?");
            Assert.Equal("Sorry, I did not understand \"what?\"", AndroidHost.CurrentDialog?.Message);
            App.Button(DialogButtonType.Negative);
            App.Menu("bottom_view_camera_list");
            Speak("ActionCameraListVoice", "movie night");
            Assert.Equal("Running Movie Night", AndroidHost.LastMessage.Text);
            App.Menu("bottom_view_event_list");
            Speak("option_speak_command", "what?");
            Assert.Equal("Sorry, I did not understand \"what?\"", AndroidHost.CurrentDialog?.Message);
            // On the event page the dialog's Positive button starts listening again, so a second
            // phrase can be delivered, and "i am leaving" runs Away.
            App.Button(DialogButtonType.Positive);
            Assert.True(AndroidHost.DeliverSpeechResult("i am leaving"));
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.LastMessage?.Text == "Running Away"), App.Screen);
        }

        private static void Speak(string voiceItem, string phrase)
        {
            // Idles before the menu so the previous answer has settled.
            AndroidHost.RunUntilIdle(500);
            App.Menu(voiceItem);
            // The voice item must have asked for speech recognition before a result can be
            // delivered.
            Assert.Equal("android.speech.action.RECOGNIZE_SPEECH", AndroidHost.PendingResultRequest?.Intent.Action);
            var before = AndroidHost.LastMessage;
            Assert.True(AndroidHost.DeliverSpeechResult(phrase));
            // The message is compared by reference, so any new message counts, as does any dialog.
            Assert.True(AndroidHost.RunUntil(() => AndroidHost.LastMessage != before || AndroidHost.CurrentDialog != null), App.Screen);
        }

        private static ViewGroup Groups => App.View<ViewGroup>("event_list_recyclerView");

        /// <summary>
        /// The group names in row order, such as "Climate,Lighting".
        /// </summary>
        private static string GroupNames() => string.Join(",", Enumerable.Range(0, Groups.ChildCount).Select(i => Groups.GetChildAt(i).FindViewById<TextView>(ResourceCatalog.GetId("Id", "tv_group_name")).Text));

        /// <summary>
        /// The nested list of event rows inside a group row.
        /// </summary>
        private static ViewGroup Events(int group) => Groups.GetChildAt(group).FindViewById<ViewGroup>(ResourceCatalog.GetId("Id", "rv_events"));

        /// <summary>
        /// "Group:event,event" of the unfolded group, "" when all are folded
        /// </summary>
        private static string ExpandedGroup()
        {
            App.Idle();
            // Indexes of the groups whose event list is visible; more than one would be joined by
            // ";".
            var expanded = Enumerable.Range(0, Groups.ChildCount).Where(i => Events(i).Visibility == ViewStates.Visible).ToList();
            return string.Join(";", expanded.Select(i => GroupNames().Split(',')[i] + ":" + string.Join(",",
                Enumerable.Range(0, Events(i).ChildCount).Select(e => Events(i).GetChildAt(e).FindViewById<TextView>(ResourceCatalog.GetId("Id", "tv_event_name")).Text))));
        }

        private static void TapEvent(int group, int position)
        {
            // Clicks one event row inside the given group and idles so its menu can open.
            AndroidHost.Run(() => Events(group).GetChildAt(position).PerformClick());
            App.Idle();
        }

        /// <summary>
        /// The camera list row at a position among the laid-out rows.
        /// </summary>
        private static ViewGroup CameraItem(int position) => (ViewGroup)App.View<ViewGroup>("RecyclerCameraList").GetChildAt(position);

        private static string CameraNames()
        {
            var list = App.View<ViewGroup>("RecyclerCameraList");
            return string.Join(",", Enumerable.Range(0, list.ChildCount).Select(i => CameraItem(i).FindViewById<TextView>(ResourceCatalog.GetId("Id", "TextCameraListItemName")).Text));
        }

        /// <summary>
        /// DateTime.MinValue when camera "1" is not in the map, so any real snapshot time compares
        /// later.
        /// </summary>
        private static DateTime SnapshotTime() => BravoBexDataStore.Instance.CameraMap.TryGetValue("1", out var camera) ? camera.SnapshotTimeStamp : DateTime.MinValue;
    }
}
