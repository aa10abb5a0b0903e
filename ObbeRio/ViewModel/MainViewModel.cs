/*
 * Backs the main navigation shell. It reads the active system and user from the shared data store
 * for the navigation header, remembers which page is selected, and raises events the view handles
 * to open pages, send feedback, log out or change system. Each page method records the selection
 * and raises its event, and StartPage replays the recorded page. If the store has no valid session
 * at construction, the selection stays Unspecified and StartPage logs out instead.
 */
using System;
using System.Threading.Tasks;
using ObbeRio.Model.Data;
using ObbeRio.Model.Exceptions;
using ObbeRio.Model.Systems;
using ObbeRio.Util;
using Xamarin.Forms;

namespace ObbeRio.ViewModel
{
    public class MainViewModel
    {
        /// <summary>
        /// These remain null when construction hits an InvalidSessionException.
        /// </summary>
        public string NavHeadSystemName { get; }
        public string NavHeadUsername { get; }
        public string NavHeadConnectionType { get; }

        private static BravoBexDataStore DataStore => BravoBexDataStore.Instance;

        private enum EPage { Dashboard, DeviceList, EventList, CameraList, Unspecified };
        private EPage _selectedPage = EPage.Unspecified;

        public event EventHandler OpeningDashboardPage;
        public event EventHandler OpeningDeviceListPage;
        public event EventHandler OpeningEventListPage;
        public event EventHandler OpeningCameraListPage;
        public event EventHandler OpeningHelpPage;
        public event EventHandler<string[]> SendingFeedback;
        public event EventHandler LoggingOut;
        public event EventHandler<bool> ChangingSystem;

        public MainViewModel()
        {
            HsLog.Log(this, "Constructing");
            try
            {
                NavHeadSystemName = DataStore.ActiveSystem.DisplayName;
                NavHeadUsername = DataStore.UserData.Username;

                HsLog.Log(this, "Determining connection state");
                // Direct is checked first, so it takes precedence over Local when both flags are
                // set.
                if (DataStore.ActiveSystem.IsConnectedDirectly)
                {
                    HsLog.Log(this, "System is connected directly");
                    NavHeadConnectionType = "Direct";
                }
                else if (DataStore.ActiveSystem.IsConnectionLocal)
                {
                    HsLog.Log(this, "System is connected localy");
                    NavHeadConnectionType = "Local";
                }
                else
                {
                    HsLog.Log(this, "System is connected remotely");
                    NavHeadConnectionType = "Remote";
                }

                // This is reached only when every read above succeeded; otherwise the selection
                // stays Unspecified and StartPage logs out.
                _selectedPage = EPage.Dashboard;
            }
            catch (InvalidSessionException e)
            {
                HsLog.Log(e);
            }
        }

        /// <summary>
        /// The Open methods called here are not awaited, but they contain no await, so each
        /// finishes synchronously.
        /// </summary>
        public void StartPage()
        {
            HsLog.Log(this, "Starting");
            switch (_selectedPage)
            {
                case EPage.Dashboard:
                    OpenDashboardPage();
                    break;
                case EPage.DeviceList:
                    OpenDeviceListPage();
                    break;
                case EPage.EventList:
                    OpenEventListPage();
                    break;
                case EPage.CameraList:
                    OpenCameraListPage();
                    break;
                default:
                    LogOut();
                    break;
            }
        }

        /// <summary>
        /// Recording the page lets a later StartPage reopen it; the event is raised with null
        /// arguments.
        /// </summary>
        public async Task OpenDashboardPage()
        {
            _selectedPage = EPage.Dashboard;
            OpeningDashboardPage?.Invoke(this, null);
        }

        public async Task OpenDeviceListPage()
        {
            _selectedPage = EPage.DeviceList;
            OpeningDeviceListPage?.Invoke(this, null);
        }

        public async Task OpenEventListPage()
        {
            _selectedPage = EPage.EventList;
            OpeningEventListPage?.Invoke(this, null);
        }

        public async Task OpenCameraListPage()
        {
            _selectedPage = EPage.CameraList;
            OpeningCameraListPage?.Invoke(this, null);
        }

        /// <summary>
        /// The help page does not change the recorded selection, so StartPage never returns to it.
        /// </summary>
        public async Task OpenHelpPage()
        {
            OpeningHelpPage?.Invoke(this, null);
        }

        public async Task SendFeedback()
        {
            HsLog.Log(this, "Sending feedback");
            // The connection label gets the suffix "ly", giving "Directly", "Locally" or
            // "Remotely".
            string body = "How can we improve the application?" + "\r\n\r\n" +
                          "HSM Version: " + DataStore.Version                  + "\r\n" +
                          "LicenseID: "   + DataStore.ActiveSystem.License     + "\r\n" +
                          "HS3 Version: " + DataStore.ActiveSystem.SystemVersion + "\r\n" +
                          "Connected " + NavHeadConnectionType + "ly"             + "\r\n\r\n";
            // Handlers receive the recipient, subject and body in that order.
            string[] emailArgs = { "feedback@support.example", "BravoBex Mobile Feedback", body };
            SendingFeedback?.Invoke(this, emailArgs);
        }

        public async Task LogOut()
        {
            HsLog.Log(this, "Loggin out");
            // Clearing UserData means the login page's StartPage will not reuse this user.
            DataStore.EndActiveSession();
            DataStore.UserData = null;
            LoggingOut?.Invoke(this, null);
        }

        public async Task ChangeSystem()
        {
            HsLog.Log(this, "Changing system");
            // The flag is read before the session ends. A direct connection keeps its session, and
            // handlers receive true.
            bool wasConnectedDirectly = DataStore.ActiveSystem.IsConnectedDirectly;
            if (!wasConnectedDirectly) DataStore.EndActiveSession();
            ChangingSystem?.Invoke(this, wasConnectedDirectly);
        }
    }
}
