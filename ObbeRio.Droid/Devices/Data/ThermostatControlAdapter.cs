/*
 * A RecyclerView adapter for a thermostat's controls. Values and Button controls get the button
 * layout and a ButtonControlViewHolder. Every other type gets the unused layout and a holder that
 * is created but never bound. As in the other adapters, the layout resource id is used as the view
 * type.
 */
using Android.Support.V7.Widget;
using Android.Views;
using ObbeRio.Droid.Devices.Views;
using ObbeRio.Model;
using ObbeRio.ViewModel.Controls;

namespace ObbeRio.Droid.Devices.Data
{
    public class ThermostatControlAdapter : RecyclerView.Adapter
    {
        private ThermostatControlDataAdapterViewModel ViewModel;

        /// <summary>
        /// Without a view model the count is 0, so RecyclerView never calls the indexing methods.
        /// </summary>
        public override int ItemCount => ViewModel?.Controls.Count ?? 0;
        
        public ThermostatControlAdapter(ThermostatControlDataAdapterViewModel viewModel) : base()
        {
            ViewModel = viewModel;
        }
        
        public override int GetItemViewType(int position)
        {
            var item = ViewModel.Controls[position];
            switch (item.ControlType)
            {
                // Values controls are shown as buttons here, while DeviceControlAdapter shows them
                // with the list layout.
                case EControlType.Values:
                case EControlType.Button:
                    return Resource.Layout.HsCtrlButton;
                default:
                    return Resource.Layout.HsCtrlUnused;
            }
        }

        public override Android.Support.V7.Widget.RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var inflater = LayoutInflater.FromContext(parent.Context);
            var itemView = inflater.Inflate(viewType, parent, false);
            switch (viewType)
            {
                case Resource.Layout.HsCtrlButton:
                    return new ButtonControlViewHolder(itemView);
                default:
                    return new UnusedControlViewHolder(itemView);
            }
        }
        
        public override void OnBindViewHolder(Android.Support.V7.Widget.RecyclerView.ViewHolder holder, int position)
        {
            // Only button holders are bound; holders for the unused layout keep their inflated
            // layout as it is.
            if (holder is ButtonControlViewHolder buttonViewHolder)
            {
                buttonViewHolder.SetViewModel(ViewModel.Controls[position]);
            }
        }
    }
}
