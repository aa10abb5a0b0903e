// Stands in for Android.Util: DisplayMetrics (one fixed phone screen, 1080x1920 at density 3) and IAttributeSet.
using Android.Runtime;

namespace Android.Util
{
	public class DisplayMetrics : Java.Lang.Object
	{
		// The stand-in phone's screen.
		public static DisplayMetrics Screen { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 3f };

		public int WidthPixels { get; set; }

		public int HeightPixels { get; set; }

		public float Density { get; set; }
	}

	public interface IAttributeSet : IJavaObject
	{
		int AttributeCount { get; }
	}
}

// Imported by the app without use: the marker makes the import compile.
namespace Android.Util.Patterns
{
	internal static class ImportedNamespace
	{
	}
}
