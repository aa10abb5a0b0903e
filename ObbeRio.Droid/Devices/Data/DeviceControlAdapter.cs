/*
 * A RecyclerView adapter for one device's controls. Each control's ControlType is mapped to a
 * layout resource, which also serves as the view type. The matching holder is created from that
 * layout and bound to the control's view model. The adapter also reports each control's column
 * span and forwards color picker requests from color picker holders.
 */
using System;

using Android.Views;
using Android.Support.V7.Widget;
using ObbeRio.Droid.Devices.Views;
using ObbeRio.Model;
using ObbeRio.Model.EventArguments;
using ObbeRio.ViewModel.Controls;
using Java.Lang;

namespace ObbeRio.Droid.Devices.Data
{
    public class DeviceControlAdapter : Android.Support.V7.Widget.RecyclerView.Adapter
    {
        private ControlDataAdapterViewModel ViewModel;
        /// <summary>
        /// The count is 0 when no view model is set, so RecyclerView then asks for no positions.
        /// The other methods index Controls without a null check.
        /// </summary>
        public override int ItemCount => ViewModel?.Controls.Count ?? 0;

        public event EventHandler<DeviceControlClickEventArgs> ShowColorPicker;
        
        public DeviceControlAdapter(ControlDataAdapterViewModel viewModel) : base()
        {
            ViewModel = viewModel;
        }

        /// <summary>
        /// Several types share a layout; for example Values, SingleTextFromList, RadioOption and
        /// ValuesRange all use the list layout. Empty and any unlisted type fall back to the unused
        /// layout.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var item = ViewModel.Controls[position];
            switch (item.ControlType)
            {
                case EControlType.Empty:
                    return Resource.Layout.HsCtrlUnused;
                case EControlType.NotSpecified:
                    return Resource.Layout.HsCtrlStatus;
                case EControlType.Values:
                case EControlType.SingleTextFromList:
                case EControlType.RadioOption:
                case EControlType.ValuesRange:
                    return Resource.Layout.HsCtrlList;
                case EControlType.ValuesRangeSlider:
                    return Resource.Layout.HsCtrlSlider;
                case EControlType.Button:
                case EControlType.ButtonScript:
                    return Resource.Layout.HsCtrlButton;
                case EControlType.ColorPicker:
                    return Resource.Layout.HsCtrlColorPicker;
                case EControlType.TextBoxNumber:
                case EControlType.TextBoxString:
                    return Resource.Layout.HsCtrlInput;
                default:
                    return Resource.Layout.HsCtrlUnused;
            }
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);
            // attachToRoot is false because RecyclerView adds the item view to the parent itself.
            var itemView = inflater.Inflate(viewType, parent, false);
            switch (viewType)
            {
                case Resource.Layout.HsCtrlUnused:
                    return new UnusedControlViewHolder(itemView);
                case Resource.Layout.HsCtrlButton:
                    return new ButtonControlViewHolder(itemView);
                case Resource.Layout.HsCtrlList:
                    return new ListControlViewHolder(itemView);
                case Resource.Layout.HsCtrlSlider:
                    return new SliderControlViewHolder(itemView);
                case Resource.Layout.HsCtrlInput:
                    return new InputControlViewHolder(itemView);
                case Resource.Layout.HsCtrlColorPicker:
                    // Only the color picker holder gets a subscription, and its requests are
                    // forwarded through ShowColorPicker.
                    var colorPickerViewHolder = new ColorPickerControlViewHolder(itemView);
                    colorPickerViewHolder.ShowColorPicker += OnShowColorPicker;
                    return colorPickerViewHolder;
                default:
                    return new UnusedControlViewHolder(itemView);
            }
        }
        
        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            var viewModel = ViewModel.Controls[position];

            // Patterns are tested from top to bottom, so the three specific holder types are
            // matched before the general ControlViewHolder case. A holder that matches none of the
            // cases is left unbound.
            switch (holder)
            {
                case ButtonControlViewHolder buttonViewHolder:
                    buttonViewHolder.SetViewModel(viewModel);
                    break;
                case SliderControlViewHolder sliderViewHolder:
                    sliderViewHolder.SetViewModel(viewModel);
                    break;
                case ListControlViewHolder listViewHolder:
                    listViewHolder.SetViewModel(viewModel);
                    break;
                case ControlViewHolder controlViewHolder:
                    controlViewHolder.SetViewModel(viewModel);
                    break;
            }
        }

        /// <summary>
        /// Returns the number of grid columns that the control at this position declares in
        /// ControlLocColumnSpan.
        /// </summary>
        public int GetControlColumnSpanByPosition(int position)
        {
            return ViewModel.Controls[position].ControlLocColumnSpan;
        }
        
        private void OnShowColorPicker(object sender, DeviceControlClickEventArgs args)
        {
            // The holder is forwarded as the sender, not the adapter.
            ShowColorPicker?.Invoke(sender, args);
        }
    }
}
