using System;
using System.IO;
using JalreRex.Device;
using SkiaSharp;

namespace JalreRex.Tests
{
	/// <summary>
	/// Starts the app on the phone stand-in after clearing what the app keeps on the phone.
	/// </summary>
	public static class AppRun
	{
		public const string DataRoot = "/data/data/com.torretor.lolphotobooth";
		public const string Storage = "/storage/emulated/0";

		public static Phone Start(string server)
		{
			foreach (var dir in new[] { DataRoot, Storage })
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			var phone = new Phone();
			phone.Start(server);
			return phone;
		}

		/// <summary>A picture of one colour, or two: top half and bottom half.</summary>
		public static string Picture(string path, int width, int height, SKColor top, SKColor bottom, SKEncodedImageFormat format = SKEncodedImageFormat.Png)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul))
			{
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						bmp.SetPixel(x, y, y < height / 2 ? top : bottom);
				using (var image = SKImage.FromBitmap(bmp))
				using (var data = image.Encode(format, 100))
				using (var stream = File.Create(path))
					data.SaveTo(stream);
			}
			return path;
		}
	}
}
