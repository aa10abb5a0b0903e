/*
 * Turns a view into a drop target for choosing the primary device. While a drag is under way the
 * view's background is tinted with the background color. It switches to the brand color while the
 * drag hovers over the view and switches back when the drag leaves. A drop or the end of the drag
 * removes the tint, and on drop the first clip item's text is handed to the callback. Unlike the
 * grid cell listener, it accepts every drag without checking the clip label.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Content;
using Android.Views;
using Android.Widget;

namespace ObbeRio.Droid
{
    public class PrimaryDeviceDragEventListener : Java.Lang.Object, View.IOnDragListener
    {
        Action<string> SetPrimaryDeviceCallback;

        public PrimaryDeviceDragEventListener(Action<string> setPrimaryDeviceCallback)
        {
            SetPrimaryDeviceCallback = setPrimaryDeviceCallback;
        }

        public bool OnDrag(View view, DragEvent e)
        {
            switch (e.Action)
            {
                case DragAction.Started:
                    var background = view.Background;
                    // Multiply blends the drawable with the color instead of replacing it. The
                    // null-conditional skips views that have no background.
                    background?.SetColorFilter(new PorterDuffColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(view.Context, Resource.Color.backgroundColor)), PorterDuff.Mode.Multiply));
                    view.Invalidate();
                    return true;
                case DragAction.Entered:
                    background = view.Background;
                    background?.SetColorFilter(new PorterDuffColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(view.Context, Resource.Color.primaryBrandColor)), PorterDuff.Mode.Multiply));
                    view.Invalidate();
                    return true;
                case DragAction.Location:
                    return true;
                case DragAction.Exited:
                    background = view.Background;
                    background?.SetColorFilter(new PorterDuffColorFilter(new Android.Graphics.Color(ContextCompat.GetColor(view.Context, Resource.Color.backgroundColor)), PorterDuff.Mode.Multiply));
                    view.Invalidate();
                    return true;
                case DragAction.Drop:
                    view.Background?.ClearColorFilter();
                    view.Invalidate();
                    // The device reference is read from the first clip item, so the drag must
                    // carry at least one item.
                    var deviceRef = e.ClipData.GetItemAt(0).Text;
                    SetPrimaryDeviceCallback(deviceRef);
                    return true;
                case DragAction.Ended:
                    view.Background?.ClearColorFilter();
                    view.Invalidate();
                    return true;
                default:
                    return false;
            }
        }
    }
}
