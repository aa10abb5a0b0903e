/*
 * Callbacks a login screen implements, in event-handler form taking a sender plus a username,
 * system list, system name or exception.
 */
using ObbeRio.Model.Systems;
using System;

namespace ObbeRio.Views
{
    public interface ILoginView
    {
        void OnLoggingIn(object sender, string username);
        void OnSystemSelectionNeeded(object sender, SystemList systemList);
        void OnConnectingToSystem(object sender, string system);
        void OnStartMainPage(object sender, EventArgs args);
        void OnError(object sender, Exception exception);
    }
}
