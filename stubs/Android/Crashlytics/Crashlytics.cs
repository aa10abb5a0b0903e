// Stands in for Crashlytics: a Fabric kit that remembers whether managed exceptions are to be reported; sends nothing.
namespace Crashlytics
{
	public class Crashlytics : IO.Fabric.Sdk.Android.Kit
	{
		public static bool HandlesManagedExceptions { get; private set; }

		public static void HandleManagedExceptions(bool handle)
		{
			HandlesManagedExceptions = handle;
		}
	}
}
