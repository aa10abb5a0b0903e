using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Exceptions;
using ObbeRio.Model.Systems;
using ObbeRio.Model.Users;
using ObbeRio.ViewModel;
using Xunit;

namespace ObbeRio.Tests
{
    /// <summary>
    /// The core's own API client and login view model against the stand-in server
    /// </summary>
    [Collection("DataStore")]
    public class ServerTests
    {
        private static HsUser User => new HsUser(TestHome.Username, TestHome.Password);

        private static async Task<T> WaitFor<T>(TaskCompletionSource<T> source)
        {
            var finished = await Task.WhenAny(source.Task, Task.Delay(TimeSpan.FromSeconds(20)));
            Assert.True(finished == source.Task, "timed out");
            return source.Task.Result;
        }

        [Fact]
        public async Task MyHsLoginAsksToSelectOneOfBothSystems()
        {
            using (var login = new LoginViewModel())
            {
                var selection = new TaskCompletionSource<SystemList>();
                login.SystemSelectionNeeded += (sender, list) => selection.TrySetResult(list);

                await login.LoginAsync(TestHome.Username, TestHome.Password, false);

                var systems = await WaitFor(selection);
                Assert.Equal(new[] { TestHome.OnlineLicense, TestHome.OfflineLicense }, systems.Systems.Select(s => s.License));
            }
        }

        [Fact]
        public async Task WrongPasswordRaisesInvalidCredentialsAndMarksBothFields()
        {
            using (var login = new LoginViewModel())
            {
                var error = new TaskCompletionSource<Exception>();
                login.Error += (sender, e) => error.TrySetResult(e);

                await login.LoginAsync(TestHome.Username, "wrong", false);

                Assert.IsType<System.Security.Authentication.InvalidCredentialException>(await WaitFor(error));
                Assert.NotNull(login.UsernameError);
                Assert.NotNull(login.PasswordError);
            }
        }

        [Fact]
        public async Task OfflineSystemErrorReachesTheLoginScreen()
        {
            using (var login = new LoginViewModel())
            {
                var selection = new TaskCompletionSource<SystemList>();
                var error = new TaskCompletionSource<Exception>();
                login.SystemSelectionNeeded += (sender, list) => selection.TrySetResult(list);
                login.Error += (sender, e) => error.TrySetResult(e);
                await login.LoginAsync(TestHome.Username, TestHome.Password, false);
                var offline = (await WaitFor(selection)).Systems.Single(s => s.License == TestHome.OfflineLicense);

                await login.ConnectToSystemByLicense(new HsmSystem(offline));

                Assert.IsType<SystemOfflineException>(await WaitFor(error));
                Assert.Null(BravoBexDataStore.Instance.ActiveSystem);
            }
        }

        [Fact]
        public async Task ControllingADeviceChangesItsStatusAndIsReportedAsChanged()
        {
            var system = new HsmSystem(TestHome.OnlineLicense);
            system.UseMyHs();
            await BravoBexApi.GetDevicesChangedSinceAsync("test-session", system, User);

            var device = await BravoBexApi.ControlDeviceByValueAsync("102", 100, system, User);

            Assert.Equal(100, device.Value);
            var status = await BravoBexApi.GetDevicesByRefsAsync(new[] { "102" }, system, User);
            Assert.Equal("On", status.Devices.Single().Status);
            Assert.Contains("102", await BravoBexApi.GetDevicesChangedSinceAsync("test-session", system, User));
            Assert.Empty(await BravoBexApi.GetDevicesChangedSinceAsync("test-session", system, User));
        }
    }
}
