/*
 * Feeds the camera list from a view model and relays its events. The constructor subscribes to the
 * view model and Dispose removes those subscriptions. The view model's camera-update and
 * data-refresh notifications are raised again as CameraChange and DataRefresh. Each view holder's
 * info and new-widget requests are passed up as OnCameraInfo and OnCameraNewWidget, with the
 * holder kept as the sender. ShowList and HideList forward to the view model, so the host decides
 * when the list is active.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Android.Support.Constraints;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Support.V4.Content;
using Android.Support.Design.Widget;
using Android.Graphics.Drawables;

using ObbeRio.Model.Cameras;
using ObbeRio.Util;
using ObbeRio.ViewModel.Cameras;

namespace ObbeRio.Droid.CameraList
{
    public class CameraAdapter : RecyclerView.Adapter, IDisposable
    {
        /// <summary>
        /// Holds the camera list that ItemCount and OnBindViewHolder read by position.
        /// </summary>
        private CameraDataAdapterViewModel ViewModel = new CameraDataAdapterViewModel();

        public event EventHandler<string> OnCameraInfo;
        public event EventHandler<string> OnCameraNewWidget;
        public event EventHandler DataRefresh;
        public event EventHandler<int> CameraChange;
        public event EventHandler NoData;

        public override int ItemCount => ViewModel.Cameras.Count;

        public CameraAdapter()
        {
            ViewModel.CameraUpdate += OnCameraUpdate;
            ViewModel.DataRefresh += OnDataRefresh;
        }

        public void Dispose()
        {
            // Unsubscribe from view model
            ViewModel.CameraUpdate -= OnCameraUpdate;
            ViewModel.DataRefresh -= OnDataRefresh;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            // Camera View Holder will bind information/UI logic to a Camera
            var itemView = LayoutInflater.FromContext(parent.Context).Inflate(Resource.Layout.CameraListItem, parent, false);
            // Subscriptions are made once per created holder. Holders are reused for many
            // positions, so binding does not subscribe again.
            CameraViewHolder cameraViewHolder = new CameraViewHolder(itemView);
            cameraViewHolder.OnInfo += OnInfo;
            cameraViewHolder.OnNewWidget += OnNewWidget;
            return cameraViewHolder;
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // A holder of any other type makes the cast yield null, and the null-conditional call
            // then binds nothing.
            var viewHolder = holder as CameraViewHolder;

            // A position past the end of the camera list, or a failure inside SetViewModel, is
            // logged here instead of being thrown out of the RecyclerView's binding pass.
            try
            {
                viewHolder?.SetViewModel(ViewModel.Cameras[position]);
            }
            catch (Exception e)
            {
                HsLog.Log(this, "Error while updating camera list item " + position);
                HsLog.Log(e);
            }
        }

        public void ShowList()
        {
            HsLog.Log(this, "Showing list");
            ViewModel.ShowList();
        }

        public void HideList()
        {
            HsLog.Log(this, "Hiding list");
            ViewModel.HideList();
        }

        private void OnNewWidget(object sender, string cameraId)
        {
            OnCameraNewWidget?.Invoke(sender, cameraId);
        }

        private void OnInfo(object sender, string cameraId)
        {
            OnCameraInfo?.Invoke(sender, cameraId);
        }

        private void OnDataRefresh(object sender, EventArgs e)
        {
            HsLog.Log(this, ItemCount + " items");
            // An exception from a subscriber is logged here, so it does not propagate back into
            // the view model that raised the refresh.
            try
            {
                DataRefresh?.Invoke(this, EventArgs.Empty);
            } 
            catch (Exception ex)
            {
                HsLog.Log(this, "Error while notifying subscribers about camera data refresh");
                HsLog.Log(ex);
            }
        }

        private void OnCameraUpdate(object sender, int position)
        {
            HsLog.Log(this, "Camera updated at position " + position);
            // The same guard applies to position updates. The position is the view model's index,
            // which the fragment passes to NotifyItemChanged.
            try
            {
                CameraChange?.Invoke(this, position);
            }
            catch (Exception e)
            {
                HsLog.Log(this, "Error while notifying subscribers about camera update");
                HsLog.Log(e);
            }
        }
    }
}
