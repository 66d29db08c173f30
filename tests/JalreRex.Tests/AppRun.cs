using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Runtime;
using JalreRex.Device;
using SkiaSharp;
using Xamarin.Forms;

namespace JalreRex.Tests
{
	/// <summary>
	/// Starts the app on the phone stand-in after clearing what the app keeps on the phone.
	/// </summary>
	public static class AppRun
	{
		public const string DataRoot = "/data/data/com.torretor.lolphotobooth";
		public const string Storage = "/storage/emulated/0";

		static Dictionary<System.Reflection.FieldInfo, object> fresh;

		/// <summary>
		/// A new start of the app: the app's static state as a new process has it, and nothing
		/// kept on the phone.
		/// </summary>
		public static Phone Start(string server)
		{
			var fields = typeof(JalreRex.Model.JalreRexApp).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
			if (fresh == null)
				fresh = fields.ToDictionary(f => f, f => f.GetValue(null));
			foreach (var field in fresh)
				field.Key.SetValue(null, field.Value);
			Xamarin.Facebook.AccessToken.CurrentAccessToken = null;
			Xamarin.Auth.AccountStore.Clear();
			JalreRex.Droid.TwitterManager.Instance = null;
			JalreRex.Model.JalreRexApp.TwitterContext = null;
			foreach (var dir in new[] { DataRoot, Storage })
				if (Directory.Exists(dir))
					Directory.Delete(dir, true);
			var phone = new Phone();
			phone.Start(server);
			return phone;
		}

		/// <summary>JalreRexApp.IsLoggedIn, as the app asks it.</summary>
		public static bool IsLoggedIn()
		{
			var ask = typeof(JalreRex.Model.JalreRexApp).GetMethod("IsLoggedIn", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
			return UiThread.Invoke(() => (System.Threading.Tasks.Task<bool>)ask.Invoke(null, null)).GetAwaiter().GetResult();
		}

		/// <summary>The elements of type T on the page that shows, in tree order.</summary>
		public static List<T> Find<T>(Phone phone) where T : Element
		{
			return UiThread.Invoke(() => Tree(phone.ShownPage).OfType<T>().ToList());
		}

		static IEnumerable<Element> Tree(Element element)
		{
			yield return element;
			foreach (var child in ((IElementController)element).LogicalChildren.ToList())
				foreach (var e in Tree(child))
					yield return e;
		}

		/// <summary>Waits for the alert that holds the text and answers it with OK.</summary>
		public static void Alert(Phone phone, string text)
		{
			Xunit.Assert.True(phone.WaitFor(text), "no alert with: " + text);
			phone.Answer("OK");
		}

		/// <summary>
		/// The number of the item whose line on the screen ends with the text, else holds it;
		/// waits for it to show.
		/// </summary>
		public static int Item(Phone phone, string text)
		{
			string line = null;
			for (int i = 0; i < 300 && line == null; i++)
			{
				if (i > 0)
					System.Threading.Thread.Sleep(50);
				var lines = phone.Screen().Split('\n').Where(l => l.StartsWith("[")).ToList();
				line = lines.FirstOrDefault(l => l.EndsWith(text)) ?? lines.FirstOrDefault(l => l.Contains(text));
			}
			Xunit.Assert.True(line != null, "no item with: " + text);
			return int.Parse(line.Substring(1, line.IndexOf(']') - 1));
		}

		/// <summary>A QR code picture of the text, as the camera would see it.</summary>
		public static string QrPicture(string path, string text)
		{
			var matrix = new ZXing.QrCode.QRCodeWriter().encode(text, ZXing.BarcodeFormat.QR_CODE, 400, 400);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bmp = new SKBitmap(matrix.Width, matrix.Height))
			{
				for (int y = 0; y < matrix.Height; y++)
					for (int x = 0; x < matrix.Width; x++)
						bmp.SetPixel(x, y, matrix[x, y] ? SKColors.Black : SKColors.White);
				using (var data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100))
				using (var stream = File.Create(path))
					data.SaveTo(stream);
			}
			return path;
		}

		/// <summary>A picture of one colour, or two: top half and bottom half, or left and right with leftRight.</summary>
		public static string Picture(string path, int width, int height, SKColor top, SKColor bottom, SKEncodedImageFormat format = SKEncodedImageFormat.Png, bool leftRight = false)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			using (var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul))
			{
				for (int y = 0; y < height; y++)
					for (int x = 0; x < width; x++)
						bmp.SetPixel(x, y, (leftRight ? x < width / 2 : y < height / 2) ? top : bottom);
				using (var image = SKImage.FromBitmap(bmp))
				using (var data = image.Encode(format, 100))
				using (var stream = File.Create(path))
					data.SaveTo(stream);
			}
			return path;
		}

		/// <summary>Asserts that the saved picture has about the colour at each point: (x, y, colour).</summary>
		public static void Pixels(string path, params (int x, int y, SKColor colour)[] points)
		{
			using (var bmp = SKBitmap.Decode(path))
				foreach (var (x, y, colour) in points)
				{
					var seen = bmp.GetPixel(x, y);
					Xunit.Assert.True(System.Math.Abs(seen.Red - colour.Red) < 80 && System.Math.Abs(seen.Green - colour.Green) < 80 && System.Math.Abs(seen.Blue - colour.Blue) < 80,
						Path.GetFileName(path) + " at " + x + "," + y + " is " + seen + ", not " + colour);
				}
		}
	}
}
