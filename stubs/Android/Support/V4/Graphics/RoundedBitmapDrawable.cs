// Stands in for the support library's RoundedBitmapDrawable and its factory: a bitmap drawn with rounded corners
// (the bitmap and the corner radius are kept; nothing is drawn).
using Android.Content.Res;

namespace Android.Support.V4.Graphics.Drawable
{
	using Bitmap = Android.Graphics.Bitmap;

	public abstract class RoundedBitmapDrawable : Android.Graphics.Drawables.Drawable
	{
		internal RoundedBitmapDrawable(Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }

		public virtual float CornerRadius { get; set; }
	}

	public sealed class RoundedBitmapDrawableFactory : Java.Lang.Object
	{
		public static RoundedBitmapDrawable Create(Resources res, Bitmap bitmap)
		{
			return new Rounded(bitmap);
		}

		private sealed class Rounded : RoundedBitmapDrawable
		{
			public Rounded(Bitmap bitmap) : base(bitmap)
			{
			}
		}
	}
}
