/*
 * Provides two test servers for the app. EventServer runs the built JalreRex.Server.dll under
 * dotnet as a child process over a fresh temporary data folder; tests fill that folder through
 * AddEvent and AddUser before starting the app against Host. RawServer is an in-process
 * HttpListener that gives every request the same status and body. Both take their port from
 * FreePort, and both must be disposed: that kills the process and deletes the data folder, or
 * closes the listener.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;

namespace JalreRex.Tests
{
	/// <summary>
	/// The event server replacement, started on a free 127.0.0.1 port over a data folder the test
	/// writes.
	/// </summary>
	public sealed class EventServer : IDisposable
	{
		readonly Process process;

		/// <summary>
		/// A port of 0, the default, means pick a free one. A name, when given, is passed on to the
		/// server as --name.
		/// </summary>
		public EventServer(string name = null, int port = 0)
		{
			// Each server gets its own folder, made unique by a GUID.
			Data = Path.Combine(Path.GetTempPath(), "jalrerex-server-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Data);
			File.WriteAllText(Path.Combine(Data, "init.json"), "{\"MinVersion\":0,\"PublicTags\":[\"demoparty\"]}");
			if (port == 0)
				port = FreePort();
			Host = "127.0.0.1:" + port;
			var bin = new DirectoryInfo(AppContext.BaseDirectory);
			var root = bin;
			// Walks up from the test's base directory to the folder holding JalreRex.sln. The
			// server DLL is then looked up under stubs/Server/bin, using the last two folder names
			// of the test's base directory.
			while (!File.Exists(Path.Combine(root.FullName, "JalreRex.sln")))
				root = root.Parent;
			var dll = Path.Combine(root.FullName, "stubs", "Server", "bin", bin.Parent.Name, bin.Name, "JalreRex.Server.dll");
			var start = new ProcessStartInfo("dotnet") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
			foreach (var arg in new[] { dll, "--urls", "http://" + Host, "--data", Data })
				start.ArgumentList.Add(arg);
			if (name != null)
			{
				start.ArgumentList.Add("--name");
				start.ArgumentList.Add(name);
			}
			process = Process.Start(start);
			// Output and error are redirected and read asynchronously by handlers that drop every
			// line, which keeps the child from blocking on full pipes.
			process.OutputDataReceived += (s, e) => { };
			process.ErrorDataReceived += (s, e) => { };
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			// Polls the init route up to 200 times, 100 ms apart, so about 20 seconds. It stops
			// early if the process has exited. A refused connection surfaces from .Result as an
			// AggregateException and just counts as not ready.
			using (var client = new HttpClient())
				for (int i = 0; i < 200; i++)
				{
					if (process.HasExited)
						break;
					try
					{
						if (client.GetAsync("http://" + Host + "/api/jalrerex/init").Result.IsSuccessStatusCode)
							return;
					}
					catch (AggregateException)
					{
					}
					Thread.Sleep(100);
				}
			// Reached when the process exits or the polling runs out.
			throw new InvalidOperationException("The event server did not start");
		}

		/// <summary>Writes an event folder: its event.json and blank template and sticker files.</summary>
		public void AddEvent(string id, string tag, string[] templates, string[] stickers = null, bool requireLogin = false, string idProject = null, string template = "Classic", bool isPrivate = false)
		{
			var dir = Path.Combine(Data, id);
			Directory.CreateDirectory(dir);
			// Only template names without a folder part get a file: a 12×18 picture, red on the
			// top half and transparent below. Every name still goes into TemplateFile, joined by
			// commas.
			foreach (var file in templates.Where(f => f == Path.GetFileName(f)))
				AppRun.Picture(Path.Combine(dir, file), 12, 18, SkiaSharp.SKColors.Red, SkiaSharp.SKColors.Transparent);
			// Each sticker is a 4×4 plain yellow picture.
			foreach (var file in stickers ?? new string[0])
				AppRun.Picture(Path.Combine(dir, file), 4, 4, SkiaSharp.SKColors.Yellow, SkiaSharp.SKColors.Yellow);
			// IdProject falls back to the event id, Name and Title are "Event " plus the id, and
			// Tags is the tag with a leading #. CameraTests changes this text by replacement, so
			// its exact spelling matters.
			File.WriteAllText(Path.Combine(dir, "event.json"), "{\"Id\":1,\"TemplateFile\":\"" + string.Join(",", templates) + "\",\"StickerFiles\":\"" + string.Join(",", stickers ?? new string[0]) +
				"\",\"IsPrint\":true,\"CaptureMode\":\"NORMAL\",\"RequireLogin\":" + (requireLogin ? "true" : "false") +
				",\"Project\":{\"IdProject\":\"" + (idProject ?? id) + "\",\"Name\":\"Event " + id + "\",\"Tags\":\"#" + tag + "\",\"IsPrivate\":" + (isPrivate ? "true" : "false") + ",\"LastUpdateDate\":\"2026-01-01T00:00:00Z\"},\"Template\":{\"Name\":\"" + template + "\"}," +
				"\"Title\":\"Event " + id + "\",\"Description\":\"about " + id + "\",\"Date\":\"2026-01-01T00:00:00Z\",\"EndDate\":\"2099-01-01T00:00:00Z\"}");
		}

		/// <summary>Registers a user through the server's own route.</summary>
		public void AddUser(string email, string password, string firstName)
		{
			var body = "{\"AspNetUser\":{\"Email\":\"" + email + "\"},\"AspNetUserProfile\":{\"FirstName\":\"" + firstName + "\",\"LastName\":\"Tester\"},\"Password\":\"" + password + "\"}";
			using (var client = new HttpClient())
				client.PostAsync("http://" + Host + "/api/account/register", new StringContent(body, System.Text.Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
		}

		public string Host { get; private set; }
		public string Data { get; private set; }

		/// <summary>A free port on 127.0.0.1.</summary>
		public static int FreePort()
		{
			// Binding to port 0 makes the system choose a free port, which is read back before the
			// listener stops.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			// Kill(true) ends the whole process tree. An InvalidOperationException, raised when
			// the process has already exited, is ignored.
			try { process.Kill(true); } catch (InvalidOperationException) { }
			process.WaitForExit(5000);
			try { Directory.Delete(Data, true); } catch (IOException) { }
		}
	}

	/// <summary>
	/// A server on a free 127.0.0.1 port that answers every request with one status and body,
	/// for the answers the event server replacement never gives.
	/// </summary>
	public sealed class RawServer : IDisposable
	{
		readonly HttpListener listener = new HttpListener();

		public RawServer(int status, string body)
		{
			Host = "127.0.0.1:" + EventServer.FreePort();
			listener.Prefixes.Add("http://" + Host + "/");
			listener.Start();
			// The loop answers one request at a time. When Dispose closes the listener, the
			// pending GetContextAsync throws and the loop returns.
			System.Threading.Tasks.Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					try
					{
						var context = await listener.GetContextAsync();
						context.Response.StatusCode = status;
						var bytes = System.Text.Encoding.UTF8.GetBytes(body);
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
					catch (Exception)
					{
						return;
					}
				}
			});
		}

		public string Host { get; private set; }

		public void Dispose()
		{
			listener.Close();
		}
	}
}
