/*
 * Binds one thermostat row to a ThermostatViewModel and forwards the row's taps as
 * DeviceListClickEventArgs. The constructor finds the child views, gives the mode and fan-mode
 * grids three-column layouts and wires the click handlers once. SetViewModel then unsubscribes
 * from any earlier view model through Recycle, subscribes to the new one's image-load and
 * setpoint-change events and runs UpdateUi. UpdateUi sets texts and visibilities, creates adapters
 * for the nested lists and starts the async image loads. Their completion events decode the bytes
 * through SetImage and post the drawables back to the row.
 */
using System;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.Design.BottomSheet;
using Android.Support.V4.Graphics.Drawable;
using Android.Support.V7.Graphics;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Util;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;
using View = Android.Views.View;

namespace ObbeRio.Droid.Devices.Views
{
    public class ThermostatDeviceViewHolder : RecyclerView.ViewHolder
    {
        /// <summary>
        /// Currently bound view model. SetViewModel sets it, and the click handlers read it when
        /// they run, so they act on whichever thermostat is bound at tap time.
        /// </summary>
        private ThermostatViewModel ViewModel;

        private ImageView BatteryImage;
        private TextView TextBattery;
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
        private TooltipWindow ToolTip;
        private TextView TextName;
        private TextView TextLocation;
        private TextView TextStatus;
        private ImageView StatusImage;
        private ImageView ActionMenu;
        private View ActionArea;
        private View Border;
        /// <summary>
        /// Mutated copy of the border's background, so stroke changes here do not alter other views
        /// sharing the same drawable. It is null when the background is not a GradientDrawable, and
        /// every use is null-conditional.
        /// </summary>
        private GradientDrawable MutatedBorder;
        /// <summary>
        /// Stroke width in pixels, reused whenever SetImage colours the border.
        /// </summary>
        private int BorderWidth;

        protected View View;

        public event EventHandler<DeviceListClickEventArgs> Click;

        public ThermostatDeviceViewHolder(View itemView) : base(itemView)
        {
            View = itemView;
            ToolTip = new TooltipWindow(itemView.Context);

            Border = itemView.FindViewById(Resource.Id.border_view);
            StatusBar = itemView.FindViewById(Resource.Id.status_bar_layout);
            TextName = itemView.FindViewById<TextView>(Resource.Id.device_name_text);
            TextLocation = itemView.FindViewById<TextView>(Resource.Id.device_location_text);
            TextStatus = itemView.FindViewById<TextView>(Resource.Id.device_status_text);
            ActionArea = itemView.FindViewById(Resource.Id.action_layout);
            ActionMenu = itemView.FindViewById<ImageView>(Resource.Id.action_menu_icon);
            BatteryImage = itemView.FindViewById<ImageView>(Resource.Id.device_battery_image);
            TextBattery = itemView.FindViewById<TextView>(Resource.Id.device_battery_text);
            StatusImage = itemView.FindViewById<ImageView>(Resource.Id.device_image);
            FanModeImage = itemView.FindViewById<ImageView>(Resource.Id.fan_mode_image);
            LayoutHeatSetpoint = itemView.FindViewById<LinearLayout>(Resource.Id.heat_point_layout);
            LayoutCoolSetpoint = itemView.FindViewById<LinearLayout>(Resource.Id.cool_point_layout);
            TextHeatSetPoint = itemView.FindViewById<TextView>(Resource.Id.heat_point_text);
            TextCoolSetPoint = itemView.FindViewById<TextView>(Resource.Id.cool_point_text);
            ImageHeatUp = itemView.FindViewById<ImageView>(Resource.Id.heat_point_up_imageview);
            ImageHeatDown = itemView.FindViewById<ImageView>(Resource.Id.heat_point_down_imageview);
            ImageCoolUp = itemView.FindViewById<ImageView>(Resource.Id.cool_point_up_imageview);
            ImageCoolDown = itemView.FindViewById<ImageView>(Resource.Id.cool_point_down_imageview);
            ModeControlImage = itemView.FindViewById<ImageView>(Resource.Id.top_display_image);
            FanModeControlImage = itemView.FindViewById<ImageView>(Resource.Id.bottom_display_image);
            StatusBarDevices = itemView.FindViewById<RecyclerView>(Resource.Id.device_list);
            FanModeControls = itemView.FindViewById<RecyclerView>(Resource.Id.fan_control_grid);
            ModeControls = itemView.FindViewById<RecyclerView>(Resource.Id.mode_control_grid);

            MutatedBorder = Border.Background.Mutate() as GradientDrawable;
            BorderWidth = View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.status_border_width);
            // The border starts at full width but transparent, so it shows no colour until a mode
            // image has been decoded.
            MutatedBorder?.SetStroke(BorderWidth, Color.Transparent);

            var spacing = View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.device_list_button_padding);
            // Both control grids get fixed three-column layouts here, once per holder; UpdateUi
            // only swaps their adapters.
            var modeGridManager = new GridLayoutManager(View.Context, 3);
            var modeDecorator = new SimpleGridItemDecoration(spacing);
            ModeControls.SetLayoutManager(modeGridManager);
            ModeControls.AddItemDecoration(modeDecorator);

            var fanModeGridManager = new GridLayoutManager(View.Context, 3);
            var fanModeDecorator = new SimpleGridItemDecoration(spacing);
            FanModeControls.SetLayoutManager(fanModeGridManager);
            FanModeControls.AddItemDecoration(fanModeDecorator);

            // Handlers are attached once per holder and read ViewModel when they run, so a rebind
            // needs no rewiring.
            BatteryImage.Click += OnBatteryDeviceClick;
            FanModeImage.Click += OnFanModeDeviceClick;
            ActionArea.Click += OnActionAreaClick;
            ActionMenu.Click += OnMenuClick;

            // Moves the heat setpoint by one step. The label is not touched here; it is refreshed
            // when the view model raises HeatSetpointChange.
            ImageHeatUp.Click += (sender, args) =>
            { 
                ViewModel.AdjustHeatSetpoint(1);
            };

            ImageHeatDown.Click += (sender, args) =>
            { 
                ViewModel.AdjustHeatSetpoint(-1);
            };

            // Same as the heat buttons, for the cool setpoint, refreshed through
            // CoolSetpointChange.
            ImageCoolUp.Click += (sender, args) =>
            {
                ViewModel.AdjustCoolSetpoint(1);
            };

            ImageCoolDown.Click += (sender, args) =>
            {
                ViewModel.AdjustCoolSetpoint(-1);
            };
        }

        #region Public Methods

        public void SetViewModel(ThermostatViewModel viewModel)
        {
            // A null view model returns early and keeps the previous binding and its
            // subscriptions.
            if (viewModel == null)
            {
                return;
            }
            // Unsubscribing from the previous view model first stops its later image and setpoint
            // events from writing into this reused row.
            Recycle();
            ViewModel = viewModel;
            ViewModel.ModeImageLoad += OnModeImageLoad;
            ViewModel.ModeControlImageLoad += OnModeControlImageLoad;
            ViewModel.FanModeImageLoad += OnFanModeImageLoad;
            ViewModel.FanModeControlImageLoad += OnFanModeControlImageLoad;
            ViewModel.BatteryImageLoad += OnBatteryImageLoad;
            ViewModel.HeatSetpointChange += OnHeatSetpointChange;
            ViewModel.CoolSetpointChange += OnCoolSetpointChange;
            // A failure while filling the row is logged and swallowed, so one bad item does not
            // stop binding. The subscriptions above stay in place.
            try
            {
                UpdateUi();
            }
            catch (Exception exception)
            {
                HsLog.Log(this, "Error while updating view holder");
                HsLog.Log(exception);
            }
        }

        public void Recycle()
        {
            // Also reached before the first bind, when there is nothing to unsubscribe. The
            // ViewModel field itself is kept.
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.ModeImageLoad -= OnModeImageLoad;
            ViewModel.ModeControlImageLoad -= OnModeControlImageLoad;
            ViewModel.FanModeImageLoad -= OnFanModeImageLoad;
            ViewModel.FanModeControlImageLoad -= OnFanModeControlImageLoad;
            ViewModel.BatteryImageLoad -= OnBatteryImageLoad;
            ViewModel.HeatSetpointChange -= OnHeatSetpointChange;
            ViewModel.CoolSetpointChange -= OnCoolSetpointChange;
        }

        #endregion


        #region Private Methods

        private void UpdateUi()
        {
            // Only the status bar's own visibility is posted to the view's queue; the other
            // visibility changes below apply immediately.
            if (ViewModel.IsStatusBarVisible)
            {
                View.Post(() => { StatusBar.Visibility = ViewStates.Visible; });

                if (ViewModel.IsBatteryDeviceVisible)
                {
                    // Starts the load; the image arrives later through BatteryImageLoad and
                    // OnBatteryImageLoad, while the percentage text is set now.
                    ViewModel.GetBatteryImageAsync();
                    TextBattery.Text = ViewModel.BatteryPercentage;
                    BatteryImage.Visibility = ViewStates.Visible;
                    TextBattery.Visibility = ViewStates.Visible;
                }
                else
                {
                    BatteryImage.Visibility = ViewStates.Gone;
                    TextBattery.Visibility = ViewStates.Gone;
                }

                if (ViewModel.IsFanModeDeviceVisible)
                {
                    ViewModel.GetFanModeImageAsync();
                    FanModeImage.Visibility = ViewStates.Visible;
                }
                else
                {
                    FanModeImage.Visibility = ViewStates.Gone;
                }

                if (ViewModel.IsStatusDeviceListVisible)
                {
                    // A new horizontal layout manager and adapter are built on every bind for the
                    // nested list of associated status devices.
                    var layoutManager = new LinearLayoutManager(View.Context, LinearLayoutManager.Horizontal, false);
                    AssociatedDeviceAdapter adapter =
                        new AssociatedDeviceAdapter(ViewModel.StatusDevicesAdapterViewModel);
                    // The nested adapter raises DeviceInformation for Information, Notifications
                    // and Triggers taps, and all three are forwarded as Information. Its
                    // DeviceClick and Error events are not subscribed.
                    adapter.DeviceInformation += OnAssociatedDeviceInformation;
                    adapter.DeviceNewWidget += OnAssociatedDeviceNewWidget;
                    adapter.DeviceControls += OnAssociatedDeviceControls;

                    StatusBarDevices.Visibility = ViewStates.Visible;
                    StatusBarDevices.SetLayoutManager(layoutManager);
                    StatusBarDevices.SetAdapter(adapter);
                    StatusBarDevices.NestedScrollingEnabled = true;
                }
                else
                {
                    StatusBarDevices.Visibility = ViewStates.Gone;
                }
            }
            else
            {
                View.Post(() => { StatusBar.Visibility = ViewStates.Gone; });
                // The nested list is hidden directly here as well, without checking
                // IsStatusDeviceListVisible.
                StatusBarDevices.Visibility = ViewStates.Gone;
            }

            // The mode image is requested on every bind, whatever the flags. Its load event sets
            // the device image and colours the border.
            ViewModel.GetModeImageAsync();
            TextName.Text = ViewModel.DeviceNameLabel;
            TextLocation.Text = ViewModel.LocationLabel;
            TextStatus.Text = ViewModel.StatusLabel;

            if (ViewModel.IsModeControlGridVisible)
            {
                ViewModel.GetModeControlImageAsync();
                // Each bind gives the grid a fresh adapter over the view model's mode controls and
                // keeps the three-column layout set in the constructor.
                var adapter = new ThermostatControlAdapter(ViewModel.ModeControlsAdapterViewModel);
                ModeControlImage.Visibility = ViewStates.Visible;
                ModeControls.Visibility = ViewStates.Visible;
                ModeControls.SetAdapter(adapter);
            }
            else
            {
                ModeControlImage.Visibility = ViewStates.Gone;
                ModeControls.Visibility = ViewStates.Gone;
            }

            if (ViewModel.IsFanModeControlGridVisible)
            {
                ViewModel.GetFanModeControlImageAsync();
                var adapter = new ThermostatControlAdapter(ViewModel.FanModeControlsAdapterViewModel);
                FanModeControlImage.Visibility = ViewStates.Visible;
                FanModeControls.Visibility = ViewStates.Visible;
                FanModeControls.SetAdapter(adapter);
            }
            else
            {
                FanModeControlImage.Visibility = ViewStates.Gone;
                FanModeControls.Visibility = ViewStates.Gone;
            }

            // The setpoint labels are set even when their layouts are hidden.
            LayoutHeatSetpoint.Visibility = ViewModel.IsHeatSetpointVisible ? ViewStates.Visible : ViewStates.Gone;
            TextHeatSetPoint.Text = ViewModel.HeatSetpointLabel;
            LayoutCoolSetpoint.Visibility = ViewModel.IsCoolSetpointVisible ? ViewStates.Visible : ViewStates.Gone;
            TextCoolSetPoint.Text = ViewModel.CoolSetpointLabel;
        }

        private void OnBatteryImageLoad(object sender, EventArgs args)
        {
            SetImage(ViewModel.BatteryImage, BatteryImage);
        }

        private void OnModeImageLoad(object sender, EventArgs args)
        {
            // Only the mode image uses the three-argument SetImage, which also colours the row
            // border from the picture.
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
        /// Reports a tap on the bound thermostat itself, using its DeviceRef. The nested-list
        /// handlers below report the child device's reference instead.
        /// </summary>
        private void OnClick(EDeviceListClickActionType action)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs()
            {
                DeviceRef = ViewModel.DeviceRef,
                Action = action
            });
        }

        private void OnBatteryDeviceClick(object sender, EventArgs args)
        {
            // Any open tooltip is dismissed before the new one is shown at this icon.
            ToolTip.DismissTooltip();
            ToolTip.ShowTooltip(BatteryImage, ViewModel.BatteryTooltipText, ViewModel.BatteryDeviceName);
        }

        private void OnFanModeDeviceClick(object sender, EventArgs args)
        {
            ToolTip.DismissTooltip();
            ToolTip.ShowTooltip(FanModeImage, ViewModel.FanModeStatusText, ViewModel.FanModeName);
        }

        private void OnActionAreaClick(object sender, EventArgs e)
        {
            OnClick(EDeviceListClickActionType.Information);
        }

        private void OnAssociatedDeviceControls(object sender, string deviceRef)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs()
            {
                DeviceRef = deviceRef,
                Action = EDeviceListClickActionType.ShowControls
            });
        }

        private void OnAssociatedDeviceNewWidget(object sender, string deviceRef)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs()
            {
                DeviceRef = deviceRef,
                Action = EDeviceListClickActionType.NewWidget
            });
        }

        private void OnAssociatedDeviceInformation(object sender, string deviceRef)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs()
            {
                DeviceRef = deviceRef,
                Action = EDeviceListClickActionType.Information
            });
        }

        private void OnMenuClick(object sender, EventArgs e)
        {
            // A new popup is built from the action_menu resource on each tap.
            var menu = new Android.Support.V7.Widget.PopupMenu(View.Context, ActionMenu);
            menu.MenuInflater.Inflate(Resource.Menu.action_menu, menu.Menu);

            // The two location items are made visible and retitled only when their flags are set;
            // otherwise they keep the state the menu resource gives them.
            if (ViewModel.IsGoToLoc1MenuItemVisible)
            {
                var item = menu.Menu.FindItem(Resource.Id.menu_goto_location1);
                item.SetVisible(true);
                item.SetTitle(ViewModel.MenuGoToLocation1Text);
            }

            if (ViewModel.IsGoToLoc2MenuItemVisible)
            {
                var item = menu.Menu.FindItem(Resource.Id.menu_goto_location2);
                item.SetVisible(true);
                item.SetTitle(ViewModel.MenuGoToLocation2Text);
            }

            menu.MenuItemClick += (o, args) =>
            {
                // Item ids map to action types. Settings reports Information, as the action area
                // does, and any other id is ignored.
                switch (args.Item.ItemId)
                {
                    case Resource.Id.menu_settings:
                        OnClick(EDeviceListClickActionType.Information);
                        break;
                    case Resource.Id.menu_new_widget:
                        OnClick(EDeviceListClickActionType.NewWidget);
                        break;
                    case Resource.Id.menu_associated_devices:
                        OnClick(EDeviceListClickActionType.AssociatedDevices);
                        break;
                    case Resource.Id.menu_goto_location1:
                        OnClick(EDeviceListClickActionType.Location1);
                        break;
                    case Resource.Id.menu_goto_location2:
                        OnClick(EDeviceListClickActionType.Location2);
                        break;
                }
            };
            menu.Show();
        }

        private void OnCoolSetpointChange(object sender, EventArgs e)
        {
            // Posting lets the event be raised from any thread. The label is read when the post
            // runs, so it shows the latest value.
            View.Post(() => { TextCoolSetPoint.Text = ViewModel.CoolSetpointLabel; });
        }

        private void OnHeatSetpointChange(object sender, EventArgs e)
        {
            View.Post(() => { TextHeatSetPoint.Text = ViewModel.HeatSetpointLabel; });
        }

        /// <summary>
        /// Shows image bytes in an image view at reduced size. Null or empty bytes post the
        /// transparent shape instead. Otherwise a bounds-only decode reads the size, a power-of-two
        /// sample size is chosen, and the drawable from the real decode is posted to the view.
        /// </summary>
        private void SetImage(byte[] imageBytes, ImageView view)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                HsLog.Log(this, "Setting image to blank");
                View?.Post(() => view.SetImageResource(Resource.Drawable.shape_transparent));
                return;
            }

            // With InJustDecodeBounds set, the first decode only fills OutWidth and OutHeight and
            // returns no bitmap. The continuation reuses this same options object.
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options).ContinueWith(t =>
            {
                int scale = 1;
                if (options.OutHeight > 64 || options.OutWidth > 64)
                {
                    int halfHeight = options.OutHeight / 2;
                    int halfWidth = options.OutWidth / 2;

                    // Doubles the scale while both halves, divided by it, stay at least 64. For
                    // 300 wide by 500 high the halves are 150 and 250, so scale goes 1, 2, 4 and
                    // stops at 4 because 250/4 is 62 and 150/4 is 37. That decodes to about 75 by
                    // 125. An image 100 wide by 40 high passes the outer test, but its half height
                    // of 20 keeps scale at 1.
                    while ((halfHeight / scale >= 64) && (halfWidth / scale >= 64))
                    {
                        scale *= 2;
                    }
                }

                options.InSampleSize = scale;
                // Clearing the flag makes the second decode produce the bitmap, subsampled by
                // InSampleSize.
                options.InJustDecodeBounds = false;

                var image = new BitmapDrawable(View.Context.Resources,
                    BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

                HsLog.Log(this, "Setting image on device " + ViewModel.DeviceRef);
                // Decoding happens inside the continuation; only setting the drawable is posted to
                // the view.
                View?.Post(() => view.SetImageDrawable(image));
            });
        }

        /// <summary>
        /// Same decode as the two-argument overload, plus a border colour taken from the decoded
        /// image's palette. Empty bytes also set the border stroke to zero width.
        /// </summary>
        private void SetImage(byte[] imageBytes, ImageView view, GradientDrawable border)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                HsLog.Log(this, "Setting image to blank");
                View?.Post(() =>
                {
                    view.SetImageResource(Resource.Drawable.shape_transparent);
                    border?.SetStroke(0, Color.Transparent);
                });
                return;
            }

            var options = new BitmapFactory.Options {InJustDecodeBounds = true};
            BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options).ContinueWith(t =>
            {
                int scale = 1;
                if (options.OutHeight > 64 || options.OutWidth > 64)
                {
                    int halfHeight = options.OutHeight / 2;
                    int halfWidth = options.OutWidth / 2;

                    while ((halfHeight / scale >= 64) && (halfWidth / scale >= 64))
                    {
                        scale *= 2;
                    }
                }

                options.InSampleSize = scale;
                options.InJustDecodeBounds = false;

                var image = new BitmapDrawable(View.Context.Resources,
                    BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

                // Each palette getter returns the Transparent default when its swatch is missing,
                // so the checks try vibrant, dark vibrant, muted and then light vibrant. If all
                // four are missing, the stroke stays transparent at full width.
                var palette = Palette.From(image.Bitmap).Generate();
                var borderColor = new Color(palette.GetVibrantColor(Color.Transparent));
                if (borderColor == Color.Transparent)
                {
                    borderColor = new Color(palette.GetDarkVibrantColor(Color.Transparent));
                }
                if (borderColor == Color.Transparent)
                {
                    borderColor = new Color(palette.GetMutedColor(Color.Transparent));
                }
                if (borderColor == Color.Transparent)
                {
                    borderColor = new Color(palette.GetLightVibrantColor(Color.Transparent));
                }

                HsLog.Log(this, "Setting image on device " + ViewModel.DeviceRef);
                View?.Post(() =>
                {
                    view.SetImageDrawable(image);
                    border?.SetStroke(BorderWidth, borderColor);
                });
            });
        }

        #endregion
    }
}
