using System;
using System.IO;
using System.Threading.Tasks;

using Android.Graphics;
using JalreRex.Model;

namespace JalreRex.Droid
{
	/// <summary>
	/// Bitmap work shared by the dependency services and the camera renderer.
	/// </summary>
	public class Helpers
	{
		/// <summary>
		/// Draws the frame template over the photo, stretched to the photo's size. With
		/// recycleSource the photo's bitmap is freed.
		/// </summary>
		public static Bitmap ApplyTemplate(Bitmap source, string templatePath, bool recycleSource)
		{
			if (string.IsNullOrEmpty(templatePath) || !File.Exists(templatePath))
				return source;

			var result = Bitmap.CreateBitmap(source.Width, source.Height, Bitmap.Config.Argb8888);
			var canvas = new Canvas(result);
			canvas.DrawBitmap(source, 0, 0, null);
			var template = BitmapFactory.DecodeFile(templatePath);
			canvas.DrawBitmap(template, null, new RectF(0, 0, source.Width, source.Height), new Paint { FilterBitmap = true });
			template.Recycle();
			if (recycleSource)
				source.Recycle();
			return result;
		}

		public static Bitmap ResizeImage(Bitmap source, int width, int height)
		{
			return Bitmap.CreateScaledBitmap(source, width, height, true);
		}

		/// <summary>
		/// Writes the bitmap as a JPEG named after the prefix and the time into folder, or
		/// PATH.TEMP_FINAL when folder is empty, and returns its path. With async the file is
		/// written in the background and the path comes back at once, so a burst of captures
		/// keeps its pace.
		/// </summary>
		public static Task<string> CreateFinalFile(Bitmap bitmap, string prefix, string folder, bool async)
		{
			if (string.IsNullOrEmpty(folder))
				folder = PATH.TEMP_FINAL;
			Directory.CreateDirectory(folder);
			var path = System.IO.Path.Combine(folder, string.Format("{0}{1}.jpg", prefix, DateTime.UtcNow.Ticks));
			if (async)
				Task.Run(() => SaveBitmap(path, bitmap));
			else
				SaveBitmap(path, bitmap);
			return Task.FromResult(path);
		}

		/// <summary>
		/// The file appears whole: it is written beside and then moved in place.
		/// </summary>
		public static void SaveBitmap(string path, Bitmap bitmap)
		{
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			var part = path + ".part";
			using (var stream = new FileStream(part, FileMode.Create))
			{
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, stream);
			}
			File.Move(part, path, true);
		}
	}
}
