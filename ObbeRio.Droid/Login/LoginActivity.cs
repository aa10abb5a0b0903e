/*
 * Runs the sign-in screen: it passes the typed credentials, or a host typed in the advanced
 * dialog, to a LoginViewModel and redraws itself from the view model's events. Each event handler
 * switches between the input layout and the progress layout, fills the progress bars, or shows
 * errors. Handlers are attached in OnStart just before StartPage and detached in OnStop. Each view
 * change is queued with _layout.Post so it runs on the UI thread, whichever thread raised the
 * event. The activity is also the SystemSelectDialog listener, and on success it opens
 * MainActivity and finishes itself.
 */
namespace ObbeRio.Droid.Login
{
    using System;
    using System.Threading.Tasks;
    using Android.Graphics;
    using Android.Media;
    using Android.Runtime;
    using ObbeRio.ViewModel;
    using Dashboard;
    using DeviceList;
    using EventList;
    using CameraList;
    using Model.EventArguments;
    using Model.Exceptions;
    using Model.Systems;
    using Util;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Support.Constraints;
    using Android.Support.Design.Widget;
    using Android.Support.V7.App;
    using Android.Support.V7.Widget;
    using Android.Views;
    using Android.Widget;
    using Firebase.Analytics;
    using Main;
    using SystemSelect;
    using Toolbar = Android.Support.V7.Widget.Toolbar;

    using ObbeRio.Util;
    using ViewExtensions = Util.ViewExtensions;

    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class LoginActivity : AppCompatActivity, Views.ILoginView, SystemSelectDialog.ISystemSelectDialogListener
    {
        /// <summary>
        /// Created with the activity instance, so its state lasts across stop and start but a
        /// recreated activity gets a new one.
        /// </summary>
        private readonly LoginViewModel ViewModel = new LoginViewModel();

        //Layout elements we need to reference
        private View _layout;
        /// <summary>
        /// Shown while the user can type; DisableInputAndShowMessage and EnableControlsDuringInput
        /// toggle it against _progressLayout.
        /// </summary>
        private View _inputLayout;
        private EditText _usernameEditText;
        private EditText _passwordEditText;
        private CheckBox _rememberCheck;
        private Button _loginButton;
        private View _progressLayout;
        /// <summary>
        /// Carries the detailed text from OnProgressUpdate; _textStatusSlim carries the single
        /// message set by DisableInputAndShowMessage.
        /// </summary>
        private TextView _textStatus;
        private TextView _textStatusSlim;
        /// <summary>
        /// The step and overall bars stay invisible until the delayed switch in
        /// OnConnectingToSystem; _slimInfoProgress is the indicator shown before that.
        /// </summary>
        private ProgressBar _stepProgress;
        private ProgressBar _overallProgress;
        private ProgressBar _slimInfoProgress;

        private FirebaseAnalytics _firebaseAnalytics;

        /// <summary>
        /// Every view field is looked up here once, so all later handlers rely on OnCreate having
        /// run first.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Login);
            
            _firebaseAnalytics = FirebaseAnalytics.GetInstance(this);
            
            // Setup Toolbar
            var toolbar = FindViewById<Toolbar>(Resource.Id.login_toolbar);
            SetSupportActionBar(toolbar);
            // No up arrow, because this screen has nothing to go back up to.
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            
            //Setup Layout references
            _layout = FindViewById(Resource.Id.login_layout);
            _inputLayout = FindViewById(Resource.Id.login_input_layout);
            _textStatus = FindViewById<TextView>(Resource.Id.login_status);
            _textStatusSlim = FindViewById<TextView>(Resource.Id.login_status_slim);
            _progressLayout = FindViewById<ConstraintLayout>(Resource.Id.login_progress_layout);
            _usernameEditText = FindViewById<EditText>(Resource.Id.login_username);
            _passwordEditText = FindViewById<EditText>(Resource.Id.login_password);
            _rememberCheck = FindViewById<CheckBox>(Resource.Id.login_remember_me);
            _loginButton = FindViewById<Button>(Resource.Id.login_button);
            _stepProgress = FindViewById<ProgressBar>(Resource.Id.login_step_progress);
            _overallProgress = FindViewById<ProgressBar>(Resource.Id.login_overall_progress);
            _slimInfoProgress = FindViewById<ProgressBar>(Resource.Id.login_progress_slim);
            
            //Initialize values of input layout
            _usernameEditText.Text = ViewModel.Username;
            // Only the username and the remember flag are prefilled from the view model; the
            // password box always starts empty.
            _rememberCheck.Checked = ViewModel.RememberMe;
        }

        /// <summary>
        /// Handlers are attached before StartPage, so any event that StartPage raises straight away
        /// already reaches them.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();

            _loginButton.Click += OnLoginButtonClick;

            ViewModel.LoggingIn += OnLoggingIn;
            ViewModel.ConnectingToSystem += OnConnectingToSystem;
            ViewModel.SystemSelectionNeeded += OnSystemSelectionNeeded;
            ViewModel.StartMainPage += OnStartMainPage;
            ViewModel.Error += OnError;
            ViewModel.ProgressUpdate += OnProgressUpdate;
            ViewModel.LoginRequired += OnLoginRequired;

            //Start login activity
            ViewModel.StartPage();
        }
        
        /// <summary>
        /// Each handler added in OnStart is removed here; without that, the next OnStart would add
        /// it a second time and every event would run twice.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            _loginButton.Click -= OnLoginButtonClick;
            ViewModel.LoggingIn -= OnLoggingIn;
            ViewModel.ConnectingToSystem -= OnConnectingToSystem;
            ViewModel.SystemSelectionNeeded -= OnSystemSelectionNeeded;
            ViewModel.StartMainPage -= OnStartMainPage;
            ViewModel.Error -= OnError;
            ViewModel.ProgressUpdate -= OnProgressUpdate;
            ViewModel.LoginRequired -= OnLoginRequired;
        }

        /// <summary>
        /// While the view model is busy, back cancels its task instead of leaving the screen.
        /// </summary>
        public override void OnBackPressed()
        {
            if (ViewModel.IsBusy)
            {
                ViewModel.CancelTask();
            }
            else
            {
                base.OnBackPressed();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.login_top_action_bar, menu);
            return true;
        }
        
        /// <summary>
        /// Only the advanced item is handled here; every other item goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var id = item.ItemId;
            if (id == Resource.Id.login_advanced)
            {
                StartAdvancedLoginDialog();
                    
                return true;
            }
            
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// The view model needs input from the user, so the input controls come back.
        /// </summary>
        private void OnLoginRequired(object sender, EventArgs e)
        {
            EnableControlsDuringInput();
        }

        /// <summary>
        /// Old field errors are cleared first so a new attempt does not show the last failure's
        /// messages. The call is not awaited: the screen changes only through the view model events
        /// handled below.
        /// </summary>
        private void OnLoginButtonClick(object sender, EventArgs e)
        {
            //Clear any previous errors
            SetCredentialErrors(null, null);
            
            ViewModel.LoginAsync(_usernameEditText.Text, _passwordEditText.Text, _rememberCheck.Checked);
        }

        /// <summary>
        /// Each progress array holds the current value at index 0 and the maximum at index 1. For
        /// example, StepProgress [2, 5] fills the step bar to two fifths, while a null array makes
        /// that bar indeterminate. The status text is replaced on every update, even when it is
        /// null.
        /// </summary>
        private void OnProgressUpdate(object sender, LoginProgressEventArgs args)
        {
            _layout.Post(() =>
            {
                if (args.StepProgress != null)
                {
                    _stepProgress.Progress = args.StepProgress[0];
                    _stepProgress.Max      = args.StepProgress[1];
                    _stepProgress.Indeterminate = false;
                }
                else
                {
                    _stepProgress.Indeterminate = true;
                }
                
                if (args.OverallProgress != null)
                {
                    _overallProgress.Indeterminate = false;
                    _overallProgress.Progress = args.OverallProgress[0];
                    _overallProgress.Max      = args.OverallProgress[1];
                }
                else
                {
                    _overallProgress.Indeterminate = true;
                }
                
                _textStatus.Text = args.Text;
            });
        }

        /// <summary>
        /// Logs the attempt and swaps the input form for the slim progress message.
        /// </summary>
        public void OnLoggingIn(object sender, string username)
        {
            _firebaseAnalytics.LogEvent("log_in", null);

            DisableInputAndShowMessage("Logging in...");
        }

        public void OnSystemSelectionNeeded(object sender, SystemList systemList)
        {
            _firebaseAnalytics.LogEvent("selecting_system", null);

            // The default license is passed so the dialog can show and toggle which system is the
            // default.
            var sysSelectDialog = SystemSelectDialog.NewInstance(this, systemList, Model.Data.Settings.DefaultSystemLicense);
            _layout.Post(() => sysSelectDialog.Show(SupportFragmentManager, "LOGINSYSTEMSELECTDIALOG"));
        }
        
        /// <summary>
        /// The slim message appears at once. Three seconds later it hands over to the step and
        /// overall bars and the detailed status text, which OnProgressUpdate fills.
        /// </summary>
        public void OnConnectingToSystem(object sender, string system)
        {
            _firebaseAnalytics.LogEvent("system_connecting", null);

            DisableInputAndShowMessage($"Connecting to system " + system);
            
            //Schedule transition to advanced progress indicators after the specified delay
            Task.Delay(3000).ContinueWith(t =>
            {
                _slimInfoProgress.Hide();
                _stepProgress.Show();
                _overallProgress.Show();
                _textStatusSlim.Hide();
                _textStatus.Show();
            });
        }
        
        /// <summary>
        /// Finish takes this screen off the back stack, so back from the main screen does not
        /// return to the login form.
        /// </summary>
        public void OnStartMainPage(object sender, EventArgs args)
        {
            _firebaseAnalytics.LogEvent("system_connected", null);

            var activityIntent = new Intent(Application.Context, typeof(MainActivity));

            //Clear any other activities off the stack
            activityIntent.AddFlags(ActivityFlags.ClearTop);
            //If MainActivity is already running, don't create a new instance, call OnNewIntent instead
            activityIntent.AddFlags(ActivityFlags.SingleTop);

            StartActivity(activityIntent);
            Finish();
        }

        /// <summary>
        /// Controls are re-enabled on every error. An ActionCanceledException counts as a cancel:
        /// it is logged and nothing else is shown. Any other exception sends its type and message
        /// to analytics, marks the fields the view model flagged, and opens an alert with the
        /// message.
        /// </summary>
        public void OnError(object sender, Exception exception)
        {
            EnableControlsDuringInput();

            if (exception is ActionCanceledException)
            {
                _firebaseAnalytics.LogEvent("login_cancel", null);
                return;
            }
            
            var crashBundle = new Bundle();
            crashBundle.PutString("type", exception.GetType().ToString());
            crashBundle.PutString("message", exception.Message);
            _firebaseAnalytics.LogEvent("login_error", crashBundle);

            //Set username/password errors
            SetCredentialErrors(ViewModel.UsernameError, ViewModel.PasswordError);
            
            // Display error alert dialog
            var dialog = new Android.Support.V7.App.AlertDialog.Builder(this);
            _layout.Post(() =>
            {
                dialog.SetTitle("Error").
                       SetMessage(exception.Message).
                       SetPositiveButton("OK", (send, args) => { }).
                       Show();
            });
        }

        /// <summary>
        /// Callbacks from SystemSelectDialog: a pick connects using that system's license.
        /// </summary>
        public void OnSelectSystem(HsmSystem system)
        {
            _firebaseAnalytics.LogEvent("system_selected", null);
            ViewModel.ConnectToSystemByLicense(system);
        }

        /// <summary>
        /// Passes the license on to the view model, which sets or clears it as the default system.
        /// </summary>
        public void OnToggleDefaultSystem(string systemLicense)
        {
            ViewModel.SetOrClearDefaultSystem(systemLicense);
        }

        /// <summary>
        /// When the view model is not busy, the form comes back and a snackbar says a system must
        /// be chosen. A failure while posting is only logged.
        /// </summary>
        public void OnCancelSystemSelect()
        {
            if (ViewModel.IsBusy)
            {
                //Do nothing
                //The control state was already modified when the login task started otherwise we cannot stop it
                return;
            }
            
            EnableControlsDuringInput();

            try
            {
                _layout.Post(() =>
                {
                    Snackbar.Make(_layout, "You must select a system", Snackbar.LengthLong).Show();
                });
            }
            catch (Exception ex)
            {
                HsLog.Log(this, ex.Message);
            }
        }
        
        /// <summary>
        /// Remembered values are filled in only when remember-me is set. HTTPS and the username are
        /// restored only if a host is stored: with a blank host, just the host box and its error
        /// are set. CONNECT switches to the progress view before handing the dialog's values to the
        /// view model; CANCEL does nothing.
        /// </summary>
        private void StartAdvancedLoginDialog(View sender = null)
        {
            //Prepare dialog
            var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetTitle("Connect to:");
            var view = LayoutInflater.FromContext(this).Inflate(Resource.Layout.LoginAdvDialog, null);
            
            EditText targetText = view.FindViewById<EditText>(Resource.Id.login_target);
            EditText usernameText = view.FindViewById<EditText>(Resource.Id.login_username_dialog);
            EditText passwordText = view.FindViewById<EditText>(Resource.Id.login_password_dialog);
            CheckBox checkRememberMe = view.FindViewById<CheckBox>(Resource.Id.login_remember_me_dialog);
            CheckBox checkHttps = view.FindViewById<CheckBox>(Resource.Id.login_https);
            
            checkRememberMe.Checked = ViewModel.RememberMe;
            if (checkRememberMe.Checked)
            {
                targetText.Text = ViewModel.HostnameOrIp;
                targetText.SetError(ViewModel.HostnameOrIpError, null);
                if (!string.IsNullOrWhiteSpace(ViewModel.HostnameOrIp))
                {
                    checkHttps.Checked = ViewModel.Https;
                    usernameText.Text = ViewModel.Username;
                }
            }

            builder.SetView(view);
            builder.SetPositiveButton("CONNECT", (s,e) =>
         {
             string target = targetText.Text;
             DisableInputAndShowMessage("Connecting to system at " + target);
             
             ViewModel.ConnectToHostnameOrIp(target,
                                             usernameText.Text,
                                             passwordText.Text,
                                             checkRememberMe.Checked,
                                             checkHttps.Checked);
         });
            
            builder.SetNegativeButton("CANCEL", (o, args) => { });

            var dialog = builder.Create();
            _layout.Post(() =>
            {
                dialog.Show();
            });
        }

        /// <summary>
        /// Invisible, not Gone, keeps the input form's space in the layout while the progress
        /// layout covers it. The bars are reset so each attempt starts with the slim indicator.
        /// </summary>
        private void DisableInputAndShowMessage(string message)
        {
            _layout.Post(() =>
            {
                _textStatusSlim.Text = message;
                _progressLayout.Visibility = ViewStates.Visible;
                _inputLayout.Visibility = ViewStates.Invisible;
                _slimInfoProgress.Visibility = ViewStates.Visible;
                _stepProgress.Visibility = ViewStates.Invisible;
                _overallProgress.Visibility = ViewStates.Invisible;
                _loginButton.Enabled = false;
                _usernameEditText.Enabled = false;
                _passwordEditText.Enabled = false;
                _rememberCheck.Enabled = false;
            });
        }
        
        /// <summary>
        /// Gone removes the progress layout from the layout entirely. The bars are set back to
        /// invisible, so a later attempt starts from the slim indicator again.
        /// </summary>
        private void EnableControlsDuringInput()
        {
            _layout.Post(() =>
            {
                _progressLayout.Visibility = ViewStates.Gone;
                _inputLayout.Visibility = ViewStates.Visible;
                _slimInfoProgress.Visibility = ViewStates.Visible;
                _stepProgress.Visibility = ViewStates.Invisible;
                _overallProgress.Visibility = ViewStates.Invisible;
                _loginButton.Enabled = true;
                _usernameEditText.Enabled = true;
                _passwordEditText.Enabled = true;
                _rememberCheck.Enabled = true;
            });
        }
        
        /// <summary>
        /// Blank text becomes null because SetError(null) removes the field's error mark. For
        /// example, "  " clears the mark instead of showing an empty error.
        /// </summary>
        private void SetCredentialErrors(string usernameError, string passwordError)
        {
            if (string.IsNullOrWhiteSpace(usernameError))
                usernameError = null;
            if (string.IsNullOrWhiteSpace(passwordError))
                passwordError = null;
            
            _layout.Post(() =>
            {
                //Apply username error
                _usernameEditText.SetError(usernameError, null);
                //Apply password error
                _passwordEditText.SetError(passwordError, null);
            });
        }
    }
}
