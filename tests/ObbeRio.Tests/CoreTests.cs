/*
 * Unit tests for the model's device classification, control-grid layout and system connection
 * rules, built on hand-made HsDevice and HsmSystem objects. The Device helper gives every device
 * Ref "1". The grid test reaches its device through the shared BravoBexDataStore singleton.
 */
using System.Collections.Generic;
using System.Linq;
using ObbeRio.Model;
using ObbeRio.Model.ControlTypes;
using ObbeRio.Model.Data;
using ObbeRio.Model.Devices;
using ObbeRio.Model.Systems;
using ObbeRio.ViewModel.Controls;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// xUnit runs test classes in one named collection one at a time, so replacing
    /// BravoBexDataStore.Instance.DeviceMap here cannot overlap other DataStore tests.
    /// </summary>
    [Collection("DataStore")]
    public class CoreTests
    {
        /// <summary>
        /// Each listed control gets a ControlValue 100 above the previous one, so two controls hold
        /// 0 and 100, against a device Value of 0.
        /// </summary>
        private static HsDevice Device(EDeviceRelationship relationship, int deviceApi = 0, int deviceType = 0, params EControlType[] controls)
        {
            var device = new HsDevice { Ref = "1", Relationship = relationship, Value = 0 };
            device.DeviceType = new BravoBexDeviceType { Device_API = deviceApi, Device_Type = deviceType };
            double value = 0;
            foreach (var control in controls)
            {
                device.ControlPairs.Add(new ControlPair { ControlType = control, ControlValue = value });
                value += 100;
            }
            return device;
        }

        [Fact]
        public void DeviceRulesClassifyRootChildAndStandaloneDevices()
        {
            var root = Device(EDeviceRelationship.ParentRoot);
            var child = Device(EDeviceRelationship.Child);
            child.AssociatedDevices = new[] { "7" };
            // One Button pair is expected to make this a control device, while the root, with no
            // pairs, is expected to be a status device.
            var standalone = Device(EDeviceRelationship.Standalone, controls: EControlType.Button);

            Assert.True(root.IsRootDevice && root.IsTopLevelDevice && !root.IsStandaloneDevice);
            Assert.True(child.IsChildDevice && !child.IsTopLevelDevice && child.ParentDeviceRef == "7");
            Assert.True(standalone.IsStandaloneDevice && standalone.IsTopLevelDevice);
            Assert.True(standalone.IsControlDevice && !standalone.IsStatusDevice);
            Assert.True(root.IsStatusDevice && !root.IsControlDevice);
        }

        [Fact]
        public void DeviceRulesFindBatteriesThermostatsAndToggles()
        {
            Assert.True(Device(EDeviceRelationship.Child, deviceType: (int)BravoBexDeviceType.RootDeviceType.Battery).IsBatteryDevice);
            Assert.False(Device(EDeviceRelationship.Child).IsBatteryDevice);
            // The same Device_API value is expected to mark a thermostat on a root device but not
            // on a child.
            Assert.True(Device(EDeviceRelationship.ParentRoot, deviceApi: 0x10).IsThermostat);
            Assert.False(Device(EDeviceRelationship.Child, deviceApi: 0x10).IsThermostat);

            var toggle = Device(EDeviceRelationship.Standalone, controls: new[] { EControlType.Button, EControlType.Button });
            Assert.True(toggle.IsToggleSwitch);
            // The pairs hold 0 and 100. At Value 0 the opposite is 100, and after Value becomes
            // 100 it is 0.
            Assert.Equal(100, toggle.GetOppositeToggleControlValue());
            toggle.Value = 100;
            Assert.Equal(0, toggle.GetOppositeToggleControlValue());
            Assert.False(Device(EDeviceRelationship.Standalone, controls: new[] { EControlType.Button, EControlType.ValuesRangeSlider }).IsToggleSwitch);
        }

        [Fact]
        public void ControlGridListsADescendingRangeAndPlacesEachControl()
        {
            var device = Device(EDeviceRelationship.Standalone);
            // The range runs from 3 down to 1, and the list is expected to keep that order: 3, 2,
            // 1.
            device.ControlPairs.Add(new ControlPair { Ref = "1", ControlType = EControlType.ValuesRange, ControlLocRow = 1, ControlLocColumn = 1, ControlLocColumnSpan = 3, Range = new ControlRange { RangeStart = 3, RangeEnd = 1 } });
            device.ControlPairs.Add(new ControlPair { Ref = "1", Label = "Low", ControlType = EControlType.Values, ControlValue = 1, ControlLocRow = 2, ControlLocColumn = 2 });
            device.ControlPairs.Add(new ControlPair { Ref = "1", Label = "High", ControlType = EControlType.Values, ControlValue = 2, ControlLocRow = 2, ControlLocColumn = 2 });
            // The grid view model is given only the ref "1", so the device must sit in the shared
            // map under that key first.
            BravoBexDataStore.Instance.DeviceMap = new Dictionary<string, HsDevice> { { "1", device } };

            var grid = new ControlDataAdapterViewModel("1");
            Assert.Equal(new[] { 3d, 2d, 1d }, ((ListControlViewModel)grid.Controls[0]).ControlItems.Select(item => item.Value));
            var values = (ListControlViewModel)grid.Controls[1];
            Assert.Equal((2, 2), (values.ControlLocRow, values.ControlLocColumn));
            // the first control's three columns count
            Assert.Equal(3, grid.ColumnCount);
        }

        [Fact]
        public void SystemConnectionTypeFollowsTheUrlAndLan()
        {
            var system = new HsmSystem("1") { LocalIp = "10.0.0.2", WanIp = "1.2.3.4", DetectedWanIp = "1.2.3.4" };
            Assert.False(system.IsConnectionLocal || system.IsConnectedDirectly);

            system.UseLocalIp();
            Assert.True(system.IsConnectionLocal);
            Assert.False(system.IsConnectedDirectly);

            // After UseLocalIp, emptying WanIp is expected to switch the state from local to a
            // direct connection.
            system.WanIp = "";
            Assert.True(system.IsConnectedDirectly);
            Assert.False(system.IsConnectionLocal);

            // UseMyHs is expected to clear both flags, even with WanIp still empty.
            system.UseMyHs();
            Assert.False(system.IsConnectionLocal || system.IsConnectedDirectly);
        }
    }
}
