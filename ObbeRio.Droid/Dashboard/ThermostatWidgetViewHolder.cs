/*
 * Binds a thermostat dashboard card to a ThermostatWidgetViewModel and keeps the card in step with
 * it. The constructor looks up the child views once, gives the status-bar device list and the two
 * control grids their layout managers, and wires clicks to tooltips and setpoint steps.
 * SetViewModel moves the event subscriptions from the previous view model to the new one and then
 * calls UpdateUi. UpdateUi starts the view model's async image loads and posts visibility and text
 * changes to the view's message queue. The view model's load and change events then call back into
 * the handlers, which set images or refresh the setpoint labels.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using ObbeRio.Util;
using Java.IO;
using ObbeRio.ViewModel.Dashboards;
using ObbeRio.ViewModel.Devices;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Devices;
using ObbeRio.Droid.Util;
using Android.Content.Res;

namespace ObbeRio.Droid.Dashboard
{
    /// <summary>
    /// Lives as long as the recycled card, so one instance is bound to different view models over
    /// time through SetViewModel.
    /// </summary>
    public class ThermostatWidgetViewHolder : WidgetViewHolder
    {
        /// <summary>
        /// One tooltip window is shared by the battery and fan icons, so at most one of their
        /// tooltips is shown at a time.
        /// </summary>
        private TooltipWindow ToolTip { get; set; }
        private View Border;
        /// <summary>
        /// A mutated copy of the border background, so stroke changes affect this card only and not
        /// other views sharing the same drawable state. It stays null when the background is not a
        /// GradientDrawable.
        /// </summary>
        private GradientDrawable MutatedBorder;
        private int BorderWidth;
        private TextView LocationText;
        private TextView NameText;
        private TextView StatusText;
        private ImageView BatteryImage;
        private TextView BatteryText;
        private ImageView StatusImage;
        private ImageView FanModeImage;
        private LinearLayout LayoutHeatSetpoint;
        private LinearLayout LayoutCoolSetpoint;
        private TextView TextHeatSetPoint;
        private TextView TextCoolSetPoint;
        private ImageView ImageHeatUp;
        private ImageView ImageHeatDown;
        private ImageView ImageCoolUp;
        private ImageView ImageCoolDown;
        private ImageView ModeControlImage;
        private ImageView FanModeControlImage;
        private RecyclerView StatusBarDevices;
        private RecyclerView ModeControls;
        private RecyclerView FanModeControls;
        private View StatusBar;

        /// <summary>
        /// Stays null until SetViewModel is first called. The click lambdas read it when a click
        /// happens, so binding must come before any click.
        /// </summary>
        ThermostatWidgetViewModel ViewModel;

        public ThermostatWidgetViewHolder(CardView view) : base(view)
        {
            // The tooltip is built once per holder from the card's context and reused for every
            // bound view model.
            ToolTip = new TooltipWindow(view.Context);

            Border = view.FindViewById(Resource.Id.Border);
            // Mutate() keeps the stroke set below, and later border changes, from leaking into
            // drawables that share this background's constant state.
            MutatedBorder = Border.Background.Mutate() as GradientDrawable;
            BorderWidth = View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.dashboard_border_width);
            // The border starts with a transparent stroke of the configured width. The mutated
            // drawable is later passed to SetImage together with the mode image.
            MutatedBorder?.SetStroke(BorderWidth, Color.Transparent);

            StatusBar = view.FindViewById(Resource.Id.StatusBarContainer);
            NameText = view.FindViewById<TextView>(Resource.Id.NameText);
            LocationText = view.FindViewById<TextView>(Resource.Id.LocationText);
            StatusText = view.FindViewById<TextView>(Resource.Id.StatusText);

            BatteryImage = view.FindViewById<ImageView>(Resource.Id.ThermostatWidgetBatteryImage);
            BatteryText = view.FindViewById<TextView>(Resource.Id.ThermostatWidgetBatteryText);

            StatusImage = view.FindViewById<ImageView>(Resource.Id.ThermostatWidgetModeImage);
            FanModeImage = view.FindViewById<ImageView>(Resource.Id.ThermostatWidgetFanImage);
            LayoutHeatSetpoint = view.FindViewById<LinearLayout>(Resource.Id.LayoutHeatSetpoint);
            LayoutCoolSetpoint = view.FindViewById<LinearLayout>(Resource.Id.LayoutCoolSetpoint);
            TextHeatSetPoint = view.FindViewById<TextView>(Resource.Id.TextHeatSetPoint);
            TextCoolSetPoint = view.FindViewById<TextView>(Resource.Id.TextCoolSetPoint);
            ImageHeatUp = view.FindViewById<ImageView>(Resource.Id.ImageHeatUp);
            ImageHeatDown = view.FindViewById<ImageView>(Resource.Id.ImageHeatDown);
            ImageCoolUp = view.FindViewById<ImageView>(Resource.Id.ImageCoolUp);
            ImageCoolDown = view.FindViewById<ImageView>(Resource.Id.ImageCoolDown);

            ModeControlImage = view.FindViewById<ImageView>(Resource.Id.ThermostatModeGridModeImage);
            FanModeControlImage = view.FindViewById<ImageView>(Resource.Id.ThermostatFanModeGridModeImage);

            StatusBarDevices = view.FindViewById<RecyclerView>(Resource.Id.Devices);
            FanModeControls = view.FindViewById<RecyclerView>(Resource.Id.ThermostatFanModeGridItems);
            ModeControls = view.FindViewById<RecyclerView>(Resource.Id.ThermostatModeGridItems);

            // This first manager lays the status-bar devices out horizontally from the end.
            // UpdateUi replaces it with a non-reversed one whenever the device list is shown.
            var statusBarDeviceLayout = new LinearLayoutManager(view.Context, LinearLayoutManager.Horizontal, false);
            statusBarDeviceLayout.ReverseLayout = true;
            StatusBarDevices.SetLayoutManager(statusBarDeviceLayout);
            StatusBarDevices.NestedScrollingEnabled = true;

            var gridSpacing = view.Context.Resources.GetDimensionPixelSize(Resource.Dimension.thermostat_widget_grid_spacing);
            var gridColumns = view.Context.Resources.GetInteger(Resource.Integer.thermostat_grid_column_count);

            // Each grid has three columns. A separate manager and decoration are made for each
            // RecyclerView, because a RecyclerView layout manager can be attached to only one
            // RecyclerView.
            var layoutManager = new GridLayoutManager(view.Context, 3, LinearLayoutManager.Vertical, false);
            var itemDecoration = new SimpleGridItemDecoration(gridSpacing);
            FanModeControls.SetLayoutManager(layoutManager);
            FanModeControls.AddItemDecoration(itemDecoration);

            layoutManager = new GridLayoutManager(view.Context, 3, LinearLayoutManager.Vertical, false);
            itemDecoration = new SimpleGridItemDecoration(gridSpacing);
            ModeControls.SetLayoutManager(layoutManager);
            ModeControls.AddItemDecoration(itemDecoration);

            // The two icon click handlers open tooltips. The setpoint arrows below change the
            // setpoint by one step up (+1) or down (-1).
            BatteryImage.Click += OnBatteryDeviceClick;
            FanModeImage.Click += OnFanModeDeviceClick;
            ImageHeatUp.Click += (sender, args) => ViewModel.AdjustHeatSetpoint(1);
            ImageHeatDown.Click += (sender, args) => ViewModel.AdjustHeatSetpoint(-1);
            ImageCoolUp.Click += (sender, args) => ViewModel.AdjustCoolSetpoint(1);
            ImageCoolDown.Click += (sender, args) => ViewModel.AdjustCoolSetpoint(-1);
        }

        public void SetViewModel(ThermostatWidgetViewModel viewModel)
        {
            // The holder leaves the view model it showed before (or the same one, bound again)
            if (ViewModel != null)
            {
                // The same handlers are removed and re-added below. This stops a recycled holder
                // from reacting to an old view model's events. It also keeps a repeated bind of
                // the same view model from subscribing twice.
                ViewModel.ModeImageLoad -= OnModeImageLoad;
                ViewModel.ModeControlImageLoad -= OnModeControlImageLoad;
                ViewModel.FanModeImageLoad -= OnFanModeImageLoad;
                ViewModel.FanModeControlImageLoad -= OnFanModeControlImageLoad;
                ViewModel.BatteryImageLoad -= OnBatteryImageLoad;
                ViewModel.HeatSetpointChange -= OnHeatSetpointChange;
                ViewModel.CoolSetpointChange -= OnCoolSetpointChange;
            }
            ViewModel = viewModel;
            // WidgetId is copied so the base holder knows which widget this card currently shows.
            WidgetId = ViewModel.WidgetId;

            ViewModel.ModeImageLoad += OnModeImageLoad;
            ViewModel.ModeControlImageLoad += OnModeControlImageLoad;
            ViewModel.FanModeImageLoad += OnFanModeImageLoad;
            ViewModel.FanModeControlImageLoad += OnFanModeControlImageLoad;
            ViewModel.BatteryImageLoad += OnBatteryImageLoad;
            ViewModel.HeatSetpointChange += OnHeatSetpointChange;
            ViewModel.CoolSetpointChange += OnCoolSetpointChange;

            // Subscribing before UpdateUi means images requested during UpdateUi arrive at these
            // handlers.
            UpdateUi();
        }
        
        /// <summary>
        /// The view-model flags are checked right away, but every view change is posted. Posted
        /// actions run later on the UI thread in the order they were queued. Values read inside a
        /// lambda, such as labels, are read when it runs rather than when it is posted.
        /// </summary>
        private void UpdateUi()
        {
            if (ViewModel.IsStatusBarVisible)
            {
                View.Post(() => StatusBar.Visibility = ViewStates.Visible);

                if (ViewModel.IsBatteryDeviceVisible)
                {
                    // The image arrives later through BatteryImageLoad, which calls
                    // OnBatteryImageLoad.
                    ViewModel.GetBatteryImageAsync();

                    View.Post(() =>
                    {
                        BatteryText.Text = ViewModel.BatteryPercentage;
                        BatteryImage.Visibility = ViewStates.Visible;
                        BatteryText.Visibility = ViewStates.Visible;
                    });
                }
                else
                {
                    View.Post(() =>
                    {
                        BatteryImage.Visibility = ViewStates.Gone;
                        BatteryText.Visibility = ViewStates.Gone;
                    });
                }

                if (ViewModel.IsFanModeDeviceVisible)
                {
                    // Same pattern as the battery: the image arrives through FanModeImageLoad.
                    ViewModel.GetFanModeImageAsync();
                    View.Post(() => FanModeImage.Visibility = ViewStates.Visible);
                }
                else
                {
                    View.Post(() => FanModeImage.Visibility = ViewStates.Gone);
                }
                
                if (ViewModel.IsStatusDeviceListVisible)
                {
                    // A new manager and adapter are created on every bind, replacing the reversed
                    // manager set in the constructor. They are built here, and the posted action
                    // only attaches them.
                    var statusBarDeviceLayout = new LinearLayoutManager(View.Context, LinearLayoutManager.Horizontal, false);
                    var statusBarAdapter = new AssociatedDeviceAdapter(ViewModel.StatusDevicesAdapterViewModel);
                    View.Post(() =>
                    {
                        StatusBarDevices.Visibility = ViewStates.Visible;
                        StatusBarDevices.SetLayoutManager(statusBarDeviceLayout);
                        StatusBarDevices.SetAdapter(statusBarAdapter);
                        StatusBarDevices.NestedScrollingEnabled = true;
                    });
                }
                else
                {
                    View.Post(() => StatusBarDevices.Visibility = ViewStates.Gone);
                }
            }
            else
            {
                // Hiding the whole container also hides the battery, fan and device views inside
                // it, so their own visibility is left as it was.
                View.Post(() =>
                {
                    StatusBar.Visibility = ViewStates.Gone;
                });
            }

            // The mode image is requested on every bind whatever the visibility flags say.
            // OnModeImageLoad also applies the border.
            ViewModel.GetModeImageAsync();

            View.Post(() =>
            {
                NameText.Text = ViewModel.DeviceNameLabel;
                LocationText.Text = ViewModel.LocationLabel;
                StatusText.Text = ViewModel.StatusLabel;
            });

            if (ViewModel.IsModeControlGridVisible)
            {
                ViewModel.GetModeControlImageAsync();

                // A fresh adapter wraps the view model's mode-control list on each bind. The
                // grid's layout manager from the constructor is kept.
                var modeControlAdapter = new ThermostatControlAdapter(ViewModel.ModeControlsAdapterViewModel);
                View.Post(() =>
                {
                    ModeControlImage.Visibility = ViewStates.Visible;
                    ModeControls.Visibility = ViewStates.Visible;
                    ModeControls.SetAdapter(modeControlAdapter);
                });
            }
            else
            {
                View.Post(() =>
                {
                    ModeControlImage.Visibility = ViewStates.Gone;
                    ModeControls.Visibility = ViewStates.Gone;
                });
            }

            if (ViewModel.IsFanModeControlGridVisible)
            {
                ViewModel.GetFanModeControlImageAsync();

                var fanModeControlAdapter = new ThermostatControlAdapter(ViewModel.FanModeControlsAdapterViewModel);
                View.Post(() =>
                {
                    FanModeControlImage.Visibility = ViewStates.Visible;
                    FanModeControls.Visibility = ViewStates.Visible;
                    FanModeControls.SetAdapter(fanModeControlAdapter);
                });
            }
            else
            {
                View.Post(() =>
                {
                    FanModeControlImage.Visibility = ViewStates.Gone;
                    FanModeControls.Visibility = ViewStates.Gone;
                });
            }

            // The heat setpoint row is shown or hidden, and its label set, on each bind. Later
            // changes to the label come through OnHeatSetpointChange.
            View.Post(() =>
            {
                LayoutHeatSetpoint.Visibility = ViewModel.IsHeatSetpointVisible ? ViewStates.Visible : ViewStates.Gone;
                TextHeatSetPoint.Text = ViewModel.HeatSetpointLabel;
            });

            View.Post(() =>
            {
                LayoutCoolSetpoint.Visibility = ViewModel.IsCoolSetpointVisible ? ViewStates.Visible : ViewStates.Gone;
                TextCoolSetPoint.Text = ViewModel.CoolSetpointLabel;
            });
        }
        
        /// <summary>
        /// This and the other image handlers pass the latest image from the view model to the base
        /// SetImage, together with the view that should show it.
        /// </summary>
        private void OnBatteryImageLoad(object sender, EventArgs args)
        {
            SetImage(ViewModel.BatteryImage, BatteryImage);
        }

        private void OnModeImageLoad(object sender, EventArgs args)
        {
            HsLog.Log(this, "Setting mode image");
            // The mode image is the only one passed the border drawable as well as its target
            // view.
            SetImage(ViewModel.ModeImage, StatusImage, MutatedBorder);
        }

        private void OnModeControlImageLoad(object sender, EventArgs args)
        {
            SetImage(ViewModel.ModeControlImage, ModeControlImage);
        }

        private void OnFanModeImageLoad(object sender, EventArgs args)
        {
            SetImage(ViewModel.FanModeImage, FanModeImage);
        }

        private void OnFanModeControlImageLoad(object sender, EventArgs args)
        {
            SetImage(ViewModel.FanModeControlImage, FanModeControlImage);
        }

        /// <summary>
        /// The open tooltip is dismissed first, so a tap replaces any tooltip already showing
        /// rather than stacking a second one.
        /// </summary>
        private void OnBatteryDeviceClick(object sender, EventArgs args)
        {
            ToolTip.DismissTooltip();
            ToolTip.ShowTooltip(BatteryImage, ViewModel.BatteryTooltipText, ViewModel.BatteryDeviceName);
        }

        private void OnFanModeDeviceClick(object sender, EventArgs args)
        {
            ToolTip.DismissTooltip();
            ToolTip.ShowTooltip(FanModeImage, ViewModel.FanModeStatusText, ViewModel.FanModeName);
        }

        /// <summary>
        /// Only the label text is refreshed here, and it is posted because the event may be raised
        /// off the UI thread. The row's visibility is set only in UpdateUi.
        /// </summary>
        private void OnCoolSetpointChange(object sender, EventArgs e)
        {
            View.Post(() => TextCoolSetPoint.Text = ViewModel.CoolSetpointLabel);
        }

        private void OnHeatSetpointChange(object sender, EventArgs e)
        {
            View.Post(() => TextHeatSetPoint.Text = ViewModel.HeatSetpointLabel);
        }
    }
}
