using Android.Support.V7.Widget;

namespace ObbeRio.Droid.Devices.Data
{
    /// <summary>
    /// Gives each control in a control grid the number of columns its control pair asks for.
    /// </summary>
    public class ControlSpanSizeLookup : GridLayoutManager.SpanSizeLookup
    {
        private readonly DeviceControlAdapter Adapter;

        public ControlSpanSizeLookup(DeviceControlAdapter adapter)
        {
            Adapter = adapter;
        }

        /// <summary>
        /// Called during layout; GridLayoutManager rejects a span larger than its span count.
        /// </summary>
        public override int GetSpanSize(int position)
        {
            return Adapter.GetControlColumnSpanByPosition(position);
        }
    }
}
