/*
 * Navigation and session callbacks a main screen implements in event-handler form: page openings
 * take plain EventArgs, feedback passes string content, and a system change passes whether to log
 * out.
 */
using System;

namespace ObbeRio.Views
{
    public interface IMainView
    {
        void OnOpenDashboardPage(object sender, EventArgs args);
        void OnOpenDeviceListPage(object sender, EventArgs args);
        void OnOpenEventListPage(object sender, EventArgs args);
        void OnOpenCameraListPage(object sender, EventArgs args);
        void OnOpenHelpPage(object sender, EventArgs args);
        void OnSendFeedback(object sender, string[] content);
        void OnChangeSystem(object sender, bool willLogout);
        void OnLogout(object sender, EventArgs args);
    }
}
