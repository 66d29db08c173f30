using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using JalreRex.Interfaces;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace JalreRex.Model
{
	public class Helpers
	{
		static readonly Random random = new Random();

		/// <summary>
		/// Returns null when the server can't be reached. Unless anonymous, the bearer token of the
		/// saved login goes with the request.
		/// </summary>
		public static async Task<HttpResponseMessage> GetWebRequest(string url, int timeout = 0, bool anonymous = false, bool autoconvertjson = true)
		{
			try
			{
				using (var client = await CreateClient(timeout, !anonymous, autoconvertjson))
				{
					return await client.GetAsync(url);
				}
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		/// <summary>
		/// Posts content as JSON, or as a form body when isjson is false. Returns null when the
		/// server can't be reached.
		/// </summary>
		public static async Task<HttpResponseMessage> PostWebRequest(string url, string content, bool isjson = true, int timeout = 0, bool withtoken = true, bool autoconvertjson = false)
		{
			try
			{
				using (var client = await CreateClient(timeout, withtoken, autoconvertjson))
				{
					var body = new StringContent(content ?? "", Encoding.UTF8, isjson ? "application/json" : "application/x-www-form-urlencoded");
					return await client.PostAsync(url, body);
				}
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		/// <summary>
		/// Uploads the file as multipart form data, naming the destination folder. Returns null on
		/// failure.
		/// </summary>
		public static async Task<HttpResponseMessage> PostImage(string url, string file, string dest)
		{
			try
			{
				var fc = DependencyService.Get<IFileOperations>().ReadFileAsStream(file);
				if (fc == null)
					return null;
				using (var client = await CreateClient(60, true, true))
				using (var form = new MultipartFormDataContent())
				{
					form.Add(new StringContent(dest ?? ""), "dest");
					form.Add(fc.Content, "file", fc.FileName);
					var response = await client.PostAsync(url, form);
					return response.IsSuccessStatusCode ? response : null;
				}
			}
			catch (Exception ex)
			{
				return null;
			}
		}

		static async Task<HttpClient> CreateClient(int timeout, bool withtoken, bool autoconvertjson)
		{
			var client = new HttpClient { Timeout = TimeSpan.FromSeconds(timeout > 0 ? timeout : CONSTANT.TIMEOUT) };
			if (autoconvertjson)
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			if (withtoken)
			{
				try
				{
					var auth = JsonConvert.DeserializeObject<OAuthResponse>(await DependencyService.Get<IFileOperations>().ReadFile(PATH.AUTH));
					if (auth != null && !string.IsNullOrEmpty(auth.access_token))
						client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", auth.access_token);
				}
				catch (Exception ex)
				{
				}
			}
			return client;
		}

		public static bool IsValidEmail(string email)
		{
			return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// A number of the given count of digits, as text; the separator goes between the digits.
		/// </summary>
		public static string GetRandomNumber(int digits, string separator = "")
		{
			var sb = new StringBuilder();
			lock (random)
			{
				for (int i = 0; i < digits; i++)
				{
					if (i > 0)
						sb.Append(separator);
					sb.Append(random.Next(0, 10));
				}
			}
			return sb.ToString();
		}
	}
}
