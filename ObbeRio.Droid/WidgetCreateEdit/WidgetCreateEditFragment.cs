/*
 * Base class for the type-specific forms that WidgetCreateEditActivity hosts. Each concrete form
 * must implement GetWidgetData, which writes its fields onto a Widget for the activity to create
 * or save.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Util;
using ObbeRio.Model;
using ObbeRio.Model.Cameras;
using ObbeRio.Model.Devices;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Devices;


namespace ObbeRio.Droid.WidgetCreateEdit
{
    public abstract class WidgetCreateEditFragment : Android.Support.V4.App.Fragment
    {
        protected WidgetCreateEditFragment() { }

        public abstract Widget GetWidgetData();
    }
}
