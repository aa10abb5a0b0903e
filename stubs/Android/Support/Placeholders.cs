// Stands in for support-library namespaces the app imports without using anything from them.
namespace Android.Support.Design.BottomSheet
{
	internal static class ImportedNamespace
	{
	}
}

namespace Android.Support.Graphics.Drawable
{
	internal static class ImportedNamespace
	{
	}
}

namespace Android.Support.V7.Widget.Helper
{
	internal static class ImportedNamespace
	{
	}
}
