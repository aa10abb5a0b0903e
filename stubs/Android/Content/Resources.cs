// Stands in for Android.Content.Res.Resources (values read from the app's Resources/values XML) and the
// framework's own Android.Resource constants.
using System;
using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		public static Resources Current { get; } = new Resources();

		public virtual DisplayMetrics DisplayMetrics => DisplayMetrics.Screen;

		public virtual int GetInteger(int id)
		{
			return int.Parse(ValueOf("integer", "Integer", id), CultureInfo.InvariantCulture);
		}

		public virtual float GetDimension(int id)
		{
			return ResourceCatalog.ResolveDimension(ValueOf("dimen", "Dimension", id));
		}

		public virtual int GetDimensionPixelSize(int id)
		{
			return (int)Math.Round(GetDimension(id));
		}

		public virtual Color GetColor(int id)
		{
			// Only these two framework colours are known. Any other android.R colour id throws
			// NotFoundException here, while a phone resolves them all.
			if (id == Android.Resource.Color.Black)
			{
				return Color.Black;
			}
			if (id == Android.Resource.Color.Transparent)
			{
				return Color.Transparent;
			}
			return Color.ParseColor(ResolveColorValue(ValueOf("color", "Color", id)));
		}

		private static string ResolveColorValue(string value)
		{
			while (value.StartsWith("@color/", StringComparison.Ordinal))
			{
				value = ResourceCatalog.GetValue("color", value.Substring(7)) ?? throw new NotFoundException("color " + value);
			}
			return value;
		}

		private static string NameOf(string kind, int id)
		{
			return ResourceCatalog.GetName(kind, id) ?? throw new NotFoundException(kind + " resource 0x" + id.ToString("x8"));
		}

		private static string ValueOf(string type, string kind, int id)
		{
			string name = NameOf(kind, id);
			return ResourceCatalog.GetValue(type, name) ?? throw new NotFoundException(type + "/" + name + " is not in Resources/values");
		}

		public class NotFoundException : Exception
		{
			public NotFoundException(string message) : base(message)
			{
			}
		}
	}
}

namespace Android
{
	public sealed class Resource
	{
		public sealed class Color
		{
			public const int Black = 17170444;
			public const int Transparent = 17170445;
		}

		public sealed class Id
		{
			public const int Home = 16908332;
		}

		public sealed class Layout
		{
			public const int SimpleListItem1 = 17367043;
			public const int SelectDialogItem = 17367057;
			public const int SelectDialogSingleChoice = 17367058;
		}
	}
}
