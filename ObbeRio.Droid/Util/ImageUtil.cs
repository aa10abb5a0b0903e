using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Widget;

namespace ObbeRio.Droid.Util
{
    public static class ImageUtil
    {
        /// <summary>
        /// Decodes the image bytes scaled down to about 64 pixels and sets them on the view;
        /// an empty image shows a blank.
        /// </summary>
        public static void SetImage(ImageView view, byte[] imageBytes)
        {
            if (view == null)
            {
                return;
            }

            if (imageBytes == null || imageBytes.Length == 0)
            {
                view.Post(() => { view.SetImageResource(Resource.Drawable.blank); });

                return;
            }

            // The first pass reads only the image's size into options.
            var options = new BitmapFactory.Options {InJustDecodeBounds = true};

            BitmapFactory.DecodeByteArrayAsync(imageBytes, 0, imageBytes.Length, options)
                .ContinueWith(t =>
                {
                    var imageScale = 1;

                    if (options.OutHeight > 64 || options.OutWidth > 64)
                    {
                        var halfHeight = options.OutHeight / 2;
                        var halfWidth = options.OutWidth / 2;

                        // Picks a power-of-two sample size. For 1000×800 the halves are 500 and
                        // 400. Scale 4 still leaves 125 and 100, while 8 drops below 64, so the
                        // scale is 8. That is read as 1000/8 × 800/8 = 125×100.
                        while (halfHeight / imageScale >= 64 && halfWidth / imageScale >= 64)
                        {
                            imageScale *= 2;
                        }
                    }

                    options.InSampleSize = imageScale;
                    options.InJustDecodeBounds = false;

                    var image = new BitmapDrawable(view.Context.Resources,
                        BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length, options));

                    // The continuation may run off the UI thread, so the view is updated through
                    // Post.
                    view.Post(() => { view.SetImageDrawable(image); });
                });
        }
    }
}
