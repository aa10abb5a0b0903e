using System.Collections.Generic;
using System.Linq;
using ObbeRio.Model.Data;

namespace ObbeRio.ViewModel.Controls
{
    /// <summary>
    /// The mode or fan mode buttons of a thermostat: one button per control pair, the current value selected
    /// </summary>
    public class ThermostatControlDataAdapterViewModel
    {
        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
        public List<ControlViewModel> Controls { get; private set; }

        public ThermostatControlDataAdapterViewModel(string deviceRef)
        {
            var device = DataStore.DeviceMap[deviceRef];
            // Buttons are ordered by row, then by column. The button whose control value equals
            // the device's current value starts selected. deviceRef must be present in DeviceMap.
            Controls = device.ControlPairs
                .OrderBy(c => c.ControlLocRow)
                .ThenBy(c => c.ControlLocColumn)
                .Select(c => (ControlViewModel)new ButtonControlViewModel(c, c.ControlValue == device.Value))
                .ToList();
        }
    }
}
