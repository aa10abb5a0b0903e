using ObbeRio.ViewModel.Events;

namespace ObbeRio.ViewModel.Cameras
{
    /// <summary>
    /// The camera page's voice command, the same as the event page's
    /// </summary>
    public class CameraListViewModel : EventListViewModel
    {
    }
}
