/*
 * Displays one device card in a RecyclerView list and turns user input on it into
 * DeviceListClickEventArgs raised through Click. SetDeviceViewModel subscribes to the view model's
 * three image-load events and calls UpdateUi, which shows or hides the status bar, control grid
 * and associated-device grid and builds fresh nested adapters for them; Recycle removes the image
 * subscriptions. Image bytes delivered through the load handlers go to SetImage, which decodes
 * them with down-sampling and posts the result back to the view. Taps on the action area, popup
 * menu and nested associated devices all funnel into Click, and colour picker requests from the
 * control adapter are re-raised as ShowColorPicker.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using ObbeRio.Droid.Devices.Data;
using ObbeRio.Droid.Util;
using ObbeRio.Model.EventArguments;
using ObbeRio.Util;
using ObbeRio.ViewModel.Devices;
using AlertDialog = Android.Support.V7.App.AlertDialog;

namespace ObbeRio.Droid.Devices.Views
{
    public class DeviceViewHolder : RecyclerView.ViewHolder 
    {
        /// <summary>
        /// Raised for every action on this card or on one of its nested associated devices;
        /// DeviceRef names the device the action applies to.
        /// </summary>
        public event EventHandler<DeviceListClickEventArgs> Click;

        /// <summary>
        /// Re-raises ShowColorPicker from the control grid's adapter, passing its original sender
        /// and arguments through.
        /// </summary>
        public event EventHandler<DeviceControlClickEventArgs> ShowColorPicker;

        private readonly Android.Views.View View;

        private readonly View Border;

        /// <summary>
        /// This card's own mutated copy of the background, whose stroke is recoloured from the
        /// status image; null when the background is not a GradientDrawable, hence the
        /// null-conditional calls.
        /// </summary>
        private readonly GradientDrawable MutatedBorder;

        /// <summary>
        /// Stroke width in pixels from the device_border_width dimension, used whenever a coloured
        /// border is drawn.
        /// </summary>
        private readonly int BorderWidth;

        private readonly TextView TextName;

        private readonly TextView TextLocation;

        private readonly TextView TextStatus;

        private readonly ImageView StatusImage;

        private readonly ImageView ActionMenu;

        private readonly RelativeLayout ActionArea;

        private readonly RecyclerView ControlGrid;

        private readonly View StatusBar;

        private readonly RecyclerView StatusBarDevices;

        private readonly ImageView BatteryImage;

        private readonly ImageView CentralSceneImage;

        private readonly TextView TextBattery;

        private readonly RecyclerView ControlGridDevices;

        private readonly SimpleGridItemDecoration ControlGridItemDecoration;

        private readonly SimpleGridItemDecoration ControlGridDevicesItemDecoration;

        private readonly TooltipWindow ToolTip;

        /// <summary>
        /// Currently bound view model; null until SetDeviceViewModel receives a non-null model, and
        /// Recycle does nothing while it is null.
        /// </summary>
        private DeviceViewModel ViewModel;

        public DeviceViewHolder(View itemView) : base(itemView)
        {
            View = itemView;
            ToolTip = new TooltipWindow(View.Context);
            Border = View.FindViewById(Resource.Id.card);
            TextName = View.FindViewById<TextView>(Resource.Id.device_name);
            TextLocation = View.FindViewById<TextView>(Resource.Id.device_location);
            StatusImage = View.FindViewById<ImageView>(Resource.Id.device_status_image);
            TextStatus = View.FindViewById<TextView>(Resource.Id.device_status_text);
            ActionArea = View.FindViewById<RelativeLayout>(Resource.Id.device_action_area);
            ActionMenu = View.FindViewById<ImageView>(Resource.Id.device_action_menu);
            StatusBar = View.FindViewById(Resource.Id.device_status_card);
            BatteryImage = View.FindViewById<ImageView>(Resource.Id.device_card_battery_image);
            TextBattery = View.FindViewById<TextView>(Resource.Id.device_card_battery_text);
            CentralSceneImage = View.FindViewById<ImageView>(Resource.Id.device_card_central_scene_image);
            StatusBarDevices = View.FindViewById<RecyclerView>(Resource.Id.device_status_devices);
            ControlGridDevices = View.FindViewById<RecyclerView>(Resource.Id.device_control_device_list);
            ControlGrid = View.FindViewById<RecyclerView>(Resource.Id.device_control_grid);
            // Mutate gives this card its own drawable state, so changing the stroke does not alter
            // other views built from the same background resource.
            MutatedBorder = (Border.Background.Mutate() as GradientDrawable);
            
            BatteryImage.Click += OnBatteryDeviceClick;
            CentralSceneImage.Click += OnCentralSceneDeviceClick;
            ActionArea.Click += OnActionAreaClick;
            ActionMenu.Click += OnMenuClick;

            BorderWidth = View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.device_border_width);
            // Starts with an invisible stroke of full width until a status image supplies a
            // colour.
            MutatedBorder?.SetStroke(BorderWidth, Color.Transparent);

            ControlGridItemDecoration = new SimpleGridItemDecoration(View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.device_control_grid_item_padding));

            ControlGridDevicesItemDecoration = new SimpleGridItemDecoration(View.Context.Resources.GetDimensionPixelSize(Resource.Dimension.device_control_device_padding));

            // Decorations are added once here rather than in UpdateUi, so rebinding a recycled
            // holder does not stack further padding.
            ControlGridDevices.AddItemDecoration(ControlGridDevicesItemDecoration);

            ControlGrid.AddItemDecoration(ControlGridItemDecoration);
        }

        /// <summary>
        /// A null model is ignored and leaves the previous binding in place. Recycle should run
        /// before rebinding, because each call adds another set of image-load subscriptions. These
        /// are made before UpdateUi starts the image requests, and any exception from UpdateUi is
        /// logged rather than thrown to the adapter.
        /// </summary>
        public void SetDeviceViewModel(DeviceViewModel viewModel)
        {
            if (viewModel == null)
            {
                return;
            }

            ViewModel = viewModel;

            ViewModel.StatusImageLoad += OnStatusImageLoad;
            ViewModel.BatteryImageLoad += OnBatteryImageLoad;
            ViewModel.CentralSceneImageLoad += OnCentralSceneImageLoad;

            try
            {
                UpdateUi();
            }
            catch (Exception ex)
            {
                HsLog.Log(this, "Error while updating view holder");
                HsLog.Log(ex);
            }
        }

        /// <summary>
        /// Detaches the image-load handlers from the bound model so later loads for that model no
        /// longer reach this holder, which may by then show another device; ViewModel itself is
        /// kept.
        /// </summary>
        public void Recycle()
        {
            if (ViewModel == null)
            {
                return;
            }

            ViewModel.StatusImageLoad -= OnStatusImageLoad;
            ViewModel.BatteryImageLoad -= OnBatteryImageLoad;
            ViewModel.CentralSceneImageLoad -= OnCentralSceneImageLoad;
        }

        /// <summary>
        /// Rebuilds the whole card from ViewModel; each visibility flag both shows or hides its
        /// section and decides whether that section's adapter is created. Sections are rebuilt on
        /// every call, with new adapters replacing the previous ones.
        /// </summary>
        private void UpdateUi()
        {
            HsLog.Log(this, $"Drawing {ViewModel.DeviceRef} to screen");

            // Column count shared by the control grid, through GetControlGridSpan, and by the
            // associated-device grid.
            int controlGridItemSpanSize = View.Context.Resources.GetInteger(Resource.Integer.device_control_grid_item_span_size);

            #region Status Bar

            if (ViewModel.IsStatusBarVisible)
            {
                StatusBar.Visibility = ViewStates.Visible;

                //Battery
                if (ViewModel.IsBatteryDeviceVisible)
                {
                    // Not awaited; the battery text and visibility are set at once while the image
                    // is requested.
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
                
                //Central Scene
                if (ViewModel.IsCentralSceneDeviceVisible)
                {
                    ViewModel.GetCentralSceneImageAsync();
                    CentralSceneImage.Visibility = ViewStates.Visible;
                }
                else
                {
                    CentralSceneImage.Visibility = ViewStates.Gone;
                }

                //Status Bar
                if (ViewModel.IsStatusDeviceListVisible)
                {
                    var layoutManager = new LinearLayoutManager(View.Context, LinearLayoutManager.Horizontal, false);

                    var adapter = new AssociatedDeviceAdapter(ViewModel.StatusDevicesAdapterViewModel);

                    // The adapter events are mapped to Click with the associated device's own
                    // DeviceRef, not this card's.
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
                StatusBar.Visibility = ViewStates.Gone;
            }

            #endregion

            // Requested for every card whatever the section flags; OnStatusImageLoad also
            // recolours the border from the image.
            ViewModel.GetStatusImageAsync();
            TextName.Text = ViewModel.DeviceNameLabel;
            TextLocation.Text = ViewModel.LocationLabel;
            TextStatus.Text = ViewModel.StatusLabel;

            #region Control Grid

            if (ViewModel.IsControlGridVisible)
            {
                var layoutManager = new GridLayoutManager(View.Context,
                    ViewModel.GetControlGridSpan(controlGridItemSpanSize), GridLayoutManager.Vertical, false);

                var adapter = new DeviceControlAdapter(ViewModel.ControlsAdapterViewModel);

                // Per-item span sizes come from ControlSpanSizeLookup, which is given this
                // adapter.
                layoutManager.SetSpanSizeLookup(new ControlSpanSizeLookup(adapter));

                // The lambda looks up ShowColorPicker when the picker is requested, so subscribers
                // added after binding still receive it.
                adapter.ShowColorPicker += (sender, args) =>
                {
                    ShowColorPicker?.Invoke(sender, args);
                };

                ControlGrid.Visibility = ViewStates.Visible;
                ControlGrid.SetLayoutManager(layoutManager);
                ControlGrid.SetAdapter(adapter);
            }
            else
            {
                ControlGrid.Visibility = ViewStates.Gone;
            }

            #endregion

            #region Control Grid Devices

            if (ViewModel.IsControlDeviceGridVisible)
            {
                var layoutManager = new GridLayoutManager(View.Context, controlGridItemSpanSize, GridLayoutManager.Vertical, false);

                var devicesCount = ViewModel.GetControlDeviceCount();

                // Fewer devices than columns shrink the grid to one column per device. With a span
                // size of 4, 3 devices give 3 % 4 = 3 columns and 6 devices give 4; below the span
                // size the modulo returns the count itself.
                if (devicesCount < controlGridItemSpanSize)
                {
                    layoutManager.SpanCount = devicesCount % controlGridItemSpanSize;
                }
                else
                {
                    layoutManager.SpanCount = controlGridItemSpanSize;
                }

                ControlGridDevices.NestedScrollingEnabled = true;

                var adapter = new AssociatedDeviceAdapter(ViewModel.ControlDevicesAdapterViewModel);

                adapter.DeviceInformation += OnAssociatedDeviceInformation;
                adapter.DeviceNewWidget += OnAssociatedDeviceNewWidget;
                adapter.DeviceControls += OnAssociatedDeviceControls;

                ControlGridDevices.Visibility = ViewStates.Visible;
                ControlGridDevices.SetLayoutManager(layoutManager);
                ControlGridDevices.SetAdapter(adapter);
            }
            else
            {
                ControlGridDevices.Visibility = ViewStates.Gone;
            }

            #endregion
            
            HsLog.Log(this, $"Finished drawing {ViewModel.DeviceRef} to screen");
        }

        /// <summary>
        /// Reports an action for this card's own device, reading DeviceRef from ViewModel at click
        /// time.
        /// </summary>
        private void OnClick(EDeviceListClickActionType action)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs
            {
                DeviceRef = ViewModel.DeviceRef,
                Action = action
            });
        }

        /// <summary>
        /// The holder's single TooltipWindow is dismissed before each show, so battery and
        /// central-scene taps share it.
        /// </summary>
        private void OnBatteryDeviceClick(object sender, EventArgs args)
        {
            ToolTip.DismissTooltip();
            ToolTip.ShowTooltip(BatteryImage, ViewModel.BatteryTooltipText, ViewModel.BatteryDeviceName);
        }

        private void OnCentralSceneDeviceClick(object sender, EventArgs args)
        {
            ToolTip.DismissTooltip();
            ToolTip.ShowTooltip(CentralSceneImage, ViewModel.CentralSceneStatusText, ViewModel.CentralSceneName); 
        }

        private void OnActionAreaClick(object sender, EventArgs e)
        {
            OnClick(EDeviceListClickActionType.Information);
        }

        /// <summary>
        /// Builds a fresh PopupMenu anchored on the menu icon for each tap, so the item flags are
        /// read from the current ViewModel every time.
        /// </summary>
        private void OnMenuClick(object sender, EventArgs e)
        {
            var popupMenu = new Android.Support.V7.Widget.PopupMenu(View.Context, ActionMenu);
            popupMenu.MenuInflater.Inflate(Resource.Menu.device_card_action_menu, popupMenu.Menu);

            #region Menu Items

            // These items are only ever made visible here, never hidden; their default visibility
            // comes from the menu resource, and the location items also take titles from the view
            // model.
            if (ViewModel.IsGoToLoc1MenuItemVisible)
            {
                var item = popupMenu.Menu.FindItem(Resource.Id.actions_go_to_loc_1);
                item.SetVisible(true);
                item.SetTitle(ViewModel.MenuGoToLocation1Text);
            }

            if (ViewModel.IsGoToLoc2MenuItemVisible)
            {
                var item = popupMenu.Menu.FindItem(Resource.Id.actions_go_to_loc_2);
                item.SetVisible(true);
                item.SetTitle(ViewModel.MenuGoToLocation2Text);
            }

            if (ViewModel.IsControlsMenuItemVisible)
            {
                popupMenu.Menu.FindItem(Resource.Id.actions_quick_controls).SetVisible(true);
            }

            #endregion

            // Menu ids not listed in the switch are ignored.
            popupMenu.MenuItemClick += (o, args) =>
            {
                switch (args.Item.ItemId)
                {
                    case Resource.Id.actions_device_information:
                        OnClick(EDeviceListClickActionType.Information);
                        break;
                    case Resource.Id.actions_new_widget:
                        OnClick(EDeviceListClickActionType.NewWidget);
                        break;
                    case Resource.Id.actions_quick_controls:
                        OnClick(EDeviceListClickActionType.ShowControls);
                        break;
                    case Resource.Id.actions_music_controls:
                        OnClick(EDeviceListClickActionType.MusicControls);
                        break;
                    case Resource.Id.actions_go_to_loc_1:
                        OnClick(EDeviceListClickActionType.Location1);
                        break;
                    case Resource.Id.actions_go_to_loc_2:
                        OnClick(EDeviceListClickActionType.Location2);
                        break;
                }
            };

            popupMenu.Show();
        }

        /// <summary>
        /// The OnAssociatedDevice handlers are attached to every nested AssociatedDeviceAdapter and
        /// raise Click for the associated device rather than for this card.
        /// </summary>
        private void OnAssociatedDeviceControls(object sender, string deviceRef)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs
            {
                DeviceRef = deviceRef,
                Action = EDeviceListClickActionType.ShowControls
            });
        }

        private void OnAssociatedDeviceNewWidget(object sender, string deviceRef)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs
            {
                DeviceRef = deviceRef,
                Action = EDeviceListClickActionType.NewWidget
            });
        }

        private void OnAssociatedDeviceInformation(object sender, string deviceRef)
        {
            Click?.Invoke(this, new DeviceListClickEventArgs
            {
                DeviceRef = deviceRef,
                Action = EDeviceListClickActionType.Information
            });
        }

        /// <summary>
        /// The status image goes through the bordered SetImage overload so the card stroke takes
        /// its colour from the picture; this log names PrimaryDeviceRef, while the others use
        /// DeviceRef.
        /// </summary>
        private void OnStatusImageLoad(object sender, EventArgs args)
        {
            HsLog.Log(this, $"Setting status image for {ViewModel.PrimaryDeviceRef}");
            
            SetImage(ViewModel.StatusImage, StatusImage, MutatedBorder);
        }

        

        private void OnBatteryImageLoad(object sender, EventArgs args)
        {
            HsLog.Log(this, $"Setting battery image for {ViewModel.DeviceRef}");

            SetImage(ViewModel.BatteryImage, BatteryImage);
        }

        private void OnCentralSceneImageLoad(object sender, EventArgs args)
        {
            HsLog.Log(this, $"Setting central scene image for {ViewModel.DeviceRef}");

            SetImage(ViewModel.CentralSceneImage, CentralSceneImage);
        }

        /// <summary>
        /// Null or empty bytes show the blank drawable. Otherwise the bounds are decoded first, a
        /// power-of-two sample size is chosen to bring the image near 64 pixels, and the full
        /// decode runs in a continuation that is not tied to the UI thread, so the result is
        /// applied through Post.
        /// </summary>
        private void SetImage(byte[] imageBytes, ImageView view)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                HsLog.Log(this, "Setting image to blank");
                View?.Post(() => { view.SetImageResource(Resource.Drawable.blank); });

                return;
            }

            // InJustDecodeBounds makes the first decode read only the size into OutHeight and
            // OutWidth, without allocating pixels.
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};

            BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)
                .ContinueWith(t =>
                {
                    var imageScale = 1;

                    // Doubles the scale while both halved sides still reach 64 after division. For
                    // a 300 by 200 image the halves are 150 and 100: scale 1 passes, scale 2 gives
                    // 75 and 50 and stops, so it decodes at 150 by 100. Images with both sides at
                    // most 64 keep scale 1.
                    if (options.OutHeight > 64 || options.OutWidth > 64)
                    {
                        var halfHeight = options.OutHeight / 2;
                        var halfWidth = options.OutWidth / 2;

                        while (halfHeight / imageScale >= 64 && halfWidth / imageScale >= 64)
                        {
                            imageScale *= 2;
                        }
                    }

                    options.InSampleSize = imageScale;
                    // The same options object is reused, so the full decode applies the chosen
                    // sample size.
                    options.InJustDecodeBounds = false;

                    var image = new BitmapDrawable(View.Context.Resources,
                        BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

                    HsLog.Log(this, $"Setting image on device {ViewModel.DeviceRef}");

                    View?.Post(() => { view.SetImageDrawable(image); });
                });
        }

        /// <summary>
        /// Same decode path as the two-argument overload, but also derives the card border colour
        /// from the decoded bitmap; the blank case sets the stroke width to 0 so no border shows.
        /// </summary>
        private void SetImage(byte[] imageBytes, ImageView view, GradientDrawable border)
        {
            if (imageBytes == null || imageBytes.Length == 0)
            {
                HsLog.Log(this, "Setting image to blank");
                View?.Post(() =>
                {
                    view.SetImageResource(Resource.Drawable.blank);
                    border?.SetStroke(0, Color.Transparent);
                });

                return;
            }

            var options = new BitmapFactory.Options {InJustDecodeBounds = true};

            BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)
                .ContinueWith(t =>
                {
                    var imageScale = 1;

                    if (options.OutHeight > 64 || options.OutWidth > 64)
                    {
                        var halfHeight = options.OutHeight / 2;
                        var halfWidth = options.OutWidth / 2;

                        while (halfHeight / imageScale >= 64 && halfWidth / imageScale >= 64)
                        {
                            imageScale *= 2;
                        }
                    }

                    options.InSampleSize = imageScale;
                    options.InJustDecodeBounds = false;

                    var image = new BitmapDrawable(View.Context.Resources,
                        BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

                    // Generate runs the palette analysis synchronously, in the same continuation
                    // as the decode rather than on the UI thread.
                    var bitmapPalette = Android.Support.V7.Graphics.Palette.From(image.Bitmap).Generate();

                    // Falls back through vibrant, dark vibrant, muted and light vibrant swatches;
                    // each getter returns Transparent when its swatch is missing, and if all four
                    // are missing the stroke is drawn transparent at full width.
                    var borderColor = new Color(bitmapPalette.GetVibrantColor(Color.Transparent));

                    if (borderColor == Color.Transparent)
                    {
                        borderColor = new Color(bitmapPalette.GetDarkVibrantColor(Color.Transparent));
                    }

                    if (borderColor == Color.Transparent)
                    {
                        borderColor = new Color(bitmapPalette.GetMutedColor(Color.Transparent));
                    }

                    if (borderColor == Color.Transparent)
                    {
                        borderColor = new Color(bitmapPalette.GetLightVibrantColor(Color.Transparent));
                    }
                    
                    HsLog.Log(this, $"Setting image on device {ViewModel.DeviceRef}");

                    View?.Post(() =>
                    {
                        view.SetImageDrawable(image);
                        // Image and border are set in one posted action so they update together.
                        border?.SetStroke(BorderWidth, borderColor);
                    });
                });
        }
    }
}
