using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using JalreRex.Interfaces;
using Xamarin.Forms;

namespace JalreRex.Model
{
	public static class Extensions
	{
		public static string GetResult(this HttpResponseMessage response)
		{
			return response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
		}

		/// <summary>
		/// The server's error body; an empty one when the body is empty or not that JSON.
		/// </summary>
		public static HttpClientErrorResponse GetError(this HttpResponseMessage response)
		{
			try
			{
				return Newtonsoft.Json.JsonConvert.DeserializeObject<HttpClientErrorResponse>(response.GetResult()) ?? new HttpClientErrorResponse();
			}
			catch (Newtonsoft.Json.JsonException)
			{
				return new HttpClientErrorResponse();
			}
		}

		/// <summary>
		/// Saves the file into PATH.FINAL and returns its path, or "error". An empty Url is no
		/// error and gives an empty path.
		/// </summary>
		public static async Task<string> DownloadFile(DataPath data, bool sendBroadcast)
		{
			if (data == null || string.IsNullOrEmpty(data.Url))
				return "";
			try
			{
				var name = string.IsNullOrEmpty(data.Filename) ? System.IO.Path.GetFileName(new Uri(data.Url).AbsolutePath) : data.Filename;
				return await DependencyService.Get<IFileOperations>().SaveFileFromStreamAsync(data.Url, PATH.FINAL, name, sendBroadcast);
			}
			catch (Exception ex)
			{
				return "error";
			}
		}

		public static List<string> GetMainTemplates(this ProjectsTemplate pt)
		{
			return Split(pt.TemplateFile);
		}

		public static List<string> GetStickers(this ProjectsTemplate pt)
		{
			return Split(pt.StickerFiles);
		}

		static List<string> Split(string files)
		{
			return (files ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
		}

		/// <summary>
		/// Template sizes and positions are stored as "a,b" in the 1200x1800 picture.
		/// </summary>
		public static Size GetQRCodeSize(this Template t)
		{
			var v = Pair(t.QrSize);
			return new Size(v[0], v[1]);
		}

		public static Point GetQRPosition(this Template t)
		{
			var v = Pair(t.QrPosition);
			return new Point(v[0], v[1]);
		}

		public static Point GetQROverlayPosition(this Template t)
		{
			var v = Pair(t.OverlayQRPosition);
			return new Point(v[0], v[1]);
		}

		static double[] Pair(string value)
		{
			var parts = (value ?? "").Split(',');
			var result = new double[2];
			for (int i = 0; i < 2 && i < parts.Length; i++)
				double.TryParse(parts[i].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out result[i]);
			return result;
		}

		public static double Clamp(this double value, double min, double max)
		{
			return value < min ? min : (value > max ? max : value);
		}
	}
}
