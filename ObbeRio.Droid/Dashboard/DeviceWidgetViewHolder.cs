/*
 * Binds one device widget card to a DeviceWidgetViewModel. The constructor finds the card's child
 * views, gives the border a transparent stroke, and prepares two lists: a horizontal, reversed
 * strip of related devices and a grid of device controls. SetViewModel stores the view model,
 * listens for its status image load, and calls UpdateUi. UpdateUi posts text and visibility
 * changes to the view, then builds adapters for the status strip and the control grid. Color
 * picker requests from the control adapter are re-raised through this holder's ShowColorPicker
 * event.
 */
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Graphics.Drawables;

using ObbeRio.ViewModel.Dashboards;
using ObbeRio.Model.EventArguments;
using ObbeRio.Droid.Devices;
using ObbeRio.Droid.Devices.Data;
using System;
using System.Threading.Tasks;
using Android.Support.Constraints;
using Android.Graphics;

namespace ObbeRio.Droid.Dashboard
{
    public class DeviceWidgetViewHolder : WidgetViewHolder
    {
        public DeviceWidgetViewHolder(CardView view) : base(view)
        {
            Border = view.FindViewById(Resource.Id.border);
            // Mutate gives this border its own drawable state, so stroke changes here don't spread
            // to other views that share the same drawable from resources. The cast yields null
            // when the background isn't a GradientDrawable, and the null-conditional call then
            // skips the stroke.
            MutatedBorder = Border.Background.Mutate() as GradientDrawable;
            BorderWidth = View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.widget_border_width);
            // The stroke starts at full width but transparent; SetImage gets this drawable when
            // the status image loads.
            MutatedBorder?.SetStroke(BorderWidth, Color.Transparent);

            StatusImage = view.FindViewById<ImageView>(Resource.Id.status_image);
            LocationText = view.FindViewById<TextView>(Resource.Id.location_text);
            NameText = view.FindViewById<TextView>(Resource.Id.name_text);
            StatusText = view.FindViewById<TextView>(Resource.Id.status_text);
            ControlsList = view.FindViewById<RecyclerView>(Resource.Id.controls_list);
            RelatedDevicesList = view.FindViewById<RecyclerView>(Resource.Id.related_devices_list);
            RelatedDevicesLayout = view.FindViewById<ConstraintLayout>(Resource.Id.related_devices_layout);
            Scrim = view.FindViewById(Resource.Id.control_scrim);

            // Default span count for the control grid, read from resources; it also goes to
            // GetControlGridSpan in UpdateUi.
            ControlSpanCount = view.Context.Resources.GetInteger(Resource.Integer.dashboard_widget_default_control_span);

            var relatedDevicesLayoutManager = new LinearLayoutManager(view.Context, LinearLayoutManager.Horizontal, false);
            relatedDevicesLayoutManager.ReverseLayout = true;
            RelatedDevicesList.SetLayoutManager(relatedDevicesLayoutManager); // Allows for stacking the related devices from the right side

            ((SimpleItemAnimator)RelatedDevicesList.GetItemAnimator()).SupportsChangeAnimations = false;
            RelatedDevicesList.NestedScrollingEnabled = true;

            var layoutManager = new GridLayoutManager(view.Context, ControlSpanCount, GridLayoutManager.Vertical, false);
            ControlsList.SetLayoutManager(layoutManager);
            var itemDecoration = new SimpleGridItemDecoration(view.Context.Resources.GetDimensionPixelSize(Resource.Dimension.dashboard_widget_grid_spacing));
            ControlsList.AddItemDecoration(itemDecoration);
            // HasFixedSize tells the RecyclerView that adapter content changes won't alter its own
            // size, so it can skip some layout passes.
            ControlsList.HasFixedSize = true;
        }

        /// <summary>
        /// Each call adds another WidgetStatusImageLoad subscription on the given view model before
        /// the UI is refreshed.
        /// </summary>
        public void SetViewModel(DeviceWidgetViewModel viewModel)
        {
            ViewModel = viewModel;
            WidgetId = ViewModel.WidgetId;
            ViewModel.WidgetStatusImageLoad += OnStatusImageLoad;
            // UpdateUi's returned task isn't awaited; its visible effects come from the actions it
            // posts to the view.
            UpdateUi();
        }

        public event EventHandler<DeviceControlClickEventArgs> ShowColorPicker;

        async Task UpdateUi()
        {
            View.Post(() =>
            {
                LocationText.Visibility = ViewModel.IsLocationVisible ? ViewStates.Visible : ViewStates.Gone;
                LocationText.Text = ViewModel.LocationLabel;

                NameText.Visibility = ViewModel.IsNameVisible ? ViewStates.Visible : ViewStates.Gone;
                NameText.Text = ViewModel.DeviceNameLabel;

                StatusText.Visibility = ViewModel.IsStatusTextVisible ? ViewStates.Visible : ViewStates.Gone;
                StatusText.Text = ViewModel.StatusLabel;

                StatusImage.Visibility = ViewModel.IsStatusImageVisible ? ViewStates.Visible : ViewStates.Gone;
            }
            );

            // Starts the status image load; OnStatusImageLoad applies the image when the view
            // model raises WidgetStatusImageLoad.
            ViewModel.GetWidgetStatusImageAsync();

            if (ViewModel.IsStatusBarVisible)
            {
                // The adapter is built before posting, so ItemCount can be checked inside the
                // posted action.
                AssociatedDeviceAdapter statusBarAdapter = new AssociatedDeviceAdapter(ViewModel.StatusDevicesAdapterViewModel);

                View.Post(() =>
                {
                    RelatedDevicesLayout.Visibility = ViewStates.Visible;
                    Scrim.Visibility = ViewStates.Visible;
                    // An empty adapter hides the list but leaves the related devices layout
                    // visible.
                    if (statusBarAdapter.ItemCount > 0)
                    {
                        RelatedDevicesList.SetAdapter(statusBarAdapter);
                        RelatedDevicesList.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        RelatedDevicesList.Visibility = ViewStates.Gone;
                    }
                }
                );
            }
            else
            {
                View.Post(() =>
                {
                    RelatedDevicesLayout.Visibility = ViewStates.Gone;
                    // Invisible, unlike Gone, keeps the scrim's space in the layout.
                    Scrim.Visibility = ViewStates.Invisible;
                }
                );
            }

            if (ViewModel.IsControlGridVisible)
            {
                DeviceControlAdapter controlAdapter = new DeviceControlAdapter(ViewModel.ControlsAdapterViewModel);

                ControlSpanSizeLookup spanSizeLookup = new ControlSpanSizeLookup(controlAdapter);

                // Replaces the grid manager set in the constructor with one whose span comes from
                // the view model, based on the resource default.
                var layoutManager = new GridLayoutManager(View.Context, ViewModel.GetControlGridSpan(ControlSpanCount), GridLayoutManager.Vertical, false);
                layoutManager.SetSpanSizeLookup(spanSizeLookup);

                controlAdapter.ShowColorPicker += OnShowColorPicker;

                // Both branches above also set the scrim, but this post runs later, so the control
                // grid decides its final state. A visible status bar with a hidden control grid
                // ends with the scrim Invisible.
                View.Post(() =>
               {
                   ControlsList.Visibility = ViewStates.Visible;
                   ControlsList.SetLayoutManager(layoutManager);
                   ControlsList.SetAdapter(controlAdapter);
                   Scrim.Visibility = ViewStates.Visible;
               }
               );
            }
            else
            {
                View.Post(() =>
                {
                    ControlsList.Visibility = ViewStates.Gone;
                    Scrim.Visibility = ViewStates.Invisible;
                }
                );
            }
        }

        void OnShowColorPicker(object sender, DeviceControlClickEventArgs args)
        {
            ShowColorPicker?.Invoke(sender, args);
        }

        void OnStatusImageLoad(object sender, EventArgs args)
        {
            // SetImage receives both the status image view and the mutated border drawable.
            SetImage(ViewModel.WidgetStatusImage, StatusImage, MutatedBorder);
        }

        View Border;
        GradientDrawable MutatedBorder;
        int BorderWidth;
        View Scrim;
        ImageView StatusImage;
        TextView LocationText;
        TextView NameText;
        TextView StatusText;
        RecyclerView ControlsList;
        RecyclerView RelatedDevicesList;
        View RelatedDevicesLayout;
        DeviceWidgetViewModel ViewModel;
        int ControlSpanCount;
    }
}
