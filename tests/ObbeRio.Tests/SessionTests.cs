using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Systems;
using ObbeRio.Model.Users;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// The core's connection and session start against the stand-in server, with the app's FileHelper
    /// </summary>
    [Collection("DataStore")]
    public class SessionTests
    {
        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;
        private static HsUser User => new HsUser(TestHome.Username, TestHome.Password);

        public SessionTests()
        {
            // as SplashActivity does on a phone: the app's assembly, holding FileHelper's [assembly: Dependency], is registered
            Xamarin.Forms.Forms.Init(typeof(ObbeRio.Droid.HsMobileApp).Assembly.CreateInstance("ObbeRio.Droid.Data.FileHelper"), null);
        }

        [Fact]
        public async Task ConnectingByLicenseOrDirectlySetsTheActiveSystem()
        {
            var byLicense = new HsmSystem(TestHome.OnlineLicense);
            byLicense.UseMyHs();
            await DataStore.ConnectToSystemAsync(byLicense, User);
            Assert.Same(byLicense, DataStore.ActiveSystem);
            Assert.Equal("3.0.0.548", DataStore.ActiveSystem.SystemVersion);

            var direct = new HsmSystem();
            await direct.SetConnectionUrl(TestHome.HostAndPort);
            await DataStore.ConnectToSystemAsync(direct, User);
            Assert.True(DataStore.ActiveSystem.IsConnectedDirectly);
            Assert.Equal(TestHome.OnlineLicense, DataStore.ActiveSystem.License);
            Assert.Equal("Room", DataStore.ActiveSystem.Location1Label);
            Assert.Equal("Floor", DataStore.ActiveSystem.GetFirstLocationLabel());
            DataStore.EndActiveSession();
        }

        [Fact]
        public async Task NewSessionLoadsDevicesAndWritesTheCacheFiles()
        {
            var system = new HsmSystem(TestHome.OnlineLicense);
            system.UseMyHs();
            await DataStore.ConnectToSystemAsync(system, User);

            await DataStore.StartNewSessionAsync();

            Assert.Equal("Ceiling Light", DataStore.DeviceMap["101"].Name);
            Assert.True(DataStore.DeviceMap["101"].IsToggleSwitch);
            var folder = Path.Combine(TestHome.Documents, TestHome.OnlineLicense);
            Assert.True(File.Exists(Path.Combine(folder, "system.json")));
            Assert.True(File.Exists(Path.Combine(folder, "widgets.json")));
            // the status images are written in the background
            for (var wait = 0; wait < 50 && Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories).Length == 0; wait++)
            {
                await Task.Delay(100);
            }
            Assert.NotEmpty(Directory.GetFiles(folder, "*.png", SearchOption.AllDirectories));
            DataStore.EndActiveSession();
        }
    }
}
