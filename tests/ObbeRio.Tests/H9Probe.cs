using System;
using Android.App;
using ObbeRio.Model.Data;
using Xunit;
using Xunit.Abstractions;
namespace ObbeRio.Tests
{
    [Collection("DataStore")]
    public class H9Probe
    {
        private readonly ITestOutputHelper Output;
        public H9Probe(ITestOutputHelper output) { Output = output; }
        private DateTime T() => BravoBexDataStore.Instance.CameraMap.TryGetValue("1", out var c) ? c.SnapshotTimeStamp : DateTime.MinValue;
        [Fact]
        public void Probe()
        {
            App.LogIn();
            App.Menu("bottom_view_camera_list");
            var start = DateTime.Now;
            for (int i = 0; i < 3; i++) { App.Idle(1000); Output.WriteLine($"{(DateTime.Now - start).TotalSeconds:F0} list {T():HH:mm:ss.f}"); }
            AndroidHost.Run(() => ((Android.Views.ViewGroup)App.View<Android.Views.ViewGroup>("RecyclerCameraList").GetChildAt(0)).GetChildAt(0).PerformClick());
            for (int i = 0; i < 3; i++) { App.Idle(1000); Output.WriteLine($"{(DateTime.Now - start).TotalSeconds:F0} {AndroidHost.CurrentActivity.GetType().Name} {T():HH:mm:ss.f}"); }
            AndroidHost.PressBack();
            for (int i = 0; i < 22; i++) { App.Idle(1000); Output.WriteLine($"{(DateTime.Now - start).TotalSeconds:F0} {AndroidHost.CurrentActivity.GetType().Name} {T():HH:mm:ss.f}"); }
            App.Menu("bottom_view_device_list");
            for (int i = 0; i < 25; i++) { App.Idle(1000); Output.WriteLine($"{(DateTime.Now - start).TotalSeconds:F0} devices {T():HH:mm:ss.f}"); }
        }
    }
}
