// Stands in for the support library's ContextCompat: the colour of a resource id, read from the app's values.
using Android.Content;

namespace Android.Support.V4.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		public static int GetColor(Context context, int id)
		{
			return context.Resources.GetColor(id);
		}
	}
}
