// Stands in for Fabric (the kit container of Crashlytics): starts nothing, sends nothing.
using Android.Content;

namespace IO.Fabric.Sdk.Android
{
	public abstract class Kit : Java.Lang.Object
	{
	}
}

namespace Fabric
{
	public static class Fabric
	{
		public static void With(Context context, params IO.Fabric.Sdk.Android.Kit[] kits)
		{
		}
	}
}
