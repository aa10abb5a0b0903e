// Stands in for Android.Graphics: Color, Point, Rect, colour filters, and Bitmap/BitmapFactory where a bitmap keeps
// the encoded bytes it was decoded from (size read from the PNG/JPEG/GIF header; nothing is drawn).
using System;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content.Res;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		private readonly int argb;

		public Color(int argb)
		{
			this.argb = argb;
		}

		public static Color Transparent => new Color(0);

		public static Color Black => new Color(unchecked((int)0xff000000));

		// "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
		public static Color ParseColor(string colorString)
		{
			// Android's parseColor takes only #RRGGBB, #AARRGGBB and colour names. This stub also
			// takes 3- and 4-digit forms and no names: "#F80" becomes "FF8800" and, with the added
			// alpha, 0xFFFF8800.
			string hex = colorString.TrimStart('#');
			if (hex.Length == 3 || hex.Length == 4)
			{
				hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
			}
			uint value = uint.Parse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			if (hex.Length == 6)
			{
				value |= 0xff000000;
			}
			return new Color(unchecked((int)value));
		}

		public static implicit operator int(Color c)
		{
			return c.argb;
		}

		public static bool operator ==(Color a, Color b)
		{
			return a.argb == b.argb;
		}

		public static bool operator !=(Color a, Color b)
		{
			return a.argb != b.argb;
		}

		public bool Equals(Color other)
		{
			return argb == other.argb;
		}

		public override bool Equals(object obj)
		{
			return obj is Color other && Equals(other);
		}

		public override int GetHashCode()
		{
			return argb;
		}

		public override string ToString()
		{
			return "#" + argb.ToString("X8");
		}
	}

	public class Point : Java.Lang.Object
	{
		public int X { get; set; }

		public int Y { get; set; }

		public void Set(int x, int y)
		{
			X = x;
			Y = y;
		}
	}

	public sealed class Rect : Java.Lang.Object
	{
		public Rect()
		{
		}

		public Rect(int left, int top, int right, int bottom)
		{
			Set(left, top, right, bottom);
		}

		public void Set(int left, int top, int right, int bottom)
		{
			Left = left;
			Top = top;
			Right = right;
			Bottom = bottom;
		}

		public int Left { get; set; }

		public int Top { get; set; }

		public int Right { get; set; }

		public int Bottom { get; set; }
	}

	public class ColorFilter : Java.Lang.Object
	{
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			private readonly string name;

			private Mode(string name)
			{
				this.name = name;
			}

			public static Mode Multiply { get; } = new Mode("MULTIPLY");

			public override string ToString()
			{
				return name;
			}
		}
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
		{
			Color = color;
			Mode = mode;
		}

		public Color Color { get; }

		public PorterDuff.Mode Mode { get; }
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		internal Bitmap(byte[] bytes, int width, int height, int resourceId)
		{
			Bytes = bytes;
			Width = width;
			Height = height;
			ResourceId = resourceId;
		}

		// The encoded image this bitmap was decoded from.
		public byte[] Bytes { get; }

		public int Width { get; }

		public int Height { get; }

		// The drawable resource it came from, 0 when decoded from bytes.
		public int ResourceId { get; }
	}

	public class BitmapFactory : Java.Lang.Object
	{
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return DecodeByteArray(data, offset, length, null);
		}

		// Returns null for no data; with InJustDecodeBounds only OutWidth/OutHeight are filled in, as on a phone.
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
		{
			if (data == null || length <= 0)
			{
				return null;
			}
			byte[] bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			ReadSize(bytes, out int width, out int height);
			// The sample size divides the size exactly, so 3 turns 300 pixels into 100. Android
			// rounds InSampleSize down to a power of two, which gives 2 and 150 pixels.
			int sample = Math.Max(1, opts?.InSampleSize ?? 1);
			if (opts != null)
			{
				opts.OutWidth = width / sample;
				opts.OutHeight = height / sample;
				if (opts.InJustDecodeBounds)
				{
					return null;
				}
			}
			// Bytes that are no PNG, GIF or JPEG still give a Bitmap here, sized 0x0, where
			// Android returns null for data it cannot decode.
			return new Bitmap(bytes, width / sample, height / sample, 0);
		}

		public static Task<Bitmap> DecodeByteArrayAsync(byte[] data, int offset, int length, Options opts)
		{
			return Task.Run(() => DecodeByteArray(data, offset, length, opts));
		}

		// A drawable resource as a bitmap: the Resources/drawable file's bytes when it is an image, else a blank 1x1.
		public static Bitmap DecodeResource(Resources res, int id)
		{
			string name = ResourceCatalog.GetName("Drawable", id) ?? ResourceCatalog.GetName("Mipmap", id);
			if (name != null)
			{
				foreach (string extension in new[] { ".png", ".jpg", ".webp", ".gif" })
				{
					foreach (string folder in new[] { "drawable", "mipmap" })
					{
						string path = Path.Combine(ResourceCatalog.Directory, folder, name + extension);
						if (File.Exists(path))
						{
							byte[] bytes = File.ReadAllBytes(path);
							ReadSize(bytes, out int width, out int height);
							return new Bitmap(bytes, width, height, id);
						}
					}
				}
			}
			// Android returns null when the resource cannot be decoded, but this stub never
			// returns null. A .webp file is found, but its size stays 0x0 because ReadSize does
			// not read WebP headers.
			return new Bitmap(new byte[0], 1, 1, id);
		}

		internal static void ReadSize(byte[] bytes, out int width, out int height)
		{
			width = 0;
			height = 0;
			if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == (byte)'P' && bytes[2] == (byte)'N' && bytes[3] == (byte)'G')
			{
				width = BigEndian(bytes, 16);
				height = BigEndian(bytes, 20);
			}
			else if (bytes.Length >= 10 && bytes[0] == (byte)'G' && bytes[1] == (byte)'I' && bytes[2] == (byte)'F')
			{
				width = bytes[6] | bytes[7] << 8;
				height = bytes[8] | bytes[9] << 8;
			}
			else if (bytes.Length >= 4 && bytes[0] == 0xff && bytes[1] == 0xd8)
			{
				int position = 2;
				while (position + 9 < bytes.Length && bytes[position] == 0xff)
				{
					byte marker = bytes[position + 1];
					int segmentLength = bytes[position + 2] << 8 | bytes[position + 3];
					if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
					{
						height = bytes[position + 5] << 8 | bytes[position + 6];
						width = bytes[position + 7] << 8 | bytes[position + 8];
						return;
					}
					position += 2 + segmentLength;
				}
			}
		}

		private static int BigEndian(byte[] bytes, int index)
		{
			return bytes[index] << 24 | bytes[index + 1] << 16 | bytes[index + 2] << 8 | bytes[index + 3];
		}

		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }

			public int InSampleSize { get; set; } = 1;

			public int OutWidth { get; set; }

			public int OutHeight { get; set; }
		}
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public ColorFilter ColorFilter { get; private set; }

		// The drawable resource it was loaded from, 0 otherwise.
		public int ResourceId { get; internal set; }

		public virtual Drawable Mutate()
		{
			return this;
		}

		public virtual void SetColorFilter(ColorFilter colorFilter)
		{
			ColorFilter = colorFilter;
		}

		public virtual void ClearColorFilter()
		{
			ColorFilter = null;
		}

		// Loads Resources/drawable/<name>: a <shape> is a GradientDrawable, an image a BitmapDrawable.
		public static Drawable FromResource(int id)
		{
			string name = ResourceCatalog.GetName("Drawable", id);
			Drawable drawable = null;
			string xml = name == null ? null : Path.Combine(ResourceCatalog.Directory, "drawable", name + ".xml");
			if (xml != null && File.Exists(xml))
			{
				string root = System.Xml.Linq.XDocument.Load(xml).Root.Name.LocalName;
				drawable = root == "shape" ? new GradientDrawable() : (Drawable)new ResourceDrawable();
			}
			else if (name != null)
			{
				Bitmap bitmap = BitmapFactory.DecodeResource(Resources.Current, id);
				drawable = bitmap.Bytes.Length > 0 ? new BitmapDrawable(Resources.Current, bitmap) : new ResourceDrawable();
			}
			drawable = drawable ?? new ResourceDrawable();
			drawable.ResourceId = id;
			return drawable;
		}

		private sealed class ResourceDrawable : Drawable
		{
		}
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Resources res, Bitmap bitmap)
		{
			Bitmap = bitmap;
		}

		public Bitmap Bitmap { get; }
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color)
		{
			Color = color;
		}

		public Color Color { get; set; }
	}

	public class GradientDrawable : Drawable
	{
		public int StrokeWidth { get; private set; }

		public Color StrokeColor { get; private set; }

		public virtual void SetStroke(int width, Color color)
		{
			StrokeWidth = width;
			StrokeColor = color;
		}
	}
}
