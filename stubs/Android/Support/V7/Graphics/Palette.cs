// Stands in for the support library's Palette: the vibrant, dark vibrant, light vibrant and muted colours of a bitmap,
// computed plainly from its pixels as Palette's targets pick them (PNG images are decoded here; for an image that
// cannot be read every colour is the default passed in).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Graphics;

namespace Android.Support.V7.Graphics
{
	public sealed class Palette : Java.Lang.Object
	{
		// Palette's default targets in the order it fills them: saturation and lightness (minimum, target, maximum).
		private static readonly (string name, float[] saturation, float[] lightness)[] Targets =
		{
			("LightVibrant", new[] { 0.35f, 1f, 1f }, new[] { 0.55f, 0.74f, 1f }),
			("Vibrant", new[] { 0.35f, 1f, 1f }, new[] { 0.3f, 0.5f, 0.7f }),
			("DarkVibrant", new[] { 0.35f, 1f, 1f }, new[] { 0f, 0.26f, 0.45f }),
			("LightMuted", new[] { 0f, 0.3f, 0.4f }, new[] { 0.55f, 0.74f, 1f }),
			("Muted", new[] { 0f, 0.3f, 0.4f }, new[] { 0.3f, 0.5f, 0.7f }),
			("DarkMuted", new[] { 0f, 0.3f, 0.4f }, new[] { 0f, 0.26f, 0.45f })
		};

		private readonly Dictionary<string, int> colors;

		private Palette(Dictionary<string, int> colors)
		{
			this.colors = colors;
		}

		public static Builder From(Bitmap bitmap)
		{
			return new Builder(bitmap);
		}

		public int GetVibrantColor(int defaultColor)
		{
			return Get("Vibrant", defaultColor);
		}

		public int GetDarkVibrantColor(int defaultColor)
		{
			return Get("DarkVibrant", defaultColor);
		}

		public int GetLightVibrantColor(int defaultColor)
		{
			return Get("LightVibrant", defaultColor);
		}

		public int GetMutedColor(int defaultColor)
		{
			return Get("Muted", defaultColor);
		}

		private int Get(string target, int defaultColor)
		{
			return colors.TryGetValue(target, out int color) ? color : defaultColor;
		}

		public sealed class Builder : Java.Lang.Object
		{
			private readonly Bitmap bitmap;

			internal Builder(Bitmap bitmap)
			{
				this.bitmap = bitmap;
			}

			// Pixels are grouped into colours of 5 bits a channel (as Palette's quantizer does); near black and near
			// white are left out; each target takes the unused colour that scores best on saturation, lightness, population.
			public Palette Generate()
			{
				Dictionary<int, int[]> boxes = new Dictionary<int, int[]>();
				foreach (int pixel in PngPixels.Read(bitmap?.Bytes) ?? Enumerable.Empty<int>())
				{
					if ((pixel >> 24 & 0xff) < 128)
					{
						continue;
					}
					int r = pixel >> 16 & 0xff, g = pixel >> 8 & 0xff, b = pixel & 0xff;
					int key = (r >> 3) << 10 | (g >> 3) << 5 | b >> 3;
					if (!boxes.TryGetValue(key, out int[] box))
					{
						boxes[key] = box = new int[4];
					}
					box[0]++;
					box[1] += r;
					box[2] += g;
					box[3] += b;
				}
				// Every 5-bit box becomes a swatch of its own, and only lightness filters them.
				// The library's Palette instead merges boxes by median cut down to at most 16
				// colours before scoring, and its default filter also drops reddish hues of low
				// saturation. So a stub swatch can be much smaller, and the colour chosen can
				// differ.
				var swatches = boxes.Values
					.Select(box => (color: unchecked((int)0xff000000) | box[1] / box[0] << 16 | box[2] / box[0] << 8 | box[3] / box[0], population: box[0]))
					.Select(swatch => (swatch.color, swatch.population, hsl: Hsl(swatch.color)))
					.Where(swatch => swatch.hsl.lightness > 0.05f && swatch.hsl.lightness < 0.95f)
					.ToList();
				int maxPopulation = swatches.Count == 0 ? 1 : swatches.Max(swatch => swatch.population);
				Dictionary<string, int> chosen = new Dictionary<string, int>();
				HashSet<int> used = new HashSet<int>();
				foreach (var target in Targets)
				{
					var best = swatches
						.Where(swatch => !used.Contains(swatch.color)
							&& swatch.hsl.saturation >= target.saturation[0] && swatch.hsl.saturation <= target.saturation[2]
							&& swatch.hsl.lightness >= target.lightness[0] && swatch.hsl.lightness <= target.lightness[2])
						.OrderByDescending(swatch => 0.24f * (1 - Math.Abs(swatch.hsl.saturation - target.saturation[1]))
							+ 0.52f * (1 - Math.Abs(swatch.hsl.lightness - target.lightness[1]))
							+ 0.24f * swatch.population / maxPopulation)
						.Take(1)
						.ToList();
					if (best.Count == 1)
					{
						chosen[target.name] = best[0].color;
						used.Add(best[0].color);
					}
				}
				return new Palette(chosen);
			}

			private static (float saturation, float lightness) Hsl(int color)
			{
				float r = (color >> 16 & 0xff) / 255f, g = (color >> 8 & 0xff) / 255f, b = (color & 0xff) / 255f;
				float max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
				float lightness = (max + min) / 2;
				float saturation = max == min ? 0 : (max - min) / (1 - Math.Abs(2 * lightness - 1));
				return (saturation, lightness);
			}
		}

		// Reads the pixels (ARGB) of a non-interlaced PNG, at most about 112 x 112 of them (every n-th row and column).
		private static class PngPixels
		{
			public static IEnumerable<int> Read(byte[] png)
			{
				if (png == null || png.Length < 8 || png[0] != 0x89 || png[1] != 'P' || png[2] != 'N' || png[3] != 'G')
				{
					return null;
				}
				int width = 0, height = 0, depth = 8, colorType = 0, interlace = 0;
				byte[] palette = new byte[0];
				byte[] transparency = new byte[0];
				MemoryStream data = new MemoryStream();
				for (int position = 8; position + 8 <= png.Length;)
				{
					int length = png[position] << 24 | png[position + 1] << 16 | png[position + 2] << 8 | png[position + 3];
					string type = System.Text.Encoding.ASCII.GetString(png, position + 4, 4);
					int start = position + 8;
					if (length < 0 || start + length > png.Length)
					{
						return null;
					}
					switch (type)
					{
						case "IHDR":
							width = png[start] << 24 | png[start + 1] << 16 | png[start + 2] << 8 | png[start + 3];
							height = png[start + 4] << 24 | png[start + 5] << 16 | png[start + 6] << 8 | png[start + 7];
							depth = png[start + 8];
							colorType = png[start + 9];
							interlace = png[start + 12];
							break;
						case "PLTE":
							palette = png.Skip(start).Take(length).ToArray();
							break;
						case "tRNS":
							transparency = png.Skip(start).Take(length).ToArray();
							break;
						case "IDAT":
							data.Write(png, start, length);
							break;
					}
					position = start + length + 4;
				}
				int channels = colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 1;
				// An interlaced PNG gives no pixels here, so every colour is the default passed
				// in, whereas the library's Palette reads any bitmap Android could decode.
				if (width <= 0 || height <= 0 || interlace != 0)
				{
					return null;
				}
				int rowBytes = (width * channels * depth + 7) / 8;
				int pixelBytes = Math.Max(1, channels * depth / 8);
				byte[] raw = new byte[(rowBytes + 1) * height];
				try
				{
					data.Position = 0;
					using (ZLibStream inflater = new ZLibStream(data, CompressionMode.Decompress))
					{
						int read = 0;
						for (int count; read < raw.Length && (count = inflater.Read(raw, read, raw.Length - read)) > 0;)
						{
							read += count;
						}
					}
				}
				catch (InvalidDataException)
				{
					return null;
				}
				byte[] previous = new byte[rowBytes];
				byte[] row = new byte[rowBytes];
				int step = Math.Max(1, (int)Math.Ceiling(Math.Sqrt((double)width * height / (112 * 112))));
				List<int> pixels = new List<int>();
				for (int y = 0; y < height; y++)
				{
					Unfilter(raw[y * (rowBytes + 1)], raw, y * (rowBytes + 1) + 1, row, previous, pixelBytes);
					if (y % step == 0)
					{
						for (int x = 0; x < width; x += step)
						{
							pixels.Add(Pixel(row, x, channels, depth, colorType, palette, transparency));
						}
					}
					byte[] swap = previous;
					previous = row;
					row = swap;
				}
				return pixels;
			}

			private static void Unfilter(byte filter, byte[] raw, int offset, byte[] row, byte[] previous, int pixelBytes)
			{
				for (int i = 0; i < row.Length; i++)
				{
					int left = i >= pixelBytes ? row[i - pixelBytes] : 0;
					int up = previous[i];
					int upLeft = i >= pixelBytes ? previous[i - pixelBytes] : 0;
					int value = raw[offset + i];
					switch (filter)
					{
						case 1: value += left; break;
						case 2: value += up; break;
						case 3: value += (left + up) / 2; break;
						case 4:
							int estimate = left + up - upLeft;
							int toLeft = Math.Abs(estimate - left), toUp = Math.Abs(estimate - up), toUpLeft = Math.Abs(estimate - upLeft);
							value += toLeft <= toUp && toLeft <= toUpLeft ? left : toUp <= toUpLeft ? up : upLeft;
							break;
					}
					row[i] = (byte)value;
				}
			}

			private static int Pixel(byte[] row, int x, int channels, int depth, int colorType, byte[] palette, byte[] transparency)
			{
				int[] samples = new int[channels];
				for (int channel = 0; channel < channels; channel++)
				{
					int bit = (x * channels + channel) * depth;
					samples[channel] = depth == 16 ? row[bit / 8] : depth == 8 ? row[bit / 8] : row[bit / 8] >> (8 - depth - bit % 8) & ((1 << depth) - 1);
				}
				if (colorType == 3)
				{
					int index = samples[0];
					int alpha = index < transparency.Length ? transparency[index] : 255;
					return index * 3 + 2 < palette.Length ? alpha << 24 | palette[index * 3] << 16 | palette[index * 3 + 1] << 8 | palette[index * 3 + 2] : 0;
				}
				int scale = depth < 8 ? 255 / ((1 << depth) - 1) : 1;
				int r = samples[0] * scale;
				int g = channels >= 3 ? samples[1] : r;
				int b = channels >= 3 ? samples[2] : r;
				int a = colorType == 4 ? samples[1] : colorType == 6 ? samples[3] : 255;
				return a << 24 | r << 16 | g << 8 | b;
			}
		}
	}
}
