// Stand-in for Android.Graphics of Mono.Android: the members the app calls, drawn with SkiaSharp.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		public byte A, R, G, B;

		public Color(int r, int g, int b, int a = 255)
		{
			R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a;
		}

		public static Color Black => new Color(0, 0, 0);

		public SKColor ToSK() => new SKColor(R, G, B, A);
	}

	public enum ImageFormatType { Rgb565 = 4 }

	public class Bitmap : Java.Lang.Object
	{
		public enum Config { Argb8888 }
		public enum CompressFormat { Jpeg, Png }

		public SKBitmap Native { get; private set; }

		public Bitmap(SKBitmap native)
		{
			Native = native;
		}

		public int Width => Native.Width;
		public int Height => Native.Height;
		public int Density { get; set; } = 160;
		public bool IsRecycled => Native == null;

		public static Bitmap CreateBitmap(int width, int height, Config config)
		{
			var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
			bmp.Erase(SKColors.Transparent);
			return new Bitmap(bmp);
		}

		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
		{
			return CreateBitmap(source, x, y, width, height, null, false);
		}

		/// <summary>The part (x, y, width, height) of source, transformed by m around its centre.</summary>
		public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
		{
			if (x < 0 || y < 0 || x + width > source.Width || y + height > source.Height)
				throw new ArgumentException("The area must lie inside the source bitmap");
			var map = m?.Native ?? SKMatrix.Identity;
			var bounds = map.MapRect(new SKRect(0, 0, width, height));
			var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), SKColorType.Rgba8888, SKAlphaType.Premul);
			using (var canvas = new SKCanvas(result))
			using (var paint = new SKPaint { FilterQuality = filter ? SKFilterQuality.Medium : SKFilterQuality.None })
			{
				canvas.Clear(SKColors.Transparent);
				canvas.Translate(-bounds.Left, -bounds.Top);
				canvas.Concat(ref map);
				canvas.DrawBitmap(source.Native, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height), paint);
			}
			return new Bitmap(result);
		}

		public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter)
		{
			var result = source.Native.Resize(new SKImageInfo(width, height, SKColorType.Rgba8888, SKAlphaType.Premul), filter ? SKFilterQuality.Medium : SKFilterQuality.None);
			return new Bitmap(result);
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using (var image = SKImage.FromBitmap(Native))
			using (var data = image.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality))
			{
				data.SaveTo(stream);
			}
			// This returns true whenever it returns at all, and an encoding failure throws
			// instead, while Android returns false when the bitmap cannot be compressed.
			return true;
		}

		public void Recycle()
		{
			Native?.Dispose();
			Native = null;
		}

		protected override void Dispose(bool disposing)
		{
			Recycle();
		}
	}

	public class BitmapFactory
	{
		public static Bitmap DecodeFile(string path)
		{
			using (var stream = File.OpenRead(path))
				return DecodeStream(stream);
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			var bmp = SKBitmap.Decode(stream);
			if (bmp == null)
				return null;
			var converted = new SKBitmap(bmp.Width, bmp.Height, SKColorType.Rgba8888, SKAlphaType.Premul);
			bmp.CopyTo(converted, SKColorType.Rgba8888);
			using (var canvas = new SKCanvas(converted))
			{
				canvas.Clear(SKColors.Transparent);
				canvas.DrawBitmap(bmp, 0, 0);
			}
			bmp.Dispose();
			return new Bitmap(converted);
		}
	}

	public class Matrix : Java.Lang.Object
	{
		public SKMatrix Native = SKMatrix.Identity;

		public bool PreScale(float sx, float sy)
		{
			Native = Native.PreConcat(SKMatrix.CreateScale(sx, sy));
			return true;
		}

		public bool PostRotate(float degrees)
		{
			Native = Native.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
			return true;
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;

		public Rect(int left, int top, int right, int bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;

		public RectF(float left, float top, float right, float bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}

		public SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
	}

	public class Paint : Java.Lang.Object
	{
		public enum Style { Fill, Stroke }
		public enum Join { Miter, Round }
		public enum Cap { Butt, Round }

		public Color Color { get; set; } = Color.Black;
		public bool AntiAlias { get; set; }
		/// <summary>
		/// Dither is stored but ToSK never passes it on, so it changes nothing when drawing, while
		/// Android dithers when it is set.
		/// </summary>
		public bool Dither { get; set; }
		public bool FilterBitmap { get; set; }
		public float StrokeWidth { get; set; }
		public Join StrokeJoin { get; set; }
		public Cap StrokeCap { get; set; }
		Style style;

		public void SetStyle(Style value)
		{
			style = value;
		}

		public SKPaint ToSK()
		{
			return new SKPaint
			{
				Color = Color.ToSK(),
				IsAntialias = AntiAlias,
				StrokeWidth = StrokeWidth,
				Style = style == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
				StrokeJoin = StrokeJoin == Join.Round ? SKStrokeJoin.Round : SKStrokeJoin.Miter,
				StrokeCap = StrokeCap == Cap.Round ? SKStrokeCap.Round : SKStrokeCap.Butt,
				FilterQuality = FilterBitmap ? SKFilterQuality.Medium : SKFilterQuality.None
			};
		}
	}

	public class Path : Java.Lang.Object
	{
		public SKPath Native = new SKPath();

		public void MoveTo(float x, float y) => Native.MoveTo(x, y);
		public void LineTo(float x, float y) => Native.LineTo(x, y);
		public void Reset() => Native.Reset();
	}

	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas canvas;

		public Canvas(Bitmap bitmap)
		{
			canvas = new SKCanvas(bitmap.Native);
		}

		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
		{
			using (var p = paint?.ToSK())
				canvas.DrawBitmap(bitmap.Native, left, top, p);
			canvas.Flush();
		}

		public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint)
		{
			var s = src == null ? new SKRect(0, 0, bitmap.Width, bitmap.Height) : new SKRect(src.Left, src.Top, src.Right, src.Bottom);
			using (var p = paint?.ToSK() ?? new SKPaint { FilterQuality = SKFilterQuality.Medium })
				canvas.DrawBitmap(bitmap.Native, s, dst.ToSK(), p);
			canvas.Flush();
		}

		public void DrawPath(Path path, Paint paint)
		{
			using (var p = paint.ToSK())
				canvas.DrawPath(path.Native, p);
			canvas.Flush();
		}
	}

	/// <summary>The camera's preview target.</summary>
	public class SurfaceTexture : Java.Lang.Object
	{
	}

	public class Typeface : Java.Lang.Object
	{
		public string Source { get; private set; }

		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path)
		{
			// The asset is opened and closed only to prove it exists, and the font is never
			// loaded, so the Typeface holds just the path, unlike Android, which loads the font.
			assets.Open(path).Dispose();
			return new Typeface { Source = path };
		}
	}
}
