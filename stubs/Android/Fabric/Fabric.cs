// Stands in for Fabric (the kit container of Crashlytics): records the kits it was started with, sends nothing.
using System.Collections.Generic;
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
		private static readonly List<IO.Fabric.Sdk.Android.Kit> kits = new List<IO.Fabric.Sdk.Android.Kit>();

		public static IReadOnlyList<IO.Fabric.Sdk.Android.Kit> Kits => kits;

		public static void With(Context context, params IO.Fabric.Sdk.Android.Kit[] kits)
		{
			Fabric.kits.AddRange(kits);
		}
	}
}
