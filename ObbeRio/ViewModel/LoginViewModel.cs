/*
 * Drives the login screen: it validates credentials, then either asks the shared data store for
 * the user's systems or connects straight to a hostname or IP, and it reports each outcome through
 * events. StartPage picks the path on entry: reuse the store's session user, wait for manual
 * input, or log in automatically from saved settings. Connection work runs inside Task.Run, so
 * events raised there may arrive off the UI thread. While the store loads a system, its stage
 * events become text plus step and overall progress pairs. On success, the remember-me choice
 * decides whether credentials and connection settings are saved or cleared.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Exceptions;
using ObbeRio.Model.Systems;
using ObbeRio.Model.Users;
using ObbeRio.Util;
using Xamarin.Forms;
using ObbeRio.Model.EventArguments;

namespace ObbeRio.ViewModel
{
    public class LoginViewModel : IDisposable
    {
        /// <summary>
        /// Each login or connect attempt clears these messages at its start, and they are set only
        /// for the field that failed.
        /// </summary>
        public string UsernameError { get; private set; }
        public string PasswordError { get; private set; }
        public string HostnameOrIpError { get; private set; }
        public bool IsBusy { get; private set; }
        
        /// <summary>
        /// ConnectToSystemByLicense uses these credentials, and they are set to null when fetching
        /// systems fails or is cancelled.
        /// </summary>
        private HsUser User { get; set; }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;


        /// <summary>
        /// These start from saved settings, so a remembered login can proceed without user input.
        /// </summary>
        public string DefaultSystem { get; private set; } = Settings.DefaultSystemLicense;
        public string Username { get; private set; } = Settings.Username;
        public string HostnameOrIp { get; private set; } = Settings.HostnameOrIp;
        public bool RememberMe { get; private set; } = Settings.AutoLogin;
        public bool Https { get; private set; }  = Settings.Https;

        public string LoadText { get; private set; } = "";
        /// <summary>
        /// Each array is a two-element [done, total] pair, and null means the current stage has no
        /// count.
        /// </summary>
        public int[] StepProgress { get; private set; } = new int[2];
        public int[] OverallProgress { get; private set; } = new int[2];

        private string Password { get; set; } = Settings.Password;
        /// <summary>
        /// The source is replaced at the start of each fetch or connect, so CancelTask cancels only
        /// the latest operation.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();

        public event EventHandler<string> LoggingIn;
        public event EventHandler<Exception> Error;
        public event EventHandler LoginRequired;
        public event EventHandler<SystemList> SystemSelectionNeeded;
        public event EventHandler<string> ConnectingToSystem;
        public event EventHandler StartMainPage;
        public event EventHandler<LoginProgressEventArgs> ProgressUpdate;

        /// <summary>
        /// The data store is a singleton, so these subscriptions keep this view model attached
        /// until Dispose removes them.
        /// </summary>
        public LoginViewModel()
        {
            DataStore.DashboardLoad += OnDashboardLoad;
            DataStore.WidgetLoad += OnWidgetLoad;
            DataStore.DeviceLoad += OnDeviceLoad;
            DataStore.ImageLoad += OnImageLoad;
        }

        public void Dispose()
        {
            DataStore.DashboardLoad -= OnDashboardLoad;
            DataStore.WidgetLoad -= OnWidgetLoad;
            DataStore.DeviceLoad -= OnDeviceLoad;
            DataStore.ImageLoad -= OnImageLoad;
        }

        public void StartPage()
        {
            HsLog.Log(this, "Checking if user is already logged in");
            // A user the store already holds is reused and its systems are fetched again; this
            // call is not awaited.
            if (DataStore.UserData != null)
            {
                HsLog.Log(this, "User already logged in");
                User = DataStore.UserData;
                Username = User.Username;
                Password = User.Password;
                GetAvailableSystemsAsync(User);
            }
            else
            {
                HsLog.Log(this, "User isn't logged in");
                // Automatic login needs remember-me set and a session that has not been ended.
                if (!RememberMe || DataStore.IsSessionEnded)
                {
                    HsLog.Log(this, "Waiting for user");
                    LoginRequired?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    HsLog.Log(this, "Automatically logging in");
                    User = new HsUser(Username, Password);

                    // A saved hostname or IP makes the login connect to that address instead of
                    // using the system list.
                    if (!string.IsNullOrWhiteSpace(HostnameOrIp))
                    {
                        HsLog.Log(this, "Hostname or Ip is specified");
                        HsLog.Log(this, "Connecting to " + HostnameOrIp);
                        ConnectToHostnameOrIp(HostnameOrIp, Username, Password, RememberMe, Https);
                    }
                    else
                    {
                        GetAvailableSystemsAsync(User);
                    }
                }
            }
        }

        public async Task LoginAsync(string username, string password, bool rememberMe)
        {
            // Clearing the saved address makes a later automatic login in StartPage take the
            // system-list path instead of a direct connection.
            Settings.HostnameOrIp = "";
            HostnameOrIp = "";
            UsernameError = null;
            PasswordError = null;
            HostnameOrIpError = null;

            // Only the first failing field is reported, so the username error wins when both
            // fields are blank.
            if (string.IsNullOrWhiteSpace(username))
            {
                UsernameError = "Invalid username";
                OnError(new HsmException("Please specify a valid username"));
            }
            else if (string.IsNullOrWhiteSpace(password))
            {
                PasswordError = "Invalid password";
                OnError(new HsmException("Please enter the password for this username"));
            }
            else
            {
                Username = username.Trim();
                Password = password;
                RememberMe = rememberMe;

                Settings.HostnameOrIp = "";

                // Only the in-memory value is cleared, so this login picks a system by count
                // instead of using the saved default, and the saved setting is kept.
                DefaultSystem = "";

                User = new HsUser(username, password);

                await GetAvailableSystemsAsync(new HsUser(username, password));
            }
        }

        /// <summary>
        /// The token only decides whether the task starts. Otherwise cancellation is noticed by
        /// checking _tokenSource after GetSystemsAsync returns, so the fetch itself runs to
        /// completion.
        /// </summary>
        private async Task GetAvailableSystemsAsync(HsUser user)
        {
            // Resets progress and raises LoggingIn before the fetch begins.
            OnLogin(user.Username);
            _tokenSource = new CancellationTokenSource();
            CancellationToken token = _tokenSource.Token;

            await Task.Run(async () =>
            {
                try
                {
                    IsBusy = true;
                    SystemList list = await DataStore.GetSystemsAsync(user);
                    IsBusy = false;
                    if (!_tokenSource.IsCancellationRequested)
                    {
                        // With no session user and a default license set, that system is connected
                        // if it is in the list, and otherwise the user must choose. In all other
                        // cases exactly one system connects automatically, while zero, several or
                        // a null list need a choice.
                        if (DataStore.UserData == null && !string.IsNullOrWhiteSpace(DefaultSystem))
                        {
                            BravoBexSystem defaultSystem = list.Systems.Find(system => system.License == DefaultSystem);
                            if (defaultSystem != null)
                            {
                                ConnectToSystemByLicense(new HsmSystem(defaultSystem));
                            }
                            else
                            {
                                OnSystemSelectionNeeded(list);
                            }
                        }
                        else if (list.Systems?.Count == 1)
                        {
                            ConnectToSystemByLicense(new HsmSystem(list.Systems.First()));
                        }
                        else
                        {
                            OnSystemSelectionNeeded(list);
                        }
                    }
                    else
                    {
                        User = null;
                        OnError(new ActionCanceledException("Login cancelled"));
                    }
                }
                catch (System.Security.Authentication.InvalidCredentialException e)
                {
                    IsBusy = false;
                    // Bad credentials mark both fields, since the exception does not say which one
                    // was wrong.
                    UsernameError = "Invalid username or password";
                    PasswordError = "Invalid username or password";
                    User = null;
                    HsLog.Log(this, e.Source);
                    HsLog.Log(this, e.Message);
                    OnError(e);
                }
                catch (Exception e)
                {
                    IsBusy = false;
                    User = null;
                    HsLog.Log(this, "Error while getting systems");
                    HsLog.Log(this, e.Source);
                    HsLog.Log(this, e.Message);
                    OnError(e);
                }
            }, token);
        }

        /// <summary>
        /// Connects to the system with the stored User and opens the main page unless cancellation
        /// was requested in the meantime. A missing system, license or User raises Error without
        /// connecting.
        /// </summary>
        public async Task ConnectToSystemByLicense(HsmSystem system)
        {
            system?.UseMyHs();
            UsernameError = null;
            PasswordError = null;
            HostnameOrIpError = null;

            if (system?.License == null)
            {
                OnError(new HsmException("No system license specified"));
            }
            else if (User == null)
            {
                OnError(new HsmException("No user credentials.  Please try again."));
            }
            else
            {
                OnConnectingToSystem(system.License);

                _tokenSource = new CancellationTokenSource();
                CancellationToken token = _tokenSource.Token;

                IsBusy = true;
                await Task.Run(async () =>
                {
                    try
                    {
                        await DataStore.ConnectToSystemAsync(system, User);
                        IsBusy = false;
                        // Cancellation is checked only after the connect call returns, so a
                        // cancelled connect still completes in the store.
                        if (!_tokenSource.IsCancellationRequested)
                        {
                            await OnStartMainPage();
                        }
                        else
                        {
                            OnError(new OperationCanceledException("System connect cancelled"));
                        }
                    }
                    catch (System.Security.Authentication.InvalidCredentialException e)
                    {
                        IsBusy = false;
                        UsernameError = "Invalid username or password";
                        PasswordError = "Invalid username or password";
                        HsLog.Log(this, e.Source);
                        HsLog.Log(this, e.Message);
                        OnError(e);
                    }
                    catch (Exception e)
                    {
                        IsBusy = false;
                        HsLog.Log(this, e.Source);
                        HsLog.Log(this, e.Message);
                        // A failed connect clears the in-memory default, so the next system fetch
                        // offers a choice instead of retrying this system automatically.
                        DefaultSystem = "";
                        OnError(e);
                    }
                }, token);
            }
        }

        /// <summary>
        /// Connects straight to an address, bypassing the system list. The fields are stored before
        /// connecting so that OnStartMainPage can save them.
        /// </summary>
        public async Task ConnectToHostnameOrIp(string hostnameOrIp, string username, string password, bool rememberMe, bool https)
        {
            UsernameError = null;
            PasswordError = null;
            HostnameOrIpError = null;

            if (string.IsNullOrWhiteSpace(hostnameOrIp))
            {
                HostnameOrIpError = "Invalid hostname or IP";
                OnError(new HsmException("Please specify a valid hostname or IP address"));
            }
            else
            {
                OnConnectingToSystem(hostnameOrIp);

                Username = username;
                Password = password;
                RememberMe = rememberMe;
                HostnameOrIp = hostnameOrIp;
                Https = https;

                _tokenSource = new CancellationTokenSource();
                CancellationToken token = _tokenSource.Token;

                await Task.Run(async () =>
                {
                    try
                    {
                        IsBusy = true;

                        HsmSystem system = new HsmSystem();
                        // The connection URL is built from the address and the https flag before
                        // the store connects.
                        await system.SetConnectionUrl(hostnameOrIp, https);
                        await DataStore.ConnectToSystemAsync(system, new HsUser(username, password));
                        IsBusy = false;
                        if (!_tokenSource.IsCancellationRequested)
                        {
                            // User is set only after a connection that was not cancelled.
                            User = new HsUser(username, password);
                            await OnStartMainPage();
                        }
                        else
                        {
                            OnError(new OperationCanceledException("System connect cancelled"));
                        }
                    }
                    catch (System.Security.Authentication.InvalidCredentialException e)
                    {
                        IsBusy = false;
                        UsernameError = "Invalid username or password";
                        PasswordError = "Invalid username or password";
                        HsLog.Log(this, e.Source);
                        HsLog.Log(this, e.Message);
                        OnError(e);
                    }
                    catch (Exception e)
                    {
                        IsBusy = false;
                        HsLog.Log(this, e.Source);
                        HsLog.Log(this, e.Message);
                        OnError(e);
                    }
                }, token);
            }
        }

        /// <summary>
        /// Raises Error at once. An operation still running also reports its own cancellation when
        /// its awaited call returns, so handlers may see two errors.
        /// </summary>
        public void CancelTask()
        {
            _tokenSource.Cancel();
            OnError(new OperationCanceledException("Operation cancelled"));
        }

        /// <summary>
        /// Toggles the saved default: passing the saved license clears it to "", and any other
        /// value replaces it. If "A" is saved, passing "A" gives "" and passing "B" gives "B".
        /// </summary>
        public void SetOrClearDefaultSystem(string license)
        {
            DefaultSystem = Settings.DefaultSystemLicense != license ? license : "";
            Settings.DefaultSystemLicense = DefaultSystem;
        }

        /// <summary>
        /// Loading runs in four stages, each reported as an overall [stage, 4] pair: dashboards 0,
        /// widgets 1, devices 2, images 3. OnStartMainPage reports [4, 4] when loading is done.
        /// </summary>
        private void OnDashboardLoad(object sender, EventArgs args)
        {
            LoadText = "Loading Dashboards...";
            StepProgress = null;
            OverallProgress = new int[] { 0, 4 };
            OnProgressUpdate(LoadText, StepProgress, OverallProgress);
            
        }

        /// <summary>
        /// A null progress marks the start of the stage. Otherwise progress is [done, total], so
        /// [3, 10] gives "Loading Widgets 3/10" and becomes StepProgress.
        /// </summary>
        private void OnWidgetLoad(object sender, int[] progress)
        {
            if (progress == null)
            {
                LoadText = "Initializing Default Dashboard...";
                StepProgress = null;
                OverallProgress = new int[] { 1, 4 };
            }
            else
            {
                LoadText = "Loading Widgets " + progress[0] + "/" + progress[1];
                StepProgress = progress;
                OverallProgress = new int[] { 1, 4 };
            }
            OnProgressUpdate(LoadText, StepProgress, OverallProgress);
            
        }

        private void OnDeviceLoad(object sender, int[] progress)
        {
            if (progress == null)
            {
                LoadText = "Downloading Devices...";
                StepProgress = null;
                OverallProgress = new int[] { 2, 4 };
            }
            else
            {
                LoadText = "Loading Devices " + progress[0] + "/" + progress[1];
                StepProgress = progress;
                OverallProgress = new int[] { 2, 4 };
            }
            OnProgressUpdate(LoadText, StepProgress, OverallProgress);
        }

        private void OnImageLoad(object sender, int[] progress)
        {
            if (progress == null)
            {
                LoadText = "Downloading Status Images...";
                StepProgress = null;
                OverallProgress = new int[] { 3, 4 };
            }
            else
            {
                LoadText = "Loading Images " + progress[0] + "/" + progress[1];
                StepProgress = progress;
                OverallProgress = new int[] { 3, 4 };
            }
            OnProgressUpdate(LoadText, StepProgress, OverallProgress);
        }

        private void OnProgressUpdate(string text, int[] stepProgress, int[] overallProgress)
        {
            ProgressUpdate?.Invoke(this, new LoginProgressEventArgs(text, stepProgress, overallProgress));
        }

        /// <summary>
        /// Raises a progress event built without arguments, used to reset the display before a new
        /// attempt.
        /// </summary>
        private void OnProgressUpdate()
        {
            ProgressUpdate?.Invoke(this, new LoginProgressEventArgs());
        }

        private void OnLogin(string username)
        {
            // Progress is cleared before LoggingIn fires, so listeners start the login from an
            // empty display.
            StepProgress = null;
            OverallProgress = null;
            OnProgressUpdate();
            LoggingIn?.Invoke(this, username);
        }

        private void OnError(Exception exception)
        {
            Error?.Invoke(this, exception);
        }

        private void OnSystemSelectionNeeded(SystemList systemList)
        {
            SystemSelectionNeeded?.Invoke(this, systemList);
        }

        private void OnConnectingToSystem(string system)
        {
            StepProgress = null;
            OverallProgress = null;
            OnProgressUpdate();
            ConnectingToSystem?.Invoke(this, system);
        }

        /// <summary>
        /// Settings are written before StartNewSessionAsync, so they stay saved or cleared even if
        /// starting the session throws into the caller's catch.
        /// </summary>
        private async Task OnStartMainPage()
        {
            HsLog.Log(this, "Starting main page");
            if (RememberMe)
            {
                HsLog.Log(this, "Saving settings");
                Settings.HostnameOrIp = HostnameOrIp;
                Settings.Username = Username;
                Settings.Password = Password;
                Settings.AutoLogin = true;
                Settings.Https = Https;
            }
            else
            {
                HsLog.Log(this, "Clearing settings");
                Settings.HostnameOrIp = "";
                Settings.Username = "";
                Settings.Password = "";
                Settings.AutoLogin = false;
                Settings.Https = false;
            }

            await DataStore.StartNewSessionAsync();
            // The final step and overall pairs both read as complete, closing the four-stage
            // sequence.
            StepProgress = new[] { 1, 1 };
            OverallProgress = new[] { 4, 4 };
            LoadText = "System Loaded";
            OnProgressUpdate(LoadText, StepProgress, OverallProgress);
            StartMainPage?.Invoke(this, null);
        }
    }
}
